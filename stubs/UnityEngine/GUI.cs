// Stand-in for the Unity engine (UnityEngine): the immediate-mode GUI. Nothing is drawn; styles hold their values
// and measure text by its lines.
namespace UnityEngine
{
	public enum ScaleMode
	{
		StretchToFill,
		ScaleAndCrop,
		ScaleToFit
	}

	public class GUIContent
	{
		public GUIContent( string text ) { this.text = text; }

		public string text { get; set; }
	}

	public class GUIStyleState
	{
		public Color textColor { get; set; }
	}

	public class GUIStyle
	{
		public TextAnchor alignment { get; set; }
		public GUIStyleState normal { get; set; } = new GUIStyleState();
		public bool wordWrap { get; set; }
		public int fontSize { get; set; }
		public float fixedWidth { get; set; }

		/// <summary>
		/// Unity measures text with the font and wraps it to the width when wordWrap is set. This
		/// stub ignores the width and counts newline-separated lines at 1.2 times fontSize, or 13
		/// when fontSize is unset.
		/// </summary>
		public float CalcHeight( GUIContent content, float width )
		{
			float lineHeight = ( fontSize > 0 ? fontSize : 13 ) * 1.2f;
			return ( content.text ?? "" ).Split( '\n' ).Length * lineHeight;
		}
	}

	public sealed class GUISkin
	{
		public GUIStyle label { get; } = new GUIStyle();
		public GUIStyle verticalScrollbar { get; } = new GUIStyle();
		public GUIStyle verticalScrollbarThumb { get; } = new GUIStyle();
	}

	public static class GUI
	{
		public static GUISkin skin { get; set; } = new GUISkin();

		public static void Label( Rect position, string text, GUIStyle style ) { }
		public static void DrawTexture( Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend, float imageAspect ) { }
		public static Vector2 BeginScrollView( Rect position, Vector2 scrollPosition, Rect viewRect ) { return scrollPosition; }
		public static void EndScrollView() { }
		public static void BeginGroup( Rect position ) { }
		public static void EndGroup() { }
	}
}

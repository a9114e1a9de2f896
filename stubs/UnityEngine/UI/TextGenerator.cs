// Stand-in for the Unity engine (UnityEngine): text measuring, with a fixed advance per character
// (half the font size) and a line height of the font size times the line spacing.
namespace UnityEngine
{
	public enum TextAnchor
	{
		UpperLeft,
		UpperCenter,
		UpperRight,
		MiddleLeft,
		MiddleCenter,
		MiddleRight,
		LowerLeft,
		LowerCenter,
		LowerRight
	}

	public struct TextGenerationSettings
	{
		public int fontSize;
		public float lineSpacing;
		public Vector2 generationExtents;
		public float scaleFactor;
	}

	public class TextGenerator
	{
		private static float Advance( TextGenerationSettings settings ) { return settings.fontSize * 0.5f * settings.scaleFactor; }

		public float GetPreferredWidth( string str, TextGenerationSettings settings )
		{
			float widest = 0f;
			foreach( string line in ( str ?? "" ).Split( '\n' ) )
				widest = Mathf.Max( widest, line.Length * Advance( settings ) );
			return widest;
		}

		public float GetPreferredHeight( string str, TextGenerationSettings settings )
		{
			float advance = Advance( settings );
			float width = settings.generationExtents.x;
			int lines = 0;
			foreach( string line in ( str ?? "" ).Split( '\n' ) )
				lines += width > 0f && advance > 0f ? Mathf.Max( 1, Mathf.CeilToInt( line.Length * advance / width ) ) : 1;
			return lines * settings.fontSize * settings.lineSpacing * settings.scaleFactor;
		}
	}
}

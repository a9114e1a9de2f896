// Stand-in for the Unity engine (UnityEngine): the Transform of UI objects (every object here has one).
namespace UnityEngine
{
	public class RectTransform : Transform
	{
		public Vector2 anchorMin { get; set; } = new Vector2( 0.5f, 0.5f );
		public Vector2 anchorMax { get; set; } = new Vector2( 0.5f, 0.5f );
		public Vector2 pivot { get; set; } = new Vector2( 0.5f, 0.5f );
		public Vector2 sizeDelta { get; set; } = new Vector2( 100f, 100f );

		public Vector2 anchoredPosition
		{
			get { return localPosition; }
			set { localPosition = new Vector3( value.x, value.y, localPosition.z ); }
		}

		public Rect rect { get { return new Rect( -pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y ); } }

		public void SetSizeWithCurrentAnchors( Axis axis, float size )
		{
			sizeDelta = axis == Axis.Horizontal ? new Vector2( size, sizeDelta.y ) : new Vector2( sizeDelta.x, size );
		}

		public enum Axis
		{
			Horizontal,
			Vertical
		}
	}
}

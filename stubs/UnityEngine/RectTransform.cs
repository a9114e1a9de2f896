// Stand-in for the Unity engine (UnityEngine): the Transform of UI objects (every object here has one).
namespace UnityEngine
{
	public class RectTransform : Transform
	{
		public Vector2 anchorMin { get; set; } = new Vector2( 0.5f, 0.5f );
		public Vector2 anchorMax { get; set; } = new Vector2( 0.5f, 0.5f );
		public Vector2 pivot { get; set; } = new Vector2( 0.5f, 0.5f );
		public Vector2 sizeDelta { get; set; } = new Vector2( 100f, 100f );

		/// <summary>
		/// Anchors never stretch anything here: the rect's size is sizeDelta and anchoredPosition
		/// is the local position. In Unity this holds only when both anchors sit at the parent's
		/// pivot.
		/// </summary>
		public Vector2 anchoredPosition
		{
			get { return localPosition; }
			set { localPosition = new Vector3( value.x, value.y, localPosition.z ); }
		}

		public Vector3 anchoredPosition3D { get { return localPosition; } set { localPosition = value; } }
		public Vector2 offsetMin { get { return anchoredPosition - Vector2.Scale( sizeDelta, pivot ); } set { Vector2 max = offsetMax; sizeDelta = max - value; anchoredPosition = value + Vector2.Scale( sizeDelta, pivot ); } }
		public Vector2 offsetMax { get { return anchoredPosition + Vector2.Scale( sizeDelta, Vector2.one - pivot ); } set { Vector2 min = offsetMin; sizeDelta = value - min; anchoredPosition = min + Vector2.Scale( sizeDelta, pivot ); } }

		public void GetWorldCorners( Vector3[] fourCornersArray )
		{
			Rect r = rect;
			fourCornersArray[0] = TransformPoint( new Vector3( r.xMin, r.yMin, 0f ) );
			fourCornersArray[1] = TransformPoint( new Vector3( r.xMin, r.yMax, 0f ) );
			fourCornersArray[2] = TransformPoint( new Vector3( r.xMax, r.yMax, 0f ) );
			fourCornersArray[3] = TransformPoint( new Vector3( r.xMax, r.yMin, 0f ) );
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

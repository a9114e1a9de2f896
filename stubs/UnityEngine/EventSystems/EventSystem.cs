// Stand-in for the Unity engine (UnityEngine.EventSystems): the current event system, its selection (which a mouse press
// elsewhere clears), the pointers pressed on UI objects, and the UI raycast (a rect hit test over the raycast-target graphics).
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
	public class EventSystem : UIBehaviour
	{
		private static readonly List<EventSystem> _systems = new List<EventSystem>();
		private readonly Dictionary<int, GameObject> _pressed = new Dictionary<int, GameObject>();
		private GameObject _selected;

		public int pixelDragThreshold = 10;

		public static EventSystem current
		{
			get { return _systems.Count > 0 ? _systems[0] : null; }
			set
			{
				_systems.Remove( value );
				if( value != null )
					_systems.Insert( 0, value );
			}
		}

		public GameObject currentSelectedGameObject { get { return _selected; } }

		protected override void OnEnable()
		{
			if( !_systems.Contains( this ) )
				_systems.Add( this );
			Engine.FrameStarted += Process;
		}

		protected override void OnDisable()
		{
			_systems.Remove( this );
			Engine.FrameStarted -= Process;
		}

		// The input module's part, which runs before the scene's scripts update: a press of the mouse that is not on the
		// selected object deselects it.
		private void Process()
		{
			if( _selected == null || !Input.GetMouseButtonDown( 0 ) )
				return;
			List<RaycastResult> hits = new List<RaycastResult>();
			RaycastAll( new PointerEventData( this ) { position = Input.mousePosition }, hits );
			if( hits.Count == 0 || !hits[0].gameObject.transform.IsChildOf( _selected.transform ) )
				_selected = null;
		}

		public void SetSelectedGameObject( GameObject selected ) { _selected = selected; }

		public bool IsPointerOverGameObject() { return IsPointerOverGameObject( -1 ); }

		public bool IsPointerOverGameObject( int pointerId )
		{
			GameObject over;
			return _pressed.TryGetValue( pointerId, out over ) && over != null && over.activeInHierarchy;
		}

		internal void TrackPress( int pointerId, GameObject target )
		{
			if( target != null )
				_pressed[pointerId] = target;
			else
				_pressed.Remove( pointerId );
		}

		public void RaycastAll( PointerEventData eventData, List<RaycastResult> raycastResults )
		{
			raycastResults.Clear();
			int depth = 0;
			foreach( GameObject go in Engine.AllObjects() )
				if( go.transform.parent == null )
					Collect( go.transform, eventData.position, raycastResults, ref depth );
			raycastResults.Sort( ( a, b ) => b.depth.CompareTo( a.depth ) );
		}

		private static void Collect( Transform t, Vector2 point, List<RaycastResult> results, ref int depth )
		{
			if( !t.gameObject.activeInHierarchy )
				return;
			Graphic g = t.GetComponent<Graphic>();
			depth++;
			if( g != null && g.isActiveAndEnabled && g.raycastTarget && Contains( (RectTransform)t, point ) && !Blocked( t ) )
				results.Add( new RaycastResult { gameObject = t.gameObject, depth = depth } );
			foreach( Transform child in t.children )
				Collect( child, point, results, ref depth );
		}

		private static bool Contains( RectTransform t, Vector2 point )
		{
			Rect r = t.rect;
			Vector3 min = t.TransformPoint( new Vector3( r.xMin, r.yMin, 0f ) );
			Vector3 max = t.TransformPoint( new Vector3( r.xMax, r.yMax, 0f ) );
			return point.x >= Mathf.Min( min.x, max.x ) && point.x <= Mathf.Max( min.x, max.x ) && point.y >= Mathf.Min( min.y, max.y ) && point.y <= Mathf.Max( min.y, max.y );
		}

		private static bool Blocked( Transform t )
		{
			for( ; t != null; t = t.parent )
			{
				CanvasGroup group = t.GetComponent<CanvasGroup>();
				if( group != null && group.enabled && !group.blocksRaycasts )
					return true;
			}
			return false;
		}
	}
}

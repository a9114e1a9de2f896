// Stand-in for the Unity engine (UnityEngine.EventSystems): sends a UI event to the handlers on an object
// (what the input module does; the tests raise pointer events with it).
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
	public static class ExecuteEvents
	{
		public delegate void EventFunction<T1>( T1 handler, BaseEventData eventData );

		public static EventFunction<IPointerDownHandler> pointerDownHandler { get; } = ( h, d ) => h.OnPointerDown( (PointerEventData)d );
		public static EventFunction<IPointerUpHandler> pointerUpHandler { get; } = ( h, d ) => h.OnPointerUp( (PointerEventData)d );
		public static EventFunction<IPointerClickHandler> pointerClickHandler { get; } = ( h, d ) => h.OnPointerClick( (PointerEventData)d );
		public static EventFunction<IBeginDragHandler> beginDragHandler { get; } = ( h, d ) => h.OnBeginDrag( (PointerEventData)d );
		public static EventFunction<IDragHandler> dragHandler { get; } = ( h, d ) => h.OnDrag( (PointerEventData)d );
		public static EventFunction<IEndDragHandler> endDragHandler { get; } = ( h, d ) => h.OnEndDrag( (PointerEventData)d );
		public static EventFunction<IDeselectHandler> deselectHandler { get; } = ( h, d ) => h.OnDeselect( d );

		public static bool Execute<T>( GameObject target, BaseEventData eventData, EventFunction<T> functor ) where T : IEventSystemHandler
		{
			if( target == null )
				return false;
			PointerEventData pointer = eventData as PointerEventData;
			EventSystem system = eventData.eventSystem ?? EventSystem.current;
			// Unlike Unity, this stub also tells the event system which object a pointer pressed.
			// It sets that object on a pointer-down event and clears it on a pointer-up event.
			if( pointer != null && system != null && ( typeof( T ) == typeof( IPointerDownHandler ) || typeof( T ) == typeof( IPointerUpHandler ) ) )
				system.TrackPress( pointer.pointerId, typeof( T ) == typeof( IPointerDownHandler ) ? target : null );
			List<T> handlers = Handlers<T>( target );
			// Unity catches and logs an exception thrown by each handler. Here the exception
			// propagates and the remaining handlers are skipped.
			foreach( T h in handlers )
				functor( h, eventData );
			return handlers.Count > 0;
		}

		public static GameObject ExecuteHierarchy<T>( GameObject root, BaseEventData eventData, EventFunction<T> callbackFunction ) where T : IEventSystemHandler
		{
			for( Transform t = root != null ? root.transform : null; t != null; t = t.parent )
				if( Handlers<T>( t.gameObject ).Count > 0 )
				{
					Execute( t.gameObject, eventData, callbackFunction );
					return t.gameObject;
				}
			return null;
		}

		private static List<T> Handlers<T>( GameObject go )
		{
			List<T> list = new List<T>();
			if( go.activeInHierarchy )
				foreach( Component c in go.GetComponents<Component>() )
					if( c is T h && ( !( c is Behaviour b ) || b.isActiveAndEnabled ) )
						list.Add( h );
			return list;
		}
	}
}

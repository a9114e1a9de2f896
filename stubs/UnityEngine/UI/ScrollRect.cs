// Stand-in for the Unity engine (UnityEngine.UI): drags move the content on the allowed axes and leave
// a velocity that decelerates after the drag (no bounds).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
	{
		private const float DecelerationRate = 0.135f;

		[SerializeField] private RectTransform _content;
		[SerializeField] private bool _horizontal = true;
		[SerializeField] private bool _vertical = true;
		private bool _dragging;

		public RectTransform content { get { return _content; } set { _content = value; } }
		public bool vertical { get { return _vertical; } set { _vertical = value; } }
		public Vector2 velocity { get; set; }

		public void StopMovement() { velocity = Vector2.zero; }

		private Vector2 Allowed( Vector2 v ) { return new Vector2( _horizontal ? v.x : 0f, _vertical ? v.y : 0f ); }

		public virtual void OnBeginDrag( PointerEventData eventData )
		{
			if( eventData.button != PointerEventData.InputButton.Left || !IsActive() )
				return;
			StopMovement();
			_dragging = true;
		}

		public virtual void OnDrag( PointerEventData eventData )
		{
			if( !_dragging || _content == null )
				return;
			Vector2 move = Allowed( eventData.delta );
			_content.anchoredPosition = _content.anchoredPosition + move;
			// Unity smooths the drag velocity toward this rate each frame; this stub sets it
			// outright.
			velocity = Time.unscaledDeltaTime > 0f ? move * ( 1f / Time.unscaledDeltaTime ) : Vector2.zero;
		}

		public virtual void OnEndDrag( PointerEventData eventData ) { _dragging = false; }

		protected virtual void LateUpdate()
		{
			if( _dragging || _content == null || ( velocity.x == 0f && velocity.y == 0f ) )
				return;
			float dt = Time.unscaledDeltaTime;
			velocity = Allowed( velocity ) * Mathf.Pow( DecelerationRate, dt );
			// Unity zeroes each axis below 1 on its own; here both axes stay until both fall below
			// 1.
			if( Mathf.Abs( velocity.x ) < 1f && Mathf.Abs( velocity.y ) < 1f )
				velocity = Vector2.zero;
			_content.anchoredPosition = _content.anchoredPosition + velocity * dt;
		}
	}
}

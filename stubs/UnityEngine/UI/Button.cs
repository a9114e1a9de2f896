// Stand-in for the Unity engine (UnityEngine.UI): a button; a left click invokes onClick while it is active and interactable.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Button : Selectable, IPointerClickHandler
	{
		public class ButtonClickedEvent : UnityEvent { }

		[SerializeField] private ButtonClickedEvent _onClick = new ButtonClickedEvent();

		public ButtonClickedEvent onClick { get { return _onClick; } set { _onClick = value; } }

		public virtual void OnPointerClick( PointerEventData eventData )
		{
			if( eventData.button == PointerEventData.InputButton.Left && IsActive() && IsInteractable() )
				_onClick.Invoke();
		}
	}
}

// Stand-in for the Unity engine (UnityEngine.UI): an editable text; a change of text shows in its text component,
// hides the placeholder when not empty and invokes onValueChanged; it has the focus while it is the selected object,
// and typing ends when it is no longer: onEndEdit is invoked with its text.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class InputField : Selectable, IDeselectHandler
	{
		public class OnChangeEvent : UnityEvent<string> { }
		public class SubmitEvent : UnityEvent<string> { }

		[SerializeField] private string _text = "";
		[SerializeField] private Text _textComponent;
		[SerializeField] private Graphic _placeholder;
		[SerializeField] private OnChangeEvent _onValueChanged = new OnChangeEvent();
		[SerializeField] private SubmitEvent _onEndEdit = new SubmitEvent();

		public OnChangeEvent onValueChanged { get { return _onValueChanged; } set { _onValueChanged = value; } }
		public SubmitEvent onEndEdit { get { return _onEndEdit; } set { _onEndEdit = value; } }
		public Graphic placeholder { get { return _placeholder; } set { _placeholder = value; } }
		public bool isFocused { get { return EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject && IsInteractable(); } }

		public string text
		{
			get { return _text; }
			set
			{
				string v = value ?? "";
				if( v == _text )
					return;
				_text = v;
				if( _textComponent != null )
					_textComponent.text = v;
				if( _placeholder != null )
					_placeholder.enabled = v.Length == 0;
				_onValueChanged.Invoke( v );
			}
		}

		public virtual void OnDeselect( BaseEventData eventData )
		{
			if( IsInteractable() )
				_onEndEdit.Invoke( _text );
		}
	}
}

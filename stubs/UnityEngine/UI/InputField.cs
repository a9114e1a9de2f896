// Stand-in for the Unity engine (UnityEngine.UI): an editable text; a change of text shows in its text component,
// hides the placeholder when not empty and invokes onValueChanged; it has the focus while it is the selected object.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class InputField : Selectable
	{
		public class OnChangeEvent : UnityEvent<string> { }

		[SerializeField] private string _text = "";
		[SerializeField] private Text _textComponent;
		[SerializeField] private Graphic _placeholder;
		[SerializeField] private OnChangeEvent _onValueChanged = new OnChangeEvent();

		public OnChangeEvent onValueChanged { get { return _onValueChanged; } set { _onValueChanged = value; } }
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
	}
}

// Stand-in for the Unity engine (UnityEngine.UI): an on/off control; a change of isOn invokes onValueChanged,
// and in a group turning one on turns the others off.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Toggle : Selectable, IPointerClickHandler
	{
		public class ToggleEvent : UnityEvent<bool> { }

		[SerializeField] private bool _isOn;
		[SerializeField] private ToggleGroup _group;

		public ToggleEvent onValueChanged = new ToggleEvent();

		public ToggleGroup group
		{
			get { return _group; }
			set
			{
				if( _group != null )
					_group.UnregisterToggle( this );
				_group = value;
				if( _group != null && IsActive() )
				{
					_group.RegisterToggle( this );
					if( _isOn )
						_group.NotifyToggleOn( this );
				}
			}
		}

		public bool isOn
		{
			get { return _isOn; }
			set
			{
				if( _isOn == value )
					return;
				bool grouped = _group != null && IsActive();
				if( !value && grouped && !_group.allowSwitchOff && !_group.AnyOtherOn( this ) )
					return;
				_isOn = value;
				if( value && grouped )
					_group.NotifyToggleOn( this );
				onValueChanged.Invoke( value );
			}
		}

		protected override void OnEnable()
		{
			if( _group != null )
				_group.RegisterToggle( this );
		}

		protected override void OnDisable()
		{
			if( _group != null )
				_group.UnregisterToggle( this );
		}

		public virtual void OnPointerClick( PointerEventData eventData )
		{
			if( eventData.button == PointerEventData.InputButton.Left && IsActive() && IsInteractable() )
				isOn = !isOn;
		}
	}
}

// Stand-in for the Unity engine (UnityEngine.UI): keeps at most one of its toggles on.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class ToggleGroup : UIBehaviour
	{
		[SerializeField] private bool _allowSwitchOff;
		private readonly List<Toggle> _toggles = new List<Toggle>();

		internal bool allowSwitchOff { get { return _allowSwitchOff; } }

		internal void RegisterToggle( Toggle toggle )
		{
			if( !_toggles.Contains( toggle ) )
				_toggles.Add( toggle );
		}

		internal void UnregisterToggle( Toggle toggle ) { _toggles.Remove( toggle ); }

		internal void NotifyToggleOn( Toggle toggle )
		{
			foreach( Toggle other in _toggles.ToArray() )
				if( other != toggle )
					other.isOn = false;
		}

		internal bool AnyOtherOn( Toggle toggle ) { return _toggles.Exists( t => t != toggle && t.isOn ); }

		public IEnumerable<Toggle> ActiveToggles() { return _toggles.FindAll( t => t.isOn ); }
	}
}

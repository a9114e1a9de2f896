// Stand-in for the Unity engine (UnityEngine): a component that can be enabled and disabled.
namespace UnityEngine
{
	public class Behaviour : Component
	{
		private bool _enabled = true;

		public bool enabled
		{
			get { return _enabled; }
			set
			{
				if( _enabled == value )
					return;
				_enabled = value;
				MonoBehaviour mb = this as MonoBehaviour;
				if( mb != null && _gameObject != null && _gameObject.activeInHierarchy && mb._awoken )
					Engine.Call( mb, value ? "OnEnable" : "OnDisable" );
			}
		}

		public bool isActiveAndEnabled { get { return _enabled && _gameObject != null && _gameObject.activeInHierarchy && !_destroyed; } }
	}
}

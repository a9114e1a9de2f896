// Stand-in for the Unity engine (UnityEngine.Events): events with runtime listeners.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>( T0 arg0 );

	public abstract class UnityEventBase
	{
		protected readonly List<Delegate> _listeners = new List<Delegate>();

		public void RemoveAllListeners() { _listeners.Clear(); }
	}

	public class UnityEvent : UnityEventBase
	{
		public void AddListener( UnityAction call ) { _listeners.Add( call ); }
		public void RemoveListener( UnityAction call ) { _listeners.Remove( call ); }

		public void Invoke()
		{
			foreach( UnityAction a in _listeners.ToArray() )
				a();
		}
	}

	public abstract class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener( UnityAction<T0> call ) { _listeners.Add( call ); }
		public void RemoveListener( UnityAction<T0> call ) { _listeners.Remove( call ); }

		public void Invoke( T0 arg0 )
		{
			foreach( UnityAction<T0> a in _listeners.ToArray() )
				a( arg0 );
		}
	}
}

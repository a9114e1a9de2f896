// Stand-in for the Unity engine (UnityEngine.Events): events with the listeners the scene names (persistent: a method
// of an object, called first) and runtime listeners. A copy of an object (Instantiate) keeps the persistent listeners,
// sent to the copies of their objects, and none of the runtime ones.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>( T0 arg0 );

	public abstract class UnityEventBase
	{
		protected readonly List<Delegate> _listeners = new List<Delegate>();
		private readonly List<(Object target, MethodInfo method, object[] arguments)> _persistentCalls = new List<(Object, MethodInfo, object[])>();

		public void RemoveAllListeners() { _listeners.Clear(); }

		// The scene's listeners: a method with no argument, or with the argument the scene gives it.
		public void AddPersistentListener( UnityAction call ) { AddPersistentCall( call, new object[0] ); }
		public void AddPersistentListener<T>( UnityAction<T> call, T argument ) { AddPersistentCall( call, new object[] { argument } ); }

		// No arguments given: the call takes the event's own.
		protected void AddPersistentCall( Delegate call, object[] arguments )
		{
			_persistentCalls.Add( ( (Object)call.Target, call.Method, arguments ) );
		}

		protected void InvokePersistentCalls( params object[] eventArguments )
		{
			foreach( (Object target, MethodInfo method, object[] arguments) in _persistentCalls.ToArray() )
				if( target )	// not once its object is destroyed
					method.Invoke( target, BindingFlags.DoNotWrapExceptions, null, arguments ?? eventArguments, null );
		}

		// The event of an object's copy: its persistent calls go to the copies (inCopies) of their objects.
		internal UnityEventBase Copy( Dictionary<object, object> inCopies )
		{
			UnityEventBase copy = (UnityEventBase)Activator.CreateInstance( GetType() );
			foreach( (Object target, MethodInfo method, object[] arguments) in _persistentCalls )
			{
				object copied;
				copy._persistentCalls.Add( ( inCopies.TryGetValue( target, out copied ) ? (Object)copied : target, method, arguments ) );
			}
			return copy;
		}
	}

	public class UnityEvent : UnityEventBase
	{
		public void AddListener( UnityAction call ) { _listeners.Add( call ); }
		public void RemoveListener( UnityAction call ) { _listeners.Remove( call ); }

		public void Invoke()
		{
			InvokePersistentCalls();
			foreach( UnityAction a in _listeners.ToArray() )
				a();
		}
	}

	public abstract class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener( UnityAction<T0> call ) { _listeners.Add( call ); }
		public void RemoveListener( UnityAction<T0> call ) { _listeners.Remove( call ); }

		// A scene's listener that takes the event's value.
		public void AddPersistentListener( UnityAction<T0> call ) { AddPersistentCall( call, null ); }

		public void Invoke( T0 arg0 )
		{
			InvokePersistentCalls( arg0 );
			foreach( UnityAction<T0> a in _listeners.ToArray() )
				a( arg0 );
		}
	}
}

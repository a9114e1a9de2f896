// Stand-in for the Unity engine (UnityEngine): the base of the game's scripts, with coroutines and Invoke.
using System.Collections;
using System.Reflection;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		internal bool _awoken;
		internal bool _started;

		public Coroutine StartCoroutine( IEnumerator routine ) { return Engine.StartCoroutine( this, routine ); }

		public Coroutine StartCoroutine( string methodName )
		{
			MethodInfo m = GetType().GetMethod( methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic );
			// A method that is not found throws here, while Unity logs an error instead.
			return StartCoroutine( (IEnumerator)m.Invoke( this, null ) );
		}

		public void StopCoroutine( IEnumerator routine ) { Engine.StopCoroutines( this, routine, null ); }
		public void StopCoroutine( Coroutine routine ) { Engine.StopCoroutines( this, null, routine ); }
		public void StopAllCoroutines() { Engine.StopCoroutines( this, null, null ); }

		public void Invoke( string methodName, float time ) { StartCoroutine( InvokeLater( methodName, time, -1f ) ); }
		public void InvokeRepeating( string methodName, float time, float repeatRate ) { StartCoroutine( InvokeLater( methodName, time, repeatRate ) ); }
		public void CancelInvoke() { Engine.StopCoroutines( this, null, null, true ); }

		internal IEnumerator InvokeLater( string methodName, float time, float repeatRate )
		{
			yield return new WaitForSeconds( time );
			do
			{
				Engine.Call( this, methodName );
				if( repeatRate >= 0f )
					yield return new WaitForSeconds( repeatRate );
			}
			while( repeatRate >= 0f );
		}

		public static void print( object message ) { Debug.Log( message ); }
	}
}

// Stand-in for the Unity engine (UnityEngine): the Java bridge of Android players. There is no Java side: calls do
// nothing; a call that answers a Java object answers a new bridge object, other calls answer the default value.
using System;

namespace UnityEngine
{
	public delegate void AndroidJavaRunnable();

	public class AndroidJavaObject : IDisposable
	{
		public AndroidJavaObject( string className, params object[] args ) { }

		private static T Answer<T>() { return typeof( T ) == typeof( AndroidJavaObject ) ? (T)(object)new AndroidJavaObject( "java.lang.Object" ) : default( T ); }

		public void Call( string methodName, params object[] args ) { }
		public T Call<T>( string methodName, params object[] args ) { return Answer<T>(); }
		public T CallStatic<T>( string methodName, params object[] args ) { return Answer<T>(); }
		public T GetStatic<T>( string fieldName ) { return Answer<T>(); }
		public void Dispose() { }
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass( string className ) : base( className ) { }
	}
}

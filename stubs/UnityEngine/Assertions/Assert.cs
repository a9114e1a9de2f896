// Stand-in for the Unity engine (UnityEngine.Assertions): assertions that throw on failure.
using System;

namespace UnityEngine.Assertions
{
	public class AssertionException : Exception
	{
		public AssertionException( string message, string userMessage ) : base( userMessage != null ? message + "\n" + userMessage : message ) { }
	}

	public static class Assert
	{
		public static void IsTrue( bool condition, string message )
		{
			if( !condition )
				throw new AssertionException( "Value was False", message );
		}
	}
}

// Stand-in for the Unity engine (UnityEngine): the console log; messages go to standard output and to Application's log event.
using System;

namespace UnityEngine
{
	public static class Debug
	{
		public static bool isDebugBuild { get { return true; } }

		public static void Log( object message ) { Write( message, LogType.Log ); }
		public static void LogWarning( object message ) { Write( message, LogType.Warning ); }
		public static void LogError( object message ) { Write( message, LogType.Error ); }
		public static void LogException( Exception exception ) { Write( exception, LogType.Exception ); }
		/// <summary>
		/// The context object is dropped here, while Unity uses it to link the message to that
		/// object in the editor.
		/// </summary>
		public static void Log( object message, Object context ) { Log( message ); }
		public static void LogWarning( object message, Object context ) { LogWarning( message ); }
		public static void LogError( object message, Object context ) { LogError( message ); }

		private static void Write( object message, LogType type )
		{
			string text = message == null ? "Null" : message.ToString();
			Console.WriteLine( ( type == LogType.Log ? "" : type + ": " ) + text );
			Application.RaiseLog( text, type == LogType.Exception ? message.ToString() : Environment.StackTrace, type );
		}
	}

	public enum LogType
	{
		Error,
		Assert,
		Warning,
		Log,
		Exception
	}
}

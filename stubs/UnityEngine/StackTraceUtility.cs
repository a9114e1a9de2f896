// Stand-in for the Unity engine (UnityEngine): the current stack trace as text.
namespace UnityEngine
{
	public static class StackTraceUtility
	{
		public static string ExtractStackTrace() { return new System.Diagnostics.StackTrace( 1, true ).ToString(); }
	}
}

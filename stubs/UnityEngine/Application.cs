// Stand-in for the Unity engine (UnityEngine): the running player, its folders on this machine and its log event.
using System;
using System.IO;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		OSXEditor = 0,
		OSXPlayer = 1,
		WindowsPlayer = 2,
		WindowsEditor = 7,
		IPhonePlayer = 8,
		Android = 11,
		LinuxPlayer = 13
	}

	public enum NetworkReachability
	{
		NotReachable,
		ReachableViaCarrierDataNetwork,
		ReachableViaLocalAreaNetwork
	}

	public static class Application
	{
		public delegate void LogCallback( string condition, string stackTrace, LogType type );

		public static event LogCallback logMessageReceivedThreaded;

		public static string streamingAssetsPath { get; set; } = Path.Combine( AppContext.BaseDirectory, "StreamingAssets" );
		public static string persistentDataPath { get; set; } = Path.Combine( Path.GetTempPath(), "ZenKoi" );
		public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
		public static RuntimePlatform platform { get; set; } = RuntimePlatform.Android;
		public static string identifier { get { return "com.zenkoi.game"; } }
		public static string absoluteURL { get { return string.Empty; } }
		public static bool isPlaying { get { return true; } }
		public static bool isMobilePlatform { get { return platform == RuntimePlatform.Android || platform == RuntimePlatform.IPhonePlayer; } }
		public static bool isConsolePlatform { get { return false; } }
		public static bool isWebPlayer { get { return false; } }
		public static int targetFrameRate { get; set; } = -1;
		public static bool hasQuit { get; private set; }
		public static string lastOpenedURL { get; private set; }

		/// <summary>
		/// Quit only sets hasQuit, which the engine's frame answers with OnApplicationQuit, while
		/// Unity shuts the player down.
		/// </summary>
		public static void Quit() { hasQuit = true; }

		/// <summary>
		/// The URL is only kept in lastOpenedURL, while Unity opens it.
		/// </summary>
		public static void OpenURL( string url ) { lastOpenedURL = url; }

		internal static void RaiseLog( string condition, string stackTrace, LogType type )
		{
			logMessageReceivedThreaded?.Invoke( condition, stackTrace, type );
		}
	}
}

// Stand-in for the Unity engine (UnityEngine): the device the game runs on (this machine).
using System;

namespace UnityEngine
{
	public static class SystemInfo
	{
		public static string deviceUniqueIdentifier { get { return Environment.MachineName.GetHashCode().ToString( "x8" ); } }
		public static string deviceModel { get { return "Stand-in device"; } }
		public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }
	}
}

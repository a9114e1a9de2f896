// Stand-in for Google Play Games plugin for Unity (GooglePlayGames): activates; nobody is signed in, so sign-in answers false.
using System;

namespace GooglePlayGames
{
	public class PlayGamesPlatform
	{
		private static PlayGamesPlatform _instance;

		public static bool DebugLogEnabled { get; set; }

		public static PlayGamesPlatform Instance { get { return _instance ?? (_instance = new PlayGamesPlatform()); } }

		public PlayGamesLocalUser localUser { get; } = new PlayGamesLocalUser();

		public static PlayGamesPlatform Activate()
		{
			return Instance;
		}

		public void Authenticate(Action<bool> inCallback, bool inSilent)
		{
			inCallback?.Invoke(false);
		}

		public void SignOut()
		{
		}
	}
}

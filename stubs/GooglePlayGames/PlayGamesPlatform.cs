// Stand-in for Google Play Games plugin for Unity (GooglePlayGames): activated, it is the social platform (UnityEngine.Social).
// Authentication signs in the local user (a silent one only keeps a sign-in already made); sign-out signs out. Achievement
// progress and scores reported while signed in are kept (Achievements, Scores: the best of each) and answered done; its own
// screens (achievements, leaderboards) show nothing.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
	public class PlayGamesPlatform : ISocialPlatform
	{
		private static PlayGamesPlatform _instance;

		public static bool DebugLogEnabled { get; set; }

		public static PlayGamesPlatform Instance { get { return _instance ?? (_instance = new PlayGamesPlatform()); } }

		public PlayGamesLocalUser localUser { get; } = new PlayGamesLocalUser();

		ILocalUser ISocialPlatform.localUser { get { return localUser; } }

		public Dictionary<string, double> Achievements { get; } = new Dictionary<string, double>();

		public Dictionary<string, long> Scores { get; } = new Dictionary<string, long>();

		public static PlayGamesPlatform Activate()
		{
			Social.Active = Instance;
			return Instance;
		}

		public void Authenticate(Action<bool> inCallback, bool inSilent)
		{
			localUser.authenticated |= !inSilent;
			inCallback?.Invoke(localUser.authenticated);
		}

		public void SignOut()
		{
			localUser.authenticated = false;
		}

		public void ReportProgress(string inAchievementId, double inProgress, Action<bool> inCallback)
		{
			Keep(Achievements, inAchievementId, inProgress, inCallback);
		}

		public void ReportScore(long inScore, string inBoard, Action<bool> inCallback)
		{
			Keep(Scores, inBoard, inScore, inCallback);
		}

		// While signed in, the best reported of each is kept and the report answered done.
		private void Keep<T>(Dictionary<string, T> inKept, string inId, T inValue, Action<bool> inCallback) where T : IComparable<T>
		{
			T kept;
			if (localUser.authenticated && (!inKept.TryGetValue(inId, out kept) || kept.CompareTo(inValue) < 0))
			{
				inKept[inId] = inValue;
			}
			inCallback?.Invoke(localUser.authenticated);
		}

		public void ShowAchievementsUI()
		{
		}

		public void ShowLeaderboardUI()
		{
		}
	}
}

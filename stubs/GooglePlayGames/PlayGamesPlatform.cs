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
			if (localUser.authenticated)
			{
				double kept;
				Achievements[inAchievementId] = Achievements.TryGetValue(inAchievementId, out kept) ? Math.Max(kept, inProgress) : inProgress;
			}
			inCallback?.Invoke(localUser.authenticated);
		}

		public void ReportScore(long inScore, string inBoard, Action<bool> inCallback)
		{
			if (localUser.authenticated)
			{
				long kept;
				Scores[inBoard] = Scores.TryGetValue(inBoard, out kept) ? Math.Max(kept, inScore) : inScore;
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

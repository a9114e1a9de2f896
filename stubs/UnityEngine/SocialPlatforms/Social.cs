// Stand-in for the Unity engine (UnityEngine.SocialPlatforms and UnityEngine.Social): the default social platform.
// Nobody is signed in: sign-in and reports answer false; the UI calls do nothing.
using System;

namespace UnityEngine.SocialPlatforms
{
	public interface ILocalUser
	{
		bool authenticated { get; }
		void Authenticate( Action<bool> callback );
	}

	public interface IAchievement
	{
		string id { get; set; }
		double percentCompleted { get; set; }
		void ReportProgress( Action<bool> callback );
	}

	internal sealed class LocalUser : ILocalUser
	{
		public bool authenticated { get { return false; } }
		public void Authenticate( Action<bool> callback ) { callback?.Invoke( false ); }
	}

	internal sealed class Achievement : IAchievement
	{
		public string id { get; set; }
		public double percentCompleted { get; set; }
		public void ReportProgress( Action<bool> callback ) { Social.ReportProgress( id, percentCompleted, callback ); }
	}
}

namespace UnityEngine
{
	using UnityEngine.SocialPlatforms;

	public static class Social
	{
		public static ILocalUser localUser { get; } = new LocalUser();

		public static IAchievement CreateAchievement() { return new Achievement(); }
		public static void ReportProgress( string achievementID, double progress, Action<bool> callback ) { callback?.Invoke( localUser.authenticated ); }
		public static void ReportScore( long score, string board, Action<bool> callback ) { callback?.Invoke( localUser.authenticated ); }
		public static void ShowAchievementsUI() { }
		public static void ShowLeaderboardUI() { }
	}
}

// Stand-in for the Unity engine (UnityEngine.SocialPlatforms and UnityEngine.Social): the active social platform answers.
// The default one has nobody signed in: reports answer false; the UI calls do nothing. A platform plugin makes itself active.
using System;

namespace UnityEngine.SocialPlatforms
{
	/// <summary>
	/// This local user has no Authenticate, so nobody can sign in, unlike Unity's ILocalUser.
	/// </summary>
	public interface ILocalUser
	{
		bool authenticated { get; }
	}

	public interface IAchievement
	{
		string id { get; set; }
		double percentCompleted { get; set; }
		void ReportProgress( Action<bool> callback );
	}

	public interface ISocialPlatform
	{
		ILocalUser localUser { get; }
		void ReportProgress( string achievementID, double progress, Action<bool> callback );
		void ReportScore( long score, string board, Action<bool> callback );
		void ShowAchievementsUI();
		void ShowLeaderboardUI();
	}

	internal sealed class LocalUser : ILocalUser
	{
		public bool authenticated { get { return false; } }
	}

	internal sealed class Local : ISocialPlatform
	{
		public ILocalUser localUser { get; } = new LocalUser();
		public void ReportProgress( string achievementID, double progress, Action<bool> callback ) { callback?.Invoke( false ); }
		public void ReportScore( long score, string board, Action<bool> callback ) { callback?.Invoke( false ); }
		public void ShowAchievementsUI() { }
		public void ShowLeaderboardUI() { }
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
		internal static ISocialPlatform Active { get; set; } = new Local();

		public static ILocalUser localUser { get { return Active.localUser; } }

		public static IAchievement CreateAchievement() { return new Achievement(); }
		public static void ReportProgress( string achievementID, double progress, Action<bool> callback ) { Active.ReportProgress( achievementID, progress, callback ); }
		public static void ReportScore( long score, string board, Action<bool> callback ) { Active.ReportScore( score, board, callback ); }
		public static void ShowAchievementsUI() { Active.ShowAchievementsUI(); }
		public static void ShowLeaderboardUI() { Active.ShowLeaderboardUI(); }
	}
}

// Stand-in for Google Play Games plugin for Unity (GooglePlayGames): the local player, the stand-in's one account; its id
// is known while signed in.
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
	public class PlayGamesLocalUser : ILocalUser
	{
		private const string ID = "g04110000000000000001";

		public bool authenticated { get; internal set; }

		public string id { get { return authenticated ? ID : string.Empty; } }
	}
}

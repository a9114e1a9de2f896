// Stand-in for Google Play Games plugin for Unity (GooglePlayGames): the local player, never signed in here.
namespace GooglePlayGames
{
	public class PlayGamesLocalUser
	{
		public string id { get { return string.Empty; } }
	}
}

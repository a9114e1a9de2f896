using Xunit;

// The loading scene boots the game through the stand-in server to the main scene, and the game starts
// with the server's player data; with the server down at first, the game shows its retry alert.
[Collection( "Played game" )]
public class StartTests
{
	[Fact]
	public void LoadingSceneBootsTheGameWithTheServersData()
	{
		TestGame.Play();
		// The game was first started with the server down and showed its retry alert.
		Assert.Contains( "Cannot connect to game server", TestGame.AlertWhileServerDown );
		Assert.NotNull( GameClass.Obj.PondData );
		Assert.NotNull( GameClass.Obj.GemsData );
		Assert.NotNull( GameClass.Obj.ItemData );
		Assert.True( lib.locale.Loc.Loaded );
		GameDataClass data = GameClass.Obj.GameData;
		// Nothing is left unsent to the server once the game has started.
		Assert.False( data.HasPendingData );
		Assert.Equal( TestGame.Server.Player.Pearls, data.PremiumCurrency );
		Assert.Equal( TestGame.Server.Player.Fish.Count, data.FishList.Count );
	}
}

using Xunit;

// Job 1: the loading scene boots the game through the stand-in server to the main scene.
public class StartTests
{
	[Fact]
	public void LoadingSceneBootsTheGameWithTheServersData()
	{
		TestGame.Boot();
		Assert.Contains( "Cannot connect to game server", TestGame.AlertWhileServerDown );
		Assert.NotNull( GameClass.Obj.PondData );
		Assert.NotNull( GameClass.Obj.GemsData );
		Assert.NotNull( GameClass.Obj.ItemData );
		Assert.True( lib.locale.Loc.Loaded );
	}
}

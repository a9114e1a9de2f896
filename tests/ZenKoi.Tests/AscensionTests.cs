using System.Reflection;
using UnityEngine;
using Xunit;

// The koi ascends: a koi that crafts and opens its portals ascends at its last, its cutscene plays and its dragon
// is recorded, on the server too, with its reward.
[Collection( "Played game" )]
public class AscensionTests : PondScene.Kept
{
	[Fact]
	public void AKoiOpeningItsLastPortalAscendsAndItsDragonIsRecorded()
	{
		GameDataClass data = GameClass.Obj.GameData;
		// Everything this test changes, in the game data and on the server, is saved here and put
		// back in finally. The test class joins the shared "Played game" collection, so later
		// tests there see the same game.
		int ascends = data.NumAscensions, points = data.DragonPoints, pearls = data.PremiumCurrency;
		uint dragons = data.DragonCollection[0], before = data.PreAscensionMask;
		GameServer.GameServerPlayer server = TestGame.Server.Player;
		string serverKoi = server.Fish[1];
		int[] serverKept = { server.Ascends, server.Awakens, server.Pearls, server.DragonPoints, data.Awakens, server.CurrentFishId };
		GeneticsClass koi = PondScene.Koi( 1, 0, 1, 2, 948, "1-0", 10, 10 );	// the first koi, fast and agile, ascends past its second portal
		PondScene.Enter( koi );
		try
		{
			// Its first portal opens: the server moves it on to its second, which it crafts and swims to.
			GemTests.CraftAndOpenThePortal();
			Assert.True( TestGame.RunUntil( () => koi.Gems.PortalLevel == 2 && !koi.Gems.PortalOpened, 600 ) );
			// Field 12 of the server's koi string, split on '~', holds its portal, now moved on to
			// 2-0.
			Assert.Equal( "2-0", TestGame.Server.Player.Fish[1].Split( '~' )[12] );
			GemTests.CraftAndOpenThePortal();
			Assert.True( TestGame.RunUntil( () => PondClass.Obj.IsAscending, 1500 ) );
			Component scene = (Component)Program.Field( PondClass.Obj, "_activeCutscene" );
			Assert.True( TestGame.RunUntil( () => scene.gameObject.activeSelf, 60 ) );	// its animation shows at the koi's head
			Assert.Equal( ascends + 1, data.NumAscensions );
			// The dragon's bit in the first collection word is 1 * NUMBER_SPOT_COLOR + 2.
			Assert.NotEqual( 0u, data.DragonCollection[0] & ( 1u << ( 1 * GeneticsClass.NUMBER_SPOT_COLOR + 2 ) ) );
			Assert.Null( data.CurrentPondFish );
			Assert.Equal( serverKept[4] + 1, data.Awakens );	// the ascension's reward holds an awaken orb
			// This waits until the pending ascension message has cleared. Only then are the
			// server's counts final.
			Assert.True( TestGame.RunUntilServer( () => Program.Field( PondClass.Obj, "_pendingAscensionMessage" ) == null, 300 ) );
			Assert.Equal( new[] { serverKept[0] + 1, serverKept[1] + 1 }, new[] { server.Ascends, server.Awakens } );	// the server records it too
			Assert.False( server.Fish.ContainsKey( 1 ) );
			Assert.Empty( Engine.Exceptions );
		}
		finally
		{
			// The cutscene is detached from the pond before it is disposed, and the static
			// OnCompleted is cleared, so that neither reaches a later test.
			CutsceneBaseClass cutscene = (CutsceneBaseClass)Program.Field( PondClass.Obj, "_activeCutscene" );
			Program.SetField( PondClass.Obj, "_activeCutscene", null );
			cutscene?.Dispose();
			typeof( CutsceneBaseClass ).GetField( "OnCompleted", BindingFlags.Static | BindingFlags.NonPublic ).SetValue( null, null );
			// The ascension count is put back through its field _ascends.
			Program.SetField( data, "_ascends", ascends );
			data.DragonPoints = points;
			data.PremiumCurrency = pearls;
			data.DragonCollection[0] = dragons;
			data.PreAscensionMask = before;
			data.Awakens = serverKept[4];
			server.Fish[1] = serverKoi;
			server.Ascends = serverKept[0];
			server.Awakens = serverKept[1];
			server.Pearls = serverKept[2];
			server.DragonPoints = serverKept[3];
			server.CurrentFishId = serverKept[5];
		}
	}
}

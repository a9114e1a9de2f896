using System.Reflection;
using UnityEngine;
using Xunit;

// Job 6 (the koi ascends): a koi that opens its last portal ascends, its cutscene plays and its dragon is recorded.
[Collection( "Played game" )]
public class AscensionTests : PondScene.Kept
{
	[Fact]
	public void AKoiOpeningItsLastPortalAscendsAndItsDragonIsRecorded()
	{
		GameDataClass data = GameClass.Obj.GameData;
		int ascends = data.NumAscensions, points = data.DragonPoints, pearls = data.PremiumCurrency;
		uint dragons = data.DragonCollection[0], before = data.PreAscensionMask;
		GeneticsClass koi = PondScene.Koi( 1, 0, 1, 2, 948 );	// the first koi ascends past its second portal
		PondScene.Enter( koi );
		try
		{
			// Its second portal crafted (the gems data has rows and prey for level 1 only), the koi swims to it.
			koi.Gems.InitialiseFromLevel( 2 );
			Program.SetField( PondClass.Obj, "_gemPortalProximityCheckStarted", true );
			PondClass.Obj.SetFishDestination( DecoratorManagerClass.Obj.Symbols[0] );
			Assert.True( TestGame.RunUntil( () => PondClass.Obj.IsAscending, 1500 ) );
			Component scene = (Component)Program.Field( PondClass.Obj, "_activeCutscene" );
			Assert.True( TestGame.RunUntil( () => scene.gameObject.activeSelf, 60 ) );	// its animation shows at the koi's head
			Assert.Equal( ascends + 1, data.NumAscensions );
			Assert.NotEqual( 0u, data.DragonCollection[0] & ( 1u << ( 1 * GeneticsClass.NUMBER_SPOT_COLOR + 2 ) ) );
			Assert.Null( data.CurrentPondFish );
			Assert.True( TestGame.RunUntil( () => Program.Field( PondClass.Obj, "_pendingAscensionMessage" ) == null, 300 ) );
			Assert.Empty( Engine.Exceptions );
		}
		finally
		{
			CutsceneBaseClass cutscene = (CutsceneBaseClass)Program.Field( PondClass.Obj, "_activeCutscene" );
			Program.SetField( PondClass.Obj, "_activeCutscene", null );
			cutscene?.Dispose();
			typeof( CutsceneBaseClass ).GetField( "OnCompleted", BindingFlags.Static | BindingFlags.NonPublic ).SetValue( null, null );
			Program.SetField( data, "_ascends", ascends );
			data.DragonPoints = points;
			data.PremiumCurrency = pearls;
			data.DragonCollection[0] = dragons;
			data.PreAscensionMask = before;
		}
	}
}

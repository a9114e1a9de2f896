using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

// Jobs 3 and 4: breeding koi and laying eggs; incubating and hatching eggs. The game server stand-in offers no mates
// and hatches no eggs: its answers for those (partner, MATE, EGG) are handed to the game's tick handler.
[Collection( "Played game" )]
public class EggTests : PondScene.Kept
{
	private static YieldEggAnimationClass HatchAnimation()
	{
		return PondClass.Obj.Environment.GetComponentInChildren<YieldEggAnimationClass>();
	}

	// The hatch animation plays: at its midpoint the koi hatches, at its end the animation is put away.
	private static void Hatch()
	{
		Assert.True( TestGame.RunUntil( () => HatchAnimation() == null, 90 ) );
	}

	[Fact]
	public void AnAdultKoiMatesWithTheServersPartnerAndLaysAnEggShowingItsPossibleOffspring()
	{
		GeneticsClass koi = PondScene.Koi( 2, 0, 1, 2, 442 ), mate = PondScene.Koi( 7, 1, 3, 5, 500 );
		PondScene.Enter( koi );
		Array.Clear( GameClass.Obj.GameData.FishCollection, 0, GameClass.Obj.GameData.FishCollection.Length );	// the collection holds the koi alone
		GameClass.Obj.GameData.RegisterFishInCollection( koi );
		Engine.Frames( 30 );
		PondScene.ServerAnswers( "partner=" + mate.ToFullString() + "|2" );
		PartnerFishClass partner = PondClass.Obj.PartnerFish;
		Assert.Equal( PartnerFishClass.WOOING, partner.State );
		Assert.True( TestGame.RunUntil( () => PondClass.Obj.IsMating, 900 ) );

		PondScene.ServerAnswers( "MATE=1|2|41|" + koi.ToFullString() + "|" + mate.ToFullString() );
		EggClass egg = PondClass.Obj.Egg;
		Assert.Equal( EggClass.EggMode.INCUBATING, egg.Mode );
		Assert.Equal( koi.ToFullString(), egg.Data.SVR_triggerFishData );
		Assert.Equal( mate.ToFullString(), egg.Data.SVR_partnerData );
		Assert.Equal( PartnerFishClass.LEAVING, partner.State );
		PopupNewEggClass popup = GameController.Obj.GetPopup<PopupNewEggClass>();
		PossibleOffspringsDiagramClass diagram = (PossibleOffspringsDiagramClass)Program.Field( popup, "_offspringsDiagram" );
		FishAnimationClass[] shown = null;
		Assert.True( TestGame.RunUntil( () => ( shown = diagram.GetComponentsInChildren<FishAnimationClass>() ).Length == 10, 120 ) );

		// Each offspring takes its pattern, base and spot colour from one parent or the other: all eight mixes show,
		// and the one in the collection (the koi's own) is ticked.
		HashSet<string> mixes = new HashSet<string>();
		foreach( GeneticsClass offspring in (List<GeneticsClass>)Program.Field( diagram, "_permutations" ) )
			mixes.Add( offspring.SkinPatternIndex + "" + offspring.ColourBaseIndex + offspring.ColourSpotIndex );
		Assert.Equal( new HashSet<string> { "012", "112", "015", "115", "032", "132", "035", "135" }, mixes );
		Assert.Single( diagram.GetComponentsInChildren<UnityEngine.UI.Image>(), tick => tick.name == "Tick" );

		popup.AddToEggListButtonHandler();
		Assert.Equal( 41, GameClass.Obj.GameData.EggList.Find( e => e.Egid == 41 ).Egid );
		Assert.Null( GameClass.Obj.GameData.NewEgg );
	}

	[Fact]
	public void AReadyEggHatchesFromItsDetailsIntoAFishSlot()
	{
		GeneticsClass koi = PondScene.Koi( 2, 0, 1, 2, 442 ), hatchling = PondScene.Koi( 9, 1, 1, 5, 0 );
		PondScene.Enter( koi );
		GameDataClass data = GameClass.Obj.GameData;
		EggDataClass ready = new EggDataClass( 51, koi, PondScene.Koi( 7, 1, 3, 5, 500 ), GameClass.Obj.ServerTimeNow - 5401 );
		data.AddEggToList( ready );
		ScreenEggDetailsClass details = GameController.Obj.GetScreen<ScreenEggDetailsClass>();
		details.SetContext( ready );
		GameController.Obj.screenNavigator.PushScreen( details, true );
		details.HatchReadyKoiButtonTriggered();
		Assert.DoesNotContain( ready, data.EggList );
		Assert.True( TestGame.RunUntil( () => PondClass.Obj.Egg != null && PondClass.Obj.Egg.Mode == EggClass.EggMode.HATCH_TO_FISH, 60 ) );

		PondScene.ServerAnswers( "EGG=51|" + hatchling.ToFullString() );
		Assert.Equal( hatchling.ToFullString(), data.FishList[1].ToFullString() );
		Assert.True( TestGame.RunUntil( () => HatchAnimation() != null, 450 ) );
		Hatch();
		Assert.Null( PondClass.Obj.Egg );
		BabyFishClass baby = PondClass.Obj.GetComponentInChildren<BabyFishClass>();
		Assert.Equal( hatchling.ToFullString(), baby.Genetics.ToFullString() );
		Assert.Empty( Engine.Exceptions );
	}

	[Fact]
	public void TheFirstKoisEggIncubatesTenSecondsAndHatchesIntoIt()
	{
		GeneticsClass first = PondScene.Koi( 1, 0, 0, 2, 0 );
		PondScene.Enter( first );
		Assert.Null( PondClass.Obj.Fish );	// its parents swim in the pond and mate
		Assert.True( TestGame.RunUntil( () => PondClass.Obj.Egg != null, 600 ) );
		EggClass egg = PondClass.Obj.Egg;
		Assert.Equal( EggClass.EggMode.GAME_INTRO_SEQUENCE, egg.Mode );
		Assert.Equal( 10, egg.Data.IncubationSeconds );
		int laid = Time.frameCount;
		Assert.True( TestGame.RunUntil( () => egg.Genetics != null, 400 ) );
		Assert.InRange( Time.frameCount - laid, 299, 302 );
		Assert.True( TestGame.RunUntil( () => HatchAnimation() != null, 10 ) );
		Hatch();
		Assert.Same( first, PondClass.Obj.Fish.Genetics );
		Assert.Null( PondClass.Obj.Egg );
	}

	[Fact]
	public void EggTimesFollowTheParentsPatternsAndHatchingNowCostsPerInterval()
	{
		GeneticsClass kohaku = PondScene.Koi( 2, 0, 1, 2, 0 ), showa = PondScene.Koi( 3, 1, 1, 2, 0 );
		int now = GameClass.Obj.ServerTimeNow;
		Assert.Equal( 3600, new EggDataClass( 1, kohaku, kohaku, now ).IncubationSeconds );
		Assert.Equal( 5400, new EggDataClass( 1, kohaku, showa, now ).IncubationSeconds );
		Assert.Equal( 7200, new EggDataClass( 1, showa, showa, now ).IncubationSeconds );
		Assert.Equal( 10, new EggDataClass( -1, (GeneticsClass)null, null, now ).IncubationSeconds );
		EggDataClass egg = new EggDataClass( 1, kohaku, kohaku, now - 1800 );
		Assert.InRange( egg.ClientSecondsRemainingUntilHatch, 1790, 1800 );
		Assert.InRange( egg.PercentageOfIncubationComplete, 0.49f, 0.51f );
		foreach( int[] leftAndCost in new[] { new[] { 3000, 6 }, new[] { 1000, 2 }, new[] { 100, 1 } } )	// 600 s a pearl
			Assert.Equal( leftAndCost[1], new EggDataClass( 1, kohaku, kohaku, now - 3600 + leftAndCost[0] ).HatchNowCost );
		Assert.True( new EggDataClass( 1, kohaku, kohaku, now - 3601 ).ClientSecondsRemainingUntilHatch < 0 );
	}

	[Fact]
	public void AFullEggListSaysSoAndNoMateComes()
	{
		GeneticsClass koi = PondScene.Koi( 2, 0, 1, 2, 442 );
		PondScene.Enter( koi );
		GameDataClass data = GameClass.Obj.GameData;
		data.EggList.Clear();
		for( int i = 0; i < 8; ++i )
			data.AddEggToList( new EggDataClass( 60 + i, koi, koi, GameClass.Obj.ServerTimeNow ) );
		PondScene.ServerAnswers( "partner=EggSlotsFull|2" );
		Assert.NotNull( PondClass.Obj.InfoPanelController.GetFirstInfoPanelOfType( typeof( InfoPanelEggsListFullClass ) ) );
		Assert.Equal( "No mate will come if your eggs list is full.", ScreenPondClass.Obj.TextRiser.GetComponent<UnityEngine.UI.Text>().text );
		Assert.Null( PondClass.Obj.PartnerFish );
		Assert.True( koi.Session.IsActionAlreadyAdded( "SPURN|2" ) );	// the server gives something else instead

		data.EggList.RemoveAt( 0 );
		PondScene.Enter( koi );
		Assert.True( TestGame.RunUntil( () => PondClass.Obj.InfoPanelController.GetFirstInfoPanelOfType( typeof( InfoPanelEggsListFullClass ) ) == null, 120 ) );
	}
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using UnityEngine.UI;
using lib.utils;
using Xunit;

// Breeding koi and laying eggs; incubating and hatching eggs, through the game server stand-in's answers
// (partner, MATE, EGG) to the game's ticks.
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
		// 90 frames cover the whole hatch animation.
		Assert.True( TestGame.RunUntil( () => HatchAnimation() == null, 90 ) );
	}

	// The game's tick goes out now, as its timer sends it; frames run until its answer, and any other the game awaits,
	// has been handled.
	private static void Tick()
	{
		// The tick is sent at once here, without waiting for its timer.
		QueuedServerMessageClass tick = GameClass.Obj.CommunicationsTickHandler();
		bool answered = false;
		tick.ServerResponseForQueuedMessage += ( o, e ) => answered = true;
		// The answer alone is not enough: any messages the game sends because of it must be
		// handled too.
		Assert.True( TestGame.RunUntilServer( () => answered && NothingAwaited(), 600 ) );
	}

	// No message of the game waits to go to the server or for its answer.
	private static bool NothingAwaited()
	{
		ServerInterfaceClass server = GameClass.Obj.ServerPhp;
		return server.QueuedMessagesCount == 0 && !server.AwaitingQueuedMessageResponse;
	}

	[Fact]
	public void AnAdultKoiIsOfferedAPartnerMatesAndLaysAnEggShowingItsPossibleOffspring()
	{
		GeneticsClass koi = PondScene.Koi( 2, 0, 1, 2, 690 );	// 4 xp short of halfway to level 5
		PondScene.Enter( koi );
		Array.Clear( GameClass.Obj.GameData.FishCollection, 0, GameClass.Obj.GameData.FishCollection.Length );	// the collection holds the koi alone
		GameClass.Obj.GameData.RegisterFishInCollection( koi );
		PreyBaseClass prey = null;
		// A live prey is found before the tick, so the koi can eat it once the partner has been
		// offered.
		Assert.True( TestGame.RunUntil( () => ( prey = PondClass.Obj.PreyManager.InUsePreys.Find( p => !p.IsDead ) ) != null, 600 ) );
		Tick();	// the server offers the adult koi a partner
		PartnerFishClass partner = PondClass.Obj.PartnerFish;
		GeneticsClass mate = partner.Genetics;
		Assert.Equal( PartnerFishClass.WOOING, partner.State );
		Assert.Equal( 2, partner.TriggerFid );

		// The koi passes halfway to its next level: the tick the game sends for it lays no egg while the partner woos.
		int eggs = TestGame.Server.Player.Eggs.Count;
		PondClass.Obj.Fish.Eat( prey );
		// The tick for passing halfway must go out and come back before the server's egg count is
		// compared.
		Assert.True( TestGame.RunUntilServer( NothingAwaited, 600 ) );
		Assert.Equal( eggs, TestGame.Server.Player.Eggs.Count );
		Assert.Null( GameClass.Obj.GameData.NewEgg );
		Assert.True( TestGame.RunUntil( () => PondClass.Obj.IsMating, 900 ) );

		// Mating sends a tick: the server lays their egg, keeps it, and it incubates for its time from now.
		Assert.True( TestGame.RunUntil( () => PondClass.Obj.Egg != null, 600 ) );
		EggClass egg = PondClass.Obj.Egg;
		Assert.Equal( EggClass.EggMode.INCUBATING, egg.Mode );
		Assert.Equal( koi.ToFullString(), egg.Data.SVR_triggerFishData );
		Assert.Equal( mate.ToFullString(), egg.Data.SVR_partnerData );
		// The egg was just laid, so at most IncubationSeconds remain; the 60 s leave room for the
		// frames run since.
		Assert.InRange( egg.Data.ClientSecondsRemainingUntilHatch, egg.Data.IncubationSeconds - 60, egg.Data.IncubationSeconds );
		Assert.True( TestGame.Server.Player.Eggs.ContainsKey( egg.Data.Egid ) );
		Assert.Equal( PartnerFishClass.LEAVING, partner.State );

		PopupNewEggClass popup = GameController.Obj.GetPopup<PopupNewEggClass>();
		PossibleOffspringsDiagramClass diagram = (PossibleOffspringsDiagramClass)Program.Field( popup, "_offspringsDiagram" );

		// Each offspring takes its pattern, base and spot colour from one parent or the other: every mix shows once, and
		// the one in the collection (the koi's own) is ticked.
		HashSet<string> mixes = new HashSet<string>(), shown = new HashSet<string>();
		// There are at most 2 × 2 × 2 = 8 mixes. Where the parents share a value the set drops
		// repeats, so only 4 remain when just the patterns differ.
		foreach( int pattern in new[] { koi.SkinPatternIndex, mate.SkinPatternIndex } )
			foreach( int colour in new[] { koi.ColourBaseIndex, mate.ColourBaseIndex } )
				foreach( int spot in new[] { koi.ColourSpotIndex, mate.ColourSpotIndex } )
					mixes.Add( pattern + "," + colour + "," + spot );
		// The diagram shows the two parents, then one fish per mix.
		Assert.True( TestGame.RunUntil( () => diagram.GetComponentsInChildren<FishAnimationClass>().Length == 2 + mixes.Count, 120 ) );
		foreach( GeneticsClass offspring in (List<GeneticsClass>)Program.Field( diagram, "_permutations" ) )
			shown.Add( offspring.SkinPatternIndex + "," + offspring.ColourBaseIndex + "," + offspring.ColourSpotIndex );
		Assert.Equal( mixes, shown );
		// The collection holds only the koi, so only its own mix carries the tick.
		Assert.Single( diagram.GetComponentsInChildren<UnityEngine.UI.Image>(), tick => tick.name == "Tick" );

		popup.AddToEggListButtonHandler();
		Assert.Contains( egg.Data, GameClass.Obj.GameData.EggList );
		Assert.Null( GameClass.Obj.GameData.NewEgg );
		// The server's player record outlasts the test, so this egg is taken out of it.
		TestGame.Server.Player.Eggs.Remove( egg.Data.Egid );
	}

	// The server's offer comes while the player is in the menus, the pond hidden: back in the pond, the partner woos the koi
	// (swims to it).
	[Fact]
	public void APartnerOfferedWhileThePondIsHiddenWoosTheKoiInThePond()
	{
		PondScene.Enter( PondScene.Koi( 2, 0, 1, 2, 442 ) );
		// In the main menu the pond is hidden before the tick brings the offer.
		ScreenMainMenuClass menu = UiTests.TapTo<ScreenMainMenuClass>( GameController.Obj.GetScreen<ScreenPondClass>(), "_backButton" );
		Assert.False( PondClass.Obj.gameObject.activeSelf );
		Tick();
		UiTests.TapTo<ScreenPondClass>( menu, "_toPondButton" );
		PartnerFishClass partner = PondClass.Obj.PartnerFish;
		Assert.Equal( PartnerFishClass.WOOING, partner.State );
		// Within 200 units, the partner has reached the koi.
		Assert.True( TestGame.RunUntil( () => Vector2.Distance( new Vector2( partner.x, partner.y ), new Vector2( PondClass.Obj.Fish.x, PondClass.Obj.Fish.y ) ) < 200f, 600 ) );
	}

	// An egg the player holds, in the game's list and in the server's record.
	private static EggDataClass Held( int inEgid, GeneticsClass inKoi, GeneticsClass inPartner, int inCreated )
	{
		EggDataClass egg = new EggDataClass( inEgid, inKoi, inPartner, inCreated );
		GameClass.Obj.GameData.AddEggToList( egg );
		// The server's record holds the same egg id, parents and creation time.
		TestGame.Server.Player.Eggs[inEgid] = new JsonObject { ["egid"] = inEgid, ["triggerFishData"] = inKoi.ToFullString(), ["partnerData"] = inPartner.ToFullString(), ["created"] = inCreated };
		return egg;
	}

	// The eggs list as the menu's Eggs button opens it, once it has filled its eight items.
	private static ListCollectionBaseClass EggsList()
	{
		ScreenNavigator nav = GameController.Obj.screenNavigator;
		nav.ResetStackToScreen( typeof( ScreenMainMenuClass ) );
		Assert.True( TestGame.RunUntil( () => !nav.IsInTransition, 60 ) );
		UiTests.Tap( (Component)Program.Field( nav.GetScreen<ScreenMainMenuClass>(), "_eggsButton" ) );
		ScreenEggsClass list = nav.GetScreen<ScreenEggsClass>();
		// All MAX_EGG_SLOTS items, empty slots included, must be filled before their texts are
		// read; one more frame lets the texts show.
		Assert.True( TestGame.RunUntil( () => nav.activeScreen == list && list.ListCollection.NumItemsWithData == GameClass.MAX_EGG_SLOTS, 200 ) );
		Engine.Frame();
		return list.ListCollection;
	}

	// The texts that the list's item at this index shows.
	private static string[] Shown( ListCollectionBaseClass inList, int inIndex )
	{
		// Blank labels are left out.
		return inList.GetItem( inIndex ).GetComponentsInChildren<Text>().Select( t => t.text ).Where( t => t != "" ).ToArray();
	}

	// The egg details that a tap on the list's item at this index opens.
	private static ScreenEggDetailsClass Details( ListCollectionBaseClass inList, int inIndex )
	{
		ScreenNavigator nav = GameController.Obj.screenNavigator;
		UiTests.Tap( inList.GetItem( inIndex ) );
		Assert.True( TestGame.RunUntil( () => nav.activeScreen is ScreenEggDetailsClass && !nav.IsInTransition, 60 ) );
		return (ScreenEggDetailsClass)nav.activeScreen;
	}

	// The eggs list shows an incubating egg with its time left, and beside it an egg laid since, ready, as Ready!; the
	// incubating egg, tapped, opens its details counting down its hatch time and the price of hatching now.
	[Fact]
	public void TheEggsListShowsEachEggAndATappedEggsDetailsCountDown()
	{
		GeneticsClass koi = PondScene.Koi( 2, 0, 1, 2, 442 );
		PondScene.Enter( koi );
		GameClass.Obj.GameData.EggList.Clear();
		// Kohaku with Kohaku incubates for 3600 s; laid 600 s ago, this egg has about 3000 s left.
		EggDataClass incubating = Held( 53, koi, koi, GameClass.Obj.ServerTimeNow - 600 );
		Assert.Equal( new[] { "Empty", "[2." }, Shown( EggsList(), 1 ) );
		// Laid 3601 s ago, this egg is one second past its 3600 s and is ready.
		Held( 54, koi, koi, GameClass.Obj.ServerTimeNow - 3601 );
		ListCollectionBaseClass list = EggsList();
		// The label shows one second more than ClientSecondsRemainingUntilHatch.
		Assert.Equal( new[] { "Hatch in " + Common.DelayToFullString( incubating.ClientSecondsRemainingUntilHatch + 1 ) + " ", "[1." }, Shown( list, 0 ) );
		Assert.Equal( new[] { "Ready!", "[2." }, Shown( list, 1 ) );
		Assert.Equal( new[] { "Empty", "[3." }, Shown( list, 2 ) );

		ScreenEggDetailsClass details = Details( list, 0 );
		Engine.Frame();
		Text countdown = (Text)Program.Field( details, "_hatchCountdownLabel" );
		Assert.True( countdown.gameObject.activeInHierarchy );
		Assert.Equal( Common.DelayToFullString( incubating.ClientSecondsRemainingUntilHatch + 1 ), countdown.text );
		// Some frames have passed since the egg was set 600 s old, so under 3000 s remain. That is
		// 4 whole intervals of 600 s, plus one, which makes 5.
		Assert.Equal( "Hatch now for 5 ", ( (Text)Program.Field( details, "_buyHatchNowText" ) ).text );
		TestGame.Server.Player.Eggs.Clear();
	}

	[Fact]
	public void AReadyEggHatchesFromItsDetailsIntoAFishSlotTheServerKeeps()
	{
		GeneticsClass koi = PondScene.Koi( 2, 0, 1, 2, 442 ), mate = PondScene.Koi( 7, 1, 3, 5, 500 );
		PondScene.Enter( koi );
		GameDataClass data = GameClass.Obj.GameData;
		data.EggList.Clear();
		// Kohaku with Showa incubates for 5400 s, so an egg 5401 s old is ready.
		EggDataClass ready = Held( 51, koi, mate, GameClass.Obj.ServerTimeNow - 5401 );
		UiTests.Tap( (Component)Program.Field( Details( EggsList(), 0 ), "_hatchReadyKoiButton" ) );
		Assert.True( TestGame.RunUntil( () => !data.EggList.Contains( ready ), 30 ) );
		Assert.True( TestGame.RunUntil( () => PondClass.Obj.Egg != null && PondClass.Obj.Egg.Mode == EggClass.EggMode.HATCH_TO_FISH, 60 ) );

		// The server hatches the egg: the koi takes each of its pattern and colours from one parent or the other, and the
		// server keeps it in a slot of its own.
		Assert.True( TestGame.RunUntilServer( () => data.FishList.Count == 2, 600 ) );
		GeneticsClass hatchling = data.FishList[1];
		// The koi is 0, 1, 2 and the mate 1, 3, 5; each of the hatchling's values comes from one
		// parent.
		Assert.Contains( hatchling.SkinPatternIndex, new[] { 0, 1 } );
		Assert.Contains( hatchling.ColourBaseIndex, new[] { 1, 3 } );
		Assert.Contains( hatchling.ColourSpotIndex, new[] { 2, 5 } );
		// Only the fourth '~' field is compared between the game's string and the server's.
		Assert.Equal( hatchling.ToFullString().Split( '~' )[3], TestGame.Server.Player.Fish[hatchling.Fid].Split( '~' )[3] );
		Assert.False( TestGame.Server.Player.Eggs.ContainsKey( 51 ) );
		// The hatchling is taken out of the server's record so it does not outlast the test.
		TestGame.Server.Player.Fish.Remove( hatchling.Fid );
		Assert.True( TestGame.RunUntil( () => HatchAnimation() != null, 450 ) );
		Hatch();
		Assert.Null( PondClass.Obj.Egg );
		BabyFishClass baby = PondClass.Obj.GetComponentInChildren<BabyFishClass>();
		Assert.Equal( hatchling.ToFullString(), baby.Genetics.ToFullString() );
		Assert.Empty( Engine.Exceptions );
	}

	[Fact]
	public void AReleasedEggLeavesTheListAndTheServer()
	{
		GeneticsClass koi = PondScene.Koi( 2, 0, 1, 2, 442 );
		PondScene.Enter( koi );
		GameClass.Obj.GameData.EggList.Clear();
		EggDataClass egg = Held( 52, koi, koi, GameClass.Obj.ServerTimeNow );
		UiTests.Tap( (Component)Program.Field( Details( EggsList(), 0 ), "_releaseEggButton" ) );
		Func<AlertClass> release = () => AlertManager.Alerts.Find( a => a.Message.StartsWith( "This egg will be permanently removed" ) );
		Assert.True( TestGame.RunUntil( () => release() != null, 30 ) );
		release().PressButton( "Yes" );
		Assert.DoesNotContain( egg, GameClass.Obj.GameData.EggList );
		PondScene.Start();	// back in the pond, its next tick takes the release to the server
		Tick();
		Assert.False( TestGame.Server.Player.Eggs.ContainsKey( 52 ) );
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
		// Ten seconds at 33 ms a frame are about 300 frames, hence the range 299 to 302.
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
		// Pattern 0 (Kohaku) twice incubates for 3600 s, one of each for 5400 s, and pattern 1
		// (Showa) twice for 7200 s.
		Assert.Equal( 3600, new EggDataClass( 1, kohaku, kohaku, now ).IncubationSeconds );
		Assert.Equal( 5400, new EggDataClass( 1, kohaku, showa, now ).IncubationSeconds );
		Assert.Equal( 7200, new EggDataClass( 1, showa, showa, now ).IncubationSeconds );
		// Egg id -1 with no parents is the intro egg, which incubates for 10 s.
		Assert.Equal( 10, new EggDataClass( -1, (GeneticsClass)null, null, now ).IncubationSeconds );
		EggDataClass egg = new EggDataClass( 1, kohaku, kohaku, now - 1800 );
		// Laid 1800 s ago, half of 3600: about 1800 s are left and it is half done.
		Assert.InRange( egg.ClientSecondsRemainingUntilHatch, 1790, 1800 );
		Assert.InRange( egg.PercentageOfIncubationComplete, 0.49f, 0.51f );
		// The cost is the whole 600 s intervals left, plus one: 3000 s costs 6, 1000 s costs 2 and
		// 100 s costs 1.
		foreach( int[] leftAndCost in new[] { new[] { 3000, 6 }, new[] { 1000, 2 }, new[] { 100, 1 } } )	// 600 s a pearl
			Assert.Equal( leftAndCost[1], new EggDataClass( 1, kohaku, kohaku, now - 3600 + leftAndCost[0] ).HatchNowCost );
		// One second past 3600 s, the time left goes below zero.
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
			Held( 60 + i, koi, koi, GameClass.Obj.ServerTimeNow );
		Tick();	// the server keeps eight eggs: it says so instead of offering a partner
		Assert.NotNull( PondClass.Obj.InfoPanelController.GetFirstInfoPanelOfType( typeof( InfoPanelEggsListFullClass ) ) );
		Assert.Equal( "No mate will come if your eggs list is full.", ScreenPondClass.Obj.TextRiser.GetComponent<UnityEngine.UI.Text>().text );
		Assert.Null( PondClass.Obj.PartnerFish );
		Assert.True( koi.Session.IsActionAlreadyAdded( "SPURN|2" ) );	// the server gives something else instead

		// A slot is freed on both the game's side and the server's.
		data.EggList.RemoveAt( 0 );
		TestGame.Server.Player.Eggs.Remove( 60 );
		// The pond is entered again so the full-list panel can go away.
		PondScene.Enter( koi );
		Assert.True( TestGame.RunUntil( () => PondClass.Obj.InfoPanelController.GetFirstInfoPanelOfType( typeof( InfoPanelEggsListFullClass ) ) == null, 300 ) );
		Tick();	// the spurn has ended that offer: with a slot free, a partner comes
		Assert.NotNull( PondClass.Obj.PartnerFish );
		TestGame.Server.Player.Eggs.Clear();
	}

	// The egg's details show (as its row in the eggs list opens them) and the player taps one of their buttons.
	private static void TapInDetails( EggDataClass inEgg, string inButton )
	{
		ScreenEggDetailsClass details = GameController.Obj.GetScreen<ScreenEggDetailsClass>();
		details.SetContext( inEgg );
		GameController.Obj.screenNavigator.Push( typeof( ScreenEggDetailsClass ) );
		Assert.True( TestGame.RunUntil( () => !GameController.Obj.screenNavigator.IsInTransition, 60 ) );
		UiTests.Tap( (Component)Program.Field( details, inButton ) );
	}

	[Fact]
	public void AnEggHatchedNowForPearlsHatchesAndTheServerTakesItsPrice()
	{
		GeneticsClass koi = PondScene.Koi( 2, 0, 1, 2, 0 );
		PondScene.Enter( koi );
		GameDataClass data = GameClass.Obj.GameData;
		GameServer.GameServerPlayer server = TestGame.Server.Player;
		// Both sides start from 10 pearls.
		data.PremiumCurrency = server.Pearls = 10;
		EggDataClass egg = Held( 53, koi, koi, GameClass.Obj.ServerTimeNow - 2000 );	// 1600 s left: 3 pearls
		TapInDetails( egg, "_buyHatchNowButton" );
		Assert.True( TestGame.RunUntil( () => PondClass.Obj.Egg != null && PondClass.Obj.Egg.Mode == EggClass.EggMode.HATCH_TO_FISH, 60 ) );
		// 10 − 3 = 7, taken as the hatch begins.
		Assert.Equal( 7, data.PremiumCurrency );
		Assert.DoesNotContain( egg, data.EggList );

		// The server hatches the egg as it hatches a ready one: the hatchling is kept, the egg gone and the price taken.
		Assert.True( TestGame.RunUntilServer( () => data.FishList.Count == 2, 600 ) );
		GeneticsClass hatchling = data.FishList[1];
		// Fields 1 to 3 of the server's string hold the koi's pattern 0, base 1 and spot 2.
		Assert.Equal( "0~1~2", string.Join( "~", server.Fish[hatchling.Fid].Split( '~' ), 1, 3 ) );
		Assert.False( server.Eggs.ContainsKey( 53 ) );
		Assert.Equal( 7, server.Pearls );
		server.Fish.Remove( hatchling.Fid );
		Assert.True( TestGame.RunUntil( () => HatchAnimation() != null, 450 ) );
		Hatch();
		Assert.Null( PondClass.Obj.Egg );
		Assert.DoesNotContain( AlertManager.Alerts, a => a.Title == "Connection failed" );
	}

	[Fact]
	public void AHatchlingCompletingItsPatternsCollectionGivesItsRewardOnBothSides()
	{
		GeneticsClass koi = PondScene.Koi( 2, 1, 3, 3, 0 );	// a Showa of the one common colour its collection lacks
		PondScene.Enter( koi );
		GameDataClass data = GameClass.Obj.GameData;
		GameServer.GameServerPlayer server = TestGame.Server.Player;
		// This is 0 if the server held no Showa entry; the value is written back at the end.
		uint kept = server.Collection.GetValueOrDefault( 1 );
		// Bit 3 × 8 + 3 = 27, for base 3 and spot 3 (the koi's own colour), is cleared from the
		// mask.
		data.FishCollection[1] = server.Collection[1] = 0x0f0f0f0fu & ~( 1u << ( 3 * 8 + 3 ) );
		int points = data.DragonPoints;
		data.PremiumCurrency = server.Pearls = 10;
		server.DragonPoints = points;
		// Showa with Showa incubates for 7200 s, so an egg 7201 s old is ready.
		TapInDetails( Held( 54, koi, koi, GameClass.Obj.ServerTimeNow - 7201 ), "_hatchReadyKoiButton" );

		// The server's hatchling completes the collection it keeps, which gives its reward; the game gives the same when the
		// hatchling has swum off to its slot.
		Assert.True( TestGame.RunUntil( () => data.PremiumCurrency == 13, 1500 ) );
		Assert.Equal( points + 5, data.DragonPoints );
		Assert.Equal( 13, server.Pearls );
		Assert.Equal( points + 5, server.DragonPoints );
		Assert.Contains( 2, data.CollectionsRecentlyCompleted );
		server.Fish.Remove( data.FishList[1].Fid );
		server.Collection[1] = kept;
		data.DragonPoints = server.DragonPoints = points;
		data.CollectionsRecentlyCompleted.Remove( 2 );
	}
}

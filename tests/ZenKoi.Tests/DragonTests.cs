using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using SimpleJSON;
using lib.utils;
using Xunit;

// A koi's dragon is awakened into the dragon realm, gathers essences that light a constellation and
// the results popup banks them; dragon and koi collections and achievements list their state and give their rewards.
// They play the main scene from its main menu; the pond starts over when each is done.
[Collection( "Played game" )]
public class DragonTests : PondScene.Kept, IDisposable
{
	/// <summary>
	/// These are the alerts already open before the test, so Dispose destroys only the ones the
	/// test left.
	/// </summary>
	private readonly AlertClass[] _alerts;
	private readonly int _awakens, _essence;

	public DragonTests()
	{
		_alerts = AlertManager.Alerts.ToArray();
		_awakens = GameClass.Obj.GameData.Awakens;
		_essence = GameClass.Obj.GameData.EssenceCurrency;
		Navigator.ResetStackToScreen( typeof( ScreenMainMenuClass ) );
	}

	// The player's Awaken orbs and essence are put back, and any alert left put away.
	public new void Dispose()
	{
		foreach( AlertClass alert in AlertManager.Alerts.Except( _alerts ).ToArray() )
			alert.Destroy();
		GameClass.Obj.GameData.Awakens = _awakens;
		GameClass.Obj.GameData.EssenceCurrency = _essence;
		base.Dispose();
	}

	private static ScreenNavigator Navigator { get { return GameController.Obj.screenNavigator; } }

	// Runs frames with the finger held on the nearest essence left in the dragon realm (or lifted once none is left).
	private static bool Fly( Func<bool> inUntil, int inMaxFrames )
	{
		DragonPondClass realm = DragonPondClass.Obj;
		return TestGame.RunUntil( () =>
		{
			if( inUntil() )
				return true;
			// This takes the nearest essence by squared distance; skipping the square root keeps
			// the same order.
			Vector2 dragon = realm.PlayerDragon.transform.position;
			Essence next = realm.GetHolder( DragonPondClass.eHolder.Essence ).GetComponentsInChildren<Essence>()
				.OrderBy( e => ( (Vector2)e.transform.position - dragon ).sqrMagnitude ).FirstOrDefault();
			// The finger is held only while an essence is left, and its screen point comes from
			// the realm's own camera.
			Input.SetMouseButton( 0, next != null );
			if( next != null )
				Input.mousePosition = realm.DragonPondCamera.WorldToScreenPoint( next.transform.position );
			return false;
		}, inMaxFrames );
	}

	// Runs frames until the server has acknowledged every session that claims essence: the game's next tick (a minute at
	// most, PondData's normalQualityInterval) sends the open one, and the server answers on its own thread.
	private static bool ClaimsReachTheServer()
	{
		GameDataClass data = GameClass.Obj.GameData;
		// A session claims essence when its JSON holds a CLAIM_ESSENCE| action.
		Func<List<PondSessionClass>, bool> claims = inSessions => PondSessionClass.toJSON( inSessions ).Contains( "CLAIM_ESSENCE|" );
		// 2000 frames at 33 ms a frame are about 66 seconds, longer than the minute the next tick
		// can take to send the queue.
		TestGame.RunUntil( () => !claims( data.SessionQueue ), 2000 );
		return TestGame.RunUntilServer( () => !claims( data.SessionQueue ) && !claims( data.SentSessionQueue ), 30 );
	}

	// Opens a dragon collection's colours screen, as its item on the dragons screen does.
	private static ScreenDragonsColoursClass Colours( int inPattern, uint inMask )
	{
		ScreenDragonsColoursClass colours = GameController.Obj.GetScreen<ScreenDragonsColoursClass>();
		colours.SetContext( inPattern, inMask, false, 0, 0 );
		Navigator.Push( typeof( ScreenDragonsColoursClass ) );
		// The screen is ready once all 16 colour items are listed and the Awaken button shows.
		Assert.True( TestGame.RunUntil( () => colours.ListCollection.Count == 16 && ( (Button)Program.Field( colours, "_awakenButton" ) ).gameObject.activeSelf, 60 ) );
		return colours;
	}

	// The colours screen's Awaken button plays the awakening, whose clip's events take Showa's dragon into the realm.
	private static ScreenDragonPondClass Awaken()
	{
		UiTests.Tap( Colours( 1, 1u ), "_awakenButton" );
		ScreenDragonPondClass screen = GameController.Obj.GetScreen<ScreenDragonPondClass>();
		GameObject cutscene = ( (Animator)Program.Field( screen, "_dragonAwakenAnimation" ) ).gameObject;
		Assert.True( cutscene.activeInHierarchy );
		// The cutscene hides itself at its end, and the dragon realm's screen must then be on top.
		Assert.True( TestGame.RunUntil( () => !cutscene.activeSelf, 150 ) );
		Assert.Same( screen, Navigator.activeScreen );
		Assert.Equal( 1, DragonPondClass.Obj.PlayerDragon.Genetics.SkinPatternIndex );
		return screen;
	}

	[Fact]
	public void AwakenedDragonGathersTheEssencesAndTheResultsPopupBanksThem()
	{
		GameDataClass data = GameClass.Obj.GameData;
		data.Awakens = 1;
		PondScene.KoiSwims();	// the game's ticks take the claims to the server
		Assert.True( ClaimsReachTheServer() );	// an earlier test's, if any
		// These baselines are read only after earlier claims have landed, so the server's essence
		// grows by this test's gathering alone.
		int essenceBefore = data.EssenceCurrency, serverEssence = TestGame.Server.Player.Essence;
		bool zoomedOut = false;
		// The handler is added before the awakening and removed after flying, so the static event
		// keeps nothing from this test.
		DragonPondClass.ZoomEventHandler onZoomOut = () => zoomedOut = true;
		DragonPondClass.OnZoomOutComplete += onZoomOut;

		ScreenDragonPondClass screen = Awaken();
		DragonPondClass realm = DragonPondClass.Obj;
		int total = realm.NumTotalEssences;
		Assert.InRange( total, 3, 6 );

		Assert.True( Fly( () => zoomedOut, 3000 ) );
		DragonPondClass.OnZoomOutComplete -= onZoomOut;
		Assert.Equal( total, realm.NumCollectedEssences );
		Assert.Equal( total, realm.GetHolder( DragonPondClass.eHolder.Constellation ).GetComponentsInChildren<ConstellationStar>().Length );

		PopupShareClass share = GameController.Obj.GetPopup<PopupShareClass>();
		// Continue is tapped only once the popup's transition has ended.
		Assert.True( TestGame.RunUntil( () => !Navigator.IsInTransition, 60 ) );
		UiTests.Tap( share, "_continueButton" );
		PopupDragonRealmResults results = GameController.Obj.GetPopup<PopupDragonRealmResults>();
		// The essence is banked over several frames, and by then the Awaken orb is spent.
		Assert.True( TestGame.RunUntil( () => data.EssenceCurrency == essenceBefore + total, 600 ) );
		Assert.Equal( 0, data.Awakens );
		Assert.Equal( total + "/" + total, ( (Text)Program.Field( results, "_essenceCounterText" ) ).text );
		Assert.True( ClaimsReachTheServer() );
		Assert.Equal( serverEssence + total, TestGame.Server.Player.Essence );
		// One frame lets the results' currency box show the new total.
		Engine.Frame();
		Assert.Equal( data.EssenceCurrency.ToString(), ( (Text)Program.Field( results.CurrencyBox, "_label" ) ).text );
		Assert.False( realm.gameObject.activeSelf );
	}

	[Fact]
	public void LeavingTheRealmEarlyAsksFirstAndCountsWhatWasGathered()
	{
		GameDataClass data = GameClass.Obj.GameData;
		data.Awakens = 1;
		PondScene.KoiSwims();
		Assert.True( ClaimsReachTheServer() );
		int essenceBefore = data.EssenceCurrency, serverEssence = TestGame.Server.Player.Essence;
		ScreenDragonPondClass screen = Awaken();
		DragonPondClass realm = DragonPondClass.Obj;
		GameObject back = ( (Button)Program.Field( screen, "_backButton" ) ).gameObject;
		// The back button stays hidden until the first essence is gathered.
		Assert.False( back.activeSelf );
		Assert.True( Fly( () => realm.NumCollectedEssences == 1, 3000 ) );
		Assert.True( back.activeSelf );

		// Cancel: the realm was paused while asked (no time passes, the dragon holds still) and plays on.
		UiTests.Tap( screen, "_backButton" );
		Assert.True( TestGame.RunUntil( () => AlertManager.Alerts.Count == _alerts.Length + 1, 30 ) );
		Assert.True( DragonPondClass.Paused );
		Vector3 held = realm.PlayerDragon.transform.position;
		int time = realm.GetCurrentTime();
		// These are ten frames with the finger held on the nearest essence. While the alert is up,
		// neither the dragon nor the realm's clock moves.
		Fly( () => false, 10 );
		Assert.Equal( held, realm.PlayerDragon.transform.position );
		Assert.Equal( time, realm.GetCurrentTime() );
		AlertManager.Alerts.Last().PressButton( "Cancel" );
		Assert.False( DragonPondClass.Paused );

		// Ok: the results count the one essence gathered of all.
		UiTests.Tap( screen, "_backButton" );
		Assert.True( TestGame.RunUntil( () => AlertManager.Alerts.Count == _alerts.Length + 1, 30 ) );
		AlertManager.Alerts.Last().PressButton( "Ok" );
		PopupDragonRealmResults results = GameController.Obj.GetPopup<PopupDragonRealmResults>();
		Assert.Same( results, Navigator.activeScreen );
		Assert.Equal( "1/" + realm.NumTotalEssences, ( (Text)Program.Field( results, "_essenceCounterText" ) ).text );
		Assert.Equal( 0, data.Awakens );
		Assert.True( TestGame.RunUntil( () => data.EssenceCurrency == essenceBefore + 1, 300 ) );
		Assert.True( ClaimsReachTheServer() );
		Assert.Equal( serverEssence + 1, TestGame.Server.Player.Essence );
	}

	[Fact]
	public void ACoveredRealmStaysInViewPausedAndLeavingItResetsIt()
	{
		DragonPondClass realm = DragonPondClass.Obj;
		// A minimum and maximum of 0 still disperse one essence. A minimum of 4 over a maximum of
		// 2 disperses 4.
		DragonPondClass.SetDragonRealmMinMaxEssenceCounts( 0, 0 );
		// The 4 becomes the dragon's spot colour, as asserted below.
		realm.SetPondActive( true, 1, 0, 4, ScreenPanelBaseClass.Mode.Add );
		realm.DisperseEssences();
		Assert.Equal( 1, realm.NumTotalEssences );
		DragonPondClass.SetDragonRealmMinMaxEssenceCounts( 4, 2 );
		realm.DisperseEssences();
		Assert.Equal( 4, realm.NumTotalEssences );
		JSONNode pondData = GameClass.Obj.PondData;
		// The counts are static, so they are reset from PondData and later tests get the game's
		// own values.
		DragonPondClass.SetDragonRealmMinMaxEssenceCounts( pondData["dragonRealmMinEssence"].AsInt, pondData["dragonRealmMaxEssence"].AsInt );
		PlayerDragonClass dragon = realm.PlayerDragon;
		Assert.Equal( 4, dragon.Genetics.ColourSpotIndex );
		Assert.True( Fly( () => realm.NumCollectedEssences == 1, 3000 ) );

		// Covered by a popup: in view, paused, as it was.
		realm.SetPondActive( false, 1, 0, 4, ScreenPanelBaseClass.Mode.None );
		Assert.True( realm.gameObject.activeSelf );
		Vector3 held = dragon.transform.position;
		Fly( () => false, 10 );
		Assert.Equal( held, dragon.transform.position );
		realm.SetPondActive( true, 1, 0, 4, ScreenPanelBaseClass.Mode.None );
		Fly( () => false, 10 );
		Assert.NotEqual( held, dragon.transform.position );
		Assert.Equal( 1, realm.NumCollectedEssences );

		// Left: the essences, stars and counts are cleared and the realm hides.
		realm.SetPondActive( false, 1, 0, 4, ScreenPanelBaseClass.Mode.Remove );
		Assert.False( realm.gameObject.activeSelf );
		Assert.Equal( 0, realm.NumTotalEssences );
		Essence[] essences = realm.GetHolder( DragonPondClass.eHolder.Essence ).GetComponentsInChildren<Essence>( true );
		ConstellationStar[] stars = realm.GetHolder( DragonPondClass.eHolder.Constellation ).GetComponentsInChildren<ConstellationStar>( true );
		// Essences and stars are kept as inactive objects, not destroyed. At least the 4 dispersed
		// essences and the 1 lit star remain.
		Assert.True( essences.Length >= 4 && essences.All( e => !e.gameObject.activeSelf ) );
		Assert.True( stars.Length >= 1 && stars.All( s => !s.gameObject.activeSelf ) );
	}

	[Fact]
	public void ADragonPastTheRealmsEdgeTurnsBackToItsMiddle()
	{
		DragonPondClass realm = DragonPondClass.Obj;
		realm.SetPondActive( true, 0, 0, 0, ScreenPanelBaseClass.Mode.Add );
		PlayerDragonClass dragon = realm.PlayerDragon;
		// The dragon is placed 50 units past the move limit on the y axis.
		dragon.SetXY( 0f, realm.WorldMoveLimit + 50f );
		float Distance() { return ( (Vector2)dragon.transform.localPosition ).magnitude; }
		// Distance is measured from the realm's middle, in local coordinates.
		Assert.True( TestGame.RunUntil( () => Distance() < realm.WorldMoveLimit, 900 ) );
		// The realm is removed again so it is hidden for the next test.
		realm.SetPondActive( false, 0, 0, 0, ScreenPanelBaseClass.Mode.Remove );
	}

	private static GeneticsClass Skin( int inPattern, int inBase, int inSpot )
	{
		GeneticsClass genetics = new GeneticsClass();
		genetics.InitialiseFromSkinForDragon( inPattern, inBase, inSpot );
		return genetics;
	}

	[Fact]
	public void CompletingADragonCollectionGivesItsRewardAndTheDragonsScreenListsIt()
	{
		GameDataClass data = GameClass.Obj.GameData;
		uint[] collection = data.DragonCollection;
		uint kept = collection[0];
		// The array is GameData's own, so zeroing Kohaku's entry empties its collection; finally
		// writes the entry back.
		collection[0] = 0;
		int points = data.DragonPoints;
		int pearls = data.PremiumCurrency;
		int awakens = data.Awakens;
		try
		{
			// Ascended koi register their dragons: the sixteenth common colour of Kohaku completes its collection.
			for( int colour = 0; colour < 15; ++colour )
				data.RegisterDragonInCollection( Skin( 0, colour / 4, colour % 4 ) );
			// The loop registered base c / 4 and spot c % 4 for c from 0 to 14, which is fifteen
			// of the sixteen common colours. Spot 5 is rare: it counts toward the rare collection
			// (1/16 below) and gives no points.
			data.RegisterDragonInCollection( Skin( 0, 2, 5 ) );
			Assert.Equal( points, data.DragonPoints );
			// Base 3, spot 3 is the sixteenth common colour, worth 5 dragon points and 3 pearls.
			// Registering it a second time gives nothing.
			data.RegisterDragonInCollection( Skin( 0, 3, 3 ) );
			Assert.Equal( points + 5, data.DragonPoints );
			Assert.Equal( pearls + 3, data.PremiumCurrency );
			Assert.Contains( 0, data.DragonCollectionsRecentlyCompleted );
			data.RegisterDragonInCollection( Skin( 0, 3, 3 ) );
			Assert.Equal( points + 5, data.DragonPoints );

			// The main menu's Dragons button: its list shows Kohaku's common and rare collections.
			Navigator.Push( typeof( ScreenDragonsPatternsClass ) );
			ScreenDragonsPatternsClass screen = GameController.Obj.GetScreen<ScreenDragonsPatternsClass>();
			// Kohaku is pattern index 0, and the rare flag picks its common or its rare item.
			Func<bool, ListItemDragonPatternClass> item = rare => screen.GetComponentsInChildren<ListItemDragonPatternClass>()
				.FirstOrDefault( i => i.Data is ListItemDataPatternClass d && d.Index == 0 && d.Rare == rare );
			Assert.True( TestGame.RunUntil( () => item( true ) != null, 120 ) );
			Assert.False( ( (Text)Program.Field( screen, "_noDragonsMessageLabel" ) ).gameObject.activeSelf );
			Func<bool, string, string> text = ( rare, field ) => ( (Text)Program.Field( item( rare ), field ) ).text;
			Func<bool, string, bool> shown = ( rare, field ) => ( (Image)Program.Field( item( rare ), field ) ).gameObject.activeSelf;
			Assert.Equal( "Kohaku", text( false, "_fishNameLabel" ) );
			Assert.Equal( "16/16", text( false, "_completionLabel" ) );
			// The red dot marks only the collection just completed.
			Assert.True( shown( false, "_redDot" ) );
			Assert.Equal( "1/16", text( true, "_completionLabel" ) );
			Assert.False( shown( true, "_redDot" ) );
			Assert.True( shown( true, "_gotoFishImage" ) );
			RewardsPanelClass rewards = (RewardsPanelClass)Program.Field( item( false ), "_rewardsPanel" );
			Assert.Equal( "+5", ( (Image)Program.Field( rewards, "_rewardDragon" ) ).GetComponentInChildren<Text>().text );

			// Kohaku's common item opens its colours, each a dragon collected; without an Awaken orb its button says so.
			UiTests.Tap( item( false ).GetComponent<Button>() );
			ScreenDragonsColoursClass colours = GameController.Obj.GetScreen<ScreenDragonsColoursClass>();
			Assert.True( TestGame.RunUntil( () => colours.ListCollection.Count == 16 && !Navigator.IsInTransition, 60 ) );
			Assert.Equal( Enumerable.Repeat( ListItemDataColourClass.CollectionStatus.DRAGON_COLLECTED, 16 ),
				colours.GetComponentsInChildren<ListItemDragonColourClass>().Select( c => ( (ListItemDataColourClass)c.Data ).CollectStatus ) );
			data.Awakens = 0;
			// With no Awaken orb, the button shows an alert instead of starting the awakening.
			UiTests.Tap( colours, "_awakenButton" );
			Assert.Equal( "You need more Awaken Orbs", AlertManager.Alerts.Last().Title );
			Navigator.Pop( colours, true );

			// Its header counts the Awaken orbs; a tap shows what they are for.
			data.Awakens = 2;
			Engine.Frame();
			Assert.Equal( "2", ( (Text)Program.Field( screen.CurrencyBox, "_label" ) ).text );
			GameObject tooltip = screen.CurrencyBox.transform.Find( "Tooltip" ).gameObject;
			Assert.False( tooltip.activeSelf );
			UiTests.Tap( screen.CurrencyBox.GetComponent<Button>() );
			Assert.True( tooltip.activeSelf );
		}
		finally
		{
			data.Awakens = awakens;
			collection[0] = kept;
			data.DragonPoints = points;
			data.PremiumCurrency = pearls;
			// Otherwise the collection would stay in the recently completed list for later tests.
			data.DragonCollectionsRecentlyCompleted.Remove( 0 );
		}
	}

	[Fact]
	public void KoiCollectionsTellTheirFirstAndCompletingKoiAndDragonPointsPastACollectorsMarkUnlockItsPattern()
	{
		GameDataClass data = GameClass.Obj.GameData;
		uint[] koi = data.FishCollection;
		uint kept = koi[1];
		int points = data.DragonPoints;
		int pearls = data.PremiumCurrency;
		// Showa's entry is zeroed so that the first koi of each kind registers as a first.
		koi[1] = 0;
		try
		{
			// Each Showa koi that hatches or arrives registers in the collection, as GameClass.AddNewFishToSlots does.
			Func<int, int, int> arrive = ( colourBase, spot ) =>
			{
				int collectionEvent = data.RegisterFishInCollection( Skin( 1, colourBase, spot ) );
				GameClass.Obj.DisplayFishCollectionEvent( collectionEvent, 1, spot, colourBase );
				return collectionEvent;
			};
			Assert.Equal( GameDataClass.COLLECTION_FIRST_FOR_PATTERN_COMMON, arrive( 0, 0 ) );
			// Spot 4 is rare, so its first koi starts the rare collection.
			Assert.Equal( GameDataClass.COLLECTION_FIRST_FOR_PATTERN_RARE, arrive( 0, 4 ) );
			// Colours 0 to 14 as base c / 4 and spot c % 4, including the 0, 0 already held: none
			// of them starts or completes anything.
			for( int colour = 0; colour < 15; ++colour )
				Assert.Equal( GameDataClass.COLLECTION_NONE, arrive( colour / 4, colour % 4 ) );
			// 96 plus the completion's 5 makes 101. Showa koi are held here, so passing the
			// collector's mark unlocks no pattern.
			data.DragonPoints = 96;
			Assert.Equal( GameDataClass.COLLECTION_PATTERN_COMMON_COMPLETE, arrive( 3, 3 ) );
			Assert.Equal( pearls + 3, data.PremiumCurrency );
			Assert.Equal( 101, data.DragonPoints );
			Assert.Contains( 2, data.CollectionsRecentlyCompleted );
			Assert.Empty( data.CollectorsPatternIndexRecentlyUnlocked );

			// The rewards popup that GameClass shows for it holds the collection's koi, its dragon hidden.
			PopupRewardsClass popup = GameController.Obj.GetPopup<PopupRewardsClass>();
			popup.CreateAndSetFishCollectionCompleteContext( Skin( 1, 3, 3 ) );
			popup.Show();
			Assert.True( ( (Component)Program.Field( popup, "_fish" ) ).gameObject.activeSelf );
			Assert.False( ( (Component)Program.Field( popup, "_dragon" ) ).gameObject.activeSelf );

			// A player with no Showa koi passing the collector's mark of dragon points unlocks that pattern.
			koi[1] = 0;
			data.DragonPoints = 96;
			data.GiveRewards( "dragonCommon00" );
			Assert.Equal( new[] { 1 }, data.CollectorsPatternIndexRecentlyUnlocked );
		}
		finally
		{
			koi[1] = kept;
			data.DragonPoints = points;
			data.PremiumCurrency = pearls;
			data.CollectionsRecentlyCompleted.Remove( 2 );
			data.CollectorsPatternIndexRecentlyUnlocked.Clear();
		}
	}

	[Fact]
	public void AnUnlockedAchievementGivesItsRewardAndTheAwardsScreenListsItDone()
	{
		GameDataClass data = GameClass.Obj.GameData;
		object achievements = Program.Field( data, "_achievements" );
		// An empty achievement set makes the one named below new; finally restores the player's
		// own set.
		Program.SetField( data, "_achievements", new FlagsClass() );
		int pearls = data.PremiumCurrency;
		int points = data.DragonPoints;
		PondScene.Start();	// the award panel shows on the pond
		try
		{
			// The server's answer names the newly unlocked achievements; GameClass hands them on.
			data.AddNewlyUnlockedAchievements( new FlagsClass( "1" ) );
			// The achievement's reward is 5 pearls and 5 dragon points.
			Assert.Equal( pearls + 5, data.PremiumCurrency );
			Assert.Equal( points + 5, data.DragonPoints );
			Assert.Equal( 1f, data.GetAchievementProgress( 0 ) );
			InfoPanelClass panel = ScreenPondClass.Obj.InfoPanelController.GetFirstInfoPanelOfType( typeof( InfoPanelNewAchievementClass ) );
			Assert.Equal( new[] { "New Award!", "First Steps" }, panel.GetComponentsInChildren<Text>( true ).Select( t => t.text ) );

			// The award panel's tap opens the awards screen, which lists the achievement done, with its reward.
			Navigator.Push( typeof( ScreenAchievementsClass ) );
			ScreenAchievementsClass screen = GameController.Obj.GetScreen<ScreenAchievementsClass>();
			ListItemAchievementsClass item = null;
			Assert.True( TestGame.RunUntil( () => ( item = screen.GetComponentInChildren<ListItemAchievementsClass>() ) != null && ( (Image)Program.Field( item, "_tickImage" ) ).enabled, 60 ) );
			Assert.Equal( "First Steps", ( (Text)Program.Field( item, "_nameText" ) ).text );
			Assert.Equal( "Reach level 2", ( (Text)Program.Field( item, "_descText" ) ).text );
			RewardsPanelClass rewards = (RewardsPanelClass)Program.Field( item, "_rewardsPanel" );
			Assert.Equal( "+5", ( (Image)Program.Field( rewards, "_rewardPearl" ) ).GetComponentInChildren<Text>().text );
			// Opening the awards screen clears the recently unlocked set and destroys the award
			// panel, and a destroyed Unity object tests false.
			Assert.True( data.GetAchievementsRecentlyUnlocked().IsEmpty() );
			Assert.False( panel );
		}
		finally
		{
			Program.SetField( data, "_achievements", achievements );
			data.PremiumCurrency = pearls;
			data.DragonPoints = points;
		}
	}
}

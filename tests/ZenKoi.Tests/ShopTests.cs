// The shop takes pearls and gives boosts and koi (ZenPondTests buy a decoration with essence); the pearls
// store opens with its products and every purchase answers unpaid.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Tests in the "Played game" collection share one running game, so each leaves it as the next
/// expects.
/// </summary>
[Collection( "Played game" )]
public class ShopTests : IDisposable
{
	private readonly AlertClass[] _alerts;
	private readonly ScreenNavigator _nav;
	private readonly GameDataClass _data;
	private readonly GameServer.GameServerPlayer _server;

	public ShopTests()
	{
		PlayPastIntro();
		// Alerts already showing before the test are kept; Dispose destroys only those the test
		// left behind.
		_alerts = AlertManager.Alerts.ToArray();
		_nav = GameController.Obj.screenNavigator;
		_data = GameClass.Obj.GameData;
		_server = TestGame.Server.Player;
	}

	public void Dispose()
	{
		// A copy is walked, so the loop does not depend on whether Destroy changes the live list.
		foreach( AlertClass alert in AlertManager.Alerts.ToArray() )
			if( Array.IndexOf( _alerts, alert ) < 0 )
				alert.Destroy();
		_nav.CloseAllPopupsImmediate();
		// The stack is emptied to the pond, then rebuilt with the menu under it, so the next test
		// finds the pond over the menu as at start.
		_nav.ResetStackToScreen( typeof( ScreenPondClass ) );
		_nav.RewriteStack( typeof( ScreenMainMenuClass ), typeof( ScreenPondClass ) );
		Engine.Frames( 2 );
	}

	[Fact]
	public void BuyingASpeedBoostTakesItsPearlsAndGivesTheBoost()
	{
		// A speed boost costs 5 pearls: 30 - 5 = 25 below, and 3 held leaves 2 more needed further
		// on.
		Pearls( 30 );
		int boosts = _data.BoostSpeed, serverBoosts = _server.BoostSpeed;
		ScreenShopClass shop = Shop();
		Assert.All( new[] { "_shopEssencesButton", "_shopDecorationsButton" }, b => Assert.True( ( (Component)Program.Field( shop, b ) ).gameObject.activeInHierarchy ) );	// shown, their glows hidden
		Asked( SpeedBoost( shop ), "Buy 1 Speed Boost?" ).PressButton( "Yes" );
		Assert.Equal( 25, _data.PremiumCurrency );
		Assert.Equal( boosts + 1, _data.BoostSpeed );
		Assert.StartsWith( "Your boosts can be applied to a Koi from the Koi Details screen.", Alert( "Purchase successful" ).Message );
		Alert( "Purchase successful" ).PressButton( "No" );
		// The server hears of the purchase later than the game, so its count is polled up to the
		// limit.
		Assert.True( TestGame.RunUntilServer( () => _server.BoostSpeed == serverBoosts + 1, 300 ) );
		Assert.Equal( 25, _server.Pearls );
		Assert.Empty( Engine.Exceptions );
	}

	[Fact]
	public void ASpeedBoostRunningOutOffersMoreAndLeavingTheShopWithSomeOffersOneWhichTheServerTakes()
	{
		// The koi's boost runs out with none held: "More Boost?" opens the speed boost shop.
		_data.BoostSpeed = _server.BoostSpeed = 0;
		PondClass.Obj.Fish.Boost( GeneticsClass.eSpeed, 2f );
		UiTests.Tap( Panel( typeof( InfoPanelBuySpeedBoostClass ) ) );
		ScreenShopSpeedBoostClass shop = UiTests.Shown<ScreenShopSpeedBoostClass>();

		// Leaving it with boosts held offers one: "Boost Again?" uses it, and the server takes it.
		_data.BoostSpeed = _server.BoostSpeed = 2;
		UiTests.Tap( shop, "_backButton" );
		UiTests.Tap( Panel( typeof( InfoPanelBoostSpeedAgainClass ) ) );
		Assert.Equal( 1, _data.BoostSpeed );
		Assert.True( PondClass.Obj.Fish.SpeedGlowing );
		// A tick is forced so the boost's use reaches the server without waiting for the game's
		// own tick.
		GameClass.Obj.CommunicationsTickHandler();
		Assert.True( TestGame.RunUntilServer( () => _server.BoostSpeed == 1, 300 ) );
		Assert.Empty( Engine.Exceptions );
	}

	// The pond's info panel of this type once it shows: its button.
	private static UnityEngine.UI.Button Panel( Type inType )
	{
		InfoPanelClass panel = null;
		// The panel is caught inside the condition, so the loop hands back the one it found; it is
		// tapped only once fully extended.
		Assert.True( TestGame.RunUntil( () => ( panel = PondClass.Obj.InfoPanelController.GetFirstInfoPanelOfType( inType ) ) != null && panel.CurrentTransitionState == InfoPanelClass.TransitionState.Extended, 600 ) );
		return panel.GetComponentInChildren<UnityEngine.UI.Button>();
	}

	[Fact]
	public void ARandomKoiIsBoughtFromItsPattern()
	{
		// The patterns the player has found list; one chosen, its common koi is bought and delivered.
		Pearls( 100 );
		int koi = _server.Fish.Count;
		// Exactly one found pattern is expected to list.
		ListItemBaseClass pattern = Listed( UiTests.TapTo<ScreenShopChooseNormalPatternClass>( Shop(), "_shopRandomKoiButton" ), 1 )[0];
		string name = FishNamesClass.PatternName( ( (ListItemDataShopItemClass)pattern.Data ).PatternIndex );
		UiTests.Tap( pattern.GetComponent<RipplingButtonClass>() );
		Asked( (Component)Program.Field( UiTests.Shown<ScreenShopRandomKoiClass>(), "_commonKoiButton" ), "You are about to purchase a random common " + name + ".\nThe colour combination given will be random.\nDo you wish to proceed?" ).PressButton( "Yes" );
		// A random common koi costs 20 pearls: 100 - 20 = 80.
		Assert.Equal( 80, _data.PremiumCurrency );
		// Alert returns null until the delivery message shows, which keeps the poll going.
		Assert.True( TestGame.RunUntilServer( () => Alert( "Your new koi will be delivered to your Inbox." ) != null, 300 ) );
		Alert( "Your new koi will be delivered to your Inbox." ).PressButton( "No" );
		Assert.Equal( 80, _server.Pearls );
		Assert.Equal( koi + 1, _server.Fish.Count );
		Assert.Empty( Engine.Exceptions );
	}

	[Fact]
	public void ThePearlsStoreOpensWithItsProductsAndAPurchaseAnswersUnpaid()
	{
		int pearls = _data.PremiumCurrency, serverPearls = _server.Pearls;
		// The reward-video item is passed over; the first bought item is checked.
		ListItemPearlsClass item = OpenPearlsStore().First( i => !(bool)Program.Field( i, "_isRewardVideoItem" ) );
		Assert.Equal( "pearls_100", Program.Field( item, "_productId" ) );
		Assert.Equal( "$0.01", ( (UnityEngine.UI.Text)Program.Field( item, "_localPrice" ) ).text );
		Assert.Equal( "100 pearls", ( (UnityEngine.UI.Text)Program.Field( item, "_textName" ) ).text );
		// The store's refusal must leave no server wait open and, after 30 frames, no pearls given
		// on either side.
		Assert.Equal( "In-App Purchases", Asked( item, "In App Purchase not available (2)" ).Title );
		Assert.False( AlertManager.IsWaitingForServer );
		Engine.Frames( 30 );
		Assert.Equal( pearls, _data.PremiumCurrency );
		Assert.Equal( serverPearls, _server.Pearls );
		Assert.Empty( Engine.Exceptions );
	}

	[Fact]
	public void TooFewPearlsSaySoAndOpenTheStoreWhichRefusesWithoutInternetOrAVerifiedReceipt()
	{
		// Too few pearls for a boost: the game says how many more are needed and takes and gives nothing; the player asks
		// for more, and the pearls popup opens with the store's products.
		Pearls( 3 );
		int boosts = _data.BoostSpeed;
		PopupGetPearlsClass popup = GameController.Obj.GetPopup<PopupGetPearlsClass>();
		ListControlGetPearlsClass list = (ListControlGetPearlsClass)Program.Field( popup, "_listControl" );
		Asked( SpeedBoost( Shop() ), "Buy 1 Speed Boost?" ).PressButton( "Yes" );
		Assert.Equal( "You need 2 more pearls. Would you like to get more?", Alert( "You need more pearls" ).Message );
		Alert( "You need more pearls" ).PressButton( "Yes" );
		Assert.Equal( 3, _data.PremiumCurrency );
		Assert.Equal( boosts, _data.BoostSpeed );
		// The popup lists two items once its products arrive; ten frames more let them lay out.
		Assert.True( TestGame.RunUntil( () => popup.isActiveAndEnabled && list.Count == 2, 120 ) );
		Engine.Frames( 10 );

		// Without internet a purchase is refused before the store is asked.
		ListItemPearlsClass item = list.GetComponentsInChildren<ListItemPearlsClass>().First( i => !(bool)Program.Field( i, "_isRewardVideoItem" ) );
		// Reachability is saved and put back in finally, or every later test in the collection
		// would run offline.
		NetworkReachability reachability = Application.internetReachability;
		Application.internetReachability = NetworkReachability.NotReachable;
		try
		{
			// The game notices the change only on a later frame, hence the wait both ways.
			Assert.True( TestGame.RunUntil( () => !GameClass.Obj.InternetReachable, 60 ) );
			Assert.Equal( "In App Purchase not available", Asked( item, "Please connect to the Internet for In App Purchase." ).Title );
		}
		finally
		{
			Application.internetReachability = reachability;
			Assert.True( TestGame.RunUntil( () => GameClass.Obj.InternetReachable, 60 ) );
		}

		// A purchase the store hands over with a receipt that cannot be verified gives nothing.
		UnityEngine.Purchasing.StoreController.DeliverPurchase( "pearls_100", "{}" );
		Assert.NotNull( Alert( "Transaction Failed" ) );
		Engine.Frames( 30 );
		Assert.Equal( 3, _data.PremiumCurrency );
		Assert.Equal( 3, _server.Pearls );
		Assert.Empty( Engine.Exceptions );
	}

	// The pearls store, opened from the shop: its list items once they show.
	internal static ListItemPearlsClass[] OpenPearlsStore()
	{
		ListCollectionBaseClass list = UiTests.TapTo<ScreenShopGetPearlsClass>( Shop(), "_shopPearlsButton" ).ListCollection;
		Assert.True( TestGame.RunUntil( () => list.Count == 2, 120 ) );
		Engine.Frames( 10 );
		return list.GetComponentsInChildren<ListItemPearlsClass>();
	}

	// The played game from the first koi on: the intro's egg hatches as its hatch animation plays.
	internal static void PlayPastIntro()
	{
		TestGame.Play();
		// The intro is already past when an earlier test in the collection got the first koi.
		if( PondClass.Obj.Fish != null )
			return;
		// The egg must have prepared its hatch request before the server can hand over the koi.
		Assert.True( TestGame.RunUntil( () => PondClass.Obj.Egg != null && (bool)Program.Field( PondClass.Obj.Egg, "_hatchRequestPrepared" ), 3000 ) );
		Assert.True( TestGame.RunUntilServer( () => PondClass.Obj.Fish != null, 300 ) );
	}

	// The player holds this many pearls (the server's record too).
	private void Pearls( int inCount )
	{
		_data.PremiumCurrency = inCount;
		_server.Pearls = inCount;
	}

	// The shop, from the menu.
	private static ScreenShopClass Shop()
	{
		return UiTests.FromMenu<ScreenShopClass>( "_shopButton" );
	}

	// The shop's boosts, listed: the speed boost's item.
	private static ListItemBaseClass SpeedBoost( ScreenShopClass inShop )
	{
		// Two boosts list; the speed boost is the one with id "BS1".
		return Listed( UiTests.TapTo<ScreenShopBoostsClass>( inShop, "_shopBoostsButton" ), 2 ).First( i => ( (ListItemDataShopItemClass)i.Data ).Id == "BS1" );
	}

	private static ListItemBaseClass[] Listed( ScreenPanelListClass inScreen, int inCount )
	{
		// Items are read only once exactly this many carry data, then ten frames later, so none is
		// taken mid-fill.
		Assert.True( TestGame.RunUntil( () => inScreen.ListCollection.NumItemsWithData == inCount, 120 ) );
		Engine.Frames( 10 );
		return Enumerable.Range( 0, inCount ).Select( i => inScreen.ListCollection.GetItem( i ) ).ToArray();
	}

	// A tap on a button (a rippling one acts when its ripple ends) that shows the alert of this message.
	private static AlertClass Asked( Component inButton, string inAlertMessage )
	{
		UiTests.Tap( inButton.GetComponent<UnityEngine.UI.Button>() );
		Assert.True( TestGame.RunUntil( () => AlertManager.Alerts.Any( a => a.Message == inAlertMessage ), 30 ) );
		// Last, so the newest alert with this message is used if one is shown twice.
		return AlertManager.Alerts.Last( a => a.Message == inAlertMessage );
	}

	// The last alert shown of this title, or whose message starts so.
	private static AlertClass Alert( string inText )
	{
		// Null when none matches, which polling conditions rely on.
		return AlertManager.Alerts.LastOrDefault( a => a.Title == inText || a.Message.StartsWith( inText ) );
	}
}

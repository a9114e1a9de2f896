// The koi slots list the player's koi; a koi's details show its stats and pattern name; a koi is renamed, chosen
// for the pond, released, or gifted to a friend through the game server stand-in.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[Collection( "Played game" )]
public class KoiSlotsTests : System.IDisposable
{
	/// <summary>
	/// Each test starts past the intro.
	/// </summary>
	public KoiSlotsTests()
	{
		ShopTests.PlayPastIntro();
	}

	// The slots and details are left: the pond shows over the main menu, as the game starts.
	public void Dispose()
	{
		PondScene.Start();
	}

	[Fact]
	public void SlotsListTheKoiAndAKoiIsRenamedAndChosenFromItsDetails()
	{
		// Hatched comes before the slots are shown, so they list it.
		GeneticsClass hatched = Hatched();
		ScreenFishDetailsClass details = Details( 0 );
		GameDataClass data = GameClass.Obj.GameData;
		ScreenFishSlotsClass slots = GameController.Obj.GetScreen<ScreenFishSlotsClass>();
		// In Fid order, the order the slots use.
		List<GeneticsClass> koi = data.FishList.OrderBy( f => f.Fid ).ToList();
		// The one item after the koi slots is the add-slot item.
		Assert.Equal( data.FishSlotCount + 1, slots.ListCollection.Count );
		for( int i = 0; i < data.FishSlotCount; ++i )
		{
			// Exactly one of _slotData and _slotEmpty shows, depending on whether the slot holds a
			// koi.
			Assert.Equal( i < koi.Count, ( (GameObject)Program.Field( slots.ListCollection.GetItem( i ), "_slotData" ) ).activeSelf );
			Assert.Equal( i >= koi.Count, ( (GameObject)Program.Field( slots.ListCollection.GetItem( i ), "_slotEmpty" ) ).activeSelf );
		}
		Assert.Equal( koi[0].DisplayName, Label( slots.ListCollection.GetItem( 0 ), "_nameText" ) );
		Assert.Equal( "RedPurple Showa", Label( slots.ListCollection.GetItem( Slot( hatched ) ), "_nameText" ) );	// colours and pattern named by the pond data
		ListItemBaseClass add = slots.ListCollection.GetItem( data.FishSlotCount );
		Assert.True( ( (RipplingButtonClass)Program.Field( add, "_slotAdd" ) ).gameObject.activeSelf );
		Assert.Equal( GameShopClass.NextFishSlotPrice().ToString(), Label( add, "_costText" ) );

		// The details: the koi's name, its abilities against their caps and the points it may still spend.
		Assert.Equal( koi[0].DisplayName, Label( details, "FishNameLabel" ) );
		Text agility = ( (List<Text>)Program.Field( details, "ProgressValueMax" ) )[0];
		// For example, value 3 and cap 10 show "<color=#FFFFFFFF>3</color> / 10".
		Assert.Equal( "<color=#FFFFFFFF>" + koi[0].AgilityAttribute.Value + "</color> / " + koi[0].AgilityAttribute.Cap, agility.text );
		// Points left are level minus points spent: level 5 with 2 spent shows "3". shown keeps
		// the text to compare after the reset.
		string points = ( koi[0].Level - koi[0].AttributePointsSpent ).ToString(), shown = agility.text;
		Assert.Equal( points, Label( details, "AbilityPointsLabel" ) );

		// A point added to agility, then reset.
		UiTests.Tap( ( (List<PulsingButtonClass>)Program.Field( details, "ProgressAddPoint" ) )[0] );
		Assert.Equal( "<color=#FFFFFFFF>" + ( koi[0].AgilityAttribute.Value + 1 ) + "</color> / " + koi[0].AgilityAttribute.Cap, agility.text );
		Assert.Equal( ( int.Parse( points ) - 1 ).ToString(), Label( details, "AbilityPointsLabel" ) );
		UiTests.Tap( details, "AbilityPointsResetButton" );
		// The reset gives back the point, so value and points show as before.
		Assert.Equal( shown, agility.text );
		Assert.Equal( points, Label( details, "AbilityPointsLabel" ) );

		// Renamed: the name label tapped, the new name is typed into the name field, whose typing ends as the player taps
		// Play; the koi's own name moves under the new name.
		UiTests.Tap( ( (Text)Program.Field( details, "FishNameLabel" ) ).GetComponent<Button>() );
		InputField field = (InputField)Program.Field( details, "FishNameTextInput" );
		UiTests.Tap( field );
		field.text = "Goldie";
		UiTests.Tap( details, "PlayButton" );
		Assert.Equal( "Goldie", Label( details, "FishNameLabel" ) );
		Assert.Equal( "WhiteWhite Kohaku", Label( details, "FishNameSubLabel" ) );

		// Chosen: the koi swims in the pond, and the new name reaches the server with the next communications tick.
		UiTests.Shown<ScreenPondClass>();
		Assert.Same( koi[0], data.CurrentPondFish );
		Assert.Same( koi[0], PondClass.Obj.Fish.Genetics );
		// Run now, not on its timer, to send the rename.
		GameClass.Obj.CommunicationsTickHandler();
		string name = null;
		Assert.True( TestGame.RunUntilServer( () => TestGame.Server.Player.FishNames.TryGetValue( koi[0].Fid, out name ), 300 ) );
		// The server keeps the name in Base64.
		Assert.Equal( "Goldie", Base64.decode( name, true ) );
	}

	// Gifting asks for Facebook first, whose Yes signs in. The gifting screen lists the player's friends, then rows that
	// open the add-friends popup: a Facebook friend added there is listed, and the koi gifted to it goes from the slots
	// and from the server.
	[Fact]
	public void AKoiIsGiftedToAFacebookFriendAddedFromTheGiftingScreen()
	{
		GameDataClass data = GameClass.Obj.GameData;
		if( PondClass.Obj.Fish == null )	// the first koi's intro breeding holds the pond's communications: another koi swims
		{
			Choose( Hatched() );
		}
		// A koi to gift: not Fid 1, level 10 or lower as gifting demands, and known to the server
		// so the gift can take it away there; if there is none, one is bought.
		GeneticsClass spare = data.FishList.FirstOrDefault( f => f.Fid != 1 && f.Level <= 10 && TestGame.Server.Player.Fish.ContainsKey( f.Fid ) ) ?? BoughtKoi();
		ScreenFishDetailsClass details = Details( Slot( spare ) );
		RipplingButtonClass gift = (RipplingButtonClass)Program.Field( details, "GiftButton" );
		// Sign-out runs even if an assertion fails, so the next test in the collection does not
		// start connected to Facebook.
		try
		{
			UiTests.Tap( gift );
			Assert.Equal( "You need to connect to Facebook to gift koi. Connect now?", Answer( "Yes" ) );
			Assert.True( FacebookClass.Obj.Connected );
			Engine.Frames( 15 );
			UiTests.Tap( gift );
			ScreenGiftingKoiClass gifting = GameController.Obj.GetScreen<ScreenGiftingKoiClass>();
			ListCollectionBaseClass friends = (ListCollectionBaseClass)Program.Field( gifting, "_listCollection" );
			// The friend row whose data the predicate takes, or null.
			Func<Func<ListItemDataFriendClass, bool>, ListItemAddFriendClass> row = inWhich => friends.GetComponentsInChildren<ListItemAddFriendClass>().FirstOrDefault( i => i.Data != null && inWhich( (ListItemDataFriendClass)i.Data ) );
			// Rows without a profile are the ones that open the add-friends popup.
			Assert.True( TestGame.RunUntil( () => !GameController.Obj.screenNavigator.IsInTransition && row( d => d.UserProfile == null ) != null, 300 ) );
			Assert.Equal( spare.DisplayName, Label( gifting, "_giftNameLabelText" ) );
			UiTests.Tap( row( d => d.UserProfile == null ), "_actionButton" );

			PopupAddFriendsClass popup = GameController.Obj.GetPopup<PopupAddFriendsClass>();
			ListItemAddFriendClass facebookFriend = null;
			// The first entry that is not the invite entry, once the popup is the settled active
			// screen.
			Assert.True( TestGame.RunUntil( () => ( facebookFriend = ( (ListCollectionBaseClass)Program.Field( popup, "_listCollection" ) ).GetComponentsInChildren<ListItemAddFriendClass>()
				.FirstOrDefault( i => i.Data != null && ( (ListItemDataFriendClass)i.Data ).Id != ListCollectionFriendsClass.INVITE_FRIENDS_ID ) ) != null
				&& !GameController.Obj.screenNavigator.IsInTransition && GameController.Obj.screenNavigator.activeScreen == popup, 300 ) );
			ListItemDataFriendClass added = (ListItemDataFriendClass)facebookFriend.Data;
			UiTests.Tap( facebookFriend, "_actionButton" );
			Assert.Equal( "You have added\n" + added.Name, Answer( "Ok" ) );
			// Waits for the server's answer: the added friend listed, no alert left, no
			// transition.
			Assert.True( TestGame.RunUntilServer( () => row( d => d.UserProfile?.PlatformId == added.Id ) != null && AlertManager.Alerts.Count == 0 && !GameController.Obj.screenNavigator.IsInTransition, 300 ) );
			Assert.Equal( added.Name, Label( row( d => d.UserProfile?.PlatformId == added.Id ), "_friendNameLabel" ) );

			UiTests.Tap( row( d => d.UserProfile?.PlatformId == added.Id ), "_actionButton" );
			Assert.Equal( "The koi was successfully delivered", Answer( "Ok" ) );
			Assert.DoesNotContain( spare, data.FishList );
			// The gift also takes the koi away on the server.
			Assert.False( TestGame.Server.Player.Fish.ContainsKey( spare.Fid ) );
			Assert.Contains( added.Id, TestGame.Server.Player.Friends.Keys );
			UiTests.Shown<ScreenFishSlotsClass>();
		}
		finally
		{
			SocialTests.SignOut();
		}
	}

	[Fact]
	public void KoiThatMayNotGoAreKeptAndAReleasedKoiGoes()
	{
		GameDataClass data = GameClass.Obj.GameData;
		ScreenFishDetailsClass details = Details( Slot( data.GetFish( 1 ) ) );
		// Fid 1 is refused either way; the message depends on whether it is the player's only koi.
		bool last = data.FishList.Count == 1;
		UiTests.Tap( details, "ReleaseButton" );
		Assert.Equal( last ? "You cannot release your last koi!" : "You cannot release this Koi, it was a gift!", Answer( "Ok" ) );
		UiTests.Tap( details, "GiftButton" );
		Assert.Equal( last ? "You cannot give away your last koi!" : "You cannot give away this Koi, it was a gift!", Answer( "Ok" ) );

		GeneticsClass hatched = Hatched();
		details = Details( Slot( hatched ) );
		UiTests.Tap( details, "GiftButton" );
		// The hatched koi is above level 10.
		Assert.Equal( "Only level 10 or lower koi can be gifted!", Answer( "Ok" ) );
		UiTests.Tap( details, "ReleaseButton" );
		Assert.Equal( "This koi will be permanently removed. Do you wish to release this koi?", Answer( "Yes" ) );
		Assert.DoesNotContain( hatched, data.FishList );
		// The pond's koi is no longer the one released.
		Assert.NotSame( hatched, data.CurrentPondFish );
		UiTests.Shown<ScreenFishSlotsClass>();
	}

	// A koi hatched from an egg, given to the game as the server's hatch answer gives it and kept by the server, at a
	// level too high to be gifted: the game adds it to the slots (EggTests hatch one through the server).
	private static GeneticsClass Hatched()
	{
		GameDataClass data = GameClass.Obj.GameData;
		// An earlier hatched koi (Fid 1000 or more) is reused, so repeat tests do not add a second
		// one.
		GeneticsClass hatched = data.FishList.FirstOrDefault( f => f.Fid >= 1000 );
		if( hatched == null )
		{
			// Adding it needs a free slot.
			Assert.True( data.FishList.Count < data.FishSlotCount );
			string koi = "1000~1~2~5~1^10^1~1^10^1~0^0^0~1^10^1~100000~100~0~" + GameClass.Obj.ServerTimeNow + "~1-0^0-0^0-0^0-0~0";
			// The server and the game hold the same koi string.
			TestGame.Server.Player.Fish[1000] = koi;
			GameClass.Obj.AddNewFishToSlots( hatched = GeneticsClass.MakeFromString( koi ) );
		}
		return hatched;
	}

	private static int Slot( GeneticsClass inKoi )
	{
		// The koi's slot in Fid order, or -1 when it is not listed.
		return GameClass.Obj.GameData.FishList.OrderBy( f => f.Fid ).ToList().IndexOf( inKoi );
	}

	// The koi chosen from its details swims in the pond.
	private static void Choose( GeneticsClass inKoi )
	{
		UiTests.Tap( Details( Slot( inKoi ) ), "PlayButton" );
		Assert.True( TestGame.RunUntil( () => PondClass.Obj.Fish != null && PondClass.Obj.Fish.Genetics == inKoi, 300 ) );
	}

	// The alert shown: its message, after pressing the given button.
	private static string Answer( string inButton )
	{
		// RunUntilServer lets the server answer before the alert shows.
		Assert.True( TestGame.RunUntilServer( () => AlertManager.Alerts.Any( a => a.Buttons.Length > 0 ), 300 ) );
		// The newest alert with buttons.
		AlertClass alert = AlertManager.Alerts.Last( a => a.Buttons.Length > 0 );
		alert.PressButton( inButton );
		return alert.Message;
	}

	private static string Label( Component inOwner, string inField )
	{
		return ( (Text)Program.Field( inOwner, inField ) ).text;
	}

	// A random koi bought as the shop buys one: the server makes it and the game adds it to the slots.
	private static GeneticsClass BoughtKoi()
	{
		GameDataClass data = GameClass.Obj.GameData;
		List<GeneticsClass> before = data.FishList.ToList();
		// Bought at the price item data gives for "NKO".
		Assert.NotNull( GameShopClass.BuyItem( "NKO", "|0", GameClass.Obj.ItemData["items"].Children.First( i => i["id"].Value == "NKO" )["price"].AsInt, -1, ServerInterfaceClass.DeliveryType.Guaranteed ) );
		Assert.True( TestGame.RunUntilServer( () => data.FishList.Count > before.Count, 300 ) );
		// Single fails unless exactly one koi is new.
		return data.FishList.Except( before ).Single();
	}

	// The slots screen from the menu's My Koi, then the details of the koi in the given slot, tapped.
	private static ScreenFishDetailsClass Details( int inSlot )
	{
		ScreenFishSlotsClass slots = UiTests.FromMenu<ScreenFishSlotsClass>( "_myKoiButton" );
		// Waits until every slot and the add item have data and the slot to tap has fully faded
		// in.
		Assert.True( TestGame.RunUntil( () => slots.ListCollection.NumItemsWithData == GameClass.Obj.GameData.FishSlotCount + 1 && slots.ListCollection.GetItem( inSlot ).alpha == 1f, 300 ) );
		UiTests.Tap( slots.ListCollection.GetItem( inSlot ).GetComponent<Button>() );
		return UiTests.Shown<ScreenFishDetailsClass>();
	}
}

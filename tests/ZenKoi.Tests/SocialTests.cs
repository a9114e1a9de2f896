// Friends and social: signed out, the login panel and popup; signing in and out of Facebook and Google Play Games;
// the server's friends ranked; a Facebook friend added from the add-friends popup; an inbox gift claimed.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[Collection( "Played game" )]
public class SocialTests
{
	private readonly ScreenNavigator _navigator;

	public SocialTests()
	{
		TestGame.Play();
		_navigator = GameController.Obj.screenNavigator;
	}

	// The game starts signed in nowhere. A player over a day old is offered the login panel (not one a day old); it opens
	// the login popup in save mode, which, closed, leaves the game in the pond as it was. Opened again, its Facebook switch
	// signs in as the stand-in's account, with the permissions asked. The settings' Google Play Games switch signs in too,
	// which reports the dragon points score and the achievements done. The settings' switches sign out; the panel is no
	// longer offered to a player with a social account.
	[Fact]
	public void SignInFromTheAccountPopupAndTheSettings()
	{
		Assert.True( FacebookClass.Obj.Initialised );
		Assert.False( FacebookClass.Obj.Connected );
		Assert.False( GameServicesClass.Authenticated );
		PondScene.KoiSwims();	// its info panels show
		GameDataClass data = GameClass.Obj.GameData;
		InfoPanelControllerClass panels = PondClass.Obj.InfoPanelController;
		ScreenPanelBaseClass before = _navigator.activeScreen;
		int created = data.UserCreatedTime;
		PopupAccountLoginClass popup = GameController.Obj.GetPopup<PopupAccountLoginClass>();
		CustomToggleButton facebook = (CustomToggleButton)Program.Field( popup, "_facebookToggle" );
		try
		{
			CheckLoginPanel();	// as the pond does when the game starts
			Assert.Null( panels.GetFirstInfoPanelOfType( typeof( InfoPanelAccountLoginClass ) ) );
			Program.SetField( data, "_userCreatedTime", GameClass.Obj.ServerTimeNow - 2 * 86400 );
			OpenLoginPopupFromItsPanel( popup );
			Assert.Equal( "Save Your Game", ( (Text)Program.Field( popup, "_title" ) ).text );
			Assert.False( facebook.IsOn );
			UiTests.Tap( (RipplingButtonClass)Program.Field( popup, "_backButton" ) );
			Func<AlertClass> warning = () => AlertManager.Alerts.Find( a => a.Message.StartsWith( "We are not responsible for any loss of game progress." ) );
			Assert.True( TestGame.RunUntil( () => warning() != null, 60 ) );
			warning().PressButton( "Ok" );
			Assert.True( TestGame.RunUntil( () => !_navigator.IsInTransition && _navigator.activeScreen == before, 100 ) );
			Assert.Null( panels.GetFirstInfoPanelOfType( typeof( InfoPanelAccountLoginClass ) ) );
			Assert.False( FacebookClass.Obj.Connected || FacebookClass.Obj.Connecting );

			OpenLoginPopupFromItsPanel( popup );
			UiTests.Tap( facebook );
			Assert.True( facebook.IsOn );
			Assert.True( FacebookClass.Obj.Connected );
			Assert.Equal( "Kai Tanaka", FacebookClass.Obj.MyName );
			Assert.Equal( "f100000000000001", FacebookClass.Obj.Uid );
			Assert.True( FacebookClass.Obj.HasPermission( "user_friends" ) );
			AlertManager.Alerts.Single( a => a.Message == "You have successfully signed in." ).PressButton( "Ok" );
			Assert.True( TestGame.RunUntil( () => !_navigator.IsInTransition && _navigator.activeScreen == before, 100 ) );

			ScreenSettingsClass settings = GameController.Obj.GetScreen<ScreenSettingsClass>();
			_navigator.ResetStackToScreen( typeof( ScreenSettingsClass ) );
			CustomToggleButton playGames = (CustomToggleButton)Program.Field( settings, "_gameSocialPlatformToggle" );
			Assert.True( ( (CustomToggleButton)Program.Field( settings, "_facebookToggle" ) ).IsOn );
			Assert.False( playGames.IsOn );
			UiTests.Tap( playGames );
			Assert.True( GameServicesClass.Authenticated );
			Assert.True( playGames.IsOn );
			GooglePlayGames.PlayGamesPlatform platform = GooglePlayGames.PlayGamesPlatform.Instance;
			Assert.Equal( data.DragonPoints, platform.Scores["leaderboard_dragon_points"] );
			Assert.Equal( data.GetAchievementProgress( 0 ) == 1f, platform.Achievements.TryGetValue( "achievement_first_steps", out double done ) && done == 100 );

			UiTests.Tap( (CustomToggleButton)Program.Field( settings, "_facebookToggle" ) );
			UiTests.Tap( playGames );
			Assert.False( FacebookClass.Obj.Connected || Facebook.Unity.FB.IsLoggedIn || GameServicesClass.Authenticated || playGames.IsOn );
			CheckLoginPanel();
			Assert.Null( panels.GetFirstInfoPanelOfType( typeof( InfoPanelAccountLoginClass ) ) );
			Engine.Frames( 30 );
			Assert.Empty( Engine.Exceptions );
		}
		finally
		{
			Program.SetField( data, "_userCreatedTime", created );
			SignOut();
			PondScene.Start();
		}
	}

	// The login panel offered to a player over a day old, tapped: the login popup shows.
	private void OpenLoginPopupFromItsPanel( PopupAccountLoginClass inPopup )
	{
		CheckLoginPanel();
		InfoPanelClass panel = PondClass.Obj.InfoPanelController.GetFirstInfoPanelOfType( typeof( InfoPanelAccountLoginClass ) );
		Assert.True( TestGame.RunUntil( () => panel.CurrentTransitionState == InfoPanelClass.TransitionState.Extended, 100 ) );
		UiTests.Tap( panel.GetComponentInChildren<Button>() );
		Assert.True( TestGame.RunUntil( () => !_navigator.IsInTransition && _navigator.activeScreen == inPopup, 100 ) );
	}

	// Signed out of Facebook and Google Play Games, the player's social ids forgotten on both sides, as the game started.
	internal static void SignOut()
	{
		if( FacebookClass.Obj.Connected )
			FacebookClass.Obj.Disconnect();
		if( GameServicesClass.Authenticated )
			GameServicesClass.Disconnect();
		TestGame.Server.Player.FacebookUid = TestGame.Server.Player.GooglePlayUid = string.Empty;
		Program.SetField( GameClass.Obj.GameData, "_facebookUid", null );
		Program.SetField( GameClass.Obj.GameData, "_gameServicesUid", null );
	}

	// Gifts reach the server's inbox; the game hears of them on its next communications tick, the new-gift
	// panel takes the player to the inbox and a gift is accepted: the server gives it and the game adds it. A koi
	// gift's row is deleted: the row goes and the server drops the gift.
	[Fact]
	public void GiftInTheInboxIsClaimed()
	{
		GameServer.GameServerPlayer player = TestGame.Server.Player;
		string firstKoi = player.Fish[player.CurrentFishId];
		bool refreshed = PondClass.Obj.Fish == null;
		if( refreshed )	// still the first koi's breeding: the player comes back with a grown koi
		{
			string[] fish = player.Fish[player.CurrentFishId].Split( '~' );
			fish[8] = "50";
			player.Fish[player.CurrentFishId] = string.Join( "~", fish );
			GameClass.Obj.RequestGameRefresh();
			Assert.True( TestGame.RunUntilServer( () => PondClass.Obj.Fish != null, 600 ) );
			Engine.Frames( 30 );
		}
		GameDataClass data = GameClass.Obj.GameData;
		string gift = "LSG__pearls_5_" + GameServer.GameServerPlayer.Now;
		string koi = "LSG__fish_" + data.FishList[0].ToSubString() + "_" + GameServer.GameServerPlayer.Now;
		player.Inbox.Add( gift );
		player.Inbox.Add( koi );
		GameClass.Obj.CommunicationsTickHandler();	// the game's communications tick
		InfoPanelClass panel = null;
		Assert.True( TestGame.RunUntilServer( () => ( panel = PondClass.Obj.InfoPanelController.GetFirstInfoPanelOfType( typeof( InfoPanelNewGiftClass ) ) ) != null
			&& panel.CurrentTransitionState == InfoPanelClass.TransitionState.Extended, 300 ) );
		Assert.True( data.NewGift );
		UiTests.Tap( panel.GetComponentInChildren<Button>() );
		ScreenInboxClass inbox = GameController.Obj.GetScreen<ScreenInboxClass>();
		Assert.True( TestGame.RunUntil( () => inbox.ListCollection.Count == data.Inbox.length, 300 ) );
		Func<string, ListItemInboxItemClass> row = inGift => (ListItemInboxItemClass)Enumerable.Range( 0, inbox.ListCollection.Count ).Select( i => inbox.ListCollection.GetItem( i ) )
			.Single( i => ( (ListItemDataInboxItemClass)i.Data ).InboxItem.ToString() == inGift );
		ListItemInboxItemClass item = row( gift );
		Assert.Equal( "+5", ( (Text)Program.Field( item, "_inboxNonFishRewardCount" ) ).text );
		int pearls = data.PremiumCurrency;
		UiTests.Tap( (Button)Program.Field( item, "_acceptButton" ) );
		Assert.True( TestGame.RunUntilServer( () => AlertManager.Alerts.Exists( a => a.Title == "Congratulations!" ), 300 ) );
		Assert.Equal( pearls + 5, data.PremiumCurrency );
		Assert.Equal( data.PremiumCurrency, player.Pearls );
		Assert.DoesNotContain( gift, player.Inbox );
		Assert.DoesNotContain( gift, data.Inbox.ToString() );
		Assert.False( item );
		AlertManager.Alerts.Find( a => a.Title == "Congratulations!" ).PressButton( "Ok" );
		item = row( koi );
		UiTests.Tap( item, "_deleteButton" );
		AlertManager.Alerts.Last().PressButton( "Yes" );
		Assert.True( TestGame.RunUntil( () => !item, 30 ) );
		GameClass.Obj.CommunicationsTickHandler();
		Assert.True( TestGame.RunUntilServer( () => !player.Inbox.Contains( koi ), 300 ) );
		_navigator.Pop( inbox );
		Assert.True( TestGame.RunUntil( () => !_navigator.IsInTransition, 60 ) );
		if( refreshed )	// back to the first koi's breeding, as the other played tests found the game
		{
			player.Fish[player.CurrentFishId] = firstKoi;
			GameClass.Obj.RequestGameRefresh();
			Assert.True( TestGame.RunUntilServer( () => PondClass.Obj.Fish == null && !AlertManager.IsWaitingForServer, 600 ) );
		}
	}

	// Signed out, the friends screen asks to connect; its button signs in to Facebook, and the screen ranks the server's
	// friends by dragon points with the player. Its Add row opens the add-friends popup, which lists after its invite row
	// the Facebook friends not yet friends in the game, narrowed by the search. Add makes one a friend on the server, which
	// the screen then ranks by its Facebook name; its delete button removes it from both.
	[Fact]
	public void SignedInTheFriendsScreenRanksTheServersFriendsAndOneIsAddedFromTheAddFriendsPopup()
	{
		ScreenFriendsClass screen = GameController.Obj.GetScreen<ScreenFriendsClass>();
		PopupAddFriendsClass popup = GameController.Obj.GetPopup<PopupAddFriendsClass>();
		ListCollectionFriendsClass list = (ListCollectionFriendsClass)Program.Field( popup, "_listCollection" );
		GameDataClass data = GameClass.Obj.GameData;
		Dictionary<string, string> friends = TestGame.Server.Player.Friends;
		int points = data.DragonPoints;
		Button AddRow() => (Button)Program.Field( screen.ListCollection.GetItem( screen.ListCollection.Count - 1 ), "_actionButton" );	// the list rebuilds its rows
		try
		{
			data.DragonPoints = points + 3;	// the player's dragon points rank it above friends with none
			_navigator.Push( typeof( ScreenFriendsClass ) );
			Assert.True( TestGame.RunUntil( () => !_navigator.IsInTransition, 60 ) );
			RipplingButtonClass connect = (RipplingButtonClass)Program.Field( screen, "_connectFbButton" );
			UiTests.Tap( connect );
			Assert.True( TestGame.RunUntilServer( () => !connect.gameObject.activeSelf && screen.ListCollection.Count == friends.Count + 2, 300 ) );
			Assert.True( FacebookClass.Obj.Connected );
			ListItemDataRankingClass[] rows = Rows( screen );
			Assert.Equal( Enumerable.Range( 1, friends.Count + 1 ), rows.Take( friends.Count + 1 ).OrderByDescending( r => r.Score ).Select( r => r.Id ) );
			Assert.True( rows[0].IsPlayer );
			Assert.Equal( points + 3, rows[0].Score );
			Assert.True( rows.Last().HasAddButton );

			UiTests.Tap( AddRow() );
			Assert.True( TestGame.RunUntil( () => !_navigator.IsInTransition && _navigator.activeScreen == popup, 100 ) );
			string[] others = new[] { "Mina Sato", "Ren Ito", "Yuki Mori" }.Where( n => !data.FriendsProfiles.Exists( f => f.Name == n ) ).ToArray();
			Assert.True( TestGame.RunUntil( () => Listed( list ).Skip( 1 ).SequenceEqual( others ), 60 ) );
			Assert.StartsWith( "Invite more friends", Listed( list )[0] );
			// Offline, an add only says so and closes the popup, over a list that shows again when the screen is entered again
			Application.internetReachability = NetworkReachability.NotReachable;
			UiTests.Tap( (Button)Program.Field( list.GetComponentsInChildren<ListItemAddFriendClass>()[1], "_actionButton" ) );
			Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
			AlertManager.Alerts.Single( a => a.Title == "Cannot add friend" ).PressButton( "Ok" );
			Assert.True( TestGame.RunUntil( () => !_navigator.IsInTransition && _navigator.activeScreen == screen, 100 ) );
			UiTests.Tap( screen, "_backButton" );
			Assert.True( TestGame.RunUntil( () => !_navigator.IsInTransition && _navigator.activeScreen != screen, 100 ) );
			_navigator.Push( typeof( ScreenFriendsClass ) );
			Assert.True( TestGame.RunUntilServer( () => !_navigator.IsInTransition && AddRow().IsInteractable(), 300 ) );
			UiTests.Tap( AddRow() );
			Assert.True( TestGame.RunUntil( () => !_navigator.IsInTransition && _navigator.activeScreen == popup, 100 ) );
			string name = others.Last();
			( (InputField)Program.Field( popup, "_searchFriendTextInput" ) ).text = name.Substring( 0, 3 ).ToUpper();
			Assert.True( TestGame.RunUntil( () => Listed( list ).Skip( 1 ).SequenceEqual( new[] { name } ), 60 ) );
			ListItemAddFriendClass row = list.GetComponentsInChildren<ListItemAddFriendClass>().Single( i => ( (ListItemDataFriendClass)i.Data ).Name == name );
			string fbid = ( (ListItemDataFriendClass)row.Data ).Id;
			UiTests.Tap( (Button)Program.Field( row, "_actionButton" ) );
			Assert.True( TestGame.RunUntilServer( () => AlertManager.Alerts.Exists( a => a.Title == "Success!" ), 300 ) );
			Assert.Equal( "f" + fbid, friends[fbid] );
			Engine.Frames( 90 );	// the player reads the message
			AlertManager.Alerts.Single( a => a.Title == "Success!" ).PressButton( "Ok" );	// once, though the offline add came first
			Assert.True( TestGame.RunUntil( () => !_navigator.IsInTransition && Rows( screen ).Any( r => r?.Label == name ), 300 ) );
			rows = Rows( screen );
			Assert.Equal( friends.Count + 2, rows.Length );
			Assert.Equal( friends.Count + "/20", ( (Text)Program.Field( screen, "_friendsCounterText" ) ).text );

			ListItemBaseClass friend = Enumerable.Range( 0, rows.Length ).Select( i => screen.ListCollection.GetItem( i ) ).Single( i => ( (ListItemDataRankingClass)i.Data ).Label == name );
			UiTests.Tap( (Button)Program.Field( friend, "_deleteButton" ) );
			AlertManager.Alerts.Single( a => a.Title == "Remove friend?" ).PressButton( "Yes" );
			Assert.True( TestGame.RunUntilServer( () => !friends.ContainsKey( fbid ), 300 ) );
			Assert.DoesNotContain( Rows( screen ), r => r.Label == name );
			Assert.Equal( friends.Count + "/20", ( (Text)Program.Field( screen, "_friendsCounterText" ) ).text );
		}
		finally
		{
			data.DragonPoints = points;
			SignOut();
			PondScene.Start();
		}
	}

	private static string[] Listed( ListCollectionFriendsClass inList )
	{
		return inList.GetComponentsInChildren<ListItemAddFriendClass>().Select( i => ( (ListItemDataFriendClass)i.Data ).Name ).ToArray();
	}

	private static void CheckLoginPanel()
	{
		typeof( PondClass ).GetMethod( "CheckToShowLoginInfopanel", BindingFlags.Instance | BindingFlags.NonPublic ).Invoke( PondClass.Obj, null );
	}

	private static ListItemDataRankingClass[] Rows( ScreenRankingBaseClass inScreen )
	{
		return Enumerable.Range( 0, inScreen.ListCollection.Count ).Select( i => (ListItemDataRankingClass)inScreen.ListCollection.GetItem( i ).Data ).ToArray();
	}
}

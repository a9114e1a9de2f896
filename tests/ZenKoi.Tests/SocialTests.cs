// Job 13: friends and social: not signed in, the login panel and popup; server friends and their rank; add-friends lists; an inbox gift claimed.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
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

	// The game starts signed in nowhere. A player over a day old is offered the login panel; it opens the login popup
	// in save mode, where switching Facebook on asks Facebook, which answers cancelled: the popup says so, the switch
	// goes back off and, closed, the popup leaves the game in the pond as it was.
	[Fact]
	public void NotSignedInTheLoginPanelOffersSignInAndTheGameGoesOn()
	{
		Assert.True( FacebookClass.Obj.Initialised );
		Assert.False( FacebookClass.Obj.Connected );
		Assert.False( GameServicesClass.Authenticated );
		GameDataClass data = GameClass.Obj.GameData;
		InfoPanelControllerClass panels = PondClass.Obj.InfoPanelController;
		bool uiShown = panels.InfoPanelHolder.gameObject.activeSelf;
		ScreenPanelBaseClass before = _navigator.activeScreen;
		int created = data.UserCreatedTime;
		PopupAccountLoginClass popup = GameController.Obj.GetPopup<PopupAccountLoginClass>();
		try
		{
			panels.UiVisible = true;	// the pond's info panels show once the first koi has grown
			Program.SetField( data, "_userCreatedTime", GameClass.Obj.ServerTimeNow - 2 * 86400 );
			CheckLoginPanel();	// as the pond does when the game starts
			InfoPanelClass panel = panels.GetFirstInfoPanelOfType( typeof( InfoPanelAccountLoginClass ) );
			Assert.True( TestGame.RunUntil( () => panel.CurrentTransitionState == InfoPanelClass.TransitionState.Extended, 100 ) );
			panel.GetComponentInChildren<Button>().onClick.Invoke();
			Assert.True( TestGame.RunUntil( () => !_navigator.IsInTransition && _navigator.activeScreen == popup, 100 ) );
			Assert.Equal( "Save Your Game", ( (Text)Program.Field( popup, "_title" ) ).text );
			CustomToggleButton facebook = (CustomToggleButton)Program.Field( popup, "_facebookToggle" );
			Assert.False( facebook.IsOn );
			ExecuteEvents.Execute( facebook.gameObject, new PointerEventData( null ), ExecuteEvents.pointerDownHandler );
			ExecuteEvents.Execute( facebook.gameObject, new PointerEventData( null ), ExecuteEvents.pointerUpHandler );
			Assert.False( facebook.IsOn );
			Assert.False( AlertManager.IsWaitingForServer );
			AlertManager.Alerts.Single( a => a.Message == "Login failed." ).PressButton( "Ok" );

			( (RipplingButtonClass)Program.Field( popup, "_backButton" ) ).onClick.Invoke();
			Func<AlertClass> warning = () => AlertManager.Alerts.Find( a => a.Message.StartsWith( "We are not responsible for any loss of game progress." ) );
			Assert.True( TestGame.RunUntil( () => warning() != null, 60 ) );
			warning().PressButton( "Ok" );
			Assert.True( TestGame.RunUntil( () => !_navigator.IsInTransition && _navigator.activeScreen == before, 100 ) );
			Assert.Null( panels.GetFirstInfoPanelOfType( typeof( InfoPanelAccountLoginClass ) ) );
			Assert.False( FacebookClass.Obj.Connected || FacebookClass.Obj.Connecting );
			Engine.Frames( 30 );
			Assert.Empty( Engine.Exceptions );
		}
		finally
		{
			Program.SetField( data, "_userCreatedTime", created );
			panels.UiVisible = uiShown;
		}
	}

	// A gift reaches the server's inbox; the game hears of it on its next communications tick, the new-gift
	// panel takes the player to the inbox and the gift is accepted: the server gives it and the game adds it.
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
			Assert.True( TestGame.RunUntil( () => PondClass.Obj.Fish != null, 600 ) );
			Engine.Frames( 30 );
		}
		GameDataClass data = GameClass.Obj.GameData;
		string gift = "LSG__pearls_5_" + GameServer.GameServerPlayer.Now;
		player.Inbox.Add( gift );
		GameClass.Obj.CommunicationsTickHandler();	// the game's communications tick
		InfoPanelClass panel = null;
		Assert.True( TestGame.RunUntil( () => ( panel = PondClass.Obj.InfoPanelController.GetFirstInfoPanelOfType( typeof( InfoPanelNewGiftClass ) ) ) != null
			&& panel.CurrentTransitionState == InfoPanelClass.TransitionState.Extended, 300 ) );
		Assert.True( data.NewGift );
		panel.GetComponentInChildren<Button>().onClick.Invoke();
		ScreenInboxClass inbox = GameController.Obj.GetScreen<ScreenInboxClass>();
		Assert.True( TestGame.RunUntil( () => inbox.ListCollection.Count == data.Inbox.length, 300 ) );
		ListItemInboxItemClass item = (ListItemInboxItemClass)Enumerable.Range( 0, inbox.ListCollection.Count ).Select( i => inbox.ListCollection.GetItem( i ) )
			.Single( i => ( (ListItemDataInboxItemClass)i.Data ).InboxItem.ToString() == gift );
		Assert.Equal( "+5", ( (Text)Program.Field( item, "_inboxNonFishRewardCount" ) ).text );
		int pearls = data.PremiumCurrency;
		UiTests.Tap( (Button)Program.Field( item, "_acceptButton" ) );
		Assert.True( TestGame.RunUntil( () => AlertManager.Alerts.Exists( a => a.Title == "Congratulations!" ), 300 ) );
		Assert.Equal( pearls + 5, data.PremiumCurrency );
		Assert.Equal( data.PremiumCurrency, player.Pearls );
		Assert.DoesNotContain( gift, player.Inbox );
		Assert.DoesNotContain( gift, data.Inbox.ToString() );
		Assert.False( item );
		AlertManager.Alerts.Find( a => a.Title == "Congratulations!" ).PressButton( "Ok" );
		_navigator.Pop( inbox );
		Assert.True( TestGame.RunUntil( () => !_navigator.IsInTransition, 60 ) );
		if( refreshed )	// back to the first koi's breeding, as the other played tests found the game
		{
			player.Fish[player.CurrentFishId] = firstKoi;
			GameClass.Obj.RequestGameRefresh();
			Assert.True( TestGame.RunUntil( () => PondClass.Obj.Fish == null && !AlertManager.IsWaitingForServer, 600 ) );
		}
	}

	// A friend added (as the add-friends list's Add button does) is kept by the server and ranked by dragon points with
	// the player; removed, it leaves the server and the list.
	[Fact]
	public void ServerFriendsListAndRank()
	{
		ScreenFriendsClass screen = GameController.Obj.GetScreen<ScreenFriendsClass>();
		GameDataClass data = GameClass.Obj.GameData;
		int points = data.DragonPoints;
		data.DragonPoints = points + 3;	// the player's dragon points rank it above friends with none
		_navigator.Push( typeof( ScreenFriendsClass ) );
		Assert.True( TestGame.RunUntil( () => !_navigator.IsInTransition, 60 ) );
		Dictionary<string, string> friends = TestGame.Server.Player.Friends;
		string fbid = "100" + friends.Count;
		GameFriendsClass.AddFriend( fbid );
		Assert.True( TestGame.RunUntil( () => AlertManager.Alerts.Exists( a => a.Title == "Success!" ), 300 ) );
		Assert.Equal( "f" + fbid, friends[fbid] );
		AlertManager.Alerts.Find( a => a.Title == "Success!" ).PressButton( "Ok" );
		Assert.True( TestGame.RunUntil( () => screen.ListCollection.Count == friends.Count + 2, 300 ) );
		ListItemDataRankingClass[] rows = Rows( screen );
		Assert.Equal( Enumerable.Range( 1, friends.Count + 1 ), rows.Take( friends.Count + 1 ).OrderByDescending( r => r.Score ).Select( r => r.Id ) );
		Assert.True( rows[0].IsPlayer );
		Assert.Equal( points + 3, rows[0].Score );
		Assert.Equal( "A friend", rows.Single( r => r.Uid == "f" + fbid ).Label );
		Assert.True( rows.Last().HasAddButton );
		Assert.Equal( friends.Count + "/20", ( (Text)Program.Field( screen, "_friendsCounterText" ) ).text );

		ListItemBaseClass friend = Enumerable.Range( 0, rows.Length ).Select( i => screen.ListCollection.GetItem( i ) ).Single( i => i.Data == rows.Single( r => r.Uid == "f" + fbid ) );
		( (Button)Program.Field( friend, "_deleteButton" ) ).onClick.Invoke();
		AlertManager.Alerts.Single( a => a.Title == "Remove friend?" ).PressButton( "Yes" );
		Assert.True( TestGame.RunUntil( () => !friends.ContainsKey( fbid ), 300 ) );
		Assert.Equal( friends.Count + 2, screen.ListCollection.Count );
		Assert.DoesNotContain( Rows( screen ), r => r.Uid == "f" + fbid );
		Assert.Equal( friends.Count + "/20", ( (Text)Program.Field( screen, "_friendsCounterText" ) ).text );
		_navigator.Pop( screen );
		Assert.True( TestGame.RunUntil( () => !_navigator.IsInTransition, 60 ) );
		data.DragonPoints = points;
	}

	// Not signed in: the friends screen's connect button and the add-friend row ask Facebook, which answers cancelled,
	// and nothing changes; the login panel waits for a player over a day old with no social account.
	[Fact]
	public void NotSignedInFriendsAskToConnectAndTheLoginPanelWaits()
	{
		ScreenFriendsClass screen = GameController.Obj.GetScreen<ScreenFriendsClass>();
		_navigator.Push( typeof( ScreenFriendsClass ) );
		Assert.True( TestGame.RunUntil( () => !_navigator.IsInTransition, 60 ) );
		RipplingButtonClass connect = (RipplingButtonClass)Program.Field( screen, "_connectFbButton" );
		int cancelled = 0;
		EventHandler answer = ( o, e ) => ++cancelled;
		FacebookClass.Obj.FacebookConnectionCancelled += answer;
		try
		{
			Assert.True( connect.gameObject.activeSelf );
			connect.onClick.Invoke();
			Assert.True( TestGame.RunUntil( () => cancelled == 1, 60 ) );
			Assert.False( FacebookClass.Obj.Connected );
			Assert.True( connect.gameObject.activeSelf );

			UiTests.Tap( (Button)Program.Field( screen.ListCollection.GetItem( screen.ListCollection.Count - 1 ), "_actionButton" ) );
			AlertManager.Alerts.Single( a => a.Message == "You need to connect to Facebook to add friends. Connect now?" ).PressButton( "Yes" );
			Assert.Equal( 2, cancelled );
			Engine.Frames( 20 );
			Assert.False( GameController.Obj.GetPopup<PopupAddFriendsClass>().gameObject.activeSelf );
			Assert.Same( screen, _navigator.activeScreen );
		}
		finally
		{
			FacebookClass.Obj.FacebookConnectionCancelled -= answer;
		}
		_navigator.Pop( screen );
		Assert.True( TestGame.RunUntil( () => !_navigator.IsInTransition, 60 ) );

		GameDataClass data = GameClass.Obj.GameData;
		InfoPanelControllerClass panels = PondClass.Obj.InfoPanelController;
		int created = data.UserCreatedTime;
		try
		{
			CheckLoginPanel();	// a player not a day old
			Assert.Null( panels.GetFirstInfoPanelOfType( typeof( InfoPanelAccountLoginClass ) ) );
			Program.SetField( data, "_userCreatedTime", GameClass.Obj.ServerTimeNow - 2 * 86400 );
			Program.SetField( data, "_facebookUid", "555" );
			CheckLoginPanel();
			Assert.Null( panels.GetFirstInfoPanelOfType( typeof( InfoPanelAccountLoginClass ) ) );
		}
		finally
		{
			Program.SetField( data, "_userCreatedTime", created );
			Program.SetField( data, "_facebookUid", null );
		}
	}

	// The add-friends list holds the Facebook friends who are not yet friends in the game, narrowed by the search text,
	// after the invite row.
	[Fact]
	public void AddFriendsListsFacebookFriendsNotYetFriendsMatchingTheSearch()
	{
		PopupAddFriendsClass popup = GameController.Obj.GetPopup<PopupAddFriendsClass>();
		ListCollectionFriendsClass list = (ListCollectionFriendsClass)Program.Field( popup, "_listCollection" );
		InputField search = (InputField)Program.Field( popup, "_searchFriendTextInput" );
		List<UserProfileClass> facebook = FacebookClass.Obj.FriendsSocialDataList;
		GameDataClass data = GameClass.Obj.GameData;
		try
		{
			foreach( string name in new[] { "Anna", "Bob", "Joanna" } )
				facebook.Add( new UserProfileClass { Name = name, PlatformId = "7" + name.Length, Uid = "f7" + name.Length } );
			data.SaveFriendData( "f73", "73" );	// Bob plays and is a friend already
			popup.Show();
			Assert.True( TestGame.RunUntil( () => !_navigator.IsInTransition, 60 ) );
			Assert.Equal( new[] { "Anna", "Joanna" }, Listed( list ).Skip( 1 ) );
			Assert.StartsWith( "Invite more friends", Listed( list )[0] );
			search.text = "JO";
			Engine.Frames( 5 );
			Assert.Equal( new[] { "Joanna" }, Listed( list ).Skip( 1 ) );
		}
		finally
		{
			facebook.Clear();
			data.RemoveFriendDataByUid( "f73" );
			popup.StartHide();
			TestGame.RunUntil( () => !_navigator.IsInTransition, 60 );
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

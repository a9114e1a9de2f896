// Support, its server parts: a support message reaches the game server stand-in and the support history lists; signed in,
// a restore lists the player's game from the server and the game restarts with its data.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[Collection( "Played game" )]
public class SupportTests : IDisposable
{
	// The help screen and popups are left: the pond shows over the menu, as the game starts.
	public void Dispose()
	{
		// Runs even on failure, so later tests find the game as it starts.
		PondScene.Start();
	}

	[Fact]
	public void ASupportMessageReachesTheServerAndTheHistoryLists()
	{
		ShopTests.PlayPastIntro();
		ScreenHelpClass help = UiTests.FromMenu<ScreenHelpClass>( "_footerHelpButton" );
		PopupSupportClass support = GameController.Obj.GetPopup<PopupSupportClass>();
		Text log = (Text)Program.Field( support, "_log" );
		Button send = (Button)Program.Field( support, "_sendButton" );
		InputField email = (InputField)Program.Field( support, "_email" );
		InputField input = (InputField)Program.Field( support, "_input" );

		// Support answered two and a half hours ago; the history gives back the player's email.
		GameServer.GameServerPlayer server = TestGame.Server.Player;
		// The server keeps the email and texts Base64-encoded.
		server.SupportEmail = Base64.encode( "koi@example.com", true );
		// 9000 seconds is two and a half hours; admin 1 marks the message as support's.
		server.SupportMessages.Add( new JsonObject { ["admin"] = 1, ["text"] = Base64.encode( "Feed it worms.", true ), ["created"] = GameServer.GameServerPlayer.Now - 9000 } );
		// Emptied, so an email shown can only come from the history.
		email.text = string.Empty;
		UiTests.TapTo<PopupSupportClass>( help, "_supportButton" );
		Assert.True( TestGame.RunUntilServer( () => log.text.Contains( "Feed it worms." ), 100 ) );
		Assert.Contains( "Support (" + lib.utils.Common.DelayToString( 9000 ) + "):</size></color>\nFeed it worms.\n\n", log.text );
		Assert.Equal( "koi@example.com", email.text );
		Assert.True( send.interactable );

		// An empty message is not sent; a message is, and shows at once.
		int count = server.SupportMessages.Count;
		// The empty send must add nothing: the count is checked to rise by exactly one.
		input.text = string.Empty;
		UiTests.Tap( send );
		input.text = "My koi will not eat.";
		UiTests.Tap( send );
		Assert.Equal( string.Empty, input.text );
		Assert.EndsWith( "You (Recently):</size></color>\nMy koi will not eat.\n\n", log.text );
		Assert.True( TestGame.RunUntilServer( () => server.SupportMessages.Count > count, 100 ) );
		Assert.Equal( count + 1, server.SupportMessages.Count );
		Assert.Equal( "My koi will not eat.", Base64.decode( (string)server.SupportMessages[count]["text"], true ) );

		// Shown again, the history lists the messages, oldest first.
		UiTests.Tap( support.CloseButton );
		UiTests.Shown<ScreenHelpClass>();
		// Cleared, so the wait sees only the history reloaded on reopening.
		log.text = string.Empty;
		UiTests.TapTo<PopupSupportClass>( help, "_supportButton" );
		Assert.True( TestGame.RunUntilServer( () => log.text.Contains( "My koi will not eat." ), 100 ) );
		Assert.True( log.text.IndexOf( "Feed it worms." ) < log.text.IndexOf( "My koi will not eat." ) );
		UiTests.Tap( support.CloseButton );
		UiTests.Shown<ScreenHelpClass>();
	}

	// Restore, tapped in the settings while signed out, opens the login popup in restore mode. Its Facebook switch signs in:
	// the game sends the account's id, which the server keeps, and asks for the games linked to it. The player's game
	// (started ten minutes ago, not in the last five) is listed; chosen and confirmed, the server gives its data, the
	// game's data is made anew from it and the game starts again.
	[Fact]
	public void RestoreFromTheLoginPopupsGameListRestartsTheGameWithIt()
	{
		TestGame.Play();
		PondScene.KoiSwims();	// its communications ticks run
		GameServer.GameServerPlayer server = TestGame.Server.Player;
		ScreenNavigator nav = GameController.Obj.screenNavigator;
		PopupAccountLoginClass login = GameController.Obj.GetPopup<PopupAccountLoginClass>();
		PopupRestoreGameClass popup = GameController.Obj.GetPopup<PopupRestoreGameClass>();
		ListCollectionBaseClass list = (ListCollectionBaseClass)Program.Field( popup, "_listCollection" );
		GameDataClass data = GameClass.Obj.GameData;
		try
		{
			// 600 seconds: the ten minutes shown as last played.
			server.LastLogin = GameServer.GameServerPlayer.Now - 600;	// the game last started ten minutes ago
			nav.ResetStackToScreen( typeof( ScreenSettingsClass ) );
			UiTests.Tap( GameController.Obj.GetScreen<ScreenSettingsClass>(), "_restoreButton" );
			Assert.True( TestGame.RunUntil( () => !nav.IsInTransition && nav.activeScreen == login, 100 ) );
			Assert.Equal( "Restore Your Game", ( (Text)Program.Field( login, "_title" ) ).text );
			UiTests.Tap( login, "_facebookToggle" );
			ListItemAccountClass item = null;
			// Only a fully faded-in row with data is tapped.
			Assert.True( TestGame.RunUntilServer( () => ( item = list.GetComponentsInChildren<ListItemAccountClass>().FirstOrDefault( i => i.Data != null && i.alpha == 1f ) ) != null, 300 ) );
			Assert.Equal( "100000000000001", server.FacebookUid );
			Assert.Equal( "Choose a game to restore", ( (Text)Program.Field( popup, "_title" ) ).text );
			Assert.Single( list.GetComponentsInChildren<ListItemAccountClass>(), i => i.Data != null );
			Assert.Equal( server.Pearls.ToString(), ( (Text)Program.Field( item, "_pearlCountText" ) ).text );
			Assert.Equal( "Last played 10 minutes ago.", ( (Text)Program.Field( item, "_lastPlayedText" ) ).text );

			// A copy, since the game's list is made anew on restart.
			List<GeneticsClass> before = data.FishList.ToList();
			bool started = false;
			// The handler is removed once fired, so later restarts do not touch this flag.
			EventHandler restarted = ( o, e ) => started = true;
			GameClass.Obj.StartGameEvent += restarted;
			UiTests.Tap( item, "_listItemButton" );
			Assert.True( TestGame.RunUntilServer( () => AlertManager.Alerts.Any( a => a.Title == "Restore this game?" ), 100 ) );
			AlertManager.Alerts.Last( a => a.Title == "Restore this game?" ).PressButton( "Yes" );
			Assert.Contains( AlertManager.Alerts, a => a.Message == "Restoring Game..." );
			Assert.True( TestGame.RunUntilServer( () => started, 600 ) );
			GameClass.Obj.StartGameEvent -= restarted;
			Assert.DoesNotContain( AlertManager.Alerts, a => a.Message == "Restoring Game..." );
			Assert.Equal( server.Pearls, data.PremiumCurrency );
			Assert.Equal( server.Fish.Keys, data.FishList.Select( f => f.Fid ).OrderBy( f => f ) );
			// No koi object survives the restart: the data is rebuilt from the server's.
			Assert.Empty( before.Intersect( data.FishList ) );
			Assert.Equal( "100000000000001", data.ServerFacebookUid );
			Assert.False( popup.isActiveAndEnabled );
		}
		finally
		{
			SocialTests.SignOut();
			PondScene.Start();
		}
	}
}

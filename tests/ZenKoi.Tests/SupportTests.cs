// Job 15 (server parts): a support message reaches the game server stand-in and the support history lists; a restore
// asks the server for the chosen game and the game restarts with its data.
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
		server.SupportEmail = Base64.encode( "koi@example.com", true );
		server.SupportMessages.Add( new JsonObject { ["admin"] = 1, ["text"] = Base64.encode( "Feed it worms.", true ), ["created"] = GameServer.GameServerPlayer.Now - 9000 } );
		email.text = string.Empty;
		UiTests.TapTo<PopupSupportClass>( help, "_supportButton" );
		Assert.True( TestGame.RunUntil( () => log.text.Contains( "Feed it worms." ), 100 ) );
		Assert.Contains( "Support (" + lib.utils.Common.DelayToString( 9000 ) + "):</size></color>\nFeed it worms.\n\n", log.text );
		Assert.Equal( "koi@example.com", email.text );
		Assert.True( send.interactable );

		// An empty message is not sent; a message is, and shows at once.
		int count = server.SupportMessages.Count;
		input.text = string.Empty;
		UiTests.Tap( send );
		input.text = "My koi will not eat.";
		UiTests.Tap( send );
		Assert.Equal( string.Empty, input.text );
		Assert.EndsWith( "You (Recently):</size></color>\nMy koi will not eat.\n\n", log.text );
		Assert.True( TestGame.RunUntil( () => server.SupportMessages.Count > count, 100 ) );
		Assert.Equal( count + 1, server.SupportMessages.Count );
		Assert.Equal( "My koi will not eat.", Base64.decode( (string)server.SupportMessages[count]["text"], true ) );

		// Shown again, the history lists the messages, oldest first.
		UiTests.Tap( support.CloseButton );
		UiTests.Shown<ScreenHelpClass>();
		log.text = string.Empty;
		UiTests.TapTo<PopupSupportClass>( help, "_supportButton" );
		Assert.True( TestGame.RunUntil( () => log.text.Contains( "My koi will not eat." ), 100 ) );
		Assert.True( log.text.IndexOf( "Feed it worms." ) < log.text.IndexOf( "My koi will not eat." ) );
		UiTests.Tap( support.CloseButton );
		UiTests.Shown<ScreenHelpClass>();
	}

	[Fact]
	public void ARestoreAsksTheServerAndTheGameRestartsWithTheGame()
	{
		TestGame.Play();
		PopupRestoreGameClass popup = GameController.Obj.GetPopup<PopupRestoreGameClass>();
		Text title = (Text)Program.Field( popup, "_title" );
		ListCollectionBaseClass list = (ListCollectionBaseClass)Program.Field( popup, "_listCollection" );

		// The server finds no game for the player's social accounts.
		GameClass.Obj.GetGamesFromLoggedInSocialIDs();
		Assert.True( TestGame.RunUntil( () => popup.isActiveAndEnabled, 100 ) );
		Assert.Equal( "No games found", title.text );
		UiTests.Tap( popup.CloseButton );
		Assert.True( TestGame.RunUntil( () => !popup.isActiveAndEnabled, 60 ) );

		// A game played in the last five minutes is not offered; an older one is.
		PopupRestoreGameClass.UpdateDataList( "1^5^7^60" );
		Assert.False( PopupRestoreGameClass.HasData() );
		PopupRestoreGameClass.UpdateDataList( "2^0^0^60~1^5^7^600" );
		popup.Show();
		ListItemAccountClass item = null;
		Assert.True( TestGame.RunUntil( () => ( item = list.GetComponentsInChildren<ListItemAccountClass>().FirstOrDefault( i => i.Data != null && i.alpha == 1f ) ) != null, 100 ) );
		Assert.Equal( "Choose a game to restore", title.text );
		Assert.Single( list.GetComponentsInChildren<ListItemAccountClass>(), i => i.Data != null );
		Assert.Equal( "7", ( (Text)Program.Field( item, "_pearlCountText" ) ).text );

		// Restore, confirmed: the server gives the game's data, the game's data is made anew from it and the game starts again.
		GameDataClass data = GameClass.Obj.GameData;
		List<GeneticsClass> before = data.FishList.ToList();
		bool started = false;
		EventHandler restarted = ( o, e ) => started = true;
		GameClass.Obj.StartGameEvent += restarted;
		UiTests.Tap( item, "_listItemButton" );
		Assert.True( TestGame.RunUntil( () => AlertManager.Alerts.Any( a => a.Title == "Restore this game?" ), 100 ) );
		AlertManager.Alerts.Last( a => a.Title == "Restore this game?" ).PressButton( "Yes" );
		Assert.Contains( AlertManager.Alerts, a => a.Message == "Restoring Game..." );
		Assert.True( TestGame.RunUntil( () => started, 600 ) );
		GameClass.Obj.StartGameEvent -= restarted;
		Assert.DoesNotContain( AlertManager.Alerts, a => a.Message == "Restoring Game..." );
		Assert.Equal( TestGame.Server.Player.Pearls, data.PremiumCurrency );
		Assert.Equal( TestGame.Server.Player.Fish.Keys, data.FishList.Select( f => f.Fid ).OrderBy( f => f ) );
		Assert.Empty( before.Intersect( data.FishList ) );
		Assert.False( popup.isActiveAndEnabled );
	}
}

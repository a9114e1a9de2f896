// News items download from the game server stand-in's news page and list on the news screen.
using System;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[Collection( "Played game" )]
public class NewsTests : IDisposable
{
	private readonly ScreenNewsClass _news;

	public NewsTests()
	{
		ShopTests.PlayPastIntro();
		_news = GameController.Obj.GetScreen<ScreenNewsClass>();
		// Emptied so each test starts with no listed news; the failed-load test counts on a count
		// of 0.
		_news.ListCollection.RunTimeReset();
	}

	// The menu is left: the pond shows over it, as the game starts.
	public void Dispose()
	{
		PondScene.Start();
	}

	[Fact]
	public void NewsScreenListsTheServersNewsItems()
	{
		Open();
		// The second item's alpha reaching 1 means both items are listed and fully shown before
		// their labels are read.
		Assert.True( TestGame.RunUntilServer( () => _news.ListCollection.Count == 2 && _news.ListCollection.GetItem( 1 ).alpha == 1f, 300 ) );
		Assert.Equal( "Welcome to the pond", Label( 0, "_newsHeadingLabel" ) );
		Assert.Equal( "2 March 2024", Label( 1, "_newsDateLabel" ) );
		Assert.Equal( "Decorate your own pond and visit your friends' ponds.", Label( 1, "_newsBodyLabel" ) );
		Back();
	}

	// With the server down the screen says so and goes back; once listed, the news shows again without a new download.
	[Fact]
	public void NewsThatCannotLoadGoesBackAndListedNewsShowsAgain()
	{
		// The port is kept so the restarted server answers at the same URL the game already uses.
		int port = new Uri( TestGame.Server.RootURL ).Port;
		TestGame.Server.Stop();
		try
		{
			Open();
			Assert.True( TestGame.RunUntilServer( () => AlertManager.Alerts.Exists( a => a.Title == "Connection failed" ), 300 ) );
			Assert.Equal( 0, _news.ListCollection.Count );
			AlertManager.Alerts.Find( a => a.Title == "Connection failed" ).PressButton( "Ok" );
			UiTests.Shown<ScreenMainMenuClass>();

			TestGame.Server.Start( port );
			Open();
			Assert.True( TestGame.RunUntilServer( () => _news.ListCollection.Count == 2, 300 ) );
			Back();
			TestGame.Server.Stop();
			Open();
			// RunUntil, not RunUntilServer: the server is down, so the items can only come from
			// the list already held.
			Assert.True( TestGame.RunUntil( () => _news.ListCollection.GetItem( 1 ).alpha == 1f, 300 ) );
			Assert.Equal( "Welcome to the pond", Label( 0, "_newsHeadingLabel" ) );
			Assert.DoesNotContain( AlertManager.Alerts, a => a.Title == "Connection failed" );
			Back();
		}
		finally
		{
			// Stopped, then started, so whatever state the try block left, the server ends up
			// running on its old port.
			TestGame.Server.Stop();
			TestGame.Server.Start( port );
		}
	}

	private string Label( int inItem, string inField )
	{
		return ( (Text)Program.Field( _news.ListCollection.GetItem( inItem ), inField ) ).text;
	}

	// The menu's News button.
	private void Open()
	{
		// The screen the menu opens must be the very instance this test holds.
		Assert.Same( _news, UiTests.FromMenu<ScreenNewsClass>( "_footerNewsButton" ) );
	}

	// The news screen's back button, back to the menu.
	private void Back()
	{
		UiTests.TapTo<ScreenMainMenuClass>( _news, "_backButton" );
		Assert.False( _news.gameObject.activeSelf );
	}
}

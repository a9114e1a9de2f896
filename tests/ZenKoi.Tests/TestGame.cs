using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior( DisableTestParallelization = true )]
[assembly: TestCollectionOrderer( "PlayLastOrderer", "ZenKoi.Tests" )]

// The played game keeps running in the background of the process: the tests that play it (collection
// "Played game") run last.
public class PlayLastOrderer : ITestCollectionOrderer
{
	public IEnumerable<Xunit.Abstractions.ITestCollection> OrderTestCollections( IEnumerable<Xunit.Abstractions.ITestCollection> inCollections )
	{
		// OrderBy on a bool puts false before true, so "Played game" sorts after every other
		// collection; ThenBy keeps the rest in name order.
		return inCollections.OrderBy( c => c.DisplayName == "Played game" ).ThenBy( c => c.DisplayName );
	}
}

// The game boots once per test run, as the start boots it, but with the game server stand-in down at first:
// the game shows its retry alert, the server comes up and Retry carries the boot on to the main scene.
// Play() then builds the main scene's objects as the scene would hold them (engine scenes are not part of this
// project): GameController, canvases, the main camera, every screen and popup, the pond, the zen pond, the dragon realm
// and the prefabs they make. The played game's tests each start from the state they need and put back what they change.
public static class TestGame
{
	public static GameServer.GameServerStandIn Server;
	public static string AlertWhileServerDown;

	public static void Boot()
	{
		// Boot runs once per test run; later calls return at once, as the game is already on the
		// main scene.
		if( Server != null )
			return;
		// Started and stopped again only to get a root URL. The game is then booted against it
		// while nothing answers there.
		Server = new GameServer.GameServerStandIn();
		Server.Start();
		string rootUrl = Server.RootURL;
		Server.Stop();
		Program.LoadLoadingScene( rootUrl );
		// The first alert is the game's retry alert, raised because the server is down.
		Assert.True( RunUntilServer( () => AlertManager.Alerts.Count > 0, 600 ) );
		AlertClass alert = AlertManager.Alerts[0];
		AlertWhileServerDown = alert.Message;
		// Restarted on the port the game was given, so the game's Retry reaches it.
		Server.Start( new Uri( rootUrl ).Port );
		alert.PressButton( 0 );
		Assert.True( RunUntilServer( () => SceneManager.GetSceneByName( ZKGameInitialiser.MAIN_SCENE_NAME ).isLoaded, 3000 ) );
	}

	// The main scene built as the start builds it; runs frames until GameClass.StartGame has run.
	public static void Play()
	{
		Boot();
		// The main scene is built once per run; later tests reuse it.
		if( MainScene.Controller != null )
			return;
		bool started = false;
		// Subscribed before Build, so a StartGame that runs during the first frames still sets the
		// flag.
		GameClass.Obj.StartGameEvent += ( o, e ) => started = true;
		MainScene.Build();
		Func<AlertClass> purchasesNote = () => AlertManager.Alerts.Find( a => a.Title == "In-App Purchases" );
		Assert.True( RunUntilServer( () => started || purchasesNote() != null, 3000 ), string.Join( "; ", AlertManager.Alerts.Select( a => a.Message ) ) );
		if( !started )	// a new player is told first that the game holds in-app purchases
			purchasesNote().PressButton( 0 );
		Assert.True( RunUntilServer( () => started, 300 ) );
		Engine.Frames( 10 );
		Assert.Empty( Engine.Exceptions );
	}


	// Runs frames until the condition holds; false if it did not within the given frames.
	public static bool RunUntil( Func<bool> inCondition, int inMaxFrames )
	{
		for( int frame = 0; frame < inMaxFrames; ++frame )
		{
			if( inCondition() )
				return true;
			Engine.Frame();
			System.Threading.Thread.Sleep( 1 );
			Assert.Empty( Engine.Exceptions );
		}
		// One more check after the last frame, so a condition that only the last frame met still
		// counts.
		return inCondition();
	}

	// Runs frames until a condition that waits on the server stand-in holds: the server answers each request on its own
	// thread, in real time, however busy the machine. The frames run at the game's own pace, each a frame's time after the
	// one before, so that the game's own waits for an answer time out no sooner than on a device; the wait ends after the
	// given frames, but not before ten seconds have passed.
	public static bool RunUntilServer( Func<bool> inCondition, int inMaxFrames )
	{
		System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
		// Stops only when both limits are spent. For example, 300 frames done in 4 seconds go on
		// until 10 seconds have passed.
		for( int frame = 0; frame < inMaxFrames || clock.Elapsed.TotalSeconds < 10; ++frame )
		{
			if( inCondition() )
				return true;
			Engine.Frame();
			// Sleeps until frame + 1 steps have passed since the start. For a step of 0.02 s,
			// frame 4 is due at 100 ms; at 93 ms it sleeps 7 ms, and when behind it sleeps 1 ms.
			System.Threading.Thread.Sleep( Math.Max( 1, (int)( ( frame + 1 ) * Engine.FrameStep * 1000f - clock.ElapsedMilliseconds ) ) );
			Assert.Empty( Engine.Exceptions );
		}
		return inCondition();
	}
}

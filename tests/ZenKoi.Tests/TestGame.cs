using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior( DisableTestParallelization = true )]

// The game boots once per test run, as the start boots it, but with the game server stand-in down at first:
// the game shows its retry alert, the server comes up and Retry carries the boot on to the main scene.
public static class TestGame
{
	public static GameServer.GameServerStandIn Server;
	public static string AlertWhileServerDown;

	public static void Boot()
	{
		if( Server != null )
			return;
		Server = new GameServer.GameServerStandIn();
		Server.Start();
		string rootUrl = Server.RootURL;
		Server.Stop();
		Program.LoadLoadingScene( rootUrl );
		Assert.True( RunUntil( () => AlertManager.Alerts.Count > 0, 600 ) );
		AlertClass alert = AlertManager.Alerts[0];
		AlertWhileServerDown = alert.Message;
		Server.Start( new Uri( rootUrl ).Port );
		alert.PressButton( 0 );
		Assert.True( RunUntil( () => SceneManager.GetSceneByName( ZKGameInitialiser.MAIN_SCENE_NAME ).isLoaded, 3000 ) );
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
		return inCondition();
	}
}

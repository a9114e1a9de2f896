// The host's part, as Unity would play it: starts the game server stand-in on this machine, points the game's
// root URL at it, builds the loading scene's object (ScreenLoadingClass and the UI its serialized fields name), then,
// when the game loads its main scene, that scene's objects (MainScene), runs frames and prints what the game shows.
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Program
{
	public static int Main()
	{
		GameServer.GameServerStandIn server = new GameServer.GameServerStandIn();
		server.Start();
		Console.WriteLine( "Game server stand-in at " + server.RootURL );

		ZKGameInitialiser.ScreenLoadingEvent += PrintPhase;
		GameClass.LoadingScreenEvent += PrintPhase;
		ScreenLoadingClass loading = LoadLoadingScene( server.RootURL );
		Slider bar = (Slider)Field( loading, "_progressBar" );
		Text text = (Text)Field( loading, "_displayText" );
		string lastText = null;
		float lastProgress = -1f;
		bool mainSceneAsked = false;
		for( int frame = 0; frame < 3000 && Engine.Exceptions.Count == 0; ++frame )
		{
			Engine.Frame();
			Thread.Sleep( 2 );
			if( text.text != lastText )
				Console.WriteLine( "Loading text: " + ( lastText = text.text ) );
			if( bar.value != lastProgress )
				Console.WriteLine( "Progress: " + Mathf.RoundToInt( ( lastProgress = bar.value ) * 100f ) + "%" );
			if( !mainSceneAsked && SceneManager.GetSceneByName( ZKGameInitialiser.MAIN_SCENE_NAME ).isLoaded )
			{
				mainSceneAsked = true;
				Console.WriteLine( "The main scene was asked for and loaded: the host builds its objects." );
				break;
			}
		}
		if( mainSceneAsked && Engine.Exceptions.Count == 0 )
			PlayMainScene();
		else
			Console.WriteLine( "The start ends here: the main scene was not reached." );
		foreach( Exception e in Engine.Exceptions )
			Console.WriteLine( "Exception: " + e );
		server.Stop();
		return Engine.Exceptions.Count == 0 ? 0 : 1;
	}

	// Builds the main scene, runs frames until the game has started or waits for the player (an alert), and prints
	// what it shows.
	private static void PlayMainScene()
	{
		bool started = false;
		GameClass.Obj.StartGameEvent += ( o, e ) => started = true;
		MainScene.Build();
		for( int frame = 0; frame < 3000 && !started && Engine.Exceptions.Count == 0; ++frame )
		{
			AlertClass note = AlertManager.Alerts.Count == 1 && AlertManager.Alerts[0].Buttons.Length == 1 ? AlertManager.Alerts[0] : null;
			if( AlertManager.Alerts.Count > 0 && note == null )
				break;
			if( note != null )	// a note with one button (a new player is told of in-app purchases): the player reads it and goes on
			{
				Console.WriteLine( "Alert: " + note.Title + ": " + note.Message + " [" + note.Buttons[0].Label + "]" );
				note.PressButton( 0 );
			}
			Engine.Frame();
			Thread.Sleep( 2 );
		}
		Engine.Frames( 10 );
		Console.WriteLine( started ? "The game has started (GameClass.StartGame ran)." : "The game waits for the player." );
		ScreenPanelBaseClass screen = GameController.Obj.screenNavigator.activeScreen;
		Console.WriteLine( "Active screen: " + ( screen == null ? "none" : screen.GetType().Name ) );
		foreach( AlertClass alert in AlertManager.Alerts )
			Console.WriteLine( "Alert: " + alert.Title + ": " + alert.Message );
		Console.WriteLine( "Pond: " + ( PondClass.Obj != null && PondClass.Obj.gameObject.activeInHierarchy ? "shown" : "hidden" ) );
		GameDataClass data = GameClass.Obj.GameData;
		Console.WriteLine( "Player: level " + ( data.CurrentPondFish == null ? 0 : data.CurrentPondFish.Level ) + ", koi " + data.FishList.Count
			+ ", pearls " + data.PremiumCurrency + ", essence " + data.EssenceCurrency );
	}

	private static void PrintPhase( LoadingPhase inPhase, float inProgress )
	{
		if( inProgress >= 1f )
			Console.WriteLine( "Phase done: " + inPhase );
	}

	// Points the game at the server and at this build's streaming assets and a temporary data folder, then opens the
	// loading scene as Unity would: its ScreenLoadingClass boots the game.
	public static ScreenLoadingClass LoadLoadingScene( string inRootUrl )
	{
		Environment.SetEnvironmentVariable( "ZENKOI_ROOT_URL", inRootUrl );
		Application.streamingAssetsPath = "file://" + Path.Combine( AppContext.BaseDirectory, "StreamingAssets" );
		Application.persistentDataPath = Path.Combine( Path.GetTempPath(), "ZenKoi-" + Environment.ProcessId );
		Directory.CreateDirectory( Application.persistentDataPath );

		SceneManager.CreateScene( "loadingScreen" );
		GameObject root = new GameObject( "Canvas", typeof( Canvas ) );
		GameObject screenCanvas = new GameObject( "ScreenCanvas", typeof( Canvas ) );
		GameObject alertCanvas = new GameObject( "AlertCanvas", typeof( Canvas ) );
		GameObject screen = new GameObject( "ScreenLoading" );
		screen.SetActive( false );
		screen.transform.SetParent( root.transform );
		screenCanvas.transform.SetParent( root.transform );
		alertCanvas.transform.SetParent( root.transform );
		ScreenLoadingClass loading = screen.AddComponent<ScreenLoadingClass>();
		SetField( loading, "_screenCanvas", screenCanvas.GetComponent<Canvas>() );
		SetField( loading, "_alertCanvas", alertCanvas.GetComponent<Canvas>() );
		SetField( loading, "_loadingScreenBg", Child<Image>( screen, "Background" ) );
		SetField( loading, "_progressBar", Child<Slider>( screen, "ProgressBar" ) );
		SetField( loading, "_displayText", Child<Text>( screen, "DisplayText" ) );
		SetField( loading, "_fillImage", Child<Image>( screen, "Fill" ) );
		SetField( loading, "_bgImage", Child<Image>( screen, "FillBackground" ) );
		screen.SetActive( true );
		return loading;
	}

	public static T Child<T>( GameObject parent, string name ) where T : Component
	{
		GameObject go = new GameObject( name );
		go.transform.SetParent( parent.transform );
		return go.AddComponent<T>();
	}

	private static FieldInfo Info( object target, string name )
	{
		for( Type type = target.GetType(); type != null; type = type.BaseType )
		{
			FieldInfo info = type.GetField( name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly );
			if( info != null )
				return info;
		}
		return null;
	}
	public static object Field( object target, string name ) { return Info( target, name ).GetValue( target ); }
	public static void SetField( object target, string name, object value ) { Info( target, name ).SetValue( target, value ); }
}

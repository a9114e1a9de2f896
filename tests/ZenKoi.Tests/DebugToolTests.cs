// Debug tools; the overlay shows the frame time, memory, scene and the game's debug output, and its switches act.
using System;
using System.Reflection;
using lib.Consts;
using lib.utils;
using UnityEngine;
using Xunit;

[Collection( "Played game" )]
public class DebugToolTests : IDisposable
{
	private readonly DebugToolUnity _unity;

	// The played scene's overlay and its tools; the panel is switched on, the log captured as when the tools start (an
	// error the game logged before ended the capture).
	public DebugToolTests()
	{
		TestGame.Play();
		_unity = MainScene.Controller.GetComponentInChildren<DebugToolUnity>();
		Program.SetField( _unity, "_sendToConsole", true );
		DebugToolOverlay.IsPanelActive = true;
		Engine.Frames( 16 );	// past the memory timer's next half-second tick
	}

	public void Dispose()
	{
		DebugToolOverlay.IsPanelActive = false;
		DebugToolOverlay.IsDetailedPanelActive = false;
		// Set back to true because a test logs an error, and that ends the capture for any test
		// run after it.
		Program.SetField( _unity, "_sendToConsole", true );
		DebugToolOverlay.ClearAllDebuggingInfo( 1 );
		DebugToolOverlay.ClearAllDebuggingInfo( 2 );
	}

	[Fact]
	public void TheOverlayShowsFrameTimeMemorySceneAndTheDebugOutput()
	{
		Common.OutputAppendText( "Koi fed", (uint)LogLevel.FORCE_CONSOLE );
		Engine.Frame();
		string shown = Shown( "_guiFrameString" );
		Assert.Contains( "Frame Time(ms):33", shown );
		Assert.Contains( "Total Memory Used / Reserved: ", shown );
		Assert.Contains( "Current Scene: ", shown );
		Assert.Contains( "Log: Koi fed", Shown( "_guiLoggingString" ) );
	}

	[Fact]
	public void ThePanelSwitchesShowTheirListsAndAnErrorEndsTheCapture()
	{
		DebugToolOverlay.AddValueToDetailedKey( "Fish: ", "3" );
		DebugToolOverlay.IsDetailedPanelActive = true;
		Engine.Frame();
		Assert.Contains( "Fish: 3", Shown( "_guiFrameString" ) );
		// With the detailed panel on, its key list takes the place of the frame time in the same
		// string.
		Assert.DoesNotContain( "Frame Time", Shown( "_guiFrameString" ) );

		DebugToolOverlay.ClearAllDebuggingInfo( 1 );
		Debug.LogError( "Pond broken" );
		Common.OutputAppendText( "After the error", (uint)LogLevel.FORCE_CONSOLE );
		DebugToolOverlay.IsDetailedPanelActive = false;
		Engine.Frame();
		Assert.Contains( "Error: Pond broken", Shown( "_guiLoggingString" ) );
		Assert.DoesNotContain( "After the error", Shown( "_guiLoggingString" ) );
	}

	// The overlay's code, 1 7 1 8 1 9, tapped on the screen as on a numpad of thirds (1 at the bottom left), shows its
	// panel; tapped slower than its countdown, the code starts over.
	[Fact]
	public void TappingTheOverlaysCodeShowsItsPanel()
	{
		DebugToolOverlay.IsPanelActive = false;
		foreach( int key in new[] { 1, 7, 1, 8, 1 } )
			TapKey( key );
		// 90 frames, about three seconds at 33 ms a frame, outlast the code's countdown, so the 9
		// that follows starts the code over instead of finishing it.
		Engine.Frames( 90 );
		TapKey( 9 );
		Assert.False( DebugToolOverlay.IsPanelActive );
		foreach( int key in new[] { 1, 7, 1, 8, 1, 9 } )
			TapKey( key );
		Assert.True( DebugToolOverlay.IsPanelActive );
	}

	private static void TapKey( int inKey )
	{
		// For key 7, column (6 % 3) = 0 and row 6 / 3 = 2, so the tap lands at x = w/6, y = 5h/6.
		// Unity's screen y grows upward, so that is the top left.
		Input.mousePosition = new Vector3( ( ( inKey - 1 ) % 3 + 0.5f ) * Screen.width / 3f, ( ( inKey - 1 ) / 3 + 0.5f ) * Screen.height / 3f, 0f );
		// Press and release take a frame each, so every key is read as a tap of its own.
		Input.SetMouseButton( 0, true );
		Engine.Frame();
		Input.SetMouseButton( 0, false );
		Engine.Frame();
	}

	private static string Shown( string inField )
	{
		return (string)typeof( DebugToolOverlay ).GetField( inField, BindingFlags.NonPublic | BindingFlags.Static ).GetValue( null );
	}
}

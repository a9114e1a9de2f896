// Menus and navigation (screens, popups, info panels, alerts); the settings' sound and music toggles.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The collection runs last and, with parallelization off, alone, because its tests share one
/// played scene.
/// </summary>
[Collection( "Played game" )]
public class UiTests : IDisposable
{
	private readonly EventSystem _input;
	private readonly ScreenNavigator _nav;
	private readonly ScreenSettingsClass _settings;
	private readonly ScreenCreditsClass _credits;
	private readonly PopupBaseClass _popup;
	/// <summary>
	/// Field initialisers run before the constructor's body. This list therefore misses alerts
	/// raised by PlayPastIntro, and Dispose destroys those.
	/// </summary>
	private readonly AlertClass[] _alerts = AlertManager.Alerts.ToArray();

	// The played scene's navigator, its settings and credits screens and a popup.
	public UiTests()
	{
		ShopTests.PlayPastIntro();
		_input = (EventSystem)Program.Field( GameController.Obj, "_inputSystem" );
		_nav = GameController.Obj.screenNavigator;
		_settings = _nav.GetScreen<ScreenSettingsClass>();
		_credits = _nav.GetScreen<ScreenCreditsClass>();
		_popup = _nav.GetPopup<PopupVideoAdWatchedClass>();
	}

	// Leaves the screens as the other played tests find them: the pond over the menu.
	public void Dispose()
	{
		// Only alerts raised after the snapshot are destroyed; those open before the test are left
		// to their owners.
		foreach( AlertClass alert in AlertManager.Alerts.ToArray() )
			if( Array.IndexOf( _alerts, alert ) < 0 )
				alert.Destroy();
		// Popups are closed first, then the stack is rebuilt with the menu under the pond, so the
		// pond's back button leads to the menu.
		_nav.CloseAllPopupsImmediate();
		_nav.ResetStackToScreen( typeof( ScreenPondClass ) );
		_nav.RewriteStack( typeof( ScreenMainMenuClass ), typeof( ScreenPondClass ) );
		Engine.Frames( 2 );
	}

	// The pond's back button reaches the menu, where My Pond shows with its glow hidden; from there every screen and popup
	// of the played scene opens as the game opens it (a screen pushed, a popup shown, the dragon realm by its awakening),
	// frames run, and closes without an exception; the menu's pond button goes back to the pond. Each gets what its callers
	// hand it: the player's koi, its pattern and colours (the rewards popups, the dragons' colours and realm), the pond data's
	// collector's pattern, the player's own zen pond, and an egg of the koi, new and listed (the eggs list shows it first).
	[Fact]
	public void EveryScreenAndPopupOpensFromTheMenuWithoutAnException()
	{
		GameDataClass data = GameClass.Obj.GameData;
		GeneticsClass koi = data.CurrentPondFish;
		EggDataClass egg = new EggDataClass( 1, koi, koi, GameClass.Obj.ServerTimeNow );
		data.NewEgg = egg;
		data.AddEggToList( egg );
		// The last-asked time is saved here and restored in finally, whatever the test does to it.
		int asked = (int)Program.Field( data, "_lastAskPlayerRateUsTime" );
		data.SetNowAsLastAskPlayerRateUsTime();	// the new egg popup, closed, asks for feedback only a day after it was last asked
		data.CollectorsPatternIndexRecentlyUnlocked.Add( GameClass.Obj.PondData["collectorsKoi"][0]["pattern"].AsInt );	// the popup takes it
		_nav.GetScreen<ScreenFishDetailsClass>().SetContext( koi );
		_nav.GetScreen<ScreenGiftingKoiClass>().SetContext( koi );
		_nav.GetScreen<ScreenCollectionColoursClass>().SetContext( new ListItemDataPatternClass( koi.SkinPatternIndex, data.FishCollection[koi.SkinPatternIndex], false, false ) );
		_nav.GetScreen<ScreenShopRandomKoiClass>().SetContext( new ListItemDataShopItemClass { PatternIndex = koi.SkinPatternIndex } );
		_nav.GetScreen<ScreenZenPondClass>().SetContext( null, null );
		_nav.GetScreen<ScreenEggDetailsClass>().SetContext( egg );
		_nav.GetPopup<PopupRewardsClass>().CreateAndSetFishCollectionCompleteContext( koi );
		_nav.GetPopup<PopupDragonCollectionRewardsClass>().CreateAndSetDragonCollectionCompleteContext( koi.SkinPatternIndex, koi.ColourBaseIndex, koi.ColourSpotIndex );
		_nav.GetPopup<PopupUnlockCollectorsPatternClass>().SetContext( koi.SkinPatternIndex, false, "patternCommon", null, koi.ColourBaseIndex, koi.ColourSpotIndex );
		_nav.GetScreen<ScreenDragonsColoursClass>().SetContext( koi.SkinPatternIndex, data.DragonCollection[koi.SkinPatternIndex], false, koi.ColourBaseIndex, koi.ColourSpotIndex );
		ScreenDragonPondClass realm = _nav.GetScreen<ScreenDragonPondClass>();
		// The realm's awakening animation object; each screen waits for it to go inactive before
		// the realm counts as shown.
		GameObject awakening = ( (Animator)Program.Field( realm, "_dragonAwakenAnimation" ) ).gameObject;
		ScreenPanelBaseClass pond = _nav.GetScreen<ScreenPondClass>(), menu = _nav.GetScreen<ScreenMainMenuClass>();
		try
		{
			PondScene.Start();	// the pond as a player enters it (its header shows)
			Assert.Same( menu, TapTo<ScreenMainMenuClass>( pond, "_backButton" ) );
			Assert.False( ( (Component)Program.Field( menu, "_zenPondGlow" ) ).gameObject.activeSelf );
			Assert.True( ( (Component)Program.Field( menu, "_zenPondButton" ) ).gameObject.activeInHierarchy );
			// The true argument takes inactive children too, so hidden screens and popups are
			// included.
			foreach( ScreenPanelBaseClass screen in GameController.Obj.GetComponentsInChildren<ScreenPanelBaseClass>( true ) )
			{
				// The menu and the pond form the stack each screen opens over, so they are not
				// opened themselves.
				if( screen == menu || screen == pond )
					continue;
				if( screen == realm )
					realm.PlayAwakenDragonCutscene( koi.SkinPatternIndex, koi.ColourBaseIndex, koi.ColourSpotIndex );
				else if( screen is PopupBaseClass popup )
					popup.Show();
				else
					_nav.Push( screen.GetType() );
				Engine.Frames( 40 );
				Assert.True( TestGame.RunUntil( () => !awakening.activeSelf, 150 ) );
				Assert.Same( screen, _nav.activeScreen );
				Assert.True( screen.gameObject.activeInHierarchy, screen.GetType().Name + " is not shown" );
				if( screen is ScreenEggsClass eggs )
					Assert.Same( egg, eggs.ListCollection.GetItem( 0 ).GetComponentInChildren<EggClass>().Data );
				if( screen is PopupRestoreGameClass restore )
					restore.StartHide();	// as the game closes it: the communications ticks it paused run again
				else
					_nav.Pop( screen );
				Engine.Frames( 20 );
				Assert.True( Engine.Exceptions.Count == 0, screen.GetType().Name + ": " + string.Join( "; ", Engine.Exceptions ) );
				// Each close must land back on the menu, so the next screen opens from the same
				// place.
				Assert.Same( menu, _nav.activeScreen );
			}
		}
		finally
		{
			data.NewEgg = null;
			data.DeleteEgg( egg.Egid );
			Program.SetField( data, "_lastAskPlayerRateUsTime", asked );
		}
		// The pond's previous screen is the menu, as Dispose of every played test expects.
		Assert.Same( pond, TapTo<ScreenPondClass>( menu, "_toPondButton" ) );
		Assert.True( _nav.CheckPreviousScreenType( typeof( ScreenMainMenuClass ) ) );
	}

	[Fact]
	public void ScreensPushAndPopWithTheirTransitionsAndPopupsFadeOverThem()
	{
		_nav.ResetStackToScreen( typeof( ScreenSettingsClass ) );
		Assert.Same( _settings, _nav.activeScreen );
		_nav.Push( typeof( ScreenCreditsClass ) );
		// A pushed screen starts at 1, reaches 0 once shown, and the screen it leaves goes
		// negative. The transition is past halfway within 6 frames and done within 13.
		Assert.Equal( 1f, _credits.Position );
		Engine.Frames( 6 );
		Assert.InRange( _credits.Position, 0.05f, 0.95f );
		Assert.InRange( _settings.Position, -0.95f, -0.05f );
		// Input is off while a transition runs, so taps in mid-slide are lost.
		Assert.False( _input.enabled );
		Engine.Frames( 7 );
		Assert.False( _nav.IsInTransition );
		Assert.Same( _credits, _nav.activeScreen );
		Assert.Equal( 0f, _credits.Position );
		Assert.False( _settings.gameObject.activeSelf );
		Assert.True( _input.enabled );

		// The back button's ripple ends in a pop: the settings slide back in and the credits go.
		Assert.Same( _settings, TapTo<ScreenSettingsClass>( _credits, "_backButton" ) );
		Assert.False( _credits.gameObject.activeSelf );
		Assert.Equal( 0f, _settings.Position );

		// A popup fades in over the screen, which it hides once in, and fades out again.
		_popup.Show();
		Engine.Frames( 6 );
		Assert.InRange( _popup.alpha, 0.05f, 0.95f );
		Assert.True( _settings.gameObject.activeSelf );
		Engine.Frames( 7 );
		Assert.Equal( 1f, _popup.alpha );
		Assert.False( _settings.gameObject.activeSelf );
		Assert.Equal( 1, _nav.NumActivePopups );
		_popup.StartHide();
		Engine.Frames( 13 );
		Assert.Same( _settings, _nav.activeScreen );
		Assert.True( _settings.gameObject.activeSelf );
		Assert.Equal( 0, _nav.NumActivePopups );

		// The device's back button goes back a screen, and on the main menu asks to quit.
		_nav.Push( typeof( ScreenCreditsClass ) );
		Shown<ScreenCreditsClass>();
		Input.PressKey( KeyCode.Escape );
		Assert.Same( _settings, Shown<ScreenSettingsClass>() );
		_nav.ResetStackToScreen( typeof( ScreenMainMenuClass ) );
		Input.PressKey( KeyCode.Escape );
		Assert.True( TestGame.RunUntil( () => AlertManager.Alerts.Exists( a => a.Title == "Quit Game?" ), 30 ) );
		AlertManager.Alerts.FindLast( a => a.Title == "Quit Game?" ).PressButton( "No" );
		Assert.Empty( Engine.Exceptions );
	}

	[Fact]
	public void NavigatorStackRules()
	{
		_nav.ResetStackToScreen( typeof( ScreenSettingsClass ) );
		// The only screen in the stack cannot be popped, so the stack never empties.
		Assert.False( _nav.Pop( _settings ) );

		// A back on the screen being left is ignored during the transition; a push during it ends it first.
		_nav.Push( typeof( ScreenCreditsClass ) );
		Assert.False( _nav.Pop( _settings ) );
		// A popup shown mid-transition finishes the push at once: the settings are hidden and the
		// credits stand at 0 before any frame runs.
		_popup.Show();
		Assert.False( _settings.gameObject.activeSelf );
		Assert.Equal( 0f, _credits.Position );
		Engine.Frames( 13 );
		Assert.Same( _popup, _nav.activeScreen );
		Assert.False( _credits.gameObject.activeSelf );

		// A screen under the top one is taken out at once; an unknown screen is an error.
		Assert.True( _nav.Remove( _credits ) );
		Assert.False( _nav.IsInStack( _credits ) );
		Assert.True( _nav.CheckPreviousScreenType( typeof( ScreenSettingsClass ) ) );
		Assert.Throws<Exception>( () => _nav.Push( typeof( ScreenPanelListClass ) ) );
		Assert.Empty( Engine.Exceptions );
	}

	[Fact]
	public void InfoPanelsQueueShowInTurnAndActWhenTapped()
	{
		InfoPanelControllerClass info = PondClass.Obj.InfoPanelController;	// the pond's, shown once the first koi has grown
		bool visible = info.InfoPanelHolder.gameObject.activeSelf;
		info.UiVisible = true;
		// Waits for panels already in progress, so the two new ones start from an idle queue.
		Assert.True( TestGame.RunUntil( () => !InfoPanelClass.IsProcessing, 300 ) );
		try
		{
			InfoPanelClass feedback = info.InitialiseUniqueInfoPanel( typeof( InfoPanelPlayerFeedbackClass ), 1f );
			InfoPanelClass gift = info.InitialiseUniqueInfoPanel( typeof( InfoPanelNewGiftClass ), 1f );
			// A unique panel type returns the panel already made rather than a second one.
			Assert.Same( feedback, info.InitialiseUniqueInfoPanel( typeof( InfoPanelPlayerFeedbackClass ) ) );
			Assert.Same( info.InfoPanelHolder, feedback.transform.parent );
			Assert.Equal( InfoPanelClass.TransitionState.FadingIn, feedback.CurrentTransitionState );
			Assert.Equal( InfoPanelClass.TransitionState.WaitingToFadeIn, gift.CurrentTransitionState );

			// The first shows, minimises into the info button, then the second shows.
			Assert.True( TestGame.RunUntil( () => gift.CurrentTransitionState == InfoPanelClass.TransitionState.Extended, 120 ) );
			Assert.Equal( InfoPanelClass.TransitionState.Minimised, feedback.CurrentTransitionState );
			Assert.True( TestGame.RunUntil( () => !InfoPanelClass.IsProcessing, 120 ) );
			Assert.True( info.GetComponent<Button>().interactable );

			// The info button extends them all; the feedback panel tapped asks for feedback in an alert, which answers.
			Tap( info.GetComponent<Button>() );
			Assert.True( TestGame.RunUntil( () => !InfoPanelClass.IsProcessing, 120 ) );
			Assert.Equal( InfoPanelClass.TransitionState.Extended, feedback.CurrentTransitionState );
			Tap( feedback.GetComponent<Button>() );
			// The feedback alert is picked out by its three buttons.
			Assert.True( TestGame.RunUntil( () => AlertManager.Alerts.Count > 0 && AlertManager.Alerts[AlertManager.Alerts.Count - 1].Buttons.Length == 3, 60 ) );
			AlertClass alert = AlertManager.Alerts[AlertManager.Alerts.Count - 1];
			alert.PressButton( "Cancel" );
			Assert.DoesNotContain( alert, AlertManager.Alerts );
			// A destroyed Unity object compares equal to null, so this waits until the panel is
			// destroyed.
			Assert.True( TestGame.RunUntil( () => !feedback, 60 ) );
			Assert.Same( gift, info.GetFirstInfoPanelOfType( typeof( InfoPanelNewGiftClass ) ) );
			Assert.Null( info.GetFirstInfoPanelOfType( typeof( InfoPanelPlayerFeedbackClass ) ) );
		}
		finally
		{
			info.RemoveAllInfoPanelOfType( typeof( InfoPanelNewGiftClass ) );
			info.RemoveAllInfoPanelOfType( typeof( InfoPanelPlayerFeedbackClass ) );
			info.UiVisible = visible;
		}
		Assert.Empty( Engine.Exceptions );
	}

	[Fact]
	public void WithoutInternetTheScreensSayTheConnectionFailedAndTheAlertAnswers()
	{
		GeneticsClass koi = GameClass.Obj.GameData.CurrentPondFish;
		ScreenEggDetailsClass details = _nav.GetScreen<ScreenEggDetailsClass>();
		details.SetContext( new EggDataClass( 1, koi, koi, GameClass.Obj.ServerTimeNow ) );	// an egg's details, as the eggs list opens them
		_nav.Push( typeof( ScreenEggDetailsClass ) );
		Shown<ScreenEggDetailsClass>();
		NetworkReachability reachability = Application.internetReachability;
		// Reachability is restored in finally, so later tests keep their connection even if the
		// wait fails.
		Application.internetReachability = NetworkReachability.NotReachable;
		try
		{
			Tap( details, "_buyHatchNowButton" );
			Assert.True( TestGame.RunUntil( () => AlertManager.Alerts.Exists( a => a.Title == "Connection failed" ), 60 ) );
		}
		finally
		{
			Application.internetReachability = reachability;
		}
		AlertClass alert = AlertManager.Alerts[AlertManager.Alerts.Count - 1];
		Assert.Contains( "check your internet connection", alert.Message );
		alert.PressButton( 0 );
		Assert.DoesNotContain( alert, AlertManager.Alerts );

		bool answered = false;
		// The callback runs when the alert's button is pressed; the alert is not closed by itself.
		_nav.ShowNoInternetReachabilityAlert( () => answered = true );
		AlertManager.Alerts[AlertManager.Alerts.Count - 1].PressButton( "Ok" );
		Assert.True( answered );
	}

	[Fact]
	public void SettingsSoundAndMusicTogglesSwitchTheAudioAndAreKeptInThePlayersFlags()
	{
		GameDataClass data = GameClass.Obj.GameData;
		bool soundOn = AudioClass.SoundOn, musicOn = AudioClass.MusicOn;
		int flags = data.PreferenceFlags;
		try
		{
			AudioClass.SoundOn = false;
			AudioClass.MusicOn = false;
			// Flags are cleared so the sums below start from none.
			Program.SetField( data, "_flags", 0 );
			_nav.ResetStackToScreen( typeof( ScreenSettingsClass ) );
			CustomToggleButton sound = (CustomToggleButton)Program.Field( _settings, "_soundToggle" );
			CustomToggleButton music = (CustomToggleButton)Program.Field( _settings, "_musicToggle" );
			Assert.False( sound.IsOn );

			Tap( sound );
			Assert.True( sound.IsOn );
			Assert.True( AudioClass.SoundOn );
			Tap( music );
			Assert.True( AudioClass.MusicOn );
			// Sound is bit 1 and music bit 2: both on gives 3, and sound off again leaves 2.
			Assert.Equal( 3, data.PreferenceFlags );
			Tap( sound );
			Assert.False( AudioClass.SoundOn );
			Assert.True( AudioClass.MusicOn );
			Assert.Equal( 2, data.PreferenceFlags );
		}
		finally
		{
			AudioClass.SoundOn = soundOn;
			AudioClass.MusicOn = musicOn;
			Program.SetField( data, "_flags", flags );
		}
		Assert.Empty( Engine.Exceptions );
	}

	// The device's app sent to the background silences the game and sends its tick (the player's flags just set) at once;
	// brought back, the sound and music are as the player's flags say.
	[Fact]
	public void PausingTheAppSilencesItAndSendsATickAndResumingGivesBackThePlayersSoundAndMusic()
	{
		GameDataClass data = GameClass.Obj.GameData;
		bool soundOn = AudioClass.SoundOn, musicOn = AudioClass.MusicOn;
		int flags = data.PreferenceFlags, serverFlags = TestGame.Server.Player.Flags;
		try
		{
			AudioClass.SoundOn = AudioClass.MusicOn = true;
			Program.SetField( data, "_flags", 3 );
			// Set to -1 so the wait below can only pass on a value sent after this point.
			TestGame.Server.Player.Flags = -1;
			GameClass.Obj.FlagMusic = false;	// SET_USER_FLAGS|1 in the open session
			Engine.Pause( true );
			Assert.False( AudioClass.SoundOn );
			Assert.False( AudioClass.MusicOn );
			// Spins rather than running frames, because the tick must go out during the pause
			// itself. Flags 1 is sound kept and music cleared.
			Assert.True( System.Threading.SpinWait.SpinUntil( () => TestGame.Server.Player.Flags == 1, 10000 ) );	// no frame ran
			Engine.Pause( false );
			// Resuming sets sound and music from the player's flags, not from their state before
			// the pause.
			Assert.True( AudioClass.SoundOn );
			Assert.False( AudioClass.MusicOn );
		}
		finally
		{
			AudioClass.SoundOn = soundOn;
			AudioClass.MusicOn = musicOn;
			Program.SetField( data, "_flags", flags );
			TestGame.Server.Player.Flags = serverFlags;
		}
		Assert.Empty( Engine.Exceptions );
	}

	// A player's tap on a shown, interactable control, once the game takes input: pointer down, up and click.
	internal static void Tap( Component inTarget )
	{
		// EventSystem.current stays null until the game takes input, and taps before that would
		// reach nothing.
		Assert.True( TestGame.RunUntil( () => EventSystem.current != null, 100 ), "the game takes no input" );
		Graphic shown = inTarget.GetComponent<Graphic>();
		Assert.True( inTarget.gameObject.activeInHierarchy && ( shown == null || shown.enabled ), inTarget.name + " is not shown" );
		Assert.True( !( inTarget is Selectable control ) || control.IsInteractable(), inTarget.name + " is not interactable" );
		// The event carries no EventSystem; the handlers get a bare pointer event for down, up and
		// click in that order.
		ExecuteEvents.Execute( inTarget.gameObject, new PointerEventData( null ), ExecuteEvents.pointerDownHandler );
		ExecuteEvents.Execute( inTarget.gameObject, new PointerEventData( null ), ExecuteEvents.pointerUpHandler );
		ExecuteEvents.Execute( inTarget.gameObject, new PointerEventData( null ), ExecuteEvents.pointerClickHandler );
	}

	// A tap on the control that inOwner's field names.
	internal static void Tap( Component inOwner, string inField )
	{
		Tap( (Component)Program.Field( inOwner, inField ) );
	}

	// The screen or popup of type T once it shows, its transition done.
	internal static T Shown<T>() where T : ScreenPanelBaseClass
	{
		ScreenNavigator nav = GameController.Obj.screenNavigator;
		Assert.True( TestGame.RunUntil( () => nav.activeScreen is T && !nav.IsInTransition, 300 ), typeof( T ).Name + " does not show" );
		return (T)nav.activeScreen;
	}

	// A tap on the button that inOwner's field names, which leads to the screen or popup of type T: that once it shows.
	internal static T TapTo<T>( Component inOwner, string inField ) where T : ScreenPanelBaseClass
	{
		Tap( inOwner, inField );
		return Shown<T>();
	}

	// The pond as the game starts it, over the menu: its back button leads to the menu, where the button that the menu's
	// field names leads to the screen of type T.
	internal static T FromMenu<T>( string inField ) where T : ScreenPanelBaseClass
	{
		PondScene.Start();
		return TapTo<T>( TapTo<ScreenMainMenuClass>( GameController.Obj.GetScreen<ScreenPondClass>(), "_backButton" ), inField );
	}

	// Takes out of the event fields of inType (static, or inOwner's) the handlers of inTarget and of its class's lambdas.
	internal static void Unhook( Type inType, object inOwner, object inTarget )
	{
		foreach( FieldInfo field in inType.GetFields( BindingFlags.Static | BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public ) )
		{
			object owner = field.IsStatic ? null : inOwner;
			// An instance field is skipped when no owner is given, since it has no value to read.
			if( !typeof( Delegate ).IsAssignableFrom( field.FieldType ) || ( owner == null && !field.IsStatic ) )
				continue;
			Delegate handlers = (Delegate)field.GetValue( owner );
			foreach( Delegate handler in handlers == null ? new Delegate[0] : handlers.GetInvocationList() )
				if( handler.Target == inTarget || handler.Method.DeclaringType.DeclaringType == inTarget.GetType() )
					handlers = Delegate.Remove( handlers, handler );
			// Written back even when unchanged; Delegate.Remove gives null once the last handler
			// is gone.
			field.SetValue( owner, handlers );
		}
	}
}

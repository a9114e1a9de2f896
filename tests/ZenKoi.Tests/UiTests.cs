// Jobs 16 and 15: menus and navigation (screens, popups, info panels, alerts); the settings' sound and music toggles.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class UiTests : IDisposable
{
	private readonly GameController _previousController = GameController.Obj;
	private readonly GameObject _root;
	private readonly EventSystem _input;
	private readonly ScreenNavigator _nav;
	private readonly ScreenSettingsClass _settings;
	private readonly ScreenCreditsClass _credits;
	private readonly RipplingButtonClass _creditsBack;
	private readonly PopupBaseClass _popup;
	private readonly GameObject[] _prefabs;
	private readonly AlertClass[] _alerts = AlertManager.Alerts.ToArray();

	// The main scene's canvases as the game holds them: the navigator on the screen canvas, a settings and a credits
	// screen under it, a popup under the popup canvas, and the game controller that holds the input.
	public UiTests()
	{
		TestGame.Boot();
		_prefabs = (GameObject[])Program.Field( PrefabInstantiator.Obj, "_prefabs" );
		_root = new GameObject( "Main" );
		GameObject prefabs = new GameObject( "Prefabs" );
		prefabs.SetActive( false );
		prefabs.transform.SetParent( _root.transform );
		GameObject uiImage = new GameObject( "UiImage", typeof( Image ), typeof( EasyMonoBehaviour ) );
		uiImage.transform.SetParent( prefabs.transform );
		Program.SetField( PrefabInstantiator.Obj, "_prefabs", new List<GameObject>( _prefabs ) { uiImage }.ToArray() );
		GameObject controller = new GameObject( "GameController" );
		controller.SetActive( false );
		controller.transform.SetParent( _root.transform );
		_input = controller.AddComponent<EventSystem>();
		GameController.Obj = controller.AddComponent<GameController>();
		Program.SetField( GameController.Obj, "_inputSystem", _input );
		Canvas screens = Program.Child<Canvas>( _root, "ScreenCanvas" );
		Canvas popups = Program.Child<Canvas>( _root, "PopupCanvas" );
		_nav = screens.gameObject.AddComponent<ScreenNavigator>();
		Program.SetField( _nav, "_canvases", new Canvas[] { screens, popups } );
		Program.SetField( GameController.Obj, "_screenNavigator", _nav );
		_settings = Filled( Program.Child<ScreenSettingsClass>( screens.gameObject, "Screen_Settings" ) );
		_credits = Filled( Program.Child<ScreenCreditsClass>( screens.gameObject, "Screen_Credits" ) );
		_creditsBack = Program.Child<RipplingButtonClass>( _credits.gameObject, "BackButton" );
		Program.SetField( _credits, "_backButton", _creditsBack );
		GameObject popup = new GameObject( "Popup_Info", typeof( CanvasGroup ) );
		popup.transform.SetParent( popups.transform );
		_popup = popup.AddComponent<PopupBaseClass>();
		_nav.Initialise();
	}

	public void Dispose()
	{
		Unhook( typeof( FacebookClass ), FacebookClass.Obj, _settings );
		Unhook( typeof( GameServicesClass ), null, _settings );
		UnityEngine.Object.DestroyImmediate( _root );
		GameController.Obj = _previousController;
		Program.SetField( PrefabInstantiator.Obj, "_prefabs", _prefabs );
		typeof( ScreenNavigator ).GetField( "_screenLookup", BindingFlags.NonPublic | BindingFlags.Static ).SetValue( null, null );
		foreach( AlertClass alert in AlertManager.Alerts.ToArray() )
			if( Array.IndexOf( _alerts, alert ) < 0 )
				alert.Destroy();
	}

	[Fact]
	public void ScreensPushAndPopWithTheirTransitionsAndPopupsFadeOverThem()
	{
		_nav.ResetStackToScreen( typeof( ScreenSettingsClass ) );
		Assert.Same( _settings, _nav.activeScreen );
		_nav.Push( typeof( ScreenCreditsClass ) );
		Assert.Equal( 1f, _credits.Position );
		Engine.Frames( 6 );
		Assert.InRange( _credits.Position, 0.05f, 0.95f );
		Assert.InRange( _settings.Position, -0.95f, -0.05f );
		Assert.False( _input.enabled );
		Engine.Frames( 7 );
		Assert.False( _nav.IsInTransition );
		Assert.Same( _credits, _nav.activeScreen );
		Assert.Equal( 0f, _credits.Position );
		Assert.False( _settings.gameObject.activeSelf );
		Assert.True( _input.enabled );

		// The back button's ripple ends in a pop: the settings slide back in and the credits go.
		_creditsBack.onClick.Invoke();
		Assert.True( TestGame.RunUntil( () => !_nav.IsInTransition && _nav.activeScreen == _settings, 40 ) );
		Assert.False( _credits.gameObject.activeSelf );
		Assert.Equal( 0f, _settings.Position );

		// A popup fades in over the screen, which it hides once in, and fades out again.
		_nav.GetPopup<PopupBaseClass>().Show();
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
		Assert.Empty( Engine.Exceptions );
	}

	[Fact]
	public void NavigatorStackRules()
	{
		_nav.ResetStackToScreen( typeof( ScreenSettingsClass ) );
		Assert.False( _nav.Pop( _settings ) );

		// A back on the screen being left is ignored during the transition; a push during it ends it first.
		_nav.Push( typeof( ScreenCreditsClass ) );
		Assert.False( _nav.Pop( _settings ) );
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
		Assert.Throws<Exception>( () => _nav.Push( typeof( ScreenHelpClass ) ) );
		Assert.Empty( Engine.Exceptions );
	}

	[Fact]
	public void InfoPanelsQueueShowInTurnAndActWhenTapped()
	{
		GameObject pondUi = Program.Child<Button>( _root, "InfoButton" ).gameObject;
		InfoPanelControllerClass info = pondUi.AddComponent<InfoPanelControllerClass>();
		GameObject holder = new GameObject( "InfoPanels" );
		holder.transform.SetParent( _root.transform );
		Program.SetField( info, "_infoPanelHolder", holder.transform );
		info.Initialise();
		try
		{
			InfoPanelClass feedback = info.InitialiseUniqueInfoPanel( typeof( InfoPanelPlayerFeedbackClass ), 1f );
			InfoPanelClass gift = info.InitialiseUniqueInfoPanel( typeof( InfoPanelNewGiftClass ), 1f );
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
			info.GetComponent<Button>().onClick.Invoke();
			Assert.True( TestGame.RunUntil( () => !InfoPanelClass.IsProcessing, 120 ) );
			Assert.Equal( InfoPanelClass.TransitionState.Extended, feedback.CurrentTransitionState );
			feedback.GetComponent<Button>().onClick.Invoke();
			AlertClass alert = AlertManager.Alerts[AlertManager.Alerts.Count - 1];
			Assert.Equal( 3, alert.Buttons.Length );
			alert.PressButton( "Cancel" );
			Assert.DoesNotContain( alert, AlertManager.Alerts );
			Assert.True( TestGame.RunUntil( () => !feedback, 60 ) );
			Assert.Same( gift, info.GetFirstInfoPanelOfType( typeof( InfoPanelNewGiftClass ) ) );
			Assert.Null( info.GetFirstInfoPanelOfType( typeof( InfoPanelPlayerFeedbackClass ) ) );
		}
		finally
		{
			Unhook( typeof( InfoPanelClass ), null, info );
			Unhook( typeof( GameDataClass ), GameClass.Obj.GameData, info );
			InfoPanelClass.IsProcessing = false;
		}
		Assert.Empty( Engine.Exceptions );
	}

	[Fact]
	public void WithoutInternetTheScreensSayTheConnectionFailedAndTheAlertAnswers()
	{
		NetworkReachability reachability = Application.internetReachability;
		Application.internetReachability = NetworkReachability.NotReachable;
		try
		{
			ScreenEggDetailsClass eggDetails = new GameObject( "Screen_EggDetails" ).AddComponent<ScreenEggDetailsClass>();
			eggDetails.transform.SetParent( _root.transform );
			eggDetails.BuyHatchNowButtonTriggered();
		}
		finally
		{
			Application.internetReachability = reachability;
		}
		AlertClass alert = AlertManager.Alerts[AlertManager.Alerts.Count - 1];
		Assert.Equal( "Connection failed", alert.Title );
		Assert.Contains( "check your internet connection", alert.Message );
		alert.PressButton( 0 );
		Assert.DoesNotContain( alert, AlertManager.Alerts );

		bool answered = false;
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

	private static void Tap( Component inTarget )
	{
		ExecuteEvents.Execute( inTarget.gameObject, new PointerEventData( null ), ExecuteEvents.pointerDownHandler );
		ExecuteEvents.Execute( inTarget.gameObject, new PointerEventData( null ), ExecuteEvents.pointerUpHandler );
	}

	// Gives each empty serialized field of the panel's own class an object of its own, as the scene would
	// (a toggle with its animator and its On and Off labels).
	private static T Filled<T>( T inPanel ) where T : Component
	{
		foreach( FieldInfo field in typeof( T ).GetFields( BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly ) )
		{
			if( !field.IsDefined( typeof( SerializeField ) ) || field.GetValue( inPanel ) != null )
				continue;
			GameObject go = new GameObject( field.Name );
			go.transform.SetParent( inPanel.transform );
			if( field.FieldType == typeof( CustomToggleButton ) )
			{
				go.AddComponent<Animator>();
				Program.Child<Text>( go, "On" );
				Program.Child<Text>( go, "Off" );
			}
			field.SetValue( inPanel, field.FieldType == typeof( GameObject ) ? (object)go : go.AddComponent( field.FieldType ) );
		}
		return inPanel;
	}

	// Takes out of the event fields of inType (static, or inOwner's) the handlers of inTarget and of its class's lambdas.
	internal static void Unhook( Type inType, object inOwner, object inTarget )
	{
		foreach( FieldInfo field in inType.GetFields( BindingFlags.Static | BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public ) )
		{
			object owner = field.IsStatic ? null : inOwner;
			if( !typeof( Delegate ).IsAssignableFrom( field.FieldType ) || ( owner == null && !field.IsStatic ) )
				continue;
			Delegate handlers = (Delegate)field.GetValue( owner );
			foreach( Delegate handler in handlers == null ? new Delegate[0] : handlers.GetInvocationList() )
				if( handler.Target == inTarget || handler.Method.DeclaringType.DeclaringType == inTarget.GetType() )
					handlers = Delegate.Remove( handlers, handler );
			field.SetValue( owner, handlers );
		}
	}
}

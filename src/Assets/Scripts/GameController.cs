using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Profiling;
using System;
using System.Collections.Generic;

/// <summary>
/// Controls Pondemonium
/// </summary>
public class GameController : MonoBehaviour
{
    #region Constants

	public const int InternalWidth		= 570;
	public const int InternalHeight		= 760;
	public const float MAX_TRANSITION_DT = 0.05f;

    public static LoadingScreenEventHandler LoadingScreenEvent;
    public static EventHandler OnAwakeCoroutineCompleted;

    #endregion

    #region Members

	[HideInInspector] public static GameController Obj = null;


	public Canvas ScreenCanvas;
	public Canvas PopupCanvas;
	public Canvas NonFishPopupCanvas;
	public Canvas AlertCanvas;

	[SerializeField] private PondClass _pondObj;

	[SerializeField] private IAP _iapObj;

	[SerializeField] private EventSystem _inputSystem;
	private float _inputDisabledTimeAccumulator = 0.0f;
	private float _inputDisabledExpectedDuration = 0.0f;

    private Vector3 _lastTouchPosition;

	/// <summary>
	/// UI Navigation
	/// </summary>
	private ScreenNavigator _screenNavigator;

	/// <summary>
	/// Game Class Object
	/// </summary>
	private GameClass _game;

	private DecoratorManagerClass _decorationManager;

    #endregion

    #region API

	/// <summary>
	/// Awake function
	/// </summary>
	private void Awake()
	{
		// StartCoroutine runs the body at once up to its first yield, so Obj and the setup before
		// the loading events are in place when Awake returns. With no LoadingScreenEvent
		// subscriber nothing yields and all of it runs inside Awake.
		StartCoroutine( AwakeCoroutine() );
	}

	/// <summary>
	/// AwakeCoroutine
	/// </summary>
	private IEnumerator AwakeCoroutine()
	{
		// ----------- SETUP -------------

		Obj = this;

		// Event system gets disabled when game exits andgoes into splash screen and doesnt get reactivated when loaded game
		if ( EventSystem.current != _inputSystem )
		{
			EventSystem.current = _inputSystem;
		}

		// Set current scene
		SceneManager.SetActiveScene(this.gameObject.scene);

		// Get screen navigation script
		_screenNavigator = ScreenCanvas.GetComponent<ScreenNavigator>();

		// ----------- GAME OBJECTS  -------------

		// Get base game object that acts as the entry point of all game logic
		_game = GameClass.Obj;

		// ----------- POND  -------------

		// Init the world with some sprites from decorations
	    PondClass.Initialise(_pondObj);

	    // ------------- CHECK INTERFACE ERROR ---------------

	    string interfaceError = PlatformInterfaceClass.Error;

	    if (!string.IsNullOrEmpty(interfaceError))
	    {
		    GameClass.HandleError(interfaceError, false);
	    }

	    // ----------- Payment processing  -------------

	    InAppPurchaseStore.Initialise(_iapObj);

        #region Load Scene
        //The following will go ahead and load in the required images so that they show up more quickly, when they are actually used:
        if (LoadingScreenEvent != null)
        {
            LoadingScreenEvent(LoadingPhase.GAME_CONTROLLER_AWAKE, 0.0f);
            // Yielding gives the loading screen a frame to show the progress before the heavier
            // loading below.
            yield return null;
        } 

        //Ensure it gets called again by making this variable look like its active:
        _game.Deactivated = false;

        // realtimeSinceStartup ignores timeScale, so this times only the LoadSprite call in
        // wall-clock seconds.
        float awakeStartTime = Time.realtimeSinceStartup;

        AssetBundles.AssetBundleManager.LoadSprite("zkassets", "panelIconCollectionAlert", false);

        float awakeElapsedTime = Time.realtimeSinceStartup - awakeStartTime;

        lib.utils.Common.OutputAppendText("Finished loading asset brariViaUI->panelIconCollectionAlert in " + awakeElapsedTime + " seconds", 1u);

        _decorationManager = new DecoratorManagerClass();

        // ------------

        FirebaseAnalyticsClass.Initialise(PlatformInterfaceClass.Uid);

        if (LoadingScreenEvent != null)
        {
            LoadingScreenEvent(LoadingPhase.GAME_CONTROLLER_AWAKE, 1f);
            yield return null;
        } 
        #endregion

        // ----------

        GameClass.Obj.StartGameEvent -= StartGameHandler;
	    // The removal just before this makes the add leave exactly one subscription, even if this
	    // coroutine runs again.
	    GameClass.Obj.StartGameEvent += StartGameHandler;

	    if (OnAwakeCoroutineCompleted != null)
	    {
		    OnAwakeCoroutineCompleted( this, EventArgs.Empty );
	    }
    }

	/// <summary>
	/// From https://support.unity3d.com/hc/en-us/articles/207062926-Why-won-t-the-OnApplicationQuit-function-get-called-on-Android-inconsistently-
	/// </summary>
	private void OnApplicationPause(bool pauseStatus)
	{
		_game.Deactivated = pauseStatus;

		// The communications check runs only on pause, not on resume.
		if (pauseStatus)
		{
			GameClass.Obj.CommunicationsTickCheck();
		}
	}

    /// <summary>
    /// Monobehaviour function
    /// </summary>
    void OnApplicationQuit()
    {
		_game.Deactivated = true;

	    GameClass.Obj.CommunicationsTickCheck();

	    // Nothing after the kill runs, so the deactivation and the final communications check must
	    // stay before it.
	    System.Diagnostics.Process.GetCurrentProcess().Kill();
    }




    /// <summary>
    /// Loading of first scene doesnt remove the splash, so need to do this manually. 
    /// </summary>
    /// <param name="inNumFramesToWait"></param>
    /// <returns></returns>
    public IEnumerator WaitAndClearLoadingScreen(int inNumFramesToWait)
    {
        // With zero or fewer frames, the screen is cleared in the same frame the coroutine starts.
        for (int i = 0; i < inNumFramesToWait; ++i)
        {
            yield return null;
        }

        GameClass.Obj.ClearLoadingScreen();
    }

	/// <summary>
	/// StartGame
	/// </summary>
	private void StartGameHandler( object Sender, EventArgs e )
	{
		GameClass.CurrentCStep = 7;

		// Remove
		GameClass.Obj.StartGameEvent -= StartGameHandler;

		_lastTouchPosition = new Vector3(10,10);
	}

	// ---------------------- INPUT --------------

	public void DisableInput(float inExpectedDuration)
	{
		// Zero or negative durations are ignored and input stays as it was. The accumulator is
		// reset only by EnableInput, so calling this again while disabled keeps the time already
		// counted.
		if (inExpectedDuration > 0.0f)
		{
			_inputDisabledExpectedDuration = inExpectedDuration;
		    _inputSystem.enabled = false;
			AndroidBackButtonHandler.IsInputEnabled = false;
		}
	}

	public void EnableInput()
	{
		if (_inputDisabledTimeAccumulator != 0.0f)
		{
			_inputDisabledTimeAccumulator = 0.0f;
		}

		_inputSystem.enabled = true;
		AndroidBackButtonHandler.IsInputEnabled = true;
	}

	// ---------------------- UPDATE --------------

    void Update()
    {
		// Preparing particle effect when user touch down on screen
	    if ( Input.GetMouseButtonDown( 0 ) )
	    {
			_lastTouchPosition = Camera.main.ScreenToWorldPoint(Input.mousePosition);
	    }

	    if (!_inputSystem.enabled)
	    {
		    // The watchdog forces input back on once the counted time passes the expected duration
		    // plus 2 seconds, e.g. expected 1.5 gives a forced re-enable after about 3.5 seconds
		    // of counted time.
		    if (_inputDisabledTimeAccumulator > (_inputDisabledExpectedDuration + 2.0f))
		    {
			    EnableInput();

				GameClass.HandleError("Input disabled for too long without re-enabling. This shouldn't be happening. Expected duration:" + _inputDisabledExpectedDuration, true);
		    }
		    else
		    {
			    // Each frame counts for at most MAX_TRANSITION_DT, so a 1 second hitch adds only
			    // 0.05 and load spikes do not trip the watchdog.
			    _inputDisabledTimeAccumulator += Mathf.Min(Time.deltaTime, MAX_TRANSITION_DT);
		    }
	    }

		// ----------- GAME CLASS ---------

	    _game.FrameUpdate();

	    // The step is capped at Time.maximumDeltaTime so a long frame does not jump the audio
	    // clock.
	    AudioClass.AdvanceTime( Mathf.Min( Time.deltaTime, Time.maximumDeltaTime ) );

		if(AdsManager.Obj != null)
		{
			AdsManager.Obj.FrameUpdate(GameClass.Obj.InternetReachable);
        }
    }

    #endregion

    #region Accessors

	public Vector3 LastTouchPosition
	{
		get { return _lastTouchPosition; }
	}

	public ScreenNavigator screenNavigator
	{
		get { return _screenNavigator; }
	}

	public T GetPopup<T>() where T : PopupBaseClass
	{
		return _screenNavigator.GetPopup<T>();
	}

	public T GetScreen<T>() where T : ScreenPanelBaseClass
	{
		return _screenNavigator.GetScreen<T>();
	}

	public DecoratorManagerClass DecorationManager
	{
		get { return _decorationManager; }
	}

	public void GenericButtonClickHandler()
	{
		AudioClass.PlayAudioGroup("button");
	}

	public static string Version
	{
		get { return "2.0.5"; }
	}
    #endregion
}

public class FriendDataEventArgs : EventArgs
{
	private string _facebookId;
	private UserProfileClass _userProfile;

	/// <summary>
	/// The profile is optional and stays null when not given.
	/// </summary>
	public FriendDataEventArgs(string inFacebookID, UserProfileClass inUserProfile = null)
	{
		_facebookId = inFacebookID;
		_userProfile = inUserProfile;
	}

	public string FacebookId
	{
		get { return _facebookId; }
	}

	public UserProfileClass UserProfile
	{
		get { return _userProfile; }
	}
}

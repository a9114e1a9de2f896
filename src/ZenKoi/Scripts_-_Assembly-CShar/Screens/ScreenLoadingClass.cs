/*
 * Drives the loading screen's progress bar and its slow-load watchdog while the game starts. Each
 * LoadingPhase has a weight in _loadTimesRatios and a completion fraction in _progress. Static
 * events from the initialiser, GameClass, GameController and Loc all feed
 * LoadingScreenEventHandler, which redraws the bar. Update slowly fills the final
 * PROGRESS_BAR_OFFSET phase once every other phase is done, asks GameClass to check for
 * completion, and reports once if loading runs past the timeout. YouAreAboutToDie ends the
 * screen's life by handing its alerts to the main scene and clearing the static Obj.
 */
using System.Collections.Generic;
using lib.locale;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class ScreenLoadingClass : MonoBehaviour
{
	[SerializeField] private Canvas _screenCanvas;
	[SerializeField] private Canvas _alertCanvas;

	[SerializeField] private Image _loadingScreenBg;

	[SerializeField] private Slider _progressBar;
	[SerializeField] private Text _displayText;
	[SerializeField] private Image _fillImage;
	[SerializeField] private Image _bgImage;

	[SerializeField] private UnityDeeplinks _unityDeepLink;

	/// <summary>
	/// Must equal the sum of _loadTimesRatios (500+4500+300+1200+500+5×200+2000 = 10000), because
	/// ReadyToCloseLoadingScene and a full bar both depend on reaching it exactly.
	/// </summary>
	private const int TOTAL_LOAD_TIME_UNITS = 10000;
	private const int TIMEOUT_DURATION = 45;
	/// <summary>
	/// Weight of each phase in time units. Awake looks up an entry for every LoadingPhase value, so
	/// an enum value without an entry here throws KeyNotFoundException.
	/// </summary>
	private Dictionary<LoadingPhase, int> _loadTimesRatios =
		new Dictionary<LoadingPhase, int>
		{
			// Starting a stream.
			{LoadingPhase.LOADING_ASSET_BUNDLE, 500},

			// Loading the scene "main" and its entire hierarchy of assets and components.
			{LoadingPhase.LOAD_MAIN_SCENE, 4500},

			// Running the GameController's Awake method (the very first thing that happens in the scene; other objects create references to GameController's statics in their Awake methods.)
			{LoadingPhase.GAME_CONTROLLER_AWAKE, 300},

			// Loading Audio Source
			{LoadingPhase.LOADING_AUDIO, 1200},

			// Load Server Assets
			{LoadingPhase.LOADING_SERVER_ASSETS, 500},

			{LoadingPhase.DOWNLOADING_PONDDATA_JSON, 200},

			{LoadingPhase.DOWNLOADING_GEMSDATA_JSON, 200},

			{LoadingPhase.DOWNLOADING_LOC, 200},

			{LoadingPhase.DOWNLOADING_ITEMDATA_JSON, 200},
			{LoadingPhase.DOWNLOADING_GAMESERVICESDATA_JSON, 200},
			{LoadingPhase.PROGRESS_BAR_OFFSET, 2000},
		};
	/// <summary>
	/// Completion fraction per phase, from 0 to 1, with one entry for each LoadingPhase value, all
	/// created at 0 in Awake.
	/// </summary>
	private Dictionary<LoadingPhase, float> _progress;
	/// <summary>
	/// Static handle to the live instance, set in Awake and cleared in YouAreAboutToDie.
	/// </summary>
	public static ScreenLoadingClass Obj;

	/// <summary>
	/// Once true, the timeout check in Update never fires again for this load.
	/// </summary>
	private bool _stopTrackingTimeSinceStartLoad;
	/// <summary>
	/// PlayerPrefs key that counts loads which hit the timeout; the count persists across launches
	/// until YouAreAboutToDie reports it and deletes it.
	/// </summary>
	private const string NUM_SLOW_LOADS_KEY = "numSlowLoads";

	void Awake()
	{
		Obj = this;

		_progress = new Dictionary<LoadingPhase, float>();
		var phases = System.Enum.GetValues(typeof(LoadingPhase)) as LoadingPhase[];
		int timeUnitsSum = 0;

		foreach (var phase in phases)
		{
			_progress.Add(phase, 0f);
			timeUnitsSum += _loadTimesRatios[phase];
		}

		// Subscribed before InitialiseGame so that progress events raised during initialisation
		// already reach the bar.
		ZKGameInitialiser.ScreenLoadingEvent += LoadingScreenEventHandler;
		ZKGameInitialiser.InitialiseGame();

		// Only at a scale factor of exactly 2 are the 2x background and circle sprites loaded;
		// other factors keep the serialized sprites.
		if (DeviceDetailsClass.Obj.ContentScaleFactor == 2)
		{
			_loadingScreenBg.sprite = Resources.Load<Sprite>("loadingScreen_2x");

			var circleSprite = Resources.Load<Sprite>("circle_2x");
			_fillImage.sprite = circleSprite;
			_bgImage.sprite = circleSprite;
		}

		// Any of these events, or a server initialisation failure (subscribed in Start), switches
		// off the timeout report.
		AlertManager.OnAlertWithButtonShown += StopTrackingTimeSinceLoad;
		CallableInterstitial.OnShow += StopTrackingTimeSinceLoad;
		PopupDailyRewardsClass.OnShow += StopTrackingTimeSinceLoad;
		GameClass.LoadingScreenEvent += LoadingScreenEventHandler;
		GameController.LoadingScreenEvent += LoadingScreenEventHandler;

		Loc.OnLoadSuccess += OnLocLoadedHandler;
	}

	private void OnLocLoadedHandler()
	{
		// Unsubscribes itself, so only the first successful load marks DOWNLOADING_LOC complete.
		Loc.OnLoadSuccess -= OnLocLoadedHandler;
		LoadingScreenEventHandler(LoadingPhase.DOWNLOADING_LOC, 1f);
	}

	private void Start()
	{
		_displayText.text = Loc.T("Populating the pond...", "IDS_LOADING_MESSAGE");

		GameClass.ServerInitialiseFailedEvent += StopTrackingTimeSinceLoad;

		// The interstitial data is requested only when an interstitial instance exists and the
		// launch has no deeplink.
		if (CallableInterstitial.Obj != null && !UnityDeeplinks.HasDeeplink)
		{
			// Needs to be loaded now because it's async.
			CallableInterstitial.Obj.LoadInterstitialData(PlatformInterfaceClass.Uid, DeviceDetailsClass.Obj.ContentScaleFactor);
		}		
	}

	void StopTrackingTimeSinceLoad(object sender, System.EventArgs e)
	{
		// Shared by four events; whichever fires first unsubscribes from all of them.
		CallableInterstitial.OnShow -= StopTrackingTimeSinceLoad;
		PopupDailyRewardsClass.OnShow -= StopTrackingTimeSinceLoad;
		GameClass.ServerInitialiseFailedEvent -= StopTrackingTimeSinceLoad;
		AlertManager.OnAlertWithButtonShown -= StopTrackingTimeSinceLoad;

		_stopTrackingTimeSinceStartLoad = true;
	}

	/// <summary>
	/// True only when every phase is at 1. A partial phase adds (int)(weight × fraction), which is
	/// always below its weight, so the sum reaches 10000 only when all phases are complete.
	/// </summary>
	public bool ReadyToCloseLoadingScene { get { return GetNumLoadedUnits() == TOTAL_LOAD_TIME_UNITS; } }

	void Update()
	{
		// Slow fill of the remaining progress bar offset
		var numLoadedUnits = GetNumLoadedUnits();

		// Passes only after all phases other than PROGRESS_BAR_OFFSET are complete (8000 units),
		// because the offset starts at 0 and completed phases are frozen.
		if (numLoadedUnits >= TOTAL_LOAD_TIME_UNITS - _loadTimesRatios[LoadingPhase.PROGRESS_BAR_OFFSET] && numLoadedUnits < TOTAL_LOAD_TIME_UNITS)
		{
			var lastProgressBarOffsetProgress = _progress[LoadingPhase.PROGRESS_BAR_OFFSET];
			// Each frame adds max(0.05, 0.1 × remaining). From 0 the steps are 0.1, 0.09, 0.081
			// and so on, reaching about 0.52 after 7 frames. After that the 0.05 floor applies, so
			// the bar is full after about 17 frames.
			var progressBarOffsetProgress = Mathf.Clamp01(lastProgressBarOffsetProgress + Mathf.Max(.05f, .1f * (1 - lastProgressBarOffsetProgress)));

			LoadingScreenEventHandler(LoadingPhase.PROGRESS_BAR_OFFSET, progressBarOffsetProgress);

			// Checked right after the fill step so that completion is reported in the same frame
			// the total reaches 10000.
			if (GetNumLoadedUnits() == TOTAL_LOAD_TIME_UNITS)
				GameClass.Obj.CheckForDataAndAssetsLoadComplete();
		}

		// If we're not connected to the internet, stop timing out.
		if (!_stopTrackingTimeSinceStartLoad && (Application.internetReachability == NetworkReachability.NotReachable))
			_stopTrackingTimeSinceStartLoad = true;

		// Time.time counts from application start, so the 45-second limit also covers time spent
		// before this screen existed.
		if (!_stopTrackingTimeSinceStartLoad && (Time.time > TIMEOUT_DURATION))
		{
			var missingPhases = string.Empty;
			foreach (var entry in _progress)
				if (entry.Value < 1f)
					missingPhases += entry.Key + ",";

			// The counter grows on each timed-out launch, and only the first five are reported.
			// For example, a sixth consecutive slow load stores 6 and sends nothing.
			var numSlowLoads = PlayerPrefs.HasKey(NUM_SLOW_LOADS_KEY) ? PlayerPrefs.GetInt(NUM_SLOW_LOADS_KEY) + 1 : 1;
			PlayerPrefs.SetInt(NUM_SLOW_LOADS_KEY, numSlowLoads);
			
			var maxTolerationBeforeReporting = 5;
			if (numSlowLoads <= maxTolerationBeforeReporting && GameClass.Obj != null)
				GameClass.HandleError("Loading screen incomplete phases after " + TIMEOUT_DURATION + " seconds: " + missingPhases + ", failed:" + numSlowLoads, true);

			_stopTrackingTimeSinceStartLoad = true;
		}
		
		if(GameClass.Obj != null)
		{
			GameClass.Obj.CheckForRetryDownloadData();
		}
	}

	/// <summary>
	/// Each report overwrites the phase's fraction, capped at 1. Once a phase reaches 1, further
	/// reports for it are ignored.
	/// </summary>
	public void LoadingScreenEventHandler(LoadingPhase inPhase, float inProgress)
	{
		if (_progress[inPhase] < 1f)
		{
			_progress[inPhase] = Mathf.Min(1f, inProgress);
			UpdateProgressBar();
		}
	}

	private int GetNumLoadedUnits()
	{
		int amt = 0;
		foreach (var entry in _progress)
		{
			if (entry.Value >= 1f)
				amt += _loadTimesRatios[entry.Key];
			else
				amt += (int)(_loadTimesRatios[entry.Key] * entry.Value);
		}

		return amt;
	}

	private void UpdateProgressBar()
	{
		var total = GetNumLoadedUnits();
		// A total of exactly 10000 maps to 1f; otherwise the total is divided by 10000, so 6500
		// units gives 0.65.
		var progress = total == TOTAL_LOAD_TIME_UNITS ? 1f : total / (float)TOTAL_LOAD_TIME_UNITS;

		_progressBar.value = progress;
	}

	public Canvas LoadingScreenCanvas { get { return _alertCanvas; } }

	/// <summary>
	/// When the alert canvas is the last child of this object's parent, the screen gets the sibling
	/// index one below that child's index. Otherwise the screen keeps the index SetParent gave it
	/// and a warning is logged.
	/// </summary>
	public void AddScreenToLoadingScreenCanvas(ScreenPanelBaseClass inScreen)
	{
		var numChildren = transform.parent.childCount;
		var alertCanvasIndex = numChildren - 1;
		var isAlertCanvasLast = transform.parent.GetChild(alertCanvasIndex) == _alertCanvas.transform;

		inScreen.transform.SetParent(_screenCanvas.transform);

		if (isAlertCanvasLast)
			inScreen.transform.SetSiblingIndex(alertCanvasIndex - 1);
		else
			// No op / just use existing index
			Debug.LogWarning("*** @@@ Actually moving the alert canvas to the last position under the canvas root !!! ");

		// Set transform up for RectTransform of Screen components
		var rectTransform = inScreen.GetComponent<RectTransform>();
		// Reset after reparenting so the screen sits at its new parent's origin at unit scale.
		rectTransform.localPosition = Vector3.zero;
		rectTransform.localScale = Vector3.one;
	}

	/// <summary>
	/// Called when loading ends. It reports and clears the slow-load counter, drops its event
	/// subscriptions, frees the background sprite and moves pending alerts into the main scene.
	/// </summary>
	public void YouAreAboutToDie()
	{
		if (PlayerPrefs.HasKey(NUM_SLOW_LOADS_KEY))
		{
			GameClass.HandleError("Loading succeeded after " + PlayerPrefs.GetInt(NUM_SLOW_LOADS_KEY) + " slow loads.", true);
			PlayerPrefs.DeleteKey(NUM_SLOW_LOADS_KEY);
		}

		CallableInterstitial.OnShow -= StopTrackingTimeSinceLoad;
		PopupDailyRewardsClass.OnShow -= StopTrackingTimeSinceLoad;
		GameClass.ServerInitialiseFailedEvent -= StopTrackingTimeSinceLoad;
		AlertManager.OnAlertWithButtonShown -= StopTrackingTimeSinceLoad;

		var loadingBgSprite = _loadingScreenBg.sprite;
		// The Image's reference is cleared first so the sprite is no longer in use when it is
		// unloaded.
		_loadingScreenBg.sprite = null;
		Resources.UnloadAsset(loadingBgSprite);

		var mainScene = SceneManager.GetSceneByName(GameClass.SceneName);

		// Iterates backwards because each reparent removes a child from _alertCanvas, which would
		// shift the remaining indices in a forward loop.
		for (var i = _alertCanvas.transform.childCount - 1; i >= 0; --i)
		{
			var alert = _alertCanvas.transform.GetChild(i).gameObject;
			// MoveGameObjectToScene accepts only root objects, so the alert is detached before the
			// move and attached to GameController's alert canvas afterwards.
			alert.transform.SetParent(null);
			SceneManager.MoveGameObjectToScene(alert, mainScene);
			alert.transform.SetParent(GameController.Obj.AlertCanvas.transform);
			alert.transform.localScale = Vector3.one;

			var rt = alert.GetComponent<RectTransform>();
			// Zero offsets make the alert's rect match its anchors inside the new canvas.
			rt.offsetMin = rt.offsetMax = Vector2.zero;
		}
		Obj = null;
	}

	public void ShowQuitAlert()
	{
		AlertManager.ShowAlertYesNo(Loc.T("Do you want to exit Zen Koi 2?", "IDS_QUIT_GAME_MESSAGE", "Zen Koi 2"), Loc.T("Quit Game?", "IDS_QUIT_GAME_TITLE"), AlertClass.Type.ALERT_WARNING, QuitGameAlertCloseHandler);
	}

	/// <summary>
	/// Passed to the quit alert as its close callback; it quits the application.
	/// </summary>
	private void QuitGameAlertCloseHandler()
	{
		Application.Quit();
	}
}

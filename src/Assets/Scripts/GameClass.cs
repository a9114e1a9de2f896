/*
 * Acts as the game-wide coordinator. The constructor stores itself in Obj, creates the game data
 * and the server interface, and starts the server handshake. A good handshake loads localisation,
 * which then requests the pond, gems, item and game-services JSON and the player's game-start
 * data. Every completion handler, plus the scene-loaded and GameController events, feeds
 * CheckForDataAndAssetsLoadComplete, which goes ahead only when all of them are in and the startup
 * step reads 5. After that the game starts. FrameUpdate then flushes queued pond sessions to the
 * server, whose replies drive eggs, partners, gifts, gems and clock correction.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using lib.locale;
using lib.utils;
using SimpleJSON;
using UnityEngine.SceneManagement;

public class GameClass
{
    /// <summary>
    /// Set by the constructor. Static members such as HandleError and PrepareForGameReset work
    /// through this reference, and HandleError returns at once while it is null.
    /// </summary>
    public static GameClass Obj;

    // servers
    public const int eVersionLive = 1;
    /// <summary>
    /// These are compared against ServerPhp.ServerVersion. StartGame picks AdMob unit ids by them,
    /// and any version other than live gets extra log output of session packets and server replies.
    /// </summary>
    public const int eVersionTest = 2;
    public const int eVersionCode = 3;
    public const int eVersionDev = 4;

    // note: asset bundle names must be ALL lowercase, otherwise will fail to load
    public const string SKINS_ASSETBUNDLE_NAME = "zk2_server_skins";
    public const string ZK2_PREFABS_ASSETBUNDLE_NAME = "zk2_prefabs";
    public const string POND_ASSETBUNDLE_NAME = "zkpond";
    public const string ASSETS_ASSETBUNDLE_NAME = "zkassets";
    public const string SceneName = "main";
    /// <summary>
    /// Matches the literal 8 that ProcessMateAction uses as the capacity of the egg list.
    /// </summary>
    public const int MAX_EGG_SLOTS = 8;

    // treasure types
    public const int ETYPE_PARTNER = 1;
    public const int ETYPE_TREASURE = 2;
    /// <summary>
    /// Friends data fetched fewer than this many seconds ago, measured with Time.unscaledTime, is
    /// reused instead of requested again, but only when the cached list is not empty.
    /// </summary>
    private const uint MINIMUM_GET_SERVER_FRIENDS_DATA_SECONDS = 3;

    public const string ITUNES_CONNECT_APP_ID = "YOUR_ITUNES_APP_ID";
    public const string ITUNES_STORE_APP_URL = "https://itunes.apple.com/app/zen-koi-2/id" + ITUNES_CONNECT_APP_ID + "?ls=1&mt=8";
    public const string IOS_APP_STORE_URL = "itms-apps://itunes.apple.com/app/id" + ITUNES_CONNECT_APP_ID;
    // Address the app store for our game so the Apple store opens with rating dialog
    public const string IOS_APP_STORE_RATING_URL = "itms-apps://itunes.apple.com/WebObjects/MZStore.woa/wa/viewContentsUserReviews?type=Purple+Software&id=" + ITUNES_CONNECT_APP_ID;

    // Google Play IDs
    public const string GOOGLE_PLAY_STORE_APP_ID = "YOUR_GOOGLE_PLAY_APP_ID";
    public const string GOOGLE_PLAY_WEB_APP_URL = "https://play.google.com/store/apps/details?id=" + GOOGLE_PLAY_STORE_APP_ID;
    /// <summary>
    /// This market-scheme URL is what both the update prompt and the rate-us button open.
    /// </summary>
    public const string GOOGLE_PLAY_STORE_APP_URL = "market://details?id=" + GOOGLE_PLAY_STORE_APP_ID;

    public const string AMAZON_STORE_APP_URL = "amzn://apps/android?p=YOUR_AMAZON_APP_ID";
    public const string ZEN_KOI_TWO_PAGE_URL = "https://www.game-two.example";
    public const string ZEN_KOI_ONE_PAGE_URL = "http://www.game-one.example/";

    // reachability check
    private const float REACHABILITY_CHECK_INTERVAL = 1;

    /// <summary>
    /// Shared timeout in seconds. It is the per-file download timeout, the wait before the retry
    /// alert, the duration of the refresh waiting alert and the minimum gap between forced flushes
    /// in CommunicationsTickCheck.
    /// </summary>
    private const float DATA_LOAD_TIMEOUT_SECONDS = 10;

    /// <summary>
    /// Caps server error reports per game start, and PrepareToStartGame resets the count. After ten
    /// reports HandleError stops sending, but it still logs and alerts.
    /// </summary>
    private const int LIVE_MAX_ERROR_COUNT = 10;

    /// <summary>
    /// Holds the retry or unauthorised alert shown during loading. While it is non-null,
    /// CheckForRetryDownloadData does not add another retry alert. The completion check destroys it
    /// once the data is in.
    /// </summary>
    private AlertClass _loadingScreenDataLoadAlert;

    /// <summary>
    /// Stays -1 until TryGetAllGameData first runs, so the timeout test in
    /// CheckForRetryDownloadData is off before any request is made.
    /// </summary>
    private float _lastDataDownloadRequestTime = -1;

    /// <summary>
    /// When false, an offline handshake schedules a retry prompt instead of carrying on. The retry
    /// button sets it back to false each time.
    /// </summary>
    private bool _allowServerOffline      = false;
    /// <summary>
    /// A value of -1 means the server sent no expiry, so PrepareToStartGame skips cache cleanup.
    /// </summary>
    private int _cacheExpiryInDays        = -1;
    /// <summary>
    /// Common.getTimer() at construction. FrameUpdate and the interstitial timing measure from it,
    /// and they divide by 1000 to get seconds.
    /// </summary>
    private int _gameStartTime            = -1;

    private int _serverTimeAtGameStart;     // in UNIX timestamp seconds since Jan 1 1970 UTC
    /// <summary>
    /// Rebased in CommunicationsTick_CompleteHandler when the server clock drifts, so it stops
    /// being the literal startup moment. Only its difference from Time.realtimeSinceStartup is ever
    /// used.
    /// </summary>
    private float _unityRealTimeAtStartup;  // in seconds from Time.realtimeSinceStartup

    private int _serverRetryConnect       = 0;

    private bool _internetReachable;


    /// <summary>
    /// Time.time of the last reachability poll in FrameUpdate.
    /// </summary>
    private float _lastInternetReachabilityCheck;

    /// <summary>
    /// Seconds between session flushes. The initial 90000 keeps FrameUpdate from ticking until
    /// CommunicationsStartTicking sets the real interval from milliseconds.
    /// </summary>
    private float _communicationsTickInterval = 90000;
    /// <summary>
    /// Taken from Time.time at construction. FrameUpdate advances it in whole intervals, and each
    /// completed tick resets it.
    /// </summary>
    private float _communicationsTickLast = Time.time;

    /// <summary>
    /// Kept so the restore timeout can unsubscribe the start-data handler from this particular
    /// message.
    /// </summary>
    private QueuedServerMessageClass _pendingRestoreGameMessage;

    private bool _deactivated;
    public static bool allowTrace = true;

    /// <summary>
    /// Startup progress counter. The CurrentCStep setter accepts only the next value, while
    /// RestoreAccount and RequestGameRefresh write 5 directly to re-enter the load path.
    /// </summary>
    private static int _currentCStep  = 0;


    private ServerInterfaceClass _serverPhp;

    /// <summary>
    /// Readiness flags. CheckForDataAndAssetsLoadComplete needs all of them set, and the first five
    /// make up AllNonLocServerDataLoaded. Each file flag is set once and makes later duplicate
    /// callbacks for that file return early.
    /// </summary>
    private bool _completedLoadGameStartData;
    private bool _completedPondData;
    private bool _completedGemsData;
    private bool _completedItemData;
    private bool _completedGameServicesData;
    private bool _gameControllerAwakeCoroutineCompleted;
    private bool _mainSceneLoadedWithClientAndServerABs;

    private GameDataClass _gameData;

    /// <summary>
    /// Static so the loading scene can subscribe. ClearLoadingScreen nulls it, which drops every
    /// subscriber at once.
    /// </summary>
    public static LoadingScreenEventHandler LoadingScreenEvent;
    public static EventHandler ServerInitialiseFailedEvent;

    private JSONNode _pondData;
    private JSONNode _gemsData;
    private JSONNode _itemData;
    /// <summary>
    /// Decoration entries keyed by their index. When two entries share an index, the first one
    /// wins.
    /// </summary>
    private Dictionary<int, JSONNode> _itemDataDecorations;
    private JSONNode _gameServicesData;
    /// <summary>
    /// The comma-separated price string of the SLT item, split into one string per slot price.
    /// </summary>
    private string[] _slotPriceList;

    /// <summary>
    /// Last friends list from the server. Each ok response clears it and refills it.
    /// </summary>
    private List<JSONClass> _serverFriendsData;
    /// <summary>
    /// Whole seconds of Time.unscaledTime at the last friends request.
    /// </summary>
    private int _timeOfLastGetServerFriendsData;

    /// <summary>
    /// Tracks whether session recording is paused or running, so pause and resume each act only
    /// once per change.
    /// </summary>
    private bool _communicationsTickEnabled;
    private bool _permissions;
    private bool _isNewUser;
    private PondClass _screenPond;
    /// <summary>
    /// Time.time of the last forced flush from CommunicationsTickCheck.
    /// </summary>
    private float _lastExitOrPauseTriggered;
    /// <summary>
    /// Millisecond tick of the previous FrameUpdate. A value of 0 means no frame has run yet, which
    /// makes the first delta zero.
    /// </summary>
    private int _lastUpdateTick;
    /// <summary>
    /// clientStart of the last session sent. It is used to reject sessions that go backwards in
    /// time, across packets as well as within one.
    /// </summary>
    private int _lastClientStart;

    /// <summary>
    /// Login-day thresholds for each ad type, read from PondData when it loads. They stay 0 until
    /// then.
    /// </summary>
    private int DaysBeforeBannerAds;
    private int DaysBeforeInterstitialAds;
    private int DaysBeforeRewardedAds;
    /// <summary>
    /// Seeded from GameData.TodaysRewardedAdViewCount when ads are set up, and compared against
    /// MaxRewardedAdsPerDay.
    /// </summary>
    public int NumberOfRewardedAdsShownToday;

    private QueuedServerMessageClass GetGamesMatchingSocialIDsQueuedMessage;

    /// <summary>
    /// Read lazily from ItemData on the first interstitial check. Each entry is a wait in seconds,
    /// and the index moves along the list with each ad shown, stopping at the last entry.
    /// </summary>
    private JSONArray _interstitialTimeIntervals;
    private int _currentInterstitialIntervalIndex;
    private int _timeInSecondsLastInterstitialShown;

    private string _labelOrTitle = string.Empty;
    /// <summary>
    /// Request code for the next scheduled notification. UpdateEggReadyNotifications resets it to 1
    /// on each reschedule.
    /// </summary>
    private int _notificationCount = 1;


    /// <summary>
    /// The order matters. Obj must be set before anything that can call HandleError. The game data
    /// must exist before the server interface and its friends listener. The handshake started here
    /// replies to ServerConnectResponseHandler. The two static subscriptions feed the scene-loaded
    /// and awake flags into the load-complete check.
    /// </summary>
    public GameClass()
    {
        Obj = this;
        _gameStartTime      = Common.getTimer();
        _deactivated        = false;
        _serverFriendsData  = new List<JSONClass>();
        Input.multiTouchEnabled = false;
        Common.allowDebug   = false;
        Common.allowTrace   = false;
        CurrentCStep        = 2;

        Common.OutputAppendText("cSTEP 2", 0x8000000);

        _gameData = new GameDataClass();

        Common.OutputAppendText("cSTEP 3", 0x8000000);
        CurrentCStep = 3;

        _serverPhp = new ServerInterfaceClass(HandleError, Common.OutputAppendText);
        SetupServerEventListeners();

        _serverPhp.Initialise(ServerConnectResponseHandler);

        ZKGameInitialiser.OnMainSceneLoadedWithClientAndServerABs += OnMainSceneLoadedWithClientAndServerABsHandler;
        GameController.OnAwakeCoroutineCompleted += OnGameControllerAwakeCoroutineCompletedHandler;
    }

    /// <summary>
    /// Raised when friends data is ready. It also fires after a throttled reuse and after a timeout
    /// that brought no new data.
    /// </summary>
    public event EventHandler ServerFriendsDataReadyEvent;
    /// <summary>
    /// Raised by StartGame after audio is set and before the pond starts.
    /// </summary>
    public event EventHandler StartGameEvent;

    //- ADVERTISING ------------------------------------------------------------//

    public bool HaveEnoughLoginDaysPassedForBannerAds {
        // Each of these thresholds compares login days against a value from PondData. A threshold
        // of 0, as before PondData loads, passes at once.
        get {
            return GameData.NumberOfDaysWithAtLeastOneLogin >= DaysBeforeBannerAds;
        }
    }

    public bool HaveEnoughLoginDaysPassedForInterstitialAds {
        get {
            return GameData.NumberOfDaysWithAtLeastOneLogin >= DaysBeforeInterstitialAds;
        }
    }

    public bool HaveEnoughLoginDaysPassedForRewardedAds {
        get {
            return GameData.NumberOfDaysWithAtLeastOneLogin >= DaysBeforeRewardedAds;
        }
    }

    /// <summary>
    /// Set from PondData. Before that it is 0, so HaveMaximumDailyRewardedAdsBeenShown reads true
    /// from the start.
    /// </summary>
    public int MaxRewardedAdsPerDay { get; private set; }

    public bool HaveMaximumDailyRewardedAdsBeenShown {
        get {
            return NumberOfRewardedAdsShownToday >= MaxRewardedAdsPerDay;
        }
    }

    //- MAIN ------------------------------------------------------------//

    private void SetupServerEventListeners()
    {
        // Subscribed once for the life of the instance. Friends-data updates arrive here
        // independently of any request made through this class.
        _serverPhp.ServerResponseUpdateServerFriendsData += UpdateServerFriendsData_CompleteHandler;
    }

    /// <summary>
    /// Reached only when Deactivated changes to false. It restores audio from the saved preference
    /// bits. It resumes session recording only once game data has loaded, because resuming can
    /// start a fish session.
    /// </summary>
    private void OnStageActivated()
    {
        if (_gameData != null)
        {
            AudioClass.MusicOn = FlagMusic;
            AudioClass.SoundOn = FlagSound;

            if (_gameData.DataLoaded)
            {
                CommunicationsResumeTicking();
            }
        }
    }

    /// <summary>
    /// Mutes both audio channels without touching the saved preferences, then pauses ticking, which
    /// ends the current session.
    /// </summary>
    private void OnStageDeactivated()
    {
        AudioClass.MusicOn = false;
        AudioClass.SoundOn = false;
        CommunicationsPauseTicking();
    }

    /// <summary>
    /// Write-only guard for the startup sequence. A value other than the current step plus one is
    /// reported as a silent error and ignored. For example, with the step at 4, assigning 5
    /// succeeds, while assigning 6 leaves it at 4.
    /// </summary>
    public static int CurrentCStep
    {
        set
        {
            if (value != _currentCStep + 1)
            {
                HandleError("Trying to assign value: " + value + " when _currentCStep is: " + _currentCStep, true);
            }
            else
            {
                _currentCStep = value;
            }
        }
    }

    public void PrepareToStartGame()
    {
        // Each game start gets a fresh budget of ten server error reports.
        _liveReportErrorCount = 0;

        if (_cacheExpiryInDays >= 0)
        {
            NORRATRACache.ClearExpiredFilesInNORRATRACache(_cacheExpiryInDays);
        }

        // The prey and decoration pools are built before any start path, so the pond has them
        // ready whichever branch runs.
        PreyManagerClass.InitialisePreyPools(PondClass.Obj);
        DecoratorManagerClass.Obj.InitialisePools();
        UpdateLocalNotifications();

        // A single fish with fid 1 and no XP, with no waiting alert up, is treated as a brand-new
        // player. That player first sees the in-app purchase notice, and StartGame runs from its
        // OK button. This branch does not call PrepareOnStartGame.
        if (GameData.FishList.Count == 1 && GameData.FishList[0].Fid == 1 && GameData.FishList[0].Xp == 0 && !AlertManager.IsWaitingForServer)
        {
            GameClass.Obj.AnalyticsTrackFTUE("iap_alert");
            FirebaseAnalyticsClass.LogTutorial(true);
            AlertManager.ShowAlertOk(Loc.T("This mobile app contains in-app purchases. In-app purchases cost real money and are charged to your account. " +
                "To disable or adjust the ability to make in-app purchases, adjust your device settings.", "IDS_IAP_WARNING_BODY"), Loc.T("In-App Purchases", "IDS_IAP_WARNING_TITLE"), AlertClass.Type.ALERT_INFO,
                StartGame);
        }
        else
        {
            GameData.PrepareOnStartGame();

            // With no loading screen, startup is already over, so the game starts straight away.
            if (ScreenLoadingClass.Obj == null)
            {
                StartGame();
            }
            else
            {
                // rebuild the stack
                bool _dailyRewardsWaiting = _gameData.HasNewDailyRewards;
                // The reward flag is read before the navigator stack is rewritten. The stack
                // becomes the main menu with the pond screen above it.
                GameController.Obj.screenNavigator.RewriteStack(typeof(ScreenMainMenuClass), typeof(ScreenPondClass));

                if (_dailyRewardsWaiting)
                {
                    // The daily rewards popups are attached to the loading screen canvas so they
                    // show over it. StartGame is then left to the popup flow.
                    PopupDailyRewardsClass popupDailyRewards = GameController.Obj.GetPopup<PopupDailyRewardsClass>();
                    ScreenLoadingClass.Obj.AddScreenToLoadingScreenCanvas(popupDailyRewards);
                    ScreenLoadingClass.Obj.AddScreenToLoadingScreenCanvas(GameController.Obj.GetPopup<PopupClaimRewardsClass>());
                    popupDailyRewards.Show();
                }
                else
                {
                    // When an interstitial is shown, starting the game is left to the ad flow.
                    // Otherwise the game starts now.
                    if (!CallableInterstitial.TryShowCallableInterstitial(false))
                    {
                        StartGame();
                    }
                }
            }
        }
    }

    /// <summary>
    /// LoadingScreenEvent is nulled first, which drops all loading-screen subscribers before the
    /// screen is told to die and its scene unloads. Unused assets are released last.
    /// </summary>
    public void ClearLoadingScreen()
    {
        if (ScreenLoadingClass.Obj != null)
        {
            LoadingScreenEvent = null;

            ScreenLoadingClass.Obj.YouAreAboutToDie();

            SceneManager.UnloadScene("loadingScreen");

            Resources.UnloadUnusedAssets();
        }
    }

    public void StartGame()
    {
        bool setupAds = false;
        // AdsManager is created once per run. setupAds records this so the banner, interstitial
        // and reward hookups at the end happen only on that call.
        if (AdsManager.Obj == null)
        {
            setupAds = true;
            Dictionary<string, object> parms = new Dictionary<string, object>();
            // Defaults to 180 seconds, and is replaced when ItemData has a rewardedVideoInterval.
            parms["rewardedVideoInterval"] = 180f;

            if (ItemData.ContainsKey("rewardedVideoInterval"))
            {
                parms["rewardedVideoInterval"] = ItemData["rewardedVideoInterval"].AsFloat;
            }

            if (ServerPhp.ServerVersion == eVersionLive)
            {
                // 'pro' Android https://developers.google.com/admob/android/rewarded-video
                parms["AdMobRewardVideoUnitIdAndroid"] = "YOUR_ADMOB_LIVE_ANDROID_REWARDED_UNIT_ID";
                // 'pro' iOS
                parms["AdMobRewardVideoUnitIdiOS"] = "YOUR_ADMOB_LIVE_IOS_REWARDED_UNIT_ID";
            }
            else if (ServerPhp.ServerVersion == eVersionTest)
            {
                // 'dev' Android https://developers.google.com/admob/android/rewarded-video
                parms["AdMobRewardVideoUnitIdAndroid"] = "YOUR_ADMOB_TEST_ANDROID_REWARDED_UNIT_ID";
                // 'dev' iOS
                parms["AdMobRewardVideoUnitIdiOS"] = "YOUR_ADMOB_TEST_IOS_REWARDED_UNIT_ID";
            }
            else
            {
                // 'dev' Android https://developers.google.com/admob/android/rewarded-video
                parms["AdMobRewardVideoUnitIdAndroid"] = "YOUR_ADMOB_DEV_ANDROID_REWARDED_UNIT_ID";
                // 'dev' iOS
                parms["AdMobRewardVideoUnitIdiOS"] = "YOUR_ADMOB_DEV_IOS_REWARDED_UNIT_ID";
            }
            // The new manager is not kept in a local. Later lines reach it through AdsManager.Obj,
            // and it is given the player uid with a |freePearls suffix.
            new AdsManager(Obj.GameData.PlayerProfile.Uid + "|freePearls", parms);
        }

        // With a loading screen up, a GameController coroutine clears it, and 3 is passed as its
        // argument. Otherwise the pond is unpaused and any open popups are hidden.
        if (ScreenLoadingClass.Obj != null)
        {
            GameController.Obj.StartCoroutine(GameController.Obj.WaitAndClearLoadingScreen(3));
        }
        else
        {
            PondClass.Paused = false;

            if (GameController.Obj.screenNavigator != null && GameController.Obj.screenNavigator.NumActivePopups > 0)
            {
                GameController.Obj.screenNavigator.HideAllPopups();
            }
        }

        AlertManager.HideWaitingForServerAlert();

        SceneManager.SetActiveScene(SceneManager.GetSceneByName("main"));

        // New users get both sound and music on. Others take bit 1 for sound and bit 2 for music
        // from the saved preference flags, the same bits FlagSound and FlagMusic read.
        if (_isNewUser)
        {
            AudioClass.SoundOn = true;
            AudioClass.MusicOn = true;
        }
        else
        {
            AudioClass.SoundOn = !((GameData.PreferenceFlags & 1) == 0);
            AudioClass.MusicOn = !((GameData.PreferenceFlags & 2) == 0);
        }

        if (StartGameEvent != null)
        {
            StartGameEvent(this, EventArgs.Empty);
        }

        // _screenPond is set only after the pond starts. IsPondCreated checks it when partner
        // replies arrive.
        PondClass.Obj.StartGame();
        Obj._screenPond = PondClass.Obj;

        if (setupAds)
        {
            // Paying players skip banner and interstitial loading. This is bit 64 of the
            // preference flags. Rewarded video is wired up for every player.
            if (!FlagPayingPlayer)
            {
                AdsManager.Obj.LoadBannerAndInterstitial();
            }
            PopupVideoAdWatchedClass _watchedVideoPopup = GameController.Obj.GetPopup<PopupVideoAdWatchedClass>();
            AdsManager.Obj.OnVideoRewarded += _watchedVideoPopup.HandleRewardVideoRewarded;
            NumberOfRewardedAdsShownToday = GameData.TodaysRewardedAdViewCount;
        }
    }

    private void ServerConnectResponseHandler(URLLoader result)
    {
        // The server counts as offline in three cases: a null result, a request error, or an empty
        // or unreadable body.
        if (result == null)
        {
            ServerPhp.ServerIsOffline = true;
        }
        else if (result.www != null && result.www.error == null)
        {
            string _content = string.Empty;
            try
            {
                _content = result.www.text;
            }
            catch (Exception)
            {
                //Server couldn't interpret the request data, but that's not a problem.
            }


            ServerPhp.ServerIsOffline = string.IsNullOrEmpty(_content);
        }
        else
        {
            if (result.www != null)
            {
                Debug.Log(result.www.error);
            }

            ServerPhp.ServerIsOffline = true;
        }

        // The server may be offline here. Unless offline play is allowed or the client location is
        // 5, a retry prompt is scheduled after two seconds and the step counter stays where it is.
        if (ServerPhp.ServerIsOffline && !_allowServerOffline && DeviceDetailsClass.Obj.ClientLocation != 5u)
        {
            CoroutineUtility.DelayCall(2f, RetryInitialServerConnect);
            return;
        }

        Common.OutputAppendText("cSTEP 4", 0x8000000);
        CurrentCStep = 4;

        // Only the Android entry of minClientVersion is read. If the running version is too old,
        // the update prompt blocks the game. If no version is given, the server is treated as
        // offline and loading stops here.
        if (result != null && result.www != null && result.www.text != null)
        {
            JSONClass _connectData = JSON.Parse(result.www.text).AsObject;

            bool _clientVersionReceived = _connectData.ContainsKey("minClientVersion");
            string _clientVersionForDevice = string.Empty;
            if (_clientVersionReceived)
            {
                string _deviceString = "Android";

                bool _deviceVersionReceived = _connectData["minClientVersion"].ContainsKey(_deviceString);
                if (_deviceVersionReceived)
                {
                    _clientVersionForDevice = (string)_connectData["minClientVersion"][_deviceString];
                    if (!string.IsNullOrEmpty(_clientVersionForDevice))
                    {
                        bool needUpdateClient = CheckMinimumClientVersion(_clientVersionForDevice);
                        if (needUpdateClient)
                        {
                            ShowClientNeedsToBeUpdated();
                            return;
                        }
                    }
                }
            }

            if (string.IsNullOrEmpty(_clientVersionForDevice))
            {
                ServerPhp.ServerIsOffline = true;
                return;
            }

            // clientVersions is required. It updates the player uid, fills the download cache
            // table and starts localisation loading, whose success handler requests all game data.
            bool _clientCacheReceived = _connectData.ContainsKey("clientVersions");
            if (_clientCacheReceived)
            {
                UpdatePlayerUid();

                WWWCacheLoader.ProcessCacheTableData(_connectData["clientVersions"].AsObject);

                // Both handlers are added before loading. The success handler removes them, so
                // retries after a failure reuse the same subscriptions.
                Loc.OnLoadSuccess += LocLoadSuccessHandler;
                Loc.OnLoadFailure += LocLoadFailureHandler;
                LoadLoc();
            }
            else
            {
                ServerPhp.ServerIsOffline = true;
                return;
            }

            bool _cacheExpiryReceived = _connectData.ContainsKey("cacheExpiryInDays");
            if (_cacheExpiryReceived)
            {
                // Convert.ToInt32 throws on a non-numeric string here.
                _cacheExpiryInDays = Convert.ToInt32((string)_connectData["cacheExpiryInDays"]);
            }
        }

        // Reached only when the handshake did not return early. Step 5 is the value
        // CheckForDataAndAssetsLoadComplete waits for.
        CurrentCStep = 5;
    }

    private void LoadLoc()
    {
        // ProcessServerFileLoadResult turns the loader outcome into the success or failure that
        // Loc acts on.
        Loc.Load(ProcessServerFileLoadResult);
    }

    /// <summary>
    /// The data files, server asset bundles, Facebook and game services are all started only after
    /// localisation loads. Loc.Loaded is also one of the conditions of the completion check.
    /// </summary>
    private void LocLoadSuccessHandler()
    {
        Loc.OnLoadSuccess -= LocLoadSuccessHandler;
        Loc.OnLoadFailure -= LocLoadFailureHandler;

        TryGetAllGameData();
        ZKGameInitialiser.LoadServerAssetBundles();
        InitialiseSocialPlatform();

        if (!GameServicesClass.Initialised)
        {
            GameServicesClass.Initialise();
        }
    }

    /// <summary>
    /// Offers a retry alert that calls LoadLoc again, while the handlers stay subscribed.
    /// </summary>
    private void LocLoadFailureHandler()
    {
        AskForRetry(LoadLoc);
    }

    /// <summary>
    /// Called first after localisation and again from retry alerts. Only the data still missing is
    /// requested, each into a cleared field, with 3 as the loader's third argument and the shared
    /// timeout. The timestamp at the end opens the window that CheckForRetryDownloadData checks.
    /// </summary>
    public void TryGetAllGameData()
    {
        if (!_completedPondData)
        {
            Common.OutputAppendText("cSTEP 5a", 0x8000000);
            _pondData = null;
            WWWCacheLoader.LoadFromCacheOrDownload("PondData.json", PondDataLoadCompleteHandler, 3, DATA_LOAD_TIMEOUT_SECONDS);
        }

        if (!_completedGemsData)
        {
            Common.OutputAppendText("cSTEP 5b", 0x8000000);
            _gemsData = null;
            WWWCacheLoader.LoadFromCacheOrDownload("GemsData.json", GemsDataLoadCompleteHandler, 3, DATA_LOAD_TIMEOUT_SECONDS);
        }

        if (!_completedItemData)
        {
            Common.OutputAppendText("cSTEP 5d", 0x8000000);
            _itemData = null;
            WWWCacheLoader.LoadFromCacheOrDownload("ItemData.json", ItemDataLoadCompleteHandler, 3, DATA_LOAD_TIMEOUT_SECONDS);
        }

        if (!_completedGameServicesData)
        {
            Common.OutputAppendText("cSTEP 5e", 0x8000000);
            _gameServicesData = null;
            WWWCacheLoader.LoadFromCacheOrDownload("GameServicesData.json", GameServicesDataLoadCompleteHandler, 3, DATA_LOAD_TIMEOUT_SECONDS);
        }

        // if we got damaged GameStart data previously, keep retrying the request until successful
        if (!_completedLoadGameStartData && !_serverPhp.DoesServerMessageQueueContainGetGameStartData())
        {
            Common.OutputAppendText("cSTEP 5f", 0x8000000);
            // The message queue is reset before resending. The request is skipped while one is
            // already queued, so a retry does not queue a second copy.
            _serverPhp.ResetServerMessageQueue();
            GetGameStartData();
        }

        _lastDataDownloadRequestTime = Time.time;
    }

    /// <summary>
    /// Notifies ServerInitialiseFailedEvent listeners, then shows an alert whose only button is
    /// Retry.
    /// </summary>
    private void RetryInitialServerConnect()
    {
        if (ServerInitialiseFailedEvent != null)
        {
            ServerInitialiseFailedEvent(this, EventArgs.Empty);
        }

        AlertManager.ShowAlert(Loc.T("Cannot connect to game server. Please check your internet connection and retry.", "IDS_GAMESTART_CONNECT_SERVER"), null,
            AlertClass.Type.ALERT_INFO, new ButtonSpecifier[] { new ButtonSpecifier(Loc.T("Retry", "IDS_RETRY"), RetryServerConnectYesButtonClickHandler) });
    }

    /// <summary>
    /// Each retry reruns the handshake with offline play disallowed.
    /// </summary>
    private void RetryServerConnectYesButtonClickHandler()
    {
        _serverRetryConnect++;
        _allowServerOffline = false;
        _serverPhp.Initialise(ServerConnectResponseHandler);
    }

    /// <summary>
    /// Returns true when Common.CompareVersionNumbers ranks GameController.Version below the server
    /// minimum. That is the case that triggers the update prompt.
    /// </summary>
    private bool CheckMinimumClientVersion(string inMinVersion)
    {
        bool minClientCheckFailed = Common.CompareVersionNumbers(GameController.Version, inMinVersion) < 0;
        return minClientCheckFailed;
    }

    /// <summary>
    /// Pauses the pond behind a stop alert. Its OK button opens the store page and then calls this
    /// method again, so the alert keeps coming back.
    /// </summary>
    public void ShowClientNeedsToBeUpdated()
    {
        // new version is available
        string _message = Loc.T("New version available", "IDS_NEW_VERSION_TITLE");

        string _body = string.Empty;

        _body = Loc.T("Please download the newest version from the Google Play Store.", "IDS_NEW_VERSION_ANDROID_GOOGLE_PLAY");

        AlertManager.ShowAlertOk(_body, _message, AlertClass.Type.ALERT_STOP, ShowAppUpdatePageForGame);
        PondClass.Paused = true;
    }

    private void ShowAppUpdatePageForGame()
    {
        string _deviceURL = null;

        _deviceURL = GOOGLE_PLAY_STORE_APP_URL;

        if (_deviceURL != null)
        {
            OpenURL.OpenURLScheme(_deviceURL);
        }

        ShowClientNeedsToBeUpdated();
    }

    /// <summary>
    /// Asks only while the current fish has fid 1, the app is not marked as rated, and at least
    /// 86400 seconds, one day, have passed since the last ask. The panel appears 15 seconds later.
    /// </summary>
    public void CheckCanAskForPlayerFeedback()
    {
        if (GameData.CurrentPondFish.Fid == 1 && FlagAppRated == false && GameData.SecondsSinceLastAskPlayerRateUsTime >= 86400)
        {
            CoroutineUtility.DelayCall(15f, InfoPanelToAskForPlayerFeedback);
        }
    }

    private void InfoPanelToAskForPlayerFeedback()
    {
        PondClass.Obj.InfoPanelController.InitialiseUniqueInfoPanel(typeof(InfoPanelPlayerFeedbackClass), 3f);
    }

    /// <summary>
    /// Logs the time since account creation in server seconds and shows the three-button alert. It
    /// stamps the ask time at once, so the one-day gap in CheckCanAskForPlayerFeedback restarts
    /// whichever button is chosen.
    /// </summary>
    public void AskForPlayerFeedback()
    {
        Obj.AnalyticsTrackFTUE("ask_for_feedback", Obj.ServerTimeNow - Obj.GameData.UserCreatedTime);
        FirebaseAnalyticsClass.LogTutorial(false);
        AlertManager.ShowAlert(Loc.T("Do you need any help, or would you like to rate us?", "IDS_GIVE_US_FEEDBACK_MESSAGE"),
            Loc.T("Please give us your feedback", "IDS_GIVE_US_FEEDBACK_TITLE"),
            AlertClass.Type.ALERT_INFO,
            new ButtonSpecifier[] {
                new ButtonSpecifier(Loc.T("Cancel", "IDS_CANCEL"), OnCancelButtonTriggered, true),
                new ButtonSpecifier(Loc.T("Support", "IDS_HELP_SUPPORT"), OnSupportButtonTriggered),
                new ButtonSpecifier(Loc.T("Rate Us", "IDS_RATE_US"), RateGameHandler) });

        GameData.SetNowAsLastAskPlayerRateUsTime();
    }

    protected void OnCancelButtonTriggered()
    {
        Obj.AnalyticsTrackFTUE("ask_for_feedback_cancel", Obj.ServerTimeNow - Obj.GameData.UserCreatedTime);
    }

    /// <summary>
    /// Support needs the server, so when offline only an explanatory alert appears. Opening support
    /// clears the new-messages flag, which is bit 4.
    /// </summary>
    protected void OnSupportButtonTriggered()
    {
        Obj.AnalyticsTrackFTUE("ask_for_feedback_support", Obj.ServerTimeNow - Obj.GameData.UserCreatedTime);

        if (ServerPhp.ServerIsOffline)
        {
            AlertManager.ShowAlertOk(Loc.T("There is no connection to the Server at the moment. Please try again when you have a connection.",
                "IDS_SUPPORT_NO_CONNECTION_MESSAGE"));
        }
        else
        {
            Obj.FlagNewSupportMessages = false;
            PopupSupportClass _popupSupport = GameController.Obj.GetPopup<PopupSupportClass>();
            _popupSupport.Show();
        }
    }

    /// <summary>
    /// Marks the app as rated as soon as the store URL opens, which stops future feedback prompts.
    /// </summary>
    public void RateGameHandler()
    {
        Obj.AnalyticsTrackFTUE("ask_for_feedback_rate", Obj.ServerTimeNow - Obj.GameData.UserCreatedTime);

        string _deviceURL = null;

        _deviceURL = GOOGLE_PLAY_STORE_APP_URL;

        if (_deviceURL != null)
        {
            OpenURL.OpenURLScheme(_deviceURL);
            FlagAppRated = true;
        }
    }

    private void UpdatePlayerUid()
    {
        UserProfileClass _profile = _gameData.PlayerProfile;

        string _platformUid = PlatformInterfaceClass.Uid;
        string _platformDeviceId = PlatformInterfaceClass.DeviceId;
        // Acts only when a profile exists and the device id differs from the stored one. The
        // profile then takes the platform uid and device id, and the server is told.
        if (_profile != null && _platformDeviceId != _profile.PlatformId)
        {
            string _oldUid = _profile.Uid ?? string.Empty;
            Common.OutputAppendText("Changing playerUid from " + _oldUid + " to " + _platformUid, 64u);

            _profile.Uid = _platformUid;
            _profile.PlatformId = _platformDeviceId;

            string _platform = DeviceDetailsClass.Obj.Platform;
            SetPlayerInfo(_platformUid, _platformDeviceId, _platform);
        }
    }

    /// <summary>
    /// A null id is reported through HandleError as a non-silent error, so the reset alert appears.
    /// The values are sent to the server either way.
    /// </summary>
    private void SetPlayerInfo(string inPlayerUid,
        string inPlatformUid, string inPlatform)
    {
        if (inPlayerUid == null || inPlatformUid == null)
        {
            GameClass.HandleError("ServerInterfaceClass.SetPlayerInfo received invalid data: inPlayerUid - " + inPlayerUid + " inPlayerPlatformUid - " + inPlatformUid);
        }
        ServerPhp.SetPlayerInfo(inPlayerUid, inPlatformUid, inPlatform);
    }


    public void FrameUpdate()
    {
        //Communications alarm clock tick
        float _currentTime = Time.time;
        // This tick fires at most once per frame. After a tick the interval is raised to at least
        // 20 seconds. The loop then moves the last-tick time forward in whole intervals, in case
        // the handler left it unchanged. For example, with an interval of 30, last tick at 0 and
        // the time now 95 after an early return, the last tick becomes 90 and the next is due at
        // 120.
        if (_currentTime >= _communicationsTickLast + _communicationsTickInterval)
        {
            CommunicationsTickHandler();

            if (_communicationsTickInterval < 20f)
            {
                _communicationsTickInterval = 20f;
            }

            while (_currentTime >= _communicationsTickLast + _communicationsTickInterval)
            {
                _communicationsTickLast += _communicationsTickInterval;
            }
        }

        if (_serverPhp != null)
        {
            _serverPhp.FrameUpdate();
        }

        // Milliseconds since construction. On the first frame the previous tick is set to the
        // current one, so the delta starts at zero. For example, ticks of 1000 then 1016 give a
        // delta of 0.016 seconds.
        int _lastTick = Common.getTimer() - Obj.GetGameStartTime();
        if (_lastUpdateTick == 0)
        {
            _lastUpdateTick = _lastTick;
        }

        float _milliSeconds = _lastTick - _lastUpdateTick;
        float _delta = _milliSeconds / 1000;
        _lastUpdateTick = _lastTick;

        // Touch input is processed before the ponds update. The zen and dragon ponds update only
        // while they exist.
        InputEventHandlersClass.FrameUpdate_ProcessTouch();

        if (ZenPondClass.Obj != null)
        {
            ZenPondClass.Obj.FrameUpdate(_delta, _lastTick);
        }

        if (DragonPondClass.Obj != null)
        {
            DragonPondClass.Obj.FrameUpdate(_delta, _lastTick);
        }

        PondClass.Obj.FrameUpdate();

        // do a network enabled/disabled check to see if we need to refresh the DataManager partial offline
        if (ServerPhp != null && _currentTime > _lastInternetReachabilityCheck + REACHABILITY_CHECK_INTERVAL)
        {
            _lastInternetReachabilityCheck = _currentTime;
            // Polled once per second. ServerPhp hears only about changes in reachability, not
            // about every poll.
            bool _currentInternetReachable = Application.internetReachability != NetworkReachability.NotReachable;

            if (_internetReachable != _currentInternetReachable)
            {
                _internetReachable = _currentInternetReachable;
                ServerPhp.InternetReachableNow = _internetReachable;
            }
        }
    }

    /// <summary>
    /// Called from outside. It shows a retry alert once data other than localisation has been
    /// outstanding for more than 10 seconds since the last request, and never while a retry alert
    /// is already up.
    /// </summary>
    public void CheckForRetryDownloadData()
    {
        if (!AllNonLocServerDataLoaded
            && _lastDataDownloadRequestTime > 0
            && Time.time - _lastDataDownloadRequestTime > DATA_LOAD_TIMEOUT_SECONDS
            && _loadingScreenDataLoadAlert == null)
        {
            AskForRetry(TryGetAllGameData);
        }
    }

    public void GetServerFriendsData(float inSecondsTimeout)
    {
        // Throttle: a non-empty list fetched under 3 seconds ago is reported ready again without a
        // new request.
        if (SecondsSinceLastGetServerFriendsData() < MINIMUM_GET_SERVER_FRIENDS_DATA_SECONDS
            && _serverFriendsData != null
            && _serverFriendsData.Count > 0
            )
        {
            if (ServerFriendsDataReadyEvent != null)
            {
                ServerFriendsDataReadyEvent(this, EventArgs.Empty);
            }
            return;
        }

        // The handler is subscribed per request and removed in the complete handler, which also
        // serves the timeout path.
        _serverPhp.ServerResponseGetServerFriendsData += GetServerFriendsData_CompleteHandler;
        _timeOfLastGetServerFriendsData = (int)Time.unscaledTime;
        _serverPhp.GetServerFriendsData();
        // On timeout the complete handler runs with a null event, which still raises the ready
        // event with the old list.
        AlertManager.ShowWaitingForServerAlert(Loc.T("Retrieving friends data...", "IDS_WFS_GET_FRIENDS_DATA"), GetServerFriendsDataTimeout, inSecondsTimeout);
    }

    private void GetServerFriendsDataTimeout()
    {
        GetServerFriendsData_CompleteHandler(null, null);
    }

    /// <summary>
    /// Both success and timeout end here. Only an ok result replaces the list. A reply with any
    /// other result raises no event.
    /// </summary>
    public void GetServerFriendsData_CompleteHandler(object inSender, ServerResponseEventArgs inEvent)
    {
        Obj.ServerPhp.ServerResponseGetServerFriendsData -= GetServerFriendsData_CompleteHandler;

        AlertManager.HideWaitingForServerAlert();

        if (inEvent != null)
        {
            URLVariables _data = inEvent.data;
            if (_data.getSingleValue("result", false) == "ok")
            {
                _serverFriendsData.Clear();

                // friends arrives as a JSON array string, and each element is kept as a JSON
                // object.
                JSONArray _friends_data = JSON.Parse(_data.getSingleValue("friends", false)).AsArray;
                foreach (JSONClass friend in _friends_data)
                {
                    _serverFriendsData.Add(friend);
                }

                if (ServerFriendsDataReadyEvent != null)
                {
                    ServerFriendsDataReadyEvent(this, EventArgs.Empty);
                }
            }
        }
        else if (ServerFriendsDataReadyEvent != null)
        {
            ServerFriendsDataReadyEvent(this, EventArgs.Empty);
        }
    }

    public List<JSONClass> ServerFriendsData
    {
        get { return _serverFriendsData; }
    }

    /// <summary>
    /// Removes only the first entry whose uid matches. An unknown uid changes nothing.
    /// </summary>
    public void RemoveServerFriend(string inFriendUid)
    {
        for (int i = 0; i < _serverFriendsData.Count; i++)
        {
            if (_serverFriendsData[i]["uid"].Value == inFriendUid)
            {
                _serverFriendsData.RemoveAt(i);
                break;
            }
        }
    }

    /// <summary>
    /// Uses integer seconds of unscaled time, so changes to the time scale do not affect the
    /// throttle.
    /// </summary>
    private int SecondsSinceLastGetServerFriendsData()
    {
        return (int)Time.unscaledTime - _timeOfLastGetServerFriendsData;
    }

    /// <summary>
    /// Clears local state, forces the startup step back to 5 and requests start data for another
    /// id. The reply goes to the normal start-data handler, so the usual completion check rebuilds
    /// the game. After 20 seconds a timeout unsubscribes and falls back to a plain refresh.
    /// </summary>
    public void RestoreAccount(string inUid)
    {
        PrepareForGameReset();

        // CurrentCStep == 5 means the game will load soon, send the game start request
        // otherwise we'll wait for the game to load then send the request.
        _currentCStep = 5;

        // reset these flags in case we were in the middle of loading the game
        _completedLoadGameStartData = false;

        _pendingRestoreGameMessage = _serverPhp.RestoreGameOverExistingID(inUid);
        _pendingRestoreGameMessage.ServerResponseForQueuedMessage += GetGameStartData_CompleteHandler;
        AlertManager.ShowWaitingForServerAlert(Loc.T("Restoring Game...", "IDS_WFS_RESTORING_GAME"), RestoreAccountTimeoutHandler, 20);
    }

    private void RestoreAccountTimeoutHandler()
    {
        AlertManager.HideWaitingForServerAlert();

        if (_pendingRestoreGameMessage != null)
        {
            _pendingRestoreGameMessage.ServerResponseForQueuedMessage -= GetGameStartData_CompleteHandler;
        }
        RequestGameRefresh();
    }

    public void GetGameStartData()
    {
        Common.OutputAppendText("\n GetGameStartData(): calling Php.GetGameStartData.", 0x100000);
        // Each call subscribes the handler on the newly queued message.
        _serverPhp.GetGameStartData().ServerResponseForQueuedMessage += GetGameStartData_CompleteHandler;
    }

    /// <summary>
    /// Accepts ok and ok_newUser. ok_unauthorized shows a stop alert, stored as the loading alert.
    /// Any other result is a silent error. A null event or missing data does nothing.
    /// </summary>
    private void GetGameStartData_CompleteHandler(object sender, EventArgs e)
    {
        ServerResponseEventArgs inEvent = (ServerResponseEventArgs)e;
        Common.OutputAppendText("\n Game.as::GetGameStartData_CompleteHandler: start", 0x100000);

        if (inEvent != null && inEvent.data != null)
        {
            URLVariables _startData = inEvent.data;

            string _result = _startData.getSingleValue("result", false);
            if (_result == "ok" || _result == "ok_newUser")
            {
                ProcessGameStartData(_startData);
            }
            else if (_result == "ok_unauthorized")
            {
                _loadingScreenDataLoadAlert = AlertManager.ShowAlert("You are not authorised to use this game server. " + "Please talk to Alex.", null, AlertClass.Type.ALERT_STOP);
            }
            else
            {
                HandleError("GetGameStartData_CompleteHandler: unknown result value " + _result, false);
            }
        }
    }

    /// <summary>
    /// The alert is recorded so CheckForRetryDownloadData can tell a retry is pending. Pressing
    /// Retry clears that record before calling the retry function, which may raise a fresh alert.
    /// </summary>
    public void AskForRetry(UnityAction inRetryFunction)
    {
        _loadingScreenDataLoadAlert = AlertManager.ShowAlert(Loc.T("Cannot connect to game server. Please check your internet connection and retry.", "IDS_GAMESTART_CONNECT_SERVER"), null,
                AlertClass.Type.ALERT_INFO,
                new ButtonSpecifier[] { new ButtonSpecifier(Loc.T("Retry", "IDS_RETRY"), () =>
                {
                    _loadingScreenDataLoadAlert = null;
                    inRetryFunction();
                }) });
    }

    /// <summary>
    /// Anchors the game clock: the real-time base is taken now and the server time comes from t, so
    /// ServerTimeNow starts at the server's time. Without t, the device UTC clock is used after a
    /// silent error. The raw data is left pending for LoadPendingData in the completion check.
    /// </summary>
    private void ProcessGameStartData(URLVariables inData)
    {
        _unityRealTimeAtStartup = Time.realtimeSinceStartup;

        string _serverTime = inData.getSingleValue("t", true);
        if (_serverTime != null)
        {
            // int.Parse throws on a malformed t value.
            _serverTimeAtGameStart = int.Parse(_serverTime);
        }
        else
        {
            HandleError("ProcessGameStartData() did not receive a single time value 't'.", true);
            _serverTimeAtGameStart = Common.ConvertToUnixTimestampInt(DateTime.UtcNow);
        }

        _gameData.PendingData = inData;

        _isNewUser = inData.getSingleValue("result", false) == "ok_newUser";

        Common.OutputAppendText("complete cSTEP 5f", 0x8000000);
        _completedLoadGameStartData = true;

        CheckForDataAndAssetsLoadComplete();
    }

    /// <summary>
    /// One-shot: each readiness handler unsubscribes itself, sets its flag and then joins the
    /// completion check.
    /// </summary>
    private void OnMainSceneLoadedWithClientAndServerABsHandler(object o, EventArgs e)
    {
        ZKGameInitialiser.OnMainSceneLoadedWithClientAndServerABs -= OnMainSceneLoadedWithClientAndServerABsHandler;
        _mainSceneLoadedWithClientAndServerABs = true;
        CheckForDataAndAssetsLoadComplete();
    }

    private void OnGameControllerAwakeCoroutineCompletedHandler(object o, EventArgs e)
    {
        GameController.OnAwakeCoroutineCompleted -= OnGameControllerAwakeCoroutineCompletedHandler;
        _gameControllerAwakeCoroutineCompleted = true;
        CheckForDataAndAssetsLoadComplete();
    }

    /// <summary>
    /// Hash mismatches are reported silently. Any outcome other than SUCCESS counts as failure,
    /// which leaves the file's flag unset so a later retry requests it again.
    /// </summary>
    public static bool ProcessServerFileLoadResult(WWWCacheLoader.FileLoadOutcome inOutcome, string inMsg)
    {
        if (inOutcome == WWWCacheLoader.FileLoadOutcome.ERROR_HASH_MISMATCH)
        {
            HandleError(inMsg, true);
        }
        bool _success = inOutcome == WWWCacheLoader.FileLoadOutcome.SUCCESS;
        return _success;
    }

    //- DATA LOADING -----------------------------------------------------------//

    private void PondDataLoadCompleteHandler(string inFilename, byte[] inBytes, WWWCacheLoader.FileLoadOutcome inOutcome, string inMsg)
    {
        // Guards against duplicate callbacks once the file has been taken.
        if (_completedPondData)
        {
            return;
        }

        if (ProcessServerFileLoadResult(inOutcome, inMsg))
        {
            string _text = System.Text.Encoding.UTF8.GetString(inBytes);
            _pondData = JSON.Parse(_text);
            FishNamesClass.Initialize(_pondData);
            _completedPondData = true;
            // Pond particles are enabled only when allowEaster is present and true.
            SnowParticleEmitter.AllowPondParticles = _pondData.ContainsKey("allowEaster") ? (bool)PondData["allowEaster"].AsBool : false;

            if (LoadingScreenEvent != null)
            {
                LoadingScreenEvent(LoadingPhase.DOWNLOADING_PONDDATA_JSON, 1f);
            }

            CheckForDataAndAssetsLoadComplete();

            // The dragon realm limits are applied only when both keys exist.
            if (_pondData.ContainsKey("dragonRealmMinEssence") && _pondData.ContainsKey("dragonRealmMaxEssence"))
            {
                DragonPondClass.SetDragonRealmMinMaxEssenceCounts(_pondData["dragonRealmMinEssence"].AsInt, _pondData["dragonRealmMaxEssence"].AsInt);
            }

            // Sets the ad login-day thresholds and the daily rewarded cap used by the advertising
            // properties.
            DaysBeforeBannerAds = _pondData["daysBeforeBannerAds"].AsInt;
            DaysBeforeInterstitialAds = _pondData["daysBeforeInterstitialAds"].AsInt;
            DaysBeforeRewardedAds = _pondData["daysBeforeRewarded"].AsInt;
            MaxRewardedAdsPerDay = _pondData["maxRewardedAdsPerDay"].AsInt;
        }
    }

    private void GemsDataLoadCompleteHandler(string inFilename, byte[] inBytes, WWWCacheLoader.FileLoadOutcome inOutcome, string inMsg)
    {
        if (_completedGemsData)
        {
            return;
        }

        if (ProcessServerFileLoadResult(inOutcome, inMsg))
        {
            string _text = System.Text.Encoding.UTF8.GetString(inBytes);
            _gemsData = JSON.Parse(_text);
            _completedGemsData = true;

            if (LoadingScreenEvent != null)
            {
                LoadingScreenEvent(LoadingPhase.DOWNLOADING_GEMSDATA_JSON, 1f);
            }
            CheckForDataAndAssetsLoadComplete();
        }
    }

    /// <summary>
    /// Returns the pearls array from ItemData. The completion check feeds each entry to the IAP
    /// store.
    /// </summary>
    public JSONNode GetItemDataPearls()
    {
        JSONArray _pearls = ItemData["pearls"].AsArray;
        return _pearls;
    }

    public JSONNode GetItemDataEssences()
    {
        JSONNode _essence = ItemData["essence"];
        return _essence;
    }

    private void ItemDataLoadCompleteHandler(string inFilename, byte[] inBytes, WWWCacheLoader.FileLoadOutcome inOutcome, string inMsg)
    {
        if (_completedItemData)
        {
            return;
        }

        if (ProcessServerFileLoadResult(inOutcome, inMsg))
        {
            string _text = System.Text.Encoding.UTF8.GetString(inBytes);
            _itemData = JSON.Parse(_text);

            // basic slots price data
            JSONArray _items = _itemData["items"].AsArray;
            // Scans from the end and stops at the first SLT item it finds, so the last SLT entry
            // in the array wins.
            for (int i = _items.Count - 1; i >= 0; i--)
            {
                JSONNode _item = _items[i];

                if (_item["id"].Value == "SLT")
                {
                    _slotPriceList = _item["price"].Value.Split(',');
                    break;
                }
            }


            // The dictionary is reused across loads and emptied first.
            if (_itemDataDecorations != null)
            {
                _itemDataDecorations.Clear();
            }

            if (_itemDataDecorations == null)
            {
                _itemDataDecorations = new Dictionary<int, JSONNode>();
            }

            // Add zen pond decorations to the item data.
            JSONArray _decorations_data = _itemData["decorations"].AsArray;

            // The index comes from the node that
            // ZenPondDecorationManagerClass.CheckForAdditionalArray returns, but the value stored
            // is the raw decoration entry. A repeated index keeps its first entry.
            for (int i = 0, _length = _decorations_data.Count; i < _length; ++i)
            {
                JSONNode _node = ZenPondDecorationManagerClass.CheckForAdditionalArray(_decorations_data[i]);
                int _index = _node["index"].AsInt;
                if (!_itemDataDecorations.ContainsKey(_index))
                {
                    _itemDataDecorations.Add(_index, _decorations_data[i]);
                }
            }


            if (LoadingScreenEvent != null)
            {
                LoadingScreenEvent(LoadingPhase.DOWNLOADING_ITEMDATA_JSON, 1f);
            }

            // The flag is set after the loading event and just before the completion check.
            _completedItemData = true;
            CheckForDataAndAssetsLoadComplete();
        }
    }

    private void GameServicesDataLoadCompleteHandler(string inFilename, byte[] inBytes, WWWCacheLoader.FileLoadOutcome inOutcome, string inMsg)
    {
        if (_completedGameServicesData)
        {
            return;
        }

        if (ProcessServerFileLoadResult(inOutcome, inMsg))
        {
            string _text = System.Text.Encoding.UTF8.GetString(inBytes);
            _gameServicesData = JSON.Parse(_text);
            _completedGameServicesData = true;

            // If game services are already signed in when this file arrives, the sync runs now.
            // Otherwise TrySyncGameServicesAndReportIdToServer does it when the service connects.
            if (GameServicesClass.Initialised && GameServicesClass.Authenticated)
            {
                SyncAchievementsAndLeaderboards();
            }

            if (LoadingScreenEvent != null)
            {
                LoadingScreenEvent(LoadingPhase.DOWNLOADING_GAMESERVICESDATA_JSON, 1f);
            }

            CheckForDataAndAssetsLoadComplete();
        }
    }

    /// <summary>
    /// Excludes localisation, which the completion check tests on its own.
    /// </summary>
    private bool AllNonLocServerDataLoaded
    {
        get
        {
            return _completedPondData &&
                   _completedGemsData &&
                   _completedItemData &&
                   _completedGameServicesData &&
                   _completedLoadGameStartData;
        }
    }

    /// <summary>
    /// Called by every loader and readiness handler. Only a call made when every condition holds
    /// goes on. If the loading screen is not yet ready to close, the call does nothing and a later
    /// call has to get through.
    /// </summary>
    public void CheckForDataAndAssetsLoadComplete()
    {
        if (AllNonLocServerDataLoaded && Loc.Loaded && _gameControllerAwakeCoroutineCompleted && _mainSceneLoadedWithClientAndServerABs)
        {
            if (ScreenLoadingClass.Obj == null || ScreenLoadingClass.Obj.ReadyToCloseLoadingScene)
            {
                // The step must be 5. Any other step is reported as a silent error together with
                // the stack trace.
                if (_currentCStep == 5)
                {
                    if (GameData.HasPendingData)
                    {
                        try
                        {
                            // A failure while applying the pending start data is reported silently
                            // and stops here, leaving the step at 5.
                            GameData.LoadPendingData();
                        }
                        catch (Exception e)
                        {
                            GameClass.HandleError("[catch GameClass::LoadPendingData] Error " + e.GetType() + ", stacktrace:" + e.StackTrace + ", " + e.Message, true);
                            return;
                        }
                    }
                    else
                    {
                        GameClass.HandleError("Calling GameClass::CheckForDataAndAssetsLoadComplete when HasPendingData is false", true);
                        return;
                    }

                    // cancel the alert
                    if (_loadingScreenDataLoadAlert != null)
                    {
                        _loadingScreenDataLoadAlert.Destroy();
                        _loadingScreenDataLoadAlert = null;
                    }

                    if (SnowParticleEmitter.AllowPondParticles)
                    {
                        SnowParticleEmitter.Init();
                    }

                    // The IAP store starts only once. It gets each pearl entry, then the essence
                    // node and the decorations node as whole entries.
                    JSONNode _pearls = GetItemDataPearls();
                    if (_pearls != null)
                    {
                        // we're good to go, let's init the IAP store
                        if (!IAP.Obj.IsInitialized())
                        {
                            int _pearlCount = _pearls.Count;
                            JSONArray _storeItems = new JSONArray();
                            for (int _currPearl = 0; _currPearl < _pearlCount; _currPearl++)
                            {
                                _storeItems.Add(_pearls[_currPearl]);
                            }

                            _storeItems.Add(ItemData["essence"]);

                            _storeItems.Add(ItemData["decorations"]);

                            IAP.Obj.StartStore(_storeItems);
                        }
                    }

                    // Tick intervals are in milliseconds, with defaults of 30000 and 90000 that
                    // PondData can override. Preference bit 64, the same bit FlagPayingPlayer
                    // reads, selects the high-quality interval.
                    int _highQualityCommunicationsTickInterval = 30000;
                    int _normalQualityCommunicationsTickInterval = 90000;

                    JSONNode _pondData = GameClass.Obj.PondData;

                    if (_pondData != null)
                    {
                        if (_pondData.ContainsKey("highQualityInterval"))
                        {
                            _highQualityCommunicationsTickInterval = _pondData["highQualityInterval"].AsInt;
                        }
                        if (_pondData.ContainsKey("normalQualityInterval"))
                        {
                            _normalQualityCommunicationsTickInterval = _pondData["normalQualityInterval"].AsInt;
                        }

                        // load the genes
                        GeneticsClass.LoadGeneticColorData(_pondData);
                    }

                    int _defaultCommunicationsTickInterval = _normalQualityCommunicationsTickInterval;

                    bool _shouldSetDefaultToHighTickRate = !((GameData.PreferenceFlags & 64) == 0);
                    if (_shouldSetDefaultToHighTickRate)
                    {
                        _defaultCommunicationsTickInterval = _highQualityCommunicationsTickInterval;
                    }

                    CommunicationsStartTicking(_defaultCommunicationsTickInterval);

                    // Removing the handler before adding it keeps a single subscription across
                    // repeated loads. If the player is already signed in, the sync and id report
                    // run immediately.
                    GameServicesClass.ServiceConnectedEvent -= TrySyncGameServicesAndReportIdToServer;
                    GameServicesClass.ServiceConnectedEvent += TrySyncGameServicesAndReportIdToServer;
                    
                    if (GameServicesClass.Authenticated && !string.IsNullOrEmpty(GameServicesClass.Id))
                    {
                        TrySyncGameServicesAndReportIdToServer(null, EventArgs.Empty);
                    }

                    Common.OutputAppendText("cSTEP 6", 0x8000000);
                    // Moving to 6 needs the step at 5, which the check above guarantees.
                    CurrentCStep = 6;
                    PrepareToStartGame();
                }
                else
                {
                    GameClass.HandleError("Calling GameClass::CheckForDataAndAssetsLoadComplete when _currentCStep is: "
                        + _currentCStep + ", stack trace: " + UnityEngine.StackTraceUtility.ExtractStackTrace(), true);
                }
            }
        }
    }

    public bool IsNewUser()
    {
        return _isNewUser;
    }

    //-------------------------------------------------------------------------//

    private void InitialiseSocialPlatform()
    {
        // Facebook is initialised once, and its connect and friend-profile events are subscribed
        // in the same branch, so each handler is attached only once.
        if (!FacebookClass.Obj.Initialised)
        {
            FacebookClass.Obj.Initialise(HandleError);
            FacebookClass.Obj.FacebookConnectedHandler += FacebookConnectedHandler;
            FacebookClass.Obj.FriendProfilesReceived += FacebookGetFriendProfilesHandler;
        }
    }

    /// <summary>
    /// Returns true whatever Connect or Disconnect then does.
    /// </summary>
    public bool LogIntoOutOfFacebook(bool inLogin)
    {
        if (inLogin)
        {
            FacebookClass.Obj.Connect();
        }
        else
        {
            FacebookClass.Obj.Disconnect();
        }
        return true;
    }

    private void TrySyncGameServicesAndReportIdToServer(object sender, EventArgs e)
    {
        // Runs only with both a sign-in and a non-empty game services id.
        if (GameServicesClass.Authenticated && !string.IsNullOrEmpty(GameServicesClass.Id))
        {
            TrySyncAchievementsAndLeaderboard();
            AddGameServicesIdToCurrentSessionAction();
        }
    }

    private static void TrySyncAchievementsAndLeaderboard()
    {
        // Waits for game services data. GameServicesDataLoadCompleteHandler covers the case where
        // sign-in comes first.
        if (GameClass.Obj != null && GameClass.Obj.GameData != null && GameClass.Obj._gameServicesData != null)
        {
            GameClass.Obj.SyncAchievementsAndLeaderboards();
        }
    }

    private void AddGameServicesIdToCurrentSessionAction()
    {
        // Add our game services ID to the log if game data is initialised
        if (_gameData != null && _gameData.SessionQueue != null)
        {
            if (PondClass.Obj != null && PondClass.Obj.InfoPanelController != null)
            {
                PondClass.Obj.InfoPanelController.RemoveUniqueInfoPanel(typeof(InfoPanelAccountLoginClass));
            }
            // Only a changed id is recorded, as a SET_GPG_ID action in the current session, which
            // the next tick sends.
            if (_gameData.ServerGameServicesUid != GameServicesClass.Id)
            {
                _gameData.ServerGameServicesUid = GameServicesClass.Id;
                string _gameServicesSessionData = "SET_GPG_ID|";
                _gameData.CurrentSession.AddAction(_gameServicesSessionData + GameServicesClass.Id);
            }
        }
    }

    public void SyncAchievementsAndLeaderboards()
    {
        if (GameClass.Obj != null && GameClass.Obj.GameData != null)
        {
            GameClass.Obj.GameData.SynchroniseAchievementsToSocialPlatform();
            GameClass.Obj.GameData.SynchroniseLeaderboardsToSocialPlatform();
        }
    }

    private void FacebookConnectedHandler(object sender, EventArgs e)
    {
        // In release mode, exceptions from the handler are caught and reported. Otherwise they
        // propagate.
        if (!DeviceDetailsClass.Obj.InReleaseMode)
        {
            FacebookConnectedHandler_call();
        }
        else
        {
            try
            {
                FacebookConnectedHandler_call();
            }
            catch (System.Exception ex)
            {
                GameClass.HandleError("[catch SocialPlatformConnectedHandler] Error " + ex.GetType() + ", " + ex.Message + ", " + ex.StackTrace);
            }
        }
    }

    private void FacebookConnectedHandler_call()
    {
        Common.OutputAppendText("SocialPlatformConnectedHandler() Facebook", 64u);

        if (FacebookClass.Obj.Connected)
        {
            // Add our Facebook ID to the log if game data is initialised
            if (_gameData != null && _gameData.SessionQueue != null)
            {
                if (PondClass.Obj != null && PondClass.Obj.InfoPanelController != null)
                {
                    PondClass.Obj.InfoPanelController.RemoveUniqueInfoPanel(typeof(InfoPanelAccountLoginClass));
                }

                // A changed Facebook id is logged as a session action, and an immediate tick sends
                // it without waiting for the interval.
                if (_gameData.ServerFacebookUid != FacebookClass.Obj.SocialPlatformUid)
                {
                    _gameData.ServerFacebookUid = FacebookClass.Obj.SocialPlatformUid;
                    _gameData.CurrentSession.AddAction("SET_FACEBOOK_ID|" + FacebookClass.Obj.SocialPlatformUid);

                    // flush to get Facebook UID reached to the server sooner
                    CommunicationsTickHandler();
                }

            }

            if (_gameData.PlayerProfile != null)
            {
                _gameData.PlayerProfile.PictureUrl = FacebookClass.Obj.MyPictureURL;
            }

            FacebookClass.Obj.GetFriendProfiles();
        }
    }

    private void FacebookGetFriendProfilesHandler(object sender, EventArgs e)
    {
        _gameData.UpdateFriendsFromSocialData();
        Common.OutputAppendText("SocialPlatformGetFriendProfilesHandler(): You have " + FacebookClass.Obj.FriendsPlatformUids.Count + " friends", 64u);
    }

    private void UpdateServerFriendsData_CompleteHandler(object o, ServerResponseEventArgs e)
    {
        URLVariables _data = e.data;
        string _result;
        _data.tryGetSingleValue("result", out _result);
        // A friends_uid of no_match_found marks the Facebook friend as not a player. Otherwise the
        // uid and Facebook id are saved together. Replies missing either value are ignored.
        if (_result == "ok")
        {
            string _friends_uid = null;
            _data.tryGetSingleValue("friends_uid", out _friends_uid);

            string _friends_fbid = null;
            _data.tryGetSingleValue("friends_fbid", out _friends_fbid);

            if (_friends_fbid != null && _friends_uid != null)
            {
                if (_friends_uid == "no_match_found")
                {
                    GameData.DispatchFriendNotPlayerEvent(_friends_fbid);
                }
                else
                {
                    GameData.SaveFriendData(_friends_uid, _friends_fbid);
                }
            }
        }
    }

    /// <summary>
    /// Replaces any waiting alert with one that times out after 8 seconds. The reply starts the
    /// restore flow.
    /// </summary>
    public void GetGamesFromLoggedInSocialIDs()
    {
        GetGamesMatchingSocialIDsQueuedMessage = _serverPhp.GetGamesMatchingSocialIDs();
        GetGamesMatchingSocialIDsQueuedMessage.ServerResponseForQueuedMessage += GetGamesMatchingSocialIDs_CompleteHandler;
        AlertManager.HideWaitingForServerAlert();
        AlertManager.ShowWaitingForServerAlert(null, GetGamesMatchingSocialIDs_TimeoutHandler, 8);
    }

    /// <summary>
    /// On timeout the reply handler is detached and a no-connection alert is shown.
    /// </summary>
    private void GetGamesMatchingSocialIDs_TimeoutHandler()
    {
        GetGamesMatchingSocialIDsQueuedMessage.ServerResponseForQueuedMessage -= GetGamesMatchingSocialIDs_CompleteHandler;
        AlertManager.ShowAlertOk(Loc.T("There is no connection to the Server at the moment. Please try again when you have a connection.",
            "IDS_SUPPORT_NO_CONNECTION_MESSAGE"));
    }

    private void GetGamesMatchingSocialIDs_CompleteHandler(object o, ServerResponseEventArgs e)
    {
        URLVariables _data = e.data;
        string _result;
        _data.tryGetSingleValue("result", out _result);

        if (_result == "ok")
        {
            string _listString = string.Empty;
            _data.tryGetSingleValue("list", out _listString);
            SetGameListAndShowRestoreGamePopup(_listString);
        }
    }

    /// <summary>
    /// The list is stored first. If a waiting alert is still showing, it is hidden and the restore
    /// popup opens directly. Otherwise, including the SOCIAL_ID_UPDATE path, a yes or no prompt is
    /// tried.
    /// </summary>
    private void SetGameListAndShowRestoreGamePopup(string inGameListString)
    {
        PopupRestoreGameClass.UpdateDataList(inGameListString);

        if (AlertManager.IsWaitingForServer)
        {
            AlertManager.HideWaitingForServerAlert();
            ShowRestoreGamePopup();
        }
        else
        {
            TryShowRestoreAlert();
        }
    }

    private void ShowRestoreGamePopup()
    {
        PopupRestoreGameClass _popup = GameController.Obj.GetPopup<PopupRestoreGameClass>();
        _popup.Show();
    }

    /// <summary>
    /// Does nothing without restore data. While the account login popup is open, it retries when
    /// that popup fades out, and the handler is removed before it is added so it is never attached
    /// twice. The prompt is skipped if the restore popup is already open, and the pond is paused
    /// while the prompt shows.
    /// </summary>
    private void TryShowRestoreAlert()
    {
        if (PopupRestoreGameClass.HasData())
        {
            PopupAccountLoginClass.OnFadeOutCompleteHandler -= TryShowRestoreAlert;
            PopupAccountLoginClass _popupAccountLogin = GameController.Obj.GetPopup<PopupAccountLoginClass>();
            if (_popupAccountLogin.isActiveAndEnabled)
            {
                PopupAccountLoginClass.OnFadeOutCompleteHandler += TryShowRestoreAlert;
            }
            else if (!GameController.Obj.GetPopup<PopupRestoreGameClass>().isActiveAndEnabled)
            {
                if (PondClass.Obj.isActiveAndEnabled && !PondClass.Paused)
                {
                    PondClass.Paused = true;
                }
                AlertManager.ShowAlertYesNo(Loc.T("Would you like to restore your game?", "IDS_ASK_GAME_RESTORE"), Loc.T("Game Found", "IDS_ALERT_GAME_FOUND"),
                    AlertClass.Type.ALERT_INFO, ShowRestoreGamePopup, UnPausePondIfActive);
            }
        }
    }

    /// <summary>
    /// Answering No unpauses the pond only when no popups remain and the pond is active.
    /// </summary>
    private void UnPausePondIfActive()
    {
        if (GameController.Obj.screenNavigator.NumActivePopups == 0 && PondClass.Obj.isActiveAndEnabled)
        {
            PondClass.Paused = false;
        }
    }

    /// <summary>
    /// Converts milliseconds to seconds, so 30000 gives a 30-second interval, and restarts the
    /// interval from now.
    /// </summary>
    public void CommunicationsStartTicking(int millisecondsBetweenTicks)
    {
        _communicationsTickInterval = (float)millisecondsBetweenTicks / 1000f;
        _communicationsTickLast = Time.time;
        _communicationsTickEnabled = true;
    }

    /// <summary>
    /// Ends recording: the current fish's session is stopped, or without a fish the latest session
    /// is closed.
    /// </summary>
    public void CommunicationsPauseTicking()
    {
        if (_communicationsTickEnabled)
        {
            _communicationsTickEnabled = false;
            if (_gameData.CurrentPondFish != null)
            {
                _gameData.CurrentPondFish.StopSession();
            }
            else
            {
                _gameData.CloseLatestSession();
            }
        }
    }

    /// <summary>
    /// A new fish session starts only when both a fish and the pond exist. The flag is set either
    /// way.
    /// </summary>
    public void CommunicationsResumeTicking()
    {
        if (!_communicationsTickEnabled)
        {
            if (_gameData.CurrentPondFish != null && PondClass.Obj != null)
            {
                _gameData.CurrentPondFish.StartNewSession();
            }
            _communicationsTickEnabled = true;
        }
    }

    /// <summary>
    /// Rate-limited to once per 10 seconds. Besides ticking, it makes the server interface flush
    /// its next message.
    /// </summary>
    public void CommunicationsTickCheck()
    {
        float _currentTime = Time.time;
        float _differenceInSeconds = DATA_LOAD_TIMEOUT_SECONDS;
        if (_currentTime >= _lastExitOrPauseTriggered + _differenceInSeconds)
        {
            _lastExitOrPauseTriggered = _currentTime;
            CommunicationsTickHandler();
            _serverPhp.ForceFlushNextMessage();
        }
    }

    /// <summary>
    /// Returns the queued message for this flush, or null when nothing was sent.
    /// </summary>
    public QueuedServerMessageClass CommunicationsTickHandler()
    {
        QueuedServerMessageClass _flushQueuedMessageClass = null;
        // A pond with no fish has nothing to report yet. The tick time is left alone, and
        // FrameUpdate's catch-up loop allows for that.
        if (PondClass.Obj != null && PondClass.Obj.Fish == null)
        {
            return null;
        }

        // The pause and resume pair ends the running session before the queue is read, and starts
        // a new one after it.
        _communicationsTickLast = Time.time;
        CommunicationsPauseTicking();

        if (_gameData.SessionQueue != null && _gameData.SessionQueue.Count > 0)
        {
            List<PondSessionClass> _sessions = _gameData.SessionQueue;
            ServerInterfaceClass.DeliveryType _overrideSessionDeliveryType = ServerInterfaceClass.DeliveryType.Normal;
            foreach (PondSessionClass session in _sessions)
            {
                // Sessions must have non-decreasing clientStart values, also across packets, and
                // none may end before it starts. A violation is reported and the method returns at
                // once. That skips the resume at the end, so ticking stays paused.
                if (session.clientStart < _lastClientStart
                    || session.EndTimeInMilliseconds < session.StartTimeInMilliseconds
                    )
                {
                    HandleError("[CommunicationsTickHandler] Session time error." +
                        "session.clientStart: " + session.clientStart + ", _lastClientStart: " + _lastClientStart + ", " +
                        "session.StartTimeInMilliseconds: " + session.StartTimeInMilliseconds + ", _lastSessionEnd: " + session.LastSessionEnd + ", " +
                        "session.EndTimeInMilliseconds: " + session.EndTimeInMilliseconds + ", session.StartTimeInMilliseconds: " + session.StartTimeInMilliseconds
                        );
                    return null;
                }

                _lastClientStart = session.clientStart;

                // A single guaranteed session makes the whole packet guaranteed.
                if (_overrideSessionDeliveryType != ServerInterfaceClass.DeliveryType.Guaranteed && session.deliveryType == ServerInterfaceClass.DeliveryType.Guaranteed)
                {
                    _overrideSessionDeliveryType = ServerInterfaceClass.DeliveryType.Guaranteed;
                }
            }

            string sessionPacket = PondSessionClass.toJSON(_sessions);

            // Sent sessions move to SentSessionQueue and stay there until the server acknowledges
            // their ids.
            _gameData.SentSessionQueue.AddRange(_sessions);
            _gameData.SessionQueue.Clear();

            bool _actionsCountExceedsMax = false;

            if (ServerPhp.ServerVersion != GameClass.eVersionLive)
            {
                Common.OutputAppendText("\n CommunicationsTick(): calling Php.CommunicationsTick().\n " + sessionPacket, 0x400000);
            }

            _flushQueuedMessageClass = _serverPhp.CommunicationsTick(sessionPacket, _overrideSessionDeliveryType, _actionsCountExceedsMax);
            _flushQueuedMessageClass.ServerResponseForQueuedMessage += CommunicationsTick_CompleteHandler;
        }

        CommunicationsResumeTicking();
        return _flushQueuedMessageClass;
    }

    private void CommunicationsTick_CompleteHandler(object o, ServerResponseEventArgs e)
    {
        URLVariables _data = e.data;
        int ev = -1;

        // Only an ok reply is processed. Each optional key below is handled on its own, in this
        // order.
        if (_data.getSingleValue("result", false) == "ok")
        {
            // remove acknowledged sessions from queue
            string _acknowledgedSessionsList = null;
            // sessions is a list of ids separated by ~. Each id removes its first match, searching
            // from the end of SentSessionQueue.
            if (_data.tryGetSingleValue("sessions", out _acknowledgedSessionsList))
            {
                string[] _acknowledgedSessions = _acknowledgedSessionsList.Split('~');
                foreach (string _dsid in _acknowledgedSessions)
                {
                    for (int i = _gameData.SentSessionQueue.Count - 1; i >= 0; --i)
                    {
                        PondSessionClass _session = _gameData.SentSessionQueue[i];
                        if (_dsid == _session.SessionId)
                        {
                            if (ServerPhp.ServerVersion != GameClass.eVersionLive)
                            {
                                Common.OutputAppendText("GameClass.as::CommunicationsTick_CompleteHandler: session " + _dsid
                                        + " acknowledged as received by server (session life cycle complete)", 0x400000);
                            }
                            _gameData.SentSessionQueue.RemoveAt(i);
                            break;
                        }
                    }
                }
            }

            // get the server time and adjust client clock if need be
            int? _receivedServerTime = _data.getSingleIntValue("t", true);
            // Clock correction: when drift exceeds 45 seconds, the base moves so ServerTimeNow
            // equals the received time. For example, with a start time of 1000, a base of 5 and
            // real time of 105, ServerTimeNow is 1100. If the server says 1200, the base becomes
            // 1000 + 105 - 1200 = -95 and ServerTimeNow reads 1200.
            if (_receivedServerTime != null)
            {
                if (Mathf.Abs(ServerTimeNow - _receivedServerTime.Value) > 45)
                {
                    // the device clock can drift away from the server time,
                    // so reset the clock base point to keep accurate time in future
                    float previousUnityRealTimeAtStartup = _unityRealTimeAtStartup;
                    _unityRealTimeAtStartup = _serverTimeAtGameStart + Time.realtimeSinceStartup - _receivedServerTime.Value;
                }
            }

            string _latestSocialIdUpdate = _data.getSingleValue("SOCIAL_ID_UPDATE", true);
            if (_latestSocialIdUpdate != null && _latestSocialIdUpdate != string.Empty)
            {
                SetGameListAndShowRestoreGamePopup(_latestSocialIdUpdate);
            }

            string _flags = _data.getSingleValue("flags", true);
            int _flagsIntValue;
            // Bit 4 of the server's flags turns on the new-support-messages preference.
            if (_flags != null && int.TryParse(_flags, out _flagsIntValue) && ((_flagsIntValue & 4) != 0))
            {
                Obj.FlagNewSupportMessages = true;
            }

            string _inboxData = _data.getSingleValue("inboxData", true);
            if (_inboxData != null)
            {
                ProcessInboxData(_inboxData);
            }

            string _partnerData = _data.getSingleValue("partner", true);
            if (_partnerData != null)
            {
                // partner is type|parentFid. Any partner not taken is spurned. EggSlotsFull also
                // tells the pond. PossibleMissingSpurn counts as taken only when the pond fish has
                // that fid and already has a partner. Other types go to the pond when the fish
                // matches and has not crafted its portal at the ascension level.
                string[] _partnerDataPieces = _partnerData.Split('|');
                bool _partnerAdded = false;
                if (_partnerDataPieces != null && _partnerDataPieces.Length >= 2)
                {
                    string _partnerType = _partnerDataPieces[0];
                    int _parentFid = int.Parse(_partnerDataPieces[1]);
                    if (_partnerType == "EggSlotsFull")
                    {
                        if (IsPondCreated)
                        {
                            _screenPond.DoNotAddPartnerFishBecauseEggSlotsAreFull();
                        }
                    }
                    else if (_partnerType == "PossibleMissingSpurn")
                    {
                        // if we're waiting for a partner, check if this is the right one, otherwise don't bother, it won't get used anyway.
                        if (IsPondCreated && Obj._screenPond.Fish && Obj._screenPond.Fish.Genetics.Fid == _parentFid &&
                            Obj._screenPond.PartnerFish != null)
                        {
                            _partnerAdded = true;
                        }
                        else
                        {
                            _partnerAdded = false;
                        }
                    }
                    else
                    {
                        // See if we can add this. Conditions are:
                        //    If current fish has no portal, add any partner
                        //    If current fish has portal, check partner fid and add if match

                        if (IsPondCreated && _screenPond.Fish != null)
                        {
                            GeneticsClass _currentGenetics = _screenPond.Fish.Genetics;
                            if (_currentGenetics.Gems.PortalCrafted && _currentGenetics.Gems.PortalLevel == PondClass.Obj.NumPortalsToAscend)
                            {
                                _partnerAdded = false;
                            }
                            else if (_currentGenetics.Fid == _parentFid)
                            {
                                _partnerAdded = _screenPond.TryAddPartnerFish(_partnerType, _parentFid);
                            }
                        }
                    }

                    if (!_partnerAdded)
                    {
                        // send a spurn for the unusable partner so the server will handle fallback treasure
                        SpurnPartnerFor(_parentFid);
                    }
                }
            }

            // Exactly one MATE value is accepted. More than one, or an empty list, throws.
            List<string> _mateAction = _data.getValues("MATE", false);
            if (_mateAction != null)
            {
                if (_mateAction.Count == 1)
                {
                    // this should succeed since we already sent this servers eggs to the client, but let's protect against a crash anyway
                    ProcessMateAction(_mateAction[0], _screenPond);
                }
                else if (_mateAction.Count > 1)
                {
                    throw new Exception("GameClass::CommunicationsTick_CompleteHandler(): Error: We got more than one MATE action in the same tick.");
                }
                else
                {
                    throw new Exception("GameClass::CommunicationsTick_CompleteHandler(): empty object returned for MATE Action");
                }
            }

            List<string> _hatchData = _data.getValues("EGG", false);
            // EGG must also hold exactly one value, otherwise it throws after logging.
            if (_hatchData != null)
            {
                if (ServerPhp.ServerVersion != eVersionLive)
                {
                    Common.OutputAppendText("\n Game.as::CommunicationsTick_CompleteHandler: Hatch:2:eggHatchActions=" + _hatchData, 0x800000);
                }

                if (_hatchData.Count == 1)
                {
                    if (ServerPhp.ServerVersion != eVersionLive)
                    {
                        Common.OutputAppendText("\n Game.as::CommunicationsTick_CompleteHandler: Hatch:3:calling ProcessEggHatchAction", 0x800000);
                    }
                    ProcessEggHatchAction(_hatchData[0], _screenPond);
                }
                else
                {
                    Common.OutputAppendText("\n Game.as::CommunicationsTick_CompleteHandler(): ERROR unknown Object type returned for EGG Action", 0x10000);
                    throw new Exception("GameClass::CommunicationsTick_CompleteHandler(): unknown Object type returned for EGG Action");
                }
            }

            string _treasure = _data.getSingleValue("treasure", false);
            if (_treasure != null)
            {
                if (ServerPhp.ServerVersion != eVersionLive)
                {
                    Common.OutputAppendText("\n Game.as::CommunicationsTick_CompleteHandler(): Server Offer new/current Treasure: " + _treasure, 0x1000000);
                }
                // A treasure offer is stored only when none is unclaimed and the current fish has
                // not crafted its portal.
                if (TreasureManagerClass.Obj != null && TreasureManagerClass.Obj.UnclaimedTreasure == null)
                {
                    GemProgressDataClass _gems = PondClass.Obj.Fish.Genetics.Gems;
                    if (!_gems.PortalCrafted)
                    {
                        if (ServerPhp.ServerVersion != eVersionLive)
                        {
                            Common.OutputAppendText("\n Game.as::CommunicationsTick_CompleteHandler(): Setting Unclaimed Treasure", 0x1000000);
                        }
                        TreasureManagerClass.Obj.UnclaimedTreasure = _treasure;
                    }
                }
            }

            string _boughtFish = _data.getSingleValue("BOUGHT_FISH", true);
            if (_boughtFish != null)
            {
                // BOUGHT_FISH is location|genetics, and only SLOTS is handled. The waiting alert
                // is hidden whenever the key is present.
                string[] _boughtFishData = _boughtFish.Split('|');
                if (_boughtFishData != null && _boughtFishData.Length == 2)
                {
                    string _location = _boughtFishData[0];
                    GeneticsClass _genetics = GeneticsClass.MakeFromString(_boughtFishData[1]);

                    if (_location == "SLOTS")
                    {
                        int _collectionEventType = AddNewFishToSlots(_genetics);
                        if (_collectionEventType != 0)
                        {
                            DisplayFishCollectionEvent(_collectionEventType, _genetics.SkinPatternIndex, _genetics.ColourSpotIndex, _genetics.ColourBaseIndex);
                            // Types 3 and 4 also open the rewards popup for the completed
                            // collection.
                            if (_collectionEventType == 3 || _collectionEventType == 4)
                            {
                                PopupRewardsClass _popupRewards = GameController.Obj.GetPopup<PopupRewardsClass>();
                                if (_popupRewards != null)
                                {
                                    _popupRewards.CreateAndSetFishCollectionCompleteContext(_genetics);
                                    _popupRewards.Show();
                                }
                            }
                        }
                    }
                }
                AlertManager.HideWaitingForServerAlert();
            }

            string _gemUpdate = _data.getSingleValue("GEMS", true);
            if (_gemUpdate != null)
            {
                // GEMS is fid|gemData. The fish's server gem string is replaced, and the pond
                // reinitialises gems if that fish is the current one.
                string[] _gemUpdateParts = _gemUpdate.Split('|');
                ev = int.Parse(_gemUpdateParts[0]);
                string _gemData = _gemUpdateParts[1];
                GeneticsClass _genetics = _gameData.GetFish(ev);
                if (_genetics != null)
                {
                    _genetics.SVR_gems = _gemData;
                    if (_gameData.CurrentPondFish == _genetics)
                    {
                        PondClass.Obj.GemDataReinitialised();
                    }
                }
            }

            string _claimInboxItemData = _data.getSingleValue("CLAIM_INBOX_ITEM", true);
            if (_claimInboxItemData != null)
            {
                // CLAIM_INBOX_ITEM starts with failed, fish, pearls or essence. fish carries SLOTS
                // and a genetics string, and the currencies carry an amount to add. The waiting
                // alert is hidden afterwards.
                string[] _claimInboxItemDataPieces = _claimInboxItemData.Split('|');
                string _result = _claimInboxItemDataPieces[0];
                if (_result == "failed")
                {
                    AlertManager.ShowAlertOk(Loc.T("There was a problem processing the gift. Please try again later", "IDS_CLAIM_GIFT_FAILED"), null, AlertClass.Type.ALERT_ERROR);
                }
                else if (_result == "fish")
                {
                    if (_claimInboxItemDataPieces[1] != "SLOTS")
                    {
                        GameClass.HandleError("We shouldn't have a gift coming from the inbox if there's no room in the SLOTS!");
                    }
                    else
                    {
                        string _strGenetics = _claimInboxItemDataPieces[2];
                        GeneticsClass _fishFromInbox = new GeneticsClass();
                        _fishFromInbox.InitialiseFromString(_strGenetics);
                        int _collectionEventType = AddNewFishToSlots(_fishFromInbox);
                        if (_collectionEventType != 0)
                        {
                            DisplayFishCollectionEvent(_collectionEventType, _fishFromInbox.SkinPatternIndex, _fishFromInbox.ColourSpotIndex, _fishFromInbox.ColourBaseIndex);
                            if (_collectionEventType == 3 || _collectionEventType == 4)
                            {
                                PopupRewardsClass _popupRewards = GameController.Obj.GetPopup<PopupRewardsClass>();
                                if (_popupRewards != null)
                                {
                                    _popupRewards.CreateAndSetFishCollectionCompleteContext(_fishFromInbox);
                                    _popupRewards.Show();
                                }
                            }
                        }
                    }
                }
                else if (_result == "pearls")
                {
                    _gameData.PremiumCurrency += int.Parse(_claimInboxItemDataPieces[1]);
                }
                else if (_result == "essence")
                {
                    _gameData.EssenceCurrency += int.Parse(_claimInboxItemDataPieces[1]);
                }
                AlertManager.HideWaitingForServerAlert();
            }

            string _achievements = _data.getSingleValue("achievements", true);

            // The achievements value is parsed into flags and added as newly unlocked.
            if (_achievements != null)
            {
                FlagsClass newlyUnlockedAchievementsFlags = new FlagsClass(_achievements);
                _gameData.AddNewlyUnlockedAchievements(newlyUnlockedAchievementsFlags);
            }
        }
    }

    /// <summary>
    /// Returns 0 when the slots reject the fish, which is reported as a non-silent error. Otherwise
    /// it returns the collection event type from RegisterFishInCollection. The slot screen
    /// refreshes only when it is active and not in a transition.
    /// </summary>
    public int AddNewFishToSlots(GeneticsClass inGenetics)
    {
        if (!_gameData.AddFishToSlots(inGenetics))
        {
            HandleError("the server thinks we have room for this fish in SLOTS but we don't!");
            return 0;
        }

        int _collectionEventType = _gameData.RegisterFishInCollection(inGenetics);

        ScreenFishSlotsClass _currentFishSlotScreen = GameController.Obj.screenNavigator.activeScreen as ScreenFishSlotsClass;

        if (_currentFishSlotScreen != null && !GameController.Obj.screenNavigator.IsInTransition)
        {
            _currentFishSlotScreen.RefreshAfterNewFishAdded();
        }
        return _collectionEventType;
    }

    /// <summary>
    /// Types 3 and 4 complete a common or rare collection. A reward named from pattern, Common or
    /// Rare and the index padded by Common.ZeroPad is given, and index * 2, plus 1 if rare, is
    /// recorded once. For example, pattern 5 rare gives 11. Other nonzero types show a collection
    /// info panel when the pond and its panel controller exist.
    /// </summary>
    public void DisplayFishCollectionEvent(int inCollectionEventType, int inPatternIndex, int inColourSpot, int inColourBase)
    {
        if (inCollectionEventType == 3 || inCollectionEventType == 4)
        {
            bool complete_rare = inCollectionEventType == 4;
            _gameData.GiveRewards("pattern" + (complete_rare ? "Rare" : "Common") + Common.ZeroPad(inPatternIndex, 2));
            if (GameClass.Obj.GameData.CollectionsRecentlyCompleted.IndexOf(inPatternIndex * 2 + (complete_rare ? 1 : 0)) < 0)
            {
                GameClass.Obj.GameData.CollectionsRecentlyCompleted.Add(inPatternIndex * 2 + (complete_rare ? 1 : 0));
            }
        }
        else if (PondClass.Obj && PondClass.Obj.InfoPanelController && inCollectionEventType != 0)
        {
            GameObject _infoPanel = PrefabInstantiator.Obj.MakeInfoPanel();
            InfoPanelCollectionAlertClass _script = _infoPanel.AddComponent<InfoPanelCollectionAlertClass>();
            _script.Initialise(inCollectionEventType, inPatternIndex, inColourSpot, inColourBase);
        }
    }

    /// <summary>
    /// Logs analytics the first time fid 0 triggers a spurn, and clears that flag for any fid. It
    /// then queues SPURN|fid on that fish's session, or on the current session when the fish or its
    /// session is missing.
    /// </summary>
    public void SpurnPartnerFor(int inTriggerFid)
    {
        if (inTriggerFid == 0 && PondClass.Obj.Fid0NeverSpurnedOrMated)
        {
            GameClass.Obj.AnalyticsTrackFTUE("fid0_spurn_or_mate", GameClass.Obj.ServerTimeNow - GameClass.Obj.GameData.UserCreatedTime);
        }
        PondClass.Obj.Fid0NeverSpurnedOrMated = false;

        GeneticsClass fish = _gameData.GetFish(inTriggerFid);

        if (fish != null && fish.Session != null)
        {
            fish.Session.AddAction("SPURN|" + inTriggerFid);
        }
        else
        {
            _gameData.CurrentSession.AddAction("SPURN|" + inTriggerFid);
        }
    }

    /// <summary>
    /// Expects eggs|trigger_fid|egg_class|parent_eggs|genetics, with eggs equal to 1; anything else
    /// throws. The egg becomes NewEgg and is spawned in the pond when possible. Otherwise it joins
    /// the egg list while the list holds fewer than 8, and NewEgg and the pond egg are cleared.
    /// </summary>
    private void ProcessMateAction(string mateAction, PondClass PondScreen)
    {
        string[] mateActionPieces = mateAction.Split('|');
        if (mateActionPieces != null && mateActionPieces.Length >= 5)
        {
            int eggs               = int.Parse(mateActionPieces[0]);
            int trigger_fid        = int.Parse(mateActionPieces[1]);
            if (eggs != 1)  // the server sends each egg as a separate 'EGG' action and only ONE 'MATE' action
            {
                throw new System.Exception("GameClass::ProcessMateAction(): Error: We got more than 1 egg in MATE action: " + mateAction);
            }
            int egg_class_int      = int.Parse(mateActionPieces[2]);
            string parent_eggs      = mateActionPieces[3];
            string genetics         = mateActionPieces[4];

            EggDataClass egg = new EggDataClass(egg_class_int, parent_eggs, genetics, ServerTimeNow);
            _gameData.NewEgg = egg;

            //- Show the mated eggs -----------------------------------------//
            bool _newEggsSpawned = false;
            if (PondScreen != null)
            {
                _newEggsSpawned = PondScreen.SpawnEggs(egg);
            }

            //- Add to egg list ---------------------------------------------//
            // if there is no room to show the egg in the pond, add it to the egg data list.
            if (!_newEggsSpawned)
            {
                if (_gameData.EggList.Count < 8)
                {
                    _gameData.AddEggToList(_gameData.NewEgg);
                }
                else
                {
                    GameClass.HandleError("ProcessMateAction() no egg spawn, and egg won't fit in list!!", true);
                }
                _gameData.NewEgg = null;
                PondClass.Obj.Egg = null;
            }
        }
        else
        {
            throw new System.Exception("GameClass::ProcessMateAction(): Error: We have a malformed MATE action: " + mateAction);
        }
    }

    /// <summary>
    /// Expects eggData|fishData. The fish data becomes genetics added to the slots, and its
    /// collection type is stored on the pond egg. The egg hatches only when the pond is active and
    /// the egg is in hatch-to-fish mode.
    /// </summary>
    private void ProcessEggHatchAction(string eggHatchAction, PondClass PondScreen)
    {
        string[] eggHatchActionPieces = eggHatchAction.Split('|');
        Common.OutputAppendText("\n Game.as::ProcessEggHatchAction: Hatch:4:eggHatchActionPieces.length = " + eggHatchActionPieces.Length, 0x800000);
        if (eggHatchActionPieces != null && eggHatchActionPieces.Length >= 2)
        {
            if (eggHatchActionPieces[1] == string.Empty)
            {
                GameClass.HandleError("ProcessEggHatchAction - Error - no fish data");
            }
            else
            {
                // pieces is eggData, fishData
                string genetics               = eggHatchActionPieces[1];
                GeneticsClass newGenetics = GeneticsClass.MakeFromString(genetics);
                if (newGenetics == null)
                {
                    GameClass.HandleError("The server sent us data that resulted in null Genetics! Data=" + eggHatchAction);
                }

                int _collectionEventType = AddNewFishToSlots(newGenetics);
                if (_collectionEventType != 0 && PondClass.Obj.Egg != null)
                {
                    PondClass.Obj.Egg.EggCollectionEventType = _collectionEventType;
                }

                if (PondClass.Obj.gameObject.activeInHierarchy && PondClass.Obj.Egg != null && PondClass.Obj.Egg.Mode == EggClass.EggMode.HATCH_TO_FISH)
                {
                    PondClass.Obj.Egg.Hatch(newGenetics);  // <- This will remove the open egg from the pond after it's finished animating.
                }
            }
        }
    }

    /// <summary>
    /// Rebuilds the inbox from the string and flags a new gift when it grew. Only items beyond the
    /// old length are scanned, and the first from a non-empty sender other than NORRATRA shows one
    /// gift panel. The inbox screen refreshes on any change in length, whether it grew or shrank.
    /// </summary>
    public void ProcessInboxData(string inInboxData)
    {
        InboxClass _inbox = _gameData.Inbox;
        int _oldInboxLength = _inbox.length;
        _inbox.FromString(inInboxData);
        _gameData.NewGift = _inbox.length > _oldInboxLength;

        // if there's a new item in the inbox that's not a system message then open the inbox
        for (int i = _oldInboxLength; i < _inbox.length; ++i)
        {
            InboxItemClass _item = _inbox.ItemAt(i);
            if (_item.SenderUid != string.Empty && _item.SenderUid != "NORRATRA")
            {
                PondClass.Obj.InfoPanelController.InitialiseUniqueInfoPanel(typeof(InfoPanelNewGiftClass), 3f);
                break;
            }
        }

        // update the inbox screen if it's active.
        if (_oldInboxLength != _inbox.length)
        {
            ScreenInboxClass screenInbox = GameController.Obj.screenNavigator.activeScreen as ScreenInboxClass;
            if (screenInbox != null)
            {
                screenInbox.UpdateInboxScreen();
            }
        }
    }

    //- DEBUG OUTPUT ------------------------------------------------------------//
    public static void TraceClick(string inInput)
    {
    }

    public static string GetInputTrace()
    {
        return string.Empty;
    }

    //------//

    public ServerInterfaceClass ServerPhp
    {
        get
        {
            return _serverPhp;
        }
    }

    public bool UsingLiveServer
    {
        get
        {
            return ServerPhp.ServerVersion == eVersionLive;
        }
    }

    public bool ServerIsOffline
    {
        get
        {
            // Reports offline until the server interface exists.
            return ServerPhp != null ? ServerPhp.ServerIsOffline : true;
        }
    }

    /// <summary>
    /// Preference bits: 1 sound, 2 music, 4 new support messages, 8 app rated, 64 paying player.
    /// Each setter goes through GameDataClass.SetFlag.
    /// </summary>
    public bool FlagSound
    {
        get { return (_gameData.PreferenceFlags & 1) != 0; }
        set { _gameData.SetFlag(value, 1); }
    }
    public bool FlagMusic
    {
        get { return (_gameData.PreferenceFlags & 2) != 0; }
        set { _gameData.SetFlag(value, 2); }
    }
    public bool FlagAppRated
    {
        get { return (_gameData.PreferenceFlags & 8) != 0; }
        set { _gameData.SetFlag(value, 8); }
    }
    public bool FlagNewSupportMessages
    {
        get { return (_gameData.PreferenceFlags & 4) != 0; }
        set { _gameData.SetFlag(value, 4); }
    }
    public bool FlagPayingPlayer
    {
        get { return (_gameData.PreferenceFlags & 64) != 0; }
        set { _gameData.SetFlag(value, 64); }
    }

    public GameDataClass GameData
    {
        get { return _gameData; }
    }

    public JSONNode PondData
    {
        get { return _pondData; }
    }

    public JSONNode GemsData
    {
        get { return _gemsData; }
    }

    public JSONNode ItemData
    {
        get { return _itemData; }
    }

    public Dictionary<int, JSONNode> ZenPondDecorationData
    {
        get { return _itemDataDecorations; }
    }

    public JSONNode GameServicesData
    {
        get { return _gameServicesData; }
    }

    public int NumEssencesToUnlockMyPond
    {
        // Falls back to Int32.MaxValue when the key is missing, so the essence comparison can
        // never pass.
        get { int count = System.Int32.MaxValue; if (Obj.PondData.ContainsKey("myPondUnlockEssence")) { count = Obj.PondData["myPondUnlockEssence"].AsInt; } return count; }
    }

    public int FirstFreeDecoTid
    {
        get
        {
            // Stays -1 when ItemData lacks the key.
            int ft = -1;
            if (ItemData.ContainsKey("FirstFreeDecorationId"))
            {
                ft = ItemData["FirstFreeDecorationId"].AsInt;
            }
            return ft;
        }
    }

    bool OwnsFirstFreeDeco
    {
        get
        {
            return (Obj.GameData.DecorationsOwned != null && Obj.GameData.DecorationsOwned.ContainsKey(FirstFreeDecoTid));
        }
    }

    public bool IsZenPondAccessible
    {
        // The pond is accessible once the free decoration is owned or essence reaches the unlock
        // amount. Ready to unlock is the essence case while the decoration is still not owned.
        get { return OwnsFirstFreeDeco || Obj.GameData.EssenceCurrency >= Obj.NumEssencesToUnlockMyPond; }
    }

    public bool IsZenPondReadyToUnlock
    {
        get { return !OwnsFirstFreeDeco && Obj.GameData.EssenceCurrency >= Obj.NumEssencesToUnlockMyPond; }
    }

    public string[] SlotPriceList
    {
        get { return _slotPriceList; }
    }

    public void RegisterFeedsIveSent(string inPostId, string inShowFeedStoryId)
    {
        // this shouldn't actually fire if the server is not available, but
        // just in case, we don't want errors here.
        _serverPhp.RegisterFeedsIveSent(inPostId, inShowFeedStoryId);
    }

    public string RootURL
    {
        get { return ServerInterfaceClass.RootURL; }
    }

    /// <summary>
    /// Marks _gameRefreshed for later error messages. Except at client location 5, it shows a timed
    /// waiting alert, forces the step to 5, clears the start-data flag and requests start data. The
    /// completion check then reloads the game when that data arrives.
    /// </summary>
    public void RequestGameRefresh()
    {
        // do not expect to be able to get the game start data back if the device is not
        // connected to the internet.

        _gameRefreshed = true;
        if (DeviceDetailsClass.Obj.ClientLocation != 5u)
        {
            AlertManager.ShowWaitingForServerAlert(Loc.T("Getting the latest data...", "IDS_WFS_GET_GAME_START_DATA"), null, DATA_LOAD_TIMEOUT_SECONDS);
            // CurrentCStep == 5 means the game will load soon, send the game start request
            // otherwise we'll wait for the game to load then send the request.
            _currentCStep = 5;

            // reset these flags in case we were in the middle of loading the game
            _completedLoadGameStartData = false;
            GetGameStartData();
        }
    }

    public bool InternetReachable
    {
        get { return _internetReachable; }
    }

    public bool Permissions
    {
        get { return _permissions; }
        // Setting also pushes the value to the server.
        set
        {
            _permissions = value;
            _serverPhp.UpdateUserPermissions(value);
        }
    }

    //- HANDLE ERROR ---------------------------------------------------------//

    private static int _liveReportErrorCount = 0;

    /// <summary>
    /// Shared reset for errors, restores and server resets. It pauses the pond, ends the session,
    /// clears all game data and drops queued server messages. Callers then request fresh start
    /// data.
    /// </summary>
    public static void PrepareForGameReset()
    {
        if (PondClass.Obj != null)
        {
            PondClass.Paused = true;
        }

        Obj.CommunicationsPauseTicking();
        Obj._gameData.ClearAllData(false);
        Obj.ServerPhp.ResetServerMessageQueue();
    }

    public static void ServerResettingClient()
    {
        PrepareForGameReset();

        string _message = "New data is available and your game is being updated. " +
            "Press 'OK' to continue.";

        // The OK button calls RequestGameRefresh.
        AlertManager.ShowAlertOk(Loc.T(_message, "IDS_SERVER_RESET_BODY"), null, AlertClass.Type.ALERT_INFO, Obj.RequestGameRefresh);
    }

    private static bool _gameRefreshed = false;
    /// <summary>
    /// Appends whether a refresh has happened, and returns early without Obj. Up to 10 reports per
    /// game start are sent, with the stack trace cut to 1000 characters. A non-silent error also
    /// resets the game behind an alert whose OK requests a refresh. Every call past the Obj check
    /// is logged to Firebase.
    /// </summary>
    public static void HandleError(string inMessage, bool inSilent = false)
    {
        inMessage += ". Game Refreshed? " + _gameRefreshed;

        bool _objIsNull = Obj == null;

        // Obj null objects mean loading a main scene direct or some loading error, in which
        // case error reporting isn't reliable.
        if (_objIsNull)
        {
            return;
        }

        if (Obj._serverPhp != null && _liveReportErrorCount < LIVE_MAX_ERROR_COUNT)
        {
            _liveReportErrorCount++;

            string _stackTrace = UnityEngine.StackTraceUtility.ExtractStackTrace();
            const int maxServerStackTraceLength = 1000;
            if (_stackTrace.Length > maxServerStackTraceLength)
            {
                _stackTrace = _stackTrace.Substring(0, maxServerStackTraceLength);
            }
            Obj._serverPhp.ReportErrorRequest(Obj.GameData.PlayerProfile.Name, inMessage + _stackTrace, string.Empty, inSilent);
        }

        if (!inSilent)
        {
            Common.OutputAppendText("\n " + inMessage, 0x10000);

            PrepareForGameReset();

            string _devMessage =
                "We've encountered an error. We're going to fix it as soon as possible, but in the meantime, tap 'ok' to refresh your game and take you back to the last " + "saved state.";
            AlertManager.ShowAlertOk(Loc.T(_devMessage, "IDS_CRASH_BODY"), null, AlertClass.Type.ALERT_ERROR, Obj.RequestGameRefresh);
        }

        FirebaseAnalyticsClass.LogException(inMessage, inSilent);
    }

    public int ServerTimeAtGameStart
    {
        get
        {
            return _serverTimeAtGameStart;
        }
    }

    public float ElapsedTimeInSecondsSinceGameStart
    {
        get
        {
            // Seconds since the clock base, which may have been rebased, not since launch.
            return Time.realtimeSinceStartup - _unityRealTimeAtStartup;
        }
    }

    public int ServerTimeNow
    {
        get
        {
            // Server time in Unix seconds: the start time plus elapsed seconds rounded to the
            // nearest whole second. For example, 1000 + round(99.6) = 1100.
            return _serverTimeAtGameStart + Mathf.RoundToInt(ElapsedTimeInSecondsSinceGameStart);
        }
    }

    public bool Deactivated
    {
        get
        {
            return _deactivated;
        }
        set
        {
            // Repeated values are ignored, so the stage handlers run once per change.
            if (_deactivated == value)
            {
                return;
            }

            _deactivated = value;

            if (value)
            {
                OnStageDeactivated();
            }
            else
            {
                OnStageActivated();
            }
        }
    }

    public int GetGameStartTime()
    {
        return _gameStartTime;
    }

    public bool IsPondCreated
    {
        get
        {
            // Reads the singleton's pond reference, which StartGame sets.
            return Obj._screenPond != null;
        }
    }

    public void AnalyticsTrackFTUE(string inAction, float inValue = 0)
    {
        // Prefixes ftue_ to the action name before logging it to Firebase.
        FirebaseAnalyticsClass.LogCustomFTUE("ftue_" + inAction, inValue);
    }

    //------------------------------------------------------------------------//

    public static string BuildInfo
    {
        get
        {
            // _bundleId stays empty, so it adds nothing to the string.
            string _bundleId = string.Empty;

            return "v: " + GameController.Version + ", " + DeviceDetailsClass.Obj.ContentScaleFactorAsString + _bundleId + ", u: " + GameClass.Obj.GameData.PlayerProfile.Uid + " ";
        }
    }

    /// <summary>
    /// Android only. It copies BuildInfo to the clipboard as plain text by calling the clipboard
    /// service on the activity's UI thread.
    /// </summary>
    public static void OnBuildInfoLabelTriggered()
    {
        // drop the client version etc in the clipboard so it can be passed on with bug reports
        AndroidJavaClass _unityPlayerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject _activityRef = _unityPlayerClass.GetStatic<AndroidJavaObject>("currentActivity");
        _activityRef.Call("runOnUiThread", new AndroidJavaRunnable(() =>
        {
            AndroidJavaObject _clipboardRef = _activityRef.Call<AndroidJavaObject>("getSystemService", "clipboard");
            AndroidJavaClass _clipDataClass = new AndroidJavaClass("android.content.ClipData");
            AndroidJavaObject _clipData = _clipDataClass.CallStatic<AndroidJavaObject>("newPlainText", "Zen Koi 2", BuildInfo);
            _clipboardRef.Call("setPrimaryClip", _clipData);
        }));
    }

    //------------------------------------------------------------------------//

    public bool TimeToShowInterstitial()
    {
        // Reads the interval list once. Without it, no interstitial is ever due.
        if (_interstitialTimeIntervals == null)
        {
            if (ItemData.ContainsKey("InterstitialTimeIntervals"))
            {
                _interstitialTimeIntervals = ItemData["InterstitialTimeIntervals"].AsArray;
            }
            else
            {
                // in the editor, data will fail to load.
                return false;
            }
        }

        // Compares client seconds since construction with the last-shown time plus the current
        // interval. For example, with [60,120,300] and nothing shown yet, the first ad is due
        // after 60 seconds. Once a showing is recorded at 61, the next is due after 181.
        int secondsByClientTime = (Common.getTimer() - _gameStartTime) / 1000;
        if (_currentInterstitialIntervalIndex > _interstitialTimeIntervals.Count - 1)
        {
            // we reuse ads after we run out of options
            _currentInterstitialIntervalIndex = _interstitialTimeIntervals.Count - 1;
        }

        if (secondsByClientTime > (_timeInSecondsLastInterstitialShown + _interstitialTimeIntervals[_currentInterstitialIntervalIndex].AsInt))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Records a showing only when the same due test passes, then moves the index on until the last
    /// interval, which then repeats.
    /// </summary>
    public void TryIncrementInterstitialIntervalIndex()
    {
        if (_interstitialTimeIntervals != null)
        {
            int secondsByClientTime = (Common.getTimer() - _gameStartTime) / 1000;
            if (secondsByClientTime > (_timeInSecondsLastInterstitialShown + _interstitialTimeIntervals[_currentInterstitialIntervalIndex].AsInt))
            {
                // allowing new ad
                _timeInSecondsLastInterstitialShown = secondsByClientTime;
                if (_currentInterstitialIntervalIndex < _interstitialTimeIntervals.Count - 1)
                {
                    _currentInterstitialIntervalIndex++;
                }
            }
        }
    }

    //- NOTIFICATIONS ------------------------------------------------------------//

    public void UpdateLocalNotifications()
    {
        // Egg reminders are the only local notifications rescheduled here.
        UpdateEggReadyNotifications();
    }

    private void UpdateEggReadyNotifications()
    {
        // Cancels every scheduled notification and rebuilds them from the egg list, keeping only
        // eggs with positive time left.
        if (GameData != null && GameData.EggList != null)
        {
            _labelOrTitle = Loc.T("Zen Koi 2", "IDS_LOCALNOTIFICATION_TITLE");
            Prime31.EtceteraAndroid.cancelAllNotifications();
            List<int> _timeList = new List<int>();
            // cache the egg list values for eggs that have not yet hatched.
            if (GameData.EggList != null)
            {
                for (int i = GameData.EggList.Count - 1; i >= 0; --i)
                {
                    EggDataClass _egg = GameData.EggList[i];
                    int _time = _egg != null ? _egg.ClientSecondsRemainingUntilHatch : -1;
                    if (_time > 0)
                    {
                        _timeList.Add(_time);
                    }
                }
            }

            // create the notification by case: one for the first egg and one for when all eggs are ready.
            _notificationCount = 1;
            // With one pending egg there is a single all-ready reminder. With several, the
            // earliest gets the first-egg reminder and the latest the all-ready one. If eggs exist
            // but none has time left, one all-ready reminder is set 85800 seconds out.
            if (_timeList.Count == 1)
            {
                AddLocalEggReadyNotification(_timeList[0], true);
            }
            else if (_timeList.Count > 1)
            {
                _timeList.Sort();
                AddLocalEggReadyNotification(_timeList[0], false);
                AddLocalEggReadyNotification(_timeList[_timeList.Count - 1], true);
            }
            else if (GameData.EggList != null && GameData.EggList.Count > 0)
            {
                AddLocalEggReadyNotification(85800, true);
            }
        }
    }

    /// <summary>
    /// The request code and the cancelled id both come from _notificationCount. The first call in a
    /// rebuild uses 1 and cancels 0, and the second uses 2 and cancels 1.
    /// </summary>
    public void AddLocalEggReadyNotification(int inTime, bool isAllEggsReady, bool inSound = true, bool inVibrate = true)
    {
        Prime31.AndroidNotificationConfiguration n1 = new Prime31.AndroidNotificationConfiguration(0, string.Empty, string.Empty, string.Empty);

        n1.title = _labelOrTitle;

        if (isAllEggsReady)
        {
            n1.subtitle = Loc.T("All your eggs are ready to hatch!", "IDS_LOCALNOTIFICATION_EGG_READY");
        }
        else
        {
            n1.subtitle = Loc.T("Your Koi egg is about to hatch!", "IDS_LOCALNOTIFICATION_EGG_READY");
        }

        n1.largeIcon = "app_icon";
        n1.smallIcon = "icon_notify_small";

        // We use these two fields for a notification we send, but need to be re-captured upon returning
        n1.requestCode = _notificationCount;
        n1.cancelsNotificationId = _notificationCount - 1; //notifications are rescheduled from local game data. we cancel the old schedule

        n1.sound = inSound;
        n1.vibrate = inVibrate;

        n1.secondsFromNow = inTime;

        Prime31.EtceteraAndroid.scheduleNotification(n1);

        _notificationCount++;
    }

    //- EXTERNAL ANIMATION/ASSET DATA ----------------------------------------//

    public static string[] ButtonSounds = new string[] { "Zen_UI_Button_1", "Zen_UI_Button_2", "Zen_UI_Button_3", "Zen_UI_Button_4","Zen_UI_Button_5","Zen_UI_Button_6" };
    public static string[] CraftingSounds = new string[] { "Zen_SFX_Craft_1", "Zen_SFX_Craft_2", "Zen_SFX_Craft_3", "Zen_SFX_Craft_4","Zen_SFX_Craft_5","Zen_SFX_Craft_6" };
    public static string[] BoundarySounds = new string[] { "Zen_SFX_Boundary_1", "Zen_SFX_Boundary_2", "Zen_SFX_Boundary_3", "Zen_SFX_Boundary_4", "Zen_SFX_Boundary_5" };
    public static string[] SpaceBoundarySounds = new string[] { "Zen_SFX_Space_Boundary_1", "Zen_SFX_Space_Boundary_2", "Zen_SFX_Space_Boundary_3", "Zen_SFX_Space_Boundary_4", "Zen_SFX_Space_Boundary_5" };
}

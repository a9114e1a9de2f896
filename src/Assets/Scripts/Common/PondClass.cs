/*
 * Runs the pond gameplay scene as a singleton MonoBehaviour reached through Obj. The static
 * Initialise binds the scene instance, StartGame fixes the internal screen size and loads once,
 * and SetPondActive toggles the scene, calling Refresh and OnPondActivated on entry and
 * OnPondDeactivated on exit. Refresh either resumes the same fish or rebuilds the pond around the
 * current fish, including a two-parent intro for the game's first fish. Each frame, FrameUpdate
 * drives FrameUpdate_Call, which measures pond time from GetCurrentTime (with paused time excluded
 * through static pause fields), handles touches, updates fish, eggs, prey, camera and decor, and
 * runs PondTickHandler about every 500 ms for onboarding hints. Crafting a gem portal and swimming
 * to it scales the boundary to the next WORLD_RADII entry, and the last portal starts an ascension
 * cutscene followed by share and reward popups.
 */
using lib.utils;
using lib.locale;
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class PondClass : MonoBehaviour {
	public static bool TEST_ENVIRONMENT = false;

	/// <summary>
	/// PondResetEvent is raised by Refresh with this as sender after a full rebuild. The pause and
	/// unpause events are raised by the Paused setter with Obj as sender, only on an actual change
	/// of state.
	/// </summary>
	public static System.EventHandler PondResetEvent;
	public static System.EventHandler PondPauseEvent;
	public static System.EventHandler PondUnpauseEvent;

	/// <summary>
	/// Pond boundary radii, one per pond size; PondSizeIndex indexes this array and is clamped to
	/// 0..7. Opening a portal scales the boundary from one radius to the next, e.g. 640 to 1240 is
	/// a scale of 1 + 600/640 = 1.9375.
	/// </summary>
	public static int[] WORLD_RADII = new int[]{640, 1240, 1840, 2440, 3040, 3640, 4240, 4840};
	/// <summary>
	/// Number of portals whose completion leads to ascension rather than expansion.
	/// GemPortalActivateCheck and GemPortalActivateComplete compare it with the fish's PortalLevel.
	/// </summary>
	private static int _numPortalsToAscend = WORLD_RADII.Length;
	public static bool AllowRewardVideoInfoPanel = true;

	/// <summary>
	/// Static, so they are shared and built only once, in StartGame. The egg animation's midpoint
	/// hatches the fish and its completion reshows the header; the portal animation's completion
	/// stops its tween.
	/// </summary>
	private static YieldEggAnimationClass _eggToFishAnimation = null;
	private static YieldEggAnimationClass _portalOpenAnimation = null;

	// debug markers appended to _debugFish1Sequence
	private const char DEBUG_ASSIGN_FISH_MATE = 'm';
	private const char DEBUG_ASSIGN_FISH_PLAYER = 'p';
	private const char DEBUG_BEGIN_PLAY_AUDIO_ON_REFRESH = 'a';
	private const char DEBUG_END_PLAY_AUDIO_ON_REFRESH = 'e';
	private const char DEBUG_ASSIGN_FISH_NULL = 'n';
	private const char DEBUG_ASSIGN_FISH_NULL_HATCH_INSTANTLY = 'h';

	// definitive list of holders
	[SerializeField] private EasyMonoBehaviour _environment;
	[SerializeField] private GameObject _symbolHolder;
	[SerializeField] private GameObject _rockHolder;
	[SerializeField] private GameObject _plantHolder;
	[SerializeField] private GameObject _flowerHolder;
	[SerializeField]private GameObject _treasureHolder;
	[SerializeField]private GameObject _preyHolder;
	[SerializeField] private GameObject _middlePlantHolder;
	[SerializeField] private GameObject _otherFishHolder;
	[SerializeField] private GameObject _playerFishHolder;
	[SerializeField]private GameObject _stickiesHolder;
	[SerializeField] private GameObject _topPlantHolder;
	[SerializeField] private GameObject _clickTapHolder;
	
	/// <summary>
	/// Keys for GetHolder. Environment has no case there, so it yields null; the Environment
	/// property returns that object instead.
	/// </summary>
	public enum eHolder {
		Symbol = 0, Rock ,Plant,  Flower, Treasure, Prey, MiddlePlant, OtherFish, PlayerFish, Stickies, TopPlant, Environment
	}
	
	[SerializeField] private ParticleSystem _bubbleParticles;

	/// <summary>
	/// Singleton set by the static Initialise. Several methods reach state through Obj rather than
	/// this, so they act on whichever instance Initialise bound.
	/// </summary>
	public static PondClass Obj = null;
	
	public const int FIRST_FISH_NUM_PORTALS_TO_ASCEND = 2;
	
	private bool _shownStoreOfferInfoPanel = false;
	/// <summary>
	/// During the first-fish intro this is a PartnerFishClass parent; otherwise it is a
	/// PlayerFishClass. Because the Fish property casts, Fish returns null during the intro.
	/// </summary>
	private FishControlClass _fish1 = null;
	/// <summary>
	/// Level of _fish1 saved by OnPondDeactivated. Refresh treats re-entry with the same genetics
	/// at the same level as a resume.
	/// </summary>
	private int _lastFishLevelInPond = 0;
	private PartnerFishClass _fishPartner = null;
	private List<BabyFishClass> _babyFish = new List<BabyFishClass>();
	private const int _babyFishZOrderCount = 20;
	/// <summary>
	/// Twenty z-order slots for baby fish. A hatched baby takes the first free slot i and gets z =
	/// -i, and removals clear the slot so it can be reused. A baby hatched while all 20 are taken
	/// keeps whatever z it had.
	/// </summary>
	private BabyFishClass[] _babyFishZOrderArray = new BabyFishClass[_babyFishZOrderCount];
	/// <summary>
	/// Starts at -1, so the first assignment through PondSizeIndex always differs and resets the
	/// boundary; the getter reports negatives as 0.
	/// </summary>
	private int _pondSizeIndex = -1;
	
	/// <summary>
	/// Six-slot buffer created lazily in FrameUpdate_UpdateThePreyManagerAndEat. The prey manager
	/// writes eaten prey into it, and this class consumes and clears the slots in the same frame.
	/// </summary>
	private List<PreyBaseClass> _eaten;
	
	/// <summary>
	/// Onboarding hint state. Each NeverEverClicked boolean arms a hint timer, each
	/// StartMilliseconds field holds the pond time (from GetCurrentTime) at which it was armed, and
	/// each Shown flag makes its riser or alert appear once. StartGame resets all of them.
	/// </summary>
	private bool _preyNeverEverClicked = false;
	private int _preyNeverEverClickedCount = 0;
	private int _preyNeverEverClickedStartMilliseconds = 0;
	
	private bool _levelUpNeverEverClicked = false;
	private int _levelUpNeverEverClickedStartMilliseconds = 0;
	
	private bool _gemsButtonNeverEverClicked = false;
	private bool _gemsButtonNeverClickedThisSession = true;
	private int _gemsButtonNeverEverClickedStartMilliseconds = 0;
	
	private bool _levelUpNeverEverClicked_RiserShown = false;
	private bool _levelUpNeverEverClicked_AlertShown = false;
	
	private bool _gemsButtonNeverEverClicked_RiserShown = false;
	private bool _gemsButtonNeverEverClicked_AlertShown = false;
	
	private bool _preyNeverEverClickedCount_Riser1Shown = false;
	private bool _preyNeverEverClickedCount_Riser2Shown = false;
	/// <summary>
	/// Both are set in the first-fish intro. The first is cleared when the first partner arrives
	/// and gates its analytics event.
	/// </summary>
	private bool _fid0NeverHadPartner = false;
	private bool _fid0NeverSpurnedOrMated = false;

	
	/// <summary>
	/// True from a press that started on the pond, not on a selected Button, until every touch and
	/// the left mouse button are released.
	/// </summary>
	private bool _pondTouchClickOrDrag = false;
	private ScreenPondClass _pondUI = null;

	/// <summary>
	/// Trail of the debug markers above, one per change to _fish1, appended to error reports so the
	/// order of fish assignments can be read back.
	/// </summary>
	private string _debugFish1Sequence = string.Empty;
	/// <summary>
	/// Once set, every later error branch in the frame update stays silent, so only the first such
	/// problem is reported.
	/// </summary>
	private bool _repeatingErrorFound = false;

	private ClickTapClass _pondClickTap;
	private PreyManagerClass _preyManager = null;

	private TreasureManagerClass _treasureManager = null;
	private FloorTexturedClass _floorCircle;
	private PondViewportClass _pondCamera;
	private ScreenPondHeaderClass _header;

	[SerializeField] private PondBoundaryClass _pondBoundary;

	[SerializeField] private WaterCausticClass _causticSprite;
	[SerializeField] private WaterCausticClass _colourGradient;

	/// <summary>
	/// Internal width and height, copied in StartGame. isInitialised checks that _w is non-zero, so
	/// nothing updates until StartGame has run.
	/// </summary>
	private float _w;
	public bool isInitialised {
		get {
			return _w != 0;
		}
	}
	private float _h;

	/// <summary>
	/// _lastUpdateTick is the pond time of the previous frame; a value of zero makes the next frame
	/// measure zero elapsed time. _lastPondTimerTick spaces out the PondTickHandler calls.
	/// </summary>
	private int _lastUpdateTick;
	private int _lastPondTimerTick;

	/// <summary>
	/// Frame count and summed elapsed milliseconds for the one-off frame-rate check at frame 500.
	/// </summary>
	private int _numFramesElapsed;
	private float _totalMillisecondsElapsed;

	private bool _mouseButtonState;

	private MatingWheelClass _matingWheel = null;

	private EggClass _egg = null;
	private EggDataClass _eggToHatch = null;

	/// <summary>
	/// _lastPauseTime is the pause start in milliseconds since game start, or -1 while running;
	/// _pauseTimeAccumulator sums completed pauses. Initialise stores the game start time here, so
	/// unless that value is -1, Paused reads true until OnPondActivated unpauses.
	/// </summary>
	private static int _lastPauseTime = 0;
	private static int _pauseTimeAccumulator = 0;
	
	private InfoPanelControllerClass _infoPanelController;
	private GemCraftingButtonControllerClass _gemButtonCraftingController = null;
	private FullScreenCircularGaugeClass _ringGauge = null;


	private DamageFrameClass _damageFrame = null;
	
	/// <summary>
	/// Non-null while a cutscene runs. IsAscending is true only for an ascension cutscene, and the
	/// cutscene's AllowFishUpdate can freeze fish updates.
	/// </summary>
	private CutsceneBaseClass _activeCutscene = null;

	private Tween _portalOpenTween;

	/// <summary>
	/// Prey the current tap landed on. The click-tap marker follows it each frame, and
	/// ResetFishDestinationIfOnPrey clears it once the prey is eaten.
	/// </summary>
	private PreyBaseClass _preyTouched = null;

	/// <summary>
	/// Enables FrameUpdate_CheckPortalProximity each frame while a crafted portal waits to be
	/// opened.
	/// </summary>
	private bool _gemPortalProximityCheckStarted = false;
	/// <summary>
	/// Non-null only while the boundary scales to the next radius. Either completion or
	/// deactivation advances PondSizeIndex by one.
	/// </summary>
	private Tween _pondExpandingTween = null;

	/// <summary>
	/// Result of the last Refresh resume test. OnPondActivated keeps an existing partner fish only
	/// when this is a resume.
	/// </summary>
	private bool _pondResumePlay = false;

	/// <summary>
	/// Real-time timestamp from Common.getTimer at which the portal reminder countdown began, or 0
	/// when idle.
	/// </summary>
	private int _goingToPortalReminderTime = 0;

	/// <summary>
	/// Once true, players with 10 or more dragon points no longer see the full-eggs message.
	/// </summary>
	bool _eggSlotsFullMessageDisplayed = false;

	/// <summary>
	/// Server message queued when ascension starts. While it is non-null, the share bar waits for
	/// its response.
	/// </summary>
	private QueuedServerMessageClass _pendingAscensionMessage;

	private bool _loaded = false;
	/// <summary>
	/// Set when the final portal completes while the pond is not the active, popup-free screen;
	/// OnPondActivated then starts the ascension.
	/// </summary>
	private bool _shouldResumeAscension = false;

	private Point _lastMousePosition = new Point(0f, 0f);
	
	[SerializeField] private Camera _mainSceneCamera;
	/// <summary>
	/// Helper component added to the scene camera in Initialise, so the camera can be moved with
	/// SetXY to the viewport centre.
	/// </summary>
	private EasyMonoBehaviour _mainUnityCamera;

	/// <summary>
	/// Must run before StartGame. It binds Obj, records the pause origin, attaches the camera
	/// helper, finds the click-tap marker and initialises the boundary, all of which later frames
	/// rely on.
	/// </summary>
	public static void Initialise(PondClass inPond)
	{
		Common.OutputAppendText("PondClass.cs::Initialise", 134217728u);
		
		Obj = inPond;
	
		_lastPauseTime = GameClass.Obj.GetGameStartTime();

		Obj._mainUnityCamera = Obj._mainSceneCamera.gameObject.AddComponent<EasyMonoBehaviour>();

		Obj._pondClickTap = Obj._clickTapHolder.GetComponentInChildren<ClickTapClass>();

		Obj._pondBoundary.Initialise();
	}

	/// <summary>
	/// Can run more than once: the size and Load are set only the first time (while _w is still 0),
	/// and the static animations only when missing. Every call resets the onboarding flags and adds
	/// the event handlers.
	/// </summary>
	public void StartGame() {
		if (_w == 0f) {
			_w = DeviceDetailsClass.Obj.InternalWidth;
			_h = DeviceDetailsClass.Obj.InternalHeight;
	
			Load();
		}
		
		if (_eggToFishAnimation == null) {
			_eggToFishAnimation = YieldEggAnimationClass.Make(new System.EventHandler(this.EggToFishAnimationMidPoint), new System.EventHandler(this.EggToFishAnimationCompleteCallback));
		}
		
		if (_portalOpenAnimation == null) {
			_portalOpenAnimation = YieldEggAnimationClass.Make(null, new System.EventHandler(this.PortalOpenAnimationCompleteCallback));
		}

		// make sure the stack is correct for the purchase event handler
		GameController.Obj.screenNavigator.ResetStackToScreen(typeof(ScreenPondClass));
		// Leaves the navigation stack as the main menu followed by the pond, whatever was open
		// before.
		GameController.Obj.screenNavigator.RewriteStack(new System.Type[] {typeof(ScreenMainMenuClass), typeof(ScreenPondClass)});

		AdsManager.Obj.OnVideoLoaded += RewardVideoLoadedHandler;
		AdsManager.Obj.OnVideoOpening += RewardVideoOpenedHandler;

		GameDataClass gameData = GameClass.Obj.GameData;
		GeneticsClass theFish = gameData.CurrentPondFish;

		// A brand-new player, meaning the first fish (Fid 1) with no experience and no other fish,
		// does not get the reward-video panel.
		if(theFish.Fid == 1 && theFish.Xp <=0 && gameData.FishList.Count == 1) {
			AllowRewardVideoInfoPanel = false;
		}
		_preyNeverEverClicked = false;
		_preyNeverEverClickedCount = 0;
		_preyNeverEverClickedStartMilliseconds = 0;

		_levelUpNeverEverClicked = false;
		_levelUpNeverEverClickedStartMilliseconds = 0;

		_gemsButtonNeverEverClicked = false;
		_gemsButtonNeverClickedThisSession = true;
		_gemsButtonNeverEverClickedStartMilliseconds = 0;

		_levelUpNeverEverClicked_RiserShown = false;
		_levelUpNeverEverClicked_AlertShown = false;

		_gemsButtonNeverEverClicked_RiserShown = false;
		_gemsButtonNeverEverClicked_AlertShown = false;

		_preyNeverEverClickedCount_Riser1Shown = false;
		_preyNeverEverClickedCount_Riser2Shown = false;

		if (IAP.Obj.StoreOpen) {
			TryShowPromotionToPlayer();
		} else {
			// Subscribe to event that is fired when the store opens.
			// We should try and display the infopanel when the store first opens.
			// Store might not be open when we reach here, as upgrade screens can appear after Pond initialisation.
			IAP.Obj.StoreOpenEvent += TryShowPromotionToPlayer;
		}

		// The login panel check needs both social services settled. If either is still
		// initialising or connecting, the check waits for a connect, disconnect or failure event.
		if (FacebookClass.Obj.Initialised && !FacebookClass.Obj.Connecting && GameServicesClass.Initialised && !GameServicesClass.Connecting) {
			CheckToShowLoginInfopanel();
		} else {
			FacebookClass.Obj.FacebookConnectedHandler += SocialConnectionsCompleteHandler;
			FacebookClass.Obj.FacebookDisconnected += SocialConnectionsCompleteHandler;
			GameServicesClass.ServiceConnectedEvent += SocialConnectionsCompleteHandler;
			GameServicesClass.ServiceConnectionFailedEvent += SocialConnectionsCompleteHandler;
		}
	}

	/// <summary>
	/// Called from StartGame after _w and _h are set, because the viewport is built from them. It
	/// sets _loaded, which gates Refresh and the frame update.
	/// </summary>
	public void Load() {
		Common.OutputAppendText("PondClass.cs::Load:Start", 134217728u);

		_damageFrame = DamageFrameClass.Obj;
		_damageFrame.alpha = 0;

		// purely here to collapse the structure, to make it easier to follow in the Hierarchy view
		_environment.name = "Environment";

		_pondCamera = new PondViewportClass(this, (int)_w, (int)_h);
		_floorCircle = base.gameObject.GetComponentInChildren<FloorTexturedClass>();
		
		_loaded = true; 

		Common.OutputAppendText("PondClass.cs::Load:End", 134217728u);
	}

	/// <summary>
	/// Activating shows the object and, once loaded, rebuilds via Refresh before OnPondActivated;
	/// exceptions there are reported along with the fish assignment trail. Deactivating runs only
	/// while the component is enabled, and hides the object after OnPondDeactivated.
	/// </summary>
	public void SetPondActive(bool inActive, ScreenPanelBaseClass.Mode inMode) {
		if (inActive) {
			this.gameObject.SetActive(true);
			try
			{
				Common.OutputAppendText("PondClass.cs::OnEnable:Start", 134217728u);
				
				if (_loaded)
				{
					Refresh();
					OnPondActivated();
				}
				
				Common.OutputAppendText("PondClass.cs::OnEnable:End", 134217728u);
			}
			catch (System.Exception e)
			{
				GameClass.HandleError("[catch PondClass::OnEnable] Error: "+e.GetType()+", "+e.Message+" stack trace: "+e.StackTrace+" debugFish: "+_debugFish1Sequence, true);
			}
		}
		else {
			if (this.enabled)
			{
				Common.OutputAppendText("PondClass.cs::OnDisable:Start", 134217728u);
				if (_loaded)
				{
					OnPondDeactivated();
				}
				this.gameObject.SetActive(false);
				Common.OutputAppendText("PondClass.cs::OnDisable:End", 134217728u);
			}
		}
	}

	/// <summary>
	/// The first call caches UI references from the pond screen. After that the fish is either
	/// resumed in place, with orphaned babies and fish panels cleaned up, or the pond is fully
	/// rebuilt: the old fish, babies, prey, egg and mating wheel are discarded and new managers are
	/// made for the current fish. A queued egg to hatch is played last in both cases.
	/// </summary>
	public void Refresh() {
		if (_pondUI == null) {
			_pondUI = GameController.Obj.GetScreen<ScreenPondClass>();
			_gemButtonCraftingController = _pondUI.GetComponentInChildren<GemCraftingButtonControllerClass>(true);
			_gemButtonCraftingController.Initialise(this);
			_gemButtonCraftingController.GameplayVisible = false;

			_infoPanelController = _pondUI.InfoPanelController;
			if (_infoPanelController != null) {
				_infoPanelController.UiVisible = false;
			}
			_header = _pondUI.header;
			_header.Hide(true);
		}

		Common.OutputAppendText("PondClass.cs::Refresh:Start", 134217728u);

		GeneticsClass theFish = GameClass.Obj.GameData.CurrentPondFish;
		int i;

		GameDataClass gameData = GameClass.Obj.GameData; 
		// Eight or more eggs counts as full; below that, the full-eggs panel is withdrawn.
		if (gameData.EggList.Count < 8) {
			InfoPanelController.RemoveUniqueInfoPanel(typeof(InfoPanelEggsListFullClass));
		}

		// if fish is same, and level hasn't changed, consider this a resume / quick swap.
		_pondResumePlay = _fish1 != null && theFish != null && _fish1.Genetics==theFish && _fish1.Genetics.Level==_lastFishLevelInPond;
		
		if (_pondResumePlay) // a 'play/resume' button press 
		{
			if (_eggToHatch != null) {
				_header.Hide(true);
			} else {
				_header.Show(false);
			}

			// remove orphaned baby fish - no eggs, but it was there.
			// e.g. after a game state refresh / eggList refresh
			for (i = _babyFish.Count - 1; i >= 0; i--) {
				// A baby whose genetics are no longer in the fish list is removed, and its z-order
				// slot is freed.
				if (!gameData.FishList.Contains(_babyFish[i].Genetics)) {
					for (int j = 0; j < _babyFishZOrderArray.Length; j++) {
						if (_babyFishZOrderArray[j] == _babyFish[i]) {
							_babyFishZOrderArray[j] = null;
							break;
						}
					}
					Destroy(_babyFish[i].gameObject);
					_babyFish.RemoveAt(i);
				}
			}

			if (_infoPanelController != null) {
				_infoPanelController.ResetAndClearFishSpecificPanels(false);
			}
		} 
		else // not resume - previous game play ended 
		{
			// May choose a current fish; theFish is re-read only if it was null before.
			gameData.UpdateCurrentFishIfNone();
			if (theFish == null) {
				theFish = gameData.CurrentPondFish;
			}

			_gemPortalProximityCheckStarted = false;
			if (_fish1 != null) {
				Destroy (_fish1.gameObject);
				_fish1 = null;
				_debugFish1Sequence += DEBUG_ASSIGN_FISH_NULL;
			}
			// regenerate array of gem ids from fish rarity if required, then calculate the items the player has, up the the portal level.
			theFish.Gems.LoadData();
			
			// True only for the game's first fish before it has any experience. It selects the
			// intro with two generated parent fish instead of a player fish.
			bool fishIsFirstInGame = (theFish.Xp == 0 && gameData.FishList.Count == 1 && theFish.Fid == 1);
			if (fishIsFirstInGame) {
				_header.Hide(true);

				// starting sequence for a first fish in game. Only happens once, upon game start.
				Common.OutputAppendText("Refresh - start breeding sequence (the players first fish)", 134217728u);

				AudioClass.MusicPlay(5); //Zen_Music_Intro

				PondSizeIndex = 0; // ensure pond hasn't been resized in previous gameplay.

				if (_fish1 == null) {
					GameObject newKoi = PrefabInstantiator.Obj.MakeKoi();
					// In the intro, _fish1 is one of the two generated parents, given angle π,
					// while the other parent becomes _fishPartner with angle 0.
					_fish1 = newKoi.AddComponent<PartnerFishClass>() as PartnerFishClass;
					_debugFish1Sequence += DEBUG_ASSIGN_FISH_MATE;
					(_fish1 as PartnerFishClass).Initialise(GeneticsClass.MakeFirstParent(-1, theFish.ColourSpotIndex), 180f/180f * Mathf.PI, -1);
				}

				if (_fishPartner == null) {
					GameObject newKoi = PrefabInstantiator.Obj.MakeKoi();
					_fishPartner = newKoi.AddComponent<PartnerFishClass>() as PartnerFishClass;
					_fishPartner.Initialise(GeneticsClass.MakeFirstParent(-2, theFish.ColourBaseIndex), 0 , -2);
				}
				_fid0NeverHadPartner = true;
				_fid0NeverSpurnedOrMated = true;
				// Plays the intro music clip after a 0.6 delay; the prey hint timer starts now.
				CoroutineUtility.DelayCall(6f/10f, DelayCallZenMusicIntro);

				_preyNeverEverClicked = true;
				_preyNeverEverClickedCount = 0;
				_preyNeverEverClickedStartMilliseconds = GetCurrentTime();
				
			} else { // normal refresh for an already (at least) partially grown fish 
				_debugFish1Sequence += DEBUG_BEGIN_PLAY_AUDIO_ON_REFRESH;
				AudioClass.MusicPlay(0); //Zen_Music_Loop
				
				Common.OutputAppendText("Refresh - fish entering the pond", 134217728u);
				_debugFish1Sequence += DEBUG_END_PLAY_AUDIO_ON_REFRESH;
				if(theFish != null) {
					GameObject newKoi = PrefabInstantiator.Obj.MakeKoi();
					_fish1 = newKoi.AddComponent<PlayerFishClass>() as PlayerFishClass;
					_debugFish1Sequence += DEBUG_ASSIGN_FISH_PLAYER;
					_fish1.Initialise(theFish, 0f, 0f, 90f/180f * Mathf.PI);
				} else {
					GameClass.HandleError("PondClass::Refresh, Error inContext==null", false);
				}

				// A pending hatch keeps the header hidden; otherwise the header and the fish
				// panels are shown.
				if (_eggToHatch != null) {
					_header.Hide(true);
				} else {
					_header.Show(false);
					
					if (_infoPanelController != null) {
						_infoPanelController.UiVisible = true;
						_infoPanelController.ResetAndClearFishSpecificPanels(true);
					}
				}

				// setup portal to bring the player to the next pond / gem panel
				if (_fish1.Genetics.Gems.PortalOpened) {
					PondSizeIndex = _fish1.Genetics.PortalLevel;
				} else {
					PondSizeIndex = _fish1.Genetics.PortalLevel-1;
				}
			}
			_numPortalsToAscend = (theFish.Fid == 1) ? 2 : WORLD_RADII.Length; // first fish Fid gets 2 portals

			DecoratorManagerClass.Obj.PondStart();
			
			if(!fishIsFirstInGame) {
				_gemButtonCraftingController.GameplayVisible = true;

				// A crafted but unopened portal restarts the proximity check and hides the gem
				// button. The button shows only when the portal is neither crafted nor opened.
				bool gemPortalCrafted = _fish1.Genetics.Gems.PortalCrafted;
				bool gemPortalOpened = _fish1.Genetics.Gems.PortalOpened;

				if (gemPortalCrafted && !gemPortalOpened) {
					GemPortalCreated();
				} 
				_gemPortalProximityCheckStarted = (gemPortalCrafted && !gemPortalOpened);
				_gemButtonCraftingController.GameplayVisible = !gemPortalCrafted && !gemPortalOpened;
				_gemButtonCraftingController.CurrentFish = _fish1;
			}
			
			if (_ringGauge == null) {
				_ringGauge = ScreenPondClass.Obj.FullScreenCircularGauge;
				_ringGauge.Value = 0;
			}

			PondCamera.RunTimeReset();
			ClickTap.Hide();
			_header.InitialiseGauges();

			if (_preyManager != null) {
				_preyManager.dispose();
			}

			if (_treasureManager != null)
			{
				_treasureManager.dispose();
			}
			_preyManager = new PreyManagerClass();
			// Defaults to level 1 when the fish or its gem data is missing.
			int portalLevel = 1;
			if (_fish1 != null && _fish1.Genetics != null && _fish1.Genetics.Gems != null) {
				portalLevel = _fish1.Genetics.Gems.PortalLevel;
			}
			_preyManager.UpdateAvailablePrey(portalLevel);
			
			_treasureManager = new TreasureManagerClass();
			if(fishIsFirstInGame) {
				TreasureManagerClass.Obj.SetStartingTreasure();
			}

			if (!fishIsFirstInGame) {
				_header.ShowGameName();
				_header.DelayedChoosePreyHint(3);
			}
			
			// Clears the z-order slots first, then destroys each baby's object before emptying the
			// list.
			for (i = 0; i < _babyFishZOrderCount; i++) {
				_babyFishZOrderArray [i] = null;
			}
			for (i = _babyFish.Count - 1; i >= 0; i--) {
				Destroy (_babyFish[i].gameObject);
			}
			_babyFish.Clear();
			
			// Prey left in the eaten buffer from the last session are killed and their slots
			// cleared.
			if (_eaten != null) {
				for (i = _eaten.Count - 1; i >= 0; i--) {
					if (_eaten [i] != null) {
						_eaten [i].Die ();
						_eaten [i] = null;
					}
				}
			}

			if (_matingWheel != null) {
				_matingWheel.Dispose();
				_matingWheel = null;
			}
			
			// Zero makes the next frame measure zero elapsed time rather than the whole gap since
			// the last session.
			_lastUpdateTick = 0;

			_mouseButtonState = false;

			_damageFrame.alpha = 0;
			
			// Assigning null through the property destroys any current egg object.
			Egg = null;
			
			_preyTouched = null;

			// remove hanging portal animation
			if (_portalOpenAnimation != null) {
				_portalOpenAnimation.gameObject.SetActive(false);
			}
			
			_ringGauge.HideImmediately();
			
			// Raised only on a full rebuild, after all pond state has been reset.
			if (PondResetEvent != null) {
				PondResetEvent(this, System.EventArgs.Empty);
			}
		}

		// eggToHatch() is used once only, thereafter getting set to null
		if (_eggToHatch != null) {
			PlayHatchEggSequence(_eggToHatch);
			_eggToHatch = null;
		}

		// Restarts the portal reminder countdown.
		_goingToPortalReminderTime = 0;

		if (DecoratorManagerClass.Obj != null) {
			DecoratorManagerClass.Obj.SetBubbles();
		}
		Common.OutputAppendText("PondClass.cs::Refresh:End", 134217728u);
	}

	/// <summary>
	/// Fires on any of the four social events, but acts only once neither service is connecting. It
	/// then removes itself from all four, so the check runs once.
	/// </summary>
	private void SocialConnectionsCompleteHandler(object sender, System.EventArgs e) {
		if (!FacebookClass.Obj.Connecting && !GameServicesClass.Connecting) {
			FacebookClass.Obj.FacebookConnectedHandler -= SocialConnectionsCompleteHandler;
			FacebookClass.Obj.FacebookDisconnected -= SocialConnectionsCompleteHandler;
			GameServicesClass.ServiceConnectedEvent -= SocialConnectionsCompleteHandler;
			GameServicesClass.ServiceConnectionFailedEvent -= SocialConnectionsCompleteHandler;
			CheckToShowLoginInfopanel();
		}
	}

	private void CheckToShowLoginInfopanel() {
		GameDataClass gameData = GameClass.Obj.GameData;
		// 86400 is the number of seconds in a day. The panel needs the account to be older than
		// that, to have no social or game-service id on the server, and to have no current
		// connection.
		bool userOlderThanOneDay = GameClass.Obj.ServerTimeNow - gameData.UserCreatedTime > 86400;
		if (userOlderThanOneDay && gameData.ServerFacebookUid == null && gameData.ServerGameServicesUid == null && FacebookClass.Obj != null && !FacebookClass.Obj.Connected && string.IsNullOrEmpty(GameServicesClass.Id)) {
			InfoPanelController.InitialiseUniqueInfoPanel(typeof(InfoPanelAccountLoginClass), 3);
		}
	}

	private void DelayCallZenMusicIntro() {
		AudioClass.Play("Zen_Music_Intro", 0, 0, 1);
	}

	/// <summary>
	/// Unpauses only when no popup is open. For a player fish it then ensures an active session,
	/// subscribes the level and XP handlers (removed again in OnPondDeactivated), drops a partner
	/// left over from a non-resume entry, and resumes a deferred ascension. When _fish1 is an intro
	/// parent, only the unpause step runs.
	/// </summary>
	private void OnPondActivated() {
		if (Paused && GameController.Obj.screenNavigator.NumActivePopups == 0) {
			Paused = false;
		}
		if (_fish1 is PlayerFishClass) {
			if (_fish1.Genetics.Session == null || _fish1.Genetics.Session.IsCompleted) {
				_fish1.Genetics.StartNewSession();
			}

			_fish1.Genetics.EVENT_LEVEL_GAINED += LevelGainedEventHandler;
			_fish1.Genetics.EVENT_MID_LEVEL_GAINED += MidLevelGainedEventHandler;
			_fish1.Genetics.EVENT_XP_GAINED += XpGainedEventHandler;

			// Remove partner fish if present, as we are entering with regular refresh or pond resize for a non-new player.
			if (!_pondResumePlay && _fishPartner != null) {
				RemovePartnerFish();
			}
			_gemButtonCraftingController.CurrentFish = _fish1;


			if (_shouldResumeAscension) {
				StartAscension();
				_shouldResumeAscension = false;
			}
		}
	}

	/// <summary>
	/// Pauses pond time, unhooks the fish handlers and saves the level used by the next resume
	/// test.
	/// </summary>
	private void OnPondDeactivated() {
		Paused = true;
		if (_fish1 != null && _fish1.Genetics != null) {
			_fish1.Genetics.EVENT_LEVEL_GAINED -= LevelGainedEventHandler;
			_fish1.Genetics.EVENT_MID_LEVEL_GAINED -= MidLevelGainedEventHandler;
			_fish1.Genetics.EVENT_XP_GAINED -= XpGainedEventHandler;
			_lastFishLevelInPond = _fish1.Genetics.Level;
		}
		// clear all level up riser adverts if not complete:
		if (_pondUI != null && _pondUI.TextRiser != null) {
			_pondUI.TextRiser.DestroyAll();
		}

		// If resizing the pond, stop the process and move to the final size
		if (_pondExpandingTween != null) {
			_pondExpandingTween.Deactivate();
			_pondExpandingTween = null;
			// Jumps to the final size; this is the same step PondBoundaryScaleCompleteHandler
			// takes when the tween ends.
			PondSizeIndex++;
		}

		// if leaving while red - fade to nothing
		if (_damageFrame.Triggered) {
			// Fades the warning sound from the frame's current alpha over 0.4 s. The coroutine
			// runs on the game controller because this object is deactivated right after.
			GameController.Obj.StartCoroutine(FadeSFXRed(0.4f));
		}

		// if leaving mid cutscene - close the cutscene
		if (IsAscending) {
			AscensionCutsceneClose();
			PopupRewardsClass rewards = GameController.Obj.GetPopup<PopupRewardsClass>();
			rewards.HideImmediate(); // to prevent breaking stuff when pond is restarted in gamedatareset() - called before onclose
		}
	}
	/// <summary>
	/// Replays the sound at a falling volume each frame; each step removes deltaTime/duration of
	/// the starting volume. At alpha 0.5 and 16 ms frames that is 0.016/0.4 × 0.5 = 0.02 per frame,
	/// ending after about 0.4 s. A starting alpha of zero plays nothing.
	/// </summary>
	private IEnumerator FadeSFXRed(float inFadeDuration) {
		float initialVolume = _damageFrame.alpha;
		float volume = initialVolume;
		while (volume > 0) {
			AudioClass.Play ("Zen_SFX_Red", -1, 0, volume);
			volume -= Time.deltaTime / inFadeDuration * initialVolume;
			yield return null;
		}
	}

	/// <summary>
	/// Only logs; the setup work is in the static Initialise and in StartGame.
	/// </summary>
	public void Initialise() {
		Common.OutputAppendText("PondClass.cs::Initialise:Start", 134217728u);

		Common.OutputAppendText("PondClass.cs::Initialise:End", 134217728u);
	}

	/// <summary>
	/// Runs only after StartGame has set the size. In release mode, exceptions from the frame are
	/// caught and reported so play continues; otherwise they propagate. A missing load or fish is
	/// reported once.
	/// </summary>
	public void FrameUpdate() {
		// if fish & visible - for updates & touches/regularly.
		if (isActiveAndEnabled && isInitialised) {
			if (_loaded && (_fish1 != null)) {
				if (DeviceDetailsClass.Obj.InReleaseMode) {
					try {
						FrameUpdate_Call();
					}
					catch(System.Exception e) {
						GameClass.HandleError("[catch PondClass::FrameUpdate] Error "+e.GetType()+", "+e.Message+", "+e.StackTrace, false);
					}
				} else {
					FrameUpdate_Call();
				}
			} else 	if(!_repeatingErrorFound) {
				_repeatingErrorFound = true;
				GameClass.HandleError("PondClass::FrameUpdate Error found! _loaded = "+_loaded.ToString()+", _fish1 = "+(_fish1 == null?"null":"not null")+" _debugFish1Sequence = "+_debugFish1Sequence, false);
			}
		}
	}
	
	/// <summary>
	/// Immutable triple of attribute index, increase and duration in seconds, fixed by the
	/// constructor.
	/// </summary>
	private struct PendingBoost
	{
		public readonly int Attribute;
		public readonly int Increase;
		public readonly int DurationSeconds;
		
		public PendingBoost(int inAttribute, int inIncrease, int inDurationSeconds) {
			Attribute = inAttribute;
			Increase = inIncrease;
			DurationSeconds = inDurationSeconds;
		}
	}

	/// <summary>
	/// Pause state is encoded in _lastPauseTime. Setting the current value does nothing; a real
	/// change swaps music and raises the matching static event. Example: a pause at 10000 ms
	/// resumed at 13000 ms adds 3000 to the accumulator.
	/// </summary>
	public static bool Paused {
		get {
			return _lastPauseTime != -1;
		}
		set {
			if(Paused == value) {
				return;
			}
			int currentTime = Common.getTimer() - GameClass.Obj.GetGameStartTime();
			if(value) {
				_lastPauseTime = currentTime;
				AudioClass.MusicPlay (3); // Zen_Music_pause
				if(PondPauseEvent != null) {
					PondPauseEvent(Obj, System.EventArgs.Empty);
				}
			} else {
				_pauseTimeAccumulator += (currentTime - _lastPauseTime);
				_lastPauseTime = -1;
				AudioClass.MusicPlay (4); // unPause
				if(PondUnpauseEvent != null) {
					PondUnpauseEvent(Obj, System.EventArgs.Empty);
				}
			}
		}
	}
	
	/// <summary>
	/// Pond time in milliseconds since game start, minus all paused time. While paused the formula
	/// reduces to _lastPauseTime - _pauseTimeAccumulator, so the clock stands still: with a pause
	/// at 10000 and 2000 already accumulated, it returns 8000 however long the pause lasts.
	/// </summary>
	public int GetCurrentTime() {
		int gameTime = Common.getTimer() - GameClass.Obj.GetGameStartTime();
		
		if(Paused) {
			return gameTime - _pauseTimeAccumulator - (gameTime - _lastPauseTime);
		} else {
			return gameTime - _pauseTimeAccumulator;
		}
	}

	/// <summary>
	/// Maps each layer key to its serialized holder; unmatched keys such as Environment return
	/// null.
	/// </summary>
	public GameObject GetHolder(eHolder key) {
		switch (key)
		{
		case eHolder.Symbol:
		return _symbolHolder;
		case eHolder.Rock:
		return _rockHolder;
		case eHolder.Plant:
		return _plantHolder;
		case eHolder.Flower:
		return _flowerHolder;
		case eHolder.Treasure:
		return _treasureHolder;
		case eHolder.Prey:
		return _preyHolder;
		case eHolder.MiddlePlant:
		return _middlePlantHolder;
		case eHolder.OtherFish:
		return _otherFishHolder;
		case eHolder.PlayerFish:
		return _playerFishHolder;
		case eHolder.Stickies:
		return _stickiesHolder;
		case eHolder.TopPlant:
		return _topPlantHolder;
		default:
			return null;
		}
	}
	
	public ClickTapClass ClickTap {
		get {
			return _pondClickTap;
		}
	}
	
	public ParticleSystem Bubbles {
		get {
			return _bubbleParticles;
		}
	}

#region ***** MANAGED HANDLERS *****

	/// <summary>
	/// Adds a partner only when none exists and no ascension is running, and only if its skin
	/// pattern is in the loaded asset bundle; otherwise it returns false. The new partner is put in
	/// state 2 with the player fish and placed just off screen from it.
	/// </summary>
	public bool TryAddPartnerFish(string inPartnerFishData, int inTriggerFid) {
		bool success = false;
		if (!IsAscending && _fishPartner == null) { // if being called twice at same time, don't show a partner twice.
			GeneticsClass fish2Genetics = new GeneticsClass();
			fish2Genetics.InitialiseFromString(inPartnerFishData);

			if (FishAnimationClass.DoesAssetBundleContainPattern(fish2Genetics.SkinPatternIndex)) {
				// The first-mate event is tracked only for trigger fid 0 during the intro, and
				// only once, because the flag is cleared right after.
				if (inTriggerFid == 0 && _fid0NeverHadPartner) {
					GameClass.Obj.AnalyticsTrackFTUE("fid0_firstMateAppears", GameClass.Obj.ServerTimeNow - GameClass.Obj.GameData.UserCreatedTime);
				}
				_fid0NeverHadPartner = false;

				GameObject newKoi = PrefabInstantiator.Obj.MakeKoi();
				_fishPartner = newKoi.AddComponent<PartnerFishClass>() as PartnerFishClass;
				_fishPartner.Initialise(fish2Genetics, 0f, inTriggerFid);
				success = true;

				_fishPartner.ChangeState(2u, _fish1);
				_fishPartner.Position = GetCloseOffScreenPositionToPlayerFishForPartnerFish(_fish1, _fishPartner, DeviceDetailsClass.Obj.InternalWidth, DeviceDetailsClass.Obj.InternalHeight, PARTNER_FISH_MAX_LENGTH, 1f, 1.1f);
			}
		}
		return success;
	}

	/// <summary>
	/// Pushes the partner out from the player along the direction toward the partner's current
	/// position. The distance is half the larger screen side times a random factor, plus the
	/// partner's length. Example: 1024×768 with factors 1 to 1.1 gives 512 to 563.2, plus 200, so
	/// 712 to 763.2 units away. If both positions coincide the direction is zero and the result is
	/// the player's position.
	/// </summary>
	private Vec2 GetCloseOffScreenPositionToPlayerFishForPartnerFish(FishControlClass inPlayerFish, FishControlClass inPartnerFish, float inScreenWidth, float inScreenHeight, float inPartnerFishMaxLength, float inDistMinRandomMultiplier, float inDistMaxRandomMultiplier) {
		Vector2 fishPosition = new Vector2(inPlayerFish.x, inPlayerFish.y);
		Vector2 partnerFishPosition = new Vector2(inPartnerFish.x, inPartnerFish.y);

		Vector2 fish2Direction = (partnerFishPosition - fishPosition).normalized;

		Vector2 relativePosition = fishPosition + fish2Direction * (Mathf.Max(inScreenWidth, inScreenHeight)/2f * UnityEngine.Random.Range(inDistMinRandomMultiplier, inDistMaxRandomMultiplier) + inPartnerFishMaxLength);
		return new Vec2(relativePosition.x, relativePosition.y);
	}

	/// <summary>
	/// Shows the full-eggs panel, sound and riser every time for players under 10 dragon points;
	/// for others, only until it has been shown once.
	/// </summary>
	public void DoNotAddPartnerFishBecauseEggSlotsAreFull() {
		int dragonPoints = 0;
		if(GameClass.Obj != null && GameClass.Obj.GameData != null) {
			dragonPoints = GameClass.Obj.GameData.DragonPoints;
		}
		if (dragonPoints < 10 || !_eggSlotsFullMessageDisplayed) {
			InfoPanelController.InitialiseUniqueInfoPanel( typeof(InfoPanelEggsListFullClass), 3);
			AudioClass.Play("Zen_UI_EggsFull", 0, 0, 1);
			_pondUI.TextRiser.Display(Loc.T("No mate will come if your eggs list is full.", "IDS_TEXT_RISER_EGGS_LIST_FULL"));
			_eggSlotsFullMessageDisplayed = true;
		}
	}

	/// <summary>
	/// Requires an existing partner. A partner that never started mating is reported as spurned for
	/// its trigger fid. The music changes only outside ascension.
	/// </summary>
	public void RemovePartnerFish() {
		if (!_fishPartner.MatingTriggered) {
			GameClass.Obj.SpurnPartnerFor(_fishPartner.TriggerFid);
		}
		_fishPartner.Spurned = true;
		_ringGauge.Hide(FullScreenCircularGaugeClass.GaugeType.WOOING);
		InfoPanelController.RemoveUniqueInfoPanel(typeof(InfoPanelEggsListFullClass));
		
		if(!IsAscending) {
			AudioClass.MusicPlay (9); // Zen_Music_Spurn
		}

		Destroy(_fishPartner.gameObject);
		_fishPartner = null;
	}

	/// <summary>
	/// Removes partner and baby fish that drift more than 1.2 screen widths or heights from the
	/// camera centre on either axis, e.g. beyond 1228.8 units horizontally for a width of 1024. A
	/// partner in state 2, or any partner while a mating wheel exists, is kept.
	/// </summary>
	private void UpdateAllNonPlayerFishTick() {
	// Baby Fish
	// Partner Fish 
	// remove them when they are off screen
		Vec2 cameraCenter = _pondCamera.Center;
		float xdif;
		float ydif;

		// Partner fish
		if (_fishPartner != null && _fishPartner.State != 2u && _matingWheel == null) {
			xdif = Mathf.Abs(cameraCenter.x - _fishPartner.Position.x);
			ydif = Mathf.Abs(cameraCenter.y - _fishPartner.Position.y);
			if (xdif > _w * 1.2 || ydif > _h * 1.2) { // distance off screen
				RemovePartnerFish();
			}
		}

		// Baby fish
		for (int i = _babyFish.Count - 1; i >= 0; i--) {
			BabyFishClass baby = _babyFish [i];
			xdif = Mathf.Abs(cameraCenter.x - baby.Position.x);
			ydif = Mathf.Abs(cameraCenter.y - baby.Position.y);
			if (xdif > _w * 1.2 || ydif > _h * 1.2) { // distance off screen

				for (int j = 0; j < _babyFishZOrderArray.Length; j++) {
					if (_babyFishZOrderArray[j] == baby) {
						_babyFishZOrderArray[j] = null;
						break;
					}
				}

				_babyFish.RemoveAt(i);
				Destroy(baby.gameObject);
				baby = null;
			}
		}
	}

	/// <summary>
	/// Partner speed tuning: 0.93 of the player's average speed, scaled down to 0.65 of that when
	/// swimming head-on. PARTNER_FISH_MAX_LENGTH pads the off-screen spawn distance.
	/// </summary>
	const float SPEED_MODIFIER_FOR_PARTNER_FISH_TO_PLAYER_FISH = 0.93f;
	const float MIN_SPEED_MODIFIER_FOR_PARTNER_FISH_HEADON_PLAYER_FISH = 0.65f;
	const float PARTNER_FISH_MAX_LENGTH = 200f;

	/// <summary>
	/// Runs about every 500 ms of pond time. The hints form an else-if chain, so at most one shows
	/// per tick: the level-up riser after 12 s and its alert after 25 s, then the gem riser after
	/// 35 s and its alert after 45 s, each once. Alerts pause the pond and are skipped while
	/// mating.
	/// </summary>
	private void PondTickHandler() {
		if (Fish != null) {
			_preyManager.UpdatePreyTick();
		}
		UpdateAllNonPlayerFishTick();

		// help for new users
		int currTimeMilliseconds = GetCurrentTime();
		if (_levelUpNeverEverClicked && (currTimeMilliseconds - _levelUpNeverEverClickedStartMilliseconds) > 12*1000 && !_levelUpNeverEverClicked_RiserShown) {
			_pondUI.TextRiser.Display(Loc.T("Tap the 'Level up' notification below.", "IDS_HINT_LEVEL_UP_1"));
			_levelUpNeverEverClicked_RiserShown = true;
		} else if (_levelUpNeverEverClicked && (currTimeMilliseconds - _levelUpNeverEverClickedStartMilliseconds) > 25*1000 && !_levelUpNeverEverClicked_AlertShown && !IsMating) { 
			Paused = true;
			AlertManager.ShowAlertOk(Loc.T("By leveling up, you have earned new Ability points. Let's go spend them!", "IDS_HINT_LEVEL_UP_2"), Loc.T("Hint", "IDS_HINT"), AlertClass.Type.ALERT_INFO, new UnityEngine.Events.UnityAction(this.GotoFishDetailScreenHandler));
			_levelUpNeverEverClicked_AlertShown = true;
			_levelUpNeverEverClicked = false; // only allow the riser to start once.
		} else if (_gemsButtonNeverEverClicked && _gemsButtonNeverClickedThisSession && (currTimeMilliseconds - _gemsButtonNeverEverClickedStartMilliseconds) > 35*1000 && !_gemsButtonNeverEverClicked_RiserShown) {
			_pondUI.TextRiser.Display(Loc.T("Tap the bouncing 'Gem' button below.", "IDS_HINT_GEM_CRAFTING_1"));
			_gemsButtonNeverEverClicked_RiserShown = true;
		} else if (_gemsButtonNeverEverClicked && _gemsButtonNeverClickedThisSession && (currTimeMilliseconds - _gemsButtonNeverEverClickedStartMilliseconds) > 45*1000 && !_gemsButtonNeverEverClicked_AlertShown && !IsMating) { 
			Paused = true;
			AlertManager.ShowAlertOk(Loc.T("You have eaten enough to craft a gem! Let's get crafting!", "IDS_HINT_GEM_CRAFTING_2"), Loc.T("Hint", "IDS_HINT"), AlertClass.Type.ALERT_INFO, new UnityEngine.Events.UnityAction(this.GotoGemCraftingPopupHandler));
			_gemsButtonNeverEverClicked_AlertShown = true;
			_gemsButtonNeverEverClicked = false; // only allow the riser to start once.
		}
	}

	/// <summary>
	/// Offers the reward-video panel only when it is allowed this session, the player wants another
	/// video, and both the login-day and daily limits permit it.
	/// </summary>
	private void RewardVideoLoadedHandler(object sender, System.EventArgs e) {
		if (AllowRewardVideoInfoPanel 
				&& GameClass.Obj.GameData.WantToWatchAnotherVideoAd 
				&& GameClass.Obj.HaveEnoughLoginDaysPassedForRewardedAds 
				&& !GameClass.Obj.HaveMaximumDailyRewardedAdsBeenShown) { 
			InfoPanelController.InitialiseUniqueInfoPanel( typeof(InfoPanelIncentivisedAdsClass), 3);
		}
	}

	/// <summary>
	/// Withdraws the offer as soon as a video opens.
	/// </summary>
	private void RewardVideoOpenedHandler(object sender, System.EventArgs e) {
		InfoPanelController.RemoveUniqueInfoPanel(typeof(InfoPanelIncentivisedAdsClass));
	}

	public void GotoFishDetailScreenHandler() {
		LevelUpInfoPanelTouched();
	}

	private void GotoGemCraftingPopupHandler() {
		Obj.GemCraftingButtonController.GemButtonTriggered();
	}

	/// <summary>
	/// Marks the gem button as needing crafting. For Fid 1 at portal level 1, with no press yet
	/// this session, it also starts the gem hint timer.
	/// </summary>
	public void GemsNeedToBeCrafted(GemProgressDataClass inGemProgressData) {
		_gemButtonCraftingController.GemsNeedToBeCrafted = true;
		
		// help for new users
		if(Fish.Genetics.Fid == 1 && !_gemsButtonNeverEverClicked && inGemProgressData.PortalLevel == 1 && _gemsButtonNeverClickedThisSession) {
			_gemsButtonNeverEverClicked = true;
			_gemsButtonNeverEverClickedStartMilliseconds = GetCurrentTime();
		}
	}

	/// <summary>
	/// Stops the gem hint for the rest of this session.
	/// </summary>
	public void GemButtonTriggered() {
		_gemsButtonNeverEverClicked = false; // stop helper from running.
		_gemsButtonNeverClickedThisSession = false;
	}

	/// <summary>
	/// Stops the level-up hint and opens the fish details screen for the player fish. Fish is null
	/// during the intro.
	/// </summary>
	public void LevelUpInfoPanelTouched() {
		_levelUpNeverEverClicked = false; // stop helper from running.
		
		ScreenFishDetailsClass screen = GameController.Obj.GetScreen<ScreenFishDetailsClass> ();
		screen.SetContext (Fish.Genetics);
		GameController.Obj.screenNavigator.PushScreen(screen);
	}

	// gettors & setters

	public float Width {
		get {return _w;}
	}
	
	public float Height {
		get {return _h;}
	}

	public EasyMonoBehaviour Environment {
		get {return _environment;}
	}

	public PlayerFishClass Fish {
		get {return _fish1 as PlayerFishClass;}
	}
	
	/// <summary>
	/// Writes into the caller's vector rather than allocating one; requires _fish1.
	/// </summary>
	public void GetFishPosition(Vec2 outValue) {
		outValue.Set(_fish1.x, _fish1.y);
	}
	
	public GameObject MiddlePlantHolder {
		get {return _middlePlantHolder;}
	}
	
	public GameObject TopPlantHolder {
		get {return _topPlantHolder;}
	}

	public PartnerFishClass PartnerFish {
		get {return _fishPartner;}
	}

	public bool Fid0NeverSpurnedOrMated {
		get {
			return _fid0NeverSpurnedOrMated;
		} set {
			_fid0NeverSpurnedOrMated = value;
		}
	}
	
	/// <summary>
	/// Creates a single mating wheel; later calls while it exists do nothing. In the intro the
	/// wheel sits at the origin. Otherwise it sits midway between the two fish, e.g. (100,0) and
	/// (300,200) give (200,100), and the header hides while mating music plays.
	/// </summary>
	public void MateWithMe(PartnerFishClass inPartnerFish) {
		if (_matingWheel == null) {
			if (_fish1 is PartnerFishClass) {
				_matingWheel = new MatingWheelClass(this, 0f, 0f, _fish1, inPartnerFish);
			} else {
				_header.Hide(false);
				AudioClass.MusicPlay (6); // Zen_Music_WaitForEgg
				AudioClass.Play ("Zen_Music_Mate", 0, 0, 1);
				
				_matingWheel = new MatingWheelClass(this, (_fish1.x + inPartnerFish.x) / 2f, (_fish1.y + inPartnerFish.y) / 2f, _fish1, inPartnerFish);
			}
		}
	}
	
	/// <summary>
	/// Makes a scene egg in hatch mode; assigning Egg destroys any previous egg object.
	/// </summary>
	public void PlayHatchEggSequence(EggDataClass inEggData)
	{
		Egg = PrefabInstantiator.Obj.MakeEggForScene().GetComponent<EggClass>();
		Egg.scaleXY = 0.58f; // this looks better when hatching
		Egg.Initialise(inEggData, EggClass.EggMode.HATCH_TO_FISH);
		Egg.LaunchNewEgg(this, null, null);
	}
	
	/// <summary>
	/// Eggs can spawn only while mating is active; otherwise this returns false.
	/// </summary>
	public bool SpawnEggs(EggDataClass inEggData) {
		bool success = false;
		if (_matingWheel != null && !_matingWheel.MatingStopped) {
			success = _matingWheel.SpawnEggs(inEggData);
		} 
		return success;
	}

	/// <summary>
	/// Requires _egg. Turns the egg into a fish and returns early when no genetics are available. A
	/// negative egg id marks the first game egg: both intro parents are destroyed and replaced by a
	/// player fish at (0,0), and OnPondActivated hooks its events. Any other egg becomes a baby at
	/// the egg's position in the first free z-order slot. The egg object is destroyed at the end
	/// through the Egg setter.
	/// </summary>
	public void HatchInstantly(GeneticsClass inHatchedFishGenetics=null) {
		Common.OutputAppendText ("\n PondClass.as::HatchInstantly: Hatch:7:calling RegisterFishInCollection()", 8388608u);
		GeneticsClass hatchedFishGenetics = _egg.Genetics;
		if (inHatchedFishGenetics != null) {
			hatchedFishGenetics = inHatchedFishGenetics;
		}

		if (hatchedFishGenetics == null) {
			return;
		}

		if (_egg.Id < 0) { // the game's first fish was born!
			if (_fishPartner != null) {
				Destroy(_fishPartner.gameObject);
			}
			_fishPartner = null;
			if (_fish1 != null) {
				Destroy(_fish1.gameObject);
			}
			_fish1 = null;
			_debugFish1Sequence += DEBUG_ASSIGN_FISH_NULL_HATCH_INSTANTLY;
			GameObject newKoi = PrefabInstantiator.Obj.MakeKoi();
			_fish1 = newKoi.AddComponent<PlayerFishClass>() as PlayerFishClass;
			_debugFish1Sequence += DEBUG_ASSIGN_FISH_PLAYER;
			_fish1.Initialise(hatchedFishGenetics, 0f, 0f, 90f/180f * Mathf.PI);
			OnPondActivated();
			_gemButtonCraftingController.GameplayVisible = true;
		} else {
			GameObject newKoi = PrefabInstantiator.Obj.MakeKoi();
			BabyFishClass babyFish = newKoi.AddComponent<BabyFishClass>();
			babyFish.Initialise(hatchedFishGenetics, _egg.x, _egg.y, 90f/180f * Mathf.PI);
			_babyFish.Add(babyFish);

			for (int i = 0; i < _babyFishZOrderCount; i++) {
				if (_babyFishZOrderArray [i] == null) {
					_babyFishZOrderArray [i] = babyFish;
					babyFish.z = i * -1;
					break;
				}
			}
			if (_egg.EggCollectionEventType != 0) {
				babyFish.SetShowCollectionEvent(_egg.EggCollectionEventType);
			}
		}
		_header.InitialiseGauges();
		Egg = null;
	}

	/// <summary>
	/// Hatches the egg with the given genetics, then plays the hatch animation, whose midpoint
	/// creates the fish.
	/// </summary>
	public void HatchAnimationStart(GeneticsClass inHatchedFishGenetics) {
		_egg.Hatch(inHatchedFishGenetics);
		StartEggToFishAnimation ();
	}

	/// <summary>
	/// The intro egg hatches with the current pond fish's genetics; a regular hatch egg starts the
	/// animation directly. Both paths go through Obj.Egg, which must be set.
	/// </summary>
	public void CompleteEggToFishSequence() {
		if(Obj.Egg.Mode == EggClass.EggMode.GAME_INTRO_SEQUENCE) {
			HatchAnimationStart(GameClass.Obj.GameData.CurrentPondFish);
		} else if(Obj.Egg.Mode == EggClass.EggMode.HATCH_TO_FISH) {
			StartEggToFishAnimation ();
		}
	}

	/// <summary>
	/// The first-fish egg keeps its music and header state. An incubating egg shows the new-egg
	/// popup and keeps the wheel; otherwise the header returns and the wheel is disposed.
	/// </summary>
	public void StopMating() {
		bool ForceHideHeader = false;
		if (_egg != null && _egg.Id < 0) {
			// don't change the music for the first fish's egg
		} else {
			AudioClass.MusicPlay (7); // Zen_Music_MatingEnded
			ForceHideHeader = true;
		}
		if (_egg != null && _egg.Mode == EggClass.EggMode.INCUBATING) {
			PopupNewEggClass popup = GameController.Obj.GetPopup<PopupNewEggClass>();
			popup.Show();
		} else {
			if (ForceHideHeader) {
				_header.Show(false);
			}
			if (_matingWheel != null) {
				_matingWheel.Dispose();
				_matingWheel = null;
			}
		}
	}
	
	public void DestroyMatingWheelAndPositionPond() {
		// happens when a new egg has been laid, e.g. while switching pond screens etc.
		if (_matingWheel != null ) {
			_matingWheel.Dispose();
			_matingWheel = null;
			// Snaps the camera to its target without easing, and redraws the floor, caustics and
			// gradient with zero elapsed time so the background matches at once.
			_pondCamera.Center.Copy(PondCameraTarget);
			Vec2 cameraCenter = _pondCamera.Center;
			_mainUnityCamera.SetXY(cameraCenter.x, cameraCenter.y);
			_floorCircle.FrameUpdate(0, 0);
			_causticSprite.FrameUpdate(0, 0);
			_colourGradient.FrameUpdate(0, 0);
		}
	}

	/// <summary>
	/// A wheel that still exists but has stopped counts as not mating.
	/// </summary>
	public bool IsMating {
		get {
			return _matingWheel != null && !_matingWheel.MatingStopped;
		}
	}

	/// <summary>
	/// During the intro the camera centres on the origin, taken from TempObjectsPool; otherwise an
	/// existing mating wheel takes priority over the fish position.
	/// </summary>
	public Vec2 PondCameraTarget {
		get {
			if (_fish1 is PartnerFishClass) {
				return TempObjectsPool._vector2.Set(0f, 0f);
			} else {
				return _matingWheel == null ? _fish1.Position : _matingWheel.Position; 
			}
		}
	}

	public PondViewportClass PondCamera {
		get {return _pondCamera;}
	}

	/// <summary>
	/// Setting a different egg destroys the old egg's object; setting the same egg is ignored.
	/// </summary>
	public EggClass Egg {
		get {return _egg;}
		set {
			if (value == _egg) {
				return;
			}
			if (_egg != null) {
				Destroy(_egg.gameObject);
			}
			_egg = value;
		}
	}

	/// <summary>
	/// Consumed by the next Refresh, which plays the hatch and clears this value.
	/// </summary>
	public EggDataClass EggToHatch {
		set {_eggToHatch = value;}
	}

	public bool IsAscending {
		get{return _activeCutscene != null && _activeCutscene is CutsceneAscensionClass;}
	}
#endregion ***** MANAGED HANDLERS *****

	/// <summary>
	/// Per frame: orb update, timing and touch handling (touch only when unpaused), then everything
	/// else only if pond time advanced. While paused GetCurrentTime stands still, so after the
	/// first paused frame the elapsed time is zero and the pond freezes. The order is cutscene,
	/// fish, damage frame, egg and babies, portal check, 500 ms tick, prey, click-tap, camera,
	/// floor, caustics, ring gauge, decor, treasure.
	/// </summary>
	private void FrameUpdate_Call() {
		
		if (GameClass.Obj == null) {
			if(!_repeatingErrorFound) {
				_repeatingErrorFound = true;
				GameClass.HandleError("PondClass::FrameUpdate_Call Error GameClass.Obj == null", false);
			}
			return;
		}
		
		OrbClass.FrameUpdate();
		int currentTick = GetCurrentTime();
		
		if (_lastUpdateTick == 0) {
			_lastUpdateTick = currentTick;
		}
		float elapsedMilliseconds = (currentTick - _lastUpdateTick);
		float elapsedSeconds = elapsedMilliseconds/1000f;
		_totalMillisecondsElapsed += elapsedMilliseconds;
		_lastUpdateTick = currentTick;

		_numFramesElapsed++;
		// Checked once, at frame 500. An average interval below 33 ms, e.g. 15000 ms / 500 = 30
		// ms, caps the frame rate at 30.
		if (_numFramesElapsed == 500) {
			float averageFrameInterval = _totalMillisecondsElapsed / 500f;
			if (averageFrameInterval < 33) {
				Application.targetFrameRate = 30;
			}
		}
		
		if (!Paused) {
			FrameUpdate_DetectTouch();
			if (_environment!=null && _pondTouchClickOrDrag) {
				FrameUpdate_ProcessTouch();
			}
		}
		
		bool ascending = IsAscending;
		
		if (elapsedSeconds == 0) {
			return;
		}
		
		if (_activeCutscene != null) {
			_activeCutscene.FrameUpdate(elapsedSeconds, currentTick);
		}
		
		FrameUpdate_UpdateTheFish(elapsedSeconds, currentTick);
		FrameUpdate_UpdateTheDamageFrame(ascending);
		
		// Egg and babies are frozen during ascension; the ring gauge mirrors hatching progress.
		if (!ascending) {
			if (_egg != null && _egg.isActiveAndEnabled) {
				_egg.FrameUpdate();
				if (_ringGauge != null) {
					_ringGauge.Value = _egg.HatchingAnimationCompleteFactor;
				}
			}
			
			foreach (BabyFishClass baby in _babyFish)
			{
				if(baby == null) {
					if(!_repeatingErrorFound) {
						_repeatingErrorFound = true;
						GameClass.HandleError("PondClass::FrameUpdate_Call Error baby == null", false);
					}
					// A null baby ends this frame's baby loop.
					break;
				}
				baby.RemoteFrameUpdate(elapsedSeconds, currentTick, null, false, -1f);
			}
		}
		
		if (_gemPortalProximityCheckStarted) {
			FrameUpdate_CheckPortalProximity();
		}
		
		// Fires when strictly more than 500 ms of pond time has passed since the last tick.
		if (currentTick > _lastPondTimerTick + 500) {
			_lastPondTimerTick = currentTick;
			PondTickHandler();
		}
		
		if (!ascending) {
			FrameUpdate_UpdateThePreyManagerAndEat(elapsedSeconds, currentTick);
			// The marker tracks the tapped prey while it lives.
			if (ClickTap != null && _preyTouched != null && !_preyTouched.IsDead) {
				ClickTap.x = _preyTouched.x;
				ClickTap.y = _preyTouched.y;
			}
		}
		
		ClickTap.FrameUpdate(GetCurrentTime());
		
		// move the camera to the pond centre if necessary
		_pondCamera.FrameUpdate(PondCameraTarget, elapsedSeconds);
		Vec2 cameraCenter = _pondCamera.Center;
		_mainUnityCamera.SetXY(cameraCenter.x, cameraCenter.y);
		
		if (_floorCircle == null) {
			if(!_repeatingErrorFound) {
				_repeatingErrorFound = true;
				GameClass.HandleError("PondClass::FrameUpdate_Call Error _floorCircle == null", false);
			}
		} else {
			_floorCircle.FrameUpdate(elapsedSeconds, currentTick);
		}
		
		if (_causticSprite == null) {
			if(!_repeatingErrorFound) {
				_repeatingErrorFound = true;
				GameClass.HandleError("PondClass::FrameUpdate_Call Error _causticSprite == null", false);
			}
		} else {
			_causticSprite.FrameUpdate(elapsedSeconds, currentTick);
			_colourGradient.FrameUpdate(elapsedSeconds, currentTick);
		}
		
		if (_ringGauge == null) {
			if(!_repeatingErrorFound) {
				_repeatingErrorFound = true;
				GameClass.HandleError("PondClass::FrameUpdate_Call Error _ringGauge 4 == null", false);
			}
		} else {
			// A gauge that follows the camera stays at the origin; otherwise it is placed at the
			// egg relative to the main camera.
			if(_ringGauge.isActiveAndEnabled) {
				if (_ringGauge.FollowCamera) {
					_ringGauge.x = 0;
					_ringGauge.y = 0;
				} else if(_egg != null) {
					_ringGauge.x = _egg.x - UnityEngine.Camera.main.transform.localPosition.x;
					_ringGauge.y = _egg.y - UnityEngine.Camera.main.transform.localPosition.y;
				}
			}
			_ringGauge.FrameUpdate();
		}
		
		if (DecoratorManagerClass.Obj == null) {
			if(!_repeatingErrorFound) {
				_repeatingErrorFound = true;
				GameClass.HandleError("PondClass::FrameUpdate_Call Error DecoratorManagerClass.Obj == null", false);
			}
		} else {
			// Decor gets the player fish position, or the origin during the intro.
			DecoratorManagerClass.Obj.PondUpdate(elapsedSeconds, currentTick, Fish == null ? TempObjectsPool._vector2.Set(0f, 0f) : Fish.Position);
		}

		if (_treasureManager == null) {
			if(!_repeatingErrorFound) {
				_repeatingErrorFound = true;
				GameClass.HandleError("PondClass::FrameUpdate_Call Error _treasureManager == null", false);
			}
		} else {
			_treasureManager.FrameUpdate(elapsedSeconds, currentTick);
		}
	}

	/// <summary>
	/// Hides the marker when the pond screen is not active, there is no player fish, mating is
	/// running, or any alert is open.
	/// </summary>
	public void TryShowClickTapElseHide(float inX, float inY) {
		if (GameController.Obj.screenNavigator.activeScreen as ScreenPondClass == null || Obj.Fish == null || Obj.IsMating || GameController.Obj.AlertCanvas.transform.childCount > 0) {
			ClickTap.Hide ();
		} else {
			ClickTap.Show(inX, inY);
		}
	}

	/// <summary>
	/// A press starts a pond drag only when nothing is selected in the event system or the selected
	/// object has no Button. The drag lasts until all input is released. The first branch covers a
	/// mouse press and the second a first touch; every branch records the pointer position.
	/// </summary>
	public void FrameUpdate_DetectTouch() {
		if (Input.touchCount == 0 && !Input.GetMouseButton(0)) {
			_pondTouchClickOrDrag = false;
		}
		else {
			// If the pointer is over one of our buttons then the pond doesn't take the touch
			if (Input.GetMouseButtonDown(0) && ( EventSystem.current == null || EventSystem.current.currentSelectedGameObject == null || EventSystem.current.currentSelectedGameObject.GetComponent<Button>() == null )) {
				_pondTouchClickOrDrag = true;
				ScreenToWorldHelper.Set(Input.mousePosition.x, Input.mousePosition.y, 0);
			} 
			else if (Input.touchCount > 0 && Input.touches[0].phase == TouchPhase.Began && ( EventSystem.current == null || EventSystem.current.currentSelectedGameObject == null || EventSystem.current.currentSelectedGameObject.GetComponent<Button>() == null )) {
				_pondTouchClickOrDrag = true;
				ScreenToWorldHelper.Set(Input.mousePosition.x, Input.mousePosition.y, 0);
			} 
			else {
				ScreenToWorldHelper.Set(Input.mousePosition.x, Input.mousePosition.y, 0);
			}
		}
		_mouseButtonState = _pondTouchClickOrDrag;
	}

	private Vector3 ScreenToWorldHelper = new Vector3();
	/// <summary>
	/// Converts the pointer to world space and looks for prey under it; a hit moves the target onto
	/// the prey. While the prey hint is armed, misses are counted: more than 20 misses after 35 s
	/// shows the first riser, and more than 30 after 60 s shows the second, which also disarms the
	/// hint.
	/// </summary>
	public void FrameUpdate_ProcessTouch() {
		ScreenToWorldHelper.Set(Input.mousePosition.x, Input.mousePosition.y, 0);
		Vector3 v = Camera.main.ScreenToWorldPoint(ScreenToWorldHelper);
		_lastMousePosition.x = v.x;
		_lastMousePosition.y = v.y;
		if (_preyManager == null) {
			if(!_repeatingErrorFound) {
				_repeatingErrorFound = true;
				GameClass.HandleError("PondClass::FrameUpdate_Call Error _preyManager == null", false);
			}
			_preyTouched = null;
		} else {
			_preyTouched = _preyManager.IsTapOnPrey(_lastMousePosition);
		}
		if (_preyNeverEverClicked) { // touch/click on prey only states
			if (_preyTouched) {
				_preyNeverEverClicked = false;
				GameClass.Obj.AnalyticsTrackFTUE("fid0_tap_first_prey", GameClass.Obj.ServerTimeNow - GameClass.Obj.GameData.UserCreatedTime);
			} else {
				_preyNeverEverClickedCount++;
				int currTimeMilliseconds = GetCurrentTime();
				if (_preyNeverEverClickedCount > 20 && (currTimeMilliseconds - _preyNeverEverClickedStartMilliseconds) > 35*1000 && !_preyNeverEverClickedCount_Riser1Shown) {
					_pondUI.TextRiser.Display(Loc.T("Tap once on a prey to chase them", "IDS_HINT_TAP_PREY_1"));
					_preyNeverEverClickedCount_Riser1Shown = true;
				} else if (_preyNeverEverClickedCount > 30 && (currTimeMilliseconds - _preyNeverEverClickedStartMilliseconds) > 60*1000 && !_preyNeverEverClickedCount_Riser2Shown) {
					_pondUI.TextRiser.Display(Loc.T("Try tapping once on a prey to chase them", "IDS_HINT_TAP_PREY_2"));
					_preyNeverEverClickedCount_Riser2Shown = true;
					_preyNeverEverClicked = false; // once off
				}
			}
		}

		if (_preyTouched) {
			_lastMousePosition.setTo(_preyTouched.x , _preyTouched.y);
		}

		if (Paused) {
			ClickTap.Hide();
		} else {
			TryShowClickTapElseHide(_lastMousePosition.x, _lastMousePosition.y);
		}
	}

	/// <summary>
	/// Scratch vector reused across calls to avoid allocations; its contents change between uses.
	/// </summary>
	private Vec2 _temp = new Vec2(0, 0);
	
	/// <summary>
	/// A cutscene may block all fish updates. An active mating wheel drives both fish; otherwise
	/// either the intro parents or the player fish and its partner are updated.
	/// </summary>
	private void FrameUpdate_UpdateTheFish(float elapsedSeconds, int ticks) {

		if(_activeCutscene != null && !_activeCutscene.AllowFishUpdate) {
			return;
		}
		
		if (_matingWheel!=null && !_matingWheel.MatingStopped) {
			_matingWheel.FrameUpdate(elapsedSeconds, ticks); 
		} else {
			if (_fish1 == null) {
				if(!_repeatingErrorFound) {
					_repeatingErrorFound = true;
					GameClass.HandleError("PondClass::FrameUpdate_Call Error _fish1 == null, _debugFish1Sequence = "+_debugFish1Sequence, false);
				}
			} else {
				// Intro parents: both are updated, with a zero target vector before an egg exists
				// and null after.
				if (_fish1 is PartnerFishClass) {
					if (_egg == null) {
						_temp.Set(0, 0);
						(_fish1 as PartnerFishClass).RemoteFrameUpdate(elapsedSeconds, ticks, _temp, false, -1);
						_temp.Set(0, 0);
						if (_fishPartner == null ) {
							if(!_repeatingErrorFound) {
								_repeatingErrorFound = true;
								GameClass.HandleError("PondClass::FrameUpdate_Call Error _fishPartner == null", false);
							}
						} else {
							_fishPartner.RemoteFrameUpdate(elapsedSeconds, ticks, _temp, false, -1);
						}
					} else {
						PartnerFishClass partner1 = _fish1 as PartnerFishClass;

						if (partner1 == null ) {
							if(!_repeatingErrorFound) {
								_repeatingErrorFound = true;
								GameClass.HandleError("PondClass::FrameUpdate_Call Error partner1 == null", false);
							}
						} else {
							partner1.RemoteFrameUpdate(elapsedSeconds, ticks, null, false, -1);
						}
						if (_fishPartner != null) {
							_fishPartner.RemoteFrameUpdate(elapsedSeconds, ticks, null, false, -1); 
						}
					}
				} else {
					// The player fish steers toward the click-tap marker only while the marker is
					// shown.
					Vec2 showClickTapPosition = null;
					if (ClickTap != null && ClickTap.isActiveAndEnabled) {
						showClickTapPosition = _temp.Set(ClickTap.x, ClickTap.y);
					}

					if (Fish == null) {
						if(!_repeatingErrorFound) {
							_repeatingErrorFound = true;
							GameClass.HandleError("PondClass::FrameUpdate_Call Error _fish1 as PlayerFish == null", false);
						}
					} else {
						Fish.FrameUpdate(elapsedSeconds, ticks, _mouseButtonState, showClickTapPosition, _preyTouched);
					}
					
					if (_fishPartner != null) {
						// stop wooing in the event that the player swims onto the partner or the partner lost interest
						if (_fishPartner.State == 2u) {
							bool playerFishIsOnPartnerPosition = _temp.Copy(_fish1.Position).Subtract(_fishPartner.Position).length < 50f;
							bool partnerLostInterest = _fishPartner.WooingFactor > 0.25;
							if (playerFishIsOnPartnerPosition || partnerLostInterest) {
								_fishPartner.ChangeState(1u, null);
							}
						}
						
						// Example: Speed 100 and SpeedStat 60 give 80 × 0.93 = 74.4, which the
						// orientation rule can cut to 48.36 before mating starts.
						float speedOfPartner = (_fish1.Speed + _fish1.Genetics.SpeedStat) / 2f * SPEED_MODIFIER_FOR_PARTNER_FISH_TO_PLAYER_FISH;
						if (!_fishPartner.MatingTriggered) {
							speedOfPartner = ModifySpeedBasedOnPlayerFishOrientation(speedOfPartner, MIN_SPEED_MODIFIER_FOR_PARTNER_FISH_HEADON_PLAYER_FISH, _fishPartner, _fish1);
						}
						_fishPartner.RemoteFrameUpdate(elapsedSeconds, ticks, null, false, speedOfPartner);
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Maps the cosine between the two velocity directions from [-1,1] to [0,1] and lerps from the
	/// given minimum to 1. With 0.65, head-on (cos -1) gives 0.65, perpendicular gives 0.825, and
	/// the same heading gives 1.
	/// </summary>
	private float ModifySpeedBasedOnPlayerFishOrientation(float inSpeed, float inLargestSpeedModifierOnApproach, MovingObject partnerFish, MovingObject playerFish) {
		Vector2 partnerFishVelocity = new Vector2(partnerFish.Velocity.x, partnerFish.Velocity.y).normalized;
		Vector2 playerFishVelocity = new Vector2(playerFish.Velocity.x, playerFish.Velocity.y).normalized;
		float cosAngleBetweenPositions = Vector2.Dot(partnerFishVelocity, playerFishVelocity);
		float speedModifier = Mathf.Lerp(inLargestSpeedModifierOnApproach, 1f, (cosAngleBetweenPositions+1f)/2f);
		
		return speedModifier * inSpeed;
	}
	
	/// <summary>
	/// During ascension the red frame fades by 0.05 per frame and its sound stops at zero.
	/// Otherwise a triggered frame rises by 0.025 per frame while below 0.5, about 20 frames from
	/// 0, and the looping sound follows its alpha. An untriggered frame falls by 0.025 per frame,
	/// and the sound stops at zero.
	/// </summary>
	private void FrameUpdate_UpdateTheDamageFrame(bool ascending) {
		if (ascending) {
			if (_damageFrame == null) {
				if(!_repeatingErrorFound) {
					_repeatingErrorFound = true;
					GameClass.HandleError("PondClass::FrameUpdate_Call Error _damageFrame == null", false);
				}
			} else {
				if (_damageFrame.alpha > 0) {
					_damageFrame.alpha -= 0.05f;
				}
				if (_damageFrame.alpha <= 0) {
					_damageFrame.alpha = 0;
					AudioClass.StopSound("Zen_SFX_Red");
				}
			}
		} else {
			if (_damageFrame == null) {
				if(!_repeatingErrorFound) {
					_repeatingErrorFound = true;
					GameClass.HandleError("PondClass::FrameUpdate_Call Error _damageFrame 2 == null", false);
				}
			} else if (_damageFrame.Triggered) {
				if (_damageFrame.alpha < 0.5) {
					_damageFrame.alpha += 0.025f;
				}
				AudioClass.Play ("Zen_SFX_Red", -1, int.MaxValue, _damageFrame.alpha);
			} else if (_damageFrame.alpha > 0) {
				_damageFrame.alpha -= 0.025f;
				if (_damageFrame.alpha <= 0) {
					_damageFrame.alpha = 0;
					AudioClass.StopSound("Zen_SFX_Red");
				} else {
					AudioClass.Play ("Zen_SFX_Red", -1, int.MaxValue, _damageFrame.alpha);
				}
			}
		}
	}

	/// <summary>
	/// Runs only while no expand-pond panel is up and GemPortalActivateCheck has not fired. If the
	/// marker is within 5 units of the last symbol on both axes, the fish is heading there and the
	/// timer is left alone. Otherwise the first call starts the timer; after 5000 ms of real time
	/// the reminder shows and the timer restarts.
	/// </summary>
	private void FrameUpdate_CheckPortalProximity() {
		// check to see if we are close to the current portal
		if (!GemPortalActivateCheck() && DecoratorManagerClass.Obj != null && InfoPanelController.GetFirstInfoPanelOfType(typeof(InfoPanelExpandPondClass)) == null) {
			var portal = DecoratorManagerClass.Obj.Symbols[DecoratorManagerClass.Obj.Symbols.Count-1];

			if (ClickTap == null || (portal != null && ( Mathf.Abs(ClickTap.x - portal.x) > 5f || Mathf.Abs(ClickTap.y - portal.y) > 5f))) { // if this fish is travelling directly to the portal, don't show & start the timer.
				
				if (_goingToPortalReminderTime == 0) {
					_goingToPortalReminderTime = Common.getTimer();
				} else if (Common.getTimer() > _goingToPortalReminderTime + 5000) {
					AudioClass.Play("Zen_UI_GoPortal", 0, 0, 1);
					InfoPanelController.InitialiseUniqueInfoPanel(typeof(InfoPanelExpandPondClass), 3);
					_goingToPortalReminderTime = 0;
				}
			}
		}
	}

	/// <summary>
	/// The six-slot buffer is created once. After the prey manager fills it, a non-null first slot
	/// triggers one random eat sound named 1 to 6, since the int Random.Range excludes its upper
	/// bound. Each filled slot is then eaten, clears the tap target if it matches, and is emptied.
	/// </summary>
	private void FrameUpdate_UpdateThePreyManagerAndEat(float elapsedSeconds, int ticks) {
		// update the prey manager
		if (_eaten == null) {
			_eaten = new List<PreyBaseClass>(6);
			for (int j = 6 - 1; j >= 0; j--) {
				_eaten.Add (null);
			}
		}
		if (_preyManager == null) {
			if(!_repeatingErrorFound) {
				_repeatingErrorFound = true;
				GameClass.HandleError("PondClass::FrameUpdate_Call Error _preyManager == null", false);
			}
		} else {
			_preyManager.FrameUpdate(elapsedSeconds, ticks, _fish1 as PlayerFishClass, _eaten);
		}
		if (_eaten[0] != null) {
			AudioClass.Play(Random.Range(1, 7).ToString(), 0, 0, 1);
			
			for (int j = 6 - 1; j >= 0; j--) {
				if (_eaten[j] != null) {
					ResetFishDestinationIfOnPrey(_eaten[j]);
					if (Fish == null) {
						if(!_repeatingErrorFound) {
							_repeatingErrorFound = true;
							GameClass.HandleError("PondClass::FrameUpdate_Call Error Fish 3 == null", false);
						}
					} else {
						Fish.Eat(_eaten[j]);
					}
					_eaten[j] = null;
				}
			}
		}
	}

	/// <summary>
	/// A pending egg from game data is launched as incubating, and the new-egg popup is shown.
	/// </summary>
	public void CheckForEggAfterTransitionCompletes(ScreenNavigator.Direction direction, ScreenPanelBaseClass.Mode mode) {
		// a new egg gets laid when leaving a screen to go back into the pond
		if (GameClass.Obj.GameData.NewEgg != null) {
			EggClass newEgg = PrefabInstantiator.Obj.MakeEggForScene().GetComponent<EggClass>();
			newEgg.scaleXY = 0.58f; // this looks better when hatching
			newEgg.Initialise(GameClass.Obj.GameData.NewEgg, EggClass.EggMode.INCUBATING);
			newEgg.LaunchNewEgg(this, null, null);
			
			PopupNewEggClass popup = GameController.Obj.GetPopup<PopupNewEggClass>();
			popup.Show();
		}
	}

	public PreyManagerClass PreyManager {
		get {return _preyManager;}
	}

	public DecoratorManagerClass DecorationManager {
		get { return GameController.Obj.DecorationManager; }
	}


	public InfoPanelControllerClass InfoPanelController {
		get { return _pondUI == null ? null : _pondUI.InfoPanelController; }
	}

	public GemCraftingButtonControllerClass GemCraftingButtonController {
		get {return _gemButtonCraftingController;}
	}

	public int NumPortalsToAscend {
		get {return _numPortalsToAscend;}
	}

	/// <summary>
	/// The setter reports values outside 0..7 but still clamps them. It then resets the boundary
	/// for the new index with WorldMoveLimit+10 and 1068.
	/// </summary>
	public int PondSizeIndex {
		get { return _pondSizeIndex < 0 ? 0 : _pondSizeIndex; }
		set {
			if (_pondSizeIndex != value) {
				if (value < 0 || value >= WORLD_RADII.Length) { 
					GameClass.HandleError("Out of bounds. Setting PondSizeIndex to out of range value: "+value, true);
				}
				_pondSizeIndex = Mathf.Clamp(value, 0, WORLD_RADII.Length - 1);
				_pondBoundary.RunTimeReset(PondSizeIndex, new int[]{WorldMoveLimit + 10, 1068});
			}
		}
	}

	/// <summary>
	/// During expansion the limit grows with the boundary scale, e.g. 640 × 1.5 = 960; otherwise it
	/// is the plain radius. It reads _pondSizeIndex directly, so it needs an index that has been
	/// set.
	/// </summary>
	public int WorldMoveLimit{
		get {
			if (IsExpanding()){
				return Mathf.FloorToInt(WORLD_RADII[_pondSizeIndex] * _pondBoundary.scaleX);
			} else {
				return WORLD_RADII[_pondSizeIndex];
			}
		}
	}

	/// <summary>
	/// Hides the gem button and starts the proximity checks. Orbs for the last gem row fly from the
	/// gem button; the second orb is added only for a positive id, with 0.4 as its last argument.
	/// Unless the fish is already at the portal, a reminder shows and the fish is sent toward the
	/// last symbol.
	/// </summary>
	public void GemPortalCreated() {
		_gemButtonCraftingController.GameplayVisible = false;
		_gemPortalProximityCheckStarted = true;

		if (Fish.Genetics.Fid == 0 && DecoratorManagerClass.Obj.Symbols.Count == 1) {
			GameClass.Obj.AnalyticsTrackFTUE("fid0_firstPortalCrafted", GameClass.Obj.ServerTimeNow - GameClass.Obj.GameData.UserCreatedTime);
		}
		
		GemProgressDataClass gemProgressData = Fish.Genetics.Gems;
		int id1 = gemProgressData.ItemIDForRow(gemProgressData.length-1, true);
		int id2 = gemProgressData.ItemIDForRow(gemProgressData.length-1, false);
		GameObject portalButton = Obj.GemCraftingButtonController.GemCraftingButton.gameObject;
		Fish.AddOrb("gem", id1, portalButton, 0);
		if (id2>0) {
			Fish.AddOrb("gem", id2, portalButton, 0.4f);
		}
		
		if (!GemPortalActivateCheck()) { // check to see if we are close to the current portal, return true if so
			AudioClass.Play("Zen_UI_GoPortal", 0, 0, 1);
			InfoPanelController.InitialiseUniqueInfoPanel(typeof(InfoPanelExpandPondClass), 3);

			if (DecoratorManagerClass.Obj != null) {
				DecorationPondSymbolClass portal = DecoratorManagerClass.Obj.Symbols[DecoratorManagerClass.Obj.Symbols.Count-1];
				SetFishDestination(portal);
			}
		}
	}

	/// <summary>
	/// Runs its check at most once, since it unsubscribes first, and shows a panel only to players
	/// who have ascended at least once. The search covers pearls and, when IsZenPondAccessible,
	/// essences and decorations too, and a hit in any search counts.
	/// </summary>
	private void TryShowPromotionToPlayer() {
		// Unsubscribe from StoreOpenEvent, as we either will succeed and unsubscribe, or fail and never successfully display anything,
		// either way we will not try again.
		IAP.Obj.StoreOpenEvent -= TryShowPromotionToPlayer;

		if (!_shownStoreOfferInfoPanel && GameClass.Obj.GameData.NumAscensions > 0) {
			string package = string.Empty;
			string item = string.Empty;
			string buttonThumb = string.Empty;
			int itemsPerPackWithDiscount = int.MaxValue;

			bool isGemDiscountFound;
			isGemDiscountFound = GameShopClass.GetInfoPanelPromotionProductDetails(GameClass.Obj.GetItemDataPearls(), ref package, ref item, ref buttonThumb, ref itemsPerPackWithDiscount);
			if (GameClass.Obj.IsZenPondAccessible) {
				isGemDiscountFound |= GameShopClass.GetInfoPanelPromotionProductDetails(GameClass.Obj.GetItemDataEssences(), ref package, ref item, ref buttonThumb, ref itemsPerPackWithDiscount);
				isGemDiscountFound |= GameShopClass.GetInfoPanelPromotionProductDetails(GameClass.Obj.ItemData["decorations"], ref package, ref item, ref buttonThumb, ref itemsPerPackWithDiscount);
			} 
			
			if (isGemDiscountFound) {
				InfoPanelPromotionPackClass panel = PrefabInstantiator.Obj.MakeInfoPanel().AddComponent<InfoPanelPromotionPackClass>();
				_shownStoreOfferInfoPanel = true;
				panel.Initialise(package, item, buttonThumb);
			}
		}
	}

	/// <summary>
	/// After the gem data is rebuilt, prey follows the new portal level, the gem button returns and
	/// a new session starts.
	/// </summary>
	public void GemDataReinitialised() {
		PreyManager.UpdateAvailablePrey(_fish1.Genetics.Gems.PortalLevel);
		_gemButtonCraftingController.GameplayVisible = true;
		_fish1.Genetics.StartNewSession();
	}

	/// <summary>
	/// Uses _pondSizeIndex as the symbol index of the current portal, and returns false if the
	/// manager or that symbol is missing. Within 140 units (19600 squared), e.g. offsets of 100 and
	/// 90 give 18100, it stops the proximity check, removes the reminder, and releases orbs to the
	/// portal with GemPortalActivateComplete as the callback. On the final portal it also hides the
	/// header.
	/// </summary>
	public bool GemPortalActivateCheck() {
		if (DecorationManager == null || DecorationManager.Symbols == null || DecorationManager.Symbols.Count <= _pondSizeIndex) {
			return false;
		}

		DecorationPondSymbolClass portal = DecorationManager.Symbols[_pondSizeIndex];
		float deltaX = _fish1.Position.x - portal.x;
		float deltaY = _fish1.Position.y - portal.y;
		float distSquared = deltaX * deltaX + deltaY * deltaY; // faster
		float ACTIVATION_DIST = 140;
		float ACTIVATION_DIST_SQUARED = ACTIVATION_DIST * ACTIVATION_DIST;
		if(distSquared < ACTIVATION_DIST_SQUARED) {
			_gemPortalProximityCheckStarted = false;
			InfoPanelController.RemoveUniqueInfoPanel(typeof(InfoPanelExpandPondClass));
			Fish.ReleaseGemOrbsToPortal(portal.gameObject, GemPortalActivateComplete);
			if (Fish.Genetics.Gems.PortalLevel == _numPortalsToAscend) {
				_header.Hide(false);
			}
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Activates the portal symbol. Below the ascension count, a tween of length 4 scales the
	/// boundary to the next radius, e.g. index 0 gives 1 + (1240-640)/640 = 1.9375; the portal
	/// animation then plays and the opening is recorded and saved. At the final portal, ascension
	/// starts now, or is deferred to OnPondActivated during a transition, off the pond screen, or
	/// under a popup.
	/// </summary>
	private void GemPortalActivateComplete() {
		if (_pondSizeIndex >= DecorationManager.Symbols.Count) {
			GameClass.HandleError("GemPortalActivateComplete() index out of range: Symbols.Count="+DecorationManager.Symbols.Count+", _pondSizeIndex=" + _pondSizeIndex, false);
		} else {
			DecorationPondSymbolClass portal = DecorationManager.Symbols[_pondSizeIndex];
			portal.Activate();
	
			if (Fish.Genetics.Gems.PortalLevel < _numPortalsToAscend) {
				if (Fish.Genetics.Fid == 0 && Fish.Genetics.Gems.PortalLevel == 0) {
					GameClass.Obj.AnalyticsTrackFTUE("fid0_firstPortalOpen", GameClass.Obj.ServerTimeNow - GameClass.Obj.GameData.UserCreatedTime);
				}

				AudioClass.Play("Zen_SFX_PortalPond", 0, 0, 1);
				_pondExpandingTween = new Tween(_pondBoundary, 4f, Common.Transitions.EASE_IN, true);
				if (PondSizeIndex >= Fish.Genetics.Gems.PortalLevel) {
					GameClass.HandleError("if we are completing Activation of the GemPortal then PortalLevel should be greater than PondSizeIndex. PondSizeIndex="+PondSizeIndex, true);
				} else if (PondSizeIndex >= WORLD_RADII.Length - 1 || PondSizeIndex < 0) {
					GameClass.HandleError("PondSizeIndex and Fish.Genetics.Gems.PortalLevel are not in sync. Fish.Genetics.Gems.PortalLevel="+Fish.Genetics.Gems.PortalLevel+", PondSizeIndex="+PondSizeIndex, true);
				}

				var scaleTo = 1 + ((float)(WORLD_RADII[PondSizeIndex+1] - WORLD_RADII[PondSizeIndex]) / WORLD_RADII[PondSizeIndex]);
				_pondExpandingTween.scaleTo(scaleTo);
				_pondExpandingTween.OnComplete += PondBoundaryScaleCompleteHandler;
				_pondExpandingTween.Activate();
				
				StartPortalOpenAnimation();
				Fish.Genetics.Gems.SetPortalOpened(); // resets the gem counts.
				Fish.Genetics.Session.AddAction("OPEN_PORTAL");
				GameClass.Obj.CommunicationsTickHandler(); // this call causes a save to occur after updating session.

			} else {
				if (GameController.Obj.screenNavigator.IsInTransition 
				    ||GameController.Obj.screenNavigator.activeScreen as ScreenPondClass == null 
				    || GameController.Obj.screenNavigator.NumActivePopups != 0) {
					_shouldResumeAscension = true;
				}
				else {
					StartAscension();
				}
			}
		}
	}

	/// <summary>
	/// Starts the cutscene and keeps the screen awake until it completes. The fish leaves its
	/// slots, its session is closed and the current pond fish is cleared; rewards and the ascension
	/// count are updated and the server message is queued. PreAscensionMask is read before
	/// RegisterDragonInCollection, so it keeps the entry as it was before this ascension. Fish
	/// still refers to _fish1, so it stays valid after CurrentPondFish is set to null.
	/// </summary>
	private void StartAscension() {
		GameDataClass gameData = GameClass.Obj.GameData;

		if (gameData.DragonPoints == 0) {
			GameClass.Obj.AnalyticsTrackFTUE("first_ascension", GameClass.Obj.ServerTimeNow - GameClass.Obj.GameData.UserCreatedTime);
		}

		_activeCutscene = PrefabInstantiator.Obj.MakeAscensionCutscene().GetComponent<CutsceneAscensionClass>();
		_activeCutscene.StartCutscene(GetCurrentTime());
		
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
		CutsceneBaseClass.OnCompleted += AscensionCutsceneCompleted;
		gameData.RemoveFishFromSlots(Fish.Genetics);

		bool sendSessionData = true;
		if (sendSessionData) {
			gameData.CurrentPondFish.Session.AddAction("OPEN_PORTAL");
		}
		gameData.CurrentPondFish.StopSession();
		gameData.CurrentPondFish = null;

		gameData.GiveRewards("ascension");

		gameData.IncrementNumAscensionsByOne();

		GameClass.Obj.GameData.PreAscensionMask = GameClass.Obj.GameData.DragonCollection[Fish.Genetics.SkinPatternIndex];
		GameClass.Obj.GameData.RegisterDragonInCollection(Fish.Genetics);
		
		AudioClass.MusicPlay(12); // music_ascension
		AudioClass.Play("Zen_SFX_Ascend", 0, 0, 1);

		if (sendSessionData) {
			_pendingAscensionMessage = GameClass.Obj.CommunicationsTickHandler();
			_pendingAscensionMessage.ServerResponseForQueuedMessage += AscensionCommsTickHandler;
		}
	}

	/// <summary>
	/// Clears the pending message when its server response arrives, so AscensionCutsceneCompleted
	/// then shows the share bar without waiting.
	/// </summary>
	void AscensionCommsTickHandler (object o, System.EventArgs e)
	{
		_pendingAscensionMessage.ServerResponseForQueuedMessage -= AscensionCommsTickHandler;
		_pendingAscensionMessage = null;
	}

	public void StopWooingOrMating() {
		if (_fishPartner != null) {
			_fishPartner.StopWooingOrMating();
		}
	}

	/// <summary>
	/// Ends the expansion. Clearing the tween returns WorldMoveLimit to the plain radius, and the
	/// index moves to the new size.
	/// </summary>
	private void PondBoundaryScaleCompleteHandler(object sender, System.EventArgs e) {
		_pondExpandingTween = null;
		PondSizeIndex++;
		_pondUI.TextRiser.Display(Loc.T("Congratulations \nyou have expanded the pond.", "IDS_TEXT_RISER_POND_EXPANDED"));
	}

	/// <summary>
	/// Points the fish at an object by moving the marker there, and drops any prey target.
	/// </summary>
	public void SetFishDestination(EasyMonoBehaviour inTarget) {
		_lastMousePosition.setTo(inTarget.x, inTarget.y);
		TryShowClickTapElseHide(_lastMousePosition.x, _lastMousePosition.y);
		_preyTouched = null;			// used for cancellation / reset of click tap
	}

	public void ResetFishDestinationIfOnPrey(PreyBaseClass inPrey) {
		if (inPrey == _preyTouched) {
			ClickTap.Hide();
			_preyTouched = null;
		}
	}

	public ScreenPondHeaderClass Header {
		get {return _header;}
	}

	public bool IsExpanding() {
		return _pondExpandingTween != null;
	}

	#region *** GAUGES ***
	/// <summary>
	/// Refreshes the level gauge, queues the level-up panel if points are unspent, informs the prey
	/// manager, tracks early levels for fid 0, and shows a riser at levels up to 2 and at level 4.
	/// For Fid 1 reaching level 2 with exactly 2 unspent points, the panel delay becomes
	/// RoundToInt(166.67) = 167 instead of 3 and the level-up hint timer starts.
	/// </summary>
	private void LevelGainedEventHandler(object sender, System.EventArgs e) {
		(_fish1 as PlayerFishClass).LevelUp();
		_header.LevelGauge.UpdateTextAndGaugeValue();
		if (_fish1.Genetics.UnspentAttributePoints > 0) {
			float timeToWaitOnLevelUp = 3;
			// pointer for new player onboarding
			if(_fish1.Genetics.Fid == 1 && _fish1.Genetics.Level == 2 && _fish1.Genetics.UnspentAttributePoints == 2) {
				timeToWaitOnLevelUp = Mathf.RoundToInt(500f / 3f);
				_levelUpNeverEverClicked = true;
				_levelUpNeverEverClickedStartMilliseconds = GetCurrentTime();
			}
			InfoPanelController.InitialiseUniqueInfoPanel(typeof(InfoPanelLevelUpClass), timeToWaitOnLevelUp);
			AudioClass.Play("Zen_SFX_LevelUp", 0, 0, 1);
		}

		PreyManager.NotifyFishGainLevel(_fish1.Level);

		if (_fish1.Genetics.Fid == 0) {
			if (_fish1.Level == 2) {
				GameClass.Obj.AnalyticsTrackFTUE("fid0_gainLvl2", GameClass.Obj.ServerTimeNow - GameClass.Obj.GameData.UserCreatedTime);
			}
			if (_fish1.Level == 3) {
				GameClass.Obj.AnalyticsTrackFTUE("fid0_gainLvl3", GameClass.Obj.ServerTimeNow - GameClass.Obj.GameData.UserCreatedTime);
			}
			if (_fish1.Level == 4) {
				GameClass.Obj.AnalyticsTrackFTUE("fid0_gainLvl_Adult", GameClass.Obj.ServerTimeNow - GameClass.Obj.GameData.UserCreatedTime);
			}
		}

		if (_fish1.Level <= 2) {
			_pondUI.TextRiser.Display(Loc.T("Congratulations \n your koi has gained a level.", "IDS_TEXT_RISER_KOI_GAINED_LEVEL"));
		} else if (_fish1.Level == 4) {
			_pondUI.TextRiser.Display(Loc.T("Your koi is now an adult \n it can now breed.", "IDS_TEXT_RISER_KOI_IS_ADULT"));
		}
	}
	
	/// <summary>
	/// From level 4 onward, each mid-level gain triggers the communications tick.
	/// </summary>
	private void MidLevelGainedEventHandler(object sender, System.EventArgs e) {
		PlayerFishClass fishControl = (_fish1 as PlayerFishClass);
		if (fishControl!= null && fishControl.Level >= 4) {
			GameClass.Obj.CommunicationsTickHandler();
		}
	}
	
	private void XpGainedEventHandler(object sender, System.EventArgs e) {
		_header.LevelGauge.UpdateTextAndGaugeValue();
	}

	public FullScreenCircularGaugeClass RingGauge {
		get {return _ringGauge;}
	}
#endregion *** GAUGES ***

#region *** EGGS AND HATCHING ***

	/// <summary>
	/// The hatch sound plays for regular eggs only, not for the negative-id first egg. The shared
	/// animation is parented to the environment at the egg's position, and its midpoint calls
	/// HatchInstantly.
	/// </summary>
	private void StartEggToFishAnimation() {
		Common.OutputAppendText("\n PondClass.as::StartEggToFishAnimation()", 8388608u);
		AudioClass.MusicPlay (10); // Zen_Music_Hatching
		
		if (_egg.Id >= 0) {
			AudioClass.Play("Zen_SFX_Hatch", 0, 0, 1);
			
		}
		_ringGauge.Hide(FullScreenCircularGaugeClass.GaugeType.HATCHING);

		_eggToFishAnimation.transform.SetParent(_environment.transform);
		_eggToFishAnimation.Easy.SetXY(_egg.x, _egg.y);
		_eggToFishAnimation.Play();
	}
	
	/// <summary>
	/// Reports missing genetics but still calls HatchInstantly, which returns early in that case.
	/// </summary>
	private void EggToFishAnimationMidPoint(object sender, System.EventArgs e) {
		if (_egg.Genetics == null) {
			GameClass.HandleError("EggToFishAnimationMidPoint - the _egg has null Genetics", false);
		}
		HatchInstantly(_egg.Genetics);
	}
	
	/// <summary>
	/// Detaches the shared animation, switches the music off and reshows the header.
	/// </summary>
	private void EggToFishAnimationCompleteCallback(object sender, System.EventArgs e) {
		_eggToFishAnimation.transform.SetParent(null);
		AudioClass.MusicPlay(11); // Zen_Music_Off 

		_header.Show(false);
	}

	// called from controller when eggs are deleted, not involved in the hatching process.
	public void FadeToDestroyEgg() {
		// Clears _egg directly rather than through Egg, so the object is not destroyed here and
		// can fade out.
		if (_egg != null) {
			_egg.FadeToDestroy();
			_ringGauge.Hide(FullScreenCircularGaugeClass.GaugeType.HATCHING);
			_egg = null;
		}
	}
#endregion *** EGGS AND HATCHING ***

#region *** PORTAL / POND ADDITION ANIMATION ***
	/// <summary>
	/// Plays at the portal for _pondSizeIndex, under the symbol holder. The tween length is 1.2 /
	/// 0.3 = 4, scaling from 0.1 to 3 while fading from 1 to 0.
	/// </summary>
	private void StartPortalOpenAnimation() {
		var portal = DecoratorManagerClass.Obj.Symbols[_pondSizeIndex];
		Common.OutputAppendText("\n PondClass.as::StartPortalOpenAnimation()", 67108864u);
		_portalOpenAnimation.transform.SetParent(GetHolder(eHolder.Symbol).transform);
		_portalOpenAnimation.Easy.SetXY(portal.x, portal.y);
		var time = 1f;
		var speed = 0.3f;
		_portalOpenAnimation.Time = time;
		_portalOpenAnimation.Speed = speed;
		if (!_portalOpenAnimation.gameObject.activeSelf) {
			_portalOpenAnimation.gameObject.SetActive(true);
		}
		_portalOpenAnimation.Play();
		
		float duration = 1.2f / speed;
		_portalOpenTween = new Tween(_portalOpenAnimation.Easy, duration, Common.Transitions.EASE_IN_OUT, true);
		_portalOpenAnimation.Easy.alpha = 1;
		_portalOpenAnimation.Easy.scaleX = 0.1f;
		_portalOpenAnimation.Easy.scaleY = 0.1f;
		_portalOpenTween.fadeTo(0);
		_portalOpenTween.scaleTo(3f);
		_portalOpenTween.Activate();
	}
	
	/// <summary>
	/// Stops the tween, and shows the offline symbol on the gem button once the portal is opened.
	/// </summary>
	private void PortalOpenAnimationCompleteCallback(object sender, System.EventArgs e) {
		_portalOpenAnimation.transform.SetParent(null);
		if (_portalOpenTween != null) {
			_portalOpenTween.Deactivate();
			_portalOpenTween = null;
		}
		if (_fish1.Genetics.Gems.PortalOpened) {
			_gemButtonCraftingController.ShowingOfflineSymbol = true;
		}
	}
#endregion *** PORTAL / POND ADDITION ANIMATION ***
	
#region *** ASCENSION ***
	/// <summary>
	/// If the ascension message is still pending, waits for it behind a waiting alert whose timeout
	/// resets the game; otherwise shows the share bar at once. Either way the system sleep timeout
	/// is restored.
	/// </summary>
	private void AscensionCutsceneCompleted() {
		CutsceneBaseClass.OnCompleted -= AscensionCutsceneCompleted;

		if(_pendingAscensionMessage == null) {
			ShowShareBar();
		} else {
			_pendingAscensionMessage.ServerResponseForQueuedMessage += PendingAscensionMessageFinallyArrivedHandler;
			AlertManager.ShowWaitingForServerAlert(null, AscensionMessageTimeoutHandler, 15);
		}

		Screen.sleepTimeout = SleepTimeout.SystemSetting;
	}

	void PendingAscensionMessageFinallyArrivedHandler (object sender, System.EventArgs e)
	{
		AlertManager.HideWaitingForServerAlert();
		if(_pendingAscensionMessage != null) {
			_pendingAscensionMessage.ServerResponseForQueuedMessage -= PendingAscensionMessageFinallyArrivedHandler;
			_pendingAscensionMessage = null;
		}
		ShowShareBar();
	}

	/// <summary>
	/// On timeout the pending message is unhooked and the game is prepared for reset; the OK alert
	/// then disposes the cutscene and requests a refresh.
	/// </summary>
	void AscensionMessageTimeoutHandler ()
	{
		if(_pendingAscensionMessage != null) {
			_pendingAscensionMessage.ServerResponseForQueuedMessage -= PendingAscensionMessageFinallyArrivedHandler;
			_pendingAscensionMessage = null;
		} else {
			GameClass.HandleError("[PondClass.AscensionMessageTimeoutHandler] _pendingAscensionMessage is null on timeout.", true);
		}
		GameClass.PrepareForGameReset();

		AlertManager.ShowAlertOk(Loc.T("Tap 'ok' to refresh your game and take you back to the last saved state.", "IDS_REFRESH_GAME_MESSAGE"), Loc.T("Connection failed", "IDS_CONNECTION_FAILED"), AlertClass.Type.ALERT_INFO, new UnityEngine.Events.UnityAction(ClearAscensionCutsceneAndRequestGameRefresh));
	}

	void ClearAscensionCutsceneAndRequestGameRefresh ()
	{
		_activeCutscene.Dispose();
		_activeCutscene = null;
		GameClass.Obj.RequestGameRefresh();
	}

	/// <summary>
	/// Share runs the share action, and Continue closes the cutscene into the rewards popup.
	/// </summary>
	void ShowShareBar ()
	{
		PopupShareClass sharePopup = GameController.Obj.GetPopup<PopupShareClass>();
		sharePopup.OnShare = ShareDragonAscension;
		sharePopup.OnContinue = AscensionCutsceneClose;
		sharePopup.Show();
	}

	private void ShareDragonAscension() {
		FirebaseAnalyticsClass.LogShareEvent("DragonShare", "AscensionShare");

		GeneticsClass genetics = Fish.Genetics;
		ZKNativeShare.Obj.ShareDragon(genetics.SkinPatternIndex, genetics.ColourBaseIndex, genetics.ColourSpotIndex, true, "AscensionShare");
	}
		
	/// <summary>
	/// Builds the reward context from the cutscene before clearing _activeCutscene, so IsAscending
	/// is already false when the rewards show.
	/// </summary>
	private void AscensionCutsceneClose() {
		CutsceneAscensionClass cutscene = _activeCutscene as CutsceneAscensionClass;
		GeneticsClass hatchedFishGenetics = Fish.Genetics;
		DataRewardClass context = new DataRewardClass("ascension", Fish.Genetics, cutscene);
		_activeCutscene = null;
		AudioClass.StopSound("Zen_SFX_Ascend");
		AudioClass.MusicPlay(13);
		
		PopupRewardsClass popup = GameController.Obj.GetPopup<PopupRewardsClass>();
		popup.SetContext( context );
		popup.Show();
	}
#endregion *** ASCENSION ***
}

/*
 * Holds one player's game state in memory: currencies, koi and dragon collection bitmasks, fish
 * slots, eggs, decorations, friends, achievements, pond sessions and preference flags. Load fills
 * it from server URLVariables, whose nested data arrives as JSON or delimited strings, and
 * ClearAllData empties it again. Load must run before most members are used, because the fish
 * list, egg list, collections and session queues stay null until then; DataLoaded reports whether
 * that has happened. Currency setters raise their update events only on a real change. A single
 * coroutine timer follows egg incubation, raises EVENT_EGG_READY and reschedules itself. Rewards
 * for completed dragon collections and for achievements both go through GiveRewards, which reads
 * reward tables from the pond data.
 */
using SimpleJSON;
using lib.utils;
using System;
using System.Collections.Generic;
using UnityEngine;

public class GameDataClass
{
    /// <summary>
    /// Result codes returned by RegisterFishInCollection; when several apply to one fish, later
    /// checks in that method override earlier ones.
    /// </summary>
    public const	int					COLLECTION_NONE						= 0;
    public const	int					COLLECTION_FIRST_FOR_PATTERN_COMMON	= 1;
    public const	int					COLLECTION_FIRST_FOR_PATTERN_RARE	= 2;
    public const	int					COLLECTION_PATTERN_COMMON_COMPLETE	= 3;
    public const	int					COLLECTION_PATTERN_RARE_COMPLETE	= 4;
	public const	int					COLLECTION_FIRST_HATCH_INTO_COLLECTION	= 5;

	/// <summary>
	/// Slot count used before Load and restored by ClearAllData; Load replaces it with the server's
	/// "fishSlots" value.
	/// </summary>
	private const	int					STARTING_SLOT_COUNT				= 2;

	// Leaderboards properties used to identify the leaderboards and its data. Can be expanded to other data later.
	public const	string				LEADERBOARD_DRAGON_POINTS		= "dragonPoints";
	
	private			int					_todaysRewardedAdViewCount		= 999;	// initialise this to a high number so when you get to the Rewards screen it doesn't think you watched it today

	/// <summary>
	/// One bitmask per skin pattern index, 100 entries after Load. Each base colour takes one byte:
	/// its low nibble holds common spots 0–3 and its high nibble holds rare spots 4–7, which is the
	/// layout HaveCompletedCollectionMask and HaveEmptyCollection test.
	/// </summary>
	private			uint[]				_fishCollection;
	/// <summary>
	/// Same per-pattern bitmask layout as _fishCollection, but it records koi that have ascended to
	/// dragons.
	/// </summary>
	private			uint[]				_dragonCollection;
	private			int					_fishSlotCount					= STARTING_SLOT_COUNT;

	private			GeneticsClass		_currentFish					= null;

	/// <summary>
	/// Stays null until Load runs, so GetEgg and NumberOfReadyEggs check it and return nothing
	/// before then.
	/// </summary>
	private			List<EggDataClass>	_eggList						= null;
	/// <summary>
	/// Null both before Load and when the server sent no "fishList"; DataLoaded uses that null to
	/// tell whether data is present.
	/// </summary>
	private			List<GeneticsClass>	_fishList						= null;
    private         InboxClass _inbox;
	private			EggDataClass		_newEgg							= null;
	private			bool				_newGift						= false;

	/// <summary>
	/// Only read or written through DragonPoints so that every change raises
	/// EVENT_DRAGON_POINTS_UPDATE and reaches the leaderboard; the three fields below follow the
	/// same rule with their own properties.
	/// </summary>
	private			int					_dragonPointsForGetterSetterOnly	= 0;
	private			int					_premiumCurrencyForGetterSetterOnly	= 0;
	private			int					_essenceCurrencyForGetterSetterOnly	= 0;
	private			int					_awakensForGetterSetterOnly			= 0;

	private			int					_ascends						= 0;
	private			int					_NumberOfDaysWithAtLeastOneLogin = 0;
	
	// This section manages decorations!
	private			Dictionary<int, int>						_decorationsOwned;
	/// <summary>
	/// Every decoration placed in the Zen pond. _decorationsPlaced is a count per tid derived from
	/// this list and must be kept in step with it.
	/// </summary>
	private 		List<ZenPondDecorationDataClass>			_zenPondDecorationPlacements;
	private 		Dictionary<int, int>						_decorationsPlaced;

	public			uint				PreAscensionMask;	// Used on the fish dragon splash screen so we know what to animate if the player DID used to have a koi

	public const	uint				MAX_SLOTS		= 25;
	public const	uint				MAX_PATTERNS	= 100;
	public const	uint				MAX_BASE_COLOURS= 6;
	public const	uint				MAX_SPOT_COLOURS= 10;

	/// <summary>
	/// Pond sessions in the order they were started. Only the last entry may be open; AddSession
	/// stops it before appending another.
	/// </summary>
	private			List<PondSessionClass>	_sessionQueue;
	private			List<PondSessionClass>	_sentSessionQueue;
	
	// Stats from the Augment Me Pond
	private int							_boostAgility					= 0;
	private int							_boostSpeed						= 0;

	// Online Player profiles
	private			UserProfileClass				_playerProfile				= null;
	private readonly	List<UserProfileClass>			_friendsProfiles			= null;

	// Player option/preference flags (used to be user settings persisted or server, but now more general
	private			int					_flags							= 0;
	
	/// <summary>
	/// Server data kept for a later reload through LoadPendingData.
	/// </summary>
	private			URLVariables		_pendingData					= null;

	/// <summary>
	/// Handle of the running coroutine from UpdateNextEggReadyTimer, kept so it can be stopped
	/// before a new delay is scheduled.
	/// </summary>
	private			System.Collections.IEnumerator	_nextEggReadyTimer				= null;

    /// <summary>
    /// clientStart of the last session AddSession accepted; sessions that start earlier are
    /// rejected.
    /// </summary>
    private int _lastClientStart = 0;

    /// <summary>
    /// Egid of the egg the timer is waiting on, or -1 when no egg is still incubating.
    /// </summary>
    private int _nextEggIdToBeReady = -1;

	private			int					_lastAskPlayerRateUsTime		= 0;

	private			int					_userCreatedTime				= 0;	// Used for getting egg reward skins (lazy unlock since they are stats affecting)

	private			bool				_specialOffersSeen				= false;
	private			bool				_specialOffersExist				= false;

	public 			List<int>			CollectionsRecentlyCompleted 			= new List<int>();		// basically - eyeballing what fish switches count as having completed a full set, but hasn't been included in server collection data yet
	public 			List<int>			DragonCollectionsRecentlyCompleted		= new List<int>();		
	/// <summary>
	/// Collector's koi pattern indices whose dragon-point threshold was crossed while the player
	/// had no koi of that pattern; GiveRewards appends to it.
	/// </summary>
	public 			List<int>			CollectorsPatternIndexRecentlyUnlocked 	= new List<int>();
	
	private FlagsClass _achievements                = new FlagsClass();
	private FlagsClass _achievementsRecentlyUnlocked = new FlagsClass();

	private bool 		_wantToWatchAnotherVideoAd	= true;	// Player has the option of NOT watching a video, on a case by case basis
	
	private string		_facebookUid				= null;
	private string		_gameServicesUid			= null;	//Google Play ID

	/// <summary>
	/// The "login" string split on '^': element 0 is "1" when new daily rewards are waiting, and
	/// when element 1 is "1", element 2 holds the count of days with a login.
	/// </summary>
	private string[]	_dailyRewardDataArray		= null; 
	
    /// <summary>
    /// Creates only the containers that must exist before Load; collections, fish and egg lists and
    /// session queues stay null until Load.
    /// </summary>
    public GameDataClass()
	{
		_playerProfile		= new UserProfileClass();
		_friendsProfiles	= new List<UserProfileClass>();
		_inbox				= new InboxClass();
		_decorationsOwned	= new Dictionary<int, int>();
		_zenPondDecorationPlacements = new List<ZenPondDecorationDataClass>();
		_decorationsPlaced	= new Dictionary<int, int>();
	}

	/// <summary>
	/// The friend events are raised by SaveFriendData, RemoveFriendDataByUid and
	/// DispatchFriendNotPlayerEvent. The currency events are raised by the matching property
	/// setters only when the value really changes.
	/// </summary>
	public event FriendDataEvent		EVENT_FRIEND_DATA_UPDATED;
	public event FriendDataEvent		EVENT_FRIEND_DATA_REMOVED;
	public event FriendDataEvent		EVENT_FRIEND_NOT_PLAYER;
	public event EventHandler			EVENT_EGG_READY;
	public event EventHandler			EVENT_PREMIUM_CURRENCY_UPDATE;
	public event EventHandler			EVENT_ESSENCE_CURRENCY_UPDATE;
	public event EventHandler			EVENT_AWAKENS_UPDATE;
	public event EventHandler			EVENT_DRAGON_POINTS_UPDATE;
	
	/// <summary>
	/// Rebuilds all state from one server response. Required counters are read first, then
	/// collections, eggs, fish, inbox, social ids, friends, achievements, timestamps, boosts, daily
	/// rewards and decorations. It ends by resetting the session queues and restarting the egg
	/// timer. It throws when a required counter is missing, and it can also throw on malformed
	/// nested strings.
	/// </summary>
	public void Load(URLVariables inData)
    {
		// The arrays are allocated fresh on every load, so pattern indices in the server data must
		// lie between 0 and 99.
		_fishCollection				= new uint[100];
		_dragonCollection			= new uint[100];

		for (int c = 0; c < 100; c++)
		{
			_fishCollection[c]		= 0;
			_dragonCollection[c]	= 0;
		}

		if (inData.tryGetSingleIntValue("flags", out _flags) == false)
		{
			_flags = 3;
		}

		// The || chain stops at the first missing key. Values read before that key have already
		// gone through their setters, and so have fired their events, before the exception is
		// thrown.
		if (inData.tryGetSingleIntValue("dp", delegate(int v) { DragonPoints = v; }) == false || 
			inData.tryGetSingleIntValue("pc", delegate(int v) { PremiumCurrency = v; }) == false || 
			inData.tryGetSingleIntValue("ec", delegate(int v) { EssenceCurrency = v; }) == false || 
			inData.tryGetSingleIntValue("aw", delegate(int v) { Awakens = v;     }) == false || 
			inData.tryGetSingleIntValue("asc", out _ascends) == false ||
			inData.tryGetSingleIntValue("travc", out _todaysRewardedAdViewCount) == false ||
			inData.tryGetSingleIntValue("fishSlots", out _fishSlotCount) == false)
		{
			throw new Exception("GameDataClass.Load()");
		}
        string inCollectionString;
		if(inData.tryGetSingleValue("collection", out inCollectionString))
        {
		    // Each child is "index~hexmask", for example "3~0F0F0F0F", which sets
		    // _fishCollection[3] to 0x0F0F0F0F: every common spot for all four base colours.
		    // Patterns not listed stay 0.
		    JSONNode tempNode = JSON.Parse(inCollectionString);
            foreach (JSONNode item in tempNode.Children)
            {
                string[] v = item.Value.Split(new char[] { '~' });
                int i = int.Parse(v[0]);
                uint collection = uint.Parse(v[1], System.Globalization.NumberStyles.HexNumber);
                _fishCollection[i] = collection;
            }
        }

        string inDragonString;
		if(inData.tryGetSingleValue("dragons", out inDragonString))
        {
		    // Same "index~hexmask" format as the fish collection, written into _dragonCollection.
		    JSONNode tempNode = JSON.Parse(inDragonString);
            foreach (JSONNode item in tempNode.Children)
            {
                string[] v = item.Value.Split(new char[] { '~' });
                int i = int.Parse(v[0]);
                uint collection = uint.Parse(v[1], System.Globalization.NumberStyles.HexNumber);
                _dragonCollection[i] = collection;
            }
        }
		
		// The egg list is always replaced, even when "eggs" is absent, so an empty list means the
		// server sent no eggs.
		_eggList = new List<EggDataClass>();
        string inEggsString;
		if(inData.tryGetSingleValue("eggs", out inEggsString))
        {
		    JSONNode encodedJSON = JSON.Parse(inEggsString);
		    foreach (JSONClass jsonChildObject in encodedJSON.Children)
		    {
				EggDataClass newEggData = new EggDataClass(jsonChildObject["egid"].AsInt,
                                                           jsonChildObject["triggerFishData"].Value,
                                                           jsonChildObject["partnerData"].Value,
                                                           jsonChildObject["created"].AsInt);
			    _eggList.Add(newEggData);
            }
		}

		// This section handles fish!
		_fishList				= null;

        string inFishListString;
		if (inData.tryGetSingleValue("fishList", out inFishListString))
		{
		    JSONNode encodedJSON		        = JSON.Parse(inFishListString);

			// Children are first gathered as objects; a child that is not an object gives null and
			// is skipped in the next loop.
			List<JSONClass> json			    = new List<JSONClass>();				

		    foreach (JSONNode jsonChildObject in encodedJSON.Children)
		    {
		        json.Add(jsonChildObject.AsObject);
		    }

			_fishList							= new List<GeneticsClass>();
			GeneticsClass lastFish				= null;
			uint lastFishClientUpdate			= 0;
			// Picks as the default current fish the one with the highest LastUpdate. The
			// comparison is strict, so on equal values the earlier fish wins, and a list whose
			// fish all have LastUpdate 0 leaves lastFish null.
			foreach (JSONClass jsonChildObject in json)
			{
				GeneticsClass fishGenetics		= null;
				if (jsonChildObject != null)
				{
					fishGenetics				= new GeneticsClass(jsonChildObject);
					if(fishGenetics.LastUpdate > lastFishClientUpdate)
					{
						lastFish					= fishGenetics;
						lastFishClientUpdate		= fishGenetics.LastUpdate;
					}
					_fishList.Add(fishGenetics);
					// Fish beyond the slot count are dropped. With 2 slots and 3 fish only the
					// first two are kept; the check comes after Add, so a slot count of 0 still
					// keeps one fish.
					if (_fishList.Count >= _fishSlotCount)
					{
						break;
					}
				}
				
			}

			int currentPondFishId;
			// A server-chosen current fish overrides the most recently updated one, but only when
			// that id is among the kept fish.
			if (inData.tryGetSingleIntValue("currentFishID", out currentPondFishId))
			{
				GeneticsClass fishData						= GetFish(currentPondFishId);
				if (fishData != null)
				{
					lastFish									= fishData;
				}
			}

			CurrentPondFish			= lastFish;		// Set to NULL if there is no fish data yet (allowing us to fall back to the first egg/fish for Onboarding)
		}

        string inInboxData;
		if (inData.tryGetSingleValue("inboxData", out inInboxData))
		{
			// Comparing lengths before and after parsing marks a new gift only when the inbox
			// grew.
			int previousLength		= _inbox.length;
			_inbox.FromString(inInboxData);
			
			if (_inbox.length > previousLength)
			{
				NewGift	= true;
			}
		}

		// get the current server Facebook Uid
		if (inData.tryGetSingleValue("FacebookUid", out _facebookUid) == false)
		{
			_facebookUid = null;
		}

		// The server may send the literal text "null" or an empty string; both are turned into a
		// real null so callers test a single case.
		if(_facebookUid != null)
		{
			if(_facebookUid.Equals("null", StringComparison.OrdinalIgnoreCase) || _facebookUid == string.Empty)
			{
				_facebookUid = null;
			}
		}

		// get the current server GooglePlayGamed Uid
		if (inData.tryGetSingleValue("GooglePlayUid", out _gameServicesUid) == false)
		{
			_gameServicesUid = null;
		}

		// Same normalisation for the Google Play id as for the Facebook id above.
		if(_gameServicesUid != null)
		{
			if(_gameServicesUid.Equals("null", StringComparison.OrdinalIgnoreCase) || _gameServicesUid == string.Empty)
			{
				_gameServicesUid = null;
			}
		}

        // Note that this relies on certain other data already being loaded first, like dragon point total and e.t.c
        _friendsProfiles.Clear();
        string inFriendsProfilesString;
		if(inData.tryGetSingleValue("friendsProfiles", out inFriendsProfilesString))
        {
		    // Each friend starts with only PlatformId and Uid. SaveFriendData then finds that same
		    // entry through GetFriend and fills name and picture, so no duplicate is added.
		    JSONArray friendsArray = JSON.Parse(inFriendsProfilesString).AsArray;

		    foreach (JSONClass jsonChildObject in friendsArray)
		    {
			    UserProfileClass thisData	= new UserProfileClass();
			    thisData.PlatformId 		= jsonChildObject["PlatformId"].Value;
			    thisData.Uid 				= jsonChildObject["Uid"].Value;

				_friendsProfiles.Add(thisData);

				// Only update friend data (which will call the social Api) if they are currently connected, not just playing the game
				if (FacebookClass.Obj.Connected && string.IsNullOrEmpty(thisData.Uid) == false && string.IsNullOrEmpty(thisData.PlatformId) == false)
				{
					SaveFriendData(thisData.Uid, thisData.PlatformId);
				}
            }
        }

        string inAchievementsString;
        if (inData.tryGetSingleValue("achievements", out inAchievementsString) == false)
        {
            inAchievementsString    = string.Empty;
        }
        // A missing "achievements" value gives an empty string, and FlagsClass is built from that.
        _achievements               = new FlagsClass(inAchievementsString);

		if(inData.tryGetSingleIntValue("lastAskPlayerRateUsTime", out _lastAskPlayerRateUsTime) == false)
		{
			_lastAskPlayerRateUsTime = 0;
		}
		
		if(inData.tryGetSingleIntValue("created", out _userCreatedTime) == false)
		{
			_userCreatedTime = 0;
		}
		
		if(inData.tryGetSingleIntValue("boostA", out _boostAgility) == false)
		{
		    _boostAgility			= 0;
		}

		if(inData.tryGetSingleIntValue("boostS", out _boostSpeed) == false)
		{
		    _boostSpeed				= 0;
		}




		// A reload starts with no recently unlocked achievements, so unlocks shown before the
		// reload are not shown again.
		ResetAchievementsRecentlyUnlocked();

        string inDailyRewardDataString;
		if(inData.tryGetSingleValue("login", out inDailyRewardDataString) == false)
		{
		    _dailyRewardDataArray = null;
        }

		// A missing or empty "login" value clears the daily reward data and the login day count.
		if (String.IsNullOrEmpty(inDailyRewardDataString))
		{
			_dailyRewardDataArray       = null;
			_NumberOfDaysWithAtLeastOneLogin = 0;
		}
		else
		{
			// For a non-empty string, elements 1 and 2 are read by index, so the string must
			// contain at least two '^' separators. When element 1 is not "1" the day count keeps
			// its earlier value.
			_dailyRewardDataArray       = inDailyRewardDataString.Split ('^');
			string getRewardString		= _dailyRewardDataArray[1];
	    	if(getRewardString == "1")
            {
                string valueAsString    = _dailyRewardDataArray[2];

		        _NumberOfDaysWithAtLeastOneLogin    = int.Parse (valueAsString);
            }
		}

        string inDecorationsOwnedString;
        if (inData.tryGetSingleValue("decoOwned", out inDecorationsOwnedString) == false)
        {
            inDecorationsOwnedString = string.Empty;
        }
        // Format is "tid*count" pairs separated by '|', for example "4*2|9*1". Empty pieces,
        // including the single piece from an empty string, are skipped, and a tid repeated in the
        // string makes Dictionary.Add throw.
        string[] decorationOwnedArray = inDecorationsOwnedString.Split('|');
        // Placed counts are cleared here as well because the loop after the Zen pond data rebuilds
        // them.
        _decorationsOwned.Clear();	// a refresh loads the start data again
        _decorationsPlaced.Clear();
        foreach (string decoOwnedString in decorationOwnedArray)
        {
            if (decoOwnedString.Length > 0)
            {
                string[] decoOwnerDataPair = decoOwnedString.Split('*');
                _decorationsOwned.Add(int.Parse(decoOwnerDataPair[0]), int.Parse(decoOwnerDataPair[1]));
            }
        }

        int zenPondVersionNumber;
        if (inData.tryGetSingleIntValue("zenPondVersion", out zenPondVersionNumber) == false)
        {
            zenPondVersionNumber = 0;	// default to 0 (with no decorations in the Zen Pond)
        }
        
        string inZenPondDecoString;
        if (inData.tryGetSingleValue("zenPondData", out inZenPondDecoString) == false)
        {
            inZenPondDecoString = string.Empty;
        }
        // The version number is passed with the data to MakeZenPondDecorationsFromServerData;
        // version 0 with no data means no placed decorations.
        _zenPondDecorationPlacements = ZenPondDecorationDataClass.MakeZenPondDecorationsFromServerData(zenPondVersionNumber, inZenPondDecoString);

        // Rebuilds per-tid placed counts from the placements, for example two placements of tid 4
        // and one of tid 9 give {4:2, 9:1}.
        foreach (ZenPondDecorationDataClass tempDeco in _zenPondDecorationPlacements)
		{
			int tempTid				= tempDeco.tid;
            int numPlaced           = 0;
            if (_decorationsPlaced.TryGetValue(tempTid, out numPlaced))
            {
                _decorationsPlaced[tempTid]   = numPlaced + 1;
            }
            else
            {
                _decorationsPlaced.Add(tempTid, 1);
            }
		}

        // Any sessions queued or sent before the reload are dropped.
        _sessionQueue = new List<PondSessionClass>();
        _sentSessionQueue = new List<PondSessionClass>();
        // Restarts the hatch timer for the freshly loaded eggs.
        UpdateNextEggReadyTimer();
    }

    /// <summary>
    /// Refreshes name and picture for every stored friend from the current Facebook data, and fires
    /// EVENT_FRIEND_DATA_UPDATED once per friend.
    /// </summary>
    public void UpdateFriendsFromSocialData()
    {
        foreach (UserProfileClass friend in _friendsProfiles)
        {            
			SaveFriendData(friend.Uid, friend.PlatformId);
		}
    }

    /// <summary>
    /// True once Load has built a fish list, which happens only when the server sent "fishList".
    /// </summary>
    public bool DataLoaded
    {
        get
        {
			return _fishList != null;
        }
    }

	/// <summary>
	/// Clears screen and popup contexts that may still refer to the old data, zeroes currencies
	/// through their setters so listeners hear about it, and nulls the lists and collections so
	/// DataLoaded turns false. The player profile and friend list are cleared only when asked for.
	/// </summary>
	public void ClearAllData(bool inIncludingUserProfileAndFriendsList = false)
	{
		GameController.Obj.GetScreen<ScreenFishDetailsClass>().SetContext(null);
		GameController.Obj.GetPopup<PopupRewardsClass>().SetContext(null);
		GameController.Obj.GetScreen<ScreenCollectionColoursClass>().SetContext(null);
		// The casts pick the SetContext overload for these screens when passing null.
		GameController.Obj.GetScreen<ScreenDragonsColoursClass>().SetContext((ListItemDataPatternClass)null, 0);
		GameController.Obj.GetScreen<ScreenGiftingKoiClass>().SetContext(null);
		GameController.Obj.GetScreen<ScreenShopRandomKoiClass>().SetContext(null);
		GameController.Obj.GetScreen<ScreenZenPondClass>().ResetPond();
		GameController.Obj.GetScreen<ScreenEggDetailsClass>().SetContext((EggDataClass)null);

		DragonPoints			= 0;
		PremiumCurrency			= 0;
		EssenceCurrency			= 0;
		Awakens					= 0;

		_fishSlotCount			= STARTING_SLOT_COUNT;

		_fishCollection			= null;
		_dragonCollection		= null;
		_currentFish			= null;

		_eggList				= null;
		_fishList				= null;
		_newEgg					= null;


        _sessionQueue           = null;
		_sentSessionQueue		= null;
		
		_flags					= 0;
		if (_achievements == null)
		{
			_achievements       = new FlagsClass();
		}
		// FlagsClass is created if missing so Reset can be called on it.
		_achievements.Reset();

		_pendingData			= null;


		_inbox.RemoveAllItems();

		
		_decorationsOwned.Clear();
		_decorationsPlaced.Clear();
		
		if (inIncludingUserProfileAndFriendsList == true)
		{
			if (_playerProfile != null)
			{
				_playerProfile.Clear();
			}
			else
			{
				_playerProfile = new UserProfileClass();
			}
			_friendsProfiles.Clear();
		}
	}



    public GeneticsClass CurrentPondFish
    {
        get { return _currentFish; }
        set { _currentFish = value; }
    }

    /// <summary>
    /// The setter does nothing when the value is unchanged. Otherwise it stores the value, raises
    /// EVENT_DRAGON_POINTS_UPDATE and sends the value to the dragon-points leaderboard, which
    /// happens only when game services are authenticated.
    /// </summary>
    public int DragonPoints
    {
        get { return _dragonPointsForGetterSetterOnly; }
        set 
		{ 
			if (_dragonPointsForGetterSetterOnly != value)
			{
				_dragonPointsForGetterSetterOnly = value; 
				
				if(EVENT_DRAGON_POINTS_UPDATE != null)
				{
					EVENT_DRAGON_POINTS_UPDATE.Invoke(this, EventArgs.Empty);
				}
				
				UpdateLeaderboardScore(LEADERBOARD_DRAGON_POINTS, value);
			}
		}
    }
	
    /// <summary>
    /// Raises EVENT_PREMIUM_CURRENCY_UPDATE only on a real change, so setting the same value twice
    /// notifies once.
    /// </summary>
    public int PremiumCurrency
    {
        get { return _premiumCurrencyForGetterSetterOnly; }
        set 
		{ 
			if (_premiumCurrencyForGetterSetterOnly != value)
			{
				_premiumCurrencyForGetterSetterOnly = value; 
				
				if(EVENT_PREMIUM_CURRENCY_UPDATE != null)
				{
					EVENT_PREMIUM_CURRENCY_UPDATE.Invoke(this, EventArgs.Empty);
				}
			}
		}
    }
	
    /// <summary>
    /// Raises EVENT_ESSENCE_CURRENCY_UPDATE only on a real change.
    /// </summary>
    public int EssenceCurrency
    {
        get { return _essenceCurrencyForGetterSetterOnly; }
        set 
		{ 
			if (_essenceCurrencyForGetterSetterOnly != value)
			{
				_essenceCurrencyForGetterSetterOnly = value; 
				
				if(EVENT_ESSENCE_CURRENCY_UPDATE != null)
				{
					EVENT_ESSENCE_CURRENCY_UPDATE.Invoke(this, EventArgs.Empty);
				}
			}
		}
    }
	
    /// <summary>
    /// Raises EVENT_AWAKENS_UPDATE only on a real change.
    /// </summary>
    public int Awakens
    {
		get { return _awakensForGetterSetterOnly; }
        set 
		{ 
			if (_awakensForGetterSetterOnly != value)
			{
				_awakensForGetterSetterOnly = value; 
				
				if(EVENT_AWAKENS_UPDATE != null)
				{
					EVENT_AWAKENS_UPDATE.Invoke(this, EventArgs.Empty);
				}
			}
		}
    }

	public int NumAscensions
    { 
        get { return _ascends; } 
    }

	public int TodaysRewardedAdViewCount
    {
		get { return _todaysRewardedAdViewCount; }
		set { _todaysRewardedAdViewCount = value; }
	}
	
	public int NumberOfDaysWithAtLeastOneLogin
    {
		get { return _NumberOfDaysWithAtLeastOneLogin; }
	}

    public void IncrementNumAscensionsByOne()
    {
        _ascends++;
    }

	/// <summary>
	/// The live dictionary is returned, so changes made by callers bypass IncrementDecorationOwned.
	/// </summary>
	public Dictionary<int, int> DecorationsOwned
    {
		get { return _decorationsOwned; }
    }
	
	public Dictionary<int, int> DecorationsPlaced
    {
		get { return _decorationsPlaced; }
    }
	
	public List<ZenPondDecorationDataClass> ZenPondDecorationPlacements
    {
		get { return _zenPondDecorationPlacements; }
    }
	
	/// <summary>
	/// Returns true when some decorations of this type are still unplaced. For example, 3 owned and
	/// 2 placed gives true; 3 owned and 3 placed gives false; a tid never owned gives false.
	/// </summary>
	public bool HasMoreDecorationOfType(int inTid)
	{
		if (_decorationsOwned.ContainsKey(inTid) == true)
		{
            int numPlaced           = _decorationsPlaced.ContainsKey(inTid) ? _decorationsPlaced[inTid] : 0;
            
			return (_decorationsOwned[inTid] - numPlaced) > 0;
		}

		return false;
	}

	public void IncrementDecorationOwned(int inTid)
	{
		int numOwned            = 0;
        if (_decorationsOwned.TryGetValue(inTid, out numOwned))
        {
            _decorationsOwned[inTid] = numOwned + 1;
        }
        else
        {
            _decorationsOwned.Add(inTid, 1);
		}
    }

	/// <summary>
	/// Adds the placement and raises the placed count for its tid, keeping both structures in step.
	/// </summary>
	public void PlaceDecoration(ZenPondDecorationDataClass deco)
    {
        _zenPondDecorationPlacements.Add(deco);

        int numPlaced       = 0;
        if (_decorationsPlaced.TryGetValue(deco.tid, out numPlaced))
        {
            _decorationsPlaced[deco.tid] = numPlaced + 1;
        }
        else
        {
            _decorationsPlaced.Add(deco.tid, 1);
        }
    }

	/// <summary>
	/// Removes the placement and lowers the count for its tid. A count can reach 0 and stay as a
	/// key, which HasMoreDecorationOfType treats the same as an absent key.
	/// </summary>
	public void RemoveDecoration(ZenPondDecorationDataClass deco)
	{
        _zenPondDecorationPlacements.Remove(deco);

        int numPlaced       = 0;
        if (_decorationsPlaced.TryGetValue(deco.tid, out numPlaced))
        {
            _decorationsPlaced[deco.tid] = numPlaced - 1;
        }
    }
	
	public int FishSlotCount
	{
		get { return _fishSlotCount; }
		set { _fishSlotCount = value; }
	}

    public uint[] FishCollection
    {
        get { return _fishCollection; }
    }
	
	public uint[] DragonCollection
	{
		get { return _dragonCollection; }
	}

    /// <summary>
    /// Tests one bit of the dragon mask for the pattern, with 8 bits per base colour. For example,
    /// base 2 and spot 5 give combo 21, so bit 21 is tested. The mask is widened to ulong before
    /// the test.
    /// </summary>
    public bool HasKoiPatternBeenAscendedToDragonBefore(int SkinPatternIndex, int ColourBaseIndex, int ColourSpotIndex)
    {
        uint currentMask = DragonCollection[SkinPatternIndex];
        int combo = ColourBaseIndex * 8 + ColourSpotIndex;

        bool result = (currentMask & (((ulong)1) << combo)) != 0;
        return result;
    }

	public int BoostAgility
	{
		get { return _boostAgility; }
		set { _boostAgility = value; }
	}

	public int BoostSpeed
	{
		get { return _boostSpeed; }
		set { _boostSpeed = value; }
	}

    /// <summary>
    /// Sets the bit for this fish's base and spot colour in its pattern's mask and returns which
    /// milestone that caused. A full common or rare set gives *_COMPLETE. The first fish of its
    /// rarity for the pattern overrides that with *_FIRST_FOR_PATTERN_*. The second common koi of
    /// pattern 0 overrides both with COLLECTION_FIRST_HATCH_INTO_COLLECTION. Before Load it returns
    /// COLLECTION_NONE and changes nothing.
    /// </summary>
    public int RegisterFishInCollection(GeneticsClass inGenetics)
    {
        int result = COLLECTION_NONE;
        if (_fishCollection != null)
        {
            // Spot indices 4 and above count as rare, matching the high nibble of each byte in the
            // mask.
            bool rare = inGenetics.ColourSpotIndex >= 4;
            int pattern = inGenetics.SkinPatternIndex;

            uint currentMask = (_fishCollection != null && _fishCollection.Length > pattern) ? _fishCollection[pattern] : 0;

            // Emptiness and the set-bit count are taken before the bit is set, so each milestone
            // is judged on the change this fish makes.
            bool wasEmpty = HaveEmptyCollection(pattern, rare, _fishCollection);
			int preNumberOfFishInCollectionForPattern = Common.NumberOfSetBits(currentMask);

			int combo = inGenetics.ColourBaseIndex * GeneticsClass.NUMBER_SPOT_COLOR + inGenetics.ColourSpotIndex;
            // Completion is checked before the mask is updated, because
            // WillCompleteCollectionWithFish compares the current mask with the mask this fish
            // would produce.
            if (WillCompleteCollectionWithFish(inGenetics) == true)
            {
                result = rare ? COLLECTION_PATTERN_RARE_COMPLETE : COLLECTION_PATTERN_COMMON_COMPLETE;
            }

            currentMask |= 1u << combo;
            _fishCollection[pattern] = currentMask;

            bool isEmpty = HaveEmptyCollection(pattern, rare, _fishCollection);

            if (wasEmpty == true && isEmpty == false)
            {
                result = rare ? COLLECTION_FIRST_FOR_PATTERN_RARE : COLLECTION_FIRST_FOR_PATTERN_COMMON;
			}

			// Ok to track this here as we've now got the pond fully hooked up to our new generic/gameData genetics 
			if(pattern == 0 && (rare == false) && Common.NumberOfSetBits(_fishCollection[pattern]) == 2 && preNumberOfFishInCollectionForPattern == 1)
			{
				GameClass.Obj.AnalyticsTrackFTUE("fid0_first_hatch", GameClass.Obj.ServerTimeNow - GameClass.Obj.GameData.UserCreatedTime);
				result = COLLECTION_FIRST_HATCH_INTO_COLLECTION;
			}
		}
        return result;
    }

    /// <summary>
    /// Sets the dragon bit for this koi. When that completes the pattern's common or rare set for
    /// the first time, it gives the matching dragon reward, for example key "dragonRare" +
    /// Common.ZeroPad(7, 2), and records the completion once.
    /// </summary>
    public void RegisterDragonInCollection(GeneticsClass inGenetics)
    {
        if (_dragonCollection != null)
        {
            bool rare = inGenetics.ColourSpotIndex >= 4;
            int pattern = inGenetics.SkinPatternIndex;

            bool previouslyComplete = HaveCompletedCollection(pattern, rare, _dragonCollection);

            uint currentMask = (_dragonCollection != null && _dragonCollection.Length > pattern) ? _dragonCollection[pattern] : 0;

            int combo = inGenetics.ColourBaseIndex * GeneticsClass.NUMBER_SPOT_COLOR + inGenetics.ColourSpotIndex;

            currentMask |= 1u << combo;
            _dragonCollection[pattern] = currentMask;

            bool isCompleteNow = HaveCompletedCollection(pattern, rare, _dragonCollection);

            if (isCompleteNow == true && previouslyComplete == false)
			{
                GiveRewards("dragon" + (rare ? "Rare" : "Common") + Common.ZeroPad(pattern, 2));

				// The completion id packs pattern and rarity as pattern * 2 + rare, for example
				// pattern 7 rare gives 15. IndexOf keeps the list free of repeats.
				if(DragonCollectionsRecentlyCompleted.IndexOf((pattern * 2) + (rare == true ? 1 : 0)) < 0)
				{
					DragonCollectionsRecentlyCompleted.Add((pattern * 2) + (rare == true ? 1 : 0));
				}
			}
		}
    }

    /// <summary>
    /// Tests the collection bit for this fish's colours. It returns false before Load, and the
    /// pattern index must be inside the array.
    /// </summary>
    public bool HaveFishInCollection(GeneticsClass inGenetics)
    {
        if (_fishCollection != null)
        {
            int pattern = inGenetics.SkinPatternIndex;
            uint currentMask = _fishCollection[pattern];

            int combo = inGenetics.ColourBaseIndex * GeneticsClass.NUMBER_SPOT_COLOR + inGenetics.ColourSpotIndex;

            uint testMask = 1u << combo;
            bool result = (currentMask & testMask) != 0;
			return result;
        }
        return false;
    }

    /// <summary>
    /// Reports whether adding this fish would move its rarity set from incomplete to complete. It
    /// uses a copy of the mask and leaves the collection unchanged, so a set that is already
    /// complete gives false.
    /// </summary>
    public bool WillCompleteCollectionWithFish(GeneticsClass inGenetics)
    {
        bool rare = inGenetics.ColourSpotIndex >= 4;
        int pattern = inGenetics.SkinPatternIndex;

        uint currentMask = (_fishCollection != null && _fishCollection.Length > pattern) ? _fishCollection[pattern] : 0;

        bool wasComplete = HaveCompletedCollectionMask(currentMask, rare);

        int combo = inGenetics.ColourBaseIndex * GeneticsClass.NUMBER_SPOT_COLOR + inGenetics.ColourSpotIndex;

        bool isComplete = HaveCompletedCollectionMask(currentMask | (1u << combo), rare);
        bool result = (!wasComplete && isComplete);
        return result;
    }

    /// <summary>
    /// Returns false for a null collection or a pattern index past its end.
    /// </summary>
    public bool HaveCompletedCollection(int inPatternIndex, bool inRare, uint[] inCollection)
    {
        if (inCollection != null)
        {
            if (inCollection.Length > inPatternIndex)
            {
                uint currentMask    = inCollection[inPatternIndex];
                bool result         = HaveCompletedCollectionMask(currentMask, inRare);
                return result;
            }
        }
        return false;
    }

    /// <summary>
    /// A set is complete when every bit of its nibble is set in all four bytes. For example, mask
    /// 0x0F0F0F0F is complete for common but not for rare.
    /// </summary>
    public bool HaveCompletedCollectionMask(uint mask, bool inRare)
    {
        bool result = false;
        if (inRare == true)
        {
            uint rareMask = 0xf0f0f0f0; // Rare mask is the blue spots

            result = (mask & rareMask) == rareMask;
        }
        else
        {
            uint normalMask = 0x0f0f0f0f;// The common mask is the red spots

            result = (mask & normalMask) == normalMask;
        }
        return result;
    }

    /// <summary>
    /// Returns true when the selected nibble is zero in all four bytes, and also when the
    /// collection is null or too short, so a missing pattern counts as empty.
    /// </summary>
    public bool HaveEmptyCollection(int inPatternIndex, bool inRare, uint[] inCollection)
    {
        if (inCollection != null)
        {
            if (inCollection.Length > inPatternIndex)
            {
                uint currentMask    = inCollection[inPatternIndex];
                uint rareMask       = 0xf0f0f0f0; // Rare mask is the blue spots
                uint normalMask     = 0x0f0f0f0f;// The common mask is the red spots

                bool result         = inRare == true && (currentMask & rareMask) == 0 || inRare == false && (currentMask & normalMask) == 0;
                return result;
            }
        }
        return true;
    }
	
	/// <summary>
	/// Adds the fish only while fewer fish than the slot count are held, and returns false when the
	/// slots are full. _fishList must already exist.
	/// </summary>
	public bool AddFishToSlots(GeneticsClass inFish)
	{
		if (_fishList.Count < _fishSlotCount)
		{
			_fishList.Add(inFish);
			return true;
		}

		return false;
	}
	
	/// <summary>
	/// Removes the first entry that is this same object; fish that are merely equal in data are not
	/// matched.
	/// </summary>
	public void RemoveFishFromSlots(GeneticsClass inFish)
	{
		for (int c = 0; c < _fishList.Count; c++)
		{
			if (_fishList[c] == inFish)
			{
				_fishList.RemoveAt(c);
				break;
			}
		}
	}
	
	/// <summary>
	/// Linear search by Fid that returns the first match or null. Load calls it only after
	/// _fishList has been rebuilt.
	/// </summary>
	public GeneticsClass GetFish(int inFishId)
	{
		for (int c = 0; c < _fishList.Count; c++)
		{
			if (_fishList[c].Fid == inFishId)
			{
				return _fishList[c];
			}
		}
		
		return null;
	}
	
	/// <summary>
	/// Returns the fish with the highest LastClientUpdate, ignoring inFishToSkip. Because the
	/// comparison is &gt;=, a later fish wins a tie, and a fish with time 0 can still be chosen.
	/// The result is null only when no other fish is present.
	/// </summary>
	public GeneticsClass GetLastPlayedFish(GeneticsClass inFishToSkip = null)
	{
		if (_fishList == null)
		{
			return null;
		}
		
		GeneticsClass result		= null;
		uint lastPlayedTime			= 0;
		
		for (int c = 0; c < _fishList.Count; c++)
		{
			GeneticsClass fish 		= _fishList[c];
			if (fish != inFishToSkip && fish.LastClientUpdate >= lastPlayedTime)
			{
				result				= fish;
				lastPlayedTime		= fish.LastClientUpdate;
			}
		}
		
		return result;
	}
    
    public void UpdateCurrentFishIfNone()
    {
        if (CurrentPondFish == null)
        {
            CurrentPondFish     = GetLastPlayedFish();
        }
    }
	
	/// <summary>
	/// Null until Load has found a "fishList" value.
	/// </summary>
	public List<GeneticsClass> FishList
	{
		get { return _fishList; }
    }

    public List<EggDataClass> EggList
    {
        get { return _eggList; }
    }

	/// <summary>
	/// Searches from the end, so among eggs sharing an id the last one added is returned.
	/// </summary>
	public EggDataClass GetEgg(int inEggId)
	{
		if (_eggList != null)
		{
			for (int e = _eggList.Count - 1; e >= 0; e--)
			{
				if(_eggList[e] != null && _eggList[e].Egid == inEggId)
				{
					return _eggList[e];
				}
			}
		}

		return null;
	}
	
    /// <summary>
    /// Restarts the hatch timer, since the new egg may hatch before the one currently timed.
    /// </summary>
    public void AddEggToList(EggDataClass inEggData)
    {
		_eggList.Add(inEggData);
        
        UpdateNextEggReadyTimer();
    }
    
	/// <summary>
	/// Removes the last egg with this id only, then reschedules the timer and local notifications
	/// in case that egg was the one being timed.
	/// </summary>
	public void DeleteEgg(int inEggId)
	{
		for (int e = _eggList.Count - 1; e >= 0; e--)
		{
			EggDataClass ed			= _eggList[e];
			if (ed != null && ed.Egid == inEggId)
			{
				_eggList.RemoveAt(e);
				ed						= null;

                UpdateNextEggReadyTimer();
                GameClass.Obj.UpdateLocalNotifications();
				break;
			}
		}
	}
	
	public EggDataClass NewEgg
	{
		get { return _newEgg; }
		set { _newEgg = value; }
	}
	
	public InboxClass Inbox
	{
		get { return _inbox; }
	}
	
    /// <summary>
    /// Accepts a session only when its clientStart is not earlier than the last accepted one; equal
    /// times are allowed. An earlier session is reported and dropped. If the previous queued
    /// session is still open it is stopped, keeping at most one open session at the tail.
    /// </summary>
    public void AddSession(PondSessionClass inSession)
    {
        if (inSession != null && _sessionQueue != null)
        {
			if (inSession.clientStart < _lastClientStart)
			{
				GameClass.HandleError("[AddSession] Session time error. inSession.clientStart: " + inSession.clientStart + ", _lastClientStart: " + _lastClientStart + 
										", inSession.StartTimeInMilliseconds: " + inSession.StartTimeInMilliseconds + ", _lastSessionEnd: " + inSession.LastSessionEnd, false);
				return;
			}
			_lastClientStart = inSession.clientStart;


		if (_sessionQueue.Count > 0 && _sessionQueue[_sessionQueue.Count - 1].IsCompleted == false)
            {
				GameClass.HandleError("[AddSession] AddSession() called, but previous session is still active. ", true);
				
				_sessionQueue[_sessionQueue.Count - 1].Stop();
			}
			
			_sessionQueue.Add(inSession);
        }
        else
        {
            if (inSession == null)
            {
                GameClass.HandleError("[AddSession] AddSession() called, but passed a null session", true);
            }
            if (_sessionQueue == null)
            {
                GameClass.HandleError("[AddSession] AddSession() called, but _sessionQueue is null", true);
            }
        }
    }
	
    public List<PondSessionClass> SessionQueue
    {
        get { return _sessionQueue; }
	}
	
	public List<PondSessionClass> SentSessionQueue
	{
		get { return _sentSessionQueue; }
		set { _sentSessionQueue = value; }
	}
	
	/// <summary>
	/// Searches from the newest entry and returns null when no SessionId matches.
	/// </summary>
	public PondSessionClass GetSession(List<PondSessionClass> inQueue, string inSessionId)
	{
		for (int e = inQueue.Count - 1; e >= 0; e--)
		{
			PondSessionClass ps = inQueue[e];
			if (inSessionId == ps.SessionId)
			{
				return ps;
			}
		}
		
		return null;
	}
	
	/// <summary>
	/// The open session is the tail of the queue if it is not completed; otherwise it is the
	/// current pond fish's own session if that one is still open; otherwise null.
	/// </summary>
	public PondSessionClass ExistingOpenSession
	{
		get
		{
			PondSessionClass result = null;

            if ((_sessionQueue != null) && (_sessionQueue.Count > 0))
            {
				PondSessionClass ps = _sessionQueue[_sessionQueue.Count - 1];
				if (ps.IsCompleted == false)
				{
					result			= ps;
				}
			}
			
			if (result == null)
			{
				GeneticsClass fc	= CurrentPondFish;
				if (fc != null && fc.Session != null && fc.Session.IsCompleted == false)
				{
					result			= fc.Session;
				}
			}
			return result;
		}
	}
	
	/// <summary>
	/// Unlike ExistingOpenSession, this getter never returns null: when nothing is open it creates
	/// a session and passes it to AddSession.
	/// </summary>
	public PondSessionClass CurrentSession
	{
		get
		{
			PondSessionClass ps		= ExistingOpenSession;
			
			if (ps == null)
			{
				PondSessionClass psn= new PondSessionClass(null);
				AddSession(psn);
				ps					= psn;
			}
			
			return ps;
		}
	}
	
	/// <summary>
	/// Stops whichever session ExistingOpenSession finds, whether from the queue or from the
	/// current fish; it does nothing when none is open.
	/// </summary>
	public void CloseLatestSession()
	{
		PondSessionClass ps		= ExistingOpenSession;
		if (ps != null && ps.IsCompleted == false)
		{
			ps.Stop();
		}
	}
	
	public UserProfileClass PlayerProfile
	{
		get { return _playerProfile; }
	}
	
	public List<UserProfileClass> FriendsProfiles
	{
		get { return _friendsProfiles; }
    }
	
	/// <summary>
	/// Only name, platform id and picture are overwritten; the profile's Uid is left as it was.
	/// </summary>
	public void SavePlayerSocialData(string inName, string inPlatformId, string inPictureUrl)
    {
        _playerProfile.Name			= inName;
        _playerProfile.PlatformId 	= inPlatformId;
        _playerProfile.PictureUrl	= inPictureUrl;
	}

	/// <summary>
	/// Copies the display fields; nothing happens when either profile is null.
	/// </summary>
	private void SaveSocialData(UserProfileClass inProfile, UserProfileClass inData)
    {
        if (inProfile != null && inData != null)
        {
	        inProfile.Name			= inData.Name;
	        inProfile.PlatformId 	= inData.PlatformId;
	        inProfile.PictureUrl	= inData.PictureUrl;
        }
    }

	/// <summary>
	/// Finds the friend by Uid or adds a new one, then copies social data from the Facebook list.
	/// FriendsPlatformUids and FriendsSocialDataList are read as parallel lists, so the platform
	/// id's index picks the matching social data. EVENT_FRIEND_DATA_UPDATED is raised even when no
	/// social data matched.
	/// </summary>
	public void SaveFriendData(string inFriendUid, string inFriendSocialPlatformID)
    {
        UserProfileClass thisFriend	= GetFriend(inFriendUid);
        if (thisFriend == null)
		{
			thisFriend 				= new UserProfileClass();
			thisFriend.Uid 			= inFriendUid;
			thisFriend.PlatformId	= inFriendSocialPlatformID;

			_friendsProfiles.Add(thisFriend);
		}

		if (FacebookClass.Obj.FriendsSocialDataList != null && FacebookClass.Obj.FriendsPlatformUids != null)
        {
			int sdlIndex			= FacebookClass.Obj.FriendsPlatformUids.IndexOf(inFriendSocialPlatformID);
			if (sdlIndex > -1)
			{
				SaveSocialData(thisFriend, FacebookClass.Obj.FriendsSocialDataList[sdlIndex]);
			}
        }
        if (EVENT_FRIEND_DATA_UPDATED != null)
        {
            EVENT_FRIEND_DATA_UPDATED(new FriendDataEventArgs(inFriendSocialPlatformID, thisFriend));
        }
    }

	public void DispatchFriendNotPlayerEvent(string inFriendFbId)
	{
		if (EVENT_FRIEND_NOT_PLAYER != null)
		{
			EVENT_FRIEND_NOT_PLAYER(new FriendDataEventArgs(inFriendFbId, null));
		}
	}

	/// <summary>
	/// Walks the list backwards so removal is safe. It drops the first match from the end, asks the
	/// server to remove the friend pair, and raises EVENT_FRIEND_DATA_REMOVED with the removed
	/// profile.
	/// </summary>
	public void RemoveFriendDataByUid(string inFriendUid)
    {        
        for (int c = _friendsProfiles.Count - 1; c >= 0; c--)
        {
			UserProfileClass thisFriend 	= _friendsProfiles[c];
			if (thisFriend.Uid == inFriendUid)
			{            
                _friendsProfiles.Remove(thisFriend);

                // On the server remove the $friend pair with: thisFriend.Uid
                GameClass.Obj.RemoveServerFriend(inFriendUid);

                if (EVENT_FRIEND_DATA_REMOVED != null)
                {
					EVENT_FRIEND_DATA_REMOVED(new FriendDataEventArgs(thisFriend.PlatformId, thisFriend));
				}
				break;
			}
        }
    }

    public UserProfileClass GetFriend(string inFriendUid)
    {
        for (int c = 0; c < _friendsProfiles.Count; c++)
        {
			UserProfileClass thisFriend	= _friendsProfiles[c];
			if (thisFriend.Uid == inFriendUid)
			{
				return thisFriend;
			}
        }

        return null;
    }

    /// <summary>
    /// Achievements are only off or on, so progress is 0 or 1.
    /// </summary>
    public float GetAchievementProgress(int inAchievement)
    {
        return _achievements.IsSet(inAchievement) ? 1.0f : 0.0f;
    }

    /// <summary>
    /// The bit index c is also the achievement's index in the game services "achievements" array.
    /// For each newly set bit it marks the achievement as recent and permanent, gives the rewards
    /// named in its data, shows an info panel and, when authenticated, unlocks it on the platform.
    /// </summary>
    public void AddNewlyUnlockedAchievements(FlagsClass inNewlyUnlockedAchievements)
    {
		JSONArray achievementsArray         = GameClass.Obj.GameServicesData["achievements"].AsArray;

        int count   = inNewlyUnlockedAchievements.Length;
        for (int c = 0; c < count; c++)
        {
            if (inNewlyUnlockedAchievements.IsSet(c) == true)
            {
				_achievementsRecentlyUnlocked.Set(c);

                _achievements.Set(c);

				JSONNode achievementDataObj = achievementsArray[c];

				GiveRewards(achievementDataObj["rewards"].Value);

				InfoPanelNewAchievementClass panel = PrefabInstantiator.Obj.MakeInfoPanel().AddComponent<InfoPanelNewAchievementClass>();
				panel.Initialise(c, achievementDataObj);

				if(GameServicesClass.Authenticated)
				{
					UpdateAchievementToSocialPlatform(achievementDataObj, 1.0f);
				}
            }
        }
    }
    
    public FlagsClass GetAchievementsRecentlyUnlocked()
    {
        return _achievementsRecentlyUnlocked;
    }

    public void ResetAchievementsRecentlyUnlocked()
    {
        _achievementsRecentlyUnlocked.Reset();
    }

	/// <summary>
	/// A progress of exactly 1.0 unlocks the achievement and any other value reports partial
	/// progress. Nothing is sent when the achievement has no googlePlayGamesID or the player is not
	/// authenticated.
	/// </summary>
	public void UpdateAchievementToSocialPlatform(JSONNode inAchievementData, float inAchievementProgress)
	{
		if(GameServicesClass.Authenticated)
		{
			string gameServicesAchievementID = null;

			//get achievement id from google play
			gameServicesAchievementID = inAchievementData["googlePlayGamesID"].Value;

			if (String.IsNullOrEmpty(gameServicesAchievementID) == false)
			{
				//unlock achievements if they are complete in the game
				if (inAchievementProgress == 1.0f)
				{
					GameServicesClass.UnlockAchievement(gameServicesAchievementID);
				}
				else
				{
					GameServicesClass.UpdateAchievementProgress(gameServicesAchievementID, inAchievementProgress);
				}
			}
		}
	}

	/// <summary>
	/// Pushes only achievements already unlocked locally, so achievements at progress 0 are never
	/// reported to the platform.
	/// </summary>
	public void SynchroniseAchievementsToSocialPlatform()
	{
		if(GameServicesClass.Authenticated && (GameClass.Obj.GameServicesData != null))
		{
			JSONArray achievementsArray = GameClass.Obj.GameServicesData["achievements"].AsArray;
			
			if (achievementsArray != null)
			{
				int count = achievementsArray.Count;
				for (int c = 0; c < count; c++)
				{
					float achievementProgress = GetAchievementProgress(c);

					if(achievementProgress == 1.0f)
					{
						JSONNode achievementDataObj = achievementsArray[c];
						UpdateAchievementToSocialPlatform(achievementDataObj, 1.0f);
					}
				}
			}
		}
	}
	
	public void UpdateLeaderboardScore(string inLeaderboardName, float inNewScore)
	{
		if(GameServicesClass.Authenticated)
		{
			UpdateLeaderboardScoreToSocialPlatform(inLeaderboardName, inNewScore);
		}
	}

	/// <summary>
	/// Returns the entry under "leaderboards" for this name, or null when game services data is
	/// absent.
	/// </summary>
	public JSONNode GetGameServicesLeaderboardData(string inLeaderboardName)
	{
		if (GameClass.Obj.GameServicesData != null)
		{
			JSONNode leaderboardsNode	= GameClass.Obj.GameServicesData["leaderboards"];
			if (leaderboardsNode != null)
			{
				return leaderboardsNode[inLeaderboardName];
			}
		}
		return null;
	}
	
	/// <summary>
	/// Looks up the platform leaderboard id in the game services data and sends the score only when
	/// authenticated and the leaderboard entry exists.
	/// </summary>
	public void UpdateLeaderboardScoreToSocialPlatform(string inLeaderboardName, float inLeaderboardScore)
	{
		JSONNode leaderboardNode        = GetGameServicesLeaderboardData(inLeaderboardName);
		if(GameServicesClass.Authenticated && leaderboardNode != null)
		{
			string gplGamesLeaderboardId = null;

			gplGamesLeaderboardId = leaderboardNode["googlePlayGamesID"].Value;

			if (gplGamesLeaderboardId != null)
			{
				GameServicesClass.UpdateLeaderboardScore(gplGamesLeaderboardId, inLeaderboardScore);
			}
		}
	}

	public void SynchroniseLeaderboardsToSocialPlatform()
	{
		if(GameServicesClass.Authenticated)
		{
			UpdateLeaderboardScore(LEADERBOARD_DRAGON_POINTS, DragonPoints);
		}
	}

	/// <summary>
	/// Changes the flag bits only when the requested state differs from the current one. For
	/// example, flags 3 with SetFlag(false, 2) becomes 1 and records "SET_USER_FLAGS|1". Recording
	/// goes through CurrentSession, which opens a session if none is open.
	/// </summary>
	public void SetFlag(bool inValue, int inFlag)
	{
		if (inValue != ((_flags & inFlag) != 0))
		{
			if (inValue == true)
			{
				_flags			|= inFlag;
			}
			else
			{
				_flags			&= ~inFlag;
			}


			CurrentSession.AddAction("SET_USER_FLAGS|" + _flags);
		}
	}
	
	public int PreferenceFlags
	{
		get { return _flags; }
	}
	
	public URLVariables PendingData
	{
		set { _pendingData	= value; }
	}
	
	public bool HasPendingData
	{
		get { return _pendingData != null; }
	}
	
	/// <summary>
	/// Requires HasPendingData to be true, since Load reads from the stored data directly. The
	/// stored data is cleared after a successful load.
	/// </summary>
	public void LoadPendingData()
	{
		Load(_pendingData);
		_pendingData		= null;
	}
	
    /// <summary>
    /// Counts eggs whose incubation has reached 100 percent; it returns 0 before Load.
    /// </summary>
    public int NumberOfReadyEggs()
    {
        int result = 0;
		if (_eggList != null)
        {
			for (int c = _eggList.Count - 1; c >= 0; c--)
            {
				EggDataClass item = _eggList[c];
				if (item != null && item.PercentageOfIncubationComplete >= 1)
                {
                    result++;
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Finds the egg with the smallest positive time until hatch and schedules
    /// OnNextEggReadyTimerHandler for that many seconds. For example, eggs at 30, 0 and 12 seconds
    /// give 12, and the egg at 0 is ignored because it is already due. Local notifications are
    /// refreshed in every case.
    /// </summary>
    private void UpdateNextEggReadyTimer()
    {
		int soonestTime			= -1;
		EggDataClass soonestEgg = null;
		if (_eggList != null)
		{
			for (int c = _eggList.Count - 1; c >= 0; c--)
			{
				EggDataClass item = _eggList[c];
				
				int tsu			= item != null ? item.ClientSecondsRemainingUntilHatch : -1;
				if (tsu > 0)
				{
					// The soonestEgg == null test lets the first positive time replace the
					// starting value of -1.
					if (tsu < soonestTime || soonestEgg == null)
					{
						soonestTime	= tsu;
						soonestEgg	= item;
					}
				}
			}
		}

        if (soonestEgg != null)
        {
	        if (_nextEggReadyTimer != null)
			{
	        	CoroutineUtility.StopPreviousCoroutine(_nextEggReadyTimer);
			}
	        _nextEggReadyTimer	= CoroutineUtility.DelayCall(soonestTime, OnNextEggReadyTimerHandler);
            _nextEggIdToBeReady = soonestEgg.Egid;
        }
        else
        {
            // With no egg pending, the old timer is left running, but the -1 id stops its handler
            // from raising EVENT_EGG_READY.
            _nextEggIdToBeReady = -1;
        }
        GameClass.Obj.UpdateLocalNotifications();
    }

    /// <summary>
    /// Raises EVENT_EGG_READY when an egg was being timed, then schedules the next pending egg.
    /// </summary>
    private void OnNextEggReadyTimerHandler()
    {
        if (_nextEggIdToBeReady >= 0)
        {
			if (EVENT_EGG_READY != null)
			{
				EVENT_EGG_READY(this, EventArgs.Empty);
			}
        }
        UpdateNextEggReadyTimer();
    }
	
    public int NextEggIdToBeReady
    {
        get { return _nextEggIdToBeReady; }
    }

	/// <summary>
	/// Looks up the exact reward key first, then falls back to a default by prefix. The order
	/// matters: "patternRare" and "patternCommon" are tested before the plain "pattern" prefix that
	/// they also start with, and the same holds for dragon keys. For example, an unlisted
	/// "dragonCommon03" uses "dragonCommonDefault". A key with no known prefix returns null.
	/// </summary>
	public JSONClass GetRewardsData(string inRewardType)
	{
		JSONClass rewards				= GameClass.Obj.PondData["rewards"].AsObject;
		JSONClass rewardsForRewardType	= null;
		if (rewards.ContainsKey(inRewardType) == true)
		{
			rewardsForRewardType		= rewards[inRewardType].AsObject;
		}
        else if (inRewardType.IndexOf("patternRare") == 0)
		{
			rewardsForRewardType		= rewards["patternRareDefault"].AsObject;
		}
        else if (inRewardType.IndexOf("patternCommon") == 0)
		{
			rewardsForRewardType		= rewards["patternCommonDefault"].AsObject;
		}
		else if (inRewardType.IndexOf("pattern") == 0)
		{
		    rewardsForRewardType		= rewards["patternDefault"].AsObject;
		}
        else if (inRewardType.IndexOf("dragonRare") == 0)
		{
			rewardsForRewardType		= rewards["dragonRareDefault"].AsObject;
		}
        else if (inRewardType.IndexOf("dragonCommon") == 0)
		{
			rewardsForRewardType		= rewards["dragonCommonDefault"].AsObject;
		}
        else if (inRewardType.IndexOf("dragon") == 0)
		{
		    rewardsForRewardType		= rewards["dragonDefault"].AsObject;
		}
		return rewardsForRewardType;
	}

    /// <summary>
    /// Adds each reward present, pearls, dragon points and awakens, through the property setters,
    /// so the matching update events fire.
    /// </summary>
    public void GiveRewards(string inRewardType)
    {
		JSONClass rewards				= GetRewardsData(inRewardType);
		if (rewards != null)
		{
			if (rewards.ContainsKey("pearls") == true) 
			{
				PremiumCurrency			+= rewards["pearls"].AsInt;
			}
			if (rewards.ContainsKey("d_points") == true)
			{
				// Points before and after are kept so that each collector's koi threshold crossed
				// by this reward can be found. For example, going from 90 to 110 points crosses a
				// threshold of 100, but not one of 90 or 120.
				int prevD_Points		= DragonPoints;
				DragonPoints			+= rewards["d_points"].AsInt;
				int currD_Points		= DragonPoints;
	
				JSONArray collectorsArr = GameClass.Obj.PondData["collectorsKoi"].AsArray;
	
				for(int i = 0; i < collectorsArr.Count; i++)
				{
					int dPointsThreshold	= collectorsArr[i]["d_points"].AsInt;
	
					//If player has crossed the Collector's koi d_point threshold, check if they have the pattern. 
					if(prevD_Points < dPointsThreshold && currD_Points >= dPointsThreshold)
					{
						int patternIndex    = collectorsArr[i]["pattern"].AsInt;
						uint[] fishCollection = GameClass.Obj.GameData.FishCollection;
	
						// The pattern counts as newly unlocked only when the player has no koi of
						// it at all, meaning its mask is 0.
						if(fishCollection[patternIndex] == 0)
						{
							CollectorsPatternIndexRecentlyUnlocked.Add(patternIndex);
						}
					}
				}
			}
			if (rewards.ContainsKey("awakens") == true)
			{
				Awakens					+= rewards["awakens"].AsInt;
			}
		}
    }

	public bool NewGift
	{
		get { return _newGift; }
		set { _newGift = value; }
    }

    /// <summary>
    /// Measured in Unix seconds. When the player was never asked, the stored time is 0, so this
    /// returns the whole time since the epoch, which passes any reasonable waiting period.
    /// </summary>
    public int SecondsSinceLastAskPlayerRateUsTime
    {
        get
        {
			int now						= Common.ConvertToUnixTimestampInt(DateTime.UtcNow);
            return now - _lastAskPlayerRateUsTime;
        }
    }

    public void SetNowAsLastAskPlayerRateUsTime()
    {
		_lastAskPlayerRateUsTime		= Common.ConvertToUnixTimestampInt(DateTime.UtcNow);
    }
	
	public int UserCreatedTime
	{
		get { return _userCreatedTime; }
    }
	
	public bool SpecialOffersSeen
	{
		get { return _specialOffersSeen; }
		set { _specialOffersSeen = value; }
	}
	
	/// <summary>
	/// The red dot shows while a valid special offer exists and the player has not yet seen the
	/// offers.
	/// </summary>
	public bool SpecialOffersRedDotVisible
	{
		get { return _specialOffersExist == true && _specialOffersSeen == false; }
	}
	
	public void PrepareOnStartGame()
	{
		ValidateSpecialOfferSeenOnGameStart();
	}
	
	public void StorePurchaseSuccessful()
	{
		ValidateSpecialOfferSeenOnGameStart();
	}
	
	/// <summary>
	/// Scans the pearl shop items and records whether at least one is a special offer that is still
	/// valid. It runs at game start and after a purchase, since a purchase can use up an offer.
	/// </summary>
	private void ValidateSpecialOfferSeenOnGameStart()
	{
		bool foundValid					= false;
		JSONNode itemDataPearls					= GameClass.Obj.GetItemDataPearls();
		int count						= itemDataPearls.Count;
		for(int c = 0; c < count; c++)
		{
			JSONNode item				= itemDataPearls[c];
			if (GameShopClass.IsSpecialOfferProduct(item) == true && GameShopClass.IsSpecialOfferProductValid(item) == true)
			{
				foundValid				= true;
				break;
			}
		}
		_specialOffersExist				= foundValid;
	}
	
	public bool WantToWatchAnotherVideoAd
	{
		get { return _wantToWatchAnotherVideoAd; }
		set { _wantToWatchAnotherVideoAd = value; }
	}
	
	public string ServerFacebookUid
	{
		get { return _facebookUid; }
		// Null or empty values are ignored, so this setter cannot clear a stored id; only Load can
		// clear it.
		set { if(string.IsNullOrEmpty(value) == false){_facebookUid = value;} }
	}

	public string ServerGameServicesUid
	{
		get { return _gameServicesUid; }
		set { if(string.IsNullOrEmpty(value) == false){_gameServicesUid = value;} }
	}
	
	public string[] DailyRewards
	{
		get { return _dailyRewardDataArray; }
	}
	
	public bool HasNewDailyRewards
	{
		// New rewards are waiting when the first '^'-separated element of the login data is "1".
		get { return _dailyRewardDataArray != null && _dailyRewardDataArray.Length > 0 && _dailyRewardDataArray[0] == "1";}
	}
}

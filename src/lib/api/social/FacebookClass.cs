/*
 * Wraps the Facebook Unity SDK in a lazily created singleton that logs the player in, loads their
 * profile and friends, and reports progress through public EventHandler fields. Initialise starts
 * the SDK once. When the SDK is ready and a session already exists, it calls Connect, which either
 * logs in with read permissions or goes straight to the /me Graph query. The profile reply is
 * stored in name, picture, permissions, currency and locale fields before the state becomes
 * CONNECTED and the connected handler fires. Failed profile queries are retried after a delay up
 * to a limit, then reported through the error delegate and followed by Disconnect. Friend profiles
 * are gathered across result pages, sorted by name and exposed as lists.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Facebook.Unity;
using SimpleJSON;
using System.Linq;
using lib.locale;
using lib.utils;

public class FacebookClass
{
    /// <summary>
    /// Tracks login progress. Connect sets CONNECTING, only ProcessPlayerData sets CONNECTED, and a
    /// failed or cancelled login or Disconnect returns it to NOT_CONNECTED.
    /// </summary>
    private enum ConnectionState
    {
        NOT_CONNECTED = 0,
        CONNECTING = 1,
        CONNECTED = 2	
    }
    
    /// <summary>
    /// Single shared instance, created on first access of Obj.
    /// </summary>
    private static FacebookClass _obj = null;
    
    /// <summary>
    /// Each handler is null-checked before it is raised and receives this instance as sender with
    /// empty event args.
    /// </summary>
    public EventHandler FacebookConnectedHandler;
    public EventHandler FacebookConnectionFailedGeneric;
    public EventHandler FacebookConnectionCancelled;
    public EventHandler FacebookDisconnected;
    public EventHandler FriendProfilesReceived;
    
    /// <summary>
    /// Set by Initialise. Both query callbacks call it without a null check, so Initialise must
    /// have run before any reply arrives.
    /// </summary>
    protected HandleErrorDelegate HandleErrorFunction;
    
    private ConnectionState _connectionState = ConnectionState.NOT_CONNECTED;
    
    /// <summary>
    /// Width and height in pixels requested for every profile picture. Initialise picks 50 for
    /// screens up to 570 high and 68 otherwise.
    /// </summary>
    protected int _pictureSize = 50;
    /// <summary>
    /// Prepended to Facebook ids to form in-game uids. Obj sets it to "f", so Facebook id 123
    /// becomes "f123".
    /// </summary>
    protected string _uidPrefix = string.Empty;
    protected string _socialPlatformUid = string.Empty;
	protected string _currencyCode = null;
	/// <summary>
	/// Filled from currency.usd_exchange_inverse and currency.currency_offset, and left unchanged
	/// when a reply lacks them.
	/// </summary>
	protected float _currencyRate;
	protected float _currencyOffset;
    protected string _locale = null;

    /// <summary>
    /// Maps each permission name to whether it is granted. It stays null until the first profile
    /// reply, and HasPermission treats null as no permissions.
    /// </summary>
    protected Dictionary<string, bool> _permissions = null;

    //Friend details
    protected List<string> _friendsPlatformUids = new List<string>();
    /// <summary>
    /// _friendsPlatformUids and _friendsUids are rebuilt from _friends only after the last page
    /// arrives, so index i in each refers to the same friend.
    /// </summary>
    protected List<string> _friendsUids = new List<string>();
    protected List<UserProfileClass> _friends = new List<UserProfileClass>();

    /// <summary>
    /// Holds the query in flight so error reports can include it. It is cleared when the paging
    /// chain ends or fails.
    /// </summary>
    protected string _friendsProfileQuery = null;
    protected string _playerDataQuery = null;
    protected string _myName = string.Empty;
    protected string _myPictureURL = string.Empty;

    private bool _initialised = false;
    /// <summary>
    /// Counts consecutive failed profile queries. It is reset on a successful reply or once the
    /// limit is reached.
    /// </summary>
    private int _numFailedAttempts = 0;
    private const float RETRY_DELAY = 0.5f;
    private const int MAX_FAILED_ATTEMPTS = 3;
    /// <summary>
    /// Handle of a pending delayed GetPlayerData retry, so the next reply can cancel it.
    /// </summary>
    private IEnumerator _retryCoroutine;

    public static FacebookClass Obj
    {
        get
        {
            if (_obj == null)
            {
                _obj = new FacebookClass();
                _obj._uidPrefix = "f";
            }
            
            return _obj;
        }
    }

    /// <summary>
    /// Runs only once. Later calls do nothing, even with a different error delegate.
    /// </summary>
    public void Initialise(HandleErrorDelegate inHandleError)
    {
        if (!_initialised)
        {
            _initialised = true;
            HandleErrorFunction = inHandleError;
            
            if (DeviceDetailsClass.Obj.Height <= 570)
            {
                _pictureSize = 50;
            }
            else
            {
                _pictureSize = 68;
            }
            
            // When the SDK is already initialized, FB.Init is skipped and success handling runs at
            // once.
            if (!FB.IsInitialized)
            {
                FB.Init(new InitDelegate(InitCallback), new HideUnityDelegate(OnHideUnity));
            }
            else
            {
                HandleInitSuccess();
            }
        }
    }

    /// <summary>
    /// The SDK calls this when FB.Init finishes. A failure is only logged, and no event is raised.
    /// </summary>
    private void InitCallback()
    {
        //From the FB Documentation:
        //"FB.init may finish asynchronously on some platforms. 
        //Use FB.IsInitialized to check if the initialization is complete before proceeding."
        if (FB.IsInitialized)
        {
            HandleInitSuccess();
        }
        else
        {
            Common.OutputAppendText("Failed to Initialize the Facebook SDK", 64u);
        }
    }
    
    /// <summary>
    /// Reports app activation to Facebook. If a session survives from earlier, it connects without
    /// showing the login dialog, because Connect then goes straight to GetPlayerData.
    /// </summary>
    private void HandleInitSuccess()
    {
        FB.ActivateApp();
        
        if (FB.IsLoggedIn)
        {
            Connect();
        }
    }

    /// <summary>
    /// The SDK calls this when its UI covers or uncovers the game. Setting timeScale to 0 freezes
    /// time-scaled updates until the game is shown again.
    /// </summary>
    private void OnHideUnity(bool isGameShown)
    {
        if (!isGameShown)
        {
            // Pause the game - we want to stop the game being updated while the pause dialog is shown
            Time.timeScale = 0;
        }
        else
        {
            //restore normal time
            Time.timeScale = 1;
        }
    }

    /// <summary>
    /// Sets CONNECTING before either path, so Connecting reads true while the login dialog or the
    /// profile query is pending.
    /// </summary>
    public void Connect()
    {
        _connectionState = ConnectionState.CONNECTING;

        if (!FB.IsLoggedIn)
        {
            List<string> perms = new List<string> { "public_profile", "user_friends" };
            FB.LogInWithReadPermissions(perms, AuthCallback);
        }
        else
        {
            GetPlayerData();
        }
    }
    
    /// <summary>
    /// Success is judged by FB.IsLoggedIn rather than by the result object. The user id and each
    /// granted permission are logged before the profile is fetched. On failure, a cancellation
    /// raises FacebookConnectionCancelled, and any other failure raises
    /// FacebookConnectionFailedGeneric.
    /// </summary>
    private void AuthCallback(ILoginResult inResult)
    {
        if (FB.IsLoggedIn)
        {
        	AccessToken accessToken = AccessToken.CurrentAccessToken;
        	Common.OutputAppendText("FacebookClass::AuthCallback: FB user id:" + accessToken.UserId, 64u);
        	
        	foreach (string permission in accessToken.Permissions)
        	{
        		Common.OutputAppendText("FacebookClass::AuthCallback: Permissions:" + permission, 64u);
        	}
        	
            GetPlayerData();
        }
        else
        {
            _connectionState = ConnectionState.NOT_CONNECTED;
            
            if (inResult.Cancelled)
            {
                Common.OutputAppendText("FacebookClass::AuthCallback: User cancelled login", 64u);

                if (FacebookConnectionCancelled != null)
                {
                    FacebookConnectionCancelled(this, EventArgs.Empty);
                }
            }
            else if (FacebookConnectionFailedGeneric != null)
            {
                FacebookConnectionFailedGeneric(this, EventArgs.Empty);
            }
        }
    }

    /// <summary>
    /// Resets the state and ends the SDK session before notifying listeners. Cached profile fields,
    /// permissions and friend lists are kept.
    /// </summary>
    public void Disconnect()
    {
        _connectionState = ConnectionState.NOT_CONNECTED;
        FB.LogOut();
        
        if (FacebookDisconnected != null)
        {
            FacebookDisconnected(this, EventArgs.Empty);
        }
        
        Common.OutputAppendText("FacebookClass::Disconnect: Disconnected", 64u);
    }
    
    //Retrieve the player's social media details ready for use in the game
    public void GetPlayerData()
    {
        Common.OutputAppendText("FacebookClass::GetPlayerData()", 64u);
        //Populate the properties declared above

        _playerDataQuery = "/me?fields=name,picture.width(" + _pictureSize + ").height(" + _pictureSize + "),permissions,currency,locale";
        // With a picture size of 68, the query asks for picture.width(68).height(68) along with
        // name, permissions, currency and locale. The reply goes to GetPlayerDataComplete.
        FB.API(_playerDataQuery, HttpMethod.GET, GetPlayerDataComplete);
    }

    /// <summary>
    /// Any reply first cancels a pending retry. An error raises the failure count: with
    /// MAX_FAILED_ATTEMPTS at 3, the first and second failures schedule GetPlayerData after 0.5
    /// seconds. The third raises the generic failure event, reports the error, disconnects and
    /// resets the count. A reply with neither an error nor a body changes nothing but the stored
    /// query.
    /// </summary>
    protected void GetPlayerDataComplete(IResult inResult)
    {
        //Cleanup
        if (_retryCoroutine != null)
        {
            CoroutineUtility.StopPreviousCoroutine(_retryCoroutine);
            _retryCoroutine = null;
        }

        //Handle error
        if (!String.IsNullOrEmpty(inResult.Error))
        {
            //Attempt to call API again (with a timer between attempts)
            _numFailedAttempts++;
            if (_numFailedAttempts < MAX_FAILED_ATTEMPTS)
            {
                _retryCoroutine = CoroutineUtility.DelayCall(RETRY_DELAY, GetPlayerData);
            }
            else
            {
                //Failed to connect
                if (FacebookConnectionFailedGeneric != null)
                {
                    FacebookConnectionFailedGeneric(this, EventArgs.Empty);
                }

                // Only the token's length goes into the report, or a marker when there is no
                // token.
                string accessTokenLength = AccessToken.CurrentAccessToken != null ? AccessToken.CurrentAccessToken.TokenString.Length.ToString() : "No Access Token";
                HandleErrorFunction("FacebookClass::GetPlayerDataComplete encountered error, queryString: " + _playerDataQuery + ", accessTokenLength: " + accessTokenLength + ", error: " + inResult.Error, true);
                Disconnect();
                _numFailedAttempts = 0;
            }
        }
        else if (!String.IsNullOrEmpty(inResult.RawResult))
        {
            Common.OutputAppendText("FacebookClass::GetPlayerDataComplete Result: " + inResult.RawResult, 64u);
            ProcessPlayerData(JSON.Parse(inResult.RawResult));
            _numFailedAttempts = 0;
        }
        
        // Cleared in every branch. A scheduled retry sets it again when GetPlayerData runs.
        _playerDataQuery = null;
    }
    
    /// <summary>
    /// Reads the parsed /me reply. The id is read without a presence check. Name, picture URL and
    /// currency code fall back to empty strings when absent, and locale keeps its previous value.
    /// The state becomes CONNECTED, and the connected event fires, only here and only after every
    /// field is stored.
    /// </summary>
    protected void ProcessPlayerData(JSONNode inGraphData)
    {
        _socialPlatformUid = inGraphData["id"].Value;
        _myName = inGraphData.ContainsKey("name") ? inGraphData["name"].Value : string.Empty;

        JSONNode permissions = inGraphData.ContainsKey("permissions") ? inGraphData["permissions"] : null;
        UpdatePermissions(permissions);
        
        _myPictureURL = string.Empty;
        
        if (inGraphData.ContainsKey("picture"))
        {
            JSONNode picture = inGraphData["picture"];
            
            // The Graph API nests the picture URL as picture.data.url. Any other shape leaves the
            // URL empty.
            if (picture.ContainsKey("data") && picture["data"].ContainsKey("url"))
            {
                _myPictureURL = picture["data"]["url"].Value;
            }
        }
        
        _currencyCode = string.Empty;
		
		if (inGraphData.ContainsKey("currency"))
		{
			JSONNode currency = inGraphData["currency"];
			
			if (currency.ContainsKey("user_currency"))
			{
				_currencyCode = currency["user_currency"].Value;
			}
			
			if (currency.ContainsKey("usd_exchange_inverse"))
			{
				_currencyRate = currency["usd_exchange_inverse"].AsFloat;
			}
			
			if (currency.ContainsKey("currency_offset"))
			{
				_currencyOffset = currency["currency_offset"].AsFloat;
			}
		}

        if (inGraphData.ContainsKey("locale"))
        {
            _locale = inGraphData["locale"].Value;
        }

        Common.OutputAppendText("\t_myName = " + _myName, 64u);
        Common.OutputAppendText("\t_myPictureURL = " + _myPictureURL, 64u);
        Common.OutputAppendText("\t_currencyCode = " + _currencyCode, 64u);
        Common.OutputAppendText("\t_currencyRate = " + _currencyRate, 64u);
        Common.OutputAppendText("\t_currencyOffset = " + _currencyOffset, 64u);
        Common.OutputAppendText("\t_locale = " + _locale, 64u);
        
        _connectionState = ConnectionState.CONNECTED;

        if (FacebookConnectedHandler != null)
        {
            FacebookConnectedHandler(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// A node with a data array updates the existing dictionary in place, so permissions missing
    /// from the new list keep their old values. A null node, or one without a data key, replaces
    /// the dictionary with an empty one. Each element maps its permission name to true only when
    /// its status is exactly "granted".
    /// </summary>
    protected void UpdatePermissions(JSONNode inPermissions)
    {
        if (inPermissions != null && inPermissions.ContainsKey("data"))
        {
            JSONArray dataArray = inPermissions["data"].AsArray;

            if (dataArray != null)
            {
                if (_permissions == null)
                {
                    _permissions = new Dictionary<string, bool>();
                }

                for (int i = 0; i < dataArray.Count; i++)
                {
                    JSONNode permission = dataArray[i];

                    if (permission.ContainsKey("status") && permission["status"] != null)
                    {
                        //Checking permissions, status = "declined" | "granted"
                        //"declined" means that either the user declined the permission when they logged in or they later withdrew 
                        //that permission on Facebook.com or via an in-game interface.
                        _permissions[permission["permission"].Value] = permission["status"].Value == "granted";
                    }
                }
            }
        }
        else
        {
            _permissions = new Dictionary<string, bool>();
        }
    }

    /// <summary>
    /// Empties all three lists even when not connected. In that case no request is made and
    /// FriendProfilesReceived never fires.
    /// </summary>
    public void GetFriendProfiles()
    {
        _friendsPlatformUids.Clear();
        _friendsUids.Clear();
        _friends.Clear();
        
        if (Connected)
        {
            Common.OutputAppendText("FacebookClass::GetFriendProfiles()", 64u);
            // Requests up to 5000 friends per page for the player's own id. That id is only set by
            // a completed profile reply, which the Connected check guarantees.
            _friendsProfileQuery = SocialPlatformUid + "/friends?fields=name,picture.width(" + _pictureSize + ").height(" + _pictureSize +")&limit=5000";
            FB.API(_friendsProfileQuery, HttpMethod.GET, GetFriendProfilesComplete);
        }
    }
    
    /// <summary>
    /// Called once per page. Each page's friends are appended, and if paging.next is present that
    /// URL is requested with this same callback. Only after the final page are the friends sorted
    /// by name, the id lists filled and FriendProfilesReceived raised. A reply with no body goes to
    /// the error delegate, and friends gathered so far stay in _friends.
    /// </summary>
    protected void GetFriendProfilesComplete(IResult inResult)
    {
        if (!String.IsNullOrEmpty(inResult.RawResult))
        {
            Common.OutputAppendText("FacebookClass::GetFriendProfilesComplete OK " + inResult.ResultDictionary, 64u);

            JSONNode data = JSON.Parse(inResult.RawResult);

            ProcessFriendProfiles(data["data"].AsArray);

            //Get any more pages of friends that are active on the game
            if (data.Count > 0 && data["paging"] != null && data["paging"]["next"] != null)
            {
                _friendsProfileQuery = (string)data["paging"]["next"];
                FB.API(_friendsProfileQuery, HttpMethod.GET, GetFriendProfilesComplete);
            }
            else
            {
                //Sort _friends by alphabetical order
                _friends = _friends.OrderBy(o => o.Name).ToList();

                //Done - Update uids lists
                foreach (UserProfileClass data2 in _friends)
                {
                    _friendsPlatformUids.Add(data2.PlatformId);
                    _friendsUids.Add(data2.Uid);
                }

                if (FriendProfilesReceived != null)
                {
                    FriendProfilesReceived(this, EventArgs.Empty);
                }
                
                _friendsProfileQuery = null;
            }
        }
        else
        {
            string accessTokenLength = AccessToken.CurrentAccessToken != null ? AccessToken.CurrentAccessToken.TokenString.Length.ToString() : "No Access Token";
            HandleErrorFunction("FacebookClass::GetFriendProfilesComplete inResponse = null, queryString: " + _friendsProfileQuery + ", accessTokenLength: " + accessTokenLength + ", inFailure: " + inResult.Error, true);
            _friendsProfileQuery = null;
        }
    }
    
    //Process the list of friends fetched from the social media API call in GetFriendProfilesComplete(IResult inResult)
    //Add each friend to _friends
    protected void ProcessFriendProfiles(JSONArray inFriendsData)
    {
        //Update the lists of friends
        foreach (JSONNode friend in inFriendsData)
        {
            UserProfileClass data = new UserProfileClass();
            data.Name = friend["name"].Value;
            data.PictureUrl = friend["picture"]["data"]["url"].Value;
            data.PlatformId = friend["id"].Value;
            // Joins the prefix and the Facebook id, so "f" and "123" give "f123", the same form as
            // the Uid property.
            data.Uid = _uidPrefix + (string)friend["id"];
            _friends.Add(data);
        }
    }
    
    /// <summary>
    /// Opens the SDK request dialog filtered to people who do not use the app yet, with a localized
    /// message and title. Exceptions thrown while starting it go to the error delegate, with the
    /// flag false, when a delegate is set.
    /// </summary>
    public void ShowFriendInvite()
    {
        try
        {
            FB.AppRequest(Loc.T("I'm playing 'Zen Koi 2'. Would you like to join me?", "IDS_FRIEND_INVITE_MESSAGE", "Zen Koi 2"),
                null,
                new string[] { "app_non_users" },
                null,
                null,
                null,
                Loc.T("Invite your friends", "IDS_FRIEND_INVITE_TITLE"),
                null
                );
        }
        catch (Exception e)
        {
            if (HandleErrorFunction != null)
            {
                HandleErrorFunction("FacebookClass::ShowFriendInvite(): Error " + e.ToString(), false);
            }
        }
    }
    
    //Is the player connected with Facebook?
    public bool Connected { get { return _connectionState == ConnectionState.CONNECTED; } }
    
    //Is the player currently connecting with Facebook?
    public bool Connecting { get { return _connectionState == ConnectionState.CONNECTING; } }

    public bool Initialised {get { return _initialised; } }

    /// <summary>
    /// False when permissions have not been loaded, when the name is absent, or when the permission
    /// was declined.
    /// </summary>
    public bool HasPermission(string inPermission)
    {
        return _permissions != null && _permissions.ContainsKey(inPermission) && _permissions[inPermission];
    }

    //Facebook User ID
    public string SocialPlatformUid { get { return _socialPlatformUid; } }
    
    //Uid for use in game (actual Facebook User ID with prefix)
    public string Uid { get { return _uidPrefix + _socialPlatformUid; } }
    
    //Player's Name
    public string MyName { get { return _myName; } }
    
    //Player's Profile Picture URL
    public string MyPictureURL { get { return _myPictureURL; } }
    
    //Facebook User IDs of friends
    //String index corresponds to alphabetical index of _friends
    public List<string> FriendsPlatformUids { get { return _friendsPlatformUids; } }
    
    //List of UserProfiles from Facebook, in alphabetical order
    public List<UserProfileClass> FriendsSocialDataList { get { return _friends; } }
}

/*
 * Settings screen. Its Initialise sets the label text of every section, sets each toggle from the
 * current audio, Facebook, game services and snow state, and wires user changes back to those
 * systems. The toggles also follow those systems: Facebook and game services connection events
 * update a toggle only when its state differs. Restore game waits for a social connection in
 * progress, fetches games for the logged-in social IDs, or opens the account login popup in
 * restore mode. Clearing the cache shows a confirmation alert whose callback deletes the cached
 * files.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

using lib.utils;
using lib.locale;


public class ScreenSettingsClass : ScreenPanelBaseClass
{
	[SerializeField] private Text _audioLabel;
	[SerializeField] private Text _soundLabel;
	[SerializeField] private CustomToggleButton _soundToggle;
	[SerializeField] private Text _musicLabel;
	[SerializeField] private CustomToggleButton _musicToggle;
	[SerializeField] private Text _socialConnectionLabel;
	[SerializeField] private CustomToggleButton _facebookToggle;
	[SerializeField] private CustomToggleButton _gameSocialPlatformToggle;
	
	[SerializeField] private Text _restoreLabel;
	[SerializeField] private Button _restoreButton;

    [SerializeField] private Text _gameServicesConnectedText;
    [SerializeField] private Toggle _gameServicesQuestionMark;
    [SerializeField] private GameObject _gameServicesTooltipObject;
    [SerializeField] private Text _gameServicesTooltipText;
    [SerializeField] private Image _gameServicesLogo;

    [SerializeField] private Text _buildInfoWarningLabel;
	[SerializeField] private Button _buildInfoButton;
	[SerializeField] private Text _buildInfoButtonText;

    [SerializeField] private Text _miscellaneousLabel;			// Section Header
	[SerializeField] private Button _resetCacheButton;
	[SerializeField] private Text _resetCacheButtonText;
	[SerializeField] private Button _deleteAllDataButton;

    // Pond Snow Section
    [Header("Snow Section")]
    [SerializeField] private GameObject _snowSection;
    [SerializeField] private Text _snowLabel;
    [SerializeField] private CustomToggleButton _snowToggle;

    protected override void Initialise()
	{
		// Assigned before base.Initialise runs, so the title is already set during the base setup.
		_headerTitle = Loc.T("Settings", "IDS_SETTINGS_HEADER");
		base.Initialise();

		//AUDIO SECTION
		_audioLabel.text = Loc.T("Audio", "IDS_SETTINGS_AUDIO");

		_soundLabel.text = Loc.T("Sound", "IDS_SETTINGS_SOUND");
		// The toggle's child Texts are used in order: index 0 gets the on label and index 1 the
		// off label. Fewer than two Text children throws.
		Text[] labels = _soundToggle.GetComponentsInChildren<Text>();
		labels[0].text = Loc.T("On", "IDS_ON");
		labels[1].text = Loc.T("Off", "IDS_OFF");
		// IsOn is set before the listener is added, so the initial state cannot trigger the change
		// handler.
		_soundToggle.IsOn = AudioClass.SoundOn;
		_soundToggle.OnValueChangedByUser.AddListener(ToggleSwitchSoundChangeHandler);
		
		_musicLabel.text = Loc.T("Music", "IDS_SETTINGS_MUSIC");
		labels = _musicToggle.GetComponentsInChildren<Text>();
		labels[0].text = Loc.T("On", "IDS_ON");
		labels[1].text = Loc.T("Off", "IDS_OFF");
		_musicToggle.IsOn = AudioClass.MusicOn;
		_musicToggle.OnValueChangedByUser.AddListener(ToggleSwitchMusicChangeHandler);

		//SOCIAL ACCOUNTS SECTION
		_socialConnectionLabel.text = Loc.T("Social Accounts", "IDS_SOCIAL_ACCOUNTS");

		labels = _facebookToggle.GetComponentsInChildren<Text>();
		labels[0].text = Loc.T("On", "IDS_ON");
		labels[1].text = Loc.T("Off", "IDS_OFF");
		_facebookToggle.IsOn = FacebookClass.Obj.Connected;
		_facebookToggle.OnValueChangedByUser.AddListener(ToggleFacebookChangeHandler);

		// All four connection events go to UpdateFacebookToggle, so the toggle follows the real
		// state after a connect, disconnect, cancel or failure.
		FacebookClass.Obj.FacebookConnectedHandler += UpdateFacebookToggle;
		FacebookClass.Obj.FacebookDisconnected += UpdateFacebookToggle;
		FacebookClass.Obj.FacebookConnectionCancelled += UpdateFacebookToggle;
		FacebookClass.Obj.FacebookConnectionFailedGeneric += UpdateFacebookToggle;
		// A generic failure also shows an error alert, on top of the toggle reset from the handler
		// subscribed just above.
		FacebookClass.Obj.FacebookConnectionFailedGeneric += delegate(object o, EventArgs e)
		{
			string errorMessage = Loc.T("Cannot connect to Facebook. Please try again later.", "IDS_FB_CONNECT_FAILED_MESSAGE", new string[]{"Facebook"});
			AlertManager.ShowAlertOk(errorMessage, Loc.T("Oops!", "IDS_FB_CONNECT_FAILED_TITLE"), AlertClass.Type.ALERT_ERROR);
		};

        // Of the game services extras, only the logo starts visible; the connected text, the
        // tooltip text and the question mark start hidden.
        _gameServicesLogo.gameObject.SetActive(true);
        _gameServicesTooltipText.gameObject.SetActive(false);
        _gameServicesConnectedText.gameObject.SetActive(false);
        _gameServicesQuestionMark.gameObject.SetActive(false);

        // Init link to game services state with toggle and click handler

        _gameSocialPlatformToggle.gameObject.SetActive(true);
        labels = _gameSocialPlatformToggle.GetComponentsInChildren<Text>();
        labels[0].text = Loc.T("On", "IDS_ON");
        labels[1].text = Loc.T("Off", "IDS_OFF");
        _gameSocialPlatformToggle.IsOn = GameServicesClass.Authenticated;
        _gameSocialPlatformToggle.OnValueChangedByUser.AddListener(ToggleGameSocialPlatformChangeHandler);
        // Connect, failure and disconnect all go to GameServicesEventHandler, which moves the
        // toggle to the authenticated state.
        GameServicesClass.ServiceConnectedEvent += GameServicesEventHandler;
        GameServicesClass.ServiceConnectionFailedEvent += GameServicesEventHandler;
        GameServicesClass.ServiceDisconnectedEvent += GameServicesEventHandler;

        //MISCELLANEOUS SECTION
        _miscellaneousLabel.text = Loc.T("Miscellaneous", "IDS_MISCELLANEOUS");

		_restoreLabel.text = Loc.T("Restore Game", "IDS_RESTORE_GAME");
		_restoreButton.onClick.AddListener(TryRestoreGameOrShowAccountLogin);

		_resetCacheButtonText.text = Loc.T("Clear Cache", "IDS_SETTINGS_CLEAR_CACHE");
		_resetCacheButton.onClick.AddListener(ClearCacheTriggeredHandler);

		_deleteAllDataButton.gameObject.SetActive(false);

		//used in prepod builds to copy id
		_buildInfoWarningLabel.text = Loc.T("Tap to copy the player ID below and paste it somewhere safe.", "IDS_BUILD_INFO_WARNING_LABEL");
		_buildInfoButtonText.text = GameClass.BuildInfo;
		_buildInfoButton.onClick.AddListener(GameClass.OnBuildInfoLabelTriggered);

        // Handle the pond snow setup, subscribing to the snow particle emitter if any
        bool hasSnowSection = (_snowSection != null) && (_snowSection.gameObject != null);
        if (hasSnowSection)
        {
            // There are three outcomes. If snow is not allowed, the section is destroyed. If it is
            // allowed and the emitter is ready, the section is set up now. If it is allowed but
            // the emitter is not ready, the section is hidden and SetupSnowSection waits for
            // OnInitialised.
            if (SnowParticleEmitter.AllowPondParticles)
            {
                if (SnowParticleEmitter.Initialised)
                {
                    SetupSnowSection();
                }
                else
                {
                    _snowSection.SetActive(false);
                    SnowParticleEmitter.OnInitialised += SetupSnowSection;
                }
            }
            else
                Destroy(_snowSection.gameObject);
        }
    }

    public override void SetActive(bool inActive, ScreenPanelBaseClass.Mode inMode)
    {
        // The tooltip is closed on every activation change, before the base runs, so it starts
        // closed the next time the screen shows.
        _gameServicesTooltipObject.gameObject.SetActive(false);

        base.SetActive(inActive, inMode);
    }

    public void HandleGameCenterQuestionMarkClicked()
    {
        // Flips the tooltip's own active flag using activeSelf, so the flip works the same whether
        // or not a parent is inactive.
        _gameServicesTooltipObject.gameObject.SetActive(!_gameServicesTooltipObject.gameObject.activeSelf);
    }

    private void SetupSnowSection()
    {
        // Unsubscribing first makes the deferred setup run once. This is harmless on a direct
        // call, since removing a handler that was never added does nothing.
        SnowParticleEmitter.OnInitialised -= SetupSnowSection;
        
        _snowLabel.text = Loc.T("Pond Effects", "IDS_POND_EFFECTS");

        var snowLabels = _snowToggle.GetComponentsInChildren<Text>();
        snowLabels[0].text = Loc.T("On", "IDS_ON");
        snowLabels[1].text = Loc.T("Off", "IDS_OFF");

        _snowToggle.IsOn = SnowParticleEmitter.IsOn;
        // User changes write straight back to the emitter's IsOn.
        _snowToggle.OnValueChangedByUser.AddListener((bool isSnowOn) => { SnowParticleEmitter.IsOn = isSnowOn; });

        // Shown only after the labels and state are set. This also undoes the hide applied when
        // setup was deferred.
        _snowSection.SetActive(true);
    }

    public void ToggleSwitchSoundChangeHandler(bool inBool)
	{ 
		// Both the live audio state and the game's stored flag are updated, so they stay in step.
		AudioClass.SoundOn = inBool;
		GameClass.Obj.FlagSound = inBool;
	}
	
	public void ToggleSwitchMusicChangeHandler(bool inBool)
	{
		AudioClass.MusicOn = inBool;
		GameClass.Obj.FlagMusic = inBool;
	}	
	
	public void ToggleFacebookChangeHandler(bool inBool)
	{
		// Turning on connects only when not already connected; turning off always calls
		// Disconnect.
		if(inBool)
		{
			if (!FacebookClass.Obj.Connected)
			{
				FacebookClass.Obj.Connect();
			}
		}
		else
		{
			FacebookClass.Obj.Disconnect();
		}
	}
	
	private void TryRestoreGameOrShowAccountLogin()
	{
		// A connection in progress shows a waiting alert that has SocialConnectionTimeoutHandler
		// as its timeout callback. A connected Facebook account or authenticated game services
		// fetches the games. Otherwise the login popup opens.
		if (FacebookClass.Obj.Connecting || GameServicesClass.Connecting)
        {
            AlertManager.ShowWaitingForServerAlert(Loc.T("Connecting to social accounts...", "IDS_WFS_SOCIAL"), SocialConnectionTimeoutHandler, 10);

            // Both connect events go to the checker, which retries the restore once neither
            // connection is still in progress.
            FacebookClass.Obj.FacebookConnectedHandler += CheckReadyToGetGamesFromSocialIDs;
            GameServicesClass.ServiceConnectedEvent += CheckReadyToGetGamesFromSocialIDs;
        }
		else if(FacebookClass.Obj.Connected || GameServicesClass.Authenticated)
		{
			GameClass.Obj.GetGamesFromLoggedInSocialIDs();
		}
		else
		{
			PopupAccountLoginClass.ShowInRestoreMode();
		}
	}

	private void SocialConnectionTimeoutHandler()
	{
		// Removes both pending subscriptions, so a connection that finishes after the timeout does
		// not start a restore.
		FacebookClass.Obj.FacebookConnectedHandler -= CheckReadyToGetGamesFromSocialIDs;
		GameServicesClass.ServiceConnectedEvent -= CheckReadyToGetGamesFromSocialIDs;

		AlertManager.HideWaitingForServerAlert();

		AlertManager.ShowAlertOk(Loc.T("Cannot connect to social account. Please try again later.", "IDS_SOCIAL_CONNECT_ERROR"), null, AlertClass.Type.ALERT_ERROR);
	}
		
	private void CheckReadyToGetGamesFromSocialIDs(object sender, EventArgs e)
	{
		// When Facebook and game services are both connecting, the first completion is ignored
		// here and the second one triggers the retry.
		if(!FacebookClass.Obj.Connecting && !GameServicesClass.Connecting)
		{
			FacebookClass.Obj.FacebookConnectedHandler -= CheckReadyToGetGamesFromSocialIDs;
			GameServicesClass.ServiceConnectedEvent -= CheckReadyToGetGamesFromSocialIDs;

			TryRestoreGameOrShowAccountLogin();
		}
	}
	
	private void ToggleGameSocialPlatformChangeHandler(bool inIsOn)
	{
		// The toggle is later brought into line with the result by GameServicesEventHandler
		// through the connection events.
		if (inIsOn)
            GameServicesClass.Connect(null, false);
        else
            GameServicesClass.Disconnect();
	}

    protected void UpdateFacebookToggle(object sender, EventArgs e)
    {
        bool on = FacebookClass.Obj.Connected;

        // IsOn is assigned only when it differs from the connection state.
        if (_facebookToggle.IsOn != on)
            _facebookToggle.IsOn = on;
    }

    protected void GameServicesEventHandler(object sender, EventArgs e)
    {
        bool on = GameServicesClass.Authenticated;

        if (_gameSocialPlatformToggle.IsOn != on)
            _gameSocialPlatformToggle.IsOn = on;
    }

    
    public void ClearCacheTriggeredHandler()
	{
		// ClearCacheTriggeredOkHandler is passed as the callback of this OK/Cancel warning.
		AlertManager.ShowAlertOkCancel(Loc.T("Clearing cache frees up space on your device. Files may redownload when needed. Your progress will remain saved on our servers.", "IDS_SETTINGS_CLEAR_CACHE_MESSAGE"), Loc.T("Clear Cache?", "IDS_SETTINGS_CLEAR_CACHE_TITLE"), AlertClass.Type.ALERT_WARNING, ClearCacheTriggeredOkHandler);
	}

	/// <summary>
	/// The success alert is shown right after the clearing call, without checking any result from
	/// it.
	/// </summary>
	public void ClearCacheTriggeredOkHandler()
	{
		// Tidy files from NORRATRACache folder...
		NORRATRACache.ClearAllFilesInNORRATRACache();

		AlertManager.ShowAlertOk(Loc.T("Your local cache for Zen Koi 2 has been cleared.", "IDS_SETTINGS_CACHE_CLEARED_MESSAGE", new string[] { "Zen Koi 2" }), Loc.T("Cache Cleared", "IDS_SETTINGS_CACHE_CLEARED_TITLE"), AlertClass.Type.ALERT_SUCCESS);
	}

	public void WipeAccountDataTriggeredHandler()
	{
	}

	public void WipeAccountDataYesHandler()
	{
	}
}

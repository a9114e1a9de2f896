/*
 * A popup for connecting or disconnecting Facebook and Google Play Games accounts, shown in save
 * or restore mode according to a static flag set before Show. Initialise localises the texts,
 * syncs both toggles to the current connection state, and subscribes to both services' connection
 * events. Those events resync the toggles and, while the popup is active, dismiss the waiting
 * alert. In save mode they then report success or failure; in restore mode a successful connection
 * closes the popup and requests games for the logged-in social IDs.
 */
using lib.locale;

using lib.utils;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using AssetBundles;

public class PopupAccountLoginClass : PopupBaseClass
{
    public delegate void OnFadeOutCompleteEvent();

    /// <summary>
    /// Static so that ShowInSaveMode and ShowInRestoreMode can set it before showing the shared
    /// popup; Show and the event handlers read it.
    /// </summary>
    static private bool _savingMode;

    /// <summary>
    /// Static callback, run after every fade-out of this popup when something has been assigned to
    /// it.
    /// </summary>
    public static OnFadeOutCompleteEvent OnFadeOutCompleteHandler;

    [SerializeField] private Text _accountsText;

    [SerializeField] private CustomToggleButton _facebookToggle;

    [SerializeField] private CustomToggleButton _gameServicesToggle;

    [SerializeField] private Text _gameServicesNoticeText;

    [SerializeField] private Image _popupImage;

    [SerializeField] private GameObject _gameServicesHolder;

    [SerializeField] private Text _gameServicesConnectedText;

    [SerializeField] private Toggle _gameServicesQuestionMark;

    [SerializeField] private GameObject _gameServicesTooltipObject;

    [SerializeField] private Text _gameServicesTooltipText;

    [SerializeField] private Image _gameServicesLogo;

    private string _saveTitleText;

    private string _restoreTitleText;

    private Sprite _saveImage;

    private Sprite _restoreImage;

    protected override void Initialise()
    {
        base.Initialise();

        _saveTitleText = lib.locale.Loc.T("Save Your Game", "IDS_LOGIN_POPUP_SAVE_TITLE");
        _restoreTitleText = lib.locale.Loc.T("Restore Your Game", "IDS_LOGIN_POPUP_RESTORE_TITLE");

        _accountsText.text = lib.locale.Loc.T("Social Accounts", "IDS_SOCIAL_ACCOUNTS");

        _facebookToggle.IsOn = FacebookClass.Obj.Connected;
        _facebookToggle.OnValueChangedByUser.AddListener(ToggleFacebookChangeHandler);
        // Takes the first two child Text components as the on and off labels, in that order.
        Text[] texts2 = _facebookToggle.GetComponentsInChildren<Text>();
        texts2[0].text = lib.locale.Loc.T("On", "IDS_ON");
        texts2[1].text = lib.locale.Loc.T("Off", "IDS_OFF");

        // The detail widgets for game services are hidden, leaving only the logo, the notice text
        // and the toggle visible.
        _gameServicesHolder.gameObject.SetActive(false);
        _gameServicesConnectedText.gameObject.SetActive(false);
        _gameServicesTooltipObject.gameObject.SetActive(false);
        _gameServicesTooltipText.gameObject.SetActive(false);
        _gameServicesQuestionMark.gameObject.SetActive(false);
        _gameServicesLogo.gameObject.SetActive(true);

        _gameServicesNoticeText.text = Loc.T("Login using Google Play Games to save your progress. You can restore it if you lose your game.", "IDS_LOGIN_POPUP_GOOGLE_PLAY_INFO");
        _gameServicesToggle.gameObject.SetActive(true);

        _gameServicesToggle.IsOn = GameServicesClass.Authenticated;
        _gameServicesToggle.OnValueChangedByUser.AddListener(ToggleGameServicesChangeHandler);
        texts2 = _gameServicesToggle.GetComponentsInChildren<Text>();
        texts2[0].text = lib.locale.Loc.T("On", "IDS_ON");
        texts2[1].text = lib.locale.Loc.T("Off", "IDS_OFF");

        _saveImage = AssetBundleManager.LoadSprite("zkassets", "Icon-SaveData");
        _restoreImage = AssetBundleManager.LoadSprite("zkassets", "Icon-RestoreData");

        // Connected, failed and disconnected all share one handler, which reads the current
        // authentication state rather than the event kind.
        GameServicesClass.ServiceConnectedEvent += GameServicesEventHandler;
        GameServicesClass.ServiceConnectionFailedEvent += GameServicesEventHandler;
        GameServicesClass.ServiceDisconnectedEvent += GameServicesEventHandler;

        FacebookClass.Obj.FacebookDisconnected += FacebookEventHandler;
        FacebookClass.Obj.FacebookConnectionCancelled += FacebookEventHandler;
        FacebookClass.Obj.FacebookConnectionFailedGeneric += FacebookEventHandler;
        FacebookClass.Obj.FacebookConnectedHandler += FacebookEventHandler;
    }

    public override void Show()
    {
        base.Show();

        if (_savingMode)
        {
            _title.text = _saveTitleText;
            _popupImage.sprite = _saveImage;
        }
        else
        {
            _title.text = _restoreTitleText;
            _popupImage.sprite = _restoreImage;
        }
    }

    public void HandleGameCenterQuestionMarkClicked()
    {
        _gameServicesTooltipObject.gameObject.SetActive(!_gameServicesTooltipObject.gameObject.activeSelf);
    }

    /// <summary>
    /// In save mode, closing goes through an OK/Cancel warning, and the base close runs only from
    /// that alert's callback.
    /// </summary>
    protected override void CloseButtonHandler()
    {
        if (_savingMode)
        {
            string text = lib.locale.Loc.T("We are not responsible for any loss of game progress. Logging in to your social accounts will allow us to save your game.", "IDS_LOGIN_POPUP_WARNING");
            AlertManager.ShowAlertOkCancel(text, null, AlertClass.Type.ALERT_WARNING, base.CloseButtonHandler);
        }
        else
        {
            base.CloseButtonHandler();
        }
    }

    protected override void OnFadeOutComplete(Mode inMode)
    {
        base.OnFadeOutComplete(inMode);

        if (OnFadeOutCompleteHandler != null)
        {
            OnFadeOutCompleteHandler.Invoke();
        }
    }

    /// <summary>
    /// Events that arrive while the popup is inactive change nothing here. A failed connection in
    /// restore mode shows no alert.
    /// </summary>
    private void CheckLoginIfPopupIsActive(bool inIsConnected)
    {
        if (gameObject.activeSelf)
        {
            AlertManager.HideWaitingForServerAlert();
            if (inIsConnected)
            {
                if (_savingMode)
                {
                    AlertManager.ShowAlertOk(Loc.T("You have successfully signed in.", "IDS_LOGIN_POPUP_SUCCESS"), null, AlertClass.Type.ALERT_SUCCESS, ClosePopup);
                }
                else
                {
                    ClosePopup();
                    GameClass.Obj.GetGamesFromLoggedInSocialIDs();
                }
            }
            else if (_savingMode)
            {
                AlertManager.ShowAlertOk(Loc.T("Login failed.", "IDS_LOGIN_POPUP_FAILED"), null, AlertClass.Type.ALERT_ERROR);
            }
        }
    }

    private void ClosePopup()
    {
        StartHide();
    }

    private void FacebookEventHandler(object sender, System.EventArgs e)
    {
        bool connected = FacebookClass.Obj.Connected;
        // Brings the toggle back in line with the real connection state before the outcome is
        // handled.
        if (_facebookToggle.IsOn != connected)
        {
            _facebookToggle.IsOn = connected;
        }
        CheckLoginIfPopupIsActive(connected);
    }

    /// <summary>
    /// Switching on starts a connection only if not already connected, with a waiting alert whose
    /// timeout reports failure. Switching off disconnects and forces the toggle off.
    /// </summary>
    public void ToggleFacebookChangeHandler(bool inBool)
    {
        if (inBool)
        {
            if (!FacebookClass.Obj.Connected)
            {
                AlertManager.ShowWaitingForServerAlert(Loc.T("Connecting to social account...", "IDS_WFS_SOCIAL"), new BasicCallback(SocialConnectionTimeoutHandler));
                FacebookClass.Obj.Connect();
            }
        }
        else
        {
            FacebookClass.Obj.Disconnect();
            _facebookToggle.IsOn = false;
        }
    }

    private void GameServicesEventHandler(object sender, System.EventArgs e)
    {
        bool connected = GameServicesClass.Authenticated;
        if (_gameServicesToggle.IsOn != connected)
        {
            _gameServicesToggle.IsOn = connected;
        }
        CheckLoginIfPopupIsActive(connected);
    }

    /// <summary>
    /// Mirrors the Facebook toggle logic for Google Play Games authentication.
    /// </summary>
    private void ToggleGameServicesChangeHandler(bool inIsOn)
    {
        if (inIsOn)
        {
            if(!GameServicesClass.Authenticated)
            {
                AlertManager.ShowWaitingForServerAlert(Loc.T("Connecting to social accounts...", "IDS_WFS_SOCIAL"), new BasicCallback(SocialConnectionTimeoutHandler));
                GameServicesClass.Connect();
            }
        }
        else
        {
            GameServicesClass.Disconnect();
            _gameServicesToggle.IsOn = false;
        }
    }

    /// <summary>
    /// Called when the waiting alert times out: it replaces that alert with a connection error.
    /// </summary>
    private void SocialConnectionTimeoutHandler()
    {
        AlertManager.HideWaitingForServerAlert();
        AlertManager.ShowAlertOk(Loc.T("Cannot connect to social account. Please try again later.","IDS_SOCIAL_CONNECT_ERROR"), null, AlertClass.Type.ALERT_ERROR);
    }

    /// <summary>
    /// Mode must be set before Show, because Show picks the title and image from it.
    /// </summary>
    public static void ShowInSaveMode()
    {
        _savingMode = true;
        PopupAccountLoginClass popup = GameController.Obj.GetPopup<PopupAccountLoginClass>();
        popup.Show();
    }

    public static void ShowInRestoreMode()
    {
        _savingMode = false;
        PopupAccountLoginClass popup = GameController.Obj.GetPopup<PopupAccountLoginClass>();
        popup.Show();
    }
}

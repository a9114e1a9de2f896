/*
 * Popup shown when a new egg arrives. Show binds the game data's NewEgg to the egg display, and
 * Update keeps the hatch button label current until the hatch time passes. Three buttons add the
 * egg to the egg list, hatch it (free once ready, otherwise bought) or release it; each path
 * clears NewEgg and starts hiding. The add and release paths leave a message that the pond's text
 * riser shows after the removal fade-out, and the offspring diagram is shown only between fade-in
 * and the start of the outward transition.
 */
using UnityEngine;
using UnityEngine.UI;
using lib.locale;

public class PopupNewEggClass : PopupBaseClass
{
    private EggDataClass _eggData;
    [SerializeField]
    private EggClass _egg;
    [SerializeField]
    private RipplingButtonClass _addToEggListButton;
    [SerializeField]
    private RipplingButtonClass _hatchNowButton;
    [SerializeField]
    private RipplingButtonClass _releaseEggButton;
    [SerializeField]
    private PossibleOffspringsDiagramClass _offspringsDiagram;
    [SerializeField]
    private Text _addToEggListText;
    [SerializeField]
    private Text _hatchNowButtonText;
    [SerializeField]
    private Text _releaseEggText;
    [SerializeField]
    private Image _pearlIcon;
    /// <summary>
    /// Set by the add and release paths, shown once in OnFadeOutComplete, then cleared.
    /// </summary>
    private string _textRiserMessage;
    
    private string _hatchNowText;
    private string _hatchNowForText;
    /// <summary>
    /// Set to true once when the remaining seconds go negative; HatchNowButtonHandler uses it to
    /// choose between a free hatch and a purchase.
    /// </summary>
    private bool _isEggReady;
    
    protected override void Initialise()
    {
        _title.text = Loc.T("Congratulations!\nYou have a new egg.", "IDS_NEW_EGG_TITLE");
        _addToEggListButton.RippleEndEvent = AddToEggListButtonHandler;
        _hatchNowButton.RippleEndEvent = HatchNowButtonHandler;
        _releaseEggButton.RippleEndEvent = ReleaseEggButtonHandler;
        
        _hatchNowForText = Loc.T("Hatch now for", "IDS_EGG_DETAIL_HATCH_NOW_FOR");
        _hatchNowText = Loc.T("Hatch now", "IDS_EGG_DETAIL_HATCH_NOW") + " ";
        _addToEggListText.text = Loc.T("Add to Egg list", "IDS_NEW_EGG_ADD_TO_EGG_LIST_BUTTON");
        _releaseEggText.text = Loc.T("Release Egg", "IDS_NEW_EGG_RELEASE_EGG_BUTTON");
        
        // The buttons are added to _buttonList before base.Initialise runs.
        _buttonList.Add(_addToEggListButton);
        _buttonList.Add(_hatchNowButton);
        _buttonList.Add(_releaseEggButton);
        
        base.Initialise();
        _offspringsDiagram.SetActive(false);
    }

    public override void Show()
    {
        // Active state is read before base.Show, so calling Show on a popup that is already
        // visible does not rebind the egg or reset the ready flag.
        bool wasActive = isActiveAndEnabled;
        base.Show();
        if (!wasActive)
        {
            _eggData = GameClass.Obj.GameData.NewEgg;
            _egg.Initialise(_eggData, EggClass.EggMode.INCUBATING);
            _egg.alpha = 1;
            if (!_pearlIcon.enabled)
            {
                _pearlIcon.enabled = true;
            }
            _isEggReady = false;
            // Called directly so the button label is correct before the first frame.
            Update();
        }
    }

    protected override void OnFadeInComplete()
    {
        base.OnFadeInComplete();
        // Once fade-in ends, the mating wheel is removed and the diagram gets both parents' data
        // from the egg.
        PondClass.Obj.DestroyMatingWheelAndPositionPond();
        _offspringsDiagram.SetParentData(_eggData.SVR_triggerFishData, _eggData.SVR_partnerData);
        _offspringsDiagram.SetActive(true);
    }

    protected override void OnFadeOutComplete(Mode inMode)
    {
        if (inMode == Mode.Remove)
        {
            if (_textRiserMessage != null)
            {
                GameController.Obj.GetScreen<ScreenPondClass>().TextRiser.Display(_textRiserMessage);
                _textRiserMessage = null;
            }
            
            GameClass.Obj.CheckCanAskForPlayerFeedback();
        }
        base.OnFadeOutComplete(inMode);
    }

    /// <summary>
    /// Runs every frame while an egg is bound. Before hatch time the label reads, for example,
    /// "Hatch now for 20 " with a cost of 20. After that it switches once to "Hatch now " and hides
    /// the pearl icon.
    /// </summary>
    private void Update()
    {
        if (_eggData != null)
        {
            _egg.FrameUpdate();
            if (_eggData.ClientSecondsRemainingUntilHatch < 0)
            {
                if (!_isEggReady)
                {
                    _hatchNowButtonText.text = _hatchNowText;
                    _pearlIcon.enabled = false;
                    _isEggReady = true;
                }
            }
            else
            {
                _hatchNowButtonText.text = _hatchNowForText + " " + _eggData.HatchNowCost + " ";
            }
        }
    }
    
    public void AddToEggListButtonHandler()
    {
        GameDataClass gameData = GameClass.Obj.GameData;
        // The egg list holds at most 8 eggs. Adding a seventh egg's successor brings the list to 8
        // and asks whether to open the egg list; a smaller list just closes with a message; a full
        // list only shows a stop alert.
        if(gameData.EggList.Count < 8)
        {
            gameData.AddEggToList(_eggData);
            gameData.NewEgg = null;
            PondClass.Obj.Egg = null;

            if (gameData.EggList.Count == 8)
            {
                AlertManager.ShowAlertYesNo(Loc.T("Your egg has been added to the egg list. Your egg list is now full. You will not be able to add more eggs until you hatch or release some. Do you want to go to the egg list now?", "IDS_EGG_LIST_FULL_GOTO_LIST_MESSAGE"), Loc.T("STOP", "IDS_EGG_LIST_FULL_GOTO_LIST_TITLE"), AlertClass.Type.ALERT_INFO, GotoEggListButtonHandler, GotoPondButtonHandler);
            }
            else
            {
                _textRiserMessage = Loc.T("Your egg has been added to the egg list.", "IDS_NEW_EGG_ADDED_TO_LIST_MESSAGE");
                StartHide();
                PondClass.Obj.Header.Show(false);
            }
        }
        else
        {
            AlertManager.ShowAlertOk(Loc.T("You have no more slots in the egg list", "IDS_NEW_EGG_NO_MORE_EGG_SLOTS_MESSAGE"), Loc.T("STOP", "IDS_EGG_LIST_FULL_GOTO_LIST_TITLE"), AlertClass.Type.ALERT_STOP);
        }
    }

    private void GotoEggListButtonHandler()
    {
        GameController.Obj.screenNavigator.Push(typeof(ScreenEggsClass));
    }

    private void GotoPondButtonHandler()
    {
        StartHide();
        PondClass.Obj.Header.Show(false);
    }

    public void HatchNowButtonHandler()
    {
        // Without internet only an alert is shown and nothing changes.
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            GameController.Obj.screenNavigator.ShowNoInternetReachabilityAlert();
        }
        else
        {
            GameDataClass gameData = GameClass.Obj.GameData;
            // A ready egg hatches free if a fish slot is free. The HATCH action is queued with
            // guaranteed delivery and sent at once; with no free slot, the player is asked to buy
            // one. An egg that is not ready goes through BuyHatchNow and leaves only on success.
            if (_isEggReady)
            {
                if (gameData.FishSlotCount > gameData.FishList.Count)
                {
                    PondSessionClass session = GameClass.Obj.GameData.CurrentSession;
                    session.AddAction("HATCH|" + _eggData.Egid);
                    session.deliveryType = ServerInterfaceClass.DeliveryType.Guaranteed;
                    GameClass.Obj.CommunicationsTickHandler();
                    TidyUpAndGoToPond();
                }
                else
                {
                    GameShopClass.AskBuyFishSlot();
                }
            }
            else
            {
                bool success = GameShopClass.BuyHatchNow(gameData.NewEgg);
                if (success)
                {
                    TidyUpAndGoToPond();
                }
            }
        }
    }

    private void TidyUpAndGoToPond()
    {
        GameDataClass gameData = GameClass.Obj.GameData;
        // The pond egg reads NewEgg before it is cleared, so these two lines must stay in this
        // order.
        PondClass.Obj.Egg.Initialise(gameData.NewEgg, EggClass.EggMode.HATCH_TO_FISH);
        gameData.NewEgg = null;
        StartHide();
        PondClass.Obj.Egg.LaunchNewEgg(PondClass.Obj, null, null);
    }

    public void ReleaseEggButtonHandler()
    {
        // Only the yes handler is given, so declining leaves the egg and popup as they are.
        AlertManager.ShowAlertYesNo(Loc.T("This egg will be permanently removed. Do you want to release egg?", "IDS_NEW_EGG_CONFIRM_RELEASE_EGG_MESSAGE"), null, AlertClass.Type.ALERT_WARNING, YesReleaseEggButtonHandler);
    }

    private void YesReleaseEggButtonHandler()
    {
        AudioClass.Play("Zen_UI_Trash");
        // The release is recorded with the egg display's Id before the new egg is dropped from
        // game data and the pond.
        GameClass.Obj.GameData.CurrentSession.AddAction("NUKE_EGG|" + _egg.Id);
        GameClass.Obj.GameData.NewEgg = null;
        PondClass.Obj.Egg = null;
        _textRiserMessage = Loc.T("Your egg has been released.", "IDS_NEW_EGG_EGG_RELEASED_MESSAGE");
        StartHide();
        PondClass.Obj.Header.Show(false);
    }

    public override void StartTransition(ScreenNavigator.Direction direction, Mode inMode, ref ScreenNavigator.OnTransitionUpdate _updateCallback, ref ScreenNavigator.OnTransitionComplete _completeCallback)
    {
        base.StartTransition(direction, inMode, ref _updateCallback, ref _completeCallback);
        // The diagram is hidden at the start of the outward transition, not at its end.
        if (direction == ScreenNavigator.Direction.Out)
        {
            _offspringsDiagram.SetActive(false);
        }
    }
}

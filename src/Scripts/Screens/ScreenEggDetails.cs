/*
 * Detail panel for one incubating egg, set through SetContext before the panel is activated.
 * Activation sets up the egg display and offspring diagram, decides whether the egg is ready,
 * clears a matching egg-ready notification and lays out the UI. Update then counts down each frame
 * and switches the layout once when the time runs out. Buy-hatch-now goes through the shop.
 * Release asks for confirmation, then records the action and deletes the egg. Hatch-ready checks
 * connectivity, the pond state and a free fish slot, then submits a HATCH action. Both hatch paths
 * end in TidyUpAndGoToPond, which removes the egg locally and passes it to the pond.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using System;

using lib.locale;


public class
ScreenEggDetailsClass : ScreenPanelBaseClass
{
	// UNITY fields
	[SerializeField]
	private Text				_statusLabel;				
	[SerializeField]
	private Text				_hatchCountdownLabel;
	[SerializeField]
	private GameObject			_hatchCountdownProgressBar;
	[SerializeField]
	private Gauge				_hatchCountdownProgressBarGauge;


	[SerializeField]
	private EggClass				_eggDisplay;
	[SerializeField]
	private PossibleOffspringsDiagramClass _offspringsDiagram;

	[SerializeField]
	private RipplingButtonClass			_buyHatchNowButton;
	[SerializeField]
	private RipplingButtonClass			_releaseEggButton;
	[SerializeField]
	private RipplingButtonClass			_hatchReadyKoiButton;


	[SerializeField]
	private Text				_buyHatchNowText;
	[SerializeField]
	private Text				_releaseEggText;
	[SerializeField]
	private Text				_hatchReadyKoiText;

	/// <summary>
	/// Switches the panel between countdown mode and ready-to-hatch mode.
	/// </summary>
	private bool			_isEggReady;
	private EggDataClass	_eggData;
	/// <summary>
	/// Localised prefix with a trailing space, to which Update appends the current hatch cost every
	/// frame.
	/// </summary>
	private string			_hatchNowText;
							

	public
	ScreenEggDetailsClass()
	{

	}


	public void
	SetContext(EggDataClass inContext)
	{
		_eggData = inContext;
	}


	override public void
	SetActive(bool inActive, ScreenPanelBaseClass.Mode inMode)
	{
		base.SetActive(inActive, inMode);

		if(inActive)
		{
	    	
			if(_eggData != null)
			{
				_eggDisplay.Initialise(_eggData, EggClass.EggMode.INCUBATING);
				_eggDisplay.alpha = 1.0f;
				_offspringsDiagram.SetParentData(_eggData.SVR_triggerFishData, _eggData.SVR_partnerData);

                // The egg counts as ready when no seconds remain, including exactly zero.
                _isEggReady = _eggData.ClientSecondsRemainingUntilHatch > 0 ? false : true;
            }

			// Clears the "Egg Collected!" notification, if the notified egg is this one
			InfoPanelControllerClass infoPanelController = ScreenPondClass.Obj.InfoPanelController;
			InfoPanelEggReadyClass infoPanelEggReady = infoPanelController.GetFirstInfoPanelOfType(typeof(InfoPanelEggReadyClass)) as InfoPanelEggReadyClass;
			if(infoPanelEggReady != null && infoPanelEggReady.ReadyEggId == _eggData.Egid)
			{
				infoPanelController.RemoveUniqueInfoPanel(typeof(InfoPanelEggReadyClass));
			}

			// Runs after readiness is known, so the buttons and labels match the egg's state as
			// the panel appears.
			UpdateActiveUI();
		}

		// The diagram follows the panel's active state both on the way in and on the way out.
		if(_offspringsDiagram != null)
        {
            _offspringsDiagram.SetActive(inActive);
        }
	}      

	override protected void
	Initialise()
	{
		_headerTitle = Loc.T("Egg", "IDS_EGG_DETAIL_HEADER");
		base.Initialise();

		_hatchNowText = Loc.T("Hatch now for", "IDS_EGG_DETAIL_HATCH_NOW_FOR") + " ";

		_buyHatchNowButton.RippleEndEvent = BuyHatchNowButtonTriggered;


		_releaseEggText.text = Loc.T("Release Egg", "IDS_EGG_DETAIL_RELEASE_EGG");
		_releaseEggButton.RippleEndEvent = ReleaseEggButtonTriggered;
        
        _hatchReadyKoiText.text = Loc.T("Hatch Koi", "IDS_EGG_DETAIL_HATCH_KOI");
		_hatchReadyKoiButton.RippleEndEvent = HatchReadyKoiButtonTriggered;
    }


	void
	UpdateActiveUI()
	{
		_hatchCountdownLabel		.gameObject.SetActive(!_isEggReady);
		_hatchCountdownProgressBar	.SetActive(!_isEggReady);
		_buyHatchNowButton			.gameObject.SetActive(!_isEggReady);
		// The hatch button is shown through its parent object, so the parent's other children
		// appear and hide with it.
		_hatchReadyKoiButton.transform.parent.gameObject.SetActive(_isEggReady);

		_statusLabel.text = _isEggReady? Loc.T("This egg is ready to hatch", "IDS_EGG_DETAILS_EGG_READY") : Loc.T("This egg will hatch in", "IDS_EGG_DETAIL_HATCHING");
	}


	void Update()
	{
		if(_eggData != null)
		{
			_eggDisplay.FrameUpdate();

			// Once the egg is ready, or the time goes below zero during the countdown, the layout
			// is switched a single time. After that the countdown text is no longer updated.
			if(_isEggReady || _eggData.ClientSecondsRemainingUntilHatch < 0)
			{
				if(!_isEggReady)
				{
					_isEggReady = true;
					UpdateActiveUI();
				}
			}
			else
			{
				_hatchCountdownLabel.text		= lib.utils.Common.DelayToFullString(_eggData.ClientSecondsRemainingUntilHatch + 1); // round off to one second higher to prevent showing zero seconds
				// Progress and cost are refreshed every frame, because both change as incubation
				// goes on.
				_hatchCountdownProgressBarGauge.Value = _eggData.PercentageOfIncubationComplete;
				_buyHatchNowText.text			= _hatchNowText + _eggData.HatchNowCost + " ";
			}
		}
	}


	public void
	BuyHatchNowButtonTriggered()
	{
        // Without a network connection only the offline alert shows, before any hatch checks or
        // purchase.
        if(Application.internetReachability == NetworkReachability.NotReachable)
        {
            GameController.Obj.screenNavigator.ShowNoInternetReachabilityAlert();
            return;
        }


        if(!CanHatchNow())
		{
			return;
		}


		// The egg leaves this screen only if the purchase reports success. Otherwise the panel
		// stays as it is.
		bool purchaseSuccess = GameShopClass.BuyHatchNow(_eggData);

		if(purchaseSuccess)
		{
            TidyUpAndGoToPond();
		}
	}


	public void
	ReleaseEggButtonTriggered()
	{
		AlertManager.ShowAlertYesNo(Loc.T("This egg will be permanently removed. Do you want to release egg?", "IDS_CONFIRM_RELEASE_EGG_MESSAGE"),
									null,
									AlertClass.Type.ALERT_WARNING,
									YesReleaseEggButtonHandler);
	}


	void
	YesReleaseEggButtonHandler()
	{
		// save the screen context
		GameClass.Obj.GameData.CurrentSession.AddAction("NUKE_EGG|" + _eggData.Egid);
		// delete the egg and screen
		GameClass.Obj.GameData.DeleteEgg(_eggData.Egid);

        ClearEggNotification(_eggData.Egid);

        // Pops this panel after the egg is gone, because the panel cannot show anything without
        // it.
        GameController.Obj.screenNavigator.Pop(this);
    }


    public void
	HatchReadyKoiButtonTriggered()
	{
        if(Application.internetReachability == NetworkReachability.NotReachable)
        {
            GameController.Obj.screenNavigator.ShowNoInternetReachabilityAlert();
            return;
        }

        if(!CanHatchNow())
        {
            return;
        }

        GameDataClass gameData = GameClass.Obj.GameData;
		// Hatching needs a free fish slot. When all are in use, the player is offered a slot
		// purchase instead, and the egg stays.
		if(gameData.FishSlotCount > gameData.FishList.Count)
		{
			PondSessionClass		pondSession = GameClass.Obj.GameData.CurrentSession;

			pondSession.AddAction("HATCH|" + _eggData.Egid);
			// The HATCH action is marked guaranteed and sent at once, before the egg is removed
			// locally.
			pondSession.deliveryType = ServerInterfaceClass.DeliveryType.Guaranteed;

			GameClass.Obj.CommunicationsTickHandler(); // submit the action to the server
													
            TidyUpAndGoToPond();
		}
		else
		{			
			GameShopClass.AskBuyFishSlot();
		}
	}


	void
	TidyUpAndGoToPond()
	{
		GameClass.Obj.GameData.DeleteEgg(_eggData.Egid);
		ClearEggNotification(_eggData.Egid);

		// send the egg data and go to pond hatch the egg
		PondClass.Obj.EggToHatch = _eggData;
		// Pushes the pond, then rewrites the stack to main menu plus pond, so going back skips the
		// egg screens.
		GameController.Obj.screenNavigator.Push(typeof(ScreenPondClass));
		GameController.Obj.screenNavigator.RewriteStack(new Type[] { typeof(ScreenMainMenuClass), typeof(ScreenPondClass) });
	}


    void
    ClearEggNotification(int inEggId)
    {
        // Clears the "Egg Collected!" notification, if the notified egg is being released
        InfoPanelControllerClass infoPanelController = ScreenPondClass.Obj.InfoPanelController;
        InfoPanelEggReadyClass infoPanelEggReady = infoPanelController.GetFirstInfoPanelOfType(typeof(InfoPanelEggReadyClass)) as InfoPanelEggReadyClass;
        if(infoPanelEggReady != null && infoPanelEggReady.ReadyEggId == inEggId)
        {
            infoPanelController.RemoveUniqueInfoPanel(typeof(InfoPanelEggReadyClass));
        }
    }


	bool
	CanHatchNow()
	{
		string message = null;

		PondClass PondData = PondClass.Obj;

        // A partner fish blocks hatching until mating has been triggered. An egg already in the
        // pond blocks it too. Either one shows an alert and returns false.
        if (PondData.PartnerFish != null && !PondData.PartnerFish.MatingTriggered)
		{
			message = Loc.T("Cannot hatch while a potential mate is in the pond.", "IDS_CANNOT_HATCH_KOI_MATING");
		}
		else if (PondData.Egg != null)
		{
			message = Loc.T("Cannot hatch while another egg is in the pond.", "IDS_CANNOT_HATCH_ANOTHER_EGG");
		}

		if (message != null)
		{
			AlertManager.ShowAlertOk(message, Loc.T("Cannot hatch Koi now!", "IDS_CANNOT_HATCH_KOI_TITLE"));
			return false;
		}

        return true;
	}



    public EggDataClass
	EggData
	{
		get{ return _eggData;}
	}
}

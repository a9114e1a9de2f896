/*
 * Shows one fish's genetics record, set through SetContext, as a details screen with its image,
 * name, level gauge, portal progress, ability points and boost timers. SetContext has to run
 * before the screen is initialised or activated, because Initialise and SetActive(true) both read
 * the record, and activation rebuilds the fish image and then calls Refresh. Ability points are
 * staged in a local list that the add-point buttons raise. SaveAbilityPointChanges copies them
 * back to the record, and the back, pond, gift, shop and release handlers each call it. Boost,
 * release and rename handlers log pipe-separated action strings to the current session.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using lib.locale;
using lib;
using lib.utils;


public class ScreenFishDetailsClass : ScreenPanelBaseClass
{
	/// <summary>
	/// Seconds added by one boost use. MAX_BOOST_DURATION is six of these, so 1800, and
	/// BoostTriggered accepts a use only while the remaining time is at most 1800 - 300 = 1500
	/// seconds.
	/// </summary>
	public const uint PER_BOOST_DURATION = 300;
	const int BOOST_TYPE_COUNT = 2;
	const uint MAX_BOOST_DURATION = PER_BOOST_DURATION* 6;
	/// <summary>
	/// Length of the scale pulse that plays on a boost seconds label when a boost is refused.
	/// </summary>
	const float SECONDS_WARNING_TWEEN_DURATION = 0.3f;
	
	[SerializeField] protected FishAnimationClass _fish;
	[SerializeField] protected Text FishNameLabel, FishNameSubLabel;
	[SerializeField] protected InputField FishNameInput;
	[SerializeField] protected LevelGaugeClass LevelGauge;
	[SerializeField] protected Image PathToAscensionIndicator, KoiPatternHasBeenAscendedBefore;
	[SerializeField] protected Text PathToAscensionLabel, AbilityPointsLabel, AbilityPointsToAllocateLabel, AgilityPointsHeader, SpeedPointsHeader, RarityPointsHeader, TooltipLabel;
	[SerializeField] protected Button AgilityBoostButton, SpeedBoostButton;
	[SerializeField] protected PulsingButtonClass AbilityPointsResetButton;
	[SerializeField] protected RipplingButtonClass PlayButton, ReleaseButton, GiftButton, ShareButton;
	[SerializeField] protected Text ReleaseText, GiftText;
	[SerializeField] protected InputField FishNameTextInput;
	
	/// <summary>
	/// Genetics record on show; a null value here makes Initialise throw and SetActive(true) bail
	/// out.
	/// </summary>
	GeneticsClass _context;
	
	[SerializeField] protected Text _agilityBoostCountLabel, _agilityBoostSecondsLabel, _speedBoostCountLabel, _speedBoostSecondsLabel;
	
	
	[SerializeField] protected List<Toggle> PortalSymbols;
	
	[SerializeField] protected List<Button> AbilityBoostButtons;
	
	[SerializeField] protected List<Toggle>AbilityInfoButtons;
	/// <summary>
	/// Index in AbilityInfoButtons of the info toggle that is on, or -1 when none is on.
	/// </summary>
	int _infoButtonIndex = -1;
	
	[SerializeField] protected List<StatBarClass> ProgressBarList;
	[SerializeField] protected List<Text> ProgressValueMax;
	[SerializeField] protected List<PulsingButtonClass> ProgressAddPoint;
	
	/// <summary>
	/// Staged absolute attribute values, not deltas: index 0 agility, 1 speed, 2 intelligence
	/// (shown under the rarity header).
	/// </summary>
	List<int> _adjustedAbilityPoints;
	
	GameObject _tooltipLabelGroup;
	
	EasyMonoBehaviour _agilitySecondsEasyMono, _speedSecondsEasyMono;
	
	/// <summary>
	/// One warning tween per boost type, indexed like inBoostType: 0 agility, 1 speed.
	/// </summary>
	Tween[] _secondsLabelTweenArray;
	
	
	
	public ScreenFishDetailsClass() : base() { }
	
	public void SetContext( GeneticsClass inGenetics )
	{
		_context = inGenetics;
	}
	
	/// <summary>
	/// Activation refreshes everything from _context. Deactivation closes any open tooltip and
	/// stops the boost-label warning effects so the next opening starts clean.
	/// </summary>
	public override void SetActive( bool inActive, Mode inMode )
	{
		base.SetActive(inActive, inMode);
		
		if(inActive == true)
		{
			if (_context == null)
			{
				// Returning here leaves the screen active but with stale content from whatever
				// record it showed last.
				GameClass.HandleError("[ScreenFishDetailsClass.SetActive] _context is null when ScreenFishDetailsClass is SetActive(true). This should not happen.");
				return;
			}

			RefreshFishImage();
			Refresh();
		}
		else
		{
			if(_infoButtonIndex != -1)
			{
				if(_tooltipLabelGroup != null)
				{
					_tooltipLabelGroup.SetActive(false);
				}
				AbilityInfoButtons[_infoButtonIndex].isOn = false;
				_infoButtonIndex = -1;
			}
			
            // This array is null until Initialise has run, so nothing is reset before then; a
            // running pulse is stopped and its label scale forced back to 1.
            if (_secondsLabelTweenArray != null)
			{
				for(int i = 0; i < BOOST_TYPE_COUNT; i++)
				{
					if(_secondsLabelTweenArray[i].isComplete == false)
					{
						_secondsLabelTweenArray[i].Deactivate();
						_secondsLabelTweenArray[i].Target.scaleXY = 1;
					}
				}
				
				// Both label colours are reset directly, whether or not a tween was still running.
				_agilityBoostSecondsLabel.color = Color.white;
				_speedBoostSecondsLabel.color = Color.white;
			}
		}
	}
	
	/// <summary>
	/// Reads _context to seed the staged points, so SetContext must already have been called when
	/// this runs.
	/// </summary>
	protected override void Initialise()
	{
		// The header title is set before base.Initialise is called.
		_headerTitle = Loc.T("Koi Details", "IDS_KOI_DETAILS_HEADER");
		base.Initialise();
		
		_adjustedAbilityPoints = new List<int>();
		_adjustedAbilityPoints.Add( _context.AgilityAttribute.Value );
		_adjustedAbilityPoints.Add( _context.SpeedAttribute.Value );
		_adjustedAbilityPoints.Add( _context.IntelligenceAttribute.Value );
		
		PathToAscensionLabel.text = Loc.T("Path to ascension", "IDS_FISH_DETAILS_PATH_TO_ASCENSION");
		
		AbilityBoostButtons[0].onClick.AddListener( BoostAgilityTriggered );
		AbilityBoostButtons[1].onClick.AddListener( BoostSpeedTriggered );
		
		// The seconds labels need an EasyMonoBehaviour as a tween target; an existing one is
		// reused, otherwise one is added.
		_agilitySecondsEasyMono = _agilityBoostSecondsLabel.GetComponent< EasyMonoBehaviour >();
		
		if(_agilitySecondsEasyMono == null)
		{
			_agilitySecondsEasyMono = _agilityBoostSecondsLabel.gameObject.AddComponent< EasyMonoBehaviour >();
		}
		
		_speedSecondsEasyMono = _speedBoostSecondsLabel.GetComponent< EasyMonoBehaviour >();
		
		if(_speedSecondsEasyMono == null)
		{
			_speedSecondsEasyMono = _speedBoostSecondsLabel.gameObject.AddComponent< EasyMonoBehaviour >();
		}
		
		// Created once here and reused through RunTimeReset on each refused boost, rather than
		// allocated per tap.
		_secondsLabelTweenArray = new Tween[2]
		{
			new Tween(_agilitySecondsEasyMono, SECONDS_WARNING_TWEEN_DURATION, Common.Transitions.LINEAR, true),
			new Tween(_speedSecondsEasyMono, SECONDS_WARNING_TWEEN_DURATION, Common.Transitions.LINEAR, true)
		};

		
		// Plain assignment, so each button gets exactly this one ripple-end handler.
		PlayButton.RippleEndEvent = ToPondButtonTriggered;
		ReleaseButton.RippleEndEvent = ReleaseButtonTriggered;
		GiftButton.RippleEndEvent = GiftButtonTriggered;
		ShareButton.RippleEndEvent = ShareButtonTriggered;
		
		AbilityPointsToAllocateLabel.text = Loc.T("Ability points to allocate", "IDS_KOI_STATS_FISH_ABILITIES");
		AgilityPointsHeader.text = Loc.T("Agility", "IDS_FISH_ABILITY_AGILITY");
		SpeedPointsHeader.text = Loc.T("Speed", "IDS_FISH_ABILITY_SPEED");
		RarityPointsHeader.text = Loc.T("Rarity", "IDS_FISH_ABILITY_RARITY");
		ReleaseText.text = Loc.T("Release", "IDS_RELEASE_FISH");
		GiftText.text = Loc.T("Gift", "IDS_GIFT_FISH");
		
		// The tooltip's parent object is what gets shown, hidden and moved, so the label and its
		// background travel together.
		_tooltipLabelGroup = TooltipLabel.transform.parent.gameObject;
		
		
		
		
		// This controls how fast the ticker gets.
		LevelGauge.UpdateAfter = 0.4f;
	}
	
	void RefreshFishImage()
	{
		// Refresh the visible fish.
		_fish.Initialise(_context.SkinPatternIndex, _context.ColourBaseIndex, _context.ColourSpotIndex, false);
		// Scales the fish image by level, passing 0.8 as the second argument.
		_fish.ScaleByLevel(_context.Level, 0.8f);
	}

	public void Refresh()
	{
		// When this record is the fish in the pond, its level-up info panel is removed while its
		// details are shown.
		if(PondClass.Obj.Fish != null && _context.Fid == PondClass.Obj.Fish.Genetics.Fid)
		{
			PondClass.Obj.InfoPanelController.RemoveUniqueInfoPanel(typeof(InfoPanelLevelUpClass));
		}
		
		// Refresh the labels.
		
		FishNameLabel.text = _context.DisplayName;

		// If no DisplayName, set the label to hint user to assign a new name.
		FishNameSubLabel.text = (_context.AltName == null || _context.AltName == string.Empty) ? Loc.T("Tap name to edit", "IDS_CLICK_NAME_TO_EDIT") : _context.DisplayDefaultName;

		// Hands the whole record to the gauge, which draws the level from it.
		LevelGauge.genetics = _context;
		
		ProgressBarList[0].Maximum = _context.AgilityAttribute.Cap;
		ProgressBarList[1].Maximum = _context.SpeedAttribute.Cap;
		ProgressBarList[2].Maximum = _context.IntelligenceAttribute.Cap;

		// Discards any staged, unsaved ability points and redraws the ability section from the
		// saved values.
		ResetAbilityPoints();

		// Count of portal symbols to light. For example, PortalLevel 3 with the portal not opened
		// gives 2, so toggles 0 and 1 turn on; once opened it gives 3.
		int limit = _context.Gems.PortalLevel - (_context.Gems.PortalOpened ? 0 : 1);
		// isOn is written only when it differs, so toggles already in the right state are not
		// touched.
		for(int i = PortalSymbols.Count - 1; i >= 0; i--)
		{
			if(i < limit)
			{
				if(PortalSymbols[i].isOn == false)
				{
					PortalSymbols[i].isOn = true;
				}
			}
			else
			{
				if(PortalSymbols[i].isOn)
				{
					PortalSymbols[i].isOn = false;
				}
			}
		}

		// Progress Bar.
		bool isDragon = _context.Fid == 1;

		// For Fid 1 the bar fills in halves (limit 1 gives 0.5, limit 2 gives full). Otherwise it
		// fills in eighths, so limit 4 gives 0.5 and limit 8 gives full.
		if(isDragon)
		{
			PathToAscensionIndicator.fillAmount = limit / 2f;
		}
		else
		{
			PathToAscensionIndicator.fillAmount = limit * 0.125f;
		}
		KoiPatternHasBeenAscendedBefore.gameObject.SetActive(GameClass.Obj.GameData.HasKoiPatternBeenAscendedToDragonBefore(_context.SkinPatternIndex, _context.ColourBaseIndex, _context.ColourSpotIndex));

		

		// Symbols from index 2 up are hidden for Fid 1, matching its two-step bar, and shown for
		// every other fish.
		for(int i = PortalSymbols.Count - 1; i >= 2; i--)
		{
			PortalSymbols[i].gameObject.SetActive(!isDragon);
		}
		
		UpdateAgilityBoostValuesAndEffect();
		
		UpdateSpeedBoostValuesAndEffect();
	}

	/// <summary>
	/// The count comes from the player's inventory and the seconds from the record's boost slot 0;
	/// the fin glow stays on while any agility seconds remain.
	/// </summary>
	void UpdateAgilityBoostValuesAndEffect()
	{
		_agilityBoostCountLabel.text = GameClass.Obj.GameData.BoostAgility.ToString();
		_agilityBoostSecondsLabel.text = Common.DelayToTimeCode((int)_context.GetBoostSeconds(0));
		_fish.FinGlow = _context.GetBoostSeconds(0) != 0;
	}
	
	/// <summary>
	/// Same as the agility version, but for boost slot 1 and the tail glow.
	/// </summary>
	void UpdateSpeedBoostValuesAndEffect()
	{
		_speedBoostCountLabel.text = GameClass.Obj.GameData.BoostSpeed.ToString();
		_speedBoostSecondsLabel.text = Common.DelayToTimeCode((int)_context.GetBoostSeconds(1));
		_fish.TailGlow = _context.GetBoostSeconds(1) != 0;
	}
	
	/// <summary>
	/// Derives how many points are left to spend from the staged list. For example, caps 10/10/10
	/// with bases 2/2/2 give effectiveCap 24; staged 5/3/2 gives 4 spent; at level 6, min(6, 24) -
	/// 4 leaves 2.
	/// </summary>
	private void RefreshAbilityUI()
	{
		int effectiveCap = _context.AgilityAttribute.Cap + _context.SpeedAttribute.Cap + _context.IntelligenceAttribute.Cap - (_context.AgilityAttribute.Base + _context.SpeedAttribute.Base + _context.IntelligenceAttribute.Base);
		int attributePointsSpent = _adjustedAbilityPoints[0] + _adjustedAbilityPoints[1] + _adjustedAbilityPoints[2] - (_context.AgilityAttribute.Base + _context.SpeedAttribute.Base + _context.IntelligenceAttribute.Base);
		int availablePoints = Mathf.Min(_context.Level, effectiveCap) - attributePointsSpent;

		// A negative count only reports an error; the UI is still drawn with that value.
		if (availablePoints < 0)
			GameClass.HandleError("ScreenFishDetailClass::Refresh(): _context.UnspentAttributePoints < 0 - should not happen");

		AbilityPointsLabel.text = availablePoints.ToString();

		
		ProgressBarList[0].Value = _adjustedAbilityPoints[0];
		ProgressBarList[1].Value = _adjustedAbilityPoints[1];
		ProgressBarList[2].Value = _adjustedAbilityPoints[2];
		
		// Each max label shows the staged value in white followed by " / cap".
		ProgressValueMax[0].text = "<color=#FFFFFFFF>" + ProgressBarList[0].Value + "</color>";
		ProgressValueMax[1].text = "<color=#FFFFFFFF>" + ProgressBarList[1].Value + "</color>";
		ProgressValueMax[2].text = "<color=#FFFFFFFF>" + ProgressBarList[2].Value + "</color>";
		
		ProgressValueMax[0].text += " / " + _context.AgilityAttribute.Cap;
		ProgressValueMax[1].text += " / " + _context.SpeedAttribute.Cap;
		ProgressValueMax[2].text += " / " + _context.IntelligenceAttribute.Cap;
		
		// The add-point buttons are enabled and pulsing only while points remain; their text turns
		// white when active and black when not.
		for(int i = 0; i < ProgressAddPoint.Count; i++)
		{
			ProgressAddPoint[i].interactable = availablePoints > 0;
			ProgressAddPoint[i].SetPulsing( availablePoints > 0 );
			Text child = ProgressAddPoint[i].GetComponentInChildren<Text>();

			if (availablePoints > 0)
			{
				child.color = Color.white;
			}
			else
			{
				child.color = Color.black;
			}
		}
	}
	
	
	
	/// Boost button handlers.
	private void BoostAgilityTriggered()
	{
		// Passes the current inventory count; at zero, BoostTriggered sends the player to the shop
		// instead.
		BoostTriggered(0, GameClass.Obj.GameData.BoostAgility);
	}
	
	private void BoostSpeedTriggered()
	{
		BoostTriggered(1, GameClass.Obj.GameData.BoostSpeed);
	}
	
	/// <summary>
	/// Has three outcomes: apply a boost, refuse with a pulsing red seconds label when time is
	/// already near the cap, or save and open the boost shop when none are owned.
	/// </summary>
	private void BoostTriggered( int inBoostType, int inBoostCount )
	{
		GameDataClass gameData = GameClass.Obj.GameData;
		
		if(inBoostCount > 0 )
		{
			uint boostSeconds = _context.GetBoostSeconds(inBoostType);
			
			// Unsigned compare against 1500. For example, 1200 remaining is accepted and becomes
			// 1500; 1600 is refused.
			if (boostSeconds <= MAX_BOOST_DURATION - PER_BOOST_DURATION)
			{
				string actionString = ("USE_BOOST|" + (inBoostType == 0 ? "AGILITY" : "SPEED") + "|" + _context.Fid ); 
				gameData.CurrentSession.AddAction( actionString );
				
				// Reference equality: if this is the live pond fish's own record, the boost goes
				// through the fish object; otherwise the seconds are added straight to the record.
				if(PondClass.Obj.Fish != null && System.Object.ReferenceEquals(PondClass.Obj.Fish.Genetics, _context) == true)
				{
					PondClass.Obj.Fish.Boost(inBoostType, PER_BOOST_DURATION);
				}
				else
				{
					// The agility/speed boost is being applied to a Fish that doesn't currently have focus in the pond.
					// It'll be applied the next time we focus on this Fish.
					_context.ModifyBoostSeconds( inBoostType, (int)PER_BOOST_DURATION );
				}
				
				// The inventory is decremented only after the boost is applied, and then the
				// labels and glow are redrawn.
				if(inBoostType == 0)
				{
					gameData.BoostAgility--;
					UpdateAgilityBoostValuesAndEffect();
				}
				else if(inBoostType == 1)
				{
					gameData.BoostSpeed--;
					UpdateSpeedBoostValuesAndEffect();
				}
			}
			else
			{
				// Restarts the warning: stop it if running, reset it on the right label, and scale
				// from 1.2 back to 1 over 0.3 seconds. The completion handler turns the label
				// white again.
				if(_secondsLabelTweenArray[inBoostType].isComplete == false)
				{
					_secondsLabelTweenArray[inBoostType].Deactivate();
				}

                _secondsLabelTweenArray[inBoostType].RunTimeReset(inBoostType == 0 ? _agilitySecondsEasyMono : _speedSecondsEasyMono, SECONDS_WARNING_TWEEN_DURATION, Common.Transitions.LINEAR);
                _secondsLabelTweenArray[inBoostType].Target.scaleXY = 1.2f;
                _secondsLabelTweenArray[inBoostType].scaleTo(1);
                _secondsLabelTweenArray[inBoostType].OnComplete += OnSecondsTextTweenCompleteHandler;
                _secondsLabelTweenArray[inBoostType].Activate();
				
				if(inBoostType == 0)
				{
					_agilityBoostSecondsLabel.color = Color.red;
				}
				else
				{
					_speedBoostSecondsLabel.color = Color.red;
				}
			}
		} 
		else 
		{
			// Staged points are saved before leaving, because the shop screen is pushed over this
			// one.
			SaveAbilityPointChanges();
			
			GameController.Obj.screenNavigator.Push(inBoostType == 0 ? typeof(ScreenShopAgilityBoostClass) : typeof(ScreenShopSpeedBoostClass));
		}

	}
	
	/// <summary>
	/// The tween's target is the EasyMonoBehaviour on a seconds label, so GetComponent&lt;Text&gt;
	/// finds that label to restore its colour.
	/// </summary>
	private void OnSecondsTextTweenCompleteHandler( object sender, EventArgs e )
	{
		Tween t = sender as Tween;
		t.Target.GetComponent< Text >().color = Color.white;
	}

	/// Info Button Triggered.
	public void InfoButtonTriggered( Toggle inToggle )
	{
		if(inToggle.isOn == true)
		{
			// IndexOf gives -1 for a toggle that is not in the list, and then no tooltip text is
			// set.
			_infoButtonIndex = AbilityInfoButtons.IndexOf(inToggle);
			
			switch(_infoButtonIndex)
			{
			case 0 :
				TooltipLabel.text = Loc.T( "Higher agility means your koi can make sharper turns, and also lunge at targets from further away.", "IDS_FISH_AGILITY_HELP" );
				break;
			case 1 :
				TooltipLabel.text = Loc.T( "Allows you to swim faster and improves your chances of catching the faster targets.", "IDS_FISH_SPEED_HELP" );
				break;
			case 2 :
				TooltipLabel.text = Loc.T( "Higher rarity increases the chance that rare colours will be passed on to your offspring.", "IDS_FISH_INTELLIGENCE_HELP" );
				break;
			}

			// GetWorldCorners fills bottom-left, top-left, top-right, bottom-right, so
			// corners[1].y is the toggle's top edge. The tooltip group moves to that height and
			// keeps its x and z.
			var corners = new Vector3[4];
			inToggle.GetComponent<RectTransform> ().GetWorldCorners (corners);

			_tooltipLabelGroup.transform.position = new Vector3(_tooltipLabelGroup.transform.position.x, corners[1].y, _tooltipLabelGroup.transform.position.z);
		}
		else
		{
			_infoButtonIndex = -1;
		}
	}
	
    /// Add Point button.
    public void AddPointButtonTriggered(int inIndex)
	{
		AudioClass.Play("Zen_UI_Upgrade");

		// This check reads the saved record's level and spent points; the cap check below uses the
		// staged list.
		int availablePoints = _context.Level - _context.AttributePointsSpent;
        if (availablePoints > 0) 
        {   
			Attribute attrib = null;

			switch(inIndex)
			{
			case 0:
				attrib = _context.AgilityAttribute;
				break;
			case 1:
				attrib = _context.SpeedAttribute;
				break;
			case 2:
				attrib = _context.IntelligenceAttribute;
				break;
			}

			// Staging stops at the attribute cap, and hitting it shows an info alert instead.
			if(_adjustedAbilityPoints[inIndex] < attrib.Cap)
			{
				_adjustedAbilityPoints[inIndex] ++;
				RefreshAbilityUI();
				
				// The first staged point switches the reset button on; index 1 picks the second
				// Image found among the button and its children.
				if(AbilityPointsResetButton.interactable == false)
				{
					AbilityPointsResetButton.interactable = true;
					AbilityPointsResetButton.SetPulsing(true);
					AbilityPointsResetButton.GetComponentsInChildren<Image>()[1].color = Color.white;
				}
			}
			else
			{
				AlertManager.ShowAlertOk(Loc.T("You have reached the limit of this attribute for this koi. No more points may be allocated.", "IDS_KOI_ATTRIBUTE_LIMIT_REACHED"), null, AlertClass.Type.ALERT_INFO);
			}
		}
	}

	// To pond button handler.
	public void ToPondButtonTriggered()
	{
		// The pond fish is switched to this record before the points are saved and the navigation
		// happens.
		GameClass.Obj.GameData.CurrentPondFish = _context;
		SaveAbilityPointChanges();
		
		// If the pond screen is below this one it is popped to. Otherwise the pond is pushed and
		// the stack rewritten to main menu then pond, so going back leads to the main menu.
		if(GameController.Obj.screenNavigator.CanPopToPond == true)
		{
			GameController.Obj.screenNavigator.Pop(this, false);
		}
		else
		{
			GameController.Obj.screenNavigator.Push(typeof(ScreenPondClass));
			GameController.Obj.screenNavigator.RewriteStack(new Type[] { typeof(ScreenMainMenuClass), typeof(ScreenPondClass) });
		}
	}
	
	public void ResetAbilityPointsTriggered()
	{
		AudioClass.Play("Zen_UI_Revert");
		ResetAbilityPoints();
	}
	
	/// <summary>
	/// Throws away staged points by reloading the saved values, then greys out the reset button at
	/// 0.2 alpha.
	/// </summary>
	public void ResetAbilityPoints()
	{
		_adjustedAbilityPoints[0] = _context.AgilityAttribute.Value;
		_adjustedAbilityPoints[1] = _context.SpeedAttribute.Value;
		_adjustedAbilityPoints[2] = _context.IntelligenceAttribute.Value;
		
		RefreshAbilityUI();
		
		Color inactiveColor = Color.white;
		inactiveColor.a = 0.2f;
		AbilityPointsResetButton.interactable = false;
		AbilityPointsResetButton.SetPulsing(false);
		AbilityPointsResetButton.GetComponentsInChildren<Image>()[1].color = inactiveColor;
		
	}
	
	public void ReleaseButtonTriggered() 
	{
		// Release is refused for the player's only fish and for Fid 1; otherwise a yes/no alert
		// calls ConfirmReleaseFishHandler.
		if (GameClass.Obj.GameData.FishList.Count == 1)
		{
			AlertManager.ShowAlertOk(Loc.T("You cannot release your last koi!", "IDS_CANNOT_RELEASE_LAST_KOI"), null, AlertClass.Type.ALERT_STOP);
			return;
		}
		
		if (_context.Fid == 1)
		{
			AlertManager.ShowAlertOk(Loc.T("You cannot release this Koi, it was a gift!", "IDS_CANNOT_REGIFT_KOI"), null, AlertClass.Type.ALERT_STOP);
            return;
		}
		
        AlertManager.ShowAlertYesNo(Loc.T("This koi will be permanently removed. Do you wish to release this koi?", "IDS_CONFIRM_RELEASE_KOI"), null, AlertClass.Type.ALERT_WARNING,
            ConfirmReleaseFishHandler);
    }
	
	public void ConfirmReleaseFishHandler()
	{ 
		AudioClass.Play("Zen_UI_Trash");
		NukeFishPermanentlyAndExitThisScreen();
	}
	
	/// <summary>
	/// Logs the release, and if this is the pond fish, stops its session and picks another fish. It
	/// then runs the communications tick, removes the fish from its slot and leaves the screen.
	/// </summary>
	void NukeFishPermanentlyAndExitThisScreen()
	{
        GameDataClass gameData = GameClass.Obj.GameData;
		PondSessionClass session = gameData.CurrentSession;

		string actionString = ("NUKE_FISH|" + _context.Fid.ToString () ); 
		session.AddAction( actionString );

		if (_context == gameData.CurrentPondFish)
		{
			_context.StopSession();
			gameData.CurrentPondFish = gameData.GetLastPlayedFish(_context);
		}
		GameClass.Obj.CommunicationsTickHandler();
		
		// Remove the fish from the data layer.
		gameData.RemoveFishFromSlots(_context);
		
		SaveAbilityPointChanges();
		
		// The rewritten stack ends with this screen, so the Pop after it removes this screen and
		// leaves the fish slots screen on top.
		GameController.Obj.screenNavigator.RewriteStack(new Type[] { typeof(ScreenMainMenuClass), typeof(ScreenFishSlotsClass), typeof(ScreenFishDetailsClass) });
		GameController.Obj.screenNavigator.Pop(this, false);
	}
	
	
	public void GiftButtonTriggered() 
	{
		// Checks run in order and the first that fails sets the message: last fish, Fid 1, gift
		// count at the limit, then level above the limit.
		bool disableGift = false;
		
		string message = "";
		string title = null;
		if (GameClass.Obj.GameData.FishList.Count == 1)
		{
			disableGift = true;
			message = Loc.T("You cannot give away your last koi!", "IDS_CANNOT_GIFT_LAST_KOI");
		}
		else if (_context.Fid == 1)
		{
			disableGift = true;
			message = Loc.T("You cannot give away this Koi, it was a gift!", "IDS_CANNOT_REGIFT_KOI");
		}
		else if (_context.GiftCount >= GameClass.Obj.PondData["maxTimesFishCanBeGifted"].AsInt)
		{
			disableGift = true;
			// When the limit is reached, a count above 1 gets the "given away too many times"
			// text; otherwise the "it was a gift" text is shown.
			message = _context.GiftCount > 1 
            ? 
            Loc.T("You cannot give away this Koi, it has been given away too many times (and is feeling a bit unloved).", "IDS_CANNOT_REGIFT_KOI_MANY_TIMES") 
            : 
            Loc.T("You cannot give away this Koi, it was a gift!", "IDS_CANNOT_REGIFT_KOI");
		}
		else if (_context.Level > GameClass.Obj.PondData["maxLevelFishCanBeGifted"].AsInt)
		{
			disableGift = true;
			// The configured level limit is read as a string for both the fallback text and the
			// localisation argument.
			message = Loc.T("Only level " + (string)GameClass.Obj.PondData["maxLevelFishCanBeGifted"] + " or lower koi can be gifted!", "IDS_GIFTING_MAX_LEVEL_KOI", (string)GameClass.Obj.PondData["maxLevelFishCanBeGifted"] );
			title = Loc.T("Cannot gift this koi", "IDS_GIFTING_MAX_LEVEL_KOI_TITLE");
		}

		if (disableGift == true)
		{
			AlertManager.ShowAlertOk( message, title, AlertClass.Type.ALERT_STOP);
			return;
		}
		
		// When not logged in, only the connect prompt is shown; this tap never reaches
		// ProceedToGiftKoi.
		if (!Facebook.Unity.FB.IsLoggedIn)
		{
			AlertManager.ShowAlertYesNo(Loc.T("You need to connect to Facebook to gift koi. Connect now?", "IDS_ADD_FRIENDS_FACEBOOK_CONNECT"), null, AlertClass.Type.ALERT_INFO, FacebookClass.Obj.Connect);
		}
		else
		{
			ProceedToGiftKoi();
		}	
	}
	
	public void ShareButtonTriggered()
	{
		ZKNativeShare.Obj.ShareFish(_context);
	}
	
	// Back button handler.
	public override void BackButtonTriggeredHandler()
	{
		SaveAbilityPointChanges();
		base.BackButtonTriggeredHandler();
	}
	
	/// <summary>
	/// Writes back only increases: a staged value at or below the saved one changes nothing. The
	/// null guard lets this run before Initialise or without a context.
	/// </summary>
	void SaveAbilityPointChanges()
	{
		// Update the attribute points back to the fish.
		if(_context != null && _adjustedAbilityPoints != null)
		{
			if(_adjustedAbilityPoints[0] > _context.AgilityAttribute.Value)
			{
				_context.AgilityAttribute.Value = _adjustedAbilityPoints[0];
			}
			
			if(_adjustedAbilityPoints[1] > _context.SpeedAttribute.Value)
			{
				_context.SpeedAttribute.Value = _adjustedAbilityPoints[1];
			}
			
			if(_adjustedAbilityPoints[2] > _context.IntelligenceAttribute.Value)
			{
				_context.IntelligenceAttribute.Value = _adjustedAbilityPoints[2];
            }
		}
	}
	
	void ProceedToGiftKoi()
	{
		// The gifting screen gets this record, and staged points are saved, before that screen is
		// pushed.
		ScreenGiftingKoiClass giftingScreen = GameController.Obj.GetScreen<ScreenGiftingKoiClass>();
		giftingScreen.SetContext(_context);
		
		SaveAbilityPointChanges();
		
		GameController.Obj.screenNavigator.PushScreen(giftingScreen, false);
	}
	
	// FishName handler.
	public void FishNameLabelTouchTriggeredHandler()
	{
		// Turns on the input's background and shows the placeholder text at the smaller size while
		// the player edits.
		FishNameTextInput.GetComponent<Image>().enabled = true;
		FishNameLabel.text = Loc.T ("new name", "IDS_NEW_KOI_NAME");
		FishNameLabel.fontSize = 20;
		
	}
	
	public void FishNameTextEnterKeyHandler(string inName)
	{
		// Restores the normal label size that FishNameLabelTouchTriggeredHandler shrank to 20.
		FishNameLabel.fontSize = 37;
		
		// Empty input keeps the old name: the alt name, or the default name when the alt name is
		// empty.
		if(inName == string.Empty || inName == null)
		{
			if(_context.AltName == string.Empty)
			{
				FishNameLabel.text = _context.DisplayDefaultName;
			}
			else
			{
				FishNameLabel.text = _context.AltName;
			}
		}
		else
		{
			// A new name is stored, the sub-label switches to the default name, and the session
			// logs the record's SVR_alt_name.
			_context.AltName = inName;
			FishNameLabel.text = _context.AltName;

			// Apply the changes to the current session.
			FishNameSubLabel.text = _context.DisplayDefaultName;
			GameClass.Obj.GameData.CurrentSession.AddAction( "CHANGE_NAME|" + _context.Fid + "|" + _context.SVR_alt_name );
		}

		// Hides the input background and clears its text so the next edit starts empty.
		FishNameTextInput.GetComponent<Image>().enabled = false;
		FishNameTextInput.text = string.Empty;
	}
}

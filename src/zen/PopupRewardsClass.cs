/*
 * Shows a reward popup for one of three contexts: a koi ascending to a dragon ("ascension"), a
 * completed fish pattern collection ("pattern" prefix) or a completed dragon collection ("dragon"
 * prefix). Callers set a DataRewardClass context through SetContext or the two CreateAndSet
 * helpers, then call Show. Show rebuilds the fish or dragon preview and the reward icons only when
 * the popup was inactive or the context has changed. Update fades the dragon preview toward the
 * popup's alpha after a delay. The close handler picks what follows: the awaken cutscene, a dragon
 * collection reward, a decoration unlock, a collectors pattern unlock or a plain close, and it
 * rewrites the screen navigator stack to match.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Assertions;

/// <summary>
/// Popup rewards class.
/// </summary>
public class PopupRewardsClass : PopupBaseClass {
#region Inspector Variables
	[SerializeField]
	protected FishAnimationClass _fish = null;
	
	[SerializeField]
	protected DragonUIRepresentation _dragon = null;

	/// <summary>
	/// Seconds to wait before the dragon starts fading. Update counts this field down in place and
	/// never restores it, so the delay is spent once per component instance rather than once per
	/// Show.
	/// </summary>
	[SerializeField]
	protected float DragonFadeInDelay = 1f;

	/// <summary>
	/// Seconds for a full 0-to-1 fade, because Update moves alpha by deltaTime / DragonFadeDuration
	/// each frame.
	/// </summary>
	[SerializeField]
  protected float DragonFadeDuration = 0.75f;

	[SerializeField]
	protected Text _rewardsLabel = null;
	
	[SerializeField]
	protected RewardsPanelClass _rewardsPanel = null;

	[SerializeField]
	protected RipplingButtonClass _continueButton = null;

	[SerializeField]
	protected Image _awakenOrbImg = null; // dragon awaken badge
#endregion Inspector Variables
	
#region Member Variables
	protected DataRewardClass _context;

	/// <summary>
	/// Set by SetContext and cleared by CreateComponents, so showing an already visible popup
	/// rebuilds it only after a new context arrives.
	/// </summary>
	protected bool _contextUpdated;

	protected Sprite _dragonTexture;

	protected Image _subjectDisplay;
#endregion Member Variables
	
#region Unity and Initialisation
	protected override void Initialise() {
		_title.text = lib.locale.Loc.T("Congratulations!", "IDS_REWARDS_POPUP_CONGRATULATIONS", new string[0]);

    base.Initialise();

		_rewardsLabel.text = lib.locale.Loc.T("Rewards", "IDS_REWARDS", new string[0]);
		
		_continueButton.GetComponentInChildren<Text>().text = lib.locale.Loc.T("Continue", "IDS_CONTINUE", new string[0]);
		// Assigned with '=' rather than '+=', so this replaces any handler already on the button.
		_continueButton.RippleEndEvent = CloseButtonHandler;
  }
	
	public override void Show() {
    // Captured before base.Show, so it records whether the popup was already active and enabled
    // beforehand.
    bool alreadyShown = isActiveAndEnabled;

    base.Show();

    // For fish and dragons, only create and reset the associated componenents if the popup context
    // has changed (otherwise panning, rotating and scaling will be reset
    if (!alreadyShown || _contextUpdated) {
			// Both previews start hidden, and CreateComponents reactivates only the one the
			// context needs.
			_fish.gameObject.SetActive(false);	
			_dragon.gameObject.SetActive(false);

			if (_awakenOrbImg != null) {
				_awakenOrbImg.gameObject.SetActive(false);	
			}

			CreateComponents();
    }
	}
#endregion Unity and Initialisation

  private void Update() {
    // Runs only while the dragon's alpha differs from the canvas group's. The delay counts down
    // first, then alpha steps toward the target. With a 0.75 duration at 60 frames per second,
    // each frame adds about 0.022.
    if (_dragon.alpha != _canvasGroup.alpha) {
      if (DragonFadeInDelay <= 0) {
        _dragon.alpha = Mathf.MoveTowards(_dragon.alpha, _canvasGroup.alpha, Time.deltaTime / DragonFadeDuration);
      }
      else {
        DragonFadeInDelay -= Time.deltaTime;
      }
    }
  }

#region Public Methods
	public void CreateAndSetFishCollectionCompleteContext(GeneticsClass inGenetics) {
		// Builds the type as "pattern", then Rare or Common from the spot colour, then the pattern
		// index through ZeroPad with width 2. CreateComponents and CreateRewardIcons both read
		// this string.
		string type = "pattern" + (GeneticsClass.IsRareColour(inGenetics.ColourSpotIndex) ? "Rare" : "Common") + lib.utils.Common.ZeroPad(inGenetics.SkinPatternIndex, 2);
		DataRewardClass context = new DataRewardClass(type, inGenetics, null);
		SetContext(context);
	}

	public void CreateAndSetDragonCollectionCompleteContext(int inPatternIndex, int inBaseColor, int inSpotColor) {
    // Same scheme with a "dragon" prefix, with rarity taken from the spot colour argument.
    string type = "dragon" + (GeneticsClass.IsRareColour(inSpotColor) ? "Rare" : "Common") + lib.utils.Common.ZeroPad(inPatternIndex, 2);
    DataRewardClass context = new DataRewardClass(type, inPatternIndex, inBaseColor, inSpotColor, null);
		SetContext(context);
	}

	/// <summary>
	/// Only stores the context; nothing is rebuilt until the next Show.
	/// </summary>
	public void SetContext(DataRewardClass rewardsContext) {
		_context = rewardsContext;
		_contextUpdated = true;
	}

#endregion Public Methods
	
#region Protected Methods
	protected void CreateComponents() {
    // A null context or type leaves the popup unchanged and keeps _contextUpdated set.
    if (_context != null && _context.Type != null) {
      string type = _context.Type;
      // Rarity is read from the type string, so any type containing "Rare" counts as rare.
      bool isRare = type.IndexOf("Rare") >= 0;

      if (type == "ascension") {
        CreateComponentsForAscension();
      }
      else if (type.IndexOf("pattern") == 0) {
        CreateComponentsForCollection(_context.PatternIndex, isRare);
      }
      else if (type.IndexOf("dragon") == 0) {
        CreateComponentsForDragonCollection(_context.PatternIndex, isRare);
      }

      // Reward icons are built for every non-null type, using the full type string as the lookup
      // key.
      CreateRewardIcons(type);
      _contextUpdated = false;
    }
	}
	
	protected void CreateComponentsForAscension() {
		_subtitle.text = lib.locale.Loc.T("Your koi has ascended to a dragon.", "IDS_REWARDS_POPUP_KOI_ASCENDED", new string[0]);

		_dragon.SetColorsAndSkin(GeneticsClass.GetBaseColor(_context.BaseColorIndex, _context.PatternIndex), 
		                                                    GeneticsClass.GetSpotColor(_context.SpotColorIndex, _context.PatternIndex), 
		                                                    _context.PatternIndex);
		_dragon.gameObject.SetActive(true);

		// Only the first ascension relabels the button "Awaken" and shows the badge. Later ones
		// set it back to "Continue", which matters because the same instance is reused.
		if (GameClass.Obj.GameData.NumAscensions == 1) {
			_continueButton.GetComponentInChildren<Text>().text = lib.locale.Loc.T("Awaken", "IDS_AWAKEN", new string[0]);

			if (_awakenOrbImg != null) {
				_awakenOrbImg.gameObject.SetActive(true);
			}
		}
		else {
			_continueButton.GetComponentInChildren<Text>().text = lib.locale.Loc.T("Continue", "IDS_CONTINUE", new string[0]);
		}
	}

	protected void CreateComponentsForCollection(int inPatternIndex, bool inIsRare) {
		// A pattern index outside 0 to numberOfSkinPatterns-1 leaves the subtitle and fish preview
		// untouched.
		int maxSkinPatterns = GameClass.Obj.PondData["numberOfSkinPatterns"].AsInt;
		if (inPatternIndex >= 0 && 
		    inPatternIndex < maxSkinPatterns) {
			string patternName = FishNamesClass.PatternName(inPatternIndex);
			_subtitle.text = lib.locale.Loc.T("The '" + patternName + "' collection is now complete.", "IDS_REWARDS_POPUP_COLLECTION_COMPLETED", new string[]{patternName});

			// The preview uses these fixed colour index pairs rather than the player's own
			// colours, so every rare pattern shows the same pair, and likewise every common one.
			int colourIndex = inIsRare ? 3 : 0;
			int spotColourIndex = inIsRare ? 7 : 3;
			_fish.Initialise(inPatternIndex, colourIndex, spotColourIndex, false, false, true);
			_fish.gameObject.SetActive(true);
		}
	}

	protected void CreateComponentsForDragonCollection(int inPatternIndex, bool inIsRare) {
    int maxSkinPatterns = GameClass.Obj.PondData["numberOfSkinPatterns"].AsInt;
    if (inPatternIndex >= 0 &&
			  inPatternIndex < maxSkinPatterns) {
			string patternName = FishNamesClass.PatternName(inPatternIndex);
			_subtitle.text = lib.locale.Loc.T("The '" + patternName + "' dragon collection is now complete.", "IDS_REWARDS_POPUP_DRAGON_COLLECTION", new string[]{patternName});
			// Same fixed colour index pairs as the fish collection preview.
			int colourIndex = inIsRare ? 3 : 0;
      int spotColourIndex = inIsRare ? 7 : 3;
			_dragon.SetColorsAndSkin(GeneticsClass.GetBaseColor(colourIndex, inPatternIndex), 
			                         GeneticsClass.GetSpotColor(spotColourIndex, inPatternIndex), 
			                         inPatternIndex);
			_dragon.gameObject.SetActive(true);
		}
	}
	
	protected void CreateRewardIcons(string inContextType) {
		SimpleJSON.JSONNode data = GameClass.Obj.GameData.GetRewardsData(inContextType);
		_rewardsPanel.UpdateRewardIcons(data);
	}

  /// <summary>
  /// Returns the pond's header, info panel, crafting button and fish to their visible gameplay
  /// state.
  /// </summary>
  private void RestorePond() {
    PondClass pond = PondClass.Obj;
    pond.Header.Show(true);
    pond.InfoPanelController.gameObject.SetActive(true);
    pond.GemCraftingButtonController.GameplayVisible = true;
    pond.Fish.alpha = 1f;
    pond.Fish.StopSwimmingUpward();
  }

  private void RemoveAscensionCutscene() {
    // Assumes the ascension context carries a cutscene, which is disposed once the popup closes.
    CutsceneAscensionClass asc = _context.Cutscene;
    asc.Dispose();
  }

  /// <summary>
  /// Ascension is handled first: the pond is restored, and the handler returns early on the first
  /// ascension or on a matching recently completed dragon collection. All other cases then branch
  /// on whether collectors patterns were recently unlocked.
  /// </summary>
  protected override void CloseButtonHandler() {
    string contextType = _context.Type;
    if (contextType == "ascension") {
      RestorePond();
      RemoveAscensionCutscene();

      // On the first ascension, the colours screen gets its context and the awaken cutscene plays.
      // This popup is not hidden in this branch.
      if (GameClass.Obj.GameData.NumAscensions == 1) {
        ScreenDragonPondClass screen = GameController.Obj.GetScreen<ScreenDragonPondClass>();
        int patternIndex = _context.PatternIndex;
        uint inDragonMask = GameClass.Obj.GameData.DragonCollection[patternIndex];
        GameController.Obj.GetScreen<ScreenDragonsColoursClass>().SetContext(patternIndex, 
                                                                             inDragonMask, 
                                                                             _context.IsRare, 
                                                                             _context.BaseColorIndex, 
                                                                             _context.SpotColorIndex);
        screen.PlayAwakenDragonCutscene(patternIndex, _context.BaseColorIndex, _context.SpotColorIndex);
        return;
      }

      // Packs pattern and rarity into one number, two per pattern: pattern 4 common gives 8 and
      // pattern 4 rare gives 9. It is matched against the recently completed dragon collections.
      int collectionType = (_context.PatternIndex*2) + (_context.IsRare ? 1 : 0);
      int dragonCollectionTypeIndex = GameClass.Obj.GameData.DragonCollectionsRecentlyCompleted.IndexOf(collectionType);
      
      if (dragonCollectionTypeIndex >= 0) {
        PopupDragonCollectionRewardsClass rewards = GameController.Obj.GetPopup<PopupDragonCollectionRewardsClass>();
        rewards.CreateAndSetDragonCollectionCompleteContext(_context.PatternIndex, _context.BaseColorIndex, _context.SpotColorIndex);
        rewards.Show();
        
        // The whole recently completed list is cleared once one dragon collection reward has been
        // shown.
        GameClass.Obj.GameData.DragonCollectionsRecentlyCompleted.Clear();
        return;
      }
    }
		
		int? unlockTid = null;

		// A decoration unlock id is looked up only for an ascension while PreAscensionMask is 0.
		// Otherwise it stays null, and later branches skip the decoration popup.
		if (contextType == "ascension") {
			if (GameClass.Obj.GameData.PreAscensionMask == 0) {
				unlockTid = ZenPondDecorationManagerClass.GetUnlockedDecorationTid(_context.PatternIndex);
			}
		}

    bool isDragon = contextType.IndexOf("dragon") == 0;

    // if no other pipe unlocks have been recieved, popup Home screen
    if (GameClass.Obj.GameData.CollectorsPatternIndexRecentlyUnlocked.Count == 0) {

      // Ascension and dragon contexts both point the dragon colours screen at this pattern before
      // the stack is rewritten.
      if (contextType == "ascension" || isDragon ) {
				// skip popping up unlcok collectors pattern so jump directly to dragons screen
        int patternIndex = _context.PatternIndex;
        uint inDragonMask = GameClass.Obj.GameData.DragonCollection[patternIndex];
				GameController.Obj.GetScreen<ScreenDragonsColoursClass>().SetContext(patternIndex, 
																																						 inDragonMask, 
																																						 _context.IsRare,
                                                                             _context.BaseColorIndex, 
                                                                             _context.SpotColorIndex);

        if (isDragon) {
          // best to avoid dragons screen so navigate back to patterns screen
          GameController.Obj.screenNavigator.RewriteStack(
            typeof(ScreenMainMenuClass), typeof(ScreenDragonsPatternsClass), typeof(ScreenDragonsColoursClass), typeof(PopupDragonCollectionRewardsClass));

          StartHide();
        }
        else {
					bool shownDecorationUnlock = false;

					if (unlockTid != null) {
						PopupUnlockMyPond unlockDecorationScreen = GameController.Obj.GetScreen<PopupUnlockMyPond>();
						// unlockTid was checked for null above, so the cast unwraps it.
						bool success = unlockDecorationScreen.TrySetupForUnlockDecoration((int) unlockTid);
						
						if (success) {
							GameController.Obj.screenNavigator.RewriteStack(
								typeof(ScreenMainMenuClass), typeof(ScreenDragonsPatternsClass), typeof(ScreenDragonsColoursClass), typeof(PopupUnlockMyPond), typeof(PopupRewardsClass));
							unlockDecorationScreen.Show();
							shownDecorationUnlock = true;
						}
						else {
							// Reached only when setup failed, so this assertion always fails with
							// the tid in its message. Play then continues to the plain rewrite
							// below.
							Assert.IsTrue(success, "tried to unlock decoration using ascension but uable to find decoration setup data tid:" + unlockTid);
						}
					}

					// Runs when there was no unlock id or the decoration setup failed.
					if (!shownDecorationUnlock) {
						GameController.Obj.screenNavigator.RewriteStack(
							typeof(ScreenMainMenuClass), typeof(ScreenDragonsPatternsClass), typeof(ScreenDragonsColoursClass), typeof(PopupRewardsClass));
						StartHide();
					}
        }
      }
      else {
        // close pop up
        StartHide();
      }
    }
    else {
      // This popup receives the full context, including any decoration unlock id. The stack then
      // depends on the context type and the previous screen.
      PopupUnlockCollectorsPatternClass popup = GameController.Obj.GetPopup<PopupUnlockCollectorsPatternClass>();
      popup.SetContext(_context.PatternIndex, _context.IsRare, _context.Type, unlockTid, _context.BaseColorIndex, _context.SpotColorIndex);

      if (contextType == "ascension" || isDragon) {
        if (isDragon) {
          GameController.Obj.screenNavigator.RewriteStack(
            typeof(ScreenMainMenuClass), typeof(ScreenDragonsPatternsClass), typeof(ScreenDragonsColoursClass), typeof(PopupUnlockCollectorsPatternClass), typeof(PopupDragonCollectionRewardsClass)); 
        }
        else {
          GameController.Obj.screenNavigator.RewriteStack(
            typeof(ScreenMainMenuClass), typeof(ScreenDragonsPatternsClass), typeof(ScreenDragonsColoursClass), typeof(PopupUnlockCollectorsPatternClass), typeof(PopupRewardsClass));
        }
      }
      else if (GameController.Obj.screenNavigator.CheckPreviousScreenType(typeof(ScreenFishSlotsClass))) {
        // For other contexts, the fish slots screen is kept as the base when it was the previous
        // screen; otherwise the pond screen is used.
        GameController.Obj.screenNavigator.RewriteStack(
          typeof(ScreenMainMenuClass), typeof(ScreenFishSlotsClass), typeof(PopupUnlockCollectorsPatternClass), typeof(PopupRewardsClass));
			}
			else {
        GameController.Obj.screenNavigator.RewriteStack(
          typeof(ScreenMainMenuClass), typeof(ScreenPondClass), typeof(PopupUnlockCollectorsPatternClass), typeof(PopupRewardsClass));
      }

      StartHide();
    }
  }
#endregion Protected Methods

  /// <summary>
  /// Only the setter is overridden, and it also sets the fish preview's alpha. The dragon fades
  /// separately in Update.
  /// </summary>
  public override float alpha {
    set {
			_fish.alpha = value;
      base.alpha = value;
    }
  }
}

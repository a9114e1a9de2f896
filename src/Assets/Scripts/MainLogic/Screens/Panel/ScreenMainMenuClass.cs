/*
 * Drives the main menu screen: when activated it makes sure a current pond fish exists, shows that
 * fish with its name and level gauge, refreshes the badge counters and sets the lock and glow
 * state of the My Pond button. Initialise wires each rippling button to push its screen once the
 * ripple ends, localises every label and hooks the footer buttons up through
 * InitialiseFooterButton. The My Pond handler reads game state at press time to choose between the
 * unlock popup, the pond screen and a locked alert. UpdateRedDots reads GameClass.Obj.GameData to
 * toggle each badge. UpdateRankingOrAwardsButton has an event-handler signature and swaps the
 * footer icon sprites.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System;
using System.Linq;
using lib.utils;
using lib.locale;
using AssetBundles;


public class ScreenMainMenuClass : ScreenPanelBaseClass
{
    [SerializeField]
    private LevelGaugeClass _levelGauge = null;
    [SerializeField]
    private FishAnimationClass _fish = null;
    [SerializeField]
    private Text _youAreNowPlayingWithLabel = null;
    [SerializeField]
    private Text _fishNameLabel = null;

    [SerializeField]
    private Text _redDotInboxText = null;
    [SerializeField]
    private Text _redDotEggsText = null;
    [SerializeField]
    private Text _redDotFishCollectionText = null;
    [SerializeField]
    private Text _redDotDragonCollectionText = null;
    [SerializeField]
    private Text _redDotAchievementsText = null;
    [SerializeField]
    private Image _redDotHelp = null;
    [SerializeField]
    private Image _redDotInbox = null;
    [SerializeField]
    private Image _redDotEggs = null;
    [SerializeField]
    private Image _redDotFishCollection = null;
    [SerializeField]
    private Image _redDotDragonCollection = null;
    [SerializeField]
    private Image _redDotShop = null;
    [SerializeField]
    private Image _redDotAchievements = null;

    [SerializeField]
    private RipplingButtonClass _toPondButton = null;
    [SerializeField]
    private RipplingButtonClass _myKoiButton = null;
    [SerializeField]
    private RipplingButtonClass _collectionsButton = null;
    [SerializeField]
    private RipplingButtonClass _shopButton = null;
    [SerializeField]
    private RipplingButtonClass _eggsButton = null;
    [SerializeField]
    private RipplingButtonClass _achievementsButton = null;
    [SerializeField]
    private RipplingButtonClass _dragonsButton = null;

    [SerializeField]
    private Text _myKoiText = null;
    [SerializeField]
    private Text _collectionsText = null;
    [SerializeField]
    private Text _shopText = null;
    [SerializeField]
    private Text _eggsText = null;
    [SerializeField]
    private Text _achievementsText = null;
    [SerializeField]
    private Text _dragonsText = null;

    [SerializeField]
    private Button _footerSettingsButton = null;
    [SerializeField]
    private Button _footerHelpButton = null;
    [SerializeField]
    private Button _footerInboxButton = null;
    [SerializeField]
    private Button _footerRankingOrAwardsButton = null;
    [SerializeField]
    private Button _footerNewsButton = null;
    [SerializeField]
    private Button _footerZalvivoButton = null;

    [SerializeField]
    private RipplingButtonClass _zenPondButton = null;
    [SerializeField]
    private Image _zenPondIconImg = null;
    [SerializeField]
    private Image _zenPondLockImg = null;
    [SerializeField]
    private EasyMonoBehaviour _zenPondGlow = null;
    [SerializeField]
    private Text _zenPondText = null;

    [SerializeField]
    private Button _footerFriendsButton = null;

    /// <summary>
    /// The base SetActive runs first. All of the refreshing below happens only when the screen is
    /// being activated; deactivating only logs.
    /// </summary>
    public override void SetActive(bool inActive, Mode inMode)
    {
        Common.OutputAppendText("ScreenMainMenuClass.cs::SetActive(" + inActive + "):Start");

        base.SetActive(inActive, inMode);

        if (inActive)
        {
            GameDataClass gameData = (GameClass.Obj != null) ? GameClass.Obj.GameData : null;

            if (gameData != null)
            {
                // UpdateCurrentFishIfNone is called before CurrentPondFish is read, so the display
                // can pick up a fish chosen here.
                gameData.UpdateCurrentFishIfNone();
            }

            if (GameClass.Obj.GameData.CurrentPondFish != null)
            {
                GeneticsClass currentFish = GameClass.Obj.GameData.CurrentPondFish;
                // Each boost flag is true when the fish has nonzero boost seconds at index 0 or
                // index 1 respectively.
                _fish.Initialise(currentFish.SkinPatternIndex, currentFish.ColourBaseIndex, currentFish.ColourSpotIndex, currentFish.GetBoostSeconds(0) != 0, currentFish.GetBoostSeconds(1) != 0, true);
                _fish.ScaleByLevel(currentFish.Level);

                _fishNameLabel.text = currentFish.DisplayName;

                // The gauge is handed the fish's genetics. Initialise sets the gauge's UpdateAfter
                // to 0.4f.
                _levelGauge.genetics = currentFish;
            }

            UpdateRedDots();

            // A locked pond is drawn at half alpha (0.5f) with the lock image shown, and an
            // accessible pond at full alpha (1.0f). Color is a struct, so the text colour is
            // copied, its alpha is changed and the copy is assigned back.
            bool lockZenPond = !GameClass.Obj.IsZenPondAccessible;
			_zenPondLockImg.gameObject.SetActive(lockZenPond);
            float alpha = lockZenPond ? 0.5f : 1.0f;
			_zenPondIconImg.SetAlpha(alpha);
			Color c = _zenPondText.color;
			c.a = alpha;
			_zenPondText.color = c;
            // The glow is shown only while the pond is ready to unlock. It pulses starting from
            // its own current alpha.
            if (GameClass.Obj.IsZenPondReadyToUnlock)
            {
				_zenPondGlow.gameObject.SetActive(true);
				_zenPondGlow.PulseButtonGlow(_zenPondGlow.alpha);
            }
			else
			{
				_zenPondGlow.gameObject.SetActive(false);
			}
        }

        Common.OutputAppendText("ScreenMainMenuClass.cs::SetActive(" + inActive + "):End");
    }

    protected override void Initialise()
    {
        Common.OutputAppendText("ScreenMainMenuClass.cs::Initialise:Start");

        // _headerTitle is assigned before base.Initialise, so the value is already in place while
        // the base initialisation runs.
        _headerTitle = Loc.T("Menu", "IDS_MENU");
        base.Initialise();

        // Each button navigates when its ripple animation ends, not at the moment of the press.
        // Assigning to RippleEndEvent replaces any handler set earlier.
        _toPondButton.RippleEndEvent = () =>
        {
            GameController.Obj.screenNavigator.Push(typeof(ScreenPondClass));
        };

        _myKoiButton.RippleEndEvent = () =>
        {
            GameController.Obj.screenNavigator.Push(typeof(ScreenFishSlotsClass));
        };

        _eggsButton.RippleEndEvent = () =>
        {
            GameController.Obj.screenNavigator.Push(typeof(ScreenEggsClass));
        };

        _collectionsButton.RippleEndEvent = () =>
        {
            GameController.Obj.screenNavigator.Push(typeof(ScreenCollectionPatternsClass));
        };

        _dragonsButton.RippleEndEvent = () =>
        {
            GameController.Obj.screenNavigator.Push(typeof(ScreenDragonsPatternsClass));
        };

        _shopButton.RippleEndEvent = () =>
        {
            GameController.Obj.screenNavigator.Push(typeof(ScreenShopClass));
        };

        _achievementsButton.RippleEndEvent = () =>
        {
            GameController.Obj.screenNavigator.Push(typeof(ScreenAchievementsClass));
        };

        _youAreNowPlayingWithLabel.text = Loc.T("You are now playing with", "IDS_YOU_ARE_NOW_PLAYING");

        _myKoiText.text = Loc.T("My Koi", "IDS_MY_KOI");
        _collectionsText.text = Loc.T("Collection", "IDS_COLLECTION");
        _shopText.text = Loc.T("Shop", "IDS_SHOP");
        _eggsText.text = Loc.T("Eggs", "IDS_EGGS");
        _achievementsText.text = Loc.T("Awards", "IDS_ACHIEVEMENTS");
        _dragonsText.text = Loc.T("Dragons", "IDS_DRAGONS");

        // None of these calls passes an action, so each footer button pushes the screen type it is
        // given.
        InitialiseFooterButton(_footerSettingsButton, typeof(ScreenSettingsClass), "Settings");
        InitialiseFooterButton(_footerHelpButton, typeof(ScreenHelpClass), "Help");
        InitialiseFooterButton(_footerInboxButton, typeof(ScreenInboxClass), "Inbox");
        InitialiseFooterButton(_footerNewsButton, typeof(ScreenNewsClass), "News");
        InitialiseFooterButton(_footerZalvivoButton, typeof(ScreenZalviVoClass), "ZalviVo");

        // The checks run when the ripple ends, in this order. A pond that is ready to unlock
        // always gets the popup path, even if it also counts as accessible.
        _zenPondButton.RippleEndEvent = () =>
        {
			if (GameClass.Obj.IsZenPondReadyToUnlock)
			{
				PopupUnlockMyPond popup = GameController.Obj.GetScreen<PopupUnlockMyPond>();
				// The popup is pushed only if its setup succeeds. Otherwise the press does
				// nothing.
				if (popup.TrySetupForUnlockMyPond())
				{
					GameController.Obj.screenNavigator.Push(typeof(PopupUnlockMyPond));
				}
			}
			else if (GameClass.Obj.IsZenPondAccessible)
			{
				ScreenZenPondClass zenPond = GameController.Obj.GetScreen<ScreenZenPondClass>();
				// The context is cleared with nulls before the instance itself, rather than its
				// type, is pushed.
				zenPond.SetContext(null, null);
				GameController.Obj.screenNavigator.PushScreen(zenPond);
			}
			else
			{
				// The alert inserts the required and current essence counts into both the fallback
				// English text and the localised string's arguments.
				int needed = GameClass.Obj.NumEssencesToUnlockMyPond;
				int currently = GameClass.Obj.GameData.EssenceCurrency;
				AlertManager.ShowAlertOk(
					Loc.T("Collect " + needed + " essence with dragons to unlock My Pond." + "\n" +
					"Current essence: " + currently,
					"IDS_MY_POND_LOCKED_DESC", needed.ToString(), currently.ToString()),
					Loc.T("My Pond is locked", "IDS_MY_POND_LOCKED_TITLE"),
					AlertClass.Type.ALERT_STOP);
			}
        };

        _zenPondText.text = Loc.T("My Pond", "IDS_MY_POND");

        // The Awards footer opens the same achievements screen as _achievementsButton.
        InitialiseFooterButton(_footerRankingOrAwardsButton, typeof(ScreenAchievementsClass), "Awards");
        InitialiseFooterButton(_footerFriendsButton, typeof(ScreenFriendsClass), "Friends");

        // Both sprites come from the "zkassets" bundle. The pressed and disabled states share the
        // "down" sprite. SpriteState is a struct, so it is modified as a copy and assigned back to
        // the button.
        Sprite topSprite = AssetBundleManager.LoadSprite("zkassets", "icon-awards");
        Sprite bottomSprite = AssetBundleManager.LoadSprite("zkassets", "icon-awards-down");

        _footerRankingOrAwardsButton.GetComponent<Image>().sprite = topSprite;
        SpriteState ss = _footerRankingOrAwardsButton.spriteState;
        ss.pressedSprite = bottomSprite;
        ss.disabledSprite = bottomSprite;
        _footerRankingOrAwardsButton.spriteState = ss;

        _levelGauge.UpdateAfter = 0.4f;

        Common.OutputAppendText("ScreenMainMenuClass.cs::Initialise:End");
    }

    /// <summary>
    /// The label is the first immediate child Text, so the button must have one. Its key is "IDS_"
    /// plus the upper-cased name, so "Inbox" becomes "IDS_INBOX". AddListener appends rather than
    /// replaces, so calling this twice on one button doubles its navigation. The closure runs the
    /// optional action instead of pushing screenType when one is given.
    /// </summary>
    private void InitialiseFooterButton(Button button, System.Type screenType, string displayName, UnityAction action = null)
    {
        button.gameObject.GetComponentsInImmediateChildren<Text>(false)[0].text = Loc.T(displayName, "IDS_" + displayName.ToUpper());

        button.onClick.AddListener(() =>
            {
                if (action == null) GameController.Obj.screenNavigator.Push(screenType);
                else action();
            }
        );
    }

    /// <summary>
    /// The event-handler signature lets this be subscribed to an event; sender and e are ignored.
    /// It selects the "google" sprites when Facebook is not connected and game services are
    /// authenticated, and "default" otherwise. For example, authenticated and not connected gives
    /// "icon-ranking-google" and "icon-ranking-google-down".
    /// </summary>
    protected void UpdateRankingOrAwardsButton(object sender, EventArgs e)
    {
        bool showGlobe = !FacebookClass.Obj.Connected && GameServicesClass.Authenticated;
        string bg = "default";
        if (showGlobe)
        {
            bg = "google";
        }
        Sprite topSprite = AssetBundleManager.LoadSprite("zkassets", "icon-ranking-" + bg);
        Sprite bottomSprite = AssetBundleManager.LoadSprite("zkassets", "icon-ranking-" + bg + "-down");

        _footerRankingOrAwardsButton.GetComponent<Image>().sprite = topSprite;
        SpriteState ss = _footerRankingOrAwardsButton.spriteState;
        ss.pressedSprite = bottomSprite;
        ss.disabledSprite = bottomSprite;
        _footerRankingOrAwardsButton.spriteState = ss;
    }

    /// <summary>
    /// Each badge is toggled from the current game data. Where a guard fails because a reference or
    /// list is null, that badge's visibility is left as it was rather than hidden.
    /// </summary>
    void UpdateRedDots()
    {
        GameDataClass gameData = GameClass.Obj.GameData;

        String redDotText = null;

        if (_eggsText != null && gameData.EggList != null)
        {
            // Eight or more eggs show "!" whatever the ready count. Below that the badge shows the
            // number of ready eggs, or stays hidden when none are ready. For example, 3 eggs with
            // 2 ready shows "2", while 8 eggs shows "!".
            if (gameData.EggList.Count >= 8)
            {
                redDotText = "!";
            }
            else
            {
				int numReadyEggs = gameData.NumberOfReadyEggs();
				if (numReadyEggs > 0)
                {
					redDotText = numReadyEggs.ToString();
                }
            }
			if (redDotText != null)
            {
				_redDotEggs.gameObject.SetActive(true);
                _redDotEggsText.text = redDotText;
            }
            else
            {
                _redDotEggs.gameObject.SetActive(false);
            }
        }

        if (_footerHelpButton != null && GameClass.Obj.FlagNewSupportMessages)
        {
            _redDotHelp.gameObject.SetActive(true);
        }
        else
        {
            _redDotHelp.gameObject.SetActive(false);
        }

        // The inbox badge needs both the NewGift flag and a non-empty inbox. Counts of 1 to 9 are
        // shown as digits and 10 or more as "!". The two collection badges below use the same cap.
        if (_footerInboxButton != null && gameData.NewGift && gameData.Inbox.length > 0)
        {
            _redDotInbox.gameObject.SetActive(true);
            _redDotInboxText.text = (gameData.Inbox.length <= 9 ? gameData.Inbox.length.ToString() : "!");
        }
        else
        {
            _redDotInbox.gameObject.SetActive(false);
        }

        if (_collectionsText != null && gameData.CollectionsRecentlyCompleted != null && gameData.CollectionsRecentlyCompleted.Count > 0)
        {
            _redDotFishCollection.gameObject.SetActive(true);
            _redDotFishCollectionText.text = (gameData.CollectionsRecentlyCompleted.Count <= 9 ? gameData.CollectionsRecentlyCompleted.Count.ToString() : "!");
        }
        else
        {
            _redDotFishCollection.gameObject.SetActive(false);
        }

        if (_dragonsText != null && gameData.DragonCollectionsRecentlyCompleted != null && gameData.DragonCollectionsRecentlyCompleted.Count > 0)
        {
            _redDotDragonCollection.gameObject.SetActive(true);
            _redDotDragonCollectionText.text = (gameData.DragonCollectionsRecentlyCompleted.Count <= 9 ? gameData.DragonCollectionsRecentlyCompleted.Count.ToString() : "!");
        }
        else
        {
            _redDotDragonCollection.gameObject.SetActive(false);
        }

        // The shop badge has no counter, only visibility tied to SpecialOffersRedDotVisible. If
        // _redDotShop is null, nothing is changed.
        if (_shopText != null)
        {
            if (_redDotShop != null && gameData.SpecialOffersRedDotVisible)
            {
                _redDotShop.gameObject.SetActive(true);
            }
            else if (_redDotShop != null && !gameData.SpecialOffersRedDotVisible)
            {
                _redDotShop.gameObject.SetActive(false);
            }
        }

        // Only set flags are counted. 9 or fewer show the number and more than 9 show "!", so 10
        // gives "!". GetAchievementsRecentlyUnlocked is called afresh for each check.
        if (_achievementsText != null && gameData.GetAchievementsRecentlyUnlocked() != null && !gameData.GetAchievementsRecentlyUnlocked().IsEmpty())
        {
            int count = gameData.GetAchievementsRecentlyUnlocked().NumberOfSetFlags;

            _redDotAchievements.gameObject.SetActive(true);
            _redDotAchievementsText.text = (count > 9 ? "!" : count.ToString());
        }
        else
        {
            _redDotAchievements.gameObject.SetActive(false);
        }
    }
}

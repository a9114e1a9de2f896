/*
 * Result screen shown after a daily reward is claimed. The daily rewards popup fills it through
 * TrySetRewardInfo: koi rewards show an animated koi, and other rewards show a sprite and a count.
 * Once fully faded in, it removes the daily rewards popup beneath it. Closing may try an
 * interstitial ad. After a full fade-out, if a loading screen exists, it reparents itself to the
 * popup canvas and starts the game.
 */
using lib.locale;
using UnityEngine;
using UnityEngine.UI;

public class PopupClaimRewardsClass : PopupBaseClass {
    [SerializeField] private Animator _rayEffect;
    [SerializeField] private PulsingButtonClass _continueButton;
    [SerializeField] private Image _todaysRewardImage;
    [SerializeField] private FishAnimationClass _uiKoi;
    [SerializeField] private Text _todaysRewardText, _awakenOrbBonusLabel, _todaysRewardCountText, _tomorrowsRewardLabel;
    [SerializeField] private RewardsObjectClass _tomorrowsRewardObject;

    private bool _rayEffectHasSparkles;

    protected override void Initialise() {
        base.Initialise();

        // Picks clip 3 (with sparkles) for a mystery koi and clip 2 otherwise, using whatever
        // _rayEffectHasSparkles holds when Initialise runs.
        _rayEffect.SetInteger("animClip", _rayEffectHasSparkles ? 3 : 2);

        _title.text = Loc.T("Congratulations!", "IDS_CONGRATULATIONS_LABEL");
        _subtitle.text = Loc.T("You have been rewarded", "IDS_CLAIMED_REWARDS_DESCRIPTION");
        _tomorrowsRewardLabel.text = Loc.T("Tomorrow's Reward", "IDS_TOMORROWS_REWARD");
        _awakenOrbBonusLabel.text = Loc.T("Bonus", "IDS_AWAKEN_ORB_BONUS") + ": +3";

        _continueButton.GetComponentInChildren<Text>(true).text = Loc.T("Continue", "IDS_CONTINUE");
        // Continue goes through CloseButtonHandler, and therefore through StartHide and its
        // interstitial check.
        _continueButton.onClick.AddListener(CloseButtonHandler);
        _continueButton.SetPulsing(true);
    }

    public override void StartHide() {
        base.StartHide();

        // The interstitial attempt is made only once enough login days have passed, and only after
        // the pop has begun.
        if (GameClass.Obj.HaveEnoughLoginDaysPassedForInterstitialAds) {
            CallableInterstitial.TryShowCallableInterstitial(true);
        }
    }

    protected override void OnFadeInComplete() {
        base.OnFadeInComplete();

        PopupDailyRewardsClass popup = GameController.Obj.GetPopup<PopupDailyRewardsClass>();
        // The daily rewards popup is only taken off the navigator now that this popup covers it.
        GameController.Obj.screenNavigator.Remove(popup);
    }

    protected override void OnFadeOutComplete (Mode inMode) {
        base.OnFadeOutComplete(inMode);

        if (ScreenLoadingClass.Obj != null) {
            // Move back onto the popup canvas and start the game from the loading screen
            transform.SetParent(GameController.Obj.PopupCanvas.transform);
            RectTransform rectTransform = GetComponent<RectTransform>();
            rectTransform.localPosition = Vector3.zero;
            rectTransform.localScale = Vector3.one;

            GameClass.Obj.StartGame();
        }
    }

    /// <summary>
    /// For koi rewards, the koi type is the text after the last underscore, so "koi_abc" gives
    /// "abc". Without an underscore, LastIndexOf returns -1 and the whole string is used. It
    /// returns false only when the koi fails to initialise; the visibility toggles are then left
    /// unchanged, though tomorrow's reward is still set.
    /// </summary>
    public bool TrySetRewardInfo(DailyRewardType inType, Sprite inTodaysSprite, string inTodaysText, string inTodaysRewardInfo, Sprite inTomorrowsSprite, DailyRewardsRarity inTomorrowsRarity) {
        bool success = true;

        bool isMysteryKoiReward = inType == DailyRewardType.MYSTERY_KOI;
        if (inType == DailyRewardType.MISSING_KOI || isMysteryKoiReward) {
            string koiType = inTodaysRewardInfo.Substring(inTodaysRewardInfo.LastIndexOf('_') + 1);

            if (!_uiKoi.TryInitialise(koiType, true)) {
                success = false;
            } else {
                if (isMysteryKoiReward) {
                    _rayEffectHasSparkles = true;
                }

                _uiKoi.gameObject.SetActive(true);
                _todaysRewardImage.gameObject.SetActive(false);
                _todaysRewardCountText.gameObject.SetActive(false);
                _todaysRewardText.text = FishNamesClass.Name(koiType);
            }
        } else {
            _uiKoi.gameObject.SetActive(false);
            _todaysRewardImage.gameObject.SetActive(true);
            _todaysRewardCountText.gameObject.SetActive(true);
            _todaysRewardImage.sprite = inTodaysSprite;
            _todaysRewardText.text = inTodaysText;
            _todaysRewardCountText.text = inTodaysRewardInfo;
        }

        _tomorrowsRewardObject.SetData(inTomorrowsSprite, inTomorrowsRarity);

        return success;
    }

    /// <summary>
    /// Only the setter is overridden, so reads still use the base getter. Every alpha change,
    /// including the resets in the base class, also fades the koi.
    /// </summary>
    public override float alpha { set {
        _uiKoi.alpha = value;
        base.alpha = value;
    } }
}

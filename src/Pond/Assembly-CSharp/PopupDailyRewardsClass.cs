/*
 * Daily login rewards popup. Show reads the player's daily reward string array and the pond's
 * "dailyLogin" JSON table, and looks up today's, weekly, monthly and next reward entries by index.
 * It then loads their sprites and pre-fills the claim popup. It pushes itself only if all of that
 * succeeded; otherwise it reports an error through GameClass.HandleError. Prize id strings are
 * mapped to DailyRewardType values and to localised count and holdings text. Claim opens the claim
 * popup, which removes this one once it has faded in.
 */
using SimpleJSON;
using System;
using lib.locale;
using UnityEngine;
using UnityEngine.UI;
using AssetBundles;

public class PopupDailyRewardsClass : PopupBaseClass {

    /// <summary>
    /// These ids are matched against each dailyLogin entry's "prize" value; only the two koi ids
    /// are public.
    /// </summary>
    public const string MISSING_KOI_ID = "missing_koi_colour";
    public const string MYSTERY_KOI_ID = "koi";
    private const string AGILITY_BOOST_ID = "boost_agility";
    private const string SPEED_BOOST_ID = "boost_speed";
    private const string ALL_BOOST_ID = "boost_speed_and_agility";
    private const string PEARLS_ID = "pearls";
    private const string GEMS_ID = "gem";


    [SerializeField] private Animator _rayEffect;
    [SerializeField] private PulsingButtonClass _claimButton;
    [SerializeField] private Text _upcomingRewardsLabel, _todaysRewardLabel, _awakenOrbBonusLabel;
    [SerializeField] private Image _todaysRewardImage, _todaysRewardImageBG;
    [SerializeField] private RewardsObjectClass _weeklyRewardObject;
    [SerializeField] private Text _weeklyDaysLeftText, _weeklyDaysLabel;
    [SerializeField] private RewardsObjectClass _monthlyRewardObject;
    [SerializeField] private Text _monthlyDaysLeftText, _monthlyDaysLabel;
    /// <summary>
    /// Loaded from PondData on the first Show and reused on every later call.
    /// </summary>
    private JSONArray _pondDailyLoginData;
    /// <summary>
    /// Set in Show; Initialise reads it to choose the background and the ray clip.
    /// </summary>
    private DailyRewardType _todaysRewardType;

    protected override void Initialise() {
        base.Initialise();

        bool isMysteryReward = _todaysRewardType == DailyRewardType.MYSTERY_KOI;
        _todaysRewardImageBG.gameObject.SetActive(_todaysRewardType == DailyRewardType.MISSING_KOI || isMysteryReward);
        _rayEffect.SetInteger("animClip", isMysteryReward ? 3 : 2);

        if (isMysteryReward) {
            _todaysRewardImageBG.sprite = AssetBundleManager.LoadSprite("zkassets", "prizeIconOrangeBG", false);
        }

        _title.text = Loc.T("Daily Rewards", "IDS_DAILY_REWARDS");
        _subtitle.text = Loc.T("Today's Reward", "IDS_TODAYS_REWARD_LABEL");
        _weeklyDaysLabel.text = Loc.T("Days", "IDS_TIME_DAYS_LABEL");
        _monthlyDaysLabel.text = Loc.T("Days", "IDS_TIME_DAYS_LABEL");
        _awakenOrbBonusLabel.text = Loc.T("Bonus", "IDS_AWAKEN_ORB_BONUS") + ": +3";
        _upcomingRewardsLabel.text = Loc.T("Upcoming Rewards", "IDS_UPCOMING_REWARDS");

        _claimButton.GetComponentInChildren<Text>(true).text = Loc.T("Claim", "IDS_CLAIM");
        _claimButton.onClick.AddListener(ClaimTriggeredHandler);
        _claimButton.SetPulsing(true);
    }

	public override void Show() {
        string[] dailyRewardsData = GameClass.Obj.GameData.DailyRewards;
        string error = null;

        // At least 11 entries are needed. Entry 2 is never read, and an optional 12th entry
        // carries the koi type.
        if (dailyRewardsData != null && dailyRewardsData.Length >= 11) {
            if (_pondDailyLoginData == null) {
                _pondDailyLoginData = GameClass.Obj.PondData["dailyLogin"].AsArray;
            }

            // int.Parse throws on a non-numeric entry, and nothing here catches it.
            int currDay = int.Parse(dailyRewardsData[0]);
            int rewardWeekCount = int.Parse(dailyRewardsData[1]);
            int rewardIndex = int.Parse(dailyRewardsData[3]);
            int rewardTodayIndex = int.Parse(dailyRewardsData[4]);
            int rewardWeekIndex = int.Parse(dailyRewardsData[5]);
            string rewardWeekDaysAchieved = dailyRewardsData[6];
            string rewardWeekTotalDays = dailyRewardsData[7];
            int rewardMonthIndex = int.Parse(dailyRewardsData[8]);
            string rewardMonthDaysAchieved = dailyRewardsData[9];
            string rewardMonthTotalDays = dailyRewardsData[10];

            _todaysRewardType = GetDailyRewardType(_pondDailyLoginData[rewardIndex]["prize"]);
            if (_todaysRewardType != DailyRewardType.INVALID) {
                _todaysRewardImage.sprite = GetSpriteByIndex(rewardIndex);
                _todaysRewardLabel.text = GetTodaysRewardCount(rewardIndex);
                string todaysRewardInfo = GetTodaysRewardData(rewardIndex);

                bool koiHasType = true;
                // Koi rewards return the raw prize id from GetTodaysRewardData. With 12 entries,
                // "_" plus entry 11 is appended, so "koi" becomes "koi_abc", which
                // TrySetRewardInfo splits back into "abc". Without it, "missing_koi_colour" would
                // yield "colour".
                if (todaysRewardInfo == MISSING_KOI_ID || todaysRewardInfo == MYSTERY_KOI_ID) {
                    koiHasType = dailyRewardsData.Length == 12;

                    if (koiHasType) {
                        todaysRewardInfo = todaysRewardInfo + "_" + dailyRewardsData[11];
                    }
                }

                Sprite weeklyRewardSprite = GetSpriteByIndex(rewardWeekIndex);
                _weeklyRewardObject.SetData(weeklyRewardSprite, DailyRewardsRarity.SPECIAL);
                _weeklyDaysLeftText.text = rewardWeekDaysAchieved + "/" + rewardWeekTotalDays;

                Sprite monthlyRewardSprite = GetSpriteByIndex(rewardMonthIndex);
                _monthlyRewardObject.SetData(monthlyRewardSprite, DailyRewardsRarity.MYSTERY);
                _monthlyDaysLeftText.text = rewardMonthDaysAchieved + "/" + rewardMonthTotalDays;

                // The entry at rewardTodayIndex is shown as tomorrow's reward. It is marked
                // SPECIAL if it is the weekly index and MYSTERY if it is the monthly index; the
                // weekly check wins when both match.
                Sprite tomorrowsRewardSprite = GetSpriteByIndex(rewardTodayIndex);
                bool setDataSuccess = false;
                // The claim popup is filled only when both sprites loaded; otherwise
                // setDataSuccess stays false and Show fails.
                if (_todaysRewardImage.sprite != null && tomorrowsRewardSprite != null) {
                    DailyRewardsRarity tomorrowsRarity = DailyRewardsRarity.NONE;
                    if (rewardTodayIndex == rewardWeekIndex) {
                        tomorrowsRarity = DailyRewardsRarity.SPECIAL;
                    } else if (rewardTodayIndex == rewardMonthIndex) {
                        tomorrowsRarity = DailyRewardsRarity.MYSTERY;
                    }

                    PopupClaimRewardsClass popup = GameController.Obj.GetPopup<PopupClaimRewardsClass>();
                    setDataSuccess = popup.TrySetRewardInfo(_todaysRewardType, _todaysRewardImage.sprite, _todaysRewardLabel.text, todaysRewardInfo, tomorrowsRewardSprite, tomorrowsRarity);
                }

                // OnShow is raised only after a successful base.Show.
                if (setDataSuccess && _todaysRewardImage.sprite != null && weeklyRewardSprite != null && monthlyRewardSprite != null) {
                    base.Show();

                    if (OnShow != null) {
                        OnShow(this, EventArgs.Empty);
                    }
                } else {
                    // The message lists the raw data, then each check flag in this order: set
                    // data, koi type, today, tomorrow, weekly, monthly.
                    error = "daily login data: " + string.Join(", ", dailyRewardsData) + ", is missing art assets: " + setDataSuccess + " " + koiHasType + " " + (_todaysRewardImage.sprite != null) + " " + (tomorrowsRewardSprite != null) + " " + (weeklyRewardSprite != null) + " " + (monthlyRewardSprite != null);
                }
            } else {
                error = "Todays reward type is invalid: " + (string)_pondDailyLoginData[rewardIndex]["prize"];
            }
        } else {
            error = "Daily rewards data is null or empty.";
        }

        if (error != null) {
            GameClass.HandleError(error);
        }
	}

    /// <summary>
    /// Static, so subscribers hear every successful Show of any instance.
    /// </summary>
    public static event EventHandler OnShow;

    /// <summary>
    /// Any unrecognised prize string maps to INVALID, which Show reports as an error.
    /// </summary>
    private DailyRewardType GetDailyRewardType(string inPrizeString) {
        switch (inPrizeString) {
            case AGILITY_BOOST_ID:
                return DailyRewardType.AGILITY_BOOST;
            case SPEED_BOOST_ID:
                return DailyRewardType.SPEED_BOOST;
            case ALL_BOOST_ID:
                return DailyRewardType.ALL_BOOST;
            case PEARLS_ID:
                return DailyRewardType.PEARLS;
            case GEMS_ID:
                return DailyRewardType.GEMS;
            case MISSING_KOI_ID:
                return DailyRewardType.MISSING_KOI;
            case MYSTERY_KOI_ID:
                return DailyRewardType.MYSTERY_KOI;
            default:
                return DailyRewardType.INVALID;
        }
    }

    /// <summary>
    /// This popup is not hidden here; PopupClaimRewardsClass removes it when its own fade-in
    /// completes.
    /// </summary>
    private void ClaimTriggeredHandler() {
        PopupClaimRewardsClass previewPopup = GameController.Obj.GetPopup<PopupClaimRewardsClass>();
        previewPopup.Show();
    }

    /// <summary>
    /// The sprite name comes from the entry's "image" field and is loaded from the "zkassets"
    /// bundle.
    /// </summary>
    private Sprite GetSpriteByIndex(int inIndex) {
        return AssetBundleManager.LoadSprite("zkassets", _pondDailyLoginData[inIndex]["image"], false);
    }

    /// <summary>
    /// A count of exactly 1 picks the singular key. The combined boost produces two lines, the koi
    /// prizes ignore the count, and an unknown prize returns null.
    /// </summary>
    private string GetTodaysRewardCount(int inIndex) {
        int count = _pondDailyLoginData[inIndex]["count"].AsInt;
        switch ((string)_pondDailyLoginData[inIndex]["prize"]) {
            case AGILITY_BOOST_ID:
                return count == 1 ? Loc.T("1 Agility Boost", "IDS_ONE_AGILITY_BOOST") : Loc.T(count + " Agility Boosts", "IDS_MANY_AGILITY_BOOSTS", count.ToString());
            case SPEED_BOOST_ID:
                return count == 1 ? Loc.T("1 Speed Boost", "IDS_ONE_SPEED_BOOST") : Loc.T(count + " Speed Boosts", "IDS_MANY_SPEED_BOOSTS", count.ToString());
            case ALL_BOOST_ID:
                return count == 1 ? Loc.T("1 Agility Boost", "IDS_ONE_AGILITY_BOOST") + "\n" + Loc.T("1 Speed Boost", "IDS_ONE_SPEED_BOOST") : Loc.T(count + " Agility Boosts", "IDS_MANY_AGILITY_BOOSTS", count.ToString()) + "\n" + Loc.T(count + " Speed Boosts", "IDS_MANY_SPEED_BOOSTS", count.ToString());
            case PEARLS_ID:
                return count == 1 ? Loc.T("1 Pearl", "IDS_ONE_PEARL") : Loc.T(count + " Pearls", "IDS_MANY_PEARLS", count.ToString());
            case GEMS_ID:
                return count == 1 ? Loc.T("1 Gem", "IDS_ONE_GEM") : Loc.T(count + " Gems", "IDS_MANY_GEMS", count.ToString());
            case MISSING_KOI_ID:
                return Loc.T("Missing Koi", "IDS_MISSING_KOI");
            case MYSTERY_KOI_ID:
                return Loc.T("New Collectors Koi", "IDS_NEW_COLLECTORS_KOI");
            default:
                return null;
        }
    }

    /// <summary>
    /// Returns the player's current holdings from GameData. Gems get a fixed not-found message, and
    /// the koi prizes return their raw id, which Show compares against the koi ids. A null or
    /// unknown prize falls through to "Value not found."
    /// </summary>
    private string GetTodaysRewardData(int inIndex) {
        GameDataClass gameData = GameClass.Obj.GameData;
        string prize = _pondDailyLoginData[inIndex]["prize"];

        if (prize != null) {
            switch (prize) {
                case AGILITY_BOOST_ID: return Loc.T("Current Agility Boosts: " + gameData.BoostAgility, "IDS_CURRENT_AGILITY_BOOSTS", gameData.BoostAgility.ToString());
                case SPEED_BOOST_ID: return Loc.T("Current Speed Boosts: " + gameData.BoostSpeed, "IDS_CURRENT_SPEED_BOOSTS", gameData.BoostSpeed.ToString());
                case ALL_BOOST_ID: return Loc.T("Current Agility Boosts: " + gameData.BoostAgility, "IDS_CURRENT_AGILITY_BOOSTS", gameData.BoostAgility.ToString()) + "\n" + Loc.T("Current Speed Boosts: " + gameData.BoostSpeed, "IDS_CURRENT_SPEED_BOOSTS", gameData.BoostSpeed.ToString());
                case PEARLS_ID: return Loc.T("Current Pearls: " + gameData.PremiumCurrency, "IDS_CURRENT_PEARLS", gameData.PremiumCurrency.ToString());
                case GEMS_ID: return (string)_pondDailyLoginData[inIndex]["prize"] + " user value not found.";
                case MISSING_KOI_ID:
                case MYSTERY_KOI_ID: return _pondDailyLoginData[inIndex]["prize"];
            }
        }

        return "Value not found.";
    }
}

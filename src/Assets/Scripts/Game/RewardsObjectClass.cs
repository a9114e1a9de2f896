/*
 * Fills one daily-reward tile from a sprite and a rarity, picking background, banner, label and
 * sparkle by rarity. A separate animator trigger restarts the sparkle each time the tile is
 * enabled.
 */
using UnityEngine;
using UnityEngine.UI;

using AssetBundles;

using lib;
using lib.locale;
using lib.utils;


public class RewardsObjectClass : MonoBehaviour
{
    [SerializeField]
    private Image _rewardImage;
    [SerializeField]
    private Image _rewardBannerImage;
    [SerializeField]
    private Image _rewardBackgroundImage;
    [SerializeField]
    private Text _rewardPeriodTypeLabel;

    [SerializeField]
    private Animator _sparkleEffect;

    /// <summary>
    /// Hashed once and shared by every instance, so OnEnable doesn't rebuild the hash on each call.
    /// </summary>
    private static readonly int SPACED_SPARKLE = Animator.StringToHash("SparkleAnimationSpaced");

    public void OnEnable()
    {
        // SetData turns the sparkle object off for every rarity except MYSTERY, so on later
        // enables only mystery tiles get the trigger.
        if (_sparkleEffect != null && _sparkleEffect.isActiveAndEnabled)
        {
            _sparkleEffect.SetTrigger(SPACED_SPARKLE);
        }
    }

    public void SetData(Sprite inSprite, DailyRewardsRarity inRarity, string inDaysLeft = null)
    {
        _rewardImage.sprite = inSprite;
        // The banner shows for any rarity other than NONE, but only SPECIAL and MYSTERY set its
        // sprite and label below; any other rarity keeps whatever the tile last showed.
        _rewardBannerImage.gameObject.SetActive((inRarity != DailyRewardsRarity.NONE));

        // Only MYSTERY gets the orange background; every other rarity, NONE included, gets the
        // blue one.
        if (inRarity == DailyRewardsRarity.MYSTERY)
        {
            _rewardBackgroundImage.sprite = AssetBundleManager.LoadSprite("zkassets", "prizeIconOrangeBG");
        }
        else
        {
            _rewardBackgroundImage.sprite = AssetBundleManager.LoadSprite("zkassets", "prizeIconBlueBG");
        }

        // The sparkle animator is optional, so it is checked before use.
        if (_sparkleEffect != null)
        {
            _sparkleEffect.gameObject.SetActive((inRarity == DailyRewardsRarity.MYSTERY));
        }

        if (inRarity == DailyRewardsRarity.SPECIAL)
        {
            _rewardPeriodTypeLabel.text = Loc.T("Special", "IDS_SPECIAL_LABEL");
            _rewardBannerImage.sprite = AssetBundleManager.LoadSprite("zkassets", "shop-BlueBanner");
        }
        else if (inRarity == DailyRewardsRarity.MYSTERY)
        {
            _rewardPeriodTypeLabel.text = Loc.T("Mystery", "IDS_MYSTERY_LABEL");
            _rewardBannerImage.sprite = AssetBundleManager.LoadSprite("zkassets", "shop-OrangeBanner");
        }
    }
}

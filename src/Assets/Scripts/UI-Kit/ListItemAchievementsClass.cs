/*
 * Shows a list row for one achievement: name, description, rewards, a completion tick, and either
 * its own icon or a shared locked icon. RunTimeReset redraws everything from the achievement data
 * and consumes its just-unlocked flag to show a red dot once. OnDisable hides the dot again.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using AssetBundles;

public class ListItemAchievementsClass : ListItemBaseClass
{
    #region DATA_MEMBERS

    [SerializeField]
    private Image _achievementImage;
    [SerializeField]
    private Image _tickImage;
    [SerializeField]
    private Image _redDotImage;
    [SerializeField]
    private Text _nameText;
    [SerializeField]
    private Text _descText;

    /// <summary>
    /// Shared by every row and loaded by the first row that initialises.
    /// </summary>
    protected static Sprite _achievementLockedTexture;
    private Sprite _achievementSprite;
    private string _achievementIcon;

    #endregion DATA_MEMBERS

    #region MONO_BEHAVIOUR

    public override void Initialise()
    {
        base.Initialise();
        
        if (_achievementLockedTexture == null)
        {
            _achievementLockedTexture = AssetBundleManager.LoadSprite("zkassets", "icon-achievement-locked", false);
        }
    }

    protected override void OnDisable()
    {
        // Hides the red dot when the row is disabled, so a reused row does not keep it.
        if (enabled == true && _redDotImage.gameObject.activeSelf == true)
        {
            _redDotImage.gameObject.SetActive(false);
        }

        base.OnDisable();
    }

    #endregion MONO_BEHAVIOUR

    #region ON_DEMAND

    public override void RunTimeReset()
    {
        if (Data != null)
        {
            ListItemDataAchievementClass data = (ListItemDataAchievementClass)Data;
            
            // Exact comparison: only progress of exactly 1.0 counts as complete; 0.99 shows the
            // locked icon with rewards at 0.3 alpha.
            bool completed = data.Progress == 1.0f;
            
            _nameText.text = data.Name;
            _descText.text = data.Description;
            
            _rewardsPanel.UpdateRewardIcons(data.Rewards);

            _tickImage.enabled = completed;
            _rewardsPanel.SetAlpha(completed == true ? 1 : 0.3f);
            
            // The flag is cleared once shown, so the red dot appears only the first time this data
            // is drawn.
            if (data.JustUnlocked == true)
            {
                _redDotImage.gameObject.SetActive(data.JustUnlocked);
                data.JustUnlocked = false;
            }
            
            if (completed == true)
            {
                // Caches the loaded sprite with its icon name and reloads only when the row shows
                // a different achievement.
                if (_achievementSprite == null || _achievementIcon != data.Icon)
                {
                    _achievementSprite = AssetBundleManager.LoadSprite("zkassets", data.Icon, false);
                    _achievementIcon = data.Icon;
                }
                
                _achievementImage.sprite = _achievementSprite;
            }
            else
            {
                _achievementImage.sprite = _achievementLockedTexture;
            }
        }
    }

    #endregion ON_DEMAND
}

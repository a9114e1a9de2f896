/*
 * Shows the boost shop: a header, two current-boost counters and a list of boost items that the
 * base class builds from items whose category is "s_boost" or "a_boost". Tapping an item stores it
 * in _lastItemData and asks for confirmation. Only the yes answer calls the base PurchaseItem;
 * after that the counters are refreshed, and the matching counter group is scaled up and tweened
 * back. The counters are also refreshed whenever the screen is activated, and their scale is reset
 * when it is deactivated. Subclasses narrow the item filter, and Initialise picks the header from
 * the concrete type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using AssetBundles;
using lib.locale;
using lib.utils;
using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;

//==============================================================================
public class ScreenShopBoostsClass : ScreenShopCategoryBaseClass
{
    /// <summary>
    /// The counter groups rest at scale 1 and jump to 1.4 right after a purchase, then shrink back
    /// during the tween.
    /// </summary>
    private const float BOOST_GROUP_START_SCALE = 1f;
    private const float BOOST_GROUP_BIG_SCALE = 1.4f;

    /// <summary>
    /// Holds the item chosen in ItemTriggered until the confirmation alert's yes callback needs it,
    /// since that callback takes no arguments; each tap overwrites it.
    /// </summary>
    private ListItemDataShopItemClass _lastItemData;

    [SerializeField]
    protected Text _currentBoostLabel;
    [SerializeField]
    protected Text _moreBoostLabel;
    [SerializeField]
    private EasyMonoBehaviour _agilityBoostCountGroup;
    [SerializeField]
    private Text _agilityBoostCountText;
    [SerializeField]
    private EasyMonoBehaviour _speedBoostCountGroup;
    [SerializeField]
    private Text _speedBoostCountText;

    //==============================================================================
    public ScreenShopBoostsClass() : base() { }

    //==============================================================================
    protected override void Initialise()
    {
        Type t = GetType();
        // Compares the exact runtime type, so a further subclass of either boost screen gets the
        // generic "Boosts" header.
        if (t == typeof(ScreenShopAgilityBoostClass))
        {
            _headerTitle = Loc.T("Agility Boost", "IDS_SHOP_AGILITY_BOOST_HEADER");
        }
        else if (t == typeof(ScreenShopSpeedBoostClass))
        {
            _headerTitle = Loc.T("Speed Boost", "IDS_SHOP_SPEED_BOOST_HEADER");
        }
        else
        {
            _headerTitle = Loc.T("Boosts", "IDS_SHOP_BOOSTS_HEADER");
        }
        // base.Initialise builds _shopItemDatas through InitialiseShopItems, so the item count
        // check below must come after it.
        base.Initialise();

        _moreBoostLabel.text = Loc.T("Get more boosts", "IDS_GET_MORE_BOOSTS_LABEL");
        _currentBoostLabel.text = Loc.T("Current Boosts", "IDS_CURRENT_BOOSTS_LABEL");

        // With fewer than six items the list does not scroll vertically; for example, four boost
        // items leave the ScrollRect fixed. The true argument finds the ScrollRect even on an
        // inactive child.
        if (_shopItemDatas != null && _shopItemDatas.Count < 6)
        {
            GetComponentInChildren<ScrollRect>(true).vertical = false;
        }
    }

    //==============================================================================
    public override void SetActive(bool inActive, Mode inMode)
    {
        base.SetActive(inActive, inMode);

        if (inActive)
        {
            UpdateBoostCounts();
        }
        else
        {
            // Resets both counter groups to normal scale, so a group left enlarged by a purchase
            // animation does not appear enlarged on the next visit.
            const float DEFAULT_SCALE = 1f;
            if (_agilityBoostCountGroup != null)
            {
                _agilityBoostCountGroup.scaleXY = DEFAULT_SCALE;
            }
            if (_speedBoostCountGroup != null)
            {
                _speedBoostCountGroup.scaleXY = DEFAULT_SCALE;
            }
        }
    }

    //==============================================================================
    protected override IEnumerator RefreshListItems(float inDelayTime)
    {
        // Waits inDelayTime minus one step, then waits one CONSTANTDELAY before each item. The
        // first item therefore appears at inDelayTime, and each later one CONSTANTDELAY after the
        // previous.
        yield return new WaitForSeconds(inDelayTime - CONSTANTDELAY);
        for (int i = 0; i < _shopItemDatas.Count; ++i)
        {
            yield return new WaitForSeconds(CONSTANTDELAY);
            // Rows already in ListCollection are reused with new data. A new row is made from the
            // boost prefab only when the index has reached the current row count.
            if (i == ListCollection.Count)
            {
                ListItemShopItemClass newItem = PrefabInstantiator.Obj.MakeListItemBoost().GetComponent<ListItemShopItemClass>();
                newItem.transform.SetParent(ListCollection.transform, false);
                newItem.Data = _shopItemDatas[i];

                // newItem is declared inside the loop, so each callback captures its own row; the
                // ItemTriggered overload that takes a list item passes on its Data.
                newItem.GetComponent<RipplingButtonClass>().RippleEndEvent = () =>
                {
                    ItemTriggered(newItem);
                };
                ListCollection.AddItem(newItem, false, true);
            }
            else
            {
                ListCollection.ReplaceData(i, _shopItemDatas[i]);
                ListCollection.ShowItem(i);
            }
        }
    }

    //==============================================================================
    protected override bool IsShopItem(JSONNode inItemData)
    {
        string category = inItemData["category"].Value;
        return (category == "s_boost" || category == "a_boost");
    }

    //==============================================================================
    public override void BackButtonTriggeredHandler()
    {
        ScreenNavigator navigator = GameController.Obj.screenNavigator;
        if (navigator.CheckPreviousScreenType(typeof(ScreenPondClass)))
        {
            GameDataClass gameData = GameClass.Obj.GameData;
            // Applies only when returning to the pond. Leaving the agility shop while holding at
            // least one agility boost shows the matching info panel for 3 seconds, and the speed
            // check below does the same for speed boosts.
            if (navigator.activeScreen.GetType() == typeof(ScreenShopAgilityBoostClass) && gameData.BoostAgility > 0)
            {
                PondClass.Obj.InfoPanelController.InitialiseUniqueInfoPanel(typeof(InfoPanelBoostAgilityAgainClass), 3f);
            }

            if (navigator.activeScreen.GetType() == typeof(ScreenShopSpeedBoostClass) && gameData.BoostSpeed > 0)
            {
                PondClass.Obj.InfoPanelController.InitialiseUniqueInfoPanel(typeof(InfoPanelBoostSpeedAgainClass), 3f);
            }
        }
        base.BackButtonTriggeredHandler();
    }

    //==============================================================================
    protected override void ItemTriggered(ListItemDataShopItemClass inItemData)
    {
        _lastItemData = inItemData;
        
        // The purchase happens only if the player answers yes. GetBoostString supplies the
        // readable amount; for example, "BA2" becomes "3 Agility Boosts".
        string boostLabel = GetBoostString(inItemData.Id);
        AlertManager.ShowAlertYesNo(Loc.T("Buy " + boostLabel + "?", "IDS_BUY_BOOST_COMFIRMATION", boostLabel),
                                    null,
                                    AlertClass.Type.ALERT_INFO,
                                    yesBuyBoostButton_triggeredHandler);
    }

    //==============================================================================
    private void yesBuyBoostButton_triggeredHandler()
    {
        bool success = PurchaseItem(_lastItemData);

        if (success)
        {
            // update boost counts
            UpdateBoostCounts();

            const float TWEEN_TIME = 0.5f;

            // show animation
            if (_lastItemData.Id.StartsWith("BS") && _speedBoostCountGroup != null)
            {
                Tween tween = new Tween(_speedBoostCountGroup, TWEEN_TIME, Common.Transitions.LINEAR, true);
                tween.scaleTo(BOOST_GROUP_START_SCALE);
                _speedBoostCountGroup.scaleXY = BOOST_GROUP_BIG_SCALE;
                tween.Activate();
            }

            if (_lastItemData.Id.StartsWith("BA") && _agilityBoostCountGroup != null)
            {
                Tween tween = new Tween(_agilityBoostCountGroup, TWEEN_TIME, Common.Transitions.LINEAR, true);
                tween.scaleTo(BOOST_GROUP_START_SCALE);
                _agilityBoostCountGroup.scaleXY = BOOST_GROUP_BIG_SCALE;
                tween.Activate();
            }
        }
    }

    //==============================================================================
    private void UpdateBoostCounts()
    {
        // Each counter Text is optional; a missing reference is skipped rather than updated.
        if (_agilityBoostCountText != null)
        {
            _agilityBoostCountText.text = GameClass.Obj.GameData.BoostAgility.ToString();
        }

        if (_speedBoostCountText != null)
        {
            _speedBoostCountText.text = GameClass.Obj.GameData.BoostSpeed.ToString();
        }
    }
}

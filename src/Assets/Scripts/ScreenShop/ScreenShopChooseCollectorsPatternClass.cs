/*
 * Shop screen for collector's koi. It lists every pattern named in the pond data's "collectorsKoi"
 * array, in that array's order, each paired with the player's mask from FishCollection at that
 * pattern index. The dragon points box is shown whenever the screen becomes active. Tapping a
 * locked entry shows a not-enough-Dragon-Points alert instead of opening the purchase screen.
 */
using System;
using System.Collections.Generic;
using lib.locale;
using SimpleJSON;

//==============================================================================
public class ScreenShopChooseCollectorsPatternClass : ScreenShopChoosePatternBaseClass
{
    //==============================================================================
    public ScreenShopChooseCollectorsPatternClass() : base() { }

    //==============================================================================
    protected override void Initialise()
    {
        _headerTitle = Loc.T("Collector's Koi", "IDS_SHOP_COLLECTORS_KOI_HEADER");
        base.Initialise();
    }

    //==============================================================================
    public override void SetActive(bool inActive, ScreenPanelBaseClass.Mode inMode)
    {
        base.SetActive(inActive, inMode); 
        
        // Turns the box on only if it is off; the normal pattern screen hides it, so each screen
        // sets its own state on activation.
        if (inActive && !_dragonPointsBox.gameObject.activeSelf)
        {
            _dragonPointsBox.gameObject.SetActive(true);
        }
    }

    //==============================================================================
    protected override bool IsCollectorsPattern()
    {
        return true;
    }

    //==============================================================================
    protected override bool ShouldIncludeInShop(int patternIndex, uint patternMask)
    {
        JSONNode collectorsKoi = GameClass.Obj.PondData["collectorsKoi"];
        for (int i = 0; i < collectorsKoi.Count; ++i)
        {
            if (collectorsKoi[i]["pattern"].AsInt == patternIndex)
            {
                return true;
            }
        }
        return false;
    }

    //==============================================================================
    protected override List<ListItemDataShopItemClass> RefreshShopItems()
    {
        List<ListItemDataShopItemClass> results = new List<ListItemDataShopItemClass>();
        GameDataClass gameData = GameClass.Obj.GameData;
        uint[] fishCollection = gameData.FishCollection;

        JSONNode collectorsKoi = GameClass.Obj.PondData["collectorsKoi"];
        for (int i = 0; i < collectorsKoi.Count; ++i)
        {
            int patternIndex = collectorsKoi[i]["pattern"].AsInt;
            // The pattern index read from the pond data is used directly as an index into
            // FishCollection, so every listed pattern must fall within that array.
            uint patternMask = fishCollection[patternIndex];

            // Every configured pattern is added, including patterns whose mask is 0.
            ListItemDataShopItemClass result = new ListItemDataShopItemClass();
            result.PatternIndex = patternIndex;
            result.PatternData = patternMask;
            result.IsCollectorsPattern = IsCollectorsPattern();
            results.Add(result);
        }

        return results;
    }

    //==============================================================================
    protected override void ItemTriggered(ListItemDataShopItemClass inItemData)
    {
        // IsUnlocked comes from the item data. Only unlocked entries reach the base handler, which
        // opens the random koi purchase screen.
        if (inItemData.IsUnlocked)
        {
            base.ItemTriggered(inItemData);
        }
        else
        {
            AlertManager.ShowAlertOk(Loc.T("You do not have enough Dragon Points.", "IDS_NOT_ENOUGH_DRAGON_POINTS_ALERT"),
                Loc.T("This Koi is locked", "IDS_LOCKED_KOI"), 
                AlertClass.Type.ALERT_STOP);
        }
    }
}

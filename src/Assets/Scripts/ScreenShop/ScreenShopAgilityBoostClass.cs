/*
 * Lists only shop items whose category is "a_boost", narrowing the boost shop, which otherwise
 * accepts both "a_boost" and "s_boost".
 */
using SimpleJSON;
using UnityEngine;

public class ScreenShopAgilityBoostClass : ScreenShopBoostsClass
{
    public ScreenShopAgilityBoostClass() : base()
    {
    }
    #region FUNCTIONS ================================================================================================
    protected override bool IsShopItem(JSONNode inItemData)
    {
        return inItemData["category"].Value == "a_boost";
    }
    #endregion FUNCTIONS
}

/*
 * Supplies the essence product JSON from GameClass to the premium shop list base, which filters
 * and displays it.
 */
using UnityEngine;
using SimpleJSON;

public class ListControlGetEssencesClass : ListControlPremiumShopBaseClass
{
	#region PROTECTED_FUNCTIONS

    protected override JSONNode GetIAPItemData()
    {
        return GameClass.Obj.GetItemDataEssences();
    }

	#endregion PROTECTED_FUNCTIONS
}

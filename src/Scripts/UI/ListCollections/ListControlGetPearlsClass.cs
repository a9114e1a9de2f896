/*
 * Supplies the premium shop with pearl offers from the game's pearl item data. Offers of type
 * incentivisedAds are built straight from their JSON with null extra arguments; every other type
 * goes to the base class.
 */
using UnityEngine;
using SimpleJSON;
using lib.locale;
public class ListControlGetPearlsClass : ListControlPremiumShopBaseClass {
	protected override SimpleJSON.JSONNode GetIAPItemData() {
		return GameClass.Obj.GetItemDataPearls();
	}
	protected override ListItemDataPremiumClass CreateItemData(JSONNode inJson) {
		ListItemDataPremiumClass itemData = null;
		string offerType = inJson["type"].Value;
		if(offerType == "incentivisedAds") {
			itemData = new ListItemDataPremiumClass(inJson.AsObject, null, null);
		} else {
			itemData = base.CreateItemData(inJson);
		}
		return itemData;
	}
}

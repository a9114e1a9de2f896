using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using SimpleJSON;

public class ScreenShopSpeedBoostClass : ScreenShopBoostsClass
{
	/// <summary>
	/// Determines whether the specified item data is the type of this screen requires.
	/// </summary>
	/// <param name="inItemData">The item data.</param>
	/// <returns><c>true</c> if the specified item data is the shop item; otherwise, <c>false</c>.</returns>
	protected override bool IsShopItem(JSONNode inItemData)
	{
		// Only items whose category is exactly "s_boost" belong to this screen.
		return inItemData["category"].Value == "s_boost";
	}
}

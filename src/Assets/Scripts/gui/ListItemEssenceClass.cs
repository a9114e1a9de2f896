/*
 * Premium shop entry that only swaps in the essence icon as the fallback sprite.
 */
using UnityEngine;
using UnityEngine.UI;
using lib;
using SimpleJSON;
using lib.locale;
using lib.utils;
using Facebook.Unity;

using AssetBundles;

public class ListItemEssenceClass : ListItemPremiumBaseClass
{
	protected override Sprite DefaultSprite()
	{
		return AssetBundleManager.LoadSprite("zkassets", "essence-smallest", false);
	}
}

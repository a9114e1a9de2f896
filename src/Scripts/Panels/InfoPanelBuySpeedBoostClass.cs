/*
 * Shows a fish-specific, non-persistent panel that prompts for more speed boost. When triggered,
 * it opens the speed boost shop and then runs the base trigger.
 */
using UnityEngine;
using AssetBundles;

public class InfoPanelBuySpeedBoostClass : InfoPanelNonPersistentClass
{
	public InfoPanelBuySpeedBoostClass()
    {
        
    }

	public override bool IsFishSpecific 
	{
		get 
		{
            return true;
		}
	}

    protected override string PanelTitleText
    {
        get
        {
            return lib.locale.Loc.T("More Boost?", "IDS_MORE_BOOST_TITLE");
        }
    }

    protected override string PanelDescriptionText
    {
        get
        {
            return lib.locale.Loc.T("Get Speed Boost", "IDS_GET_SPEED_BOOST");
        }
    }

    protected override Sprite PanelIconTexture
    {
        get
        {
            return AssetBundleManager.LoadSprite("zkassets", "prizeBoostSpeed");
        }
    }

    protected override void TriggerInfoPanel()
    {
        // No boost count is checked or changed here; buying is left to the shop screen pushed onto
        // the navigator.
        GameController.Obj.screenNavigator.Push(typeof(ScreenShopSpeedBoostClass));
        
        base.TriggerInfoPanel();
	}
}

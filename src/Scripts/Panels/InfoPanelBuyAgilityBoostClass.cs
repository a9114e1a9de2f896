/*
 * Shows a fish-specific, non-persistent panel that prompts for more agility boost. When triggered,
 * it opens the agility boost shop and then runs the base trigger.
 */
using UnityEngine;
using AssetBundles;

public class InfoPanelBuyAgilityBoostClass : InfoPanelNonPersistentClass
{
	public InfoPanelBuyAgilityBoostClass()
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
            return lib.locale.Loc.T("Get Agility Boost", "IDS_GET_AGILITY_BOOST");
        }
    }

    protected override Sprite PanelIconTexture
    {
        get
        {
            return AssetBundleManager.LoadSprite("zkassets", "prizeBoostAgility");
        }
    }

    protected override void TriggerInfoPanel()
    {
        // Nothing is spent here, unlike the boost-again panels. The screen is pushed by type, so
        // the navigator creates it.
        GameController.Obj.screenNavigator.Push(typeof(ScreenShopAgilityBoostClass));
        
        base.TriggerInfoPanel();
	}
}

/*
 * Shows a fish-specific, non-persistent panel offering another agility boost. When triggered, it
 * spends one stored agility boost if any remain, logs the use against the current pond fish's id
 * and boosts the pond fish. The base trigger runs whether or not a boost was available.
 */
using UnityEngine;
using AssetBundles;

public class InfoPanelBoostAgilityAgainClass : InfoPanelNonPersistentClass
{
	public InfoPanelBoostAgilityAgainClass()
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
            return lib.locale.Loc.T("Boost Again?", "IDS_BOOST_AGAIN_TITLE");
        }
    }

    protected override string PanelDescriptionText
    {
        get
        {
            return lib.locale.Loc.T("Use Agility Boost", "IDS_USE_AGILITY_BOOST");
        }
    }

    protected override Sprite PanelIconTexture
    {
        get
        {
            return AssetBundleManager.LoadSprite("zkassets", "shop-agilityBoost-big");
        }
    }

    protected override void TriggerInfoPanel()
	{
        GameDataClass gameData = GameClass.Obj.GameData;
        GeneticsClass fish = gameData.CurrentPondFish;

        if (gameData.BoostAgility > 0)
        {
            gameData.BoostAgility--;

            // Logged as "USE_BOOST|AGILITY|" followed by the fish's Fid. The count is decremented
            // first, so the log records a boost that has already been spent.
            gameData.CurrentSession.AddAction("USE_BOOST|AGILITY|" + fish.Fid);
            PondClass.Obj.Fish.Boost(FishBoostClass.BoostType.agility, 300.0f);
        }
        
        base.TriggerInfoPanel();
	}
}

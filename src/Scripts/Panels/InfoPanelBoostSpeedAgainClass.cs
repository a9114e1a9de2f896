/*
 * Shows the speed counterpart of the agility boost-again panel. When triggered, it spends one
 * stored speed boost if any remain, logs "USE_BOOST|SPEED|" with the current pond fish's Fid and
 * boosts the pond fish with 300.0f. The base trigger runs in every case.
 */
using UnityEngine;
using AssetBundles;

public class InfoPanelBoostSpeedAgainClass : InfoPanelNonPersistentClass
{
	public InfoPanelBoostSpeedAgainClass()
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
            return lib.locale.Loc.T("Use Speed Boost", "IDS_USE_SPEED_BOOST");
        }
    }

    protected override Sprite PanelIconTexture
    {
        get
        {
            return AssetBundleManager.LoadSprite("zkassets", "shop-speedBoost-big");
        }
    }

    protected override void TriggerInfoPanel()
	{
        GameDataClass gameData = GameClass.Obj.GameData;
        GeneticsClass fish = gameData.CurrentPondFish;

        // With no speed boosts left, nothing is spent or logged, and only the base trigger runs.
        if (gameData.BoostSpeed > 0)
        {
            gameData.BoostSpeed--;

            gameData.CurrentSession.AddAction("USE_BOOST|SPEED|" + fish.Fid);
            PondClass.Obj.Fish.Boost(FishBoostClass.BoostType.speed, 300.0f);
        }
        
        base.TriggerInfoPanel();
	}
}

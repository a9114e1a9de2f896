/*
 * Shows a save-game info panel that is not tied to any fish. It uses an icon from the shared asset
 * bundle and a localised title and description. When triggered, it runs the base behaviour and
 * then opens the account login popup in save mode.
 */
using UnityEngine;
using AssetBundles;

public class InfoPanelAccountLoginClass : InfoPanelClass
{
	public InfoPanelAccountLoginClass()
	{

	}

	public override bool IsFishSpecific 
	{
		get 
		{
            return false;
		}
	}

    /// <summary>
    /// This is static and so is read from the type, not through an instance.
    /// </summary>
    public static bool IsUnique
    {
        get
        {
            return true;
        }
    }

	protected override Sprite PanelIconTexture 
	{
		get 
		{	        
			return AssetBundleManager.LoadSprite("zkassets", "panelIconSaveData");
		}
	}

	protected override string PanelTitleText 
	{
		get 
		{
			return lib.locale.Loc.T("Save Game", "IDS_INFO_PANEL_SAVE_GAME");
		}
	}

	protected override string PanelDescriptionText 
	{
		get 
		{
			return lib.locale.Loc.T("Keep your koi safe.", "IDS_INFO_PANEL_SAVE_GAME_DESCRIPTION");
		}
	}
	
	protected override void TriggerInfoPanel()
	{
		base.TriggerInfoPanel();
		PopupAccountLoginClass.ShowInSaveMode();
	}
}

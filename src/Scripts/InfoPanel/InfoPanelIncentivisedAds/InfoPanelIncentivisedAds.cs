/*
 * Panel inviting the player to earn pearls by watching videos; it is not fish specific, and after
 * the base trigger runs it asks the ads manager to try to show a reward video.
 */
using UnityEngine;


	public class InfoPanelIncentivisedAdsClass : InfoPanelClass
	{
		public override	bool		IsFishSpecific				{ get { return false; } }
		public static	bool		IsUnique					{ get { return true; } }
		
		// image load
		protected override	Sprite		PanelIconTexture			{ get { return AssetBundles.AssetBundleManager.LoadSprite("zkassets", "pearls-PlayVideoicon"); } }

		// text
		protected override	string		PanelTitleText				{ get { return lib.locale.Loc.T("Earn pearls!", "IDS_INFO_PANEL_EARN_PEARLS"); } }
		protected override	string		PanelDescriptionText		{ get { return lib.locale.Loc.T("Watch videos", "IDS_INFO_PANEL_EARN_PEARLS_DESCRIPTION"); } }

		protected override void TriggerInfoPanel()
		{
			base.TriggerInfoPanel();
			
			AdsManager.Obj.TryShowRewardVideo();

		}

	}

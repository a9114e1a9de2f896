/*
 * Gift panel, not fish specific, that opens the inbox screen after the base trigger runs; its
 * title and description are localised through the imported Loc class.
 */
using lib.locale;

using UnityEngine;

	public class InfoPanelNewGiftClass : InfoPanelClass
	{
		public override 		bool		IsFishSpecific				{ get { return false; } }
		public static	new		bool		IsUnique					{ get { return true; } }

		// image load
		protected override	Sprite		PanelIconTexture			{ get { return AssetBundles.AssetBundleManager.LoadSprite("zkassets", "panelIconGiftAlert"); } }

		// text
		protected override	string		PanelTitleText				{ get { return Loc.T("New gift!", "IDS_INFO_PANEL_NEW_GIFT_TITLE"); } }
		protected override	string		PanelDescriptionText		{ get { return Loc.T("Go to your inbox", "IDS_INFO_PANEL_NEW_GIFT_TEXT"); } }

		protected override void TriggerInfoPanel()
		{
			base.TriggerInfoPanel();
		
			GameController.Obj.screenNavigator.Push( typeof(ScreenInboxClass) );
		}

	}

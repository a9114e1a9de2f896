/*
 * Fish-specific level-up panel that tells the pond the level-up panel was touched, after the base
 * trigger runs. Being fish specific, it is destroyed by a controller reset that clears
 * fish-specific panels.
 */
using UnityEngine;


	public class InfoPanelLevelUpClass : InfoPanelClass
	{
		public override 		bool		IsFishSpecific				{ get { return true; } }
		public static	new		bool		IsUnique					{ get { return true; } }

		// image load
		protected override	Sprite		PanelIconTexture			{ get { return AssetBundles.AssetBundleManager.LoadSprite("zkassets", "panelIconLevelUp"); } }

		// text
		protected override	string		PanelTitleText				{ get { return lib.locale.Loc.T("Level up", "IDS_INFO_PANEL_LEVEL_UP"); } }
		protected override	string		PanelDescriptionText		{ get { return lib.locale.Loc.T("Assign ability points.", "IDS_INFO_PANEL_LEVEL_UP_DESCRIPTION"); } }

		protected override void TriggerInfoPanel()
		{
			base.TriggerInfoPanel();

			PondClass.Obj.LevelUpInfoPanelTouched();
		}

	}

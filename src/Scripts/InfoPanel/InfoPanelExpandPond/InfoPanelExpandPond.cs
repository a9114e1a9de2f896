/*
 * Fish-specific pond-expansion panel that hides the goto symbol and, when triggered, sends the
 * fish to the last decoration symbol in the manager's list.
 */
using UnityEngine;


	public class InfoPanelExpandPondClass : InfoPanelClass
	{
		public override	bool		IsFishSpecific				{ get { return true; } }
		public static	bool		IsUnique					{ get { return true; } }

		// image load
		protected override	Sprite		PanelIconTexture			{ get { return AssetBundles.AssetBundleManager.LoadSprite("zkassets", "panelIconExpandPond"); } }

		// text
		protected override	string		PanelTitleText				{ get { return lib.locale.Loc.T("Expand pond", "IDS_INFO_PANEL_EXPAND_POND"); } }
		protected override	string		PanelDescriptionText		{ get { return lib.locale.Loc.T("Deliver gems to symbol.", "IDS_INFO_PANEL_EXPAND_POND_DESCRIPTION"); } }
		protected override	bool		ShowGotoSymbol				{ get { return false; } }

		protected override void TriggerInfoPanel()
		{
			base.TriggerInfoPanel();

			// Go to the last location!!!!
			DecorationPondSymbolClass symbol = DecoratorManagerClass.Obj.Symbols[DecoratorManagerClass.Obj.Symbols.Count - 1];
			PondClass.Obj.SetFishDestination(symbol);
		}


	}

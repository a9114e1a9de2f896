/*
 * Panel for a full egg list, not fish specific, that triggers the same way as the egg-ready panel.
 * It opens the details screen for _readyEggId when that egg exists, and the eggs list otherwise.
 */
using UnityEngine;


	public class InfoPanelEggsListFullClass : InfoPanelClass
	{
		int					_readyEggId;


#region INFO_PANEL_PROPERTIES
		public override	bool		IsFishSpecific				{ get { return false; } }
		public static	bool		IsUnique					{ get { return true; } }

		// image load
		protected override	Sprite		PanelIconTexture			{ get { return AssetBundles.AssetBundleManager.LoadSprite("zkassets", "panelIconEggFull"); } }

		// text
		protected override	string		PanelTitleText				{ get { return lib.locale.Loc.T("Egg slots full!", "IDS_INFO_PANEL_EGG_SLOTS_FULL"); } }
		protected override	string		PanelDescriptionText		{ get { return lib.locale.Loc.T("Go to your eggs list.", "IDS_INFO_PANEL_EGG_SLOTS_FULL_DESCRIPTION"); } }
#endregion INFO_PANEL_PROPERTIES


		protected override void TriggerInfoPanel()
		{
			base.TriggerInfoPanel();

			// GetEgg returning null sends the player to the eggs list instead of a details screen.
			EggDataClass eggData = GameClass.Obj.GameData.GetEgg( _readyEggId );

			if(eggData != null)
			{
				ScreenEggDetailsClass screenEggDetails = GameController.Obj.GetScreen<ScreenEggDetailsClass>();
				screenEggDetails.SetContext( eggData );
				GameController.Obj.screenNavigator.PushScreen( screenEggDetails, false );
			}
			else
			{
				// Go to the egg list screen
				GameController.Obj.screenNavigator.Push( typeof(ScreenEggsClass) );
			}
		}


	//--------------------------------------------------------------


		public int ReadyEggId
		{
			get { return _readyEggId; }
			set { _readyEggId = value; }
		}




	}

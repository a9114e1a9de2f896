/*
 * Feedback panel, not fish specific, that asks the game to request player feedback after the base
 * trigger runs.
 */
using UnityEngine;


	public class InfoPanelPlayerFeedbackClass : InfoPanelClass
	{
		public override 		bool		IsFishSpecific				{ get { return false; } }
		public static	new		bool		IsUnique					{ get { return true; } }

		// image load
		protected override	Sprite		PanelIconTexture			{ get { return AssetBundles.AssetBundleManager.LoadSprite("zkassets", "panelIconFeedback"); } }

		// text
		protected override	string		PanelTitleText				{ get { return lib.locale.Loc.T("Feedback", "IDS_INFO_PANEL_FEEDBACK_TITLE"); } }
		protected override	string		PanelDescriptionText		{ get { return lib.locale.Loc.T("Like this game?", "IDS_INFO_PANEL_FEEDBACK_TEXT"); } }

		protected override void TriggerInfoPanel()
		{
			base.TriggerInfoPanel();

            // The request runs each time the panel is triggered.
            GameClass.Obj.AskForPlayerFeedback();
		}

	}

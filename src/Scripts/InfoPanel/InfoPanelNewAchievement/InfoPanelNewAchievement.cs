/*
 * Award panel that carries an achievement index and JSON data, both set through its own Initialise
 * overload; it is not marked unique. The description is localised under a key built from the index
 * together with the data's displayName, and triggering it opens the achievements screen.
 */
using UnityEngine;
using SimpleJSON;


	public class InfoPanelNewAchievementClass : InfoPanelClass
	{
		protected	int					_achievementIndex;
		protected	SimpleJSON.JSONNode	_achievementData;
		
		/// <summary>
		/// Stores the achievement data before calling base.Initialise, so the data is already in
		/// place during base initialisation.
		/// </summary>
		public void Initialise( int inAchievementIndex, SimpleJSON.JSONNode inAchievementData )
		{
			_achievementIndex		= inAchievementIndex;
			_achievementData		= inAchievementData;

			base.Initialise();
		}


		public 		override	bool		IsFishSpecific				{ get { return false; } }
		public		new static	bool		IsUnique					{ get { return false; } }
		
		// image load
		protected	override	Sprite		PanelIconTexture			{ get { return AssetBundles.AssetBundleManager.LoadSprite("zkassets", "panelIconNewAchievement"); } }

		// text
		protected	override	string		PanelTitleText				{ get { return lib.locale.Loc.T("New Award!", "IDS_INFO_NEW_AWARD"); } }
		protected	override	string		PanelDescriptionText
		{
			get
			{
				// For example, index 3 gives the key IDS_ACHIEVEMENT_NAME_3, passed together with
				// the displayName text from the JSON.
				string achievementName = _achievementData["displayName"].Value;
				return lib.locale.Loc.T(achievementName, "IDS_ACHIEVEMENT_NAME_" + _achievementIndex);
			}
		}

		protected override void TriggerInfoPanel()
		{
			base.TriggerInfoPanel();

			GameController.Obj.screenNavigator.Push( typeof(ScreenAchievementsClass) );
		}



	}

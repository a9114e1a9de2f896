/*
 * Achievements list screen. Showing it clears the recently-unlocked marker, and refreshing drops
 * pending new-achievement info panels, then adds entries one at a time at a fixed pace. A button
 * hands off to the platform's game-services achievements view.
 */
using UnityEngine;
using System.Collections;

using lib.locale;


public class ScreenAchievementsClass : ScreenPanelListClass {
	[SerializeField]
	private GameObject _gameCenterButtonGroup;
	[SerializeField]
	private GameObject _gpgsButtonGroup;
	[SerializeField]
	private GameObject _amzButtonGroup;
	
	protected override void Initialise()
	{
		_headerTitle = Loc.T("Awards", "IDS_AWARDS_HEADER");
		base.Initialise();
	}

	public override void SetActive(bool inActive, ScreenPanelBaseClass.Mode inMode)
	{
		if (inActive)
		{
            // Opening the screen counts as having seen any newly unlocked achievements.
            GameClass.Obj.GameData.ResetAchievementsRecentlyUnlocked();
		}

		_nextAddListItemIndex = 0;
		base.SetActive(inActive, inMode);
	}

	protected override IEnumerator RefreshListItems(float inDelayTime)
	{
		// Removed before the list builds, so the new-achievement panels disappear once this screen
		// is visited.
		ScreenPondClass.Obj.InfoPanelController.RemoveAllInfoPanelOfType(typeof(InfoPanelNewAchievementClass));

		yield return new WaitForSeconds(inDelayTime - CONSTANTDELAY);

		ListCollectionAchievementsClass listCollection = (ListCollectionAchievementsClass)ListCollection;
		bool haveMoreAchievements;
		// The first wait is inDelayTime - CONSTANTDELAY and each item waits CONSTANTDELAY, so the
		// first entry appears at inDelayTime. do-while means the collection is asked for index 0
		// even when it has none, and adding stops at the first false.
		do
		{
			yield return new WaitForSeconds(CONSTANTDELAY);

			haveMoreAchievements = listCollection.AddAchievementByDisplayIndex(_nextAddListItemIndex);
			_nextAddListItemIndex++;
		} while (haveMoreAchievements);
	}

    public void AchievementsButtonHandler()
    {
        GameServicesClass.ShowAchievements();
    }
}

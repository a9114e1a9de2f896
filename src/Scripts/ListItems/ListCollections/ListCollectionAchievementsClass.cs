/*
 * Fills a list collection with achievement items, one index per call, from the game-services
 * achievement array. Index 0 reloads that array and the recently-unlocked flags, so callers must
 * start at 0 and count upward. The return value says whether the index exists, so a caller can
 * loop until it gets false. An index equal to the current item count creates a new item; a lower
 * index reuses the existing item, replacing its data and showing it.
 */
using UnityEngine;
using SimpleJSON;
using lib.utils;
using lib.locale;
public class ListCollectionAchievementsClass : ListCollectionBaseClass {
	JSONArray _achievementsList;
	protected FlagsClass _achievementsRecentlyUnlocked = new FlagsClass();
	
	public bool AddAchievementByDisplayIndex(int inDisplayIndex) {
		if(inDisplayIndex == 0) {
			_achievementsList = GameClass.Obj.GameServicesData["achievements"].AsArray;
			_achievementsRecentlyUnlocked = GameClass.Obj.GameData.GetAchievementsRecentlyUnlocked();
		}
		
		if(inDisplayIndex < _achievementsList.Count) {
			if(inDisplayIndex == this.Count) {
				ListItemAchievementsClass listItemObject = PrefabInstantiator.Obj.MakeListItemAchievement().GetComponent<ListItemAchievementsClass>();
				listItemObject.transform.SetParent(transform, false);
				listItemObject.Data = GetNewData(inDisplayIndex);
				this.AddItem(listItemObject);
			} else {
				this.ReplaceData(inDisplayIndex, GetNewData(inDisplayIndex));
				this.ShowItem(inDisplayIndex);
			}
		}
		
		return inDisplayIndex < _achievementsList.Count;
	}
	private ListItemDataAchievementClass GetNewData(int inIndex) {
		var pondRewards = GameClass.Obj.PondData["rewards"];
		var gameData = GameClass.Obj.GameData;
		JSONClass achievementJson = _achievementsList[inIndex].AsObject;
		// Localisation keys append the index, so index 3 uses IDS_ACHIEVEMENT_NAME_3; the reward
		// entry is found in pond data by the achievement's rewards value.
		ListItemDataAchievementClass data = new ListItemDataAchievementClass(Loc.T(achievementJson["displayName"],"IDS_ACHIEVEMENT_NAME_"+inIndex), Loc.T(achievementJson["description"], "IDS_ACHIEVEMENT_DESC_"+inIndex), achievementJson["displayIcon"], pondRewards[achievementJson["rewards"]], gameData.GetAchievementProgress(inIndex), _achievementsRecentlyUnlocked.IsSet(inIndex));
		return data;
	}
}

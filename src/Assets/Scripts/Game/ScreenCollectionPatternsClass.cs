/*
 * Patterns collection list with two slots per pattern, a normal entry then a rare one. Both are
 * built from the same FishCollection bitmask. Patterns whose mask is zero are skipped without
 * using a slot. Items are added on a timer and reuse existing list items when the list is already
 * long enough.
 */
using UnityEngine;
using System.Collections;

using lib.locale;


public class ScreenCollectionPatternsClass : ScreenPanelListClass
{
	/// <summary>
	/// Alternates each step: false fills the normal slot, true the rare slot.
	/// </summary>
	bool _addRareNext;
	int _patternSearchIndex;

	protected override void Initialise()
	{
		_headerTitle = Loc.T("Patterns", "IDS_COLLECTION_PATTERNS_HEADER");
		base.Initialise();
	}

	protected override IEnumerator RefreshListItems(float inDelayTime)
	{
		yield return new WaitForSeconds(inDelayTime - CONSTANTDELAY);

		GameDataClass gameData = GameClass.Obj.GameData;
		uint[] fishCollectionData = gameData.FishCollection;
		uint patternMask = 0;

		_nextAddListItemIndex = 0;
		_patternSearchIndex = 0;
		_addRareNext = false;

		// _nextAddListItemIndex counts pattern pairs, not list items, so list items run at twice
		// its value.
		while (_nextAddListItemIndex < fishCollectionData.Length)
		{
			yield return new WaitForSeconds(CONSTANTDELAY);

			if (fishCollectionData.Length > _patternSearchIndex) {
				patternMask = fishCollectionData[_patternSearchIndex];
			}
			else {
				// Searching past the array's end ends the refresh early.
				yield break;
			}

			// While no colours, inc

			while (patternMask == 0 && (_patternSearchIndex + 1) < fishCollectionData.Length) {
				_patternSearchIndex++;
				patternMask = fishCollectionData[_patternSearchIndex];
			}

			if (patternMask != 0) {
				int recentCompleteIndex = GameClass.Obj.GameData.CollectionsRecentlyCompleted.IndexOf(_patternSearchIndex * 2 + ((_addRareNext) ? 1 : 0));
				bool collectionRecentlyCompleted = (recentCompleteIndex >= 0);
				AddCollectionPatternListItem(patternMask, collectionRecentlyCompleted);
			}

			// Both indices advance only after the rare slot, so the normal and rare passes read
			// the same pattern.
			if (_addRareNext) {
				_nextAddListItemIndex++;
				_patternSearchIndex++;
			}

			_addRareNext = !_addRareNext;
		}
	}

	private void AddCollectionPatternListItem(uint inPatternMask, bool inJustCompleted) {
		ListItemDataPatternClass data = new ListItemDataPatternClass(_patternSearchIndex, inPatternMask, _addRareNext, inJustCompleted);

		// True when the slot to fill is exactly the list's end. Normal slot n matches Count = 2n;
		// rare slot n matches Count = 2n+1, so (2n+1-1)*0.5 = n. E.g. n = 2 with Count 4 appends a
		// normal item.
		if (_nextAddListItemIndex == (ListCollection.Count - ((_addRareNext) ? 1 : 0)) * 0.5f) {
			ListItemCollectionPatternClass newItem = PrefabInstantiator.Obj.MakeListItemCollectionPattern().GetComponent<ListItemCollectionPatternClass>();
			newItem.transform.SetParent(ListCollection.transform, false);
			newItem.Data = data;
			ListCollection.AddItem(newItem, false);
		}
		else {
			// Normal entries sit at even indices and rare at odd: pattern pair 2 rare is index 5.
			int index = _nextAddListItemIndex * 2 + ((_addRareNext) ? 1 : 0);

            ListCollection.ReplaceData(index, data);
            ListCollection.ShowItem(index);
		}
	}
}

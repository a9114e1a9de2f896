/*
 * Egg list screen with MAX_EGG_SLOTS slots filled in ascending Egid order. A coroutine updates one
 * slot every CONSTANTDELAY, leaving slots past the last egg empty. It also updates a used/total
 * slot counter and a FULL warning. When this list is added on top of the new-egg popup, that popup
 * is removed from the navigator once the fade-in finishes. Obj is set in Initialise, so it is null
 * until the screen has initialised.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using lib.locale;

public class 
ScreenEggsClass : ScreenPanelListClass
{
    // public static
    public static ScreenEggsClass Obj;

	[SerializeField]
	protected Text _slotCounter;
	[SerializeField]
	protected Text _slotFullWarning;

	// protected functions
	
	override protected void
	Initialise()
	{
        Obj = this;
		_headerTitle = Loc.T("Egg List", "IDS_EGG_LIST_HEADER");
		base.Initialise();

        _slotFullWarning.text				= Loc.TU("FULL", "IDS_EGG_LIST_FULL");
	}

	override protected void
    FadeInComplete(ScreenNavigator.Direction direction, ScreenPanelBaseClass.Mode inMode)
    {       		
		base.FadeInComplete(direction, inMode);
        
		// The popup is removed only on an inward, additive fade whose previous screen is the
		// new-egg popup, so other routes here leave the stack alone.
		if(direction == ScreenNavigator.Direction.In
			&& inMode == ScreenPanelBaseClass.Mode.Add
			&& GameController.Obj.screenNavigator.CheckPreviousScreenType(typeof(PopupNewEggClass)))
        {
            PopupNewEggClass popupNewEgg = GameController.Obj.GetPopup<PopupNewEggClass>();
            GameController.Obj.screenNavigator.Remove(popupNewEgg);
        }
    }

    override protected IEnumerator 
    RefreshListItems(float inDelayTime)
    {
        yield return new WaitForSeconds(inDelayTime - CONSTANTDELAY);

		int    totalEggCount 	= 0;
        _nextAddListItemIndex = 0;
		
		GameDataClass gameData	= GameClass.Obj.GameData;

		List<EggDataClass> eggList	= gameData.EggList.OrderBy(o => o.Egid).ToList();

		// FULL shows when the list holds exactly 8 eggs, and is hidden otherwise if it is active.
		if(eggList.Count == 8)
			_slotFullWarning.gameObject.SetActive(true);
		else if(_slotFullWarning.gameObject.activeInHierarchy)
			_slotFullWarning.gameObject.SetActive(false);

		_slotCounter.text = eggList.Count + "/" + GameClass.MAX_EGG_SLOTS;

		while(_nextAddListItemIndex < GameClass.MAX_EGG_SLOTS) 
		{
        	yield return new WaitForSeconds(CONSTANTDELAY);

            ListItemDataEggClass data = new ListItemDataEggClass();

			// Slots past the last egg get data with no Egg, so they show as empty.
			if(_nextAddListItemIndex < eggList.Count)
			{
				EggDataClass thisEgg = eggList[_nextAddListItemIndex];
				data.Egg			= thisEgg;

				if(thisEgg != null)
					totalEggCount++;
			}

			// Slot number counts from 1.
			data.EggCount       = _nextAddListItemIndex + 1;
			// Only reuses existing items and never makes new ones, so the list must already hold
			// MAX_EGG_SLOTS items.
			ListCollection.ReplaceData(_nextAddListItemIndex, data);
			ListCollection.ShowItem(_nextAddListItemIndex);

			_nextAddListItemIndex++;
		}
	}
}

/*
 * Lists the patterns the player has dragon data for, as pairs of items, normal then rare, one per
 * nonzero entry of DragonCollection. A coroutine adds one item each CONSTANTDELAY. Three shared
 * fields act as a cursor across RefreshListItems, AddDragonPatternListItem,
 * PrepareToAddNextDragonPattern and FindNextDisplayableDragonIndex: _patternSearchIndex points
 * into DragonCollection, _addRareNext picks the half of the pair, and _nextAddListItemIndex counts
 * finished pairs. Zero entries are skipped, and StopListCoroutine ends the fill when the array
 * runs out.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using System;
using System.Collections;
using System.Collections.Generic;

using lib.locale;

public class 
ScreenDragonsPatternsClass : ScreenPanelListClass
{
    [SerializeField]
    private Text         _noDragonsMessageLabel;

    /// <summary>
    /// Toggles between the normal and rare item of the current pattern. The rare item is always
    /// added second.
    /// </summary>
    private bool	_addRareNext;
    private int		_patternSearchIndex;
		
	public 
    ScreenDragonsPatternsClass()
	{

	}

    override public void 
    SetActive(bool inActive, ScreenPanelBaseClass.Mode inMode)
    {
        base.SetActive(inActive, inMode);

        // The empty-state label shows only when every entry in DragonCollection is zero.
        _noDragonsMessageLabel.gameObject.SetActive(!HaveDragonsAscended());
    }

    override protected void
    Initialise()
    {
        _headerTitle = Loc.T("Patterns", "IDS_DRAGONS_PATTERNS_HEADER");
        base.Initialise();

        _noDragonsMessageLabel.text = Loc.T("You do not have any Dragons yet.\nAscend a Koi to attain a Dragon.", "IDS_SCREEN_DRAGONS_PATTERNS_NO_DRAGONS");
    }

    override protected IEnumerator
    RefreshListItems(float inDelayTime)
    {
       	// With nothing ascended the coroutine ends before any delay or list work.
       	if(!HaveDragonsAscended())
		{
			yield break;
		}

        // Subtracting CONSTANTDELAY here offsets the CONSTANTDELAY wait before the first item.
        yield return new WaitForSeconds(inDelayTime - CONSTANTDELAY);

        GameDataClass gameData = GameClass.Obj.GameData;
        uint[] dragonCollectionData = gameData.DragonCollection;            
        
        //.intializing things that we will alter outside this function
        _nextAddListItemIndex = 0;
        _patternSearchIndex  = 0;
        _addRareNext = false;
        
		// Moves the cursor past any leading zero entries before the first item is added.
		FindNextDisplayableDragonIndex();
		         
        while(_nextAddListItemIndex < dragonCollectionData.Length)
		{					
            yield return new WaitForSeconds(CONSTANTDELAY);

            AddDragonPatternListItem();
			PrepareToAddNextDragonPattern();
         }		
    }

    void 
    AddDragonPatternListItem()
    {
        GameDataClass gameData = GameClass.Obj.GameData;
        List<int> dragonCollectionsRecentlyCompleted = gameData.DragonCollectionsRecentlyCompleted;        
        uint[] dragonCollectionData = gameData.DragonCollection;

        // Same key as the colours screen uses for recently completed collections: pattern * 2 plus
        // 1 for rare.
        int typeIndex       = (_patternSearchIndex * 2) + (_addRareNext? 1 : 0);
        bool isCompletedNow = (dragonCollectionsRecentlyCompleted.IndexOf(typeIndex) >= 0);
        uint patternMask    = dragonCollectionData[_patternSearchIndex];

        ListItemDataPatternClass data = new ListItemDataPatternClass(_patternSearchIndex, patternMask, _addRareNext, isCompletedNow);

        // Items hold two per pattern, so this turns the item count into finished pairs. Example:
        // Count 4 with normal next gives 4 * 0.5 = 2. If this is pair 2, a new prefab is made.
        // After that normal item, Count 5 with rare next gives (5 - 1) * 0.5 = 2 again.
        if(_nextAddListItemIndex == (ListCollection.Count - (_addRareNext? 1 : 0)) * 0.5f)
        {
            // instantiate new one
            GameObject c = PrefabInstantiator.Obj.MakeListItemDragonPattern();
            ListItemDragonPatternClass listItemDragonPattern = c.GetComponent<ListItemDragonPatternClass>();
            listItemDragonPattern.transform.SetParent(ListCollection.transform);
            listItemDragonPattern.Data = data;
            ListCollection.AddItem(listItemDragonPattern, false, true);
        }
        else
        {
            // A reused item is addressed as pair * 2 plus the rare bit.
            int itemIndex = (_nextAddListItemIndex * 2) + (_addRareNext? 1 : 0);
            ListCollection.ReplaceData(itemIndex, data);
            ListCollection.ShowItem(itemIndex);
        }
    }


    void 
    PrepareToAddNextDragonPattern()
    {
        // The pattern index and pair count advance only after the rare half, so each pattern gets
        // both items before the next one is searched for.
        if(_addRareNext)
        {
            _nextAddListItemIndex++;
            _patternSearchIndex++;

            FindNextDisplayableDragonIndex();
        }
        _addRareNext = !_addRareNext;
    }


    void 
    FindNextDisplayableDragonIndex()
    {
        GameDataClass gameData = GameClass.Obj.GameData;
        uint[] dragonCollectionData = gameData.DragonCollection;        

        // Past the end, the fill stops instead of reading outside the array.
        if(_patternSearchIndex >= dragonCollectionData.Length)
        {
            StopListCoroutine();
            return;
        }

        uint currentPattern = dragonCollectionData[_patternSearchIndex];

        // dragonCollectionData includes 0 (unwanted) pattern types in it, which need to be skipped past
        while(currentPattern == 0)
        {
            ++_patternSearchIndex;
            if(_patternSearchIndex < dragonCollectionData.Length)
                currentPattern = dragonCollectionData[_patternSearchIndex];
            else
            {
                StopListCoroutine();
                break;
            }
        }
    }

    bool    
    HaveDragonsAscended()
    {
		GameDataClass gameData = GameClass.Obj.GameData;
        uint[] dragonCollectionData = gameData.DragonCollection;        

        for(int i=0; i < dragonCollectionData.Length; i++)            
        {
            if(dragonCollectionData[i] != 0)
            	return true;
		}

        return false;
    }
}

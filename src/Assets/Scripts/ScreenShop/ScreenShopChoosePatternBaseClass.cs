/*
 * Base for the koi pattern shop screens, which rebuilds its list from the player's FishCollection
 * each time the screen becomes active instead of reading the item table at initialisation. The
 * pattern range is split at the pond data's "firstCollectorsSkinIndex". Subclasses choose their
 * side of the split through IsCollectorsPattern and filter through ShouldIncludeInShop. Rows are
 * reused or created with the prefab matching each item's collector flag. Tapping a row hands its
 * data to the random koi screen and pushes that screen.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using lib.locale;
using SimpleJSON;
using UnityEngine;

//==============================================================================
public class ScreenShopChoosePatternBaseClass : ScreenShopCategoryBaseClass
{
    public ScreenShopChoosePatternBaseClass() : base() { }

    //==============================================================================
    public override void SetActive(bool inActive, Mode inMode)
    {
        base.SetActive(inActive, inMode);

        if (inActive)
        {
            // Rebuilt after base.SetActive on every activation, so the list reflects the current
            // FishCollection.
            _shopItemDatas = RefreshShopItems();
        }
    }

    //==============================================================================
    protected override IEnumerator RefreshListItems(float inDelayTime)
    {
        yield return new WaitForSeconds(inDelayTime - CONSTANTDELAY);
        int dataCount = 0;
        // Paced like the boost list: the first item shows at inDelayTime and each later one
        // CONSTANTDELAY after the previous. Existing rows are reused before new ones are made.
        int maxCount = _shopItemDatas.Count;

        while (dataCount < maxCount)
        {
            yield return new WaitForSeconds(CONSTANTDELAY);
            if (ListCollection.Count > dataCount)
            {
                ListCollection.ReplaceData(dataCount, _shopItemDatas[dataCount]);
                ListCollection.ShowItem(dataCount);
            }
            else
            {
                // Different list item types for Random and Collectors Koi
                ListItemRandomKoiBaseClass newItem;
                // Collector's items and normal items use different prefabs, chosen by the flag set
                // in RefreshShopItems.
                if (_shopItemDatas[dataCount].IsCollectorsPattern)
                {
                    newItem = PrefabInstantiator.Obj.MakeListItemRandomCollectorsKoi().GetComponent<ListItemRandomKoiCollectorsClass>();
                }
                else
                {
                    newItem = PrefabInstantiator.Obj.MakeListItemRandomNormalKoi().GetComponent<ListItemRandomKoiBaseClass>();
                }
                newItem.transform.SetParent(ListCollection.transform, false);
                newItem.Data = _shopItemDatas[dataCount];

                newItem.GetComponent<RipplingButtonClass>().RippleEndEvent = () =>
                {
                    ItemTriggered(newItem);
                };
                ListCollection.AddItem(newItem, false, true);
            }
            ++dataCount;
        }
    }

    //==============================================================================
    protected override List<ListItemDataShopItemClass> InitialiseShopItems()
    {
        // Returning null leaves _shopItemDatas null after Initialise; RefreshShopItems fills it on
        // activation.
        return null;    // This base class does not return shop items in this way; see RefreshShopItems() instead
    }

    //==============================================================================
    protected virtual List<ListItemDataShopItemClass> RefreshShopItems()
    {
        List<ListItemDataShopItemClass> results = new List<ListItemDataShopItemClass>();
        GameDataClass gameData = GameClass.Obj.GameData;
        uint[] fishCollection = gameData.FishCollection;
        int firstCollectorsPatternIndex = GameClass.Obj.PondData["firstCollectorsSkinIndex"].AsInt;

        // Collector's screens take indices from firstCollectorsSkinIndex to the last
        // FishCollection entry; other screens take indices from 0 to one below that index, both
        // ends inclusive. For example, with an index of 20 and 30 entries, the normal range is 0
        // to 19 and the collector's range is 20 to 29.
        int startIndex = IsCollectorsPattern()           ? firstCollectorsPatternIndex : 0;
        int endIndex   = IsCollectorsPattern() ? (fishCollection.Length - 1) : (firstCollectorsPatternIndex - 1);

        for (int i = startIndex; i <= endIndex; ++i)
        {
            uint patternMask = fishCollection[i];
            if (ShouldIncludeInShop(i, patternMask))
            {
                ListItemDataShopItemClass result = new ListItemDataShopItemClass();
                result.PatternIndex = i;
                result.PatternData = patternMask;
                result.IsCollectorsPattern = IsCollectorsPattern();
                results.Add(result);
            }
        }
        return results;
    }

    //==============================================================================
    protected override void ItemTriggered(ListItemDataShopItemClass inItemData)
    {
        ScreenShopRandomKoiClass screen = GameController.Obj.GetScreen<ScreenShopRandomKoiClass>();
        // The context is set before the push, so the random koi screen already has its item data
        // when it opens.
        screen.SetContext(inItemData);
        GameController.Obj.screenNavigator.Push(typeof(ScreenShopRandomKoiClass));
    }

    //==============================================================================
    protected virtual bool IsCollectorsPattern()
    {
        // Both defaults describe the normal side with nothing included; subclasses override them.
        return false;
    }

    //==============================================================================
    protected virtual bool ShouldIncludeInShop(int patternIndex, uint patternMask)
    {
        return false;
    }
}

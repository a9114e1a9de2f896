/*
 * Creates and tracks placed pond decorations. Each decoration's configuration is found by tid in
 * GameClass.Obj.ZenPondDecorationData, unwrapping a JSON array to its first element. Its sprites
 * come from an asset bundle, and its instance comes from a static pool and is parented under the
 * transform for its layer. The static _placedDecorationList is also the stacking order:
 * RemoveDecoration and the move methods rewrite each affected entry's z to its list index, and a
 * new decoration takes z equal to the current count. Static helpers handle picking at a point, the
 * neighbour search for reordering, essence and cash pricing, and pattern unlock lookups.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using SimpleJSON;

using AssetBundles;

public class ZenPondDecorationManagerClass : MonoBehaviour
{
    [SerializeField] private ZenPondDecorationClass _decorationPrefab;
    private static readonly Pool<ZenPondDecorationClass> _decorationPool = new Pool<ZenPondDecorationClass>();
    /// <summary>
    /// Static, so it is shared by every manager instance; list order is bottom-to-top stacking
    /// order.
    /// </summary>
    private static readonly List<ZenPondDecorationClass> _placedDecorationList = new List<ZenPondDecorationClass>();

    /// <summary>
    /// Indices into _layerList. FLOOR_LAYER is public because decorations use it to choose their
    /// drop effect.
    /// </summary>
    public const int FLOOR_LAYER = 2;
    private const int PATTERN_LAYER = 0;
    private const int ROCK_LAYER = 1;
    private const int MIDDLE_LAYER = 3;
    private const int TOP_LAYER = 4;
    private const int SURFACE_LAYER = 5;
    private const int ABOVE_SURFACE_LAYER = 6;
    private const int AIR_LAYER = 7;

    /// <summary>
    /// Indexed by the layer constants, so it needs eight entries for every layer string to resolve.
    /// </summary>
    [Header("Note: The order must be lowest layer to highest.")]
    [SerializeField] private List<Transform> _layerList;

    public const string SPRITE_ASSETBUNDLE_NAME = "zk2_server_decorations";

    //Data Keys
    private const string DECO_NAME_KEY = ZPDecorationDataKeys.NAME;
    private const string DECO_TAG_KEY = ZPDecorationDataKeys.TAG;
    private const string DECO_INDEX_KEY = ZPDecorationDataKeys.INDEX;
    private const string DECO_PATTERN_KEY = ZPDecorationDataKeys.PATTERN;
    private const string DECO_PEARL_PRICE_KEY = "pearlPrice";
    private const string DECO_ESSENCE_PRICE_KEY = ZPDecorationDataKeys.ESSENCE_BASE_PRICE;

    /// <summary>
    /// Returns null when the tid has no configuration or its entry resolves to null. Otherwise
    /// returns an active, initialised decoration that has been appended to _placedDecorationList. A
    /// new decoration has its record's z overwritten with the list count, so it goes on top.
    /// </summary>
    public ZenPondDecorationClass MakeDecoration(ZenPondDecorationDataClass inDecoData, bool isNewDecoration)
    {
        Dictionary<int, JSONNode> decorationData = GameClass.Obj.ZenPondDecorationData;
        ZenPondDecorationClass newDecoration = null;

        if (decorationData.ContainsKey(inDecoData.tid))
        {
            JSONNode inJson = CheckForAdditionalArray(decorationData[inDecoData.tid]);
            if (inJson == null)
            {
                return null;
            }
            string prefabName = inJson[ZPDecorationDataKeys.PREFAB].Value;

            // The pool returns null when it has nothing free; a fresh instance is then created and
            // registered with it.
            newDecoration = _decorationPool.Get();

            if (newDecoration == null)
            {
                newDecoration = GameObject.Instantiate(_decorationPrefab) as ZenPondDecorationClass;
                _decorationPool.Add(newDecoration, true);
            }
            else
            {
                newDecoration.gameObject.SetActive(true);
            }

            newDecoration.name = inJson[DECO_NAME_KEY].Value;

            string layer = inJson["layer"].Value;
            // A missing or unrecognised layer string falls back to the floor layer.
            int layerAt = FLOOR_LAYER;
            switch (layer)
            {
                case "pattern": layerAt = PATTERN_LAYER; break;
                case "rock": layerAt = ROCK_LAYER; break;
                case "floor": layerAt = FLOOR_LAYER; break;
                case "middle": layerAt = MIDDLE_LAYER; break;
                case "top": layerAt = TOP_LAYER; break;
                case "surface": layerAt = SURFACE_LAYER; break;
                case "aboveSurface": layerAt = ABOVE_SURFACE_LAYER; break;
                case "air": layerAt = AIR_LAYER; break;
                default: break;
            }

            Sprite[] spriteArray = GetSprites(prefabName);
            newDecoration.transform.SetParent(_layerList[layerAt]);
            // Extra sprites get the next one or two layer transforms when these exist. For
            // example, at aboveSurface (6) with three sprites and eight transforms, the second
            // sprite gets air (7) and the third gets null.
            Transform secondLayer = spriteArray[1] != null && layerAt + 1 < _layerList.Count ? _layerList[layerAt + 1] : null;
            Transform thirdLayer = spriteArray[2] != null && layerAt + 2 < _layerList.Count ? _layerList[layerAt + 2] : null;
            if (isNewDecoration)
            {
                //put it at the end of the list
                inDecoData.z = _placedDecorationList.Count;
            }
            newDecoration.Initialise(inDecoData, layerAt, spriteArray, secondLayer, thirdLayer);

            _placedDecorationList.Add(newDecoration);
        }

        return newDecoration;
    }

    /// <summary>
    /// Adds the record only if that same object is not already present. List.Contains uses
    /// reference equality here because the data class does not override Equals.
    /// </summary>
    public static void SavePlacedDecorationToGameData(ZenPondDecorationDataClass inData)
    {
        GameDataClass gameData = GameClass.Obj.GameData;
        if (!gameData.ZenPondDecorationPlacements.Contains(inData))
        {
            gameData.PlaceDecoration(inData);
        }
    }

    /// <summary>
    /// inTid must be a key of the decoration data, because the dictionary indexer is used directly.
    /// </summary>
    private static string GetPrefabName(int inTid)
    {
        string prefabName = null;

        Dictionary<int, JSONNode> decorationData = GameClass.Obj.ZenPondDecorationData;
        JSONNode inJson = CheckForAdditionalArray(decorationData[inTid]);
        if (inJson == null)
        {
            return null;
        }
        prefabName = inJson[ZPDecorationDataKeys.PREFAB].Value;

        return prefabName;
    }

    public static Sprite[] GetSprites(int inTid)
    {
        Sprite[] spriteArray = null;
        string prefabName = GetPrefabName(inTid);
        if (!string.IsNullOrEmpty(prefabName))
        {
            spriteArray = GetSprites(prefabName);
        }

        return spriteArray;
    }

    /// <summary>
    /// A prefab name of the form base_N loads sprites base_1 to base_N into slots 0 to N-1, so
    /// shell_2 fills slots 0 and 1 and leaves slot 2 null. A name with no underscore loads one
    /// sprite using the whole name. The text after the first underscore must parse as the count,
    /// and N can be at most 3.
    /// </summary>
    public static Sprite[] GetSprites(string inPrefabName)
    {
        Sprite[] spriteArray = new Sprite[3];
        int idx = inPrefabName.IndexOf("_");
        if (idx != -1)
        {
            int spriteCount = int.Parse(inPrefabName.Substring(idx + 1));
            inPrefabName = inPrefabName.Substring(0, idx);
            for (int i = 0; i < spriteCount; ++i)
            {
                spriteArray[i] = AssetBundleManager.LoadSprite(SPRITE_ASSETBUNDLE_NAME, inPrefabName + "_" + (i + 1));
            }
        }
        else
        {
            spriteArray[0] = AssetBundleManager.LoadSprite(SPRITE_ASSETBUNDLE_NAME, inPrefabName);
        }
        return spriteArray;
    }

    #region Price Getters

    /// <summary>
    /// Returns the store's localised price for a cash item. Returns null when the item is not a
    /// cash item, or when no product matches its store identifier; the second case is also reported
    /// through GameClass.HandleError.
    /// </summary>
    public static string GetIapLocalisedPrice(int inTid)
    {
        string iapLocalisedPrice = null;

        JSONNode inJson = CheckForAdditionalArray(GameClass.Obj.ZenPondDecorationData[inTid]);

        bool isCashItem = IsCashItem(inJson);
        if (isCashItem)
        {
            string curIAPname = (string)inJson[ZPDecorationDataKeys.IAP_ID];
            lib.inGameStore.ProductClass iAPData = InAppPurchaseStore.GetProductByIdentifier(curIAPname);
            if (iAPData != null)
            {
                iapLocalisedPrice = iAPData.LocalizedPrice;
            }
            else
            {
                GameClass.HandleError("Couldn't find decoration cash product " + curIAPname, true);
            }
        }
        else
        {
        }

        return iapLocalisedPrice;
    }

    /// <summary>
    /// Returns NULL if there's no Essence Price Key. 
    /// Probably means you can't buy this item with essence
    /// </summary>
    /// <param name="inTid"></param>
    /// <returns></returns>
    public static int? GetEssencePriceAsInt(int inTid)
    {
        int? intPrice = null;

        JSONNode inJson = CheckForAdditionalArray(GameClass.Obj.ZenPondDecorationData[inTid]);

        if (inJson.ContainsKey(DECO_ESSENCE_PRICE_KEY))
        {
            int numberBought;
            if (GameClass.Obj.GameData.DecorationsOwned.TryGetValue(inTid, out numberBought))
            {
                //carry on
            }
            else
            {
                numberBought = 0;
            }
            intPrice = inJson[DECO_ESSENCE_PRICE_KEY].AsInt;
            for (int i = 0; i < numberBought; ++i)
            {
                // Stops at int.MaxValue once the next doubling would overflow.
                if (intPrice.Value > int.MaxValue / 2)
                {
                    intPrice = int.MaxValue;
                    break;
                }
                intPrice *= 2;
            }

            int maxPrice = GameClass.Obj.ItemData["MaxDecoEssencePrice"].AsInt;
            if (intPrice.HasValue && intPrice.Value > maxPrice)
            {
                intPrice = maxPrice;
            }
        }
        return intPrice;
    }

    /// <summary>
    /// The same price as text, or null when the item has no essence price.
    /// </summary>
    public static string GetEssencePrice(int inTid)
    {
        string stringPrice = null;

        int? intPrice = GetEssencePriceAsInt(inTid);

        if (intPrice.HasValue)
        {
            stringPrice = intPrice.Value.ToString();
        }

        return stringPrice;
    }
    #endregion

    /// <summary>
    /// Walks backwards so removals do not shift entries still to be visited. Each decoration is
    /// hidden and returned to the pool; saved game data is not touched.
    /// </summary>
    public void ClearAllDecorations()
    {
        for (int i = _placedDecorationList.Count - 1; i >= 0; --i)
        {
            var deco = _placedDecorationList[i];
            _placedDecorationList.Remove(deco);
            deco.gameObject.SetActive(false);
            _decorationPool.Release(deco);
        }
    }

    /// <summary>
    /// A decoration that is not in the list is ignored.
    /// </summary>
    public void RemoveDecoration(ZenPondDecorationClass inDecoration)
    {
        if (_placedDecorationList != null)
        {
            if (_placedDecorationList.Contains(inDecoration))
            {
                var idx = _placedDecorationList.IndexOf(inDecoration);
                _placedDecorationList.Remove(inDecoration);
                inDecoration.gameObject.SetActive(false);
                _decorationPool.Release(inDecoration);

                // Entries after the removed one have slid down one place and are renumbered.
                // Removing index 1 from five entries moves the old 2, 3 and 4 to 1, 2 and 3, and
                // their z is set to match.
                for (int i = _placedDecorationList.Count - 1; i >= idx; --i)
                {
                    //update z to the index so decos remain in a stackable order
                    _placedDecorationList[i].SetZByIndex = i;
                }
            }
        }
    }

    //test whether a given position is over a decoration
    public static Transform GetNearestDecorationFromPosition(Vector2 inPosition)
    {
        // Among decorations whose radius contains the point (measured in x and y only), the one
        // with the lowest HighestZ wins. Returns null when no decoration contains the point.
        Transform nearestDeco = null;
        float nearestZ = 0f;
        for (int i = _placedDecorationList.Count - 1; i >= 0; --i)
        {
            if (_placedDecorationList[i] != null)
            {
                var deco = _placedDecorationList[i];

                var distance = Vector2.Distance(deco.transform.position, inPosition);
                var highestZOfDecoration = deco.HighestZ;
                if (distance < deco.Radius)
                {
                    if (nearestDeco == null || highestZOfDecoration <  nearestZ)
                    {
                        nearestZ = highestZOfDecoration;
                        nearestDeco = deco.transform;
                    }
                }
            }
        }

        return nearestDeco;
    }

    #region Reordering stuff
    /// <summary>
    /// Scans upward from the selected decoration for the first one that overlaps it and shares a
    /// layer; returns null if none does.
    /// </summary>
    public static int? IndexOfNextDecorationAbove(ZenPondDecorationClass inSelectedDeco)
    {
        int? nextIndex = null;

        int selectedDecoIdx = _placedDecorationList.IndexOf(inSelectedDeco);

        for (int i = selectedDecoIdx + 1; i < _placedDecorationList.Count; ++i)
        {
            if (CheckDecorationsProximityAndLayerGroup(inSelectedDeco, _placedDecorationList[i]))
            {
                nextIndex = i;
                break;
            }
        }

        return nextIndex;
    }

    /// <summary>
    /// The same search, scanning downward.
    /// </summary>
    public static int? IndexOfNextDecorationBelow(ZenPondDecorationClass inSelectedDeco)
    {
        int? nextIndex = null;

        int selectedDecoIdx = _placedDecorationList.IndexOf(inSelectedDeco);

        for (int i = selectedDecoIdx - 1; i >= 0; --i)
        {
            if (CheckDecorationsProximityAndLayerGroup(inSelectedDeco, _placedDecorationList[i]))
            {
                nextIndex = i;
                break;
            }
        }

        return nextIndex;
    }

    /// <summary>
    /// Example: the selected decoration is at 2 and the next overlapping one above is at 5. Entries
    /// 3, 4 and 5 move down to 2, 3 and 4, then the selected one goes to 5, just above that
    /// decoration. Non-overlapping decorations in between also shift down one place, and every
    /// moved entry's z matches its new index.
    /// </summary>
    public static void MoveDecorationUp(ZenPondDecorationClass inSelectedDeco)
    {
        int? nextIndex = IndexOfNextDecorationAbove(inSelectedDeco);

        if (nextIndex != null)
        {
            // move the selected deco up z index
            var decoIdx = _placedDecorationList.IndexOf(inSelectedDeco);
            var swapLimit = (int)nextIndex;
            // Ascending order overwrites the selected decoration's slot first; the selected
            // decoration is held in inSelectedDeco and written last.
            for (int i = decoIdx; i < swapLimit; ++i)
            {
                ShiftDecorationZ(_placedDecorationList[i + 1], i);
            }
            ShiftDecorationZ(inSelectedDeco, swapLimit);
        }
    }

    /// <summary>
    /// Mirror of MoveDecorationUp: the entries between the selected decoration and the next
    /// overlapping one below move up one slot, and the selected one takes the lowest of those
    /// slots.
    /// </summary>
    public static void MoveDecorationDown(ZenPondDecorationClass inSelectedDeco)
    {
        int? nextIndex = IndexOfNextDecorationBelow(inSelectedDeco);

        if (nextIndex != null)
        {
            // move the selected deco down z index
            var decoIdx = _placedDecorationList.IndexOf(inSelectedDeco);
            var swapLimit = (int)nextIndex;
            for (int i = decoIdx; i > swapLimit; --i)
            {
                ShiftDecorationZ(_placedDecorationList[i - 1], i);
            }
            ShiftDecorationZ(inSelectedDeco, swapLimit);
        }
    }

    /// <summary>
    /// Writes straight into the list slot without removing the old occupant. Callers must therefore
    /// overwrite each slot only after its content has been copied elsewhere.
    /// </summary>
    private static void ShiftDecorationZ(ZenPondDecorationClass inDeco, int inNewZIndex)
    {
        _placedDecorationList[inNewZIndex] = inDeco;
        //update z to the index so decos remain in a stackable order
        inDeco.SetZByIndex = inNewZIndex;
    }

    /// <summary>
    /// True when the two circles overlap and the two layer ranges share an index. A decoration
    /// covers LayerIndex up to LayerIndex + NumberOfLayers - 1. A rock (1) with three sprites
    /// covers 1 to 3, so it groups with a single-sprite middle decoration (3) but not with a top
    /// one (4).
    /// </summary>
    private static bool CheckDecorationsProximityAndLayerGroup(ZenPondDecorationClass inSelectedDeco, ZenPondDecorationClass inDecoToCheck)
    {
        bool proximityCheck = false;

        //get the square of the sum of the distance check to avoid having to SzalviVoot distance (better performance)
        var distanceCheck = Mathf.Pow(inDecoToCheck.Radius + inSelectedDeco.Radius, 2f);
        var distanceSquared = (Mathf.Pow(inDecoToCheck.x - inSelectedDeco.x, 2f) + Mathf.Pow(inDecoToCheck.y - inSelectedDeco.y, 2f));
        if (distanceSquared < distanceCheck)
        {
            int loopItSelf = inSelectedDeco.NumberOfLayers;
            int loopDeco = inDecoToCheck.NumberOfLayers;
            for (int selfLayers = 0, bothLayers = 0; selfLayers < loopItSelf; ++selfLayers)
            {
                for (bothLayers = 0; bothLayers < loopDeco; ++bothLayers)
                {
                    if (inSelectedDeco.LayerIndex + selfLayers == inDecoToCheck.LayerIndex + bothLayers)
                    {
                        proximityCheck = true;
                        // Leaves only the inner loop. The outer loop keeps running, but the result
                        // cannot go back to false.
                        break;
                    }
                }
            }
        }
        return proximityCheck;
    }
    #endregion

    #region JSON Data Checking
    public static JSONNode CheckForAdditionalArray(JSONNode inNode)
    {
        if (inNode.AsArray != null)
        {
            return inNode[0];
        }
        return inNode;
    }

    public static bool IsCashItem(int inTid)
    {
        JSONNode inJson = CheckForAdditionalArray(GameClass.Obj.ZenPondDecorationData[inTid]);
        return IsCashItem(inJson);
    }

    /// <summary>
    /// Only the presence of the cash price key counts, whatever its value.
    /// </summary>
    public static bool IsCashItem(JSONNode inJson)
    {
        return inJson.ContainsKey(ZPDecorationDataKeys.CASH_PRICE);
    }

    /// <summary>
    /// Returns the index field of a decoration whose pattern unlock id matches, or null if none
    /// does. If several match, the one returned depends on the dictionary's enumeration order.
    /// </summary>
    public static int? GetUnlockedDecorationTid(int inPatternId)
    {
        int? tid = null;

        Dictionary<int, JSONNode> decorationData = GameClass.Obj.ZenPondDecorationData;
        foreach (var jsonNode in decorationData.Values)
        {
            JSONNode inJson = CheckForAdditionalArray(jsonNode);
            if (inJson.ContainsKey(DECO_PATTERN_KEY) && inJson[DECO_PATTERN_KEY].AsInt == inPatternId)
            {
                tid = inJson[DECO_INDEX_KEY].AsInt;
                break;
            }
        }

        return tid;
    }

    #endregion
}

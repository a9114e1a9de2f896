/*
 * Holds data for one decoration row: its raw JSON and whether it should glow as a promotion.
 */
using UnityEngine;
using SimpleJSON;

public class ListItemDataDecorationClass : ListItemDataBaseClass
{
    public readonly JSONNode JsonData;
    public readonly bool Glow;

    public ListItemDataDecorationClass(JSONNode inJson, bool inPromotionGlow)
    {
        JsonData = inJson;
        Glow = inPromotionGlow;
    }
}

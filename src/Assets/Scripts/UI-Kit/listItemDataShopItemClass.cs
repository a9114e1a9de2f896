/*
 * Plain data for one shop item row; it has no constructor, so callers fill each field.
 */
using UnityEngine;

public class ListItemDataShopItemClass : ListItemDataBaseClass
{
    public string Id;
    public string Label;
    public int Price;
    public int Duration;
    public int Increase;
    public int PatternIndex;
    public uint PatternData;
    public float PriceLabel;
    public bool IsCollectorsPattern;
    public bool IsUnlocked;
    public Sprite Icon;
}

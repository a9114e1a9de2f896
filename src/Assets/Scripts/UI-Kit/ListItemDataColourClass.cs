/// <summary>
/// Holds data for one colour-collection entry: a pattern, a colour index packing body type and
/// colour, and whether it was collected as koi or dragon.
/// </summary>
public class ListItemDataColourClass : ListItemDataBaseClass
{
    public int PatternIndex;
    public int ColourIndex;
    public CollectionStatus CollectStatus;

    public enum CollectionStatus
    {
        NONE,
        KOI_COLLECTED,
        DRAGON_COLLECTED
    }

    public ListItemDataColourClass(int inPatternIndex, int inColourIndex, CollectionStatus inCollectStatus)
    {
        PatternIndex = inPatternIndex;
        ColourIndex = inColourIndex;
        CollectStatus = inCollectStatus;
    }
}

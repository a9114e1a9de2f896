/// <summary>
/// Holds data for one pattern row: its index, a bit mask, whether it is rare, and whether it was
/// just completed.
/// </summary>
public class ListItemDataPatternClass : ListItemDataBaseClass
{
    public int Index;
    public uint PatternMask;
    public bool Rare;
    public bool JustCompleted;

    public ListItemDataPatternClass(int inIndex, uint inPatternMask, bool inRare, bool inJustCompleted)
    {
        Index = inIndex;
        PatternMask = inPatternMask;
        Rare = inRare;
        JustCompleted = inJustCompleted;
    }
}    

/// <summary>
/// Plain data pairing an egg with a count for an egg list row.
/// </summary>
public class ListItemDataEggClass : ListItemDataBaseClass
{
    public EggDataClass Egg;
    public int EggCount;
}

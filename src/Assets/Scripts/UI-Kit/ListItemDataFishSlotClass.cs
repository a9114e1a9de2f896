/// <summary>
/// Holds data for one fish slot row: the fish's genetics and whether the slot is unlocked.
/// </summary>
public class ListItemDataFishSlotClass : ListItemDataBaseClass
{
	public GeneticsClass Genetics;
	public bool Unlocked;

    public ListItemDataFishSlotClass(GeneticsClass inGenetics, bool inUnlocked)
    {
        Genetics = inGenetics;
        Unlocked = inUnlocked;
    }
}

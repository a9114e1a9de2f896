/*
 * Holds plain data for one achievement row. Progress is exactly 1.0 when complete, and the row
 * clears JustUnlocked after first showing it.
 */
using System;
using SimpleJSON;

public class ListItemDataAchievementClass : ListItemDataBaseClass
{
    public String Name;
    public String Description;
    public String Icon;
    public JSONNode Rewards;
    public float Progress;
    public bool JustUnlocked;

    public ListItemDataAchievementClass(String inName, String inDescription, String inIcon, JSONNode inRewards, float inProgress, bool inJustUnlocked)
    {
        Name = inName;
        Description = inDescription;
        Icon = inIcon;
        Rewards = inRewards;
        Progress = inProgress;
        JustUnlocked = inJustUnlocked;
    }
}

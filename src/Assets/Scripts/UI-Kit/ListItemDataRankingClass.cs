/*
 * Holds data for one ranking row: numeric id, uid, thumbnail url, label, score, whether the row is
 * the player, and whether an add button appears, which is off by default.
 */
using System;

public class ListItemDataRankingClass : ListItemDataBaseClass
{
    public int Id;
    public string Uid;
    public string ThumbnailUrl;
    public String Label;
    public int Score;
    public bool IsPlayer;
    public bool HasAddButton;

    public ListItemDataRankingClass(int inId, string inUid, string inThumbnailUrl, String inLabel, int inScore, bool inIsPlayer, bool inHasAddButton = false)
    {
        Id = inId;
        Uid = inUid;
        ThumbnailUrl = inThumbnailUrl;
        Label = inLabel;
        Score = inScore;
        IsPlayer = inIsPlayer;
        HasAddButton = inHasAddButton;
    }
}

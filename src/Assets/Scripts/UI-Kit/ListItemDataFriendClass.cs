/*
 * Holds data for one friend row: the action button label, whether delete is shown, name, id, image
 * url, and an optional profile and sprite. An Id equal to the invite-friends id makes the row the
 * invite entry.
 */
using UnityEngine;
using System;

public class ListItemDataFriendClass : ListItemDataBaseClass
{
    public String ActionLabel;
    public bool ShowDelete;
    public String Name;
    public String Id;
    public String ImageUrl;
    public UserProfileClass UserProfile;
    public Sprite ProfileSprite;


    public ListItemDataFriendClass(String inActionLabel, bool inShowDelete, String inName, String inId, String inImageUrl, UserProfileClass inUserProfile = null, Sprite inProfileSprite = null)
    {
        ActionLabel = inActionLabel;
        ShowDelete = inShowDelete;
        Name = inName;
        Id = inId;
        ImageUrl = inImageUrl;
        UserProfile = inUserProfile;
        ProfileSprite = inProfileSprite;
    }
}

/*
 * Friends ranking screen built on the list panel. When the server friends data is ready, the
 * handler unsubscribes itself and resets the list. It then merges the friends' JSON entries with
 * an entry for the player, sorts them by score in descending order, and adds one ranking item per
 * entry. Display names and pictures come from social friend data first, then the player's own
 * data, then server friend profiles. With no friends data only the player's row is shown. An "add
 * a friend" row is appended while the list holds at most MAX_RANKED_FRIENDS rows.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using System.Linq;

using UnityEngine;
using UnityEngine.UI;

using SimpleJSON;

using lib.utils;
using lib.locale;


public class ScreenRankingBaseClass : ScreenPanelListClass
{
	[SerializeField] protected Text _headingLabel;		//Rich text is enabled meaning {} is a markup item... adding a code for it.
	[SerializeField] protected Text _subHeadingLabel;
	
	[SerializeField] private GameObject _gameCenterButtonGroup;		// these are a bit hokey being held in this class, but it's the safest place for them right now.
	[SerializeField] private GameObject _gpgsButtonGroup;
	[SerializeField] private GameObject _amzButtonGroup;
	
	[SerializeField] private GameObject _rankingListItemPrefab;

	/// <summary>
	/// Static and not readonly. With 20, the add row is appended when the list has 20 or fewer
	/// rows, since the check is Count &lt; 21.
	/// </summary>
	protected static int MAX_RANKED_FRIENDS = 20;	// Affects both the prefab list and the dragon point bar positioning.

	
	
	/// <summary>
	/// Replaces the base staggered reveal: this coroutine only waits one frame and calls ShowItem
	/// on no item.
	/// </summary>
	protected override IEnumerator RefreshListItems(float inDelayTime)
	{
        yield return null;
    }


	protected override void Initialise()
	{
		base.Initialise();
		
		_headingLabel.text = Loc.T("Friends Ranking", "IDS_FRIENDS_RANKING_HEADING");	//hard-coded values here because of the {}'s
		_subHeadingLabel.text = Loc.T("Ranked by dragon points", "IDS_GLOBAL_RANKING_SUBHEADING");
	}
	
	
	protected virtual void PopulateListWithFriendsDataEventHandler(object sender, EventArgs e)
	{
		GameClass gameClass = GameClass.Obj;
		GameDataClass gameData = gameClass.GameData;

		// Unsubscribing first makes this a one-shot handler; FriendAdded subscribes it again
		// before each new request.
		GameClass.Obj.ServerFriendsDataReadyEvent -= PopulateListWithFriendsDataEventHandler;
		
		// Runs before any rows are added, on both the friends path and the no-friends path.
		ListCollection.RunTimeReset();
		
		FacebookClass facebookClass = FacebookClass.Obj;
		
		if(gameClass.ServerFriendsData != null && gameClass.ServerFriendsData.Count > 0)
		{
			List<JSONClass> sortedFriendsDataList = new List<JSONClass>();
			
			foreach(JSONClass entry in gameClass.ServerFriendsData)
			{
				sortedFriendsDataList.Add(entry);
			}

			// The player goes in as an extra JSON entry with the current dragon points and a
			// player flag, so it sorts among the friends. For example, friends with 50 and 10 and
			// a player with 30 rank as 50, 30 (player), 10.
			JSONClass player = new JSONClass();
			player["uid"] = facebookClass.Uid;
			player["fbid"] = facebookClass.SocialPlatformUid;
			player["score"].AsInt = gameData.DragonPoints;
			player["player"].AsBool = true;
			
			sortedFriendsDataList.Add(player);
			
			// OrderByDescending is a stable sort. A player tied with a friend therefore lands
			// after that friend, because the player entry was appended last.
			List<JSONClass> sortedByScoreList = sortedFriendsDataList.OrderByDescending(o => o["score"].AsInt).ToList();
			
			for(int i = 0; i < sortedByScoreList.Count; ++i)
			{
				string friendsUid = sortedByScoreList[i]["fbid"];
				string serverUid = sortedByScoreList[i]["uid"];

				// Linear search of FriendsPlatformUids for this entry's fbid. The found index is
				// then used in FriendsSocialDataList, so the two lists must stay parallel.
				int nameIndex = -1;

				if(facebookClass != null && friendsUid != null)
				{
					for(int j = 0; j < facebookClass.FriendsPlatformUids.Count; ++j)
					{
						if(facebookClass.FriendsPlatformUids[j] == friendsUid)
						{
							nameIndex = j;
							break;
						}
					}
				}

				UserProfileClass friendsSocialData = (nameIndex == -1) ? null : facebookClass.FriendsSocialDataList[nameIndex];

				// Fallback name for entries that match no social friend, are not the player and
				// have no valid server profile name.
				string name = Loc.T("A friend", "IDS_A_FRIEND");
				string pictureUrl = string.Empty;

				if(friendsSocialData != null)
				{
					name = friendsSocialData.Name;
					pictureUrl = friendsSocialData.PictureUrl;
				}
				else if(sortedByScoreList[i]["uid"].Value == facebookClass.Uid)
				{
					// Reached only when no social data matched. The player's picture prefers
					// MyPictureURL, then the stored profile picture, and otherwise stays empty.
					name = Loc.T("You", "IDS_YOU");

					pictureUrl = GameFriendsClass.IsValidFriendProperty(facebookClass.MyPictureURL) ? facebookClass.MyPictureURL : (GameFriendsClass.IsValidFriendProperty(gameData.PlayerProfile.PictureUrl) ? gameData.PlayerProfile.PictureUrl : string.Empty);
				}
				else
				{
					UserProfileClass serverUserProfile = gameData.GetFriend(serverUid);
					
					if(serverUserProfile != null)
					{
						if (GameFriendsClass.IsValidFriendProperty(serverUserProfile.Name))
							name = serverUserProfile.Name;
						
						if(GameFriendsClass.IsValidFriendProperty(serverUserProfile.PictureUrl))
							pictureUrl = serverUserProfile.PictureUrl;
					}
				}

				// The rank is the 1-based position after sorting. The player flag is true only
				// when the entry has a "player" value that reads as true, which the added player
				// entry sets.
				ListItemDataRankingClass item = new ListItemDataRankingClass(i + 1, serverUid, pictureUrl, name, sortedByScoreList[i]["score"].AsInt, sortedByScoreList[i]["player"] != null && sortedByScoreList[i]["player"].AsBool, false);

				ListItemRanking listItem = ((GameObject)GameObject.Instantiate(_rankingListItemPrefab)).GetComponent<ListItemRanking>();
				listItem.transform.SetParent(ListCollection.transform);
				// SetParent keeps the world transform by default, which can change the local
				// scale, so the scale is reset after parenting.
				listItem.transform.localScale = Vector3.one;
				listItem.Data = item;
				
				ListCollection.AddItem(listItem, false, true);
			}
		}
		else
		{
			// With no friends data, a single rank-1 row is made for the player. It uses
			// MyPictureURL directly, without the validity checks used above.
			ListItemDataRankingClass item = new ListItemDataRankingClass(1, facebookClass.Uid, facebookClass.MyPictureURL, Loc.T("You", "IDS_YOU"), gameData.DragonPoints, true, false);

			ListItemRanking listItem = ((GameObject)GameObject.Instantiate(_rankingListItemPrefab)).GetComponent<ListItemRanking>();
			listItem.transform.SetParent(ListCollection.transform);
			listItem.transform.localScale = Vector3.one;
			listItem.Data = item;
			
			ListCollection.AddItem(listItem, false, true);
		}
		
		if(ListCollection.Count < MAX_RANKED_FRIENDS + 1)
			InsertAddFriendListItem();
	}
	
	
	protected void InsertAddFriendListItem()
	{
		// The add row takes the next rank (Count + 1), has an empty uid and picture and a zero
		// score, and sets the last flag, which the other rows leave false.
		ListItemDataRankingClass item = new ListItemDataRankingClass(ListCollection.Count + 1, string.Empty, string.Empty, Loc.T("Add a friend", "IDS_ADD_A_FRIEND"), 0, false, true);

		ListItemRanking listItem = ((GameObject)GameObject.Instantiate(_rankingListItemPrefab)).GetComponent<ListItemRanking>();
		listItem.transform.SetParent(ListCollection.transform);
		listItem.transform.localScale = Vector3.one;
		listItem.Data = item;
		
		ListCollection.AddItem(listItem, false, true);
	}
	
	
	protected void FriendAdded()
	{
		// The handler is subscribed before the request, so a ready event raised during the call is
		// still handled.
		GameClass.Obj.ServerFriendsDataReadyEvent += PopulateListWithFriendsDataEventHandler;
		GameClass.Obj.GetServerFriendsData(7);
	}

	public void LeaderboardsButtonHandler()
	{
		GameServicesClass.ShowLeaderboard();
	}

}

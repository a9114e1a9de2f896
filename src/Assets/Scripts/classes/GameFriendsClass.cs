/*
 * Runs the add-friend and remove-friend flows through alerts and server calls. Adding checks
 * connectivity, hooks two handlers to the game data's friend events, shows a waiting alert, then
 * asks the server to add the friend. Whichever event arrives first unhooks both handlers and shows
 * either a success alert or an invite prompt. Removing first asks for confirmation and keeps the
 * uid in a static field, which the yes handler later reads to update the server and the local
 * data.
 */
using UnityEngine;
using SimpleJSON;
using lib;
using lib.locale;
using lib.utils;
using AssetBundles;

public static class GameFriendsClass
{
	// Public interface

	public static UnityEngine.Events.UnityAction FriendAddedCallback;

	// Public methods

	public static void AddFriend(string inFriendSocialId)
	{
		if(Application.internetReachability == NetworkReachability.NotReachable)
		{
			string title = Loc.T("Cannot add friend", "IDS_ADD_FRIEND_UNAVAILABLE_TITLE");
			string message = Loc.T("Please connect to the Internet before adding friends.", "IDS_ADD_FRIEND_NO_NETWORK_MESSAGE");
			AlertManager.ShowAlertOk(message, title, AlertClass.Type.ALERT_STOP, null);
			return;
		}

		// The handlers are hooked before the server request so that a quick reply is not missed.
		// Each call adds one pair, and each handler run removes one pair.
		GameClass.Obj.GameData.EVENT_FRIEND_DATA_UPDATED += FriendAddedHandler;
		GameClass.Obj.GameData.EVENT_FRIEND_NOT_PLAYER += FriendNotPlayerHandler;
		AlertManager.ShowWaitingForServerAlert(Loc.T("Retrieving friends data...", "IDS_WFS_GET_FRIENDS_DATA"), null, 10.0f);
		GameClass.Obj.ServerPhp.UpdateServerFriendsDataAdd(inFriendSocialId);
	}
	
	public static void RemoveFriend(UserProfileClass inFriendProfile)
	{
		RemoveFriend(inFriendProfile.Name, inFriendProfile.Uid);
	}
	
	public static void RemoveFriend(string inFriendName, string inFriendUid)
	{
		// Only one pending removal is held. A second call before the first confirmation is
		// answered overwrites the uid.
		_friendUidToRemove = inFriendUid;
		AlertManager.ShowAlertYesNo(Loc.T("Would you like to remove '" + inFriendName + "' from your friend's list?", "IDS_ADD_FRIEND_ASK_REMOVE", new string[] {inFriendName}), Loc.T("Remove friend?", "IDS_ADD_FRIEND_ASK_REMOVE_TITLE"), AlertClass.Type.ALERT_STOP, RemoveFriendYesHandler);
	}

	public static bool IsValidFriendProperty(string inProperty)
	{
		// Whitespace-only strings count as valid; only null and "" are rejected.
		return (inProperty != null && inProperty != string.Empty)? true : false;
	}

	// Private methods

	static void RemoveFriendYesHandler()
	{
		// Connectivity is checked again at confirmation time. If this check fails, the stored uid
		// stays set but nothing is sent.
		if(Application.internetReachability == NetworkReachability.NotReachable)
		{
			string title = Loc.T("Cannot remove friend", "IDS_ADD_FRIEND_UNAVAILABLE_TITLE");
			string message = Loc.T("Please connect to the Internet before removing friends.", "IDS_ADD_FRIEND_NO_NETWORK_MESSAGE");
			AlertManager.ShowAlertOk(message, title, AlertClass.Type.ALERT_STOP, null);
			return;
		}

		// Do remove friend
		GameClass.Obj.ServerPhp.UpdateServerFriendsDataRemove(_friendUidToRemove);
		GameClass.Obj.GameData.RemoveFriendDataByUid(_friendUidToRemove);
	}
	
	static void FriendAddedHandler(FriendDataEventArgs e)
	{
		GameClass.Obj.GameData.EVENT_FRIEND_DATA_UPDATED -= FriendAddedHandler;
		GameClass.Obj.GameData.EVENT_FRIEND_NOT_PLAYER -= FriendNotPlayerHandler;
		AlertManager.HideWaitingForServerAlert();

		UserProfileClass profile = e.UserProfile;
		string friendName = profile.Name;
		
		// Show success message
		if(friendName == null || friendName.Length == 0)
		{
			AlertManager.ShowAlertOk(Loc.T("You have added\nyour friend to Zen Koi 2", "IDS_ADD_FRIEND_UNKNOWN_SUCCESS_MESSAGE", new string[] {"Zen Koi 2"}) + " ", Loc.T("Success!", "IDS_SUCCESS"), AlertClass.Type.ALERT_SUCCESS, FriendAddedCallback);
		}
		else
		{
			AlertManager.ShowAlertOk(Loc.T("You have added\n" + friendName, "IDS_ADD_FRIEND_SUCCESS_MESSAGE", new string[] {friendName}), Loc.T("Success!", "IDS_SUCCESS"), AlertClass.Type.ALERT_SUCCESS, FriendAddedCallback);
		}
	}
	
	static void FriendNotPlayerHandler(FriendDataEventArgs e)
	{
		GameClass.Obj.GameData.EVENT_FRIEND_DATA_UPDATED -= FriendAddedHandler;
		GameClass.Obj.GameData.EVENT_FRIEND_NOT_PLAYER -= FriendNotPlayerHandler;
		AlertManager.HideWaitingForServerAlert();

		// Get the friend name from the social id
		string friendName = GetFriendNameFromSocialId(e.FacebookId);
		
		// Inform friend not playing and ask if would like to invite
		AlertManager.ShowAlertYesNo(Loc.T(friendName + " is not playing Zen Koi 2.\nWould you like to invite him/her to play this game?",
		                                  "IDS_ADD_FRIEND_NOT_PLAYER_MESSAGE", new string[] {friendName, "Zen Koi 2"}),
		                            Loc.T("Invite friend?", "IDS_ADD_FRIEND_NOT_PLAYER_TITLE"), AlertClass.Type.ALERT_STOP, FacebookClass.Obj.ShowFriendInvite);
	}
	
	static string GetFriendNameFromSocialId(string inFriendSocialId)
	{
		string friendName = string.Empty;
		
		// Get the total index into the facebook friend list for the inFriendUid
		int totalIndex = -1;
		var facebookObj = FacebookClass.Obj;
		// The index found here is then used on FriendsSocialDataList, so the two lists must line
		// up by position.
		for(int i = 0; i < facebookObj.FriendsPlatformUids.Count; ++i)
		{
			JSONNode platformUid = facebookObj.FriendsPlatformUids[i];
			if(platformUid.Value == inFriendSocialId)
			{
				totalIndex = i;
				break;
			}
		}
		
		// For example, an id matched at position 3 reads FriendsSocialDataList[3], while no match
		// leaves -1 and the empty name.
		if(totalIndex > -1)
		{
			UserProfileClass friendData = facebookObj.FriendsSocialDataList[totalIndex];
			friendName = (friendData.Name != null)? friendData.Name : string.Empty;
		}
		
		return friendName;
	}
	
	static string _friendUidToRemove = string.Empty;
}

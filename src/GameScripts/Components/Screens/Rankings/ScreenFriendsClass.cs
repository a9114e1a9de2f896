/*
 * Shows the friends ranking screen, or a Facebook connect prompt while the player is not
 * connected. Each time the screen is added, it requests friend data from the server if connected,
 * and it also fills the list at once from the current data. Tapping the connect button subscribes
 * a one-shot handler to Facebook's connected event; once connected, that handler requests friend
 * data and swaps the prompt for the ranked list. The counter text shows the current friend count
 * against MAX_RANKED_FRIENDS, and RemoveFriend keeps the list, its ids and the add-friend slot in
 * step when a friend is deleted.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

using lib.locale;
using lib.utils;

////////////////////////////////////////////////////////////////////////////////////////////////////
/// \class  ScreenFriendsClass
///
/// \brief  Screen friends class.
////////////////////////////////////////////////////////////////////////////////////////////////////
public class ScreenFriendsClass : ScreenRankingBaseClass
{
	// Inspector Variables
	[SerializeField]
	private RipplingButtonClass _connectFbButton;
	[SerializeField]
	private Text _connectFbText;
	[SerializeField]
	private Text _friendsCounterText;

	protected override void Initialise()
	{
		// The header title is assigned before base.Initialise runs, so it is already in place
		// during base setup.
		_headerTitle = Loc.T("Friends", "IDS_FRIENDS");
		base.Initialise();
		_connectFbText.text = Loc.T("Please connect to Facebook to view your friends list.", "IDS_RANKING_FACEBOOK_CONNECT");
		_connectFbButton.GetComponentInChildren<Text>().text = Loc.T("Connect With Facebook", "IDS_FACEBOOK_CONNECT");
		_connectFbButton.RippleEndEvent += () =>
		{
			// Taps are ignored while a connection attempt is in progress. Removing the handler
			// before adding it keeps it subscribed at most once, however many times the button is
			// pressed.
			if (!(FacebookClass.Obj.Connecting))
			{
				FacebookClass.Obj.FacebookConnectedHandler -= ConnectedToFacebookHandler;
				FacebookClass.Obj.FacebookConnectedHandler += ConnectedToFacebookHandler;
				FacebookClass.Obj.Connect();
			}
		};
	}

	/// <summary>
	/// Runs once per connect attempt, because it unsubscribes itself first. If the connection
	/// failed, the prompt stays visible and the headings stay hidden.
	/// </summary>
	private void ConnectedToFacebookHandler(System.Object o, EventArgs e)
	{
		FacebookClass.Obj.FacebookConnectedHandler -= ConnectedToFacebookHandler;
		if (FacebookClass.Obj.Connected)
		{
			GameClass.Obj.ServerFriendsDataReadyEvent += PopulateListWithFriendsDataEventHandler;
			// The 15.0f argument is passed unchanged to GetServerFriendsData, the same value used
			// in SetActive.
			GameClass.Obj.GetServerFriendsData(15.0f);
			_connectFbButton.gameObject.SetActive(false);
			_connectFbText.gameObject.SetActive(false);
		}
		_headingLabel.transform.parent.gameObject.SetActive(FacebookClass.Obj.Connected);
		_subHeadingLabel.gameObject.SetActive(FacebookClass.Obj.Connected);
	}

	/// <summary>
	/// Only Add and Remove modes do work here. Add subscribes the friend-removed event and the
	/// static friend-added callback, and Remove undoes both, so the screen stops reacting once it
	/// is off the stack.
	/// </summary>
	public override void SetActive(bool inActive, ScreenPanelBaseClass.Mode inMode)
	{
		bool connected = FacebookClass.Obj.Connected;
		if (inActive)
		{
			if (inMode == Mode.Add)
			{
				// The counter stays hidden until the list has been filled, which shows it again.
				_friendsCounterText.gameObject.SetActive(false);
				if (connected)
				{
					ListCollection.RunTimeReset();
					GameClass.Obj.ServerFriendsDataReadyEvent += PopulateListWithFriendsDataEventHandler;
					GameClass.Obj.GetServerFriendsData(15.0f);
				}
				_connectFbButton.gameObject.SetActive(!connected);
				_connectFbText.gameObject.SetActive(!connected);

				_headingLabel.transform.parent.gameObject.SetActive(connected);
				_subHeadingLabel.gameObject.SetActive(connected);
				GameFriendsClass.FriendAddedCallback = FriendAdded;

				GameClass.Obj.GameData.EVENT_FRIEND_DATA_REMOVED += RemoveFriend;
			}
		}
		else if (inMode == Mode.Remove)
		{
			GameClass.Obj.ServerFriendsDataReadyEvent -= PopulateListWithFriendsDataEventHandler;
			GameClass.Obj.ServerFriendsDataReadyEvent -= ConnectedToFacebookHandler;
			GameFriendsClass.FriendAddedCallback = null;
			GameClass.Obj.GameData.EVENT_FRIEND_DATA_REMOVED -= RemoveFriend;
		}
		base.SetActive(inActive, inMode);
		if ((inActive) && (inMode == Mode.Add))
		{
			// Runs after base.SetActive, so the list is filled right away from whatever friend
			// data is already held, before any server reply arrives.
			PopulateListWithFriendsDataEventHandler(null, EventArgs.Empty);
		}
	}

	protected override void PopulateListWithFriendsDataEventHandler(object sender, EventArgs e)
	{
		base.PopulateListWithFriendsDataEventHandler(sender, e);
		UpdateFriendsCounter();
		_friendsCounterText.gameObject.SetActive(true);
	}

	void UpdateFriendsCounter()
	{
		// Builds text of the form count/limit, where the count is the number of entries in
		// ServerFriendsData.
		_friendsCounterText.text = GameClass.Obj.ServerFriendsData.Count + "/" + MAX_RANKED_FRIENDS;
	}

	/// <summary>
	/// Finds the list item whose Uid matches the removed profile. Every ranked item after it,
	/// meaning Id above 0 and no add button, has its Id lowered by one. For example, removing the
	/// item with Id 2 from a list with Ids 0 to 4 turns Ids 3 and 4 into 2 and 3. Items before the
	/// match are left alone.
	/// </summary>
	protected void RemoveFriend(FriendDataEventArgs e)
	{
		ListItemBaseClass addFriendListItem = null;
		for (int i = 0; i < this.ListCollection.Count; i++)
		{
			ListItemBaseClass listItem = this.ListCollection.GetItem(i);
			ListItemDataRankingClass listItemData = listItem.Data as ListItemDataRankingClass;
			if (listItemData != null)
			{
				if (addFriendListItem == null)
				{
					if (listItemData.Uid == e.UserProfile.Uid)
					{
						addFriendListItem = listItem;
					}
				}
				else
				{
					if ((!listItemData.HasAddButton) && (listItemData.Id > 0))
					{
						// we want to decrement the ID so the player[ID] for upper listItems is accurate
						listItemData.Id--;
						listItem.RunTimeReset();
					}
				}
			}
		}
		// If no item matched the Uid, the list and counter are left unchanged.
		if (addFriendListItem != null)
		{
			ListCollection.RemoveItem(addFriendListItem);
			GameObject.Destroy(addFriendListItem.gameObject);

			UpdateFriendsCounter();

			// this means there's an add button available
			if (GameClass.Obj.ServerFriendsData.Count == MAX_RANKED_FRIENDS - 1)
			{
				InsertAddFriendListItem();
			}
		}
	}
}

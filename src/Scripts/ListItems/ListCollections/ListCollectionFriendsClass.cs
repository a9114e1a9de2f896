/*
 * Builds a friends list across several frames. UpdateFriendsList hides every item, shows the
 * invite item and starts a pass. Each Update then takes friends in order until a per-frame cost
 * budget is spent. A friend is shown only if every filter accepts it, and a filter whose criteria
 * change calls UpdateFriendsList, restarting the pass. Items are cached by user id, so a friend
 * seen before reuses its item at lower cost. Initialise must run before filters are added or a
 * pass starts.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using lib.locale;
using AssetBundles;

public delegate void FilterUpdateCallbackDelegate();

public class ListCollectionFriendsClass : ListCollectionBaseClass {
	public static string INVITE_FRIENDS_ID = "INVITE";
	/// <summary>
	/// Budget units: at 200 per second, a 60 fps frame allows about 3.3. That covers one new item
	/// at 20, or four cached items at 1 each, before the loop stops; rejected friends cost nothing.
	/// </summary>
	protected static float UPDATE_COST_PER_SECOND = 200;
	protected static float UPDATE_COST_NEW_OBJECT = 20;
	protected static float UPDATE_COST_CACHED_OBJECT = 1;
	
	[SerializeField] protected GameObject _listItemFriendPrefab;
	protected List<UserProfileClass> _friendsList;
	protected List<ListCollectionFriendsFilterClass> _filters;
	protected Dictionary<string, ListItemAddFriendClass> _cachedFriends;
	
	protected string _actionButtonLabel;
	
	protected float _accumulatedUpdateCost;
	protected bool _isUpdating;
	protected int _currentUpdateIndex;
	
	protected ListItemFriendBaseClass _inviteFriendItem;
	
	protected Sprite _defaultProfileSprite;
	
	public void Initialise(List<UserProfileClass> inFriendsList, string inActionButtonLabel) {
		_friendsList = inFriendsList;
		_actionButtonLabel = inActionButtonLabel;
		_cachedFriends = new Dictionary<string, ListItemAddFriendClass>();
		_filters = new List<ListCollectionFriendsFilterClass>();
		
		_defaultProfileSprite = AssetBundleManager.LoadSprite("zkassets", "profileImgDefault", false);

		// Base Class initialise
		base.Initialise();
	}
	
	public void AddFilter(ListCollectionFriendsFilterClass inFilter) {
		// Wiring the callback makes any later change to this filter restart the list update.
		inFilter.FilterUpdateCallback = new FilterUpdateCallbackDelegate(UpdateFriendsList);
		_filters.Add(inFilter);
	}
	public void AddFilterByType(Type inFilterClass) {
		// The type must derive from ListCollectionFriendsFilterClass and have a public
		// parameterless constructor, or creation or the cast throws.
		var filterObject = (ListCollectionFriendsFilterClass)Activator.CreateInstance(inFilterClass);
		filterObject.FilterUpdateCallback = new FilterUpdateCallbackDelegate(UpdateFriendsList);
		_filters.Add(filterObject);
	}
	public ListCollectionFriendsFilterClass GetFilterByType(Type inFilterClass) {
		for(int i = _filters.Count - 1; i >= 0; i--) {
			// Matches the exact type only, so a subclass is not returned; searching from the end
			// returns the most recently added match.
			if(_filters[i].GetType() == inFilterClass) {
				return _filters[i];
			}
		}
		return null;
	}
	
	public List<ListCollectionFriendsFilterClass> Filters { get { return _filters; } }

	public virtual void UpdateFriendsList() {
		// Items are deactivated rather than destroyed, so cached items can be reused during the
		// new pass.
		this.DisableAllListItems();
		_isUpdating = true;
		_accumulatedUpdateCost = 0;
		_currentUpdateIndex = 0;
		
		// Add in Invite Friends List Item
		this.ShowInviteFriendItem();
	}
	public void DisableAllListItems() {
		if(_itemList != null) {
			var itemCount = _itemList.Count;
			for(int i = itemCount - 1; i >= 0; i--) {
				_itemList[i].alpha = 0;
				_itemList[i].Data = null;
				_itemList[i].gameObject.SetActive(false);
			}
		}
	}
	protected virtual void TickUpdateFriendsList(float inFrameTime) {
		if(_isUpdating) {
			var maxUpdateCost = UPDATE_COST_PER_SECOND * inFrameTime;
			// The cost resets every frame, so unused budget is not carried over; whenever frame
			// time is positive, at least one friend is handled per frame.
			_accumulatedUpdateCost = 0;

			int i = _currentUpdateIndex;
			for(; i < _friendsList.Count && _accumulatedUpdateCost < maxUpdateCost; i++) {
				UserProfileClass friendData = _friendsList[i];
				if(this.FilterFriendData(friendData)) {
					this.ShowFriendListItem(friendData);
				}
			}
			_currentUpdateIndex = i;
			// Once every friend has been visited the pass ends, and height is set once here,
			// because friend items were added without height updates.
			if(_currentUpdateIndex == _friendsList.Count) {
				_isUpdating = false;
				AdjustHeight();
			}
		}
	}
	
	void Update() {
		this.TickUpdateFriendsList(Time.deltaTime);
	}
	
	protected bool FilterFriendData(UserProfileClass inFriendData) {
		// Filters combine as AND: the first filter that rejects the friend hides it.
		for(int i = _filters.Count-1; i >= 0; i--) {
			var filterResult = _filters[i].Filter(inFriendData);
			if(!filterResult) {
				return false;
			}
		}
		
		return true;
	}
	protected ListItemFriendBaseClass ShowFriendListItem(UserProfileClass inFriendData) {
		ListItemAddFriendClass friendListItem = null;
		ListItemDataFriendClass friendListItemData = new ListItemDataFriendClass(_actionButtonLabel, false, inFriendData.Name, inFriendData.PlatformId, inFriendData.PictureUrl, null, null);
		friendListItemData.UserProfile = inFriendData;

		if(friendListItemData.ProfileSprite == null) {
			friendListItemData.ProfileSprite = _defaultProfileSprite;
		}
		
		// A new friend gets a new item, added without a height update, plus the higher cost. A
		// known Uid reactivates its cached item and gives it fresh data.
		if(!_cachedFriends.ContainsKey(inFriendData.Uid)) {
			friendListItem = GameObject.Instantiate(_listItemFriendPrefab).GetComponent<ListItemAddFriendClass>();
			friendListItem.Data = friendListItemData;

			this.AddItem(friendListItem, false, false);
			
			_cachedFriends.Add(inFriendData.Uid, friendListItem);
			
			_accumulatedUpdateCost += UPDATE_COST_NEW_OBJECT;
		} else {
			friendListItem = _cachedFriends[inFriendData.Uid];
			friendListItem.gameObject.SetActive(true);
			friendListItem.FadeIn();
			friendListItem.Data = friendListItemData;
			_accumulatedUpdateCost += UPDATE_COST_CACHED_OBJECT;
		}
		var popup = GameController.Obj.GetPopup<PopupAddFriendsClass>();
		// The delete button shows only when the add-friends popup is not active.
		friendListItemData.ShowDelete = !popup.isActiveAndEnabled;
		friendListItem.UpdateDeleteButtonVisiblity();
		friendListItem.UpdateNameAndImage();
		// Detaching and reattaching moves the item to the last sibling position, so shown friends
		// follow processing order; scale is reset to one after parenting.
		friendListItem.gameObject.transform.SetParent(null);
		friendListItem.transform.SetParent(transform);
		friendListItem.transform.localScale = Vector3.one;
		
		return friendListItem;
	}

	protected ListItemFriendBaseClass CreateInviteFriendItem() {
		var baseIcon = AssetBundleManager.LoadSprite("zkassets", "fbLogo", false);		
		// The invite item uses INVITE_FRIENDS_ID as its platform id and the Facebook logo sprite
		// as its icon.
		_inviteDataObject = new ListItemDataFriendClass(Loc.T("Invite", "IDS_INVITE_FRIEND_BUTTON_LABEL")+" ", false, Loc.T("Invite more friends to \nplay and to gift koi.", "IDS_INVITE_FRIEND_DESCRIPTION"), INVITE_FRIENDS_ID, string.Empty, null,baseIcon);
		var inviteFriendListItem = GameObject.Instantiate(_listItemFriendPrefab).GetComponent<ListItemFriendBaseClass>();
		inviteFriendListItem.Data = _inviteDataObject;
		inviteFriendListItem.transform.SetParent(transform);
		inviteFriendListItem.transform.localScale = Vector3.one;
		return inviteFriendListItem;
	}
	protected virtual void ShowInviteFriendItem() {
		// Created once and reused; later passes reactivate it and restore its data, since
		// DisableAllListItems clears it.
		if(_inviteFriendItem == null) {
			_inviteFriendItem = CreateInviteFriendItem();
			this.AddItem(_inviteFriendItem, false, true);
		} else {
			_inviteFriendItem.gameObject.SetActive(true);
			_inviteFriendItem.Data = _inviteDataObject;
			_inviteFriendItem.FadeIn();
		}
	}
	ListItemDataFriendClass _inviteDataObject;
}

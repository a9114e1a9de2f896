/*
 * Friends list for gifting that keeps friends in source order and shows no invite item. After the
 * friends, it pads the list with placeholder add-friend items until 20 items hold data.
 * Placeholders are cached by slot number and share the per-frame cost budget with friend items.
 */
using UnityEngine;
using System.Collections.Generic;
using lib.locale;

public class ListCollectionGiftFriendsClass : ListCollectionFriendsClass {
	protected Dictionary<int, ListItemFriendBaseClass> _cachedAddFriendItems = new Dictionary<int, ListItemFriendBaseClass>();
	
	protected override void TickUpdateFriendsList(float inFrameTime) {
		if(_isUpdating) {
			var maxUpdateCost = UPDATE_COST_PER_SECOND * inFrameTime;
			_accumulatedUpdateCost = 0;

			int i = _currentUpdateIndex;
			for(; i < _friendsList.Count && _accumulatedUpdateCost < maxUpdateCost; i++) 
			{
				var friendData = _friendsList[i];
				if(this.FilterFriendData(friendData)) 
				{
					var itemListFriend = this.ShowFriendListItem(friendData);
					// forced prefered order:
					itemListFriend.transform.SetSiblingIndex(i);
				}
			}
			_currentUpdateIndex = i;

			// Populate blanks until there are 20 items
			while(_currentUpdateIndex >= _friendsList.Count && _accumulatedUpdateCost < maxUpdateCost && this.NumItemsWithData < 20) {
				// The slot key counts down as the list fills: with 17 items holding data it is 2,
				// then 1, then 0, so each blank gets its own cached item.
				var numEmptyFriends = 20 - this.NumItemsWithData -1;
				this.ShowAddFriendItem(numEmptyFriends, _defaultProfileSprite);
			}

			// The pass ends only when every friend has been visited and 20 items hold data; with
			// 20 or more friends shown, no blanks are added.
			if(_currentUpdateIndex >= _friendsList.Count && this.NumItemsWithData >= 20) {
				_isUpdating = false;
				AdjustHeight();
			}
		}
	}
	
	protected ListItemFriendBaseClass ShowAddFriendItem(int inAddFriendIndex, Sprite inProfilePic) {
		ListItemFriendBaseClass addFriendListItem = null;
		var addFriendListItemData = new ListItemDataFriendClass(Loc.T("Add", "IDS_ADD"), false, Loc.T("Add a friend", "IDS_ADD_A_FRIEND"), string.Empty, null, null, inProfilePic);

		if(!_cachedAddFriendItems.ContainsKey(inAddFriendIndex)) {
			_accumulatedUpdateCost += UPDATE_COST_NEW_OBJECT;
			
			addFriendListItem = GameObject.Instantiate(_listItemFriendPrefab).GetComponent<ListItemFriendBaseClass>();
			addFriendListItem.transform.SetParent(transform);
			addFriendListItem.transform.localScale = Vector3.one;
			addFriendListItem.Data = addFriendListItemData;
			
			_cachedAddFriendItems.Add(inAddFriendIndex, addFriendListItem);
			this.AddItem(addFriendListItem, false, false);
		} else {
			addFriendListItem = _cachedAddFriendItems[inAddFriendIndex];
			addFriendListItem.Data = addFriendListItemData;
			
			_accumulatedUpdateCost += UPDATE_COST_CACHED_OBJECT;
		}

		addFriendListItem.gameObject.SetActive(true);
		addFriendListItem.FadeIn();
		// Blanks are moved to the end so they come after the friend items.
		addFriendListItem.transform.SetAsLastSibling();
		return addFriendListItem;
	}
	
	/// <summary>
	/// Overridden to do nothing, so the gift list has no invite item.
	/// </summary>
	protected override void ShowInviteFriendItem() { return;}
}

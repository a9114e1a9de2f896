/*
 * Filter that hides any friend whose PlatformId matches an entry in an exclusion list; assigning
 * that list tells the owning collection to rebuild.
 */
using System.Collections.Generic;

public class ListCollectionFriendsFilterByFriendsListClass : ListCollectionFriendsFilterClass {
	protected List<UserProfileClass> _filterFriendsList;
	
	public List<UserProfileClass> FilterFriendsList { set { 
			_filterFriendsList = value;
			OnFilterUpdated();
		}
	}
	
	public override bool Filter(UserProfileClass inFriendData) {
		string _friendSocialId = this.FriendSocialIdFromData(inFriendData);
		// A linear scan for each friend; the exclusion list must be set before filtering, because
		// a null list is not checked.
		for(int i = _filterFriendsList.Count - 1; i >= 0; i--) {
			string _currentFriendSocialId = this.FriendSocialIdFromData(_filterFriendsList[i]);
			if(_friendSocialId == _currentFriendSocialId) {
				return false;
			}
		}
		return true;
	}
	protected string FriendSocialIdFromData(UserProfileClass inFriendData) {
		return inFriendData.PlatformId;
	}
}

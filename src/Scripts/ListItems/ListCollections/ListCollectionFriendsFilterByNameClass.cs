/// <summary>
/// Case-insensitive substring filter on friend names: an empty or unset name accepts everyone, a
/// friend with no name is rejected, and setting FilterName lowercases it and triggers a rebuild.
/// </summary>
public class ListCollectionFriendsFilterByNameClass : ListCollectionFriendsFilterClass {
	protected string _filterName;
	
	public string FilterName { set {
			_filterName = value.ToLower();
			OnFilterUpdated();
		} }
	
	public override bool Filter(UserProfileClass inFriendData) {
		if(_filterName == null || _filterName == string.Empty) {
			return true;
		}
		if(inFriendData == null || inFriendData.Name == null) {
			return false;
		}
		return inFriendData.Name.ToLower().IndexOf(_filterName) >= 0;
	}
}

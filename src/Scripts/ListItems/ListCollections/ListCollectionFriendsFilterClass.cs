/// <summary>
/// Base filter that accepts every friend and holds the callback that subclasses fire through
/// OnFilterUpdated; with no callback set, nothing happens.
/// </summary>
public class ListCollectionFriendsFilterClass {
	public virtual bool Filter(UserProfileClass inFriendData) {
		return true;
	}
	
	FilterUpdateCallbackDelegate _filterUpdateCallback;
	public FilterUpdateCallbackDelegate FilterUpdateCallback { set {
			_filterUpdateCallback = value;
		} }
	
	protected void OnFilterUpdated() {
		if(_filterUpdateCallback != null) {
			_filterUpdateCallback();
		}
	}
}

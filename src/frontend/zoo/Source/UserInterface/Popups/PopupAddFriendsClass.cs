/*
 * A popup listing Facebook friends that can be searched by name and added as game friends.
 * Initialise builds the list with a name filter and a filter given the game's friend profiles, and
 * ties the search field to the name filter. TryToShowAddFriendsPopup shows the popup only with a
 * Facebook connection and the user_friends permission. If not connected, it offers to connect and
 * opens once friend profiles arrive.
 */
using System.Collections.Generic;
using lib.locale;

using lib.utils;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class PopupAddFriendsClass : PopupBaseClass
{
    [SerializeField] protected InputField _searchFriendTextInput;

    [SerializeField] private ListCollectionFriendsClass _listCollection;

    protected override void Initialise()
    {
        base.Initialise();

        // The friend list is read once, when the popup initialises.
        List<UserProfileClass> friends = FacebookClass.Obj.FriendsSocialDataList;

        _searchFriendTextInput.placeholder.GetComponent<Text>().text = Loc.T("Facebook friends search", "IDS_GIFTING_SEARCH_FRIENDS_PROMPT");
        _searchFriendTextInput.onValueChanged.AddListener(SearchFriendTextChangeHandler);

        InitialiseFriendSelectorList(friends);
    }
    
    public override void Show()
    {
        base.Show();

        _listCollection.UpdateFriendsList();
    }

    public override void StartHide()
    {
        base.StartHide();

        // Clearing the field fires its change listener, which resets the name filter for the next
        // opening.
        _searchFriendTextInput.text = string.Empty;
    }

    private void InitialiseFriendSelectorList(List<UserProfileClass> inFacebookFriends)
    {
        _listCollection.Initialise(inFacebookFriends, Loc.T("Add", "IDS_ADD"));
        _listCollection.AddFilterByType(typeof(ListCollectionFriendsFilterByNameClass));

        ListCollectionFriendsFilterByFriendsListClass filterFriendsFromFriendsList = new ListCollectionFriendsFilterByFriendsListClass();
        filterFriendsFromFriendsList.FilterFriendsList = GameClass.Obj.GameData.FriendsProfiles;
        _listCollection.AddFilter(filterFriendsFromFriendsList);
    }

    private void SearchFriendTextChangeHandler(string s)
    {
        // Depends on the name filter registered in InitialiseFriendSelectorList; typing updates
        // its FilterName directly.
        ListCollectionFriendsFilterByNameClass filterByName = _listCollection.GetFilterByType(typeof(ListCollectionFriendsFilterByNameClass)) as ListCollectionFriendsFilterByNameClass;
        filterByName.FilterName = s;
    }

    public void FriendActionButtonClickedHandler(ListItemDataFriendClass inData)
    {
        // Empty ids are ignored. The special invite id opens the Facebook invite instead, and any
        // other id is added as a friend and the popup closes.
        if (!string.IsNullOrEmpty(inData.Id))
        {
            if (inData.Id == ListCollectionFriendsClass.INVITE_FRIENDS_ID)
            {
                FacebookClass.Obj.ShowFriendInvite();
            }
            else
            {
                GameFriendsClass.AddFriend(inData.Id);

                StartHide();
            }
        }
    }

    public void TryToShowAddFriendsPopup()
    {
		FacebookClass fb = FacebookClass.Obj;
        // Without a Facebook object, nothing is shown.
        if (fb != null)
        {
            if (!fb.Connected)
            {
                string connectText = Loc.T("You need to connect to Facebook to add friends. Connect now?", "IDS_ADD_FRIENDS_FACEBOOK_CONNECT");
                AlertManager.ShowAlertYesNo(connectText, null, AlertClass.Type.ALERT_INFO, FacebookConnectYesHandler);
            }
            else if (!fb.HasPermission("user_friends"))
            {
                string noPermission = Loc.T("Facebook friends list permission is not given. Please reauthorise it in Facebook", "IDS_ADD_FRIENDS_FACEBOOK_NO_PERMISSION");
                AlertManager.ShowAlertOk(noPermission, Loc.T("Friends list not available", "IDS_ADD_FREINDS_FACEBOOK_NO_PERMISSION_TITLE"), AlertClass.Type.ALERT_STOP);
            }
            else
            {
                Show();
            }
        }
    }

    /// <summary>
    /// Subscribes before connecting, so the popup opens once friend profiles have been received.
    /// </summary>
    private void FacebookConnectYesHandler()
    {
        FacebookClass.Obj.FriendProfilesReceived += FriendsReceivedHandler;
        FacebookClass.Obj.Connect();
    }

    private void FriendsReceivedHandler(object sender, System.EventArgs e)
    {
        // Unsubscribes first so that this acts once and later profile updates do not reopen the
        // popup.
        FacebookClass.Obj.FriendProfilesReceived -= FriendsReceivedHandler;
        Show();
    }
}

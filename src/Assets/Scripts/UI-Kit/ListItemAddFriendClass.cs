/*
 * Shows a friend row that is either the invite-friends entry or a friend with an optional delete
 * button. RunTimeReset picks the layout from the data's id, and DeleteFriendHandler removes the
 * friend's profile. The action button forwards the data to the add-friends popup when it is
 * active, and otherwise to the koi gifting screen.
 */
using UnityEngine;
using UnityEngine.UI;

public class ListItemAddFriendClass : ListItemFriendBaseClass
{
    [SerializeField]
    protected Text _facebookInviteLabel;

	[SerializeField]
	protected Button _deleteButton;


    public override void Initialise()
    {
        base.Initialise();
        _deleteButton.onClick.AddListener(GameController.Obj.GenericButtonClickHandler);
    }


    public override void RunTimeReset()
    {
        if (_data != null)
        {
            ListItemDataFriendClass data = (ListItemDataFriendClass)Data;

            // The invite entry is recognised by a reserved id; it uses the separate invite label
            // and hides the delete button.
            if (data.Id == ListCollectionFriendsClass.INVITE_FRIENDS_ID)
            {
                _facebookInviteLabel.gameObject.SetActive(true);
                _facebookInviteLabel.text = data.Name;
                _friendNameLabel.gameObject.SetActive(false);
                _deleteButton.gameObject.SetActive(false);
            }
            else
            {
                _facebookInviteLabel.gameObject.SetActive(false);
                _friendNameLabel.gameObject.SetActive(true);
                _deleteButton.gameObject.SetActive(data.ShowDelete);
            }

            UpdateNameAndImage();
            _actionButtonText.text = data.ActionLabel;
        }
    }


    /// <summary>
    /// Lets the delete button follow a changed ShowDelete without redrawing the whole row.
    /// </summary>
    public void UpdateDeleteButtonVisiblity()
    {
        ListItemDataFriendClass data = (ListItemDataFriendClass)Data;
        _deleteButton.gameObject.SetActive(data.ShowDelete);
    }


	public void DeleteFriendHandler()
	{
        if (_data != null)
        {
            ListItemDataFriendClass data = (ListItemDataFriendClass)_data;

            // Rows without a user profile do nothing here.
            if (data.UserProfile != null)
            {
                GameFriendsClass.RemoveFriend(data.UserProfile);
            }
        }
	}
        

    public override void ActionButtonHandler()
    {
        PopupAddFriendsClass addFriendsPopup = GameController.Obj.GetPopup<PopupAddFriendsClass>();

        // The popup takes precedence whenever it is active; otherwise the gifting screen receives
        // the click.
        if (addFriendsPopup.isActiveAndEnabled == true)
        {
            addFriendsPopup.FriendActionButtonClickedHandler((ListItemDataFriendClass)Data);
        }
        else
        {
            ScreenGiftingKoiClass giftingKoiScreen = GameController.Obj.GetScreen<ScreenGiftingKoiClass>();
            giftingKoiScreen.FriendActionButtonClickedHandler((ListItemDataFriendClass)Data);
        }
    }
}

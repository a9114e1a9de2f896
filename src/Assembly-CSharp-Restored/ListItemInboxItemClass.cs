/*
 * Shows one inbox entry, which is either a fish or a pearls or essence reward, and runs the flows
 * that delete or claim it. RunTimeReset reads the entry from Data and switches between the fish
 * widgets and the reward widgets. It then picks one of three setup paths by sender uid: no sender,
 * the special "LSG" sender, or a friend. Claiming queues a CLAIM action in the current session,
 * shows a waiting alert with a timeout, and subscribes to the queued server message. The response
 * handler and the timeout handler each unsubscribe and remove the row. Deleting asks for
 * confirmation, records a NUKE action and destroys the row, and both flows refresh the inbox
 * screen's count.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using AssetBundles;
using lib.locale;

public class ListItemInboxItemClass : ListItemFishBaseClass
{
	[SerializeField]
	protected Text _senderNameLabel;
	[SerializeField]
	protected Text _descriptionText;
	[SerializeField]
	protected Image _senderImage;
	[SerializeField]
	protected Image _inboxNonFishRewardImage;
	[SerializeField]
	protected Text _inboxNonFishRewardCount;
	[SerializeField]
	protected Button _deleteButton;
	[SerializeField]
	protected Button _acceptButton;
	[SerializeField]
	protected GameObject _fishGlow;
	
	/// <summary>
	/// Message returned by CommunicationsTickHandler when a claim is sent. It is kept only while
	/// waiting, so whichever of the response or timeout handler runs can unsubscribe from it. It is
	/// null when no claim is in flight.
	/// </summary>
	private QueuedServerMessageClass _serverMessage;
	
	public override void Initialise ()
	{
		base.Initialise ();
		if (_firstCollectorsSkinIndex == -1)
			_firstCollectorsSkinIndex = GameClass.Obj.PondData["firstCollectorsSkinIndex"].AsInt;
		
		_acceptButton.GetComponentInChildren<Text>().text = Loc.T(
			"Accept",
			"IDS_INBOX_ITEM_ACCEPT");
		_acceptButton.onClick.AddListener (GameController.Obj.GenericButtonClickHandler);
	}
	
	public override void RunTimeReset ()
	{
		ListItemDataInboxItemClass listItemData = (ListItemDataInboxItemClass)Data;
		if (listItemData != null && listItemData.InboxItem != null) {
			InboxItemClass inboxItem = listItemData.InboxItem;
			// Fish entries show the koi, its glow and the delete button. Other types show the
			// reward icon and count instead, so only fish can be deleted from a row.
			bool isFish = inboxItem.Type == InboxItemClass.ItemType.fish;
			_uiKoi.gameObject.SetActive (isFish);
			_fishGlow.SetActive (isFish);
			_deleteButton.gameObject.SetActive (isFish);
			_inboxNonFishRewardImage.gameObject.SetActive (!isFish);
			_inboxNonFishRewardCount.gameObject.SetActive (!isFish);
			// An empty sender uid means the item came from the game itself. The exact uid "LSG"
			// takes the studio path, and any other uid is treated as a friend.
			if (string.IsNullOrEmpty (inboxItem.SenderUid)) {
				SetupUIFromNoSender (inboxItem);
			} 
			else if (inboxItem.SenderUid == "LSG") {
				SetupUIFromZalviVo (inboxItem);
			}
			else {
				SetupUIFromFriends (inboxItem);
			}
		}
	}
	
	protected void SetupUIFromNoSender (InboxItemClass inInboxItem)
	{
		_senderImage.sprite = AssetBundleManager.LoadSprite("zkassets", "icon-zalvivo");
		_senderNameLabel.gameObject.SetActive (false);
		if (inInboxItem.Type == InboxItemClass.ItemType.fish) {
			_descriptionText.text = Loc.T(
				"Your purchased Koi",
				"IDS_INBOX_ITEM_YOUR_PURCHASED_KOI") + " ";
			
			// A purchased fish is built directly from the stored genetics, unlike the studio path,
			// which rebuilds it from skin data only.
			CreateFishFromGenetics (inInboxItem.Genetics);
		} else {
			SetupNonFishInboxItem (inInboxItem);
		}
	}
	
	protected void SetupUIFromFriends (InboxItemClass inInboxItem)
	{
		_descriptionText.text = Loc.T(
			"has sent you a koi",
			"IDS_INBOX_ITEM_SENT_YOU_A_KOI") + "  ";
		_senderNameLabel.gameObject.SetActive(true);
		
		// The sender is looked up in order. First the game data friend profile is tried. Next
		// comes the social friends list, where the index of SenderFbid in FriendsPlatformUids
		// selects the entry in the parallel FriendsSocialDataList. If both fail, the row shows a
		// localized "A friend" with the default picture.
		UserProfileClass data = inInboxItem != null ? GameClass.Obj.GameData.GetFriend (inInboxItem.SenderUid) : null;
		if (data != null) {
			_senderNameLabel.text = string.IsNullOrEmpty(data.Name) ? Loc.T(
				"A friend",
				"IDS_A_FRIEND") : data.Name;
			LoadAndSetImage (_senderImage, data.PictureUrl);
		} 
		else { 
			// Check if friendslist has sender FBID entry already
			FacebookClass facebookClass = FacebookClass.Obj;
			int frindsListIndex = facebookClass == null 
				|| inInboxItem == null ? -1 : facebookClass.FriendsPlatformUids.IndexOf(inInboxItem.SenderFbid);
			UserProfileClass fbData = frindsListIndex == -1 ? null : facebookClass.FriendsSocialDataList[frindsListIndex];
			if (fbData != null) {
				_senderNameLabel.text = fbData.Name;
				LoadAndSetImage (_senderImage, fbData.PictureUrl);
			} else {
				_senderNameLabel.text = Loc.T(
					"A friend",
					"IDS_A_FRIEND");
				LoadAndSetImage(_senderImage, null);
			}
		}
		
		// This path builds a fish whatever the item Type is.
		CreateFishFromGenetics (inInboxItem.Genetics);
	}
	
	protected void SetupUIFromZalviVo (InboxItemClass inInboxItem)
	{
		_senderNameLabel.text = "ZalviVo Games";
		_senderNameLabel.gameObject.SetActive(true);
		_senderImage.sprite = AssetBundleManager.LoadSprite("zkassets", "icon-zalvivo");
		if (inInboxItem.Type == InboxItemClass.ItemType.fish) {
			// Skin indices above the shared threshold count as collector's skins. For example,
			// with a threshold of 40, index 41 gets the special text while index 40 shows the
			// default name.
			if (inInboxItem.Genetics.SkinPatternIndex > _firstCollectorsSkinIndex) {
				_descriptionText.text = Loc.T(
					"Special collector's koi!",
					"IDS_INBOX_ITEM_SPECIAL_COLLECTORS_KOI") + " ";
			} 
			else {
				_descriptionText.text = inInboxItem.Genetics.DisplayDefaultName + " ";
			}
			// The displayed fish is rebuilt from only the skin pattern, base colour and spot
			// colour indices. Any other stored genetic data is not used for the preview.
			GeneticsClass specialGenetics = new GeneticsClass ();
			specialGenetics.InitialiseFromSkin (inInboxItem.Genetics.SkinPatternIndex,
				inInboxItem.Genetics.ColourBaseIndex, inInboxItem.Genetics.ColourSpotIndex);
			CreateFishFromGenetics (specialGenetics);
		} 
		else {
			SetupNonFishInboxItem (inInboxItem);
		}
	}
	
	/// <summary>
	/// The default profile sprite shows at once and is swapped when the download finishes. A null
	/// or empty url leaves the default in place.
	/// </summary>
	protected void LoadAndSetImage (Image inImage, string inImageUrl)
	{
		Sprite emptySprite = AssetBundleManager.LoadSprite("zkassets", "profileImgDefault");
		
		inImage.sprite = emptySprite;
		
		if (!string.IsNullOrEmpty (inImageUrl)) {
			StartCoroutine (LoadProfilePic (inImage, inImageUrl));
		}
	}
	
	private IEnumerator LoadProfilePic (Image inImage, string inUrl)
	{
		// Runs as a coroutine on this behaviour, so StopAllCoroutines in OnDisable can cancel a
		// download that is still pending. The sprite covers the whole texture and has a centered
		// pivot.
		WWW www = new WWW (inUrl);				
		yield return www;
		
		Texture2D profilePic = www.texture;
		inImage.sprite = Sprite.Create (profilePic, new Rect (0, 0, profilePic.width, profilePic.height), new Vector2 (0.5f, 0.5f));
	}

	private void SetupNonFishInboxItem(InboxItemClass inInboxItem)
	{
		_descriptionText.text = Loc.T(
			"Your beta rewards",
			"IDS_INBOX_BETA_REWARDS");
		
		string spriteName = null;
		// Only pearls and essence have icons. Any other type keeps the description but leaves the
		// previous sprite and count untouched.
		if (inInboxItem.Type == InboxItemClass.ItemType.pearls) {
			spriteName = "reward-pearls";
		} else if (inInboxItem.Type == InboxItemClass.ItemType.essence) {
			spriteName = "reward-essence";
		}
		
		if (spriteName != null) {
			_inboxNonFishRewardImage.sprite = AssetBundleManager.LoadSprite("zkassets", spriteName);
			// The count is written only for positive values. For example, Value 50 shows "+50",
			// while 0 leaves the previous text.
			if (inInboxItem.Value > 0)
				_inboxNonFishRewardCount.text = "+" + inInboxItem.Value;
		}
	}
	
	protected override void OnDisable ()
	{
		if (enabled) {
			StopAllCoroutines ();
		}
		base.OnDisable ();
	}
	
	public void DeleteItemHandler()
	{
		AlertManager.ShowAlertYesNo(
			Loc.T( "This koi will be permanently removed from your inbox. Do you want to remove this koi?",
				"IDS_GIFT_CONFIRM_REMOVE_KOI_MESSAGE"),
			null, AlertClass.Type.ALERT_WARNING,
			YesRejectKoiButtonHandler, null, null, false);
	}
	
	private void YesRejectKoiButtonHandler()
	{
		ListItemDataInboxItemClass listItemData = (ListItemDataInboxItemClass)Data;
		if (listItemData != null && listItemData.InboxItem != null) {
			InboxItemClass inboxItem = listItemData.InboxItem;
			
			// The key is built from the item's ToString. Removing the same item twice in one
			// session is then reported through HandleError instead of being queued again.
			string eventKeyString = "NUKE_INBOX_ITEM|" + inboxItem.ToString( );
			
			GameDataClass gameData = GameClass.Obj.GameData;
			if( gameData.CurrentSession.IsActionAlreadyAdded( eventKeyString ) )
			{
				GameClass.HandleError("YesRejectKoiButtonHandler::ListItemInboxItemClass, Duplicate message in current session: " + 
				                  eventKeyString);
			}
			else
			{
				gameData.CurrentSession.AddAction( eventKeyString );
				gameData.Inbox.RemoveItem (listItemData.InboxItem);				
				
				// The row leaves its parent list collection before its GameObject is destroyed.
				ListCollectionBaseClass listCollectionBase = transform.parent.GetComponent<ListCollectionBaseClass> ();
				listCollectionBase.RemoveItem (this);
				Destroy (gameObject);
			}
			
			// The inbox count is refreshed in both branches, including the duplicate case.
			UpdateInboxCount ();
		}
	}
	
	public void AcceptItemHandler ()
	{
		if (Application.internetReachability == NetworkReachability.NotReachable) {
			GameController.Obj.screenNavigator.ShowNoInternetReachabilityAlert (null);
		} else {
			ListItemDataInboxItemClass listItemData = (ListItemDataInboxItemClass)Data;
			if (listItemData != null && listItemData.InboxItem != null) {
				GameDataClass gameData = GameClass.Obj.GameData;
				InboxItemClass inboxItem = listItemData.InboxItem;
	
				bool godecision = true;
				if (inboxItem.Type == InboxItemClass.ItemType.fish) {
					// Owned fish and pending inbox claims together must leave a free slot. For
					// example, 8 owned plus 2 pending against 10 slots gives 10 >= 10, so the
					// player is offered a slot purchase instead. Reward items skip this check.
					if (gameData.FishList.Count + gameData.Inbox.PendingCount >= gameData.FishSlotCount) {
						godecision = false;
						GameShopClass.AskBuyFishSlot();
					}
				}
				
				if (godecision) {
					// The item is marked as awaiting a response before the claim action is queued.
					listItemData.InboxItem.PendingResponse = true;
					
					PondSessionClass session = gameData.CurrentSession;
					session.AddAction ("CLAIM_INBOX_ITEM|" + inboxItem.ToString ());
					session.deliveryType = ServerInterfaceClass.DeliveryType.Guaranteed;
	
					// The timeout handler is registered first. CommunicationsTickHandler then
					// sends the session, and its returned message is where the completion handler
					// is attached.
					AlertManager.ShowWaitingForServerAlert (null, OnClaimTimeoutHandler, 20);
					_serverMessage = GameClass.Obj.CommunicationsTickHandler ();
					_serverMessage.ServerResponseForQueuedMessage += OnClaimCompleteHandler;
				}
			}
		}
	}
	
	/// <summary>
	/// On timeout the response subscription is dropped so a late reply cannot run the completion
	/// handler. The game is then prepared for reset, the player is asked to refresh to the last
	/// saved state, and the row is removed.
	/// </summary>
	private void OnClaimTimeoutHandler()
	{
		
		if (_serverMessage != null) {
			_serverMessage.ServerResponseForQueuedMessage -= OnClaimCompleteHandler; 
			_serverMessage = null;
		} else {
			GameClass.HandleError ("[ListItemInboxItemClass.OnClaimTimeoutHandler] _serverMessage is null. This should not happen.");
		}
			

		GameClass.PrepareForGameReset ();
		AlertManager.ShowAlertOk (Loc.T(
			"Tap 'ok' to refresh your game and take you back to the last saved state.",
			"IDS_REFRESH_GAME_MESSAGE"),
		                          Loc.T(
			"Connection failed",
			"IDS_CONNECTION_FAILED"), AlertClass.Type.ALERT_INFO,
			                          GameClass.Obj.RequestGameRefresh, null, false);
		DestroyListItem ();
	}
	
	private void OnClaimCompleteHandler(object sender, System.EventArgs e)
	{
		// The handler unsubscribes before doing anything else, so it runs at most once per claim.
		_serverMessage.ServerResponseForQueuedMessage -= OnClaimCompleteHandler;
		_serverMessage = null;
		
		ListItemDataInboxItemClass listItemData = (ListItemDataInboxItemClass)Data;
		InboxItemClass inboxItem = listItemData.InboxItem;
		if (inboxItem.Type == InboxItemClass.ItemType.fish) {
			// When the rewards popup is on top, the navigation stack becomes main menu, fish
			// slots, rewards, so closing the popup lands on the fish list. Otherwise the player is
			// asked whether to open the fish list now.
			if (GameController.Obj.screenNavigator.activeScreen.GetType () == typeof(PopupRewardsClass)) {
				GameController.Obj.screenNavigator.RewriteStack (typeof(ScreenMainMenuClass), typeof(ScreenFishSlotsClass), typeof(PopupRewardsClass));
			} else {
				AlertManager.ShowAlertYesNo (Loc.T (
				"Your new koi will added to your koi list. \nDo you want to see your koi list now?",
					"IDS_GIFT_ACCEPTED_MESSAGE"),
			                             null, AlertClass.Type.ALERT_SUCCESS, delegate {
				GameController.Obj.screenNavigator.Push (typeof(ScreenFishSlotsClass));
				GameController.Obj.screenNavigator.RewriteStack (typeof(ScreenMainMenuClass), typeof(ScreenFishSlotsClass));
				});
			}
		}
		else {
			string descriptionString = null;
			if (inboxItem.Type == InboxItemClass.ItemType.essence) {
				descriptionString = Loc.T (
					inboxItem.Value + " essence",
					"IDS_ESSENCE_PRICE", new string[] { inboxItem.Value.ToString() });
			} 
			else if (inboxItem.Type == InboxItemClass.ItemType.pearls) {
				int count = inboxItem.Value;
				// The singular is used only for a count of 1. For example, 1 gives "1 pearl" and 3
				// gives "3 pearls".
				descriptionString = count + " " + (count > 1 ? Loc.T ("pearls", "IDS_PEARLS_MANY"): Loc.T ("pearl", "IDS_PEARL_ONE"));
			}
			
			if (descriptionString != null) {
				AlertManager.ShowAlertOk (Loc.T (
					"You have been rewarded",
					"IDS_CLAIMED_REWARDS_DESCRIPTION")
				                          + " " +  descriptionString + ".", Loc.T (
					"Congratulations!",
					"IDS_CONGRATULATIONS_LABEL"),
				                          AlertClass.Type.ALERT_SUCCESS);
			}
		}
		
		DestroyListItem ();
	}
	
	/// <summary>
	/// A missing transform, parent or list collection is reported through HandleError instead of
	/// throwing.
	/// </summary>
	private void DestroyListItem()
	{
		if (transform != null && transform.parent != null) {
			ListCollectionBaseClass listCollectionBase = transform.parent.GetComponent<ListCollectionBaseClass> ();
			
			if (listCollectionBase != null) {
				listCollectionBase.RemoveItem (this);
				Destroy (gameObject);
				
				UpdateInboxCount ();
			} else {
				GameClass.HandleError ("[ListItemInboxItemClass.DestroyListItem] Missing ListCollectionBaseClass in parent");
			}
		} else {
			GameClass.HandleError ("[ListItemInboxItemClass.DestroyListItem] unexpected null reference, transform null?" + (transform == null));
		}
	}
	
	private void UpdateInboxCount ()
	{
		ScreenInboxClass screenInbox = GameController.Obj.GetScreen<ScreenInboxClass>();
		if (screenInbox != null)
			screenInbox.UpdateInboxCount ();
	}

	public override void FadeIn ()
	{
		base.FadeIn ();
		// Once the row has faded in, a long sender name is cut to fit and ends with "...".
		if (_senderNameLabel != null)
			_senderNameLabel.TruncateTextToAccomodateLengthWithFiller ("...");
	}
	
	/// <summary>
	/// Threshold shared by all inbox rows. It holds -1 until the first Initialise reads it from
	/// pond data.
	/// </summary>
	private static int _firstCollectorsSkinIndex = -1;
}

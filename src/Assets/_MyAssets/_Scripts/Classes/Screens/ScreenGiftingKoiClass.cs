/*
 * Lets the player gift one koi, set through SetContext, to a friend. On activation it shows the
 * koi's name and animated model, then fills the friend list after a short delay. The list
 * refreshes whenever friend data changes while the screen is active. Choosing a friend sends a
 * queued gift request to the server and shows a waiting alert. The response handler removes the
 * fish on success, or reports why it stayed with the player. A successful gift rewrites the
 * navigation stack so that leaving this screen lands on the fish slot list.
 */
using System.Collections ;
using UnityEngine ;
using UnityEngine.UI ;
using lib.locale ;
using lib.utils ;




public class ScreenGiftingKoiClass : ScreenPanelBaseClass
{
	[SerializeField] private FishAnimationClass _fish ;
	[SerializeField] private ListCollectionGiftFriendsClass _listCollection ;
	[SerializeField] private Text _chooseFriendLabelText ;
	[SerializeField] private Text _giftNameLabelText ;
	
	/// <summary>
	/// Must be set before SetActive(true). OnActive reports an error and does nothing when it is
	/// null.
	/// </summary>
	private GeneticsClass _context ;
	
	
	public void SetContext ( GeneticsClass inContext )
	{
		_context = inContext ;
	}	
		
	
	public override void SetActive ( bool inActive, Mode inMode )
	{
		base.SetActive ( inActive, inMode ) ;
		if ( inActive ) {
			
			// Subscribing only while active, and unsubscribing on deactivation, keeps hidden
			// instances from refreshing their list. Updates and removals both lead to the same
			// refresh.
			GameClass.Obj.GameData.EVENT_FRIEND_DATA_UPDATED += FriendDataUpdatedHandler ;
			GameClass.Obj.GameData.EVENT_FRIEND_DATA_REMOVED += FriendDataUpdatedHandler ;
			OnActive () ;
		} else {
			
			GameClass.Obj.GameData.EVENT_FRIEND_DATA_UPDATED -= FriendDataUpdatedHandler ;
			GameClass.Obj.GameData.EVENT_FRIEND_DATA_REMOVED -= FriendDataUpdatedHandler ;
			_listCollection.DisableAllListItems () ;
			// This also cancels a pending delayed friend-list refresh when the screen is hidden
			// early.
			StopAllCoroutines () ;
		}
	}
	
	void OnActive ()
	{
		if ( _context == null ) {
			GameClass.HandleError ( "[ScreenFishDetailsClass.SetActive] _context is null when ScreenGiftingKoiClass is SetActive(true). This should not happen.", false ) ;
			return ;
		}
		_giftNameLabelText.text = _context.DisplayName ;
		// The two boost flags are true when boost 0 or boost 1 has a nonzero number of seconds.
		_fish.Initialise ( _context.SkinPatternIndex, _context.ColourBaseIndex, _context.ColourSpotIndex,
							_context.GetBoostSeconds ( 0 ) != 0, 
							_context.GetBoostSeconds ( 1 ) != 0, true, 0f ) ;
		_fish.ScaleByLevel ( _context.Level, 0.8f ) ;
		StartCoroutine ( StartUpdateFriendsList () ) ;
	}
	
	protected IEnumerator StartUpdateFriendsList ()
	{
		// Populating waits 0.4 seconds after activation.
		yield return new WaitForSeconds ( 0.4f ) ;
		_listCollection.UpdateFriendsList () ;
	}

	
	protected override void Initialise () 
	{
		_headerTitle = Loc.T ( "Gift your koi", "IDS_GIFTING_KOI_HEADER" ) ;
		_chooseFriendLabelText.text = Loc.T ( "Choose a friend to give this koi to.", "IDS_GIFT_KOI_CHOOSE_FRIEND" ) ;
		// The friend list is set up with the profile collection and the "Gift" button label before
		// the base initialisation runs.
		InitialiseFriendSelectorList () ;
		base.Initialise () ;
	}
	
	
	
	private void InitialiseFriendSelectorList ()
	{
		_listCollection.Initialise ( GameClass.Obj.GameData.FriendsProfiles, Loc.T ( "Gift", "IDS_GIFT_FRIEND_BUTTON" ) ) ;
	}
	
	
	private void FriendDataUpdatedHandler ( FriendDataEventArgs e )
	{
		_listCollection.UpdateFriendsList () ;
	}	
	
	public void FriendActionButtonClickedHandler ( ListItemDataFriendClass inData ) 
	{
		// An entry without a profile opens the add-friends popup instead of gifting. A profile
		// with an empty PlatformId is ignored.
		if ( inData.UserProfile != null )
		{
			UserProfileClass profile = inData.UserProfile ;
			string friendsfbid = profile.PlatformId ;
			if ( friendsfbid != string.Empty )
			{
				GiftToFriend ( friendsfbid ) ;
			}
		} else {
			GameController.Obj.GetPopup < PopupAddFriendsClass > ().TryToShowAddFriendsPopup () ;
		}
	}
	
	
	protected void GiftToFriend ( string inFriendsFbid )
	{
		// With no network, only the no-internet alert is shown and nothing is sent.
		if ( Application.internetReachability == NetworkReachability.NotReachable ) {
			GameController.Obj.screenNavigator.ShowNoInternetReachabilityAlert () ;
		} else {
			GameDataClass gameData = GameClass.Obj.GameData ;
			// A koi on its way out must not remain the current pond fish. UpdateCurrentFishIfNone
			// later picks a replacement.
			if ( gameData.CurrentPondFish == _context ) {
				gameData.CurrentPondFish = null ;
			}
			GameClass.Obj.CommunicationsTickHandler () ;
			// Convert.ToUInt32 throws OverflowException if Fid is negative or too large for a
			// uint.
			GameClass.Obj.ServerPhp.SendGiftRequest ( inFriendsFbid, System.Convert.ToUInt32 ( _context.Fid ) )
				.ServerResponseForQueuedMessage += SendGiftRequest_CompleteHandler ;
			
			// The alternating waiting alert stays up until the response handler hides it.
			AlertManager.ShowWaitingForServerAlternatingMessageAlert ( Loc.T ( "Sending koi to your friend...", "IDS_WFS_GIFT_TO_FRIEND" ),
																		Loc.T ( "Sending koi to your friend..", "IDS_WFS_GIFT_TO_FRIEND" ) ) ;	
			
		}
	}
	
	void SendGiftRequest_CompleteHandler ( object sender, ServerResponseEventArgs e )
	{
		URLVariables urlVariables = e.data ;
		
		string result ;
		bool showMessage = true ;
		urlVariables.tryGetSingleValue ( "result", out result ) ;

		// Only "ok" removes the fish and leads to GiftingCompleteTriggeredHandler. Each failure
		// result keeps the fish and goes back once the alert is acknowledged. An unrecognised
		// result shows no alert at all.
		if ( result == "ok" ) {
			
			GameClass.Obj.GameData.RemoveFishFromSlots ( _context ) ;
			AlertManager.ShowAlertOk ( Loc.T ( "The koi was successfully delivered", "IDS_GIFT_REQUEST_SUCCESS" ),
										null, AlertClass.Type.ALERT_INFO, GiftingCompleteTriggeredHandler ) ;
			// Achievements are optional in the response. When present, they are parsed into flags
			// and added as newly unlocked.
			string achievements = urlVariables.getSingleValue ( "achievements", true ) ;
			if ( achievements != null ) {		
				FlagsClass achievementsFlags = new FlagsClass ( achievements ) ;
				GameClass.Obj.GameData.AddNewlyUnlockedAchievements ( achievementsFlags ) ;
			}
		} else if ( result == "ok_inbox_full" ) {
			AlertManager.ShowAlertOk ( Loc.T ( "Your friends inbox is full. The fish could not be delivered and has been returned to you.", "IDS_GIFT_REQUEST_INBOX_FULL" ),
									   null, AlertClass.Type.ALERT_INFO, BackButtonTriggeredHandler ) ;
		} else if ( result == "ok_pattern_locked" ) {
			AlertManager.ShowAlertOk ( Loc.T ( "Your friend has not unlocked this pattern yet. The fish could not be delivered and has been returned to you.", "IDS_GIFT_REQUEST_PATTERN_LOCKED" ),
									   null, AlertClass.Type.ALERT_INFO, BackButtonTriggeredHandler ) ;
		} else if ( result == "ok_fail_maxTimesFishCanBeGifted_exceeded" ) {
			AlertManager.ShowAlertOk ( Loc.T ( "The Koi has been gifted too many times. The fish could not be delivered and has been returned to you.", "IDS_GIFT_REQUEST_REGIFT_ERROR" ),
									   null, AlertClass.Type.ALERT_INFO, BackButtonTriggeredHandler ) ;
		} else if ( result == "ok_fail_maxLevelFishCanBeGifted_exceeded" ) {
			AlertManager.ShowAlertOk ( Loc.T ( "This Koi's Level is now too high for it to be gifted. The fish could not be delivered and has been returned to you.", "IDS_GIFT_REQUEST_LEVEL_ERROR" ),
									   null, AlertClass.Type.ALERT_INFO, BackButtonTriggeredHandler ) ;
		} else if ( result == "ok_fail_friendNotFound" ) {
			AlertManager.ShowAlertOk ( Loc.T ( "Your friend's Inbox was not found. The fish could not be delivered and has been returned to you.", "IDS_GIFT_REQUEST_FRIEND_NOT_FOUND" ),
									   null, AlertClass.Type.ALERT_INFO, BackButtonTriggeredHandler ) ;
		} else if ( result == "ok_waitForServer" ) {
			// The request is still pending, so the waiting alert stays visible.
			showMessage = false ;
		}
		
		// GameClass.Obj may be gone by the time the response arrives, so it is checked first.
		GameDataClass gameData = GameClass.Obj != null ? GameClass.Obj.GameData : null ;
		if ( gameData != null ) {
			gameData.UpdateCurrentFishIfNone () ;
		}
		
		if ( showMessage ) {
			AlertManager.HideWaitingForServerAlert () ;	
		}
	}
	
	protected void GiftingCompleteTriggeredHandler ()
	{
		// The stack becomes main menu, fish slots, this screen. Popping this screen then always
		// lands on the fish slot list, however it was reached.
		GameController.Obj.screenNavigator.RewriteStack ( new System.Type [] { typeof ( ScreenMainMenuClass ), typeof ( ScreenFishSlotsClass ),
																typeof ( ScreenGiftingKoiClass ) } ) ;
		GameController.Obj.screenNavigator.Pop ( this ) ;
	}

}

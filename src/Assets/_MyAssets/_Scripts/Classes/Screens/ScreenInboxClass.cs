/*
 * Lists the player's inbox gifts one row at a time in a coroutine. Items that are null or still
 * awaiting a response are skipped. A counter shows the non-pending items against a capacity of 8,
 * and it swaps for a FULL warning when the inbox holds 8 or more. A message replaces the list when
 * the inbox is empty, with different text for players without a platform id. UpdateInboxScreen
 * refreshes the counter and restarts the list build.
 */
using System ;
using System.Collections ;
using UnityEngine ;
using UnityEngine.UI ;
using lib.locale ;



public class ScreenInboxClass : ScreenPanelListClass
{
	/// <summary>
	/// The delay between adding consecutive rows.
	/// </summary>
	protected const float ADD_INBOX_ITEM_TIME = 0.1f ;
	
	[SerializeField] private Text _emptyInboxMessage ;
	[SerializeField] private Text _slotCounter ;
	[SerializeField] private Text _slotFullWarning ;
	
	
	#region Screen related ==================================================================
	
	public override void SetActive ( bool inActive, Mode inMode )
	{
		base.SetActive ( inActive, inMode ) ;
		if ( inActive ) {
			UpdateInboxCount () ;
		}
	}
	
	#endregion


	protected override void Initialise () 
	{
		_headerTitle = Loc.T ( "Inbox", "IDS_INBOX_HEADER" ) ;
		base.Initialise () ;
		// Opening the inbox clears the new-gift flag.
		GameClass.Obj.GameData.NewGift = false ;	// No new gift
		
		_slotFullWarning.text = Loc.TU ( "FULL", "IDS_INBOX_LIST_FULL" ) ;
 	}


	protected override IEnumerator RefreshListItems ( float inDelayTime )
	{
		_nextAddListItemIndex = 0 ;
	
		var inbox = GameClass.Obj.GameData.Inbox ;
		// The first wait is shortened by the per-row delay so the first row appears at
		// inDelayTime.
		yield return new WaitForSeconds ( inDelayTime - ADD_INBOX_ITEM_TIME ) ;
		// _nextAddListItemIndex counts list rows, while nextValidInboxItem walks inbox positions
		// past skipped items. The two drift apart by one for each null or pending item.
		var nextValidInboxItem = _nextAddListItemIndex ;
		while ( _nextAddListItemIndex < inbox.length ) {

			yield return new WaitForSeconds ( ADD_INBOX_ITEM_TIME ) ;
			var inboxItem = inbox.ItemAt ( nextValidInboxItem ) ;
			while ( inboxItem == null || inboxItem.PendingResponse ) {
				nextValidInboxItem ++ ;
				if ( nextValidInboxItem >= inbox.length ) {
					// The coroutine ends early once no valid item remains after the skipped ones.
					yield break ;
				}
				inboxItem = inbox.ItemAt ( nextValidInboxItem ) ; 
			}
			var data = new ListItemDataInboxItemClass ( inboxItem ) ;
			// A new row prefab is created only when the row index reaches the existing count.
			// Otherwise the existing row is reused.
			if ( _nextAddListItemIndex == ListCollection.Count ) {
				var newItem = PrefabInstantiator.Obj.MakeListItemInboxItem ().GetComponent < ListItemInboxItemClass > () ;
				newItem.transform.SetParent ( ListCollection.transform, false ) ;
				newItem.Data = data ;
				ListCollection.AddItem ( newItem ) ;
			} else {
				ListCollection.ReplaceData ( _nextAddListItemIndex, data ) ;
				ListCollection.ShowItem ( _nextAddListItemIndex ) ;
			}

			++ _nextAddListItemIndex ;
			++ nextValidInboxItem ;
		}
	}
	
	public void SetInboxEmptyMessage ( bool inIsInboxEmpty )
	{
		if ( inIsInboxEmpty ) {
			// A null or empty PlatformId selects the message asking the player to connect.
			if ( GameClass.Obj.GameData.PlayerProfile.PlatformId == null || GameClass.Obj.GameData.PlayerProfile.PlatformId == string.Empty ) {
				_emptyInboxMessage.text = Loc.T ( "You must connect to Facebook \nto receive gifts from friends", "IDS_EMPTY_INBOX_MESSAGE_1" ) ;
			} else {
				_emptyInboxMessage.text = Loc.T ( "Your inbox is empty. \nSend koi to your friends \nto prompt them to send some to you!", "IDS_EMPTY_INBOX_MESSAGE_2" ) ;
			}
		}
		_emptyInboxMessage.gameObject.SetActive ( inIsInboxEmpty ) ;
	}
	
	
	public void UpdateInboxScreen ()
	{
		UpdateInboxCount () ;
		StartListCoroutine () ;
	}
	
	public void UpdateInboxCount () 
	{
		var inbox = GameClass.Obj.GameData.Inbox ;
		// The counter excludes pending items. For example, 5 items with 1 pending shows "4/8".
		_slotCounter.text = ( inbox.length - inbox.PendingCount ) + "/" + 8u ;
		// "Full" is judged on the total length, including pending items. The activeInHierarchy
		// checks swap the counter and warning only when the one being hidden is currently shown.
		if ( inbox.length >= 8 ) {
			if ( _slotCounter.gameObject.activeInHierarchy ) {
				_slotCounter.gameObject.SetActive ( false ) ;
				_slotFullWarning.gameObject.SetActive ( true ) ;
			}
		} else if ( _slotFullWarning.gameObject.activeInHierarchy ) {
			_slotFullWarning.gameObject.SetActive ( false ) ;
			_slotCounter.gameObject.SetActive ( true ) ;
		}
		SetInboxEmptyMessage ( inbox.length == 0 ) ;
		// The list height is adjusted after the empty message has been shown or hidden.
		ListCollection.AdjustHeight () ;
	}
}

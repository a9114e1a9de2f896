/*
 * Builds the koi slot list one item at a time in a coroutine. It makes FishSlotCount slot items,
 * then one extra locked item that offers to buy another slot. Filled slots come first, in Fid
 * order, followed by empty ones. The screen remembers where the last build stopped and where the
 * first empty slot is. After a new fish arrives, rebuilding can restart from that point instead of
 * from zero. Buying a slot turns the trailing locked item into an empty slot and appends a new
 * locked item.
 */
using System ;
using System.Collections ;
using System.Collections.Generic ;
using System.Linq ;
using UnityEngine ;
using UnityEngine.UI ;
using UnityEngine.Events ;
using lib.utils ;
using lib.locale ;


public class ScreenFishSlotsClass : ScreenPanelListClass
{
	/// <summary>
	/// The list index where the next refresh starts. Items before it are left as they are.
	/// </summary>
	private int _currentAddingIndex ;
	/// <summary>
	/// -1 means no empty slot has been seen since the last reset.
	/// </summary>
	private int _firstEmptySlot = -1 ;
	
	
	public override void SetActive ( bool inActive, Mode inMode )
	{
		base.SetActive ( inActive, inMode ) ;
		if ( inActive ) {
			// Resetting on activation makes the next refresh rebuild every item from index 0.
			_currentAddingIndex = 0 ;
			_firstEmptySlot = -1 ;
			_nextAddListItemIndex = 0 ;
			
			if ( GameClass.Obj.ServerPhp.WaitingForGuaranteedMessageResponse )
			{
				AlertManager.ShowWaitingForServerAlert ( Loc.T ( "Getting the latest data...", "IDS_WFS_GET_GAME_START_DATA" ), null, 10f ) ;
			}
		}
	}
	
	protected override void Initialise () 
	{
		_headerTitle = Loc.T ( "My Koi", "IDS_KOI_SLOTS_HEADER" ) ;
		base.Initialise () ;
	}
	
	public void RefreshAfterNewFishAdded ()
	{
		StopListCoroutine () ;
		if ( _firstEmptySlot != -1 ) {
			// A new fish fills the first empty slot, so rebuilding starts there and redraws
			// everything after it.
			_currentAddingIndex = _firstEmptySlot ;
			_firstEmptySlot = -1 ;
		} else {
			_currentAddingIndex = _nextAddListItemIndex ;
		}
		StartListCoroutine () ;
	}
	
	
	protected override IEnumerator RefreshListItems ( float inDelayTime )
	{
		// The loop waits CONSTANTDELAY before each item. Shortening this first wait by the same
		// amount makes the first item appear at inDelayTime.
		float startDelay = inDelayTime - CONSTANTDELAY ;
		yield return new WaitForSeconds ( startDelay ) ;
	
		GameDataClass gameData = GameClass.Obj.GameData ;
		
		// Sorting by Fid gives every rebuild the same slot order.
		List < GeneticsClass > fishSlotsData = gameData.FishList.OrderBy ( o => o.Fid ).ToList < GeneticsClass > () ;
	
		_nextAddListItemIndex = _currentAddingIndex ;
		// This makes FishSlotCount + 1 items. For example, 3 slots and 2 fish give fish at 0 and
		// 1, an empty slot at 2 (recorded as _firstEmptySlot), and the locked item at 3.
		while ( _nextAddListItemIndex < gameData.FishSlotCount + 1 ) {
	
			yield return new WaitForSeconds ( CONSTANTDELAY ) ;
			ListItemDataFishSlotClass fishData = null ;
			if ( gameData.FishSlotCount > _nextAddListItemIndex ) {
				if ( fishSlotsData.Count > _nextAddListItemIndex ) {
					fishData = new ListItemDataFishSlotClass ( fishSlotsData [ _nextAddListItemIndex ], true ) ;
				} else {
					fishData = new ListItemDataFishSlotClass ( null, true ) ;
					if ( _firstEmptySlot == -1 ) {
						_firstEmptySlot = _nextAddListItemIndex ;
					}
				}
			} else if ( gameData.FishSlotCount == _nextAddListItemIndex ) {
				// The item one past the last slot is built with false. This is the locked "buy
				// slot" entry.
				fishData = new ListItemDataFishSlotClass ( null, false ) ;
			}
			if ( fishData != null ) {
				MakeOrRefreshListItem ( fishData ) ;
				++_nextAddListItemIndex ;
			}
		}
		_currentAddingIndex = _nextAddListItemIndex ;
	}	
	
	
	private void MakeOrRefreshListItem ( ListItemDataFishSlotClass inData, bool inScrollToBottom = false ) 
	{
		// A new prefab is created only when the index reaches the current item count. Otherwise
		// the existing item at that index gets the new data.
		if ( _nextAddListItemIndex == ListCollection.Count ) {
			ListItemFishSlotClass newItem = PrefabInstantiator.Obj.MakeListItemFishSlot ().GetComponent < ListItemFishSlotClass > () ;
			newItem.transform.SetParent ( ListCollection.transform, false ) ;
			newItem.Data = inData ;
			newItem.ButtonEvent.AddListener ( () => ButtonTriggeredHandler ( newItem ) ) ;
			newItem.UnlockButtonTriggered = UnlockButtonTriggeredHandler ;
			ListCollection.AddItem ( newItem, inScrollToBottom, true ) ;
		} else {
			ListCollection.ReplaceData ( _nextAddListItemIndex, inData ) ;
			ListCollection.ShowItem ( _nextAddListItemIndex ) ;
		}
	}
	
	private void ButtonTriggeredHandler ( ListItemFishSlotClass inItem )
	{
		var castItem = inItem.Data as ListItemDataFishSlotClass ;
		// Empty and locked items have no Genetics, so tapping them opens nothing.
		if ( castItem.Genetics != null ) {
			var screenManager = GameController.Obj.GetScreen < ScreenFishDetailsClass > () ;
			screenManager.SetContext ( castItem.Genetics ) ;
			GameController.Obj.screenNavigator.PushScreen ( screenManager ) ;
		}
	}
	
	private void UnlockButtonTriggeredHandler ()
	{
		AlertManager.ShowAlertYesNo ( Loc.T ( "Would you like to buy an additional slot in your Koi List?", "IDS_BUY_SLOT_MESSAGE" ),
										Loc.T ( "Buy Slot", "IDS_BUY_SLOT_TITLE" ), 
										AlertClass.Type.ALERT_INFO, BuyKoiSlotHandler ) ;
	}
	
	private void BuyKoiSlotHandler ()
	{
		int price = GameShopClass.NextFishSlotPrice () ;
		// Everything after this runs only when the purchase succeeds.
		if ( GameShopClass.BuyFishSlot ( price, GameClass.Obj.GameData.FishSlotCount ) ) {
			AlertManager.ShowAlertOk ( Loc.T ( "You now have an additional free slot in your Koi List.", "IDS_NEW_SLOT_MESSAGE" ),
										null, AlertClass.Type.ALERT_SUCCESS ) ;
			// The last built item is the locked one. With 3 slots, item 3 becomes an empty slot,
			// and a new locked item is created at index 4 and scrolled into view.
			var index = _nextAddListItemIndex - 1 ;
			if ( _firstEmptySlot == -1 ) {
				_firstEmptySlot = index ;
			}
			ListCollection.ReplaceData ( index, new ListItemDataFishSlotClass ( null, true ) ) ;
			MakeOrRefreshListItem ( new ListItemDataFishSlotClass ( null, false ), true ) ;
			// Both indexes advance so later refreshes account for the extra item.
			++_nextAddListItemIndex ;
			++ _currentAddingIndex ;
		}
	}
}

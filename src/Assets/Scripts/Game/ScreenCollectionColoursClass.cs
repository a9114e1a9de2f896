/*
 * Colour-combination list for one koi pattern, filled from a pattern context set before the screen
 * is shown. PopuplateUsingContext turns the context into a pattern index, a collected-colour
 * bitmask, a rarity and a list size. RefreshListItems then decodes each list position into base
 * and spot colour and marks it collected as koi, dragon or neither. Tapping a collected entry asks
 * to confirm a clone purchase. The purchase goes out as a queued server message, with separate
 * handlers for the response and for a timeout.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections;

using lib.locale;


public class ScreenCollectionColoursClass : ScreenPanelListClass {
	/// <summary>
	/// Fields from the current context; _cloneColourIndex carries the tapped entry's colour from
	/// the confirm alert to its yes handler.
	/// </summary>
	private int _patternIndex;
	private int _cloneColourIndex;
	private uint _patternMask;
	private bool _rare;
	private int _maxColourCombos;
	private bool _collectionRecentlyCompleted;
	private ListItemDataPatternClass _context;
	private QueuedServerMessageClass _serverMessage;

	public void SetContext(ListItemDataPatternClass inContext) {
		_context = inContext;
	}

	public override void SetActive(bool inActive, Mode inMode) {
		if (inActive) {
			// Populating runs before the header text is set, because it fills _headerTitle.
			PopuplateUsingContext();

			if (_headerProperties != null) {
				_headerProperties.text = _headerTitle;
			}
		}

		base.SetActive(inActive, inMode);
	}

	protected override void Initialise() {
		base.Initialise();
	}

	protected override IEnumerator RefreshListItems(float inDelayTime) {
		yield return new WaitForSeconds(inDelayTime - CONSTANTDELAY);

		// Positions below the current item count reuse existing list items; only the first
		// position past the end creates a new one.
		_nextAddListItemIndex = 0;

		while (_nextAddListItemIndex < _maxColourCombos) {
			yield return new WaitForSeconds(CONSTANTDELAY);

			// With B = GeneticsClass.NUMBER_BASE_COLOR, base is index / B and spot is index % B,
			// plus 4 when rare. If B were 4, item 5 would give base 1 and spot 1 (5 if rare), and
			// colourIndex would be 1*8+1 = 9 (or 13).
			int baseColour = (int)(Mathf.Floor(_nextAddListItemIndex / GeneticsClass.NUMBER_BASE_COLOR));
			int spotColour = _nextAddListItemIndex % GeneticsClass.NUMBER_BASE_COLOR + ((_rare) ? 4 : 0);
			int colourIndex = baseColour * 8 + spotColour;
			// The pattern mask holds one bit per colourIndex; a set bit means the koi colour was
			// collected.
			bool koiCollected = ((_patternMask & (1 << colourIndex)) != 0);
			bool dragonCollected = GameClass.Obj.GameData.HasKoiPatternBeenAscendedToDragonBefore(_patternIndex, baseColour, spotColour);
			ListItemDataColourClass.CollectionStatus cStatus;
			// Dragon status counts only when the koi bit is also set.
			if (koiCollected && dragonCollected) {
				cStatus = ListItemDataColourClass.CollectionStatus.DRAGON_COLLECTED;
			}
			else if (koiCollected) {
				cStatus = ListItemDataColourClass.CollectionStatus.KOI_COLLECTED;
			}
			else {
				cStatus = ListItemDataColourClass.CollectionStatus.NONE;
			}
			ListItemDataColourClass data = new ListItemDataColourClass(_patternIndex, colourIndex, cStatus);

			if (_nextAddListItemIndex == ListCollection.Count)
			{
				CreateListItem(data);
			}
			else
			{
                ListCollection.ReplaceData(_nextAddListItemIndex, data);
                ListCollection.ShowItem(_nextAddListItemIndex);
			}

			_nextAddListItemIndex++;
		}
	}

	private void CreateListItem(ListItemDataColourClass inData) {
		ListItemCollectionColourClass newItem = PrefabInstantiator.Obj.MakeListItemCollectionColour().GetComponent<ListItemCollectionColourClass>();
		newItem.transform.SetParent(ListCollection.transform, false);
		newItem.Data = inData;
		// The lambda captures newItem, so reused items keep the handler bound to the item they
		// were created for, and ReplaceData only swaps its data.
		newItem.CloneButton.onClick.AddListener(() => {
            ButtonTriggeredHandler(newItem);
		});
        ListCollection.AddItem(newItem, false);
	}

	private void PopuplateUsingContext() {
		ListItemDataPatternClass data = _context;

		// With no context, index -1, mask 0 and an empty header are used, while _rare keeps its
		// previous value.
		if (data != null) {
			_patternIndex = data.Index;
			_patternMask = data.PatternMask;
			_rare = data.Rare;
			_headerTitle = FishNamesClass.PatternName(_patternIndex);
            // Recently completed collections are keyed as pattern * 2 + rarity, so rare pattern 3
            // is 7. The same key is used on the patterns screen.
            int recentCompleteIndex = GameClass.Obj.GameData.CollectionsRecentlyCompleted.IndexOf(_patternIndex * 2 + (_rare ? 1 : 0));
			_collectionRecentlyCompleted = (recentCompleteIndex >= 0);

			// Viewing the collection clears its recently-completed mark and removes its pending
			// collection alert panels.
			if (_collectionRecentlyCompleted) {
				GameClass.Obj.GameData.CollectionsRecentlyCompleted.RemoveAt(recentCompleteIndex);

				InfoPanelControllerClass infoController = ScreenPondClass.Obj.InfoPanelController;
                System.Collections.Generic.List<InfoPanelClass> collectionAlertInfoList = infoController.GetAllInfoPanelsOfType(typeof(InfoPanelCollectionAlertClass));

				for (int i = collectionAlertInfoList.Count - 1; i >= 0; i--) {
					InfoPanelCollectionAlertClass alertInfoItem = collectionAlertInfoList[i] as InfoPanelCollectionAlertClass;

					// Only alerts for this exact pattern and rarity are removed.
					if (alertInfoItem.PatternIndex == _patternIndex &&
						alertInfoItem.Rare == _rare) {
						infoController.RemoveInfoPanel(alertInfoItem);
					}
				}
			}
		}
		else {
			_patternIndex = -1;
			_patternMask = 0;
			_headerTitle = string.Empty;
		}

		int normalColours = 4;
		int rareColours = GeneticsClass.NUMBER_SPOT_COLOR - 4;
		// Normal patterns list B * 4 combos; rare ones list B * (NUMBER_SPOT_COLOR - 4).
		_maxColourCombos = GeneticsClass.NUMBER_BASE_COLOR * ((_rare) ? rareColours : normalColours);
	}

	private void ButtonTriggeredHandler(ListItemCollectionColourClass inItem)
	{
		ListItemDataColourClass data = (ListItemDataColourClass)inItem.Data;

		// Uncollected entries ignore taps; cloning needs at least the koi to be collected.
		if (data.CollectStatus != ListItemDataColourClass.CollectionStatus.NONE)
		{
            int tPatternIndex = data.PatternIndex;
            _cloneColourIndex = data.ColourIndex;
            // Reverses colourIndex = base * 8 + spot, so 13 gives base 1 and spot 5.
            int baseIndex = (int)Mathf.Floor(_cloneColourIndex / 8);
            int spotIndex = _cloneColourIndex % 8;
			bool isRare = GeneticsClass.IsRareColour(spotIndex);

			System.Collections.Generic.List<GeneticsClass> gList = GameClass.Obj.GameData.FishList;
			bool haveFishWithThisPatternAndColor = false;
			for (int i = 0; i < gList.Count; i++)
			{
				GeneticsClass g = gList[i];
				// Only non-ascended fish with the same pattern, base and spot trigger the
				// duplicate warning.
				if (g.ColourBaseIndex == baseIndex && g.ColourSpotIndex == spotIndex && g.SkinPatternIndex == tPatternIndex && g.Ascended == false)
				{
					haveFishWithThisPatternAndColor = true;
					break;
				}
			}

			if (haveFishWithThisPatternAndColor)
			{
				AlertManager.ShowAlertYesNo(Loc.T("You already have a Koi of this pattern and colour in your Koi list, are you sure you wish to buy another?", "IDS_CLONE_KOI_ALREADY_HAVE_ONE"), null, AlertClass.Type.ALERT_WARNING, yesCloneFishButton_triggeredHandler);
			}
			else 
			{
				AlertManager.ShowAlertYesNo(Loc.T("Clone this Koi?", "IDS_CLONE_KOI_COMFIRMATION"), isRare ? Loc.T("Clone rare Koi", "IDS_ITEM_LABEL_CLR") : Loc.T("Clone common Koi", "IDS_ITEM_LABEL_CLC"), AlertClass.Type.ALERT_INFO, yesCloneFishButton_triggeredHandler);
			}
		}
	}

	protected void yesCloneFishButton_triggeredHandler()
	{
		int baseIndex = (int)Mathf.Floor(_cloneColourIndex / 8);
		int spotIndex = _cloneColourIndex % 8;
		int itemPrice = GameShopClass.ClonePrice(_rare);

		// With no network the purchase is not attempted and only the no-internet alert shows.
		if (Application.internetReachability == NetworkReachability.NotReachable) 
		{
			GameController.Obj.screenNavigator.ShowNoInternetReachabilityAlert(null);
		}
		else
		{
			// The item code depends on rarity. The payload is "|pattern|base|spot", e.g. pattern
			// 3, base 1, spot 5 gives "|3|1|5".
			_serverMessage = GameShopClass.BuyItem((_rare) ? "CLR" : "CLC", "|" + _patternIndex + "|" + baseIndex + "|" + spotIndex, itemPrice);

			// A null message means nothing was queued, so no handler or waiting alert is set up.
			if (_serverMessage != null)
			{
				_serverMessage.ServerResponseForQueuedMessage += new QueuedServerMessageClass.ServerResponseEventHandler(KoiCloneCompleteHandler);
				// Response and timeout race: whichever runs first unsubscribes the handler and
				// clears _serverMessage.
				AlertManager.ShowWaitingForServerAlert(null, new lib.utils.BasicCallback(KoiCloneTimeoutHandler), 20f);
			}
		}
	}

	private void KoiCloneTimeoutHandler() {
		// Unsubscribing here stops a late server response from also showing the inbox prompt.
		_serverMessage.ServerResponseForQueuedMessage -= KoiCloneCompleteHandler;
		_serverMessage = null;
		AlertManager.ShowAlertOk(Loc.T("There is no connection to the Server at the moment. Your new Koi will be delivered as soon as we get a connection again.", "IDS_BUY_KOI_NO_CONNECTION_MESSAGE"), null, AlertClass.Type.ALERT_INFO);
	}

	private void KoiCloneCompleteHandler(object sender, System.EventArgs e) {
		_serverMessage.ServerResponseForQueuedMessage -= KoiCloneCompleteHandler;
		_serverMessage = null;
		AlertManager.ShowAlertYesNo(Loc.T("Your new koi will be delivered to your Inbox. Would you like to go to your Inbox now?", "IDS_BUY_KOI_GOTO_INBOX_MESSAGE"), null, AlertClass.Type.ALERT_SUCCESS, yesGotoInboxButton_triggeredHandler);
	}

	protected void yesGotoInboxButton_triggeredHandler()
	{
		GameController.Obj.screenNavigator.Push(typeof(ScreenInboxClass));
		// Rewriting after the push leaves main menu directly under the inbox, so going back skips
		// the screens in between.
		GameController.Obj.screenNavigator.RewriteStack(new System.Type[] { typeof(ScreenMainMenuClass), typeof(ScreenInboxClass) });
	}
}

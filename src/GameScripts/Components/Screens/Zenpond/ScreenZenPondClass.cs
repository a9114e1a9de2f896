/*
 * Displays a koi pond, either the player's own or a friend's, chosen by the context set through
 * SetContext before the screen is added. The player's pond loads decoration placements from game
 * data and can place a new decoration type once they have loaded; a friend's pond uses the
 * decoration and fish lists passed in. Selecting a decoration through the touch handler opens an
 * editing panel. Owned items get remove, place-another and confirm buttons; unowned items get a
 * buy button that charges essence after a confirmation alert, or starts an in-app purchase
 * completed through a store event. Leaving the player's pond saves decoration edits to the server,
 * and a static flag tells other code which kind of pond was last shown.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using SimpleJSON;

using lib.locale;

public class ScreenZenPondClass : ScreenPanelBaseClass
{
	/// <summary>
	/// A null Uid means the player's own pond. Tid is the decoration type being placed or edited,
	/// and the two lists are used only when showing a friend's pond.
	/// </summary>
	public class ScreenZenPondParameters
	{
		public string Uid;
		public int? Tid;

		public List<ZenPondDecorationDataClass> decoData;
		public List<GeneticsClass> fishData;
	}

	/// <summary>
	/// Signature of the static event raised after a placed decoration is removed from game data.
	/// </summary>
	public delegate void RemovingPlacedDecorationEditEventHandler();

	[SerializeField]
	private ZenPondClass _myPond;

	[SerializeField]
	private Transform _decorationButtonPanel;
	[SerializeField]
	private Button _decorationShopButton;
	[SerializeField]
	private Button _myKoiButton;
	[SerializeField]
	private Button _cameraButton;
	[SerializeField]
	private RipplingButtonClass _cancelButton;
	[SerializeField]
	private RipplingButtonClass _removeDecorationButton;
	[SerializeField]
	private RipplingButtonClass _placeAnotherButton;
	[SerializeField]
	private RipplingButtonClass _confirmButton;
	[SerializeField]
	private RipplingButtonClass _buyButton;
	[SerializeField]
	private Text _priceText;
	[SerializeField]
	private Image _essencePriceIcon;
	[SerializeField]
	private Text _previewText;

	private ScreenZenPondParameters _currentParams;
	private bool _selectedDecorationOwned;

	/// <summary>
	/// Uid whose decorations the pond currently holds. SetActive compares against it to skip
	/// repopulating the same pond; ResetPond nulls it to force a reload.
	/// </summary>
	private string _currentUidDataInPond;
	/// <summary>
	/// Static, so it holds the value from the last Add activation of any instance and can be read
	/// through IsInUserPond without an instance.
	/// </summary>
	private static bool _inUserPond;

	/// <summary>
	/// Sets the data to be shown on the pond.
	/// </summary>
	public void SetContext(string inUid, int? inTid, List<ZenPondDecorationDataClass> inDecoData = null, List<GeneticsClass> inFishData = null)
	{
		// One parameters object is reused. All four fields are overwritten, so any list left out
		// becomes null.
		if (_currentParams == null)
		{
			_currentParams = new ScreenZenPondParameters();
		}
		_currentParams.Uid = inUid;
		_currentParams.Tid = inTid;
		_currentParams.decoData = inDecoData;
		_currentParams.fishData = inFishData;
	}

	public void ResetPond()
	{
		_currentUidDataInPond = null;
		SetContext(null, null, null, null);
		_myPond.ResetPond();
	}

	public override void SetActive(bool inActive, ScreenPanelBaseClass.Mode inMode)
	{
		GameDataClass gameData = GameClass.Obj.GameData;
		base.SetActive(inActive, inMode);
		if (_myPond != null)
		{
			_myPond.SetActive(inActive, inMode);
		}
		// On Add, the own-pond branch is taken when Uid is null or equals the player's Uid.
		// Decorations are repopulated only when the pond holds another Uid's data, and in that
		// case the pending Tid is placed from the population-complete event. Otherwise it is
		// placed at once.
		if (inActive)
		{
			if (inMode == Mode.Add)
			{
				if (_currentParams == null)
				{
					SetContext(null, null, null, null);
				}

				if ((_currentParams.Uid == null) || (_currentParams.Uid == gameData.PlayerProfile.Uid))
				{
					_inUserPond = true;
					string inPondData = gameData.PlayerProfile.Uid;
					if (_currentUidDataInPond != inPondData)
					{
						_currentUidDataInPond = inPondData;
						ZenPondClass.DecorationPopulationCompleteHandler += TryPlaceNewDecoration;
						_myPond.PopulateDecorations(gameData.ZenPondDecorationPlacements);
					}
					else
					{
						TryPlaceNewDecoration();
					}
				}
				else
				{
					_inUserPond = false;
					_currentUidDataInPond = _currentParams.Uid;
					_myPond.PopulateDecorations(_currentParams.decoData);
				}
				// Camera and shop buttons stay hidden while the editing panel is open. A friend's
				// pond takes its header from GetFriend(Uid).Name.
				_headerProperties.text = _inUserPond ? Loc.T("My Pond", "IDS_ZENPOND_HEADER") : GameClass.Obj.GameData.GetFriend(_currentParams.Uid).Name;
				_cameraButton.gameObject.SetActive(_inUserPond && !_decorationButtonPanel.gameObject.activeSelf);
				_decorationShopButton.gameObject.SetActive(_inUserPond && !_decorationButtonPanel.gameObject.activeSelf);
				_currencyBox.gameObject.SetActive(_inUserPond);
			}
			// Fish are refreshed on every activation, not only in Add mode, from the player's fish
			// list or the friend's fish data.
			_myPond.RefreshPondFishes(_inUserPond ? gameData.FishList : _currentParams.fishData);
		}
		else
		{
			// Only a null Uid triggers the server save. Any other Uid, including the player's own,
			// is cleared instead, so the next activation shows the player's pond unless SetContext
			// runs again. Tid is cleared so a pending placement is not repeated.
			if ((_hasInit) && (inMode == Mode.Remove))
			{
				if (_currentParams.Uid == null)
				{
					ZenPondTouchHandlerClass.TrySaveDecorationEditsToServer();
				}
				else
				{
					_currentParams.Uid = null;
				}
				_currentParams.Tid = null;
			}
		}
	}

	protected override void Initialise()
	{
		base.Initialise();
		_myPond.Initialise();

		// If the shop is already in the navigator stack, the button goes back to it instead of
		// pushing another decoration shop screen.
		_decorationShopButton.onClick.AddListener(() =>
		{
			ScreenShopClass shopScreen = GameController.Obj.screenNavigator.GetScreen<ScreenShopClass>();
			if (GameController.Obj.screenNavigator.IsInStack(shopScreen))
			{
				BackButtonTriggeredHandler();
			}
			else
			{
				GameController.Obj.screenNavigator.Push(typeof(ScreenShopDecorationClass));
			}
		});

		// Ripple handlers are assigned with =, which replaces any handler already attached. The
		// touch-handler events are static and are subscribed here, during initialisation.
		_cancelButton.RippleEndEvent = CancelTriggeredHandler;
		_removeDecorationButton.RippleEndEvent = RemoveTriggeredHandler;
		_placeAnotherButton.RippleEndEvent = PlaceAnotherTriggeredHandler;
		_confirmButton.RippleEndEvent = ConfirmButtonTriggeredHandler;

		_buyButton.RippleEndEvent = BuyButtonTriggeredHandler;

		_cameraButton.onClick.AddListener(CameraButtonHandler);

		_previewText.text = Loc.T("Preview", "IDS_PREVIEW_LABEL");

		ZenPondTouchHandlerClass.OnDecorationSelectedEvent += UpdateDecorationEditingPanel;
		ZenPondTouchHandlerClass.OnCancelEditEvent += DeactivateDecorationEditingPanel;
	}

	/// <summary>
	/// Static delegate raised by RemoveTriggeredHandler, after a decoration that was already placed
	/// has been deleted from game data.
	/// </summary>
	public static RemovingPlacedDecorationEditEventHandler RemovedPlacedDecorationEditEvent = null;

	public override void BackButtonTriggeredHandler()
	{
		// While a decoration is being edited, back acts as cancel instead of leaving the screen.
		if (ZenPondTouchHandlerClass.IsEditing)
		{
			CancelTriggeredHandler();
		}
		else
		{
			base.BackButtonTriggeredHandler();
		}
	}

	/// <summary>
	/// Touch input on the pond is turned off for the whole transition. The completion callback
	/// replaces whatever the base assigned, so touch comes back only when the screen has moved in.
	/// </summary>
	public override void StartTransition(ScreenNavigator.Direction direction, ScreenPanelBaseClass.Mode inMode, ref ScreenNavigator.OnTransitionUpdate outUpdateCallback, ref ScreenNavigator.OnTransitionComplete outCompleteCallback)
	{
		base.StartTransition(direction, inMode, ref outUpdateCallback, ref outCompleteCallback);
		outCompleteCallback = TransitionCompleteHandler;
		_myPond.SetTouchHandlerActiveTo(false);
	}

	private void TransitionCompleteHandler(ScreenNavigator.Direction direction, ScreenPanelBaseClass.Mode mode)
	{
		if (direction == ScreenNavigator.Direction.In)
		{
			_myPond.SetTouchHandlerActiveTo(true);
		}
	}

	private void TryPlaceNewDecoration()
	{
		// Unsubscribes first, so one population-complete event places at most one decoration.
		// Nothing is placed when Tid is null.
		ZenPondClass.DecorationPopulationCompleteHandler -= TryPlaceNewDecoration;
		if (_currentParams.Tid != null)
		{
			_myPond.PlaceNewDecoration((int)_currentParams.Tid);
		}
	}

	/// <summary>
	/// A selection counts as owned when HasMoreDecorationOfType returns true for its type, or when
	/// the selected object is already in the saved placements. Owned items get remove,
	/// place-another and confirm; others get buy plus a preview label. The price text shows the
	/// store's localised price for cash items, or the essence price with its icon.
	/// </summary>
	private void UpdateDecorationEditingPanel()
	{
		_currentParams.Tid = (int)_myPond.SelectedDecorationData.tid;

		_selectedDecorationOwned = GameClass.Obj.GameData.HasMoreDecorationOfType((int)_currentParams.Tid);
		if (!_selectedDecorationOwned)
		{
			_selectedDecorationOwned = GameClass.Obj.GameData.ZenPondDecorationPlacements.Contains(_myPond.SelectedDecorationData);
		}

		_removeDecorationButton.gameObject.SetActive(_selectedDecorationOwned);
		_placeAnotherButton.gameObject.SetActive(_selectedDecorationOwned);
		_confirmButton.gameObject.SetActive(_selectedDecorationOwned);
		_buyButton.gameObject.SetActive(!_selectedDecorationOwned);
		_previewText.transform.parent.gameObject.SetActive(!_selectedDecorationOwned);

		if (!_selectedDecorationOwned)
		{
			bool isIAPItem = ZenPondDecorationManagerClass.IsCashItem((int)_currentParams.Tid);
			_essencePriceIcon.gameObject.SetActive(!isIAPItem);
			_priceText.gameObject.SetActive(true);
			if (isIAPItem)
			{
				_priceText.text = ZenPondDecorationManagerClass.GetIapLocalisedPrice((int)_currentParams.Tid);
			}
			else
			{
				_priceText.text = ZenPondDecorationManagerClass.GetEssencePrice((int)_currentParams.Tid);
			}
		}
		else
		{
			_essencePriceIcon.gameObject.SetActive(false);
			_priceText.gameObject.SetActive(false);
		}

		// Opening the panel hides the shop, camera and back buttons;
		// DeactivateDecorationEditingPanel restores them. Both check the panel state, so repeated
		// calls change nothing.
		if (!_decorationButtonPanel.gameObject.activeSelf)
		{
			_decorationButtonPanel.gameObject.SetActive(true);
			_decorationShopButton.gameObject.SetActive(false);
			_cameraButton.gameObject.SetActive(false);
			_backButton.gameObject.SetActive(false);
		}
	}

	private void DeactivateDecorationEditingPanel()
	{
		if (_decorationButtonPanel.gameObject.activeSelf)
		{
			_decorationButtonPanel.gameObject.SetActive(false);
			_decorationShopButton.gameObject.SetActive(true);
			_cameraButton.gameObject.SetActive(true);
			_backButton.gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// Triggers when the default button in the UI is pressed (cancel)
	/// </summary>
	private void CancelTriggeredHandler()
	{
		// A decoration that is owned and already placed gets its edits discarded. A new or preview
		// decoration is taken out of the pond.
		if (_selectedDecorationOwned && GameClass.Obj.GameData.ZenPondDecorationPlacements.Contains(this._myPond.SelectedDecorationData))
		{
			_myPond.StopEditingAndDiscardChanges();
		}
		else
		{
			_myPond.RemoveDecorationFromPond();
		}
	}

	/// <summary>
	/// Triggers when the default button in the UI is pressed (Remove)
	/// </summary>
	private void RemoveTriggeredHandler()
	{
		// A decoration is deleted from game data, and the event raised, only if it had been saved
		// as a placement. It is taken out of the pond either way.
		if (GameClass.Obj.GameData.ZenPondDecorationPlacements.Contains(this._myPond.SelectedDecorationData as ZenPondDecorationDataClass))
		{
			GameClass.Obj.GameData.RemoveDecoration(this._myPond.SelectedDecorationData as ZenPondDecorationDataClass);
			if (RemovedPlacedDecorationEditEvent != null)
			{
				RemovedPlacedDecorationEditEvent();
			}
		}

		_myPond.RemoveDecorationFromPond();
		AudioClass.Play("Zen_SFX_Deco_Keep");
	}

	/// <summary>
	/// Triggers when the default button in the UI is pressed (Place another)
	/// </summary>
	private void PlaceAnotherTriggeredHandler()
	{
		// The current decoration is saved before the copy is made. The panel is then refreshed for
		// the new selection, since ownership of that type may have changed.
		ZenPondDecorationManagerClass.SavePlacedDecorationToGameData(_myPond.SelectedDecorationData);

		_myPond.PlaceAnotherCurrentDecoration();
		UpdateDecorationEditingPanel();
		AudioClass.Play("Zen_SFX_Deco_Clone");
	}

	/// <summary>
	/// Triggers when the default button in the UI is pressed (confirm)
	/// </summary>
	public void ConfirmButtonTriggeredHandler()
	{
		GameDataClass gameData = GameClass.Obj.GameData;
		ZenPondDecorationManagerClass.SavePlacedDecorationToGameData(this._myPond.SelectedDecorationData);
		this._myPond.StopEditing();
	}

	public void BuyButtonTriggeredHandler()
	{
		// Tid is expected to be set here, because the cast and dictionary lookup need a value.
		JSONNode node = ZenPondDecorationManagerClass.CheckForAdditionalArray(GameClass.Obj.ZenPondDecorationData[(int)_currentParams.Tid]);
		int tid = (int)_currentParams.Tid;
		if (ZenPondDecorationManagerClass.IsCashItem(tid))
		{
			// Cash items start a store purchase tagged "iapDeco", which
			// DecorationPurchaseSuccessHandler checks for. Essence items first show a yes/no alert
			// with the localised name and price.
			InAppPurchaseStore.BuyConsumable(node["id"].Value, "iapDeco");
			InAppPurchaseStore.PurchaseSuccessEvent += DecorationPurchaseSuccessHandler;
		}
		else
		{
			string decoName = Loc.T(node["name"].Value, node["ids"].Value);

			string price_int = ZenPondDecorationManagerClass.GetEssencePrice(tid);
			string fancy_price_text = Loc.T(price_int + " essence", "IDS_ESSENCE_PRICE", price_int);
			string buyConfirmationDialog = Loc.T("Buy " + decoName + " for " + fancy_price_text + "?", "IDS_PURCHASE_DECO_BODY",
				decoName, fancy_price_text);
			AlertManager.ShowAlertYesNo(
				buyConfirmationDialog,
				Loc.T("Confirmation", "IDS_PURCHASE_DECO_TITLE"),
				AlertClass.Type.ALERT_INFO, ConfirmBuyWithEssenceHandler, null);
		}
	}

	private void ConfirmBuyWithEssenceHandler()
	{
		int tid = (int)_currentParams.Tid;
		// No purchase is attempted when the essence price cannot be read as a number. For tid 12
		// at 300 essence, the order string is "|12|300|essence".
		int? essence = ZenPondDecorationManagerClass.GetEssencePriceAsInt((int)tid);
		if (essence != null)
		{
			bool orderWasProcessedSuccessfully = GameShopClass.BuyEssenceItem("DCO", "|" + _currentParams.Tid + "|" + ((int)essence).ToString() + "|essence", (int)essence, tid, -1
				  );
			// The owned count and the placement are written only when BuyEssenceItem reports
			// success; otherwise the decoration stays in preview.
			if (orderWasProcessedSuccessfully)
			{
				GameClass.Obj.GameData.IncrementDecorationOwned((int)_currentParams.Tid);

				AddNewPlacedDecorationToGameData();
				_myPond.StopEditing();
			}
		}
	}

	private void CameraButtonHandler()
	{
		ZKNativeShare.Obj.ShareZenPond(Camera.main);
	}

	private void DecorationPurchaseSuccessHandler(URLVariables inData)
	{
		// One-shot: unsubscribes on the first success event. Any result without productType
		// "iapDeco" goes to HandleError, and no placement is saved.
		InAppPurchaseStore.PurchaseSuccessEvent -= DecorationPurchaseSuccessHandler;
		string value;
		if (inData.tryGetSingleValue("productType", out value) && value == "iapDeco")
		{
			AddNewPlacedDecorationToGameData();
			_myPond.StopEditing();
		}
		else
		{
			GameClass.HandleError("[ScreenZenPondClass.cs] Decoration Purchase ErrorData: " + inData.ToString());
		}
	}

	/// <summary>
	/// Where we save the placed decorations to game data. 
	/// </summary>
	public void AddNewPlacedDecorationToGameData()
	{
		// With nothing selected, nothing is saved.
		if (this._myPond.SelectedDecorationData != null)
		{
			ZenPondDecorationManagerClass.SavePlacedDecorationToGameData(this._myPond.SelectedDecorationData);
		}
	}

	public static bool IsInUserPond
	{
		get
		{
			return _inUserPond;
		}
	}
}

/*
 * Shows the random-koi purchase screen for one pattern given through SetContext, with a
 * collector's or normal header, the pattern name, its spot colours and an animated fish.
 * ButtonFactory sets up the common and rare buttons from the same context. Each button shows a
 * price read from the item data, a count of set bits from the pattern data out of a maximum, and a
 * press handler. A press reads the price again, sends the player to buy pearls if short or else
 * asks for confirmation, and a yes passes the stored purchase details to ItemTriggered.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections;
using SimpleJSON;

public class ScreenShopRandomKoiClass : ScreenShopCategoryBaseClass
{
	// ================= //
	// Serialized Fields //
	// ================= //
	[SerializeField] private Text _fishPatternLabel;
	[SerializeField] private Text _koiPatternLabel;
	[SerializeField] private Text _commonColorsLabel;
	[SerializeField] private Text _commonColorsNameLabel;
	[SerializeField] private Text _commonColorsPriceLabel;
	[SerializeField] private Text _commonColorsCountLabel;
	[SerializeField] private Text _rareColorsLabel;
	[SerializeField] private Text _rareColorsNameLabel;
	[SerializeField] private Text _rareColorsPriceLabel;
	[SerializeField] private Text _rareColorsCountLabel;
	
	[SerializeField] private RipplingButtonClass _commonKoiButton;
	[SerializeField] private RipplingButtonClass _rareKoiButton;
	
	[SerializeField] private FishAnimationClass _fish;
	[SerializeField] private Image[] _spotColors;

	
	
	// ================= //
	// Private Variables //
	// ================= //
	private ListItemDataShopItemClass _context;
	
	private string _patternName;
	private ListItemDataShopItemClass _purchaseDetailsObject;
	
	
	
	// ================= //
	// Public Functions  //
	// ================= //
	public void SetContext(ListItemDataShopItemClass inContext)
	{
		// Must be set before SetActive(true), which reads the pattern index, collector flag and
		// pattern data from it.
		_context = inContext;
	}

	public override void SetActive (bool inActive, Mode inMode)
	{
		base.SetActive (inActive, inMode);
		
		if (inActive)
		{
			_headerTitle = _context.IsCollectorsPattern ?
				lib.locale.Loc.T(
					"Collector's Koi",
					"IDS_SHOP_COLLECTORS_KOI_HEADER") :
				lib.locale.Loc.T(
					"Random Koi",
					"IDS_SHOP_RANDOM_KOI_HEADER");
			// The header text is refreshed here because the title is chosen only on activation,
			// after base.SetActive has run.
			if (_headerProperties)
			{
				_headerProperties.text = _headerTitle;
			}

			_koiPatternLabel.text = lib.locale.Loc.T(
				"Koi Pattern ",
				"IDS_LABEL_PATTERN_NAME");
			_patternName = FishNamesClass.PatternName(_context.PatternIndex);
			_fishPatternLabel.text = _patternName;
			
			_commonColorsLabel.text = lib.locale.Loc.T(
				"Possible common colours",
				"IDS_LABEL_POSSIBLE_COMMON_COLOURS");
			
			_rareColorsLabel.text = lib.locale.Loc.T(
				"Possible rare colours",
				"IDS_LABEL_POSSIBLE_RARE_COLOURS");
			
			// _spotColors needs at least NUMBER_SPOT_COLOR entries, and each image gets that spot
			// colour for the pattern.
			for(int i=0; i < GeneticsClass.NUMBER_SPOT_COLOR; i++)
			{
				_spotColors[i].color = GeneticsClass.GetSpotColor(i, _context.PatternIndex);
			}

			_fish.Initialise(_context.PatternIndex, 0, 3, false, false, true, 0.0f);
			
			ButtonFactory(false, _commonKoiButton, _commonColorsPriceLabel, _commonColorsCountLabel);
			ButtonFactory(true, _rareKoiButton, _rareColorsPriceLabel, _rareColorsCountLabel);
		}
	}

	// Used to generate common/rare button behaviour
	private void ButtonFactory(bool isRare, RipplingButtonClass inButton, Text inPriceText, Text inCountText)
	{		
		ListItemDataShopItemClass purchaseDetails = GetPurchaseDetails(isRare);
		
		inPriceText.text = purchaseDetails.Price + string.Empty; // The empty string guarantees the type is a string
		
		// Common counts the low nibble of each byte and rare the high nibble, 16 bits each. For
		// PatternData 0x00000113, common masks to 0x00000103 for 3 bits and rare masks to
		// 0x00000010 for 1.
		int count = lib.utils.Common.NumberOfSetBits(_context.PatternData & (isRare ? 0xF0F0F0F0u : 0x0F0F0F0Fu));
		
		int max;
		
		if (isRare)
		{
			// Rare max is the base colour count times the spot colour count less 4. Common max
			// below is the base colour count times 4.
			max = GeneticsClass.NUMBER_BASE_COLOR * (GeneticsClass.NUMBER_SPOT_COLOR - 4);
			_rareColorsNameLabel.text = lib.locale.Loc.T(
				"Random rare " + _patternName,
				"IDS_BTN_BUY_RANDOM_RARE",
				_patternName);
		}
		else
		{
			max = GeneticsClass.NUMBER_BASE_COLOR * 4;
			_commonColorsNameLabel.text = lib.locale.Loc.T(
				"Random common " + _patternName,
				"IDS_BTN_BUY_RANDOM_COMMON",
				_patternName);
		}
		
		inCountText.text = count + "/" + max;
		
		// The handler is assigned, not added, so activating the screen again replaces it instead
		// of stacking purchases.
		inButton.RippleEndEvent = delegate {
			RandomKoiButtonTriggeredHandler(inButton);
		};
	}
	
	private ListItemDataShopItemClass GetPurchaseDetails(bool isRare)
	{
		JSONNode itemsObject = GameClass.Obj.ItemData["items"];
		string itemId;
		
		// The item id depends on both the collector flag and the rarity, giving four possible ids.
		if (_context.IsCollectorsPattern)
		{
			itemId = isRare ? "CRK" : "CKO";
		}
		else
		{
			itemId = isRare ? "NRK" : "NKO";
		}

		for (int i = 0; i < itemsObject.Count; i++)
		{
			JSONNode currentItem = itemsObject[i];
			// Only shop entries with a non-empty category and this id match. The first match wins,
			// and null is returned if none does.
			if (currentItem["shop"].AsInt == 1 && currentItem["category"].Value != string.Empty && currentItem["id"].Value == itemId)
			{
				return new ListItemDataShopItemClass
				{
					Id = itemId,
					Price = currentItem["price"].AsInt,
					PatternIndex = _context.PatternIndex
				};
			}
		}
		
		return null;
	}
	
	public void RandomKoiButtonTriggeredHandler(Button inButton)
	{
		bool rare = false;
		
		// Rarity comes from reference equality with the serialized rare button.
		if (inButton == _rareKoiButton)
		{
			rare = true;
		}
		
		// Details are fetched again and kept in a field because the confirmation's yes handler
		// buys from them later.
		_purchaseDetailsObject = GetPurchaseDetails(rare);
		
		GameDataClass gameData = GameClass.Obj.GameData;
		
		if (gameData.PremiumCurrency < _purchaseDetailsObject.Price)
		{
			// The shortfall is passed on, so a price of 30 with 12 pearls asks for 18 more.
			GameShopClass.NotEnoughPearlsAskBuyPearls(_purchaseDetailsObject.Price - gameData.PremiumCurrency);
			return;
		}

		if (rare)
		{
			AlertManager.ShowAlertYesNo(
				lib.locale.Loc.T(
					"You are about to purchase a random rare " + _patternName + ".\n" +
					"The colour combination given will be random.\n" +
					"Do you wish to proceed?",
					"IDS_CONFIRM_BUY_RANDOM_RARE", _patternName),
				lib.locale.Loc.T(
					"Random rare " + _patternName,
					"IDS_BTN_BUY_RANDOM_RARE", _patternName),
				AlertClass.Type.ALERT_INFO, yesPurchased_triggeredHandler, noButton_triggeredHandler);
		}
		else
		{
			AlertManager.ShowAlertYesNo(
				lib.locale.Loc.T(
					"You are about to purchase a random common " + _patternName + ".\n" +
					"The colour combination given will be random.\n" +
					"Do you wish to proceed?",
					"IDS_CONFIRM_BUY_RANDOM_COMMON", _patternName),
				lib.locale.Loc.T(
					"Random common " + _patternName,
					"IDS_BTN_BUY_RANDOM_COMMON", _patternName),
				AlertClass.Type.ALERT_INFO, yesPurchased_triggeredHandler, noButton_triggeredHandler);
		}
	}

	
	
	// =========================== //
	// Private and Protected Logic //
	// =========================== //
	/// <summary>
	/// Buys the selected random koi once the purchase is confirmed.
	/// </summary>
	protected void yesPurchased_triggeredHandler()
	{
		// Uses whichever details the last button press stored.
		ItemTriggered(_purchaseDetailsObject);		
	}

	/// <summary>
	/// Isn't required here.
	/// </summary>
	/// <param name="inDelayTime"></param>
	protected override IEnumerator RefreshListItems(float inDelayTime)
	{
		yield break;
	}
	
}

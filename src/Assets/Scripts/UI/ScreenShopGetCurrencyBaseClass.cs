using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;

/// <summary>
/// Base screen class for shops that sell currency.
/// </summary>
public abstract class ScreenShopGetCurrencyBaseClass : ScreenPanelListClass
{
	// ================= //
	// Serialized Fields //
	// ================= //
	[SerializeField] private Text _footerLabel;
	
	
	
	// ================= //
	// Private Variables //
	// ================= //
	private ListControlPremiumShopBaseClass _listControl;
	
	
	
	/// <summary>
	/// Gets the localised header.
	/// </summary>
	/// <returns>Localised string.</returns>
	protected abstract string GetLocalisedHeader();

	public override void SetActive (bool inActive, Mode inMode)
	{
		base.SetActive (inActive, inMode);
		
		if (inActive)
		{
			// ListCollection must be a ListControlPremiumShopBaseClass, or this cast throws.
			_listControl = (ListControlPremiumShopBaseClass)ListCollection;
			// This is subscribed on every activation and removed only in
			// BackButtonTriggeredHandler. Keep the two paired.
			_listControl.ExitStore += ExitStoreHandler;
			_listControl.CheckAllProducts();
		}
	}
	
	/// <summary>
	/// Leaves the screen when the store asks to exit.
	/// </summary>
	private void ExitStoreHandler(object inSender, EventArgs inArgs)
	{
		// An exit request from the store acts like a back press, which also unsubscribes this
		// handler.
		BackButtonTriggeredHandler();
	}
	
	/// <summary>
	/// Called by base classes to initialise the screen.
	/// </summary>
	protected override void Initialise()
	{
		_headerTitle = GetLocalisedHeader();
		
		base.Initialise();
		
		_footerLabel.text = lib.locale.Loc.T(
			"Any purchase will remove ads.",
			"IDS_SHOP_PEARLS_LABEL_FOOTER");
		
		// The currency box may be absent on some screens.
		if (_currencyBox != null)
		{
			_currencyBox.DisableInteractivityAndHidePlusButton();
		}
	}
	
	protected override IEnumerator RefreshListItems(float inDelayTime)
	{
		// Waits for _initialDelay; inDelayTime is not used here.
		yield return new WaitForSeconds(_initialDelay);
		ListCollection.ShowList(CONSTANTDELAY);
	}
	
	public override void BackButtonTriggeredHandler()
	{
		_listControl.ExitStore -= ExitStoreHandler;
		base.BackButtonTriggeredHandler();
	}
}

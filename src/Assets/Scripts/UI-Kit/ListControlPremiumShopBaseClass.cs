/*
 * Builds and keeps up to date a list of in-app purchase offers from JSON product data that each
 * subclass supplies. ShowList starts the build once the store reports it is open, and shows a
 * waiting alert until then. CompleteStoreSetup turns the JSON into item data and fills the rows
 * over several frames. After the rows are filled, the coroutine subscribes CheckAllProducts to
 * receipt validation, so the list is rebuilt when the number of eligible products changes or a
 * timed or flag-gated offer lapses. OnDisable removes that subscription. _dataList also marks
 * whether the list has been built.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine.UI;
using lib.locale;
using lib.inGameStore;

public abstract class ListControlPremiumShopBaseClass : ListCollectionBaseClass
{
    #region DATA_MEMBERS

    /// <summary>
    /// Prefab instantiated for each row beyond those already in the list; it must carry a
    /// ListItemPremiumBaseClass component.
    /// </summary>
    [SerializeField]
    private GameObject _listItemPrefab;

    /// <summary>
    /// Item data last shown; null until CompleteStoreSetup runs, and ShowList only starts setup
    /// while it is null.
    /// </summary>
    private List<ListItemDataPremiumClass> _dataList;
    /// <summary>
    /// Character length of the longest localized price seen so far; it only grows, since nothing
    /// here resets it.
    /// </summary>
    private int _longestPriceLength;
    /// <summary>
    /// Set at the end of the first CheckAllProducts call, so the first validation after setup does
    /// not rebuild the list on a count mismatch.
    /// </summary>
    private bool _isDataInitialised = false;

    #endregion DATA_MEMBERS

    #region EVENT_TAGGING

    /// <summary>
    /// Raised when store data is unavailable and the player dismisses the error alert.
    /// </summary>
    public event EventHandler ExitStore;

    #endregion EVENT_TAGGING

    #region GET_SET

    public String SelectedGlowingPromotionId
    {
        get { return _selectedGlowingPromotionId; }
        set { _selectedGlowingPromotionId = value; }
    }

    #endregion GET_SET

    #region FUNCTIONALITY


    /// <summary>
    /// Returns a JSON array of product groups; each group lists variants, and the first usable
    /// variant becomes a row.
    /// </summary>
    protected abstract JSONNode GetIAPItemData();

    private string _selectedGlowingPromotionId = string.Empty;

    #endregion FUNCTIONALITY

    #region PUBLIC_FUNCTIONS

    public override void Initialise()
    {
        base.Initialise();
    }


    public override void ShowList(float inDelayTime = 0)
    {
        // The list is built only once; later calls just show it again through the base class.
        if (_dataList == null)
        {
            if (IAP.Obj.StoreOpen == true)
            {
                CompleteStoreSetup();
            }
            else
            {
                // Setup is deferred until the store opens. The delegate passed to the waiting
                // alert removes this subscription again and shows an error instead.
                IAP.Obj.StoreOpenEvent += CompleteStoreSetup;
                AlertManager.ShowWaitingForServerAlert(null, delegate()
                {
                    IAP.Obj.StoreOpenEvent -= CompleteStoreSetup;
                    String message;

                    // Prefers the store's own error text; the generic message gets a "(8)" suffix
                    // appended after localisation.
                    if (string.IsNullOrEmpty(IAP.Obj.LastIapErrorMessage) == true)
                    {
                        message = Loc.T("In App Purchase data not available. Please try again in a few minutes.", "IDS_IAP_DATA_NOT_AVAILABLE_MESSAGE") + "(8)";
                    }
                    else
                    {
                        message = IAP.Obj.LastIapErrorMessage;
                    }

                    String title = Loc.T("In App Purchase not available", "IDS_IAP_UNAVAILABLE_TITLE");

                    AlertManager.ShowAlertOk(message, title, AlertClass.Type.ALERT_STOP,
                                             delegate()
                    {
                        // Exiting happens only if a listener is attached; with none, the alert
                        // just closes.
                        if (ExitStore != null)
                        {
                            ExitStore(this, EventArgs.Empty);
                        }
                    });
                }, 3.0f);
            }
        }

        base.ShowList(inDelayTime);
    }


    /// <summary>
    /// Runs either directly or from StoreOpenEvent; unsubscribing first stops a later event from
    /// building the list a second time.
    /// </summary>
    protected void CompleteStoreSetup()
    {
        IAP.Obj.StoreOpenEvent -= CompleteStoreSetup;
        AlertManager.HideWaitingForServerAlert();
        // _dataList is set right away, even though the rows appear over the following frames.
        List<ListItemDataPremiumClass> productItems = RetrieveProductInfoFromJSON();
        StartCoroutine(SetupListItems(productItems));
        _dataList = productItems;
        GameClass.Obj.GameData.SpecialOffersSeen = true;
    }


    /// <summary>
    /// For each product group, picks the first variant that suits the device, is not an
    /// already-owned unique product, is permanent or still inside its time window, and yields item
    /// data. A group with no such variant produces no row. Example: in group [A, B] where A is
    /// owned, B becomes the row.
    /// </summary>
    private List<ListItemDataPremiumClass> RetrieveProductInfoFromJSON()
    {
        JSONNode iapItemData = GetIAPItemData();
        List<ListItemDataPremiumClass> productItems = new List<ListItemDataPremiumClass>();

        for (int i = 0; i < iapItemData.Count; i++)
        {
            JSONNode productData = iapItemData[i];

            for (int j = 0; j < productData.Count; j++)
            {
                JSONNode product = productData[j];

                if (GameShopClass.IsProductValidForDevice(product) == true &&
                    GameShopClass.IsUniqueProductAlreadyOwned(product) == false &&
                    GameShopClass.IsProductPermanentOrIsStillValid(product) == true)
                {
                    ListItemDataPremiumClass itemData = CreateItemData(product);

                    if (itemData != null)
                    {
                        productItems.Add(itemData);
                        // Stops at the first usable variant, so each group contributes at most one
                        // row.
                        break;
                    }
                }
            }
        }

        return productItems;
    }


    /// <summary>
    /// Fills one row every 0.1 seconds. When i equals Count, no row exists yet at that position, so
    /// a new one is instantiated; otherwise the existing row at i gets the new data. Example: with
    /// 2 existing rows and 4 products, rows 0 and 1 are reused and rows 2 and 3 are created.
    /// </summary>
    private IEnumerator SetupListItems(List<ListItemDataPremiumClass> inProductItems)
    {
        for (int i = 0; i < inProductItems.Count; i++)
        {
            yield return new WaitForSeconds(0.1f);

            if (i == Count)
            {
                ListItemPremiumBaseClass newItem = Instantiate <GameObject> (_listItemPrefab).GetComponent <ListItemPremiumBaseClass> ();
                newItem.transform.SetParent(transform, false);
                newItem.transform.localScale = Vector3.one;
                newItem.Data = inProductItems[i];
                AddItem(newItem, false, true);
            }
            else
            {
                ReplaceData(i, inProductItems[i]);
                ShowItem(i);
            }
        }

        // Subscribed only after all rows exist; OnDisable removes the handler.
        InAppPurchaseStore.ReceiptValidationEvent += CheckAllProducts;
    }



    /// <summary>
    /// Called after receipt validation. It rebuilds from scratch when the eligible product count no
    /// longer matches the row count (skipped on the first call). It then scans the timed offers and
    /// refreshes all data if any has expired or been bought.
    /// </summary>
    public void CheckAllProducts()
    {
        if (IAP.Obj.StoreOpen == true)
        {
            if (Count != RetrieveProductInfoFromJSON().Count && _isDataInitialised == true)
            {
                RunTimeReset();
                CompleteStoreSetup();
            }
        }

        if (_dataList != null)
        {
            for (int i = 0; i < _dataList.Count; i++)
            {
                // Only offers with a positive end time are checked; permanent offers keep the
                // default -1.
                if (_dataList[i].ProductEndTime > 0)
                {
                    if (IsListItemOutdated(_dataList[i]) == true)
                    {
                        ReplaceAllData();
                        break;
                    }
                }
            }
        }

        _isDataInitialised = true;
    }


	/// <summary>
	/// An item is outdated when its end time is before server time (-1 means no expiry), or when
	/// the player's preference flags share any bit with the item's user flag. Example: flags 0b0110
	/// and UserFlag 0b0100 give a nonzero AND, so the item counts as bought.
	/// </summary>
	protected virtual bool IsListItemOutdated(ListItemDataPremiumClass inData)
    {
		int productEndTime = inData.ProductEndTime;
        int currentTime = GameClass.Obj.ServerTimeNow;
        bool isTimeExpired = productEndTime < currentTime && productEndTime != -1;
		bool hasPlayerBought = (GameClass.Obj.GameData.PreferenceFlags & inData.UserFlag) == 0 ? false : true; // true == bought
		return isTimeExpired || hasPlayerBought;
    }


    /// <summary>
    /// With a null type, as when called from CheckAllProducts, the refresh always runs. With the
    /// pearls or essence type, it runs only if that shop's screen or popup is active. An empty
    /// string or any other type does nothing.
    /// </summary>
    protected void ReplaceAllData(string inProductType = null)
    {
        bool isGameShopOpen = inProductType == null;

        if (string.IsNullOrEmpty(inProductType) == false)
        {
            if (inProductType == ListItemDataPremiumClass.IAP_PEARLS)
            {
                ScreenShopGetPearlsClass screenGetPearls = GameController.Obj.GetScreen<ScreenShopGetPearlsClass>();
                PopupGetPearlsClass popupGetPearls = GameController.Obj.GetPopup<PopupGetPearlsClass>();

                if (screenGetPearls.isActiveAndEnabled == true || popupGetPearls.isActiveAndEnabled == true)
                {
                    isGameShopOpen = true;
                }
            }
            else if (inProductType == ListItemDataPremiumClass.IAP_ESSENCE)
            {
                ScreenShopGetEssencesClass screenGetEssences = GameController.Obj.GetScreen<ScreenShopGetEssencesClass>();
                PopupGetEssenceClass popupGetEssence = GameController.Obj.GetPopup<PopupGetEssenceClass>();

                if (screenGetEssences.isActiveAndEnabled == true || popupGetEssence.isActiveAndEnabled == true)
                {
                    isGameShopOpen = true;
                }
            }
        }

        if (isGameShopOpen == true)
        {
            List<ListItemDataPremiumClass> productItems = RetrieveProductInfoFromJSON();
            
            // A changed count needs rows added or removed, so the list is reset and refilled over
            // time; an unchanged count lets the rows be updated in place.
            if (Count != productItems.Count)
            {
                RunTimeReset();
                StartCoroutine(SetupListItems(productItems));
            }
            else
            {
                for (int i = 0; i < productItems.Count; i++)
                {
                    ReplaceData(i, productItems[i]);
                    ShowItem(i);
                }
            }

            _dataList = productItems;
        }
    }

    #endregion PUBLIC_FUNCTIONS

    #region PRIVATE_FUNCTIONS

    /// <summary>
    /// Only pearl and essence products become items, and only when the store knows the product id
    /// and the special-offer check passes. Anything else returns null, which the caller skips.
    /// </summary>
    protected virtual ListItemDataPremiumClass CreateItemData(JSONNode inJson)
    {
        ListItemDataPremiumClass itemData = null;
        String productType = inJson["type"].Value;

        if (productType == ListItemDataPremiumClass.IAP_PEARLS ||
                productType == ListItemDataPremiumClass.IAP_ESSENCE)
        {
            ProductClass product = InAppPurchaseStore.GetProductByIdentifier(inJson["id"]);

            if (product != null)
            {
                bool validProduct = GameShopClass.IsSpecialOfferProductValid(inJson);

                if (validProduct == true)
                {
                    itemData = CreateInAppPurchaseItemObject(product, inJson.AsObject);
                }
            }
        }

        return itemData;
    }


    /// <summary>
    /// Removes the receipt validation handler so the list is not refreshed while disabled.
    /// </summary>
    protected override void OnDisable()
    {
		base.OnDisable();
        InAppPurchaseStore.ReceiptValidationEvent -= CheckAllProducts;
    }


    /// <summary>
    /// Returns null and reports an error when the store product has no identifier; otherwise the
    /// localized price may widen _longestPriceLength.
    /// </summary>
    protected ListItemDataPremiumClass CreateInAppPurchaseItemObject(ProductClass inProduct, JSONClass inJsonData)
    {
        ListItemDataPremiumClass itemData = null;

        if (string.IsNullOrEmpty(inProduct.Identifier) == false)
        {
            itemData = new ListItemDataPremiumClass(inJsonData, inProduct.Identifier, inProduct.LocalizedPrice);

            if (inProduct.LocalizedPrice.Length > _longestPriceLength)
            {
                _longestPriceLength = inProduct.LocalizedPrice.Length;
            }
        }
        else
        {
            GameClass.HandleError("Failed to create item data for " + inJsonData["id"].Value + ". inProduct.Identifier was null or empty", true);
        }

        return itemData;
    }


    public int LongestPriceLength
    {
        get { return _longestPriceLength; }
    }

    #endregion PRIVATE_FUNCTIONS
}

/*
 * Runs the game's in-app purchases through the IAP helper for three product kinds (pearls, essence
 * and decorations), which are told apart by a type string. Initialise gives IAP a product-list
 * validator and a product factory and subscribes to its message and receipt events. A purchase
 * starts in BuyConsumable, which checks connectivity and server state before asking IAP to buy.
 * When the server replies about a receipt, OnPurchaseReceiptVerifiedHandler classifies the reply
 * with OnReceiptVerifiedByServer. It then credits the currency or decoration, confirms the pending
 * purchase with the store, applies product flags, logs analytics and shows a message through
 * DisplayPurchaseMessage. The product JSON gathered by ValidateProductsJsonFormat and the last
 * purchased quantity are static state these methods share.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using lib;
using lib.locale;
using lib.inGameStore;
using lib.utils;
using SimpleJSON;

public static class InAppPurchaseStore
{
    #region constants
    /// <summary>
    /// Key of the product type in the server's reply; its value is compared with the TYPE_
    /// constants below.
    /// </summary>
    public const  string  PRODUCT_TYPE = "productType";
    public const  string  TYPE_PEARLS = "inAppPurchase";
    public const  string  TYPE_ESSENCE = "iapEssence";
    public const  string  TYPE_DECORATION = "iapDeco";
    /// <summary>
    /// Key of the product type in each product's JSON entry.
    /// </summary>
    private const string  TYPE_KEY = "type";
    private const string  STARTER_PACK_IAP_IDENTIFIER = "com.zalvivogames.zenkoi2.pearls06";
    #endregion

    #region properties + vars
    /// <summary>
    /// Quantity from the last valid or already-processed receipt. OnReceiptVerifiedByServer writes
    /// it; DisplayPurchaseMessage and SendDataToAnalytics read it.
    /// </summary>
    private static int _itemPurchasedQuantity = 0;
    /// <summary>
    /// Result of classifying a receipt reply. OnReceiptVerifiedByServer starts from ERROR and
    /// changes it only for a recognised result.
    /// </summary>
    private enum ReceiptStatus
    {
        ALREADY_PROCESSED,
        VALID_RECEIPT,
        WAIT_FOR_SERVER,
        INVALID_RECEIPT,
        ERROR
    }

    public delegate void PurchaseSuccessEventHandler(URLVariables data);
    /// <summary>
    /// Raised only for decoration receipts, both valid and already processed.
    /// </summary>
    public static PurchaseSuccessEventHandler PurchaseSuccessEvent;
    /// <summary>
    /// Raised after each valid or already-processed receipt, once the goods are settled.
    /// </summary>
    public static System.Action ReceiptValidationEvent;

    /// <summary>
    /// Accepted product entries, appended by ValidateProductsJsonFormat and searched by id for user
    /// flags, koi notes and decoration names.
    /// </summary>
    private static JSONArray _jsonProducts = new JSONArray();
    #endregion

    #region initialize
    /// <summary>
    /// Must run before any purchase. It registers the validator and the product factory with IAP,
    /// then subscribes the handlers to IAP.Obj's events.
    /// </summary>
    public static void Initialise(IAP inIAP)
    {
        IAP.Initialise(inIAP, "STORE_LICENSE_PUBLIC_KEY_PLACEHOLDER", ValidateProductsJsonFormat, CreateIAPProduct);
        IAP.Obj.DisplayMessageEvent += DisplayPurchaseMessage;
        IAP.Obj.ReceiptVerifiedEvent += OnPurchaseReceiptVerifiedHandler;
    }
    #endregion

    #region processing
    /// <summary>
    /// Index, id, USD estimate and quantity come from the JSON entry, and the shown price comes
    /// from the store's localized string. Returns null when the store has no product; int.Parse
    /// throws if index isn't an integer.
    /// </summary>
    private static ProductClass     CreateIAPProduct(Product inProduct, JSONNode inJsonData) 
    {
        if (inProduct == null)
            return null;

        ProductClass    product = new ProductClass(int.Parse(inJsonData["index"].Value),
                                                    inJsonData["id"].Value,
                                                    string.Empty,
                                                    inJsonData["UsdEstimate"].Value.ToString(),
                                                    inProduct.metadata.localizedPriceString,
                                                    inJsonData["quantity"].Value.ToString()
                                                    );

        return product;
    }

    public static void OnPurchaseReceiptVerifiedHandler(URLVariables data,  IStoreController inStoreControl) 
    {
        string      errorFromServer;
        string      itemId;
        string      inboxData = string.Empty;

        ReceiptStatus       receiptStatus = OnReceiptVerifiedByServer(data, out errorFromServer, out itemId);

        // The waiting alert is hidden for every status before the reply is handled.
        AlertManager.HideWaitingForServerAlert();

        string      productType = null;
        int         productQuantity = 0;

        // Valid and already-processed receipts share the path below, but only a valid one credits
        // goods. An already-processed one credits nothing and, for decorations, only raises
        // PurchaseSuccessEvent.
        if (receiptStatus == ReceiptStatus.ALREADY_PROCESSED || receiptStatus == ReceiptStatus.VALID_RECEIPT)
        {
            // A missing productType or quantity is only reported. The purchase is still confirmed,
            // and the steps after this chain still run.
            if (!data.tryGetSingleValue(PRODUCT_TYPE, out productType))
            {
                GameClass.HandleError("[InAppPurchaseStore.cs] Missing productType: " + data.ToString(), false);
            }
            else if (!data.tryGetSingleIntValue("quantity", out productQuantity))
            {
                GameClass.HandleError("[InAppPurchaseStore.cs] Missing quantity: " + data.ToString(), false);
            }
            else if (receiptStatus == ReceiptStatus.ALREADY_PROCESSED)
            {
                Common.OutputAppendText(string.Format("Already Processed id"), 0x80);

                if (productType == TYPE_DECORATION && PurchaseSuccessEvent != null)
                    PurchaseSuccessEvent(data);
            }
            else
            {
                // Example: a valid pearls receipt with quantity 100 adds 100 to PremiumCurrency.
                if (productType == TYPE_PEARLS)
                    GameClass.Obj.GameData.PremiumCurrency += productQuantity;
                else if (productType == TYPE_ESSENCE)
                    GameClass.Obj.GameData.EssenceCurrency += productQuantity;
                else if (productType == TYPE_DECORATION)
                {
                    int productIndex = -1;
                    // A decoration reply without productIndex is neither credited nor reported.
                    if (data.tryGetSingleIntValue("productIndex", out productIndex))
                    {
                        GameClass.Obj.GameData.IncrementDecorationOwned(productIndex);
                        if (PurchaseSuccessEvent != null)
                            PurchaseSuccessEvent(data);
                    }
                }
                else
                    GameClass.HandleError("[InAppPurchase.cs] Purchase ErrorData: " + data.ToString(), false);
            }

            // itemId is the reply's productId. Confirming tells the store the purchase has been
            // handled, so it is no longer reported as pending.
            Product         product = inStoreControl.products.WithID(itemId);
            inStoreControl.ConfirmPendingPurchase(product);

            // check IAP product flags for special purchases
            if (_jsonProducts != null)
            {
                // The first product entry with this id and a userflag key sets that flag on the
                // game data.
                for (int i = 0; i < _jsonProducts.Count; i++)
                {
                    JSONNode    p = _jsonProducts[i];

                    if (p.ContainsKey("userflag") && p.ContainsKey("id") && p["id"].Value == itemId)
                    {
                        int flag = p["userflag"].AsInt;
                        GameClass.Obj.GameData.SetFlag(true, flag);
                        break;
                    }
                }
            }

            // send analytics
            SendDataToAnalytics(product, productType, itemId);

            // Marks the player as paying, notifies listeners, then processes any inbox data that
            // came with the reply.
            GameClass.Obj.FlagPayingPlayer = true;
            if (ReceiptValidationEvent != null)
            {
                ReceiptValidationEvent();
            }
            
            if (data.tryGetSingleValue("inboxData", out inboxData) == true)
                GameClass.Obj.ProcessInboxData(inboxData);

            // The success text is built from _itemPurchasedQuantity, which
            // OnReceiptVerifiedByServer set for this reply.
            DisplayPurchaseMessage(itemId, IAP.MessageResult.SUCCESS, productType);

            IAP.Obj.StopTimeOut();
        }
        else if (receiptStatus == ReceiptStatus.INVALID_RECEIPT || receiptStatus == ReceiptStatus.ERROR)
        {
            // An invalid or unreadable receipt is still confirmed with the store and reported as a
            // signature failure, and nothing is credited. Only the ERROR case also passes the
            // server message to HandleError.
            inStoreControl.ConfirmPendingPurchase(inStoreControl.products.WithID(itemId));
            IAP.Obj.PurchaseErrorMessage(PurchaseFailureReason.SignatureInvalid);

            if (receiptStatus == ReceiptStatus.INVALID_RECEIPT)
            {
                Common.OutputAppendText(string.Format("Invalid receipt, not unlocking content"), 0x80);
            }
            else
            {
                GameClass.HandleError(errorFromServer, true);
                Common.OutputAppendText(string.Format("There is error in the receipt"), 0x80);
            }

            IAP.Obj.StopTimeOut();
        }
        else if (receiptStatus == ReceiptStatus.WAIT_FOR_SERVER)
        {
            // For WAIT_FOR_SERVER, nothing is confirmed and the timeout isn't stopped, so a later
            // reply or the TIMEOUT message settles the purchase.
            Common.OutputAppendText(string.Format("waiting for server to process"), 0x80);
        }
    }

    /// <summary>
    /// Classifies the reply by its result field. ok, ok_alreadyProcessed and ok_waitForServer map
    /// to their statuses, and any other result maps to INVALID_RECEIPT. Without a transactionId,
    /// only ok_alreadyProcessed is accepted; anything else stays ERROR with a message. A parse
    /// failure, such as a non-numeric quantity, is caught and leaves ERROR with the exception text.
    /// </summary>
    private static ReceiptStatus OnReceiptVerifiedByServer(URLVariables inData, out string outErrorMessage, out string outItemId)
    {
        Common.OutputAppendText("IAP::OnReceiptVerifiedByServer(): " + inData, 0x80);

        string transactionId = inData.getSingleValue("transactionId");

        outErrorMessage = string.Empty;
        outItemId = string.Empty;

        ReceiptStatus receiptStatus = ReceiptStatus.ERROR;

        if (!string.IsNullOrEmpty(transactionId))
        {
            try
            {
                if (inData.getSingleValue("result") == "ok_waitForServer")
                {
                    receiptStatus = ReceiptStatus.WAIT_FOR_SERVER;
                }
                else if (inData.getSingleValue("result") == "ok")
                {
                    // Quantity and product id are read only for ok and already-processed replies;
                    // other replies leave outItemId empty.
                    _itemPurchasedQuantity = int.Parse(inData.getSingleValue("quantity"));
                    outItemId = inData.getSingleValue("productId"); // set for updating analytics

                    receiptStatus = ReceiptStatus.VALID_RECEIPT;
                }
                else if (inData.getSingleValue("result") == "ok_alreadyProcessed")
                {
                    _itemPurchasedQuantity = int.Parse(inData.getSingleValue("quantity"));
                    outItemId = inData.getSingleValue("productId");
                    receiptStatus = ReceiptStatus.ALREADY_PROCESSED;
                }
                else
                {
                    // An errorCode, if present, goes into the message, for example "Error Code:
                    // 12."
                    if (inData.getSingleValue("errorCode") != null)
                        outErrorMessage = "Error Code: " + inData.getSingleValue("errorCode") + ".";
                    else
                        outErrorMessage = string.Empty;

                    Common.OutputAppendText("IAP::OnReceiptVerifiedByServer(): Receipt verification unsuccessful, result: " + inData.getSingleValue("result") + " message: " + outErrorMessage, 0x80);
                    receiptStatus = ReceiptStatus.INVALID_RECEIPT;
                }
            }
            catch (Exception ex)
            {
                Common.OutputAppendText("IAP::OnReceiptVerifiedByServer(): Error parsing server response: [" + ex.Source + "] " + ex.ToString(), 0x80);
                outErrorMessage = "IAP::OnReceiptVerifiedByServer(): Error parsing server response: [" + ex.Source + "] " + ex.ToString();
            }
        }
        else
        {
            Common.OutputAppendText("IAP::OnReceiptVerifiedByServer() transactionID not found in data: " + inData, 0x80);

            // A reply without a transactionId is still accepted when the server says it was
            // already processed. Its quantity is parsed here outside the try block, so a bad value
            // throws to the caller.
            if (inData.getSingleValue("result") == "ok_alreadyProcessed")
            {
                _itemPurchasedQuantity = int.Parse(inData.getSingleValue("quantity"));
                outItemId = inData.getSingleValue("productId");
                receiptStatus = ReceiptStatus.ALREADY_PROCESSED;
            }
            else
            {
                outErrorMessage = "IAP::OnReceiptVerifiedByServer(): Missing Transaction ID, check receipt on log";
            }
        }

        return receiptStatus;
    }

    /// <summary>
    /// Walks the product JSON recursively, descending into nested arrays. Each object with a
    /// non-empty id and a pearls, essence or decoration type is appended to _jsonProducts, and
    /// other entries are dropped. Every level returns the same static array.
    /// </summary>
    private static JSONArray ValidateProductsJsonFormat(JSONNode inJson)
    {
        int jsonCount = inJson.Count;
        for (int row = 0; row < jsonCount; row++)
        {
            JSONNode    o = inJson[row];

            if (o.AsArray == null)
            {
                if (o.ContainsKey(TYPE_KEY) == true && o.ContainsKey("id") == true &&
                    o["id"].Value != string.Empty)
                {
                    string type = o[TYPE_KEY].Value;

                    if (type == TYPE_PEARLS || type == TYPE_ESSENCE || type == TYPE_DECORATION)
                    {
                        _jsonProducts.Add(o);
                    }
                }
            }
            else
            {
                ValidateProductsJsonFormat(o);
            }
        }

        return _jsonProducts;
    }

    /// <summary>
    /// Linear search of IAP's product list; when several products share the identifier, the last
    /// one wins. A miss is reported as an error and returns null, and a null list returns null
    /// without any report.
    /// </summary>
    public static ProductClass GetProductByIdentifier(string inIdentifier)
    {
        ProductClass    product = null;
        List<ProductClass>  products = IAP.Obj.Products;

        if (products != null)
        {
            for (int i = 0; i < products.Count; i++)
            {
                ProductClass    p = products[i];

                if (p.Identifier == inIdentifier)
                    product = p;
            }

            if (product == null)
                GameClass.HandleError("InAppPurchaseStore::GetProductByIdentifier, could not find IAP product with identifier " + inIdentifier + ". ", true);
        }

        return product;
    }

    #endregion processing

    #region purchasing

    /// <summary>
    /// Checks internet, server status, IAP initialisation and store availability in that order; the
    /// first failure becomes the alert text and blocks the purchase.
    /// </summary>
    public static void BuyConsumable(string inIdentifier, string inProductType)
    {
        Common.OutputAppendText("Buying " + inIdentifier, 0x80);
        string message = string.Empty;

        if (GameClass.Obj.InternetReachable == false)
        {
            message = Loc.T("Please connect to the Internet for In App Purchase.", "IDS_IAP_NO_NETWORK_MESSAGE");
        }
        else if (GameClass.Obj.ServerIsOffline == true)
        {
            message = Loc.T("Zen Koi 2 servers are currently offline. Please try again in a short while.", "IDS_IAP_SERVER_OFFLINE_MESSAGE", "Zen Koi 2");
        }
        else if (IAP.Obj.IsInitialized() == false)
        {
            message = Loc.T("In App Purchase not initialized. Please contact the developer.", "IDS_IAP_NOT_INITIALIZED_MESSAGE");
        }
        else if (IAP.Obj.StoreOpen == false)
        {
            message = Loc.T("In App Purchase data not available. Please try again in a few minutes.", "IDS_IAP_DATA_NOT_AVAILABLE_MESSAGE");
        }
        else
        {
            // When the checks pass, one queued server message is sent first. With more than 5
            // queued, such as 6, the purchase is blocked with a sync message; with 1 to 5 queued
            // it still goes ahead.
            if (GameClass.Obj.ServerPhp.QueuedMessagesCount > 0)
            {
                if (GameClass.Obj.ServerPhp.QueuedMessagesCount > 5)
                    message = Loc.T("Synchronising with server. Please try again in a moment.", "IDS_IAP_SYNCHRONISING");

                GameClass.Obj.ServerPhp.SendFirstQueuedMessage();
            }
        }

        // An empty message means no check failed.
        bool isPurchaseAllowed = string.IsNullOrEmpty(message);

        if (isPurchaseAllowed == true)
        {
            IAP.Obj.BuyProductID(inIdentifier, inProductType);

            Common.OutputAppendText("Purchased item id for Android:" + inIdentifier, 0x80);
        }
        else
        {
            string alertTitle = Loc.T("In App Purchase not available", "IDS_IAP_UNAVAILABLE_TITLE");
            AlertManager.ShowAlertOk(message, alertTitle, AlertClass.Type.ALERT_STOP);
            Common.OutputAppendText(string.Format("Error due to: " + message), 0x80);
        }
    }


    /// <summary>
    /// SUCCESS builds a text for each product type from _itemPurchasedQuantity. WAITSERVER and
    /// WAITTRANSACTION show a waiting alert whose text depends on the product type. TIMEOUT
    /// replaces the waiting alert with a warning that points to support.
    /// </summary>
    public static void DisplayPurchaseMessage(string inIdentifier, IAP.MessageResult inEvent, string inProductType = "")
    {
        switch (inEvent)
        {
            case IAP.MessageResult.SUCCESS:
                {
                    string  quantityString = _itemPurchasedQuantity.ToString();
                    string  alertMessage = string.Empty;

                    if (inProductType == TYPE_PEARLS)
                    {
                        alertMessage = Loc.T(quantityString + " pearls have been added to your total.", "IDS_PURCHASE_SUCCESSFUL_BODY", quantityString);

                        // A zero quantity empties the pearl text, so only the inbox note remains,
                        // if there is one.
                        if (_itemPurchasedQuantity == 0)
                            alertMessage = string.Empty;

                        // display appropriate message if koi is to be delivered to player inbox
                        for (int i = 0; i < _jsonProducts.Count; i++)
                        {
                            JSONNode    p = _jsonProducts[i];
                            string      type = p[TYPE_KEY].Value;

                            // A pearl product whose entry has a koi key adds a note that the koi
                            // is delivered to the inbox.
                            if (type == TYPE_PEARLS && p["id"].Value == inIdentifier && p.ContainsKey("koi") == true)
                            {
                                alertMessage += " " + Loc.T("Your new koi will be delivered to your Inbox.", "IDS_KOI_IN_INBOX_MESSAGE");
                                break;
                            }
                        }
                    }
                    else if (inProductType == TYPE_DECORATION)
                    {
                        string  decorationName = string.Empty;

                        // find decoration item name
                        for (int i = 0; i < _jsonProducts.Count; i++)
                        {
                            JSONNode    p = _jsonProducts[i];
                            string      type = p[TYPE_KEY].Value;

                            if (type == TYPE_DECORATION && p["id"].Value == inIdentifier)
                            {
                                // The entry's name is the fallback text and its ids value is the
                                // localisation key.
                                decorationName = Loc.T(p["name"].Value, p["ids"].Value);
                                break;
                            }
                        }

                        // Falls back to a generic decoration text when no entry or name is found.
                        if (string.IsNullOrEmpty(decorationName) == false)
                            alertMessage = Loc.T("'" + decorationName + "' has been purchased successfully.", "IDS_PURCHASE_DECO_SUCCESSFUL_BODY", decorationName);

                        if (string.IsNullOrEmpty(alertMessage) == true)
                            alertMessage = Loc.T("The decoration has been purchased successfully.", "IDS_PURCHASE_DECO_SUCCESSFUL_BODY_DEFAULT");
                    }
                    else if (inProductType == TYPE_ESSENCE)
                    {
                        alertMessage = Loc.T(quantityString + " essence has been added to your total.", "IDS_PURCHASE_ESSENCE_SUCCESSFUL_BODY", quantityString);
                    }
                    else
                    {
                        // An unknown type is reported but still shows a plain success text.
                        GameClass.HandleError("[InAppPurchaseStore::DisplayPurchaseMessage] Unhandled product type: " + inProductType, true);
                        alertMessage = Loc.T("Purchase Successful", "IDS_PURCHASE_SUCCESSFUL_TITLE");
                    }

                    AlertManager.ShowAlertOk(alertMessage, Loc.T("Purchase Successful", "IDS_PURCHASE_SUCCESSFUL_TITLE"), AlertClass.Type.ALERT_SUCCESS, null, null, false);
                    break;
                }
          

            case IAP.MessageResult.WAITSERVER:
                if (inProductType == TYPE_PEARLS)
                    AlertManager.ShowWaitingForServerAlert(Loc.T("Delivering Pearls", "IDS_BUY_PEARLS_WAIT_SERVER"), null, 10f);
                else if (inProductType == TYPE_ESSENCE)
                    AlertManager.ShowWaitingForServerAlert(Loc.T("Delivering Essence", "IDS_BUY_ESSENCE_WAIT_SERVER"), null, 10f);
                else if (inProductType == TYPE_DECORATION)
                    AlertManager.ShowWaitingForServerAlert(Loc.T("Delivering Decoration", "IDS_BUY_DECORATION_WAIT_SERVER"), null, 10f);
                else
                    AlertManager.ShowWaitingForServerAlert(Loc.T("Purchasing Item", "IDS_BUY_UNKNOWN_WAIT"), null, 10f);
                break;

            case IAP.MessageResult.WAITTRANSACTION:
                if (inProductType == TYPE_PEARLS)
                    AlertManager.ShowWaitingForServerAlert(Loc.T("Harvesting Pearls", "IDS_BUY_PEARLS_WAIT_TRANSACTION"), null, 10f);
                else if (inProductType == TYPE_ESSENCE)
                    AlertManager.ShowWaitingForServerAlert(Loc.T("Harvesting Essence", "IDS_BUY_ESSENCE_WAIT_TRANSACTION"), null, 10f);
                else if (inProductType == TYPE_DECORATION)
                    AlertManager.ShowWaitingForServerAlert(Loc.T("Purchasing Decoration", "IDS_BUY_DECORATION_WAIT_TRANSACTION"), null, 10f);
                else
                    AlertManager.ShowWaitingForServerAlert(Loc.T("Purchasing Item", "IDS_BUY_UNKNOWN_WAIT"), null, 10f);
                break;

            case IAP.MessageResult.TIMEOUT:
                {
                    // The waiting alert is hidden before the warning, so the two don't overlap.
                    AlertManager.HideWaitingForServerAlert();

                    if (inProductType == TYPE_PEARLS)
                    {
                        AlertManager.ShowAlertOk(
                                Loc.T("The server is taking a while to respond. If you still don't receive the pearls after a few more minutes, " +
                                    "please send us a support message through the support button in the Help screen.", "IDS_TRANSACTION_SERVER_TIMEOUT_MESSAGE"),
                                Loc.T("Taking longer than expected", "IDS_TRANSACTION_SERVER_TIMEOUT"), AlertClass.Type.ALERT_WARNING
                             );
                    }
                    else if (inProductType == TYPE_ESSENCE)
                    {
                        AlertManager.ShowAlertOk(
                                Loc.T("The server is taking a while to respond. If you still don't receive the essence after a few more minutes, " +
                                    "please send us a support message through the support button in the Help screen.", "IDS_TRANSACTION_SERVER_TIMEOUT_MESSAGE"),
                                Loc.T("Taking longer than expected", "IDS_TRANSACTION_SERVER_TIMEOUT_ESSENCE"), AlertClass.Type.ALERT_WARNING);
                    }
                    else if (inProductType == TYPE_DECORATION)
                    {
                        AlertManager.ShowAlertOk(
                                Loc.T("The server is taking a while to respond. If you still don't receive the decoration after a few more minutes, " +
                                    "please send us a support message through the support button in the Help screen.", "IDS_TRANSACTION_SERVER_TIMEOUT_MESSAGE"),
                                Loc.T("Taking longer than expected", "IDS_TRANSACTION_SERVER_TIMEOUT_DECO"), AlertClass.Type.ALERT_WARNING);
                    }
                    else
                    {
                        AlertManager.ShowAlertOk(
                                Loc.T("The server is taking a while to respond. If you still don't receive your purchase after a few more minutes, " +
                                   "please send us a support message through the support button in the Help screen.", "IDS_TRANSACTION_SERVER_TIMEOUT_MESSAGE"),
                                Loc.T("Taking longer than expected", "IDS_TRANSACTION_SERVER_TIMEOUT"), AlertClass.Type.ALERT_WARNING
                        );
                    }
                        
                    break;
                }
        }
    }

    /// <summary>
    /// Logs the store's currency code and localized price with the item id. The type and quantity
    /// names only feed the text log and stay empty for unknown types.
    /// </summary>
    public static void SendDataToAnalytics(Product inProduct, string inProductType, string inItemId)
    {
        string  typeName = string.Empty;
        string  qtyName = string.Empty;

        if (inProductType == TYPE_PEARLS)
        {
            typeName = "pearlStore";
            qtyName = "pearls";
        }
        else if (inProductType == TYPE_ESSENCE)
        {
            typeName = "essenceStore";
            qtyName = "essence";
        }
        else if (inProductType == TYPE_DECORATION)
        {
            typeName = "decoStore";
            qtyName = "decorations";
        }

        FirebaseAnalyticsClass.LogInAppPurchaseTransaction(inProduct.metadata.isoCurrencyCode, System.Convert.ToDouble(inProduct.metadata.localizedPrice), inItemId);

        Common.OutputAppendText(string.Format("Total amount of " + qtyName + " from " + typeName + " bought: '{0}'", _itemPurchasedQuantity), 0x80);
    }
    #endregion
}

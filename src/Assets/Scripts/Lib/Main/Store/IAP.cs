/*
 * Connects the game to Unity IAP, runs purchases and hands each receipt to the game server for
 * checking. Initialise must run first: it sets the shared Obj instance and the static JSON and
 * product callbacks. StartStore then chooses the Android store, turns the game's product JSON into
 * the _jsonProducts list and registers each id with Unity IAP. Once OnInitialized fires,
 * SetProductListFromGame builds Products and raises StoreOpenEvent; on failure the store is
 * retried up to 31 times. A purchase goes from BuyProductID through ProcessPurchase and a local
 * receipt check to a queued server call, with a 15-second timeout shown through
 * DisplayMessageEvent.
 */
using lib.inGameStore;
using lib.locale;
using lib.utils;
using SimpleJSON;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Extension;
using UnityEngine.Purchasing.Security;
using Application = UnityEngine.Application;
using Time = UnityEngine.Time;

/// <summary>
/// Implements IStoreListener, so Unity IAP calls OnInitialized, OnInitializeFailed, ProcessPurchase
/// and OnPurchaseFailed on this component.
/// </summary>
public class IAP: MonoBehaviour, IStoreListener {

	/// <summary>
	/// Lets the UI show purchase progress; productType carries the type string given to
	/// BuyProductID.
	/// </summary>
	public delegate void DisplayMessageEventHandler(string productSKU, MessageResult EventMessage, string productType = "");
	/// <summary>
	/// Receives the raw product JSON from StartStore and returns the array whose entries each need
	/// an "id" field; the result becomes _jsonProducts.
	/// </summary>
	public delegate JSONArray InitializationEventHandler(JSONNode inJsonData);
	/// <summary>
	/// Builds the game's ProductClass from a store Product and its JSON entry; returning null makes
	/// SetProductListFromGame record an error and skip the item.
	/// </summary>
	public delegate ProductClass ProductCreateEventHandler(Product inProduct, JSONNode inJsonData);
	/// <summary>
	/// Called with the server's reply and the store controller once a purchase has been checked on
	/// the server.
	/// </summary>
	public delegate void ReceiptVerifiedEventHandler(URLVariables data, IStoreController inStoreControl);
	public delegate void StoreOpenEventHandler();

	/// <summary>
	/// State reported through DisplayMessageEvent: WAITTRANSACTION when a purchase starts,
	/// WAITSERVER while the server checks the receipt, TIMEOUT after 15 seconds without a reply.
	/// </summary>
	public enum MessageResult {
		SUCCESS = 0,
		WAITSERVER = 1,
		WAITTRANSACTION = 2,
		TIMEOUT = 3
	}

	private enum ReceiptStatus {
		VALID_RECEIPT = 0,
		WAIT_FOR_SERVER = 1,
		ALREADY_PROCESSED = 2,
		INVALID_RECEIPT = 3,
		ERROR = 4
	}

	/// <summary>
	/// Selected store; StartStore sets one of the four Android values, falling back to GOOGLE_PLAY.
	/// </summary>
	private enum Store {
		GOOGLE_PLAY = 0,
		AMAZON = 1,
		SAMSUNG = 2,
		CLOUD_MOOLAH = 3,
		IOS = 4,
		EDITOR = 5
	}

	/// <summary>
	/// Single-bit values (bit 7 and bit 27) passed with each log line to Common.OutputAppendText.
	/// </summary>
	private const uint LOG_PURCHASES = 128u;
	private const uint LOG_QA = 134217728u;

	/// <summary>
	/// Drives the store-specific setup in ConfigureIAPStore and receipt handling in ProcessPurchase
	/// and ReceiptValidator.
	/// </summary>
	private Store _selectedStore                           = Store.EDITOR;
	/// <summary>
	/// Set only in OnInitialized; together with _storeExtensionProvider it decides IsInitialized.
	/// </summary>
	private                  IStoreController _storeController;
	private                  IExtensionProvider _storeExtensionProvider;
	/// <summary>
	/// Running timeout coroutine, kept so StopTimeOut can cancel it; the coroutine clears it when
	/// it finishes.
	/// </summary>
	private                  IEnumerator _storeServerVerificationTimeout;
	private List<ProductClass> _products;
	/// <summary>
	/// Every product id registered with Unity IAP, in JSON order; ProcessPurchase matches purchases
	/// against this list.
	/// </summary>
	private List<string> _productIdStringList      = new List<string>();
	/// <summary>
	/// Output of the init handler; StartStore compares against it so the same node is not converted
	/// twice.
	/// </summary>
	private JSONArray _jsonProducts;
	private bool _storeOpen;
	/// <summary>
	/// Set while a purchase is in progress so BuyProductID refuses a second one; cleared by
	/// OnPurchaseFailed, OnDeferred and the server completion handler.
	/// </summary>
	private bool _gameActionLockForBuy;
	private bool _deferredPurchasesAlerted;
	private string _lastIapErrorMessage;
    /// <summary>
    /// Id and type of the current purchase, passed back on every DisplayMessageEvent until the next
    /// purchase replaces them.
    /// </summary>
    private string _idForProductBeingPurchased;
    private string _typeForProductBeingPurchased;
    /// <summary>
    /// One character per initialization step, added by AddDebugInfoString and attached to error
    /// reports.
    /// </summary>
    private string _debugInitializeSequence = string.Empty;
	/// <summary>
	/// Static, so the key given to the four-argument Initialise survives until ConfigureIAPStore
	/// applies it for Google Play.
	/// </summary>
	private static          string _googleApiKey           = string.Empty;

	/// <summary>
	/// Shared instance, set by Initialise.
	/// </summary>
	public static IAP Obj;

	public event                     StoreOpenEventHandler      StoreOpenEvent;
	public ReceiptVerifiedEventHandler ReceiptVerifiedEvent;
	public DisplayMessageEventHandler DisplayMessageEvent;
	/// <summary>
	/// Static callbacks shared by every instance; Initialise stores them even when null, after
	/// reporting the error.
	/// </summary>
	private static   ProductCreateEventHandler _productCreateHandler;
	private static   InitializationEventHandler _initHandler;

	/// <summary>
	/// Step markers for _debugInitializeSequence; for example a clean first start records
	/// 'i','s','p', the first character of the first product id, then 'g','b' and 'o'.
	/// </summary>
	private const char DEBUG_INITIALIZE = 'i';
	private const char DEBUG_START_STORE = 's';
	private const char DEBUG_POPULATE_STORE = 'p';
	private const char DEBUG_EMPTY_JSON = 'J';
	private const char DEBUG_INITIALIZE_BUILDER = 'b';
	private const char DEBUG_ONINITIALIZED = 'o';
	private const char DEBUG_STORE_CONTROLLER_NULL = 'C';
	private const char DEBUG_STORE_EXTENSION_NULL = 'X';
	private const char DEBUG_GOOGLE_SETTING = 'g';
	private const char DEBUG_INVALID_STORE_ERROR = 'e';
	private const char DEBUG_INITIALIZE_FAILED = 'f';
	private const char DEBUG_REINITIALIZE = 'r';
	private const char DEBUG_PRODUCT_EMPTY = 'E';
	private const char DEBUG_PRODUCT_NOT_EMPTY = 'N';
	private const char DEBUG_CREATED_ITEM_NULL = 'I';
	private const char DEBUG_PRODUCT_HANDLER_NULL = 'H';
	/// <summary>
	/// Makes OnInitializeFailed report a lasting failure at most once.
	/// </summary>
	private bool _initializationFailureReported;
	/// <summary>
	/// Makes the Products getter report a null or empty list at most once for this instance; it is
	/// never cleared.
	/// </summary>
	private bool _productEmptyErrorReporting;
	/// <summary>
	/// Number of ReInitialize calls; once it is above zero, AddDebugInfoString stops recording.
	/// </summary>
	private int _reintializationCount;
	/// <summary>
	/// Localized text for the latest initialization failure, set by OnInitializeFailed through
	/// GetErrorMessage.
	/// </summary>
	public string LastIapErrorMessage
	{
		get
		{
			return _lastIapErrorMessage;
		}
	}

	/// <summary>
	/// True once SetProductListFromGame has run, even if some products failed; OnInitializeFailed
	/// sets it back to false.
	/// </summary>
	public bool StoreOpen
	{
		get
		{
			return _storeOpen;
		}
	}

	/// <summary>
	/// Returns null, never an empty list, when no products exist, so callers must check for null.
	/// </summary>
	public List<ProductClass> Products
	{
		get
		{
			// In order for StoreController.products.WithID(productId); to work, you need to call IAP.Initialise before
			// IAP.products are assigned
			if (_products!=null && _products.Count>0)
			{
				return _products;
			}

			if (_products==null)
			{
				if (!_productEmptyErrorReporting)
				{
					GameClass.HandleError("IAP::Products, _products is null, check initialization process. Debug string: " +  _debugInitializeSequence, true);
					_productEmptyErrorReporting = true;
				}
			}
			else if (!_productEmptyErrorReporting)
			{
				GameClass.HandleError("IAP::Products, we are trying to retrieve an empty product list. Debug string: " +  _debugInitializeSequence, true);
				_productEmptyErrorReporting = true;
			}

			// Reached for both null and empty lists; only the first such call is reported.
			return null;
		}
	}

	/// <summary>
	/// Both references come from OnInitialized, so this is false until Unity IAP has answered
	/// successfully.
	/// </summary>
	public bool IsInitialized()
	{
		// Only say we are initialized if both the Purchasing references are set.
		return _storeController != null && _storeExtensionProvider != null;
	}

	/// <summary>
	/// Stores the Google Play public key first, then runs the common setup.
	/// </summary>
	public static void Initialise(IAP inIAP, string inGooglePlayKey, InitializationEventHandler inInitHandler,
		ProductCreateEventHandler inProductCreateHandler)
    {
	    _googleApiKey = inGooglePlayKey;
	    Initialise(inIAP, inInitHandler, inProductCreateHandler);
    }

    /// <summary>
    /// Must be called before StartStore: without the init handler StartStore never fills
    /// _jsonProducts.
    /// </summary>
    public static void Initialise(IAP inIAP, 
							InitializationEventHandler inInitHandler, 
							ProductCreateEventHandler inProductCreateHandler)
	{
		Common.OutputAppendText("Step 1: Initialise Store", LOG_PURCHASES);
		Common.OutputAppendText("IAP.cs::Initialise", LOG_QA);
		// Sets Obj before anything else so the debug marker is written on the instance being set
		// up.
		Obj = inIAP;
		Obj.AddDebugInfoString(DEBUG_INITIALIZE);

		if (inInitHandler==null)
		{
			GameClass.HandleError("IAP::Initialise inInitHandler is null", true);
		}

		// A null handler is reported but still stored, so later calls see null.
		_initHandler = inInitHandler;

		if (inProductCreateHandler==null)
		{
			GameClass.HandleError("IAP::Initialise inProductCreateHandler is null", true);
		}

		_productCreateHandler = inProductCreateHandler;
	}

    /// <summary>
    /// Also the retry path: ReInitialize calls it again with the stored _jsonProducts.
    /// </summary>
    public void StartStore(JSONNode inProducts)
    {
	    Common.OutputAppendText("Step 2: Starting Store", LOG_PURCHASES);
	    AddDebugInfoString(DEBUG_START_STORE);

	    // Maps Unity's configured Android store onto Store; any other value, including a
	    // non-Android build, is treated as Google Play.
	    StandardPurchasingModule modules = StandardPurchasingModule.Instance();
	    if (modules.androidStore == AndroidStore.GooglePlay)
	    {
		    _selectedStore = Store.GOOGLE_PLAY;
	    }
	    else if (modules.androidStore == AndroidStore.AmazonAppStore)
	    {
		    _selectedStore = Store.AMAZON;
	    }
	    else if (modules.androidStore == AndroidStore.SamsungApps)
	    {
		    _selectedStore = Store.SAMSUNG;
	    }
	    else if (modules.androidStore == AndroidStore.CloudMoolah)
	    {
		    _selectedStore = Store.CLOUD_MOOLAH;
	    }
	    else
	    {
		    _selectedStore = Store.GOOGLE_PLAY;
	    }

	    // Runs the init handler only when the node differs from the stored one, so a retry with
	    // _jsonProducts keeps the existing list.
	    if (_jsonProducts != inProducts && _initHandler!=null)
	    {
		    _jsonProducts = _initHandler(inProducts);
	    }

	    // Once a controller exists the store is already connected and nothing is rebuilt.
	    if (_storeController==null)
	    {
		    try
		    {
			    ConfigureIAPStore();
		    }
		    catch (Exception e)
		    {
			    // Setup errors are reported with the debug sequence instead of being thrown to the
			    // caller.
			    GameClass.HandleError(" Error: " + e.GetType() + ", " + e.Message + " stack trace: " + e.StackTrace + 
			                          " debugInit: " + _debugInitializeSequence, true);
		    }
	    }
    }

    /// <summary>
    /// Registers every JSON product id with a ConfigurationBuilder and starts Unity IAP's
    /// asynchronous initialization.
    /// </summary>
    private void ConfigureIAPStore()
    {
	    // IAP.StartStore can add null _jsonProducts if no connection occurs. 
		if (_jsonProducts==null)
		{
			Common.OutputAppendText("Step 3: Connecting To Store with empty json product", LOG_PURCHASES);
			AddDebugInfoString(DEBUG_EMPTY_JSON);
		}
		else
		{
			Common.OutputAppendText("Step 3: Connecting To Store", LOG_PURCHASES);
			AddDebugInfoString(DEBUG_POPULATE_STORE);
		}

		// Returns early when already connected, so product ids are not registered twice.
		if (IsInitialized())
		{
			return;
		}


		var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

		// Each JSON entry's "id" becomes a consumable product; the same id is appended to
		// _productIdStringList.
		for (int i = 0; i < _jsonProducts.Count; i++)
		{
			string productId = _jsonProducts[i]["id"].Value;

			// keep track of all the IAP ids.
			_productIdStringList.Add(productId);
			
			builder.AddProduct(productId, ProductType.Consumable);
		}

		// Records the first character of the first registered id in the debug sequence.
		AddDebugInfoString(_productIdStringList[0][0]);
		switch (_selectedStore) {
		case Store.GOOGLE_PLAY: // Google Play
			AddDebugInfoString(DEBUG_GOOGLE_SETTING);
            // Google Play needs the public key for its own receipt checks.
            builder.Configure<IGooglePlayConfiguration>().SetPublicKey(_googleApiKey);
			break;

		case Store.AMAZON: // Amazon
			break;

		case Store.SAMSUNG: // Samsung
			break;

		case Store.CLOUD_MOOLAH: // Cloud Moolah
			break;

		default:
			// Do not continue. Probable invalid build settings.
			AddDebugInfoString(DEBUG_INVALID_STORE_ERROR);
			break;
		}
		
		// Asynchronous: the result comes back later through OnInitialized or OnInitializeFailed.
		UnityPurchasing.Initialize(this, builder);
	
		AddDebugInfoString(DEBUG_INITIALIZE_BUILDER);
    }

	//new UnityEngine.Purchasing interface
	public void OnInitialized(IStoreController controller, IExtensionProvider extensions) 
	{		
		// Stores both references before calling IsInitialized, which reads them.
		AddDebugInfoString(DEBUG_ONINITIALIZED);
		Common.OutputAppendText("Step 4: OnInitialized: PASS", LOG_PURCHASES);
		_storeController = controller;		
		_storeExtensionProvider = extensions;

		//save products as ProductClass entries in game
		if (IsInitialized())
		{
			// Products should not exist yet; if they do, this is reported but the list is still
			// rebuilt.
			if (_products!=null)
			{
				GameClass.HandleError("IAP::OnInitialized, product is created before SetProductListFromGame(). " + 
				                      "DebugString:" + _debugInitializeSequence, true);
			}

			SetProductListFromGame();
		}
		else
		{
			// Reports which reference was null and how many products the controller knows,
			// alongside the retry count.
			int allProductsInBuildCount = 0;
			if (_storeController==null)
			{
				AddDebugInfoString(DEBUG_STORE_CONTROLLER_NULL);
			}
			else
			{
				allProductsInBuildCount = _storeController.products.all.Length;
			}

			if (_storeExtensionProvider==null)
			{
				AddDebugInfoString(DEBUG_STORE_EXTENSION_NULL);
			}

			GameClass.HandleError("IAP::OnInitialized, DebugString:" +  _debugInitializeSequence  + " " + _reintializationCount + " " + allProductsInBuildCount, true);
		}
	}

	/// <summary>
	/// Marks the store closed, keeps a user-facing message and retries through ReInitialize.
	/// </summary>
	public void OnInitializeFailed(InitializationFailureReason error) 
	{
		AddDebugInfoString(DEBUG_INITIALIZE_FAILED);
		Common.OutputAppendText("Step 4: OnInitializeFailed InitializationFailureReason:" + error, LOG_PURCHASES);
		_storeOpen = false;

		// Keeps the message for callers through LastIapErrorMessage; no alert is shown here.
		_lastIapErrorMessage = GetErrorMessage(error);

		// NOTE: Continuing infinitely won't help, so we stop eventually and just revert to IDLE and hope subsequent launches are lucky
		if (!_initializationFailureReported && _reintializationCount > 30)
		{
			// Reported on the 32nd failure, when the count has reached 31 after 31 retries;
			// PurchasingUnavailable is logged as a session action, any other reason as an error.
			if (error==InitializationFailureReason.PurchasingUnavailable)
			{
				GameClass.Obj.GameData.CurrentSession.AddAction("PURCHASING_UNAVAILABLE");
			}
			else
			{
				GameClass.HandleError("IAP::ReInitialize, error message : " + error + ", Input: "  + _debugInitializeSequence + " StackTrace: " + 
				                      Environment.StackTrace, true);
			}

			_initializationFailureReported = true;
		}

		// Retried on every failure; ReInitialize itself stops after 31 retries.
		ReInitialize();
	}

	// reads product id string only from the json file
	public void SetProductListFromGame()
	{
		// Turns each JSON product into a ProductClass using the store's product data, then opens
		// the store.
		Common.OutputAppendText("Step 5: Assigning Product", LOG_PURCHASES);

		// Reuses the existing list when present, so any reference held by callers sees the new
		// contents.
		if (_products!=null)
		{
			AddDebugInfoString(DEBUG_PRODUCT_NOT_EMPTY);
			_products.Clear();
		}
		else
		{
			AddDebugInfoString(DEBUG_PRODUCT_EMPTY);
			_products = new List<ProductClass>();
		}

		// errorsFound covers handler failures and unavailable products; invalidStoreItems only
		// lists the unavailable ones.
		bool errorsFound = false;
		string invalidStoreItems = string.Empty;

		// Requires _storeController, so this must only run after OnInitialized.
		for (int i=0;i<_jsonProducts.Count;i++)
		{
			JSONNode tempJson = _jsonProducts[i];
			string productString = tempJson["id"].Value;

			//get product information from store instead of back-end
			Product tempProduct = _storeController.products.WithID(productString);

			// Looks like items are only available when they are connected and can be 
			// fetched from the server. The local version might fail given the circumstances.
			if (tempProduct != null && tempProduct.availableToPurchase)
			{
				// NOTE that price here will not be localised
				// Also note iOS developers can use tempProduct.metadata.localizedPrice instead of Price
				if (_productCreateHandler!=null)
				{
					// The handler gets both the store product and the JSON entry; only a non-null
					// result is kept.
					ProductClass product_obj = _productCreateHandler(tempProduct, tempJson);
					if (product_obj != null)
					{
						_products.Add(product_obj);
					}
					else
					{
						errorsFound = true;
						AddDebugInfoString(DEBUG_CREATED_ITEM_NULL);
					}
				}
				else
				{
					errorsFound = true;
					AddDebugInfoString(DEBUG_PRODUCT_HANDLER_NULL);
				}
			}
			else if (tempProduct == null || !tempProduct.availableToPurchase)
			{
				// Only the last dot-separated part of the id is reported, for example "c" for an
				// id "a.b.c".
				string[] productIdParts = productString.Split('.');
				string station = productIdParts[productIdParts.Length - 1];
				errorsFound = true;

				invalidStoreItems += station + " ";
			}
		}

		// With no names collected, the errors came from the create handler and only the debug
		// string is reported.
		if (errorsFound)
		{
			if (string.IsNullOrEmpty(invalidStoreItems))
			{
				GameClass.HandleError("IAP::SetProductListFromGame, Debug string: " + _debugInitializeSequence, true);
			}
			else
			{
				GameClass.HandleError("IAP::SetProductListFromGame, Debug string: " + _debugInitializeSequence + 
				                      " Item with fetching problem: " + invalidStoreItems, true);
			}
		}

		// The store opens even if some or all products failed; Products then returns null when
		// none were created.
		_storeOpen = true;

		StoreOpenEvent?.Invoke();
		Common.OutputAppendText("Connected to Store", LOG_PURCHASES);
	}

	/// <summary>
	/// Each call raises the count; the 32nd call returns without restarting, so there are at most
	/// 31 retries.
	/// </summary>
	private void ReInitialize()
	{
		_reintializationCount++;
		if (_reintializationCount > 31)
		{
			return;
		}
		Common.OutputAppendText("Step 5: Re-Initialising", LOG_PURCHASES);
		AddDebugInfoString(DEBUG_REINITIALIZE);

		// Passes the stored list, which makes StartStore skip the init handler and only reconnect.
		StartStore(_jsonProducts);
	}

	/// <summary>
	/// Starts a purchase; its result arrives later in ProcessPurchase or OnPurchaseFailed.
	/// </summary>
	public void BuyProductID(string productId, string inProductType)
	{
		try{
			// If the store is initialised and product is found and is available for purchase
			if (IsInitialized()) 
			{
				Product product = _storeController.products.WithID(productId);
				// Buys only when the product exists, can be bought and no other purchase holds the
				// lock.
				if (product!=null && product.availableToPurchase && !_gameActionLockForBuy)
				{
					Common.OutputAppendText(string.Format("Purchasing product asychronously: '{0}'", product.definition.id), LOG_PURCHASES);
					// lock out game use while the purchase is in progress.
					_gameActionLockForBuy = true;
					// Kept so later progress, server and timeout messages name the right product.
					_idForProductBeingPurchased = productId;
					_typeForProductBeingPurchased = inProductType;

					//display message, wait for purchase
					DisplayMessageEvent?.Invoke(_idForProductBeingPurchased, MessageResult.WAITTRANSACTION, inProductType);
					// Asynchronous; the method returns straight away.
					_storeController.InitiatePurchase(product);
					return;
				}
				// even though store is initialized, something  is wrong with the item being accessed at this time
				else if (_gameActionLockForBuy)
				{
					// A purchase is already in progress: shows an unavailable alert with code (0).
					string errorCode = Loc.T("In App Purchase not available", "IDS_IAP_UNAVAILABLE_TITLE") + " (0)";
					string errorAlertTitle = Loc.T("In-App Purchases", "IDS_IAP_WARNING_TITLE");
					AlertManager.ShowAlertOk(errorCode, errorAlertTitle, AlertClass.Type.ALERT_ERROR, null, null, false);
				}
				else
				{
					// Unknown or unavailable product: shown as code (3) through
					// PurchaseErrorMessage.
					PurchaseErrorMessage(PurchaseFailureReason.ProductUnavailable);
					Common.OutputAppendText("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase", LOG_PURCHASES);
				}
			}
			else 
			{
				Common.OutputAppendText("BuyProductID FAIL. Not initialized.", LOG_PURCHASES);
			}
		}
		catch (Exception errorMsg)
		{
			// Exceptions are only logged, and the buy lock may stay as it was.
			Common.OutputAppendText("BuyProductID: FAIL. Exception during purchase. " + errorMsg, LOG_PURCHASES);
		}
	}

	/// <summary>
	/// Checks the receipt locally, sends known Google Play purchases to the server and always
	/// returns Pending, so in Unity IAP the transaction stays open until it is confirmed through
	/// the store controller, which ReceiptVerifiedEvent passes on.
	/// </summary>
	public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args) {
        string productID = args.purchasedProduct.definition.id;
        string receipt = args.purchasedProduct.receipt;

        // decodes the receipt and checks to see if it's valid
        var validReceipt = ReceiptValidator(receipt);
        // On stores other than Google Play ReceiptValidator returns true without checking.
        if (validReceipt)
        {
            // we use _productIdStringList.Count instead of _products.Count because
            // the end product list can also name invalid products.
            for (int i = 0; i < _productIdStringList.Count; i++)
            {
                string iapName = _productIdStringList[i];
                // Ordinal match against the registered ids; the loop stops at the first match.
                if (String.Equals(productID, iapName, StringComparison.Ordinal))
                {
                    string matchValue = _productIdStringList[i];
                    _idForProductBeingPurchased = productID;

                    // Only Google Play purchases go to the server; on the other stores a match is
                    // only logged.
                    Store tempStore = _selectedStore;
                    switch (tempStore)
                    {
						case Store.GOOGLE_PLAY:
							{
								SendTransactionDataToServerAndroid(receipt);
								break;
							}
                    }

                    Common.OutputAppendText(string.Format("ProcessPurchase: PASS. Product: '{0}'", productID), LOG_PURCHASES);
                    break;
                }

                // Written for each registered id checked before the match, or for every id when
                // nothing matches.
                Common.OutputAppendText(string.Format("ProcessPurchase: FAIL. Unrecognized product: '{0}'", productID), LOG_PURCHASES);
            }
        }
        else
        {
            // Purchase is not validated locally
            Common.OutputAppendText(string.Format("ProcessPurchase: FAIL.Local Verification fail: '{0}'", productID), LOG_PURCHASES);
        }

        // See documentation on purchases here: https://docs.unity3d.com/Manual/UnityIAP.html
        return PurchaseProcessingResult.Pending;
    }

	/// <summary>
	/// Returns false only for a null result or a signature error on Google Play; every other case
	/// returns true.
	/// </summary>
	private bool ReceiptValidator(string receipt)
	{
		if (_selectedStore == Store.GOOGLE_PLAY)
		{
			try
			{
                var validator = new CrossPlatformValidator(GooglePlayTangle.Data(), AppleTangle.Data(), Application.identifier);
				// On Google Play, result has a single product ID.
				// On Apple stores, receipts contain multiple products.
                var result = validator.Validate(receipt);
                // For informational purposes, we list the receipt(s)
             
				// Execution needs to return from here if receipt is invalid
				// result has all the items transacted on the receipt
                if (result == null)
                {
                    // A null result means no usable receipt, so the purchase is not sent on.
                    return false;
                }

                Common.OutputAppendText(string.Format("Receipt is valid.Contents:"), LOG_PURCHASES);

                // Logs every receipt entry; Google and Apple fields are written only when the
                // entry has that receipt type.
                foreach (IPurchaseReceipt productReceipt in result)
                {
                    Common.OutputAppendText("productID: " + productReceipt.productID, LOG_PURCHASES);
                    Common.OutputAppendText("purchaseDate: " + productReceipt.purchaseDate, LOG_PURCHASES);
                    // TransactionID does not appear to be valid in test purchases
                    Common.OutputAppendText("transactionID: " + productReceipt.transactionID, LOG_PURCHASES);
                    
                    
                    GooglePlayReceipt google = productReceipt as GooglePlayReceipt;
                    if (null != google)
                    {
                        Common.OutputAppendText("google purchaseState: " +  google.purchaseState, LOG_PURCHASES);
                        Common.OutputAppendText("google purchaseToken: " + google.purchaseToken, LOG_PURCHASES);
                        Common.OutputAppendText("google transactionID: " +  google.transactionID, LOG_PURCHASES);
                        Common.OutputAppendText("google productID: " +  google.productID, LOG_PURCHASES);
                        Common.OutputAppendText("google purchaseDate: " + google.purchaseDate, LOG_PURCHASES);
                        Common.OutputAppendText("google packageName: " + google.packageName, LOG_PURCHASES);
                    }

                    AppleInAppPurchaseReceipt apple = productReceipt as AppleInAppPurchaseReceipt;
                    if (null != apple)
                    {
                        Common.OutputAppendText("apple originalTransactionIdentifier: " + apple.originalTransactionIdentifier, LOG_PURCHASES);
                        Common.OutputAppendText("apple subscriptionExpirationDate: " + apple.subscriptionExpirationDate, LOG_PURCHASES);
                        Common.OutputAppendText("apple cancellationDate: " + apple.cancellationDate, LOG_PURCHASES);
                        Common.OutputAppendText("apple quantity: " + apple.quantity, LOG_PURCHASES);
                    }
                }
			}
			catch (IAPSecurityException)
			{
                // A bad signature shows the "Transaction Failed" alert and stops the purchase from
                // reaching the server.
                Common.OutputAppendText(string.Format("Invalid receipt, not unlocking content"), LOG_PURCHASES);
				PurchaseErrorMessage(PurchaseFailureReason.SignatureInvalid);
				return false;
            }
		}

		return true;
	}

     #region PROCESS ANDROID INAPP PURCHASE
     /// <summary>
     /// Unpacks Unity's Google Play receipt: the "Payload" string holds JSON with the purchase
     /// "json" and its "signature".
     /// </summary>
     void SendTransactionDataToServerAndroid(string receipt)
     {
        JSONNode receiptJSON = JSON.Parse(receipt);
		string payloadNode = (string)receiptJSON["Payload"];
		JSONNode payloadJSON = JSON.Parse(payloadNode);
		string jsonNode = (string)payloadJSON["json"];
		string signatureNode = (string)payloadJSON["signature"];

		JSONClass root = new JSONClass();
		// The purchase JSON is Base64-encoded and sent together with its signature.
		root["receipt"] = Base64.encode(jsonNode, true);
		root["signature"] = signatureNode;
		string json = root.ToJSON(0);

		// Tagged "GooglePlayInAppPurchase" for the server.
		this.ProcessInAppPurchase("GooglePlayInAppPurchase", json);
     }
     #endregion
	
	#region TEST PURCHASE IAP
	/// <summary>
	/// Builds a test transaction with a made-up id and sends it along the same server path as real
	/// purchases.
	/// </summary>
	void SendTransactionDataToServerTestPurchase(string productIdentifier, string productQuantity)
    {
		int randomNum = UnityEngine.Random.Range(0, 100000);
		string hexOutput = randomNum.ToString("X");

		JSONClass root = new JSONClass();
		// The id is "Test", then a random number below 100000 in hex (255 gives "FF"), then a
		// second random value based on the user's creation time, also in hex.
		root["transactionId"] = "Test" + hexOutput + UnityEngine.Random.Range(0, GameClass.Obj.GameData.UserCreatedTime).ToString("X");
		root["identifier"] = productIdentifier;
		root["quantity"] = productQuantity;
		string json = root.ToJSON(0);

		this.ProcessInAppPurchase("TestInAppPurchase", json);
    }
    #endregion
	
    #region PROCESS INAPP PURCHASE
    /// <summary>
    /// Shows WAITSERVER, queues the server request and starts a 15-second timeout.
    /// </summary>
    private void ProcessInAppPurchase(string inPurchaseType, string inTransactionData)
    {
	    DisplayMessageEvent?.Invoke(_idForProductBeingPurchased, MessageResult.WAITSERVER, _typeForProductBeingPurchased);

		// The request is queued by the server object; the reply comes back through the event
		// subscribed below.
		QueuedServerMessageClass queuedMessage = GameClass.Obj.ServerPhp.ProcessInAppPurchase(inPurchaseType,  inTransactionData);
		queuedMessage.ServerResponseForQueuedMessage += (o,e) => ProcessInAppPurchase_CompleteHandler(o,e);

        // The coroutine is kept in a field so StopTimeOut can cancel it; the completion handler
        // does not cancel it.
        this.StartCoroutine(_storeServerVerificationTimeout = ProcessInAppPurchaseTimeout(15));
    }

    /// <summary>
    /// Runs when the server answers: passes the reply on, releases the buy lock and reports the
    /// purchase to the game data.
    /// </summary>
    private void ProcessInAppPurchase_CompleteHandler(object o, ServerResponseEventArgs e){
		URLVariables variables = e.data;

        //find to iap being registered on server,add product to user and return success message to purchasing store control manager
        //either succeeded or failed
        ReceiptVerifiedEvent?.Invoke(variables, _storeController);

        // Released after ReceiptVerifiedEvent, whatever the server answered.
        _gameActionLockForBuy = false;

        GameClass.Obj.GameData.StorePurchaseSuccessful();
    }
    #endregion

    /// <summary>
    /// Cancels a running server timeout; it does nothing when none is running.
    /// </summary>
    public void StopTimeOut()
    {
		if ( _storeServerVerificationTimeout != null){
			this.StopCoroutine(_storeServerVerificationTimeout);
		}
    }

    /// <summary>
    /// Waits the given seconds and then shows TIMEOUT; a late server reply is still handled by the
    /// completion handler.
    /// </summary>
    private IEnumerator ProcessInAppPurchaseTimeout(float inTimeout)
    {
        yield return new WaitForSeconds(inTimeout);
        // Cleared first so StopTimeOut will not stop a coroutine that has already ended.
        _storeServerVerificationTimeout = null;
        DisplayMessageEvent?.Invoke(_idForProductBeingPurchased, MessageResult.TIMEOUT, _typeForProductBeingPurchased);
    }

	// Callback from Asynchronous purchase failure.
	public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason) {
		// Logs the store-specific id, which can differ from the id used in BuyProductID.
		Common.OutputAppendText(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}",
			product.definition.storeSpecificId, failureReason), LOG_PURCHASES);
		
		// Hides the waiting alert before showing the error, then releases the buy lock so a new
		// purchase can start.
		AlertManager.HideWaitingForServerAlert();

		PurchaseErrorMessage(failureReason);

		_gameActionLockForBuy = false;
	}

	// request for the purchase Items which can be restored 
	public void RestorePurchases()
	{
		// If Purchasing has not yet been set up ...
		if (!IsInitialized()) {
			// ... report the situation and stop restoring. Consider either waiting for
			// initialization or retrying initialization.
			Common.OutputAppendText("RestorePurchases FAIL. Store Not initialized.", LOG_PURCHASES);
			// Without the extension provider the Apple extension cannot be fetched.
			return;
		}

		// If we are running on an Apple device ... 
		if (Application.platform == RuntimePlatform.IPhonePlayer || 
			Application.platform == RuntimePlatform.OSXPlayer) {
			// ... begin restoring purchases
			Common.OutputAppendText("RestorePurchases started ...", LOG_PURCHASES);

			// Fetch the Apple store-specific subsystem.
			var apple = _storeExtensionProvider.GetExtension<IAppleExtensions>();
			// Restored purchases, if any, come back through ProcessPurchase; the callback only
			// logs the first phase.
			apple.RestoreTransactions((bool result) => {
				// The first phase of restoration. If no more responses are received on ProcessPurchase then 
				// no purchases are available to be restored.
				Common.OutputAppendText("RestorePurchases continuing: " + result + ". If no further messages, no purchases available to restore.", LOG_PURCHASES);
			});
		} else {
			// Restoring is only tried on iPhone and macOS players.
			Common.OutputAppendText("RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform, LOG_PURCHASES);
		}
	}

	/// <summary>
	/// A purchase on hold releases the lock like a failure but shows an info alert instead of an
	/// error.
	/// </summary>
	private void OnDeferred(Product item) {
		AlertManager.HideWaitingForServerAlert();
		_gameActionLockForBuy = false;

		if (!_deferredPurchasesAlerted) {
			// Display this message only once
			AlertManager.ShowAlertOk(Loc.T("Please wait while your parent or guardian approves your purchase", "IDS_DEFERRED_MESSAGE"),
			                         Loc.T("Purchase On Hold", "IDS_DEFERRED_TITLE"), AlertClass.Type.ALERT_INFO, ResetDeferredPurchaseAlert, null, false);
			// Set until ResetDeferredPurchaseAlert runs; that method is passed to ShowAlertOk with
			// the alert.
			_deferredPurchasesAlerted = true;
		}
	}

	/// <summary>
	/// Clears the flag so the next deferred purchase can alert again.
	/// </summary>
	private void ResetDeferredPurchaseAlert() {
		_deferredPurchasesAlerted = false;
	}

	/// <summary>
	/// Turns a failure reason into a localized alert; the number in brackets tells the reasons
	/// apart, (1) to (5).
	/// </summary>
	public void PurchaseErrorMessage(PurchaseFailureReason inFailureReason)
	{
		string errorMessage = inFailureReason.ToString();

		switch (inFailureReason)
		{
			// A bad signature and a duplicate transaction share one message, followed by the
			// reason's name on a new line.
			case PurchaseFailureReason.SignatureInvalid:
				errorMessage =  Loc.T("Unfortunately something went wrong with the purchase. Please let us know what you were trying to buy and we'll look into it immediately.", "IDS_RECEIPT_VERIFICATION_FAILED_MESSAGE") + "\n" + errorMessage;
				AlertManager.ShowAlertOk(errorMessage, Loc.T("Transaction Failed", "IDS_TRANSACTION_FAILED"), AlertClass.Type.ALERT_ERROR, null, null, false);
				Common.OutputAppendText(string.Format("PurchaseErrorMessage: {0}", (errorMessage)), LOG_PURCHASES);
				break;
			case PurchaseFailureReason.DuplicateTransaction:
				errorMessage =  Loc.T("Unfortunately something went wrong with the purchase. Please let us know what you were trying to buy and we'll look into it immediately.", "IDS_RECEIPT_VERIFICATION_FAILED_MESSAGE") + "\n" + errorMessage;
				AlertManager.ShowAlertOk(errorMessage, Loc.T("Transaction Failed", "IDS_TRANSACTION_FAILED"), AlertClass.Type.ALERT_ERROR, null, null, false);
				Common.OutputAppendText(string.Format("PurchaseErrorMessage: {0}", (errorMessage)), LOG_PURCHASES);
				break;
			// ExistingPurchasePending, PaymentDeclined and Unknown are shown as errors;
			// ProductUnavailable and PurchasingUnavailable are shown as info.
			case PurchaseFailureReason.ExistingPurchasePending:
				errorMessage = Loc.T("In App Purchase not available", "IDS_IAP_UNAVAILABLE_TITLE") + " (1)";
				AlertManager.ShowAlertOk(errorMessage, Loc.T("In-App Purchases", "IDS_IAP_WARNING_TITLE"),
				                         AlertClass.Type.ALERT_ERROR, null, null, false);
				Common.OutputAppendText(string.Format("PurchaseErrorMessage: {0}", (errorMessage)), LOG_PURCHASES);
				break;
			case PurchaseFailureReason.PaymentDeclined:
				errorMessage = Loc.T("In App Purchase not available", "IDS_IAP_UNAVAILABLE_TITLE") + " (2)";
				AlertManager.ShowAlertOk(errorMessage, Loc.T("In-App Purchases", "IDS_IAP_WARNING_TITLE"),
				                         AlertClass.Type.ALERT_ERROR, null, null, false);
				Common.OutputAppendText(string.Format("PurchaseErrorMessage: {0}", (errorMessage)), LOG_PURCHASES);
				break;
			case PurchaseFailureReason.ProductUnavailable:
				errorMessage = Loc.T("In App Purchase not available", "IDS_IAP_UNAVAILABLE_TITLE") + " (3)";
				AlertManager.ShowAlertOk(errorMessage, Loc.T("In-App Purchases", "IDS_IAP_WARNING_TITLE"),
				                         AlertClass.Type.ALERT_INFO, null, null, false);
				Common.OutputAppendText(string.Format("PurchaseErrorMessage: {0}", (errorMessage)), LOG_PURCHASES);
				break;
			case PurchaseFailureReason.PurchasingUnavailable:
				errorMessage = Loc.T("In App Purchase not available", "IDS_IAP_UNAVAILABLE_TITLE") + " (4)";
				AlertManager.ShowAlertOk(errorMessage, Loc.T("In-App Purchases", "IDS_IAP_WARNING_TITLE"),
				                         AlertClass.Type.ALERT_INFO, null, null, false);
				Common.OutputAppendText(string.Format("PurchaseErrorMessage: {0}", (errorMessage)), LOG_PURCHASES);
				break;
			// A cancel while offline is shown as a network message, since an offline store can
			// report it as a cancel.
			case PurchaseFailureReason.UserCancelled:
				errorMessage = Loc.T("Purchase is cancelled as requested.", "IDS_PURCHASE_CANCELLED_MESSAGE");
				if (!GameClass.Obj.InternetReachable) {
					errorMessage = Loc.T("Please connect to the Internet for In App Purchase.", "IDS_IAP_NO_NETWORK_MESSAGE");
					AlertManager.ShowAlertOk(errorMessage, Loc.T("In-App Purchases", "IDS_IAP_WARNING_TITLE"), AlertClass.Type.ALERT_INFO, null, null, false);
				} else {
					AlertManager.ShowAlertOk(errorMessage, Loc.T("Purchase Cancelled", "IDS_PURCHASE_CANCELLED_TITLE"), AlertClass.Type.ALERT_INFO, null, null, false);
				}
				Common.OutputAppendText(string.Format("PurchaseErrorMessage: {0}", (errorMessage)), LOG_PURCHASES);
				break;
			case PurchaseFailureReason.Unknown:
				errorMessage = Loc.T("In App Purchase not available", "IDS_IAP_UNAVAILABLE_TITLE") + " (5)";
				AlertManager.ShowAlertOk(errorMessage, Loc.T("In-App Purchases", "IDS_IAP_WARNING_TITLE"),
				                         AlertClass.Type.ALERT_ERROR, null, null, false);
				Common.OutputAppendText(string.Format("PurchaseErrorMessage: {0}", (errorMessage)), LOG_PURCHASES);
				break;
			// Other reasons show no alert and are only logged by name.
			default:
				Common.OutputAppendText(string.Format("PurchaseErrorMessage: {0}", (errorMessage)), LOG_PURCHASES);
				break;
		}
	}

	// retrieve error
	private string GetErrorMessage(InitializationFailureReason inFailureReason)
	{
		// Starts from the reason's name, which is returned unchanged for any reason not listed
		// below.
		string errorMessage = inFailureReason.ToString();

		// Codes (6) to (8) carry on the numbering used by PurchaseErrorMessage.
		switch (inFailureReason)
		{
			case InitializationFailureReason.AppNotKnown:
				errorMessage = Loc.T("In App Purchase not available", "IDS_IAP_UNAVAILABLE_TITLE") + " (6)";
				break;
			case InitializationFailureReason.NoProductsAvailable:
				errorMessage = Loc.T("In App Purchase not available currently", "IDS_IAP_UNAVAILABLE_TITLE") + " (7)";
				break;
			case InitializationFailureReason.PurchasingUnavailable:
				errorMessage = Loc.T("In App Purchase data not available. Please try again in a few minutes.", "IDS_IAP_DATA_NOT_AVAILABLE_MESSAGE") + " (8)";
				break;
			default:
				Common.OutputAppendText(string.Format("PurchaseErrorMessage: {0}", (errorMessage)), LOG_PURCHASES);
				break;
		}

		// Only returns the text; the caller decides how to show it.
		return errorMessage;
	}

	/// <summary>
	/// Adds one step character to the debug sequence.
	/// </summary>
	public void AddDebugInfoString(char inputChar)
	{
		// Records only during the first attempt, so retries cannot grow the string; for example,
		// 31 retries would otherwise add at least 31 more 'r' markers.
		if (_reintializationCount<1)
		{
			_debugInitializeSequence+=inputChar;
		}
	}
}

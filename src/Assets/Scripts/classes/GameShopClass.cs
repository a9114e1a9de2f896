using UnityEngine;
using AssetBundles;
using lib;
using lib.locale;
using lib.utils;
using SimpleJSON;

/// <summary>
/// Static helpers for spending pearls and essence, fish slot prices, and promotion validity.
/// </summary>
public class GameShopClass
{
	public const string SLOT = "SLT";				// buy fish slot
	public const string CLONE_COMMON = "CLC";		// clone common
	public const string CLONE_RARE = "CLR";			// clone rare
	
	/// <summary>
	/// Cached clone prices; -1 means the price has not yet been read from the item data.
	/// </summary>
	static int cloneCommonPrice = -1;
	static int cloneRarePrice = -1;
	
	public GameShopClass()
	{}
	
	public static bool BuyFishSlot(int inPrice, int inSlotIndex)
	{
		GameDataClass gameData = GameClass.Obj.GameData;
		// The slot count rises only when the purchase was queued, i.e. BuyItem returned non-null.
		QueuedServerMessageClass queuedMessage = BuyItem(SLOT, null, inPrice, inSlotIndex);
		if (queuedMessage != null)
			++gameData.FishSlotCount;
		return queuedMessage != null;
	}
	
	public static bool BuyHatchNow(EggDataClass inEggData)
	{
		bool success = false;
		
		GameDataClass gameData = GameClass.Obj.GameData;
		// Hatching needs a free koi slot. Without one the player is offered a slot instead, and
		// false is returned.
		bool fishSlotFree = gameData.FishSlotCount > gameData.FishList.Count;
		if(fishSlotFree)
		{
			int price = inEggData.HatchNowCost;
			// The server action becomes "BUY|HCH|<egid>|<price>".
			success = BuyItem("HCH", "|" + inEggData.Egid + "|" + price, price, -1, ServerInterfaceClass.DeliveryType.Guaranteed) != null;
		}
		else
		{
			AskBuyFishSlot();
		}
		
		return success;
	}

	public static int NextFishSlotPrice()
	{
		string[] slotPriceList = GameClass.Obj.SlotPriceList;
		int fishSlotCount = GameClass.Obj.GameData.FishSlotCount;
		
		// Prices are indexed by the current slot count, and the last entry repeats past the end.
		// For example, 3 prices with count 5 gives index 2. The list needs at least one entry.
		int index = fishSlotCount;
		if(fishSlotCount >= slotPriceList.Length)
		{
			index = slotPriceList.Length - 1;
		}

		// int.Parse throws on a non-numeric entry.
		int result = int.Parse(slotPriceList[index]);
		return result;
	}

	public static int ClonePrice(bool inIsRare)
	{
		// The list is scanned from the end, so the last matching item wins.
		if((!inIsRare && cloneCommonPrice == -1) || (inIsRare && cloneRarePrice == -1))
		{
			// Get the clone items, starting from the end
			var itemData = GameClass.Obj.ItemData;
			var itemList = itemData["items"];
			// If no item matches, 90 is returned without caching, so the list is scanned again on
			// the next call.
			for (int i = (itemList.Count - 1); i >= 0; --i)
			{
				JSONNode items = itemList[i];
				// Check for sale mode first for all prices
				if(inIsRare && items["id"].Value == CLONE_RARE)
				{
					cloneRarePrice = items["price"].AsInt;
					return cloneRarePrice;
				}
				else if(!inIsRare && items["id"].Value == CLONE_COMMON)
				{
					cloneCommonPrice = items["price"].AsInt;
					return cloneCommonPrice;
				}
			}

			// Default
			return 90;
		}

		return (inIsRare)? cloneRarePrice : cloneCommonPrice;
	}

	public static void AskBuyFishSlot()
	{
		int nextSlotPrice = NextFishSlotPrice();
		Sprite spriteSmall = AssetBundleManager.LoadSprite("zkassets", "pearl");
		// Offers a "No" button and a button labelled with the slot price and a pearl icon.
		AlertManager.ShowAlert(Loc.T("You have no more free slots in the koi list. Would you like to unlock one?", "IDS_NO_MORE_FISH_SLOTS_MESSAGE"), Loc.T("Stop", "IDS_NO_MORE_FISH_SLOTS_TITLE"), AlertClass.Type.ALERT_WARNING, new ButtonSpecifier[] {new ButtonSpecifier(Loc.T("No", "IDS_NO"), null, true), new ButtonSpecifier((nextSlotPrice).ToString(), YesBuySlotButtonTriggeredHandler, false, spriteSmall)}, null);
	}

	/// <summary>
	/// Price and slot index are recomputed when the button is pressed, not taken from when the
	/// alert opened.
	/// </summary>
	static void YesBuySlotButtonTriggeredHandler()
	{
		int nextSlotPrice = NextFishSlotPrice();
		BuyFishSlot(nextSlotPrice, GameClass.Obj.GameData.FishSlotCount);
	}

	// Methods used by other buy functinos
	public static bool BuyEssenceItem(
		string inId, 
		string inAdditionalData, 
		int inPrice,
		int inTid,
		int inSlotIndex = -1, 
		ServerInterfaceClass.DeliveryType inDeliveryType = ServerInterfaceClass.DeliveryType.Normal)
	{
		GameDataClass gameData = GameClass.Obj.GameData;

		// The balance is checked before anything is deducted. On a shortfall an essence popup is
		// offered and nothing is queued.
		if(gameData.EssenceCurrency < inPrice)
		{
			int essenceNeeded = inPrice - gameData.EssenceCurrency;
			AlertManager.ShowAlertYesNo(Loc.T("You need " + essenceNeeded + " more essence. Would you like to buy some essence?", "IDS_NOT_ENOUGH_ESSENCE", new string[] {(essenceNeeded).ToString()}), Loc.T("You need more essence", "IDS_NOT_ENOUGH_ESSENCE_TITLE"), AlertClass.Type.ALERT_STOP, delegate
			{ 
				PopupGetEssenceClass popup = GameController.Obj.GetPopup<PopupGetEssenceClass>();
				// Show popup for essence
				popup.Show();
			});
			
			return false;
		}
		
		// Get the session object
		PondSessionClass session = gameData.CurrentSession;

		// Currency is deducted locally before the server sees the action.
		gameData.EssenceCurrency -= inPrice;
		FirebaseAnalyticsClass.LogInGamePurchases("EssenceSpend", inTid.ToString(), inPrice);

		// Add buy command
		session.AddAction("BUY|" + inId + ((inAdditionalData == null)? string.Empty : inAdditionalData));
		// Essence purchases are always sent with Guaranteed delivery.
		session.deliveryType = ServerInterfaceClass.DeliveryType.Guaranteed;
		
		// Communicate back with the server for the new purchase while
		// communciations are active - too many conditions to check here
		GameClass.Obj.CommunicationsTickHandler();
		
		return true;
	}

	public static QueuedServerMessageClass BuyItem(
		string inId, 
		string inAdditionalData, 
		int inPrice,
		int inSlotIndex = -1, 
		ServerInterfaceClass.DeliveryType inDeliveryType = ServerInterfaceClass.DeliveryType.Normal)
	{
		// Returns null when pearls are short. Otherwise it returns CommunicationsTickHandler's
		// result, which callers treat as success when non-null.
		QueuedServerMessageClass ret = null;
		GameDataClass gameData = GameClass.Obj.GameData;
		
		// Check we have enough currency first
		if(gameData.PremiumCurrency < inPrice)
		{
			NotEnoughPearlsAskBuyPearls(inPrice - gameData.PremiumCurrency);
			return ret; // Purchase failed - display alers
		}
		
		// Get the session object
		PondSessionClass session = gameData.CurrentSession;

		// Decrement currency
		gameData.PremiumCurrency -= inPrice;
		// Slot purchases are logged with the slot index appended, e.g. "SLT3".
		FirebaseAnalyticsClass.LogInGamePurchases("PearlSpend", (inId == SLOT)? (inId + inSlotIndex) : inId, inPrice);

		// Add buy command
		session.AddAction("BUY|" + inId + ((inAdditionalData == null)? string.Empty : inAdditionalData));
		session.deliveryType = inDeliveryType;
		
		// Communicate back with the server for the new purchase while
		// communciations are active - too many conditions to check here
		ret = GameClass.Obj.CommunicationsTickHandler();
		
		return ret;
	}

	public static void NotEnoughPearlsAskBuyPearls(int inPearlsNeeded)
	{
		AlertManager.ShowAlertYesNo(Loc.T("You need " + inPearlsNeeded + " more pearls. Would you like to get more?", 
		                                   "IDS_NOT_ENOUGH_PEARLS_ASK_BUY", new string[] {(inPearlsNeeded).ToString()}), 
		                            Loc.T("You need more pearls", 
		       								"IDS_NOT_ENOUGH_PEARLS_TITLE"), AlertClass.Type.ALERT_STOP, YesBuyMorePearlsTriggeredHandler);
	}

	public static void YesBuyMorePearlsTriggeredHandler()
	{
		PopupGetPearlsClass popup = GameController.Obj.GetPopup<PopupGetPearlsClass>();
		// Show popup for pearls
		popup.Show();
	}

	public static bool IsSpecialOfferProduct(JSONNode inProductData)
	{
		// A product is special if it is time-limited or limited to one per user.
		if (inProductData.ContainsKey("validity_either") || inProductData.ContainsKey("userflag"))
		{
			return true;
		}
		
		return false;
	}

	// Checks to see if the inProductData is still valid
	// Can be one-off purchase or auto purchable (gems or pearls)
	public static bool GetInfoPanelPromotionProductDetails(JSONNode inJsonNode, ref string productId, ref string productImageOrPrefabName, ref string productType, ref int smallestProductEndTime)
	{
		// The ref outputs change only when a product expires sooner than smallestProductEndTime.
		// The caller must seed it high for any product to be chosen.
		bool validProducts = false;
		
		for (int i = 0; i < inJsonNode.Count; i++)
		{
			JSONNode currentTopNode = inJsonNode[i];
			
			for (int j = 0; j < currentTopNode.Count; j++)
			{
				JSONNode productData = currentTopNode[j];
				
				if (IsProductValidForDevice(productData) == true)
				{
					string type = productData["type"].Value;
					
					if (type == "inAppPurchase" || type == "iapEssence" || type == "iapDeco")
                    {
						// Get the product definition from InAppPurchaseStore
						lib.inGameStore.ProductClass product = InAppPurchaseStore.GetProductByIdentifier((string)productData["id"]);

                        // Check this product is valid
                        if (product != null)
						{
							// Check to see if this is a unique product (e.g no dupes allowed)
							// If it is, check it's not already owned
							int expireTime = 0;

							// Unique products the player already owns are skipped.
							if (IsUniqueProductAlreadyOwned(productData) == false)
							{
								// Check this product has started and expires in the next 48 hours (172800 seconds)
								if (IsProductGoingToExpireSoon(productData, ref expireTime) == true)
								{
									// Check if teh new expiry time is lower thant the one already selected 
									// e.g. we want to display the product with the smallest expire time
									if (expireTime < smallestProductEndTime)
									{
										// We have a new smallest product expire time so set this data
										smallestProductEndTime = expireTime;
										productId = product.Identifier;
										
										// Check for image or prefab
										if (productData.ContainsKey("image"))
										{
											// An image is preferred over a prefab. With neither,
											// the previous name is kept.
											productImageOrPrefabName = productData["image"].Value;
										}
										else if (productData.ContainsKey("prefab"))
										{
											productImageOrPrefabName = productData["prefab"].Value;
										}
										
										productType = productData["type"].Value;
										
										// Flag that we have valid products to displaying in the info panel as promotions (iap)
										validProducts  = true;										
									}
								}
							}
						}						
					}		
					else if (type == "incentivisedAds" || type == "iapNone")
                    {
						// Ignore this type
						continue;
					}
				}
			}
		}
		
		// Indicate whether we have a new product to display in the info panel or not
		return validProducts;
	}

    /// <summary>
    /// expireTime receives seconds remaining, not an absolute time. 172800 s is 48 h, and both
    /// bounds are exclusive.
    /// </summary>
    public static bool IsProductGoingToExpireSoon(JSONNode inProductData, ref int expireTime)
	{
		GameClass gameClass = GameClass.Obj;
		GameDataClass gameData = gameClass.GameData;

		int endTime = 0;
		int startTime = 0;
		
		// Check to see whether this is time sensitive		
		if (inProductData.ContainsKey("validity_either") && GetProductStartAndEndTime(inProductData["validity_either"], ref endTime, ref startTime) == true)
		{
			int currentTime = gameClass.ServerTimeNow;
			// For example, end 1000 and now 400 leave 600 seconds.
			int secondsLeft = endTime - currentTime;
			
			// The product has started and expires within the next 48 hours
			if (secondsLeft < 172800 && secondsLeft > 0 && currentTime > startTime)
			{
				expireTime = secondsLeft;
				return true;
			}

			return false;
		}
		
		// Product has no expire time
		return false;
	}

    /// <summary>
    /// userflag is a bitmask; any bit shared with PreferenceFlags counts as owned.
    /// </summary>
    public static bool IsUniqueProductAlreadyOwned(JSONNode inProductData)
    {
        GameClass gameClass = GameClass.Obj;
        GameDataClass gameData = gameClass.GameData;

        // Check whether this is a unique purchase (e.g we don't allow him to buy multiple times), and whether he owns this unique purchase already
        if (inProductData.ContainsKey("userflag"))
        {
            // Get the flag value out to make sure he doesn't already own it
            int flag = inProductData["userflag"].AsInt;
            
            // Indicate that he already owns this so no no need to display it
            if ((gameData.PreferenceFlags & flag) != 0)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// With no validity_either, or one that yields no dates, the product counts as permanent.
    /// </summary>
    public static bool IsProductPermanentOrIsStillValid(JSONNode inProductData)
    {
        GameClass gameClass = GameClass.Obj;
        GameDataClass gameData = gameClass.GameData;

        // Test if we currently have a valid time frame (e.g. between two dates)
        int expireTime = 0;
        int startTime = 0;
        
        if (inProductData.ContainsKey("validity_either"))
        {
            if (GetProductStartAndEndTime(inProductData["validity_either"], ref expireTime, ref startTime) == true)
            {
                int time = gameClass.ServerTimeNow;
                
                // Both ends are exclusive. An expire time of 0 (minimum account age not yet
                // reached) always fails.
                if ((time < expireTime) && (time > startTime))
                {
                    return true;
                }

                return false;
            }
        }

        // Permanent offer i.e. no expire time
        return true;
    }

    // Checks to see if the inProductData is still valid
    // Can be one-off purchase or auto purchable (gems or pearls)
    public static bool IsSpecialOfferProductValid(JSONNode inProductData)
    {
        // Check for permanent i.e. no expiry set, or is still valid
        if (IsProductPermanentOrIsStillValid(inProductData) == false)
        {
            return false;
        }

        // Have we already bought this product?
        if (IsUniqueProductAlreadyOwned(inProductData) == true)
        {
            return false;
        }
        
        return true;
    }

    public static bool IsProductValidForDevice(JSONNode inProductData)
	{
		return true;
	}

    /// <summary>
    /// Produces absolute Unix times, and the expire time is the latest one found among the rules.
    /// Only between_dates sets the start time; otherwise the caller's value is kept.
    /// </summary>
    public static bool GetProductStartAndEndTime(JSONNode inJsonDate, ref int inExpireTime, ref int inStartTime)
	{
		bool found = false;
        inExpireTime = 0;
        GameClass client = GameClass.Obj;

        // Validity - max days after creation
        if (inJsonDate.ContainsKey("max_days_after_creation"))
        {
            int maxDays = inJsonDate["max_days_after_creation"].AsInt;
            // For example, maxDays 7 gives created + 604800.
            inExpireTime = client.GameData.UserCreatedTime + (maxDays * 24 * 60 * 60);

            // Need to apply min days after creation here - i.e. account age at least needs xdays before he can buy this promotion - we don't return the correct expireTime if still within this timeframe
            if (inJsonDate.ContainsKey("min_days_after_creation"))
            {
                int minDays = inJsonDate["min_days_after_creation"].AsInt;
                int startTime = client.GameData.UserCreatedTime + (minDays * 24 * 60 * 60);
                
                if (client.ServerTimeNow < startTime)
                {
                    // A later before_date or between_dates rule can still raise this back above
                    // zero.
                    inExpireTime = 0; // Return zero to specify auto-refreshing offer
                }
            }

            found = true;
        }

        // Validity - Before date
        if (inJsonDate.ContainsKey("before_date"))
        {
            string expire = (string)inJsonDate["before_date"].Value;
            // DateTime.Parse uses the current culture, and this date is not marked UTC, unlike the
            // between_dates values.
            System.DateTime expiryDate = System.DateTime.Parse(expire);
            int expirytime = Common.ConvertToUnixTimestampInt(expiryDate);
            if (expirytime > inExpireTime)
            {
                inExpireTime = expirytime;
                found = true;
            }
        }

        // Validity - Between dates
        if (inJsonDate.ContainsKey("between_dates"))
        {
            string dates = (string)inJsonDate["between_dates"];
            // Splitting on '-' means each date must be written without '-'; only the first two
            // parts are read.
            string[] dateString = dates.Split('-');

            System.DateTime fromDate = System.DateTime.SpecifyKind(System.DateTime.Parse(dateString[0]), System.DateTimeKind.Utc);
            System.DateTime expiryDate = System.DateTime.SpecifyKind(System.DateTime.Parse(dateString[1]), System.DateTimeKind.Utc);

            int fromtime = Common.ConvertToUnixTimestampInt(fromDate);
            int expirytime = Common.ConvertToUnixTimestampInt(expiryDate);

            inStartTime = fromtime;
            // The expiry is raised only while now is inside the window. The start time and found
            // are set either way.
            if (fromtime < client.ServerTimeNow && client.ServerTimeNow < expirytime)
            {
                if (expirytime > inExpireTime)
                {
                    inExpireTime = expirytime;
                }
            }

            found = true;
        }

        // Don't return inExpire time if we don't have any validity data
        return found;
	}
}

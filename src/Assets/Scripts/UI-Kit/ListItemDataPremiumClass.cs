/*
 * Turns one product's JSON entry into read-only row data for the premium shop, combined with the
 * store's identifier and localized price. Optional keys set the user flag, an end time and the
 * banner fields. GetDescription fills the placeholders in the description before localising it.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using SimpleJSON;

public class ListItemDataPremiumClass : ListItemDataBaseClass
{
    public const String INCENTIVISED_ADS = "incentivisedAds";
    public const String IAP_NONE = "iapNone";
    public const String IAP_PEARLS = "inAppPurchase";
    public const String IAP_ESSENCE = "iapEssence";
    public const String IAP_DECO = "iapDeco";

    public readonly int Index = -1;
    public readonly int PurchaseQty;
    public readonly int UserFlag;
    /// <summary>
    /// -1 means no expiry; the value stays -1 unless a validity_either block supplies an end time.
    /// </summary>
    public readonly int ProductEndTime = -1;
    public readonly String BannerId;
    public readonly String Type;
    public readonly String Banner;
    public readonly String Identifier;
    public readonly String Price;
    public readonly String Description;
    public readonly String PercentageExtra;
    public readonly String IconName;
    public Sprite Icon;

    public ListItemDataPremiumClass(JSONClass inJsonData, String inIdentifier = null, String inLocalizedPrice = null)
    {
        Index = inJsonData["index"].AsInt;
        Type = inJsonData["type"].Value;
        Identifier = inIdentifier;
        Price = inLocalizedPrice;
        IconName = inJsonData["image"].Value;
        PurchaseQty = inJsonData["quantity"].AsInt;
        
        // Without a userflag key the flag is 0, which matches no preference bits, so the item
        // never counts as bought.
        if (inJsonData.ContainsKey("userflag"))
        {
            UserFlag = inJsonData["userflag"].AsInt;
        }

        int productStartTime = 0;

        if (inJsonData.ContainsKey("validity_either"))
        {
            GameShopClass.GetProductStartAndEndTime(inJsonData["validity_either"], ref ProductEndTime, ref productStartTime);
        }
        
        if (inJsonData.ContainsKey("banner"))
        {
            Banner = inJsonData["banner"].Value;
            BannerId = inJsonData["bannerId"].Value;

            // The percentage extra is read only when a banner is present.
            if (inJsonData.ContainsKey("percentageExtra"))
            {
                PercentageExtra = inJsonData["percentageExtra"].Value;
            }
        }

        Description = GetDescription(inJsonData, Index, PurchaseQty);
    }


    /// <summary>
    /// Replaces koi-name and quantity placeholders in the English text and collects the same
    /// values, in order, as inserts for the localized string. Example: "Get {0:quantity} pearls"
    /// with quantity 50 becomes "Get 50 pearls" with inserts ["50"].
    /// </summary>
    private string GetDescription(JSONNode inJsonData, int inIndex, int inPurchaseQty)
    {
        string textBase = inJsonData["desc"];
        List<String> descriptionInserts = new List<string>();
            
        if (textBase.Contains("{0:koiName}"))
        {
            string koiName = FishNamesClass.PatternName(inJsonData["koi"].AsInt);
            textBase = textBase.Replace("{0:koiName}", koiName);
            descriptionInserts.Add(koiName);
        }

        string number = inPurchaseQty.ToString();

        if (textBase.Contains("{0:quantity}"))
        {
            textBase = textBase.Replace("{0:quantity}", number);
            descriptionInserts.Add(number);
        }

        // Both quantity slots receive the same number, so a koi name followed by {1:quantity}
        // yields inserts [name, quantity].
        if (textBase.Contains("{1:quantity}"))
        {
            textBase = textBase.Replace("{1:quantity}", number);
            descriptionInserts.Add(number);
        }
        
        string description = lib.locale.Loc.T(textBase, inJsonData["ids"], descriptionInserts.ToArray());

        return description;
    }
}

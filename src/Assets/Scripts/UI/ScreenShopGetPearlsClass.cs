using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Screen class used to get pearls.
/// </summary>
/// <seealso cref="ScreenPanelListClass" />
public class ScreenShopGetPearlsClass : ScreenShopGetCurrencyBaseClass
{
	// ================= //
	// Serialized Fields //
	// ================= //
	// (Inherited.)
	
	
	
	// ================= //
	// Constructors      //
	// ================= //
	// (Default)



    /// <summary>
    /// Gets the localised header.
    /// </summary>
    /// <returns>Localised string.</returns>
    protected override string GetLocalisedHeader()
    {
        // Used by the base Initialise as the header title before the base setup runs.
        return lib.locale.Loc.T(
            "Pearls",
            "IDS_SHOP_GET_PEARLS_HEADER");
    }
}

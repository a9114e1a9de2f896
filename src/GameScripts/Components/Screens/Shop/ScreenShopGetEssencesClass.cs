using lib.locale;

/// <summary>
/// Screen shop get essences class.
/// </summary>
public class ScreenShopGetEssencesClass : ScreenShopGetCurrencyBaseClass
{
	/// <summary>
	/// Provides only the header text; everything else comes from the base currency screen.
	/// </summary>
	protected override string GetLocalisedHeader()
	{
		return Loc.T("Essence", "IDS_SHOP_ESSENCE_BUTTON_LABEL");
	}
}

using UnityEngine;
using UnityEngine.UI;
using System;
using lib.locale;

/// <summary>
/// Header display for essence currency, following the same pattern as the awaken header. One static
/// subscription to EVENT_ESSENCE_CURRENCY_UPDATE fills a static cache, and triggering the header
/// shows the get-essence popup.
/// </summary>
public class HeaderEssenceClass : HeaderCurrencyBaseClass {

    private static bool _staticInitialised;
    /// <summary>
    /// Shared by all instances; stays -1 until the first currency update event arrives.
    /// </summary>
    private static int _cachedCurrencyQty = -1;
    //	

    public override void Initialise() {
        base.Initialise();
        // Subscribes only on the first Initialise of any instance.
        if (!_staticInitialised) { // register our event
            GameClass.Obj.GameData.EVENT_ESSENCE_CURRENCY_UPDATE += CurrencyUpdateHandler;
            _staticInitialised = true;
        }
    }

    protected override void CurrencyUpdateHandler(object sender, EventArgs e) {
        _cachedCurrencyQty = GameClass.Obj.GameData.EssenceCurrency;
    }

    protected override void OnTriggeredHandler() {
        // The popup instance comes from GameController's GetPopup and is shown on each trigger.
        PopupGetEssenceClass popupGetEssence = GameController.Obj.GetPopup<PopupGetEssenceClass>();
        popupGetEssence.Show();
    }

    protected override int GetQuantity() {
        return _cachedCurrencyQty;
    }
}

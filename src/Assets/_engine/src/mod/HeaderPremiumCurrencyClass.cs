/*
 * Premium currency header. It keeps the game data's premium amount in a static cache shared by all
 * instances and refreshed on the update event. GetQuantity returns that cache, and a tap opens the
 * get-pearls popup.
 */
using UnityEngine;
using System;

public class HeaderPremiumCurrencyClass : HeaderCurrencyBaseClass
{
    private static int _cachedCurrencyQty = -1;
    private static bool _staticInitialised;

    public override void Initialise()
    {
        base.Initialise();
        // The static flag means the update event is subscribed only once, however many instances
        // initialise.
        if( ! _staticInitialised ){
            GameClass.Obj.GameData.EVENT_PREMIUM_CURRENCY_UPDATE += CurrencyUpdateHandler;
            _staticInitialised = true;
        }
    }

    protected override void CurrencyUpdateHandler( object sender, EventArgs e ){
        _cachedCurrencyQty = GameClass.Obj.GameData.PremiumCurrency;
    }

    protected override void OnTriggeredHandler()
    {
        PopupGetPearlsClass getPearlsDialog = GameController.Obj.GetPopup<PopupGetPearlsClass>();
        getPearlsDialog.Show();
    }

    protected override int GetQuantity()
    {
        return _cachedCurrencyQty;
    }
}

/*
 * Shop popup for buying premium currency. Initialise prepares the product list and hides the
 * currency box's plus button. Completing the fade-in subscribes to ExitStore, then shows and
 * checks the products. StartHide unsubscribes before closing, so the exit handler is attached only
 * while the popup is open.
 */
using lib.locale;
using System;
using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;

public class PopupGetCurrencyBaseClass : PopupBaseClass {

    [SerializeField] private ListControlPremiumShopBaseClass _listControl;
    [SerializeField] private Text _footerLabel;

    protected override void Initialise() {
        base.Initialise();

        _listControl.Initialise();
        _footerLabel.text = Loc.T("Any purchase will remove ads.", "IDS_SHOP_PEARLS_LABEL_FOOTER");
        _currencyBox.DisableInteractivityAndHidePlusButton();
    }

    private void ExitStoreHandler(object o, EventArgs e) {
        StartHide();
    }

    protected override void OnFadeInComplete() {
        base.OnFadeInComplete();
        // Subscribing here rather than in Initialise pairs each fade-in with the unsubscribe in
        // StartHide, so repeated openings never stack handlers.
        _listControl.ExitStore += ExitStoreHandler;
        _listControl.ShowList(0f);
        _listControl.CheckAllProducts();
    }

    public override void StartHide() {
        _listControl.ExitStore -= ExitStoreHandler;
        base.StartHide();
    }

    public void SetPromotionId(string inGlowingPromotionId) {
        _listControl.SelectedGlowingPromotionId = inGlowingPromotionId;
    }
}

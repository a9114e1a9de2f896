using UnityEngine;
using UnityEngine.UI;
using System;
using lib.locale;

/// <summary>
/// Header display for awaken orbs, built on HeaderCurrencyBaseClass. The first Initialise of any
/// instance subscribes to EVENT_AWAKENS_UPDATE, and the handler caches GameData.Awakens in a static
/// field shared by all instances. GetQuantity returns that cache, which is -1 until the first
/// update event. Triggering the header toggles a tooltip, namely the parent object of _tooltipText.
/// </summary>
public class HeaderAwakenClass : HeaderCurrencyBaseClass {

	[SerializeField]
	private Text _tooltipText;
	private static bool _staticInitialised;
	private static int _cachedCurrencyQty = -1;
	//	

	public override void Initialise() {
		base.Initialise();
		// The static flag means only the first instance subscribes, and later instances read the
		// shared cache that it fills.
		if (!_staticInitialised) { // register our event
			GameClass.Obj.GameData.EVENT_AWAKENS_UPDATE += CurrencyUpdateHandler;
			_staticInitialised = true;
		}
		_tooltipText.text = Loc.T("Earn Awaken Orbs by ascending Koi or through daily rewards. Use them to awaken your Dragons.","IDS_AWAKEN_ORBS_DESC");
	}

	protected override void CurrencyUpdateHandler(object sender, EventArgs e) {
		_cachedCurrencyQty = GameClass.Obj.GameData.Awakens;
	}

	protected override void OnTriggeredHandler() {
		// toggle the tooltip
		var tooltipGameObject = _tooltipText.transform.parent.gameObject;
		tooltipGameObject.SetActive(!tooltipGameObject.activeSelf);
	}

	protected override int GetQuantity() {
		return _cachedCurrencyQty;
	}

	/// <summary>
	/// Hides the tooltip on disable, so it is hidden again when the header is re-enabled.
	/// </summary>
	private void OnDisable() {
		// just in case one is left showing
		var tooltipGameObject = _tooltipText.transform.parent.gameObject;
		tooltipGameObject.SetActive(false);
	}
}

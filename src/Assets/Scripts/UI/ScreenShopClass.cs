/*
 * Builds the shop hub. On initialise it localises the labels and wires each category button to
 * push its shop screen on the navigator when the button's ripple ends. The essence and decoration
 * buttons depend on the pond state: ready to unlock opens the unlock popup, accessible opens the
 * shop, and otherwise an alert shows the essence needed and held. Each activation refreshes their
 * lock icons, glow pulse and dimming from the same state, while the special-offers red dot is set
 * only at initialise.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class ScreenShopClass : ScreenPanelBaseClass
{
	// ================= //
	// Serialized Fields //
	// ================= //
	[SerializeField] private RipplingButtonClass _shopPearlsButton;
	[SerializeField] private RipplingButtonClass _shopBoostsButton;
	[SerializeField] private RipplingButtonClass _shopCollectorsKoiButton;
	[SerializeField] private RipplingButtonClass _shopRandomKoiButton;
	[SerializeField] private Text _shopTitleLabel;
	[SerializeField] private Text _shopPearlsButtonText;
	[SerializeField] private Text _shopBoostsButtonText;
	[SerializeField] private Text _shopCollectorsKoiButtonText;
	[SerializeField] private Text _shopRandomKoiButtonText;
	[SerializeField] private Image _redDotImage; //red dot for special offers category
	
	//essence
	[SerializeField] private RipplingButtonClass _shopEssencesButton;
	[SerializeField] private Text _shopEssencesButtonText;
	[SerializeField] private Image _shopEssenceImg;
	[SerializeField] private Image _shopEssenceLockImg;
	[SerializeField] private EasyMonoBehaviour _shopEssenceGlow;
	
	//decorations
	[SerializeField] private RipplingButtonClass _shopDecorationsButton;
	[SerializeField] private Text _shopDecorationButtonText;
	[SerializeField] private Image _shopDecorationImg;
	[SerializeField] private Image _shopDecorationLockImg;
	[SerializeField] private EasyMonoBehaviour _shopDecorationGlow;

	
	/// <summary>
	/// Called by base classes to initialise the screen.
	/// </summary>
	/// <returns></returns>
	protected override void Initialise()
	{
		// Assigned before base.Initialise() so the title is already set when the base
		// initialisation runs.
		_headerTitle = lib.locale.Loc.T(
			"Shop",
			"IDS_SHOP_HEADER");
		
		base.Initialise();
		
		// Each of these four buttons pushes its screen only after its ripple animation ends.
		_shopPearlsButton.RippleEndEvent = delegate {
			GameController.Obj.screenNavigator.Push(typeof(ScreenShopGetPearlsClass));
		};
		
		_shopBoostsButton.RippleEndEvent = delegate {
			GameController.Obj.screenNavigator.Push(typeof(ScreenShopBoostsClass));
		};
		
		_shopCollectorsKoiButton.RippleEndEvent = delegate {
			GameController.Obj.screenNavigator.Push(typeof(ScreenShopChooseCollectorsPatternClass));
		};

		_shopRandomKoiButton.RippleEndEvent = delegate {
			GameController.Obj.screenNavigator.Push(typeof(ScreenShopChooseNormalPatternClass));
		};
		
		
		// Title
		_shopTitleLabel.text = lib.locale.Loc.T(
			"Welcome to the Koi Shop",
			"IDS_SHOP_TITLE");
		
		// Pearls Button
		_shopPearlsButtonText.text = lib.locale.Loc.T(
			"Pearls",
			"IDS_SHOP_PEARLS_BUTTON_LABEL");
		
		// Boosts Button
		_shopBoostsButtonText.text = lib.locale.Loc.T(
			"Boosts",
			"IDS_SHOP_BOOSTS_BUTTON_LABEL");
		
		// Collector's Koi Button
		_shopCollectorsKoiButtonText.text = lib.locale.Loc.T(
			"Collector's Koi",
			"IDS_SHOP_COLLECTORS_KOI_BUTTON_LABEL");
		
		// Random Koi Button
		_shopRandomKoiButtonText.text = lib.locale.Loc.T(
			"Random Koi",
			"IDS_SHOP_RANDOM_KOI_BUTTON_LABEL");
		
		// Essence Button
		_shopEssencesButton.RippleEndEvent = delegate {
			// Ready-to-unlock is tested first. The unlock popup is pushed only if
			// TrySetupForUnlockMyPond succeeds, so a failed setup makes the press do nothing.
			if (GameClass.Obj.IsZenPondReadyToUnlock)
			{
				PopupUnlockMyPond unlockPopup = GameController.Obj.GetScreen<PopupUnlockMyPond>();
				if (unlockPopup.TrySetupForUnlockMyPond())
				{
					GameController.Obj.screenNavigator.Push(typeof(PopupUnlockMyPond));
				}
			}
			else if (GameClass.Obj.IsZenPondAccessible)
			{
				GameController.Obj.screenNavigator.Push(typeof(ScreenShopGetEssencesClass));
			}
			else
			{
				// userGold holds the essence balance, and both numbers fill the localised
				// message's placeholders. The decorations handler below differs only in the screen
				// it pushes and in its texts.
				int numEssencesRequired = GameClass.Obj.NumEssencesToUnlockMyPond;
				int userGold = GameClass.Obj.GameData.EssenceCurrency;
				AlertManager.ShowAlertOk(
					lib.locale.Loc.T(
						"Collect " + numEssencesRequired + " essence with dragons to unlock the Essence shop.\n" + 
						"Current essence: " + userGold,
						"IDS_ESSENCE_SHOP_LOCKED_DESC", numEssencesRequired.ToString(), userGold.ToString()),
					lib.locale.Loc.T(
						"Essence shop is locked",
						"IDS_ESSENCE_SHOP_LOCKED_TITLE"),
					AlertClass.Type.ALERT_STOP
				);
			}
		};
		
		_shopEssencesButtonText.text = lib.locale.Loc.T(
			"Essence",
			"IDS_SHOP_ESSENCE_BUTTON_LABEL");
		
		// Decorations Button
		_shopDecorationsButton.RippleEndEvent = delegate {
			if (GameClass.Obj.IsZenPondReadyToUnlock)
			{
				PopupUnlockMyPond unlockPopup = GameController.Obj.GetScreen<PopupUnlockMyPond>();
				if (unlockPopup.TrySetupForUnlockMyPond())
				{
					GameController.Obj.screenNavigator.Push(typeof(PopupUnlockMyPond));
				}
			}
			else if (GameClass.Obj.IsZenPondAccessible)
			{
				GameController.Obj.screenNavigator.Push(typeof(ScreenShopDecorationClass));
			}
			else
			{
					int numEssencesRequired = GameClass.Obj.NumEssencesToUnlockMyPond;
					int userGold = GameClass.Obj.GameData.EssenceCurrency;
					AlertManager.ShowAlertOk(
						lib.locale.Loc.T(
							"Collect " + numEssencesRequired + " essence with dragons to unlock the Decorations shop.\n" + 
							"Current essence: " + userGold,
							"IDS_DECORATIONS_SHOP_LOCKED_DESC", numEssencesRequired.ToString(), userGold.ToString()),
						lib.locale.Loc.T(
							"Decorations Shop is locked",
							"IDS_DECORATIONS_SHOP_LOCKED_TITLE"),
						AlertClass.Type.ALERT_STOP
					);
			}
		};
		
		_shopDecorationButtonText.text = lib.locale.Loc.T(
			"Decorations",
			"IDS_SHOP_DECORATIONS_BUTTON_LABEL");
		
		// Red Dot...
		GameDataClass gameData = GameClass.Obj.GameData;
		// Set here and not in SetActive, so a change in the flag shows only when Initialise runs
		// again.
		if (gameData.SpecialOffersRedDotVisible)
		{
			_redDotImage.gameObject.SetActive(true);
		} else
		{
			if (_redDotImage.gameObject.activeInHierarchy)
				_redDotImage.gameObject.SetActive(false);
		}
	}

	public override void SetActive (bool inActive, Mode inMode)
	{
		base.SetActive (inActive, inMode);

		if (inActive)
		{
			// Locks show whenever the pond isn't accessible, whatever the ready-to-unlock flag
			// says; that flag drives only the glow below.
			bool shouldShowLocks = !GameClass.Obj.IsZenPondAccessible;
			_shopEssenceLockImg.gameObject.SetActive(shouldShowLocks);
			_shopDecorationLockImg.gameObject.SetActive(shouldShowLocks);
			
			if (GameClass.Obj.IsZenPondReadyToUnlock)
			{
				//essence
				_shopEssenceGlow.gameObject.SetActive(true);
				ButtonGlowPulser.PulseButtonGlow(_shopEssenceGlow, _shopEssenceGlow.alpha);
				//decorations
				_shopDecorationGlow.gameObject.SetActive(true);
				ButtonGlowPulser.PulseButtonGlow(_shopDecorationGlow, _shopDecorationGlow.alpha);
			}
			else
			{
				//essence
				_shopEssenceGlow.gameObject.SetActive(false);
				//decorations
				_shopDecorationGlow.gameObject.SetActive(false);
			}
			
			// alpha values
			float buttonAlpha = shouldShowLocks ? 0.5f : 1.0f;

			//essence
			_shopEssenceImg.SetAlpha(buttonAlpha);
			// Color is a struct, so it is copied, its alpha changed and then assigned back. Locked
			// buttons get 0.5 and open ones 1.0.
			Color textColour = _shopEssencesButtonText.color;
			textColour.a = buttonAlpha;
			_shopEssencesButtonText.color = textColour;
			//decorations
			_shopDecorationImg.SetAlpha(buttonAlpha);
			// The decoration label takes this whole colour, meaning the essence label's RGB with
			// the new alpha, not only the alpha.
			_shopDecorationButtonText.color = textColour;
		}
	}
}

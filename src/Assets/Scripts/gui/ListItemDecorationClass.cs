/*
 * Renders one shop entry for a pond decoration, and opens the player's pond on that decoration
 * once the button's ripple ends. Initialise makes sure a CanvasGroup exists and wires the ripple
 * handler. RunTimeReset reads the item's JSON (prefab, index, name and an optional
 * patternUnlockID) to fill up to three images and decide whether the entry is unlocked. It then
 * shows either the spare count with a price, or the dragon pattern still required. FadeIn relies
 * on the _unlocked value set by the last RunTimeReset: it dims locked entries to half alpha,
 * blocks interaction and then applies the glow flag.
 */
using UnityEngine;
using UnityEngine.UI;
using SimpleJSON;
using lib.locale;
using AssetBundles;

public class ListItemDecorationClass : ListItemBaseClass
{
	[SerializeField]
	private EasyMonoBehaviour _buttonGlow;
	
	[SerializeField]
	private Image[] _decorationImages;

	[SerializeField]
	private Text _decorationNameText;
	
	[SerializeField]
	private Text _placedOrLockedText;
	
	[SerializeField]
	private Text _ownedCountText;
	
	[SerializeField]
	private Text _costText;
	
	[SerializeField]
	private Image _costType;
	
	[SerializeField]
	private Image _lockImage;
	
	/// <summary>
	/// Text colour for the locked "Dragon Required" label, built in Initialise from RGB 58/60/111
	/// divided by 255 into the 0–1 range Unity's Color expects.
	/// </summary>
	private Color _requiredTextFontColor;
	private CanvasGroup _decoCanvasGroup;
	/// <summary>
	/// Written by RunTimeReset and read by FadeIn; it stays false until the first reset, so a
	/// FadeIn before any reset dims the entry.
	/// </summary>
	private bool _unlocked;
	/// <summary>
	/// Copied from the item data on every reset and applied in FadeIn.
	/// </summary>
	public bool _glow;
	
	public override void Initialise()
	{
		_requiredTextFontColor = new Color(58.0f / 255.0f, 60.0f / 255.0f, 111.0f / 255.0f);
		
		// An existing CanvasGroup is reused, otherwise one is added, because FadeIn later sets
		// interactable on GetComponent<CanvasGroup>().
		_decoCanvasGroup = GetComponent<CanvasGroup>();
		if (_decoCanvasGroup == null)
		{
			_decoCanvasGroup = gameObject.AddComponent<CanvasGroup>();
		}
		
		base.Initialise();
		// Assigned with = after base.Initialise, so it replaces rather than adds to any handler
		// already on RippleEndEvent.
		GetComponent<RipplingButtonClass>().RippleEndEvent = DecorationSelectedHandler;
	}
	
	private void DecorationSelectedHandler()
	{
		ListItemDataDecorationClass data = (ListItemDataDecorationClass)_data;
		
		int decorationIndex = data.JsonData["index"].AsInt;
		
		ScreenZenPondClass zenPondScreen = GameController.Obj.GetScreen<ScreenZenPondClass>();
		// Any pond screen already in the navigator stack is taken out first, so the push below
		// places it once, on top.
		if(GameController.Obj.screenNavigator.IsInStack(zenPondScreen)){
			GameController.Obj.screenNavigator.Remove(zenPondScreen);
		}
		
		// Only the decoration index is passed; ListItemRanking uses the first argument for a
		// friend's uid instead.
		zenPondScreen.SetContext(null, decorationIndex, null, null);
		GameController.Obj.screenNavigator.PushScreen(zenPondScreen, false);
		
		ScreenShopClass shopScreen = GameController.Obj.screenNavigator.GetScreen<ScreenShopClass>();
		// if shop screen is not in the stack then we need to re-order the stack
		if (!GameController.Obj.screenNavigator.IsInStack(shopScreen))
		{
			GameController.Obj.screenNavigator.RewriteStack(typeof(ScreenMainMenuClass), typeof(ScreenZenPondClass));
		}
	}
	
	public override void RunTimeReset()
	{
		if (Data != null)
		{
			ListItemDataDecorationClass data = (ListItemDataDecorationClass)_data;
		
			_glow = data.Glow;
			JSONNode jsonDecoData = data.JsonData;
			
			string prefabName = jsonDecoData["prefab"].Value;
			int decorationIndex = jsonDecoData["index"].AsInt;
			
			_decorationNameText.text = Loc.T(jsonDecoData["name"].Value, jsonDecoData["ids"].Value);
			
			Sprite[] sprites = ZenPondDecorationManagerClass.GetSprites(prefabName);
			// Assumes GetSprites returns at least three slots and three images are wired; a null
			// slot hides its image, so a decoration with two sprites shows two images.
			for (int i = 0; i < 3; i++)
			{
				bool hasSprite = sprites[i] != null;
				_decorationImages[i].gameObject.SetActive(hasSprite);
				if (hasSprite)
					_decorationImages[i].sprite = sprites[i];
			}
			
			// A missing key gives -1, meaning no dragon is needed; otherwise, e.g. patternUnlockID
			// 5 with DragonCollection[5] equal to 0, the entry is locked.
			int patternUnlockID = jsonDecoData.ContainsKey("patternUnlockID") ? jsonDecoData["patternUnlockID"].AsInt : -1;
			_unlocked = patternUnlockID < 0 || GameClass.Obj.GameData.DragonCollection[patternUnlockID] != 0u;
			_placedOrLockedText.color = _unlocked ? Color.white : _requiredTextFontColor;
			
			// The same image shows an arrow when unlocked and a lock otherwise.
			_lockImage.sprite = AssetBundleManager.LoadSprite("zkassets", _unlocked ? "task-arrow" : "Lock_White", false);
			
			_ownedCountText.transform.parent.gameObject.SetActive(_unlocked);
			if (_unlocked)
			{
				GameDataClass gameData = GameClass.Obj.GameData;
				// gets the currently placed
				int placed;
				gameData.DecorationsPlaced.TryGetValue(decorationIndex, out placed);

				// gets the total owned
				int gardenOwned;
				gameData.DecorationsOwned.TryGetValue(decorationIndex, out gardenOwned);

				// show the number in storage and don't show the price
				int owned = gardenOwned - placed;
				_ownedCountText.text = owned.ToString();
				if (owned == 0)
				{
					_costText.gameObject.SetActive(true);
					// Cash items show the localised store price with no currency icon; other items
					// show an essence price next to the essence icon.
					if (ZenPondDecorationManagerClass.IsCashItem(data.JsonData))
					{
						_costType.gameObject.SetActive(false);
						_costText.text = ZenPondDecorationManagerClass.GetIapLocalisedPrice(data.JsonData["index"].AsInt);
					}
					else
					{
						_costType.gameObject.SetActive(true);
						_costText.text = ZenPondDecorationManagerClass.GetEssencePrice(decorationIndex);
						_costType.sprite = AssetBundleManager.LoadSprite("zkassets", "EssenceLarge", false);
					}
				}
				else
				{
					_costText.gameObject.SetActive(false);
					_costType.gameObject.SetActive(false);
				}
				// in lib.locale must input arguments in order they show up in string .. placed comes first then owned (or garden as i've been calling it)
				_placedOrLockedText.text = Loc.T(placed + " placed in pond", "IDS_LISTITEM_DECORATION_PLACED_IN_POND", placed.ToString()); // g_tap_GUI_shop scene
			}
			else
			{
				// Locked entries never show a price; the activeSelf checks only skip calls that
				// would change nothing.
				if (_costType.gameObject.activeSelf)
				{
					_costType.gameObject.SetActive(false);
				}
				if (_costText.gameObject.activeSelf)
				{
					_costText.gameObject.SetActive(false);
				}
				// patternUnlockID is 0 or more here, since a -1 value always counts as unlocked.
				string patternName = FishNamesClass.PatternName(patternUnlockID);
				_placedOrLockedText.text = Loc.T("Dragon Required: " + patternName, "IDS_LISTITEM_DECORATION_DRAGON_REQUIRED", patternName);
			}
		}
	}
	
	private void GlowImageUpdate(bool inSetGlow)
	{
		// Without an assigned glow object this does nothing; turning glow on also starts its
		// pulse.
		if (_buttonGlow != null)
		{
			_buttonGlow.gameObject.SetActive(inSetGlow);
			if (inSetGlow)
			{
				ButtonGlowPulser.PulseButtonGlow(_buttonGlow, 1.0f);
			}
		}
	}
	
	public override void FadeIn()
	{
		float fadeInAlpha = _unlocked ? 1 : 0.5f;
		// Fade and interactable change only when the current alpha differs from the target, e.g. a
		// locked entry already at 0.5 is left alone.
		if(alpha != fadeInAlpha){
			FadeTo(_unlocked ? 1 : 0.5f);
			GetComponent<CanvasGroup>().interactable = _unlocked;
		}
		
		// The glow is reapplied on every FadeIn, whether or not a fade ran.
		GlowImageUpdate(_glow);
	}
}

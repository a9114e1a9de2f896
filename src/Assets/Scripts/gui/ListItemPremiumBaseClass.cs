//
// PREMIUM ITEM IN SHOP LIST CLASS
//

using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using lib;
using SimpleJSON;

using lib.locale;
using lib.utils;
using AssetBundles;

using Fish = FishClass.Fish;

/// <summary>
/// Shared base for premium shop entries: RunTimeReset fills banner, countdown and icon from
/// ListItemDataPremiumClass, then SetupListItemUsingType wires the purchase tap and picks a short
/// or long price layout; subclasses supply only DefaultSprite.
/// </summary>
public abstract class ListItemPremiumBaseClass : ListItemBaseClass
{
	[SerializeField]
	private Text _timeLeftLabel;

	[SerializeField]
	private Image _timeLeftLabelBackground;

	[SerializeField]
	private Image _imageIAP;

	[SerializeField]
	private Text _bannerLabel;

	[SerializeField]
	private Image _bannerBackground;

	[SerializeField]
	private Image _redDot;

	[SerializeField]
	private GameObject _sparkles;

	[SerializeField]
	private EasyMonoBehaviour _buttonGlow;
	
	/// <summary>
	/// Stays empty until a purchasable type is set up; FadeIn compares it with the list's
	/// SelectedGlowingPromotionId.
	/// </summary>
	protected string _productId = string.Empty;
	/// <summary>
	/// Bundle searched first for server-supplied icons before falling back to zkassets.
	/// </summary>
	public const string ZK_SHOP_ASSET_BUNDLE_NAME = "zk2_server_shop";
	
	public override void Initialise()
	{
		base.Initialise();
		// The list control must sit on the parent transform; FadeIn, SetupListItemUsingType,
		// GlowImageUpdate and RefreshItemPanel all dereference it.
		_listControl = transform.parent.GetComponent<ListControlPremiumShopBaseClass>();
	}
	
	public override void FadeIn()
	{
		base.FadeIn();
		
		// Restarts the countdown only if RunTimeReset created one earlier, using a new AdvanceTime
		// enumerator.
		if (_timerCoroutine != null)
		{
			StartCoroutine(_timerCoroutine = AdvanceTime());
		}
		// Glows only when this product is the list's selected promotion; GlowImageUpdate then
		// clears that id.
		GlowImageUpdate(_productId == _listControl.SelectedGlowingPromotionId);
	}
	
	public override void RunTimeReset()
	{
		if (_data != null)
		{
			ListItemDataPremiumClass data = (ListItemDataPremiumClass)_data;
			
			// -1 means the product has no end time; the countdown starts only while server time is
			// before the end, e.g. end 1000 and now 900.
			if (data.ProductEndTime != -1)
			{
				_productEndTime = data.ProductEndTime;
				int serverTime = GameClass.Obj.ServerTimeNow;
				if (serverTime < _productEndTime)
				{
					StartCoroutine(_timerCoroutine = AdvanceTime());
				}
			}
			if (!string.IsNullOrEmpty(data.Banner)) // if item does have banner text
			{
				// PercentageExtra is passed to Loc.T and also substituted into any literal
				// "{0:percentageExtra}" left in the translated text.
				if (data.PercentageExtra != null) // setup for new bonus text replacement
				{
					string bannerText = Loc.T(data.Banner, data.BannerId, data.PercentageExtra);
					_bannerLabel.text = bannerText.Replace("{0:percentageExtra}", data.PercentageExtra);
				}
				else
				{
					_bannerLabel.text = Loc.T(data.Banner, data.BannerId);
				}
				
				// A banner takes the place of the time-left background and the red dot.
				_bannerLabel.gameObject.SetActive(true);
				_bannerBackground.gameObject.SetActive(true);
				_timeLeftLabelBackground.gameObject.SetActive(false);
				_redDot.gameObject.SetActive(false);
				if (_sparkles != null)
					_sparkles.SetActive(data.Type == "inAppPurchase" || data.Type == "iapEssence");
			}
			else
			{
				_bannerBackground.gameObject.SetActive(false);
				_bannerLabel.gameObject.SetActive(false);
				// The time-left background and red dot show when end time minus now is 0 or more;
				// a ProductEndTime of -1 gives a negative difference and hides them.
				if ((data.ProductEndTime - GameClass.Obj.ServerTimeNow) > -1)
				{
					_timeLeftLabelBackground.gameObject.SetActive(true);
					_redDot.gameObject.SetActive(true);
				}
				else
				{
					_timeLeftLabelBackground.gameObject.SetActive(false);
					_redDot.gameObject.SetActive(false);
				}
			}
			
			// Icon order: the sprite on the data, then the server shop bundle if it is loaded and
			// holds the name, then zkassets, then DefaultSprite.
			if (data.Icon != null)
			{
				this._imageIAP.sprite = data.Icon;
			}
			else
			{
				// Set only once a sprite has really been assigned, so any failed or skipped lookup
				// ends in DefaultSprite.
				bool hasLoadedOrDidNotNeedTo = false;
				if (!string.IsNullOrEmpty(data.IconName))
				{
					// server removable packs
					if (AssetBundleManager.IsAssetBundleLoaded(ZK_SHOP_ASSET_BUNDLE_NAME) && AssetBundleManager.DoesAssetBundleVariantContainAsset(ZK_SHOP_ASSET_BUNDLE_NAME, data.IconName))
					{
						AssetBundleManager.LoadSpriteVariantIntoImage(ZK_SHOP_ASSET_BUNDLE_NAME, data.IconName, _imageIAP);
						hasLoadedOrDidNotNeedTo = true;
					}
					else // zk assets
					{
						Sprite sprite = AssetBundleManager.LoadSprite("zkassets", data.IconName, true);
						if (sprite != null)
						{
							_imageIAP.sprite = sprite;
							hasLoadedOrDidNotNeedTo = true;
						}
					}
				}
				if (!hasLoadedOrDidNotNeedTo)
				{
					_imageIAP.sprite = DefaultSprite();
				}
			}
			
			// Type-specific setup runs after all visuals are in place.
			this.SetupListItemUsingType(data);
		}
	}
	
	protected abstract Sprite DefaultSprite();
		
	protected virtual void SetupListItemUsingType(ListItemDataPremiumClass inData)
	{
		// Only these two types become purchasable; any other type is reported through HandleError
		// and gets no purchase setup.
		if (inData.Type == "inAppPurchase" || inData.Type == "iapEssence") // setting this as a real time purchase
		{
			_productId = inData.Identifier.ToString();
			// The delegate reads the _productId field when tapped, not the value held at setup.
			GetComponent<RipplingButtonClass>().RippleEndEvent = delegate
			{
				InAppPurchaseStore.BuyConsumable(_productId, inData.Type);
			};
			_productDescription = inData.Description;
			_purchaseQty = inData.PurchaseQty;
			_userFlag = inData.UserFlag;
			
			// LongestPriceLength is a list-wide value, so every item in the list picks the same
			// layout; e.g. a longest price of 7 characters keeps the short layout, 8 switches to
			// long.
			if (_listControl.LongestPriceLength < 8)
			{
				SetShortPriceAndDescription(inData.Price, _productDescription);
			}
			else
			{
				SetLongPriceAndDescription(inData.Price, _productDescription);
			}
		}
		else
		{
			GameClass.HandleError("ListItemPremiumBaseClass::RunTimeReset, Client trying to load an invalid type " + inData.Type + " from item data Json", true);
		}
	}
	
	public bool IsEnabled
	{
		set
		{
			// Fades only while active in the hierarchy, but interactable is updated either way.
			if (gameObject.activeInHierarchy)
			{
				if (value)
				{
					FadeTo(1f);
				}
				else
				{
					FadeTo(0.5f);
				}
			}
			
			GetComponent<RipplingButtonClass>().interactable = value;
		}
	}
	
	private void SetShortPriceAndDescription(string inString, string inDescriptionString)
	{
		_longPriceOrVideoStatusText.text = string.Empty;
		_localPrice.text = inString;
		
		// Text before the first "(" becomes the title and "(" plus the next part becomes the
		// description, e.g. "500 Essence (Best Value)" gives "500 Essence " and "(Best Value)".
		string[] split = _productDescription.Split("(".ToCharArray());
		if (split.Length > 1) // Figured out we can split it up yo. put description on the 2nd line
		{
			split[1] = "(" + split[1];
			SetShortDescription(split[1], split[0]);
		}
		else
		{
			SetShortDescription(string.Empty, _productDescription);
		}
	}
	
	private void SetLongPriceAndDescription(string inString, string inDescriptionString)
	{
		_localPrice.text = string.Empty;
		_longPriceOrVideoStatusText.text = inString;
		
		string[] split = _productDescription.Split("(".ToCharArray());
		if (split.Length > 1) // Figured out we can split it up yo. put description on the 2nd line
		{
			split[1] = "(" + split[1];
			SetLongDescription(split[1], split[0]);
		}
		else
		{
			SetLongDescription(string.Empty, _productDescription);
		}
	}
	
	private void SetShortDescription(string inStringDescription, string inStringTitle)
	{
		_textName.text = inStringTitle;
		_textDescription.text = inStringDescription;
		
		// The short layout hides the long description and the long price, while SetLongDescription
		// hides the short description and local price.
		_textLongDescription.text = string.Empty;
		_textLongDescription.gameObject.SetActive(false);
		_longPriceOrVideoStatusText.gameObject.SetActive(false);
	}
	
	private void SetLongDescription(string inStringDescription, string inStringTitle)
	{
		_textName.text = inStringTitle;
		_textLongDescription.text = inStringDescription;
		
		_textDescription.text = string.Empty;
		_textDescription.gameObject.SetActive(false);
		_localPrice.gameObject.SetActive(false);
	}
	
	private void GlowImageUpdate(bool inSetGlow)
	{
		if (_buttonGlow != null)
		{
			_buttonGlow.gameObject.SetActive(inSetGlow);
			if (inSetGlow)
			{
				ButtonGlowPulser.PulseButtonGlow(_buttonGlow, 1.0f);
				// Clearing the selected id stops later FadeIn calls from matching this product
				// again.
				_listControl.SelectedGlowingPromotionId = string.Empty;
			}
		}
	}
	
	protected IEnumerator AdvanceTime()
	{
		while (true)
		{
			try
			{
				int serverTime = GameClass.Obj.ServerTimeNow;
				string timeLeftBeautified;
				// Within the last 86400 seconds the emphasis string is used, e.g. end 100000 and
				// now 20000 leave 80000; past the end it shows a zero delay with emphasis.
				if (_productEndTime > 0 && serverTime < _productEndTime)
				{
					int diff = _productEndTime - serverTime;
					timeLeftBeautified = Common.DelayToShortString(diff);				
					if (serverTime > _productEndTime - 86400) // less than a day left in 
					{
						_timeLeftLabel.text = Loc.T(timeLeftBeautified + " left!", "IDS_TIME_REMAINING_EMPHASIS", timeLeftBeautified); // red text
					}
					else
					{
						_timeLeftLabel.text = Loc.T(timeLeftBeautified + " left", "IDS_TIME_REMAINING_NORMAL", timeLeftBeautified); // normal
					}
				}
				else
				{
					timeLeftBeautified = Common.DelayToShortString(0);
					_timeLeftLabel.text = Loc.T(timeLeftBeautified + " left!", "IDS_TIME_REMAINING_EMPHASIS", timeLeftBeautified);
				}
			}
			catch (Exception error)
			{
				// Stops the enumerator stored in _timerCoroutine and reports the exception through
				// HandleError.
				StopCoroutine(_timerCoroutine);
				GameClass.HandleError("[ListItemPremiumBaseClass::advanceTime] Error " + error.GetType() + ", " + error.Data + ", " + error.Message + ", " + error.StackTrace, false);
			}
			
			yield return new WaitForSeconds(1.0f);
		}
	}
	
	public void RefreshItemPanel()
	{
		// Asks the owning list to recheck all of its products.
		_listControl.CheckAllProducts();
	}
	
	public int UserFlag
	{
		get{ return _userFlag; }
	}
	
	public int PurchaseQty
	{
		get{ return _purchaseQty; }
	}
	
	[SerializeField]
	protected Text _textName;
	
	[SerializeField]
	protected Text _textDescription;
	
	[SerializeField]
	protected Text _textLongDescription;
	
	[SerializeField]
	protected Text _localPrice;
	
	[SerializeField]
	protected Text _longPriceOrVideoStatusText;
	
	protected ListControlPremiumShopBaseClass _listControl;
	
	protected string _productDescription;
	
	protected int _purchaseQty;
	
	protected int _userFlag;
	
	/// <summary>
	/// Compared with GameClass.Obj.ServerTimeNow; set only when the data gives an end time other
	/// than -1.
	/// </summary>
	protected int _productEndTime;
	
	/// <summary>
	/// Non-null once a countdown has started, which FadeIn uses to restart it and AdvanceTime uses
	/// to stop itself.
	/// </summary>
	protected IEnumerator _timerCoroutine;
}

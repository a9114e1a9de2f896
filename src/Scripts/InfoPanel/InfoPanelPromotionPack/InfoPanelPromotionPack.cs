/*
 * Fish-specific promotion panel set up through its own Initialise overload with a promotion id, an
 * image-or-prefab name and a promotion type string. The icon getter picks its sprite by type:
 * decoration promotions load from the server decorations bundle, and other types try the server
 * shop bundle, then the main bundle, then a fixed fallback sprite. Any case where no sprite loads
 * is reported through GameClass.HandleError. Triggering dispatches on the same type string to the
 * pearls popup, the essence popup or the decoration shop, each given the promotion id; an
 * unrecognised type does nothing beyond the base trigger.
 */
using UnityEngine;
using AssetBundles;


	public class InfoPanelPromotionPackClass : InfoPanelClass
	{
		/// <summary>
		/// Empty until Initialise sets them; an empty image name makes the icon getter report an
		/// error and return null.
		/// </summary>
		string								_promotionId				= string.Empty;
		string								_promotionImageOrPrefabName	= string.Empty;
		string								_promotionType				= string.Empty;


        /// <summary>
        /// Sets the promotion fields before base.Initialise; the second argument fills the
        /// image-or-prefab name field.
        /// </summary>
        public void Initialise(string inPromotionId, string inPromotionImageName, string inPromotionType)
		{
			_promotionId				= inPromotionId;
			_promotionImageOrPrefabName	= inPromotionImageName;
			_promotionType				= inPromotionType;

			base.Initialise();
		}


		public 		override	bool		IsFishSpecific				{ get { return true; } }
        public static new		bool		IsUnique					{ get { return true; } }
        
		// image load
		protected	override	Sprite		PanelIconTexture
		{
			get
			{
				if( !string.IsNullOrEmpty( _promotionImageOrPrefabName ) )
				{
					// Exact, case-sensitive match; decoration promotions never use the fallback
					// sprite, so a missing image returns null after the error report.
					if(_promotionType == "iapDeco" )
					{
						// Iap Decoration Pack being redeployed - Use this version for a new server sale!
						Sprite decoImage = AssetBundleManager.LoadSprite( "zk2_server_decorations", _promotionImageOrPrefabName, true );
						if (decoImage == null) GameClass.HandleError("InfoPanelPromotionPackClass::PanelIconTexture, image '" + _promotionImageOrPrefabName + "' not found in assetbundle zk2_server_decorations for " + _promotionId, true);
						return decoImage;
					}
					else
					{
                        Sprite promoImage = null;
                        bool foundImage = false;
                        if (!string.IsNullOrEmpty(_promotionImageOrPrefabName))
                        {
                            // Try promotions asset bundle first
                            if (AssetBundles.AssetBundleManager.IsAssetBundleLoaded("zk2_server_shop")
                            && AssetBundles.AssetBundleManager.DoesAssetBundleVariantContainAsset("zk2_server_shop", _promotionImageOrPrefabName))
                            {
                                // foundImage is set once the bundle is known to hold the asset, so
                                // a null load from here skips the fallback and goes to the null
                                // check below.
                                promoImage = AssetBundles.AssetBundleManager.LoadSprite("zk2_server_shop", _promotionImageOrPrefabName, true);
                                foundImage = true; // shortcircuit the base version below
                            }
                            else
                            {   // Then just grab it from the normal assetbundle
                                // Tried only when the shop bundle is not loaded or lacks the
                                // asset; a null result leaves foundImage false and leads to the
                                // fallback.
                                Sprite found = AssetBundles.AssetBundleManager.LoadSprite("zkassets", _promotionImageOrPrefabName, true);
                                if (found != null)
                                {
                                    promoImage = found;
                                    foundImage = true;
                                }
                            }
                        }

                        if (!foundImage)
                        {
                            // use reserve graphics for this one - this is a band-aid for an all-too common oversight when getting these promitons in the game
                            promoImage = AssetBundles.AssetBundleManager.LoadSprite("zkassets", "pearls-smallHandful", true);
                        }

                        // Reached only when the chosen or fallback load returned null; the error
                        // is reported and null is returned.
                        if (promoImage == null)
                        {
                            GameClass.HandleError("InfoPanelPromotionPackClass::PanelIconTexture, image '" + _promotionImageOrPrefabName + "' not found in assetbundle for " + _promotionId, true);
                        }
                        return promoImage;
                    }
				}
				else
				{
					// A null or empty image name skips all loading and reports an error before
					// null is returned.
					GameClass.HandleError("InfoPanelPromotionPackClass::PanelIconTexture, _promotionImageOrPrefabName is empty or null for " + _promotionId, true);
				}

				return null;
			}
		}

		// text
		protected	override	string		PanelTitleText				{ get { return lib.locale.Loc.T("Promotion", "IDS_INFO_PANEL_PROMOTION"); } }
		protected	override	string		PanelDescriptionText		{ get { return lib.locale.Loc.T("Deal ending soon", "IDS_INFO_PANEL_PROMOTION_DESCRIPTION"); } }


		protected override void TriggerInfoPanel()
		{
			base.TriggerInfoPanel();

            // Type strings are compared exactly; for example, "iapEssence" shows the essence popup
            // with the promotion id set before Show.
            if (_promotionType == "inAppPurchase")
			{
				PopupGetPearlsClass popupGetPearls = GameController.Obj.GetPopup<PopupGetPearlsClass>();
				popupGetPearls.SetPromotionId( _promotionId );
				popupGetPearls.Show();
			}
			else if (_promotionType == "iapEssence")
			{
				PopupGetEssenceClass popupGetEssence = GameController.Obj.GetPopup<PopupGetEssenceClass>();
				popupGetEssence.SetPromotionId(_promotionId);
				popupGetEssence.Show();
			}
			else if( _promotionType == "iapDeco" )
			{
				// The shop screen instance from the navigator gets the promotion id and premium
				// tag first, and is then pushed by type.
				ScreenShopDecorationClass screenDecoShop = GameController.Obj.screenNavigator.GetScreen<ScreenShopDecorationClass>();
				screenDecoShop.SetPromotionId( _promotionId );
				screenDecoShop.ShowPremiumTag();
				GameController.Obj.screenNavigator.Push( typeof(ScreenShopDecorationClass) );
			}
            
		}


	}

/*
 * Base of the shop category screens, which builds list data from the game's item table and carries
 * out purchases for every category. An item is kept only if it is marked for the shop and the
 * subclass's IsShopItem accepts it. PurchaseItem switches on the item id: boost ids are bought at
 * once and add to the player's boost counters; koi ids queue a server message and wait for its
 * response or a timeout; the slot id buys a fish slot; and dragon egg ids do nothing. The koi
 * response and timeout handlers share _serverMessage, and the closing alerts can move the
 * navigator to the fish list or the inbox.
 */
using System;
using System.Collections.Generic;
using AssetBundles;
using lib.locale;
using SimpleJSON;
using UnityEngine;

//==============================================================================
public class ScreenShopCategoryBaseClass : ScreenPanelListClass
{
    //==============================================================================
    protected List<ListItemDataShopItemClass> _shopItemDatas;
    /// <summary>
    /// Set only while a koi purchase is waiting for the server; both the response handler and the
    /// timeout handler unsubscribe from it and set it back to null.
    /// </summary>
    private QueuedServerMessageClass _serverMessage = null;
    //==============================================================================
    public ScreenShopCategoryBaseClass() : base() { }

    //==============================================================================
    protected override void Initialise()
    {
        // The list is built before base.Initialise, so subclasses that inspect _shopItemDatas
        // after calling this method find it filled.
        _shopItemDatas = InitialiseShopItems();

        base.Initialise();
    }

    //==============================================================================
    protected virtual List<ListItemDataShopItemClass> InitialiseShopItems()
    {
        JSONNode items = GameClass.Obj.ItemData["items"];
        List<ListItemDataShopItemClass> results = new List<ListItemDataShopItemClass>();

        for (int i = 0; i < items.Count; ++i)
        {
            JSONNode itemData = items[i];
            // An item is listed only if its "shop" value is 1, its category is non-empty and the
            // subclass accepts it; with the base IsShopItem every item is rejected and the list
            // stays empty.
            if (itemData["shop"].AsInt == 1 && itemData["category"].Value != string.Empty && IsShopItem(itemData))
            {
                ListItemDataShopItemClass result = new ListItemDataShopItemClass();
                result.Id = itemData["id"].Value;
                result.Price = itemData["price"].AsInt;
                result.Icon = GetIconTexture(itemData);
                // The localisation key is "IDS_ITEM_LABEL_" plus the item id, with the data's
                // label passed as the default text; for example, id "BS2" gives
                // "IDS_ITEM_LABEL_BS2".
                result.Label = Loc.T(itemData["label"].Value, "IDS_ITEM_LABEL_" + (string)itemData["id"]);
                result.Duration = itemData["duration"].AsInt;
                result.Increase = itemData["increase"].AsInt;
                results.Add(result);
            }
        }
        return results;
    }

    //==============================================================================
    protected virtual bool IsShopItem(JSONNode inItemData)
    {
        // Subclasses override this to pick their category; the base accepts nothing.
        return false;
    }

    //==============================================================================
    protected Sprite GetIconTexture(JSONNode inItemData)
    {
        Sprite textureResult = null;

        // Items without an "image" key get a null icon and no bundle load.
        if (inItemData.ContainsKey("image"))
        {
            textureResult = AssetBundleManager.LoadSprite("zkassets", inItemData["image"].Value, false);
        }
        return textureResult;
    }

    //==============================================================================
    protected virtual void ItemTriggered(ListItemBaseClass inItem)
    {
        // Unwraps the list item's Data with "as", so a row holding another data type passes null
        // to the data overload.
        ItemTriggered(inItem.Data as ListItemDataShopItemClass);
    }

    //==============================================================================
    protected virtual void ItemTriggered(ListItemDataShopItemClass inItemData)
    {
        // The default buys immediately; the boost screens override this to ask for confirmation
        // first.
        PurchaseItem(inItemData);
    }

    //==============================================================================
    protected bool PurchaseItem(ListItemDataShopItemClass inItemData)
    {
        bool result = false;

        // Without network access nothing is bought, and false is returned after the no-internet
        // alert.
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            GameController.Obj.screenNavigator.ShowNoInternetReachabilityAlert(null);
        }
        else
        {
            // An empty id, a dragon egg id or any id not listed below leaves result false.
            if (inItemData.Id != string.Empty)
            {
                switch (inItemData.Id)
                {
                    case "BS1":     // boosts
                    case "BA1":
                    case "BS2":
                    case "BA2":
                    case "BS3":
                    case "BA3":
                    case "BS4":
                    case "BA4":
                        // A boost purchase succeeds when BuyItem returns a message, and only then
                        // is the local counter raised by the pack size. Ids ending in 1, 2, 3 and
                        // 4 add 1, 3, 10 and 30, so buying "BS3" adds 10 to BoostSpeed.
                        result = (GameShopClass.BuyItem(inItemData.Id, null, inItemData.Price, -1) != null);

                        if (result)
                        {
                            if (inItemData.Id == "BS1")
                            {
                                GameClass.Obj.GameData.BoostSpeed += 1;
                            }
                            else if (inItemData.Id == "BA1")
                            {
                                GameClass.Obj.GameData.BoostAgility += 1;
                            }
                            else if (inItemData.Id == "BS2")
                            {
                                GameClass.Obj.GameData.BoostSpeed += 3;
                            }
                            else if (inItemData.Id == "BA2")
                            {
                                GameClass.Obj.GameData.BoostAgility += 3;
                            }
                            else if (inItemData.Id == "BS3")
                            {
                                GameClass.Obj.GameData.BoostSpeed += 10;
                            }
                            else if (inItemData.Id == "BA3")
                            {
                                GameClass.Obj.GameData.BoostAgility += 10;
                            }
                            else if (inItemData.Id == "BS4")
                            {
                                GameClass.Obj.GameData.BoostSpeed += 30;
                            }
                            else if (inItemData.Id == "BA4")
                            {
                                GameClass.Obj.GameData.BoostAgility += 30;
                            }

                            string msgTitle = Loc.T("Purchase successful", "IDS_PURCHASE_SUCCESSFUL_TITLE");
                            ScreenNavigator navigator = GameController.Obj.screenNavigator;
                            // Coming from the pond or the fish details screen, only an OK alert is
                            // shown. From any other screen, the alert offers to open the fish
                            // list, and answering no leaves the navigation unchanged.
                            if (navigator.CheckPreviousScreenType(typeof(ScreenPondClass)) || navigator.CheckPreviousScreenType(typeof(ScreenFishDetailsClass)))  // Check if we came from Pond or Boost button on Koi Details
                            {
                                string boostString = GetBoostString(inItemData.Id);
                                AlertManager.ShowAlertOk(Loc.T("You have bought " + boostString + ".", "IDS_BOOST_PURCHASED_MESSAGE", boostString), msgTitle, AlertClass.Type.ALERT_SUCCESS);
                            }
                            else    // otherwise offer to go to the fish list
                            {
                                AlertManager.ShowAlertYesNo(Loc.T("Your boosts can be applied to a Koi from the Koi Details screen. Would you like to select a fish and apply now?", "IDS_APPLY_BOOST_MESSAGE"),
                                                            msgTitle,
                                                            AlertClass.Type.ALERT_SUCCESS,
                                                            yesGotoFishListButton_triggeredHandler,
                                                            noButton_triggeredHandler);
                            }
                        }
                        break;
                    case "NKO":     // Koi
                    case "NRK":
                    case "CKO":
                    case "CRK":
                        // The pattern index is sent as the second argument prefixed by "|" with
                        // guaranteed delivery; for example, pattern 12 sends "|12". result is true
                        // as soon as the message is queued, not when the server answers.
                        _serverMessage = GameShopClass.BuyItem(inItemData.Id, "|" + inItemData.PatternIndex, inItemData.Price, -1, ServerInterfaceClass.DeliveryType.Guaranteed);
                        result = (_serverMessage != null);

                        if (result)
                        {
                            // Attaches the response handler, then shows a waiting alert that is
                            // given KoiPurchaseTimeoutHandler and a 20 second limit.
                            _serverMessage.ServerResponseForQueuedMessage += new QueuedServerMessageClass.ServerResponseEventHandler(KoiPurchaseCompleteHandler);
                            AlertManager.ShowWaitingForServerAlert(null, KoiPurchaseTimeoutHandler, 20f);
                        }
                        break;
                    case "SLT":         // Fish slot for Koi
                        // BuyFishSlot receives the current slot count along with the price; on
                        // success, the alert's button opens the fish list.
                        if (GameShopClass.BuyFishSlot(inItemData.Price, GameClass.Obj.GameData.FishSlotCount))
                        {
                            AlertManager.ShowAlertOk(Loc.T("You now have an additional free slot in your Koi List.", "IDS_BUY_SLOT_GOTO_KOI_LIST_MESSAGE"),
                                null, AlertClass.Type.ALERT_SUCCESS, yesGotoFishListButton_triggeredHandler);
                        }
                        break;
                    case "NDE":     // Dragon Egg
                    case "NRD":
                    case "CDE":
                    case "CRD":
                        // Dragon egg ids are accepted but buy nothing here, so result stays false.
                        break;
                }
            }
        }
        return result;
    }

    //==============================================================================
    private void KoiPurchaseTimeoutHandler()
    {
        // Detaching the response handler stops a later server reply from also opening the inbox
        // alert after the no-connection message.
        _serverMessage.ServerResponseForQueuedMessage -= KoiPurchaseCompleteHandler;
        _serverMessage = null;
        AlertManager.ShowAlertOk(Loc.T("There is no connection to the Server at the moment. Your new Koi will be delivered as soon as we get a connection again.", "IDS_BUY_KOI_NO_CONNECTION_MESSAGE"),
            null, AlertClass.Type.ALERT_INFO);
    }

    //==============================================================================
    private void KoiPurchaseCompleteHandler(object sender, EventArgs e)
    {
        // Unsubscribes and clears the pending message before offering to open the inbox, where the
        // purchased koi is delivered.
        _serverMessage.ServerResponseForQueuedMessage -= KoiPurchaseCompleteHandler;
        _serverMessage = null;
        AlertManager.ShowAlertYesNo(Loc.T("Your new koi will be delivered to your Inbox. Would you like to go to your Inbox now?", "IDS_BUY_KOI_GOTO_INBOX_MESSAGE"), 
                                       null, 
                                       AlertClass.Type.ALERT_SUCCESS, 
                                       yesGotoInboxButton_triggeredHandler, 
                                       noButton_triggeredHandler);
    }

    //==============================================================================
    protected string GetBoostString(string inID)
    {
        // Maps the same boost ids as PurchaseItem to readable amounts. The multi-boost texts share
        // one key per boost type with the count passed as an argument, and unknown ids give "???".
        switch (inID)
        {
            case "BS1":
                return Loc.T("1 Speed Boost", "IDS_ONE_SPEED_BOOST");
            case "BA1":
                return Loc.T("1 Agility Boost", "IDS_ONE_AGILITY_BOOST");
            case "BS2":
                return Loc.T("3 Speed Boosts", "IDS_MANY_SPEED_BOOSTS", "3");
            case "BA2":
                return Loc.T("3 Agility Boosts", "IDS_MANY_AGILITY_BOOSTS", "3");
            case "BS3":
                return Loc.T("10 Speed Boosts", "IDS_MANY_SPEED_BOOSTS", "10");
            case "BA3":
                return Loc.T("10 Agility Boosts", "IDS_MANY_AGILITY_BOOSTS", "10");
            case "BS4":
                return Loc.T("30 Speed Boosts", "IDS_MANY_SPEED_BOOSTS", "30");
            case "BA4":
                return Loc.T("30 Agility Boosts", "IDS_MANY_AGILITY_BOOSTS", "30");
            default:
                return "???";
        }
    }

    //==============================================================================
    protected void yesGotoFishListButton_triggeredHandler()
    {
        // Pushes the fish slots screen, then rewrites the navigator stack as the main menu
        // followed by that screen.
        GameController.Obj.screenNavigator.Push(typeof(ScreenFishSlotsClass));
        GameController.Obj.screenNavigator.RewriteStack(typeof(ScreenMainMenuClass), typeof(ScreenFishSlotsClass));
    }

    //==============================================================================
    protected void noButton_triggeredHandler() // Stay exactly where we are. NB. Used by a few alerts.
    {
    }

    //==============================================================================
    protected void yesGotoInboxButton_triggeredHandler()
    {
        // Follows the fish list handler: pushes the inbox, then rewrites the stack as the main
        // menu followed by the inbox.
        GameController.Obj.screenNavigator.Push(typeof(ScreenInboxClass));
        GameController.Obj.screenNavigator.RewriteStack(typeof(ScreenMainMenuClass), typeof(ScreenInboxClass));
    }
}

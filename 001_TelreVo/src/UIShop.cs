/*
 * Runs the shop screen and its iOS in-app purchases. PreLoad clones one panel per shop category
 * from a template into cacheShopPanel, indexed by category value. The Open variants use
 * SetCategory to show one panel or none, refresh the inventory bars and lock UI input modally;
 * Close undoes that lock. The static StoreKit path requests product data for the crystal items in
 * the special category and stores the reply in iapProducts, which purchases and price lookups
 * need. A purchase blocks input and sends the receipt to the server for verification; once
 * verified, the transaction is finished, the item is granted and input is unblocked.
 * _PopupNewAOIItem, queued through the popup manager, announces decorations unlocked by player
 * rating since the last login.
 */
using UnityEngine;
using TelreVo;
using TelreVo.Ninja;
using TelreVo.Ninja.Game;
using TelreVo.Ninja.Game.Shared;
using TelreVo.Ninja.Game.ServiceModel.Dtos;
using TelreVo.Ninja.Net;
using Store.Model;

using System.Collections.Generic;
using System;

public class UIShop : UIEntity
{
	/// <summary>
	/// Category selection list; shown by Open and the back button, hidden when a single category is
	/// opened directly.
	/// </summary>
	public UIShop_CategoryPanel categoryPanel;
    /// <summary>
    /// Cloned once per real category in PreLoad; each clone ends up at the template's world
    /// position.
    /// </summary>
    public UIShop_ShopPanel shopPanelTemplate;

    public UIButton backButton;
    public UIButton closeButton;

    public UITextMeshShadow title;
    /// <summary>
    /// The three bars take a 0–100 percentage of the matching inventory maximum, set in Refresh.
    /// </summary>
    public UIProgressBar pbGoldDust;
    public UIProgressBar pbEssence;
    public UIProgressBar pbRainbowEssence;
    public UITextMeshShadow crystalText;
    public UITextMeshShadow tutorialHint;
    /// <summary>
    /// Shown only while the special category is selected, toggled in SetCategory.
    /// </summary>
    public UITextMeshShadow purchaseWarning;

	[HideInInspector]
    public UIShop_ShopPanel[] cacheShopPanel;

	// In-App Purchase.
	static List<StoreKitProduct> iapProducts = null; // list of products available for sale

    /// <summary>
    /// Set by DisableInput; EnableInput pops the input-blocking game state only while this is true.
    /// </summary>
    static bool isInputBlocked = false;

    public override string debugName() { return "UIShop"; }

    public override void Start()
    {
        base.Start();
        backButton.evClick += OnBackClick;
        closeButton.evClick += OnCloseClick;
    }

    /// <summary>
    /// Panels are built only when the cache is empty, so later calls just reload every category's
    /// contents.
    /// </summary>
    public void PreLoad()
    {
        SetActive(true);

        // One extra slot so a category value can be used directly as an index.
        const int CAT_SIZE = (int)eShop_CategoryId.COUNT + 1;
        if (cacheShopPanel.Length == 0)
        {
            cacheShopPanel = new UIShop_ShopPanel[CAT_SIZE];
            foreach (eShop_CategoryId catId in Enum.GetValues(typeof(eShop_CategoryId)))
            {
                // Value 0, NULL and COUNT are skipped, leaving those slots null, so SetCategory
                // with NULL matches no panel and hides them all.
                if ((int)catId == 0)
                    continue;
                if (catId == eShop_CategoryId.NULL)
                    continue;
                if (catId == eShop_CategoryId.COUNT)
                    continue;
                
                GameObject newObj = Instantiate(shopPanelTemplate.gameObject) as GameObject;
                newObj.name = "Shop_Panel_" + catId.ToString();
                newObj.transform.parent = transform;
                newObj.transform.localPosition = new Vector3(0, 0, 0);
                // Overrides the local position set just above, so the clone sits exactly where the
                // template is in world space.
                newObj.transform.position = new Vector3(shopPanelTemplate.gameObject.transform.position.x, shopPanelTemplate.gameObject.transform.position.y, shopPanelTemplate.gameObject.transform.position.z);
                cacheShopPanel[(int)catId] = newObj.GetComponent<UIShop_ShopPanel>();
            }
        }

        for (int i = 0; i < cacheShopPanel.Length; ++i)
        {
            var shopPanel = cacheShopPanel[i];
            if (shopPanel == null)
                continue;
            // Each panel is switched on only while its category loads, then hidden again until
            // SetCategory selects it.
            shopPanel.gameObject.SetActive(true);
            shopPanel.LoadCategory((eShop_CategoryId)i);
            shopPanel.gameObject.SetActive(false);
        }

        SetActive(false);
    }

    /**
    * Gets current active shop panel
    */
    public UIShop_ShopPanel GetCurrentShopPanel()
    {
        for (int i = 0; i < cacheShopPanel.Length; ++i)
        {
            var shopPanel = cacheShopPanel[i];
            if (shopPanel == null)
                continue;
            
            // Returns the first active panel in index order, or null when none is active, e.g.
            // after SetCategory(NULL).
            if (shopPanel.activeSelf())
                return shopPanel;

        }
        return null;
    }

    /**
    * @return ShopPanel
    */
    public UIShop_ShopPanel SetCategory(eShop_CategoryId catId)
    {
        // Stays null when no cached panel matches catId, which callers such as OpenTutorialItem do
        // not check.
        UIShop_ShopPanel target = null;

        if (catId == eShop_CategoryId.SCT_SPECIAL)
        {
            purchaseWarning.gameObject.SetActive(true);
        }
        else
        {
            purchaseWarning.gameObject.SetActive(false);
        }
            
        for (int i = 0; i < cacheShopPanel.Length; ++i)
        {
            var shopPanel = cacheShopPanel[i];
            if (shopPanel == null)
                continue;
            
            if ((int)catId == i)
            {
                var playerInventoryMax = Player.Instance.UserState.InventoryMax;

                shopPanel.SetActive(true);


                // Only the special category is reloaded on every visit; the others keep what
                // PreLoad loaded.
                if (catId == eShop_CategoryId.SCT_SPECIAL)
                {
                    shopPanel.LoadCategory(catId);
                }

                foreach (Transform child in shopPanel.transform)
                {
                    var shopItemBehaviour = child.GetComponent<UIShop_ShopItem>();
                    if (shopItemBehaviour == null) continue;

                    shopItemBehaviour.SetActive(true);
                    shopItemBehaviour.SetCurrentStatus(playerInventoryMax);
                    // Removing before adding leaves exactly one subscription, however often the
                    // category is selected.
                    shopItemBehaviour.evClick -= shopPanel.OnItemClick;
                    shopItemBehaviour.evClick += shopPanel.OnItemClick;
                }

                target = shopPanel;
            }
            else
            {
                shopPanel.SetActive(false);
            }
        }

        return target;
    }

    public void Refresh()
    {
        var playerDto = Player.Instance.UserState.Dto;
        var inv = playerDto.Inventory;

        var invMax = Player.Instance.UserState.InventoryMax;
        float tmp = 0f;
        if (invMax.GoldDustMax > 0)
        {
            // Float division avoids integer truncation: 250 gold dust with a maximum of 1000 gives
            // 25, not 0. When a maximum is 0 the bar keeps its old value but the text is still
            // updated.
            tmp = ((float)inv.GoldDust / (float)invMax.GoldDustMax) * 100f;
            pbGoldDust.value = tmp;
        }
        pbGoldDust.text.SetText(inv.GoldDust.ToString());

        if (invMax.EssenceMax > 0)
        {
            tmp = ((float)inv.Essence / (float)invMax.EssenceMax) * 100f;
            pbEssence.value = tmp;
        }
        pbEssence.text.SetText(inv.Essence.ToString());

        if (invMax.RainbowEssenceMax > 0)
        {
            tmp = ((float)inv.RainbowEssence / (float)invMax.RainbowEssenceMax) * 100f;
            pbRainbowEssence.value = tmp;
        }
        pbRainbowEssence.text.SetText(inv.RainbowEssence.ToString());

        crystalText.SetText(inv.Crystal.ToString());
    }

    /// <summary>
    /// True hides the back, close and category controls so the player can't leave mid-tutorial;
    /// false restores them and also hides the shop itself.
    /// </summary>
    void SetTutorialState(bool active)
    {
        Refresh();
        SetActive(active);

        backButton.SetActive(!active);
        closeButton.SetActive(!active);
        categoryPanel.SetActive(!active);
    }

    /// <summary>
    /// Locks every item except assetId and returns its button for the tutorial to point at. catId
    /// must have a cached panel, or the panel is null here.
    /// </summary>
    public UIButton OpenTutorialItem(eShop_CategoryId catId, eEntityAssetId assetId)
    {
        SetTutorialState(true);

        title.SetText(GameData.Instance.data.Localization.Get("MSG_NAME_" + catId.ToString()));
        var panel = SetCategory(catId);
        panel.SetTutorialLockExcept(assetId);
        UIButton targetButton = panel.GetMenuItemByAssetId(assetId);

        return targetButton;
    }

    public void ResetTutorialItems(eShop_CategoryId catId)
    {
        SetTutorialState(false);

        title.SetText(GameData.Instance.data.Localization.Get("MSG_NAME_" + catId.ToString()));
        var panel = SetCategory(catId);
        panel.ResetTutorialLock();
    }

    /// <summary>
    /// Same mode as OpenCategory for the special category, with the close button left visible.
    /// </summary>
    public void OpenPayItem()
    {
        Refresh();
        SetActive(true);
        backButton.SetActive(false);
        categoryPanel.SetActive(false);

        title.SetText(GameData.Instance.data.Localization.Get("MSG_NAME_" + eShop_CategoryId.SCT_SPECIAL.ToString()));
        SetCategory(eShop_CategoryId.SCT_SPECIAL);

        InputManager.Instance.SetUIModalLock(true);
		InputManager.Instance.modeGUI.cacheUI = false;
    }

    /// <summary>
    /// Scrolls the newly opened panel to pos; the panel is null if cat_id has no cached panel.
    /// </summary>
    public void OpenCategory(eShop_CategoryId cat_id, Vector2 pos)
    {
        OpenCategory(cat_id);
        UIShop_ShopPanel shopPanel = GetCurrentShopPanel();
        shopPanel.Goto(pos);

    }
	
    /// <summary>
    /// Close is the counterpart that releases the modal lock and restores cacheUI.
    /// </summary>
    public void OpenCategory(eShop_CategoryId cat_id)
    {
        Refresh();
        SetActive(true);
        backButton.SetActive(false);
        categoryPanel.SetActive(false);

        title.SetText(GameData.Instance.data.Localization.Get("MSG_NAME_"+cat_id.ToString()));
        SetCategory(cat_id);

        InputManager.Instance.SetUIModalLock(true);
		InputManager.Instance.modeGUI.cacheUI = false;
    }

    /// <summary>
    /// Category list mode: SetCategory(NULL) hides every shop panel before the list loads.
    /// </summary>
    public void Open()
    {
        Refresh();
        SetActive(true);
        backButton.SetActive(false);
        categoryPanel.SetActive(true);

        SetCategory(eShop_CategoryId.NULL);

        title.SetText(GameData.Instance.data.Localization.Get(eLocalizationId.MSG_GEN_SHOP_TITLE));

        categoryPanel.LoadData();

        InputManager.Instance.SetUIModalLock(true);
		InputManager.Instance.modeGUI.cacheUI = false;
    }

    /// <summary>
    /// Releases the modal lock and restores cacheUI, undoing what every Open variant sets.
    /// </summary>
    public void Close()
    {
        this.gameObject.SetActive(false);
        UIMain.Instance.gameObject.SetActive(true);

        InputManager.Instance.SetUIModalLock(false);		
		InputManager.Instance.modeGUI.cacheUI = true;
    }

    public void OnCloseClick(UIButton sender)
    {
        Close();
    }

    /// <summary>
    /// Returns to the category list without touching the modal lock, since the shop stays open.
    /// </summary>
    public void OnBackClick(UIButton sender)
    {
        backButton.SetActive(false);
        categoryPanel.SetActive(true);
        categoryPanel.LoadData();

        SetCategory(eShop_CategoryId.NULL);
        title.SetText(GameData.Instance.data.Localization.Get(eLocalizationId.MSG_GEN_SHOP_TITLE));

        InputManager.Instance.modeGUI.cacheUI = false;

    }

    /** In-App Purchase */

    public string GetCashPrice(eShop_Id itemId)
    {
        // Only iPhone builds query StoreKit; other platforms get a fixed label instead of a price.
        if (Application.platform == RuntimePlatform.IPhonePlayer)
            return GetCashPrice_iphone(itemId);

        return "iOS ONLY";
    }

    /// <summary>
    /// No platform check here, unlike GetCashPrice.
    /// </summary>
    public static void PurchaseProduct(string itemId)
    {
        PurchaseProduct_iphone(itemId);
    }

    /// <summary>
    /// Shutting down first empties iapProducts and removes the handlers, so the guard in
    /// InitializeStoreKit_iphone passes and no handler is subscribed twice.
    /// </summary>
    public static void InitializeStoreKit()
    {
        // Ensure the service is shutdown
        ShutdownStoreKit();

        // Initialize the service
        InitializeStoreKit_iphone();
    }

    public static void ShutdownStoreKit()
    {
        ShutdownStoreKit_iphone();
    }

    #region In-App-Purchase

    static void RequestProductData()
    {
        RequestProductData_iphone();
    }

    /// <summary>
    /// The activity view appears only on the first transition into the blocked state, while a
    /// BlockInputGameState is pushed on every call.
    /// </summary>
    static void DisableInput()
    {
        if (!isInputBlocked)
        {
            string msg = GameData.Instance.data.Localization.Get(eLocalizationId.MSG_GEN_SHOP_PURCHASE_PROCESSING);
            EtceteraBinding.showBezelActivityViewWithLabel(msg);
        }

        isInputBlocked = true;

        GameStateManager.Instance.Push(new BlockInputGameState(), false);
    }

    /// <summary>
    /// Hides the activity view even when nothing was blocked, but pops the game state only if
    /// DisableInput set the flag.
    /// </summary>
    static void EnableInput()
    {
        EtceteraBinding.hideActivityView();

        if (!isInputBlocked)
            return;

        isInputBlocked = false;

        GameStateManager.Instance.Pop();
    }

    #endregion

    /** iPhone COde*/
    public string GetCashPrice_iphone(eShop_Id itemId)
    {
        // Formats as "price currency", e.g. price 0.99 with code USD gives "0.99 USD"; empty when
        // the list hasn't arrived or the item isn't sold through StoreKit.
        StoreKitProduct product = GetProduct(itemId);
        if (product == null)
            return string.Empty;

        return string.Format("{0} {1}", product.price, product.currencyCode);
    }

    #region In-App-Purchase

    public static void PurchaseProduct_iphone(string itemId)
    {
        if (iapProducts == null)
        {
            UniversalLogger.LogInfo("Product list is not initialized");
            return;
        }

        // Built in the same prefix.id form used when the product list was requested, so it matches
        // the identifiers StoreKit returned.
        var productId = string.Format("{0}.{1}", ShopData.ProductIdPrefix, itemId);
        var product = iapProducts.Find((p) => { return p.productIdentifier == productId; });
        if (product == null)
        {
            UniversalLogger.LogInfo("Unknown product: " + productId);
            return;
        }

        // Input stays blocked until a failure, cancel or verification callback calls EnableInput.
        DisableInput();

        // Ask storekit to start a purchase
        StoreKitBinding.purchaseProduct(product.productIdentifier, 1);
    }

    public static void InitializeStoreKit_iphone()
    {
        UniversalLogger.LogInfo("Initializing Store");

        // Reached only when the list is already loaded; once the list has been cleared, the
        // handlers are added again.
        if (iapProducts != null)
        {
            UniversalLogger.LogInfo("Store already initialized");
            return;
        }

        // Listen for all the StoreKit events you can, even if you don't care about all of them
        StoreKitManager.productPurchaseAwaitingConfirmationEvent += ProductPurchaseAwaitingConfirmationEvent;
        StoreKitManager.purchaseSuccessfulEvent += PurchaseSuccessful;
        StoreKitManager.purchaseCancelledEvent += PurchaseCancelled;
        StoreKitManager.purchaseFailedEvent += PurchaseFailed;
        StoreKitManager.productListReceivedEvent += ProductListReceivedEvent;
        StoreKitManager.productListRequestFailedEvent += ProductListRequestFailed;
        StoreKitManager.restoreTransactionsFailedEvent += RestoreTransactionsFailed;
        // Removing a handler that was never added has no effect on a C# event, so
        // ShutdownStoreKit_iphone can remove them all unconditionally.
        StoreKitManager.restoreTransactionsFinishedEvent += RestoreTransactionsFinished;

        // Remove the following line if you are providing downloadable content
        StoreKitManager.autoConfirmTransactions = false;

        // The answer arrives asynchronously through ProductListReceivedEvent or
        // ProductListRequestFailed.
        RequestProductData();
    }

    public static void ShutdownStoreKit_iphone()
    {
        UniversalLogger.LogInfo("Closing Store");

        if (iapProducts != null)
        {
            iapProducts.Clear();
            iapProducts = null;
        }

        StoreKitManager.productPurchaseAwaitingConfirmationEvent -= ProductPurchaseAwaitingConfirmationEvent;
        StoreKitManager.purchaseSuccessfulEvent -= PurchaseSuccessful;
        StoreKitManager.purchaseCancelledEvent -= PurchaseCancelled;
        StoreKitManager.purchaseFailedEvent -= PurchaseFailed;
        StoreKitManager.productListReceivedEvent -= ProductListReceivedEvent;
        StoreKitManager.productListRequestFailedEvent -= ProductListRequestFailed;
        StoreKitManager.restoreTransactionsFailedEvent -= RestoreTransactionsFailed;
        StoreKitManager.restoreTransactionsFinishedEvent -= RestoreTransactionsFinished;
    }

    static void RequestProductData_iphone()
    {
        ShopData shopData = GameData.Instance.data.ShopData;
        // Only crystal items in the special category (paid in real money there) are sold through StoreKit.
        List<ShopData.ShopItem> items = shopData.data[(uint)eShop_CategoryId.SCT_SPECIAL];

        // Sized for the whole category; non-crystal items are filtered out below.
        List<string> productIdentifiers = new List<string>(items.Count);
        foreach (var item in items)
        {
            if (item.typeId != eItemTypeId.ITY_CRYSTAL)
                continue;

            productIdentifiers.Add(string.Format("{0}.{1}", ShopData.ProductIdPrefix, item.id.ToString()));
        }

        StoreKitBinding.requestProductData(productIdentifiers.ToArray());
    }

    #endregion

    #region CallBacks

    static void ProductListReceivedEvent(List<StoreKitProduct> productList)
    {
        UniversalLogger.LogInfo("productListReceivedEvent. total products received: " + productList.Count);
        // Replaces any earlier list; from now on purchases and price lookups can find products.
        iapProducts = productList;

        // Log the products
        foreach (var product in productList)
            UniversalLogger.LogInfo(product.ToString() + "\n");
    }


    static void ProductListRequestFailed(string error)
    {
        UniversalLogger.LogInfo("productListRequestFailed: " + error);
        // Safe to call even though this request never blocked input, because EnableInput checks
        // the flag.
        EnableInput();
    }

    static void PurchaseFailed(string error)
    {
        UniversalLogger.LogInfo("purchase failed with error: " + error);
        EnableInput();
        // Failure and cancellation show the same popup.
        ShowPurchaseCancelledPopup();
    }

    static void PurchaseCancelled(string error)
    {
        UniversalLogger.LogInfo("purchase cancelled with error: " + error);
        EnableInput();
        ShowPurchaseCancelledPopup();
    }

    /// <summary>
    /// With auto-confirmation off, this is where a purchase is handed to the server for
    /// verification instead of being finished locally.
    /// </summary>
    static void ProductPurchaseAwaitingConfirmationEvent(StoreKitTransaction transaction)
    {
        UniversalLogger.LogInfo("productPurchaseAwaitingConfirmationEvent: " + transaction);
        UniversalLogger.LogInfo(transaction.ToString());

        string price = string.Empty;
        string currencyCode = string.Empty;

        // Price and currency come from the cached StoreKit list and stay empty strings if the
        // product isn't there.
        var product = GetProductFromProductId(transaction.productIdentifier);
        if (product != null)
        {
            price = product.price;
            currencyCode = product.currencyCode;
        }

        var req = new VerifyPayment();
        req.TransactionReceipt = transaction.base64EncodedTransactionReceipt;
        req.Price = price;
        req.CurrencyCode = currencyCode;

        // The outcome arrives in OnPaymentVerificationResponse or
        // OnPaymentVerificationErrorResponse.
        Connection.Instance.Server.VerifyPayment(req, OnPaymentVerificationResponse, OnPaymentVerificationErrorResponse);
    }

    static void PurchaseSuccessful(StoreKitTransaction transaction)
    {
        // Logs only; items are granted solely after server verification.
        UniversalLogger.LogInfo("purchased product: " + transaction);
    }

    static void RestoreTransactionsFailed(string error)
    {
        UniversalLogger.LogInfo("restoreTransactionsFailed: " + error);
        EnableInput();
    }

    static void RestoreTransactionsFinished()
    {
        UniversalLogger.LogInfo("restoreTransactionsFinished");
        EnableInput();
    }
    #endregion

    #region Helpers

    static StoreKitProduct GetProduct(eShop_Id shopItemId)
    {
        if (iapProducts == null)
            return null;

        var productId = string.Format("{0}.{1}", ShopData.ProductIdPrefix, shopItemId);
        return iapProducts.Find((p) => { return p.productIdentifier == productId; });
    }

    static StoreKitProduct GetProductFromProductId(string productId)
    {
        if (iapProducts == null)
            return null;

        return iapProducts.Find((p) => { return p.productIdentifier == productId; });
    }

    #endregion

    #region Payment Verification

    /// <summary>
    /// Handles the server's verdict on a receipt; every exit path re-enables input and, except one,
    /// shows a result popup.
    /// </summary>
    static void OnPaymentVerificationResponse(Response response)
    {
        UniversalLogger.LogInfo("[Store] Received payment verification response");

        // Hiding the activity view is queued on the dispatcher rather than done inline.
        UnityThreadHelper.Dispatcher.Dispatch(() =>
        {
            UniversalLogger.LogInfo("Hiding activity view...");
            EtceteraBinding.hideActivityView();
        });
        
        // A direct cast, so a different response type throws; null here means the response carried
        // no object.
        var verified = (VerifyPaymentResponseDto)response.Object;
        if (verified == null)
        {
            UniversalLogger.LogInfo("[Store] Invalid payment verification response");
            EnableInput();
            ShowPurchaseStatePopup(eLocalizationId.MSG_GEN_IAP_CRYSTAL_FAIL, null);
            return;
        }

        ShopData.ShopItem shopItem = null;
        if (!IsValidPayment(verified, out shopItem))
        {
            UniversalLogger.LogInfo("[Store] Verification Failed.");
            EnableInput();
            ShowPurchaseStatePopup(eLocalizationId.MSG_GEN_IAP_CRYSTAL_FAIL, verified.ProductId);
            return;
        }

        UniversalLogger.LogInfo("[Store] Payment Validated.");

        // Finish the pending transactions.
        StoreKitBinding.finishPendingTransactions();

        // Track Eventcenter Payment Event
        var product = GetProduct(shopItem.id);
        // Copied into a local that the tracking closure captures; tracking is skipped when the
        // product isn't in the cached list.
        var tProduct = product;
        if (tProduct != null)
        UnityThreadHelper.Dispatcher.Dispatch(() =>
        {
            Connection.TrackPayment(tProduct.productIdentifier, tProduct.price, tProduct.currencyCode);
        });

        var playerState = Player.Instance.UserState;
        var playerInventoryMax = Player.Instance.UserState.InventoryMax;
        // Grants the shop item's type and amount against the player's inventory maximums.
        InventoryHelper.Add(playerState.Dto.Id, playerState.Dto.Inventory, playerInventoryMax, shopItem.typeId, shopItem.itemAmount, "UIShop_OnPaymentVerificationResponse", false);

        UniversalLogger.LogInfo("[Store] Inventory updated. Type=" + shopItem.typeId + ", Amount=" + shopItem.itemAmount);

        EnableInput();

        ShowPurchaseStatePopup(eLocalizationId.MSG_GEN_IAP_CRYSTAL_SUCCESS, verified.ProductId);

        // Both the main UI and the shop's bars and crystal count are redrawn to show the new
        // balance.
        UIMain.Instance.Refresh();
        UIMain.Instance.shop.Refresh();
    }

    /// <summary>
    /// Unlike the normal response path, this only re-enables input and shows no popup.
    /// </summary>
    static bool OnPaymentVerificationErrorResponse(TelreVo.Ninja.Game.ServiceModel.Dtos.ErrorResponse response)
    {
        UniversalLogger.LogInfo("[Store] Transaction verification error");

        if (response.ResponseStatus != null && response.ResponseStatus.Message != null)
            UniversalLogger.LogInfo("[Store] Transaction verification error message: " + response.ResponseStatus.Message);

        EnableInput();

        return true;
    }

    /// <summary>
    /// item is null on every false result, so callers may use it only when this returns true.
    /// </summary>
    static bool IsValidPayment(VerifyPaymentResponseDto response, out ShopData.ShopItem item)
    {
        item = null;

        if (response.IsValid == false)
        {
            UniversalLogger.LogInfo("[Store] Transaction Receipt is not valid");
            return false;
        }

        var productId = response.ProductId;
        if (string.IsNullOrEmpty(productId))
        {
            UniversalLogger.LogInfo("[Store] Invalid product id. Null");
            return false;
        }

        item = GetShopItemFromProductId(productId);
        return (item != null);
    }

    /// <summary>
    /// Turns a StoreKit product id back into a special-category shop item:
    /// "&lt;prefix&gt;.SomeItem" gives "SomeItem", which is then parsed as an eShop_Id. Returns
    /// null on a missing prefix, an unparsable or NULL id, or an item not found in that category.
    /// </summary>
    static ShopData.ShopItem GetShopItemFromProductId(string productId)
    {
        if (string.IsNullOrEmpty(productId))
        {
            UniversalLogger.LogInfo("[Store] Invalid product id. Null");
            return null;
        }

        var prefix = ShopData.ProductIdPrefix + ".";
        if (productId.StartsWith(prefix) == false)
        {
            UniversalLogger.LogInfo("[Store] Invalid product id=" + productId);
            return null;
        }

        var shopItemId = productId.Replace(prefix, string.Empty);
        UniversalLogger.LogInfo("[Store] Shop Id= " + shopItemId);

        var shopId = eShop_Id.NULL;
        if (DrUtils.GetEnum<eShop_Id>(out shopId, shopItemId) == false)
        {
            UniversalLogger.LogInfo("[Store] Invalid Shop Id=" + shopItemId);
            return null;
        }

        if (shopId == eShop_Id.NULL)
        {
            UniversalLogger.LogInfo("[Store] Invalid Shop Id=NULL");
            return null;
        }

        ShopData shopData = GameData.Instance.data.ShopData;
        // Only the special category is searched, so verified products outside it are rejected.
        var item = shopData.data[(uint)eShop_CategoryId.SCT_SPECIAL].Find((i) => { return i.id == shopId; });
        if (item == null)
        {
            UniversalLogger.LogInfo("[Store] Missing item in shop data " + shopItemId);
        }

        return item;
    }
    #endregion

    /** Message Box*/
    static void ShowPurchaseCancelledPopup()
    {
        // Empty title and a no-op confirm callback; only the localized message is shown.
        const string title = "";
        var msg = GameData.Instance.data.Localization.Get(eLocalizationId.MSG_GEN_ERROR_PURCHASE_CONTACT_APPLE);
        UniversalLogger.LogInfo("[Store]  ShowPurchaseStatePopup msg=" + msg);

        var modal = GUIController.Instance.ModalPopup;
        modal.Open(title, msg, () => { }, null, null, string.Empty, string.Empty);
    }

    static void ShowPurchaseStatePopup(eLocalizationId msgId, string productId)
    {
        const string title = "";
        // The localized message is a format string whose {0} becomes the item name, or stays empty
        // when productId is null or doesn't resolve to a shop item.
        var msg = GameData.Instance.data.Localization.Get(msgId);
        ShopData.ShopItem shopItem = GetShopItemFromProductId(productId);
        string itemName = string.Empty;
        if(shopItem != null)
        {
            itemName = GameData.Instance.data.Localization.Get(shopItem.name);
        }  
        msg = string.Format(msg, itemName);
        UniversalLogger.LogInfo("[Store]  ShowPurchaseStatePopup msg=" + msg);

        // Sound and popup are queued together on the dispatcher.
        UnityThreadHelper.Dispatcher.Dispatch(() =>
        {
            MasterAudio.PlaySound(MasterAudio.SoundType.DEFAULT_GetXp);
            var modal = GUIController.Instance.ModalPopup;
            modal.Open(title, msg, () => { }, null, null, string.Empty, string.Empty);
        });
    }

    /** Popup manager,*/
    public void PopupNewAOIItem()
    {
        // Deferred through the popup manager, so the check runs when the queue reaches it.
        UIMain.Instance.popupManager.QueuePopup(_PopupNewAOIItem);
    }
    /**
    * Popup any new locked playerTitle more higher than lastLoginPlayerTitle unless new-user.
    */
    public void _PopupNewAOIItem()
    {
        var localization = GameData.Instance.data.Localization;
        var buildingData = GameData.Instance.data.BuildingData;
        var shopData = GameData.Instance.data.ShopData;

        Preferences.ePreferences name = Preferences.ePreferences.lastLoginRating;
        var prefer = Preferences.Instance;
        var preferStr = prefer.Get(name);

        int lastLoginRating = 0; // first-user may have lastLoginRating 0.
        if (!string.IsNullOrEmpty(preferStr))
        {
            lastLoginRating = int.Parse(preferStr);
        }

        int currRating = Player.Instance.UserState.Summary.Rating;
        if (currRating > lastLoginRating)
        {
            foreach (var item in shopData.data[(uint)eShop_CategoryId.SCT_DECORATIONS])
            {
                eEntityAssetId id;
                if (!DrUtils.GetEnum<eEntityAssetId>(out id, item.itemId))
                    continue; // skip.

                var buildingProp = buildingData.GetProperties(id);
                if (buildingProp == null)
                    continue; // skip.

                // Only the level-1 unlock requirement decides whether a decoration counts as newly
                // available.
                var buildingLevelProp = buildingProp.GetLevelData(1);
                if (buildingLevelProp == null)
                    continue;

                if (buildingLevelProp.unlockReqType != UnlockRequireType.URT_PLAYERRATING)
                    continue;

                    /** requireRating should be higher than lastLoginRating && lower/same currRating )*/
                    if (buildingLevelProp.unlockReqValue > lastLoginRating && buildingLevelProp.unlockReqValue <= currRating)
                {
                    // preferStr is reused here to hold the announcement text, not a preference
                    // value.
                    preferStr = localization.Get(eLocalizationId.MSG_GEN_PLAYER_TITLE_UNLOCKED) + " "+ localization.Get(buildingProp.Name);
                    
                    UIStatic.Instance.logger.LogInfo(preferStr);
                }
            }
        }

        // store the higher rating as lastLoginRating
        int value = System.Math.Max(currRating, lastLoginRating);
        // Taking the maximum keeps the saved rating from dropping, so items already announced
        // aren't announced again if the rating falls.
        prefer.Set(name, value.ToString());

        // close popup
        UIMain.Instance.popupManager.Hide();
    }


}

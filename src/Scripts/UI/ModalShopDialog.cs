/*
 * Runs the in-app gold store: it fills one button per cached store item, shows the store on a
 * separate UI layer and processes purchases. InvokeDialog may hand off to the bank dialog.
 * Otherwise it moves the top strip, generic and tooltip dialogs to UI_3_14, hides the map camera
 * and resets the purchase record. It then populates the buttons and, on success, shows the store
 * and starts PriceFetcher. A purchase callback records its result and either dismisses the store
 * or shows an error dialog. DismissDialogI undoes the layer and camera changes, reports the visit,
 * runs the action handler and may open the VIP dialog.
 */
using System;
using UnityEngine;

public sealed class ModalShopDialog : ModalDialogBase
{
    // Unity Overrides

    private void Start()
    {
        base.Start();
        if (uiDialogRoot == null)
        {
        }
    }

    /// <summary>
    /// Polls every frame until the purchase cache is valid, then refreshes titles and prices every
    /// two seconds. It loops until DismissDialogI stops it by name, which works because
    /// InvokeDialog starts it by name.
    /// </summary>
    private System.Collections.IEnumerator PriceFetcher()
    {
        while (true)
        {
            if (MonoSingletonAuto<PurchaseManager>.Instance.IapCacheValid == true)
            {
                PopulateErrorCodes errorCode = PopulateButtonPrices();
                if (errorCode != PopulateErrorCodes.Ok)
                {
                }

                yield return new WaitForSeconds(2f);
            }
            else
            {
                yield return new WaitForEndOfFrame();
            }
        }
    }

    // Unity Overrides
    //////////////////////////////////////////////////////////////////////
    // Setup

    private Action<UIControl> onClickAction = null;
    private bool autoDismissOnAction;
    private Action<UIControl> onClickClose = null;
    /// <summary>
    /// A bool defaults to false, so until SetCloseHandler sets it, the close button does not
    /// dismiss the shop by itself.
    /// </summary>
    private bool autoDismissOnClose;

    /// <summary>
    /// The action runs from DismissDialogI only when a control is passed in. That happens after a
    /// purchase result or through the Populate error dialog's CloseShop, not on a plain close.
    /// </summary>
    public void SetActionHandler(Action<UIControl> onClick, bool autoDismissDialog = true)
    {
        onClickAction = onClick;
        autoDismissOnAction = autoDismissDialog;
    }

    public void SetCloseHandler(Action<UIControl> onClick, bool autoDismissDialog = true)
    {
        onClickClose = onClick;
        autoDismissOnClose = autoDismissDialog;
    }

    public void InvokeDialog(bool ShowOffers = false)
    { 
        // if I'm an offer dialog and the banks showup conditions are optimal
        // defer to the bank.
        // Bank sets some internal shop states to it's shop page's state for the duration
        // then re-invokes the shop
        if (!ShowOffers && MonoSingletonAuto<OfferManager>.Instance.ShowBeatTheBank())
        {
            // When the bank dialog opens, the shop returns at once; a null result falls through
            // and shows the shop.
            bankDialog = ModalBeatTheBankDialog.Invoke();
            if (bankDialog != null)
            {
                return;
            }
        }

        // Start is called directly when the root hasn't been found yet, so the rest of this method
        // can use uiDialogRoot.
        if (uiDialogRoot == null)
        {
            Start();
        }

        ModalVIPDialog.SetInitialVIPLevel();

        // DismissDialogI undoes these layer switches by setting everything back to the _13
        // variants.
        MenuController.MainUICamera().cullingMask = (int)Layers.Selectable_14;
        ModalTopStripDialog.SetLayer((int)Layers.UI_3_14);
        ModalDialog.SetLayer((int)Layers.UI_3_14);
        ModalToolTipDialog.SetLayer((int)Layers.UI_3_14);

        Camera map3Dcamera = MenuController.GetMap3DCamera();
        // When the camera is missing, mapCameraWasEnabled keeps its previous value, and
        // DismissDialogI restores that value.
        if (map3Dcamera != null)
        {
            mapCameraWasEnabled = map3Dcamera.gameObject.activeInHierarchy;
        }

        MenuController.EnableMapCamera(false);

        // The purchase record is reset on every invoke, so the analytics sent at dismissal
        // describe this visit only.
        purchaseErrorCode = PurchaseManager.PurchaseErrorCodes.None;
        purchaseErrorText = string.Empty;
        purchaseStartTime = MonoSingletonAuto<AnalyticsDataManager>.Instance.GetServerTime();
        MonoSingletonAuto<PurchaseManager>.Instance.PrepareToPurchase(ShowOffers?(int)OfferManager.StoreMode.Offers:(int)OfferManager.StoreMode.Everything);
        MonoSingletonAuto<AnalyticsDataManager>.Instance.PrepareForEvents();

        // On failure the flags become the error text; for example, NoQuantities with NoButtons
        // gives "NoQuantities, NoButtons". The layer and camera changes above are already applied,
        // and the Populate error dialog's CloseShop action undoes them.
        PopulateErrorCodes populateResult = PopulateButtons(ShowOffers);
        if (populateResult == PopulateErrorCodes.Ok)
        {
            uiDialogRoot.Modal = true;
            ModalTopStripDialog.ShowBackButton(OnClickClose);
            ModalBottomStripDialog.EnterUsingBackButton(true);

            EnableOwnerSceneRoot(false);

            ShowDialogAndTopStripWithoutFader(true);

            uiDialogRoot.ForceUpdate();
            StartCoroutine("PriceFetcher");
        }
        else
        {
            purchaseErrorCode = PurchaseManager.PurchaseErrorCodes.Populate;
            purchaseErrorText = populateResult.ToString();
            ShowErrorDialog(purchaseErrorCode, purchaseErrorText);
        }

        // DismissDialogI pops this game point.
        MonoSingletonAuto<AnalyticsDataManager>.Instance.PushGamePoint(AnalyticsDataManager.gamePoints_uiDialog_Shop);
    }

    /// <summary>
    /// Bit flags, so several failures can be reported together in one value.
    /// </summary>
    [Flags]
    private enum PopulateErrorCodes
    {
        Ok = 0,
        CacheInvalid = 1 << 0,
        NoQuantities = 1 << 1,
        NoTiers = 1 << 2,
        NoButtons = 1 << 3,
        NoIaps = 1 << 4
    }

    /// <summary>
    /// noButtonsCount starts at the item count and drops once per fully populated button, so any
    /// skipped item leaves NoButtons set. Six items with one zero quantity leave a count of 1.
    /// </summary>
    private PopulateErrorCodes PopulateButtons(bool showOffers)
    {
        PopulateErrorCodes errorCode = PopulateErrorCodes.Ok;

        PurchaseManager.IapItem[] iapCacheItems = MonoSingletonAuto<PurchaseManager>.Instance.IapCacheItems;
        int uncachedCount = iapCacheItems.Length;

        int noQuantityCount = MonoSingletonAuto<PurchaseManager>.Instance.UpdateIapQuantities();
        int noTiersCount = MonoSingletonAuto<PurchaseManager>.Instance.UpdateIapTiers();
        int noButtonsCount = uncachedCount;

        for (int i = 0; i < uncachedCount; ++i)
        {
            PurchaseManager.IapItem iapItem = iapCacheItems[i];
            string productId = iapItem.productId;
            int quantity = iapItem.quantity;
            // An item is skipped when its quantity is zero, when there is no button named after
            // its product id, or when any of the button's three child widgets is missing.
            if (quantity == 0)
            {
                continue;
            }

            string objName = string.Format("Button: {0}", productId);
            UIButton uiButton = Helper.FindInChildren<UIButton>(gameObject, objName);
            if (!uiButton)
            {
                continue;
            }

            UITextBlock uiTextBlockValue = Helper.FindInChildren<UITextBlock>(uiButton, "TextBlock:GoldAmount");
            UITextBlock uiTextBlockCrossedValue = Helper.FindInChildren<UITextBlock>(uiButton, "TextBlock:CrossedGoldAmount");
            UIGrid uiGridCrossedPrice = Helper.FindInChildren<UIGrid>(uiButton, "Grid:CrossedPrice");
            if (uiTextBlockValue == null || uiTextBlockCrossedValue == null || uiGridCrossedPrice == null)
            {
                continue;
            }

            if (showOffers)
            {
                uiGridCrossedPrice.Visibility = UIElement.VisibilityType.Visible;
                uiTextBlockCrossedValue.Text = quantity.ToString();
                // In offer mode the crossed-out grid shows the base quantity, and the button shows
                // the quantity after the offer factor.
                quantity = MonoSingletonAuto<OfferManager>.Instance.ApplyOfferGoldFactor(quantity);
            }
            else
            {
                uiGridCrossedPrice.Visibility = UIElement.VisibilityType.Collapsed;
            }

            uiTextBlockValue.Text = quantity.ToString();
            iapItem.offerQuantity = quantity; // Shop Summary Data -- Client Side ONLY

            XUIButton xUiButton = new XUIButton();
            xUiButton.Bind(uiButton, OnClickValue, XUIButton.StateType.AnimateBorderColours);
            // UserData keeps the cache index that OnClickValue uses to look up the item, so the
            // cache order must stay fixed while the store is open.
            xUiButton.GetUIButton().UserData = i;
            xUiButton.InstallEventHandlers();

            UIGrid uiGridValue = Helper.FindInChildren<UIGrid>(uiButton, "Grid:StickerValue");
            UIGrid uiGridPopular = Helper.FindInChildren<UIGrid>(uiButton, "Grid:StickerPopular");

            if (uiGridValue != null)
            {
                // The best-value and most-popular stickers appear only on the buttons whose cache
                // index equals the matching meta-constant index.
                uiGridValue.gameObject.SetActive(i == MetaConstsManager.metaConsts.buttonBestValue);
            }

            if (uiGridPopular != null)
            {
                uiGridPopular.gameObject.SetActive(i == MetaConstsManager.metaConsts.buttonMostPopular);
            }

            --noButtonsCount;
        }

        if (noQuantityCount != 0) errorCode |= PopulateErrorCodes.NoQuantities;
        if (noTiersCount != 0) errorCode |= PopulateErrorCodes.NoTiers;
        if (noButtonsCount != 0) errorCode |= PopulateErrorCodes.NoButtons;

        return errorCode;
    }



    /// <summary>
    /// Counts the same way as PopulateButtons: each item whose button and both text widgets were
    /// found decrements noIapCount, and any shortfall sets NoIaps.
    /// </summary>
    private PopulateErrorCodes PopulateButtonPrices()
    {
        PopulateErrorCodes errorCode = PopulateErrorCodes.Ok;

        PurchaseManager.IapItem[] iapCacheItems = MonoSingletonAuto<PurchaseManager>.Instance.IapCacheItems;
        int uncachedCount = iapCacheItems.Length;

        int noIapCount = uncachedCount;

        for (int i = 0; i < uncachedCount; ++i)
        {
            PurchaseManager.IapItem iapItem = iapCacheItems[i];
            string productId = iapItem.productId;
            string title = string.Empty;
            string localizedPriceString = string.Empty;

            // An item without itemInfo leaves both strings empty, which clears that button's title
            // and price.
            if (iapItem.itemInfo != null)
            {
                title = iapItem.itemInfo.title;
                localizedPriceString = iapItem.lm_formatted_price;

                if (title != null)
                {
                    // The first parenthesised part is removed and the rest trimmed, so "Pack
                    // (Extra)" becomes "Pack". A title whose first ')' comes before its '(' keeps
                    // that text.
                    int offset = title.IndexOf('(');

                    if (offset >= 0)
                    {
                        int end = title.IndexOf(')');

                        if (end > offset)
                        {
                            title = title.Remove(offset, end - offset + 1);
                        }
                    }

                    title = title.Trim();
                }
            }

            string objName = string.Format("Button: {0}", productId);
            UIButton uiButton = Helper.FindInChildren<UIButton>(gameObject, objName);
            if (!uiButton)
            {
                continue;
            }

            UITextBlock uiTextBlockType = Helper.FindInChildren<UITextBlock>(uiButton, "TextBlock:GoldType");
            UISystemText uiSystemTextPrice = Helper.FindInChildren<UISystemText>(uiButton, "SystemText:GoldPrice");
            if (uiTextBlockType == null || uiSystemTextPrice == null)
            {
                continue;
            }
            uiTextBlockType.Text = title;
            uiSystemTextPrice.Text = localizedPriceString;

            --noIapCount;
        }

        if (noIapCount != 0) errorCode |= PopulateErrorCodes.NoIaps;

        return errorCode;
    }

    // Setup
    //////////////////////////////////////////////////////////////////////
    // Transactions + Dismissal

    private void DismissDialogI(UIControl uiControl = null)
    {
        // Stopped by name, matching how InvokeDialog started it.
        StopCoroutine("PriceFetcher");

        EnableOwnerSceneRoot(true);
        currentUIScene = string.Empty;

        ShowDialogAndTopStripWithoutFader(false);
        ModalTopStripDialog.HideBackButton();
        ModalBottomStripDialog.LeaveUsingBackButton();
        uiDialogRoot.Modal = false;

        MenuController.MainUICamera().cullingMask = (int)Layers.Selectable_13;
        ModalTopStripDialog.SetLayer((int)Layers.UI_3_13);
        ModalDialog.SetLayer((int)Layers.UI_3_13);
        ModalToolTipDialog.SetLayer((int)Layers.UI_3_13);

        MenuController.EnableMapCamera(mapCameraWasEnabled);

        // Sends the error code and text from the last purchase result or populate failure,
        // together with the start time taken in InvokeDialog.
        MonoSingletonAuto<AnalyticsDataManager>.Instance.PlayerVisitsGoldStore(purchaseErrorCode, purchaseErrorText,
            MonoSingletonAuto<PurchaseManager>.Instance.PurchaseStoreName,
            MonoSingletonAuto<PurchaseManager>.Instance.PurchaseGoldQuantity,
            MonoSingletonAuto<PurchaseManager>.Instance.PurchasePriceTier,
            MonoSingletonAuto<PurchaseManager>.Instance.PurchaseTotalPricePaid,
            MonoSingletonAuto<PurchaseManager>.Instance.PurchaseCurrencyCode,
            purchaseStartTime);

        MonoSingletonAuto<AnalyticsDataManager>.Instance.PopGamePoint();

        // Only dismissals that pass a control run the action handler; the static DismissDialog and
        // OnClickClose pass none.
        if (uiControl != null && onClickAction != null)
        {
            onClickAction(uiControl);
        }

        // check if the shop event caused a vip level up
        // if so, then show the vip dialog on top of the store
        if (MonoSingletonAuto<MetaVIPManager>.Instance.HasVIPChanged())
        {
            // The VIP dialog is kept so isActiveORVIP can report it after the shop itself is
            // hidden.
            vipDialog = ModalVIPDialog.Invoke(true);
        }
    }

    public static void DismissDialog(string dlgName)
    {
        ModalShopDialog dlg = FindDialogObject(dlgName);
        if (dlg != null)
        {
            dlg.DismissDialogI();
        }
    }
    // added here because of multi-level dialog stack
    public bool isActiveORVIP(out int zDepth)
    {
        // Checks the shop, then the VIP dialog, then the bank dialog, and returns the z-index of
        // the first active one. zDepth stays 0 when none is active.
        zDepth = 0;

        if (gameObject.activeInHierarchy)
        {
            zDepth = GetDialogRootZIndex();
            return true;
        }
        if ((vipDialog != null) && vipDialog.gameObject.activeInHierarchy)
        {
            zDepth = vipDialog.GetDialogRootZIndex();
            return true;
        }
        if ((bankDialog != null) && bankDialog.gameObject.activeInHierarchy)
        {
            zDepth = bankDialog.GetDialogRootZIndex();
            return true;
        }

        return false;
    }

    private void OnClickClose(UIControl uiControl)
    {
        // Dismissal runs before the close callback, so the callback sees the shop already hidden.
        if (autoDismissOnClose)
        {
            DismissDialogI();
        }

        if (onClickClose != null)
        {
            onClickClose(uiControl);
        }
    }

    private void OnClickValue(UIControl uiControl)
    {
        // Control events stay off until the asynchronous purchase result arrives, and every result
        // turns them back on first.
        UIManager.ProcessControlEvents = false;
        int valueIndex = (uiControl as UIButton).UserData;
        PurchaseManager.IapItem iapItem = MonoSingletonAuto<PurchaseManager>.Instance.IapCacheItems[valueIndex];

        // Start a purchase
        MonoSingletonAuto<PurchaseManager>.Instance.RequestPurchase(iapItem,
            delegate (PurchaseManager.PurchaseErrorCodes errorCode, string errorText)      // asyncronous response
            {
                UIManager.ProcessControlEvents = true;

                // Keep it for later
                purchaseErrorCode = errorCode;
                purchaseErrorText = errorText;

                // Completed, and any code not listed below, dismisses the shop with the tapped
                // control so the action handler runs. The listed failures keep the shop open
                // behind an error dialog.
                switch (errorCode)
                {
                case PurchaseManager.PurchaseErrorCodes.Completed:
                    EventManager.BroadcastEvent("OnShopPurchase");  // tell anybody that we just bought gold
                    DismissDialogI(uiControl);
                    break;

                case PurchaseManager.PurchaseErrorCodes.Populate:
                case PurchaseManager.PurchaseErrorCodes.Cache:
                case PurchaseManager.PurchaseErrorCodes.Restricted:
                case PurchaseManager.PurchaseErrorCodes.Network:
                case PurchaseManager.PurchaseErrorCodes.PreFailed:
                    ShowErrorDialog(errorCode, errorText);
                    break;

                default:
                    DismissDialogI(uiControl);
                    break;
                }
            });
    }

    public static ModalShopDialog FindDialogObject(string dlgName)
    {
        ModalShopDialog[] dlgs = Resources.FindObjectsOfTypeAll(typeof(ModalShopDialog)) as ModalShopDialog[];
        foreach (ModalShopDialog dlg in dlgs)
        {
            if (dlg.gameObject.name == dlgName)
            {
                return dlg;
            }
        }
        return null;
    }

    // Disable DialogRoot of current Scene if exist
    // ** This is a hack to avoid the map camera showing up again **
    // It seems that there are 2 UIRoot object existing when loading Map scene and the Map scene is disable in background and 
    // MainUICamera is using Map scene UIRoot camera

    private void EnableOwnerSceneRoot(bool state)
    {
        // Looks the root up by currentUIScene and does nothing when no scene root or UIRoot is
        // found.
        GameObject scene = MenuController.GetSceneRootNode(currentUIScene);
        if (scene)
        {
            UIRoot sceneDialogRoot = scene.GetComponentInChildren<UIRoot>();
            if (sceneDialogRoot)
            {
                sceneDialogRoot.enabled = state;
            }
        }
    }

    private void ShowErrorDialog(PurchaseManager.PurchaseErrorCodes errorCode, string errorText)
    {
        ModalDialog dlg = ModalDialog.FindDialogObject("UIRoot:Dialog");
        // Nothing is shown when the shared dialog isn't found or its camera can't be set for the
        // current primary scene.
        if (dlg != null && dlg.SetDialogCamera(MenuController.CurrentPrimaryMenuScene()))
        {
            string titleTextKey = "SHOP_Error_Title";
            string buttonTextKey = "SHOP_Error_ButtonText";
            // Cache and any unlisted code keep this default prompt.
            string promptTextKey = "SHOP_Error_Prompt_Populate";
            Action<UIControl> errorAction = null;

            switch (errorCode)
            {
                // Only the Populate failure closes the shop when the error dialog is dismissed;
                // for the other codes the handlers are null and the shop stays open.
                case PurchaseManager.PurchaseErrorCodes.Populate:
                    { errorAction = CloseShop; }
                    break;

                case PurchaseManager.PurchaseErrorCodes.Cache:
                    break;

                case PurchaseManager.PurchaseErrorCodes.Restricted:
                    { promptTextKey = "SHOP_Error_Prompt_Restricted"; }
                    break;

                case PurchaseManager.PurchaseErrorCodes.Network:
                    { promptTextKey = "SHOP_Error_Prompt_Network"; }
                    break;

                case PurchaseManager.PurchaseErrorCodes.PreFailed:
                    { promptTextKey = "SHOP_Error_Prompt_PreFailed"; }
                    break;

                case PurchaseManager.PurchaseErrorCodes.Failed:
                    { promptTextKey = "SHOP_Error_Prompt_Failed"; }
                    break;

                case PurchaseManager.PurchaseErrorCodes.Invalid:
                    { promptTextKey = "SHOP_Error_Prompt_Invalid"; }
                    break;
                case PurchaseManager.PurchaseErrorCodes.InvalidCanRetry:
                    { promptTextKey = "SHOP_Error_Prompt_Invalid_CanRetry"; }
                    break;

            }

            dlg.SetActionHandler(errorAction, true);
            dlg.SetCloseHandler(errorAction, true);

            string promptText = TextManager.Msg(promptTextKey);

            // Error text naming a platform store fills the placeholder. Otherwise the bracketed
            // placeholder is dropped, which also happens with the flag names a Populate failure
            // passes.
            if (errorText.Contains("Apple") || errorText.Contains("Android"))
            {
                promptText = promptText.Replace("<VALUE>", errorText);
            }
            else
            {
                promptText = promptText.Replace("(<VALUE>)", string.Empty);
            }

            dlg.InvokeDialogForText(TextManager.Msg(titleTextKey), promptText, TextManager.Msg(buttonTextKey));
        }
    }

    private void CloseShop(UIControl uiControl)
    {
        DismissDialogI(uiControl);
    }

    private PurchaseManager.PurchaseErrorCodes purchaseErrorCode;
    private string purchaseErrorText;
    /// <summary>
    /// Server time at invoke, reported with the visit in DismissDialogI.
    /// </summary>
    private DateTime purchaseStartTime;
    private ModalVIPDialog vipDialog;
    /// <summary>
    /// The VIP and bank dialogs are kept so isActiveORVIP can report them after this dialog hides.
    /// </summary>
    private ModalBeatTheBankDialog bankDialog;

    private bool mapCameraWasEnabled;
    private string currentUIScene = string.Empty;
}

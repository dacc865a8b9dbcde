/*
 * Shows a promotional offer modal whose texts and images come from offer content that may be
 * downloaded at runtime. The caller sets the content and offer IDs with BindOffer, then calls
 * LoadAssets, which fills the text blocks right away. It also starts a coroutine that downloads
 * remote textures into per-image copies of their materials and reports back through a callback,
 * where true means a load failed. InvokeDialog then shows the dialog. While a text block holds an
 * <OFFERTIME> token, Update rewrites it every frame with the remaining offer time. The action
 * button either runs a gold purchase that grants and equips the pack's parts, or opens the shop.
 * Closing restores the original image materials.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ModalOfferDialog : ModalDialogBase
{
  private XUIButton buttonClose = new XUIButton();
  private XUIButton buttonAction = new XUIButton();

  /// <summary>
  /// Set by BindOffer; LoadAssets and the click handlers need it, so BindOffer must run first.
  /// </summary>
  private string contentFriendlyID;
  private string offerUID;

  private UITextBlock timedOfferTextBlock;
  /// <summary>
  /// Original material of every UIImage, captured on the first load only; ReleaseMaterials restores
  /// from it and destroys the copies that replaced them.
  /// </summary>
  private Dictionary<UIImage, Material> imageMaterialMap;

  public ModalOfferDialog() 
  { 
  }

  public void BindOffer(string _contentID, string _offerUID)
  {
    offerUID = _offerUID;
    contentFriendlyID = _contentID;
  }

  public void LoadAssets(Action<bool> del)
  {
    // The coroutine runs on the OfferContentManager singleton, not on this component.
    MonoSingletonAuto<OfferContentManager>.Instance.StartCoroutine(LoadAssets_Async(del));

    OfferContentManager.OfferContent offerContent = MonoSingletonAuto<OfferContentManager>.Instance.GetOfferContentByFriendlyID(contentFriendlyID);
    timedOfferTextBlock = null;

    string offerSKU = MonoSingletonAuto<OfferManager>.Instance.OfferSKU(offerUID);

    if (offerContent != null)
    {
      PurchaseItem purchaseItem = MonoSingletonAuto<MetaPurchaseManager>.Instance.GetPurchaseItem(offerSKU);
      UITextBlock[] textBlocks = GetComponentsInChildren<UITextBlock>(true);
      foreach (UITextBlock uiTextBlock in textBlocks)
      {
        // Each text block finds its text key from its own game object name.
        string textKey = offerContent.GetTextKey(uiTextBlock.name);
        string localisedString = TextManager.Msg(textKey);

        // SKU tokens are replaced only when a purchase item exists for the offer's SKU; otherwise
        // the tokens stay in the text.
        if (localisedString.Contains("<SKUGOLD>") || localisedString.Contains("<SKUCASH>"))
        {
          if (purchaseItem != null)
          {
            localisedString = localisedString.Replace("<SKUGOLD>", purchaseItem.GoldCost.ToString());
            localisedString = localisedString.Replace("<SKUCASH>", purchaseItem.CashCost.ToString());
          }
        }

        uiTextBlock.Text = localisedString;

        // Checked after replacement; if several blocks contain the token, the last one found is
        // the one Update keeps rewriting.
        if (localisedString.Contains("<OFFERTIME>"))
        {
          timedOfferTextBlock = uiTextBlock;
        }
      }
    }
  }

  private IEnumerator LoadAssets_Async(Action<bool> del)
  {
    // Get all the UIImages that have a remote content ref
    RemoteUIContentRef[] contentRefs = FindDialogRoot().GetComponentsInChildren<RemoteUIContentRef>(true);
    // Groups content refs by game object, so an image with several refs gets a single material
    // copy holding all its textures.
    Dictionary<GameObject, List<RemoteUIContentRef>> goContentRefMap = new Dictionary<GameObject, List<RemoteUIContentRef>>(16);

    // Get all the images with remote content refs
    foreach (RemoteUIContentRef contentRef in contentRefs)
    {
      if (!goContentRefMap.ContainsKey(contentRef.gameObject))
      {
        goContentRefMap[contentRef.gameObject] = new List<RemoteUIContentRef>(8);
      }

      goContentRefMap[contentRef.gameObject].Add(contentRef);
    }

    // Cache the materials since we need a new material for each of these images
    if (imageMaterialMap == null)
    {
      // Filled only once, so a reload after images already hold copies does not record those
      // copies as originals.
      imageMaterialMap = new Dictionary<UIImage, Material>();

      // Store the original UIImage materials, to restore them when the dialog is released.
      UIImage[] images = uiDialogRoot.GetComponentsInChildren<UIImage>(true);
      foreach (UIImage image in images)
      {
        imageMaterialMap[image] = image.ImageMaterial;
      }
    }

    // For each image with remote content refs
    bool responseComplete;
    bool responseError;
    foreach (KeyValuePair<GameObject, List<RemoteUIContentRef>> imageContentPair in goContentRefMap)
    {
      UIImage uiImage = null;

      if (imageContentPair.Key != null)
      {
        uiImage = imageContentPair.Key.GetComponent<UIImage>();
      }

      if (uiImage != null)
      {
        // Copy the material so that we don't modify the static versions
        Material newMaterial = new Material(imageMaterialMap[uiImage]);
        newMaterial.name += "_" + ZALVATIA.Rand.Random32();

        foreach (RemoteUIContentRef contentRef in imageContentPair.Value)
        {
          string contentID = MonoSingletonAuto<OfferContentManager>.Instance.CreateContentID(contentFriendlyID, contentRef.contentID);

          // Download the remote image
          responseComplete = false;
          responseError = false;
          MonoSingletonAuto<RemoteContentManager>.Instance.LoadRemoteTexture(contentID, (bool error) =>
          {
            responseComplete = true;
            responseError = error;
          });

          // Waits one frame at a time for the callback, so downloads run one after another.
          while (!responseComplete)
          {
            yield return null;
          }

          // The load failed, abort loading images so we don't show the dialog
          if (responseError)
          {
            // On the first failed download the caller gets true and loading stops; images already
            // handled keep their new materials.
            del(true);
            yield break;
          }

          if (responseError == false)
          {
            // We know it's loaded, so set the texture. This is safe because objects are destroyed on scene change only
            Texture2D texture = MonoSingletonAuto<RemoteContentManager>.Instance.GetRemoteTexture(contentID);
            if (texture != null)
            {
              newMaterial.SetTexture(contentRef.contentTarget, texture);
            }
          }
        }

        uiImage.ImageMaterial = newMaterial;
      }
    }

    // False tells the caller every remote texture loaded.
    del(false);
  }

  private void ReleaseMaterials()
  {
    // Get all the UIImages
    UIImage[] images = uiDialogRoot.GetComponentsInChildren<UIImage>();

    // Restore the original material of each image
    foreach (UIImage image in images)
    {
      Material tempMat = image.ImageMaterial;
      image.ImageMaterial = imageMaterialMap[image];
      // Only materials that differ from the stored originals, i.e. the copies made during loading,
      // are destroyed.
      if (tempMat != imageMaterialMap[image]) Destroy(tempMat);
    }
  }

  private void Update()
  {
    if (timedOfferTextBlock != null)
    {
      TimeSpan offerTime = MonoSingletonAuto<OfferManager>.Instance.GetRemainingOfferTime();

      // Shows the Hours, Minutes and Seconds parts two digits each, e.g. 1h 5m 9s gives
      // "01:05:09".
      string message = string.Format("{0:00}:{1:00}:{2:00}", offerTime.Hours, offerTime.Minutes, offerTime.Seconds);
      timedOfferTextBlock.Text = message;
    }
  }

  void OnDestroy()
  {
    imageMaterialMap = null;
  }

  public void InvokeDialog()
  {
    uiDialogRoot.Modal = true;
    UIManager.ProcessControlEvents = true;
    BindDialog();
    ShowDialog(true);
    uiDialogRoot.InvalidateRecursive((UIElement.InvalidateFlags.Init | UIElement.InvalidateFlags.Layout | UIElement.InvalidateFlags.Refresh), true);
    uiDialogRoot.ForceUpdate();

    MonoSingleton<MenuController>.Instance.PushBackButtonDelegate(OnAndroidBackButton);
  }

  private void BindDialog()
  {
    UIButton uiButtonAction = Helper.FindInChildren<UIButton>(gameObject, "Button:Action");
    UIButton uiButtonClose = Helper.FindInChildren<UIButton>(gameObject, "Button: Back");

    // Unity's object-to-bool check skips a button that is not in the hierarchy, leaving it
    // unbound.
    if (uiButtonClose)
    {
      buttonClose.Bind(uiButtonClose, OnClickClose, XUIButton.StateType.AnimateBorderColours);
      buttonClose.InstallEventHandlers();
    }

    if (uiButtonAction)
    {
      buttonAction.Bind(uiButtonAction, OnClickAction, XUIButton.StateType.AnimateBorderColours);
      buttonAction.InstallEventHandlers();
    }
  }

  private void OnAndroidBackButton()
  {
    OnClickClose(buttonClose.GetUIButton());
  }
  
  private void OnClickClose(UIControl uiControl)
  {
    MonoSingletonAuto<OfferManager>.Instance.OnOfferShown(offerUID);
    int timeRemaining = MonoSingletonAuto<OfferManager>.Instance.GetOfferActiveTimeMinutes(offerUID);
    // When the offer's active time reads zero, a confirmation comes first: only confirming closes
    // the dialog and releases materials; the other two choices just close the tutorial dialog.
    if (timeRemaining == 0)
    {
      TutorialDialog.OpenTutorialSelectionDialog(
        //title
        "TUTORIALDIALOG_SkipSpecialPurchase",
        //card
        delegate()
        {
          TutorialDialog.CloseTutorialDialog();
        },
        //confirm
        delegate()
        {
          TutorialDialog.CloseTutorialDialog();
          DismissDialogI();
          ReleaseMaterials();
        },
        //deny
        delegate()
        {
          TutorialDialog.CloseTutorialDialog();
        }
        );
    }
    else
    {
      DismissDialogI();
      ReleaseMaterials();
    }
  }

  private void OnClickAction(UIControl uiControl)
  {
    MonoSingletonAuto<OfferManager>.Instance.OnOfferShown(offerUID);

    string offerSKU = MonoSingletonAuto<OfferManager>.Instance.OfferSKU(offerUID);
    string analyticsOfferID = MonoSingletonAuto<OfferManager>.Instance.OfferAnalyticsID(offerUID);
    // A non-empty SKU runs the purchase flow, which closes the dialog only when its callback
    // passes true; with no SKU the dialog closes and the shop opens instead.
    if (offerSKU != string.Empty)
    {
      StartCoroutine(ProcessOfferSKU_Async(offerSKU, analyticsOfferID, (bool canExit) =>
        {
          if (canExit)
          {
            DismissDialogI();
          }
        }));
    }
    else
    {
      DismissDialogI();

      ModalShopDialog dlg = ModalShopDialog.FindDialogObject("UIRoot:ShopDialog");
      if (dlg != null)
      {
        if (dlg.SetDialogCamera(MenuController.CurrentPrimaryMenuScene()))
        {
          dlg.InvokeDialog(true);
        }
      }
    }
  }

  private void DismissDialogI()
  {
    MonoSingleton<MenuController>.Instance.PopBackButtonDelegate(OnAndroidBackButton);
    ShowDialog(false);
    uiDialogRoot.Modal = false;

    // Clears the OfferManager flag that an offer is on screen.
    MonoSingletonAuto<OfferManager>.Instance.presentingOffer = false;
  }

  private IEnumerator ProcessOfferIAP_Async(string offerSKU)
  {
    yield break;
  }

  /// <summary>
  /// Calls del with true when the dialog may close (done, rejected or no purchase item), and with
  /// false when the player backs out, which leaves the offer open.
  /// </summary>
  private IEnumerator ProcessOfferSKU_Async(string offerSKU, string analyticsOfferID, Action<bool> del)
  {
    PurchaseItem purchasePack = MonoSingletonAuto<MetaPurchaseManager>.Instance.GetPurchaseItem(offerSKU);
    if (purchasePack == null)
    {
      del(true);
      yield break; 
    }

    bool anyPurchaseComplete = false;
    bool goldPurchaseComplete = false;
    bool itemPurchaseComplete = false;
    bool goldPurchased = false;
    bool itemPurchased = false;

    // AttemptPurchaseWithGold reports through an item callback and a gold callback. If gold is
    // bought, the gold callback sets goldPurchaseComplete, which makes the item callback in that
    // same round ignored, and the loop starts a fresh attempt. The loop ends only when the item
    // callback runs with no gold purchase in that round.
    while(!itemPurchaseComplete)
    {
      anyPurchaseComplete = false;
      goldPurchaseComplete = false;

      // Invoke the dual currency modal that should bring up one of the purchase dialogs
      MenuMode_Helpers.AttemptPurchaseWithGold(purchasePack.GoldCost, (bool itemCancelled) =>
        {
          anyPurchaseComplete = true;
          itemPurchased = !itemCancelled;
          if (!goldPurchaseComplete)
          {
            itemPurchaseComplete = true;
          }
        }, 
        (bool goldCancelled) =>
        {
          anyPurchaseComplete = true;
          goldPurchaseComplete = true;
          goldPurchased = !goldCancelled;
        });

      while (!anyPurchaseComplete)
      {
        yield return null;
      }
    }

    // The item wasn't purchased (the user went back)
    if (!itemPurchased)
    {
      DoPurchaseItemAnalytics(AnalyticsDataManager.ItemPurchaseErrorCodes.Cancelled, analyticsOfferID, offerSKU);
      del(false);
      yield break; 
    }

    UIHelper.ShowServerWaitDialog();

    MonoSingletonAuto<AnalyticsDataManager>.Instance.PrepareForEvents();

    bool requestComplete = false;
    bool requestError = false;

    // Flags are polled each frame until the server answers.
    MonoSingletonAuto<ProfileManager>.Instance.RequestPurchaseItem(offerSKU, (bool error) =>
    {
      requestComplete = true;
      requestError = error;
    });

    while (!requestComplete)
    {
      yield return null;
    }

    UIHelper.DismissServerWaitDialog();

    // Rejected! OH NO!
    if (requestError)
    {
      // On rejection the dialog may close, the server error is handled, and the purchase is logged
      // as Rejected.
      del(true);
      ServerErrorHandler.ProcessServerError();
      DoPurchaseItemAnalytics(AnalyticsDataManager.ItemPurchaseErrorCodes.Rejected, analyticsOfferID, offerSKU);
      yield break;
    }

    // Weapon editor is largely just a model build-up aid.
    WeaponManager.CraftingEditor craftingWeaponEditor = MenuMode_WeaponNew.CraftingWeaponEditor();
    if(craftingWeaponEditor == null)
    {
      craftingWeaponEditor = new WeaponManager.CraftingEditor();
      craftingWeaponEditor.Init();
    }
    else
    {
      // Per-part invalidation is going to be a lot of work. The shops don't acquire items
      // one after the other, and the workbench is a per-part visual, so there's less fuss
      // just to invalidate it all.
      craftingWeaponEditor.DestroyWeaponObjects();
    }

    bool notifyWeapon = false;
    bool notifyCharacter = false;

    // Report everything about the analytics at once.
    DoPurchaseItemAnalytics(AnalyticsDataManager.ItemPurchaseErrorCodes.Ok, analyticsOfferID, offerSKU);

    // An item can match a weapon part definition, a character part definition, or both, and each
    // match is handled.
    foreach (string partFriendlyID in purchasePack.items)
    {
      WeaponCraftPartCardDefinition weaponDefinition = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitionFromFriendlyID<WeaponCraftPartCardDefinition>(partFriendlyID);
      CharacterPartCardDefinition characterPartDefinition = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitionFromFriendlyID<CharacterPartCardDefinition>(partFriendlyID);

      // Equip the part!
      if (weaponDefinition != null)
      {
        craftingWeaponEditor.EquipPart(weaponDefinition);
        notifyWeapon = true;
      }

      if (characterPartDefinition != null)
      {
        notifyCharacter = true;
        MetaCard[] characterCards = MonoSingletonAuto<ProfileManager>.Instance.CharacterCards();
        MetaCard partCard = MonoSingletonAuto<ProfileManager>.Instance.FindCard(characterPartDefinition.externalID);
        MetaCard useCharacterCard = null;

        // Picks the first character card whose body type matches the part.
        foreach (MetaCard card in characterCards)
        {
          CharacterCardDefinition cardDefinition = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitionFromExternalID<CharacterCardDefinition>(card.externalID);
          if (cardDefinition != null)
          {
            if (cardDefinition.bodyType == characterPartDefinition.bodyType)
            {
              useCharacterCard = card;
              break;
            }
          }
        }

        // The part is applied only if the part card and a matching character were found;
        // notifyCharacter is already set either way.
        if (partCard != null && useCharacterCard != null)
        {
          requestComplete = false;
          UIHelper.ShowServerWaitDialog();

          MonoSingletonAuto<ProfileManager>.Instance.RequestUseBodyPart(useCharacterCard.internalID, new MetaID[] { partCard.internalID }, (bool error) =>
          {
            requestComplete = true;
            requestError = error;
          });

          while (!requestComplete)
          {
            yield return null;
          }

          UIHelper.DismissServerWaitDialog();

          // Rejected! OH NO!
          if (requestError)
          {
            del(true);
            ServerErrorHandler.ProcessServerError();
            yield break;
          }
        }
      }

      // Refreshes the craft players from the profile after each item.
      MonoSingletonAuto<PlayerManager>.Instance.UpdateAllCraftPlayersFromProfile();
    }

    // The new-content icons are flagged only for the kinds of parts the pack contained.
    NotifyIcon_Weapons.SetHasNewContent(notifyWeapon);
    NotifyIcon_Character.SetHasNewContent(notifyCharacter);

    del(true);
  }
  
  private void DoPurchaseItemAnalytics(AnalyticsDataManager.ItemPurchaseErrorCodes errorCode, string analyticsID, string skuID)
  {
    // An error string is attached only for Rejected purchases.
    string errorString = errorCode == AnalyticsDataManager.ItemPurchaseErrorCodes.Rejected ? MonoSingletonAuto<ServerDataManager>.Instance.GetErrorString() : string.Empty;

    // Reports a quantity of 1 with the cash and gold costs that MenuMode_Helpers cached during the
    // purchase.
    MonoSingletonAuto<AnalyticsDataManager>.Instance.PlayerPurchasesItem(errorCode, errorString, analyticsID, skuID,
        1, MenuMode_Helpers.cachedPurchaseCost_CashSpent, MenuMode_Helpers.cachedPurchaseCost_GoldSpent, 0, false);
  }
}

/*
 * Shows a modal for a map chest that lists the cards the chest asks for and marks each with a tick
 * or a cross. The player can then send the cards (collect the chest), ask their cartel for missing
 * access cards, reject the chest, or close. InvokeDialog binds the UI once through DoBindings,
 * adds one TributeRequestItem row per requested unit and decides which button rows are visible. It
 * stores metaChest, requestPanels and requestableCards, which the click handlers and analytics
 * read later. Every exit goes through the private DismissDialog, which undoes what InvokeDialog
 * set up: the back-button delegate, button states, item rows and modality.
 */
using System.Collections.Generic;
using UnityEngine;

public sealed class ModalMapStateRequestDialog : ModalDialogBase
{
  private XUIButton buttonClose = new XUIButton();
  private XUIButton buttonReject = new XUIButton();
  private XUIButton buttonRequest = new XUIButton();
  private XUIButton buttonSend = new XUIButton();

  private UITextBlock uiTextBlockTitle;
  private UITextBlock uiTextBlockPrompt;
  private UIStackPanel uiStackPanel;
  private UIElement uiElementRootReject;
  private UIElement uiElementRootRequest;
  private UIElement uiElementRootSend;

  /// <summary>
  /// Rows created by InvokeDialog, one per requested unit; DismissDialog cleans each one up and
  /// clears the list so the next invocation starts empty.
  /// </summary>
  private List<TributeRequestItem> requestPanels = new List<TributeRequestItem>();
  /// <summary>
  /// Friendly IDs of missing access cards, added once per missing unit, so the same ID can appear
  /// several times; OnClickRequest posts the whole list to the cartel.
  /// </summary>
  private List<string> requestableCards = new List<string>();
  private MetaChest metaChest;
  /// <summary>
  /// Frame countdown set to 2 when the first-tribute tutorial is active; Update opens the tutorial
  /// once it reaches zero.
  /// </summary>
  private int tutorialTimer = 0;

  public ModalMapStateRequestDialog() 
  { 
  }

  private void Start()
  {
    base.Start();
  }

  private void DoBindings()
  {
    // The null check on the title means controls are looked up and event handlers installed only
    // on the first invocation, not again each time the dialog reopens.
    if (uiTextBlockTitle == null)
    {
      uiTextBlockTitle = Helper.FindInChildren<UITextBlock>(gameObject, "TextBlock:Title");
      uiTextBlockPrompt = Helper.FindInChildren<UITextBlock>(gameObject, "TextBlock:Prompt");
      uiStackPanel = Helper.FindInChildren<UIStackPanel>(gameObject, "StackPanel");
      uiElementRootReject = Helper.FindInChildren<UIElement>(gameObject, "Grid: Reject");
      uiElementRootRequest = Helper.FindInChildren<UIElement>(gameObject, "Grid: Request");
      uiElementRootSend = Helper.FindInChildren<UIElement>(gameObject, "Grid: Send");

      buttonClose.Bind(Helper.FindInChildren<UIButton>(gameObject, "Tribute: Close Button"), OnClickClose, XUIButton.StateType.AnimateBorderColours);
      buttonClose.InstallEventHandlers();

      buttonReject.Bind(Helper.FindInChildren<UIButton>(gameObject, "Button: Reject"), OnClickReject, XUIButton.StateType.AnimateBorderColours);
      buttonReject.InstallEventHandlers();

      buttonRequest.Bind(Helper.FindInChildren<UIButton>(gameObject, "Button: Request"), OnClickRequest, XUIButton.StateType.AnimateBorderColours);
      buttonRequest.InstallEventHandlers();

      buttonSend.Bind(Helper.FindInChildren<UIButton>(gameObject, "Button: Send"), OnClickSend, XUIButton.StateType.AnimateBorderColours);
      buttonSend.InstallEventHandlers();
    }
  }

  /// <summary>
  /// Must run before any click handler, because they all read the metaChest stored here.
  /// </summary>
  public void InvokeDialog(MetaChest metaChest)
  {
    gameObject.SetActive(true);

    FindDialogRoot();
    uiDialogRoot.Modal = true;

    if (uiTextBlockTitle == null)
    {
      DoBindings();
    }

    this.metaChest = metaChest;

    LayoutCloseButton();

    uiTextBlockTitle.Text = MapPlotData.GetLocalisedName(this.metaChest.ID);

    // A chest-specific prompt is used when the text manager has one; otherwise the generic prompt
    // is shown, e.g. ID 7 looks for "MAPTRIBUTE_Prompt_7" first.
    string promptKey = string.Format("MAPTRIBUTE_Prompt_{0}", this.metaChest.ID.ToString());
    if (TextManager.GetHasMessage(promptKey))
    {
      uiTextBlockPrompt.TextManagerMessage = promptKey;
    }
    else
    {
      uiTextBlockPrompt.TextManagerMessage = "MAPTRIBUTE_Prompt";
    }

    // Tallies duplicate requests, e.g. Requests {"a", "b", "a"} gives a:2, b:1, so stock can be
    // checked per card across all its copies.
    Dictionary<string, int> requestCounter = new Dictionary<string, int>();
    foreach (string request in metaChest.Requests)
    {
      int itemCount = 0;
      if (!requestCounter.TryGetValue(request, out itemCount))
      {
        itemCount = 0;
      }
      ++itemCount;
      requestCounter[request] = itemCount;
    }

    // Starts false when there are no requests, so an empty chest never shows the Send row.
    bool allItemsCanBeRequested = requestCounter.Count > 0;
    requestableCards.Clear();

    foreach (var requestPair in requestCounter)
    {
      string requestCardFriendlyID = requestPair.Key;
      int requestedCount = requestPair.Value;

      // Each commodity request consumes GetQuantity units, deducted from a running balance so
      // later copies see only what remains. E.g. holding 250, 100 per request, 3 requested: 250
      // gives a tick, 150 a tick, 50 a cross.
      if (MonoSingletonAuto<ProfileManager>.Instance.GetIsCommodity(requestCardFriendlyID))
      {
        int amountPlayerHas = MonoSingletonAuto<ProfileManager>.Instance.GetQuantityHeld(requestCardFriendlyID);
        int amountEachRequestUses = MonoSingletonAuto<ProfileManager>.Instance.GetQuantity(requestCardFriendlyID);

        for (int itemIdx = 0; itemIdx < requestedCount; ++itemIdx)
        {
          bool itemCanBeRequested = amountPlayerHas >= amountEachRequestUses;
          amountPlayerHas -= amountEachRequestUses;
          allItemsCanBeRequested = allItemsCanBeRequested && itemCanBeRequested;

          TributeRequestItem requestItem = new TributeRequestItem();

          GameObject newItemGO = requestItem.CreateAndBind();
          requestItem.Populate(requestPair.Key, requestPair.Value, itemCanBeRequested);
          requestPanels.Add(requestItem);

          uiStackPanel.AddChild(newItemGO.GetComponent<UIElement>());

          // A missing unit is added to requestableCards only if its card type is AccessCard.
          if (!itemCanBeRequested)
          {
            // We're missing this item. Can we request it from the cartel?
            int externalID = MonoSingletonAuto<CardDefinitionManager>.Instance.FriendlyIDToExternalID(requestCardFriendlyID);
            System.Type metaCardType = MonoSingletonAuto<CardDefinitionManager>.Instance.CardTypeFromExternalID(externalID);

            // This is the "Request" logic. Only "access" cards can be requested.
            if (metaCardType == typeof(AccessCard))
            {
              requestableCards.Add(requestCardFriendlyID);
            }
          }
        }
      }
      else
      {
        // Non-commodity cards use one held card per request, e.g. holding 1 with 2 requested gives
        // a tick then a cross.
        int amountPlayerHas = MonoSingletonAuto<ProfileManager>.Instance.GetQuantityHeld(requestCardFriendlyID);

        for (int itemIdx = 0; itemIdx < requestedCount; ++itemIdx)
        {
          bool itemCanBeRequested = amountPlayerHas > 0;
          --amountPlayerHas;
          allItemsCanBeRequested = allItemsCanBeRequested && itemCanBeRequested;

          TributeRequestItem requestItem = new TributeRequestItem();

          GameObject newItemGO = requestItem.CreateAndBind();
          requestItem.Populate(requestPair.Key, requestPair.Value, itemCanBeRequested);
          requestPanels.Add(requestItem);

          uiStackPanel.AddChild(newItemGO.GetComponent<UIElement>());

          if (!itemCanBeRequested)
          {
            // We're missing this item. Can we request it from the cartel?
            int externalID = MonoSingletonAuto<CardDefinitionManager>.Instance.FriendlyIDToExternalID(requestCardFriendlyID);
            System.Type metaCardType = MonoSingletonAuto<CardDefinitionManager>.Instance.CardTypeFromExternalID(externalID);

            // This is the "Request" logic. Only "access" cards can be requested.
            if (metaCardType == typeof(AccessCard))
            {
              requestableCards.Add(requestCardFriendlyID);
            }
          }
        }
      }
    }

    // Exactly one outcome applies: Send when everything is held; Request when something is missing
    // but at least one missing card is requestable; otherwise neither row, leaving only Close and
    // Reject.
    if (allItemsCanBeRequested)
    {
      uiElementRootRequest.Visibility = UIElement.VisibilityType.Collapsed;
      buttonRequest.EnableButton(false);
      uiElementRootSend.Visibility = UIElement.VisibilityType.Visible;
    }
    else
    {
      uiElementRootSend.Visibility = UIElement.VisibilityType.Collapsed;

      if (requestableCards.Count > 0)
      {
        uiElementRootRequest.Visibility = UIElement.VisibilityType.Visible;
        buttonRequest.SetManagedText("MAPTRIBUTE_Request_ButtonText");
        buttonRequest.EnableButton(true);
      }
      else
      {
        uiElementRootRequest.Visibility = UIElement.VisibilityType.Collapsed;
        buttonRequest.EnableButton(false);
      }
    }

    ShowDialog(true);
    uiDialogRoot.ForceUpdate();

    // Paired with PopBackButtonDelegate in DismissDialog; the back button then behaves like Close.
    MonoSingleton<MenuController>.Instance.PushBackButtonDelegate(OnAndroidBackButton);

    if (MonoSingletonAuto<TutorialEventManager>.Instance.IsActive("firstTribute"))
    {
      this.tutorialTimer = 2;
    }
  }

  private void Update()
  {
    // The decrement happens only while the timer is positive, so starting from 2 the tutorial
    // fires exactly once, on the second frame.
    if (this.tutorialTimer > 0 && --this.tutorialTimer <= 0)
    {
      TutorialDialog.DoTribute();
    }
  }

  private void LayoutCloseButton()
  {
    // Puts the close button in column 0 when left-hand mode is on, otherwise in column 2.
    buttonClose.GetUIButton().Column = !MonoSingletonAuto<MissionManager>.Instance.LeftHandOn ? 2 : 0;
  }

  /// <summary>
  /// Shared teardown for Close, Reject and Send, including their server error paths.
  /// </summary>
  private void DismissDialog()
  {
    MonoSingleton<MenuController>.Instance.PopBackButtonDelegate(OnAndroidBackButton);
    ShowDialog(false);

    buttonClose.RestoreToOriginal();
    buttonReject.RestoreToOriginal();
    buttonRequest.RestoreToOriginal();
    buttonSend.RestoreToOriginal();

    foreach (TributeRequestItem requestPanel in requestPanels)
    {
      requestPanel.CleanUp();
    }

    requestPanels.Clear();
    // Destroys the row objects added to the stack panel so a later invocation does not add to
    // stale rows.
    uiStackPanel.DestroyChildElements();

    uiDialogRoot.Modal = false;
  }

  public static ModalMapStateRequestDialog FindDialogObject(string dlgName)
  {
    // FindObjectsOfTypeAll also finds inactive objects, so a hidden dialog can be located; the
    // first one whose game object name matches is returned, or null if none does.
    ModalMapStateRequestDialog[] rdo = Resources.FindObjectsOfTypeAll(typeof(ModalMapStateRequestDialog)) as ModalMapStateRequestDialog[];

    foreach (ModalMapStateRequestDialog rd in rdo)
    {
      if (rd.gameObject.name == dlgName)
      {
        return rd;
      }
    }

    return null;
  }

  /// <summary>
  /// Does nothing when no dialog with that name exists.
  /// </summary>
  public static void DismissDialog(string dlgName)
  {
    ModalMapStateRequestDialog dlg = FindDialogObject(dlgName);
    if (dlg != null)
    {
      dlg.DismissDialog();
    }
  }

  private void OnAndroidBackButton()
  {
    OnClickClose(buttonClose.GetUIButton());
  }

  private void OnClickClose(UIControl uiControl)
  {
    AnalyticsLog_Inspect();

    DismissDialog();
  }

  /// <summary>
  /// One row in the stack panel: a tick or cross image plus a small card preview for one requested
  /// unit.
  /// </summary>
  public sealed class TributeRequestItem
  {
    GameObject goObject;
    UIImage uiImageState;
    XUICard card = new XUICard();
    string friendlyID = string.Empty;

    public TributeRequestItem()
    {
    }

    /// <summary>
    /// Instantiates the row prefab without a parent; InvokeDialog adds the returned object to the
    /// stack panel.
    /// </summary>
    public GameObject CreateAndBind()
    {
      goObject = Object.Instantiate(MonoSingleton<MenuController>.Instance.uiPrefabs.prefabTributeRequestItem) as GameObject;
      Bind(goObject);

      return goObject;
    }

    public void Bind(GameObject goParent)
    {
      goObject = goParent;

      uiImageState = Helper.FindInChildren<UIImage>(goObject, "Image: State");
      card.Bind(Helper.FindInChildren(goObject, "UI Small Reward Card"), true);
    }

    public void Populate(string friendlyID, int quantity, bool hasItem)
    {
      this.friendlyID = friendlyID;

      uiImageState.AtlasSprite = hasItem ? "Tick" : "Cross";

      card.Populate(this.friendlyID);
      card.EnabledPreviewOnClick();
    }

    public void CleanUp()
    {
      card.CleanUp();
    }
  }

  /// <summary>
  /// Only players whose cartel UID is valid can post a request; the button is disabled and
  /// relabelled so the same request is not posted twice. Otherwise an explanatory dialog is shown
  /// instead.
  /// </summary>
  private void OnClickRequest(UIControl uiControl)
  {
    if (MonoSingletonAuto<ProfileManager>.Instance.GetProfile().CartelUID.Valid())
    {
      AnalyticsLog_Request();

      buttonRequest.DisableButton();
      buttonRequest.SetManagedText("MAPTRIBUTE_RequestSent_ButtonText");

      MenuMode_Chat.PostCartelRequestMessage(requestableCards.ToArray(), string.Empty, metaChest.InternalID);
    }
    else
    {
      ModalDialog dlg = ModalDialog.FindDialogObject("UIRoot:Dialog");
      if (dlg != null)
      {
        if (dlg.SetDialogCamera(MenuController.CurrentPrimaryMenuScene()))
        {
          dlg.SetActionHandler(null, true);
          dlg.SetCloseHandler(null, true);

          dlg.InvokeDialogForText(TextManager.Msg("MAPTRIBUTE_NotInCartel_Title"), TextManager.Msg("MAPTRIBUTE_NotInCartel_Desc"), TextManager.Msg("MAPTRIBUTE_NotInCartel_ButtonText"));
        }
      }
    }
  }

  private void OnClickReject(UIControl uiControl)
  {
    UIHelper.ShowServerWaitDialog();

    // The wait dialog stays up until the server answers. The dialog closes on success or failure,
    // but only success logs analytics, clears the seen-tribute state and flags the map state icons
    // for refresh.
    MonoSingletonAuto<ProfileManager>.Instance.RequestChestDismiss(metaChest.ID, (bool errorOccurred) =>
    {
      if (errorOccurred == false)
      {
        AnalyticsLog_Reject();

        PlayerMapManager.RemoveTributeSeenKnowledge(metaChest.InternalID);

        MenuMode_MainMenu.MapUI.refreshStateIcons = true;

        UIHelper.DismissServerWaitDialog();

        DismissDialog();
      }
      else
      {
        UIHelper.DismissServerWaitDialog();

        DismissDialog();

        ServerErrorHandler.ProcessServerError();
      }
    });
  }

  /// <summary>
  /// Cards are snapshotted before the collect request is sent; after success each commodity
  /// request's amount is recorded as spent before the rewards are gathered.
  /// </summary>
  private void OnClickSend(UIControl uiControl)
  {
    RewardCardHelper rewards = new RewardCardHelper();

    MonoSingletonAuto<ProfileManager>.Instance.SnapshotCards();

    UIHelper.ShowServerWaitDialog();

    MonoSingletonAuto<ProfileManager>.Instance.RequestChestCollect(metaChest.ID, (bool errorOccurred) =>
    {
      if (errorOccurred == false)
      {
        AnalyticsLog_Sent();

        PlayerMapManager.RemoveTributeSeenKnowledge(metaChest.InternalID);

        foreach (string request in metaChest.Requests)
        {
          MetaCard card = MonoSingletonAuto<CardDefinitionManager>.Instance.InstanceCardFromFriendlyID(request);
          if (card.IsCommodityCard())
          {
            rewards.RecordCommoditySpend(card.externalID, card.CommodityCardAmount());
          }
        }

        List<MetaCard> cardRewards = rewards.GatherRewards();
        MenuMode_Helpers.RecordAnalyticsForCardReward(cardRewards, "map_tribute", string.Empty);

        UIHelper.DismissServerWaitDialog();
        MenuMode_MainMenu.MapUI.refreshStateIcons = true;
        // This dialog is closed before the reward dialog opens, so the two modals never show
        // together.
        DismissDialog();

        ModalCardRewardDialog dlg = ModalCardRewardDialog.FindDialogObject("UIRoot:CardRewardDialog");
        if (dlg != null)
        {
          if (dlg.SetDialogCamera(MenuController.CurrentPrimaryMenuScene()))
          {
            dlg.InvokeDialog_Generic(cardRewards, null);
          }
        }
      }
      else
      {
        UIHelper.DismissServerWaitDialog();
        DismissDialog();

        ServerErrorHandler.ProcessServerError();
      }
    });
  }

  private void AnalyticsLog_Inspect()
  {
    AnalyticsLog("inspect");
  }

  private void AnalyticsLog_Reject()
  {
    AnalyticsLog("reject");
  }

  private void AnalyticsLog_Request()
  {
    AnalyticsLog("request");
  }

  private void AnalyticsLog_Sent()
  {
    AnalyticsLog("sent");
  }

  /// <summary>
  /// Request IDs are sorted and joined with ", ", e.g. {"b", "a"} gives "a, b"; no requests gives
  /// an empty string. The amounts argument is passed as an empty string.
  /// </summary>
  private void AnalyticsLog(string action)
  {
    string amounts = string.Empty;
    List<string> requests = new List<string>(metaChest.Requests);
    requests.Sort((x, y) => x.CompareTo(y));
    string items = string.Empty;
    if(requests.Count > 0)
    {
      items = requests[0];
      for(int nextRequest = 1; nextRequest < requests.Count; ++nextRequest)
      {
        items = items + ", " + requests[nextRequest];
      }
    }

    MonoSingletonAuto<AnalyticsDataManager>.Instance.TributeAction(action, amounts, items);
  }
}

/*
 * Runs the PvP defence-upgrade menu: a three-column scrolling grid of the player's defender and
 * stage cards, and a footer that either prompts for a selection, offers to buy the selected card's
 * next level, or shows an upgrade in progress. Begin sets up the scene, PopulateCards rebuilds the
 * grid by reusing DefenceItem slots in index order, and PopulateFooterForCard picks the footer
 * section from selectedCard. A click on a grid item comes back through OnClickCard. The upgrade,
 * instant, cancel and finish buttons confirm through a modal dialog or a purchase helper, send a
 * ProfileManager request, log analytics and repopulate on success. Update counts down a running
 * upgrade and repopulates once its end time has passed, while each DefenceItem pulses its border
 * while it is the selected card.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public sealed class MenuMode_PVPUpgradeDefences : MenuMode
{
	/// <summary>
	/// Scene name used to find the root node, camera and UI root, and returned by
	/// DoEnumerateScenes.
	/// </summary>
	public static readonly string modeScene = "MenuScene_PVPUpgradeDefences";

	/// <summary>
	/// 86400. A definition's buildDays is multiplied by this and added to buildTime, so buildTime
	/// 3600 with buildDays 2 gives 176400 seconds.
	/// </summary>
	private static readonly int secondsInADay = (int)TimeSpan.FromDays(1d).TotalSeconds;

	/// <summary>
	/// Grid slots reused by index on every repopulation. Entries are only ever added; slots past
	/// the last card shown are hidden, not removed.
	/// </summary>
	private List<MenuMode_PVPUpgradeDefences.DefenceItem> defenceItems = new List<MenuMode_PVPUpgradeDefences.DefenceItem>();

	/// <summary>
	/// Read once per Begin by InitMenuScene. A card whose next-level definition has a higher
	/// unlockLevel than this is shown locked.
	/// </summary>
	private int safehouseLevel;

	/// <summary>
	/// Card the footer describes; null shows the select prompt. PopulateCards clears it and sets it
	/// again only if a card with the same internal ID is shown again.
	/// </summary>
	private MetaCard selectedCard;

	/// <summary>
	/// Cash cost parsed from the next level's buildCost by PopulateFooterForCard; reset to 0 each
	/// time a purchasable card is shown, and checked before the gold cost in OnClickUpgrade.
	/// </summary>
	private int costCashToUpgrade;

	/// <summary>
	/// Gold cost parsed the same way; only used when the cash cost is 0.
	/// </summary>
	private int costGoldToUpgrade;

	/// <summary>
	/// Cash converted to gold (or the gold cost) plus the build time converted to gold, as charged
	/// by OnClickInstantUpgrade.
	/// </summary>
	private int costGoldToInstantUpgrade;

	/// <summary>
	/// Set from the selected card's B value when it is nonzero; Update counts down to it and
	/// OnClickCancelUpgrading needs it to be in the future.
	/// </summary>
	private ServerTime upgradingEndTime;

	/// <summary>
	/// Read-only copy of the selected card in the upgrading footer. It is not in defenceItems, so
	/// Update never pulses its border.
	/// </summary>
	private MenuMode_PVPUpgradeDefences.DefenceItem defenceItemPreview;

	/// <summary>
	/// Set by OnClickFinishUpgrading from the time left, then charged by OnClickDoFinishUpgrading
	/// when the dialog is confirmed.
	/// </summary>
	private int goldRequiredToFinishUpgrading;

	private XUIButton buttonPurchaseUpgradeCash = new XUIButton();

	private XUIButton buttonPurchaseUpgradeGold = new XUIButton();

	private XUIButton buttonPurchaseInstantUpgrade = new XUIButton();

	private XUIButton buttonUpgradingCancel = new XUIButton();

	private XUIButton buttonUpgradingFinish = new XUIButton();

	private UIScrollViewer uiScrollViewer;

	private UIGrid uiGridItems;

	private UIElement uiElementFooterSectionSelect;

	private UIElement uiElementFooterSectionPurchase;

	private UIElement uiElementFooterSectionUpgrading;

	private UITextBlock uiTextBlockSelectPrompt;

	private UITextBlock uiTextBlockUpgradingTimeLeft;

	public override void Awake(MenuController menuController)
	{
		base.Awake(menuController);
		// The three footer sections are found first because the prompt text, purchase buttons,
		// time-left text and preview button are looked up beneath them, not under the scene root.
		GameObject sceneRootNode = MenuController.GetSceneRootNode(MenuMode_PVPUpgradeDefences.modeScene);
		this.uiElementFooterSectionSelect = Helper.FindInChildren<UIElement>(sceneRootNode, "Grid: Select");
		this.uiElementFooterSectionPurchase = Helper.FindInChildren<UIElement>(sceneRootNode, "Grid: Purchase");
		this.uiElementFooterSectionUpgrading = Helper.FindInChildren<UIElement>(sceneRootNode, "Grid: Upgrading");
		this.uiScrollViewer = Helper.FindInChildren<UIScrollViewer>(sceneRootNode, "ScrollViewer");
		this.uiGridItems = Helper.FindInChildren<UIGrid>(sceneRootNode, "Grid: Items");
		this.uiTextBlockSelectPrompt = Helper.FindInChildren<UITextBlock>(this.uiElementFooterSectionSelect, "TextBlock: Prompt");
		// Both purchase buttons share OnClickUpgrade, which chooses the currency from the parsed
		// costs rather than from which button was pressed. Handlers are only bound here;
		// AddButtonHandlers installs them in Begin.
		this.buttonPurchaseUpgradeCash.Bind(Helper.FindInChildren<UIButton>(this.uiElementFooterSectionPurchase, "Button: Upgrade Cash"), new Action<UIControl>(this.OnClickUpgrade), XUIButton.StateType.AnimateBorderColours);
		this.buttonPurchaseUpgradeGold.Bind(Helper.FindInChildren<UIButton>(this.uiElementFooterSectionPurchase, "Button: Upgrade Gold"), new Action<UIControl>(this.OnClickUpgrade), XUIButton.StateType.AnimateBorderColours);
		this.buttonPurchaseInstantUpgrade.Bind(Helper.FindInChildren<UIButton>(this.uiElementFooterSectionPurchase, "Button: Instant Upgrade"), new Action<UIControl>(this.OnClickInstantUpgrade), XUIButton.StateType.AnimateBorderColours);
		this.uiTextBlockUpgradingTimeLeft = Helper.FindInChildren<UITextBlock>(this.uiElementFooterSectionUpgrading, "TextBlock: Time Left");
		this.buttonUpgradingCancel.Bind(Helper.FindInChildren<UIButton>(this.uiElementFooterSectionUpgrading, "Button: Cancel"), new Action<UIControl>(this.OnClickCancelUpgrading), XUIButton.StateType.AnimateBorderColours);
		this.buttonUpgradingFinish.Bind(Helper.FindInChildren<UIButton>(this.uiElementFooterSectionUpgrading, "Button: Finish"), new Action<UIControl>(this.OnClickFinishUpgrading), XUIButton.StateType.AnimateBorderColours);
		// The preview is bound to the card button inside the upgrading footer.
		// PopulateFooterForCard shows it with isButton false, which removes its click handlers.
		this.defenceItemPreview = new MenuMode_PVPUpgradeDefences.DefenceItem();
		this.defenceItemPreview.Bind(this, Helper.FindInChildren<UIButton>(this.uiElementFooterSectionUpgrading, "Button: Card"));
	}

	public override void Begin(MenuController menuController, int prevMode)
	{
		base.Begin(menuController, prevMode);
		// InitMenuScene must run before the scroll code below, because it fills defenceItems and
		// picks selectedCard, which the scroll offset depends on.
		this.RegisterEventListeners();
		this.InitMenuScene(menuController);
		this.AddButtonHandlers();
		ModalTopStripDialog.ShowBackButton(null);
		ModalBottomStripDialog.EnterUsingBackButton(true);
		MenuController.EnableSkyboxCamera(true);
		// Forces layout so the FinalRect values read below reflect the freshly populated grid.
		MenuController.ForceUIRootUpdate(MenuMode_PVPUpgradeDefences.modeScene);
		// Vertical scroll offset; it stays 0 (top) when no card is selected or no item matches.
		float d = 0f;
		if (this.selectedCard != null)
		{
			// The loop does not break, so if several items held the same card the last one would
			// set the offset.
			foreach (MenuMode_PVPUpgradeDefences.DefenceItem current in this.defenceItems)
			{
				if (current.GetMetaCard() == this.selectedCard)
				{
					UIElement uIButton = current.GetButton().GetUIButton();
					if (uIButton != null)
					{
						// Scrolls just far enough to bring the item's bottom edge into view,
						// clamped to the scrollable range, then negated. Example: yMax 900, viewer
						// height 600, grid height 1200 gives 300, clamp to [0, 600] keeps 300,
						// offset -300.
						d = uIButton.FinalRect.yMax - this.uiScrollViewer.FinalRect.height;
						d = Mathf.Clamp(d, 0f, this.uiGridItems.FinalRect.height - this.uiScrollViewer.FinalRect.height);
						d = -d;
					}
				}
			}
		}
		// Focus, target and current scroll position all get the same offset so the viewer starts
		// at it; layout is forced again afterwards.
		this.uiScrollViewer.SetFocusPosition(new Vector3(0f, d, 0f));
		this.uiScrollViewer.SetTargetPosition(new Vector3(0f, d, 0f), false);
		this.uiScrollViewer.ScrollPosition = new Vector2(0f, d);
		MenuController.ForceUIRootUpdate(MenuMode_PVPUpgradeDefences.modeScene);
	}

	public override void Update(MenuController menuController)
	{
		base.Update(menuController);
		// The countdown only runs while the upgrading footer is active, that is, while the
		// selected card's end time was in the future when the footer was built.
		if (this.uiElementFooterSectionUpgrading.gameObject.activeInHierarchy)
		{
			TimeSpan timeSpan = this.upgradingEndTime.SpanToServer();
			// A negative span means the end time has passed: the grid is rebuilt so the card shows
			// its new level, and the selection is cleared, returning the footer to the select
			// prompt.
			if (timeSpan.TotalSeconds >= 0.0)
			{
				this.uiTextBlockUpgradingTimeLeft.Text = MenuMode_Helpers.FormatTime(timeSpan);
			}
			else
			{
				this.PopulateCards();
				this.selectedCard = null;
				this.PopulateFooterForCard();
			}
		}
		// Every item recomputes its border each frame against the current selection, so selection
		// changes need no explicit notification.
		using (List<MenuMode_PVPUpgradeDefences.DefenceItem>.Enumerator enumerator = this.defenceItems.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				MenuMode_PVPUpgradeDefences.DefenceItem current = enumerator.Current;
				current.Update(this.selectedCard);
			}
		}
	}

	public override void End(MenuController menuController, int nextMode)
	{
		// Scroll state is reset so the next Begin starts from the top before computing its own
		// offset.
		this.uiScrollViewer.SetFocusPosition(Vector3.zero);
		this.uiScrollViewer.SetTargetPosition(Vector3.zero, false);
		this.uiScrollViewer.ScrollPosition = Vector2.zero;
		ModalTopStripDialog.HideBackButton();
		ModalBottomStripDialog.LeaveUsingBackButton();
		// Removes the handlers installed by AddButtonHandlers in Begin, keeping install and
		// removal paired per Begin/End cycle.
		this.RemoveButtonHandlers();
		this.RemoveEventListeners();
	}

	public override void Shutdown(MenuController menuController)
	{
		// Destroys the grid item objects instantiated by AddCardToUI and AddLockedCardToUI before
		// the base shutdown runs.
		this.uiGridItems.DestroyChildElements();
		base.Shutdown(menuController);
	}

	/// <summary>
	/// Installs handlers on the five footer buttons bound in Awake; called from Begin.
	/// </summary>
	private void AddButtonHandlers()
	{
		this.buttonPurchaseUpgradeCash.InstallEventHandlers();
		this.buttonPurchaseUpgradeGold.InstallEventHandlers();
		this.buttonPurchaseInstantUpgrade.InstallEventHandlers();
		this.buttonUpgradingCancel.InstallEventHandlers();
		this.buttonUpgradingFinish.InstallEventHandlers();
	}

	/// <summary>
	/// Removes the handlers installed by AddButtonHandlers; called from End.
	/// </summary>
	private void RemoveButtonHandlers()
	{
		this.buttonPurchaseUpgradeCash.RemoveEventHandlers();
		this.buttonPurchaseUpgradeGold.RemoveEventHandlers();
		this.buttonPurchaseInstantUpgrade.RemoveEventHandlers();
		this.buttonUpgradingCancel.RemoveEventHandlers();
		this.buttonUpgradingFinish.RemoveEventHandlers();
	}

	/// <summary>
	/// Called by DefenceItem.OnClick. Only the footer is rebuilt here; the pulsing border follows
	/// on the next Update.
	/// </summary>
	public void OnClickCard(MetaCard metaCard)
	{
		this.selectedCard = metaCard;
		this.PopulateFooterForCard();
	}

	/// <summary>
	/// Gets the type prefix and level for analytics from the card's friendly ID, which is split on
	/// '_'. For "X_3" whose B value is a time in the past, the result is "X" and 4. A null card
	/// gives an empty type and level 0.
	/// </summary>
	private void FetchAnalyticsData(MetaCard card, out string buildingType, out int buildingLevel)
	{
		if (card != null)
		{
			string friendlyID = MonoSingletonAuto<CardDefinitionManager>.Instance.InternalIDToFriendlyID(card.internalID);
			string[] array = friendlyID.Split(new char[]
			{
				'_'
			});
			buildingType = array[0];
			// Convert.ToInt32 throws a FormatException if the part after '_' is not numeric.
			buildingLevel = ((array.Length <= 0) ? 1 : Convert.ToInt32(array[1]));
			MetaPvPDataStruct metaPvPDataStruct = card.Deserialize();
			if (metaPvPDataStruct != null && metaPvPDataStruct.B != 0L)
			{
				ServerTime serverTime = new ServerTime(metaPvPDataStruct.B.ToString());
				if (serverTime.IsInThePast())
				{
					buildingLevel++;
				}
			}
		}
		else
		{
			buildingType = string.Empty;
			buildingLevel = 0;
		}
	}

	/// <summary>
	/// Gets the build duration from the definition at the card's external ID plus one, and the
	/// elapsed time from the card's B value minus that duration. Both stay zero for a null card,
	/// and elapsed stays zero when the card has no B value.
	/// </summary>
	private void FetchAnalyticsData(MetaCard card, out TimeSpan buildDuration, out TimeSpan buildElapsed)
	{
		buildDuration = TimeSpan.Zero;
		buildElapsed = TimeSpan.Zero;
		if (card != null)
		{
			CardDefinition cardDefinition = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitionFromExternalID(card.externalID + 1);
			// Exact type comparison, so a subclass of either definition type leaves the duration
			// at zero.
			if (cardDefinition.GetType() == typeof(PVPDefenderCardDefinition))
			{
				PVPDefenderCardDefinition pVPDefenderCardDefinition = cardDefinition as PVPDefenderCardDefinition;
				buildDuration = TimeSpan.FromSeconds((double)(pVPDefenderCardDefinition.buildTime + pVPDefenderCardDefinition.buildDays * MenuMode_PVPUpgradeDefences.secondsInADay));
			}
			else if (cardDefinition.GetType() == typeof(PVPStageCardDefinition))
			{
				PVPStageCardDefinition pVPStageCardDefinition = cardDefinition as PVPStageCardDefinition;
				buildDuration = TimeSpan.FromSeconds((double)(pVPStageCardDefinition.buildTime + pVPStageCardDefinition.buildDays * MenuMode_PVPUpgradeDefences.secondsInADay));
			}
			MetaPvPDataStruct metaPvPDataStruct = card.Deserialize();
			if (metaPvPDataStruct != null && metaPvPDataStruct.B != 0L)
			{
				ServerTime serverTime = new ServerTime(metaPvPDataStruct.B.ToString());
				// Start time is the end time minus the duration. Example: a 2-hour build ending 30
				// minutes from now started 90 minutes ago, and SpanFromServer measures the span to
				// that start.
				ServerTime startTime = new ServerTime(serverTime.Time() - buildDuration);
				buildElapsed = startTime.SpanFromServer();
			}
		}
	}

	private void OnClickUpgrade(UIControl uiControl)
	{
		// Does nothing unless a card is selected and the footer parsed a cost in one currency.
		if (this.selectedCard != null && (this.costCashToUpgrade > 0 || this.costGoldToUpgrade > 0))
		{
			// Only one upgrade may be running, so every defender and stage card is searched, not
			// just the selected one.
			List<MetaCard> list = new List<MetaCard>();
			list.AddRange(MonoSingletonAuto<ProfileManager>.Instance.PVPDefenderCards());
			list.AddRange(MonoSingletonAuto<ProfileManager>.Instance.PVPStageCards());
			MetaCard inProgressCard = null;
			int num = 0;
			using (List<MetaCard>.Enumerator enumerator = list.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					MetaCard current = enumerator.Current;
					MetaPvPDataStruct metaPvPDataStruct = current.Deserialize();
					if (metaPvPDataStruct != null && metaPvPDataStruct.B != 0L)
					{
						ServerTime serverTime = new ServerTime(metaPvPDataStruct.B.ToString());
						if (serverTime.IsInTheFuture())
						{
							// Stops at the first card whose end time is in the future and still
							// costs gold to finish; num then holds that gold price, otherwise 0.
							num = MetaConstsManager.TimeToGold(serverTime.SpanToServer());
							if (num > 0)
							{
								inProgressCard = current;
								break;
							}
						}
					}
				}
			}
			// With an upgrade running, the player is first offered to finish it for num gold. If
			// no dialog object is found, or its camera cannot be set, the click does nothing.
			if (num > 0)
			{
				ModalDialog modalDialog = ModalDialog.FindDialogObject("UIRoot:Dialog");
				if (modalDialog != null && modalDialog.SetDialogCamera(MenuController.CurrentPrimaryMenuScene()))
				{
					MonoSingletonAuto<AnalyticsDataManager>.Instance.PrepareForEvents();
					// On confirm, finishes the running card and, only on success, starts the
					// purchase for the selected card, so the new upgrade begins after the old one
					// has finished.
					modalDialog.SetActionHandler(delegate (UIControl control)
					{
						UIHelper.ShowServerWaitDialog(-1f);
						string typeName;
						int num2;
						// Analytics values are read before the request so they describe the card
						// before it finished.
						this.FetchAnalyticsData(inProgressCard, out typeName, out num2);
						TimeSpan timeSpan;
						TimeSpan timeSpan2;
						this.FetchAnalyticsData(inProgressCard, out timeSpan2, out timeSpan);
						MonoSingletonAuto<ProfileManager>.Instance.RequestPvPFinishUpgrade(inProgressCard.internalID, delegate (bool errorOccurred)
						{
							if (!errorOccurred)
							{
								MonoSingletonAuto<AnalyticsDataManager>.Instance.SpendCash(MenuMode_Helpers.cachedPurchaseCost_CashSpent);
								MonoSingletonAuto<AnalyticsDataManager>.Instance.SpendGold(MenuMode_Helpers.cachedPurchaseCost_GoldSpent);
								MonoSingletonAuto<AnalyticsDataManager>.Instance.PlayerInitiatesBuildAction(AnalyticsDataManager.BuildActions.Skip, typeName, num2 + 1, timeSpan, timeSpan2, 0, this.goldRequiredToFinishUpgrading);
								// The grid is rebuilt before the purchase so the finished card
								// shows its new level; the cost fields it uses next are left
								// unchanged by PopulateCards.
								this.PopulateCards();
								UIHelper.DismissServerWaitDialog();
								MonoSingletonAuto<AnalyticsDataManager>.Instance.PrepareForEvents();
								if (this.costCashToUpgrade > 0)
								{
									MenuMode_Helpers.AttemptPurchaseWithCash(this.costCashToUpgrade, new ServerDataManager.ServerResponseDel(this.OnPurchaseUpgradeDelegate));
								}
								else if (this.costGoldToUpgrade > 0)
								{
									MenuMode_Helpers.AttemptPurchaseWithGold(this.costGoldToUpgrade, new ServerDataManager.ServerResponseDel(this.OnPurchaseUpgradeDelegate), null);
								}
							}
							else
							{
								UIHelper.DismissServerWaitDialog();
								ServerErrorHandler.ProcessServerError();
							}
						});
					}, true);
					modalDialog.SetCloseHandler(null, true);
					modalDialog.InvokeDialogForHardCurrency(TextManager.Msg("PVP_UpgradeDefences_Upgrade_FinshExistingPrompt_Title"), TextManager.Msg("PVP_UpgradeDefences_Upgrade_FinshExistingPrompt_Desc"), num);
					// Returns so the direct purchase in the else branch does not also run.
					return;
				}
			}
			else
			{
				// No upgrade is running, so the purchase starts straight away; the cash cost takes
				// priority over the gold cost.
				MonoSingletonAuto<AnalyticsDataManager>.Instance.PrepareForEvents();
				if (this.costCashToUpgrade > 0)
				{
					MenuMode_Helpers.AttemptPurchaseWithCash(this.costCashToUpgrade, new ServerDataManager.ServerResponseDel(this.OnPurchaseUpgradeDelegate));
					return;
				}
				if (this.costGoldToUpgrade > 0)
				{
					MenuMode_Helpers.AttemptPurchaseWithGold(this.costGoldToUpgrade, new ServerDataManager.ServerResponseDel(this.OnPurchaseUpgradeDelegate), null);
				}
			}
		}
	}

	/// <summary>
	/// Purchase callback for the timed upgrade. When not cancelled, it sends RequestPvPUpgrade with
	/// false (the instant path passes true), then rebuilds the grid and footer, which switches to
	/// the upgrading section if the card now has a future end time.
	/// </summary>
	private void OnPurchaseUpgradeDelegate(bool purchaseCancelled)
	{
		if (!purchaseCancelled)
		{
			UIHelper.ShowServerWaitDialog(-1f);
			string typeName;
			int num;
			// Analytics values are read before the request, so the level logged (num + 1) is the
			// level being started.
			this.FetchAnalyticsData(this.selectedCard, out typeName, out num);
			TimeSpan timeSpan;
			TimeSpan timeSpan2;
			this.FetchAnalyticsData(this.selectedCard, out timeSpan, out timeSpan2);
			MonoSingletonAuto<ProfileManager>.Instance.RequestPvPUpgrade(this.selectedCard.internalID, false, delegate (bool errorOccurred)
			{
				if (!errorOccurred)
				{
					MonoSingletonAuto<AnalyticsDataManager>.Instance.SpendCash(MenuMode_Helpers.cachedPurchaseCost_CashSpent);
					MonoSingletonAuto<AnalyticsDataManager>.Instance.SpendGold(MenuMode_Helpers.cachedPurchaseCost_GoldSpent);
					MonoSingletonAuto<AnalyticsDataManager>.Instance.PlayerInitiatesBuildAction(AnalyticsDataManager.BuildActions.Start, typeName, num + 1, timeSpan, timeSpan, MenuMode_Helpers.cachedPurchaseCost_CashSpent, MenuMode_Helpers.cachedPurchaseCost_GoldSpent);
					this.PopulateCards();
					this.PopulateFooterForCard();
					UIHelper.DismissServerWaitDialog();
				}
				else
				{
					UIHelper.DismissServerWaitDialog();
					ServerErrorHandler.ProcessServerError();
				}
			});
		}
	}

	/// <summary>
	/// Instant upgrade: charges costGoldToInstantUpgrade through the gold purchase helper, then
	/// sends the upgrade request with true.
	/// </summary>
	private void OnClickInstantUpgrade(UIControl uiControl)
	{
		if (this.selectedCard != null && this.costGoldToInstantUpgrade > 0)
		{
			string typeName;
			int level;
			MonoSingletonAuto<AnalyticsDataManager>.Instance.PrepareForEvents();
			// Type and level are captured before the purchase so the callback logs the level the
			// card had when the button was pressed, plus one.
			this.FetchAnalyticsData(this.selectedCard, out typeName, out level);
			MenuMode_Helpers.AttemptPurchaseWithGold(this.costGoldToInstantUpgrade, delegate (bool purchaseCancelled)
			{
				if (!purchaseCancelled)
				{
					UIHelper.ShowServerWaitDialog(-1f);
					MonoSingletonAuto<ProfileManager>.Instance.RequestPvPUpgrade(this.selectedCard.internalID, true, delegate (bool errorOccurred)
					{
						MonoSingletonAuto<AnalyticsDataManager>.Instance.SpendCash(MenuMode_Helpers.cachedPurchaseCost_CashSpent);
						MonoSingletonAuto<AnalyticsDataManager>.Instance.SpendGold(MenuMode_Helpers.cachedPurchaseCost_GoldSpent);
						MonoSingletonAuto<AnalyticsDataManager>.Instance.PlayerInitiatesBuildAction(AnalyticsDataManager.BuildActions.Insta, typeName, level + 1, TimeSpan.Zero, TimeSpan.Zero, MenuMode_Helpers.cachedPurchaseCost_CashSpent, MenuMode_Helpers.cachedPurchaseCost_GoldSpent);
						if (!errorOccurred)
						{
							this.PopulateCards();
							// Unlike the timed upgrade, the selection is cleared so the footer
							// returns to the select prompt.
							this.selectedCard = null;
							this.PopulateFooterForCard();
							UIHelper.DismissServerWaitDialog();
						}
						else
						{
							UIHelper.DismissServerWaitDialog();
							ServerErrorHandler.ProcessServerError();
						}
					});
				}
			}, null);
		}
	}

	/// <summary>
	/// Only asks for confirmation; the cancellation itself happens in OnClickDoCancelUpgrading once
	/// the dialog's action fires.
	/// </summary>
	private void OnClickCancelUpgrading(UIControl uiControl)
	{
		if (this.selectedCard != null && this.upgradingEndTime.IsInTheFuture())
		{
			ModalDialog modalDialog = ModalDialog.FindDialogObject("UIRoot:Dialog");
			if (modalDialog != null && modalDialog.SetDialogCamera(MenuController.CurrentPrimaryMenuScene()))
			{
				string text = TextManager.Msg("PVP_UpgradeDefences_Upgrade_CancelPrompt_Desc");
				// The refund fraction is shown as a whole percentage, so 0.5 replaces <VALUE> with
				// "50".
				text = text.Replace("<VALUE>", Mathf.RoundToInt(MetaConstsManager.metaConsts.pvpUpgradeCancelRefund * 100f).ToString());
				modalDialog.SetActionHandler(new Action<UIControl>(this.OnClickDoCancelUpgrading), true);
				modalDialog.SetCloseHandler(null, true);
				modalDialog.InvokeDialogForText(TextManager.Msg("PVP_UpgradeDefences_Upgrade_CancelPrompt_Title"), text, TextManager.Msg("PVP_UpgradeDefences_Upgrade_CancelPrompt_ButtonText"));
			}
		}
	}

	/// <summary>
	/// Cancels the selected card's running upgrade. Analytics values are read before the request,
	/// while the card still has its running end time.
	/// </summary>
	private void OnClickDoCancelUpgrading(UIControl uiControl)
	{
		UIHelper.ShowServerWaitDialog(-1f);
		MonoSingletonAuto<AnalyticsDataManager>.Instance.PrepareForEvents();
		string value;
		int num;
		this.FetchAnalyticsData(this.selectedCard, out value, out num);
		TimeSpan timeSpan;
		TimeSpan timeSpan2;
		this.FetchAnalyticsData(this.selectedCard, out timeSpan2, out timeSpan);
		MonoSingletonAuto<ProfileManager>.Instance.RequestPvPCancelUpgrade(this.selectedCard.internalID, delegate (bool errorOccurred)
		{
			if (!errorOccurred)
			{
				// Logs the unchanged level num, not num + 1, since the upgrade did not complete.
				MonoSingletonAuto<AnalyticsDataManager>.Instance.PlayerInitiatesBuildAction(AnalyticsDataManager.BuildActions.Abort, value, num, timeSpan2, timeSpan, 0, 0);
				this.PopulateCards();
				// The selection is kept, so the footer rebuild shows the purchase section for the
				// same card again.
				this.PopulateFooterForCard();
				UIHelper.DismissServerWaitDialog();
			}
			else
			{
				UIHelper.DismissServerWaitDialog();
				ServerErrorHandler.ProcessServerError();
			}
		});
	}

	/// <summary>
	/// Prices the remaining time in gold and stores it for OnClickDoFinishUpgrading. When the time
	/// left converts to 0 gold, no dialog is shown.
	/// </summary>
	private void OnClickFinishUpgrading(UIControl uiControl)
	{
		if (this.selectedCard != null)
		{
			MonoSingletonAuto<AnalyticsDataManager>.Instance.PrepareForEvents();
			TimeSpan timeLeft = this.upgradingEndTime.SpanToServer();
			this.goldRequiredToFinishUpgrading = MetaConstsManager.TimeToGold(timeLeft);
			if (this.goldRequiredToFinishUpgrading > 0)
			{
				ModalDialog modalDialog = ModalDialog.FindDialogObject("UIRoot:Dialog");
				if (modalDialog != null && modalDialog.SetDialogCamera(MenuController.CurrentPrimaryMenuScene()))
				{
					modalDialog.SetActionHandler(new Action<UIControl>(this.OnClickDoFinishUpgrading), true);
					modalDialog.SetCloseHandler(null, true);
					modalDialog.InvokeDialogForHardCurrency(TextManager.Msg("PVP_UpgradeDefences_Upgrade_FinishPrompt_Title"), TextManager.Msg("PVP_UpgradeDefences_Upgrade_FinishPrompt_Desc"), this.goldRequiredToFinishUpgrading);
				}
			}
		}
	}

	/// <summary>
	/// Charges the gold stored by OnClickDoFinishUpgrading's caller, then requests the finish; on
	/// success it rebuilds the grid and clears the selection.
	/// </summary>
	private void OnClickDoFinishUpgrading(UIControl uiControl)
	{
		string typeName;
		int num;
		// Both analytics reads happen before the purchase, while the card's end time is still in
		// the future.
		this.FetchAnalyticsData(this.selectedCard, out typeName, out num);
		TimeSpan timeSpan;
		TimeSpan timeSpan2;
		this.FetchAnalyticsData(this.selectedCard, out timeSpan2, out timeSpan);
		MenuMode_Helpers.AttemptPurchaseWithGold(this.goldRequiredToFinishUpgrading, delegate (bool purchaseCancelled)
		{
			if (!purchaseCancelled)
			{
				UIHelper.ShowServerWaitDialog(-1f);
				MonoSingletonAuto<ProfileManager>.Instance.RequestPvPFinishUpgrade(this.selectedCard.internalID, delegate (bool errorOccurred)
				{
					if (!errorOccurred)
					{
						MonoSingletonAuto<AnalyticsDataManager>.Instance.SpendCash(MenuMode_Helpers.cachedPurchaseCost_CashSpent);
						MonoSingletonAuto<AnalyticsDataManager>.Instance.SpendGold(MenuMode_Helpers.cachedPurchaseCost_GoldSpent);
						MonoSingletonAuto<AnalyticsDataManager>.Instance.PlayerInitiatesBuildAction(AnalyticsDataManager.BuildActions.Skip, typeName, num + 1, timeSpan, timeSpan2, 0, this.goldRequiredToFinishUpgrading);
						this.PopulateCards();
						this.selectedCard = null;
						this.PopulateFooterForCard();
						UIHelper.DismissServerWaitDialog();
					}
					else
					{
						UIHelper.DismissServerWaitDialog();
						ServerErrorHandler.ProcessServerError();
					}
				});
			}
		}, null);
	}

	/// <summary>
	/// Draws the controller's debug menu, passing the main menu mode.
	/// </summary>
	public void PerformOnGUI()
	{
		MenuController.OnGUI_TestDebugMenu(MenuController.MenuModes.mainMenu);
	}

	/// <summary>
	/// The single scene this mode needs, which is the one looked up in Awake.
	/// </summary>
	protected override string[] DoEnumerateScenes()
	{
		return new string[]
		{
			MenuMode_PVPUpgradeDefences.modeScene
		};
	}

	/// <summary>
	/// Enables only this scene's camera, records the safehouse level used for locking, and builds
	/// the grid with no selection.
	/// </summary>
	private void InitMenuScene(MenuController menuController)
	{
		MenuController.DisableAllCameras();
		Camera sceneCamera = MenuController.GetSceneCamera(MenuMode_PVPUpgradeDefences.modeScene);
		sceneCamera.GetComponent<Camera>().enabled = true;
		MenuController.SetUIRootCamera(MenuMode_PVPUpgradeDefences.modeScene);
		this.safehouseLevel = PlayerMapManager.GetPVPSafehouseLevel();
		this.selectedCard = null;
		this.PopulateCards();
		// Auto-selects a card whose B value is a time in the future, so a running upgrade opens
		// straight to the upgrading footer. If several qualify, the last one in grid order wins.
		using (List<MenuMode_PVPUpgradeDefences.DefenceItem>.Enumerator enumerator = this.defenceItems.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				MenuMode_PVPUpgradeDefences.DefenceItem current = enumerator.Current;
				MetaCard metaCard = current.GetMetaCard();
				if (metaCard != null)
				{
					MetaPvPDataStruct metaPvPDataStruct = metaCard.Deserialize();
					if (metaPvPDataStruct != null && metaPvPDataStruct.B != 0L)
					{
						ServerTime serverTime = new ServerTime(metaPvPDataStruct.B.ToString());
						if (serverTime.IsInTheFuture())
						{
							this.selectedCard = metaCard;
						}
					}
				}
			}
		}
		this.PopulateFooterForCard();
		if (MonoSingletonAuto<TutorialEventManager>.Instance.IsActive("pvpUpgradeDefenses"))
		{
			TutorialDialog.PVPUpgradeDefences();
		}
	}

	/// <summary>
	/// Rebuilds the grid: defenders first, then stages, both sharing one running index, then hides
	/// unused trailing slots and resizes the grid rows.
	/// </summary>
	private void PopulateCards()
	{
		// The selection is cleared and remembered by internal ID, because AddCardToUI sets
		// selectedCard again only when the same card is shown.
		MetaID selectedCardInternalID = "";
		if (this.selectedCard != null)
		{
			selectedCardInternalID = this.selectedCard.internalID;
			this.selectedCard = null;
		}
		int i = 0;
		this.PopulateCards_Defenders(selectedCardInternalID, ref i);
		this.PopulateCards_Stages(selectedCardInternalID, ref i);
		// Slots left over from an earlier, longer population are hidden so stale cards do not
		// remain visible or clickable.
		while (i < this.defenceItems.Count)
		{
			MenuMode_PVPUpgradeDefences.DefenceItem defenceItem = this.defenceItems[i];
			defenceItem.Hide();
			i++;
		}
		// Rows for three columns, rounded up: 7 items give 2 + 1 = 3 rows. The count includes
		// hidden slots.
		int num = this.defenceItems.Count / 3 + ((this.defenceItems.Count % 3 <= 0) ? 0 : 1);
		// Rows are only rebuilt when the count changes, so repeated populations of the same size
		// keep the existing row list.
		if (this.uiGridItems.RowDefinitions == null || this.uiGridItems.RowDefinitions.Count != num)
		{
			List<UIGridRow> list = new List<UIGridRow>();
			for (int j = 0; j < num; j++)
			{
				UIGridRow uIGridRow = new UIGridRow();
				uIGridRow.Height = new UIGridLength(1f, UIGridUnitType.Auto);
				list.Add(uIGridRow);
			}
			this.uiGridItems.RowDefinitions = list;
		}
	}

	/// <summary>
	/// Builds the defender list: every non-deprecated definition the player owns, plus the level-1
	/// definition of each type prefix the player owns none of. cardIndex is advanced only for slots
	/// actually filled.
	/// </summary>
	private void PopulateCards_Defenders(MetaID selectedCardInternalID, ref int cardIndex)
	{
		List<PVPDefenderCardDefinition> list = new List<PVPDefenderCardDefinition>();
		List<MetaCard> card_list = Enumerable.ToList<MetaCard>(MonoSingletonAuto<ProfileManager>.Instance.PVPDefenderCards());
		IEnumerable<PVPDefenderCardDefinition> enumerable = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitions(typeof(PVPDefenderCardDefinition)).Cast<PVPDefenderCardDefinition>();
		HashSet<string> hashSet = new HashSet<string>();
		foreach (PVPDefenderCardDefinition current in enumerable)
		{
			if (!current.deprecated)
			{
				PVPDefenderCardDefinition cardDef = current;
				// A definition counts as owned when some profile card has the same external ID;
				// its type prefix is recorded so the next pass skips that type.
				if (card_list.Exists((MetaCard x) => x.externalID == cardDef.externalID))
				{
					string[] array = cardDef.friendlyID.Split(new char[]
					{
						'_'
					});
					hashSet.Add(array[0]);
					list.Add(cardDef);
				}
			}
		}
		foreach (PVPDefenderCardDefinition current2 in enumerable)
		{
			if (!current2.deprecated)
			{
				string[] array2 = current2.friendlyID.Split(new char[]
				{
					'_'
				});
				int num = Convert.ToInt32(array2[1]);
				// Only level-1 definitions of unowned types are added, giving each such type one
				// entry.
				if (num == 1 && !hashSet.Contains(array2[0]))
				{
					list.Add(current2);
				}
			}
		}
		// Higher SortKey first, then lower external ID first when the keys tie.
		list.Sort(delegate (PVPDefenderCardDefinition x, PVPDefenderCardDefinition y)
		{
			int order = y.SortKey() - x.SortKey();
			if (order == 0)
			{
				order = x.externalID - y.externalID;
			}
			return order;
		});
		foreach (PVPDefenderCardDefinition current3 in list)
		{
			PVPDefenderCardDefinition cardDef = current3;
			MetaCard metaCard = card_list.Find((MetaCard x) => x.externalID == cardDef.externalID);
			if (metaCard != null)
			{
				// Starts from the card's own external ID, plus one when its B value is a time in
				// the past, then looks at the definition one further on.
				int n = metaCard.externalID;
				MetaPvPDataStruct metaPvPDataStruct = metaCard.Deserialize();
				if (metaPvPDataStruct != null && metaPvPDataStruct.B != 0L)
				{
					ServerTime serverTime = new ServerTime(metaPvPDataStruct.B.ToString());
					if (serverTime.IsInThePast())
					{
						n++;
					}
				}
				PVPDefenderCardDefinition pVPDefenderCardDefinition = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitionFromExternalID<PVPDefenderCardDefinition>(n + 1);
				// If that definition requires a higher safehouse level, the slot shows it locked
				// with its own friendly ID and unlock level instead of the owned card.
				if (pVPDefenderCardDefinition != null && pVPDefenderCardDefinition.unlockLevel > this.safehouseLevel)
				{
					if (this.AddLockedCardToUI(cardIndex, pVPDefenderCardDefinition.friendlyID, pVPDefenderCardDefinition.unlockLevel))
					{
						cardIndex++;
					}
				}
				else if (this.AddCardToUI(cardIndex, metaCard, selectedCardInternalID))
				{
					cardIndex++;
				}
			}
			else
			{
				// For an unowned type, the slot is filled only when the definition after the
				// level-1 one is locked; otherwise nothing is shown for that type.
				PVPDefenderCardDefinition pVPDefenderCardDefinition2 = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitionFromExternalID<PVPDefenderCardDefinition>(cardDef.externalID + 1);
				if (pVPDefenderCardDefinition2 != null && pVPDefenderCardDefinition2.unlockLevel > this.safehouseLevel && this.AddLockedCardToUI(cardIndex, pVPDefenderCardDefinition2.friendlyID, pVPDefenderCardDefinition2.unlockLevel))
				{
					cardIndex++;
				}
			}
		}
	}

	/// <summary>
	/// Same procedure as PopulateCards_Defenders for stage cards, continuing from the index the
	/// defenders left off at.
	/// </summary>
	private void PopulateCards_Stages(MetaID selectedCardInternalID, ref int cardIndex)
	{
		List<PVPStageCardDefinition> list = new List<PVPStageCardDefinition>();
		List<MetaCard> card_list = Enumerable.ToList<MetaCard>(MonoSingletonAuto<ProfileManager>.Instance.PVPStageCards());
		IEnumerable<PVPStageCardDefinition> enumerable = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitions(typeof(PVPStageCardDefinition)).Cast<PVPStageCardDefinition>();
		HashSet<string> hashSet = new HashSet<string>();
		foreach (PVPStageCardDefinition current in enumerable)
		{
			if (!current.deprecated)
			{
				PVPStageCardDefinition cardDef = current;
				if (card_list.Exists((MetaCard x) => x.externalID == cardDef.externalID))
				{
					string[] array = cardDef.friendlyID.Split(new char[]
					{
						'_'
					});
					hashSet.Add(array[0]);
					list.Add(cardDef);
				}
			}
		}
		foreach (PVPStageCardDefinition current2 in enumerable)
		{
			if (!current2.deprecated)
			{
				string[] array2 = current2.friendlyID.Split(new char[]
				{
					'_'
				});
				int num = Convert.ToInt32(array2[1]);
				if (num == 1 && !hashSet.Contains(array2[0]))
				{
					list.Add(current2);
				}
			}
		}
		// Stages are ordered by ascending unlockLevel, then by external ID, rather than by
		// SortKey.
		list.Sort(delegate (PVPStageCardDefinition x, PVPStageCardDefinition y)
		{
			int order = x.unlockLevel.CompareTo(y.unlockLevel);
			if (order == 0)
			{
				order = x.externalID - y.externalID;
			}
			return order;
		});
		foreach (PVPStageCardDefinition current3 in list)
		{
			PVPStageCardDefinition cardDef = current3;
			MetaCard metaCard = card_list.Find((MetaCard x) => x.externalID == cardDef.externalID);
			if (metaCard != null)
			{
				int n = metaCard.externalID;
				MetaPvPDataStruct metaPvPDataStruct = metaCard.Deserialize();
				if (metaPvPDataStruct != null && metaPvPDataStruct.B != 0L)
				{
					ServerTime serverTime = new ServerTime(metaPvPDataStruct.B.ToString());
					if (serverTime.IsInThePast())
					{
						n++;
					}
				}
				PVPStageCardDefinition pVPStageCardDefinition = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitionFromExternalID<PVPStageCardDefinition>(n + 1);
				if (pVPStageCardDefinition != null && pVPStageCardDefinition.unlockLevel > this.safehouseLevel)
				{
					if (this.AddLockedCardToUI(cardIndex, pVPStageCardDefinition.friendlyID, pVPStageCardDefinition.unlockLevel))
					{
						cardIndex++;
					}
				}
				else if (this.AddCardToUI(cardIndex, metaCard, selectedCardInternalID))
				{
					cardIndex++;
				}
			}
			else
			{
				PVPStageCardDefinition pVPStageCardDefinition2 = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitionFromExternalID<PVPStageCardDefinition>(cardDef.externalID + 1);
				if (pVPStageCardDefinition2 != null && pVPStageCardDefinition2.unlockLevel > this.safehouseLevel && this.AddLockedCardToUI(cardIndex, pVPStageCardDefinition2.friendlyID, pVPStageCardDefinition2.unlockLevel))
				{
					cardIndex++;
				}
			}
		}
	}

	/// <summary>
	/// Reuses the slot at index or creates one at the end of the list. Callers pass indexes in
	/// increasing order from 0, so index never exceeds the list count.
	/// </summary>
	private bool AddCardToUI(int index, MetaCard metaCard, MetaID selectedCardInternalID)
	{
		MenuMode_PVPUpgradeDefences.DefenceItem defenceItem = null;
		if (index >= this.defenceItems.Count)
		{
			GameObject gameObject = UnityEngine.Object.Instantiate(MonoSingleton<MenuController>.Instance.uiPrefabs.prefabPVPUpgradeDefencesItem) as GameObject;
			// Slots are laid out row by row: index 4 becomes "Button: Item 5" at row 1, column 1.
			gameObject.name = string.Format("Button: Item {0}", index + 1);
			UIButton component = gameObject.GetComponent<UIButton>();
			component.Row = index / 3;
			component.Column = index % 3;
			this.uiGridItems.AddChild(component);
			defenceItem = new MenuMode_PVPUpgradeDefences.DefenceItem();
			defenceItem.Bind(this, component);
			this.defenceItems.Add(defenceItem);
		}
		else
		{
			defenceItem = this.defenceItems[index];
		}
		// Show fails when the card does not deserialize; the slot is then left as it was and false
		// tells the caller not to advance the index.
		if (defenceItem.Show(metaCard, true))
		{
			// Restores the selection PopulateCards cleared, pointing it at the freshly fetched
			// card object.
			if (metaCard.internalID == selectedCardInternalID)
			{
				this.selectedCard = metaCard;
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// Same slot reuse or creation as AddCardToUI, but the slot shows a definition with no owned
	/// card behind it; ShowLocked always returns true.
	/// </summary>
	private bool AddLockedCardToUI(int index, string friendlyID, int unlockAtSafehouseLevel)
	{
		MenuMode_PVPUpgradeDefences.DefenceItem defenceItem = null;
		if (index >= this.defenceItems.Count)
		{
			GameObject gameObject = UnityEngine.Object.Instantiate(MonoSingleton<MenuController>.Instance.uiPrefabs.prefabPVPUpgradeDefencesItem) as GameObject;
			gameObject.name = string.Format("Button: Item {0}", index + 1);
			UIButton component = gameObject.GetComponent<UIButton>();
			component.Row = index / 3;
			component.Column = index % 3;
			this.uiGridItems.AddChild(component);
			defenceItem = new MenuMode_PVPUpgradeDefences.DefenceItem();
			defenceItem.Bind(this, component);
			this.defenceItems.Add(defenceItem);
		}
		else
		{
			defenceItem = this.defenceItems[index];
		}
		return defenceItem.ShowLocked(friendlyID, unlockAtSafehouseLevel);
	}

	/// <summary>
	/// Chooses one of three footer sections: the select prompt (no selection, or the card no longer
	/// deserializes), the upgrading countdown (future end time), or purchase buttons for the next
	/// level, falling back to a max-level prompt when no cost is found.
	/// </summary>
	private void PopulateFooterForCard()
	{
		if (this.selectedCard == null)
		{
			this.uiTextBlockSelectPrompt.TextManagerMessage = "PVP_UpgradeDefences_SelectPrompt";
			this.uiElementFooterSectionSelect.gameObject.SetActive(true);
			this.uiElementFooterSectionPurchase.gameObject.SetActive(false);
			this.uiElementFooterSectionUpgrading.gameObject.SetActive(false);
			return;
		}
		MetaPvPDataStruct metaPvPDataStruct = this.selectedCard.Deserialize();
		if (metaPvPDataStruct == null)
		{
			this.selectedCard = null;
			this.uiTextBlockSelectPrompt.TextManagerMessage = "PVP_UpgradeDefences_SelectPrompt";
			this.uiElementFooterSectionSelect.gameObject.SetActive(true);
			this.uiElementFooterSectionPurchase.gameObject.SetActive(false);
			this.uiElementFooterSectionUpgrading.gameObject.SetActive(false);
			return;
		}
		bool flag = false;
		if (metaPvPDataStruct.B != 0L)
		{
			this.upgradingEndTime = new ServerTime(metaPvPDataStruct.B.ToString());
			// A B value in the past does not count as upgrading; it bumps the level below instead.
			flag = this.upgradingEndTime.IsInTheFuture();
		}
		if (flag)
		{
			// Only the upgrading section is active on this path, which is what makes Update run
			// the countdown.
			this.defenceItemPreview.Show(this.selectedCard, false);
			this.uiTextBlockUpgradingTimeLeft.Text = MenuMode_Helpers.FormatTime(this.upgradingEndTime.SpanToServer());
			this.uiElementFooterSectionUpgrading.gameObject.SetActive(true);
			this.uiElementFooterSectionPurchase.gameObject.SetActive(false);
			this.uiElementFooterSectionSelect.gameObject.SetActive(false);
			return;
		}
		string friendlyID = MonoSingletonAuto<CardDefinitionManager>.Instance.InternalIDToFriendlyID(this.selectedCard.internalID);
		string[] array = friendlyID.Split(new char[]
		{
			'_'
		});
		string value = array[0];
		int num = Convert.ToInt32(array[1]);
		if (metaPvPDataStruct.B != 0L)
		{
			ServerTime serverTime = new ServerTime(metaPvPDataStruct.B.ToString());
			if (serverTime.IsInThePast())
			{
				num++;
			}
		}
		// The next level's definition is found by friendly ID: level 3 (or 2 with an elapsed end
		// time) looks up "X_4" for a card of type "X".
		int level = num + 1;
		string friendlyID2 = string.Format("{0}_{1}", value, level);
		string text = string.Empty;
		TimeSpan timeSpan = TimeSpan.FromSeconds(0.0);
		if (this.selectedCard.CardType() == typeof(PVPDefenderCard))
		{
			PVPDefenderCardDefinition pVPDefenderCardDefinition = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitionFromFriendlyID(friendlyID2) as PVPDefenderCardDefinition;
			// Only the first buildCost entry is used; a missing definition or an empty cost leaves
			// text empty, which leads to the max-level prompt.
			if (pVPDefenderCardDefinition != null && pVPDefenderCardDefinition.buildCost.Length > 0)
			{
				text = pVPDefenderCardDefinition.buildCost[0];
				timeSpan = TimeSpan.FromSeconds((double)(pVPDefenderCardDefinition.buildTime + pVPDefenderCardDefinition.buildDays * MenuMode_PVPUpgradeDefences.secondsInADay));
			}
		}
		else if (this.selectedCard.CardType() == typeof(PVPStageCard))
		{
			PVPStageCardDefinition pVPStageCardDefinition = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitionFromFriendlyID(friendlyID2) as PVPStageCardDefinition;
			if (pVPStageCardDefinition != null && pVPStageCardDefinition.buildCost.Length > 0)
			{
				text = pVPStageCardDefinition.buildCost[0];
				timeSpan = TimeSpan.FromSeconds((double)(pVPStageCardDefinition.buildTime + pVPStageCardDefinition.buildDays * MenuMode_PVPUpgradeDefences.secondsInADay));
			}
		}
		this.costCashToUpgrade = 0;
		this.costGoldToUpgrade = 0;
		// Cost strings are split on ':' and the second part parsed, so "commodityCash:500" gives a
		// cash cost of 500 and enables only the cash button.
		if (text.Length > 0 && text.Contains("commodityCash"))
		{
			string[] array2 = text.Split(new char[]
			{
				':'
			});
			this.costCashToUpgrade = Convert.ToInt32(array2[1]);
			this.buttonPurchaseUpgradeCash.SetText(this.costCashToUpgrade.ToString());
			this.buttonPurchaseUpgradeCash.SetActive(true);
			this.buttonPurchaseUpgradeGold.SetActive(false);
			// Instant price is the cash cost converted to gold plus the full build time converted
			// to gold.
			this.costGoldToInstantUpgrade = MetaConstsManager.CashToGold(this.costCashToUpgrade) + MetaConstsManager.TimeToGold(timeSpan);
			this.buttonPurchaseInstantUpgrade.SetText(this.costGoldToInstantUpgrade.ToString());
			this.uiElementFooterSectionPurchase.gameObject.SetActive(true);
			this.uiElementFooterSectionSelect.gameObject.SetActive(false);
			this.uiElementFooterSectionUpgrading.gameObject.SetActive(false);
			return;
		}
		if (text.Length > 0 && text.Contains("commodityGold"))
		{
			string[] array3 = text.Split(new char[]
			{
				':'
			});
			this.costGoldToUpgrade = Convert.ToInt32(array3[1]);
			this.buttonPurchaseUpgradeGold.SetText(this.costGoldToUpgrade.ToString());
			this.buttonPurchaseUpgradeGold.SetActive(true);
			this.buttonPurchaseUpgradeCash.SetActive(false);
			// For a gold cost, the instant price is that gold plus the build time converted to
			// gold.
			this.costGoldToInstantUpgrade = this.costGoldToUpgrade + MetaConstsManager.TimeToGold(timeSpan);
			this.buttonPurchaseInstantUpgrade.SetText(this.costGoldToInstantUpgrade.ToString());
			this.uiElementFooterSectionPurchase.gameObject.SetActive(true);
			this.uiElementFooterSectionSelect.gameObject.SetActive(false);
			this.uiElementFooterSectionUpgrading.gameObject.SetActive(false);
			return;
		}
		// No cash or gold cost was parsed, so the card is treated as being at its highest level
		// and no purchase is offered.
		this.uiTextBlockSelectPrompt.TextManagerMessage = "PVP_UpgradeDefences_SelectAtMaxLevelPrompt";
		this.uiElementFooterSectionSelect.gameObject.SetActive(true);
		this.uiElementFooterSectionPurchase.gameObject.SetActive(false);
		this.uiElementFooterSectionUpgrading.gameObject.SetActive(false);
	}

	/// <summary>
	/// Registers nothing; called from Begin and paired with RemoveEventListeners in End.
	/// </summary>
	private void RegisterEventListeners()
	{
	}

	private void RemoveEventListeners()
	{
	}

	/// <summary>
	/// One card tile: a header title, a tinted icon, and either five stars or an "x" level label,
	/// with a border that pulses while it is the selected card. metaCard is null for locked or
	/// hidden tiles, which stops both the border update and clicks.
	/// </summary>
	private sealed class DefenceItem
	{
		/// <summary>
		/// Length in seconds of one pulse: white to highlight and back.
		/// </summary>
		private static readonly float selectedBorderDuration = 1f;

		private static readonly Color colourDefaultBorder = new Color32(255, 255, 255, 255);

		private static readonly Color colourLockedBorder = new Color32(96, 96, 96, 255);

		private static readonly Color colourSelectedBorder1 = new Color32(255, 255, 255, 255);

		private static readonly Color colourSelectedBorder2 = new Color32(255, 181, 19, 255);

		private static readonly Color colourStarOwned = new Color32(255, 181, 19, 255);

		private static readonly Color colourStarHidden = new Color32(98, 108, 108, 255);

		private static readonly Color colourImageValid = new Color32(255, 255, 255, 255);

		private static readonly Color colourImageDisabled = new Color32(64, 64, 64, 255);

		private MenuMode_PVPUpgradeDefences parentObject;

		private MetaCard metaCard;

		/// <summary>
		/// Wraps the tile's root button; its click handlers are installed or removed per Show call,
		/// and locked tiles have them removed.
		/// </summary>
		private XUIButton buttonRoot = new XUIButton();

		/// <summary>
		/// Selection state from the previous Update; a change restarts the pulse from
		/// selectedBaseTime.
		/// </summary>
		private bool isSelected;

		private float selectedBaseTime;

		private UIElement uiElementExtendedLevel;

		private UIElement uiElementFooter;

		private UITextBlock uiTextBlockHeader;

		private UITextBlock uiTextBlockFooter;

		private UITextBlock uiTextBlockLevel;

		private UIImage uiImageDefenderIcon;

		private UIImage uiImageStar0;

		private UIImage uiImageStar1;

		private UIImage uiImageStar2;

		private UIImage uiImageStar3;

		private UIImage uiImageStar4;

		public MetaCard GetMetaCard()
		{
			return this.metaCard;
		}

		public XUIButton GetButton()
		{
			return this.buttonRoot;
		}

		/// <summary>
		/// Looks up the tile's child elements by name under the given button and routes its clicks
		/// to OnClick; the parent is kept so clicks can reach OnClickCard.
		/// </summary>
		public void Bind(MenuMode_PVPUpgradeDefences parentObject, UIButton uiButtonRoot)
		{
			this.parentObject = parentObject;
			this.uiElementExtendedLevel = Helper.FindInChildren<UIElement>(uiButtonRoot, "Grid: Extended Level");
			this.uiElementFooter = Helper.FindInChildren<UIElement>(uiButtonRoot, "Grid: Footer");
			this.uiTextBlockHeader = Helper.FindInChildren<UITextBlock>(uiButtonRoot, "TextBlock: Header");
			this.uiTextBlockFooter = Helper.FindInChildren<UITextBlock>(uiButtonRoot, "TextBlock: Footer");
			this.uiTextBlockLevel = Helper.FindInChildren<UITextBlock>(uiButtonRoot, "TextBlock: Level");
			this.uiImageDefenderIcon = Helper.FindInChildren<UIImage>(uiButtonRoot, "Image: DefenderIcon");
			this.uiImageStar0 = Helper.FindInChildren<UIImage>(uiButtonRoot, "Image: Star 0");
			this.uiImageStar1 = Helper.FindInChildren<UIImage>(uiButtonRoot, "Image: Star 1");
			this.uiImageStar2 = Helper.FindInChildren<UIImage>(uiButtonRoot, "Image: Star 2");
			this.uiImageStar3 = Helper.FindInChildren<UIImage>(uiButtonRoot, "Image: Star 3");
			this.uiImageStar4 = Helper.FindInChildren<UIImage>(uiButtonRoot, "Image: Star 4");
			this.buttonRoot.Bind(uiButtonRoot, new Action<UIControl>(this.OnClick), XUIButton.StateType.AnimateBorderColours);
		}

		/// <summary>
		/// Shows an owned card. Returns false, and clears metaCard, when the card does not
		/// deserialize. isButton false removes click handlers, which is how the footer preview is
		/// made non-interactive.
		/// </summary>
		public bool Show(MetaCard metaCard, bool isButton)
		{
			MetaPvPDataStruct metaPvPDataStruct = metaCard.Deserialize();
			if (metaPvPDataStruct == null)
			{
				this.metaCard = null;
				return false;
			}
			this.metaCard = metaCard;
			// Level comes from the external ID's friendly ID, plus one when the B value is a time
			// in the past, as in the grid and footer code.
			string friendlyID = MonoSingletonAuto<CardDefinitionManager>.Instance.ExternalIDToFriendlyID(metaCard.externalID);
			string[] array = friendlyID.Split(new char[]
			{
				'_'
			});
			string value = array[0];
			int num = Convert.ToInt32(array[1]);
			if (metaPvPDataStruct.B != 0L)
			{
				ServerTime serverTime = new ServerTime(metaPvPDataStruct.B.ToString());
				if (serverTime.IsInThePast())
				{
					num++;
				}
			}
			// The title always comes from the type's level-1 definition, so every level of a type
			// shares one header.
			this.uiTextBlockHeader.Text = MonoSingletonAuto<CardDefinitionManager>.Instance.CardTitleText(value + "_1");
			this.uiTextBlockFooter.Text = string.Empty;
			this.uiImageDefenderIcon.AtlasSprite = value;
			this.uiImageDefenderIcon.TintColour = MenuMode_PVPUpgradeDefences.DefenceItem.colourImageValid;
			// Levels up to 5 use stars: level 3 colours stars 0 to 2 as owned and 3 to 4 as
			// hidden. Level 6 and above hide the footer and show "x6" and so on instead.
			if (num <= 5)
			{
				this.uiElementExtendedLevel.Visibility = UIElement.VisibilityType.Collapsed;
				this.uiElementFooter.Visibility = UIElement.VisibilityType.Visible;
				this.uiImageStar0.TintColour = ((num < 1) ? MenuMode_PVPUpgradeDefences.DefenceItem.colourStarHidden : MenuMode_PVPUpgradeDefences.DefenceItem.colourStarOwned);
				this.uiImageStar1.TintColour = ((num < 2) ? MenuMode_PVPUpgradeDefences.DefenceItem.colourStarHidden : MenuMode_PVPUpgradeDefences.DefenceItem.colourStarOwned);
				this.uiImageStar2.TintColour = ((num < 3) ? MenuMode_PVPUpgradeDefences.DefenceItem.colourStarHidden : MenuMode_PVPUpgradeDefences.DefenceItem.colourStarOwned);
				this.uiImageStar3.TintColour = ((num < 4) ? MenuMode_PVPUpgradeDefences.DefenceItem.colourStarHidden : MenuMode_PVPUpgradeDefences.DefenceItem.colourStarOwned);
				this.uiImageStar4.TintColour = ((num < 5) ? MenuMode_PVPUpgradeDefences.DefenceItem.colourStarHidden : MenuMode_PVPUpgradeDefences.DefenceItem.colourStarOwned);
				this.uiImageStar0.Visibility = UIElement.VisibilityType.Visible;
				this.uiImageStar1.Visibility = UIElement.VisibilityType.Visible;
				this.uiImageStar2.Visibility = UIElement.VisibilityType.Visible;
				this.uiImageStar3.Visibility = UIElement.VisibilityType.Visible;
				this.uiImageStar4.Visibility = UIElement.VisibilityType.Visible;
			}
			else
			{
				this.uiElementExtendedLevel.Visibility = UIElement.VisibilityType.Visible;
				this.uiElementFooter.Visibility = UIElement.VisibilityType.Collapsed;
				this.uiTextBlockLevel.Text = string.Format("x{0}", num);
			}
			this.buttonRoot.SetVisibility(UIElement.VisibilityType.Visible);
			if (isButton)
			{
				this.buttonRoot.InstallEventHandlers();
			}
			else
			{
				this.buttonRoot.RemoveEventHandlers();
			}
			return true;
		}

		/// <summary>
		/// Shows a definition that is not yet available: dimmed icon, an unlock-level message in
		/// the footer, all stars hidden, and a fixed locked border. Because metaCard is null,
		/// Update never overwrites that border and clicks are ignored.
		/// </summary>
		public bool ShowLocked(string friendlyID, int unlockAtSafehouseLevel)
		{
			this.metaCard = null;
			string[] array = friendlyID.Split(new char[]
			{
				'_'
			});
			string value = array[0];
			int num = Convert.ToInt32(array[1]);
			this.uiTextBlockHeader.Text = MonoSingletonAuto<CardDefinitionManager>.Instance.CardTitleText(value + "_1");
			this.uiTextBlockFooter.Text = TextManager.Msg("PVP_DefenceCard_UnlockAtLevel").Replace("<LEVEL>", unlockAtSafehouseLevel.ToString());
			this.uiImageDefenderIcon.AtlasSprite = value;
			this.uiImageDefenderIcon.TintColour = MenuMode_PVPUpgradeDefences.DefenceItem.colourImageDisabled;
			this.uiElementFooter.Visibility = UIElement.VisibilityType.Visible;
			this.uiImageStar0.Visibility = UIElement.VisibilityType.Hidden;
			this.uiImageStar1.Visibility = UIElement.VisibilityType.Hidden;
			this.uiImageStar2.Visibility = UIElement.VisibilityType.Hidden;
			this.uiImageStar3.Visibility = UIElement.VisibilityType.Hidden;
			this.uiImageStar4.Visibility = UIElement.VisibilityType.Hidden;
			// Levels above 2 also show an "x" level label; levels 1 and 2 collapse it.
			if (num > 2)
			{
				this.uiElementExtendedLevel.Visibility = UIElement.VisibilityType.Visible;
				this.uiTextBlockLevel.Text = string.Format("x{0}", num);
			}
			else
			{
				this.uiElementExtendedLevel.Visibility = UIElement.VisibilityType.Collapsed;
			}
			this.buttonRoot.SetVisibility(UIElement.VisibilityType.Visible);
			this.buttonRoot.RemoveEventHandlers();
			this.buttonRoot.SetBorderColour(MenuMode_PVPUpgradeDefences.DefenceItem.colourLockedBorder);
			return true;
		}

		/// <summary>
		/// Clears metaCard so Update and OnClick ignore the tile while it is collapsed.
		/// </summary>
		public void Hide()
		{
			this.metaCard = null;
			this.buttonRoot.SetVisibility(UIElement.VisibilityType.Collapsed);
		}

		/// <summary>
		/// Only tiles holding a card are updated. Selection is compared by internal ID, so a newly
		/// fetched card object for the same ID still counts as selected.
		/// </summary>
		public void Update(MetaCard selectedCard)
		{
			if (this.metaCard != null)
			{
				bool flag = selectedCard != null && selectedCard.internalID == this.metaCard.internalID;
				if (this.isSelected != flag)
				{
					this.isSelected = flag;
					this.selectedBaseTime = Time.time;
				}
				if (this.isSelected)
				{
					// value is the fraction of the current one-second period; PingPong of twice
					// that goes 0 to 1 and back. At 0.25 s it is 0.5, at 0.5 s it is 1 (full
					// highlight), and at 0.75 s it is 0.5 again.
					float value = (Time.time - this.selectedBaseTime) % MenuMode_PVPUpgradeDefences.DefenceItem.selectedBorderDuration / MenuMode_PVPUpgradeDefences.DefenceItem.selectedBorderDuration;
					float t = Mathf.PingPong(value * 2f, 1f);
					Color colour = Color.Lerp(MenuMode_PVPUpgradeDefences.DefenceItem.colourSelectedBorder1, MenuMode_PVPUpgradeDefences.DefenceItem.colourSelectedBorder2, t);
					this.buttonRoot.SetBorderColour(colour);
				}
				else
				{
					this.buttonRoot.SetBorderColour(MenuMode_PVPUpgradeDefences.DefenceItem.colourDefaultBorder);
				}
			}
		}

		/// <summary>
		/// Forwards the click to the parent menu, which makes this card the selection and rebuilds
		/// the footer.
		/// </summary>
		private void OnClick(UIControl uiControl)
		{
			if (this.metaCard != null)
			{
				this.parentObject.OnClickCard(this.metaCard);
			}
		}
	}
}

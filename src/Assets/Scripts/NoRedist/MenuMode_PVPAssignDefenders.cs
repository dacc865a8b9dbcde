/*
 * Drives the menu screen where the player assigns defender cards to PVP stages. Begin asks
 * PVPManager to enumerate the local stages. When the reply arrives, four stage tabs are matched to
 * stage editors by friendly-ID prefix, and the first editor's defenders are drawn as a
 * three-column grid of reusable DefenderItem tiles. Tile clicks call back into the mode, which
 * edits the selected PVPStageEditor and redraws; consumable defenders first pass through a
 * purchase coroutine. Closing commits every stage editor to the profile in turn and then returns
 * to the previous mode. The shared field selectedStage indexes StageEditors() for every edit and
 * query.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Menu mode driven by MenuController: Awake binds the scene's controls, Begin and End run for each
/// visit, and Shutdown destroys the instantiated tiles.
/// </summary>
public sealed class MenuMode_PVPAssignDefenders : MenuMode
{
	// Constants.

	public static readonly string modeScene = "MenuScene_PVPAssignDefenders";

	// Nested types.

	private sealed class UIStageButton
	{
		/// <summary>
		/// Colours for a stage tab in each of its three looks; Setup picks one set from the
		/// isEnabled, isSelected and isFull flags.
		/// </summary>
		public static readonly Color colourDisabledCircle = new Color32(0x20, 0x20, 0x20, 0xff); // #202020
		public static readonly Color colourDisabledIcon = new Color32(0x80, 0x80, 0x80, 0xff); // #808080
		public static readonly Color colourDisabledText = new Color32(0x62, 0x6c, 0x6c, 0xff); // #626c6c
		public static readonly Color colourDisabledUnderline = new Color32(0x00, 0x00, 0x00, 0xff); // #000000
	
		public static readonly Color colourEnabledCircle = new Color32(0xe6, 0x4c, 0x3c, 0xff); // #e64c3c
		public static readonly Color colourEnabledCircleFull = new Color32(0x25, 0xad, 0x60, 0xff); // #25ad60
		public static readonly Color colourEnabledIcon = new Color32(0xff, 0xff, 0xff, 0xff); // #ffffff
		public static readonly Color colourEnabledText = new Color32(0x62, 0x6c, 0x6c, 0xff); // #626c6c
		public static readonly Color colourEnabledUnderline = new Color32(0x00, 0x00, 0x00, 0xff); // #000000
	
		public static readonly Color colourSelectedCircle = new Color32(0xff, 0xff, 0xff, 0xff); // #ffffff
		public static readonly Color colourSelectedIcon = new Color32(0xff, 0xff, 0xff, 0xff); // #ffffff
		public static readonly Color colourSelectedText = new Color32(0xff, 0xff, 0xff, 0xff); // #ffffff
		public static readonly Color colourSelectedUnderline = new Color32(0xff, 0xff, 0xff, 0xff); // #ffffff
	
		/// <summary>
		/// Setup tests isEnabled first, so a disabled tab ignores isSelected and isFull until it is
		/// enabled again.
		/// </summary>
		public bool isEnabled;
		public bool isSelected;
		public bool isFull;
		public XUIButton button = new XUIButton();
		public UITextBlock uiTextBlockText;
		public UIImage uiImageIcon;
		public UIImage uiImageCircle;
		public UIBorder uiBorderUnderline;
	
		/// <summary>
		/// Each setter stores one flag and then reapplies every colour, so the order of Enable,
		/// Select and State calls does not matter; the tab shows the combined latest state.
		/// </summary>
		public void Enable(bool enabled)
		{
			isEnabled = enabled;
			Setup();
		}
	
		public void Select(bool selected)
		{
			isSelected = selected;
			Setup();
		}
	
		public void State(bool full)
		{
			isFull = full;
			Setup();
		}
	
		/// <summary>
		/// Must run before any setter, because Setup dereferences the child controls found here.
		/// UserData starts at -1, meaning no stage, until PopulateStageButton stores a real index.
		/// </summary>
		public void Bind(UIButton uiButton, Action<UIControl> onClick)
		{
			button.Bind(uiButton, onClick, XUIButton.StateType.AnimateBorderColours);
	
			uiTextBlockText = Helper.FindInChildren<UITextBlock>(uiButton, "TextBlock:Text");
			uiImageIcon = Helper.FindInChildren<UIImage>(uiButton, "Image:Icon");
			uiImageCircle = Helper.FindInChildren<UIImage>(uiButton, "Image:Circle");
			uiBorderUnderline = Helper.FindInChildren<UIBorder>(uiButton, "Border:Underline");
			uiButton.UserData = -1;
	
			button.InstallEventHandlers();
		}
	
		/// <summary>
		/// Returns the index into PVPManager's StageEditors() list kept in the button's UserData,
		/// or -1 when no editor matched this tab.
		/// </summary>
		public int GetStageIndex()
		{
			return button.GetUIButton().UserData;
		}
	
		public void SetStageIndex(int stageIndex)
		{
			button.GetUIButton().UserData = stageIndex;
		}
	
		public void SetText(string text)
		{
			uiTextBlockText.Text = text;
		}
	
		/// <summary>
		/// A selected enabled tab uses the selected set throughout. An unselected enabled tab swaps
		/// only its circle to the full variant when isFull is set.
		/// </summary>
		private void Setup()
		{
			if (isEnabled)
			{
				button.EnableButton(true);
				if (isSelected)
				{
					uiImageCircle.TintColour = colourSelectedCircle;
					uiImageIcon.TintColour = colourSelectedIcon;
					uiTextBlockText.FontColour = colourSelectedText;
					uiBorderUnderline.Colour = colourSelectedUnderline;
				}
				else
				{
					// isFull is set by PopulateForStage when the stage's used slot count equals
					// its slot count.
					uiImageCircle.TintColour = isFull ? colourEnabledCircleFull : colourEnabledCircle;
					uiImageIcon.TintColour = colourEnabledIcon;
					uiTextBlockText.FontColour = colourEnabledText;
					uiBorderUnderline.Colour = colourEnabledUnderline;
				}
			}
			else
			{
				button.EnableButton(false);
				uiImageCircle.TintColour = colourDisabledCircle;
				uiImageIcon.TintColour = colourDisabledIcon;
				uiTextBlockText.FontColour = colourDisabledText;
				uiBorderUnderline.Colour = colourDisabledUnderline;
			}
		}
	}

	/// <summary>
	/// One grid tile for a defender card definition. It keeps the externalID and flags from the
	/// last Show, so the click handlers act on them without reading back the UI.
	/// </summary>
	private sealed class DefenderItem
	{
		// Constants.

		private static readonly Color colourStarOwned = new Color32(0xff, 0xb5, 0x13, 0xff); // #ffb513
		private static readonly Color colourStarHidden = new Color32(0x62, 0x6c, 0x6c, 0xff); // #626c6c
		
		private static readonly Color colourImageCanAdd = new Color32(0xff, 0xff, 0xff, 0xff); // #ffffff
		private static readonly Color colourImageAddDisabled = new Color32(0x80, 0x80, 0x80, 0xff); // #808080
		private static readonly Color colourImageLocked = new Color32(0x40, 0x40, 0x40, 0xff); // #404040
	
		private static readonly Color colourDisabledRemove = new Color32(0x40, 0x40, 0x40, 0xff); // #404040
	
		private static readonly Color colourBorderDefault = new Color32(0xff, 0xff, 0xff, 0xff); // #ffffff
		private static readonly Color colourBorderLocked = new Color32(0x60, 0x60, 0x60, 0xff); // #606060
	
		// Members.

		private MenuMode_PVPAssignDefenders parentObject;
		private int index;
		/// <summary>
		/// -1 until the first Show call assigns a real ID.
		/// </summary>
		private int externalID = -1;
		/// <summary>
		/// This field and the three below are rewritten on every Show; DoAdd and OnClickRemove read
		/// them.
		/// </summary>
		private bool lockedDefender = false;
		private bool consumableDefender = false;
		private bool canRemove = true;
		private bool canAdd = true;
	
		// Native controls.

		private XUIButton buttonRoot = new XUIButton();
		private XUIButton buttonRemove = new XUIButton();
		private UIBorder uiBorderEdge;
		private UIGrid uiGridCountRoot;
		private UITextBlock uiTextBlockCount;
		private UITextBlock uiTextBlockFooter;
		private UITextBlock uiTextBlockLevel;
		private UIImage uiImageIcon;
		private UIImage uiImageStar0;
		private UIImage uiImageStar1;
		private UIImage uiImageStar2;
		private UIImage uiImageStar3;
		private UIImage uiImageStar4;

		/// <summary>
		/// Show collapses all three purchase buttons and reveals at most one of them, and only for
		/// an unlocked consumable with no copies on the stage.
		/// </summary>
		private XUIButton buttonBuyCash = new XUIButton();
		private XUIButton buttonBuyGold = new XUIButton();
		private XUIButton buttonBuyFree = new XUIButton();
		
		/// <summary>
		/// Resolves children by name under the tile root, then wires its buttons. The free-purchase
		/// button shares OnClickGold; all purchase handlers end in DoAdd anyway.
		/// </summary>
		public void Bind(MenuMode_PVPAssignDefenders parentObject, int index, UIButton uiButtonRoot)
		{
			this.parentObject = parentObject;
			this.index = index;
	
			uiBorderEdge = Helper.FindInChildren<UIBorder>(uiButtonRoot, "Border: Edge");
			uiGridCountRoot = Helper.FindInChildren<UIGrid>(uiButtonRoot, "Grid: Count");
			uiTextBlockCount = Helper.FindInChildren<UITextBlock>(uiButtonRoot, "TextBlock: Count");
			uiTextBlockFooter = Helper.FindInChildren<UITextBlock>(uiButtonRoot, "TextBlock: Footer");
			uiTextBlockLevel = Helper.FindInChildren<UITextBlock>(uiButtonRoot, "TextBlock: Level");
			uiImageIcon = Helper.FindInChildren<UIImage>(uiButtonRoot, "Image: DefenderIcon");
			uiImageStar0 = Helper.FindInChildren<UIImage>(uiButtonRoot, "Image: Star 0");
			uiImageStar1 = Helper.FindInChildren<UIImage>(uiButtonRoot, "Image: Star 1");
			uiImageStar2 = Helper.FindInChildren<UIImage>(uiButtonRoot, "Image: Star 2");
			uiImageStar3 = Helper.FindInChildren<UIImage>(uiButtonRoot, "Image: Star 3");
			uiImageStar4 = Helper.FindInChildren<UIImage>(uiButtonRoot, "Image: Star 4");
	
			buttonRoot.Bind(uiButtonRoot, OnClickAdd, XUIButton.StateType.AnimateBorderColours);
			buttonRoot.InstallEventHandlers();
	
			UIButton uiButtonRemove = Helper.FindInChildren<UIButton>(uiButtonRoot, "Button: Remove");
			buttonRemove.Bind(uiButtonRemove, OnClickRemove, XUIButton.StateType.AnimateBorderColours);
			buttonRemove.SetDisabledBorderColour(colourDisabledRemove);
			buttonRemove.InstallEventHandlers();

			buttonBuyCash.Bind(Helper.FindInChildren<UIButton>(uiButtonRoot, "Button: Purchase Cash"), OnClickCash, XUIButton.StateType.AnimateBorderColours);
			buttonBuyCash.InstallEventHandlers();

			buttonBuyGold.Bind(Helper.FindInChildren<UIButton>(uiButtonRoot, "Button: Purchase Gold"), OnClickGold, XUIButton.StateType.AnimateBorderColours);
			buttonBuyGold.InstallEventHandlers();

			buttonBuyFree.Bind(Helper.FindInChildren<UIButton>(uiButtonRoot, "Button: Purchase Free"), OnClickGold,
				XUIButton.StateType.AnimateBorderColours);
			buttonBuyFree.InstallEventHandlers();
		}
	
		/// <summary>
		/// friendlyID must contain an underscore followed by a number. The first part becomes the
		/// icon sprite and the second the star rating, so "abc_3" shows sprite "abc" with 3 stars.
		/// With no underscore, splits[1] throws; with a non-numeric suffix, Convert.ToInt32 throws.
		/// </summary>
		public void Show(string friendlyID, int _externalID, int count, bool canAdd, bool locked, int unlockAtSafehouseLevel)
		{
			string[] splits = friendlyID.Split('_');
			string cardID = splits[0];
			int starRating = Convert.ToInt32(splits[1]);

			// If the player owns this card and its metadata holds a non-zero B timestamp that is
			// already in the past, the displayed rating is raised by one.
			var card = MonoSingletonAuto<ProfileManager>.Instance.FindCard(_externalID);
			if (card != null) {
				var metaData = PVPStageCardExtensions.Deserialize(card);
				if (metaData != null && metaData.B != 0)
				{
					ServerTime boostUntil = new ServerTime(metaData.B.ToString());
					if (boostUntil.IsInThePast())
					{
						starRating++;
					}
				}
			}

			// Reset to visible on each call because an earlier Show may have hidden it for a
			// defender that cannot be removed; the check at the end hides it again if needed.
			buttonRemove.SetVisibility(UIElement.VisibilityType.Visible);
			
			// The count badge appears and removal is enabled only when at least one copy is on the
			// stage and the tile is unlocked; for example, count 2 shows "2x".
			if (count > 0 && !locked)
			{
				uiTextBlockCount.Text = string.Format("{0}x", count);
				uiGridCountRoot.Visibility = UIElement.VisibilityType.Visible;
				buttonRemove.EnableButton();
			}
			else
			{
				uiGridCountRoot.Visibility = UIElement.VisibilityType.Hidden;
				buttonRemove.DisableButton();
			}
	
			// A locked tile always gets the locked tint; only unlocked tiles reflect the canAdd
			// argument.
			uiImageIcon.AtlasSprite = cardID;
			if (!locked)
			{
				uiImageIcon.TintColour = canAdd ? colourImageCanAdd : colourImageAddDisabled;
			}
			else
			{
				uiImageIcon.TintColour = colourImageLocked;
			}
	
			if (!locked)
			{
				// Ratings up to 5 fill the five star images in order, so rating 3 colours stars 0
				// to 2 as owned and stars 3 and 4 as hidden. A higher rating, such as 6 after a
				// boost, shows one star with the text "x6".
				if (starRating <= 5)
				{
					uiImageStar0.TintColour = starRating >= 1 ? colourStarOwned : colourStarHidden;
					uiImageStar1.TintColour = starRating >= 2 ? colourStarOwned : colourStarHidden;
					uiImageStar2.TintColour = starRating >= 3 ? colourStarOwned : colourStarHidden;
					uiImageStar3.TintColour = starRating >= 4 ? colourStarOwned : colourStarHidden;
					uiImageStar4.TintColour = starRating >= 5 ? colourStarOwned : colourStarHidden;
	
					uiImageStar0.Visibility = UIElement.VisibilityType.Visible;
					uiImageStar1.Visibility = UIElement.VisibilityType.Visible;
					uiImageStar2.Visibility = UIElement.VisibilityType.Visible;
					uiImageStar3.Visibility = UIElement.VisibilityType.Visible;
					uiImageStar4.Visibility = UIElement.VisibilityType.Visible;
					uiTextBlockLevel.Visibility = UIElement.VisibilityType.Hidden;
				}
				else
				{
					uiImageStar0.TintColour = colourStarOwned;
					
					uiImageStar0.Visibility = UIElement.VisibilityType.Visible;
					uiImageStar1.Visibility = UIElement.VisibilityType.Hidden;
					uiImageStar2.Visibility = UIElement.VisibilityType.Hidden;
					uiImageStar3.Visibility = UIElement.VisibilityType.Hidden;
					uiImageStar4.Visibility = UIElement.VisibilityType.Hidden;
	
					uiTextBlockLevel.Text = string.Format("x{0}", starRating);
					uiTextBlockLevel.Visibility = UIElement.VisibilityType.Visible;
				}
				uiTextBlockFooter.Visibility = UIElement.VisibilityType.Hidden;
				uiBorderEdge.Colour = colourBorderDefault;
			}
			else
			{
				uiImageStar0.Visibility = UIElement.VisibilityType.Hidden;
				uiImageStar1.Visibility = UIElement.VisibilityType.Hidden;
				uiImageStar2.Visibility = UIElement.VisibilityType.Hidden;
				uiImageStar3.Visibility = UIElement.VisibilityType.Hidden;
				uiImageStar4.Visibility = UIElement.VisibilityType.Hidden;
				uiTextBlockLevel.Visibility = UIElement.VisibilityType.Hidden;
				// Locked tiles hide the rating and show the unlock text, with <LEVEL> replaced by
				// the required safehouse level.
				uiTextBlockFooter.Text = TextManager.Msg("PVP_DefenceCard_UnlockAtLevel").Replace("<LEVEL>", unlockAtSafehouseLevel.ToString());
				uiTextBlockFooter.Visibility = UIElement.VisibilityType.Visible;
				uiBorderEdge.Colour = colourBorderLocked;
			}
	
			buttonRoot.SetVisibility(UIElement.VisibilityType.Visible);
	
			// The definition is used without a null check, so externalID must map to a
			// PVPDefenderCardDefinition.
			externalID = _externalID;
			lockedDefender = locked;
			var definition = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitionFromExternalID<PVPDefenderCardDefinition>(externalID);
			consumableDefender = definition.isConsumable;
			canRemove = definition.canRemove;
			// The canAdd field comes from the definition and gates DoAdd; the canAdd parameter
			// only tints the icon.
			this.canAdd = definition.canAdd;
	
			buttonBuyCash.SetVisibility(UIElement.VisibilityType.Collapsed);
			buttonBuyGold.SetVisibility(UIElement.VisibilityType.Collapsed);
			buttonBuyFree.SetVisibility(UIElement.VisibilityType.Collapsed);
	
			// Consumable defenders can show purchase buttons.
			if (consumableDefender && !locked)
			{
				// With no copies placed, a free slot shows the free button. Otherwise the gold
				// price is shown if there is one, else the cash price; with neither, no purchase
				// button appears.
				bool isFreeSlot = parentObject.IsFreeSlot(externalID);
	
				if (count == 0)
				{
					if (isFreeSlot)
					{
						buttonBuyFree.SetVisibility(UIElement.VisibilityType.Visible);
					}
					else
					{
						// The sentinel is passed as the default to BuyCost, and a cost equal to it
						// is treated as having no price in that commodity.
						int notFound = 99999;
						int goldCost = definition.BuyCost("commodityGold", notFound);
						int cashCost = definition.BuyCost("commodityCash", notFound);
						
						if (goldCost != notFound)
						{
							buttonBuyGold.SetText(goldCost.ToString());
							buttonBuyGold.SetVisibility(UIElement.VisibilityType.Visible);
						}
						else if (cashCost != notFound)
						{
							buttonBuyCash.SetText(cashCost.ToString());
							buttonBuyCash.SetVisibility(UIElement.VisibilityType.Visible);
						}
					}
				}
	
			}

			if (!canRemove)
			{
				buttonRemove.SetVisibility(UIElement.VisibilityType.Hidden);
			}
		}
	
		/// <summary>
		/// Unused tiles are collapsed rather than destroyed, so a later PopulateCurrentStage can
		/// reuse them.
		/// </summary>
		public void Hide()
		{
			buttonRoot.SetVisibility(UIElement.VisibilityType.Collapsed);
		}
	
		// Button events.
	
		private void OnClickAdd(UIControl uiControl)
		{
			// All three add handlers call DoAdd; the currency is chosen later in
			// AddConsumableDefender, not by which button was clicked.
			DoAdd();
		}
		
		private void OnClickCash(UIControl uiControl)
		{
			DoAdd();
		}
		
		private void OnClickGold(UIControl uiControl)
		{
			DoAdd();
		}
		
		private void OnClickRemove(UIControl uiControl)
		{
			// Locked tiles ignore removal; otherwise the parent edits the stage and redraws on
			// success.
			if (lockedDefender) { return; }
	
			parentObject.OnDefenderRemove(externalID);
		}
	
		/// <summary>
		/// Non-consumables go straight to the parent's add. A consumable also needs room on the
		/// stage and no copy already placed; its purchase coroutine runs on MenuController because
		/// DefenderItem is a plain class and cannot start coroutines itself.
		/// </summary>
		private void DoAdd()
		{
			if (lockedDefender || !canAdd) { return; }
	
			if (consumableDefender)
			{
				if (parentObject.CanAddDefender(externalID))
				{
					// This path places at most one copy of a consumable per stage.
					if (parentObject.CountCurrentStageDefenders(externalID) == 0)
					{	
						MonoSingleton<MenuController>.Instance.StartCoroutine(AddConsumableDefender(externalID));
					}
				}
			}
			else
			{
				parentObject.OnDefenderAdd(externalID);
			}
		}

		// Misc methods.

		private IEnumerator AddConsumableDefender(int externalID)
		{
			// Asynchronous callbacks set these two flags; the coroutine polls responseComplete
			// once per frame.
			bool responseComplete = false;
			bool responseError = false;

			int notFound = 99999;
			int goldCost = 0;
			int cashCost = 0;

			MonoSingletonAuto<AnalyticsDataManager>.Instance.PrepareForEvents();
	
			// If this slot is free, we don't need to go through the purchase process.
			if (!(parentObject.IsFreeSlot(externalID)))
			{
				// Try to purchase with gold first.
				var def = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitionFromExternalID<PVPDefenderCardDefinition>(this.externalID);
				// Reads the definition through the field; DoAdd passes the same value as the
				// parameter.
				goldCost = def.BuyCost("commodityGold", notFound);
				cashCost = def.BuyCost("commodityCash", notFound);

				// With no price in either commodity, the coroutine stops before any wait dialog is
				// shown.
				if (goldCost == notFound && cashCost == notFound)
				{
					yield break;
				}
	
				UIHelper.ShowServerWaitDialog(0f);
				
				// Gold is tried first, and cash only when there is no gold price.
				if (goldCost != notFound)
				{
					MenuMode_Helpers.AttemptPurchaseWithGold(goldCost, error => { responseComplete = true; responseError = error; }, null);
				}
				else if (cashCost != notFound)
				{
					MenuMode_Helpers.AttemptPurchaseWithCash(cashCost, error => { responseComplete = true; responseError = error; });
				}

				UIHelper.ShowServerWaitDialog(0f);
	
				// Yields one frame at a time until the purchase callback fires.
				while (!responseComplete)
				{
					yield return null;
				}
	
				// A failed purchase dismisses the dialog and stops without adding the defender.
				if (responseError)
				{
					UIHelper.DismissServerWaitDialog();
					yield break;
				}
			}
			else
			{
				// A free slot can proceed without needing further delay.
				UIHelper.ShowServerWaitDialog(0f);
			}
	
			// Find the consumable defender in the player's inventory.
			MetaCard defenderCard = Array.Find(MonoSingletonAuto<ProfileManager>.Instance.PVPDefenderCards(), x => x.externalID == externalID);
			// The stage request is sent only when the player's inventory holds a card with this
			// externalID.
			if (defenderCard != null)
			{
				// Put the inventory card in the stage.
				responseComplete = false;
				// responseComplete is reset because the purchase step may already have set it. The
				// request names the current stage's MetaID and the inventory card's internalID.
				MonoSingletonAuto<ProfileManager>.Instance.RequestPvPPurchaseDefender(parentObject.CurrentStageMetaID(), defenderCard.internalID, error => { responseComplete = true; responseError = error; });
				while (!responseComplete)
				{
					yield return null;
				}
				
				// Analytics event.
				AnalyticsDataManager.ItemPurchaseErrorCodes analyticsErrorCode = responseError ? AnalyticsDataManager.ItemPurchaseErrorCodes.Rejected : AnalyticsDataManager.ItemPurchaseErrorCodes.Ok;
				string analyticsErrorText = analyticsErrorCode == AnalyticsDataManager.ItemPurchaseErrorCodes.Rejected ? MonoSingletonAuto<ServerDataManager>.Instance.GetErrorString() : string.Empty;
				MonoSingletonAuto<AnalyticsDataManager>.Instance.PlayerPurchasesItem(analyticsErrorCode, analyticsErrorText, "pvp_consumable", MonoSingletonAuto<CardDefinitionManager>.Instance.ExternalIDToFriendlyID(defenderCard.externalID), 1, cashCost != notFound ? cashCost : 0, goldCost != notFound ? goldCost : 0, 0, false);
	
				// Check for purchase failure.
				if (responseError)
				{
					// A failed placement dismisses the dialog before handing over to the shared
					// server error handler.
					UIHelper.DismissServerWaitDialog();
					ServerErrorHandler.ProcessServerError();
					yield break;
				}
	
				// Updates the local stage editor and redraws only after the server accepted the
				// placement.
				parentObject.OnDefenderAdd(this.externalID);
	
				UIHelper.DismissServerWaitDialog();
			}
		}
	}

	// Members.

	private int selectedStage;

	private UIScrollViewer uiScrollViewer;
	private UIGrid uiGridItems;
	private UITextBlock uiTextBlockTitleCount;
	/// <summary>
	/// Four stage tabs; stageButtonList holds them for the loop in PopulateForStage.
	/// </summary>
	private UIStageButton stageButton_ExtA = new UIStageButton();
	private UIStageButton stageButton_ExtB = new UIStageButton();
	private UIStageButton stageButton_ExtC = new UIStageButton();
	private UIStageButton stageButton_IntA = new UIStageButton();
	
	/// <summary>
	/// Grows to the largest defender count shown and is reused across stages.
	/// </summary>
	private List<UIStageButton> stageButtonList = new List<UIStageButton>();
	private List<DefenderItem> defenderItems = new List<DefenderItem>();

	// Handlers.

	public override void Awake(MenuController menuController)
	{
		// Runs once. All four tabs share OnClickStage and are told apart by the UserData index
		// that PopulateStageButton stores later.
		base.Awake(menuController);
		GameObject uiRootNode = MenuController.GetSceneRootNode(modeScene);

		uiScrollViewer = Helper.FindInChildren<UIScrollViewer>(uiRootNode, "ScrollViewer");
		uiGridItems = Helper.FindInChildren<UIGrid>(uiRootNode, "Grid: Items");
		uiTextBlockTitleCount = Helper.FindInChildren<UITextBlock>(uiRootNode, "TextBlock: Count");
		stageButton_ExtA.Bind(Helper.FindInChildren<UIButton>(uiRootNode, "Button: Stage Ext A"), OnClickStage);
		stageButton_ExtB.Bind(Helper.FindInChildren<UIButton>(uiRootNode, "Button: Stage Ext B"), OnClickStage);
		stageButton_ExtC.Bind(Helper.FindInChildren<UIButton>(uiRootNode, "Button: Stage Ext C"), OnClickStage);
		stageButton_IntA.Bind(Helper.FindInChildren<UIButton>(uiRootNode, "Button: Stage Int A"), OnClickStage);

		stageButtonList.Clear();
		stageButtonList.Add(stageButton_ExtA);
		stageButtonList.Add(stageButton_ExtB);
		stageButtonList.Add(stageButton_ExtC);
		stageButtonList.Add(stageButton_IntA);
	}

	/// <summary>
	/// InitMenuScene starts the stage enumeration, which fills the screen asynchronously. The back
	/// button is routed to OnClickClose, so leaving saves first.
	/// </summary>
	public override void Begin(MenuController menuController, int prevMode)
	{
		base.Begin(menuController, prevMode);
		RegisterEventListeners();

		InitMenuScene(menuController);
		AddButtonHandlers();

		ModalTopStripDialog.ShowBackButton(OnClickClose);
		ModalBottomStripDialog.EnterUsingBackButton(true);

		MenuController.EnableSkyboxCamera(true);

		MenuController.ForceUIRootUpdate(modeScene);
	}

	public override void Update(MenuController menuController)
	{
		base.Update(menuController);
	}

	/// <summary>
	/// Resets the scroll focus, target and position so the next visit starts at the origin, then
	/// unhooks the back button.
	/// </summary>
	public override void End(MenuController menuController, int nextMode)
	{
		// Reset scroll position.
		uiScrollViewer.SetFocusPosition(Vector3.zero);
		uiScrollViewer.SetTargetPosition(Vector3.zero, false);
		uiScrollViewer.ScrollPosition = Vector2.zero;

		ModalTopStripDialog.HideBackButton();
		ModalBottomStripDialog.LeaveUsingBackButton();
		RemoveButtonHandlers();
		RemoveEventListeners();
	}

	/// <summary>
	/// Destroys the instantiated tiles under the items grid before the base shutdown.
	/// </summary>
	public override void Shutdown(MenuController menuController)
	{
		uiGridItems.DestroyChildElements();
		base.Shutdown(menuController);
	}

	private void AddButtonHandlers()
	{
	}

	private void RemoveButtonHandlers()
	{
	}

	/// <summary>
	/// Shows a wait dialog, then saves asynchronously; the mode transition happens at the end of
	/// WriteToProfile_Async.
	/// </summary>
	private void OnClickClose(UIControl uiControl)
	{
		UIHelper.ShowServerWaitDialog(0.1f);
		MonoSingleton<MenuController>.Instance.StartCoroutine(WriteToProfile_Async());
	}

	private void OnClickStage(UIControl uiControl)
	{
		// UserData holds the StageEditors index stored by PopulateStageButton.
		int userData = ((UIButton)uiControl).UserData;
		PopulateForStage(userData);
	}
	
	/// <summary>
	/// The editor's CanAddDefender is rechecked before AddDefender, and the screen is redrawn only
	/// when the add succeeds.
	/// </summary>
	public void OnDefenderAdd(int externalID)
	{
		List<PVPStageEditor> stageEditors = MonoSingletonAuto<PVPManager>.Instance.StageEditors();
		PVPStageEditor stageEditor = stageEditors[selectedStage];
		
		if (stageEditor.CanAddDefender(externalID) && stageEditor.AddDefender(externalID))
		{
			PopulateCurrentStage();
		}
	}

	public bool CanAddDefender(int externalID)
	{
		List<PVPStageEditor> stageEditors = MonoSingletonAuto<PVPManager>.Instance.StageEditors();
		PVPStageEditor stageEditor = stageEditors[selectedStage];
		return stageEditor.CanAddDefender(externalID);
	}

	/// <summary>
	/// Returns false when the player owns no card with this externalID or the current stage's card
	/// is absent from the profile; otherwise ProfileManager decides.
	/// </summary>
	public bool IsFreeSlot(int externalID)
	{
		var profileManager = MonoSingletonAuto<ProfileManager>.Instance;

		var defenders = profileManager.PVPDefenderCards();
		int defenderIndex = Array.FindIndex(defenders, 0, x => x.externalID == externalID);
		if (defenderIndex == -1)
			return false;

		var stages = profileManager.PVPStageCards();
		// Matches the stage card whose internalID equals the selected editor's MetaID.
		int stageIndex = Array.FindIndex(stages, 0, x => x.internalID == CurrentStageMetaID());
		if (stageIndex == -1)
			return false;

		var defender = defenders[defenderIndex];
		var stage = stages[stageIndex];
		return profileManager.PvPDefenderIsFree(stage, defender);
	}

	/// <summary>
	/// Redraws only when the editor reports that a defender was removed.
	/// </summary>
	public void OnDefenderRemove(int externalID)
	{
		List<PVPStageEditor> stageEditors = MonoSingletonAuto<PVPManager>.Instance.StageEditors();
		PVPStageEditor stageEditor = stageEditors[selectedStage];

		if (stageEditor.RemoveDefender(externalID))
		{
			PopulateCurrentStage();
		}
	}
	
	/// <summary>
	/// This helper and the others that index StageEditors() by selectedStage need the editor list
	/// loaded and selectedStage in range.
	/// </summary>
	public MetaID CurrentStageMetaID()
	{
		List<PVPStageEditor> stageEditors = MonoSingletonAuto<PVPManager>.Instance.StageEditors();
		PVPStageEditor stageEditor = stageEditors[selectedStage];
		return stageEditor.StageMetaID();
	}
	
	public int CountCurrentStageDefenders(int externalID)
	{
		List<PVPStageEditor> stageEditors = MonoSingletonAuto<PVPManager>.Instance.StageEditors();
		PVPStageEditor stageEditor = stageEditors[selectedStage];
		return stageEditor.CountDefenders(externalID);
	}

	/// <summary>
	/// Commits each stage editor in turn, waiting for each callback. The first error stops the loop
	/// and is processed, then the dialog is dismissed and the mode left whether or not an error
	/// occurred.
	/// </summary>
	private IEnumerator WriteToProfile_Async()
	{
		bool responseComplete = false;
		bool responseError = false;
	
		// Save the editors.
		var stageEditors = MonoSingletonAuto<PVPManager>.Instance.StageEditors();
		foreach (var editor in stageEditors)
		{
			// Reset per editor so each wait covers only its own commit.
			responseComplete = false;
			editor.CommitToProfile((error) =>
			{
				responseComplete = true;
				responseError = error;
			});
			while (!responseComplete)
			{
				yield return null;
			}
	
			if (responseError)
			{
				break;
			}
		}
	
		if (responseError)
		{
			ServerErrorHandler.ProcessServerError();
		}
	
		UIHelper.DismissServerWaitDialog();
		MenuController.TransitionToPreviousMode();
	}
	
	public void PerformOnGUI()
	{
		MenuController.OnGUI_TestDebugMenu(MenuController.MenuModes.mainMenu);
	}

	// Misc methods.

	private void InitMenuScene(MenuController menuController)
	{
		MenuController.DisableAllCameras();
	
		Camera uiCamera = MenuController.GetSceneCamera(modeScene);
		uiCamera.GetComponent<Camera>().enabled = true;
	
		MenuController.SetUIRootCamera(modeScene);
	
		// The wait dialog stays up until OnServerResponseEnumeratePVPStages dismisses it on either
		// outcome.
		UIHelper.ShowServerWaitDialog(-1);
		MonoSingletonAuto<PVPManager>.Instance.EnumerateLocalPVPStages(OnServerResponseEnumeratePVPStages);
	
		// Activate tutorial if needed.
		if (MonoSingletonAuto<TutorialEventManager>.Instance.IsActive("pvpAssignDefenders"))
		{
			TutorialDialog.PVPAssignDefenders();
		}
	}

	/// <summary>
	/// On success the tabs are filled and editor 0 is selected; on error the dialog closes and
	/// nothing is populated.
	/// </summary>
	private void OnServerResponseEnumeratePVPStages(bool errorOccurred)
	{
		if (!errorOccurred)
		{
			UIHelper.DismissServerWaitDialog();

			List<PVPStageEditor> stageEditors = MonoSingletonAuto<PVPManager>.Instance.StageEditors();
			PopulateStageButton(stageEditors, stageButton_ExtA, "pvpStageExteriorA");
			PopulateStageButton(stageEditors, stageButton_ExtB, "pvpStageExteriorB");
			PopulateStageButton(stageEditors, stageButton_ExtC, "pvpStageExteriorC");
			PopulateStageButton(stageEditors, stageButton_IntA, "pvpStageInteriorA");
			PopulateForStage(0);
		}
		else
		{
			UIHelper.DismissServerWaitDialog();
			ServerErrorHandler.ProcessServerError();
		}
	}

	private void PopulateStageButton(List<PVPStageEditor> stageEditors, UIStageButton uiButton, string stageFIDPrefix)
	{
		// Matches by prefix, so an editor for "pvpStageExteriorB_2" fits the prefix
		// "pvpStageExteriorB"; -1 means the player has no such stage.
		int stageIndex = stageEditors.FindIndex(x => x.StageFriendlyID().StartsWith(stageFIDPrefix));
		uiButton.SetStageIndex(stageIndex);
		if (stageIndex >= 0)
		{
			uiButton.Enable(true);
			// The title always comes from the "_1" definition, whatever star version the editor
			// holds.
			uiButton.SetText(MonoSingletonAuto<CardDefinitionManager>.Instance.CardTitleText(stageFIDPrefix + "_1")); // Just show the text for the 1-star version.
		}
		else
		{
			uiButton.Enable(false);
			// A missing stage disables its tab and shows the unlock level from the "_1"
			// definition, or empty text when that definition is not a PVPStageCardDefinition.
			var card = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitionFromFriendlyID(stageFIDPrefix + "_1") as PVPStageCardDefinition; // Just show the text for the 1-star version.
			if (card != null)
			{
				// Grab the level we have to be to unlock this.
				uiButton.SetText(TextManager.Msg("PVP_DefenceCard_UnlockAtLevel").Replace("<LEVEL>", card.unlockLevel.ToString()));
			}
			else
			{
				uiButton.SetText(String.Empty);
			}
		}
	}

	/// <summary>
	/// Sets selectedStage, refreshes the highlight and full state of every tab, then redraws the
	/// grid; tabs with index -1 are never shown as full.
	/// </summary>
	private void PopulateForStage(int stage)
	{
		selectedStage = stage;
		List<PVPStageEditor> stageEditors = MonoSingletonAuto<PVPManager>.Instance.StageEditors();
		
		foreach (var button in stageButtonList)
		{
			int stageIndex = button.GetStageIndex();
			button.Select(stageIndex == stage);
	
			if (stageIndex >= 0)
			{
				PVPStageEditor stageEditor = stageEditors[stageIndex];
				// A tab counts as full when the used slot count equals the slot count, for example
				// 4 of 4.
				button.State(stageEditor.UsedSlots() == stageEditor.NumSlots());
			}
			else
			{
				button.State(false);		
			}
		}
	
		PopulateCurrentStage();
	}

	private void PopulateCurrentStage()
	{
		List<PVPStageEditor> stageEditors = MonoSingletonAuto<PVPManager>.Instance.StageEditors();
		PVPStageEditor stageEditor = stageEditors[selectedStage];
	
		string titleCount = TextManager.Msg("PVP_AssignDefenders_TitleCount");
		// <COUNT> is wrapped in colour markup before being inserted, and <MAX> receives the
		// stage's slot count.
		titleCount = titleCount.Replace("<COUNT>", string.Format("<#FFB513>{0}</>", stageEditor.UsedSlots()));
		titleCount = titleCount.Replace("<MAX>", stageEditor.NumSlots().ToString());
		uiTextBlockTitleCount.Text = titleCount;
	
		// Defenders.
		List<PVPDefenderCardDefinition> availableDefenders = stageEditor.AvailableDefenders();
		// AllDefenders fixes the tile order; a defender missing from AvailableDefenders is drawn
		// as locked.
		List<PVPDefenderCardDefinition> allDefenders = stageEditor.AllDefenders();
	
		int defenderIndex;
		for (defenderIndex = 0; defenderIndex < allDefenders.Count; ++defenderIndex)
		{
			DefenderItem item = null;
			if (defenderIndex >= defenderItems.Count)
			{
				// New tiles are created only when this stage lists more defenders than earlier
				// ones did, and are placed three per row, so index 7 goes to row 2, column 1.
				GameObject go = UnityEngine.Object.Instantiate(MonoSingleton<MenuController>.Instance.uiPrefabs.prefabPVPAssignDefendersItem) as GameObject;
				go.name = string.Format("Button: Item {0}", defenderIndex + 1);
				UIButton uiButton = go.GetComponent<UIButton>();
				uiButton.Row = defenderIndex / 3;
				uiButton.Column = defenderIndex % 3;
				uiGridItems.AddChild(uiButton);
	
				item = new DefenderItem();
				item.Bind(this, defenderIndex, uiButton);
				defenderItems.Add(item);
			}
			else
			{
				item = defenderItems[defenderIndex];
			}
	
			var defender = allDefenders[defenderIndex];
			bool canAdd = stageEditor.CanAddDefender(defender.externalID);
			bool locked = !availableDefenders.Contains(defender);
			int externalID = defender.externalID;
			string friendlyID = defender.friendlyID;
	
			item.Show(friendlyID, externalID, stageEditor.CountDefenders(externalID), canAdd, locked, defender.unlockLevel);
		}
	
		// Leftover tiles from a stage with more defenders are hidden rather than removed.
		for (; defenderIndex < defenderItems.Count; ++defenderIndex)
		{
			var item = defenderItems[defenderIndex];
			item.Hide();
		}
	
		// Row count is the ceiling of the tile count divided by three, hidden tiles included, so 7
		// tiles give 3 rows; the rows are rebuilt only when that count changes.
		int numRows = defenderItems.Count / 3 + (defenderItems.Count % 3 > 0 ? 1 : 0);
		if (uiGridItems.RowDefinitions == null || uiGridItems.RowDefinitions.Count != numRows)
		{
			List<UIGridRow> rowDefinitions = new List<UIGridRow>();
			for (int rowIndex = 0; rowIndex < numRows; ++rowIndex)
			{
				UIGridRow row = new UIGridRow();
				// Each row's height is sized automatically to its content.
				row.Height = new UIGridLength(1.0f, UIGridUnitType.Auto);
				rowDefinitions.Add(row);
			}
			uiGridItems.RowDefinitions = rowDefinitions;
		}
	}

	private void RegisterEventListeners()
	{
	}

	private void RemoveEventListeners()
	{
	}

	// MenuMode Interface
	protected override string[] DoEnumerateScenes()
	{
		// This mode uses a single scene.
		return new string[] { modeScene };
	}
}

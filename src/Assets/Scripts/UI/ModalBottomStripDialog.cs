/*
 * Drives the bottom strip of menu buttons: a ribbon of buttons in a horizontal scroll viewer, each
 * with a notification icon, that highlights the button for the current menu mode and switches
 * modes when pressed. The static helpers find the single instance through the MenuController's
 * bottom strip UIRoot, and they do nothing when that root or component is missing. Start builds
 * the ribbon once, filling buttonRibbon, notificationIcons and buttonIDtoSlot in step so that one
 * slot index addresses all three. A button press does not switch the mode at once: ToggleMode
 * records a highlight and a pending transition. Update applies the highlight on one frame and
 * performs MenuController.TransitionToMode on a later frame when the highlight is stable.
 */
using System.Collections.Generic;
using UnityEngine;

public sealed class ModalBottomStripDialog : MonoBehaviour
{
	/// <summary>
	/// The int value of each member is what MetaConstsManager.metaConsts.bottomStripRibbonOrder
	/// lists (Cartel 0, Chat 1, Gacha 2 and so on), so inserting or reordering members changes
	/// which button each configured number selects. Chat, Inbox and Objectives get no slot in
	/// Start, so lookups for them fail and are skipped.
	/// </summary>
	private enum ButtonID
	{
		Cartel,
		Chat,
		Gacha,
		Home,
		Inbox,
		JobList,
		Objectives,
		Profile,
		Wardrobe,
		Weapons,
		Options,
		Invite,
		CardCollection,
		VIP,
		Leaderboards,
	}

	/// <summary>
	/// When set, this is ORed into each of the five notification icon conditions in Update, so all
	/// five icons show.
	/// </summary>
	public  bool debugShowNotificationIcon;
	private UIRoot               uiDialogRoot;
	private UIScrollViewer       uiScrollViewer;
	private float                buttonWidth;
	private bool                 ignoreButtons;
	/// <summary>
	/// Start appends to this list and to notificationIcons together, so a slot from buttonIDtoSlot
	/// indexes both lists, and the two adds must stay paired.
	/// </summary>
	private List<XUIButton>      buttonRibbon   = new List<XUIButton>();
	private Dictionary<ButtonID, int>
	                             buttonIDtoSlot = new Dictionary<ButtonID, int>();
	/// <summary>
	/// The mode a button press wants highlighted before MenuController reaches it. noMode means
	/// follow MenuController.GetMode(). Update clears it once the current mode equals it.
	/// </summary>
	private MenuController.MenuModes highlightMenuMode       = MenuController.MenuModes.noMode;
	/// <summary>
	/// A pending transition set by ToggleMode. Update performs it only on a frame in which the
	/// highlight did not change.
	/// </summary>
	private MenuController.MenuModes transitionToMenuMode    = MenuController.MenuModes.noMode;
	/// <summary>
	/// The highlight last applied to the buttons, so the button states and the scroll-to-active
	/// code rerun only when the highlight changes. Start and Disable reset it to noMode so that the
	/// next Update reapplies it.
	/// </summary>
	private MenuController.MenuModes lastGoodMenuMode        = MenuController.MenuModes.noMode;
	/// <summary>
	/// The menu mode for which the tutorial arrow was last checked, so UITutorialArrow.Track is
	/// called at most once per mode change.
	/// </summary>
	private MenuController.MenuModes lastGoodTutorialMode    = MenuController.MenuModes.noMode;
	private List<NotificationIcon>   notificationIcons       = new List<NotificationIcon>();
	/// <summary>
	/// A stack of visibility flags. EnterUsingBackButton pushes one entry and LeaveUsingBackButton
	/// removes the most recent one.
	/// </summary>
	private List<bool>               stateStackWasVisible    = new List<bool>();
	
	private static readonly int   requiredZIndex    = 100;
	private static readonly Color highlightImage    = Color.white;
	private static readonly Color highlightText     = Color.white;
	
	/// <summary>
	/// Returns null when there is no MenuController, no uiCommonElements, or when the bottom strip
	/// element is not a UIRoot, because the `as` cast yields null in that case.
	/// </summary>
	private static UIRoot GetUIRoot()
	{
		if (MonoSingleton<MenuController>.Instance != null && MonoSingleton<MenuController>.Instance.uiCommonElements != null) {
			return MonoSingleton<MenuController>.Instance.uiCommonElements.uiElement_bottomStrip as UIRoot;
		}
		return null;
	}
	
	/// <summary>
	/// The dialog component is expected on the same GameObject as the bottom strip UIRoot.
	/// </summary>
	private static ModalBottomStripDialog GetDialog()
	{
		UIRoot uiRoot = GetUIRoot();
		return uiRoot != null ? uiRoot.GetComponent<ModalBottomStripDialog>() : null;
	}
	
	// @public: Shows and activates the bottom strip dialog at its required Z index.
	public static void Enable()
	{
		UIRoot uiRoot = GetUIRoot();
		if (uiRoot != null) {
			uiRoot.Activate(true);
			uiRoot.gameObject.SetActive(true);
			// The Z index is set on the root's Child on every call, so each Enable puts the strip
			// back at 100.
			uiRoot.Child.ZIndex = ModalBottomStripDialog.requiredZIndex;
		}
	}
	
	// @public: Hides the bottom strip dialog.
	public static void Disable()
	{
		ModalBottomStripDialog dialog = GetDialog();
		if (dialog != null) {
			// Clearing both remembered modes makes the next Update after re-enabling reapply the
			// highlight and recheck the tutorial arrow, even if the menu mode did not change while
			// the strip was hidden.
			dialog.lastGoodMenuMode       = MenuController.MenuModes.noMode;
			dialog.lastGoodTutorialMode   = MenuController.MenuModes.noMode;
		}
		UIRoot uiRoot = GetUIRoot();
		if (uiRoot != null) {
			uiRoot.gameObject.SetActive(false);
		}
	}
	
	/// <summary>
	/// The flag is checked by ToggleMode, OnButtonCartel and OnButtonJobList. The VIP button
	/// ignores it, and the card collection button still loads cards before ToggleMode checks it.
	/// </summary>
	public static void SetIgnoreButtons(bool ignore)
	{
		ModalBottomStripDialog dialog = GetDialog();
		if (dialog != null) {
			dialog.ignoreButtons = ignore;
		}
	}
	
	// @public: Remember whether the bottom strip is currently visible - should only be used as part of a FrameState system.
	//   hide: If requested take down the bottom strip as the state is being overlaid.
	public static void EnterUsingBackButton(bool hide = true) {
		UIRoot uiRoot = GetUIRoot();
		ModalBottomStripDialog dialog = GetDialog();
		if (uiRoot != null && dialog != null) {
			// Records activeSelf, the object's own flag, before any hiding. When the root or
			// dialog is missing nothing is pushed, so a matching LeaveUsingBackButton finds one
			// entry fewer.
			dialog.stateStackWasVisible.Add(uiRoot.gameObject.activeSelf);
			if (hide) {
				Disable();
			}
		}
	}

	// @public: Restore the visibility remembered by the last EnterUsingBackButton, or show the bottom strip if none is remembered.
	public static void LeaveUsingBackButton() {
		ModalBottomStripDialog dialog = GetDialog();
		if (dialog != null) {
			if (dialog.stateStackWasVisible.Count > 0) {
				// Takes the entry pushed last, so nested Enter/Leave pairs unwind in reverse
				// order. With an empty stack the strip is simply enabled.
				bool activeSelf = dialog.stateStackWasVisible.Pop(dialog.stateStackWasVisible.Count - 1);
				if (activeSelf) {
					Enable();
				}
				else {
					Disable();
				}
			}
			else {
				Enable();
			}
		}
	}
	
	public static bool GetHasFocus() {
		UIRoot uiRoot = GetUIRoot();
		// Focus requires the strip to be active in the hierarchy, which includes its parents, and
		// to hold an input control.
		return uiRoot != null && uiRoot.gameObject.activeInHierarchy && uiRoot.InputControl != null;
	}
	
	public static void ForceUpdate() {
		UIRoot uiRoot = GetUIRoot();
		if (uiRoot != null) {
			// Passes straight through to the root, and does nothing when the root is missing.
			uiRoot.ForceUpdate();
		}
	}
	
	//--------------------------------------------------
	// Anatomy
	//--------------------------------------------------
	
	private void Start()
	{
		uiDialogRoot   = GetComponent<UIRoot>();
		// A missing UIRoot is only logged; Start carries on building the ribbon.
		if (uiDialogRoot == null) Debug.LogError("(ModalBottomStrip) Cannot find uiDialogRoot.");
		
		// The viewer is found by child name. Only the first block of Update checks it for null.
		uiScrollViewer = Helper.FindInChildren<UIScrollViewer>(gameObject, "ScrollViewer");
		
		// The slot is taken from the count before the Add, so it equals the index of the new
		// entry. Cartel gets 0, Gacha 1 and so on up to Leaderboards 11, matching the "Grid: NIcon
		// n" icon names.
		buttonIDtoSlot.Add(ButtonID.Cartel, buttonRibbon.Count);
		UIButton uiButtonCartel          = Helper.FindInChildren<UIButton>(gameObject, "Button: Cartel");
		buttonRibbon.Add(new XUIButton(uiButtonCartel, OnButtonCartel, XUIButton.StateType.AnimateBorderColours));
		notificationIcons.Add(new NotificationIcon(Helper.FindInChildren<UIElement>(gameObject, "Grid: NIcon 0"), uiScrollViewer, uiButtonCartel));
		
		buttonIDtoSlot.Add(ButtonID.Gacha, buttonRibbon.Count);
		UIButton uiButtonGacha           = Helper.FindInChildren<UIButton>(gameObject, "Button: Gacha");
		buttonRibbon.Add(new XUIButton(uiButtonGacha, OnButtonGacha, XUIButton.StateType.AnimateBorderColours));
		notificationIcons.Add(new NotificationIcon(Helper.FindInChildren<UIElement>(gameObject, "Grid: NIcon 1"), uiScrollViewer, uiButtonGacha));
		
		buttonIDtoSlot.Add(ButtonID.Home, buttonRibbon.Count);
		UIButton uiButtonHome            = Helper.FindInChildren<UIButton>(gameObject, "Button: Home");
		buttonRibbon.Add(new XUIButton(uiButtonHome, OnButtonHome, XUIButton.StateType.AnimateBorderColours));
		notificationIcons.Add(new NotificationIcon(Helper.FindInChildren<UIElement>(gameObject, "Grid: NIcon 2"), uiScrollViewer, uiButtonHome));
		
		buttonIDtoSlot.Add(ButtonID.JobList, buttonRibbon.Count);
		UIButton uiButtonJobList         = Helper.FindInChildren<UIButton>(gameObject, "Button: Job List");
		buttonRibbon.Add(new XUIButton(uiButtonJobList, OnButtonJobList, XUIButton.StateType.AnimateBorderColours));
		notificationIcons.Add(new NotificationIcon(Helper.FindInChildren<UIElement>(gameObject, "Grid: NIcon 3"), uiScrollViewer, uiButtonJobList));
		
		buttonIDtoSlot.Add(ButtonID.Options, buttonRibbon.Count);
		UIButton uiButtonOptions         = Helper.FindInChildren<UIButton>(gameObject, "Button: Options");
		buttonRibbon.Add(new XUIButton(uiButtonOptions, OnButtonOptions, XUIButton.StateType.AnimateBorderColours));
		notificationIcons.Add(new NotificationIcon(Helper.FindInChildren<UIElement>(gameObject, "Grid: NIcon 4"), uiScrollViewer, uiButtonOptions));
		
		buttonIDtoSlot.Add(ButtonID.Profile, buttonRibbon.Count);
		UIButton uiButtonProfile         = Helper.FindInChildren<UIButton>(gameObject, "Button: Profile");
		buttonRibbon.Add(new XUIButton(uiButtonProfile, OnButtonProfile, XUIButton.StateType.AnimateBorderColours));
		notificationIcons.Add(new NotificationIcon(Helper.FindInChildren<UIElement>(gameObject, "Grid: NIcon 5"), uiScrollViewer, uiButtonProfile));
		
		buttonIDtoSlot.Add(ButtonID.Wardrobe, buttonRibbon.Count);
		UIButton uiButtonWardrobe        = Helper.FindInChildren<UIButton>(gameObject, "Button: Wardrobe");
		buttonRibbon.Add(new XUIButton(uiButtonWardrobe, OnButtonWardrobe, XUIButton.StateType.AnimateBorderColours));
		notificationIcons.Add(new NotificationIcon(Helper.FindInChildren<UIElement>(gameObject, "Grid: NIcon 6"), uiScrollViewer, uiButtonWardrobe));
		
		buttonIDtoSlot.Add(ButtonID.Weapons, buttonRibbon.Count);
		UIButton uiButtonWeapons         = Helper.FindInChildren<UIButton>(gameObject, "Button: Weapons");
		buttonRibbon.Add(new XUIButton(uiButtonWeapons, OnButtonWeapons, XUIButton.StateType.AnimateBorderColours));
		notificationIcons.Add(new NotificationIcon(Helper.FindInChildren<UIElement>(gameObject, "Grid: NIcon 7"), uiScrollViewer, uiButtonWeapons));
		
		buttonIDtoSlot.Add(ButtonID.Invite, buttonRibbon.Count);
		UIButton uiButtonInvite          = Helper.FindInChildren<UIButton>(gameObject, "Button: Invite");
		buttonRibbon.Add(new XUIButton(uiButtonInvite, OnButtonInvite, XUIButton.StateType.AnimateBorderColours));
		notificationIcons.Add(new NotificationIcon(Helper.FindInChildren<UIElement>(gameObject, "Grid: NIcon 8"), uiScrollViewer, uiButtonInvite));
		
		buttonIDtoSlot.Add(ButtonID.CardCollection, buttonRibbon.Count);
		UIButton uiButtonCardCollection  = Helper.FindInChildren<UIButton>(gameObject, "Button: CardCollection");
		buttonRibbon.Add(new XUIButton(uiButtonCardCollection, OnButtonCardCollection, XUIButton.StateType.AnimateBorderColours));
		notificationIcons.Add(new NotificationIcon(Helper.FindInChildren<UIElement>(gameObject, "Grid: NIcon 9"), uiScrollViewer, uiButtonCardCollection));
				
		buttonIDtoSlot.Add(ButtonID.VIP, buttonRibbon.Count);
		UIButton uiButtonVIP  			 = Helper.FindInChildren<UIButton>(gameObject, "Button: VIP");
		buttonRibbon.Add(new XUIButton(uiButtonVIP, OnButtonVIP, XUIButton.StateType.AnimateBorderColours));
		notificationIcons.Add(new NotificationIcon(Helper.FindInChildren<UIElement>(gameObject, "Grid: NIcon 10"), uiScrollViewer, uiButtonVIP));
		
		buttonIDtoSlot.Add(ButtonID.Leaderboards, buttonRibbon.Count);
		UIButton uiButtonLeaderboards 	 = Helper.FindInChildren<UIButton>(gameObject, "Button: Leaderboards");
		buttonRibbon.Add(new XUIButton(uiButtonLeaderboards, OnButtonLeaderboards, XUIButton.StateType.AnimateBorderColours));
		notificationIcons.Add(new NotificationIcon(Helper.FindInChildren<UIElement>(gameObject, "Grid: NIcon 11"), uiScrollViewer, uiButtonLeaderboards));
		
		// Highlight colours and event handlers are installed only after all twelve buttons are
		// built.
		foreach (XUIButton button in buttonRibbon) {
			button.SetHighlightColours(ModalBottomStripDialog.highlightImage, ModalBottomStripDialog.highlightText);
			button.InstallEventHandlers();
		}
		foreach (NotificationIcon icon in notificationIcons) {
			icon.SetUseParentMargin(true);
		}
		
		// Columns are given in configured order. For example, an order of [3, 0, 5] gives Home
		// column 0, Cartel 1 and JobList 2. A number with no slot, such as 1 (Chat), is skipped
		// without using up a column. Buttons not listed keep the Column they already had.
		int nextColumn = 0;
		foreach (int buttonIDAsInt in MetaConstsManager.metaConsts.bottomStripRibbonOrder) {
			int slot = 0;
			if (buttonIDtoSlot.TryGetValue((ButtonID)buttonIDAsInt, out slot)) {
				buttonRibbon[slot].GetUIButton().Column = nextColumn++;
			}
		}
		
		lastGoodMenuMode = MenuController.MenuModes.noMode;
		lastGoodTutorialMode = MenuController.MenuModes.noMode;
	}
	
	/// <summary>
	/// Shows the border line and the highlight only for the active button. activeRect is written
	/// only when isActive is true, so the caller keeps the rect of the last active button. IDs
	/// without a slot change nothing.
	/// </summary>
	private void UpdateButtonState(ButtonID buttonID, bool isActive, ref Rect activeRect)
	{
		int slot = 0;
		if (buttonIDtoSlot.TryGetValue(buttonID, out slot)) {
			buttonRibbon[slot].GetUIBorderLine().gameObject.SetActive(isActive);
			buttonRibbon[slot].HighlightButton(isActive);
			if (isActive) {
				activeRect = UIUtility.CalculateRenderRect(buttonRibbon[slot].GetUIButton());
			}
		}
	}

	public void Update()
	{
		// The two visibility branches are guarded so that the scroll reset runs once, when the
		// ribbon first fits, and not on every frame.
		if (uiScrollViewer != null && uiScrollViewer.Child != null) {
			// Disable horizontal scrolling while the ribbon fits within the scroll viewer, and reset the scroll position.
			if (uiScrollViewer.Child.RenderSize.width <= uiScrollViewer.RenderSize.width) {
				if (uiScrollViewer.HorizontalScrollBarVisibility != UIScrollViewer.ScrollBarVisibilityType.Disabled) {
					uiScrollViewer.SetFocusPosition(Vector3.zero);
					uiScrollViewer.SetTargetPosition(Vector3.zero, false);
					uiScrollViewer.ScrollPosition = Vector2.zero;
					uiScrollViewer.HorizontalScrollBarVisibility = UIScrollViewer.ScrollBarVisibilityType.Disabled;
				}
			} else if (uiScrollViewer.HorizontalScrollBarVisibility != UIScrollViewer.ScrollBarVisibilityType.Hidden) {
				uiScrollViewer.HorizontalScrollBarVisibility  = UIScrollViewer.ScrollBarVisibilityType.Hidden;
			}
		}
		
		// A pending highlight from a button press wins over the current mode. It is dropped on the
		// first frame the controller actually reports that mode.
		MenuController.MenuModes highlight = highlightMenuMode;
		if(highlight == MenuController.MenuModes.noMode) {
			highlight = MenuController.GetMode();
		}
		if(highlightMenuMode == MenuController.GetMode()) {
			highlightMenuMode = MenuController.MenuModes.noMode;
		}
		
		// Set only on a frame where the highlight changed. This blocks the pending transition on
		// that frame, so the highlight is drawn a frame before the mode switch.
		bool hasModeVolution = false;
		if(highlight != this.lastGoodMenuMode) {
			this.lastGoodMenuMode = highlight;
			hasModeVolution = true;
			
			// A zero-width rect means no scrolling when no button matches the highlight, for
			// example in a mode with no ribbon button.
			Rect activeRect = Rect.MinMaxRect(0, 0, 0, 0);
			UpdateButtonState(ButtonID.CardCollection, highlight == MenuController.MenuModes.cardCollection, ref activeRect);
			UpdateButtonState(ButtonID.Cartel,     	   highlight == MenuController.MenuModes.cartel || highlight == MenuController.MenuModes.cartelUtils,       	ref activeRect);
			UpdateButtonState(ButtonID.Gacha,          highlight == MenuController.MenuModes.gacha,          		ref activeRect);
			UpdateButtonState(ButtonID.Home,           highlight == MenuController.MenuModes.mainMenu,       		ref activeRect);
			UpdateButtonState(ButtonID.Invite,         highlight == MenuController.MenuModes.invite,         		ref activeRect);
			UpdateButtonState(ButtonID.JobList,        highlight == MenuController.GetJobListMode(),         		ref activeRect);
			UpdateButtonState(ButtonID.Leaderboards,   highlight == MenuController.MenuModes.leaderboards,   		ref activeRect);
			UpdateButtonState(ButtonID.Objectives,     highlight == MenuController.MenuModes.objectives,     		ref activeRect);
			UpdateButtonState(ButtonID.Options,        highlight == MenuController.MenuModes.options,        		ref activeRect);
			UpdateButtonState(ButtonID.Profile,        highlight == MenuController.MenuModes.profile,        		ref activeRect);
			UpdateButtonState(ButtonID.Wardrobe,       highlight == MenuController.MenuModes.character,      		ref activeRect);
			UpdateButtonState(ButtonID.Weapons,        highlight == MenuController.MenuModes.weapon,         		ref activeRect);
			
			// Left case: with a width of 100 and xMin 30, 30 < 50 gives goLeft −20, so the target
			// becomes the scroll x minus 20, floored at 0. The recorded buttonWidth also enables
			// the recentering further down.
			if (activeRect.width > 0) {
				buttonWidth = activeRect.width;
				float activeMinX    = activeRect.xMin;
				float activeMaxX    = activeRect.xMax;
				float activeWidth   = activeRect.width;
				if(activeMinX < activeWidth * 0.5f) {
					float goLeft      = activeMinX - activeWidth * 0.5f;
					float goLeftTotal = uiScrollViewer.ScrollPosition.x + goLeft;
					uiScrollViewer.SetTargetPosition(new Vector3(Mathf.Max(0, goLeftTotal), 0, 0), false);
				}
				else if(activeMaxX > uiScrollViewer.Root.Width - activeWidth * 0.5f) {
					float goRight      = activeMaxX - (uiScrollViewer.Root.Width - activeWidth * 0.5f);
					float goRightTotal = uiScrollViewer.ScrollPosition.x + goRight;
					uiScrollViewer.SetTargetPosition(new Vector3(Mathf.Max(0, goRightTotal), 0, 0), false);
				}
				else {
					// Natural viewable region.
					// Do nothing.
				}
			}
		}
		
		int slot = 0;
		if (buttonIDtoSlot.TryGetValue(ButtonID.JobList, out slot)) {
			// Re-evaluated on every frame, so the job list button follows mission availability
			// without any event.
			buttonRibbon[slot].EnableButton(MonoSingletonAuto<MissionManager>.Instance.MissionsAvailable());
		}
		int slotLeaderboards = 0;
		if (buttonIDtoSlot.TryGetValue(ButtonID.Leaderboards, out slotLeaderboards)) {
			// The button is enabled if any one of the six leaderboard flags is on.
			buttonRibbon[slotLeaderboards].EnableButton(MetaConstsManager.metaConsts.leaderboardsActive_TopCartels
			                                         || MetaConstsManager.metaConsts.leaderboardsActive_CartelKings
			                                         || MetaConstsManager.metaConsts.leaderboardsActive_BestCriminals
			                                         || MetaConstsManager.metaConsts.leaderboardsActive_CrimeLeague
			                                         || MetaConstsManager.metaConsts.leaderboardsActive_HighestRank
			                                         || MetaConstsManager.metaConsts.leaderboardsActive_HallOfFame
			                                           );
		}
		
		// Runs once per change of the controller's mode, not of the highlight. It asks which
		// bottom strip mode the tutorial focuses on and points an arrow at that button.
		if (lastGoodTutorialMode != MenuController.GetMode()) {
			lastGoodTutorialMode  = MenuController.GetMode();
			MenuController.MenuModes tutorialSensitivity = UITutorialArrowHelpers.GetFocusOn_BottomStripMode();
			if (tutorialSensitivity != MenuController.MenuModes.noMode) {
				bool found = false;
				int  slot2 = 0;
				switch(tutorialSensitivity) {
				// Only jobListV2 maps to the job list button here, not GetJobListMode(). Modes
				// that are not listed leave found false, and no arrow is shown.
				case MenuController.MenuModes.jobListV2:
					found = buttonIDtoSlot.TryGetValue(ButtonID.JobList, out slot2);
					break;
				case MenuController.MenuModes.cartel:
				case MenuController.MenuModes.cartelUtils:
					found = buttonIDtoSlot.TryGetValue(ButtonID.Cartel, out slot2);
					break;
				case MenuController.MenuModes.weapon:
					found = buttonIDtoSlot.TryGetValue(ButtonID.Weapons, out slot2);
					break;
				case MenuController.MenuModes.character:
					found = buttonIDtoSlot.TryGetValue(ButtonID.Wardrobe, out slot2);
					break;
				}

				if (found) {
					UITutorialArrow.Track(buttonRibbon[slot2].GetUIButton(), UITutorialArrow.Position.Above, UITutorialArrow.ZTrack.Relative, 10);
				}
			}
		}
		
		// Update the notification icons
		notificationIcons[buttonIDtoSlot[ButtonID.Gacha]   ].Update(NotifyIcon_Gacha.GetHasNewEvent() || debugShowNotificationIcon);
		notificationIcons[buttonIDtoSlot[ButtonID.JobList] ].Update(MenuMode_JobList_v2.GetHasRewardsToBeCollected() || debugShowNotificationIcon);
		notificationIcons[buttonIDtoSlot[ButtonID.Profile] ].Update(NotifyIcon_Profile.GetHasNewContent() || debugShowNotificationIcon);
		notificationIcons[buttonIDtoSlot[ButtonID.Weapons] ].Update(NotifyIcon_Weapons.GetHasNewContent() || debugShowNotificationIcon);
		notificationIcons[buttonIDtoSlot[ButtonID.Wardrobe]].Update(NotifyIcon_Character.GetHasNewContent() || debugShowNotificationIcon);
		
		// 2014_11_19: Auto-recenter which scroll index we're focused on while the control is unfocused.  This solves a bug where you could initialise the bottombar artificially far enough left or right to put it off-screen.
		//   You could use this button trick and scroll it much further off-screen as it never re-calibrated for the initial setting.
		if (!uiScrollViewer.HasFocus && buttonWidth > 0) {
			Rect viewRect    = UIUtility.CalculateRenderRect(uiScrollViewer);
			float offsetLeft = Mathf.Max(0, uiScrollViewer.GetTargetPosition().x + buttonWidth * 0.5f); // 2014_11_20: If we over-scrolled left, this will now prevent the current 0th target from try to center and then scroll back right.
			float offsetX    = offsetLeft / buttonWidth;
			int   lastIndex  = Mathf.FloorToInt(buttonRibbon.Count - viewRect.width / buttonWidth + 0.5f);
			int   focusIndex = offsetX > lastIndex ? lastIndex+1 : Mathf.RoundToInt(offsetX); // The '>' prevents us from trying to center the ribbon off the right side.
			float endAtPos   = (focusIndex - 0.5f) * buttonWidth;
			endAtPos         = Mathf.Clamp(endAtPos, 0, (buttonRibbon.Count + 0.5f) * buttonWidth - viewRect.width);
			
			uiScrollViewer.SetTargetPosition(new Vector3(endAtPos, 0, 0), false);
		}
		
		// If there's no mode volution we will not association any actions with it, and this is a valid state
		// to be in as we have precipitated any mode volutions per our requirements.
		if (!hasModeVolution && transitionToMenuMode != MenuController.MenuModes.noMode) {
			MenuController.MenuModes newMode = transitionToMenuMode;
			transitionToMenuMode = MenuController.MenuModes.noMode;
			MenuController.TransitionToMode(newMode);
		}
	}
	
	// ToggleMode: Transition to the given mode; pressing the button of the current mode returns to the home state instead.
	//   Chat is shown directly rather than by a mode transition.
	private void ToggleMode(MenuController.MenuModes newMode)
	{
		// An ignored press changes nothing, not even the open main menu lists.
		if (ignoreButtons) {
			return;
		}
		
		// Lists open on the main menu are closed before the mode stack is reset.
		if (MenuController.GetMode() == MenuController.MenuModes.mainMenu) {
			(MonoSingleton<MenuController>.Instance.RawLogicMode(MenuController.MenuModes.mainMenu) as MenuMode_MainMenu).CloseLists();
		}
		// 2014_11_13: Simplify the button call-backs from bottomStrip.  This can still be overridden by a function from mid-press, however it should lead to less odd cases.
		//   Always start fresh regardless of prior state.  We used to only set a new state if different like GetMode() == newMode.
		//   Handles: O-mainMenu:A-MainMenu, O-cartelA:A-Cartel, O-cartelUtilsB:A-CartelUtils
		MenuController.ResetModeStack();
		// This compares against the mode after ResetModeStack. Pressing Home while on mainMenu
		// schedules nothing and only refocuses the home state.
		if (MenuController.GetMode() == newMode) {
			// If the given mode is current, transit into the default home state.
			if (MenuController.GetMode() != MenuController.MenuModes.mainMenu) {
				this.highlightMenuMode    = MenuController.MenuModes.mainMenu;
				this.transitionToMenuMode = MenuController.MenuModes.mainMenu;
			}
			(MonoSingleton<MenuController>.Instance.RawLogicMode(MenuController.MenuModes.mainMenu) as MenuMode_MainMenu).FocusOnHomeState();
		}
		else {
			switch(newMode) {
			// Chat is shown without setting a highlight or a transition. Chat has no ribbon slot
			// anyway.
			case MenuController.MenuModes.chat:
				MenuMode_Chat.Show();
				break;
			default:
				this.highlightMenuMode    = newMode;
				this.transitionToMenuMode = newMode;
				break;
			}
		}
	}
	
	private void OnButtonCardCollection(UIControl uiControl) {
		// SetCardsFromProfile runs before ToggleMode's ignoreButtons check, so the cards are
		// loaded even when the press is then ignored.
		MenuMode_CardCollection menuMode_CardCollection = (MonoSingleton<MenuController>.Instance.RawLogicMode(MenuController.MenuModes.cardCollection) as MenuMode_CardCollection);
		
		menuMode_CardCollection.SetCardsFromProfile();
		ToggleMode(MenuController.MenuModes.cardCollection);
	}
	
	private void OnButtonCartel(UIControl uiControl) {
		// This handler does its own ignore check because it does not always go through ToggleMode.
		if (ignoreButtons) {
			return;
		}
		
		// With no mansion owned, an information dialog opens with no action or close handlers, and
		// the press ends without any mode change. If the dialog is not found or its camera cannot
		// be set, the press does nothing.
		if(PlayerMapManager.GetNumberOwned("blueprintCartelMansion") == 0) {
			ModalDialog modalDialog = ModalDialog.FindDialogObject("UIRoot:Dialog");
			if(modalDialog != null && modalDialog.SetDialogCamera(MenuController.CurrentPrimaryMenuScene())) {
				modalDialog.SetActionHandler(null, true);
				modalDialog.SetCloseHandler (null, true);
				modalDialog.InvokeDialogForText(TextManager.Msg("CARTEL_NotAvailable_Title"), TextManager.Msg("CARTEL_NotAvailable_Desc"), TextManager.Msg("CARTEL_NotAvailable_ButtonText"));
			}
			return;
		}
		
		if (MenuController.GetMode() == MenuController.MenuModes.mainMenu) {
			(MonoSingleton<MenuController>.Instance.RawLogicMode(MenuController.MenuModes.mainMenu) as MenuMode_MainMenu).CloseLists();
		}
		// 2014_11_13: Simplify the button call-backs from bottomStrip.  This can still be overridden by a function from mid-press, however it should lead to less odd cases.
		//   Always start fresh regardless of prior state.  We used to only set a new state if different like GetMode() == newMode.
		//   Handles: O-mainMenu:A-MainMenu, O-cartelA:A-Cartel, O-cartelUtilsB:A-CartelUtils
		MenuController.ResetModeStack();
		// With a valid cartel, a second press while in cartel mode schedules a return to the main
		// menu. Otherwise the cartel is shown directly without setting a highlight, and Update's
		// highlight then follows GetMode().
		if (MonoSingletonAuto<ProfileManager>.Instance.GetProfile().CartelUID.Valid()) {
			if (MenuController.GetMode() == MenuController.MenuModes.cartel) {
				this.highlightMenuMode    = MenuController.MenuModes.mainMenu;
				this.transitionToMenuMode = MenuController.MenuModes.mainMenu;
				(MonoSingleton<MenuController>.Instance.RawLogicMode(MenuController.MenuModes.mainMenu) as MenuMode_MainMenu).FocusOnHomeState();
			}
			else {
				MenuMode_Cartel.ShowWithCartel(MonoSingletonAuto<ProfileManager>.Instance.GetProfile().CartelUID);
			}
		} else {
			// 2014_12_09: Go through 'ToggleMode' so that the usual bottomStrip button handling also applies when the player has no cartel yet.
			this.ToggleMode(MenuController.MenuModes.cartelUtils);
		}
	}
	
	private void OnButtonGacha(UIControl uiControl) {
		ToggleMode(MenuController.MenuModes.gacha);
	}
	
	private void OnButtonHome(UIControl control) {
		ToggleMode(MenuController.MenuModes.mainMenu);
	}
	
	private void OnButtonInvite(UIControl uiControl) {
		ToggleMode(MenuController.MenuModes.invite);
	}
	
	private void OnButtonJobList(UIControl uiControl) {
		// Checked first so that an ignored press launches no tutorial either.
		if (ignoreButtons) {
			return;
		}
		// When a tutorial launches in place of the job list, the press ends there and no mode is
		// scheduled.
		if(UITutorialArrowHelpers.LaunchTutorialInsteadOfMenuMode(MenuController.GetJobListMode())) {
			return;
		}
		// 2014_11_08: Allow the bottom mode to be controlled between following tutorial and normal play.
		if (MonoSingletonAuto<TutorialEventManager>.Instance.IsPending(TutorialEventManager.FirstCardShuffle())) {
			// The job cards UI is turned off only while the first card shuffle tutorial event is
			// pending, and turned back on for every other press.
			MonoSingleton<MenuController>.Instance.JobCardsUIEnabled = false;
		}
		else {
			MonoSingleton<MenuController>.Instance.JobCardsUIEnabled = true;
		}
		// GetJobListMode() chooses the target here, and Update uses the same call to decide the
		// highlight.
		ToggleMode(MenuController.GetJobListMode());
	}
	
	private void OnButtonLeaderboards(UIControl uiControl) {
		ToggleMode(MenuController.MenuModes.leaderboards);
	}
	
	private void OnButtonObjectives(UIControl uiControl) {
		ToggleMode(MenuController.MenuModes.objectives);
	}
	
	private void OnButtonOptions(UIControl uiControl) {
		ToggleMode(MenuController.MenuModes.options);
	}
	
	private void OnButtonProfile(UIControl control) {
		ToggleMode(MenuController.MenuModes.profile);
	}
	
	private void OnButtonWardrobe(UIControl uiControl) {
		ToggleMode(MenuController.MenuModes.character);
	}
	
	private void OnButtonWeapons(UIControl uiControl) {
		ToggleMode(MenuController.MenuModes.weapon);
	}
	
	private void OnButtonVIP(UIControl uiControl) {
		// Opens the VIP dialog directly, with no ignoreButtons check and no mode change or
		// highlight.
		ModalVIPDialog.Invoke(false);
	}
}

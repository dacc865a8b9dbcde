/*
 * Drives a form that creates a new cartel or edits an existing one. Bind looks up the child
 * controls and wires the click handlers. Next comes one of the two SetCartelInfo overloads, which
 * load the working values, and then Populate, which shows them. The click handlers change the
 * working fields: the access type cycles, the level and trophy steppers wrap around, and the icon
 * is picked from a browse panel. Name and motto are edited through the shared on-screen keyboard
 * helper, whose callbacks are routed by currentEditTextObject. The action button checks the
 * trimmed name and motto, then either sends a change-details request or starts a cash purchase
 * whose callback sends the create request. A meta constant chooses between the trophy-based and
 * level-based versions of these requests.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CartelEditSettingsUI
{
	/// <summary>
	/// Prefix of the browse-grid child names. The rest of each name is parsed as the icon index, so
	/// a child named with this prefix followed by "7" gets UserData 7.
	/// </summary>
	private static readonly string iconButtonNamePrefx = "Button: Icon ";

	/// <summary>
	/// Outline colour for the browse button whose index equals workingIcon; every other button gets
	/// the dark colour below.
	/// </summary>
	private static readonly Color colorIconPanelSelected = new Color32(byte.MaxValue, byte.MaxValue, byte.MaxValue, byte.MaxValue);

	private static readonly Color colorIconPanelUnselected = new Color32(51, 53, 54, byte.MaxValue);

	private XUIButton buttonName = new XUIButton();

	private XUIButton buttonIcon = new XUIButton();

	private XUIButton buttonMotto = new XUIButton();

	private XUIButton buttonTypePrevious = new XUIButton();

	private XUIButton buttonTypeNext = new XUIButton();

	private XUIButton buttonMinLevelPrevious = new XUIButton();

	private XUIButton buttonMinLevelNext = new XUIButton();

	private XUIButton buttonMinTrophyPrevious = new XUIButton();

	private XUIButton buttonMinTrophyNext = new XUIButton();

	private XUIButton buttonAction = new XUIButton();

	private List<XUIButton> browseIconButtonList = new List<XUIButton>();

	private GameObject goBrowseIconPanel;

	private UIImage uiImageBrowseIconPanelIcon;

	private GameObject goSectionMinLevel;

	private GameObject goSectionMinTrophy;

	private UIImage uiImageIcon;

	private UIImage uiImageMinLevel;

	private UITextBlock uiTextBlockType;

	private UITextBlock uiTextBlockMinLevel;

	private UITextBlock uiTextBlockMinTrophy;

	private UIScrollViewer uiScrollViewerMotto;

	/// <summary>
	/// Working values that the form edits. They reach the server only through the requests sent
	/// from OnClickAction or OnCartelCreatedDelegate.
	/// </summary>
	private string workingName = string.Empty;

	private int workingIcon;

	/// <summary>
	/// This default of 1 is replaced by either SetCartelInfo overload.
	/// </summary>
	private int workingMinLevel = 1;

	private int workingMinTrophy;

	private MetaCartel.Accessibility workingAccess;

	private string workingMotto = string.Empty;

	/// <summary>
	/// Set by SetCartelInfo(MetaCartel). It makes the action button send change details instead of
	/// a purchase, and makes Populate lock the name button.
	/// </summary>
	private bool editingExistingCartel;

	/// <summary>
	/// Shown on the action button and passed to the cash purchase; it is zero when editing.
	/// </summary>
	private int costToCreate;

	private string defaultName = string.Empty;

	private string defaultMotto = string.Empty;

	/// <summary>
	/// Tells the keyboard callbacks which field they apply to. It is None when no text edit is in
	/// progress, and Update reads it every frame.
	/// </summary>
	private EditTextObject currentEditTextObject;

	public void Bind(GameObject goParent, UIButton uiButtonAction)
	{
		goBrowseIconPanel = Helper.FindInChildren(goParent, "Grid: Browse Icon");
		uiImageBrowseIconPanelIcon = Helper.FindInChildren<UIImage>(goBrowseIconPanel, "Image: Icon");
		buttonName.Bind(Helper.FindInChildren<UIButton>(goParent, "Button: Name"), OnClickName, XUIButton.StateType.AnimateBorderColours);
		buttonIcon.Bind(Helper.FindInChildren<UIButton>(goParent, "Button: Icon"), OnClickIcon, XUIButton.StateType.AnimateBorderColours);
		buttonMotto.Bind(Helper.FindInChildren<UIButton>(goParent, "Button: Description"), OnClickMotto, XUIButton.StateType.AnimateBorderColours);
		buttonTypePrevious.Bind(Helper.FindInChildren<UIButton>(goParent, "Button: Previous Type"), OnClickTypePrevious, XUIButton.StateType.AnimateBorderColours);
		buttonTypeNext.Bind(Helper.FindInChildren<UIButton>(goParent, "Button: Next Type"), OnClickTypeNext, XUIButton.StateType.AnimateBorderColours);
		buttonMinLevelPrevious.Bind(Helper.FindInChildren<UIButton>(goParent, "Button: Previous Min Level"), OnClickMinLevelPrevious, XUIButton.StateType.AnimateBorderColours);
		buttonMinLevelNext.Bind(Helper.FindInChildren<UIButton>(goParent, "Button: Next Min Level"), OnClickMinLevelNext, XUIButton.StateType.AnimateBorderColours);
		buttonMinTrophyPrevious.Bind(Helper.FindInChildren<UIButton>(goParent, "Button: Previous Min Trophy"), OnClickMinTrophyPrevious, XUIButton.StateType.AnimateBorderColours);
		buttonMinTrophyNext.Bind(Helper.FindInChildren<UIButton>(goParent, "Button: Next Min Trophy"), OnClickMinTrophyNext, XUIButton.StateType.AnimateBorderColours);
		buttonAction.Bind(uiButtonAction, OnClickAction, XUIButton.StateType.AnimateBorderColours);
		buttonIcon.InstallEventHandlers();
		buttonMotto.InstallEventHandlers();
		buttonTypePrevious.InstallEventHandlers();
		buttonTypeNext.InstallEventHandlers();
		buttonMinLevelPrevious.InstallEventHandlers();
		buttonMinLevelNext.InstallEventHandlers();
		buttonMinTrophyPrevious.InstallEventHandlers();
		buttonMinTrophyNext.InstallEventHandlers();
		buttonAction.InstallEventHandlers();
		uiImageIcon = Helper.FindInChildren<UIImage>(goParent, "Image: Icon");
		uiImageMinLevel = Helper.FindInChildren<UIImage>(goParent, "Image: Min Level");
		uiTextBlockType = Helper.FindInChildren<UITextBlock>(goParent, "TextBlock: Type");
		uiTextBlockMinLevel = Helper.FindInChildren<UITextBlock>(goParent, "TextBlock: Min Level");
		uiTextBlockMinTrophy = Helper.FindInChildren<UITextBlock>(goParent, "TextBlock: Min Trophy");
		uiScrollViewerMotto = Helper.FindInChildren<UIScrollViewer>(goParent, "ScrollViewer: Description");
		// Auto is the resting state; EditText disables the scroll bar while the motto is being
		// typed, and finalise or reject restore it.
		uiScrollViewerMotto.VerticalScrollBarVisibility = UIScrollViewer.ScrollBarVisibilityType.Auto;
		browseIconButtonList.Clear();
		GameObject gameObject = Helper.FindInChildren(goParent, "Grid: Button Grid");
		List<GameObject> list = Helper.FetchChildList(gameObject.transform);
		for (int i = 0; i < list.Count; i++)
		{
			GameObject goParent2 = list[i];
			if (goParent2.name.StartsWith(iconButtonNamePrefx))
			{
				// Convert.ToInt32 throws a FormatException if the suffix is not a number. Children
				// whose index is zero or less get no button, so a child named with the prefix
				// followed by "0" is skipped.
				int num = Convert.ToInt32(goParent2.name.Substring(iconButtonNamePrefx.Length));
				if (num > 0)
				{
					XUIButton xUIButton = new XUIButton();
					xUIButton.Bind(goParent2.GetComponent<UIButton>(), OnClickBrowseIcon, XUIButton.StateType.AnimateBorderColours);
					// The index stored in UserData is read back in OnClickIcon to highlight the
					// current choice and in OnClickBrowseIcon to select it.
					xUIButton.GetUIButton().UserData = num;
					xUIButton.InstallEventHandlers();
					browseIconButtonList.Add(xUIButton);
				}
			}
		}
		goBrowseIconPanel.SetActive(false);
		goSectionMinLevel = Helper.FindInChildren(goParent, "Grid: Min Level");
		goSectionMinTrophy = Helper.FindInChildren(goParent, "Grid: Min Trophy");
		// The same flag later picks the trophy-based or level-based request, so only the section
		// the server will use is shown.
		bool cartelLimitEntryByTrophy = MetaConstsManager.metaConsts.cartelLimitEntryByTrophy;
		goSectionMinLevel.SetActive(!cartelLimitEntryByTrophy);
		goSectionMinTrophy.SetActive(cartelLimitEntryByTrophy);
		defaultName = TextManager.Msg("CARTEL_Create_DefaultName");
		defaultMotto = TextManager.Msg("CARTEL_Create_DefaultDescription");
	}

	/// <summary>
	/// Resets the form for creating a cartel. The icon starts at 1, which is one of the positive
	/// indexes used by the browse buttons. Minimum level and trophies start at their configured
	/// lower bounds, and name and motto start empty, so the user must fill both before the action
	/// is accepted.
	/// </summary>
	public void SetCartelInfo(int costToCreate)
	{
		workingName = string.Empty;
		workingIcon = 1;
		workingAccess = MetaCartel.Accessibility.AnyoneCanJoin;
		workingMinLevel = MetaConstsManager.metaConsts.cartelCreateMinPlayerLevel;
		workingMinTrophy = MetaConstsManager.metaConsts.cartelCreateMinPlayerTrophy;
		workingMotto = string.Empty;
		editingExistingCartel = false;
		this.costToCreate = costToCreate;
	}

	/// <summary>
	/// Loads an existing cartel for editing. Its cost is zero because no purchase happens on this
	/// path.
	/// </summary>
	public void SetCartelInfo(MetaCartel cartelInfo)
	{
		workingName = (string)cartelInfo.Name;
		workingIcon = cartelInfo.Icon;
		workingAccess = cartelInfo.Access;
		workingMinLevel = cartelInfo.MinLevel;
		workingMinTrophy = cartelInfo.MinTrophies;
		workingMotto = (string)cartelInfo.Motto;
		editingExistingCartel = true;
		costToCreate = 0;
	}

	public void Populate()
	{
		// An empty name or motto only displays the default placeholder text; the working value
		// stays empty, so OnClickAction still rejects it.
		buttonName.SetText((workingName.Length > 0) ? workingName : defaultName);
		uiImageIcon.AtlasSprite = MenuMode_Helpers.GetCartelIconFromIndex(workingIcon);
		buttonMotto.SetText((workingMotto.Length > 0) ? workingMotto : defaultMotto);
		uiTextBlockType.TextManagerMessage = MenuMode_Helpers.GetCartelAccessibilityAsManagedText(workingAccess);
		uiTextBlockMinLevel.Text = $"{workingMinLevel}";
		uiTextBlockMinTrophy.Text = $"{workingMinTrophy}";
		// The level badge is tinted by the rank derived from the level. The steppers repeat this
		// each time the level changes.
		uiImageMinLevel.TintColour = MenuMode_Helpers.GetRankColor(MenuMode_Helpers.GetRank(workingMinLevel));
		// When editing, the name button's handlers are removed so the name cannot change, and the
		// action button text is left untouched. The change-details requests carry no name.
		if (editingExistingCartel)
		{
			buttonName.RemoveEventHandlers();
			return;
		}
		buttonName.InstallEventHandlers();
		buttonAction.SetText($"{costToCreate}");
	}

	/// <summary>
	/// Each frame, while the motto is being typed, its text is aligned left. It is top-aligned
	/// while it fits the height of its parent and centred once it grows taller.
	/// </summary>
	public void Update()
	{
		if (currentEditTextObject == EditTextObject.Motto)
		{
			UISystemText uISystemText = buttonMotto.GetUISystemText();
			buttonMotto.SetTextHorizontalAlignment(UIElement.HorizontalAlignmentType.Left);
			buttonMotto.SetTextVerticalAlignment((!(uISystemText.RenderSize.height > uISystemText.Parent.FinalRect.height)) ? UIElement.VerticalAlignmentType.Top : UIElement.VerticalAlignmentType.Center);
		}
	}

	public void OnLoseFocus()
	{
		// Finishing with save false drops any keyboard edit in progress. CleanUp does the same and
		// also hides the icon panel.
		MonoSingletonAuto<OSKHelper>.Instance.Finish(save: false);
	}

	public void CleanUp()
	{
		MonoSingletonAuto<OSKHelper>.Instance.Finish(save: false);
		goBrowseIconPanel.SetActive(false);
	}

	private void EditText(EditTextObject textObject)
	{
		// Any keyboard session already running is finished with save before the new target field
		// is recorded below.
		MonoSingletonAuto<OSKHelper>.Instance.Finish(save: true);
		OSKHelper.OSKDelegate oSKOnDisplayText = delegate(string displayText)
		{
			OnOSKDisplayText(displayText);
		};
		OSKHelper.OSKDelegate oSKOnFinalise = delegate(string finalText)
		{
			OnOSKFinalise(finalText);
		};
		OSKHelper.OSKDelegate oSKOnReject = delegate(string finalText)
		{
			OnOSKReject(finalText);
		};
		// The OK callback is routed to OnOSKFinalise as well, so confirming and finalising update
		// the form in the same way.
		OSKHelper.OSKDelegate oSKOnOK = delegate(string finalText)
		{
			OnOSKFinalise(finalText);
		};
		currentEditTextObject = textObject;
		switch (currentEditTextObject)
		{
		case EditTextObject.Motto:
			uiScrollViewerMotto.VerticalScrollBarVisibility = UIScrollViewer.ScrollBarVisibilityType.Disabled;
			// The motto and the name take their length caps from different meta constants; the
			// maximum word length is shared.
			MonoSingletonAuto<OSKHelper>.Instance.BeginEdit(workingMotto, false, false, MetaConstsManager.metaConsts.cartelMaxMottoLength, MetaConstsManager.metaConsts.languageTextEntryMaxWordLength, oSKOnDisplayText, oSKOnFinalise, oSKOnReject, oSKOnOK);
			break;
		case EditTextObject.Name:
			MonoSingletonAuto<OSKHelper>.Instance.BeginEdit(workingName, false, false, MetaConstsManager.metaConsts.cartelMaxNameLength, MetaConstsManager.metaConsts.languageTextEntryMaxWordLength, oSKOnDisplayText, oSKOnFinalise, oSKOnReject, oSKOnOK);
			break;
		default:
			break;
		}
	}

	/// <summary>
	/// Live typing updates only the button text. The working field changes only when the edit is
	/// finalised.
	/// </summary>
	private void OnOSKDisplayText(string displayText)
	{
		switch (currentEditTextObject)
		{
		case EditTextObject.Motto:
			buttonMotto.SetText(displayText);
			break;
		case EditTextObject.Name:
			buttonName.SetText(displayText);
			break;
		default:
			break;
		}
	}

	/// <summary>
	/// Commits the typed text. An empty result shows the placeholder again, and resetting the
	/// target to None stops Update from realigning the motto.
	/// </summary>
	private void OnOSKFinalise(string finalText)
	{
		switch (currentEditTextObject)
		{
		case EditTextObject.Motto:
			workingMotto = finalText;
			buttonMotto.SetText((workingMotto.Length > 0) ? workingMotto : defaultMotto);
			uiScrollViewerMotto.VerticalScrollBarVisibility = UIScrollViewer.ScrollBarVisibilityType.Auto;
			buttonMotto.SetTextHorizontalAlignment(UIElement.HorizontalAlignmentType.Left);
			buttonMotto.SetTextVerticalAlignment(UIElement.VerticalAlignmentType.Top);
			break;
		case EditTextObject.Name:
			workingName = finalText;
			buttonName.SetText((workingName.Length > 0) ? workingName : defaultName);
			break;
		default:
			break;
		}
		currentEditTextObject = EditTextObject.None;
	}

	/// <summary>
	/// Discards the typed text by redrawing the button from the unchanged working value, with the
	/// same placeholder and alignment rules as finalise.
	/// </summary>
	private void OnOSKReject(string finalText)
	{
		switch (currentEditTextObject)
		{
		case EditTextObject.Motto:
			buttonMotto.SetText((workingMotto.Length > 0) ? workingMotto : defaultMotto);
			uiScrollViewerMotto.VerticalScrollBarVisibility = UIScrollViewer.ScrollBarVisibilityType.Auto;
			buttonMotto.SetTextHorizontalAlignment(UIElement.HorizontalAlignmentType.Left);
			buttonMotto.SetTextVerticalAlignment(UIElement.VerticalAlignmentType.Top);
			break;
		case EditTextObject.Name:
			buttonName.SetText((workingName.Length > 0) ? workingName : defaultName);
			break;
		default:
			break;
		}
		currentEditTextObject = EditTextObject.None;
	}

	private void OnClickName(UIControl uiControl)
	{
		// Text editing is ignored while the icon browse panel is open.
		if (!goBrowseIconPanel.activeInHierarchy)
		{
			EditText(EditTextObject.Name);
		}
	}

	/// <summary>
	/// Does not check whether the panel is already open. It commits any text edit, shows the
	/// current icon in the panel header, and outlines the matching browse button white and the
	/// others dark. The panel closes again through OnClickBrowseIcon or CleanUp.
	/// </summary>
	private void OnClickIcon(UIControl uiControl)
	{
		MonoSingletonAuto<OSKHelper>.Instance.Finish(save: true);
		uiImageBrowseIconPanelIcon.AtlasSprite = MenuMode_Helpers.GetCartelIconFromIndex(workingIcon);
		foreach (XUIButton browseIconButton in browseIconButtonList)
		{
			UIButton uIButton = browseIconButton.GetUIButton();
			bool flag = uIButton.UserData == workingIcon;
			UIBorder uIBorder = Helper.FindInChildren<UIBorder>(uIButton, "Border:Outline");
			uIBorder.Colour = (flag ? colorIconPanelSelected : colorIconPanelUnselected);
		}
		goBrowseIconPanel.SetActive(true);
	}

	private void OnClickMotto(UIControl uiControl)
	{
		if (!goBrowseIconPanel.activeInHierarchy)
		{
			EditText(EditTextObject.Motto);
		}
	}

	private void OnClickTypePrevious(UIControl uiControl)
	{
		if (!goBrowseIconPanel.activeInHierarchy)
		{
			MonoSingletonAuto<OSKHelper>.Instance.Finish(save: true);
			// Steps back through the access values. When the underlying value is 0, it wraps
			// around to InviteOnly.
			if (workingAccess != 0)
			{
				workingAccess--;
			}
			else
			{
				workingAccess = MetaCartel.Accessibility.InviteOnly;
			}
			uiTextBlockType.TextManagerMessage = MenuMode_Helpers.GetCartelAccessibilityAsManagedText(workingAccess);
		}
	}

	private void OnClickTypeNext(UIControl uiControl)
	{
		if (!goBrowseIconPanel.activeInHierarchy)
		{
			MonoSingletonAuto<OSKHelper>.Instance.Finish(save: true);
			// Steps forward through the access values. From InviteOnly it wraps to AnyoneCanJoin,
			// so the next and previous buttons form one cycle.
			if (workingAccess != MetaCartel.Accessibility.InviteOnly)
			{
				workingAccess++;
			}
			else
			{
				workingAccess = MetaCartel.Accessibility.AnyoneCanJoin;
			}
			uiTextBlockType.TextManagerMessage = MenuMode_Helpers.GetCartelAccessibilityAsManagedText(workingAccess);
		}
	}

	private void OnClickMinLevelPrevious(UIControl uiControl)
	{
		if (!goBrowseIconPanel.activeInHierarchy)
		{
			MonoSingletonAuto<OSKHelper>.Instance.Finish(save: true);
			// Wraps at the lower bound. For example, with a minimum of 5 and a maximum of 50,
			// pressing previous at 5 gives 50.
			if (workingMinLevel > MetaConstsManager.metaConsts.cartelCreateMinPlayerLevel)
			{
				workingMinLevel--;
			}
			else
			{
				workingMinLevel = MetaConstsManager.metaConsts.cartelCreateMaxPlayerLevel;
			}
			uiTextBlockMinLevel.Text = $"{workingMinLevel}";
			uiImageMinLevel.TintColour = MenuMode_Helpers.GetRankColor(MenuMode_Helpers.GetRank(workingMinLevel));
		}
	}

	private void OnClickMinLevelNext(UIControl uiControl)
	{
		if (!goBrowseIconPanel.activeInHierarchy)
		{
			MonoSingletonAuto<OSKHelper>.Instance.Finish(save: true);
			// Wraps at the upper bound: pressing next at the maximum returns to the configured
			// minimum.
			if (workingMinLevel < MetaConstsManager.metaConsts.cartelCreateMaxPlayerLevel)
			{
				workingMinLevel++;
			}
			else
			{
				workingMinLevel = MetaConstsManager.metaConsts.cartelCreateMinPlayerLevel;
			}
			uiTextBlockMinLevel.Text = $"{workingMinLevel}";
			uiImageMinLevel.TintColour = MenuMode_Helpers.GetRankColor(MenuMode_Helpers.GetRank(workingMinLevel));
		}
	}

	private void OnClickMinTrophyPrevious(UIControl uiControl)
	{
		if (!goBrowseIconPanel.activeInHierarchy)
		{
			MonoSingletonAuto<OSKHelper>.Instance.Finish(save: true);
			int cartelCreateMinTrophyStep = MetaConstsManager.metaConsts.cartelCreateMinTrophyStep;
			// The configured step must be nonzero for the modulus to work. A value that is not a
			// multiple of the step is first rounded down to one. For example, with a step of 100,
			// 250 becomes 200, and a further press gives 100.
			if (workingMinTrophy % cartelCreateMinTrophyStep != 0)
			{
				workingMinTrophy = workingMinTrophy / cartelCreateMinTrophyStep * cartelCreateMinTrophyStep;
			}
			else
			{
				workingMinTrophy -= cartelCreateMinTrophyStep;
			}
			// Falling below the configured minimum wraps to the maximum. The minimum and maximum
			// need not be multiples of the step; the next press snaps the value onto the step
			// grid.
			if (workingMinTrophy < MetaConstsManager.metaConsts.cartelCreateMinPlayerTrophy)
			{
				workingMinTrophy = MetaConstsManager.metaConsts.cartelCreateMaxPlayerTrophy;
			}
			uiTextBlockMinTrophy.Text = $"{workingMinTrophy}";
		}
	}

	private void OnClickMinTrophyNext(UIControl uiControl)
	{
		if (!goBrowseIconPanel.activeInHierarchy)
		{
			MonoSingletonAuto<OSKHelper>.Instance.Finish(save: true);
			int cartelCreateMinTrophyStep = MetaConstsManager.metaConsts.cartelCreateMinTrophyStep;
			// Rounds up to the next multiple, or adds one step if the value is already a multiple.
			// With a step of 100, 250 becomes 300, and 300 becomes 400.
			if (workingMinTrophy % cartelCreateMinTrophyStep != 0)
			{
				workingMinTrophy = (workingMinTrophy / cartelCreateMinTrophyStep + 1) * cartelCreateMinTrophyStep;
			}
			else
			{
				workingMinTrophy += cartelCreateMinTrophyStep;
			}
			// Going past the maximum wraps to the configured minimum.
			if (workingMinTrophy > MetaConstsManager.metaConsts.cartelCreateMaxPlayerTrophy)
			{
				workingMinTrophy = MetaConstsManager.metaConsts.cartelCreateMinPlayerTrophy;
			}
			uiTextBlockMinTrophy.Text = $"{workingMinTrophy}";
		}
	}

	/// <summary>
	/// On success, dismisses the wait dialog shown by OnClickAction and returns to the previous
	/// menu mode. On error, only the server error handler is called.
	/// </summary>
	private void OnServerResponseRequestChangeCartelDetails(bool errorOccurred)
	{
		if (!errorOccurred)
		{
			UIHelper.DismissServerWaitDialog();
			MenuController.TransitionToPreviousMode();
		}
		else
		{
			ServerErrorHandler.ProcessServerError();
		}
	}

	private void OnServerResponseRequestCreateCartel(bool errorOccurred)
	{
		// The wait dialog is dismissed and the top strip resumed on both outcomes, matching the
		// suspend in OnClickAction.
		UIHelper.DismissServerWaitDialog();
		ModalTopStripDialog.ResumeUpdate();
		if (!errorOccurred)
		{
			MenuController.TransitionToPreviousMode();
			// The cash and gold figures come from values cached in MenuMode_Helpers, which are
			// also used for the analytics calls on cancel and reject.
			MonoSingletonAuto<AnalyticsDataManager>.Instance.SpendCash(MenuMode_Helpers.cachedPurchaseCost_CashSpent);
			MonoSingletonAuto<AnalyticsDataManager>.Instance.SpendGold(MenuMode_Helpers.cachedPurchaseCost_GoldSpent);
			MonoSingletonAuto<AnalyticsDataManager>.Instance.PlayerCreatesCartel(MenuMode_Helpers.cachedPurchaseCost_CashSpent, MenuMode_Helpers.cachedPurchaseCost_GoldSpent);
		}
		else
		{
			OnCartelCreatedAnalytics(AnalyticsDataManager.ItemPurchaseErrorCodes.Rejected);
			ServerErrorHandler.ProcessServerError();
		}
	}

	private void OnCartelCreatedAnalytics(AnalyticsDataManager.ItemPurchaseErrorCodes errorCode)
	{
		// The server error string is fetched only for a rejected purchase; a cancelled one logs an
		// empty reason.
		string reason = (errorCode == AnalyticsDataManager.ItemPurchaseErrorCodes.Rejected) ? MonoSingletonAuto<ServerDataManager>.Instance.GetErrorString() : string.Empty;
		MonoSingletonAuto<AnalyticsDataManager>.Instance.PlayerPurchasesItem(errorCode, reason, "Create_Cartel", string.Empty, 1, MenuMode_Helpers.cachedPurchaseCost_CashSpent, MenuMode_Helpers.cachedPurchaseCost_GoldSpent, 0, false);
	}

	/// <summary>
	/// Callback of the cash purchase started in OnClickAction. If the purchase is not cancelled, it
	/// sends the trophy-based or level-based create request, and the top strip is resumed later in
	/// the server response. If it is cancelled, it logs the cancel and resumes the strip at once.
	/// </summary>
	private void OnCartelCreatedDelegate(bool purchaseCancelled)
	{
		if (!purchaseCancelled)
		{
			UIHelper.ShowServerWaitDialog();
			MonoSingletonAuto<AnalyticsDataManager>.Instance.PrepareForEvents();
			if (MetaConstsManager.metaConsts.cartelLimitEntryByTrophy)
			{
				MonoSingletonAuto<ProfileManager>.Instance.RequestCreateCartel2(workingName, workingMotto, workingIcon, workingAccess, workingMinTrophy, OnServerResponseRequestCreateCartel);
			}
			else
			{
				MonoSingletonAuto<ProfileManager>.Instance.RequestCreateCartel(workingName, workingMotto, workingIcon, workingAccess, workingMinLevel, OnServerResponseRequestCreateCartel);
			}
		}
		else
		{
			OnCartelCreatedAnalytics(AnalyticsDataManager.ItemPurchaseErrorCodes.Cancelled);
			ModalTopStripDialog.ResumeUpdate();
		}
	}

	private void OnClickAction(UIControl uiControl)
	{
		// Every action is ignored while the icon panel is open.
		if (goBrowseIconPanel.activeInHierarchy)
		{
			return;
		}
		MonoSingletonAuto<OSKHelper>.Instance.Finish(save: true);
		// The trimmed values are stored back into the working fields, so a name or motto that is
		// only whitespace counts as blank.
		workingName = workingName.Trim();
		workingMotto = workingMotto.Trim();
		// The name is checked before the motto, so at most one blank-field dialog is shown. If the
		// dialog object is not found or its camera cannot be set, the click does nothing.
		if (workingName.Length == 0)
		{
			ModalDialog modalDialog = ModalDialog.FindDialogObject("UIRoot:Dialog");
			if (modalDialog != null && modalDialog.SetDialogCamera(MenuController.CurrentPrimaryMenuScene()))
			{
				modalDialog.SetActionHandler(null, true);
				modalDialog.SetCloseHandler(null, true);
				modalDialog.InvokeDialogForText(TextManager.Msg("CARTEL_BlankName_Title"), TextManager.Msg("CARTEL_BlankName_Message"), TextManager.Msg("CARTEL_BlankName_ButtonText"));
			}
		}
		else if (workingMotto.Length == 0)
		{
			ModalDialog modalDialog2 = ModalDialog.FindDialogObject("UIRoot:Dialog");
			if (modalDialog2 != null && modalDialog2.SetDialogCamera(MenuController.CurrentPrimaryMenuScene()))
			{
				modalDialog2.SetActionHandler(null, true);
				modalDialog2.SetCloseHandler(null, true);
				modalDialog2.InvokeDialogForText(TextManager.Msg("CARTEL_BlankMotto_Title"), TextManager.Msg("CARTEL_BlankMotto_Message"), TextManager.Msg("CARTEL_BlankMotto_ButtonText"));
			}
		}
		else if (editingExistingCartel)
		{
			UIHelper.ShowServerWaitDialog();
			if (MetaConstsManager.metaConsts.cartelLimitEntryByTrophy)
			{
				MonoSingletonAuto<ProfileManager>.Instance.RequestChangeCartelDetails2(workingMotto, workingIcon, workingAccess, workingMinTrophy, OnServerResponseRequestChangeCartelDetails);
			}
			else
			{
				MonoSingletonAuto<ProfileManager>.Instance.RequestChangeCartelDetails(workingMotto, workingIcon, workingAccess, workingMinLevel, OnServerResponseRequestChangeCartelDetails);
			}
		}
		else
		{
			// Creating suspends the top strip until the purchase callback or the server response
			// resumes it. The cartel-join tutorial is also cleared before the purchase starts.
			ModalTopStripDialog.SuspendUpdate();
			if (UITutorialArrowHelpers.tutorialType == UITutorialArrowHelpers.TutorialType.CartelMansionBuilt_Join)
			{
				UITutorialArrowHelpers.tutorialType = UITutorialArrowHelpers.TutorialType.None;
			}
			MenuMode_Helpers.AttemptPurchaseWithCash(costToCreate, OnCartelCreatedDelegate);
		}
	}

	private void OnClickBrowseIcon(UIControl uiControl)
	{
		// Reads the index stored in UserData by Bind, shows that icon, and closes the panel, which
		// re-enables the other handlers.
		workingIcon = (uiControl as UIButton).UserData;
		uiImageIcon.AtlasSprite = MenuMode_Helpers.GetCartelIconFromIndex(workingIcon);
		goBrowseIconPanel.SetActive(false);
	}

	/// <summary>
	/// Target of the on-screen keyboard callbacks; None means no text field is being edited.
	/// </summary>
	private enum EditTextObject
	{
		None,
		Name,
		Motto
	}
}

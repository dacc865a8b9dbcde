/*
 * A menu mode that shows one of three page layouts (a single-button page, a two-button page or a
 * text-input page) under a shared header, with every string looked up from a message-key prefix.
 * Its main flow is a one-time two-step feedback prompt: the static entry point marks it as seen in
 * PlayerPrefs, fills the two-button page and stores the next steps in the onComplete and onCancel
 * delegates, which the button click handlers call. Each answer either swaps in the next pair of
 * delegates or returns to the main menu. Awake binds the buttons and hides every page once; Begin
 * installs the button handlers and sets up the cameras, and End removes the handlers. The input
 * page drives an on-screen keyboard helper whose callbacks keep the field's text, alignment and
 * colour up to date.
 */
using UnityEngine;
using System;


public sealed class MenuMode_TutorialPage : MenuMode
{
	/// <summary>
	/// Only the mode's own scene is needed.
	/// </summary>
	protected override string[] DoEnumerateScenes()
	{
		return new string[] { modeScene };
	}

	public static readonly string modeScene = "MenuScene_TutorialPage";

	/// <summary>
	/// Returns true only on the first call, when the prompt is shown. The flag is written before
	/// the page appears, so the prompt is never offered again, even if the player leaves partway.
	/// For example, the first call finds no key, sets it, shows page one and returns true, and any
	/// later call returns false straight away.
	/// </summary>
	public static bool DoMarmitePrompt()
	{
		if (PlayerPrefs.HasKey("UI_MarmitePrompt_Seen"))
			return false;
		PlayerPrefs.SetString("UI_MarmitePrompt_Seen", "YES");
		// The `as` cast gives null if the instance registered for tutorialPage is not this class,
		// and the next line would then throw.
		MenuMode_TutorialPage menu = MonoSingleton<MenuController>.Instance.RawLogicMode(MenuController.MenuModes.tutorialPage) as MenuMode_TutorialPage;
		menu.DoMarmitePrompt_Page1();
		return true;
	}

	private void DoMarmitePrompt_Page1()
	{
		// The page is filled before any transition, so it is ready when the mode begins. The
		// transition is skipped when this mode is already current.
		this.PopulateGenericTwoButton("TUTORIAL_MarmitePrompt1");
		// These two delegates are what the two-button page's Action and ActionCancel buttons call.
		// Each step overwrites them, so the buttons always act on the page shown last.
		this.onComplete = new System.Action(this.DoMarmitePrompt_Page1_LoveIt);
		this.onCancel = new System.Action(this.DoMarmitePrompt_Page1_HateIt);
		if (MenuController.GetMode() != MenuController.MenuModes.tutorialPage)
		{
			MenuController.TransitionToMode(MenuController.MenuModes.tutorialPage);
		}
	}

	private void DoMarmitePrompt_Page1_LoveIt()
	{
		// This is the positive branch: it records the answer, then asks about rating. No mode
		// check is needed because it is only reached from the page already on screen.
		MonoSingletonAuto<AnalyticsDataManager>.Instance.MarmiteTest(true);

		this.PopulateGenericTwoButton("TUTORIAL_MarmitePrompt2");
		this.onComplete = new System.Action(this.DoMarmitePrompt_LoveIt_WillRate);
		this.onCancel = new System.Action(this.DoMarmitePrompt_LoveIt_WontRate);
	}
	private void DoMarmitePrompt_LoveIt_WillRate()
	{
		// Releases the player's craft characters before opening the store review page, then
		// returns to the main menu.
		MonoSingletonAuto<PlayerManager>.Instance.ReleaseAllCraftCharacters();
		EtceteraAndroid.openReviewPageInPlayStore(false);
		MenuController.TransitionToMode(MenuController.MenuModes.mainMenu);
	}
	private void DoMarmitePrompt_LoveIt_WontRate()
	{
		MenuController.TransitionToMode(MenuController.MenuModes.mainMenu);
	}

	private void DoMarmitePrompt_Page1_HateIt()
	{
		// This is the negative branch: it records the answer, then offers feedback, using the same
		// mode guard as page one.
		MonoSingletonAuto<AnalyticsDataManager>.Instance.MarmiteTest(false);

		this.PopulateGenericTwoButton("TUTORIAL_MarmitePrompt3");
		this.onComplete = new System.Action(this.DoMarmitePrompt_HateIt_WillFeedback);
		this.onCancel = new System.Action(this.DoMarmitePrompt_HateIt_WontFeedback);
		if (MenuController.GetMode() != MenuController.MenuModes.tutorialPage)
		{
			MenuController.TransitionToMode(MenuController.MenuModes.tutorialPage);
		}
	}
	private void DoMarmitePrompt_HateIt_WillFeedback()
	{
		// Opens the feedback screen, then returns to the main menu whatever the player does there.
		HockeyAppAndroid.ShowFeedbackActivity();
		MenuController.TransitionToMode(MenuController.MenuModes.mainMenu);
	}
	private void DoMarmitePrompt_HateIt_WontFeedback()
	{
		MenuController.TransitionToMode(MenuController.MenuModes.mainMenu);
	}

	/// <summary>
	/// Shared by all three pages: the generic and input Action buttons call onComplete, and the
	/// two-button cancel calls onCancel. They must be assigned before a page's buttons can be
	/// clicked.
	/// </summary>
	private System.Action onComplete;
	private System.Action onCancel;

	// Menu.

	private UITextBlock uiTextBlockHeader;

	private GameObject goPageGeneric;
	private XUIButton buttonGenericAction = new XUIButton();
	private UITextBlock uiTextBlockGenericDesc;

	private GameObject goPageGenericTwoButton;
	private XUIButton buttonGenericTwoButtonAction = new XUIButton();
	private XUIButton buttonGenericTwoButtonActionCancel = new XUIButton();
	private UITextBlock uiTextBlockGenericTwoButtonDesc;

	private GameObject goPageInput;
	private string inputText = string.Empty;
	private string inputTextPrompt = string.Empty;
	private XUIButton buttonInputAction = new XUIButton();
	private XUIButton buttonInputText = new XUIButton();
	private UITextBlock uiTextBlockInputDesc;
	/// <summary>
	/// Grey is used for the prompt and for committed text, and white while the keyboard is editing.
	/// </summary>
	private readonly Color textColourDefault = new Color32(0x60, 0x60, 0x60, 0xff);
	private readonly Color textColourInMessage = new Color32(0xff, 0xff, 0xff, 0xff);


	// Initialisation:

	public override void Awake(MenuController menuController)
	{
		base.Awake(menuController);

		// Every lookup below goes by child object name, so the scene hierarchy must use these
		// exact names.
		GameObject sceneRootNode = MenuController.GetSceneRootNode(modeScene);
		uiTextBlockHeader = Helper.FindInChildren<UITextBlock>(sceneRootNode, "TextBlock: Header");

		goPageGeneric = Helper.FindInChildren(sceneRootNode, "Grid: Generic");
		uiTextBlockGenericDesc = Helper.FindInChildren<UITextBlock>(goPageGeneric, "TextBlock: Desc");
		buttonGenericAction.Bind(
			Helper.FindInChildren<UIButton>(goPageGeneric, "Button: Action"),
			OnClickGenericAction,
			XUIButton.StateType.AnimateBorderColours);

		goPageGenericTwoButton = Helper.FindInChildren(sceneRootNode, "Grid: Generic two button");
		uiTextBlockGenericTwoButtonDesc = Helper.FindInChildren<UITextBlock>(goPageGenericTwoButton, "TextBlock: Desc");
		buttonGenericTwoButtonAction.Bind(
			Helper.FindInChildren<UIButton>(goPageGenericTwoButton, "Button: Action"),
			OnClickGenericTwoButtonAction,
			XUIButton.StateType.AnimateBorderColours);
		buttonGenericTwoButtonActionCancel.Bind(
			Helper.FindInChildren<UIButton>(goPageGenericTwoButton, "Button: ActionCancel"),
			OnClickGenericTwoButtonActionCancel,
			XUIButton.StateType.AnimateBorderColours);

		goPageInput = Helper.FindInChildren(sceneRootNode, "Grid: Input");
		uiTextBlockInputDesc = Helper.FindInChildren<UITextBlock>(goPageInput, "TextBlock: Desc");
		buttonInputAction.Bind(
			Helper.FindInChildren<UIButton>(goPageInput, "Button: Action"),
			OnClickInputAction,
			XUIButton.StateType.AnimateBorderColours);
		buttonInputText.Bind(
			Helper.FindInChildren<UIButton>(goPageInput, "Button: Text"),
			OnClickInputText,
			XUIButton.StateType.AnimateBorderColours);

		// All pages start hidden; each Populate method later shows exactly one of them.
		goPageGeneric.SetActive(false);
		goPageGenericTwoButton.SetActive(false);
		goPageInput.SetActive(false);

		// Token delegates are registered once here rather than on every Begin.
		RegisterTextTokenDelegates();
	}

	public override void Begin(MenuController menuController, int prevMode)
	{
		base.Begin(menuController, prevMode);

		// Install event listeners.
		RegisterEventListeners();

		InitMenuScene(menuController);

		// Buttons become clickable only after the scene camera and UI root have been set up.
		AddButtonHandlers();

		// The top strip is shown and the bottom strip hidden while this mode is active; End
		// re-enables the bottom strip.
		ModalTopStripDialog.Enable();
		ModalBottomStripDialog.Disable();

		MenuController.EnableSkyboxCamera(true);
		MenuController.ForceUIRootUpdate(modeScene);
	}

	public override void Update(MenuController menuController)
	{
		base.Update(menuController);

		// The tutorial arrow points at the text field while it is empty and moves to the action
		// button once any text is held. For example, "" tracks the field and "Sam" tracks the
		// button.
		if (UITutorialArrowHelpers.GetFocusOn_Tutorial_TextInput())
		{
			if (inputText.Length == 0)
				UITutorialArrow.Track(buttonInputText.GetUIButton(), UITutorialArrow.Position.Above, UITutorialArrow.ZTrack.Relative, 10);
			else
				UITutorialArrow.Track(buttonInputAction.GetUIButton(), UITutorialArrow.Position.Above, UITutorialArrow.ZTrack.Relative, 10);
		}
	}

	/// <summary>
	/// Mirrors Begin by removing the handlers installed there, so clicks after leaving do not reach
	/// this mode.
	/// </summary>
	public override void End(MenuController menuController, int nextMode)
	{
		ModalTopStripDialog.HideBackButton();
		ModalBottomStripDialog.Enable();

		RemoveButtonHandlers();

		RemoveEventListeners();
	}

	// Button interfacing:

	private void AddButtonHandlers()
	{
		buttonGenericAction.InstallEventHandlers();
		buttonGenericTwoButtonAction.InstallEventHandlers();
		buttonGenericTwoButtonActionCancel.InstallEventHandlers();
		buttonInputAction.InstallEventHandlers();
		buttonInputText.InstallEventHandlers();
	}

	private void RemoveButtonHandlers()
	{
		buttonGenericAction.RemoveEventHandlers();
		buttonGenericTwoButtonAction.RemoveEventHandlers();
		buttonGenericTwoButtonActionCancel.RemoveEventHandlers();
		buttonInputAction.RemoveEventHandlers();
		buttonInputText.RemoveEventHandlers();
	}

	private void OnClickGenericAction(UIControl uiControl)
	{
		onComplete();
	}

	private void OnClickGenericTwoButtonAction(UIControl uiControl)
	{
		onComplete();
	}

	private void OnClickGenericTwoButtonActionCancel(UIControl uiControl)
	{
		onCancel();
	}

	private void OnClickInputAction(UIControl uiControl)
	{
		// Closes the keyboard and commits the edit first, so inputText holds the final value
		// before it is checked.
		MonoSingletonAuto<OSKHelper>.Instance.Finish(true);

		// Whitespace-only input does nothing: "  " trims to "" and onComplete is not called. The
		// trimmed value is also kept.
		inputText = inputText.Trim();

		if (inputText.Length > 0)
		{
			onComplete();
		}
	}

	private void OnClickInputText(UIControl uiControl)
	{
		// Clicks are ignored while a keyboard session is already open, so no second edit begins.
		if (MonoSingletonAuto<OSKHelper>.Instance.GetIsActive())
			return;

		UISystemText uiSystemText = buttonInputText.GetUISystemText();
		uiSystemText.Text = inputText;
		uiSystemText.HorizontalAlignment = UIElement.HorizontalAlignmentType.Left;
		uiSystemText.FontColour = this.textColourInMessage;

		OSKHelper.OSKDelegate onOSKDisplayText = delegate(string displayText)
		{ OnOSKDisplayText(displayText); };
		OSKHelper.OSKDelegate onOSKFinalise = delegate(string finalText)
		{ OnOSKFinalise(finalText); };
		OSKHelper.OSKDelegate onOSKRejected = delegate(string finalText)
		{ OnOSKReject(finalText); };
		// Pressing enter is handled the same as finalising.
		OSKHelper.OSKDelegate onOSKReceivedEnter = delegate(string finalText)
		{ OnOSKFinalise(finalText); };

		// Length limits come from the meta constants for player name length and word length.
		MonoSingletonAuto<OSKHelper>.Instance.BeginEdit(
			inputText,
			false,
			false,
			MetaConstsManager.metaConsts.playerMaxNameLength,
			MetaConstsManager.metaConsts.languageTextEntryMaxWordLength,
			onOSKDisplayText,
			onOSKFinalise,
			onOSKRejected,
			onOSKReceivedEnter);
	}

	public void PerformOnGUI()
	{
		MenuController.OnGUI_TestDebugMenu(MenuController.MenuModes.mainMenu);
	}

	// Menu Scene Management:

	private void InitMenuScene(MenuController menuController)
	{
		// Every camera is turned off first, so only this scene's camera renders.
		MenuController.DisableAllCameras();

		Camera cameraScene = MenuController.GetSceneCamera(modeScene);
		cameraScene.GetComponent<Camera>().enabled = true;

		MenuController.SetUIRootCamera(modeScene);
	}

	private void PopulateGeneric(string prefix)
	{
		// Keys are the prefix plus a suffix; for example, the prefix "P" reads "P_Title", "P_Desc"
		// and "P_Action".
		this.PopulateGeneric(
			TextManager.TokenisedMsg(prefix + "_Title"),
			TextManager.TokenisedMsg(prefix + "_Desc"),
			TextManager.TokenisedMsg(prefix + "_Action"));
	}

	/// <summary>
	/// The header is shared by all layouts; the other two pages are hidden so that only this one
	/// shows.
	/// </summary>
	private void PopulateGeneric(string title, string description, string buttonText)
	{
		uiTextBlockHeader.Text = title;
		goPageGenericTwoButton.SetActive(false);
		goPageInput.SetActive(false);
		goPageGeneric.SetActive(true);
		uiTextBlockGenericDesc.Text = description;
		buttonGenericAction.SetText(buttonText);
	}

	private void PopulateGenericTwoButton(string prefix)
	{
		// Adds the "_ActionCancel" key for the second button's label.
		this.PopulateGenericTwoButton(
			TextManager.TokenisedMsg(prefix + "_Title"),
			TextManager.TokenisedMsg(prefix + "_Desc"),
			TextManager.TokenisedMsg(prefix + "_Action"),
			TextManager.TokenisedMsg(prefix + "_ActionCancel"));
	}

	private void PopulateGenericTwoButton(string title, string description, string buttonText, string cancelButtonText)
	{
		uiTextBlockHeader.Text = title;
		goPageGeneric.SetActive(false);
		goPageInput.SetActive(false);
		goPageGenericTwoButton.SetActive(true);
		uiTextBlockGenericTwoButtonDesc.Text = description;
		buttonGenericTwoButtonAction.SetText(buttonText);
		buttonGenericTwoButtonActionCancel.SetText(cancelButtonText);
	}

	private void PopulateInput(string prefix)
	{
		this.PopulateInput(
			TextManager.TokenisedMsg(prefix + "_Title"),
			TextManager.TokenisedMsg(prefix + "_Desc"),
			TextManager.TokenisedMsg(prefix + "_NamePrompt"),
			TextManager.TokenisedMsg(prefix + "_Action"));
	}

	private void PopulateInput(string title, string description, string namePrompt, string buttonText)
	{
		uiTextBlockHeader.Text = title;
		goPageGeneric.SetActive(false);
		goPageGenericTwoButton.SetActive(false);
		goPageInput.SetActive(true);
		uiTextBlockInputDesc.Text = description;
		buttonInputAction.SetText(buttonText);
		// Each time the page is filled, any earlier entry is cleared, so the field shows the grey
		// prompt until text is committed.
		inputText = string.Empty;
		inputTextPrompt = namePrompt;

		UISystemText uiSystemText = buttonInputText.GetUISystemText();
		uiSystemText.Text = GetUIInputText();
		uiSystemText.HorizontalAlignment = UIElement.HorizontalAlignmentType.Left;
		uiSystemText.FontColour = this.textColourDefault;
	}

	/// <summary>
	/// Shows the committed text, or the prompt when nothing has been entered yet.
	/// </summary>
	private string GetUIInputText()
	{
		return (inputText.Length > 0) ? inputText : inputTextPrompt;
	}

	/// <summary>
	/// Called as the keyboard text changes; the text is shown as typed, without being stored in
	/// inputText.
	/// </summary>
	private void OnOSKDisplayText(string displayText)
	{
		UISystemText uiSystemText = buttonInputText.GetUISystemText();
		uiSystemText.Text = displayText;

		// Overflow, so align to the right for final OSK text entry.
		if (uiSystemText.RenderSize.width > uiSystemText.Parent.FinalRect.width)
		{
			uiSystemText.HorizontalAlignment = UIElement.HorizontalAlignmentType.Right;
		}
		else
		{
			uiSystemText.HorizontalAlignment = UIElement.HorizontalAlignmentType.Left;
		}
	}

	private void OnOSKFinalise(string finalText)
	{
		// An empty final text brings the prompt back on the next line.
		inputText = finalText;

		UISystemText uiSystemText = buttonInputText.GetUISystemText();
		uiSystemText.Text = GetUIInputText();
		uiSystemText.HorizontalAlignment = UIElement.HorizontalAlignmentType.Left;
		uiSystemText.FontColour = this.textColourDefault;
	}

	private void OnOSKReject(string finalText)
	{
		// A rejected edit leaves inputText as it was and only restores the earlier display and
		// colour.
		UISystemText uiSystemText = buttonInputText.GetUISystemText();
		uiSystemText.Text = GetUIInputText();
		uiSystemText.HorizontalAlignment = UIElement.HorizontalAlignmentType.Left;
		uiSystemText.FontColour = this.textColourDefault;
	}

	private void RegisterEventListeners()
	{

	}

	private void RemoveEventListeners()
	{

	}

	// ######################### TOKENS #########################

	private void RegisterTextTokenDelegates()
	{
		// The token resolves to the localised name of the player's home state, or to an empty
		// string when the index is negative.
		TextManager.RegisterTokenDelegate("<HOMESTATE>",
			new TextManager.TokenDelegate((string token, string key) =>
			{
				int stateIndex = PlayerMapManager.GetHomeStateIndex();
				if (stateIndex >= 0)
					return MapPlotData.GetLocalisedName(stateIndex);
				else
					return string.Empty;
			}));
	}
}

/*
 * Drives a scripted tutorial speech dialog and the chains of tutorial steps that open it. The
 * static Open… methods find the one dialog object named "UIRoot:TutorialDialog", turn a
 * localisation key into text split into pages, store the callbacks and start an animation mode.
 * Update counts a per-instance timer down and moves through the scroll-on, bubble and scroll-off
 * states held in the static gMode. Taps advance pages only while no animation runs; the last page
 * then changes the arrow tutorial and closes, runs a completion callback, reveals a name-entry
 * grid or enables yes/no buttons. Each Do… step sets UITutorialArrowHelpers.tutorialType, opens a
 * speech whose completion callback is the next step, and often consumes the matching
 * TutorialEventManager event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZALVATIA;
using UnityEngine;

public sealed class TutorialDialog : MonoBehaviour
{
	private UIGrid uiGridRoot;

	/// <summary>
	/// Text block that shows the current page; Update's bubbleOff branch writes each new page into
	/// it.
	/// </summary>
	private UITextBlock uiTextBlockMessage;

	private UIGrid uiButtonGrid;

	/// <summary>
	/// Name-entry grid; every Invoke… method hides it, and only ShowUIInput makes it visible, once
	/// an input dialog reaches its last page.
	/// </summary>
	private UIGrid uiGridInput;

	private UITextBlock uiTextInputButton;

	private UITextBlock uiTextYesButton;

	private UITextBlock uiTextNoButton;

	/// <summary>
	/// UIRoot on this same GameObject; its Activate, Deactivate and Modal members are what show the
	/// dialog, hide it and make it modal.
	/// </summary>
	private UIRoot uiDialogRoot;

	/// <summary>
	/// True between an Invoke… call and DismissDialogI; OnAndroidBackButton reads it during the
	/// choose-state step to decide whether back opens the quit dialog.
	/// </summary>
	private bool isShowing;

	/// <summary>
	/// Name typed with the on-screen keyboard; OnOSKFinalise sets it, OnClickInputAction trims it,
	/// and DoSelectHomeState_ChooseNameEnd sends it as the new profile name.
	/// </summary>
	private string inputText = string.Empty;

	/// <summary>
	/// Prompt text shown in the name field while inputText is empty.
	/// </summary>
	private string inputTextPrompt = string.Empty;

	private readonly Color textColourDefault = new Color32(byte.MaxValue, byte.MaxValue, byte.MaxValue, byte.MaxValue);

	private readonly Color textColourInMessage = new Color32(byte.MaxValue, byte.MaxValue, byte.MaxValue, byte.MaxValue);

	/// <summary>
	/// Plays the named animation ranges for scrolling the dialog on and off and for swapping speech
	/// bubbles.
	/// </summary>
	private TimelineController timelineController;

	/// <summary>
	/// Static, so the static entry points such as IsActiveCheap and CloseTutorialDialog can read
	/// the animation state without finding the object; it is shared by every TutorialDialog
	/// instance, while the timer below belongs to each instance.
	/// </summary>
	private static GMode gMode;

	/// <summary>
	/// Seconds left in the current timed mode; Update acts only when it falls from above zero to
	/// zero or below, and zero means no timed transition is pending.
	/// </summary>
	private float gModeTimer;

	/// <summary>
	/// Called by the input action button, and only once the trimmed name is non-empty.
	/// </summary>
	private Action onUIInput;

	/// <summary>
	/// Run by OnClickDialog whenever a tap leaves the index on the last page; only
	/// InvokeDialogInput sets it, to ShowUIInput, and the other Invoke methods and EnableSelection
	/// clear it.
	/// </summary>
	private Action onLastLine;

	/// <summary>
	/// Run when the dialog is tapped while it is on its last page; in the Do… chains it is usually
	/// the next step.
	/// </summary>
	private Action onComplete;

	private Action onYes;

	private Action onNo;

	/// <summary>
	/// One-shot back-button handler for selection dialogs; it is cleared after running, so a second
	/// back press falls through to the tap behaviour.
	/// </summary>
	private Action onBack;

	/// <summary>
	/// Run once by Update when a waitMainMenu dialog sees that the main menu is active.
	/// </summary>
	private Action onModeAction;

	/// <summary>
	/// Run once after the scroll-off animation ends and the dialog is dismissed, then cleared.
	/// </summary>
	private Action onScrollOff;

	private UISystemText uiTextInputPrompt;

	private UITextBlock uiTextBlockInputDesc;

	private UIGrid uiGridYesNo;

	/// <summary>
	/// Arrow tutorial mode applied on the last-page tap; Undefined means none is applied and the
	/// dialog stays open for onComplete to close.
	/// </summary>
	private UITutorialArrowHelpers.TutorialType nextMode = UITutorialArrowHelpers.TutorialType.Undefined;

	/// <summary>
	/// Pages of the current message, produced by ParseMessage.
	/// </summary>
	private string[] dialogMsgs;

	/// <summary>
	/// Index of the page being shown; OnClickDialog moves it on and Update's bubbleOff branch
	/// displays dialogMsgs at this index.
	/// </summary>
	private int dialogMsgIndex;

	/// <summary>
	/// Marks a yes/no dialog so that Update reveals the yes/no buttons when the bubble animation
	/// reaches the last page.
	/// </summary>
	private bool selectionDialog;

	/// <summary>
	/// Lets only the first yes or no press act; OnClickYes and OnClickNo clear it before calling
	/// back, and the selection setup sets it again.
	/// </summary>
	private bool yesNoEnabled;

	/// <summary>
	/// These four static flags make the job, after-mission-2, upgrade-weapon and
	/// customize-character intros show their speech once; Start resets all four, while
	/// shownMaxCashTutorial is reset only by ResetMaxCashTutorial.
	/// </summary>
	private static bool doneHomeStateJobIntro;

	private static bool doneAfterMission2Intro;

	private static bool doneUpgradeWeaponIntro;

	private static bool doneCustomizeCharacterIntro;

	private static bool shownMaxCashTutorial;

	/// <summary>
	/// Each wrapper pairs a UI button with its click handler; Start binds them, and
	/// AddButtonHandlers and RemoveButtonHandlers attach and detach the events.
	/// </summary>
	private XUIButton buttonInputAction = new XUIButton();

	private XUIButton buttonInputText = new XUIButton();

	private XUIButton buttonDialog = new XUIButton();

	private XUIButton buttonFullScreen = new XUIButton();

	private XUIButton buttonYes = new XUIButton();

	private XUIButton buttonNo = new XUIButton();

	/// <summary>
	/// Resolves child elements by their scene names and binds the six buttons. Both the dialog
	/// button and the full-screen button route to OnClickDialog, so a tap on either advances the
	/// text. The yes and no label blocks are searched under the buttons bound just before, so those
	/// Bind calls have to come first.
	/// </summary>
	private void Start()
	{
		uiDialogRoot = GetComponent<UIRoot>();
		uiGridRoot = Helper.FindInChildren<UIGrid>(base.gameObject, "Grid:Root");
		uiTextBlockMessage = Helper.FindInChildren<UITextBlock>(base.gameObject, "TextBlock: Prompt");
		uiButtonGrid = Helper.FindInChildren<UIGrid>(base.gameObject, "Grid: Button");
		uiGridInput = Helper.FindInChildren<UIGrid>(base.gameObject, "Grid:Input");
		timelineController = Helper.FindInChildren<TimelineController>(base.gameObject, "Timeline Controller");
		uiTextBlockInputDesc = Helper.FindInChildren<UITextBlock>(uiGridInput, "TextBlock: Desc");
		buttonInputAction.Bind(Helper.FindInChildren<UIButton>(uiGridInput, "Button: Action"), OnClickInputAction, XUIButton.StateType.AnimateBorderColours);
		buttonInputText.Bind(Helper.FindInChildren<UIButton>(uiGridInput, "Button: Text"), OnClickInputText, XUIButton.StateType.AnimateBorderColours);
		buttonDialog.Bind(Helper.FindInChildren<UIButton>(base.gameObject, "Button:Dialog"), OnClickDialog, XUIButton.StateType.AnimateBorderColours);
		buttonFullScreen.Bind(Helper.FindInChildren<UIButton>(base.gameObject, "FullScreenButton"), OnClickDialog, XUIButton.StateType.AnimateBorderColours);
		buttonYes.Bind(Helper.FindInChildren<UIButton>(base.gameObject, "Button:Yes"), OnClickYes, XUIButton.StateType.AnimateBorderColours);
		buttonNo.Bind(Helper.FindInChildren<UIButton>(base.gameObject, "Button:No"), OnClickNo, XUIButton.StateType.AnimateBorderColours);
		uiTextYesButton = Helper.FindInChildren<UITextBlock>(buttonYes.GetUIButton(), "TextBlock");
		uiTextNoButton = Helper.FindInChildren<UITextBlock>(buttonNo.GetUIButton(), "TextBlock");
		uiGridYesNo = Helper.FindInChildren<UIGrid>(base.gameObject, "Grid:SpeechButtons");
		// The input prompt and button label are searched only under the input grid; without it
		// both stay null and InvokeDialogInput skips setting them.
		if (uiGridInput != null)
		{
			uiTextInputPrompt = Helper.FindInChildren<UISystemText>(uiGridInput, "SystemText");
			uiTextInputButton = Helper.FindInChildren<UITextBlock>(uiGridInput, "TextBlock");
		}
		// Reset whenever a dialog object starts, so these intros can show again after that.
		doneHomeStateJobIntro = false;
		doneAfterMission2Intro = false;
		doneUpgradeWeaponIntro = false;
		doneCustomizeCharacterIntro = false;
	}

	/// <summary>
	/// Registers the text tokens in Awake, which Unity runs before Start on this object.
	/// </summary>
	public void Awake()
	{
		RegisterTextTokenDelegates();
	}

	/// <summary>
	/// Called by every Invoke… method; only DismissDialog calls the matching RemoveButtonHandlers.
	/// </summary>
	private void AddButtonHandlers()
	{
		buttonInputAction.InstallEventHandlers();
		buttonInputText.InstallEventHandlers();
		buttonDialog.InstallEventHandlers();
		buttonFullScreen.InstallEventHandlers();
		buttonYes.InstallEventHandlers();
		buttonNo.InstallEventHandlers();
	}

	private void RemoveButtonHandlers()
	{
		buttonInputAction.RemoveEventHandlers();
		buttonInputText.RemoveEventHandlers();
		buttonDialog.RemoveEventHandlers();
		buttonFullScreen.RemoveEventHandlers();
		buttonYes.RemoveEventHandlers();
		buttonNo.RemoveEventHandlers();
	}

	/// <summary>
	/// Starts an animation mode: plays its timeline range and sets how long Update waits before the
	/// next transition. Example: scrollOnDelay waits 0.5 s, scrollOn then plays for 1 s, and the
	/// dialog becomes onScreen, about 1.5 s after opening. Modes without a case here, waitMainMenu
	/// and onScreen, leave the timer as it was.
	/// </summary>
	private void SetGMode(GMode mode)
	{
		switch (mode)
		{
		case GMode.None:
			gModeTimer = 0f;
			break;
		// No animation plays during this delay; Update moves to scrollOn when it runs out.
		case GMode.scrollOnDelay:
			gModeTimer = 0.5f;
			break;
		case GMode.scrollOn:
			timelineController.PlayRange("scrollon");
			// The appear sound is posted only on the full scroll-on, not on bubble swaps.
			global::Fabric.EventManager.Instance.PostEvent("Hud/G_Apear");
			gModeTimer = 1f;
			break;
		case GMode.scrollOff:
			timelineController.PlayRange("scrolloff");
			gModeTimer = 1f;
			break;
		case GMode.bubbleOn:
			timelineController.PlayRange("bubbleon");
			gModeTimer = 0.3f;
			break;
		case GMode.bubbleOff:
			timelineController.PlayRange("bubbleoff");
			gModeTimer = 0.3f;
			break;
		}
		gMode = mode;
	}

	/// <summary>
	/// Reads only the static mode, so it needs no object search but can report true while the
	/// dialog object is inactive.
	/// </summary>
	public static bool IsActiveCheap()
	{
		return gMode != GMode.None;
	}

	/// <summary>
	/// Also requires the named dialog object to exist and be active in the hierarchy, which costs a
	/// FindObjectsOfTypeAll search on every call where the mode is not None.
	/// </summary>
	public static bool IsActive()
	{
		if (gMode == GMode.None)
		{
			return false;
		}
		TutorialDialog tutorialDialog = FindDialogObject("UIRoot:TutorialDialog");
		if (tutorialDialog != null && tutorialDialog.gameObject.activeInHierarchy)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Opens a message whose last-page tap sets the arrow tutorial to nextTutorialMode and closes
	/// the dialog; onComplete is cleared so a callback left by an earlier dialog does not run. With
	/// scrollOn the dialog is first dismissed and then scrolls on after the 0.5 s delay; without it
	/// the dialog is not dismissed and only the 0.3 s bubble animation plays.
	/// </summary>
	public static void OpenTutorialDialog(string msg, UITutorialArrowHelpers.TutorialType nextTutorialMode = UITutorialArrowHelpers.TutorialType.Undefined, bool scrollOn = true)
	{
		// The key is recorded as an analytics game point before the lookup, so it is recorded even
		// when no dialog object is found.
		MonoSingletonAuto<AnalyticsDataManager>.Instance.SetGamePoint(msg);
		TutorialDialog tutorialDialog = FindDialogObject("UIRoot:TutorialDialog");
		if (!(tutorialDialog != null))
		{
			return;
		}
		if (scrollOn)
		{
			tutorialDialog.DismissDialogI();
		}
		// TokenisedMsg turns the key into display text, which InvokeDialog then splits into pages.
		tutorialDialog.InvokeDialog(TextManager.TokenisedMsg(msg));
		tutorialDialog.nextMode = nextTutorialMode;
		tutorialDialog.onComplete = null;
		if (scrollOn)
		{
			tutorialDialog.SetGMode(GMode.scrollOnDelay);
		}
		else
		{
			tutorialDialog.SetGMode(GMode.bubbleOn);
		}
	}

	/// <summary>
	/// Same as the overload above, but the last-page tap runs completeAction instead of changing
	/// the arrow tutorial; nextMode is set to Undefined, so OnClickDialog does not close the dialog
	/// and completeAction has to.
	/// </summary>
	public static void OpenTutorialDialog(string msg, Action completeAction, bool scrollOn = true)
	{
		MonoSingletonAuto<AnalyticsDataManager>.Instance.SetGamePoint(msg);
		TutorialDialog tutorialDialog = FindDialogObject("UIRoot:TutorialDialog");
		if (!(tutorialDialog != null))
		{
			return;
		}
		if (scrollOn)
		{
			tutorialDialog.DismissDialogI();
		}
		tutorialDialog.InvokeDialog(TextManager.TokenisedMsg(msg));
		tutorialDialog.nextMode = UITutorialArrowHelpers.TutorialType.Undefined;
		tutorialDialog.onComplete = completeAction;
		if (scrollOn)
		{
			tutorialDialog.SetGMode(GMode.scrollOnDelay);
		}
		else
		{
			tutorialDialog.SetGMode(GMode.bubbleOn);
		}
	}

	/// <summary>
	/// Prepares the dialog but holds it in waitMainMenu; Update starts the scroll-on and runs
	/// modeAction only once the menu controller reports the main menu.
	/// </summary>
	public static void OpenTutorialDialogWaitMainMenu(string msg, Action completeAction, Action modeAction)
	{
		MonoSingletonAuto<AnalyticsDataManager>.Instance.SetGamePoint(msg);
		TutorialDialog tutorialDialog = FindDialogObject("UIRoot:TutorialDialog");
		if (tutorialDialog != null)
		{
			tutorialDialog.DismissDialogI();
			tutorialDialog.InvokeDialog(TextManager.TokenisedMsg(msg));
			tutorialDialog.nextMode = UITutorialArrowHelpers.TutorialType.Undefined;
			tutorialDialog.onComplete = completeAction;
			tutorialDialog.onModeAction = modeAction;
			tutorialDialog.SetGMode(GMode.waitMainMenu);
		}
	}

	/// <summary>
	/// Opens a name-entry dialog. Besides msg it reads the keys msg plus "_NamePrompt" and msg plus
	/// "_Action", e.g. "TUTORIALDIALOG_GetName_NamePrompt", for the empty-field prompt and the
	/// action button label. complete runs from the action button, not from a page tap.
	/// </summary>
	public static void OpenTutorialDialogInput(string msg, Action complete)
	{
		MonoSingletonAuto<AnalyticsDataManager>.Instance.SetGamePoint(msg);
		TutorialDialog tutorialDialog = FindDialogObject("UIRoot:TutorialDialog");
		if (tutorialDialog != null)
		{
			tutorialDialog.DismissDialogI();
			tutorialDialog.InvokeDialogInput(TextManager.TokenisedMsg(msg), TextManager.TokenisedMsg(msg + "_NamePrompt"), TextManager.TokenisedMsg(msg + "_Action"));
			tutorialDialog.onUIInput = complete;
			tutorialDialog.onComplete = null;
			tutorialDialog.SetGMode(GMode.scrollOnDelay);
		}
	}

	/// <summary>
	/// Opens a yes/no dialog, reading msg plus "_Yes" and msg plus "_No" for the button labels;
	/// backAction runs from the device back button.
	/// </summary>
	public static void OpenTutorialSelectionDialog(string msg, Action yesAction, Action noAction, Action backAction)
	{
		MonoSingletonAuto<AnalyticsDataManager>.Instance.SetGamePoint(msg);
		TutorialDialog tutorialDialog = FindDialogObject("UIRoot:TutorialDialog");
		if (tutorialDialog != null)
		{
			tutorialDialog.DismissDialogI();
			tutorialDialog.InvokeDialogSelection(TextManager.TokenisedMsg(msg), TextManager.TokenisedMsg(msg + "_Yes"), TextManager.TokenisedMsg(msg + "_No"));
			tutorialDialog.onYes = yesAction;
			tutorialDialog.onNo = noAction;
			tutorialDialog.onBack = backAction;
			tutorialDialog.onComplete = null;
			tutorialDialog.SetGMode(GMode.scrollOnDelay);
		}
	}

	/// <summary>
	/// When any mode is active, starts the 1 s scroll-off and stores closedAction to run after the
	/// dialog is dismissed; when the mode is already None nothing animates and closedAction runs at
	/// once. A second call during scroll-off restarts the timer and replaces the stored callback,
	/// even with null.
	/// </summary>
	public static void CloseTutorialDialog(Action closedAction = null)
	{
		TutorialDialog tutorialDialog = FindDialogObject("UIRoot:TutorialDialog");
		if (tutorialDialog != null)
		{
			if (gMode != GMode.None)
			{
				tutorialDialog.SetGMode(GMode.scrollOff);
				tutorialDialog.onScrollOff = closedAction;
			}
			else if (closedAction != null)
			{
				closedAction();
			}
		}
	}

	/// <summary>
	/// Hides the dialog at once with no animation and sets the shared mode to None, without running
	/// onScrollOff.
	/// </summary>
	public static void ForceCloseTutorialDialog()
	{
		TutorialDialog tutorialDialog = FindDialogObject("UIRoot:TutorialDialog");
		if (tutorialDialog != null)
		{
			tutorialDialog.DismissDialogI();
			gMode = GMode.None;
		}
	}

	/// <summary>
	/// Shows the first page of a plain message: hides the input, button and yes/no grids, enables
	/// both tap targets, installs the button handlers, activates the modal root and pushes the
	/// back-button delegate that DismissDialogI later pops.
	/// </summary>
	public void InvokeDialog(string message)
	{
		isShowing = true;
		uiDialogRoot.Modal = true;
		ParseMessage(message);
		if (uiButtonGrid != null)
		{
			uiButtonGrid.Visibility = UIElement.VisibilityType.Hidden;
		}
		selectionDialog = false;
		if (uiTextBlockMessage != null)
		{
			// Needs at least one page: a message that is empty or made only of page markers leaves
			// dialogMsgs empty, and this index then throws.
			uiTextBlockMessage.Text = dialogMsgs[0];
		}
		if (uiGridInput != null)
		{
			uiGridInput.Visibility = UIElement.VisibilityType.Hidden;
		}
		if (uiGridYesNo != null)
		{
			uiGridYesNo.Visibility = UIElement.VisibilityType.Collapsed;
		}
		onLastLine = null;
		buttonDialog.GetUIButton().Disabled = false;
		buttonFullScreen.GetUIButton().Disabled = false;
		AddButtonHandlers();
		ShowDialogWithoutFader(true);
		uiDialogRoot.ForceUpdate();
		MonoSingleton<MenuController>.Instance.PushBackButtonDelegate(OnAndroidBackButton);
	}

	/// <summary>
	/// With a single page the yes/no buttons show at once and both tap targets are disabled, so
	/// only yes or no can act; with more pages the yes/no grid stays collapsed and taps advance
	/// until Update calls EnableSelection on the last page. Example: two pages Q1 and Q2 make Q1
	/// tappable, and the buttons appear once Q2 is displayed.
	/// </summary>
	public void InvokeDialogSelection(string message, string yesMsg, string noMsg)
	{
		isShowing = true;
		uiDialogRoot.Modal = true;
		ParseMessage(message);
		if (uiTextBlockMessage != null)
		{
			uiTextBlockMessage.Text = dialogMsgs[0];
		}
		if (uiGridInput != null)
		{
			uiGridInput.Visibility = UIElement.VisibilityType.Hidden;
		}
		bool flag = dialogMsgs.Length == 1;
		selectionDialog = true;
		if (uiButtonGrid != null)
		{
			uiButtonGrid.Visibility = UIElement.VisibilityType.Hidden;
		}
		if (uiGridYesNo != null)
		{
			uiGridYesNo.Visibility = (flag ? UIElement.VisibilityType.Visible : UIElement.VisibilityType.Collapsed);
		}
		if (buttonYes.GetUIButton() != null)
		{
			buttonYes.GetUIButton().Visibility = UIElement.VisibilityType.Visible;
			// The yes and no keys built in OpenTutorialSelectionDialog reach here already
			// tokenised and are passed through TextManager.Msg before display.
			uiTextYesButton.Text = TextManager.Msg(yesMsg);
		}
		if (buttonNo.GetUIButton() != null)
		{
			buttonNo.GetUIButton().Visibility = UIElement.VisibilityType.Visible;
			uiTextNoButton.Text = TextManager.Msg(noMsg);
		}
		yesNoEnabled = true;
		buttonDialog.GetUIButton().Disabled = flag;
		buttonFullScreen.GetUIButton().Disabled = flag;
		onLastLine = null;
		AddButtonHandlers();
		ShowDialogWithoutFader(true);
		uiDialogRoot.ForceUpdate();
		MonoSingleton<MenuController>.Instance.PushBackButtonDelegate(OnAndroidBackButton);
	}

	/// <summary>
	/// Switches the dialog into answer mode: shows the yes/no grid and disables both tap targets,
	/// so further taps neither advance nor complete it.
	/// </summary>
	public void EnableSelection()
	{
		if (uiGridInput != null)
		{
			uiGridInput.Visibility = UIElement.VisibilityType.Hidden;
		}
		if (uiGridYesNo != null)
		{
			uiGridYesNo.Visibility = UIElement.VisibilityType.Visible;
		}
		yesNoEnabled = true;
		buttonDialog.GetUIButton().Disabled = true;
		buttonFullScreen.GetUIButton().Disabled = true;
		onLastLine = null;
	}

	/// <summary>
	/// Same setup as InvokeDialog for a name-entry dialog, except the yes and no buttons are
	/// hidden, the prompt and action label are filled in, and onLastLine is ShowUIInput. The input
	/// grid therefore appears on the tap that reaches the last page; with a single page that is the
	/// first tap.
	/// </summary>
	public void InvokeDialogInput(string message, string prompt, string buttonText)
	{
		isShowing = true;
		uiDialogRoot.Modal = true;
		if (uiButtonGrid != null)
		{
			uiButtonGrid.Visibility = UIElement.VisibilityType.Hidden;
		}
		AddButtonHandlers();
		ParseMessage(message);
		selectionDialog = false;
		if (uiTextBlockMessage != null)
		{
			uiTextBlockMessage.Text = dialogMsgs[0];
		}
		if (uiGridInput != null)
		{
			uiGridInput.Visibility = UIElement.VisibilityType.Hidden;
		}
		if (uiTextInputPrompt != null)
		{
			uiTextInputPrompt.Text = prompt;
		}
		if (uiTextInputButton != null)
		{
			uiTextInputButton.Text = buttonText;
		}
		if (uiGridYesNo != null)
		{
			uiGridYesNo.Visibility = UIElement.VisibilityType.Collapsed;
		}
		if (buttonYes.GetUIButton() != null)
		{
			buttonYes.GetUIButton().Visibility = UIElement.VisibilityType.Hidden;
		}
		if (buttonNo.GetUIButton() != null)
		{
			buttonNo.GetUIButton().Visibility = UIElement.VisibilityType.Hidden;
		}
		buttonDialog.GetUIButton().Disabled = false;
		buttonFullScreen.GetUIButton().Disabled = false;
		// Kept so GetUIInputText can show the prompt while no name has been entered.
		inputTextPrompt = prompt;
		onLastLine = ShowUIInput;
		ShowDialogWithoutFader(true);
		uiDialogRoot.ForceUpdate();
		MonoSingleton<MenuController>.Instance.PushBackButtonDelegate(OnAndroidBackButton);
	}

	/// <summary>
	/// Reveals the input grid, shows the current name or else the prompt in the default colour, and
	/// points the tutorial arrow above the text button.
	/// </summary>
	public void ShowUIInput()
	{
		if (uiGridInput != null)
		{
			uiGridInput.Visibility = UIElement.VisibilityType.Visible;
		}
		UISystemText uISystemText = buttonInputText.GetUISystemText();
		uISystemText.Text = GetUIInputText();
		uISystemText.HorizontalAlignment = UIElement.HorizontalAlignmentType.Left;
		uISystemText.FontColour = textColourDefault;
		UITutorialArrow.Track(buttonInputText.GetUIButton(), UITutorialArrow.Position.Above, UITutorialArrow.ZTrack.Relative, 10);
	}

	/// <summary>
	/// Splits the text on the page marker, dropping empty pieces, and strips one leading newline
	/// from each page longer than one character. Example: Hi, a marker, a newline plus There, and a
	/// trailing marker give the two pages Hi and There; a page that is only a newline is kept. The
	/// index is reset to the first page.
	/// </summary>
	private void ParseMessage(string message)
	{
		dialogMsgs = message.Split(new string[1] { "<cr>" }, StringSplitOptions.RemoveEmptyEntries);
		for (int i = 0; i < dialogMsgs.Length; i++)
		{
			if (dialogMsgs[i].StartsWith("\n") && dialogMsgs[i].Length > 1)
			{
				dialogMsgs[i] = dialogMsgs[i].Substring(1);
			}
		}
		dialogMsgIndex = 0;
	}

	/// <summary>
	/// Back-button handler pushed by each Invoke… method. During name entry it opens the quit
	/// dialog only on the last page, and during state choice only while the dialog is not showing;
	/// during character choice it returns to the previous menu mode; otherwise it runs onBack once,
	/// or acts like a tap on the dialog.
	/// </summary>
	private void OnAndroidBackButton()
	{
		bool flag = false;
		switch (UITutorialArrowHelpers.tutorialType)
		{
		case UITutorialArrowHelpers.TutorialType.SelectHomeState_EnterName:
			flag = dialogMsgIndex == dialogMsgs.Length - 1;
			break;
		case UITutorialArrowHelpers.TutorialType.SelectHomeState_ChooseState:
			flag = !isShowing;
			break;
		}
		if (flag)
		{
			// The quit dialog is invoked only when it is found and its camera can be set to the
			// current primary menu scene.
			ModalQuitDialog modalQuitDialog = ModalQuitDialog.FindDialogObject("UIRoot:QuitDialog");
			if (modalQuitDialog != null && modalQuitDialog.SetDialogCamera(MenuController.CurrentPrimaryMenuScene()))
			{
				modalQuitDialog.InvokeDialog();
			}
		}
		else if (UITutorialArrowHelpers.tutorialType == UITutorialArrowHelpers.TutorialType.SelectHomeState_ChooseCharacter)
		{
			MenuController.TransitionToPreviousMode();
		}
		else if (onBack != null)
		{
			onBack();
			onBack = null;
		}
		else
		{
			OnClickDialog(buttonFullScreen.GetUIButton());
		}
	}

	/// <summary>
	/// Ends keyboard editing, trims the name and calls onUIInput only when text remains: "  Bob "
	/// becomes "Bob" and proceeds, while "   " becomes empty and the press does nothing.
	/// </summary>
	private void OnClickInputAction(UIControl uiControl)
	{
		MonoSingletonAuto<OSKHelper>.Instance.Finish(true);
		inputText = inputText.Trim();
		if (inputText.Length > 0)
		{
			onUIInput();
		}
	}

	/// <summary>
	/// Ignored while an animation or the main-menu wait is running, because only None and onScreen
	/// pass this check, so a quick tap cannot skip a page during a bubble swap. A tap before the
	/// last page moves the index on and starts bubbleOff, and Update shows the new page when that
	/// ends. On the last page it applies nextMode with a close, runs onComplete, or both.
	/// </summary>
	private void OnClickDialog(UIControl uiControl)
	{
		if (gMode == GMode.None || gMode == GMode.onScreen)
		{
			if (dialogMsgIndex < dialogMsgs.Length - 1)
			{
				dialogMsgIndex++;
				SetGMode(GMode.bubbleOff);
			}
			else
			{
				if (nextMode != UITutorialArrowHelpers.TutorialType.Undefined)
				{
					UITutorialArrowHelpers.tutorialType = nextMode;
					CloseTutorialDialog();
				}
				if (onComplete != null)
				{
					onComplete();
				}
			}
			// Checked after the index moves, so onLastLine fires on the tap that reaches the last
			// page and again on every later tap there. Example with three pages: taps move the
			// index from 0 to 1 to 2, and the second tap calls ShowUIInput while the bubble
			// animation is still running.
			if (dialogMsgIndex == dialogMsgs.Length - 1 && onLastLine != null)
			{
				onLastLine();
			}
		}
	}

	/// <summary>
	/// Opens the on-screen keyboard unless it is already open, starting from the current name and
	/// limited by the name length and word length from the meta constants. Submit and finalise both
	/// store the text through OnOSKFinalise; reject restores the field from the stored name.
	/// </summary>
	private void OnClickInputText(UIControl uiControl)
	{
		if (!MonoSingletonAuto<OSKHelper>.Instance.GetIsActive())
		{
			UISystemText uISystemText = buttonInputText.GetUISystemText();
			uISystemText.Text = inputText;
			uISystemText.HorizontalAlignment = UIElement.HorizontalAlignmentType.Left;
			uISystemText.FontColour = textColourInMessage;
			OSKHelper.OSKDelegate onDisplayText = delegate(string displayText)
			{
				OnOSKDisplayText(displayText);
			};
			OSKHelper.OSKDelegate onFinalise = delegate(string finalText)
			{
				OnOSKFinalise(finalText);
			};
			OSKHelper.OSKDelegate onReject = delegate(string finalText)
			{
				OnOSKReject(finalText);
			};
			OSKHelper.OSKDelegate onSubmit = delegate(string finalText)
			{
				OnOSKFinalise(finalText);
			};
			MonoSingletonAuto<OSKHelper>.Instance.BeginEdit(inputText, false, false, MetaConstsManager.metaConsts.playerMaxNameLength, MetaConstsManager.metaConsts.languageTextEntryMaxWordLength, onDisplayText, onFinalise, onReject, onSubmit);
		}
	}

	/// <summary>
	/// Acts only while answering is enabled and a yes callback exists; the flag is cleared first,
	/// so a second press before the dialog closes is ignored.
	/// </summary>
	private void OnClickYes(UIControl uiControl)
	{
		if (yesNoEnabled && onYes != null)
		{
			yesNoEnabled = false;
			onYes();
		}
	}

	/// <summary>
	/// Same one-shot guard as OnClickYes, for the no callback.
	/// </summary>
	private void OnClickNo(UIControl uiControl)
	{
		if (yesNoEnabled && onNo != null)
		{
			yesNoEnabled = false;
			onNo();
		}
	}

	/// <summary>
	/// An empty name shows the prompt instead; any typed name is shown as is.
	/// </summary>
	private string GetUIInputText()
	{
		return (inputText.Length > 0) ? inputText : inputTextPrompt;
	}

	/// <summary>
	/// Live text while typing: once the rendered text is wider than its parent it is right-aligned
	/// so the end being typed stays visible, otherwise left-aligned.
	/// </summary>
	private void OnOSKDisplayText(string displayText)
	{
		UISystemText uISystemText = buttonInputText.GetUISystemText();
		uISystemText.Text = displayText;
		if (uISystemText.RenderSize.width > uISystemText.Parent.FinalRect.width)
		{
			uISystemText.HorizontalAlignment = UIElement.HorizontalAlignmentType.Right;
		}
		else
		{
			uISystemText.HorizontalAlignment = UIElement.HorizontalAlignmentType.Left;
		}
	}

	/// <summary>
	/// Stores the edited text and redraws the field, which falls back to the prompt if the result
	/// is empty.
	/// </summary>
	private void OnOSKFinalise(string finalText)
	{
		inputText = finalText;
		UISystemText uISystemText = buttonInputText.GetUISystemText();
		uISystemText.Text = GetUIInputText();
		uISystemText.HorizontalAlignment = UIElement.HorizontalAlignmentType.Left;
		uISystemText.FontColour = textColourDefault;
	}

	/// <summary>
	/// Leaves inputText untouched and redraws the field from it, so a rejected edit shows the
	/// previous name.
	/// </summary>
	private void OnOSKReject(string finalText)
	{
		UISystemText uISystemText = buttonInputText.GetUISystemText();
		uISystemText.Text = GetUIInputText();
		uISystemText.HorizontalAlignment = UIElement.HorizontalAlignmentType.Left;
		uISystemText.FontColour = textColourDefault;
	}

	/// <summary>
	/// Registers resolvers for the tokens TextManager substitutes into tutorial text.
	/// </summary>
	private void RegisterTextTokenDelegates()
	{
		TextManager.RegisterTokenDelegate("<HOMESTATE>", delegate
		{
			int homeStateIndex = PlayerMapManager.GetHomeStateIndex();
			// A negative home state index means none is set, and the token becomes an empty
			// string.
			return (homeStateIndex >= 0) ? MapPlotData.GetLocalisedName(homeStateIndex) : string.Empty;
		});
		TextManager.RegisterTokenDelegate("<GUNTYPE>", (string token, string key) => MenuMode_WeaponNew.GetBestGunType());
		TextManager.RegisterTokenDelegate("<PARTTYPE>", (string token, string key) => MenuMode_WeaponNew.GetBestPartType());
		TextManager.RegisterTokenDelegate("<OPENMINUTES>", delegate
		{
			// Minutes from the server time to the daily login open time, rounded up and floored at
			// zero: 2.1 minutes shows "3", and an open time already passed shows "0".
			double totalMinutes = (MonoSingletonAuto<DailyLoginManager>.Instance.GetOpenTime() - MonoSingletonAuto<ProfileManager>.Instance.GetServerTime()).TotalMinutes;
			return (totalMinutes > 0.0) ? Mathf.CeilToInt((float)totalMinutes).ToString() : "0";
		});
	}

	/// <summary>
	/// Undoes an Invoke… call: pops the back-button delegate, deactivates the root and clears Modal
	/// and isShowing. It does not change gMode or the timer, so callers that close for good set
	/// gMode themselves, as ForceCloseTutorialDialog and Update's scrollOff branch do.
	/// </summary>
	private void DismissDialogI()
	{
		MonoSingleton<MenuController>.Instance.PopBackButtonDelegate(OnAndroidBackButton);
		ShowDialogWithoutFader(false);
		uiDialogRoot.Modal = false;
		isShowing = false;
	}

	/// <summary>
	/// Advances the animation state machine once per frame.
	/// </summary>
	public void Update()
	{
		// waitMainMenu returns here each frame until the main menu is active, then falls through
		// in the same frame with the 0.5 s delay just set.
		if (gMode == GMode.waitMainMenu)
		{
			if (MenuController.GetMode() != MenuController.MenuModes.mainMenu)
			{
				return;
			}
			SetGMode(GMode.scrollOnDelay);
			if (onModeAction != null)
			{
				onModeAction();
			}
		}
		// No transition is pending when the timer is zero, as while onScreen or None.
		if (!(gModeTimer > 0f))
		{
			return;
		}
		gModeTimer -= Time.deltaTime;
		if (!(gModeTimer <= 0f))
		{
			return;
		}
		// Clamped to zero before dispatch; the transitions below can set a new timer through
		// SetGMode.
		gModeTimer = 0f;
		switch (gMode)
		{
		case GMode.scrollOnDelay:
			SetGMode(GMode.scrollOn);
			break;
		case GMode.scrollOff:
			// The dialog is dismissed and gMode set to None before onScrollOff runs, so a callback
			// that opens another dialog, such as DoVIPShuffle_ShowVIP, starts from the idle state.
			DismissDialogI();
			gMode = GMode.None;
			if (onScrollOff != null)
			{
				onScrollOff();
				onScrollOff = null;
			}
			break;
		// Both entry animations end in onScreen, which with None is the state in which taps are
		// accepted.
		case GMode.scrollOn:
		case GMode.bubbleOn:
			gMode = GMode.onScreen;
			break;
		case GMode.bubbleOff:
			// Shows the page OnClickDialog moved to, plays the speech-bubble sound and animates
			// the bubble back in; reaching the last page of a selection dialog also reveals yes
			// and no.
			if (dialogMsgIndex < dialogMsgs.Length)
			{
				uiTextBlockMessage.Text = dialogMsgs[dialogMsgIndex];
				global::Fabric.EventManager.Instance.PostEvent("Hud/G_SpeechBubble");
				if (selectionDialog && dialogMsgIndex == dialogMsgs.Length - 1)
				{
					EnableSelection();
				}
				SetGMode(GMode.bubbleOn);
			}
			else
			{
				// With no page at this index the text is cleared and no further transition is
				// scheduled, so gMode stays bubbleOff.
				uiTextBlockMessage.Text = string.Empty;
				gModeTimer = 0f;
			}
			break;
		}
	}

	/// <summary>
	/// Activates or deactivates the root and keeps isShowing in step with it.
	/// </summary>
	protected void ShowDialogWithoutFader(bool state)
	{
		if (state)
		{
			uiDialogRoot.Activate(true);
			isShowing = true;
		}
		else
		{
			uiDialogRoot.Deactivate(true, false);
			isShowing = false;
		}
	}

	/// <summary>
	/// Dismisses the named dialog and also detaches its button handlers, which DismissDialogI alone
	/// does not do.
	/// </summary>
	public static void DismissDialog(string dlgName)
	{
		TutorialDialog tutorialDialog = FindDialogObject(dlgName);
		if (tutorialDialog != null)
		{
			tutorialDialog.DismissDialogI();
			tutorialDialog.RemoveButtonHandlers();
		}
	}

	/// <summary>
	/// Resources.FindObjectsOfTypeAll also returns inactive objects, so the dialog is found while
	/// hidden; the first one whose GameObject name matches is returned, and null when none does.
	/// </summary>
	public static TutorialDialog FindDialogObject(string dlgName)
	{
		TutorialDialog[] array = Resources.FindObjectsOfTypeAll(typeof(TutorialDialog)) as TutorialDialog[];
		TutorialDialog[] array2 = array;
		foreach (TutorialDialog tutorialDialog in array2)
		{
			if (tutorialDialog.gameObject.name == dlgName)
			{
				return tutorialDialog;
			}
		}
		return null;
	}

	/// <summary>
	/// First step of the home-state tutorial: returns false and does nothing when the map is
	/// already set up, otherwise starts name entry and returns true.
	/// </summary>
	public static bool DoSelectHomeState()
	{
		if (PlayerMapManager.GetMapIsSetup())
		{
			return false;
		}
		UITutorialArrowHelpers.tutorialType = UITutorialArrowHelpers.TutorialType.SelectHomeState_EnterName;
		OpenTutorialDialogInput("TUTORIALDIALOG_GetName", DoSelectHomeState_ChooseNameEnd);
		return true;
	}

	/// <summary>
	/// Shows the server wait dialog, replays the bubble animation and sends the rename request with
	/// the entered name. On success it dismisses the wait dialog, moves the arrow tutorial to
	/// character choice and opens the character menu; on an error it calls
	/// ServerErrorHandler.ProcessServerError and does not dismiss the wait dialog here.
	/// </summary>
	public static void DoSelectHomeState_ChooseNameEnd()
	{
		UIHelper.ShowServerWaitDialog(-1f);
		TutorialDialog tutorialDialog = FindDialogObject("UIRoot:TutorialDialog");
		// The index is not advanced here, so when bubbleOff ends Update redisplays the same page.
		tutorialDialog.SetGMode(GMode.bubbleOff);
		MonoSingletonAuto<ProfileManager>.Instance.RequestProfileRename(tutorialDialog.inputText, delegate(bool errorOccurred)
		{
			if (!errorOccurred)
			{
				UIHelper.DismissServerWaitDialog();
				UITutorialArrowHelpers.tutorialType = UITutorialArrowHelpers.TutorialType.SelectHomeState_ChooseCharacter;
				MenuMode_CharacterNew.SetupForCharacterSelect(true);
				MenuController.TransitionToMode(MenuController.MenuModes.character);
			}
			else
			{
				ServerErrorHandler.ProcessServerError();
			}
		});
	}

	/// <summary>
	/// Opened with scrollOn false, so the dialog is not dismissed and only the bubble animation
	/// plays; the arrow stays hidden until the end step shows it.
	/// </summary>
	public static void DoSelectHomeState_ChooseCharacter()
	{
		UITutorialArrow.visibility = UIElement.VisibilityType.Hidden;
		OpenTutorialDialog("TUTORIALDIALOG_ChooseCharacter", DoSelectHomeState_ChooseCharacterEnd, false);
	}

	public static void DoSelectHomeState_ChooseCharacterEnd()
	{
		CloseTutorialDialog();
		UITutorialArrow.visibility = UIElement.VisibilityType.Visible;
	}

	/// <summary>
	/// The last-page tap sets the arrow tutorial to ChooseState and closes, because nextMode is not
	/// Undefined.
	/// </summary>
	public static void DoSelectHomeState_Page2()
	{
		UITutorialArrow.Remove();
		UITutorialArrowHelpers.tutorialType = UITutorialArrowHelpers.TutorialType.SelectHomeState_ChooseState;
		OpenTutorialDialog("TUTORIALDIALOG_GetHomeState", UITutorialArrowHelpers.TutorialType.SelectHomeState_ChooseState, false);
	}

	/// <summary>
	/// The speech shows only the first time after the dialog starts; later calls go straight to job
	/// selection.
	/// </summary>
	public static void DoSelectHomeState_SelectJobIntro()
	{
		UITutorialArrowHelpers.tutorialType = UITutorialArrowHelpers.TutorialType.SelectHomeState_SelectJobIntro;
		if (!doneHomeStateJobIntro)
		{
			OpenTutorialDialog("TUTORIALDIALOG_GetFirstJob", DoSelectHomeState_SelectJob);
			doneHomeStateJobIntro = true;
		}
		else
		{
			DoSelectHomeState_SelectJob();
		}
	}

	/// <summary>
	/// Closes the speech, moves the arrow tutorial to job selection and enables the bottom strip.
	/// </summary>
	public static void DoSelectHomeState_SelectJob()
	{
		CloseTutorialDialog();
		UITutorialArrowHelpers.tutorialType = UITutorialArrowHelpers.TutorialType.SelectHomeState_SelectJob;
		ModalBottomStripDialog.Enable();
	}

	/// <summary>
	/// Opens the card shuffle speech; the following step closes it and moves the arrow tutorial on
	/// to picking boosters.
	/// </summary>
	public static void DoFirstCardShuffle_JobBoostersIntro()
	{
		UITutorialArrowHelpers.tutorialType = UITutorialArrowHelpers.TutorialType.FirstCardShuffle_PickBoostersIntro;
		OpenTutorialDialog("TUTORIALDIALOG_ShuffleCards", DoFirstCardShuffle_JobBoosters);
	}

	public static void DoFirstCardShuffle_JobBoosters()
	{
		CloseTutorialDialog();
		UITutorialArrowHelpers.tutorialType = UITutorialArrowHelpers.TutorialType.FirstCardShuffle_PickBoosters;
	}

	/// <summary>
	/// As with the job intro, the speech shows once after the dialog starts, and the arrow is
	/// hidden only while it is on screen.
	/// </summary>
	public static void DoAfterMission2()
	{
		UITutorialArrowHelpers.tutorialType = UITutorialArrowHelpers.TutorialType.AfterMission2;
		if (!doneAfterMission2Intro)
		{
			OpenTutorialDialog("TUTORIALDIALOG_AfterMission2", DoAfterMission2_End);
			UITutorialArrow.visibility = UIElement.VisibilityType.Hidden;
			doneAfterMission2Intro = true;
		}
		else
		{
			DoAfterMission2_End();
		}
	}

	public static void DoAfterMission2_End()
	{
		UITutorialArrow.visibility = UIElement.VisibilityType.Visible;
		CloseTutorialDialog();
	}

	/// <summary>
	/// Skips the tutorial and sets the arrow mode to None when a mob bank blueprint is already
	/// owned; otherwise it disables the bottom strip and hides the arrow during the speech.
	/// </summary>
	public static void DoBuildMobBank()
	{
		if (PlayerMapManager.GetNumberOwned("blueprintMobBank") > 0)
		{
			UITutorialArrowHelpers.tutorialType = UITutorialArrowHelpers.TutorialType.None;
			return;
		}
		UITutorialArrowHelpers.tutorialType = UITutorialArrowHelpers.TutorialType.BuildMobBank_Intro;
		OpenTutorialDialog("TUTORIALDIALOG_MobBank", DoBuildMobBank_Done);
		ModalBottomStripDialog.Disable();
		UITutorialArrow.visibility = UIElement.VisibilityType.Hidden;
	}

	/// <summary>
	/// After the intro, a free plot ID of 0 or more leads to plot selection with the arrow left
	/// hidden; a negative ID shows the arrow and makes the step unlocking a state.
	/// </summary>
	public static void DoBuildMobBank_Done()
	{
		CloseTutorialDialog();
		if (PlayerMapManager.GetFreePlotID() >= 0)
		{
			UITutorialArrowHelpers.tutorialType = UITutorialArrowHelpers.TutorialType.BuildMobBank_SelectPlot;
			return;
		}
		UITutorialArrow.visibility = UIElement.VisibilityType.Visible;
		UITutorialArrowHelpers.tutorialType = UITutorialArrowHelpers.TutorialType.BuildMobBank_UnlockState;
	}

	/// <summary>
	/// Final speech; its last tap sets the arrow mode to None and closes.
	/// </summary>
	public static void DoBuildMobBank_End()
	{
		UITutorialArrowHelpers.tutorialType = UITutorialArrowHelpers.TutorialType.BuildMobBank_End;
		OpenTutorialDialog("TUTORIALDIALOG_MobBankEnd", UITutorialArrowHelpers.TutorialType.None);
	}

	/// <summary>
	/// Runs the tutorial only while each weapon part the player owns is one of the five listed
	/// parts; the first part outside the list consumes the event and returns. With no parts at all
	/// the loop does nothing and the tutorial runs.
	/// </summary>
	public static void DoUpgradeWeapon()
	{
		string[] includes = new string[5] { "AutomaticBarrelCommon1", "AutomaticFeedCommon1", "AutomaticBodyCommon1", "AutomaticAccessoryCommon1", "AutomaticSkinCommon1" };
		IEnumerable<int> enumerable = MonoSingletonAuto<MetaWeaponManager>.Instance.EnumeratePlayerMetaWeaponPartExternalIDs();
		foreach (int item in enumerable)
		{
			WeaponCraftPartCardDefinition baseCard = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitionFromExternalID(item) as WeaponCraftPartCardDefinition;
			if (Array.FindIndex(includes, (string x) => x == baseCard.friendlyID) < 0)
			{
				MonoSingletonAuto<TutorialEventManager>.Instance.Consume("upgradeWeapon");
				return;
			}
		}
		UITutorialArrowHelpers.tutorialType = UITutorialArrowHelpers.TutorialType.UpgradeWeapon_Intro;
		if (!doneUpgradeWeaponIntro)
		{
			doneUpgradeWeaponIntro = true;
			OpenTutorialDialog("TUTORIALDIALOG_UpgradeWeapon", DoUpgradeWeapon_Done);
			UITutorialArrow.visibility = UIElement.VisibilityType.Hidden;
		}
		else
		{
			DoUpgradeWeapon_Done();
		}
	}

	/// <summary>
	/// Closes the speech, shows the arrow again and moves on to selecting a weapon.
	/// </summary>
	public static void DoUpgradeWeapon_Done()
	{
		CloseTutorialDialog();
		UITutorialArrow.visibility = UIElement.VisibilityType.Visible;
		UITutorialArrowHelpers.tutorialType = UITutorialArrowHelpers.TutorialType.UpgradeWeapon_SelectWeapon;
	}

	/// <summary>
	/// Closing speech of the weapon tutorial; its end step moves the arrow on to closing the edit
	/// screen.
	/// </summary>
	public static void DoWeaponTutorial_NextJob()
	{
		UITutorialArrowHelpers.tutorialType = UITutorialArrowHelpers.TutorialType.UpgradeWeapon_NextJob;
		OpenTutorialDialog("TUTORIALDIALOG_UpgradeWeaponEnd", DoUpgradeWeapon_NextJobDone);
		UITutorialArrow.visibility = UIElement.VisibilityType.Hidden;
	}

	public static void DoUpgradeWeapon_NextJobDone()
	{
		CloseTutorialDialog();
		UITutorialArrow.visibility = UIElement.VisibilityType.Visible;
		UITutorialArrowHelpers.tutorialType = UITutorialArrowHelpers.TutorialType.UpgradeWeapon_SelectCloseEdit;
	}

	/// <summary>
	/// Reads the card of the current body and checks each part ID in its Data against the allowed
	/// list; any part outside that list consumes the event and skips the tutorial. The loop keeps
	/// going after a match, which does not change the result.
	/// </summary>
	public static void DoCustomizeCharacter()
	{
		bool flag = false;
		MetaID body = MonoSingletonAuto<ProfileManager>.Instance.GetBody();
		MetaCard metaCard = MonoSingletonAuto<ProfileManager>.Instance.FindCard(body);
		CharacterCardDefinition characterCardDefinition = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitionFromExternalID(metaCard.externalID) as CharacterCardDefinition;
		foreach (string datum in metaCard.Data)
		{
			MetaCard card = MonoSingletonAuto<ProfileManager>.Instance.FindCard((MetaID)datum);
			CardDefinition cardDefinition = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitionFromExternalID(card.externalID);
			if (!MetaConstsManager.metaConsts.customizeCharacterAllowedParts.Contains(cardDefinition.friendlyID))
			{
				flag = true;
			}
		}
		if (flag)
		{
			MonoSingletonAuto<TutorialEventManager>.Instance.Consume("customizeCharacter");
			return;
		}
		UITutorialArrowHelpers.tutorialType = UITutorialArrowHelpers.TutorialType.CustomizeCharacter_Intro;
		if (!doneCustomizeCharacterIntro)
		{
			OpenTutorialDialog("TUTORIALDIALOG_CustomizeCharacter", DoCustomizeCharacter_Done);
			UITutorialArrow.visibility = UIElement.VisibilityType.Hidden;
			doneCustomizeCharacterIntro = true;
		}
		else
		{
			DoCustomizeCharacter_Done();
		}
	}

	public static void DoCustomizeCharacter_Done()
	{
		CloseTutorialDialog();
		UITutorialArrow.visibility = UIElement.VisibilityType.Visible;
		UITutorialArrowHelpers.tutorialType = UITutorialArrowHelpers.TutorialType.CustomizeCharacter_SelectCharacter;
	}

	/// <summary>
	/// Closing speech of the customize tutorial, with the arrow hidden until its end step.
	/// </summary>
	public static void DoCustomizeCharacter_NextJob()
	{
		UITutorialArrowHelpers.tutorialType = UITutorialArrowHelpers.TutorialType.CustomizeCharacter_NextJob;
		UITutorialArrow.visibility = UIElement.VisibilityType.Hidden;
		OpenTutorialDialog("TUTORIALDIALOG_CustomizeCharacterEnd", DoCustomizeCharacterNextJob_Done);
	}

	public static void DoCustomizeCharacterNextJob_Done()
	{
		CloseTutorialDialog();
		UITutorialArrow.visibility = UIElement.VisibilityType.Visible;
		UITutorialArrowHelpers.tutorialType = UITutorialArrowHelpers.TutorialType.CustomizeCharacter_SelectCloseEdit;
	}

	/// <summary>
	/// Hides the arrow during the speech; its end step consumes the special-missions event.
	/// </summary>
	public static void DoSpecialMission()
	{
		UITutorialArrowHelpers.tutorialType = UITutorialArrowHelpers.TutorialType.SpecialMission_Intro;
		OpenTutorialDialog("TUTORIALDIALOG_SpecialMission", DoSpecialMission_Done);
		UITutorialArrow.visibility = UIElement.VisibilityType.Hidden;
	}

	public static void DoSpecialMission_Done()
	{
		CloseTutorialDialog();
		UITutorialArrow.visibility = UIElement.VisibilityType.Visible;
		UITutorialArrowHelpers.tutorialType = UITutorialArrowHelpers.TutorialType.SpecialMission_SelectJob;
		MonoSingletonAuto<TutorialEventManager>.Instance.Consume("specialMissionsUnlocked");
	}

	/// <summary>
	/// When the blueprint is already owned, hands over to DoCartelMansionBuilt and returns its
	/// result; otherwise opens the build speech and returns true.
	/// </summary>
	public static bool DoBuildCartelMansion()
	{
		if (PlayerMapManager.GetNumberOwned("blueprintCartelMansion") > 0)
		{
			return DoCartelMansionBuilt();
		}
		UITutorialArrowHelpers.tutorialType = UITutorialArrowHelpers.TutorialType.BuildCartelMansion_Intro;
		OpenTutorialDialog("TUTORIALDIALOG_BuildCartelMansion", DoBuildCartelMansion_Done);
		UITutorialArrow.visibility = UIElement.VisibilityType.Hidden;
		return true;
	}

	public static void DoBuildCartelMansion_Done()
	{
		CloseTutorialDialog();
		UITutorialArrow.visibility = UIElement.VisibilityType.Visible;
		UITutorialArrowHelpers.tutorialType = UITutorialArrowHelpers.TutorialType.None;
	}

	/// <summary>
	/// A valid cartel UID consumes the event and returns false with no speech; otherwise the speech
	/// is shown and its end step opens the cartel screen.
	/// </summary>
	public static bool DoCartelMansionBuilt()
	{
		if (MonoSingletonAuto<ProfileManager>.Instance.GetProfile().CartelUID.Valid())
		{
			MonoSingletonAuto<TutorialEventManager>.Instance.Consume("buildCartelMansion");
			return false;
		}
		UITutorialArrowHelpers.tutorialType = UITutorialArrowHelpers.TutorialType.CartelMansionBuilt_Intro;
		OpenTutorialDialog("TUTORIALDIALOG_CartelMansionBuilt", DoCartelMansionBuilt_Done);
		UITutorialArrow.visibility = UIElement.VisibilityType.Hidden;
		return true;
	}

	/// <summary>
	/// Clears the menu stack before moving to the cartel screen, so that screen is the only mode
	/// left on it, then consumes the event.
	/// </summary>
	public static void DoCartelMansionBuilt_Done()
	{
		CloseTutorialDialog();
		MenuController.ResetModeStack();
		MenuController.TransitionToMode(MenuController.MenuModes.cartelUtils);
		UITutorialArrow.visibility = UIElement.VisibilityType.Visible;
		UITutorialArrowHelpers.tutorialType = UITutorialArrowHelpers.TutorialType.CartelMansionBuilt_Join;
		MonoSingletonAuto<TutorialEventManager>.Instance.Consume("buildCartelMansion");
	}

	/// <summary>
	/// Sets no arrow mode itself; the last tap sets it to None and closes.
	/// </summary>
	public static void DoSpecialPackPurchased()
	{
		OpenTutorialDialog("TUTORIALDIALOG_SpecialPurchase", UITutorialArrowHelpers.TutorialType.None);
		UITutorialArrow.visibility = UIElement.VisibilityType.Hidden;
	}

	/// <summary>
	/// Hides the arrow for the intro; the end step shows it and points the tutorial at armour.
	/// </summary>
	public static void DoUseAttributes()
	{
		UITutorialArrowHelpers.tutorialType = UITutorialArrowHelpers.TutorialType.UseAttributes_Intro;
		OpenTutorialDialog("TUTORIALDIALOG_UseAttributes", DoUseAttributes_Done);
		UITutorialArrow.visibility = UIElement.VisibilityType.Hidden;
	}

	public static void DoUseAttributes_Done()
	{
		CloseTutorialDialog();
		UITutorialArrow.visibility = UIElement.VisibilityType.Visible;
		UITutorialArrowHelpers.tutorialType = UITutorialArrowHelpers.TutorialType.UseAttributes_Armour;
	}

	/// <summary>
	/// Removes the arrow after opening the closing speech; the event is consumed only when that
	/// speech's last page is tapped.
	/// </summary>
	public static void DoUseAttributes_Armour()
	{
		UITutorialArrowHelpers.tutorialType = UITutorialArrowHelpers.TutorialType.UseAttributes_Remainder;
		OpenTutorialDialog("TUTORIALDIALOG_UseAttributesDone", DoUseAttributes_RemainderDone);
		UITutorialArrow.Remove();
	}

	public static void DoUseAttributes_RemainderDone()
	{
		CloseTutorialDialog();
		MonoSingletonAuto<TutorialEventManager>.Instance.Consume("useAttributes");
	}

	public static void DoFirstDeath()
	{
		UITutorialArrowHelpers.tutorialType = UITutorialArrowHelpers.TutorialType.FirstDeath_Intro;
		OpenTutorialDialog("TUTORIALDIALOG_FirstDeath", DoFirstDeath_Done);
		UITutorialArrow.visibility = UIElement.VisibilityType.Hidden;
	}

	/// <summary>
	/// Unlike most end steps, this one sets the arrow mode before starting the close.
	/// </summary>
	public static void DoFirstDeath_Done()
	{
		UITutorialArrowHelpers.tutorialType = UITutorialArrowHelpers.TutorialType.FirstDeath_Health;
		UITutorialArrow.visibility = UIElement.VisibilityType.Visible;
		CloseTutorialDialog();
	}

	/// <summary>
	/// Removes the arrow, then shows the restore speech whose end consumes the first-death event.
	/// </summary>
	public static void DoFirstDeath_RestoreIntro()
	{
		UITutorialArrow.Remove();
		UITutorialArrowHelpers.tutorialType = UITutorialArrowHelpers.TutorialType.FirstDeath_HealthIntro;
		OpenTutorialDialog("TUTORIALDIALOG_FirstDeathRestore", DoFirstDeath_RestoreDone);
	}

	public static void DoFirstDeath_RestoreDone()
	{
		UITutorialArrowHelpers.tutorialType = UITutorialArrowHelpers.TutorialType.None;
		CloseTutorialDialog();
		MonoSingletonAuto<TutorialEventManager>.Instance.Consume("firstDeath");
	}

	/// <summary>
	/// Ends without speech when the active event's first data entry names the body now worn: data
	/// "X" with body friendly ID "X" consumes the event and returns false. With no active event or
	/// no data, the intro shows and true is returned.
	/// </summary>
	public static bool DoAlternateCharacter()
	{
		string friendlyID = MonoSingletonAuto<CardDefinitionManager>.Instance.InternalIDToFriendlyID(MonoSingletonAuto<ProfileManager>.Instance.GetProfile().BodyInternalID);
		TutorialEventManager.TutorialData active = MonoSingletonAuto<TutorialEventManager>.Instance.GetActive("alternateCharacter");
		if (active != null && active.data.Length > 0 && active.data[0] == friendlyID)
		{
			MonoSingletonAuto<TutorialEventManager>.Instance.Consume("alternateCharacter");
			return false;
		}
		UITutorialArrowHelpers.tutorialType = UITutorialArrowHelpers.TutorialType.AlternateCharacter_Intro;
		OpenTutorialDialog("TUTORIALDIALOG_AlternateCharacter", DoAlternateCharacterIntro_Done);
		UITutorialArrow.visibility = UIElement.VisibilityType.Hidden;
		return true;
	}

	public static void DoAlternateCharacterIntro_Done()
	{
		UITutorialArrowHelpers.tutorialType = UITutorialArrowHelpers.TutorialType.AlternateCharacter_Swap;
		UITutorialArrow.visibility = UIElement.VisibilityType.Visible;
		CloseTutorialDialog();
	}

	/// <summary>
	/// Sets the arrow mode to None both now and on the last tap, and consumes the event as soon as
	/// the speech opens.
	/// </summary>
	public static void DoAlternateCharacterEnd()
	{
		UITutorialArrowHelpers.tutorialType = UITutorialArrowHelpers.TutorialType.None;
		OpenTutorialDialog("TUTORIALDIALOG_AlternateCharacterDone", UITutorialArrowHelpers.TutorialType.None);
		UITutorialArrow.Remove();
		MonoSingletonAuto<TutorialEventManager>.Instance.Consume("alternateCharacter");
	}

	/// <summary>
	/// Consumes the event as the speech opens, not when it is dismissed.
	/// </summary>
	public static void DoTribute()
	{
		OpenTutorialDialog("TUTORIALDIALOG_FirstTribute", UITutorialArrowHelpers.TutorialType.None);
		UITutorialArrow.Remove();
		MonoSingletonAuto<TutorialEventManager>.Instance.Consume("firstTribute");
	}

	/// <summary>
	/// Picks one of two speeches from jigsaw piece counts and consumes the event when either shows.
	/// Example: 6 automatic pieces shows the first speech; 5 automatic, 3 rifle shows the
	/// new-weapon speech; 5 automatic, 5 rifle and no others shows nothing, returns false and
	/// leaves the event in place.
	/// </summary>
	public static bool DoFirstJigsaw()
	{
		if (MonoSingletonAuto<ProfileManager>.Instance.AutomaticJigsawPieces() > 5)
		{
			OpenTutorialDialog("TUTORIALDIALOG_FirstJigsaw", UITutorialArrowHelpers.TutorialType.None);
			MonoSingletonAuto<TutorialEventManager>.Instance.Consume("firstJigsaw");
			return true;
		}
		if ((MonoSingletonAuto<ProfileManager>.Instance.RifleJigsawPieces() > 0 && MonoSingletonAuto<ProfileManager>.Instance.RifleJigsawPieces() != 5) || MonoSingletonAuto<ProfileManager>.Instance.ShotgunJigsawPieces() > 0 || MonoSingletonAuto<ProfileManager>.Instance.PistolJigsawPieces() > 0)
		{
			OpenTutorialDialog("TUTORIALDIALOG_FirstJigsawNewWeapon", UITutorialArrowHelpers.TutorialType.None);
			MonoSingletonAuto<TutorialEventManager>.Instance.Consume("firstJigsaw");
			return true;
		}
		return false;
	}

	/// <summary>
	/// Back is handled like No, so both only close the speech.
	/// </summary>
	public static void DoDeathExpiringSoon()
	{
		OpenTutorialSelectionDialog("TUTORIALDIALOG_DeathExpiringSoon", DoDeathExpiringSoonYes, DoDeathExpiringSoonNo, DoDeathExpiringSoonNo);
	}

	/// <summary>
	/// Closes the speech, then toggles the health dialog: dismisses it if active, otherwise invokes
	/// it once its camera can be set.
	/// </summary>
	public static void DoDeathExpiringSoonYes()
	{
		CloseTutorialDialog();
		ModalHealthDialog modalHealthDialog = ModalHealthDialog.FindDialogObject("UI");
		if (modalHealthDialog != null)
		{
			if (modalHealthDialog.gameObject.activeInHierarchy)
			{
				ModalHealthDialog.DismissDialog("UI");
			}
			else if (modalHealthDialog.SetDialogCamera(MenuController.CurrentPrimaryMenuScene()))
			{
				modalHealthDialog.InvokeDialog();
			}
		}
	}

	public static void DoDeathExpiringSoonNo()
	{
		CloseTutorialDialog();
	}

	/// <summary>
	/// Yes opens the weapon menu set to pick the best crew bonus; No and Back only close.
	/// </summary>
	public static void DoDeathAgainstCrew()
	{
		OpenTutorialSelectionDialog("TUTORIALDIALOG_CrewDeath", DoDeathCrewYes, DoDeathCrewNo, DoDeathCrewNo);
	}

	/// <summary>
	/// Closes the speech, sets the bonus type on the weapon mode if that mode object exists, clears
	/// the menu stack and opens the weapon menu.
	/// </summary>
	public static void DoDeathCrewYes()
	{
		CloseTutorialDialog();
		MenuMode_WeaponNew menuMode_WeaponNew = MonoSingleton<MenuController>.Instance.RawLogicMode(MenuController.MenuModes.weapon) as MenuMode_WeaponNew;
		if (menuMode_WeaponNew != null)
		{
			menuMode_WeaponNew.selectBestBonusType = "crew";
		}
		MenuController.ResetModeStack();
		MenuController.TransitionToMode(MenuController.MenuModes.weapon);
	}

	public static void DoDeathCrewNo()
	{
		CloseTutorialDialog();
	}

	/// <summary>
	/// Same pattern as the crew death dialog, with the "swat" bonus type.
	/// </summary>
	public static void DoDeathAgainstSwat()
	{
		OpenTutorialSelectionDialog("TUTORIALDIALOG_SwatDeath", DoDeathSwatYes, DoDeathSwatNo, DoDeathSwatNo);
	}

	public static void DoDeathSwatYes()
	{
		CloseTutorialDialog();
		MenuMode_WeaponNew menuMode_WeaponNew = MonoSingleton<MenuController>.Instance.RawLogicMode(MenuController.MenuModes.weapon) as MenuMode_WeaponNew;
		if (menuMode_WeaponNew != null)
		{
			menuMode_WeaponNew.selectBestBonusType = "swat";
		}
		MenuController.ResetModeStack();
		MenuController.TransitionToMode(MenuController.MenuModes.weapon);
	}

	public static void DoDeathSwatNo()
	{
		CloseTutorialDialog();
	}

	/// <summary>
	/// Same pattern as the crew death dialog, with the "boss" bonus type.
	/// </summary>
	public static void DoDeathAgainstBoss()
	{
		OpenTutorialSelectionDialog("TUTORIALDIALOG_BossDeath", DoDeathBossYes, DoDeathBossNo, DoDeathBossNo);
	}

	public static void DoDeathBossYes()
	{
		CloseTutorialDialog();
		MenuMode_WeaponNew menuMode_WeaponNew = MonoSingleton<MenuController>.Instance.RawLogicMode(MenuController.MenuModes.weapon) as MenuMode_WeaponNew;
		if (menuMode_WeaponNew != null)
		{
			menuMode_WeaponNew.selectBestBonusType = "boss";
		}
		MenuController.ResetModeStack();
		MenuController.TransitionToMode(MenuController.MenuModes.weapon);
	}

	public static void DoDeathBossNo()
	{
		CloseTutorialDialog();
	}

	/// <summary>
	/// Same pattern as the crew death dialog, with the "armour" bonus type.
	/// </summary>
	public static void DoDeathAgainstArmour()
	{
		OpenTutorialSelectionDialog("TUTORIALDIALOG_ArmourDeath", DoDeathArmourYes, DoDeathArmourNo, DoDeathArmourNo);
	}

	public static void DoDeathArmourYes()
	{
		CloseTutorialDialog();
		MenuMode_WeaponNew menuMode_WeaponNew = MonoSingleton<MenuController>.Instance.RawLogicMode(MenuController.MenuModes.weapon) as MenuMode_WeaponNew;
		if (menuMode_WeaponNew != null)
		{
			menuMode_WeaponNew.selectBestBonusType = "armour";
		}
		MenuController.ResetModeStack();
		MenuController.TransitionToMode(MenuController.MenuModes.weapon);
	}

	public static void DoDeathArmourNo()
	{
		CloseTutorialDialog();
	}

	/// <summary>
	/// Yes clears the menu stack and opens the gacha menu; No and Back only close.
	/// </summary>
	public static void DoDeathAgainstGacha()
	{
		OpenTutorialSelectionDialog("TUTORIALDIALOG_BoosterCards", DoDeathGachaYes, DoDeathGachaNo, DoDeathGachaNo);
	}

	public static void DoDeathGachaYes()
	{
		CloseTutorialDialog();
		MenuController.ResetModeStack();
		MenuController.TransitionToMode(MenuController.MenuModes.gacha);
	}

	public static void DoDeathGachaNo()
	{
		CloseTutorialDialog();
	}

	/// <summary>
	/// Single speech whose last tap sets the arrow mode to None.
	/// </summary>
	public static void DoBuyWeaponPart()
	{
		OpenTutorialDialog("TUTORIALDIALOG_BuyWeaponPart", UITutorialArrowHelpers.TutorialType.None);
	}

	/// <summary>
	/// Yes clears the menu stack and opens the character menu; No and Back only close.
	/// </summary>
	public static void DoNewClothes()
	{
		OpenTutorialSelectionDialog("TUTORIALDIALOG_NewClothes", DoNewClothesYes, DoNewClothesNo, DoNewClothesNo);
	}

	public static void DoNewClothesNo()
	{
		CloseTutorialDialog();
	}

	public static void DoNewClothesYes()
	{
		CloseTutorialDialog();
		MenuController.ResetModeStack();
		MenuController.TransitionToMode(MenuController.MenuModes.character);
	}

	/// <summary>
	/// Single speech whose last tap closes it through the end step.
	/// </summary>
	public static void DoCompletedJobs()
	{
		OpenTutorialDialog("TUTORIALDIALOG_CompletedJobs", DoCompletedJobsDone);
	}

	public static void DoCompletedJobsDone()
	{
		CloseTutorialDialog();
	}

	public static void DoAffordableWeapon()
	{
		OpenTutorialSelectionDialog("TUTORIALDIALOG_NewWeaponPart", DoAffordableWeaponYes, DoAffordableWeaponNo, DoAffordableWeaponNo);
	}

	public static void DoAffordableWeaponYes()
	{
		CloseTutorialDialog();
		MenuController.ResetModeStack();
		MenuController.TransitionToMode(MenuController.MenuModes.weapon);
	}

	/// <summary>
	/// Clears the best weapon part before closing; Yes keeps it and opens the weapon menu.
	/// </summary>
	public static void DoAffordableWeaponNo()
	{
		MenuMode_WeaponNew.ClearBestWeaponPart();
		CloseTutorialDialog();
	}

	/// <summary>
	/// Also flags the weapons notification icon as having new content.
	/// </summary>
	public static void DoNewWeaponRarity()
	{
		OpenTutorialDialog("TUTORIALDIALOG_WeaponRarity", UITutorialArrowHelpers.TutorialType.None);
		NotifyIcon_Weapons.SetHasNewContent(true);
	}

	public static void DoPendingChat()
	{
		OpenTutorialDialog("TUTORIALDIALOG_Inbox", DoPendingChatEnd);
	}

	/// <summary>
	/// After closing, consumes the event and, when the chat button exists, points the arrow to its
	/// right and shows it.
	/// </summary>
	public static void DoPendingChatEnd()
	{
		CloseTutorialDialog();
		MonoSingletonAuto<TutorialEventManager>.Instance.Consume("firstChatNotification");
		UIElement chatButton = ModalTopStripDialog.GetChatButton();
		if (chatButton != null)
		{
			UITutorialArrow.Track(chatButton, UITutorialArrow.Position.Right);
			UITutorialArrow.visibility = UIElement.VisibilityType.Visible;
		}
	}

	/// <summary>
	/// Consumes the event as soon as the speech opens.
	/// </summary>
	public static void DoFirstVIPVisit()
	{
		OpenTutorialDialog("TUTORIALDIALOG_VIPScreen_Intro", DoFirstVIPVisit_End);
		MonoSingletonAuto<TutorialEventManager>.Instance.Consume("firstVIPvisit");
	}

	public static void DoFirstVIPVisit_End()
	{
		CloseTutorialDialog();
	}

	/// <summary>
	/// Shows the speech only when no free shuffle is left; otherwise nothing happens and the event
	/// is not consumed.
	/// </summary>
	public static void DoVIPShuffle()
	{
		if (MonoSingletonAuto<MetaVIPManager>.Instance.GetVIPInfo().freeShuffle == 0)
		{
			OpenTutorialDialog("TUTORIALDIALOG_VipShuffle_Intro", DoVIPShuffle_Closing);
		}
	}

	/// <summary>
	/// Passes the next step as the close callback, so the VIP dialog opens only after scroll-off
	/// ends and this dialog is dismissed.
	/// </summary>
	public static void DoVIPShuffle_Closing()
	{
		CloseTutorialDialog(DoVIPShuffle_ShowVIP);
	}

	public static void DoVIPShuffle_ShowVIP()
	{
		ModalVIPDialog.Invoke(false);
		MonoSingletonAuto<TutorialEventManager>.Instance.Consume("vipShuffle");
	}

	/// <summary>
	/// Hides the arrow during the intro; its end step points the arrow tutorial at the safehouse.
	/// </summary>
	public static void DoPVPMexico_Intro()
	{
		UITutorialArrowHelpers.tutorialType = UITutorialArrowHelpers.TutorialType.PVPMexico_Intro;
		OpenTutorialDialog("TUTORIALDIALOG_PVPMexico_Intro", DoPVPMexico);
		UITutorialArrow.visibility = UIElement.VisibilityType.Hidden;
	}

	public static void DoPVPMexico()
	{
		CloseTutorialDialog();
		UITutorialArrowHelpers.tutorialType = UITutorialArrowHelpers.TutorialType.PVPMexico_Safehouse;
		UITutorialArrow.visibility = UIElement.VisibilityType.Visible;
	}

	/// <summary>
	/// Removes the arrow, shows the safehouse speech and consumes the unlock event at once.
	/// </summary>
	public static void DoPVPMexico_Safehouse()
	{
		UITutorialArrow.Remove();
		OpenTutorialDialog("TUTORIALDIALOG_PVPMexico_Safehouse", UITutorialArrowHelpers.TutorialType.None);
		MonoSingletonAuto<TutorialEventManager>.Instance.Consume("pvpMexicoUnlocked");
	}

	/// <summary>
	/// Each PVP helper below shows a single speech that ends in arrow mode None and consumes its
	/// event as soon as the speech opens.
	/// </summary>
	public static void PVPUpgradeDefences()
	{
		OpenTutorialDialog("TUTORIALDIALOG_PVPUpgradeDefences", UITutorialArrowHelpers.TutorialType.None);
		MonoSingletonAuto<TutorialEventManager>.Instance.Consume("pvpUpgradeDefenses");
	}

	public static void PVPAssignDefenders()
	{
		OpenTutorialDialog("TUTORIALDIALOG_PVPAssignDefences", UITutorialArrowHelpers.TutorialType.None);
		MonoSingletonAuto<TutorialEventManager>.Instance.Consume("pvpAssignDefenders");
	}

	public static void PVPTestDefences()
	{
		OpenTutorialDialog("TUTORIALDIALOG_PVPTestDefences", UITutorialArrowHelpers.TutorialType.None);
		MonoSingletonAuto<TutorialEventManager>.Instance.Consume("pvpTestDefenders");
	}

	public static void PVPProtect()
	{
		OpenTutorialDialog("TUTORIALDIALOG_PVPProtect", UITutorialArrowHelpers.TutorialType.None);
		MonoSingletonAuto<TutorialEventManager>.Instance.Consume("pvpProtect");
	}

	public static void PVPUpgradeSafehouse()
	{
		OpenTutorialDialog("TUTORIALDIALOG_PVPUpgradeSafehouse", UITutorialArrowHelpers.TutorialType.None);
		MonoSingletonAuto<TutorialEventManager>.Instance.Consume("pvpUpgradeSafehouse");
	}

	/// <summary>
	/// Shows only on the main menu, with no tutorial dialog active, no offer being presented and no
	/// arrow tutorial running. The flag is set before opening, so later calls do nothing until
	/// ResetMaxCashTutorial clears it.
	/// </summary>
	public static void DoFirstMaxCash()
	{
		if (MenuController.GetMode() != MenuController.MenuModes.mainMenu || shownMaxCashTutorial || IsActive() || MonoSingletonAuto<OfferManager>.Instance.presentingOffer || UITutorialArrowHelpers.tutorialType != UITutorialArrowHelpers.TutorialType.None)
		{
			return;
		}
		shownMaxCashTutorial = true;
		OpenTutorialDialog("TUTORIALDIALOG_FirstMaxCash", DoFirstMaxCashEnd);
		// Points the arrow left of the cash button; the end step removes it.
		UITutorialArrow.Track(ModalTopStripDialog.GetCashButton(), UITutorialArrow.Position.Left);
	}

	public static void DoFirstMaxCashEnd()
	{
		UITutorialArrow.Remove();
		CloseTutorialDialog();
	}

	public static void ResetMaxCashTutorial()
	{
		shownMaxCashTutorial = false;
	}

	/// <summary>
	/// Intro only; the event is consumed by the continue or bust step.
	/// </summary>
	public static void DoFirstExtortion()
	{
		OpenTutorialDialog("TUTORIALDIALOG_FirstExtortionIntro", UITutorialArrowHelpers.TutorialType.None);
	}

	public static void DoFirstExtortionContinue()
	{
		OpenTutorialDialog("TUTORIALDIALOG_FirstExtortionContinue", UITutorialArrowHelpers.TutorialType.None);
		MonoSingletonAuto<TutorialEventManager>.Instance.Consume("firstExtortion");
	}

	public static void DoFirstExtortionBust()
	{
		OpenTutorialDialog("TUTORIALDIALOG_FirstExtortionBust", UITutorialArrowHelpers.TutorialType.None);
		MonoSingletonAuto<TutorialEventManager>.Instance.Consume("firstExtortionBust");
	}

	/// <summary>
	/// Shows the speech only while the event is active, then consumes it, so a repeat call does
	/// nothing.
	/// </summary>
	public static void DoFirstJobNotAvailableYet()
	{
		if (MonoSingletonAuto<TutorialEventManager>.Instance.IsActive("firstJobNotAvailableYet"))
		{
			OpenTutorialDialog("TUTORIALDIALOG_JobNotAvailableYet", UITutorialArrowHelpers.TutorialType.None);
			MonoSingletonAuto<TutorialEventManager>.Instance.Consume("firstJobNotAvailableYet");
		}
	}

	/// <summary>
	/// The arrow mode is set after opening; OpenTutorialDialog does not read tutorialType, so this
	/// order does not change the dialog.
	/// </summary>
	public static void DoDailyLogin()
	{
		OpenTutorialDialog("TUTORIALDIALOG_DailyLogin", DoDailyLogin_End);
		UITutorialArrowHelpers.tutorialType = UITutorialArrowHelpers.TutorialType.DailyLogin_Intro;
	}

	public static void DoDailyLogin_End()
	{
		CloseTutorialDialog();
	}

	public static void DoDailyLoginClosed()
	{
		OpenTutorialDialog("TUTORIALDIALOG_DailyLoginClosed", UITutorialArrowHelpers.TutorialType.None);
	}

	/// <summary>
	/// Animation states: waitMainMenu holds until the main menu is active, scrollOnDelay and
	/// scrollOn bring the dialog in, bubbleOff and bubbleOn swap pages, scrollOff takes it away,
	/// and None and onScreen are the idle states in which taps are accepted.
	/// </summary>
	private enum GMode
	{
		None = 0,
		waitMainMenu = 1,
		scrollOnDelay = 2,
		scrollOn = 3,
		scrollOff = 4,
		bubbleOn = 5,
		bubbleOff = 6,
		onScreen = 7
	}
}

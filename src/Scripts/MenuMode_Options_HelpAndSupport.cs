/*
 * Runs the help and support menu. It has four link buttons, each inside a grid element whose
 * visibility comes from metaConsts flags re-read on every entry, plus labels for player ID,
 * version and external provider. FAQ, forum and updates open web views on URLs from metaConsts.
 * Report issue opens an email composer with a filled-in template or, when email is unavailable, a
 * modal text dialog. GetVersionText and GetExternalProviderText feed both the on-screen labels and
 * the email body, so the two always show the same strings.
 */
using UnityEngine;
using P31RestKit;

public sealed class MenuMode_Options_HelpAndSupport : MenuMode
{
	// constructor
	public MenuMode_Options_HelpAndSupport()
	{
	}

	// MenuMode
	public static readonly string modeScene = "MenuScene_Options_HelpAndSupport"; 
	
	// MenuMode
	public override void Awake(MenuController menuController)
	{
		base.Awake(menuController);
		GameObject baseNode = MenuController.GetSceneRootNode(modeScene);

		// Setup buttons
		buttonFAQ.Bind(Helper.FindInChildren<UIButton>(baseNode, "Button: FAQ"), OnClickFAQ, XUIButton.StateType.AnimateBorderColours);
		buttonForum.Bind(Helper.FindInChildren<UIButton>(baseNode, "Button: Forum"), OnClickForum, XUIButton.StateType.AnimateBorderColours);
		buttonReportIssue.Bind(Helper.FindInChildren<UIButton>(baseNode, "Button: ReportIssue"), OnClickReportIssue, XUIButton.StateType.AnimateBorderColours);
		buttonUpdates.Bind(Helper.FindInChildren<UIButton>(baseNode, "Button: Updates"), OnClickUpdates, XUIButton.StateType.AnimateBorderColours);
		
		// setup ui elements
		uiElementFAQ = Helper.FindInChildren<UIElement>(baseNode, "Grid: FAQ");
		uiElementForum = Helper.FindInChildren<UIElement>(baseNode, "Grid: Forum");
		uiElementReportIssue = Helper.FindInChildren<UIElement>(baseNode, "Grid: ReportIssue");
		uiElementUpdates = Helper.FindInChildren<UIElement>(baseNode, "Grid: Updates");

		// UI labels
		uiTextBlockPlayerUID = Helper.FindInChildren<UITextBlock>(baseNode, "TextBlock: PlayerUID");
		uiTextBlockVersion = Helper.FindInChildren<UITextBlock>(baseNode, "TextBlock: Version");
		uiTextBlockExternal = Helper.FindInChildren<UITextBlock>(baseNode, "TextBlock: External");
	}

	// MenuMode
	public override void Begin(MenuController menuController, int prevMode)
	{
		base.Begin(menuController, prevMode);
		RegisterEventListeners();
		InitMenuScene(menuController);
		AddButtonHandlers();

		ModalTopStripDialog.ShowBackButton(null);
		ModalBottomStripDialog.Disable();
		
		MenuController.EnableSkyboxCamera(true);
		
		// The pooled craft characters are released only after the scene and UI root are set up.
		MenuController.ForceUIRootUpdate(modeScene);

		// remove an characters we are using back to pool
		MonoSingletonAuto<PlayerManager>.Instance.ReleaseAllCraftCharacters();
	}

	// MenuMode
	public override void Update(MenuController menuController)
	{
		base.Update(menuController);	
	}

	// MenuMode
	public override void End(MenuController menuController, int nextMode)
	{
		ModalTopStripDialog.HideBackButton();	
		ModalBottomStripDialog.Enable();
		RemoveButtonHandlers();
		RemoveEventListeners();
	}
	
	// Helper
	private void AddButtonHandlers()
	{
		buttonFAQ.InstallEventHandlers();
		buttonForum.InstallEventHandlers();
		buttonReportIssue.InstallEventHandlers();
		buttonUpdates.InstallEventHandlers();
	}
	
	// Helper
	private void RemoveButtonHandlers()
	{
		buttonFAQ.RemoveEventHandlers();
		buttonForum.RemoveEventHandlers();
		buttonReportIssue.RemoveEventHandlers();
		buttonUpdates.RemoveEventHandlers();
	}

	// Helper
	private void OnClickForum(UIControl uiControl)
	{
		ZALVATIAWebManager.WebView(MetaConstsManager.metaConsts.forumPage_url_Android);
	}

	// Helper
	private void OnClickFAQ(UIControl uiControl)
	{
		ZALVATIAWebManager.WebView(MetaConstsManager.metaConsts.faqPage_url_Android);
	}

	// Helper
	private void OnClickUpdates(UIControl uiControl)
	{
		ZALVATIAWebManager.WebView(MetaConstsManager.metaConsts.updatePage_url_Android);
	}

	// Helper
	private void OnClickReportIssue(UIControl uiControl)
	{
		// With email available, the localised template is filled in and sent to the composer;
		// otherwise a text dialog is shown instead.
		if (ZALVATIAEmailManager.IsEmailAvailable())
		{
			// send email
			string reportMail = string.Empty;
			string headerMessage = TextManager.Msg("OPTIONS_ReportAnIssue_Email_Subject");
			string bodyMessage = TextManager.Msg("OPTIONS_ReportAnIssue_Email_Message");
			
			// device string handling
			string pDevice = AndroidSystemInfo.Device ?? string.Empty;
			string pHardware = AndroidSystemInfo.Hardware ?? string.Empty;			
			string combinedDevice = SystemInfo.deviceModel + '|' + pDevice + '|' + pHardware;

			// update body text
			bodyMessage = bodyMessage.Replace("<DEVICETYPE>", combinedDevice);
			bodyMessage = bodyMessage.Replace("<LANGUAGE>", TextManager.GetLanguage());
			bodyMessage = bodyMessage.Replace("<OSVERSION>", SystemInfo.operatingSystem);
			bodyMessage = bodyMessage.Replace("<PLAYERID>", MonoSingletonAuto<ProfileManager>.Instance.GetProfile().AdminID.ToString());
			// A 24-hour UTC timestamp in year-month-day order.
			bodyMessage = bodyMessage.Replace("<UTCTIME>", System.DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss"));
			bodyMessage = bodyMessage.Replace("<VERSION>", GetVersionText());
			bodyMessage = bodyMessage.Replace("<EXTERNAL>", GetExternalProviderText());	

			// send email
			string deviceType = string.Empty;
			// Both the recipient and the platform name are fixed Android values, and <PLATFORM> is
			// the last token filled.
			reportMail = MetaConstsManager.metaConsts.issueReport_email_Android;
			deviceType = "Android";
			
			bodyMessage = bodyMessage.Replace("<PLATFORM>", deviceType);
			
			// Send it
			ZALVATIAEmailManager.ShowComposer(reportMail, headerMessage, bodyMessage);
		}
		else
		{
			// The dialog appears only if the "UIRoot:Dialog" object exists and SetDialogCamera
			// succeeds for the current primary scene; otherwise the click has no visible effect.
			ModalDialog modalDialog = ModalDialog.FindDialogObject("UIRoot:Dialog");
			if (modalDialog != null && modalDialog.SetDialogCamera(MenuController.CurrentPrimaryMenuScene()))
			{
				// Passing null to both handlers before showing leaves the dialog with only title,
				// prompt and button text.
				modalDialog.SetActionHandler(null, true);	// reset
				modalDialog.SetCloseHandler(null, true);	// reset
				modalDialog.InvokeDialogForText(TextManager.Msg("OPTIONS_ReportAnIssue_NoEmail_Title"), TextManager.Msg("OPTIONS_ReportAnIssue_NoEmail_Prompt"), TextManager.Msg("OPTIONS_ReportAnIssue_NoEmail_ButtonText"));
			}
		}
	}

	// Helper
	public void PerformOnGUI()
	{
		MenuController.OnGUI_TestDebugMenu(MenuController.MenuModes.mainMenu);
	}

	// Helper
	private void InitMenuScene(MenuController menuController)
	{
		MenuController.DisableAllCameras();
		Camera camera = MenuController.GetSceneCamera(modeScene);
		camera.GetComponent<Camera>().enabled = true;
		MenuController.SetUIRootCamera(modeScene);

		// set up buttons as they may have changed
		uiElementForum.Visibility = MetaConstsManager.metaConsts.forumPage_isVisible ? UIElement.VisibilityType.Visible : UIElement.VisibilityType.Invisible;
		uiElementFAQ.Visibility = MetaConstsManager.metaConsts.faqPage_isVisible ? UIElement.VisibilityType.Visible : UIElement.VisibilityType.Invisible;
		uiElementReportIssue.Visibility = MetaConstsManager.metaConsts.issueReport_isVisible ? UIElement.VisibilityType.Visible : UIElement.VisibilityType.Invisible;
		uiElementUpdates.Visibility = MetaConstsManager.metaConsts.updatePage_isVisible ? UIElement.VisibilityType.Visible : UIElement.VisibilityType.Invisible;

		// assign to UI elements
		uiTextBlockPlayerUID.Text = TextManager.Msg("OPTIONS_PlayerID").Replace("<VALUE>", MonoSingletonAuto<ProfileManager>.Instance.GetProfile().AdminID);
		uiTextBlockVersion.Text = TextManager.Msg("OPTIONS_Version").Replace("<VALUE>", GetVersionText());
		uiTextBlockExternal.Text = TextManager.Msg("OPTIONS_External").Replace("<VALUE>", GetExternalProviderText());
	}

	// Helper
	private string GetVersionText()
	{
		string serverDesc;
		// Maps the active meta server to a short tag; any server not listed here gives "?".
		switch (MonoSingletonAuto<ServerDataManager>.Instance.metaServer)
		{
		case ServerDataManager.MetaServers.GAEInternalDevelopment: serverDesc = "IntDev"; break;
		case ServerDataManager.MetaServers.GAEExternalDemo: serverDesc = "ExtDem"; break;
		case ServerDataManager.MetaServers.GAEExternalStaging: serverDesc = "ExtStg"; break;
		case ServerDataManager.MetaServers.GAEExternalQA: serverDesc = "ExtQA"; break;
		case ServerDataManager.MetaServers.GAEExternalProduction: serverDesc = "P"; break;
		default: serverDesc = "?"; break;
		}
		
		// Example: BundleVersion "1.4", GlobalVersion.Version 212 and the external QA server give
		// "1.4-212-ExtQA".
		string versionText = ZALVATIAAnalyticsManager.BundleVersion;
		versionText += "-" + GlobalVersion.Version.ToString();
		if (!string.IsNullOrEmpty(serverDesc))
		{
			versionText += "-" + serverDesc;
		}
		return versionText;
	}

	// Helper
	private string GetExternalProviderText()
	{
		string externalText = string.Empty;
		// Example: a provider value that prints as "X" gives "A: X ", with a trailing space.
		externalText += "A: " + AnalyticsDataManager.videoAdProviderRaw.ToString() + " ";
		return externalText;
	}

	// Helper
	private void RegisterEventListeners()
	{
	}

	// Helper
	private void RemoveEventListeners()
	{
	}
	
	// MenuMode
	protected override string[] DoEnumerateScenes()
	{
		// This mode uses one scene, the same one whose root Awake searches.
		return new string[] { modeScene };
	}
	
	// Data
	private XUIButton buttonFAQ = new XUIButton();
	private XUIButton buttonForum = new XUIButton();
	private XUIButton buttonReportIssue = new XUIButton();
	private XUIButton buttonUpdates = new XUIButton();
	private UIElement uiElementFAQ;
	private UIElement uiElementForum;
	private UIElement uiElementReportIssue;
	private UIElement uiElementUpdates;
	private UITextBlock uiTextBlockPlayerUID;
	private UITextBlock uiTextBlockVersion;
	private UITextBlock uiTextBlockExternal;
}

/*
 * Runs the options menu scene. Awake binds nine buttons and looks up four UI elements under the
 * scene root. On each entry, Begin sets up the scene camera, clears the cached sign-in flags and
 * installs the click handlers, and End removes them. Each frame, Update polls two external account
 * states and repaints the matching button's border colours and caption only when a state changes.
 * A click switches MenuController to another menu mode, opens a web view on a URL from
 * MetaConstsManager, or starts a sign-in or sign-out.
 */
using UnityEngine;
using Development;
using P31RestKit;

public sealed class MenuMode_Options : MenuMode
{
	// constructor
	public MenuMode_Options()
	{
	}

	// MenuMode
	public static readonly string modeScene = "MenuScene_Options"; 

	// MenuMode
	public override void Awake(MenuController menuController)
	{
		base.Awake(menuController);
		// Every lookup below searches by child name under this root. These bindings are made here
		// rather than in Begin, so the fields set below are reused each time Begin and End run.
		GameObject baseNode = MenuController.GetSceneRootNode(modeScene);
		
		// Bind ties each scene button to its click method. The handler only responds between
		// AddButtonHandlers in Begin and RemoveButtonHandlers in End.
		buttonFacebook.Bind(Helper.FindInChildren<UIButton>(baseNode, "Button: Facebook"), OnClickFacebook, XUIButton.StateType.AnimateBorderColours);
		buttonGameCenterGoogle.Bind(Helper.FindInChildren<UIButton>(baseNode, "Button: GameCenterGoogle"), OnClickGameCenterGoogle, XUIButton.StateType.AnimateBorderColours);
		buttonGameSettings.Bind(Helper.FindInChildren<UIButton>(baseNode, "Button: GameSettings"), OnClickGameSettings, XUIButton.StateType.AnimateBorderColours);
		buttonHelpAndSupport.Bind(Helper.FindInChildren<UIButton>(baseNode, "Button: HelpAndSupport"), OnClickHelpAndSupport, XUIButton.StateType.AnimateBorderColours);
		buttonLanguage.Bind(Helper.FindInChildren<UIButton>(baseNode, "Button: Language"), OnClickLanguage, XUIButton.StateType.AnimateBorderColours);
		buttonLegal.Bind(Helper.FindInChildren<UIButton>(baseNode, "Button: Legal"), OnClickLegal, XUIButton.StateType.AnimateBorderColours);
		buttonPrivacyPolicy.Bind(Helper.FindInChildren<UIButton>(baseNode, "Button: PrivacyPolicy"), OnClickPrivacyPolicy, XUIButton.StateType.AnimateBorderColours);
		buttonSocial.Bind(Helper.FindInChildren<UIButton>(baseNode, "Button: Social"), OnClickSocial, XUIButton.StateType.AnimateBorderColours);
		buttonTermsOfService.Bind(Helper.FindInChildren<UIButton>(baseNode, "Button: TermsOfService"), OnClickTermsOfService, XUIButton.StateType.AnimateBorderColours);
		
		// Update null-checks the two caption blocks and skips a service's refresh when its block
		// was not found. InitMenuScene uses the prompt block and the image without any check.
		uiImageGameCenterGoogle = Helper.FindInChildren<UIImage>(baseNode, "Image: GameCenterGoogle");
		textBlockGCGPrompt = Helper.FindInChildren<UITextBlock>(baseNode, "TextBlock: GCG_Prompt");
		textBlockGameCenterGoogle = Helper.FindInChildren<UITextBlock>(baseNode, "TextBlock: GameCenterGoogle");
		textBlockFacebook = Helper.FindInChildren<UITextBlock>(baseNode, "TextBlock: Facebook");
	}
	
	// MenuMode
	public override void Begin(MenuController menuController, int prevMode)
	{
		base.Begin(menuController, prevMode);
		// InitMenuScene clears the cached sign-in flags here, so the first Update after entry
		// repaints both buttons even if neither state changed since the last visit.
		RegisterEventListeners();
		InitMenuScene(menuController);
		AddButtonHandlers();

		// The back button shown here is hidden again in End.
		ModalTopStripDialog.ShowBackButton(null);
		
		MenuController.EnableSkyboxCamera(true);

		MenuController.ForceUIRootUpdate(modeScene);
	}
	
	// MenuMode
	public override void Update(MenuController menuController)
	{
		base.Update(menuController);
		
		// Polls the authenticated state from GameCenterSingleton every frame, but only touches the
		// UI when the state differs from what was last painted.
		if (textBlockGameCenterGoogle != null)
		{
			bool isActive = MonoSingletonAuto<GameCenterSingleton>.Instance.IsUserAuthenticated();
			// Repaints on the first poll after entry or on a change. Example: signed out on entry,
			// the first frame paints the disconnected colours and the Off caption. When isActive
			// later turns true, the next frame paints the connected look, and later frames that
			// still read true do nothing.
			if (!hasLastGoodIsActiveGameCenterGoogle || isActive != lastGoodIsActiveGameCenterGoogle)
			{
				// update cached values
				hasLastGoodIsActiveGameCenterGoogle = true;
				lastGoodIsActiveGameCenterGoogle = isActive;
				// update
				UIButton uiButton = buttonGameCenterGoogle.GetUIButton();
				// Either border child may be missing and is then skipped. RefreshBorderColour and
				// the caption update still run either way.
				UIBorder uiBorder = Helper.FindInChildren<UIBorder>(uiButton, "Border");
				if (uiBorder != null)
				{
					uiBorder.Colour = isActive ? colorBorderConnected : colorBorderDisconnected;
				}
				UIBorder uiBorderDark = Helper.FindInChildren<UIBorder>(uiButton, "Border:Dark");
				if (uiBorderDark != null)
				{
					uiBorderDark.Colour = isActive ? colorBorderDarkConnected : colorBorderDarkDisconnected;
				}
				buttonGameCenterGoogle.RefreshBorderColour();
				textBlockGameCenterGoogle.Text = isActive ? TextManager.Msg("OPTIONS_GameCenterGoogle_ButtonText_On") : TextManager.Msg("OPTIONS_GameCenterGoogle_ButtonText_Off");
			}
		}
		
		if (textBlockFacebook != null)
		{
			// Same scheme keyed on FB.IsLoggedIn, with its own pair of cached flags, so a change
			// in one state never repaints the other button.
			bool isActive = FB.IsLoggedIn;
			if (!hasLastGoodIsActiveFacebook || isActive != lastGoodIsActiveFacebook)
			{
				// update cached values
				hasLastGoodIsActiveFacebook = true;
				lastGoodIsActiveFacebook = isActive;
				// update
				UIButton uiButton = buttonFacebook.GetUIButton();
				UIBorder uiBorder = Helper.FindInChildren<UIBorder>(uiButton, "Border");
				if (uiBorder != null)
				{
					uiBorder.Colour = isActive ? colorBorderConnected : colorBorderDisconnected;
				}
				UIBorder uiBorderDark = Helper.FindInChildren<UIBorder>(uiButton, "Border:Dark");
				if (uiBorderDark != null)
				{
					uiBorderDark.Colour = isActive ? colorBorderDarkConnected : colorBorderDarkDisconnected;
				}
				buttonFacebook.RefreshBorderColour();
				textBlockFacebook.Text = isActive ? TextManager.Msg("OPTIONS_Facebook_ButtonText_On") : TextManager.Msg("OPTIONS_Facebook_ButtonText_Off");
			}
		}
	}
	
	// MenuMode
	public override void End(MenuController menuController, int nextMode)
	{
		// Undoes Begin's back button and handlers. Cameras are left as they are, since each mode's
		// InitMenuScene in this document starts with DisableAllCameras.
		ModalTopStripDialog.HideBackButton();
		RemoveButtonHandlers();
		RemoveEventListeners();
	}
	
	// Helper
	private void AddButtonHandlers()
	{
		// Keep in step with RemoveButtonHandlers: every button installed here is removed there.
		buttonFacebook.InstallEventHandlers();
		buttonGameCenterGoogle.InstallEventHandlers();
		buttonGameSettings.InstallEventHandlers();
		buttonHelpAndSupport.InstallEventHandlers();
		buttonLanguage.InstallEventHandlers();
		buttonLegal.InstallEventHandlers();
		buttonPrivacyPolicy.InstallEventHandlers();
		buttonSocial.InstallEventHandlers();
		buttonTermsOfService.InstallEventHandlers();
	}
	
	// Helper
	private void RemoveButtonHandlers()
	{
		buttonFacebook.RemoveEventHandlers();
		buttonGameCenterGoogle.RemoveEventHandlers();
		buttonGameSettings.RemoveEventHandlers();
		buttonHelpAndSupport.RemoveEventHandlers();
		buttonLanguage.RemoveEventHandlers();
		buttonLegal.RemoveEventHandlers();
		buttonPrivacyPolicy.RemoveEventHandlers();
		buttonSocial.RemoveEventHandlers();
		buttonTermsOfService.RemoveEventHandlers();
	}
	
	// Helper
	private void OnClickGameCenterGoogle(UIControl uiControl)
	{
		// Three cases. Not authenticated calls SignIn with no callback. Authenticated with
		// allowGoogleSignOut set calls SignOut. Authenticated without that setting does nothing.
		GooglePlaySingleton googlePlaySingleton = MonoSingletonAuto<GooglePlaySingleton>.Instance;
		if (!googlePlaySingleton.IsUserAuthenticated())
		{
			googlePlaySingleton.SignIn(null, GooglePlaySingleton.InitCallbackStage.AfterInitComplete);
		}
		else if (MetaConstsManager.metaConsts.allowGoogleSignOut)
		{
			googlePlaySingleton.SignOut();
		}
	}
	
	// Helper
	private void OnClickFacebook(UIControl uiControl)
	{
		// If the check fails, a one-button native message box with an empty callback is shown and
		// neither login nor logout is attempted.
		if (!ZALVATIAFacebookManager.IsFacebookAppInstalled())
		{
			string title = TextManager.Msg("INVITE_Send_Facebook_NotAvailable_Title");
			string msg = TextManager.Msg("INVITE_Send_Facebook_NotAvailable_Desc");
			NativeDialog.MessageBox1("noFacebookApp", title, msg, NativeDialog.IconType.Alert, "OK", delegate(string id){});
			return;
		}
		
		// Otherwise the click toggles: Login with LoggedInFacebook as its callback, or Logout. The
		// button's look is left to Update's polling.
		if (!FB.IsLoggedIn)
		{
			ZALVATIAFacebookManager.Login(LoggedInFacebook);
		}
		else
		{
			ZALVATIAFacebookManager.Logout();
		}
	}	
	
	// Helper
	private void LoggedInFacebook(FBResult result)
	{
		// The result argument is never read. Only FB.IsLoggedIn decides whether to continue, and
		// when it is false the callback ends with no further action.
		if (FB.IsLoggedIn)
		{
			// Passes FB.UserId to RequestProfileRegisterFB. On success, and only if the profile's
			// CartelUID is valid, it also requests a cartel member update. An error in either
			// request goes to ServerErrorHandler.ProcessServerError.
			MonoSingletonAuto<ProfileManager>.Instance.RequestProfileRegisterFB(FB.UserId, delegate(bool errorOccurred)
				{
					if (!errorOccurred)
					{
						if (MonoSingletonAuto<ProfileManager>.Instance.GetProfile().CartelUID.Valid())
						{
							MonoSingletonAuto<ProfileManager>.Instance.RequestCartelMemberUpdate(delegate(bool errorOccurred2)
								{
									if (!errorOccurred2)
									{
									}
									else
									{
										ServerErrorHandler.ProcessServerError();
									}
								});
						}
					}
					else
					{
						ServerErrorHandler.ProcessServerError();
					}
				});
		}
	}
	
	// Helper
	private void OnClickGameSettings(UIControl uiControl)
	{
		MenuController.TransitionToMode(MenuController.MenuModes.optionsGameSettings);
	}

	// Helper
	private void OnClickHelpAndSupport(UIControl uiControl)
	{
		MenuController.TransitionToMode(MenuController.MenuModes.optionsHelpAndSupport);
	}

	// Helper
	private void OnClickLanguage(UIControl uiControl)
	{
		MenuController.TransitionToMode(MenuController.MenuModes.language);
	}

	// Helper
	private void OnClickLegal(UIControl uiControl)
	{
		MenuController.TransitionToMode(MenuController.MenuModes.legal);
	}

	// Helper
	private void OnClickPrivacyPolicy(UIControl uiControl)
	{
		// The privacy policy and terms buttons open a web view on a URL from metaConsts and make
		// no mode transition.
		ZALVATIAWebManager.WebView(MetaConstsManager.metaConsts.urlPrivacyPolicy);
	}

	// Helper
	private void OnClickSocial(UIControl uiControl)
	{
		MenuController.TransitionToMode(MenuController.MenuModes.optionsSocial);
	}
	
	// Helper
	private void OnClickTermsOfService(UIControl uiControl)
	{
		ZALVATIAWebManager.WebView(MetaConstsManager.metaConsts.urlTermsOfService);
	}

	// Helper
	public void PerformOnGUI()
	{
		MenuController.OnGUI_TestDebugMenu(MenuController.MenuModes.mainMenu);
	}

	// Helper
	private void InitMenuScene(MenuController menuController)
	{
		// All cameras are turned off first, then only this scene's camera is enabled and set as
		// the UI root camera. In the reverse order, DisableAllCameras would switch the scene
		// camera off again.
		MenuController.DisableAllCameras();
		Camera camera = MenuController.GetSceneCamera(modeScene);
		camera.GetComponent<Camera>().enabled = true;
		MenuController.SetUIRootCamera(modeScene);
		
		// The prompt key and sprite are set to these fixed values on every entry.
		textBlockGCGPrompt.TextManagerMessage = "OPTIONS_GameCenterGoogle_Prompt_Android";
		uiImageGameCenterGoogle.AtlasSprite = "Social_GooglePlay";
		
		// Clearing these makes the next Update treat both states as not yet drawn and repaint
		// them.
		hasLastGoodIsActiveGameCenterGoogle = false;
		hasLastGoodIsActiveFacebook = false;
		
		// Builds the caption key from the current game language. If GameLanguage formats as
		// "French", the key is "LANGUAGE_French". It is rebuilt on each entry, so it reflects the
		// language current at that moment.
		buttonLanguage.SetManagedText(string.Format("LANGUAGE_{0}", MonoSingletonAuto<LanguageManager>.Instance.GameLanguage));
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
		// This mode uses a single scene, the same one whose root Awake searches.
		return new string[] { modeScene };
	}
	
	// Data
	private XUIButton buttonFacebook = new XUIButton();
	private XUIButton buttonGameCenterGoogle = new XUIButton();
	private XUIButton buttonGameSettings = new XUIButton();
	private XUIButton buttonHelpAndSupport = new XUIButton();
	private XUIButton buttonLanguage = new XUIButton();
	private XUIButton buttonLegal = new XUIButton();
	private XUIButton buttonPrivacyPolicy = new XUIButton();
	private XUIButton buttonSocial = new XUIButton();
	private XUIButton buttonTermsOfService = new XUIButton();
	private UIImage uiImageGameCenterGoogle;
	private UITextBlock textBlockGCGPrompt;
	private UITextBlock textBlockGameCenterGoogle;
	private UITextBlock textBlockFacebook;
	/// <summary>
	/// In each cache pair, a false has flag means nothing has been painted since the last entry,
	/// and the lastGood flag holds the state that was last painted.
	/// </summary>
	private bool hasLastGoodIsActiveGameCenterGoogle = false;
	private bool lastGoodIsActiveGameCenterGoogle = false;
	private bool hasLastGoodIsActiveFacebook = false;
	private bool lastGoodIsActiveFacebook = false;
	
	// Data
	private readonly Color colorBorderConnected = new Color32(36, 115, 193, 255);
	private readonly Color colorBorderDisconnected = new Color32(230, 76, 60, 255);
	
	// Data
	private readonly Color colorBorderDarkConnected = new Color32(26, 105, 183, 255);
	private readonly Color colorBorderDarkDisconnected = new Color32(166, 50, 38, 255);
}

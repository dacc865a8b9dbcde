/*
 * Drives an options screen of six buttons, each of which opens an external link whose address is
 * read from MetaConstsManager.metaConsts when the button is clicked. Awake finds each button by
 * name under the mode's scene root and binds it to its click method with the border-colour
 * animation style. Begin switches rendering to this scene's camera and UI root, installs the
 * button handlers and sets the shared top and bottom strip dialogs. End undoes those strip changes
 * and removes the handlers, so the buttons respond only between the two calls. DoEnumerateScenes
 * reports the single scene this mode uses.
 */
using UnityEngine;



public sealed class MenuMode_Options_Social: MenuMode
{
	//-------------------------------------------------------------
	private XUIButton buttonCommunity  = new XUIButton();
	private XUIButton buttonFacebook   = new XUIButton();
	private XUIButton buttonInstagram  = new XUIButton();
	private XUIButton buttonTwitch     = new XUIButton();
	private XUIButton buttonTwitter    = new XUIButton();
	private XUIButton buttonYouTube    = new XUIButton();

	/// <summary>
	/// Scene name used as the key for the root node, camera and UI root lookups, and the only entry
	/// returned by DoEnumerateScenes.
	/// </summary>
	public static readonly string    modeScene = "MenuScene_Options_Social";

	//-------------------------------------------------------------
	public override void Awake(MenuController menuController)
	{
		base.Awake(menuController);

		// Binding happens once here, while handlers are installed and removed on each visit in
		// Begin and End; the quoted names below must match child object names in this scene.
		GameObject sceneRootNode = MenuController.GetSceneRootNode(modeScene);


		buttonCommunity.Bind ( Helper.FindInChildren<UIButton>(sceneRootNode, "Button: Community"  ), OnClickCommunity,  XUIButton.StateType.AnimateBorderColours);
		buttonFacebook.Bind  ( Helper.FindInChildren<UIButton>(sceneRootNode, "Button: Facebook"   ), OnClickFacebook,   XUIButton.StateType.AnimateBorderColours);
		buttonInstagram.Bind ( Helper.FindInChildren<UIButton>(sceneRootNode, "Button: Instagram"  ), OnClickInstagram,  XUIButton.StateType.AnimateBorderColours);
		buttonTwitch.Bind    ( Helper.FindInChildren<UIButton>(sceneRootNode, "Button: Twitch"     ), OnClickTwitch,     XUIButton.StateType.AnimateBorderColours);
		buttonTwitter.Bind   ( Helper.FindInChildren<UIButton>(sceneRootNode, "Button: Twitter"    ), OnClickTwitter,    XUIButton.StateType.AnimateBorderColours);
		buttonYouTube.Bind   ( Helper.FindInChildren<UIButton>(sceneRootNode, "Button: YouTube"    ), OnClickYouTube,    XUIButton.StateType.AnimateBorderColours);
	}

	//-------------------------------------------------------------
	public override void Begin(MenuController menuController, int prevMode)
	{
		base.Begin(menuController,prevMode);


		//-------------------------------------------------------------
		RegisterEventListeners();

		//-------------------------------------------------------------

		InitMenuScene(menuController);

		//----------------------------------------------------------------------
		AddButtonHandlers ();

		//-------------------------------------------------------------
		ModalTopStripDialog.ShowBackButton(null);
		// The back button is shown and the bottom strip disabled only while this screen is active;
		// End reverses both.
		ModalBottomStripDialog.Disable();

		//-------------------------------------------------------------
		MenuController.EnableSkyboxCamera(true);

		//-------------------------------------------------------------
		MenuController.ForceUIRootUpdate(modeScene);
	}

	//-------------------------------------------------------------
	public override void Update(MenuController menuController)
	{
		// Adds no per-frame work beyond the base mode.
		base.Update(menuController);
	}

	//-------------------------------------------------------------
	public override void End(MenuController menuController, int nextMode)
	{
		// Undoes the strip dialog changes made in Begin, so the next mode starts with the back
		// button hidden and the bottom strip enabled.
		ModalTopStripDialog.HideBackButton();
		ModalBottomStripDialog.Enable();

		// Paired with AddButtonHandlers in Begin, which leaves the buttons inactive once the mode
		// ends.
		RemoveButtonHandlers();

		RemoveEventListeners();
	}

	//-------------------------------------------------------------
	private void AddButtonHandlers()
	{
		buttonCommunity.InstallEventHandlers();
		buttonFacebook.InstallEventHandlers();
		buttonInstagram.InstallEventHandlers();
		buttonTwitch.InstallEventHandlers();
		buttonTwitter.InstallEventHandlers();
		buttonYouTube.InstallEventHandlers();
	}

	//-------------------------------------------------------------
	private void RemoveButtonHandlers()
	{
		buttonCommunity.RemoveEventHandlers();
		buttonFacebook.RemoveEventHandlers();
		buttonInstagram.RemoveEventHandlers();
		buttonTwitch.RemoveEventHandlers();
		buttonTwitter.RemoveEventHandlers();
		buttonYouTube.RemoveEventHandlers();
	}

	//-------------------------------------------------------------
	private  void OnClickCommunity(UIControl uiControl)	{
		// The address is read at click time rather than stored in Awake, so it reflects whatever
		// metaConsts holds when the button is pressed.
		Application.OpenURL(MetaConstsManager.metaConsts.socialURL_Community);
	}

	//-------------------------------------------------------------
	private  void OnClickFacebook(UIControl uiControl)	{
		// Same pattern as the other click methods: the uiControl argument is ignored and only the
		// configured address is opened.
		Application.OpenURL(MetaConstsManager.metaConsts.socialURL_Facebook);
	}

	//-------------------------------------------------------------
	private  void OnClickInstagram(UIControl uiControl)	{
		Application.OpenURL(MetaConstsManager.metaConsts.socialURL_Instagram);
	}

	//-------------------------------------------------------------
	private  void OnClickTwitch(UIControl uiControl)	{
		Application.OpenURL(MetaConstsManager.metaConsts.socialURL_Twitch);
	}

	//-------------------------------------------------------------
	private  void OnClickTwitter(UIControl uiControl)	{
		Application.OpenURL(MetaConstsManager.metaConsts.socialURL_Twitter);
	}

	//-------------------------------------------------------------
	private  void OnClickYouTube(UIControl uiControl)	{
		Application.OpenURL(MetaConstsManager.metaConsts.socialURL_YouTube);
	}

	//-------------------------------------------------------------
	public void PerformOnGUI()
	{
		// Draws the shared test debug menu, passing the main menu mode.
		MenuController.OnGUI_TestDebugMenu(MenuController.MenuModes.mainMenu);

	} // end PerformOnGUI()

	//-------------------------------------------------------------
	private void InitMenuScene(MenuController menuController)
	{

		//---------------------------------------------------------
		MenuController.DisableAllCameras();
		// All cameras are turned off first so that only this scene's camera renders the menu.
		Camera camera = MenuController.GetSceneCamera(modeScene);
		camera.GetComponent<Camera>().enabled = true;

		//-------------------------------------------------------------
		MenuController.SetUIRootCamera(modeScene);

	} // end InitMenuScene()

	//-------------------------------------------------------------
	private void RegisterEventListeners()
	{
	}

	//-------------------------------------------------------------
	private void RemoveEventListeners()
	{
	}

	//=============================================================
	protected override string[] DoEnumerateScenes()
	{
		// Only one scene belongs to this mode, the same one used for every lookup above.
		string[] scenes =
		{
			modeScene				
		};
		
		return scenes;
	}
}

/*
 * Runs the game settings menu. Four toggle buttons flip boolean flags on the MissionManager
 * singleton, and PopulateDynamic redraws each button's icon from those flags on entry and after
 * every click. The music and SFX toggles also post a volume of 1 or 0 to a Fabric audio group; the
 * other two toggles only change their flag. Begin shows the back button and disables the bottom
 * strip dialog, and End reverses both and removes the click handlers.
 */
using UnityEngine;
using Fabric;
using I2.AssetStorage;
using Development;
using P31RestKit;

public sealed class MenuMode_Options_GameSettings : MenuMode
{
	// constructor
	public MenuMode_Options_GameSettings()
	{
	}

	// MenuMode
	public static readonly string modeScene = "MenuScene_Options_GameSettings"; 
	
	// MenuMode
	public override void Awake(MenuController menuController)
	{
		base.Awake(menuController);
		GameObject baseNode = MenuController.GetSceneRootNode(modeScene);

		// Setup buttons
		buttonLeftHanded.Bind(Helper.FindInChildren<UIButton>(baseNode, "Button: LeftHanded"), OnClickLeftHanded, XUIButton.StateType.AnimateBorderColours);
		buttonMusic.Bind(Helper.FindInChildren<UIButton>(baseNode, "Button: Music"), OnClickMusic, XUIButton.StateType.AnimateBorderColours);
		buttonSFX.Bind(Helper.FindInChildren<UIButton>(baseNode, "Button: SFX"), OnClickSFX, XUIButton.StateType.AnimateBorderColours);
		buttonAimAbove.Bind(Helper.FindInChildren<UIButton>(baseNode, "Button: AimAbove"), OnClickAimAbove, XUIButton.StateType.AnimateBorderColours);
	}

	// MenuMode
	public override void Begin(MenuController menuController, int prevMode)
	{
		base.Begin(menuController, prevMode);
		RegisterEventListeners();
		InitMenuScene(menuController);
		AddButtonHandlers();

		ModalTopStripDialog.ShowBackButton(null);
		// Disabled on entry and re-enabled in End. Keep the two calls paired, or the bottom strip
		// stays off after leaving this mode.
		ModalBottomStripDialog.Disable();
		
		MenuController.EnableSkyboxCamera(true);

		MenuController.ForceUIRootUpdate(modeScene);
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
		buttonLeftHanded.InstallEventHandlers();
		buttonMusic.InstallEventHandlers();
		buttonSFX.InstallEventHandlers();
		buttonAimAbove.InstallEventHandlers();
	}

	// Helper
	private void RemoveButtonHandlers()
	{
		buttonLeftHanded.RemoveEventHandlers();
		buttonMusic.RemoveEventHandlers();
		buttonSFX.RemoveEventHandlers();
		buttonAimAbove.RemoveEventHandlers();
	}

	// Helper
	private void OnClickMusic(UIControl uiControl)
	{
		// The flag is flipped first, then the volume is posted from the new value: turning music
		// off posts SetVolume 0 to "Group_Music", turning it on posts 1. PopulateDynamic then
		// swaps the icon.
		MonoSingletonAuto<MissionManager>.Instance.GameMusicOn = !MonoSingletonAuto<MissionManager>.Instance.GameMusicOn;
		Fabric.EventManager.Instance.PostEvent("Group_Music", EventAction.SetVolume, MonoSingletonAuto<MissionManager>.Instance.GameMusicOn ? 1.0f : 0.0f);
		PopulateDynamic();
	}

	// Helper
	private void OnClickSFX(UIControl uiControl)
	{
		MonoSingletonAuto<MissionManager>.Instance.GameSfxOn = !MonoSingletonAuto<MissionManager>.Instance.GameSfxOn;
		// Same scheme for all sound effects through the "Group_SfxALL" group.
		Fabric.EventManager.Instance.PostEvent("Group_SfxALL", EventAction.SetVolume, MonoSingletonAuto<MissionManager>.Instance.GameSfxOn ? 1.0f : 0.0f);
		PopulateDynamic();
	}

	// Helper
	private void OnClickLeftHanded(UIControl uiControl)
	{
		// Only the flag and the icon change here; no audio event is posted.
		MonoSingletonAuto<MissionManager>.Instance.LeftHandOn = !MonoSingletonAuto<MissionManager>.Instance.LeftHandOn;
		PopulateDynamic();
	}

	// Helper
	private void OnClickAimAbove(UIControl uiControl)
	{
		MonoSingletonAuto<MissionManager>.Instance.AimAboveOn = !MonoSingletonAuto<MissionManager>.Instance.AimAboveOn;
		PopulateDynamic();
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

		// Draws the icons from the current flags on every entry, so a value changed outside this
		// mode is still shown correctly.
		PopulateDynamic();
	}

	// Helper
	private void PopulateDynamic()
	{
		// Each icon reflects its flag at call time: "Tick" when true, "Cross" when false.
		buttonMusic.SetImageAtlasSprite(MonoSingletonAuto<MissionManager>.Instance.GameMusicOn ? "Tick" : "Cross");
		buttonSFX.SetImageAtlasSprite(MonoSingletonAuto<MissionManager>.Instance.GameSfxOn ? "Tick" : "Cross");
		buttonLeftHanded.SetImageAtlasSprite(MonoSingletonAuto<MissionManager>.Instance.LeftHandOn ? "Tick" : "Cross");
		buttonAimAbove.SetImageAtlasSprite(MonoSingletonAuto<MissionManager>.Instance.AimAboveOn ? "Tick" : "Cross");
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
		return new string[] { modeScene };
	}
	
	// Data
	private XUIButton buttonLeftHanded = new XUIButton();
	private XUIButton buttonMusic = new XUIButton();
	private XUIButton buttonSFX = new XUIButton();
	private XUIButton buttonAimAbove = new XUIButton();
}

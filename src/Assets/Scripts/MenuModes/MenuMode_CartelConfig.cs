/*
 * Runs the cartel configuration menu from its own scene. Awake binds the settings UI to the
 * scene's body grid and action button once. Each Begin switches rendering to this scene's camera,
 * loads the profile's cartel data into that UI and shows the back button with the bottom strip
 * disabled. Update passes each frame to the UI, and End undoes Begin's strip changes and cleans
 * the UI up.
 */
using UnityEngine;

public sealed class MenuMode_CartelConfig : MenuMode
{
    public static readonly string modeScene  = "MenuScene_CartelConfig";

    /// <summary>
    /// One instance lasts for the mode's lifetime and is reused across every Begin and End pair.
    /// </summary>
    private CartelEditSettingsUI settingsUI = new CartelEditSettingsUI();

    public override void Awake(MenuController menuController)
    {
        base.Awake(menuController);
        GameObject modeRoot = MenuController.GetSceneRootNode(modeScene);

        settingsUI.Bind(Helper.FindInChildren(modeRoot, "Grid: Body"),
                     Helper.FindInChildren<UIButton>(modeRoot, "Button: Action"));

    }

    public override void Begin(MenuController menuController, int prevMode)
    {
        base.Begin(menuController, prevMode);
        RegisterEventListeners();
        InitMenuScene(menuController);
        AddButtonHandlers();
        ModalTopStripDialog.ShowBackButton(null);
        ModalBottomStripDialog.Disable();

        MenuController.EnableSkyboxCamera(true);
        MenuController.ForceUIRootUpdate(modeScene);
    }

    public override void Update(MenuController menuController)
    {
        base.Update(menuController);
        settingsUI.Update();
    }

    public override void End(MenuController menuController, int nextMode)
    {
        ModalTopStripDialog.HideBackButton();
        ModalBottomStripDialog.Enable();
        settingsUI.CleanUp();
        RemoveButtonHandlers();
        RemoveEventListeners();
    }

    private void AddButtonHandlers()
    {
    }

    private void RemoveButtonHandlers()
    {
    }

    public void PerformOnGUI()
    {
        MenuController.OnGUI_TestDebugMenu(MenuController.MenuModes.mainMenu);
    }

    private void InitMenuScene(MenuController menuController)
    {
        // Disabling every camera first leaves this scene's camera as the only one turned back on.
        MenuController.DisableAllCameras();
        Camera menuCamera = MenuController.GetSceneCamera(MenuMode_CartelConfig.modeScene);
        menuCamera.GetComponent<Camera>().enabled = true;
        MenuController.SetUIRootCamera(MenuMode_CartelConfig.modeScene);

        // Cartel data is read again on each Begin, so re-entering shows the profile's current
        // values.
        settingsUI.SetCartelInfo(MonoSingletonAuto<ProfileManager>.Instance.CartelData);
        settingsUI.Populate();
    }

    private void RegisterEventListeners()
    {
    }

    private void RemoveEventListeners()
    {
    }

    protected override string[] DoEnumerateScenes()
    {
        // This mode uses exactly one scene.
        return new string[1] { modeScene };
    }
}

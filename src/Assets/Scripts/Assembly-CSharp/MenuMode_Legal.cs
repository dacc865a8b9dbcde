/*
 * Runs the legal-information menu screen. Awake finds the Android and iOS text blocks under the
 * scene root and collapses the iOS one. Begin switches rendering to this scene's camera, shows the
 * top strip's back button, disables the bottom strip and forces a UI root refresh. End hides the
 * back button and re-enables the bottom strip.
 */
using UnityEngine;

public sealed class MenuMode_Legal : MenuMode
{
    private UITextBlock uiTextBlockAndroid;
    private UITextBlock uiTextBlockiOS;
    public static readonly string modeScene = "MenuScene_Legal";

    public MenuMode_Legal()
    {
    }

    public override void Awake(MenuController menuController)
    {
        base.Awake(menuController);
        GameObject sceneRootNode = MenuController.GetSceneRootNode(modeScene);
        uiTextBlockAndroid = Helper.FindInChildren<UITextBlock>(sceneRootNode, "TextBlock: Android");
        uiTextBlockiOS = Helper.FindInChildren<UITextBlock>(sceneRootNode, "TextBlock: iOS");
        // Only the iOS block is collapsed. The Android block keeps the visibility set in the
        // scene, and nothing later in this class changes either block.
        uiTextBlockiOS.Visibility = UIElement.VisibilityType.Collapsed;
    }

    public override void Begin(MenuController menuController, int prevMode)
    {
        base.Begin(menuController, prevMode);
        RegisterEventListeners();
        InitMenuScene(menuController);
        AddButtonHandlers();
        // No handler is passed here. What a back press does is left to the top strip dialog.
        ModalTopStripDialog.ShowBackButton(null);
        ModalBottomStripDialog.Disable();
        MenuController.EnableSkyboxCamera(true);
        MenuController.ForceUIRootUpdate(modeScene);
    }

    public override void Update(MenuController menuController)
    {
        base.Update(menuController);
    }

    public override void End(MenuController menuController, int nextMode)
    {
        // This undoes Begin's strip changes. The skybox and scene cameras enabled in Begin are not
        // switched off here.
        ModalTopStripDialog.HideBackButton();
        ModalBottomStripDialog.Enable();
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
        // All cameras are cleared first so that the camera enabled next is the one this scene
        // renders with. The UI root is then bound to the same scene.
        MenuController.DisableAllCameras();
        Camera sceneCamera = MenuController.GetSceneCamera(modeScene);
        sceneCamera.GetComponent<Camera>().enabled = true;
        MenuController.SetUIRootCamera(modeScene);
    }

    private void RegisterEventListeners()
    {
    }

    private void RemoveEventListeners()
    {
    }

    protected override string[] DoEnumerateScenes()
    {
        return new string[] { modeScene };
    }
}

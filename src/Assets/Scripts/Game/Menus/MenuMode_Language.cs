/*
 * Menu mode that lists the supported languages as buttons and restarts the menus in whichever
 * language the player confirms. Awake builds the buttons once and Shutdown destroys them. Begin
 * and End install and remove their click handlers each time the mode is shown and left. A click
 * opens a confirmation dialog, and the language is stored only when the player confirms.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public sealed class MenuMode_Language : MenuMode
{
    /// <summary>
    /// The only scene this mode enumerates; it is also used to find the root node, camera and UI
    /// root.
    /// </summary>
    public static readonly string modeScene = "MenuScene_Language";
	UIStackPanel uiStackPanelLanguages;
	/// <summary>
	/// Filled in Awake in display order and emptied in Shutdown; Begin and End walk it to add and
	/// remove handlers.
	/// </summary>
	List<UILanguageButton> buttonList = new List<UILanguageButton>();
	Dictionary<string, string> buttonNameToLanguageMap = new Dictionary<string, string>();

	/// <summary>
	/// Follows the order of languageSortedAvailableList. A language is skipped if LanguageDic has
	/// no entry for it or its entry isn't marked as supported.
	/// </summary>
	public override void Awake(MenuController menuController)
	{
		base.Awake (menuController);

		// locate common objects
		GameObject sceneRootNode = MenuController.GetSceneRootNode(modeScene);

		uiStackPanelLanguages = Helper.FindInChildren<UIStackPanel>(sceneRootNode, "StackPanel: Languages");

		foreach(string language in MetaConstsManager.metaConsts.languageSortedAvailableList)
		{
			LanguageManager.LanguageInfo info;

			if (!MonoSingletonAuto<LanguageManager>.Instance.LanguageDic.TryGetValue(language, out info))
				continue;

			if (!info.isSupported)
				continue;

			buttonList.Add(UILanguageButton.CreateAndBind(uiStackPanelLanguages, info.languageType));
		}
	}

	/// <summary>
	/// The list is cleared before the panel's children are destroyed; after this, Awake must run
	/// again before Begin can show any buttons.
	/// </summary>
	public override void Shutdown(MenuController menuController)
	{
		buttonList.Clear();

		uiStackPanelLanguages.DestroyChildElements();

		base.Shutdown (menuController);
	}

	/// <summary>
	/// Handlers are installed after the scene cameras are set up; End removes them again, so each
	/// Begin should be matched by one End.
	/// </summary>
	public override void Begin(MenuController menuController, int prevMode)
	{
		base.Begin(menuController, prevMode);

		// register scene events
		RegisterEventListeners();
		InitMenuScene(menuController);
		
		AddButtonHandlers();
        
        // The top strip shows a back button with a null handler, and the bottom strip is turned
        // off while this mode is shown.
        ModalTopStripDialog.ShowBackButton(null);
        ModalBottomStripDialog.Disable();

        MenuController.EnableSkyboxCamera(true);

		// make sure that the UI is initialised before showing it
		MenuController.ForceUIRootUpdate(MenuMode_Language.modeScene);
	}

	public override void Update(MenuController menuController)
	{
		base.Update(menuController);
	}
	
	/// <summary>
	/// Undoes the strip changes made in Begin before removing the button handlers.
	/// </summary>
	public override void End(MenuController menuController, int nextMode)
	{
        ModalTopStripDialog.HideBackButton();
        ModalBottomStripDialog.Enable();
        
		RemoveButtonHandlers();
		
		RemoveEventListeners();
	}
	
	void AddButtonHandlers()
	{
		foreach (UILanguageButton entry in buttonList)
		{
            entry.InstallEventHandlers();
        }	
	}
	
	void RemoveButtonHandlers()
	{
		foreach (UILanguageButton entry in buttonList)
        {
            entry.RemoveEventHandlers();
		}
	}

    public void PerformOnGUI()
    {
        MenuController.OnGUI_TestDebugMenu(MenuController.MenuModes.mainMenu);
    }

	#region Event Handlers
    /// <summary>
    /// Pairs one instantiated language-button prefab with the language code it stands for.
    /// </summary>
    sealed class UILanguageButton
    {
        string language = string.Empty;
        XUIButton button = new XUIButton();

        /// <summary>
        /// Returns null when the prefab instance can't be created.
        /// </summary>
        public static UILanguageButton CreateAndBind(UIElement uiParent, string language)
        {
            UILanguageButton button = new MenuMode_Language.UILanguageButton();
            if (button != null)
            {
                if (button.CreateAndBindI(uiParent, language))
                {
                    return button;
                }
            }
            return null;
        }

        /// <summary>
        /// Clones the language button prefab, adds its UIButton to the parent panel and binds
        /// OnClick to it. The label is looked up by the key "LANGUAGE_" followed by the language
        /// code.
        /// </summary>
        private bool CreateAndBindI(UIElement uiParent, string language)
        {
            GameObject clone = UnityEngine.Object.Instantiate(MonoSingleton<MenuController>.Instance.uiPrefabs.prefabLanguageButton) as GameObject;
            if (clone == null)
            {
                return false;
            }

            this.language = language;

            // register with button to receive events from it
            UIButton uiButton = clone.GetComponent<UIButton>();
            uiParent.AddChild(uiButton);
            button.Bind(uiButton, OnClick, XUIButton.StateType.AnimateBorderColours);

            button.SetManagedText(string.Format("LANGUAGE_{0}", language));
            return true;
        }

        public void InstallEventHandlers()
        {
            button.InstallEventHandlers();
        }

        public void RemoveEventHandlers()
        {
            button.RemoveEventHandlers();
        }

        /// <summary>
        /// A click does nothing if "UIRoot:Dialog" isn't found or its camera can't be set.
        /// Otherwise the dialog's action handler stores the language and forces a restart, so the
        /// switch only takes effect after the player confirms.
        /// </summary>
        void OnClick(UIControl uiControl)
        {
            ModalDialog dialog = ModalDialog.FindDialogObject("UIRoot:Dialog");
            if (dialog != null)
            {
                if (dialog.SetDialogCamera(MenuController.CurrentPrimaryMenuScene()))
                {
                    dialog.SetActionHandler((UIControl x) =>
                    {
                        MonoSingletonAuto<LanguageManager>.Instance.SetLanguageAndStore(this.language, true);
                        MenuController.ForceRestart();
                    }, true);
                    dialog.SetCloseHandler(null, true);
                    dialog.InvokeDialogForText(TextManager.Msg("LANGUAGE_Change_Prompt"), TextManager.Msg("LANGUAGE_Change_Desc"), TextManager.Msg("LANGUAGE_Change_ButtonText"));
                }
            }
        }
    }
	#endregion Event Handlers
	
	/// <summary>
	/// Every camera is turned off first so that only this scene's own camera renders.
	/// </summary>
	void InitMenuScene(MenuController menuController)
	{
		MenuController.DisableAllCameras();
		
		// This enables in-scene camera
		Camera sceneCamera = MenuController.GetSceneCamera(modeScene);
		sceneCamera.GetComponent<Camera>().enabled = true;
		
		// Bind camera for this mode
		MenuController.SetUIRootCamera(modeScene);
	}

	void RegisterEventListeners()
	{
	}

	void RemoveEventListeners()
	{
	}

	/// <summary>
	/// Lists this mode's single scene.
	/// </summary>
	protected override string[] DoEnumerateScenes()
	{
		return new string[] { MenuMode_Language.modeScene };
	}
}

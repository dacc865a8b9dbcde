using ZALVATIA;
using Fabric;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

#if MENUMODEDATA_REPEAT // the built copy is the fuller one in MenuControllerEventArgs.cs
class MenuModeData
{
    public MenuController.MenuModes mode;
    public MetaID userMetaID;
    public int userInt1;
    public int userInt2;
}
#endif

// start-up and tear-down state machine
public sealed class MenuController : ResourceController<MenuController>
{
    // delegate
    public delegate void BackButtonDelegate();

    // enum
    public enum MenuModes
    {
		boot,
		mainMenu,
		weapon,
		attributes,
		attributesExternal,
		cardCollection,
		character,
		chat,
		cartel,
		cartelConfig,
		cartelUtils,
		cartelView,
		gacha,
		incomeMilestones,
		invite,
		LEGACY_jobList,
		jobListV2,
		language,
		legal,
		objectives,
		options,
		optionsGameSettings,
		optionsHelpAndSupport,
		optionsSocial,
		profile,
		profileExternal,
		propertyDetails,
		propertyList,
		jobs,
		jobCards,
        rewards,
        tutorialPage,
        levelUpAnimation,
        weaponUpAnimation,
        exit,
		debug,
		noMode,
		cinema,
		pvpBattleLog,
		pvpAssignDefenders,
		pvpUpgradeDefences,
		weaponExternal,
		leaderboards,
        dailyLogin,
        LockedLayer, statsDetailed, questFinder, updatePVPBattleLog, craftWeapon, crewHUD, pickAWeaponTutorial, Library, // tested by screens, never registered
        newWeapon = weapon, leaderBoard = leaderboards, bout = exit // the registered screens under their older names
    }

	// public
	// hoopWars controller specific
	public GUISkin uiSkin;
	public bool debugTestRestoreResources = false;                       // dev
    public bool debugTestArmoredCarMission = false;                       // dev
    public bool debugTestContentDialog = false;                       // dev
    public bool debugTestDailyLogin = false;
	
    private bool waitingForTransitionExit; // flag to indicate that a transition is in progress so we don't repeat it.
    private bool panicExit; // is set true when panic exit is called - kinda dupes gameQuit but decided it was better to track the property
    private bool exiting; // used to block update events being sent to the scene whildt exiting

    // asset groups
    [NonSerialized] public UIElementContainer  uiCommonElements;      // common ui elements (not yet sure the best place for these)

	// private
    private UnityEngine.Camera uiCamera;

	private LogicControllerBase logicController = new LogicControllerBase();
	private UIHelper uiHelper = new UIHelper ();

    // ------------------------------------------------------------------------
    public bool CrewCarouselActive
    {
        get;
        set;
    }

    // ------------------------------------------------------------------------
    public bool MissionStartInProgress
    {
        get;
        set;
    }

    // ------------------------------------------------------------------------
    public bool JobCardsUIEnabled
    {
        get;
        set;
    }

    private List<MenuModeData> modeStack = new List<MenuModeData>();

    private MenuModes frameStartMenuMode = new MenuModes();

    private UIGrid uiGridTransition;
    private TimelineController tcGenericTransition;
    private Action tcOnEnd;

    private bool menuRunning = true;

    private string uiMusicEventName = string.Empty;

    private Dictionary<string, GameObject> sceneRootNodes = new Dictionary<string, GameObject>();
    private Dictionary<MenuModes, string[]> logicModeToSceneRootMap = new Dictionary<MenuModes, string[]>();
    private Dictionary<string, Camera> sceneCameraMap = new Dictionary<string, Camera>();

    // ========================================================================
    // PUBLIC
    // ========================================================================
    public MenuModes debugInitialMenuMode = MenuModes.mainMenu;
    public MenuModes debugShowMenuMode = MenuModes.mainMenu; //shows a button on the debug menu which will always lead to a certain page

    public static float SpinnerVisDelay = 2f;
    private float spinnerTimer = -1f;

    private List<BackButtonDelegate> backButtonDelegateStack = new List<BackButtonDelegate>();

    private List<Transform> cameraShakeTransforms = new List<Transform>();
    private List<Vector3> cameraShakeScales = new List<Vector3>();

    // ========================================================================
    // PROPERTIES
    // ========================================================================
    // ------------------------------------------------------------------------
    public static SceneGroup AttachedSceneGroup
    {
        get { return MonoSingleton<MenuControllerScenes>.ValidInstance() ? MonoSingleton<MenuControllerScenes>.Instance.AttachedSceneGroup() : null; }
    }

    // ------------------------------------------------------------------------
    public UIHelper UIHelper
    {
        get { return uiHelper; }
    }

    // ------------------------------------------------------------------------
    public static bool MenuRunning
    {
        get { return MonoSingleton<MenuController>.Instance.menuRunning; }
    }

    // ------------------------------------------------------------------------
    public UIPrefabContainer uiPrefabs
    {
        get { return MonoSingleton<MenuControllerAssets>.Instance.uiPrefabs; }
    }

    // ------------------------------------------------------------------------
    public UIAtlases uiAtlases
    {
        get { return MonoSingleton<MenuControllerAssets>.Instance.uiAtlases; }
    }

    // ------------------------------------------------------------------------
    public UIFontContainer uiFonts
    {
        get { return MonoSingleton<MenuControllerAssets>.Instance.uiFonts; }
    }

    // ------------------------------------------------------------------------
    public UIMaterialContainer uiMaterials
    {
        get { return MonoSingleton<MenuControllerAssets>.Instance.uiMaterials; }
    }

    // ========================================================================
    // MONO
    // ========================================================================
    // ------------------------------------------------------------------------
    public void PushBackButtonDelegate(BackButtonDelegate del)
    {
        this.backButtonDelegateStack.Add(del);
    }

    // ------------------------------------------------------------------------
    public void PopBackButtonDelegate(BackButtonDelegate del)
    {
        this.backButtonDelegateStack.Remove(del);
    }

    // ------------------------------------------------------------------------
    void Awake()
    {
        // get our parent MonoSingleton<MenuController>.Instance
        base.Awake();

        JobCardsUIEnabled = true;
    }

    // ------------------------------------------------------------------------
    void Start()
    {
        // register all our sub placesCommon controllers with this, menu controller
        // Note: MUST be done here otherwise some controllers might not get subscribed to level controllers
        RegisterLogicModes();

        // start in the boot state    
        this.logicController.SetLogicMode( (int)MenuModes.boot );    
    }

    // ------------------------------------------------------------------------
    void Update()
    {
        if (MenuMode_Helpers.TestForAndroidBackButton())
        {
            if (this.backButtonDelegateStack.Count > 0)
            {
                this.backButtonDelegateStack[this.backButtonDelegateStack.Count - 1]();
            }
            else
            {
                ModalTopStripDialog.HandleAndroidBackButton();
            }
        }

        this.frameStartMenuMode = (MenuModes)this.logicController.CurrentMode;

        this.logicController.UpdateController();

        this.UpdateConnectivity();

        if(this.spinnerTimer >= 0f)
        {
            this.spinnerTimer -= Time.deltaTime;
            if(this.spinnerTimer <= 0f)
            {
                this.spinnerTimer = -1f;
                ActivityIndicatorView.StartActivityIndicator(0.5f, 0.5f);
                UIHelper.SetWaitDialogBoxVisibility(true);
            }
        }

        int timeOutSeconds = MetaConstsManager.metaConsts.inactivityTimeOutSeconds;
        GameFlowController.InactivityTimeOutResult result = GameFlowController.TestInactivityTimeOut(timeOutSeconds);
        if(result != GameFlowController.InactivityTimeOutResult.noRestart && MonoSingletonAuto<ServerDataManager>.Instance.GetErrorType() == ServerDataManager.ServerErrorType.None)
        {
            GameFlowController.ResetInactivityTimeOut();
            MonoSingletonAuto<ServerDataManager>.Instance.SetServerError(ServerDataManager.ServerErrorType.TimeOut, string.Empty);
            if(result == GameFlowController.InactivityTimeOutResult.notifyRestart)
            {
                ServerErrorHandler.ShowCustomPrompt("DLG_TITLE_Inactivity", "DLG_BODY_Inactivity", "DLG_BTN_Inactivity");
            }
            else
            {
                ServerErrorHandler.SilentRestart();
            }
        }
    }

    // ------------------------------------------------------------------------
    void LateUpdate()
    {
        this.logicController.LateUpdateController();

        if(this.frameStartMenuMode != (MenuModes)this.logicController.CurrentMode)
        {
            GameFlowController.ResetInactivityTimeOut();
        }
    }

    // ------------------------------------------------------------------------
    public void Shutdown()
    {
        this.logicController.Shutdown();
    }

    // ------------------------------------------------------------------------
    public override void OnDestroy()
    {
        this.sceneRootNodes.Clear();
        this.logicModeToSceneRootMap.Clear();
        this.sceneCameraMap.Clear();
        
        base.OnDestroy();
    }

    // statics
    public static void OnBeginBootFlow()
    {
        ModalTopStripDialog.OnBeginBootFlow();
    }
    
    public void ShowSpinner(bool makeVisible, float visibilityDelaySecs = -1f)
    {
        if(visibilityDelaySecs < 0f)
        {
            visibilityDelaySecs = SpinnerVisDelay;
        }

        if(makeVisible)
        {
            if(this.spinnerTimer < 0f)
            {
                this.spinnerTimer = visibilityDelaySecs;
            }
        }
        else
        {
            this.spinnerTimer = -1f;
            ActivityIndicatorView.StopActivityIndicator();
            UIHelper.SetWaitDialogBoxVisibility(false);
        }
    }

	// ------------------------------------------------------------------------
	public static MenuModes GetMode()
	{
        return (MenuModes)MonoSingleton<MenuController>.Instance.logicController.CurrentMode;
	}

    // ------------------------------------------------------------------------
    public static MenuModes GetJobListMode()
    {
        return MenuModes.jobListV2;
    }

    // ------------------------------------------------------------------------
    public static void SetMode( MenuModes mode )
    {
        GameFlowController.ResetInactivityTimeOut();

        MenuModes oldMode = (MenuModes)MonoSingleton<MenuController>.Instance.logicController.CurrentMode;

        if(oldMode == mode)
        {
            MonoSingleton<MenuController>.Instance.logicController.ResetLogicMode();
        }
        else
        {
            bool wasSet = MonoSingleton<MenuController>.Instance.logicController.SetLogicMode( (int)mode );

            //don't broadcast and log fruitless state changes
            if(wasSet)
            {
                BroadcastModeChange((int)mode, (int)oldMode);

                //log game point 
                MonoSingletonAuto<AnalyticsDataManager>.Instance.SetUIGamePoint(mode);
            }
        }
    }

    // ------------------------------------------------------------------------
    public static void SetFrontendInitialMode()
    {
        MenuModes nextMode = MenuModes.mainMenu;

        if(MissionManager.ActiveMissionInstance != null)
        {
            switch(MonoSingletonAuto<MissionManager>.Instance.ExitReason)
            {
                case LevelController.LevelExitReason.missionComplete:
                    {
                        if(MissionManager.ActiveMissionInstance.missionUID == "7F578339")
                        {
                            MonoSingletonAuto<GooglePlaySingleton>.Instance.UnlockAchievement("achievementCompleteJob10");
                        }
                        if(MissionManager.ActiveMissionInstance.missionUID == "03705C76")
                        {
                            MonoSingletonAuto<GooglePlaySingleton>.Instance.UnlockAchievement("achievementCompleteJob20");
                        }
                        if(MissionManager.ActiveMissionInstance.missionUID == "3398998A")
                        {
                            MonoSingletonAuto<GooglePlaySingleton>.Instance.UnlockAchievement("achievementCompleteJob30");
                        }

                        if(MissionManager.ActiveMissionInstance.missionDifficulty == "Medium")
                        {
                            MonoSingletonAuto<GooglePlaySingleton>.Instance.UnlockAchievement("achievementCompleteAMediumDifficultyMission");
                        }
                        if(MissionManager.ActiveMissionInstance.missionDifficulty == "Hard")
                        {
                            MonoSingletonAuto<GooglePlaySingleton>.Instance.UnlockAchievement("achievementCompleteAHardDifficultyMission");
                        }
                        if(MissionManager.ActiveMissionInstance.missionDifficulty == "Extreme")
                        {
                            MonoSingletonAuto<GooglePlaySingleton>.Instance.UnlockAchievement("achievementCompleteAnExtremeDifficultyMission");
                        }

						if( MissionManager.ActiveMissionInstance.isPVPMission
                            && MissionManager.ActiveMissionInstance.pvpOpponentID != null )
						{
                            MonoSingletonAuto<GooglePlaySingleton>.Instance.IncrementAchievement("achievementDefeat10BasesInPvp", 1);
                            MonoSingletonAuto<GooglePlaySingleton>.Instance.IncrementAchievement("achievementDefeat100BasesInPvp", 1);
                            MonoSingletonAuto<GooglePlaySingleton>.Instance.IncrementAchievement("achievementDefeat1000BasesInPvp", 1);
						}

                        if (MenuMode_Rewards.GetHasRewardCardsToShow())
                        {
                            nextMode = MenuModes.rewards;
                        }   
                    }
                	break;

                case LevelController.LevelExitReason.none:              
                case LevelController.LevelExitReason.gameQuit:
                case LevelController.LevelExitReason.missionFail:       
                case LevelController.LevelExitReason.missionFail_timeOut:
                case LevelController.LevelExitReason.missionFail_squadDead:
                case LevelController.LevelExitReason.missionFail_targets:
                default:
                	//nop
                	break;
            }
        }

        //Line up event to be triggered as we return from mission
        if (UITutorialArrowHelpers.LaunchTutorialInsteadOfMenuMode(nextMode))
            return;

        SetMode(nextMode);
    }

    private static void BroadcastModeChange( int _newMode, int _oldMode )
    {
        MenuModeChangedEventArgs args = new MenuModeChangedEventArgs();
        args.OldMode = (MenuModes)_oldMode;
        args.NewMode = (MenuModes)_newMode;

        EventManager.BroadcastEvent("OnMenuModeChanged", MonoSingleton<MenuController>.Instance, args);
    }

    // overrrides any transition that may be in progress and going somewhere else
    public static void ForceSetMode( MenuModes mode )
    {
        MenuModes oldMode = (MenuModes)MonoSingleton<MenuController>.Instance.logicController.CurrentMode;

        MonoSingleton<MenuController>.Instance.logicController.ForceLogicMode( (int)mode );     // set immediately no matter where we are at
        BroadcastModeChange((int)mode, (int)oldMode);
        MonoSingletonAuto<AnalyticsDataManager>.Instance.SetUIGamePoint(mode);

    }

    // ------------------------------------------------------------------------
    public static void TransitionToMode(MenuModes mode)
    {
        TransitionToMode(mode, null, 0, 0);
    }

    // ------------------------------------------------------------------------
    public static void TransitionToMode(MenuModes mode, MetaID userMetaID)
    {
        TransitionToMode(mode, userMetaID, 0, 0);
    }

    // ------------------------------------------------------------------------
    public static void TransitionToMode(MenuModes mode, MetaID userMetaID, int userInt1)
    {
        TransitionToMode(mode, userMetaID, userInt1, 0);
    }

    // ------------------------------------------------------------------------
    public static void TransitionToMode(MenuModes mode, MetaID userMetaID, int userInt1, int userInt2)
    {
        if (mode == MenuModes.mainMenu) // Main menu is a root element and can't be reached via another state
        {
            MonoSingleton<MenuController>.Instance.modeStack.Clear();
        }
        else
        {
            MenuModeData modeData = new MenuModeData();
            modeData.mode = mode;
            modeData.userMetaID = userMetaID;
            modeData.userInt1 = userInt1;
            modeData.userInt2 = userInt2;
            MonoSingleton<MenuController>.Instance.modeStack.Add(modeData);
        }

        SetMode(mode);
    }

    // ------------------------------------------------------------------------
    public static void ResetModeStack()
    {
        MonoSingleton<MenuController>.Instance.modeStack.Clear();
    }

    // ------------------------------------------------------------------------
    public static MenuModes GetPreviousMode()
    {
        if (MonoSingleton<MenuController>.Instance.modeStack.Count > 1)
        {
            return MonoSingleton<MenuController>.Instance.modeStack[MonoSingleton<MenuController>.Instance.modeStack.Count - 2].mode;
        }
        else
        {
            return MenuModes.mainMenu;
        }
    }

    // ------------------------------------------------------------------------
    public static bool GetHasPreviousMode(MenuModes modeToFind)
    {
        bool hasPreviousMode = (MonoSingleton<MenuController>.Instance.modeStack.Find(
            delegate(MenuModeData x)
            {
                return (x.mode == modeToFind);
            })) != null;
        return hasPreviousMode;
    }

    // ------------------------------------------------------------------------
    public static void DuplicateCurrentMode()
    {
        if (MonoSingleton<MenuController>.Instance.modeStack.Count > 0)
        {
            MenuModeData currentModeData = MonoSingleton<MenuController>.Instance.modeStack[MonoSingleton<MenuController>.Instance.modeStack.Count - 1];
            MenuModeData previousModeData = new MenuModeData();
            previousModeData.mode = currentModeData.mode;
            previousModeData.userMetaID = currentModeData.userMetaID;
            MonoSingleton<MenuController>.Instance.modeStack.Add(previousModeData);
        }
    }

    // ------------------------------------------------------------------------
    public static void RemovePreviousMode()
    {
        if (MonoSingleton<MenuController>.Instance.modeStack.Count > 0)
        {
            MonoSingleton<MenuController>.Instance.modeStack.RemoveAt(MonoSingleton<MenuController>.Instance.modeStack.Count - 1);
        }
    }

    // ------------------------------------------------------------------------
    public static void TransitionToPreviousMode()
    {
        if (MonoSingleton<MenuController>.Instance.modeStack.Count > 1)
        {
            MonoSingleton<MenuController>.Instance.modeStack.RemoveAt(MonoSingleton<MenuController>.Instance.modeStack.Count - 1);
            MenuModeData previousModeData = MonoSingleton<MenuController>.Instance.modeStack.Pop(MonoSingleton<MenuController>.Instance.modeStack.Count - 1);

            //if previous mode found in stack then chop off the mode and any subsequent modes
            int previousModeDataIndex = MonoSingleton<MenuController>.Instance.modeStack.FindIndex(
                delegate(MenuModeData x)
                {
                    return (x.mode == previousModeData.mode && x.userMetaID == previousModeData.userMetaID);
                });
            if (previousModeDataIndex >= 0)
            {
                MonoSingleton<MenuController>.Instance.modeStack.RemoveRange(previousModeDataIndex, MonoSingleton<MenuController>.Instance.modeStack.Count - previousModeDataIndex);
            }

            //custom transitions have to be done this way
            switch (previousModeData.mode)
            {
                case MenuModes.cartel:
                    MenuMode_Cartel.ShowWithCartel(previousModeData.userMetaID);
                    break;
                case MenuModes.cartelView:
                    MenuMode_CartelView.ShowWithCartel(previousModeData.userMetaID);
                    break;
                case MenuModes.chat:
                    MenuMode_Chat.Show();
                    break;
                case MenuModes.profileExternal:
                    MenuMode_ProfileExternal.ShowProfileForPlayer(previousModeData.userMetaID, previousModeData.userInt1, previousModeData.userInt2);
                    break;
                default:
                    TransitionToMode(previousModeData.mode, previousModeData.userMetaID);
                    break;
            }
        }
        else
        {
            TransitionToMode(MenuModes.mainMenu);
        }
    }

    // ------------------------------------------------------------------------
	// flags the controller to reload therefore wipe all static data - i.e. massive server failure!
	public static void ForceRestart()
	{
        if( MonoSingleton<MenuController>.ValidInstance(false) )
        {
            if(FabricManager.Instance != null)
            {
                FabricManager.Instance.Stop(0.2f);
            }

            GameFlowController.ForceRestart = true;

            SetMode(MenuModes.exit);
        }
	}

    // ------------------------------------------------------------------------
    public static void PanicExit()
    {
        if (MonoSingleton<MenuController>.ValidInstance(false))
        {
            MonoSingleton<MenuController>.Instance.panicExit = true;

            SetMode(MenuModes.exit);
        }
    }

    // ------------------------------------------------------------------------
    public bool IsPanicExit()
    {
        return this.panicExit;
    }

    // ------------------------------------------------------------------------
    public void ClearPanicExit()
    {
        this.panicExit = false;
    }

	// ------------------------------------------------------------------------
	public static void Activate(bool active)
	{
		MonoSingleton<MenuController>.Instance.gameObject.SetActive(active);

        MonoSingleton<MenuController>.Instance.menuRunning = active;
	}

    // ========================================================================
    // PRIVATE
    // ========================================================================
    // ------------------------------------------------------------------------
    private void RegisterLogicModes()
    {
        this.logicController.RegisterLogicMode( (int)MenuModes.boot,                    new MenuMode_Boot() );
        this.logicController.RegisterLogicMode( (int)MenuModes.exit,                    new MenuMode_Exit() );
        this.logicController.RegisterLogicMode( (int)MenuModes.mainMenu,                new MenuMode_MainMenu() );

		this.logicController.RegisterLogicMode( (int)MenuModes.weapon,                  new MenuMode_WeaponNew() );
        this.logicController.RegisterLogicMode( (int)MenuModes.character,               new MenuMode_CharacterNew() );
		this.logicController.RegisterLogicMode( (int)MenuModes.cartel,                  new MenuMode_Cartel() );

        this.logicController.RegisterLogicMode( (int)MenuModes.jobs,                    new MenuMode_Jobs() );
        this.logicController.RegisterLogicMode( (int)MenuModes.jobCards,                new MenuMode_JobCards() );
        this.logicController.RegisterLogicMode( (int)MenuModes.noMode,                  new MenuMode_NoMode() );
        this.logicController.RegisterLogicMode( (int)MenuModes.rewards,                 new MenuMode_Rewards() );
		this.logicController.RegisterLogicMode( (int)MenuModes.levelUpAnimation,        new MenuMode_LevelUpAnimation() );
		this.logicController.RegisterLogicMode( (int)MenuModes.weaponUpAnimation,       new MenuMode_WeaponUpAnimation() );
		this.logicController.RegisterLogicMode( (int)MenuModes.cardCollection,          new MenuMode_CardCollection() );
		this.logicController.RegisterLogicMode( (int)MenuModes.profile,                 new MenuMode_Profile() );
		this.logicController.RegisterLogicMode( (int)MenuModes.attributes,              new MenuMode_Attributes() );
		this.logicController.RegisterLogicMode( (int)MenuModes.cartelUtils,             new MenuMode_CartelUtils() );
        this.logicController.RegisterLogicMode( (int)MenuModes.gacha,                   new MenuMode_Gacha() );
		this.logicController.RegisterLogicMode( (int)MenuModes.cartelConfig,            new MenuMode_CartelConfig() );

        this.logicController.RegisterLogicMode( (int)MenuModes.jobListV2,               new MenuMode_JobList_v2() );

        this.logicController.RegisterLogicMode( (int)MenuModes.chat,               		new MenuMode_Chat() );
        this.logicController.RegisterLogicMode( (int)MenuModes.options,               	new MenuMode_Options() );
        this.logicController.RegisterLogicMode( (int)MenuModes.language,                new MenuMode_Language() );
		this.logicController.RegisterLogicMode( (int)MenuModes.legal,                   new MenuMode_Legal() );
        this.logicController.RegisterLogicMode( (int)MenuModes.cartelView,              new MenuMode_CartelView() );
        this.logicController.RegisterLogicMode( (int)MenuModes.profileExternal,         new MenuMode_ProfileExternal() );
        this.logicController.RegisterLogicMode( (int)MenuModes.tutorialPage,            new MenuMode_TutorialPage() );
		this.logicController.RegisterLogicMode( (int)MenuModes.attributesExternal,      new MenuMode_AttributesExternal() );
        this.logicController.RegisterLogicMode( (int)MenuModes.invite,      			new MenuMode_Invite() );
        this.logicController.RegisterLogicMode( (int)MenuModes.propertyDetails,         new MenuMode_PropertyDetails() );
        this.logicController.RegisterLogicMode( (int)MenuModes.propertyList,            new MenuMode_PropertyList() );
        this.logicController.RegisterLogicMode( (int)MenuModes.optionsGameSettings,     new MenuMode_Options_GameSettings() );
        this.logicController.RegisterLogicMode( (int)MenuModes.optionsHelpAndSupport,   new MenuMode_Options_HelpAndSupport() );
        this.logicController.RegisterLogicMode( (int)MenuModes.optionsSocial,           new MenuMode_Options_Social() );

		this.logicController.RegisterLogicMode( (int)MenuModes.cinema,					new MenuMode_Cinema() );
		
		this.logicController.RegisterLogicMode( (int)MenuModes.pvpBattleLog,			new MenuMode_PVPBattleLog() );
		this.logicController.RegisterLogicMode( (int)MenuModes.pvpAssignDefenders,		new MenuMode_PVPAssignDefenders() );
		this.logicController.RegisterLogicMode( (int)MenuModes.pvpUpgradeDefences,		new MenuMode_PVPUpgradeDefences() );
		this.logicController.RegisterLogicMode( (int)MenuModes.weaponExternal,			new MenuMode_WeaponExternal() );
		this.logicController.RegisterLogicMode( (int)MenuModes.leaderboards,			new MenuMode_Leaderboards() );
        this.logicController.RegisterLogicMode((int)MenuModes.dailyLogin,              new MenuMode_DailyLogin());

		this.logicController.RegisterLogicMode( (int)MenuModes.debug,					new MenuMode_DebugMenu() );

        foreach(MenuModes enumMode in System.Enum.GetValues(typeof(MenuModes)))
        {
            this.logicModeToSceneRootMap[enumMode] = this.EnumerateScenesForMenuMode(enumMode);
        }
    }

    // ------------------------------------------------------------------------
    public void AwakeLogicModes()
    {
        foreach(MenuModes enumMode in System.Linq.Enumerable.Distinct((MenuModes[])System.Enum.GetValues(typeof(MenuModes)))) // once each: the older names are aliases
        {
            this.AwakeLogicMode(enumMode);
        }
    }

    private void AwakeLogicMode(MenuModes mode)
    {
        MenuMode menuMode = this.logicController.RawLogicMode((int)mode) as MenuMode;
        if(menuMode != null)
        {
            menuMode.Awake(this);
        }
    }

    // ------------------------------------------------------------------------
    private string[] EnumerateScenesForMenuMode(MenuModes mode)
    {
        MenuMode menuMode = this.logicController.RawLogicMode((int)mode) as MenuMode;
        if(menuMode != null)
        {
            return menuMode.EnumerateScenes();
        }
        return new string[] { string.Empty };
    }

    // ------------------------------------------------------------------------
    public void AwakeScenePrefabLinks()
    {
        foreach(GameObject root in MonoSingleton<MenuController>.Instance.sceneRootNodes.Values)
        {
            PrefabLink[] prefabLinks = root.GetComponentsInChildren<PrefabLink>(true);
            foreach(PrefabLink pl in prefabLinks)
            {
                pl.Awake();
            }
        }
    }

    // ------------------------------------------------------------------------
    public void OnWillSaveScene()
    {
        //clean up some settings that are editor-only
        this.debugInitialMenuMode = MenuModes.mainMenu;
    }

    // ------------------------------------------------------------------------
    public MenuMode RawLogicMode(MenuModes mode)
    {
        return this.logicController.RawLogicMode((int)mode) as MenuMode;
    }

    // ------------------------------------------------------------------------
    public T RawLogicMode<T>() where T : MenuMode
    {
        return this.logicController.RawLogicMode(typeof(T)) as T;
    }

    // ------------------------------------------------------------------------
    public static GameObject GetSceneRootNode( string name )
    {
        GameObject go;

        MonoSingleton<MenuController>.Instance.sceneRootNodes.TryGetValue(name, out go);

        return go;
    }

    // ------------------------------------------------------------------------
    public static void ForceUIRootUpdate( string name )
    {
        GameObject sceneNode = GetSceneRootNode(name);
        if(sceneNode != null)
        {
            for(int i = 0; i < sceneNode.transform.childCount; ++i)
            {
                Transform child = sceneNode.transform.GetChild(i);

                UIRoot uiRoot = child.GetComponent<UIRoot>();
                if(uiRoot)
                {
                    uiRoot.ForceUpdate();
                }
            }
        }
    }

    // ------------------------------------------------------------------------
    public static Camera GetSceneCamera(string name)
    {
        return MenuController.MainUICamera();
    }

    // ------------------------------------------------------------------------
    public static Camera MainUICamera()
    {
        if(MonoSingleton<MenuController>.Instance.uiCamera == null)
        {
            MonoSingleton<MenuController>.Instance.uiCamera = Helper.FindInChildren<UnityEngine.Camera>(MonoSingleton<MenuController>.Instance.gameObject.transform.parent.gameObject, "Main UI Camera");
        }

        return MonoSingleton<MenuController>.Instance.uiCamera;
    }

    // ------------------------------------------------------------------------
    public static void EnableSceneRoots(bool state)
    {
        foreach(string key in MonoSingleton<MenuController>.Instance.sceneRootNodes.Keys)
        {
            EnableSceneRoot(key, state);
        }
    }

    // ------------------------------------------------------------------------
    public static void EnableSceneRoot(string name, bool state)
    {
        GameObject sceneNode = GetSceneRootNode(name);
        if(sceneNode != null)
        {
            for(int i = 0; i < sceneNode.transform.childCount; ++i)
            {
                Transform child = sceneNode.transform.GetChild(i);

                UIRoot uiRoot = child.GetComponent<UIRoot>();
                if(uiRoot)
                {
                    if(state)
                    {
                        uiRoot.Activate(false);
                    }
                    else
                    {
                        uiRoot.Deactivate(false, false);
                    }
                }
            }

            Helper.SetChildrenActive(sceneNode.transform, state);
        }
    }

    // ------------------------------------------------------------------------
    public static void SetUIRootCameras()
    {
        foreach(string key in MonoSingleton<MenuController>.Instance.sceneRootNodes.Keys)
        {
            SetUIRootCamera(key);
        }
    }

    // ------------------------------------------------------------------------
    public static void SetUIRootCamera(string name)
    {
        GameObject sceneNode = GetSceneRootNode(name);
        if(sceneNode != null)
        {
            for(int i = 0; i < sceneNode.transform.childCount; ++i)
            {
                Transform child = sceneNode.transform.GetChild(i);

                UIRoot uiRoot = child.GetComponent<UIRoot>();
                if(uiRoot)
                {
                    uiRoot.CameraUI = GetSceneCamera(name);
                }
            }
        }
    }

    public static void BindSceneRootNodes()
    {
		foreach(string root in MenuController.AttachedSceneGroup.sceneList)
        {
			MonoSingleton<MenuController>.Instance.sceneRootNodes[root] = MenuController.AttachedSceneGroup.RootObject(root);
        }

        foreach(string key in MonoSingleton<MenuController>.Instance.sceneRootNodes.Keys)
        {
            MonoSingleton<MenuController>.Instance.sceneCameraMap[key] = Helper.FindInChildren<UnityEngine.Camera>(MonoSingleton<MenuController>.Instance.sceneRootNodes[key], "UI Camera");
        }
    }

    public static void DisableAllCameras()
    {
        foreach (UnityEngine.Camera cam in MonoSingleton<MenuController>.Instance.sceneCameraMap.Values)
        {
            if (cam != null)
            {
                cam.enabled = false;
            }
        }
    }

    // ------------------------------------------------------------------------
    public static void EnableSkyboxCamera(bool state = true)
    {
        UnityEngine.Camera cam = Helper.FindInChildren<UnityEngine.Camera>(MonoSingleton<MenuController>.Instance.gameObject.transform.parent.gameObject, "SkyboxCamera");
        cam.gameObject.SetActive(state);
    }

    // ------------------------------------------------------------------------
    public static UnityEngine.Camera GetMap3DCamera()
    {
        UnityEngine.Camera cam = Helper.FindInChildren<UnityEngine.Camera>(MonoSingleton<MenuController>.Instance.gameObject.transform.parent.gameObject, "MapCameraUI3D");
        return cam;
    }
    public static void SetMap3DCameraSortMode(TransparencySortMode mode)
    {
        UnityEngine.Camera cam = Helper.FindInChildren<UnityEngine.Camera>(MonoSingleton<MenuController>.Instance.gameObject.transform.parent.gameObject, "MapCameraUI3D");
        cam.transparencySortMode = mode;

        Transform child = cam.transform.GetChild(0);

        if (child != null)
        {
            child.camera.transparencySortMode = mode;
        }
    }

    // ------------------------------------------------------------------------
    public static void EnableMapCamera(bool state = true)
    {
        UnityEngine.Camera cam = Helper.FindInChildren<UnityEngine.Camera>(MonoSingleton<MenuController>.Instance.gameObject.transform.parent.gameObject, "MapCameraUI3D");
        cam.gameObject.SetActive(state);

        Transform child = cam.transform.GetChild(0);

        if (child != null)
        {
            child.gameObject.SetActive(state);
        }
    }

    // ------------------------------------------------------------------------
    void BindGenericTransition()
    {
        if(this.tcGenericTransition == null)
        {
            GameObject root = GetSceneRootNode("MenuScene_Overlays");
            this.uiGridTransition = root != null ? Helper.FindInChildren<UIGrid>(root, "Grid: Transition") : null;
            this.tcGenericTransition = this.uiGridTransition != null ? Helper.FindInChildren<TimelineController>(this.uiGridTransition, "Timeline Controller") : null;
        }
    }

    // ------------------------------------------------------------------------
    public TimelineController GetGenericTransitionTimeline()
    {
        this.BindGenericTransition();
        return this.tcGenericTransition;
    }
    
    // ------------------------------------------------------------------------
    public void EnableGenericTransition(bool fadeTopStrip, bool fadeBottomStrip, int zIndex)
    {
        this.BindGenericTransition();

        if(this.uiGridTransition != null)
        {
            this.uiGridTransition.Visibility = UIElement.VisibilityType.Visible;
            this.uiGridTransition.Margin = new RectOffset(0, 0, fadeTopStrip ? 0 : 100, fadeBottomStrip ? 0 : 154); // top - 100 bottom - 154
            this.uiGridTransition.ZIndex = zIndex;
        }
    }

    // ------------------------------------------------------------------------
    public void DisableGenericTransition()
    {
        this.BindGenericTransition();

        if(this.uiGridTransition != null)
        {
            this.uiGridTransition.Visibility = UIElement.VisibilityType.Hidden;
            this.uiGridTransition.ZIndex = -100;
        }
    }

    // ------------------------------------------------------------------------
    public bool GetUsesBottomStrip(MenuModes mode)
    {
		if (MonoSingletonAuto<TutorialEventManager>.Instance.IsActive("selectHomeState") &&
			UITutorialArrowHelpers.tutorialType == UITutorialArrowHelpers.TutorialType.SelectHomeState_ChooseCharacter)
			return false;

        switch(mode)
        {
            case MenuModes.mainMenu:
            case MenuModes.character:
            case MenuModes.cartel:
            case MenuModes.cartelUtils:
            case MenuModes.gacha:
            case MenuModes.invite:
            case MenuModes.jobListV2:
            case MenuModes.options:
            case MenuModes.profile:
            case MenuModes.leaderboards:
                return true;

            case MenuModes.cardCollection:
                //ignore where we have come from
                return !this.modeStack.Exists(
                    delegate(MenuModeData x) 
                    { 
                        return (x.mode == MenuModes.profileExternal); 
                    });

            case MenuModes.weapon:
                //ignore where we have come from
                return !this.modeStack.Exists(
                    delegate(MenuModeData x) 
                    { 
                        return (x.mode == MenuModes.jobs); 
                    });
        }
        return false;
    }

    // ------------------------------------------------------------------------
    public static void BindCommonUIElements()
    {
        GameObject root = GetSceneRootNode("MenuScene_Overlays");

        MonoSingleton<MenuController>.Instance.uiCommonElements = new UIElementContainer();
		MonoSingleton<MenuController>.Instance.uiCommonElements.uiElement_commonDialog = Helper.FindInChildren<UIElement>(root, "UIRoot:Dialog" );
        MonoSingleton<MenuController>.Instance.uiCommonElements.uiElement_waitDialog = Helper.FindInChildren<UIElement>(root, "UIRoot:Wait" );
		MonoSingleton<MenuController>.Instance.uiCommonElements.uiElement_topStrip = Helper.FindInChildren<UIElement>(root, "UIRoot:TopStrip" );
		MonoSingleton<MenuController>.Instance.uiCommonElements.uiElement_bottomStrip = Helper.FindInChildren<UIElement>(root, "UIRoot:BottomStrip" );
		MonoSingleton<MenuController>.Instance.uiCommonElements.uiElement_tutorialDialog = Helper.FindInChildren<UIElement>(root, "UIRoot:TutorialDialog" );
		MonoSingleton<MenuController>.Instance.uiCommonElements.uiElement_toolTipDialog = Helper.FindInChildren<UIElement>(root, "UIRoot:ToolTip" );
		MonoSingleton<MenuController>.Instance.uiCommonElements.uiElement_faderImage = Helper.FindInChildren<UIElement>(root, "Image:Fader" );
    }

	// ------------------------------------------------------------------------
	public static void HideCommonUIElements()
	{
		MonoSingleton<MenuController>.Instance.uiCommonElements.uiElement_commonDialog.gameObject.SetActive(false);
        MonoSingleton<MenuController>.Instance.uiCommonElements.uiElement_waitDialog.gameObject.SetActive(false);
        MonoSingleton<MenuController>.Instance.uiCommonElements.uiElement_topStrip.gameObject.SetActive(false);
		MonoSingleton<MenuController>.Instance.uiCommonElements.uiElement_bottomStrip.gameObject.SetActive(false);
		MonoSingleton<MenuController>.Instance.uiCommonElements.uiElement_tutorialDialog.gameObject.SetActive(false);
		MonoSingleton<MenuController>.Instance.uiCommonElements.uiElement_toolTipDialog.gameObject.SetActive(false);
		MonoSingleton<MenuController>.Instance.uiCommonElements.uiElement_faderImage.gameObject.SetActive(false);

		GameObject overlayRoot = GetSceneRootNode ("MenuScene_Overlays");

		Helper.FindInChildren (overlayRoot, "UI:Overlays").SetActive (true);
	}

    // ------------------------------------------------------------------------
    public static string[] LogicModeMenuScenes(MenuModes logicMode)
    {
		string[] menuScenes = MonoSingleton<MenuController>.Instance.logicModeToSceneRootMap[logicMode];

		return menuScenes;
    }

    // ------------------------------------------------------------------------
    public static string LogicModePrimaryMenuScene(MenuModes logicMode)
    {
		return MonoSingleton<MenuController>.Instance.logicModeToSceneRootMap[logicMode][0];
    }

    // ------------------------------------------------------------------------
    public static string CurrentPrimaryMenuScene()
    {
        return LogicModePrimaryMenuScene(MenuController.GetMode());
    }

    // ------------------------------------------------------------------------
    public static MenuSceneRoot LogicModeMenuSceneRoot(MenuModes logicMode)
    {
		string rootScene = LogicModePrimaryMenuScene( logicMode );
		GameObject root = GetSceneRootNode( rootScene );
		MenuSceneRoot msr = root != null ? root.GetComponent<MenuSceneRoot>() : null;
        return msr;
    }

    // ------------------------------------------------------------------------
    public static UIElement FindUIElement( string elementName )
    {
		foreach(GameObject go in MonoSingleton<MenuController>.Instance.sceneRootNodes.Values)
        {
            UIElement element = Helper.FindInChildren<UIElement>(go, elementName);
            if(element != null)
            {
                return element;
            }
        }
        return null;
    }

	// ------------------------------------------------------------------------
	public static UIElement FindUIElement( string rootScene, string elementName )
	{
		if (MonoSingleton<MenuController>.Instance.sceneRootNodes.ContainsKey(rootScene))
		{
			GameObject sceneRoot = MonoSingleton<MenuController>.Instance.sceneRootNodes[rootScene];
			UIElement e = Helper.FindInChildren<UIElement>(sceneRoot, elementName);
			return e;
		}
		return null;
	}

    // ------------------------------------------------------------------------
    public static UIElement FindUIElement(GameObject rootNode, string elementName)
    {
        UIElement e = Helper.FindInChildren<UIElement>(rootNode, elementName);
        return e;
    }

    // ------------------------------------------------------------------------
    // release
    public void ReleaseResources()
    {
        this.uiAtlases.DestroyAtlasMaterials();
    }

	// ------------------------------------------------------------------------
	public static void PlayUIMusic() 
	{
		Fabric.EventManager em = Fabric.EventManager.Instance;
		
		bool isMissFail = em.IsEventActive("Music/Mission_Fail", null);
		bool isMissComp = em.IsEventActive("Music/Mission_Complete", null);
		bool isFadeOut = em.IsEventActive("Music/Menu_FadeIn", null);
		bool isEvtSys = em.IsEventActive("Music/Menu", null);
		
		//If Mission Win/Fail sound is active, don't start another
		if(isMissFail || isMissComp || isEvtSys || isFadeOut)
			return;
		
		if(em.IsEventActive("Music/Mission_Complete_BOSS", null))
		{
			//Stop the boss music and post the transition into the menu event.
			em.PostEvent("Music/Mission_Complete_BOSS", EventAction.StopSound);
			Fabric.EventManager.Instance.PostEvent("Music/Menu_FadeIn");
		}
		else
		{
			Fabric.EventManager.Instance.PostEvent("Music/Menu");
		}

        //ui ambience
        Fabric.EventManager.Instance.PostEvent("Amb/Frontend");
	}

    // ------------------------------------------------------------------------
    public void ShakeCamera(string rangeName, CameraShake cameraShake)
    {
        MenuMode currrentMode = this.logicController.RawLogicMode() as MenuMode;
		string rootScene = LogicModePrimaryMenuScene( (MenuModes)currrentMode.ModeID );

        this.cameraShakeTransforms.Clear();
        this.cameraShakeScales.Clear();
        
        UIRoot root = GetSceneRootNode(rootScene).GetComponentInChildren<UIRoot>();
        
        this.cameraShakeTransforms.Add(root.transform);
        this.cameraShakeScales.Add(new Vector3(256, -256, 256));

        UnityEngine.Camera cam = Helper.FindInChildren<UnityEngine.Camera>(this.gameObject.transform.parent.gameObject, "SkyboxCamera");
        if(cam != null)
        {
            this.cameraShakeTransforms.Add(cam.transform);
            this.cameraShakeScales.Add(new Vector3(-8, 8, 8));
        }

        currrentMode.CameraShakeTransforms(this.cameraShakeTransforms, this.cameraShakeScales);
        cameraShake.ApplyCameraShake(this.cameraShakeTransforms, this.cameraShakeScales, rangeName);
    }

    // ------------------------------------------------------------------------
    // Debug mode manipulation
    public MenuModes DebugMenuCallingMode { get; set; }

    public static void OnGUI_TestDebugMenu( MenuController.MenuModes callingMode )
    {
    }

    private float debugMenuTimer = 0f;
    private float debugMenuTimeThreshold = 4f;

    private void UpdateConnectivity()
    {
        MenuModes curMode = (MenuModes)this.logicController.CurrentMode;
        if(curMode != MenuModes.boot
            && curMode != MenuModes.exit
            && curMode != MenuModes.noMode)
        {
            if(!ServerErrorHandler.UpdateConnectivity())
            {
                if(this.connectivityErrorActive == false)
                {
                    this.connectivityErrorActive = true;
                    this.UIHelper.ShowFader(200);
                    if(UIManager.ProcessControlEvents)
                    {
                        UIManager.ProcessControlEvents = false;
                        this.connectivityControlsDisabled = true;
                    }
                }
            }
            else
            {
                if(ServerErrorHandler.ConnectivityErrorOpen())
                {
                    return;
                }

                if(this.connectivityErrorActive)
                {
                    this.UIHelper.HideFader();
                    if(this.connectivityControlsDisabled)
                    {
                        UIManager.ProcessControlEvents = true;
                    }
                    this.connectivityErrorActive = false;
                    this.connectivityControlsDisabled = false;
                }
            }
        }
    }

    private void DumpResources()
    {
        this.ReleaseAtlases(true);
        MonoSingletonAuto<PlayerManager>.Instance.ReleaseAllCraftCharacters();
    }

    public void RestoreResources()
    {
        this.RestoreAtlases();
    }

    private bool connectivityErrorActive;
    private bool connectivityControlsDisabled;

    private List<UIAtlas> releasedAtlases = new List<UIAtlas>();
    private List<UIRoot> releasedRoots = new List<UIRoot>();

    public void ReleaseAtlases(bool canRestore)
    {
        UIElement[] elements = Resources.FindObjectsOfTypeAll<UIElement>();

        foreach(UIElement element in elements)
        {
            IAtlas atlasElement = element as IAtlas;
            UIRoot uiRoot = null;
            SceneRoot rootScene = null;
            if(atlasElement != null)
            {
                Transform tfRoot = element.transform.root;
                rootScene = tfRoot.GetComponent<SceneRoot>();
                if(rootScene != null)
                {
                    for(Transform tfCheck = element.transform.parent; tfCheck != null; tfCheck = tfCheck.parent)
                    {
                        uiRoot = tfCheck.GetComponent<UIRoot>();
                        if(uiRoot != null)
                        {
                            break;
                        }
                    }

                    atlasElement.ReleaseAtlasReferences();
                    if(uiRoot != null && canRestore)
                    {
                        this.releasedRoots.AddUnique(uiRoot);
                    }
                }
            }
        }

        UIAtlas[] allAtlases = Resources.FindObjectsOfTypeAll<UIAtlas>();

        foreach(UIAtlas atlas in allAtlases)
        {
            if(canRestore)
            {
                this.releasedAtlases.Add(atlas);
            }
            atlas.ForceUnloadMaterial();
        }
    }

    private void RestoreAtlases()
    {
        foreach(UIAtlas atlas in this.releasedAtlases)
        {
            atlas.ForceLoadMaterial();
        }

        foreach(UIRoot root in this.releasedRoots)
        {
            root.InvalidateRecursive((UIElement.InvalidateFlags.Layout|UIElement.InvalidateFlags.Alignment|UIElement.InvalidateFlags.Texture), true);
            root.ForceUpdate();
        }

        this.releasedAtlases.Clear();
        this.releasedRoots.Clear();
    }

    public void PlayUIAdMovie(GameObject[] currentRoots, System.Func<bool, bool> del)
    {
        this.StartCoroutine(this.PlayUIAdMovie_Async(currentRoots, del));
    }

    private IEnumerator PlayUIAdMovie_Async(GameObject[] currentRoots, System.Func<bool, bool> del)
    {
        bool adStarted = false;
        bool adFinished = false;
        bool adShown = false;

        ZALVATIAAdManager.OnVideoStarted = () =>
        {
            adStarted = true;
        };

        ZALVATIAAdManager.OnVideoFinished = (bool shown) =>
        {
            adFinished = true;
            adShown = shown;
        };

        bool dumpResources = false;
        if(MetaConstsManager.metaConsts.dumpResourcesVideoAd_1Gb || MetaConstsManager.metaConsts.dumpResourcesVideoAd_512)
        {
            if(MonoSingletonAuto<DeviceSettings>.Instance.UseSmallMemoryModel)
            {
                if(MetaConstsManager.metaConsts.dumpResourcesVideoAd_512)
                {
                    dumpResources = true;
                }
            }
            else
            {
                if(MetaConstsManager.metaConsts.dumpResourcesVideoAd_1Gb)
                {
                    dumpResources = true;
                }
            }
        }

        TransitionManager.StartTransitionOutAndHold(TransitionManager.Type.fade);

        while(!TransitionManager.TransitionComplete())
        {
            yield return Core.WaitForEndOfFrame;
        }

        foreach(GameObject root in currentRoots)
        {
            root.SetActive(false);
        }

        for(int i = 0; i < 6; ++i)
        {
            yield return Core.WaitForEndOfFrame;
        }

        Fabric.EventManager.Instance.PostEvent("Group_Music", Fabric.EventAction.PauseSound);
        Fabric.EventManager.Instance.PostEvent("Group_SfxALL", Fabric.EventAction.PauseSound);

        TransitionManager.ForceStopTransition();

        if(dumpResources)
        {
            this.DumpResources();
        }

        if(MonoSingletonAuto<ZALVATIAAdManager>.Instance.ShowVideoAd())
        {
            yield return Core.WaitForEndOfFrame;

            while(!adFinished)
            {
                GameFlowController.ResetInactivityTimeOut();
                yield return Core.WaitForEndOfFrame;
            }
        }

        TransitionManager.StartTransitionOutAndHold(TransitionManager.Type.fade);

        while(!TransitionManager.TransitionComplete())
        {
            yield return Core.WaitForEndOfFrame;
        }

        this.debugTestRestoreResources = false;
        UIHelper.ShowServerWaitDialog(0f);

        for(int i = 0; i < 6; ++i)
        {
            yield return Core.WaitForEndOfFrame;
        }

        if(dumpResources)
        {
            this.RestoreResources();
        }

        foreach(GameObject root in currentRoots)
        {
            root.SetActive(true);
        }

        for(int i = 0; i < 6; ++i)
        {
            yield return Core.WaitForEndOfFrame;
        }

        UIHelper.DismissServerWaitDialog();

        TransitionManager.ForceStopTransition();
        Fabric.EventManager.Instance.PostEvent("Group_Music", Fabric.EventAction.UnpauseSound);
        Fabric.EventManager.Instance.PostEvent("Group_SfxALL", Fabric.EventAction.UnpauseSound);

        TransitionManager.StartTransitionIn(TransitionManager.Type.fade);

        while(!TransitionManager.TransitionComplete())
        {
            yield return Core.WaitForEndOfFrame;
        }

        if(del != null)
        {
            del(adShown);
        }

        ZALVATIAAdManager.OnVideoStarted = null;
        ZALVATIAAdManager.OnVideoFinished = null;
    }

    public bool VideoAdAvailable()
    {
        if(MonoSingletonAuto<DeviceSettings>.Instance.UseSmallMemoryModel && !MetaConstsManager.metaConsts.enableVideoAd_512)
        {
            return false;
        }
        
        if(!MetaConstsManager.metaConsts.enableVideoAd)
        {
            return false;
        }

        return MonoSingletonAuto<ZALVATIAAdManager>.Instance.IsVideoAvailable();
    }
    
    private void TestOfferDialog()
    {
        ModalOfferDialog modalDialog = ModalDialog.FindDialogObject<ModalOfferDialog>("UIRoot:ContentOfferDialog2");
        if(modalDialog != null)
        {
            if(modalDialog.SetDialogCamera(MenuController.CurrentPrimaryMenuScene()))
            {
                modalDialog.BindOffer("530E0614", string.Empty);
                modalDialog.LoadAssets(
                    (bool error) =>
                    {
                        modalDialog.InvokeDialog();
                    }
                );
            }
        }
    }

    public static void UnloadScenes(bool destroy)
    {
        if(destroy)
        {
            if(MonoSingleton<MenuControllerScenes>.ValidInstance(false))
            {
                MonoSingleton<MenuControllerScenes>.Instance.AttachedSceneGroup().Unload(true);
            }
            if(MonoSingleton<LevelData>.ValidInstance(false))
            {
                SceneGroup group = MonoSingleton<LevelData>.Instance.GetSceneGroup("FrontEndScenes");
                if(group != null)
                {
                    group.Unload(true);
                }
            }
        }
        else
        {
            if(MonoSingleton<MenuControllerScenes>.ValidInstance(false))
            {
                MonoSingleton<MenuControllerScenes>.Instance.AttachedSceneGroup().Unload(false);
            }
        }
    }
}

using UnityEngine;

using System.Collections.Generic;
using System.Linq;

#if UNITY_EDITOR
using UnityEditor;
#endif

using P31;


[SceneReference("[REFERENCE]", false)]
public sealed class LevelController : ResourceController<LevelController>
{
	public bool testExit = false;					// Set true to leave the level at the first available opportunity - don't bother testing the RSP response.

	#region Game Flow Control
	private LogicControllerBase logicController = new LogicControllerBase(); 

	public enum Mode
	{
		boot,
		loading,
		levelIntro,
		playerIntro,
		missionIntro,
		playing,
		missionComplete,
		gameOver,
		quit,
		exit
	}
	private bool levelRunning = true;
	private bool levelAwake = false;						// Becomes true after the mission intro is complete and the play plays are served.
	
	public static bool LevelAwake
	{
		set
		{
			if (MonoSingleton<LevelController>.Instance)
			{
				MonoSingleton<LevelController>.Instance.levelAwake = value;
			}
		}
		get
		{
			return (MonoSingleton<LevelController>.Instance) ? MonoSingleton<LevelController>.Instance.levelAwake : false;
		}
	}
	public static bool LevelRunning
	{
		get
		{
			return (MonoSingleton<LevelController>.Instance) ? MonoSingleton<LevelController>.Instance.levelRunning : false;
		}
	}

	private SceneGroup attachedSceneGroup = null;
	
	private bool exitRequested = false;
	public string endingCopsSound;
	public bool LevelExiting()
	{
		return (logicController.CurrentMode >= ((int)Mode.missionComplete)) ? true : false;
	}

	public int debugMissionStageIndex = 0;

	public bool LevelFailed()
	{
		if (!LevelExiting())
		{
			return false;
		}
		
		return (logicController.CurrentMode == ((int)Mode.gameOver)) ? true : false;
	}

	public static SceneGroup AttachedSceneGroup
	{
		get
		{
			return MonoSingleton<LevelController>.Instance.attachedSceneGroup;
		}
	}
	
	/// <summary>
	/// Why we are exiting the level.
	/// </summary>
	public enum LevelExitReason
	{
		none,
		gameQuit,
		missionComplete,
		missionFail,
		missionFail_timeOut,
		missionFail_squadDead,
		missionFail_targets,
		missionParameterProgress,
		missionProgress,
		missionProgress_raid,
	};

	private LevelExitReason exitReason = LevelExitReason.none;
	public LevelExitReason ExitReason
	{
		get
		{
			return exitReason;
		}
	}

	public float ExitTimer
	{
		get;set;
	}

	public bool ExitResponseValid
	{
		get;set;
	}
	#endregion //Game Flow Control

	public int coverPointDepthMax = 4; //max number of cover point depth
	[HideInInspector] public string debugMissionUID = "2C988CEA";					//used to determine what mission to load in at the debug level - This will never have a valid default. Needs to be this way so that the metaConsts file can overrride this as it affects all level on build.
	public string debugStartingCoverPoint = string.Empty;
	
	#region Logic Controller stuff
	private void Awake()
	{
		base.Awake();

		exitRequested = false;
	}
	
	/// <summary>
	/// Start is called on the frame when a script is enabled just before
	/// any of the Update methods is called the first time.
	/// </summary>
	private void Start()
	{
		attachedSceneGroup = GetComponent<SceneGroup>();
			
		RegisterLogicModes();

		SetMode(Mode.boot);
		
		// set layer collision
		Physics.IgnoreLayerCollision(9,10); // try to limit the physics interactions
		Physics.IgnoreLayerCollision(9,9);
		Physics.IgnoreLayerCollision(10,10);
		Physics.IgnoreLayerCollision(9,12);
		Physics.IgnoreLayerCollision(9,17);

		// Hide the Level contents at boot - this will render all children hidden until the first Update.
		EnableChildren(false);
	}
	
	private void Update()
	{
		MonoSingletonAuto<MissionManager>.Instance.UpdateRaidMissionData();
		
		ExitTimer += Time.deltaTime;
		
		// update logic controller
		logicController.UpdateController();
		
		// check for inactivity timout if we are playing
		if (!MonoSingletonAuto<PauseManager>.Instance.GamePaused)
		{
			//reset
			GameFlowController.ResetInactivityTimeOut();
		}
		else
		{
			int inactivityTimeOutSeconds = MetaConstsManager.metaConsts.inactivityTimeOutSeconds;
			GameFlowController.InactivityTimeOutResult result = GameFlowController.TestInactivityTimeOut(inactivityTimeOutSeconds);
			bool timeOut = (result != GameFlowController.InactivityTimeOutResult.noRestart);
			
			// if we have timed out, reset and then restart, because we need to be called prior to the next VersionRequest
			if (timeOut)
			{
				// already timed out? avoid a double timeout because the player is aware of the situation eg DialogBoxHUD is already on
				if (MonoSingletonAuto<ServerDataManager>.Instance.GetErrorType() == ServerDataManager.ServerErrorType.None)
				{
					GameFlowController.ResetInactivityTimeOut();
					MonoSingletonAuto<ServerDataManager>.Instance.SetServerError(ServerDataManager.ServerErrorType.TimeOut, string.Empty);
						
					// silent restart
					if (result == GameFlowController.InactivityTimeOutResult.notifyRestart)
					{
						ServerErrorHandler.ShowCustomPrompt("DLG_TITLE_Inactivity", "DLG_BODY_Inactivity", "DLG_BTN_Inactivity", delegate() {
							UnpauseGame();
						});
					}
					else
					{
						UnpauseGame();
						ServerErrorHandler.SilentRestart();
					}
				}
			}
		}
	}

	public static bool SetMode (Mode newMode)
	{
		int oldMode = MonoSingleton<LevelController>.Instance.logicController.CurrentMode;
		
		bool modeSet = MonoSingleton<LevelController>.Instance.logicController.SetLogicMode((int)newMode);
		if (modeSet)
		{
			if (newMode == Mode.playing)
			{
				LootController.StartLooting();
			}
			else if (oldMode == (int)Mode.playing)
			{
				LootController.StopLooting();
			}
		}
		return modeSet;
	}

	public static Mode CurrentMode
	{
		get
		{
			return (Mode)MonoSingleton<LevelController>.Instance.logicController.GetLogicMode();
		}
	}
	
	public static void SetComplete ()
	{
		MonoSingleton<LevelController>.Instance.levelRunning = false;
	}
	
	public static void EndLevel (LevelExitReason reason)
	{
		if (MonoSingleton<LevelController>.Instance.exitRequested)
		{
			// Exit req'd has already been serviced. 
			return;
		}
		
		LevelExitReason exitReason = MissionManager.EndMission (reason);

		MonoSingleton<LevelController>.Instance.exitRequested = true;
		MonoSingleton<LevelController>.Instance.exitReason = exitReason;
		MonoSingleton<LevelController>.Instance.ExitResponseValid = false;

		// store exit reason for use in TEVM
		MonoSingletonAuto<TutorialEventManager>.Instance.prevMissionExitReason = exitReason;
		
		if (exitReason >= LevelExitReason.missionParameterProgress)
		{
			// mission progress before success/fail stuff
			SetMode(Mode.missionComplete);
		}
		else if (exitReason >= LevelExitReason.missionFail)
		{
			SetMode(Mode.gameOver);
		}
		else if (exitReason >= LevelExitReason.missionComplete)
		{
			SetMode(Mode.missionComplete);
		}
		else
		{
			// stop on-going game music and sfx
			Fabric.EventManager.Instance.PostEvent("Music/Mission", Fabric.EventAction.StopSound);
			Fabric.EventManager.Instance.PostEvent("Music/Mission_Boss", Fabric.EventAction.StopSound);
			Fabric.EventManager.Instance.PostEvent("Music/Mission_Xmas", Fabric.EventAction.StopSound);
			Fabric.EventManager.Instance.PostEvent("Music/Mission_Complete", Fabric.EventAction.StopSound);
			Fabric.EventManager.Instance.PostEvent("Group_Sfx", Fabric.EventAction.StopAllSoundsAndEvents);
			
			SetMode(Mode.quit);
		}
	}
	
	public static bool IsLevelPlaying()
	{
		if (!MonoSingleton<LevelController>.ValidInstance(false))
		{
			return false;
		}
		
		return (MonoSingleton<LevelController>.Instance.logicController.CurrentMode == (int)Mode.playing) ? true : false;
	}
	
	// register modes
	private void RegisterLogicModes()
	{
		logicController.RegisterLogicMode((int)Mode.boot,		new LevelModeBoot());
		logicController.RegisterLogicMode((int)Mode.loading,		new LevelModeLoading());
		logicController.RegisterLogicMode((int)Mode.missionIntro,	new LevelModeMissionIntro());
		logicController.RegisterLogicMode((int)Mode.playing,		new LevelModePlaying());
		logicController.RegisterLogicMode((int)Mode.missionComplete,		new LevelModeResults());
		logicController.RegisterLogicMode((int)Mode.gameOver,		new LevelModeGameOver());
		logicController.RegisterLogicMode((int)Mode.quit,			new LevelModeQuit());
		logicController.RegisterLogicMode((int)Mode.exit,			new LevelModeExit());
	}
	#endregion Logic Controller stuff
	
	#region Core Actions
	public static void EnableChildren (bool enabled)
	{
		// Disable all content until we are fully sorted. Enough will work to play the scene loader.
		foreach (Transform child in MonoSingleton<LevelController>.Instance.transform)
		{
			child.gameObject.SetActive(enabled);
		}
	}
	public static void EnableLoadDisabledChildren(bool enabled)
	{
		// Handle DisabledOnLoad children
		foreach (Transform child in MonoSingleton<LevelController>.Instance.transform)
		{
			ZALVATIA.DisabledOnLoad disabledOnLoad = child.gameObject.GetComponent<ZALVATIA.DisabledOnLoad>();
			if (disabledOnLoad)
			{
				foreach (Transform subChild in disabledOnLoad.transform)
				{
					subChild.gameObject.SetActive(enabled);
				}
			}
		}
		SceneGroup levelSceneGroup = MonoSingleton<LevelController>.Instance.attachedSceneGroup;
		foreach (var sceneKey in levelSceneGroup.RootObjectMap)
		{
			if (sceneKey.Value.GetComponent<ZALVATIA.DisabledOnLoad>())
			{
				// enable all children with DisabledOnLoad script in that scene group
				sceneKey.Value.SetActive(true);
			}
		}
	}
	
	public static void AwakeLevel()
	{
		LevelAwake = true;	
		
		EventManager.BroadcastEvent("OnLevelAwake", MonoSingleton<LevelController>.Instance);
	}
	
	public static void QuitGame()
	{
		EndLevel(LevelExitReason.gameQuit);
	}

	/// <summary>
	/// Each script that contains data that we want to save back into the Scene shell file can have this method added to allow the system to call it prior to save.
	/// </summary>
	public void OnWillSaveScene()
	{
	}

	public static void PauseGame()
	{
		MonoSingleton<LevelController>.Instance.PauseGameI(true);
	}
	
	public static void UnpauseGame()
	{
		MonoSingleton<LevelController>.Instance.PauseGameI(false);
	}
	
	private void PauseGameI(bool pause)
	{
		HUDManager.Show("HUD_Pause", pause, pause);
		ShowPauseButton(!pause);
		
		PauseManager.PauseGame(pause);
		
		// Stop looting now, start back up when unpause if we are still looting
		if (logicController.CurrentMode == (int)Mode.playing)
		{
			if (pause)
			{
				LootController.StopLooting();
			}
			else
			{
				LootController.StartLooting();
			}
		}
	}
	
	public static void ShowPauseButton(bool show)
	{
		HUDManager.Show("HUD_PauseButton", show, true);
	}
	
	public static void PanicExit()
	{
		if (MonoSingleton<LevelController>.ValidInstance(false))
		{
			// stop on-going game music and sfx
			Fabric.EventManager.Instance.PostEvent("Music/Mission", Fabric.EventAction.StopSound);
			Fabric.EventManager.Instance.PostEvent("Music/Mission_Boss", Fabric.EventAction.StopSound);
			Fabric.EventManager.Instance.PostEvent("Music/Mission_Xmas", Fabric.EventAction.StopSound);
			Fabric.EventManager.Instance.PostEvent("Music/Mission_Complete", Fabric.EventAction.StopSound);
			Fabric.EventManager.Instance.PostEvent("Group_Sfx", Fabric.EventAction.StopAllSoundsAndEvents);
			SetMode(Mode.exit);
		}
	}

	/// <summary>
	/// Enumerates the scene. Useful for finding memory bloat. Throw this command down at the Start and the End to see what behaviours are hanging about.
	/// </summary>
	public static void EnumerateBehaviours(string stage)
	{
		// Fetch all mono behaviours and count them by type
		Dictionary<System.Type, int> counts = new Dictionary<System.Type, int>();
		MonoBehaviour[] behaviours = Resources.FindObjectsOfTypeAll(typeof(MonoBehaviour)) as MonoBehaviour[];
		foreach (MonoBehaviour behaviour in behaviours)
		{
			int count = 1;
			if (counts.TryGetValue(behaviour.GetType(), out count))
			{
				counts[behaviour.GetType()] = count + 1;
			}
			else
			{
				counts[behaviour.GetType()] = 1;
			}
		}
		
		ZALVATIALogManager.Debug("MonoBehaviours at : " + stage);
		
		List<KeyValuePair<System.Type, int>> countList = counts.ToList<KeyValuePair<System.Type, int>>();
		countList.Sort((x,y) => y.Value.CompareTo(x.Value));
		
		foreach (KeyValuePair<System.Type, int> pair in countList)
		{
			ZALVATIALogManager.Debug(pair.Key + " : " + pair.Value);
		}
	}

	public void RequestEndMission()
	{
		ExitTimer = 0.0f;
		MonoSingletonAuto<MissionManager>.Instance.RequestEndMission(delegate(bool error) {
			ExitResponseValid = true;
			
			// error catch
			if (error)
			{
				ServerErrorHandler.ProcessServerError();
			}
		});
	}

	#endregion Core Actions
	
}

using System;
using System.Collections;
using UnityEngine;

//////////////////////////////////////////////////////////////////////////////
// The boot scene's start object: initialises the core, then runs the front
// end and the levels in turn, restarting the whole flow on ForceRestart.
//////////////////////////////////////////////////////////////////////////////
public sealed class GameFlowController : MonoSingleton<GameFlowController>
{
	public enum InactivityTimeOutResult
	{
		noRestart,
		notifyRestart,
		silentRestart
	}

	public const string FrontEndLevel = "FrontEnd";

	public static bool ForceRestart = false;
	public static string LevelToLoad = null;

	public bool enableInactivityTimeOut = true;
	public bool installLocalAssetBundles = false;
	public bool copyAndInstallLocalAssetBundles = false;

	private static float lastActivityTime = 0f;
	private static bool pausedSinceActivity = false;

	private bool frontEndExited = false;
	private bool levelExited = false;
	private GameObject frontEnd = null;

	protected override void Awake()
	{
		base.Awake();
		DontDestroyOnLoad(gameObject);

		Core.Init();
		if (!MonoSingleton<LevelData>.ValidInstance(true))
		{
			gameObject.AddComponent<LevelData>();
		}
		DebugGlobal.OnCoreInit();

		EventManager.AddListener("OnFrontEndExit", (MonoBehaviour obj, EventArgs args) => { frontEndExited = true; });
		EventManager.AddListener("OnLevelExit", (MonoBehaviour obj, EventArgs args) => { levelExited = true; });

		// The front end is ready once MenuMode_Boot has loaded it: on to its first screen.
		// A level brought up here is ready once its loading has said so: its load is finalised.
		EventManager.AddListener("OnSceneReady", (MonoBehaviour obj, EventArgs args) =>
			{
				if (obj is MenuController)
				{
					Debug.Log("GameFlowController: front end ready");
					MenuController.SetFrontendInitialMode();
				}
				else if (obj is LevelController)
				{
					EventManager.BroadcastEvent("OnLevelLoadFinalised", this);
				}
			});
	}

	private void Start()
	{
		StartCoroutine(Flow());
	}

	private void OnApplicationPause(bool paused)
	{
		pausedSinceActivity |= paused;
	}

	private IEnumerator Flow()
	{
		while (true)
		{
			ForceRestart = false;
			LevelToLoad = null;
			ResetInactivityTimeOut();

			Debug.Log("GameFlowController: boot flow");
			EventManager.BroadcastEvent("OnBeginBootFlow", this, null);
			MenuController.OnBeginBootFlow();

			// Log in and load the meta server's data files; a failure waits for the error's restart.
			ProfileManager profile = MonoSingletonAuto<ProfileManager>.Instance;
			yield return StartCoroutine(profile.WaitForInit());
			if (profile.logInStatus != ProfileManager.LogInStatus.Complete && profile.logInStatus != ProfileManager.LogInStatus.Ended)
			{
				Debug.LogError("GameFlowController: log-in failed, " + MonoSingletonAuto<ServerDataManager>.Instance.GetErrorType());
				ServerErrorHandler.ProcessServerError();
				while (!ForceRestart)
				{
					yield return null;
				}
				continue;
			}
			Debug.Log("GameFlowController: logged in as " + profile.GetUID() + ", " + MonoSingletonAuto<ServerDataManager>.Instance.LoadedDataFiles() + " data files");
			yield return StartCoroutine(MonoSingletonAuto<CharacterManager>.Instance.ValidateCards_Async());
			EventManager.BroadcastEvent("OnBootResourcesLoaded", this, null);

			while (!ForceRestart)
			{
				Debug.Log("GameFlowController: front end");
				frontEndExited = false;
				if (frontEnd == null)
				{
					frontEnd = BringUp(FrontEndLevel, typeof(MenuControllerScenes), typeof(MenuControllerAssets), typeof(MenuController));
				}
				else
				{
					MenuController.Activate(true);
					MenuController.SetMode(MenuController.MenuModes.boot);
				}
				while (!frontEndExited)
				{
					yield return null;
				}
				Debug.Log("GameFlowController: front end exited");

				if (ForceRestart || string.IsNullOrEmpty(LevelToLoad))
				{
					continue;
				}

				Debug.Log("GameFlowController: level " + LevelToLoad);
				levelExited = false;
				GameObject level = BringUp(LevelToLoad, typeof(LevelController));
				while (!levelExited && LevelController.LevelRunning)
				{
					yield return null;
				}
				Debug.Log("GameFlowController: level exited");
				Destroy(level);
				LevelToLoad = null;
				yield return null;
			}

			Debug.Log("GameFlowController: restart");
			if (frontEnd != null)
			{
				Destroy(frontEnd);
				frontEnd = null;
			}
			yield return null;
		}
	}

	// The level's scene group object carries the controller that runs it, as its scene's root
	// (out of the SceneGroups partition, which the exits flush).
	private static GameObject BringUp(string levelName, params Type[] controllers)
	{
		SceneGroup group = MonoSingleton<LevelData>.Instance.GetSceneGroup(levelName);
		GameObject root = group.gameObject;
		root.transform.parent = null;
		foreach (Type controller in controllers)
		{
			root.AddComponent(controller);
		}
		root.SetActive(true);
		return root;
	}

	public static void ResetInactivityTimeOut()
	{
		lastActivityTime = Time.realtimeSinceStartup;
		pausedSinceActivity = false;
	}

	// A time-out of zero seconds or less is none.
	public static InactivityTimeOutResult TestInactivityTimeOut(float timeOutSeconds)
	{
		bool enabled = !MonoSingleton<GameFlowController>.ValidInstance(false) || MonoSingleton<GameFlowController>.Instance.enableInactivityTimeOut;
		if (!enabled || timeOutSeconds <= 0f || Time.realtimeSinceStartup - lastActivityTime < timeOutSeconds)
		{
			return InactivityTimeOutResult.noRestart;
		}
		return pausedSinceActivity ? InactivityTimeOutResult.silentRestart : InactivityTimeOutResult.notifyRestart;
	}
}

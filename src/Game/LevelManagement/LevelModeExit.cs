/// <summary>
/// Tears down the current level when this mode begins. Begin starts a coroutine that stops the
/// mission music and sound effects, fades out and holds the fade, then disables the level's
/// children. Unless a forced restart is set, it waits for a valid exit response. It then releases
/// pools, the action controller's level, the scene group and the level assets, broadcasts
/// OnLevelExit, and marks the level complete. End hides the mission-complete HUD.
/// </summary>
public sealed class LevelModeExit : LevelMode
{
	public LevelModeExit()
	{
	}

	private System.Collections.IEnumerator ExitLevel()
	{
		Fabric.EventManager.Instance.PostEvent("Music/Mission", Fabric.EventAction.StopSound);
		Fabric.EventManager.Instance.PostEvent("Music/Mission_Boss", Fabric.EventAction.StopSound);
		Fabric.EventManager.Instance.PostEvent("Music/Mission_Xmas", Fabric.EventAction.StopSound);
		Fabric.EventManager.Instance.PostEvent("Group_Sfx", Fabric.EventAction.StopAll);
		TransitionManager.StartTransitionOutAndHold(TransitionManager.Type.fade);
		while (!TransitionManager.TransitionComplete())
			yield return Core.WaitForEndOfFrame;
		LevelController.EnableChildren(false);
		yield return Core.WaitForEndOfFrame;
		bool activityView = false;
		if (!GameFlowController.ForceRestart)
		{
			while (!LevelController.Instance.ExitResponseValid)
			{
				// The flag makes the indicator start only once, after ExitTimer passes 3 seconds.
				if (!activityView && LevelController.Instance.ExitTimer > 3f)
				{
					activityView = true;
					ActivityIndicatorView.StartActivityIndicator(0.5f, 0.9f);
				}
				yield return Core.WaitForEndOfFrame;
			}
		}
		ActivityIndicatorView.StopActivityIndicator();
		SceneManager.FlushPartitions();
		SceneManager.ObjectPools.ReleaseAllPools();
		// Yields each frame until no more than one coroutine is left running on the level
		// controller.
		while (LevelController.Instance.RunningCoroutines() > 1)
			yield return null;
		if (ActionController.ValidInstance(false))
			yield return LevelMode.StartCoroutine(ActionController.Instance.ReleaseLevel());
		else
			UnityEngine.Debug.LogError("******** OMG ACTION CONTROLLER IS INVALID!!!!! ********");
		SceneGroup myGroup = LevelController.AttachedSceneGroup;
		myGroup.Unload(true);
		yield return LevelMode.StartCoroutine(GameAssetManager.Instance.TryUnloadLevelAssets());
		EventManager.BroadcastEvent("OnLevelExit", LevelController.Instance, null);
		LevelController.SetComplete();
	}

	public override void Begin(int prevMode)
	{
		LevelMode.StartCoroutine(ExitLevel());
	}

	public override void Update()
	{
	}

	public override void End(int nextMode)
	{
		HUDManager.Hide("HUD_MissionComplete");
	}
}

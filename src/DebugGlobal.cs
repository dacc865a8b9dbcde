/*
 * A singleton holding debug toggles. OnCoreInit pushes them into the asset, tutorial, scene and
 * game flow managers. OnWillSaveScene puts every toggle back to its default, so a saved scene
 * carries the default values. PropDebugTweaks copies one meta constant into AssetManager.
 */
using UnityEngine;

public class DebugGlobal : MonoSingleton<DebugGlobal> 
{
	public bool newTutorial = true;
	public bool forceAssetBundles = false;
	public bool force512Scenes = false;
	public bool showDebugMissions = true;
	public bool enableInactivityTimeOut = false;
	public bool installLocalAssetBundles = false;
	public bool copyAndInstallLocalAssetBundles = false;

	public static void OnCoreInit() {
		if (!ValidInstance(true))
			return;

		// These two are set to true before anything is pushed, so whatever the inspector shows for
		// them, true is what reaches TutorialEventManager and GameFlowController.
		Instance.newTutorial = true;		
		Instance.enableInactivityTimeOut = true;
		MonoSingletonAuto<AssetManager>.Instance.useAssetBundles = Instance.forceAssetBundles;
		MonoSingletonAuto<TutorialEventManager>.Instance.debugNewTutorial = Instance.newTutorial;
		MonoSingletonAuto<SceneManager>.Instance.debugForce512Scenes = Instance.force512Scenes;
		MonoSingleton<GameFlowController>.Instance.enableInactivityTimeOut = Instance.enableInactivityTimeOut;
		MonoSingleton<GameFlowController>.Instance.installLocalAssetBundles = Instance.installLocalAssetBundles;
		MonoSingleton<GameFlowController>.Instance.copyAndInstallLocalAssetBundles = Instance.copyAndInstallLocalAssetBundles;
	}

	public void OnWillSaveScene() {
		forceAssetBundles = false;
		newTutorial = true;
		force512Scenes = false;
		showDebugMissions = true;
		enableInactivityTimeOut = false;
		installLocalAssetBundles = false;
		copyAndInstallLocalAssetBundles = false;
	}
	
	public static void PropDebugTweaks()
	{
		if (!MonoSingleton<DebugGlobal>.ValidInstance(true))
			return;
		
		// Takes its value from MetaConstsManager, not from a toggle on this component.
		MonoSingletonAuto<AssetManager>.Instance.throwOnNullBundle_FILE = MetaConstsManager.metaConsts.assetManagerThrowOnNullBundle_FILE;
	}
	
}

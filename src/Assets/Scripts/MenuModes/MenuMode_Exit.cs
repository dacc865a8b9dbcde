/*
 * Tears down the front end when this mode begins. Unless the previous mode was the crew HUD, a
 * coroutine dismisses an open quit dialog, stops menu music and ambience, and fades out. After the
 * fade it flushes partitions, shuts down the menu controller, unloads scenes, and releases
 * resources, pools and streamed images. Last, it waits for connectivity errors to close,
 * broadcasts "OnFrontEndExit" and deactivates the menu controller.
 */
using System;
using Exitgames.UnityMiniJSON;
using UnityEngine;
using System.Collections;

//////////////////////////////////////////////////////////////////////////////
//
//////////////////////////////////////////////////////////////////////////////
public sealed class MenuMode_Exit : MenuMode
{
	public MenuMode_Exit()
	{
	}

	IEnumerator ExitLevel()
	{
		// The quit dialog is dismissed only when it exists and is active in the hierarchy.
		ModalQuitDialog dialog=ModalQuitDialog.FindDialogObject("UIRoot:QuitDialog");
		if(dialog!=null && dialog.gameObject!=null && dialog.gameObject.activeInHierarchy)
		{
			ModalQuitDialog.DismissDialog("UIRoot:QuitDialog");
		}

		Fabric.EventManager.Instance.PostEvent("Music/Menu",Fabric.EventAction.StopSound);
		Fabric.EventManager.Instance.PostEvent("Music/Mission_Complete",Fabric.EventAction.StopSound);
		Fabric.EventManager.Instance.PostEvent("Music/Mission_Fail",Fabric.EventAction.StopSound);
		Fabric.EventManager.Instance.PostEvent("Amb/Frontend",Fabric.EventAction.StopSound);

		TransitionManager.StartTransitionOutAndHold(TransitionManager.Type.fade);

		while(!TransitionManager.TransitionComplete())
		{
			yield return Core.WaitForEndOfFrame;
		}

		// Flush all open partitions so we can unload them.
		SceneManager.FlushPartitions();

		MonoSingleton<MenuController>.Instance.Shutdown();
		
		// Conditionally dump whole UI for next boot.
		bool dumpUI=false;
		// The whole UI is unloaded if any of the three conditions holds: non-resident UI, a panic
		// exit, or a forced restart.
		dumpUI|=MonoSingletonAuto<DeviceSettings>.Instance.UseNonResidentUI;
		dumpUI|=MonoSingleton<MenuController>.Instance.IsPanicExit();
		dumpUI|=GameFlowController.ForceRestart;
		
		MenuController.UnloadScenes(dumpUI);

		MonoSingleton<MenuController>.Instance.ReleaseResources();

		SceneManager.ObjectPools.ReleaseAllPools();

		// Release all streamed images.
		MonoSingletonAuto<CardMaterialManager>.Instance.UnloadAllAssets();

		// Block quitting until server errors are handled.
		while(ServerErrorHandler.ConnectivityErrorOpen())
		{
			yield return null;
		}

		EventManager.BroadcastEvent("OnFrontEndExit",MonoSingleton<MenuController>.Instance);

		MenuController.Activate(false);

		yield return Core.WaitForEndOfFrame;
	}

	public override void Begin(MenuController menuController,int prevMode)
	{
		// Reset for quit.
		MonoSingleton<MenuController>.Instance.JobCardsUIEnabled=true;

		// When coming from the crew HUD only JobCardsUIEnabled is reset; no teardown coroutine
		// starts.
		if((MenuController.MenuModes)prevMode!=MenuController.MenuModes.crewHUD)
		{
			MonoSingleton<MenuController>.Instance.StartCoroutine(ExitLevel());
		}
	}
};

/*
 * Boot mode: Begin starts a coroutine on the MenuController singleton that loads the front-end and
 * UI scenes, character and map assets, and server data, then wakes the menu modes. Server requests
 * for chests, missions and cartel data report through callbacks that set local flags, and the
 * coroutine polls those flags. Chests are awaited only near the end, so they load alongside the
 * scenes. If any request reports an error, ServerErrorHandler handles it and the mode switch is
 * skipped, but "OnSceneReady" is broadcast either way.
 */
using UnityEngine;
using System.Collections;
using System.Diagnostics;
using System.Collections.Generic;

//////////////////////////////////////////////////////////////////////////////
//
//////////////////////////////////////////////////////////////////////////////
public sealed class MenuMode_Boot : MenuMode
{
	public MenuMode_Boot()
	{
	}

	/// <summary>
	/// Starts nested routines on the MenuController singleton; Load yields on the returned
	/// Coroutine to wait for each one to finish.
	/// </summary>
	static Coroutine StartCoroutine(IEnumerator routine)
	{
		return MonoSingleton<MenuController>.Instance.StartCoroutine(routine);
	}

	public override void Begin(MenuController menuController,int prevMode)
	{
		MonoSingletonAuto<OfferManager>.Instance.OnTriggerPointEvent(OfferManager.triggerPointEventID_ReturnToUI);

		MonoSingleton<MenuController>.Instance.StartCoroutine(Load());
	}

	IEnumerator Load()
	{
		EventManager.BroadcastEvent("OnLevelLoadBegin");

		yield return Core.WaitForEndOfFrame;

		// The chest request is only started here; its completion flag is polled just before the
		// final mode switch.
		bool chestsComplete=false;
		bool chestsError=false;

		// Load all commodity chests.
		MonoSingletonAuto<ProfileManager>.Instance.RequestChestGetAll((bool error) =>
			{
				chestsComplete=true;
				chestsError=error;
			});
		
		MonoSingletonAuto<CardMaterialManager>.Instance.Reset();
		
		Stopwatch timer=new Stopwatch();
		timer.Start();

		// Load required scenes.
		SceneGroup scenes=MonoSingleton<LevelData>.Instance.GetSceneGroup("FrontEndScenes");
		// Scenes are loaded only if not already loaded, and the extra end-of-frame waits happen
		// only after a fresh load.
		if(!scenes.Loaded)
		{
			scenes.LoadAsync();
			while(!scenes.Loaded)
			{	
				yield return null;
			}

			// Allow time for assets to be consumed.
			yield return Core.WaitForEndOfFrame;
			yield return Core.WaitForEndOfFrame;
			yield return Core.WaitForEndOfFrame;
			yield return Core.WaitForEndOfFrame;
		}

		// Load all UI scenes so can do instant transitions.
		SceneGroup uiScenes=MonoSingleton<MenuControllerScenes>.Instance.AttachedSceneGroup();
		// UI scenes load without waiting while the character-select weapons load; their Loaded
		// flag is polled afterwards.
		uiScenes.LoadAsync();

		// Load preloadable CharacterWeapons in flow for character selection.
		yield return StartCoroutine(MonoSingletonAuto<WeaponManager>.Instance.LoadCharacterSelectWeaponsAsync());

		// Allow for unity event callbacks to run.
		while(!uiScenes.Loaded)
		{
			yield return Core.WaitForEndOfFrame;
		}

		yield return Core.WaitForEndOfFrame;

		// Binds scene root nodes only after all UI scenes report loaded.
		MenuController.BindSceneRootNodes();

		bool missionsReady=false;
		bool missionError=false;

		// Update mission
		MonoSingletonAuto<MissionManager>.Instance.EnumerateAvailableMissions((bool error) =>
			{
				missionsReady=true;
				missionError=error;
			});

		// Missions are awaited here, before the cartel and character loading begins.
		while(!missionsReady)
		{
			yield return null;
		}

		bool cartelResponseComplete=false;
		bool cartelResponseError=false;

		// Load cartel state.
		yield return StartCoroutine(CartelHelpers.RequestCartelData_Async((bool error) =>
			{
				cartelResponseComplete=true;
				cartelResponseError=error;
			}));

		yield return StartCoroutine(MonoSingletonAuto<PlayerManager>.Instance.LoadCraftCharacterBase_Async(CraftCharacterContext.Player));
		yield return StartCoroutine(MonoSingletonAuto<PlayerManager>.Instance.LoadCraftCharacterBase_Async(CraftCharacterContext.Profile));
		yield return StartCoroutine(MonoSingletonAuto<PlayerManager>.Instance.LoadCraftCharacterBase_Async(CraftCharacterContext.ProfileExternal));
		yield return StartCoroutine(MonoSingletonAuto<PlayerManager>.Instance.LoadPlayer_Async(CraftCharacterContext.Player));
		yield return StartCoroutine(MonoSingletonAuto<GameAssetManager>.Instance.PreloadMapBuildings());

		MonoSingletonAuto<SerializationManager>.Instance.RequestDeserializeClientData();

		// The main-menu mode is pre-awoken before scene prefab links and all logic modes are
		// awoken, with two frames between each step.
		MonoSingleton<MenuController>.Instance.RawLogicMode<MenuMode_MainMenu>().PreAwake(MonoSingleton<MenuController>.Instance);

		yield return Core.WaitForEndOfFrame;
		yield return Core.WaitForEndOfFrame;

		MonoSingleton<MenuController>.Instance.AwakeScenePrefabLinks();

		yield return Core.WaitForEndOfFrame;
		yield return Core.WaitForEndOfFrame;

		MonoSingleton<MenuController>.Instance.AwakeLogicModes();

		yield return Core.WaitForEndOfFrame;
		yield return Core.WaitForEndOfFrame;

		// Must be disabled so Awake/OnEnable only called once.
		MenuController.EnableSceneRoots(false);

		// Now scenes are loaded bind data.
		MenuController.BindCommonUIElements();

		// All UI scenes loaded and are in inactive state.
		MenuController.HideCommonUIElements();

		MenuController.SetUIRootCameras();

		MenuController.AttachedSceneGroup.ActivateRootNodes(true,true);

		while(!cartelResponseComplete)
		{
			yield return null;
		}

		while(!chestsComplete)
		{
			yield return null;
		}

		// Any one of the three request errors goes to the error handler and skips entering the
		// menu.
		bool processError=missionError || cartelResponseError || chestsError;
		if(processError)
		{
			ServerErrorHandler.ProcessServerError();
		}

		if(!processError)
		{
			MenuController.MenuModes nextMode=MenuController.MenuModes.noMode;

			// Goto menu.
			MenuController.SetMode(nextMode);

			yield return Core.WaitForEndOfFrame;
			yield return Core.WaitForEndOfFrame;
		}

		// Broadcast whether or not an error occurred.
		EventManager.BroadcastEvent("OnSceneReady",MonoSingleton<MenuController>.Instance);
	}
};

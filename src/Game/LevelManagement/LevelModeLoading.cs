using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

using Stopwatch = System.Diagnostics.Stopwatch;

using P31;

public sealed class LevelModeLoading : LevelMode
{
	// Called at the start of your mode to perform Mode Entry
	public override void Begin( int prevMode ) 
	{
		SceneGroup sceneGroup = LevelController.AttachedSceneGroup;
		// With no attached SceneGroup nothing is loaded, and only LoadLevel moves on to
		// missionIntro, so the mode stays in loading.
		if (sceneGroup != null)
		{
			StartCoroutine(LoadLevel(sceneGroup));
		}
	}

	private IEnumerator LoadLevel(SceneGroup scenes)
	{
		float minimumLoadingTime = 3f;
		
		Stopwatch loadTimer = new Stopwatch();

		// monitor level
		bool levelLoadFinalised = false;
		// Registered before the first yield so that an OnLevelLoadFinalised broadcast during any
		// of the loading steps is not missed. The flag is captured by the closure.
		ZALVATIA.EventSet.EventDelegate onLevelLoadFinalisedDel = delegate(MonoBehaviour obj, System.EventArgs args) {
			levelLoadFinalised = true;
		};
		EventManager.AddListener("OnLevelLoadFinalised", onLevelLoadFinalisedDel);
		
		MissionManager.ShowDebugMenu = true;
		
		// stabilise
		yield return Core.WaitForEndOfFrame;
		// The minimum loading time counts from here, after one settled frame, not from Begin.
		loadTimer.Start();
		
		EventManager.BroadcastEvent("OnLevelLoadBegin");
		
		// stabilise
		yield return Core.WaitForEndOfFrame;
		
		// Waits on Loaded only when LoadAsync reports that it started a load.
		if (scenes.LoadAsync())
		{
			while (!scenes.Loaded)
			{
				yield return Core.WaitForEndOfFrame;
			}
		}
		
		// Load the Actions that reside in the level from the Actions SceneGroup Asynchronously.
		// Start populating the action Data and get that done. Feel free to keep them hidden until you get the level ready comms back.
		
		if (MonoSingleton<ActionController>.ValidInstance(false))
		{
			yield return StartCoroutine(MonoSingleton<ActionController>.Instance.CreateLevel());
		}
		
		//
		// load current meta weapon of the player - player and cover system can use this weapon constructs to bus through creating the actual in-game weapons
		//
		yield return StartCoroutine(MonoSingletonAuto<WeaponManager>.Instance.LoadLevelWeaponsAsync());
		
		//
		// load char assets from local dir
		//
		yield return StartCoroutine(GameAssetManager.LoadLevelCharactersAsync());
		
		// load assets onto weapons
		yield return StartCoroutine(MonoSingletonAuto<WeaponManager>.Instance.LoadPlayerMetaWeaponAssetsAsync());
		
		// init ability cards
		HUD_3DSkillButton.Instance.InitialiseFromCards();
		
		// Elapsed.Seconds is whole seconds, so 2.9s reads as 2 and the loop keeps waiting until
		// 3.0s has elapsed.
		while (loadTimer.Elapsed.Seconds < minimumLoadingTime)
		{
			yield return Core.WaitForEndOfFrame;
		}

		// loop through all destructibles in the level and force a GC on the effects
		WarmupDestructibles();
		yield return Core.WaitForEndOfFrame;

		/// Unload loading screen assets
		yield return StartCoroutine(Core.UnloadUnusedAssets());

		// notify loading is done
		EventManager.BroadcastEvent("OnSceneReady", MonoSingleton<LevelController>.Instance);
		
		// Wait till level content is fully loaded (if we're not the loading level)
		if (MonoSingleton<GameFlowController>.Instance)
		{
			// Without a GameFlowController the finalised event is not awaited at all.
			while (!levelLoadFinalised)
			{
				yield return Core.WaitForEndOfFrame;
			}
		}
	
		// notify that the level is ready
		EventManager.BroadcastEvent("OnLevelReady", MonoSingleton<LevelController>.Instance);
		
		// enable hidden top-level assets
		LevelController.EnableChildren(true);
		// Runs after the top-level children are active, so the DisabledOnLoad contents come on
		// with their parents.
		LevelController.EnableLoadDisabledChildren(true);

		// Load the ability cards... we must do this once dependent resources are loaded!
		HUD_3DSkillButton.Instance.LoadAbilityCards();

		// get this done and tidied up
		LevelController.SetMode(LevelController.Mode.missionIntro);

		// clean up
		EventManager.RemoveListener("OnLevelLoadFinalised", onLevelLoadFinalisedDel);
	} 
	
	/// <summary>
	/// Should this function be of any purpose you may come to the same realisation as i have - Simply forcing references to exist in the system prior to use helps avoid Cascades in logic flow.
	/// Previously we had issues wiht instances not being available and using this function ensures that what we are needing is ready. 
	/// 
	/// Give it a try, it will Force particle explosions into Memory so that when we actually need them - frame-rate wont go splatt.
	/// </summary>
	private void WarmupDestructibles()
	{
		// Each effect prefab is collected once, however many destructibles share it.
		List<GameObject> effects = new List<GameObject>();

		// FindObjectsOfTypeAll also returns inactive objects, so hidden destructibles are warmed
		// too.
		DamageLevel[] damageLevels = Resources.FindObjectsOfTypeAll(typeof(DamageLevel)) as DamageLevel[];
		foreach(DamageLevel dl in damageLevels)
		{
			// nextDamageLevel is taken only from root objects. Destroyed and half-life effects are
			// taken from every object.
			if (dl.gameObject.transform.parent == null && dl.nextDamageLevel != null && !effects.Contains(dl.nextDamageLevel))
			{
				effects.Add(dl.nextDamageLevel);
			}
			if(dl.destroyedEffect != null && !effects.Contains(dl.destroyedEffect))
			{
				effects.Add(dl.destroyedEffect);
			}
		}

		DestructibleGroup[] destructibleGroups = Resources.FindObjectsOfTypeAll(typeof(DestructibleGroup)) as DestructibleGroup[];
		foreach (DestructibleGroup dg in destructibleGroups)
		{
			if (dg.gameObject.transform.parent == null && dg.nextDamageLevel != null && !effects.Contains(dg.nextDamageLevel))
			{
				effects.Add(dg.nextDamageLevel);
			}
			if(dg.destroyedEffect != null && !effects.Contains(dg.destroyedEffect))
			{
				effects.Add(dg.destroyedEffect);
			}
			if(dg.halflifeEffect != null && !effects.Contains(dg.halflifeEffect))
			{
				effects.Add(dg.halflifeEffect);
			}
		}

		List<Material> allMaterials = new List<Material>();
		foreach (GameObject effect in effects)
		{
			// includeInactive is true so renderers on disabled parts of an effect are counted.
			Renderer[] renderers = effect.GetComponentsInChildren<Renderer>(true);
			foreach (var renderer in renderers)
			{
				foreach (var material in renderer.sharedMaterials)
				{
					if (material == null)
					{
						continue;
					}

					if (!allMaterials.Contains(material))
					{
						allMaterials.Add(material);
					}
				}
			}
		}

		// force load if we need to
		string[] textures = new string[]{"_MainTex", "_Cube", "_TransparencyLM", "_DirtyLensTexture", "_Mask", "_DecalTex"};
		foreach (var material in allMaterials)
		{
			foreach (string texture in textures)
			{
				// Only the texture names the material's shader declares are queried.
				if (material.HasProperty(texture))
				{
					Texture thistex = material.GetTexture(texture);
					if (thistex != null)
					{
						// Reading width only touches the texture so it is resident before first
						// use. The value is discarded.
						int x = thistex.width;
						// texture loaded
					}
				}
			}
		}
	}
}

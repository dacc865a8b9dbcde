/*
 * Sets up and switches one action stage: a GameObject whose first ActionLocation and ActionTrigger
 * children supply its cover point flow. OnSceneReady finds those children and then sets enemy
 * counts, either fixed per deck for PVP stages or summed and capped for other stages. Activate
 * turns the stage and both children on or off. A newly enabled stage is registered with
 * MissionManager, and its chosen cover point and that point's camera are started; a disabled stage
 * is handed to ActionController. Static and naming helpers add components to an empty object and
 * build a stage name from the child names.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

[Serializable]
public class ActionStage : MonoBehaviour
{
	ActionLocation actionLocation; // This is a doubly linked list to exits....
	ActionTrigger actionTrigger;
	/// <summary>
	/// coreEnabled mirrors whether the stage objects are active, so EnableCoreComponents acts only
	/// on a change; gameEnabled changes only through non-camera activation.
	/// </summary>
	bool coreEnabled = false;
	bool gameEnabled = false;
	/// <summary>
	/// A value of -1 means not yet computed. CalculateNumEnemies replaces it once, and every later
	/// call returns the cached total.
	/// </summary>
	int numChildCompletions = -1;
	
	public IEnumerable<CoverPoint> CoverPoints() {
		return actionTrigger.CoverPoints();
	}
	
	/// <summary>
	/// This must run before CoverPoints, Activate or the cover point queries, because they read
	/// actionTrigger, which EnumerateComponents sets here.
	/// </summary>
	public void OnSceneReady() {
		// Called when everything's ready to go
		// Resolve local references
		EnumerateComponents();
		
		if (MonoSingletonAuto<PVPManager>.Instance.IsPVPStage(MissionManager.ActiveMissionInstance.missionUID))
			CalculateNumEnemiesPVP();
		else
			CalculateNumEnemies();
	}
	
	void EnumerateComponents() {
		ActionLocation[] components = GetComponentsInChildren<ActionLocation>(true);
		ActionTrigger[] components2 = GetComponentsInChildren<ActionTrigger>(true);
		CoverPoint[] components3 = GetComponentsInChildren<CoverPoint>(true);
	
		// Inactive children are included. The stage needs at least one ActionLocation and one
		// ActionTrigger below it, and only the first found of each is kept.
		actionLocation = components[0];
		actionTrigger = components2[0];
	}
	
	public CoverPoint DefaultCoverPoint() {
		return actionTrigger.FirstCoverPoint();
	}
	
	public bool ContainsCoverPoint(CoverPoint cp) {
		return actionTrigger.ContainsCoverPoint(cp);
	}
	
	public void Activate(bool enable, CoverPoint cp = null, bool bStageChange = false) { Activate(enable, cp, false, bStageChange); }
	public void ActivateCamera(bool enable, CoverPoint cp = null, bool bStageChange = false) { Activate(enable, cp, true, bStageChange); }
	
	/// <summary>
	/// The cameraOnly path skips stage registration, the gameEnabled update and InitiateCoverPoint.
	/// It still toggles the core objects and moves the camera.
	/// </summary>
	void Activate(bool enable, CoverPoint cp, bool cameraOnly, bool bStageChange = false) {
		CoverPoint useCP = cp;
		
		// Enabling without a cover point falls back to the first point in the trigger's flow.
		if (null == cp && enable) {
			useCP = DefaultCoverPoint();
		}
		
		if (cameraOnly == false) {
			// Registration happens only on the transition into the enabled state, so enabling an
			// already enabled stage does not register it again.
			if (enable && gameEnabled != enable) {
				MissionManager.NewActionStage(this);
				
				string nextStageKey = MonoSingleton<ActionController>.Instance.NextStageKey(this);
				// When the stage after this one is the end stage, every cover point here is set to
				// move on by itself.
				if (nextStageKey == MonoSingleton<ActionController>.Instance.EndStageKey()) {
					IEnumerable<CoverPoint> cps = CoverPoints(); // Automatically move off of last stage, no matter what
					foreach (CoverPoint stageCP in cps) {
						stageCP.AutomaticMoveToNextCoverPoint = true;
					}
				}
			}
			
			gameEnabled = enable;
		}
		
		EnableCoreComponents(enable);
		
		if (enable) {
			// The start point must belong to this trigger's flow; otherwise the error is logged
			// and the editor is paused.
			if (ContainsCoverPoint(useCP) == false) {
				Debug.LogError("ActionStage : " + name + " doesn't contain coverpoint : " + useCP.name);
				Debug.Break();
			}
			
			if (cameraOnly == false) {
				// The flag tells the cover point whether it is the controller's very first cover
				// point.
				useCP.InitiateCoverPoint(useCP == MonoSingleton<ActionController>.Instance.FirstCoverPoint());
				useCP.ActivateCoverPointCamera(bStageChange);
			}
			else {
				useCP.ActivateCoverPointCamera(bStageChange);
			}
			
			if (HUDManager.isShowing("HUD_TargetKills"))
				HUDManager.Show("HUD_TargetKills", true, true);
		}
		
		// Any disable, including a camera-only one, hands the stage back to ActionController.
		if (!enable) {
			MonoSingleton<ActionController>.Instance.ConsumeStage(this);
		}
	}
	
	void EnableCoreComponents(bool enable) {
		// The stage and both children are toggled together, and only when the requested state
		// differs from the last one applied.
		if (enable != coreEnabled) {
			gameObject.SetActive(enable);
			actionLocation.gameObject.SetActive(enable); // Toggling the enabled flags can be side steppped by PoolController KillComponents
			actionTrigger.gameObject.SetActive(enable);
			
			coreEnabled = enable;
		}
	}

	public int NumEnemies() { 
		return numChildCompletions; 
	}
	
	/// <summary>
	/// The assumption with the PVP stage calculation is that every ActionScene Counter will
	/// correspond to one deck in the MPMissionDef.SpawnDecks array 
	/// 
	/// The array index of MPMissionDef.SpawnDecks is marked as the Scene.SceneID, 
	/// compared to Scene.SceneID stored in the ActionScene
	/// 
	/// for PVP, we don't want to randomize the combatant counts, we want to use exactly 
	/// the MPMissionDef.MPMaxPlayers.length count for each deck
	/// </summary>
	public void CalculateNumEnemiesPVP() {
		ActionSceneCounter[] counters = gameObject.GetComponentsInChildren<ActionSceneCounter>(true);
		
		foreach (ActionSceneCounter sceneCounter in counters) {
			// each sceneCounter.pvpDeckName corresponds to a deck, read the deck count
			int sceneDeckCount = MissionManager.ActiveMissionInstance.GetEnemyDeckSize(sceneCounter.pvpDeckName);
			
			sceneCounter.numCompletionsRequired = sceneDeckCount;
		}
	}
	
	/// <summary>
	/// - For each ActionSceneCounter child
	///   - Take its total value and add it to numChildCompletions
	/// - If numChildCompletions exceeds the stage's maximum spawns, reduce the ActionSceneCounters so that numChildCompletions fits it
	/// </summary>
	public int CalculateNumEnemies() {
		// Example: counters needing 10, 8 and 2 with maxSpawns 15 total 20. The average is 15/3 =
		// 5, so 10 and 8 count as larger and the smaller sum is 2. adjustedMax is 13, giving 13/2
		// = 6 and then 7/1 = 7, for a new total of 6 + 7 + 2 = 15.
		if (numChildCompletions == -1) {
			numChildCompletions = 0;
			ActionSceneCounter[] counters = gameObject.GetComponentsInChildren<ActionSceneCounter>(true);

			if (counters.Length > 0) {
				foreach (ActionSceneCounter sceneCounter in counters) {
					numChildCompletions += sceneCounter.numCompletionsRequired;
				}
				
				// Unity's integer Random.Range excludes its upper bound, so this default cap is 15
				// to 19.
				int maxSpawns = UnityEngine.Random.Range(15, 20);
				
				if (MissionManager.ActiveMissionInstance.maxEnemiesPerActionStage != null && MissionManager.ActiveMissionInstance.maxEnemiesPerActionStage.Length > 0)
				{
					// A single positive entry fixes the cap. Two positive entries give a random
					// cap between them, and any other entry leaves the default.
					if (MissionManager.ActiveMissionInstance.maxEnemiesPerActionStage.Length == 1)
					{
						if (MissionManager.ActiveMissionInstance.maxEnemiesPerActionStage[0] > 0)
						{
							maxSpawns = MissionManager.ActiveMissionInstance.maxEnemiesPerActionStage[0];
						}
					}
					else if (MissionManager.ActiveMissionInstance.maxEnemiesPerActionStage[0] > 0 &&
					         MissionManager.ActiveMissionInstance.maxEnemiesPerActionStage[1] > 0)
					{
						// Adding 1 makes the second bound inclusive, so [10, 12] yields 10, 11 or
						// 12.
						maxSpawns = UnityEngine.Random.Range(MissionManager.ActiveMissionInstance.maxEnemiesPerActionStage[0], MissionManager.ActiveMissionInstance.maxEnemiesPerActionStage[1]+1);
					}
				}
				
				if (numChildCompletions > maxSpawns) {
					int average = maxSpawns / counters.Length;
					int countLarger = 0;
					int countSmaller = 0;
					
					foreach (ActionSceneCounter sceneCounter in counters) {
						if (sceneCounter.numCompletionsRequired > average) {
							countLarger++;
						}
						else {
							countSmaller += sceneCounter.numCompletionsRequired;
						}
					}
					
					if (countLarger > 0) {
						int adjustedMax = maxSpawns - countSmaller;
						numChildCompletions = 0;
						
						foreach (ActionSceneCounter sceneCounter in counters) {
							if (sceneCounter.numCompletionsRequired > average) {
								sceneCounter.numCompletionsRequired = adjustedMax / countLarger;
								// Each reduced counter keeps at least 1, so with many counters the
								// new total can still exceed maxSpawns.
								sceneCounter.numCompletionsRequired = Mathf.Max(sceneCounter.numCompletionsRequired, 1);
								// Subtracting what was assigned and lowering countLarger passes
								// the division remainder on to the later larger counters.
								adjustedMax -= sceneCounter.numCompletionsRequired;
								countLarger--;
							}
							
							numChildCompletions += sceneCounter.numCompletionsRequired;
						}
					}
				}
			}
		}
		
		return numChildCompletions;
	}
	
	/// <summary>
	/// Returns null when the stage has no trigger.
	/// </summary>
	public CoverPoint[] SelectableCoverPoints(CoverPoint sourceCoverPoint) {
		if (actionTrigger) {
			return actionTrigger.SelectableCoverPoints(sourceCoverPoint);
		}
		
		return null;
	}
	
	public void ForceEndStage() {
		IEnumerable<CoverPoint> cps = CoverPoints();
		if (cps != null) {
			List<CoverPoint> cpList = new List<CoverPoint>(cps);
			
			if (cpList.Count > 0) {
				// Only the last cover point in the flow is marked as end of level, which
				// IsEndStage then detects.
				cpList[cpList.Count - 1].endOfLevelCoverPoint = true;
			}
		}
	}
	
	public bool IsEndStage() {
		foreach (CoverPoint cp in CoverPoints()) {
			if (cp.IsEndOfLevelCoverPoint()) {
				return true;
			}
		}
		
		return false;
	}
	
	public bool IsStartStage() {
		return MonoSingleton<ActionController>.Instance.FirstStage() == this;
	}
	
	public static bool AddComponents(GameObject target) {
		// Components are added only to a childless object that has no MonoBehaviours; true reports
		// that they were added.
		if (target != null && target.transform.childCount == 0) {			
			MonoBehaviour[] components = target.GetComponents<MonoBehaviour>();
	
			if (components.Length == 0) {
				target.AddComponent<ActionStage>();
				target.AddComponent<ZALVATIA.DisabledOnLoad>();
				target.AddComponent<ZALVATIA.PrefabLink>();
				target.AddComponent<ZALVATIA.PrefabLink>();
				
				return true;
			}
		}
		
		return false;
	}
	
	public bool AttemptName() {
		ActionLocation   actionLoc  = GetComponentInChildren<ActionLocation>();
		ActionTrigger    actionTrig = GetComponentInChildren<ActionTrigger>();

		if (null == actionLoc || null == actionTrig) {
			return false;
		}
		
		string[] actionLocInfo = actionLoc.name.Split('_');
		string[] actionTrigInfo = actionTrig.name.Split('_');
		
		// Names split on underscores must start PF_ENV and PF_TRG. For example, PF_ENV_A_B and
		// PF_TRG_X_Y_Z give PF_ACT_X_B_Y_Z, and names with too few parts fall into the catch and
		// return false.
		if (actionLocInfo[0] != "PF") { return false; }
		if (actionLocInfo[1] != "ENV") { return false; }
		if (actionTrigInfo[0] != "PF") { return false; }
		if (actionTrigInfo[1] != "TRG") { return false; }
		

		try {
			name = "PF_ACT_" + actionTrigInfo[2] + "_" + actionLocInfo[3] + "_" + actionTrigInfo[3] + "_" + actionTrigInfo[4];
		}
		catch (Exception) {
			return false;
		}

		return true;
	}
}

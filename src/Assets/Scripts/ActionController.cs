/*
 * Builds a mission's level from separately loaded stage prefabs and drives which stage and cover
 * point are live. CreateLevel parses the mission's bracketed strings into a map from stage key to
 * UID, a flow graph, and per-stage text, time and deck overrides. It then loads each stage asset,
 * instances it under the stage root, notifies the stages and forces the end stage. Most later
 * lookups go through the shared stage key, and StageKey maps a stage back to its key by value. The
 * cover point methods resolve a point's stage, switch the current stage and pick up to two next
 * cover points from the flow. ReleaseLevel destroys the instances and unloads the assets.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ActionController : MonoSingleton<ActionController> {
	/// <summary>
	/// When true, CreateLevel takes its stages from ActionStage children already in the scene and
	/// uses debugFlow and debugTextOverrides instead of the active mission's strings.
	/// </summary>
	public 	bool 	bakedScene 		= false;
	public 	bool	useDebugFlow 	= false;

	/// <summary>
	/// Filled by InitActionStages with every ActionStage under the stage root, inactive ones
	/// included; null until then.
	/// </summary>
	private	ActionStage[]	actionStages	= null;
	public	string 			debugFlow 		= string.Empty;
	public	string			debugTextOverrides = string.Empty;
	/// <summary>
	/// Set by ActivateCoverPoint to the stage name and cover point name joined by a colon.
	/// </summary>
	public 	string			coverPointAnalyticsID = string.Empty;

	/// <summary>
	/// Maps stage key to stage UID. Non-baked keys are single characters from entries like
	/// "[A:uid]"; baked keys are each stage's parent object name.
	/// </summary>
	private	Dictionary<string,string>				keyedActionStages	= new Dictionary<string,string>();
	/// <summary>
	/// stageAssetRefs, stageInstances and stageInstanceComponents use the keys of
	/// keyedActionStages; ConsumeStage nulls the instance entries rather than removing them.
	/// </summary>
	private	Dictionary<string,AssetRef>				stageAssetRefs 		= new Dictionary<string, AssetRef>();
	private Dictionary<string,GameObject>			stageInstances 		= new Dictionary<string, GameObject>();
	private	Dictionary<string,ActionStage>			stageInstanceComponents = new Dictionary<string, ActionStage>();

	private	GameObject						stageRoot 		= null;
	/// <summary>
	/// The stage last passed to ActivateActionStage or ActivateActionStageCamera; may be null.
	/// </summary>
	private	ActionStage						currentStage 	= null;

	// track cover point overrides.
	private	Dictionary<string,string>				stageTextOverrideMap 	= new Dictionary<string, string>();
	/// <summary>
	/// Filled by BuildTimeOverrides; StageTimeOverride falls back to 10 for stages without an
	/// entry.
	/// </summary>
	private	Dictionary<string,int>					stageTimeOverrideMap 	= new Dictionary<string, int>();
	/// <summary>
	/// Built by BuildActionFlow; holds the start and end keys, the flow graph and the pool of
	/// stages that no flow entry names.
	/// </summary>
	private	ActionStageFlow 						actionStageFlow 		= null;
		

	// cache selectable cover point lists.
	private Dictionary<CoverPoint,CoverPoint[]>		selectableCoverPointMap = new Dictionary<CoverPoint, CoverPoint[]>();

	//
	// cover point deck override support for PVP mode
	//
	public class DeckRemap
	{
		/// <summary>
		/// Parsed from a deck override entry "key:source:target"; one key can hold several remaps,
		/// kept in entry order.
		/// </summary>
		public string sourceDeck;
		public string targetDeck;

		public DeckRemap(string src,string tgt)
		{
			sourceDeck = src;
			targetDeck = tgt;
		}
	}
	
	/// <summary>
	/// Cleared only by BuildDeckOverrides, so it outlives ReleaseLevel until the next CreateLevel.
	/// </summary>
	private	Dictionary<string,List<DeckRemap>>				stageDeckOverrideMap 	= new Dictionary<string, List<DeckRemap>>();
		
	void Awake() {
		ValidInstance(true);
	}
	
	public System.Collections.IEnumerator CreateLevel() {
		// The parse steps must run before loading, since LoadActionStages_Async walks
		// keyedActionStages and InstanceActionStages_Async walks the asset refs that the load
		// fills.
		if(bakedScene == false) {
			string stageList = MissionManager.ActiveMissionInstance.actionStages;
			string stageFlow = MissionManager.ActiveMissionInstance.stageFlow;
			string stageLocation = MissionManager.ActiveMissionInstance.missionLocation;
			string textOverrides = MissionManager.ActiveMissionInstance.stageTextOverrides;
			string timeOverrides = MissionManager.ActiveMissionInstance.stageTimeOverrides;
			string deckOverrides = MissionManager.ActiveMissionInstance.stageDeckOverrides;
			
			BuildActionStages(stageList);
			BuildActionFlow(stageFlow);
			BuildTextOverrides(textOverrides);
			BuildTimeOverrides(timeOverrides);
			BuildDeckOverrides(deckOverrides);

			yield return StartCoroutine(LoadActionStages_Async(stageLocation));
			yield return StartCoroutine(InstanceActionStages_Async());
		}
		else {
			// The baked path passes null deck overrides, which BuildDeckOverrides treats as none,
			// and an empty time list, so every stage gets the default of 10.
			BuildActionStagesFromScene();
			BuildActionFlow(debugFlow);
			BuildTextOverrides(debugTextOverrides);
			BuildTimeOverrides(string.Empty);
			BuildDeckOverrides(null);
		}

		// Two end-of-frame waits pass before the stages are collected and told the scene is ready.
		yield return Core.WaitForEndOfFrame;
		yield return Core.WaitForEndOfFrame;
		InitActionStages();

		// A missing end key logs the known keys through KeyedStage and ends the coroutine, leaving
		// no stage forced as the end.
		ActionStage endStage = KeyedStage(actionStageFlow.EndStage());
		if(endStage == null) {
			Debug.LogError("ERROR! Cannot find end stage!!");
			yield break;
		}
		endStage.ForceEndStage();
	}
		
	private void InitActionStages() {
		// Includes inactive stages, since InstanceActionStages_Async creates instances disabled.
		actionStages = StageRoot().GetComponentsInChildren<ActionStage>(true);
		foreach(var each in actionStages) {
			each.OnSceneReady();
		}
	}

	/// <summary>
	/// Cached after the first call; uses a descendant named ActionRoot if one exists, otherwise
	/// this object.
	/// </summary>
	GameObject	StageRoot() {
		if(stageRoot == null) {
			var trans = Helper.FindInChildren<Transform>(this.gameObject, "ActionRoot");
			if(trans != null) {
				stageRoot = trans.gameObject;
			}
			else {
				stageRoot = this.gameObject;
			}
		}
		return stageRoot;
	}
		


    // Coverpoints are now always paired with an action stage, this activates a stage by activating its play point.
	public void	ActivateActionStage(ActionStage stage, CoverPoint cp) {
		
		// Only a different previous stage is deactivated, and only then is stageChanged true; a
		// null stage just deactivates the old one and clears currentStage.
		bool	stageChanged = false;
		if(currentStage != null && currentStage != stage) {
			currentStage.Activate(false, null, false);
			stageChanged = true;
		}
		
		if(stage != null) {
			stage.Activate(true, cp,stageChanged);
		}
		currentStage = stage;
	}

	/// <summary>
	/// Same switching as ActivateActionStage, but the new stage only has its camera activated.
	/// </summary>
	public void	ActivateActionStageCamera(ActionStage stage, CoverPoint cp) {
		
		bool	stageChanged = false;
		if(currentStage != null && currentStage != stage) {
			currentStage.Activate(false, null, false);
			stageChanged = true;
		}
		
		if(stage != null) {
			stage.ActivateCamera(true, cp, stageChanged);
		}
		currentStage = stage;
	}

	public CoverPoint FirstCoverPoint() {
		if(FirstStage() == null) {
			return null;
		}
		return FirstStage().DefaultCoverPoint();
	}

	public ActionStage FirstStage() {
		return KeyedStage(actionStageFlow.StartStage());
	}

	/// <summary>
	/// Returns null for a missing key and logs every known key with its stage's name, or NULL for
	/// consumed entries. A key that is present with a null value returns null without logging.
	/// </summary>
	private ActionStage	KeyedStage(string key) {

		ActionStage stage = null;
		if(stageInstanceComponents.TryGetValue(key, out stage) == false) {
			Debug.Log("Failed to get stage for key " + key + "!!!!!!!!");
			foreach(var item in stageInstanceComponents) {
				var comp = item.Value;
				if(comp != null) {
					Debug.Log(item.Key + " : " + item.Value.name);
				}
				else {
					Debug.Log(item.Key + " : NULL");
				}
			}
		}
		return stage;
	}

	private string	CurrentStageKey() {
		return StageKey(currentStage);
	}

	/// <summary>
	/// Reverse lookup by value: returns null when no entry holds the stage, and SingleOrDefault
	/// throws when more than one does.
	/// </summary>
	public string StageKey(ActionStage stage) {
		var kvPair = stageInstanceComponents.SingleOrDefault(x => x.Value == stage);
		string key = kvPair.Key;
		return key;
	}

	/// <summary>
	/// Returns an empty string when the stage's key has no UID entry.
	/// </summary>
	public string	StageUID(ActionStage stage) {
		string key = StageKey(stage);
		
		if(keyedActionStages.ContainsKey(key) == false) {
			return string.Empty;
		}
		return keyedActionStages[key];
	}

	public IList<ActionStage> ActionStages() {
		return actionStages;
	}

	/// <summary>
	/// A single successor is returned as it is. Several are joined with no separator, so successors
	/// {"D","C"} give "DC". Returns empty when the stage has no flow entry.
	/// </summary>
	public 	string	NextStageKey(ActionStage stage) {
		string key = StageKey(stage);
		string[] nextActionStages = null;
		if(actionStageFlow.StageFlow().TryGetValue(key, out nextActionStages) == false) {
			return string.Empty;
		}
		if(nextActionStages.Length == 1) {
			return nextActionStages[0];
		}
		else {
			string stageNames = string.Empty;
			foreach(var each in nextActionStages) {
				stageNames = stageNames + each;
			}
			return stageNames;
		}
	}

	public string EndStageKey() {
		return actionStageFlow.EndStage();
	}

	public IEnumerator ReleaseLevel() {

		
		// The flow and deck override maps are kept; the next CreateLevel rebuilds them.
		stageInstanceComponents.Clear();
		keyedActionStages.Clear();
		stageTextOverrideMap.Clear();
		stageTimeOverrideMap.Clear();
		selectableCoverPointMap.Clear();
		
		// Instances are destroyed, asset references release for quick attempt to unload assets
		foreach(var stageInst in stageInstances.Values) {
			if(stageInst != null) {
				Destroy(stageInst);
			}
		}
		
		stageInstances.Clear();

		// Asset refs are cleared only after unloading, because UnloadActionStages_Async reads
		// them.
		yield return StartCoroutine(UnloadActionStages_Async());

		stageAssetRefs.Clear();
	}
    
	IEnumerator LoadActionStages_Async(string locationKey) {

		// Loads stages one at a time, polling Loaded each frame, and stores each ref under its
		// stage key. Each UID needs a definition for locationKey.
		foreach(var pair in keyedActionStages) {
			ActionStageDefinition stageDef = MonoSingletonAuto<ActionStageManager>.Instance.GetStageDefinition(locationKey, pair.Value);
			AssetRef asset = AssetManager.LoadAsset(stageDef.assetPath, false);
			while(asset.Loaded == false) {
				yield return null;
			}
			stageAssetRefs[pair.Key] = asset;
		}
	}
	
	IEnumerator UnloadActionStages_Async() {

		foreach(var assetRef in stageAssetRefs.Values) {
			AssetManager.UnloadAsset(assetRef);
		}
		yield break;
	}
	
	IEnumerator InstanceActionStages_Async() {

		// An entry whose asset is null or fails to instantiate is logged and gets no instance or
		// stage, so KeyedStage later misses its key.
		foreach (var pair in stageAssetRefs) {	
			if(pair.Value.Asset == null) {
				Debug.LogError("Stage AssetRef asset is NULL! : " + pair.Value.AssetPath);
				continue;
			}
			GameObject newGo = Helper.InstantiateDisabled(pair.Value.Asset as GameObject, null) as GameObject;
			if(newGo == null) {
				Debug.LogError("Stage AssetRef failed to instantiate! : " + pair.Value.AssetPath);
				continue;
			}
			newGo.name 					= newGo.name.Replace("(Clone)", string.Empty);
			newGo.transform.parent 		= StageRoot().transform;
			newGo.transform.localPosition 	= Vector3.zero;
			newGo.transform.localRotation 	= Quaternion.identity;


			//force fixups for search camera sprites prefabs parented to ActionStage.
			ZALVATIA.PrefabLink[] fixups = GetComponentsInChildren<ZALVATIA.PrefabLink>(true);
			for(int i = 0; i < fixups.Length; i++) {
				fixups[i].Awake();
			}

			// The first ActionStage in the prefab becomes the keyed stage; a prefab without one
			// throws on the index.
			ActionStage[] actionStages = newGo.GetComponentsInChildren<ActionStage>(true);
			stageInstances[pair.Key] = newGo;
			stageInstanceComponents[pair.Key] = actionStages[0];

			// clean up unwanted lighting data
			var settings = newGo.GetComponentsInChildren<ActionLocation>(true);
			if(settings.Length > 0 && settings[0] != null) {
				settings[0].ReleaseUnusedTimeOfDaySettings();
			}
		}

		// Runs after every stage is instanced, so compressed data is dropped once per asset.
		foreach (var pair in stageAssetRefs) {	
			pair.Value.UnloadCompressedData();
		}
		yield break;
	}
    
	string	ResolveStageUID(string stageUID) {
		return stageUID;
	}

	public ActionStage ActionStageByCoverPoint(CoverPoint cp) {
		foreach(var item in actionStages) {
			if(item.ContainsCoverPoint(cp)) {
				return item;
			}
		}
		return null;
	}

	/// <summary>
	/// Keeps the key with null values, so KeyedStage later returns null for it without logging and
	/// BuildSelectableCoverPoints skips it.
	/// </summary>
	public	void	ConsumeStage(ActionStage stage) {
		string key = StageKey(stage);
		GameObject go = stageInstances[key];
		stageInstances[key] = null;
		stageInstanceComponents[key] = null;
		Destroy(go);
	}

	void BuildActionStages(string stageList) {
		keyedActionStages.Clear();

		// Regex.Split keeps the captured bracket contents and yields empty strings between
		// brackets, which are filtered out: "[A:x1][B:x2]" gives "A:x1" and "B:x2".
		var actionStageSpecifiers = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Select(System.Linq.Enumerable.Where(System.Text.RegularExpressions.Regex.Split(stageList, @"\[([^]]*)\]"), x => x != string.Empty), x => x));
		
		foreach(var actionStageSpec in actionStageSpecifiers) {
			string[] tokens = actionStageSpec.Split(':');
			bool invalid = false;
			// Each entry must be a one-character key, a colon and a UID; other entries are logged
			// and skipped. A repeated key makes Add throw.
			invalid |= tokens.Length != 2;
			invalid |= tokens[0].Length != 1;
			
			if(invalid) {
				Debug.LogError("Incorrectly formatted action stage");
				continue;
			}

			string key = tokens[0];
			string stageUID = ResolveStageUID(tokens[1]);
			keyedActionStages.Add(key, stageUID);
		}
	}

	void	BuildActionFlow(string flowList) {
		//  "[START:E][ACTION:D|C][ACTION:E][ACTION:C][ACTION:D|E][ACTION:A][ACTION:*][END:*]"
		
		var flowSpec = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Select(System.Linq.Enumerable.Where(System.Text.RegularExpressions.Regex.Split(flowList, @"\[([^]]*)\]"), x => x != string.Empty), x => x));

		// Working copy of all stage keys. Named successors are removed from it, and what remains
		// serves the random start or end choice and becomes the pool.
		var availableStages = System.Linq.Enumerable.ToList(keyedActionStages.Keys);

		Dictionary<string, string[]> graphFlow = new Dictionary<string, string[]>();
		// Start and end are resolved before the loop but drawn after it, so a "*" start or end
		// comes only from stages that no flow entry names.
		string startStage = ResolveNamedActionStage("START", flowSpec, availableStages);
		string endStage = ResolveNamedActionStage("END", flowSpec, availableStages);
		
		foreach(var thisSpec in flowSpec) {
			var tokens 			= thisSpec.Split(':');
			// Each entry must contain a colon. A repeated left-hand name overwrites the earlier
			// successors.
			string 	thisStage 	= tokens[0];
			string	endStages 	= tokens[1];

			string[] nextStages = endStages.Split('|');

			// this will accept the first occurrence of a named stage and disable it, all other named stages are wild.  This was intended as a transitional mechanism but it has become
			// a stable facility. So instead of randomised naming of start and end stage this method supports specifying *:START and *:END to get the same effect but with specific destinations.
			// If we need to support more than start and end we might want to consider how the matching is performed.
			graphFlow[thisStage] = nextStages;
			foreach(var eachStage in nextStages) {
				if(eachStage != "*") {
					availableStages.Remove(eachStage);
				}
			}
		}
		
		// With keys A to E and flow "[START:*][A:B|C][B:*][END:*]", B and C are removed, start and
		// end are drawn by PopRandom from A, D and E, and the list left after the draws becomes
		// the pool.
		if(startStage == "*") {
			startStage = availableStages.PopRandom();
		}
		if(endStage == "*") {
			endStage = availableStages.PopRandom();
		}
		actionStageFlow = new ActionStageFlow(startStage, endStage, graphFlow, availableStages);
	}
	
	string	ResolveNamedActionStage(string name, string[] tokens, List<string> availableStages) {
		// Takes the first entry containing the name anywhere, even after the colon, and returns
		// its text after the first colon; returns "*" when no entry matches.
		string token = System.Array.Find(tokens, x=> x.Contains(name));
		string stageName = "*";
		if(token != null) { 
			var startTokens = token.Split(':');
			stageName = startTokens[1];
		}
		return stageName;
	}
	
	void	BuildActionStagesFromScene() {
		// Each stage's parent name becomes its key and its own name becomes its UID.
		var incorporatedActionStages = this.GetComponentsInChildren<ActionStage>(true);
		if(incorporatedActionStages.Count() == 0) {
			Debug.LogError("No action stages in scene - is the debug 'baked scene' flag set incorrectly?");
			Debug.Break();
		}
		
		var keys = new List<string>();
		
		foreach(var each in incorporatedActionStages) {
			string key = each.transform.parent.name;
			
			// A duplicate is logged and pauses the editor, then overwrites the earlier entry.
			if(keys.Contains(key)) {
				Debug.LogError("Duplicate key in debug scene");
				Debug.Break();
			}
			keys.Add(key);
			
			stageInstances[key] = each.gameObject;
			stageInstanceComponents[key] = each;
			keyedActionStages[key] = each.name;
		}
	}

	void BuildTextOverrides(string list) {
		stageTextOverrideMap.Clear();
		
		var spec = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Select(System.Linq.Enumerable.Where(System.Text.RegularExpressions.Regex.Split(list, @"\[([^]]*)\]"), x => x != string.Empty), x => x));
		
		foreach(var thisSpec in spec) {
			var tokens 			= thisSpec.Split(':');
			// Entries are "key:textKey" and must contain a colon; a later entry for the same key
			// wins.
			stageTextOverrideMap[tokens[0]] = tokens[1];
		}
	}

	void BuildTimeOverrides(string list) {
		stageTimeOverrideMap.Clear();
		
		var spec = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Select(System.Linq.Enumerable.Where(System.Text.RegularExpressions.Regex.Split(list, @"\[([^]]*)\]"), x => x != string.Empty), x => x));
		
		foreach(var thisSpec in spec) {
			
			var tokens 	= thisSpec.Split(':');

			int time = 10;
			// "[A:25][B:x]" gives A 25 and B 10, since unparsable values fall back to 10.
			if(int.TryParse(tokens[1], out time) == false) {
				time = 10;
			}
			stageTimeOverrideMap[tokens[0]] = time;
		}
	}

	public int	StageTimeOverride(ActionStage stage) {
		string key = StageKey(stage);
		int time = 0;
		if(stageTimeOverrideMap.TryGetValue(key, out time) == false) {
			time = 10;
		}
		return time;
	}

	void BuildDeckOverrides(string list) {
		stageDeckOverrideMap.Clear();
		
		if(list == null) {
			return;
		}

		var spec = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Select(System.Linq.Enumerable.Where(System.Text.RegularExpressions.Regex.Split(list, @"\[([^]]*)\]"), x => x != string.Empty), x => x));
		
		foreach(var thisSpec in spec) {
			var tokens 			= thisSpec.Split(':');
			
			// Only three-part "key:source:target" entries count; other entries are skipped without
			// a log.
			if(tokens.Length != 3) {
				continue;
			}
			
			if(stageDeckOverrideMap.ContainsKey(tokens[0]) == false) {
				stageDeckOverrideMap[tokens[0]] = new List<ActionController.DeckRemap>();
			}
			
			stageDeckOverrideMap[tokens[0]].Add(new DeckRemap(tokens[1], tokens[2]));
		}
	}

	public List<ActionController.DeckRemap> StageDeckOverrides(ActionStage stage) {
		string key = StageKey(stage);
		List<DeckRemap> remaps = null;
		// Returns null, not an empty list, for stages without remaps.
		if(stageDeckOverrideMap.TryGetValue(key, out remaps) == false) {
			remaps = null;
		}
		return remaps;
	}

	public ActionStage ActiveStage()
	{
		ActionStage stage = null;
		// Null when there is no active cover point or no stage contains it.
		if(MissionManager.ActiveCoverPoint != null) {
			stage = ActionStageByCoverPoint(MissionManager.ActiveCoverPoint);
		}
		return stage;
	}

	// coverpoint driven convenience methods.
	public void ActivateCoverPoint(CoverPoint cp) {

		if(cp == null) {
			Debug.LogError("No available coverpoint - is the final coverpoint setup as 'end of level'?");
			return;
		}
		
		// A cover point that no stage contains leaves the current stage and the analytics ID
		// unchanged.
		var stage = ActionStageByCoverPoint(cp);
		if(stage != null) {
			ActivateActionStage(stage, cp);
			coverPointAnalyticsID = stage.name + ":" + cp.name;
		}
	}

	public void DeActivateResetsCoverPoint(CoverPoint cp) {
		if(cp == null) {
			return;
		}

		// Zeroes the scene's completion count, restores every spawn under it, inactive ones
		// included, and zeroes each spawn's trigger counter.
		if(cp.actionScene) {
			var counter = cp.actionScene.GetComponent<ActionSceneCounter>();
			if(counter) {
				counter.numComplete = 0;
				counter.ResetActionSceneCompleteStatus();
			}

			foreach(var spawn in cp.actionScene.GetComponentsInChildren<CharBaseSpawn>(true)) {
				spawn.RestoreInitialState();
				var trigger = spawn.GetComponent<TriggerCounter>();
				if(trigger) {
					trigger.value = 0;
				}
			}
		}
	}

	public void ActivateCoverPointCamera(CoverPoint cp)
	{
		var stage = ActionStageByCoverPoint(cp);
		if(stage != null) {
			ActivateActionStageCamera(stage, cp);
		}
		else {
			// With no owning stage, the cover point's own camera is switched off and currentStage
			// is left unchanged.
			cp.ActivateCoverPointCamera(false);
		}
	}
	
	public CoverPoint[]	SelectableCoverPoints(CoverPoint sourceCoverPoint) {
		var stage = ActionStageByCoverPoint(sourceCoverPoint);
		// A stage's own selectable list takes priority; the flow-based build is the fallback.
		var sp = stage ? stage.SelectableCoverPoints(sourceCoverPoint) : null;
		bool	debug = false;
		if(debug) {			
			Debug.Log("SelectableCoverPoints");
			Debug.Log("SelectableCoverPoints source is " + sourceCoverPoint.name);
			Debug.Log("ActionStage is " + stage == null ? "NULL" : stage.name);
			if(sp != null) {
				for(int i = 0; i < sp.Count(); i++) {
					Debug.Log("SelectableCoverPoints selectablePoints [" + i + "] = " + sp[i].name);
				}
			}
			else {
				Debug.Log("SelectableCoverPoints selectablePoints is NULL");
			}
		}
		
		if(sp != null) {
			return sp;
		}
		
		// The cache holds one entry. A new source clears it and rebuilds, so repeated calls for
		// the same source return the same random picks.
		if(selectableCoverPointMap.ContainsKey(sourceCoverPoint) == false) {
			if(debug) {
				Debug.Log("selectableCoverPointMap does not contain Key....rebuilding");
			}
			selectableCoverPointMap.Clear();
			selectableCoverPointMap[sourceCoverPoint] = BuildSelectableCoverPoints(sourceCoverPoint);
		}
			
		if(selectableCoverPointMap != null && debug) {
			Debug.Log("SelectableCoverPoints return selectableCoverPointMap size is " + selectableCoverPointMap.Count);
			Debug.Log("SelectableCoverPoints return selectableCoverPointMap[sourceCoverPoint] size is " + selectableCoverPointMap[sourceCoverPoint].Count());
			
			for(int i = 0; i < selectableCoverPointMap[sourceCoverPoint].Count(); i++) {
				if(selectableCoverPointMap[sourceCoverPoint][i] == null) {
					Debug.Log ("selectableCoverPointMap selectableCoverPointMap[sourceCoverPoint] [" + i + "] = NULL");
				}
				else {
					Debug.Log ("selectableCoverPointMap selectableCoverPointMap[sourceCoverPoint] [" + i + "] = " + selectableCoverPointMap[sourceCoverPoint][i].name);
				}
			}
		}
		
		return selectableCoverPointMap[sourceCoverPoint];
	}

	private CoverPoint[]	BuildSelectableCoverPoints(CoverPoint sourceCoverPoint) {
		bool	debug = false;
		if(debug) {			
			Debug.Log("BuildSelectableCoverPoints CurrentStageKey is " + CurrentStageKey());
		}
		
		// given flow stages that have the format X:Y, where X is the named stage, Y is either a named stage, '*' or a pool indicator..
		// select options appropriate to the currently visible stage.
		string[] nextStageKeys = null;
		// Uses the successors of the current stage, not of sourceCoverPoint's stage; there are
		// none if the current stage has no flow entry.
		if(actionStageFlow.StageFlow().TryGetValue(CurrentStageKey(), out nextStageKeys) == false) {
			if(debug) {
				Debug.Log("BuildSelectableCoverPoints actionStageFlow.StageFlow().TryGetValue FAILED");
			}
			nextStageKeys = new string[0];
		}
		
		// Fixed length of two. Unfilled slots stay null, and successors after the second usable
		// one are ignored.
		var selectablePoints		= new CoverPoint[2];
		int ssize = 0;
		
		// Local copy of the pool, refilled from the flow's pool whenever a "*" finds it empty.
		var selectionPool = new List<string>();
		selectionPool.AddRange(actionStageFlow.PoolStages());
		
		if(debug) {
			Debug.Log("BuildSelectableCoverPoints selectionPool size is " + selectionPool.Count);
			Debug.Log("BuildSelectableCoverPoints nextStageKeys size is " + nextStageKeys.Length);
		}
		
		foreach(var stageKey in nextStageKeys) {
			var currentKey = stageKey;
			if(debug) {
				Debug.Log("BuildSelectableCoverPoints nextStageKeys loop key is " + stageKey);
			}
			if(currentKey == "*") {
				if(selectionPool.Count == 0) {
					selectionPool.AddRange(actionStageFlow.PoolStages());
				}
				currentKey = selectionPool.PopRandom();
			}
			
			var stage = KeyedStage(currentKey);
			
			if(debug && stage == null) {
				Debug.Log ("Failed to find stage for key : " + currentKey);
			}
			
			// Missing or consumed stages are skipped without taking a slot.
			if(ssize < 2 && stage) {
				if(debug) {
					Debug.Log ("BuildSelectableCoverPoints nextStageKeys loop Add selectable point " + stage.name);
				}
				selectablePoints[ssize++] = stage.DefaultCoverPoint();
			}
		}
		
		if(debug) {
			Debug.Log ("BuildSelectableCoverPoints selectablePoints returned size is " + selectablePoints.Count());
			for(int i = 0; i < selectablePoints.Count(); i++) {
				if(selectablePoints[i] == null) {
					Debug.Log ("BuildSelectableCoverPoints selectablePoint [" + i + "] is NULL");
				}
				else {
					Debug.Log ("BuildSelectableCoverPoints selectablePoint [" + i + "] is " + selectablePoints[i].name);
				}
			}
		}
		
		return selectablePoints;
	}
	
	public void OnSelectNextCoverPoint(CoverPoint cpFrom, CoverPoint cpTo) {
		var destinationStage = ActionStageByCoverPoint(cpTo);
		var destinationKey = StageKey(destinationStage);
		// Removes the destination's key from the list that PoolStages returns, so later "*" draws
		// that read it no longer see that stage.
		actionStageFlow.PoolStages().Remove(destinationKey);
	}

	public string CoverPointSelectionText(CoverPoint cp)
	{
		// PVP missions show a count of remaining stages instead of per-stage text.
		if(MonoSingletonAuto<PVPManager>.Instance.IsPVPStage(MissionManager.ActiveMissionInstance.missionUID)){
			return GetPVPCoverPointString();
		}

		var stage = ActionStageByCoverPoint(cp);
		var key = CoverPointSelectionTextKey(cp);
		// The tokenizing stage is set only around TokenisedMsg, so tokens resolve against this
		// cover point's stage, and is cleared afterwards.
		MonoSingletonAuto<ActionStageManager>.Instance.SetTokenizingStage(stage);
		var result = TextManager.TokenisedMsg(key);
		MonoSingletonAuto<ActionStageManager>.Instance.SetTokenizingStage(null);
		return result;
	}
	
	public string GetPVPCoverPointString()
	{
		// Counts stages with at least one counter that requires completions. With counted stages
		// S1, S3 and S4 and S3 active, the index is 2, the total 3 and the remainder 1, so the
		// singular message is used. If no stage matches the active one, the index stays 0.
		var totalStagesWithKillCounts = 0;
		var activeStageKillCountIndex = 0;
		var activeStage = ActionController.Instance.ActiveStage();
		
		foreach(var stage in ActionController.Instance.ActionStages())
		{
			if(stage != null)
			{
				var killCounters = stage.GetComponentsInChildren<ActionSceneCounter>(true);
				for(int i=0; i<killCounters.Length; ++i)
				{
					if(killCounters[i] != null && killCounters[i].numCompletionsRequired > 0)
					{
						++totalStagesWithKillCounts;
						break;
					}
				}
				
				if( stage == activeStage )
				{
					activeStageKillCountIndex = totalStagesWithKillCounts;
				}
			}
		}
	
		var killsRemainingCount = totalStagesWithKillCounts - activeStageKillCountIndex;
	
		var tokenizedMsg = "HUD_CoverPointKillCount_PVPStages";
		
		if(killsRemainingCount <= 1)
		{
			tokenizedMsg = "HUD_CoverPointKillCount_PVPStages_Single";
		}
		
		var msg = new System.Text.StringBuilder(TextManager.Msg(tokenizedMsg));
		msg.Replace("<COUNT>", killsRemainingCount.ToString());
		return msg.ToString();
	}

	private string CoverPointSelectionTextKey(CoverPoint cp) {
		var stage = ActionStageByCoverPoint(cp);
		var key = StageKey(stage);
		
		// An override wins; otherwise the key is a random generic one, with a separate family for
		// the stage keyed END.
		if(stageTextOverrideMap.ContainsKey(key)) {
			return stageTextOverrideMap[key];
		}
		
		int max = 4;
		
		if(key == "END") {
			return "CPTEXT_Generic_END_" + ZALVATIA.Rand.RandomInt(1, max);
		}

		return "CPTEXT_Generic_" + ZALVATIA.Rand.RandomInt(1, max);
	}

	public int NumPlayableStages() {
		// The number of flow graph entries minus one.
		return actionStageFlow.StageFlow().Values.Count - 1;
	}
}

/*
 * Loads action stage data from server JSON files in two steps and answers lookups against it. The
 * first step maps location names to location info. The second step must run after the first has
 * finished, because it requests one stage file per distinct location prefix found there. Lookups
 * find stage definitions by location and uid, or list stage uids by deck. The manager also
 * registers the <NUMENEMIES> text token, which reads the stage set through SetTokenizingStage.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using LitJson;

// Holds all information for a loaded action stage
[Serializable]
public class ActionStageDefinition
{
	public string uid;
	public string assetPath;
	public string[] Decks;
}

[Serializable]
public class ActionStageLocationInfo
{
	public string locationName;
	public string locationAmbience;
	public string locationMusic;
}

public class ActionStageManager : MonoSingletonAuto<ActionStageManager>
{
	Dictionary<string, ActionStageLocation> actionStageLocations = new Dictionary<string, ActionStageLocation>();
	Dictionary<string, ActionStageLocationInfo> actionStageLocationInfo = new Dictionary<string, ActionStageLocationInfo>();
	// Load Actions
	ActionStage tokenizingStage = null;
	
	public void Awake() {
		RegisterTextTokens();
	}
	
	public void LoadData1() {
		MonoSingletonAuto<ServerDataManager>.Instance.RequestDataFile("ActionStage_Locations.JSON",
		                                                              (data) => {
			try {
				List<ActionStageLocationInfo> asListDefs = JsonMapper.ToObject<List<ActionStageLocationInfo>>(data);
				
				foreach (ActionStageLocationInfo asldInfo in asListDefs) {
					// Entries are keyed by locationName, so a later entry with the same name
					// replaces an earlier one.
					actionStageLocationInfo[asldInfo.locationName] = asldInfo;
				}
			}
			catch (Exception) {
				// The callback's bool reports whether parsing succeeded.
				return false;
			}
			
			return true;
		});
	}
	
	public void LoadData2() {
		List<string> locations = new List<string>();
		
		foreach (KeyValuePair<string, ActionStageLocationInfo> kvp in actionStageLocationInfo) {
			// Only the part before ':' is used, so the names Desert:1 and Desert:2 both lead to
			// the single request for ActionStages_Desert.JSON.
			string[] loc = kvp.Value.locationName.Split(':');
			string useLoc = loc[0];
			
			locations.AddUnique(useLoc);
		}
		
		foreach (string useLoc in locations) {
			MonoSingletonAuto<ServerDataManager>.Instance.RequestDataFile("ActionStages_" + useLoc + ".JSON",
			                                                              (data) => {
				try {
					actionStageLocations[useLoc] = new ActionStageLocation(useLoc, data);
				}
				catch (Exception) {
					return false;
				}
				
				return true;
			});
		}
	}
	
	public ActionStageDefinition GetStageDefinition(string locationKey, string stageUID) {
		ActionStageLocation asl = null;
		ActionStageDefinition asd = null;
		
		// The given location is searched first. If the uid is not found there, every loaded
		// location is searched and the first match wins.
		if (actionStageLocations.TryGetValue(locationKey, out asl)) {
			asl.actionStageDefinitionMap.TryGetValue(stageUID, out asd);
		}
		
		if (asd == null) {
			foreach (KeyValuePair<string, ActionStageLocation> kvp in actionStageLocations) {
				kvp.Value.actionStageDefinitionMap.TryGetValue(stageUID, out asd);
				
				if (asd != null) {
					break;
				}
			}
		}
		
		return asd;
	}
	
	public ActionStageLocationInfo LocationInfo(string locationKey) {
		ActionStageLocationInfo asld = null;
		
		if (actionStageLocationInfo.TryGetValue(locationKey, out asld)) {
			return asld;
		}
		
		return null;
	}
	
	public string[] StageUIDsByDeck(string locationKey, string deckName) {
		List<string> uids = new List<string>();
		
		// An unknown location yields an empty array, never null.
		if (!actionStageLocations.ContainsKey(locationKey)) {
			return uids.ToArray();
		}
		
		ActionStageLocation asl = actionStageLocations[locationKey];
		
		foreach (ActionStageDefinition asd in asl.actionStageDefinitions) {
			// A stage is listed when any entry in its Decks equals deckName exactly.
			if (Array.FindIndex<string>(asd.Decks, delegate(string x) { return x == deckName; }) != -1) {
				uids.Add(asd.uid);
			}
		}
		
		return uids.ToArray();
	}
	
	private void RegisterTextTokens() {
		TextManager.RegisterTokenDelegate("<NUMENEMIES>", delegate(string token, string key) {
			// The token resolves only while a stage has been set through SetTokenizingStage.
			if (tokenizingStage == null) {
				return "CANNOT EVALUATE";
			}
			
			return tokenizingStage.NumEnemies().ToString();
		});
	}
	
	public void SetTokenizingStage(ActionStage stage) {
		tokenizingStage = stage;
	}
}

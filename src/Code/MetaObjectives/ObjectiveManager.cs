/*
 * Tracks the player's progress through ordered sets of objectives loaded from the server file
 * HeistObjectiveSets.JSON. LoadData parses the set definitions, fixes the list of accepted
 * objective names and registers a text token. DeserializeClientData then restores saved progress
 * or starts the first set. objectiveData is the saved state, and activeObjectiveMap indexes the
 * same Objective instances by definition so that OnObjectiveEvent can update them. After any set
 * is registered, BuildActiveObjectiveMap must run, because ClearObjectives replaces the map with
 * an empty one.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using LitJson;

/// <summary>
/// The arrays are parallel: index i of objectives, targets, skipCost and xpAward describes one
/// objective, and RegisterObjectiveSet rejects a set whose arrays differ in length.
/// </summary>
public class ObjectiveSetDefinition
{
	public string  name;
	public string[] objectives;
	public int[] targets;
	public int[] skipCost;
	public int[] xpAward;
	public string[] rewards;
}

public class ObjectiveManager : MonoSingletonAuto<ObjectiveManager>, IClientDataSerializer
{
	public class ObjectiveManagerData
	{
		public string activeObjectiveSet = string.Empty;
		public List<Objective> activeObjectives = new List<Objective>();
	}

	public class Objective
	{
		public string objectiveDefinition;
		public int currentCount;
		public int targetCount;
		public int skipCost;
		private string description = null;
		public int xpAward = 10;

		/// <summary>
		/// The count stops at targetCount, so events after completion leave it unchanged and
		/// Complete stays true.
		/// </summary>
		public void ProcessObjectiveEvent()
		{
			if (currentCount < targetCount)
			{
				currentCount++;
			}
		}

		public void CompleteObjective()
		{
			currentCount = targetCount;
		}

		public bool Complete()
		{
			return currentCount == targetCount;
		}

		public string Definition()
		{
			return objectiveDefinition;
		}

		/// <summary>
		/// For example, currentCount 3 with targetCount 10 gives 0.3.
		/// </summary>
		public float Progress()
		{
			return (float)currentCount / (float)targetCount;
		}

		public int SkipCost()
		{
			return skipCost;
		}

		public int XPAward()
		{
			return xpAward;
		}

		/// <summary>
		/// The tokenised text is resolved once and cached, so later calls return the stored string
		/// even if token values change afterwards.
		/// </summary>
		public string Description()
		{
			if (description == null)
			{
				description = TextManager.TokenisedMsg(Definition());
			}
			return description;
		}

		public int Target()
		{
			return targetCount;
		}

		public int Current()
		{
			return currentCount;
		}
	}

	public class ObjectiveSet
	{
		public string             name;
		public Objective[] objectives;
		public string[]           rewards;
	}

	ObjectiveManagerData objectiveData = new ObjectiveManagerData();

	// everything we could possibly ask for
	List<string>				objectiveDefinitions;

	// objectives we're actively trying to fulfil
	Dictionary<string, Objective> activeObjectiveMap;

	// stores the definition of a bunch of objectives for the game to go through
	List<ObjectiveSetDefinition> objectiveSetDefinitions;

	//!------------------------------------------------------------------------
	//!-- BOILERPLATE --
	//!------------------------------------------------------------------------
	public override void OnCreate()
	{
		MonoSingletonAuto<SerializationManager>.Instance.RegisterClientDataSerializer(this);
	}

	/// <summary>
	/// The callback returns false if parsing or registration throws. The definitions are assigned
	/// before RegisterObjectiveDefinitions and RegisterTextTokens run.
	/// </summary>
	public void LoadData()
	{
		MonoSingletonAuto<ServerDataManager>.Instance.RequestDataFile (
			"HeistObjectiveSets.JSON",
			(string data) =>
			{
				try
				{
					objectiveSetDefinitions = LitJson.JsonMapper.ToObject<List<ObjectiveSetDefinition>>(data);
					RegisterObjectiveDefinitions();
					RegisterTextTokens();
				}
				catch (Exception)
				{
					return false;
				}
				return true;
			}
			);
	}

	public object SerializeClientData()
	{
		return objectiveData;
	}

	public void DeserializeClientData()
	{
		// ClearObjectives supplies the empty map that BuildActiveObjectiveMap fills. Null or empty
		// saved data starts the first set, which needs the set definitions already loaded.
		ClearObjectives();
		objectiveData = MonoSingletonAuto<SerializationManager>.Instance.DeSerializeClientDataFromTag<ObjectiveManagerData>(ClientDataTag());
		if(objectiveData == null || objectiveData.activeObjectives.Count==0)
		{
			RegisterFirstObjectiveSet();
		}
	
		BuildActiveObjectiveMap();
	}

	public string ClientDataTag()
	{
		return "OBJCTV";
	}
	//!------------------------------------------------------------------------


	
	//!-- ACCESSORS  --
	//!------------------------------------------------------------------------
	public IList<Objective> ActiveObjectives
	{
		get
		{
			return objectiveData.activeObjectives;
		}
	}

	/// <summary>
	/// An index at or past the end of the list returns the literal "INVALID" instead of throwing.
	/// </summary>
	public string ActiveObjectiveDefinition(int index)
	{
		if(objectiveData.activeObjectives.Count>index)
		{
			return objectiveData.activeObjectives[index].Definition();
		}
		else
		{
			return "INVALID";
		}
	}

	public Objective ActiveObjective(string definition)
	{
		Objective objective;
		activeObjectiveMap.TryGetValue(definition, out objective);
		return objective;
	}

	public string[] CurrentRewardFriendlyIDs()
	{
		// Returns an empty array when no loaded set has the active set's name, for example before
		// any set is registered.
		ObjectiveSetDefinition setDef = objectiveSetDefinitions.Find(x=>x.name == objectiveData.activeObjectiveSet);
		if(setDef == null)
		{
			return new string[0];
		}
		else
		{
			return setDef.rewards;
		}
	}

	public string CurrentSetName
	{
		get
		{
			return TextManager.Msg("OBJNAME_"+objectiveData.activeObjectiveSet);
		}
	}

	public string CurrentSetDescription
	{
		get
		{
			return TextManager.Msg("OBJDESC_"+objectiveData.activeObjectiveSet);
		}
	}

	public float CurrentSetProgress
	{
		get
		{
			float progress = 0;
			// Gives the mean progress of the active objectives. For example, objectives at 1.0 and
			// 0.5 give 0.75.
			foreach(Objective objective in activeObjectiveMap.Values)
			{
				progress += objective.Progress();
			}
			progress /= activeObjectiveMap.Values.Count;
			return progress;
		}
	}

	public bool CurrentSetComplete
	{
		get
		{
			// Returns true only when every mapped objective is complete, and also when the map is
			// empty.
			foreach(Objective objective in activeObjectiveMap.Values)
			{
				if(!objective.Complete())
				{
					return false;
				}
			}

			return true;
		}
	}

	public int CurrentSetIndex
	{
		get
		{
			return 0;
		}
	}

	//!------------------------------------------------------------------------

	//!-- MANAGE OBJECTIVES  --
	//!------------------------------------------------------------------------
	void RegisterFirstObjectiveSet()
	{
		RegisterObjectiveSet(objectiveSetDefinitions[0].name);
	}

	/// <summary>
	/// Clears all progress first. An unknown name leaves no objectives and an empty set name. A
	/// length mismatch logs an error and returns in the same cleared state.
	/// </summary>
	void RegisterObjectiveSet(string setName)
	{
		ClearObjectives();

		ObjectiveSetDefinition setDef = objectiveSetDefinitions.Find(x=>x.name == setName);
		if(setDef != null)
		{
			int objCount = setDef.objectives.Length;
			if(setDef.targets.Length != objCount || setDef.xpAward.Length != objCount || setDef.skipCost.Length != objCount)
			{
				Debug.LogError("Data mismatch in objective set : " + setDef.name);
				return;
			}

			for (int i = 0; i < objCount; ++i)
			{
				RegisterObjective(setDef.objectives[i], setDef.targets[i], setDef.skipCost[i] );
				// RegisterObjective appends, so the last element is the objective just added,
				// which receives the set's XP value for index i.
				objectiveData.activeObjectives[objectiveData.activeObjectives.Count - 1].xpAward = setDef.xpAward[i];
			}

			objectiveData.activeObjectiveSet = setDef.name;

		}

	}

	/// <summary>
	/// Follows list order. With sets A, B and C, A gives B, while C or an unknown name gives an
	/// empty string.
	/// </summary>
	string GetNextObjectiveSetName(string currentSet)
	{
		for (int i = 0; i < objectiveSetDefinitions.Count; ++i)
		{
			if(objectiveSetDefinitions[i].name == currentSet)
			{
				if(i < objectiveSetDefinitions.Count-1)
				{
					return objectiveSetDefinitions[i+1].name;
				}
				else
				{
					return string.Empty;
				}
			}
		}
		return string.Empty;
	}

	ObjectiveSetDefinition GetObjectiveSet(string findSet)
	{
		foreach (ObjectiveSetDefinition objectiveSet in objectiveSetDefinitions) {
			if (objectiveSet.name == findSet)
				return objectiveSet;
		}
		return null;
	}

	void RegisterObjectiveDefinitions()
	{
		objectiveDefinitions = new List<string>();		
		RegisterObjectiveDefinition("OBJ_KillCops");
		RegisterObjectiveDefinition("OBJ_GainRifle");
		RegisterObjectiveDefinition("OBJ_KillBosses");
		RegisterObjectiveDefinition("OBJ_GainSMG");
	}

	void RegisterObjectiveDefinition(string def)
	{
		objectiveDefinitions.Add(def);
	}

	public void ClearObjectives()
	{
		objectiveData = new ObjectiveManagerData();
		activeObjectiveMap = new Dictionary<string, Objective>();
	}
	
	/// <summary>
	/// Adds only to the saved list. Events reach the new objective only after
	/// BuildActiveObjectiveMap runs.
	/// </summary>
	public void RegisterObjective(string _definition, int _criteria, int _skipCost)
	{
		Objective objective = new Objective{objectiveDefinition = _definition, targetCount = _criteria, skipCost = _skipCost};
		objectiveData.activeObjectives.Add(objective);
	}

	void BuildActiveObjectiveMap()
	{
		foreach(Objective o in objectiveData.activeObjectives)
		{
			// If two objectives share a definition, the later one replaces the earlier one in the
			// map.
			activeObjectiveMap[o.Definition()] = o;
		}
	}

	/// <summary>
	/// A name outside objectiveDefinitions logs an error. A known name that is not in the active
	/// set is ignored. completeObjective jumps straight to the target instead of adding one.
	/// </summary>
	public void OnObjectiveEvent(string objectiveDef, bool completeObjective)
	{
		if(activeObjectiveMap == null)
		{
			// this can get called before the profile is deserialised
			return;
		}

		if(objectiveDefinitions.Contains(objectiveDef))
		{
			Objective objective;
			if(activeObjectiveMap.TryGetValue(objectiveDef, out objective))
			{
				if(completeObjective)
				{
					objective.CompleteObjective();
				}
				else
				{
					objective.ProcessObjectiveEvent();
				}
			}

		}
		else
		{
			Debug.LogError("Unknown objective event");
		}
	}

	public void OnCurrentSetComplete()
	{
		// Does nothing unless every active objective is complete. After the last set, the cycle
		// wraps back to the first set.
		if(CurrentSetComplete)
		{
			// Start the next set
			string newSet = GetNextObjectiveSetName( objectiveData.activeObjectiveSet );
			if( newSet != string.Empty )
			{
				RegisterObjectiveSet( newSet );
			}
			else
			{
				RegisterFirstObjectiveSet();
			}
			BuildActiveObjectiveMap();
		}
	}
	//!------------------------------------------------------------------------


	void RegisterTextTokens()
	{
		// Resolves <OBJCOUNT> to the target count of the active objective whose definition matches
		// the key, and to "?" otherwise.
		TextManager.RegisterTokenDelegate("<OBJCOUNT>",
			(string token, string key) =>
			{
				Objective objective;
				if(activeObjectiveMap.TryGetValue(key, out objective))
				{
					return objective.Target().ToString();
				}
				return "?";
			});
	}
}

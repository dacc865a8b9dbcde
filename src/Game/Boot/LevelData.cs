using UnityEngine;
using System.Collections.Generic;

using System.Linq;

#if UNITY_EDITOR
using UnityEditor;
#endif

using P31;


/// <summary>
/// Level Definition Data.
/// A class holding all necessary data to create and load a singular Level. Use this for all levels regardless of type.
/// </summary>
public sealed class LevelDefinitionData
{
	#region Private Data
	private LevelData.Type levelType;
	private string levelName;
	private string levelGroup;
	private string[] sceneList;
	#endregion Private Data

	/// <summary>
	/// Builds a LevelDefinitionData using the supported parameters
	/// </summary>
	public LevelDefinitionData(string lvlName, LevelData.Type lvlType, string lvlGroup, string[] scnList)
	{
		levelName  = lvlName;
		levelType  = lvlType;
		levelGroup = lvlGroup;
		sceneList  = scnList;
	}

	public LevelData.Type LevelType
	{
		get { return levelType; }
	}

	public string LevelName
	{
		get { return levelName; }
	}

	public string LevelGroup
	{
		get { return levelGroup; }
	}

	public string[] SceneList
	{
		get { return sceneList; }
	}
}

/// <summary>
/// Level Data.
/// A singular point to define the names of all levels in the project.
/// This allows a natural refactor for Level Name and other properties.
/// To Add Additional Levels, simply follow the procedure below.
/// 
/// Level Type         : This is a Type of level, such as - Mission, Cut-Scene, etc.
/// Level Name         : This is a descriptive, human-friendly name for the level.
/// Level Group        : This is the group that the level should be featured _within_.
/// ---- For example, if a level should appear under a MultiPlayer section, call its Level Group 'MultiPlayer'.
/// Level Scene List   : This is a String[] containing your levels scene in loading order. Only supply 1 scene if your Level consists of a item scene only.
/// </summary>
public sealed class LevelData : MonoSingleton<LevelData>
{
	#region Level Types
	public enum Type
	{
		levels,
		loadingScreens,
		ui
	}

	// Current Levels
	public UnityEngine.Object levelData;

	// Level Definitions
	private List<LevelDefinitionData>[] levelDefinitions = new List<LevelDefinitionData>[System.Enum.GetValues(typeof(Type)).Length];
	#endregion Level Types

	#region Init Calls
	private void Awake()
	{
		BuildLevelData();
	}
	#endregion Init Calls
	
	#region Query Calls
	public void EnumerateLevelGroups(Type levelType, ref List<string> names)
	{
		// loop through all Level Definitions, check the types, and add the group names to our list(s)
		List<LevelDefinitionData> group = levelDefinitions[(int)levelType];
		foreach (LevelDefinitionData def in group)
		{
			if (!names.Contains(def.LevelGroup))
			{
				names.Add(def.LevelGroup);
			}
		}
	}

	public void EnumerateLevels(Type levelType, string levelGroup, ref List<string> names)
	{
		// loop through all Level Definitions, check the types, and add the level names to our list(s)
		List<LevelDefinitionData> group = levelDefinitions[(int)levelType];
		foreach (LevelDefinitionData def in group)
		{
			if (def.LevelGroup == levelGroup)
			{
				names.Add(def.LevelName);
			}
		}
	}

	/// <summary>
	/// Return the Level Scene Group associated with the Level Name provided.
	/// This will be called prior to GameFlowController so the return can be queried to get the correct LoadingScreenLevel
	/// </summary>
	public SceneGroup GetSceneGroup(string levelName)
	{
		GameObject del = SceneManager.FindInPartition(PartitionID.SceneGroups, levelName);
		if (del != null)
		{
			return del.GetComponent<SceneGroup>();
		}
		else
		{
			// create and return the sceneGroup
			return CreateSceneGroup(levelName);
		}
	}

	/// <summary>
	/// Return the Level Scene Group associated with the Level Type and Level Name provided.
	/// This will be called prior to GameFlowController so the return can be queried to get the correct LoadingScreenLevel
	/// </summary>
	public SceneGroup GetSceneGroup(Type levelType, string levelName)
	{
		GameObject del = SceneManager.FindInPartition(PartitionID.SceneGroups, levelName);
		if (del != null)
		{
			return del.GetComponent<SceneGroup>();
		}
		else
		{
			// create and return the sceneGroup
			return CreateSceneGroup(levelType, levelName);
		}
	}

	private SceneGroup CreateSceneGroup(Type levelType, string levelName)
	{
		List<LevelDefinitionData> group = levelDefinitions[(int)levelType];
		foreach (LevelDefinitionData def in group)
		{
			if (def.LevelName == levelName)
			{
				GameObject sceneContainer = new GameObject(levelName, new System.Type[] { typeof(SceneGroup) } );
				sceneContainer.SetActive(false);
				SceneManager.AddToPartition(sceneContainer, PartitionID.SceneGroups);
				SceneGroup sceneGroup = sceneContainer.GetComponent<SceneGroup>();
				sceneGroup.CreateSceneList(def.SceneList);

				return sceneGroup;
			}
		}

		return null;
	} 

	private SceneGroup CreateSceneGroup(string levelName)
	{
		// find the type which contains the name we are looking for
		foreach (Type type in System.Enum.GetValues(typeof(Type)))
		{
			SceneGroup sceneGroup = CreateSceneGroup(type, levelName);
			if (sceneGroup != null)
			{
				return sceneGroup;
			}
		}

		return null;
	}
	#endregion Query Calls

	#region Data Management
	private void BuildLevelData()
	{
	   	List<LevelDefinitionData> group = null;

		foreach (Type type in System.Enum.GetValues(typeof(Type)))
		{
			levelDefinitions[(int)type] = new List<LevelDefinitionData>();
		}

		group = levelDefinitions[(int)Type.levels];
		group.Add(new LevelDefinitionData("Mission Shell", Type.levels, "Levels Shell", new string[] { "LVL_MissionShell", "LVL_MissionShell_512" }));
		group.Add(new LevelDefinitionData("Debug", Type.levels, "Debug", new string[] { "LVL_TEST_MainScene" }));

		group = levelDefinitions[(int)Type.ui];
		group.Add(new LevelDefinitionData("DebugFrontEnd", Type.ui, "UI", new string[] { "TestDebugMenu" }));
		group.Add(new LevelDefinitionData("FrontEnd", Type.ui, "UI", new string[] { "LVL_FrontEnd" }));
		group.Add(new LevelDefinitionData("FrontEndScenes", Type.ui, "UI", new string[] { "LVL_FrontEndScenes" }));
	}
	#endregion Data Management
}

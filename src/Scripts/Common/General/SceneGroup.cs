/*
 * Loads a named list of scenes additively as one group, tracks their top-level objects by name,
 * and activates, deactivates or destroys them together. The list is first split into base scenes
 * and their "_512" variants, and SceneManager picks which set to load. LoadAsync starts a
 * coroutine on SceneManager that loads each unregistered scene and registers it, then calls
 * OnSceneGroupLoaded. That method maps the root objects, activates them and assigns light probes
 * before setting Loaded. Unload and UnloadImmediate act on the same roots, found by matching
 * top-level object names to scene names.
 */
using System;
using ZALVATIA;
using UnityEngine;

#region Using Statements
using System.Collections;
using System.Collections.Generic;
using Object = UnityEngine.Object;
#endregion

public class SceneGroup : MonoBehaviour
{
    public delegate void EventDelegate( SceneGroup obj , EventArgs args );

    public List<string> sceneList;
	public bool activateDisabledRoots = true;

	/// <summary>
	/// ProcessSceneList builds these as parallel lists: base scene names, and for each one the
	/// "_512" name when sceneList holds it.
	/// </summary>
	List<string> workingSceneList = new List<string>();
	List<string> workingSceneList_512 = new List<string>();

	Dictionary<string, GameObject> rootObjectMap = new Dictionary<string, GameObject>();

	public Dictionary<string, GameObject> RootObjectMap
	{
		get { return rootObjectMap; }
	}

	public static bool BlockingLoad { get; set; }

	private bool loaded;

	public bool Loaded
	{ 
		get { return loaded; }
	}

	private delegate void UnloadDelegate(GameObject obj);

	void Awake()
	{
		ProcessSceneList();
	}

	/// <summary>
	/// Replaces the list contents and rebuilds the working lists; sceneNames must not be null.
	/// </summary>
	public void CreateSceneList(string[] sceneNames)
	{
		if(sceneList != null)
		{
			sceneList.Clear();
		}
		else
		{
			sceneList= new List<string>();
		}

		foreach(var sc in sceneNames)
		{
			sceneList.Add(sc);
		}

		ProcessSceneList();
	}

	void ProcessSceneList()
	{
		if(sceneList == null)
			return;

		workingSceneList.Clear();
		workingSceneList_512.Clear();

		foreach(var sc in sceneList)
		{
			// Contains matches "_512" anywhere in the name, so any such name counts as a variant,
			// not a base scene.
			if(!sc.Contains("_512"))
				workingSceneList.Add(sc);
		}

		// Example: sceneList {"Town", "Town_512", "Cave"} gives working {"Town", "Cave"} and
		// working_512 {"Town_512", "Cave"}, because Cave has no variant.
		foreach(var sc in workingSceneList)
		{
			var w512 = sc + "_512";

			if(sceneList.Contains(w512))
				workingSceneList_512.Add(w512);
			else
				workingSceneList_512.Add(sc);
		}
	}

	IEnumerable<string> WorkingSceneList()
	{
		if(SceneManager.Instance.Use512Scenes())
			return workingSceneList_512;
		else
			return workingSceneList;
	}

	public GameObject RootObject(string name)
	{
		GameObject obj = null;
		rootObjectMap.TryGetValue(name, out obj);
		return obj;
	}

	public void EnableScene(string name, bool state)
	{
		GameObject obj = RootObject(name);
		if(obj != null)
		{
			obj.SetActive(state);
		}
	}

	public bool LoadAsync()
	{
		OnSceneGroupBeginLoad();

		// Tests the raw list. Loaded stays false until the coroutine reaches OnSceneGroupLoaded,
		// while an empty list sets it at once and returns false.
		if(sceneList.Count > 0)
		{
			SceneManager.Instance.StartCoroutine(LoadSceneList());
			return true;
		}
		else
		{
			loaded = true;
			return false;
		}
	}

	IEnumerator LoadSceneList()
	{
		foreach(string scene in WorkingSceneList())
		{
			string sFileName = scene;

			// Registered scenes are skipped. A scene that already has a SceneRoot object with its
			// name is registered without being loaded again.
			if (!SceneManager.Instance.SceneRegistered(sFileName))
			{
				if (this.CountSceneInstances<SceneRoot>(sFileName) == 0)
				{
					ZALVATIA.Utils.DebugTimeSpan ts = new ZALVATIA.Utils.DebugTimeSpan("loading scene : " + sFileName);

					int nSingletonRoots = CountSingletonRoots();

					// BlockingLoad chooses a synchronous additive load instead of waiting on the
					// async operation.
					if (!BlockingLoad)
					{
						AsyncOperation asyncOp = Application.LoadLevelAdditiveAsync(sFileName);
						yield return asyncOp;
					}
					else
						Application.LoadLevelAdditive(sFileName);

					if (nSingletonRoots != CountSingletonRoots())
						Debug.LogError("Scene : " + sFileName + " contains a [Singletons] root - please remove!");

					ts.Log();
				}

				SceneManager.Instance.RegisterScene(sFileName);
				// Waits one frame after each registration.
				yield return Core.WaitForEndOfFrame;
			}
		}

		OnSceneGroupLoaded();		
		yield return Core.WaitForEndOfFrame;
	}

	public void Unload(bool destroy = true)
	{
		UnloadScenes(x=>
			{
				// Destroying also removes the scene from SceneManager's registry by the root's
				// name; deactivating leaves it registered.
				if(destroy)
				{
					SceneManager.Instance.DeRegisterScene(x.name);
					Destroy(x);
				}
				else
				{
					x.SetActive(false);
				}
			});
	}

	public void UnloadImmediate()
	{
		// Destroys the roots at once and leaves SceneManager's registrations untouched.
		UnloadScenes(obj => DestroyImmediate(obj));
	}

	public void EnableScenes(bool state)
	{
		foreach(string sName in sceneList)
		{
			GameObject obj = GameObject.Find(sName);
			if(obj != null)
			{
				obj.SetActive(state);
			}
		}
	}

	void UnloadScenes(UnloadDelegate Del)
	{
		var objects = RootObjects();
		foreach(GameObject obj in objects)
		{
			Del(obj);
		}

		// Loaded becomes false even when the roots were only deactivated.
		OnSceneGroupUnloaded();
	}

	void OnSceneGroupBeginLoad()
	{
		loaded = false;
	}

	public void OnSceneGroupLoaded()
	{
		// The broadcast runs before the map is rebuilt, so listeners still see the previous
		// RootObjectMap.
		EventManager.BroadcastEvent("OnSceneGroupLoaded", this, null);

		BuildRootObjectMap();
		ActivateRootNodes(true, activateDisabledRoots);
		AssignLightProbes();

		loaded = true;
	}

	void OnSceneGroupUnloaded()
	{
		loaded = false;
	}


	public void ActivateRootNodes(bool state, bool _activateDisabledRoots)
	{
		foreach(GameObject obj in rootObjectMap.Values)
		{
			if(obj != null)
			{
				// Roots carrying DisabledOnLoad are skipped only when activating with the flag
				// off; deactivation applies to every root.
				if(_activateDisabledRoots == false && state == true)
				{
					var dc = obj.GetComponent<ZALVATIA.DisabledOnLoad>();
					if(dc)
					{
						continue;
					}
				}

				obj.SetActive(state);
			}
		}
	}

	protected virtual bool IsValidRootObject(GameObject obj)
	{
		if(obj != null && obj.transform != null && obj.transform.parent == null)
			return true;

		return false;
	}

	List<GameObject> RootObjects()
	{
		List<GameObject> list = new List<GameObject>();
		List<GameObject> rootObjs = new List<GameObject>();

		// FindObjectsOfTypeAll also returns inactive objects, so roots disabled earlier are still
		// found.
		var objects = Resources.FindObjectsOfTypeAll(typeof(GameObject));
		foreach (Object obj in objects)
		{
			if(IsValidRootObject(obj as GameObject))
				rootObjs.Add(obj as GameObject);
		}

		foreach(GameObject obj in rootObjs)
		{
			foreach(string sName in sceneList)
			{
				// Case-insensitive match against the raw sceneList; a root whose name appears
				// twice in the list is added twice.
				if(String.Compare(obj.name, sName, StringComparison.OrdinalIgnoreCase) == 0)
				{
					list.Add(obj);
				}
			}
		}

		return list;
	}

	void BuildRootObjectMap()
	{
		// A new dictionary keyed by object name, so a later root with the same name replaces an
		// earlier one.
		rootObjectMap = new Dictionary<string, GameObject>();

		foreach(GameObject obj in RootObjects())
		{
			rootObjectMap[obj.name] = obj;
		}
	}

	void AssignLightProbes()
	{
		foreach( GameObject root in RootObjectMap.Values)
		{
			// Only the first helper is assigned, searching inactive children too, in the first
			// root the dictionary enumerates that has any.
			var probeHelpers = root.GetComponentsInChildren<LightProbeHelper>(true);
			if(probeHelpers.Length > 0)
			{
				probeHelpers[0].Assign();
				break;
			}
		}
	}

	void StaticBatchRootNodes()
	{
		foreach(GameObject obj in RootObjects())
		{
			if(obj != null)
			{
				Renderer[] rends = obj.GetComponentsInChildren<Renderer>();
				List<GameObject> staticChildren = new List<GameObject>();
		
				foreach(Renderer r in rends)
				{
					if(r.gameObject.isStatic)
						staticChildren.Add(r.gameObject);
				}

				StaticBatchingUtility.Combine(staticChildren.ToArray(), obj.gameObject);
			}
		}
	}

	public int CountSceneInstances()
	{
		int count = 0;
		
		foreach(string sName in sceneList)
		{
			// Counts exact, case-sensitive name matches of any GameObject, unlike the
			// case-insensitive match in RootObjects.
			count += this.CountSceneInstances<GameObject>(sName);		
		}
		
		return count;
	}

	public int CountSceneInstances<T>(string sName) where T : UnityEngine.Object
	{
		int count = 0;
		
		T[] objects = Resources.FindObjectsOfTypeAll<T>();
		foreach(T obj in objects)
		{
			if(obj.name == sName)
				count += 1;
		}
		
		return count;
	}

	int CountSingletonRoots()
	{
		int count = 0;
		return count;
	}
}

/*
 * Singleton that owns one container GameObject per PartitionID, each a child of itself. It parents
 * other objects into these containers and can empty them while sparing persistent ones. It also
 * holds the object pool manager and a list of registered scene names, which SceneGroup checks
 * before loading and updates after loading or destroying. Partitions are built in OnCreate, so the
 * static helpers need that to have run.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using ZALVATIA;
using Object=UnityEngine.Object;

public sealed class SceneManager : MonoSingletonAuto<SceneManager>
{	
	/// <summary>
	/// Pairs a partition's container object with whether FlushPartitions should spare it. Empty
	/// destroys each direct child, which Unity carries out at the end of the frame.
	/// </summary>
	sealed class Partition
	{
		public GameObject gameObject;
		public bool persists;

		public Partition()
		{
		}

		public void Empty()
		{
			foreach(Transform obj in gameObject.transform)
			{
				Destroy(obj.gameObject);
			}
		}
	}

	public bool debugForce512Scenes = false;

	/// <summary>
	/// Indexed by (int)PartitionID, which needs the enum values to run from zero without gaps.
	/// </summary>
	Partition[] partitions = new Partition[Enum.GetValues(typeof(PartitionID)).Length];
	List<string> registeredScenes = new List<string>();

	ObjectPoolManager objectPoolManager = new ObjectPoolManager();

	public override void OnCreate()
	{
		CreatePartitions();
		RegisterEventListeners();
	}

	public static void AddToPartition(GameObject obj, PartitionID id)
	{
		obj.transform.parent = Instance.partitions[(int)id].gameObject.transform;
	}

	public static void AddToPartition(Transform obj, PartitionID id)
	{
		obj.parent = Instance.partitions[(int)id].gameObject.transform;
	}

	public static GameObject GetPartition(PartitionID id)
	{
		Partition part = Instance.partitions[(int)id];
		if(part != null)
			return part.gameObject;
		else
			return null;	
	}

	public static GameObject FindInPartition(PartitionID id, string name)
	{
		return Helper.FindInChildren(GetPartition(id), name);
	}

	public static GameObject FindInPartitions(string name)
	{
		GameObject obj = null;
		
		foreach(Partition part in Instance.partitions)
		{
			// Searches partitions in index order and returns the first match, or null.
			obj = Helper.FindInChildren(part.gameObject, name);
			if(obj)
				break;
		}

		return obj;
	}

	void CreatePartitions()
	{
		foreach(PartitionID id in Enum.GetValues(typeof(PartitionID)))
		{
			var part = new Partition();
			GameObject obj = new GameObject("[" + (int)id + "] Partition : " + id.ToString());
			
			obj.transform.parent = transform;
			part.gameObject = obj;
			
			partitions[(int)id] = part;
		}
		
		// Only Cache is marked persistent, so flushes never empty it.
		partitions[(int)PartitionID.Cache].persists = true;
	}

	public static void FlushPartitions()
	{
		if(Instance)
		{
			foreach(PartitionID id in Enum.GetValues(typeof(PartitionID)))
			{
				if(!Instance.partitions[(int)id].persists)
				{
					Instance.partitions[(int)id].Empty();
				}
			}
		}
	}

	public static void FlushPartition(int partitionID)
	{
		// partitionID is a raw array index; a value outside the enum's range throws.
		if(Instance && !Instance.partitions[partitionID].persists)
		{
			Instance.partitions[partitionID].Empty();
		}
	}

	public static ObjectPoolManager ObjectPools
	{
		get 
		{
			// Returns null rather than a manager when ValidInstance reports no usable instance.
			if(ValidInstance())
				return Instance.objectPoolManager;
			else
				return null;
		}
		
	} 

	void RegisterEventListeners()
	{
		EventSet.EventDelegate OnLevelReadyDelegate = delegate(MonoBehaviour obj, EventArgs args)
		{
			OnLevelReady();
		};

		EventManager.AddListener("OnLevelReady", OnLevelReadyDelegate);
	}

	void OnLevelReady()
	{
	}

	public bool Use512Scenes()
	{
		return true;
	}


	public void RegisterScene(string scene)
	{
		// Duplicates are kept and DeRegisterScene removes one occurrence, so a scene registered
		// twice stays registered after one removal.
		registeredScenes.Add(scene);
	}

	public void DeRegisterScene(string scene)
	{
		registeredScenes.Remove(scene);
	}

	public bool SceneRegistered(string scene)
	{
		return registeredScenes.Contains(scene);
	}
}

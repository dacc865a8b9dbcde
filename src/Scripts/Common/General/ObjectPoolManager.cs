using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

// Pools of reusable instances of prefabs carrying a PoolObject; other prefabs are instantiated and destroyed as usual.
public sealed class ObjectPoolManager
{
	// The instances of one prefab, parked inactive under a holder in the Cache partition while unused.
	public sealed class ObjectPool
	{
		readonly GameObject prefab;
		readonly List<PoolObject> instances = new List<PoolObject>();
		GameObject holder;

		public ObjectPool(GameObject prefab)
		{
			this.prefab = prefab;
		}

		public List<PoolObject> Instances
		{
			get
			{
				instances.RemoveAll(x => x == null);
				return instances;
			}
		}

		public static void InvokeInterface(GameObject go, Action<IPoolRecycleable> action)
		{
			foreach (MonoBehaviour behaviour in go.GetComponentsInChildren<MonoBehaviour>(true))
			{
				IPoolRecycleable recycleable = behaviour as IPoolRecycleable;
				if (recycleable != null)
				{
					action(recycleable);
				}
			}
		}

		Transform Holder()
		{
			if (holder == null)
			{
				holder = new GameObject("Pool : " + prefab.name);
				GameObject cache = SceneManager.ValidInstance() ? SceneManager.GetPartition(PartitionID.Cache) : null;
				if (cache != null)
				{
					holder.transform.parent = cache.transform;
				}
			}
			return holder.transform;
		}

		public PoolObject AddInstance()
		{
			GameObject go = Object.Instantiate(prefab) as GameObject;
			go.name = prefab.name;
			go.transform.parent = Holder();

			PoolObject poolObject = Helper.GetOrAddComponent<PoolObject>(go);
			poolObject.SetPooled(prefab, true);
			instances.Add(poolObject);

			InvokeInterface(go, x => x.PoolObject_Warmup());
			go.SetActive(false);
			return poolObject;
		}

		public void WarmUp(int count)
		{
			for (int i = Instances.Count; i < count; i++)
			{
				AddInstance();
			}
		}

		public PoolObject Take(bool allowGrow)
		{
			foreach (PoolObject poolObject in Instances)
			{
				if (poolObject.IsAvailable)
				{
					return poolObject;
				}
			}
			return allowGrow ? AddInstance() : null;
		}

		public void Return(PoolObject poolObject)
		{
			GameObject go = poolObject.gameObject;
			InvokeInterface(go, x => x.PoolObject_OnDestroy());
			go.SetActive(false);
			go.transform.parent = Holder();
			poolObject.SetPooled(prefab, true);
		}

		public void Release()
		{
			foreach (PoolObject poolObject in Instances)
			{
				Object.Destroy(poolObject.gameObject);
			}
			instances.Clear();
			if (holder != null)
			{
				Object.Destroy(holder);
			}
			holder = null;
		}
	}

	readonly Dictionary<GameObject, ObjectPool> pools = new Dictionary<GameObject, ObjectPool>();

	ObjectPool GetPool(GameObject prefab)
	{
		ObjectPool pool;
		if (!pools.TryGetValue(prefab, out pool))
		{
			pool = new ObjectPool(prefab);
			pools[prefab] = pool;
			PoolObject settings = prefab.GetComponent<PoolObject>();
			pool.WarmUp(settings != null ? settings.poolSize : 1);
		}
		return pool;
	}

	public void WarmUpObjectPools(PoolObject[] prefabs)
	{
		foreach (PoolObject prefab in prefabs)
		{
			if (prefab != null)
			{
				GetPool(prefab.gameObject).WarmUp(prefab.poolSize);
			}
		}
	}

	public List<PoolObject> PoolInstances(GameObject prefab)
	{
		ObjectPool pool;
		if (prefab != null && pools.TryGetValue(prefab, out pool))
		{
			return pool.Instances;
		}
		return new List<PoolObject>();
	}

	public GameObject Instantiate(GameObject prefab, bool allowGrow = true)
	{
		return Instantiate(prefab, prefab.transform.position, prefab.transform.rotation, null, allowGrow);
	}

	public GameObject Instantiate(GameObject prefab, GameObject parent, bool allowGrow = true)
	{
		return Instantiate(prefab, prefab.transform.position, prefab.transform.rotation, parent, allowGrow);
	}

	public GameObject Instantiate(GameObject prefab, Vector3 position, Quaternion rotation, bool allowGrow = true)
	{
		return Instantiate(prefab, position, rotation, null, allowGrow);
	}

	// Hands out a free pooled instance (a new one if none is free and allowGrow), or a plain copy of an unpooled prefab.
	public GameObject Instantiate(GameObject prefab, Vector3 position, Quaternion rotation, GameObject parent, bool allowGrow = true)
	{
		if (prefab == null)
		{
			return null;
		}

		if (prefab.GetComponent<PoolObject>() == null)
		{
			GameObject copy = Object.Instantiate(prefab, position, rotation) as GameObject;
			if (parent != null)
			{
				copy.transform.parent = parent.transform;
			}
			return copy;
		}

		PoolObject poolObject = GetPool(prefab).Take(allowGrow);
		if (poolObject == null)
		{
			return null;
		}

		GameObject go = poolObject.gameObject;
		poolObject.SetPooled(prefab, false);
		go.transform.parent = parent != null ? parent.transform : null;
		go.transform.position = position;
		go.transform.rotation = rotation;
		go.SetActive(true);
		ObjectPool.InvokeInterface(go, x => x.PoolObject_Start());
		return go;
	}

	// Gives a pooled instance back to its pool; false when go is not a pooled instance (the caller destroys it).
	public bool Destroy(GameObject go)
	{
		if (go == null)
		{
			return false;
		}
		PoolObject poolObject = go.GetComponent<PoolObject>();
		ObjectPool pool;
		if (poolObject == null || !poolObject.IsPooled || poolObject.GetPrefab() == null || !pools.TryGetValue(poolObject.GetPrefab(), out pool))
		{
			return false;
		}
		if (!poolObject.IsAvailable)
		{
			pool.Return(poolObject);
		}
		return true;
	}

	public void ReleaseAllPools()
	{
		foreach (ObjectPool pool in pools.Values)
		{
			pool.Release();
		}
		pools.Clear();
	}
}

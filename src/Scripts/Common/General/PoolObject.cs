using System;
using UnityEngine;

// Marks a prefab as pooled by the ObjectPoolManager; on an instance it records the prefab and whether the instance is free.
public sealed class PoolObject : MonoBehaviour
{
	public int poolSize = 10;

	[NonSerialized] GameObject prefab;
	[NonSerialized] bool available;
	[NonSerialized] bool pooled;

	public GameObject GetPrefab()
	{
		return prefab;
	}

	// True while the instance sits unused in its pool.
	public bool IsAvailable
	{
		get { return available; }
	}

	public bool IsPooled
	{
		get { return pooled; }
	}

	public void SetPooled(GameObject prefab, bool available)
	{
		this.prefab = prefab;
		this.available = available;
		pooled = true;
	}
}

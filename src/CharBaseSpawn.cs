using System.Collections.Generic;
using UnityEngine;

// A point of an action scene where a character is spawned: when, how often, along which points it moves,
// and how its AI is set up. Being an ActionElement, it tells its action scene when it is complete.
public class CharBaseSpawn : ActionElement
{
	public string AnimController = string.Empty;
	public bool useAIBrain = true;
	public bool displayBrainDebug;
	public bool isBoss;
	public bool eventSpecialTarget;
	public List<Transform> positionPoints = new List<Transform>();

	public float spawnTime;
	public float respawnTime = 5.0f;
	public float respawnCount = 1.0f;
	public bool hasSpawned;

	bool initialStateCached;
	float initialSpawnTime;
	float initialRespawnTime;
	float initialRespawnCount;

	// Remembers the spawn settings the level was built with (once, unless forced) so RestoreInitialState can bring them back.
	public void CacheInitialState(bool force)
	{
		if (initialStateCached && !force)
		{
			return;
		}
		initialStateCached = true;
		initialSpawnTime = spawnTime;
		initialRespawnTime = respawnTime;
		initialRespawnCount = respawnCount;
	}

	public virtual void RestoreInitialState()
	{
		if (!initialStateCached)
		{
			return;
		}
		spawnTime = initialSpawnTime;
		respawnTime = initialRespawnTime;
		respawnCount = initialRespawnCount;
		hasSpawned = false;
		complete = false;
	}
}

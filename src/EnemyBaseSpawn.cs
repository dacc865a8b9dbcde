using UnityEngine;

// An enemy spawn point: spawns an enemy through EnemyManager when its spawn time runs out (and respawns while it has
// respawns left), drawing the enemy card from its deck, and completes its action element when its last enemy is gone.
public class EnemyBaseSpawn : ArmedCharBaseSpawn
{
	public string aiActions = string.Empty;
	public string enemyDeck = string.Empty;
	public bool isPVP;
	public bool forceSpawn;
	public float spawnChance = 1.0f;
	public bool hasShadow = true;
	public bool sendCompletionForEachKill;
	public bool sendMessageOnCompleteHACK;

	public Transform enemy;
	public EnemyBaseController enemyController;
	public float fadeInTime;

	public virtual void Start()
	{
		CacheInitialState(false);
	}

	public virtual void Update()
	{
		if (fadeInTime > 0.0f)
		{
			fadeInTime = Mathf.Max(0.0f, fadeInTime - Time.deltaTime);
		}
		CheckSpawningNewEnemy();
	}

	protected virtual void CheckSpawningNewEnemy()
	{
		spawnTime -= Time.deltaTime;
		if (enemy == null && spawnTime < 0.0f && respawnCount > 0.0f)
		{
			if (Random.Range(0.0f, 1.0f) < spawnChance)
			{
				if (EnemyManager.SpawnEnemy(this))
				{
					spawnTime = respawnTime;
					respawnCount--;
					hasSpawned = true;
				}
			}
			else
			{
				respawnCount = 0.0f;
				if (!complete)
				{
					OnComplete();
				}
			}
		}
	}

	// Spawn even when EnemyManager's limit of active enemies is reached.
	public bool ForceSpawn()
	{
		return forceSpawn;
	}

	// Whether every kill of this point's enemies completes it (else the point completes when its last enemy is gone).
	public bool GetSendCompletionForEachKill()
	{
		return sendCompletionForEachKill;
	}

	public void OnSpawnedEnemyDestroyed()
	{
		enemy = null;
		enemyController = null;
		spawnTime = respawnTime;
		if (!complete && (sendMessageOnCompleteHACK || (respawnCount <= 0.0f && !sendCompletionForEachKill)))
		{
			OnComplete();
		}
	}

	public override void RestoreInitialState()
	{
		base.RestoreInitialState();
		enemy = null;
		enemyController = null;
	}
}

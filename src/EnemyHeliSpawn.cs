/*
 * Spawns one enemy through EnemyManager, moves it under the spawn point's parent, ties its death
 * to the nearest HelicopterBoss ancestor's IncrementStage, and removes root motion and its
 * Rigidbody.
 */
using UnityEngine;

public sealed class EnemyHeliSpawn : EnemyBaseSpawn
{
    public EnemyHeliSpawn()
    {

    }

	bool enemyCreated = false;

	public bool zoomCamera = true;

	protected override void CheckSpawningNewEnemy()
	{
		// enemyCreated is set only after a successful spawn, so a failed SpawnEnemy is retried on
		// later checks.
		if (!enemyCreated)
		{
			hasShadow = false;

			if (EnemyManager.SpawnEnemy(this))
			{
				this.enemy.transform.parent = this.transform.parent;
				enemyCreated = true;

				Transform parentCheck = this.transform.parent;
				HelicopterBoss heliBoss = null;
				// Climbs from the spawn's parent until a HelicopterBoss is found or the root is
				// passed.
				while (heliBoss == null && parentCheck != null)
				{
					heliBoss = parentCheck.GetComponent<HelicopterBoss>();
					parentCheck = parentCheck.parent;
				}

				if (heliBoss)
				{
					Health health = enemy.GetComponent<Health>();
					health.onDeathEvent += heliBoss.IncrementStage;
				}

				enemy.GetComponent<Animator>().applyRootMotion = false;

				Rigidbody rigidBody = this.enemy.gameObject.GetComponent<Rigidbody>();
				if (rigidBody)
				{
					Destroy(rigidBody);
				}

				if (zoomCamera)
				{
					CameraManager.ZoomTrackEnemy(enemy.GetComponent<CharController>(), 0.5f, 1.0f, 1.7f);
				}
			}
		}
	}
}

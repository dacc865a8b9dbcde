/*
 * Adds editor annotation state to an enemy spawn point and replaces its spawning rule with a
 * timed, chance-based check. Each frame the respawn timer counts down. Once no enemy is present
 * and the timer has expired, a random roll decides whether to ask EnemyManager for a spawn or to
 * stop respawning.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
public class EnemyBrainSpawn : EnemyBaseSpawn
{
    /// <summary>
    /// Editor-only state, excluded from serialization and cleared before the scene is saved.
    /// </summary>
    [NonSerialized]
    public bool editorInSelection;
    [NonSerialized]
    public bool annotateTriggerName;
    [NonSerialized]
    public bool annotatePosition;
    [NonSerialized]
    public List<GameObject> editorPathVisualisation = new List<GameObject>();
    [NonSerialized]
    public bool annotatePath;
    public string annotation = string.Empty;
    [NonSerialized]
    public bool annotationShow = true;
    public GameObject interactObject;

    public override void Start()
    {
        base.Start();
    }

    public override void Update()
    {
        base.Update();
    }

    /// <summary>
    /// Spawns only when no enemy is present and the timer has run out.
    /// </summary>
    protected override void CheckSpawningNewEnemy()
    {
        spawnTime -= Time.deltaTime;
        if (enemy == null && spawnTime < 0)
        {
            if (UnityEngine.Random.Range(0f, 1f) < spawnChance)
            {
                // A successful spawn restarts the timer. A positive respawn count is used up by
                // one and marks the node as having spawned. A refused spawn leaves the timer
                // expired, so the roll is tried again next frame.
                if (EnemyManager.SpawnEnemy(this))
                {
                    spawnTime = respawnTime;
                    if (respawnCount > 0)
                    {
                        respawnCount--;
                        hasSpawned = true;
                    }
                }
            }
            else
            {
                // A failed chance roll ends respawning by setting the count to zero.
                respawnCount = 0;
            }
        }
    }
	
    /// <summary>
    /// Drops the path visualisation list and the selection flag so they are not saved with the
    /// scene.
    /// </summary>
    public void OnWillSaveScene()
    {
        editorPathVisualisation.Clear();
        editorInSelection = false;
    }
}

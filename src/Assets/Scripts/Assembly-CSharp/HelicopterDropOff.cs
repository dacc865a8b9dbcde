/*
 * Runs a drop-off helicopter whose animator drives a LogicController through descend, spawn idle
 * and exit modes. Each HelicopterDropOffEnemy ties a spawn node to a slot, and the slot's enum
 * value indexes spawnToTransforms. Update maps the animator's next state hash to a mode and
 * switches mode when a transition into a mapped state starts. Entering spawn idle drops the spawn
 * nodes to ground height under their slots and primes their spawners. The idle update decides when
 * to trigger the exit animation, and leaving idle stops further respawns.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[System.Serializable]
public class HelicopterDropOffEnemy
{
    public GameObject spawnNode;

    public enum SpawnLocation { LeftBack, RightBack, LeftForward, RightForward, LeftForward2, RightForward2 };

    public SpawnLocation spawnLocation;

    public Vector3 vOffset = Vector3.zero;

    HelicopterDropOffEnemy()
    {
        spawnNode = null;
        spawnLocation = SpawnLocation.LeftBack;
    }

    public static Vector3[] dropOffsets = 
    {
        new Vector3(2.13f, -4.7f, 1.85f),
        new Vector3(-2.13f, -4.7f, 0.5f),
        new Vector3(2.13f, -4.7f, 2.65f),
        new Vector3(-2.13f, -4.7f, 1.3f),
    };
}

public sealed class HelicopterDropOff : LogicController
{
    private enum heliModes
    {
        Unknown,
        Descend,
        SpawnIdle,
        Exit,
    };

    public enum exitDirections
    {
        forward = 0,
        left = 1,
        right = 2,
    };

    static private int exitID = Animator.StringToHash("Exit");
    static private int exitDirID = Animator.StringToHash("ExitDir");
    static private int descendState = Animator.StringToHash("Base Layer.Descend");
	static private int spawnIdleState = Animator.StringToHash("Base Layer.SpawnIdle");
    static private int exitState = Animator.StringToHash("Base Layer.Exit");

    public float lifetime = 5.0f;
    public float forceDropOffIdleTime = 0.0f;
    private Animator animator;
    private GameObject helicopter;
    public HelicopterDropOffEnemy[] spawnEnemies;
    public List<Transform> spawnToTransforms = new List<Transform>();
    public exitDirections exitDirection = exitDirections.forward;
    private Hashtable stateHash;
    private AnimatorStateInfo nextBaseState;
    public ActionSceneCounter actionScene;

    protected override void Start()
    {
        base.Start();
        this.animator = GetComponentInChildren<Animator>();
        this.helicopter = Helper.FindInChildren(this.gameObject, "VEH_PoliceHeli");

        this.stateHash = new Hashtable();
        // Hash 0 maps to Unknown, so a zero next-state hash leaves the mode unchanged.
        this.stateHash[0] = (int)heliModes.Unknown;
        this.stateHash[descendState] = (int)heliModes.Descend;
        this.stateHash[spawnIdleState] = (int)heliModes.SpawnIdle;
        this.stateHash[exitState] = (int)heliModes.Exit;

        RegisterLogicMode((int)heliModes.Descend, BeginDescend, delegate() {}, delegate(int x) {}, delegate(int x) { return true; });
        RegisterLogicMode((int)heliModes.SpawnIdle, BeginSpawnIdle, UpdateSpawnIdle, EndSpawnIdle, delegate(int x) { return true; });
        RegisterLogicMode((int)heliModes.Exit, BeginExit,delegate() {}, delegate(int x) {}, delegate(int x) { return true;});

        HitInfoRedirector[] redirectors = this.GetComponentsInChildren<HitInfoRedirector>();
        foreach (HitInfoRedirector redirector in redirectors)
        {
            redirector.enabled = false;
        }

        SetLogicMode((int)heliModes.Descend);

        Fabric.EventManager.Instance.PostEvent("Vehicles/Helicopter_Arrive", this.helicopter);

        for (int i = 0; i < this.spawnEnemies.Length; ++i)
        {
            // The enum value is the list index, so the slot order in spawnToTransforms must follow
            // SpawnLocation; e.g. RightForward (3) uses the fourth transform.
            Vector3 spawnPointOffset = this.spawnToTransforms[(int)this.spawnEnemies[i].spawnLocation].localPosition;
            this.spawnEnemies[i].spawnNode.transform.position = this.transform.TransformPoint(spawnPointOffset);
            this.spawnEnemies[i].spawnNode.transform.rotation = this.transform.rotation;
        }

        // Overwrites any inspector value with the active cover point's counter.
        this.actionScene = MissionManager.ActiveCoverPoint.actionScene.GetComponent<ActionSceneCounter>();  
    }

    protected override void Update()
    {
        if (this.animator)
        {
            this.nextBaseState = this.animator.GetNextAnimatorStateInfo(0);
        }

        int LogicMode = (int)this.stateHash[this.nextBaseState.nameHash];
        // The mode changes only while the animator is heading into a mapped state other than the
        // current mode.
        if (LogicMode != (int)heliModes.Unknown && LogicMode != GetLogicMode())
        {
            SetLogicMode(LogicMode);
        }
        base.Update();
    }

    private void BeginDescend(int prevMode) { }

    private void BeginSpawnIdle(int prevMode)
    {
		for (int i = 0; i < this.spawnEnemies.Length; ++i)
        {
            Vector3 spawnPointOffset = this.spawnToTransforms[(int)this.spawnEnemies[i].spawnLocation].position;
            // Zeroing y places each node on the ground plane beneath its slot instead of at the
            // hovering helicopter's height.
            spawnPointOffset.y = 0.0f;
			this.spawnEnemies[i].spawnNode.transform.position = spawnPointOffset;
            this.spawnEnemies[i].spawnNode.transform.rotation = this.transform.rotation;
        }

        foreach (HelicopterDropOffEnemy enemy in this.spawnEnemies)
        {
            GameObject spawnObject = enemy.spawnNode;
			spawnObject.gameObject.SetActive(true);
            CharBaseSpawn spawn = spawnObject.gameObject.GetComponent<CharBaseSpawn>();

            if (spawn)
            {
                spawn.hasSpawned = false;
                // Respawns are capped at one and the spawn delay at a random 0 to 0.25 s, so the
                // troops appear almost together with a small stagger.
                spawn.respawnCount = Mathf.Min(spawn.respawnCount, 1.0f);
                spawn.respawnTime = 0.0f;
                spawn.spawnTime = Mathf.Min(spawn.spawnTime, Random.Range(0.0f, 0.25f)); 
            }
        }
    }

    private void UpdateSpawnIdle()
    {
        bool shouldExit = true;
        this.lifetime -= Time.deltaTime;
        int numDead = 0;
        // Counts the nodes whose spawner has already spawned.
        foreach (HelicopterDropOffEnemy enemy in this.spawnEnemies)
        {
            GameObject obj = enemy.spawnNode;
            CharBaseSpawn spawn = obj.GetComponent<CharBaseSpawn>();
            
            if(spawn && spawn.hasSpawned)
                numDead++;
        }

        if (actionScene != null)
        {
            // Exit is allowed once that count reaches the action scene's required completions;
            // with no action scene it is always allowed.
            if (numDead < actionScene.numCompletionsRequired)
            {
                shouldExit = false;
            }
            else
            {
                shouldExit = true;
            }
        }

        // Example: with lifetime 5 and enough spawned at 1 s, lifetime is 4 and is capped to 2, so
        // with forceDropOffIdleTime 0 the exit starts about 2 s later. If not enough spawn,
        // lifetime still runs out, but forceDropOffIdleTime does not count down.
        if (shouldExit && this.lifetime > 2.0f)
            this.lifetime = 2.0f;

        if(shouldExit)
            forceDropOffIdleTime -= Time.deltaTime;

        if (this.lifetime < 0 && forceDropOffIdleTime <= 0.0f)
        {
            this.animator.SetBool(exitID, true);
            // The exit direction goes to the animator as its enum number: forward 0, left 1, right
            // 2.
            this.animator.SetFloat(exitDirID, (float)this.exitDirection);
        }
    }

    private void EndSpawnIdle(int nextMode)
    {
        foreach (HelicopterDropOffEnemy enemy in this.spawnEnemies)
        {
            GameObject obj = enemy.spawnNode;
            CharBaseSpawn spawn = obj.GetComponent<CharBaseSpawn>();

            if (spawn)
            {
                // Zero respawns means spawners already placed bring in no more enemies once the
                // helicopter leaves idle.
                spawn.respawnCount = 0.0f;
            }
        }
    }

    private void BeginExit(int prevMode)
    {
        // The arrival sound is stopped before the departure sound is posted, so the two don't
        // overlap.
        Fabric.EventManager.Instance.PostEvent("Vehicles/Helicopter_Arrive", Fabric.EventAction.StopSound, this.helicopter);
        Fabric.EventManager.Instance.PostEvent("Vehicles/Helicopter_Depart", this.helicopter);
    }
}

/*
 * Runs a helicopter miniboss whose fight advances through stages held in the animator's Stage
 * integer. Start reads the miniboss enemy card and gives the VEH_PoliceHeli Health the card's HP.
 * It also subscribes IncrementStage to the death event of every child Health and builds up to two
 * hidden weapons under weaponPositions. Each frame Update either plays the escape once the boss
 * time limit is up or calls UpdateStage. In stage 2 the helicopter turns toward a jittered aim
 * point, fires bursts, strafes on a random timer and spawns damage effects; in stage 3 it stops
 * its weapons and finishes on the outro. Bursts are counted volleys: StartFireDeterminisitic loads
 * a shot count, UpdateFireDeterminisitic spends it one paced volley at a time, and DoBurstFire
 * waits a random pause between bursts.
 */
using UnityEngine;
using System.Collections.Generic;

public sealed class HelicopterBoss : MonoBehaviour
{
    public int weaponID = 0;
    /// <summary>
    /// Index 0 holds the primary weapon and index 1 the secondary; the weapon setup and the rating
    /// origin both read two mount points.
    /// </summary>
    public Transform[] weaponPositions = new Transform[2];
    private WeaponProjectile[] weapons = new WeaponProjectile[2];
    private float currentFireDelay = 0.0f;
    /// <summary>
    /// Seconds between the time limit running out and OnElementComplete; it only counts down while
    /// above zero, so completion is posted once.
    /// </summary>
    private float escapeTime = 5.0f;
    public float minFireDelay = 1.0f;
    public float maxFireDelay = 3.0f;
    public float minStrafeDelay = 5.0f;
    public float maxStrafeDelay = 10.0f;

    private Vector3 vStartPosition = Vector3.zero;

    public GameObject smokeFX;
    public GameObject sparkFX;
    public GameObject explodeFX;
    /// <summary>
    /// Normalised helicopter health from the previous frame, written by Update after UpdateStage,
    /// so the damage-effect checks see each threshold crossing once.
    /// </summary>
    private float previousHealth = 1.0f;
    private int stage = 0;

    /// <summary>
    /// Animator parameter and state hashes are computed once; the state hashes use the full Base
    /// Layer path because they are compared with nameHash.
    /// </summary>
    static private int stageID = Animator.StringToHash("Stage");
    static private int strafeLeftID = Animator.StringToHash("StrafeLeft");
    static private int strafeRightID = Animator.StringToHash("StrafeRight");
    static private int escapeID = Animator.StringToHash("Escape");

    static private int hoverFaceState = Animator.StringToHash("Base Layer.Hover Face");
    static private int hoverStrafeToRightState = Animator.StringToHash("Base Layer.Strafe To Right");
    static private int hoverStrafeToLeftState = Animator.StringToHash("Base Layer.Strafe To Left");
    static private int hoverStrafeBackRightState = Animator.StringToHash("Base Layer.Strafe Back Right");
    static private int hoverStrafeBackLeftState = Animator.StringToHash("Base Layer.Strafe Back Left");
    static private int outroState = Animator.StringToHash("Base Layer.Outro");

    private Animator animator;
    private GameObject helicopter;
    private GameObject helicopterParent;
    private Health helicopterHealth;

    private float strafeDelay = 0.0f;

    private GameObject target;

    private bool doneStrafe = false;
    private bool doneStrafeBack = false;

    private float lifetime = 0.0f;
    private bool doneRating = false;
    private bool doneExitSound = false;

    private EnemyCard enemyCard;


    private Vector3 targetPosition = Vector3.zero;
    public float facingSlerpSpeed = 2.0f;
    public float weaponFacingSlerpSpeed = 0.5f;
    /// <summary>
    /// When this drops below zero a new aim point is picked and the counter is reset to 2 s, so the
    /// aim changes roughly every two seconds.
    /// </summary>
    private float changeTargetCounter = 0.0f;

    private float fireDelay = 0.0f;
    /// <summary>
    /// Volleys left in the current burst; zero means the burst is finished and DoBurstFire is in
    /// its pause.
    /// </summary>
    private int shotsToFire = 0;

    /// <summary>
    /// Filled from the mission in Start and indexed by HeliBossBehaviour, so the enum order must
    /// match the list order.
    /// </summary>
    List<float> bossBehaviourWeights = new List<float>();

    enum HeliBossBehaviour
    {
        PrimaryAmmoBurstMinPcnt,
        SecondaryAmmoBurstMinPcnt,
        StrafeDelayMinimum,
        StrafeDelayMaximum,
        FireDelayMinimum,
        FireDelayMaximum,
    }

    float GetBossBehaviour(HeliBossBehaviour bossBehaviour)
    {
        // Missing entries return -1, which callers treat as unset and replace with the inspector
        // min and max; e.g. a four-entry list yields -1 for FireDelayMinimum.
        if (bossBehaviourWeights.Count > (int) bossBehaviour)
        {
            return bossBehaviourWeights[(int)bossBehaviour];
        }
        return -1.0f;
    }

    void Start()
    {
        this.animator = GetComponentInChildren<Animator>();
        this.helicopter = Helper.FindInChildren(this.gameObject, "VEH_PoliceHeli");
        this.helicopterParent = Helper.FindInChildren(this.gameObject, "PF_VEH_PoliceHeli");

        bossBehaviourWeights = MissionManager.GetMiniBossBehaviour();

        // The marker goes on the helicopter mesh object and is aimed 1.5 units below its pivot.
        TargetMarker targetMarker = helicopter.AddComponent<TargetMarker>();

        if (targetMarker)
        {
            targetMarker.targetName = "Owner HelicopterBoss " + this.name;
            targetMarker.targetType = TargetMarker.TargetType.Enemy;
            targetMarker.vOffset = Vector3.up * -1.5f;
        }

        this.enemyCard = MissionManager.ActiveMissionInstance.PullEnemyCard("miniboss");

        Health[] healths = this.GetComponentsInChildren<Health>();
        foreach (Health health in healths)
        {
            // Only the helicopter's own Health gets the card's HP and the larger bar scale; other
            // child Health components keep their values.
            if (health.gameObject == helicopter)
            {
                this.helicopterHealth = health;
                this.helicopterHealth.healthBarScale = 3.0f;
                health.SetFullHealth(this.enemyCard.HPMax, this.enemyCard.HPMax);
            }

            // Each child Health advances the stage when it dies, so every such death raises Stage
            // by one.
            health.onDeathEvent += IncrementStage;
        }

        HitInfoRedirector[] redirectors = this.GetComponentsInChildren<HitInfoRedirector>();
        foreach (HitInfoRedirector redirector in redirectors)
        {
            // Hit redirection stays off until IncrementStage reaches stage 2.
            redirector.enabled = false;
        }

        Fabric.EventManager.Instance.PostEvent("Vehicles/Helicopter_Arrive", this.helicopter);

        for (int i = 0; i < weapons.Length; ++i)
        {
            float dps = enemyCard.DPSMin;
            float dps2 = enemyCard.DPSMax;
            int usingWeaponID = enemyCard.weaponID;
            // The secondary slot is filled only when the card names a secondary weapon, and it
            // uses DPSMax while the primary uses DPSMin.
            if (i == 1)
            {
                if (enemyCard.secondaryWeaponID != 0)
                {
                    usingWeaponID = enemyCard.secondaryWeaponID;
                    dps = dps2;
                }
                else
                    continue;
            }

            if (usingWeaponID == 0)
                continue;

            WeaponDatabase.WeaponDBItem weaponDBItem = new WeaponDatabase.WeaponDBItem();
            MonoSingletonAuto<WeaponDatabase>.Instance.GetWeaponByID(usingWeaponID, ref weaponDBItem);

            WeaponDatabase.WeaponInstance weaponInstance = new WeaponDatabase.WeaponInstance(weaponDBItem);

            GameObject weaponObj = MonoSingletonAuto<WeaponManager>.Instance.CreateWeapon(weaponInstance, Weapon.OwnerType.Enemy, 0);
            if (weaponObj == null)
            {
                // Fallback used when a weapon can't be created from the database entry.
                weaponObj = EnemyManager.SpawnEnemyWeapon(enemyCard).gameObject;
            }

            EnemyManager.SetWeaponDPS(weaponObj, dps, enemyCard.damageWeaponString);

            weapons[i] = weaponObj.GetComponent<WeaponProjectile>();
            // Weapons are parented at their mount with zero local offset and rotation so they fire
            // from the mount points.
            weapons[i].transform.parent = weaponPositions[i].transform;
            weapons[i].transform.localPosition = Vector3.zero;
            weapons[i].transform.localRotation = Quaternion.identity;

            MeshRenderer[] meshes = weapons[i].GetComponentsInChildren<MeshRenderer>();
            foreach (MeshRenderer mesh in meshes)
            {
                // Hiding the meshes leaves the weapons acting only as fire origins on the
                // helicopter model.
                mesh.enabled = false;
            }
        }

        // Reference height for the stage 2 position lock; it is refreshed when stage 2 begins.
        vStartPosition = helicopterParent.transform.position;
    }

    void Update()
    {
        if (MissionManager.IsBossTimeLimitUp())
        {
            this.animator.SetBool(escapeID, true);
            if (!doneExitSound)
            {
                Fabric.EventManager.Instance.PostEvent("Vehicles/Helicopter_Depart", this.helicopter);
                doneExitSound = true;
            }
            // Forcing lifetime to 30 makes the rating check below complete on this frame.
            lifetime = 30.0f;
            if (escapeTime > 0.0f)
            {
                escapeTime -= Time.deltaTime;
                if (escapeTime <= 0.0f)
                {
                    ActionElement.OnElementComplete(this.gameObject);
                }
            }
        }
        else
            UpdateStage();

        // Recorded after UpdateStage so that next frame's threshold checks compare against this
        // frame's value.
        if (this.helicopterHealth)
            previousHealth = this.helicopterHealth.NormalisedHealth();

        if (!doneRating)
        {
            lifetime += Time.deltaTime;
            // After 30 s alive, or once the escape begins, doneRating is set; IncrementStage only
            // marks the cover point as ending while it is still false.
            if (lifetime > 30.0f)
            {
                Vector3 vRatingOrigin = (this.weaponPositions[0].transform.position + this.weaponPositions[1].transform.position) / 2;
                vRatingOrigin.y ++;
                doneRating = true;
            }
        }
    }

    public void IncrementStage(GameObject go)
    {
        // Pre-increment: the first death moves Stage from 0 to 1, and the animator sees the new
        // value at once.
        this.animator.SetInteger(stageID, ++stage);
        MonoSingletonAuto<EnemyManager>.Instance.UpdateTarget(ref target);

        if (stage == 3)
        {
            if (!doneExitSound)
            {
                Fabric.EventManager.Instance.PostEvent("Vehicles/Helicopter_Depart", this.helicopter);
                doneExitSound = true;
            }

            // Stage 3 is the final defeat: the departure sound plays once and the active cover
            // point is flagged as ending unless the rating window has already passed.
            if (!doneRating && MissionManager.ActiveCoverPoint)
                MissionManager.ActiveCoverPoint.isEnding = true;
        }
        else
        {
            Fabric.EventManager.Instance.PostEvent("Vehicles/Helicopter_Turn", this.helicopter);

            if (stage == 2)
            {
                // Entering stage 2 turns hit redirection on, records the current height for the
                // position lock and zeroes changeTargetCounter, so a new aim point is chosen one
                // frame later.
                HitInfoRedirector[] redirectors = this.GetComponentsInChildren<HitInfoRedirector>();
                foreach (HitInfoRedirector redirector in redirectors)
                {
                    redirector.enabled = true;
                }
                vStartPosition = helicopterParent.transform.position;

                changeTargetCounter = 0.0f;
            }
        }
    }

    private void UpdateStage()
    {
        if (stage == 2)
        {
            // lock our position to keep bounds
            vStartPosition.x = helicopterParent.transform.position.x;
            vStartPosition.z = helicopterParent.transform.position.z;
            // Because x and z were just copied, snapping back only restores the height, which
            // keeps the helicopter from sinking below where stage 2 began.
            if (helicopterParent.transform.position.y < vStartPosition.y)
                helicopterParent.transform.position = vStartPosition;

            int currentState = this.animator.GetCurrentAnimatorStateInfo(0).nameHash;
            bool isBursting = false;

            // Firing happens in the hover and strafe states; in hover the strafe flags are
            // cleared, so no new strafe starts until the timer picks one.
            if (currentState == hoverFaceState)
            {
                isBursting = true;
                animator.SetBool(strafeLeftID, false);
                animator.SetBool(strafeRightID, false);
            }
            else if (currentState == hoverStrafeBackLeftState || currentState == hoverStrafeBackRightState ||
                     currentState == hoverStrafeToLeftState || currentState == hoverStrafeToRightState)
            {
                isBursting = true;
            }

            if (target)
            {
                Vector3 moveTargetPosition = helicopterParent.transform.position;

                if (changeTargetCounter < 0.0f)
                {
                    targetPosition = target.transform.position + new Vector3(Random.Range(-0.5f, 0.5f), Random.Range(-0.5f, 1.0f), Random.Range(-0.5f, 0.5f));
                    Player player = target.GetComponent<Player>();

                    if (player)
                    {
                        targetPosition = player.GetHeadPos() + Random.insideUnitSphere * 0.25f;
                    }

                    changeTargetCounter = 2.0f;
                }
                else
                    changeTargetCounter -= Time.deltaTime;

                // Rotation eases toward the aim point at facingSlerpSpeed scaled by deltaTime;
                // each weapon turns on its own at weaponFacingSlerpSpeed toward the same point.
                Quaternion targetRotation = Quaternion.LookRotation(this.targetPosition - moveTargetPosition);
                helicopterParent.transform.rotation = Quaternion.Slerp(helicopterParent.transform.rotation, targetRotation, facingSlerpSpeed * Time.deltaTime);

                foreach (WeaponProjectile weapon in weapons)
                {
                    if (weapon != null)
                    {
                        Quaternion weaponTargetRotation = Quaternion.LookRotation(this.targetPosition - weapon.transform.position);
                        weapon.transform.rotation = Quaternion.Slerp(weapon.transform.rotation, weaponTargetRotation, weaponFacingSlerpSpeed * Time.deltaTime);
                    }
                }
            }

            if (isBursting)
            {
                DoBurstFire();

                // The strafe timer runs only while no strafe is requested, and the doneStrafe pair
                // acts as a toggle so the turn sound plays once per strafe out and once per strafe
                // back.
                if (animator.GetBool(strafeLeftID) == false && animator.GetBool(strafeRightID) == false)
                {
                    // Clamped at zero so that the exact comparison below can succeed.
                    strafeDelay = Mathf.Max(0.0f, strafeDelay - Time.deltaTime);

                    if (currentState == hoverStrafeBackRightState || currentState == hoverStrafeBackLeftState)
                    {
                        if (doneStrafeBack == false)
                        {
                            Fabric.EventManager.Instance.PostEvent("Vehicles/Helicopter_Turn", this.helicopter);
                            doneStrafeBack = true;
                            doneStrafe = false;
                        }
                    }
                    else if (currentState == hoverStrafeToRightState || currentState == hoverStrafeToLeftState)
                    {
                        if (doneStrafe == false)
                        {
                            Fabric.EventManager.Instance.PostEvent("Vehicles/Helicopter_Turn", this.helicopter);
                            doneStrafeBack = false;
                            doneStrafe = true;
                        }
                    }

                    if (strafeDelay == 0.0f)
                    {
                        // A roll above 0.5 strafes left and anything else strafes right, giving
                        // even odds.
                        if (Random.Range(0.0f, 1.0f) > 0.5f)
                        {
                            animator.SetBool(strafeLeftID, true);
                        }
                        else
                        {
                            animator.SetBool(strafeRightID, true);
                        }

                        float minDelay = GetBossBehaviour(HeliBossBehaviour.StrafeDelayMinimum);
                        float maxDelay = GetBossBehaviour(HeliBossBehaviour.StrafeDelayMaximum);
                        // Falls back to the inspector range, 5 to 10 s by default, when either
                        // behaviour value is missing.
                        if (minDelay >= 0.0f && maxDelay >= 0.0f)
                        {
                            strafeDelay = Random.Range(minDelay, maxDelay);
                        }
                        else
                        {
                            strafeDelay = Random.Range(minStrafeDelay, maxStrafeDelay);
                        }
                    }
                }

                if (this.helicopterHealth)
                {
                    float normalisedHealth = this.helicopterHealth.NormalisedHealth();
                    GameObject smoke = null;
                    // Each effect spawns on the frame health first falls below 50% or 25% relative
                    // to the previous frame; e.g. 0.52 then 0.48 spawns smoke.
                    if (normalisedHealth < 0.5f && previousHealth >= 0.5f)
                    {
                        smoke = Instantiate(this.smokeFX) as GameObject;
                    }
                    if (normalisedHealth < 0.25f && previousHealth >= 0.25f)
                    {
                        smoke = Instantiate(this.sparkFX) as GameObject;
                    }
                    if (smoke)
                    {
                        smoke.transform.parent = this.helicopter.transform;
                        smoke.transform.localPosition = Vector3.zero;
                        smoke.transform.localRotation = Quaternion.identity;
                    }
                }
            }
        }
        else if (stage == 3)
        {
            foreach (WeaponProjectile weapon in weapons)
            {
                if (weapon != null)
                {
                    // Weapons are stopped on every frame of stage 3 so that no burst carries into
                    // the outro.
                    if (weapon.CanFire())
                    {
                        weapon.EnemyFireReallyEnd();
                    }
                    weapon.StopFire(true);
                }
            }

            AnimatorStateInfo animatorInfo = this.animator.GetCurrentAnimatorStateInfo(0);
            // Completion waits until the outro is 95% played; raising the stage to 4 afterward
            // stops this branch from running again.
            if (animatorInfo.nameHash == outroState && animatorInfo.normalizedTime > 0.95f)
            {
                ActionElement.OnElementComplete(this.gameObject);
                CameraManager.TakeExplosion(3.0f, 2.0f);
                Fabric.EventManager.Instance.PostEvent("Explosions/Helicopter", this.gameObject);
                if (this.explodeFX)
                {
                    this.explodeFX.gameObject.SetActive(true);
                }
                ++stage;
            }
        }
    }

    private void DoBurstFire()
    {
        // A burst in progress is advanced. Once it is finished, weapons are stopped each frame
        // while the pause counts down, then they reload, the target is refreshed and a new burst
        // starts with a fresh pause. With both counters at zero, the first call starts a burst at
        // once.
        if (!FinishedFireDeterministic())
        {
            UpdateFireDeterminisitic();
        }
        else
        {
            StopFireDeterminisitic();
            currentFireDelay -= Time.deltaTime;
            if (currentFireDelay > 0.0f)
                return;

            foreach (WeaponProjectile weapon in weapons)
            {
                if (weapon)
                {
                    weapon.Reload(0.0f);
                }
            }

            MonoSingletonAuto<EnemyManager>.Instance.UpdateTarget(ref target);

            StartFireDeterminisitic();

            float minDelay = GetBossBehaviour(HeliBossBehaviour.FireDelayMinimum);
            float maxDelay = GetBossBehaviour(HeliBossBehaviour.FireDelayMaximum);
            if (minDelay >= 0.0f && maxDelay >= 0.0f)
            {
                currentFireDelay = Random.Range(minDelay, maxDelay);
            }
            else
            {
                currentFireDelay = Random.Range(minFireDelay, maxFireDelay);
            }
        }
    }

    private void OnDestroy()
    {
        if (this.helicopterParent)
        {
            TargetMarker targetMarker = this.helicopterParent.GetComponent<TargetMarker>();
            if (targetMarker)
            {
                GameObject.Destroy(targetMarker);
            }
        }
    }

    private void StartFireDeterminisitic()
    {
        // The shot count comes from one weapon's clip, primary first; with neither weapon present
        // no shots are queued and the next call starts another pause.
        WeaponProjectile clipWeapon = weapons[0] ? weapons[0] : weapons[1];
        if (clipWeapon)
            shotsToFire += clipWeapon.GetClipCapacity(); // Both weapons have to fire off all shots
        SetFireDelay();
    }

    private void StopFireDeterminisitic()
    {
        if (weapons != null)
        {
            for (int i = 0; i < weapons.Length; ++i)
            {
                if (weapons[i])
                {
                    weapons[i].StopFire(true);
                    weapons[i].EnemyFireReallyEnd();
                }
            }
        }
        // Resetting the count marks the burst as finished for FinishedFireDeterministic.
        shotsToFire = 0;
    }

    private bool FinishedFireDeterministic()
    {
        return shotsToFire == 0;
    }

    private void UpdateFireDeterminisitic()
    {
        if (shotsToFire > 0)
        {
            fireDelay -= Time.deltaTime;
            // A volley fires once the remaining delay is within 0.001 of zero.
            if (fireDelay > 0.001f)
                return;

            Vector3 posOffset = Vector3.zero;
            bool isShotMiss = false;
            // Calculate whether this shot will hit or miss
            if (MonoSingletonAuto<EnemyManager>.Instance.TimeToHitPlayer(MissionManager.ActiveMissionInstance.enemyAccuracy))
            {
                // Offset spread per axis: accuracy 50 gives (100/50 - 1) * 0.25 = 0.25, accuracy
                // 100 gives 0, and accuracy below 1 uses 25; the vertical offset is always at
                // least 0.1 upward.
                float bothPlanes = MissionManager.ActiveMissionInstance.enemyAccuracy >= 1.0f ? (100.0f / MissionManager.ActiveMissionInstance.enemyAccuracy - 1.0f) * 0.25f : 25.0f;
                posOffset = new Vector3(Random.Range(-bothPlanes, bothPlanes), Random.Range(0.1f, bothPlanes + 0.1f), Random.Range(-bothPlanes, bothPlanes));
                isShotMiss = true;
            }

            bool fireSequenceStarted = false;
            for (int i = 0; i < weapons.Length; ++i)
            {
                if (weapons[i] && weapons[i].CanFire())
                {
                    if (target != null)
                    {
                        CharController charController = target.gameObject.GetComponent<CharController>();
                        if (charController)
                        {
                            // A volley counts only when at least one weapon fired at a target with
                            // a CharController; otherwise the count is kept and the volley is
                            // tried again after the delay.
                            fireSequenceStarted = true;
                            Vector3 vHeadPos = charController.GetHeadPos() + posOffset;
                            weapons[i].FireSingleForceMiss(vHeadPos, isShotMiss);
                        }
                    }

                    SetFireDelay(i);
                }
            }

            if (fireSequenceStarted)
            {
                // One count covers the whole volley from both weapons, so a 30-round clip gives 30
                // volleys.
                shotsToFire--;
                if (shotsToFire <= 0)
                {
                    for (int i = 0; i < weapons.Length; ++i)
                    {
                        if (weapons[i])
                        {
                            weapons[i].EnemyFireReallyEnd();
                        }
                    }
                }
            }
        }
    }
    
    private void SetFireDelay (int weaponIndex = 0)
    {
        if (weapons[0]) // Just use first weapon
        {
            // The delay is 1 to 1.25 shot intervals of the primary weapon; e.g. 10 bullets per
            // second gives 0.1 to 0.125 s.
            fireDelay = Random.Range(1.0f, 1.25f) / weapons[0].WeaponDBInstance.bulletsPerSecond;
        }
        else
        {
            // Without a primary weapon there is no pause between volleys.
            fireDelay = 0.0f;
        }
    }
}

/*
 * Drives a pooled enemy character: its targeting, burst firing, death handling and teardown.
 * Update keeps a main-player target, kills the enemy once its spawn node is inactive, and handles
 * removal. UpdateAimFire alternates between an aim delay and a burst of shots. shotsToFire holds
 * the shots left in a burst; it is raised by StartFireDeterminisitic and lowered by
 * WeaponFiredCallback through the primary weapon's fire event. UpdateFireDeterminisitic paces the
 * shots with fireDelay and decides between hit and miss. DestroyEnemyAndWeapons tears down
 * weapons, props and brain, then returns the object to the pool or destroys it.
 */
using UnityEngine;
public class EnemyBaseController : CharController, IItem, IPoolRecycleable
{
    /// <summary>
    /// Animator parameter hashes, computed once and shared by every instance.
    /// </summary>
    protected static int deadID = Animator.StringToHash("Dead");
    protected static int deathID = Animator.StringToHash("Death");
    private static int aimPitchID = Animator.StringToHash("AimPitch");
    private static int aimLRID = Animator.StringToHash("AimLR");
    public bool canUseGrenades = false;
    protected GameObject target = null;
    protected Vector3 aimAtPosition;
    /// <summary>
    /// The sign of this value is the aim state: zero or more means counting down to the next burst,
    /// and below zero means a burst is running.
    /// </summary>
    protected float aimDelay = 0;
    protected float burstStartPitch = 0;
    protected float burstEndPitch = 0;
    protected float burstStartRot = 0;
    protected float burstEndRot = 0;
    protected float burstTotalTime = 0;
    protected float burstTime = 0;
    public int shotsToFire = 0; // this needs to be allowed to be modified from outside, see AnimationSceneEnemyShoot
    /// <summary>
    /// Any positive value fixes the burst size in GetNumBurstShots. Zero or less means a random
    /// size based on aggression.
    /// </summary>
    public int burstCountAI = -1;
    protected bool isFemale = false;
    protected float fadeOutTime = 0;
    protected float fireDelay = 0;
    protected EnemyBaseSpawn enemySpawnNode = null;
    public Transform grenadeWeapon = null;
    public bool grenadeWeaponIsThrown;
    public string damageReceiveString;
    public float age;
    /// <summary>
    /// Defaults that the burst-size, aim-delay and miss-spread formulas use until something
    /// overrides them.
    /// </summary>
    public EnemyBaseController()
    {
        accuracy = 50f;
        aggression = 0.5f;
    }
    void IPoolRecycleable.PoolObject_Warmup() { }
    public float aggression
    {
        get; set;
    }
    public float accuracy
    {
        get; set;
    }
    public void SetFemale()
    {
        isFemale = true;
    }
    public WeaponProjectile grenadeWeaponProjectile
    {
        get;
        set;
    }
    public void PoolObject_Start()
    {
        age = 0;
    }
    public virtual void PoolObject_OnDestroy()
    {

    }
    private void OnDestroy()
    {
        target = null;
        grenadeWeaponProjectile = null;
        grenadeWeapon = null;
    }
    public override bool IsDead()
    {
        if (healthComponent)
        {
            return healthComponent.IsDead();
        }
        return false;
    }
    /// <summary>
    /// Requires a health component that reports being recently alive while not yet dead. Without a
    /// health component the enemy can't be hit.
    /// </summary>
    public override bool CanBeHit(bool Explosion)
    {
        if (healthComponent && healthComponent.WasRecentlyAlive() && !IsDead())
        {
            return true;
        }
        return false;
    }
    public override bool IsFemale()
    {
        return isFemale;
    }
    public override void SetSpawnNode(CharBaseSpawn spawn)
    {
        enemySpawnNode = spawn as EnemyBaseSpawn;
        base.SetSpawnNode(spawn);
    }
    public bool CanUseGrenades()
    {
        return canUseGrenades;
    }
    public virtual void SetupSecondaryWeapon(EnemyCard enemyCard)
    {
    }
    /// <summary>
    /// Connects the primary weapon's fire event to WeaponFiredCallback. This is how shotsToFire
    /// counts down, so bursts only end by themselves after this has run.
    /// </summary>
    public virtual void PostWeaponSetup()
    {
        if (weaponProjectile != null && weaponProjectile[0] != null)
        {
            //set up the callback
            weaponProjectile[0].onFireEvent += WeaponFiredCallback;
        }
    }
    /// <summary>
    /// Swaps the animator controller only if one is already assigned. Only the two-handed melee
    /// override changes anything; any other value does nothing.
    /// </summary>
    public void SetAnimOverride(EnemyManager.AnimOverride animOverride)
    {
        Animator anim = gameObject.GetComponent<Animator>();
        if (anim != null && anim.runtimeAnimatorController != null)
        {
            switch (animOverride)
            {
                case EnemyManager.AnimOverride.MeleeTwoHanded:
                    //override the animator for this enemy
                    anim.runtimeAnimatorController = AIBrainManager.Instance.aiAnimControllers["ENEMY_MELEE_2HANDED"];
                    break;
            }
        }
    }
    /// <summary>
    /// Clears the reward and bonus first, so the only bonus an enemy ever reports is the Civilian
    /// flag, set for civilian brains.
    /// </summary>
    public override void GetScore(HitInfo hitInfo)
    {
        hitInfo.scoreReward = 0;
        hitInfo.hitBonus = 0;
        if (aiBrain != null && aiBrain.isCivilian())
        {
            hitInfo.hitBonus |= HitBonus.Civilian;
        }
    }
    protected override void Start()
    {
        base.Start();
        if (EnemyManager.GetMainPlayer())
        {
            target = EnemyManager.GetMainPlayer().gameObject;
        }
        // Objects with CIV in their name get no target marker and a green glow. All others are
        // marked as Enemy and glow red.
        if (!name.Contains("CIV"))
        {
            TargetMarker targetMarker = TargetMarker.AddTargetMarker(this);
            if (targetMarker)
            {
                targetMarker.targetName = "Owner EnemyBase " + name;
                targetMarker.targetType = TargetMarker.TargetType.Enemy;
            }
            SetGlowColour(Color.red);
        }
        else
        {
            SetGlowColour(new Color(0.3f, 0.6f, 0.3f, 1.0f));
        }
    }
    protected override void Update()
    {
        age += Time.deltaTime;
        // An enemy whose spawn node goes inactive is killed with explosion damage far above normal
        // health and no XP. The IsDead check stops this from repeating.
        if (spawnNode && !spawnNode.gameObject.activeInHierarchy && !IsDead())
        {
            HitInfo hitInfo = new HitInfo();
            hitInfo.SetDamage(99999);
            hitInfo.damageType = HitInfo.DamageType.Explosion;
            hitInfo.noXP = true;
            Hit(hitInfo);
        }
        if (target == null && EnemyManager.GetMainPlayer())
        {
            target = EnemyManager.GetMainPlayer().gameObject;
        }
        UpdateRemovalCheck();
        base.Update();
    }
    /// <summary>
    /// When the enemy is flagged, it first drops the score multiplier if it is a special target,
    /// then tells its spawn node, clears the flag and tears itself down.
    /// </summary>
    private void UpdateRemovalCheck()
    {
        if (IsFlaggedForRemoval())
        {
            if (specialTarget)
            {
                MissionManager.ClearScoreMultiplier();
                Fabric.EventManager.Instance.PostEvent("Hud/Kill_Multiplier_Lost", gameObject);
            }
            //tell the spawn node we've gone
            if (enemySpawnNode)
            {
                enemySpawnNode.OnSpawnedEnemyDestroyed();
            }
            //and delayed destroy
            ClearFlaggedForRemoval();
            DestroyEnemyAndWeapons();
        }
    }
    protected virtual void FixedUpdate()
    {
    }
    /// <summary>
    /// Called through the primary weapon's onFireEvent. It may push shotsToFire below zero, which
    /// FinishedFireDeterministic still counts as done.
    /// </summary>
    protected void WeaponFiredCallback(int numberShotsFired)
    {
        shotsToFire -= numberShotsFired;
    }

    // separated initial shot defining into separate funciton
    public virtual void UpdateAimFire(Vector3? vForceTargetPos)
    {
        UpdateFireDeterminisitic(vForceTargetPos);
        // we want an initial delay before starting shooting, so AI Aim while this delay counts down
        if (aimDelay >= 0.0f)
        {
            aimDelay -= Time.fixedDeltaTime;
            if (aimDelay < 0)
                StartFireDeterminisitic();
        }
        else
        {
            if (FinishedFireDeterministic())
            {
                //start the aim delay to the next shot
                aimDelay = Mathf.Lerp(0.1f, 0.3f, aggression);
            }
        }

        // Once the burst is used up, this stops all weapons and zeroes the count every time it is
        // reached, not only when a new delay is set.
        if (FinishedFireDeterministic())
        {
            StopFireDeterminisitic();
        }

    }

    public void ReloadWeaponsForcedInstant()
    {
        // reload weapon straight away
        for (int wpIndex = 0; wpIndex < weaponProjectile.Length; wpIndex++)
        {
            if (weaponProjectile[wpIndex] != null)
            {
                weaponProjectile[wpIndex].ForceFullReload();
            }
        }
    }

    /// <summary>
    /// Reloads with no reload time and sets the aim delay. Any value of zero or more puts
    /// UpdateAimFire back into countdown mode, so the default 0 starts a burst on the next call.
    /// </summary>
    public void ReloadWeapons(float initialAimDelay = 0)
    {
        for (int i = 0; i < weaponProjectile.Length; i++)
        {
            if (weaponProjectile[i] != null)
            {
                weaponProjectile[i].Reload(0f);
            }
        }
        this.aimDelay = initialAimDelay;
    }

    protected void DoUntargettedBurstFire(int shots)
    {
        DoFire(shots);
    }
    /// <summary>
    /// Only works with a target, a primary weapon and a positive burst length, which also keeps the
    /// division below from dividing by zero.
    /// </summary>
    protected void UpdateFireAimDirection(bool doAimLR)
    {
        if (target != null && weaponProjectile[0] != null && burstTotalTime > 0)
        {
            //do the fancy aiming at the player sine-wavy thing
            float time = burstTime;
            if (time <= 0)
            {
                time = 0;
            }
            else if (time > burstTotalTime)
            {
                time = burstTotalTime;
            }

            // Straight-line blend of start and end pitch by clamped burst time. With start 10, end
            // 20, total 2 and time 0.5 it gives (10 + 15) / 2 = 12.5. The left-right value is sent
            // negated.
            float currPitch = (burstEndPitch * time + burstStartPitch * (burstTotalTime - time)) / burstTotalTime;
            anim.SetFloat(aimPitchID, currPitch);
            if (doAimLR)
            {
                float currRot = (burstEndRot * time + burstStartRot * (burstTotalTime - time)) / burstTotalTime;
                anim.SetFloat(aimLRID, -currRot);
            }
        }
    }

    /// <summary>
    /// Random.Range on ints excludes its upper bound. With aggression 0.5 this is Range(2, 6) + 1,
    /// so 3 to 6 shots; with aggression 0 it is always 1.
    /// </summary>
    public virtual int GetNumBurstShots()
    {
        if (burstCountAI > 0)
            return burstCountAI;

        return Mathf.Max(Random.Range((int)(aggression * 5), (int)(aggression * 10) + 1) + 1, 1);
    }
    /// <summary>
    /// Adds to any shots still left instead of replacing them, then sets the first shot's delay
    /// from the weapon rate.
    /// </summary>
    public virtual void StartFireDeterminisitic()
    {
        this.shotsToFire += GetNumBurstShots();
        SetFireDelay(0); // setup initial fire delay
    }

    /// <summary>
    /// A positive burstCount replaces the remaining shots; otherwise a random burst is added. The
    /// start delay is applied only when a primary weapon exists.
    /// </summary>
    public void StartFireDeterminisitic( float startFireDelay, int burstCount = -1 )
    {
        if (weaponProjectile[0])
        {
            this.fireDelay = startFireDelay;
        }

        if (burstCount > 0)
        {
            shotsToFire = burstCount;
        }
        else
        {
            shotsToFire += GetNumBurstShots();
        }
    }

    /// <summary>
    /// Sets the delay directly, with no random factor, and only when a primary weapon exists.
    /// </summary>
    public void SetForcedFireDelay(int weaponIndex = 0, float delay = 0)
    {
        if (weaponProjectile[0])
        {
            this.fireDelay = delay;
        }
    }

    // set teh ini fire between bursts
    protected virtual void SetFireDelay(int weaponIndex = 0)
    {    
        // Scales one shot interval by a random factor. At 10 bullets per second the delay is 0.1
        // to 0.125 s. Without a primary weapon it is 0, so the next shot is not delayed.
        if ( weaponProjectile[0] )
        {
            // set up fire delay, BPS is now only the max BPS possible
            this.fireDelay = Random.Range( 1.0f, 1.25f ) / ( weaponProjectile[0].WeaponDBInstance.bulletsPerSecond );
        }
        else
        {
            this.fireDelay = 0;
        }
    }

    // Forces the end of fire but waits until the shot clip is empty and all shots have been fired
    public virtual void StopFireDeterminisitic()
    {
        if (!(weaponProjectile == null))
        {
            for (int i = 0; i < weaponProjectile.Length; i++)
            {
                if (weaponProjectile[i])
                {
                    weaponProjectile[i].StopFire(true);
                    weaponProjectile[i].EnemyFireReallyEnd();
                }
            }
        }
        // Zeroing the count makes FinishedFireDeterministic true right away, whatever the weapons
        // still report.
        shotsToFire = 0;
    }

    protected bool FinishedFireDeterministic()
    {
        return shotsToFire <= 0;
    }
    /// <summary>
    /// This does not lower shotsToFire itself. The count only falls through the fire event, so
    /// shots keep being attempted until that callback catches up.
    /// </summary>
    public virtual void UpdateFireDeterminisitic(Vector3? vForceTargetPos)
    {
        if (weaponProjectile == null)
        {
            return;
        }
        //firing at the target?
        if (shotsToFire > 0)
        {
            // The small tolerance lets a delay that has all but run out count as expired.
            fireDelay -= Time.deltaTime;
            if (fireDelay > 0.001)
            {
                return;
            }
            bool bFired = false;
            for (int i = 0; i < weaponProjectile.Length; i++)
            {
                if (weaponProjectile[i] && weaponProjectile[i].CanFire())
                {
                    if (target)
                    {
                        CharController targetController = target.gameObject.GetComponent<CharController>();
                        if (targetController)
                        {
                            Vector3 targetPos = Vector3.zero;
                            if( vForceTargetPos.HasValue )
                            {
                                targetPos = vForceTargetPos.Value;
                            }
                            else
                            {
                                targetPos = targetController.GetHeadPos();
                            }

                            // The accuracy roll picks between a direct shot at the target position
                            // and a shot moved away to miss.
                            if (EnemyManager.Instance.TimeToHitPlayer(accuracy))//i.e. the shots gonna hit
                            {
                                bFired = weaponProjectile[i].FireSingleForceMiss(targetPos);
                            }
                            else // miss the shot
                            {
                                // modify targetPos a bit to force a miss at max spread
                                float spread = (accuracy >= 1.0f) ? ((100.0f / accuracy) - 1.0f) * 0.25f : 25.0f;
                                // The miss offset grows as accuracy falls: 50 gives ((100/50) - 1)
                                // * 0.25 = 0.25, 20 gives 1.0, and anything under 1 gives 25. The
                                // vertical offset is always upward.
                                targetPos += new Vector3( Random.Range( -spread, spread ), Random.Range( 0.1f, spread + 0.1f ), Random.Range( -spread, spread ) );
                                bFired = weaponProjectile[i].FireSingleForceMiss(targetPos, true);
                            }
                            aimAtPosition = targetPos;
                        }
                    }
                    // Resets the delay after every weapon that could fire, even when there was no
                    // target and nothing was fired.
                    SetFireDelay(i);
                }

            }
            if (bFired && shotsToFire <= 0)// fix for enemies stop shooting but they are actually not doing so! Occasionally there are shots left over do to discrepancy between the enemy count and the weapon projectile count
            {
                for (int i = 0; i < weaponProjectile.Length; i++)
                {
                    if (weaponProjectile[i])
                    {
                        weaponProjectile[i].EnemyFireReallyEnd();
                    }
                }
            }
        }
    }
    public void DestroyItem()
    {
    }
    /// <summary>
    /// Civilians never signal. Other enemies report completion only when their spawn node is an
    /// EnemyBaseSpawn set to report every kill.
    /// </summary>
    public void SignalActionSceneOnDeath()
    {
        if (aiBrain != null && aiBrain.isCivilian())
        {
            return;
        }
        EnemyBaseSpawn enemyBaseSpawn = spawnNode as EnemyBaseSpawn;
        if (enemyBaseSpawn && enemyBaseSpawn.GetSendCompletionForEachKill())
        {
            ActionElement.OnElementComplete(spawnNode.gameObject);
        }
    }
    /// <summary>
    /// Rotates by the fraction t of the yaw gap; t is capped at 1 but has no lower limit. The gap
    /// is wrapped into -180 to 180, so a target at 10 degrees seen from a yaw of 350 gives -340 +
    /// 360 = 20.
    /// </summary>
    protected bool FaceTarget(float t)
    {
        if (target)
        {
            if (t > 1)
            {
                t = 1;
            }
            Vector3 dir = target.transform.position - transform.position;
            float angNew = Mathf.Atan2(dir.x, dir.z) * Mathf.Rad2Deg;
            float ang = angNew - transform.eulerAngles.y;
            if (ang > 180)
            {
                ang -= 360;
            }
            else if (ang < -180)
            {
                ang += 360;
            }
            transform.Rotate(0.0f, ang * t, 0.0f);
            return true;
        }
        return false;
    }
    /// <summary>
    /// Renderers with Default_Body in their name keep their state, while every weapon renderer
    /// follows the flag.
    /// </summary>
    public void SetRender(bool b)
    {
        Renderer[] ren = gameObject.GetComponentsInChildren<Renderer>();
        foreach (Renderer r in ren)
        {
            if (r.name.Contains("Default_Body"))
            {
                continue;
            }
            r.enabled = b;
        }
        if (weapon != null)
        {
            for (int i = 0; i < weapon.Length; i++)
            {
                if (weapon[i] != null)
                {
                    ren = weapon[i].GetComponentsInChildren<Renderer>();
                    foreach (Renderer r in ren)
                    {
                        r.enabled = b;
                    }
                }
            }
        }
        if (healthComponent)
        {
            // Hiding clears the health bar, but showing again does not restore it.
            if (!b)
            {
                healthComponent.ClearHealthBar();
            }
        }
    }

    public virtual int CheckForWeaponOverride(int weaponID)
    {
        return weaponID;
    }

    public virtual int GetSecondaryWeaponID(int secondaryWeaponID)
    {
        return secondaryWeaponID;
    }

    public void DestroyGrenadeWeapon()
    {
        if (grenadeWeapon != null)
        {
            Destroy(grenadeWeapon.gameObject);
            grenadeWeapon = null;
            grenadeWeaponProjectile = null;
        }
    }

    private void DestroyBrain()
    {
        if (aiBrain)
        {
            Destroy(aiBrain);
        }
    }

    /// <summary>
    /// Order matters: animation matching is stopped and the weapons, grenade, props, brain and HUD
    /// icons are removed before the object goes back to the pool or is destroyed.
    /// </summary>
    public void DestroyEnemyAndWeapons()
    {
        var animator = GetComponent<Animator>();
        if (animator)
        {
            animator.InterruptMatchTarget(false);
        }

        DestroyWeapon();
        DestroyGrenadeWeapon();
        DestroyProps();
        DestroyBrain();
        if(healthComponent != null)
            healthComponent.DestroyHudIcons();
        // Moves the object far outside the scene before it is pooled or destroyed.
        transform.position = new Vector3(-10000, -10000, -10000);
        // Falls back to a normal Destroy when the pool does not take the object. EnemyManager is
        // told of the death either way.
        if( SceneManager.ObjectPools.Destroy( gameObject ) == false )
            Destroy(gameObject);
        EnemyManager.EnemyHasDied();
    }
}

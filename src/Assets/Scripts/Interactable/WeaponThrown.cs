/*
 * Drives a thrown explosive from release to detonation. On the first Update after Start it
 * computes a ballistic launch velocity toward the point given to SetTargetPos and shows its child
 * renderers. After that, each frame checks the fall-out height, cover-point selection, contact,
 * the countdown and nearby partition members, and any of these can call Explode. Explode spawns
 * pooled effect objects, copies damage, radii, target mask and owner data onto their SplashDamage,
 * and returns this object to the pool. PoolObject_Start re-runs Start to reset physics and timers,
 * and PoolObject_OnDestroy removes the TargetMarker that Start may add.
 */
using UnityEngine;
using System;

[RequireComponent(typeof(Rigidbody))]
public sealed class WeaponThrown : Weapon, IPauseable, IPoolRecycleable
{
    /// <summary>
    /// Explode copies these onto the spawned SplashDamage: damage through SetSplashDamage, and the
    /// two radii directly.
    /// </summary>
    public float splashRadius = 2, splashRadiusOuter = 2, damage = 100;
    /// <summary>
    /// Awake folds these flags into targetType once, so changing them later has no effect on an
    /// already awake object.
    /// </summary>
    public bool willHitPlayer = true, willHitEnemies = true, willHitEnvironment = true;

	/// <summary>
	/// life counts down from lifetime in UpdateTimer, proximityStartUpTimer counts down from
	/// proximityStartUpLifetime after first contact, and mapFallOutFailsafe is a negative drop
	/// below startPosition.y at which the object is returned to the pool.
	/// </summary>
	public float lifetime = 2,
				 life = 2,
				 throwspeed = 5,
				 proximityStartUpLifetime = 1,
				 proximityStartUpTimer = 1,
				 mapFallOutFailsafe = -20;
    
	/// <summary>
	/// ExplodeOnContact reacts to hasCollided, Timed to life running out, and the proximity kinds
	/// wait for contact and an arming delay before checking distance; ProximityAndTimed applies
	/// both the timer and proximity.
	/// </summary>
	public enum ThrownWeaponType
    {
        ExplodeOnContact = 0,
        Timed = 1,
		ProximityOnly = 2,
		ProximityAndTimed = 3,
    }

    public ThrownWeaponType thrownWeaponType = ThrownWeaponType.Timed;

    public GameObject hitEffectExplosion, hitExplosiveSplash;

    public PartitionID partitionGroup = PartitionID.Enemy;
    public float proximityDistance = 2;
    
    TargetMarker.TargetType targetType;

    public bool canBeShot;
    public float health, damageInflicted;
    public int blastIndex;
    public float blinkDelay = 0.25f;

    Vector3 throwVelocity;
    Vector3 startPosition;
    Vector3 targetPosition;

    /// <summary>
    /// Set by OnCollisionEnter or by a sharp change in velocity direction; it stops the spin torque
    /// and is required before contact detonation or proximity arming can happen.
    /// </summary>
    bool hasCollided;
    public bool hasExploded;

    /// <summary>
    /// Only objects on layer 9 are kept here, and Explode then uses their y to place the effect.
    /// </summary>
    GameObject collideObject;
	public string audioFirstHitFloor = string.Empty, audioOnThrow = string.Empty;
    

    public GameObject highlightObject;
    public float blinkTimer;
    
	Rigidbody objRigidBody;
	/// <summary>
	/// False means the launch velocity has not been applied yet, so the next Update performs the
	/// launch.
	/// </summary>
	bool isVisible;
	bool usesContinuousCollision = false;
	Vector3 previousMove;

	public Vector3 spinVector = new Vector3(60.0f, 0.0f, 0.0f);
	public Vector3 localGravity = Vector3.zero;
	public bool useLocalGravity = false;

	/// <summary>
	/// Frames since the last reset; collision detection is only re-enabled once this reaches 5 and
	/// the body is falling.
	/// </summary>
	int enableCollisionFrameCount = 0;

	#region IPoolRecycleable
	/// <summary>
	/// Incremented once per launch and passed to attackDamageHandler.UpdateConditions.
	/// </summary>
	protected int shotnum;
	
	void IPoolRecycleable.PoolObject_Warmup()
	{
	}

	public void OnPause( bool doPause )
	{
	}
	#endregion

	protected override void Start ()
	{
		ResetRigidBody( true );
		isVisible = false;
		startPosition = transform.position;
		
		// This can only turn canBeShot on, and pooled reuse keeps any earlier true value.
		if ( !canBeShot )
			canBeShot = ownerType == OwnerType.Enemy || ownerType == OwnerType.EnemyBoss;

        // PoolObject_OnDestroy destroys this marker, so each reuse from the pool adds a fresh one
        // here.
        if( canBeShot && !gameObject.GetComponent<TargetMarker>() )
        {
			TargetMarker asTarget = gameObject.AddComponent<TargetMarker>();
			if ( asTarget )
			{
				asTarget.targetType = TargetMarker.TargetType.Projectile;
				asTarget.targetName = "Owner Thrown " + name;
				asTarget.SetPositioningByRigidBodyCentre();
			}
        }

		if ( audioOnThrow != string.Empty )
		{
			Fabric.EventManager.Instance.PostEvent( audioOnThrow, gameObject );
		}
	}

	void MakeVisisble()
	{
		// Iterating a Transform visits only direct children, so deeper renderers are not enabled
		// here.
		foreach ( Transform t in this.transform )
		{
			if ( t.gameObject )
			{
				Renderer r = t.gameObject.GetComponent<Renderer>();
				if ( r )
				{
					r.enabled = true;
				}
			}
		}

		// The highlight stays hidden until UpdateBlink starts toggling it after proximity arming.
		if ( highlightObject )
			highlightObject.GetComponent<Renderer>().enabled = false;

		isVisible = true;
	}

	void ResetRigidBody( bool activate )
	{
		// Motion is zeroed and collisions are disabled only for a non-kinematic body; Update turns
		// detection back on later.
		if ( objRigidBody && !GetComponent<Rigidbody>().isKinematic )
		{
			objRigidBody.velocity -= objRigidBody.velocity;
			objRigidBody.angularVelocity -= objRigidBody.angularVelocity;
			objRigidBody.detectCollisions = false;
		}

		hasCollided = false;
		collideObject = null;
		hasExploded = false;
		damageInflicted = 0;
		
		// Enemy-owned throws are capped at 4 seconds, so lifetime 6 gives 4 and lifetime 2 gives
		// 2; EnemyBoss and other owners keep the full lifetime.
		if ( ownerType == OwnerType.Enemy )
			life = Mathf.Min( lifetime, 4f );
		else
			life = lifetime;

		proximityStartUpTimer = proximityStartUpLifetime;
        blinkTimer = 0;

		enableCollisionFrameCount = 0;
    }

    protected override void Awake()
    {
        objRigidBody = gameObject.GetComponent<Rigidbody>();
		usesContinuousCollision = ( objRigidBody.collisionDetectionMode != CollisionDetectionMode.Discrete );

        targetType = TargetMarker.TargetType.NONE;
        targetType |= ( willHitPlayer ? TargetMarker.TargetType.PLAYER : TargetMarker.TargetType.NONE );
        // For example, player and environment flags set with the enemy flag cleared gives PLAYER |
        // ENVIRONMENT.
        targetType |= ( willHitEnemies ? (TargetMarker.TargetType.ENEMY | TargetMarker.TargetType.ENEMY_KINEMATIC) : TargetMarker.TargetType.NONE );
        targetType |= ( willHitEnvironment ? TargetMarker.TargetType.ENVIRONMENT : TargetMarker.TargetType.NONE );
    }

    public void Hit( HitInfo hitinfo )
    {
		// Damage from this weapon's own attack source is ignored; other hits accumulate, and with
		// health 0 any foreign hit explodes it.
		if ( hitinfo.attackSource != this.attackSource )
		{
			damageInflicted += hitinfo.GetHitDamage();
			if ( damageInflicted >= health )
				Explode();
		}
    }

    public void PoolObject_Start()
    {
        Start();
    }    

    public void PoolObject_OnDestroy()
    {
		ResetRigidBody( false );
		if ( canBeShot )
			Destroy( gameObject.GetComponent<TargetMarker>() );
    }

    void FixedUpdate()
    {
		if ( objRigidBody && !hasCollided )
		{
			objRigidBody.AddRelativeTorque( spinVector );
		}

		// Local gravity is applied as a force every physics step, and built-in gravity is switched
		// off.
		if ( useLocalGravity )
		{
			objRigidBody.AddForce( this.localGravity );
			objRigidBody.useGravity = false;
		}
    }

	protected override void Update ()
    {
        // Returns right after the pool destroy so no later check runs on the recycled object.
        if ( UpdateMapFallOutFailsafe() )
        {
            return;
        }

		++enableCollisionFrameCount;
		// The |= only ever enables detection, and only while the body is falling faster than 0.1
		// downward.
		if ( enableCollisionFrameCount >= 5 )
			objRigidBody.detectCollisions |= ( objRigidBody.velocity.y < -0.1f );

        if ( !isVisible )
        {
			if ( objRigidBody )
			{
				startPosition = transform.position;
				Vector3 target = targetPosition;
				float theta = 45.0f;

				// A nonzero blastIndex scatters the aim point sideways by blastIndex times 0.25 to
				// 1 (even indices to one side, odd to the other) and by up to 0.5 along the aim.
				// For example, index 2 shifts it 0.5 to 2 units sideways.
				if ( blastIndex > 0 )
				{
					theta = UnityEngine.Random.Range( 44.9f, 45.1f );
					Vector3 aimVec = (targetPosition - transform.position).normalized;

					// calculate perpendicular rotation
					Vector3 perpendicularVector	= Vector3.Cross( aimVec, Vector3.up ).normalized;
					perpendicularVector			*= blastIndex * UnityEngine.Random.Range( 0.25f, 1.0f );

					if ( (blastIndex % 2) == 0 )
						target	+= perpendicularVector; 
					else
						target	-= perpendicularVector; 
					

					target	+= aimVec * UnityEngine.Random.Range( -0.5f, 0.5f );
				}

				// The launch solver uses 1.5 times the gravity's y, giving a faster arc than the
				// nominal gravity would.
				if ( useLocalGravity )
				{
					CalculateLaunchSpeed( theta, this.localGravity.y * 1.5f, startPosition, target );
				}
				else
				{
					CalculateLaunchSpeed( theta, Physics.gravity.y * 1.5f, startPosition, target );
				}
				objRigidBody.MovePosition( startPosition );
				objRigidBody.velocity = throwVelocity;
				// Seeding previousMove with the launch velocity makes the first direction check
				// compare against the throw itself.
				previousMove = objRigidBody.velocity;

				if ( attackDamageHandler != null )
					attackDamageHandler.UpdateConditions( shotnum++ );
			}

			MakeVisisble();
        }

        // These run in order and their results are ignored, so a later check can still act in the
        // same frame after an earlier one has exploded the object.
        UpdateCoverPointSelect();

		UpdateContinuousCollisionCheck();

        UpdateTimer();

        UpdateExplodeOnContact();

        UpdateProximity();
    }

    private bool UpdateCoverPointSelect()
    {
        // hacky solution.. but it works
        if ( CoverPointManager.Instance.SelectingNextCoverPoint() )
        {
            Explode();
            return true;
        }
        return false;
    }
        
    bool UpdateTimer()
    {
        if ( thrownWeaponType == ThrownWeaponType.Timed || thrownWeaponType == ThrownWeaponType.ProximityAndTimed )
        {
            life -= Time.deltaTime;
            if ( life <= 0 )
            {
                Explode();
                return true;
            }
        }
        return false;
    }

	/// <summary>
	/// blinkTimer cycles from -blinkDelay up to blinkDelay and the highlight shows only while it is
	/// positive. With 0.25, that is about 0.25 seconds on and 0.25 off.
	/// </summary>
	void UpdateBlink()
	{
        if ( highlightObject )
        {
            blinkTimer += Time.deltaTime;
            if ( blinkTimer > blinkDelay )
                blinkTimer = -blinkDelay;

            highlightObject.GetComponent<Renderer>().enabled = ( blinkTimer > 0 );
        }
	}

    bool UpdateProximity()
    {
        if ( thrownWeaponType == ThrownWeaponType.ProximityOnly || thrownWeaponType == ThrownWeaponType.ProximityAndTimed )
        {
            if ( !hasCollided )
                return false;

            // While arming this returns false; the armed sound plays on the frame the timer
            // crosses zero, and distance checks start the next frame.
            if ( proximityStartUpTimer > 0 )
            {
                proximityStartUpTimer -= Time.deltaTime;
                if ( proximityStartUpTimer <= 0 )
                {
					Fabric.EventManager.Instance.PostEvent( "Weapons/HandGrenade_ProximityMineArmed", gameObject );
                }
                return false;
            }
            UpdateBlink();

            // Squared distances avoid a square root. With proximityDistance 2 the limit is 4, so
            // an object 1.5 away (2.25) triggers.
            float proxDist = proximityDistance * proximityDistance;
            Vector3 pos = transform.position;
            // Only direct children of the partition's root transform are tested.
            foreach ( Transform enemy_tx in SceneManager.GetPartition(partitionGroup).transform )
            {
                Vector3 diff = enemy_tx.position - pos;
                if ( diff.sqrMagnitude <= proxDist )
                {
                    Explode();
                    return true;
                }
            }
        }
        return false;
    }

	void UpdateContinuousCollisionCheck()
	{
		// check for continuous collision
		if ( usesContinuousCollision )
		{
			// A dot product below 0.9 between successive normalized velocities means a turn of
			// more than about 26 degrees and counts as a collision. A zero velocity normalizes to
			// zero, giving a dot of 0, so stopping also counts.
			Vector3 dpos1 = this.previousMove.normalized;
			Vector3 dpos2 = objRigidBody.velocity.normalized;
			this.previousMove = objRigidBody.velocity;
			
			float result = Vector3.Dot( dpos1, dpos2 );
			if ( result < 0.9f )
				this.hasCollided = true;
		}
	}

    private bool UpdateExplodeOnContact()
    {
        if ( thrownWeaponType == ThrownWeaponType.ExplodeOnContact && hasCollided )
        {
            Explode();
            return true;
        }
        return false;
    }

    private bool UpdateMapFallOutFailsafe()
    {
        // For example, with start y 10 and failsafe -20, dropping below y -10 returns the object
        // to the pool without exploding.
        if ( transform.position.y < startPosition.y + mapFallOutFailsafe )
        {
            SceneManager.ObjectPools.Destroy( this.gameObject );
            return true;
        }
        return false;
    }

    void OnCollisionEnter( Collision collision )
    {
		if ( !hasCollided && audioFirstHitFloor != string.Empty )
		{
			Fabric.EventManager.Instance.PostEvent( audioFirstHitFloor, gameObject );
		}

        hasCollided = true;
		
		if ( collision.gameObject && collision.gameObject.layer == 9 )
        {
            collideObject = collision.gameObject;
        }
    }

    public void ForceExplode()
    {
        Explode();
    }

    void Explode()
    {
        GameObject explosion = null;
		// The effect spawns at the body's centre of mass, with y replaced by a recorded layer-9
		// object's height.
		Vector3 position = objRigidBody.worldCenterOfMass;
        hasExploded = true;

        if ( hitEffectExplosion )
        {
            if ( collideObject  )
			{
                position.y = collideObject.transform.position.y; 
			}

			explosion = SceneManager.ObjectPools.Instantiate( hitEffectExplosion, position, Quaternion.identity ); 
			if ( explosion )
			{
				SceneManager.AddToPartition( explosion.transform, PartitionID.VFX );
				SplashDamage asSD = explosion.GetComponent<SplashDamage>();

				// When the hit effect has no SplashDamage, the explosive splash object is spawned
				// as well and becomes the one configured below. Its ownerType is set on
				// hitExplosiveSplash's own component before instantiation.
				if ( asSD == null && hitExplosiveSplash )
				{
					asSD = hitExplosiveSplash.GetComponent<SplashDamage>(); 
					if ( asSD != null )
					{
						asSD.ownerType = this.ownerType;
					}
	
					explosion = SceneManager.ObjectPools.Instantiate( hitExplosiveSplash, position, Quaternion.identity );
					if ( explosion )
					{					
						SceneManager.AddToPartition( explosion.transform, PartitionID.VFX );
					}
				}
			}
        }


        if ( explosion )
        {
            SplashDamage splash = explosion.GetComponent<SplashDamage>();
            if ( splash )
            {
                splash.SetSplashDamage( damage );
                splash.radius               = splashRadius;
                splash.radiusOuter          = splashRadiusOuter;
                splash.SetTargetType( targetType );
				splash.attackSource			= this.attackSource;
				splash.ownerType            = this.ownerType;
                splash.attackHandler        = this.attackDamageHandler;
				if (WeaponDBInstance != null)
				{
					splash.ownerWeaponID	= WeaponDBInstance.externalID;
				}
            }
        }

        SceneManager.ObjectPools.Destroy( this.gameObject );
    }

    /// <summary>
    /// The launch reads this on the first Update after Start, so it must be set before then.
    /// </summary>
    public void SetTargetPos( Vector3 targetPos )
    {
        targetPosition = targetPos;
    }

    /// <summary>
    /// Solves the 45-degree-style launch speed v = d·sqrt(g/(d−h)) from horizontal distance d and
    /// height h, clamped to 5..15, and splits it into vertical (cos) and horizontal (sin) parts.
    /// For example, g = 14.715, d = 10, h = 0 gives v ≈ 12.13, about 8.58 per component. It returns
    /// false when h ≥ d, leaving throwVelocity unchanged.
    /// </summary>
    bool CalculateLaunchSpeed( float launchAngle, float gravity, Vector3 launchPos, Vector3 targetPos )
    {
        launchAngle *= Mathf.Deg2Rad;
        float sin = Mathf.Sin( launchAngle );
        float sin2 = Mathf.Sin( launchAngle );
        if(sin2 == 0)
        {
            return false;
        }

        gravity = Mathf.Abs(gravity);
        Vector3 offset = targetPos - launchPos;
        float posY = offset.y;
        offset.y = 0;
        float launchPos_xz = offset.magnitude;

        float temp01 = -posY * sin2 + launchPos_xz * sin;
        if(temp01 <= 0)
        {
            return false;
        }

        temp01 = 1.41421356237f * Mathf.Sqrt(temp01);
        float temp02 = Mathf.Sqrt(gravity) * launchPos_xz * Mathf.Sqrt(1/sin2);

        float speedRatio = Mathf.Abs(temp02/temp01);
        // For example, d = 20 and h = 0 gives about 17.2, which is clamped to 15; d = 2 gives
        // 5.43, which is kept.
        speedRatio = Mathf.Clamp(speedRatio, 5f, 15f);

        float temp03 = Mathf.Cos(launchAngle) * speedRatio;
        float temp04 = Mathf.Sin(launchAngle) * speedRatio;

        // The horizontal direction comes from the startPosition field, which Update sets to
        // launchPos just before calling.
        Vector3 offdis = targetPos - this.startPosition;
        offdis.y = 0;
        offdis.Normalize();
        offdis = offdis * temp04;

        throwVelocity.Set(offdis.x, temp03, offdis.z);

        return true;
    }
}

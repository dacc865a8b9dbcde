/*
 * Moves pooled projectile objects by casting a ray along their flight each frame, works out which
 * colliders they hit, and spawns impact effects and splash damage, alongside helpers that choose
 * projectile prefabs by owner and ammo type and track targetable markers. OnFire binds weapon
 * stats and hit layers, PoolObject_Start resets flight state, and Update then steps the ray, calls
 * Impact on hits, and returns the object to its pool after a short trail delay or when its life
 * runs out. deathTimeOut is the shared flag: zero means flying, and any impact makes it non-zero.
 * TargetMarker components register with the TargetMarkerManager singleton, which rebuilds its
 * active set by camera visibility and distance when ProcessCoverPointActiveMarkers runs.
 */
using System.Collections.Generic;
using UnityEngine;

/*
	WeaponDatabase.AmmoType is used to track type of bullet
*/

public class Projectile : MonoBehaviour, IPauseable, IPoolRecycleable
{
#region Public Variables
    //--- impact effects ----------------------------
	public GameObject	   hitEffectPlayer				= null;				 
	public GameObject      hitEffectEnvironment			= null;
	public GameObject      hitEffectCar					= null;
	public GameObject      hitEffectDeath				= null;
	/// <summary>
	/// Spawned in addition to the layer-chosen effect on every impact, and given its own splash
	/// damage values.
	/// </summary>
	public GameObject      hitExplosiveSplash			= null;	// only for Pipebombs!	
	public GameObject      hitEffectPlayerNoDamage		= null;


	//--- physics ------------------------------------
	public List<GameObject> turnOffOnImpact 			= new List<GameObject>();	
	/// <summary>
	/// Added to the vertical part of each frame's step, and the rotation then follows the bent
	/// step, so a negative value curves the flight downward over time.
	/// </summary>
	public float gravity = 0;

	public int blastIndex 			= 0;
	public bool canBeShot 			= false;
	/// <summary>
	/// Seconds to ramp speed from zero to full; zero or less means full speed from the first frame.
	/// </summary>
	public float accelerateTime 	= 0.0f;

	/// <summary>
	/// Event name for the flight sound; Impact stops it and then clears the name, so the sound is
	/// stopped once per flight.
	/// </summary>
	public string audioFlight = string.Empty;

	public Weapon.OwnerType ownerType						= Weapon.OwnerType.Unknown;
	public Weapon.AttackSource attackSource					= Weapon.AttackSource.PlayerWeaponCar;

	public WeaponDatabase.AmmoType projectileType			= WeaponDatabase.AmmoType.Normal;	

	public int ownerTypeMask = 0; // Uses ObjectDamageMask.DamageType flags to assign "Safe" weapon projectiles, that only hit enemies, or players, etc.

	public int weaponSkillIndex			= 0;
	public DamageHandler attackDamageHandler { get; set; }

	public float speed = 1.0f;
	public float lifetime = 5.0f;

	public bool raycast = true;

	[HideInInspector] 
	public int raycastHitLayers = -1;

	[HideInInspector] 
	public int raycastBlockLayers = -1 ^(1<<18);
#endregion
	
#region Private Variables
	protected Vector3 previousPosition = Vector3.zero;

	private bool playerFirstFrame = false;
	
	/// <summary>
	/// Zero while flying; Impact and Hit raise it, and Update then counts it up once per frame
	/// until the object is returned to the pool.
	/// </summary>
	private int deathTimeOut = 0;
	/// <summary>
	/// Counted in frames, not seconds, so the delay before returning to the pool grows when the
	/// frame rate drops.
	/// </summary>
	private const int TRAILDISPLAYFRAMES = 15; // Number of 60 fps frames worth of time, 15 is 250ms
	
	private int weaponStatIndex = 0;
	public int WeaponStatIndex { get { return weaponStatIndex; } }
	
	private WeaponDatabase.WeaponInstance weaponDBInstance;
	public WeaponDatabase.WeaponInstance WeaponDBInstance { get { return weaponDBInstance; } }
	
	private int weaponCardID = 0;
	public int WeaponCardID { get { return weaponCardID; } }
	
	/// <summary>
	/// Seconds left before Update returns the object to the pool; it only counts down while
	/// deathTimeOut is zero.
	/// </summary>
	private float life = 5;
	
	/// <summary>
	/// Speed multiplier from 0 to 1 that RaycastUpdate raises by deltaTime / accelerateTime each
	/// frame.
	/// </summary>
	private float currentAcceleration = 1.0f;
#endregion

#region Unity Lifecycle
	void IPoolRecycleable.PoolObject_Warmup()
	{
	}

	private void Awake() 
	{
		
	}
	
	/// <summary>
	/// Called by Unity for a fresh object and again from PoolObject_Start for reuse, so it resets
	/// every per-flight value a reused object would otherwise keep.
	/// </summary>
	protected virtual void Start ()
	{
		previousPosition = transform.position;
		life = lifetime;
		deathTimeOut = 0;
		if( ownerType == Weapon.OwnerType.PlayerHuman)
		{
			// Makes the first Update cast a short ray from behind the spawn point, so colliders
			// right at the muzzle are not skipped.
			playerFirstFrame = true;
		}
		
		// Add shootability if needed
		if( canBeShot && gameObject.GetComponent<TargetMarker>() == null )
		{
			TargetMarker tm = gameObject.AddComponent<TargetMarker>();
			if( tm )
			{
				tm.targetType = TargetMarker.TargetType.Projectile;
				tm.targetName = "Owner Projectile " + gameObject.name;
			}
		}
		// With accelerateTime 0.5 and 60 fps, the multiplier starts at 0 and gains 1/30 per frame,
		// reaching 1 after 30 frames.
		currentAcceleration = accelerateTime > 0.0f ? 0.0f : 1.0f;

		foreach (GameObject turnOffThisGO in turnOffOnImpact)
		{
			MeshRenderer[] meshes = turnOffThisGO.GetComponentsInChildren<MeshRenderer> ();
			foreach (MeshRenderer m in meshes)
			{
				m.enabled = true;
			}
		}
	}

	public void PoolObject_Start()
	{
		// This method gets called when the object is first popped off the recycling stack and acts as the
		// 'Start' function since the stock Start function isn't used.
		previousPosition = transform.position;
		life = lifetime;
		// Start sets previousPosition and life again, so the two lines above only matter if Start
		// is overridden without calling the base.
		Start();
	}

	public void PoolObject_OnDestroy() // Treated as 'OnDestroy' since PoolObject instances never get truly destroyed.
	{
	}

	public void OnPause(bool doPause)
	{
		// Disabling the component stops Update, which freezes movement, life countdown and the
		// trail delay together.
		enabled = !doPause;
	}
	
	public void AssignWeaponDBStats( WeaponProjectile weapon )
	{
		life = weapon.GetBulletLifetime();
		lifetime = life;
	    speed = weapon.GetBulletSpeed();
		
		projectileType = weapon.GetProjectileType();
	}

	public static WeaponDatabase.AmmoType ProjectileFromFloat(float fProjectileTypeFloat)
	{
		// The float is truncated toward zero before the cast, so 3.9 gives the same ammo type as
		// 3.
		return (WeaponDatabase.AmmoType)((int)fProjectileTypeFloat);
	}
	
	/// <summary>
	/// Expects hits sorted by distance. Each run of adjacent bone colliders from one CharController
	/// is collapsed to the single bone with the highest select weight, while other hits pass
	/// through unchanged. For hits [A bone of char1 weight 2, B bone of char1 weight 5, C wall], A
	/// is kept first, B replaces it as the heavier bone, and C flushes B to the list, giving [B,
	/// C].
	/// </summary>
	private void PreProcessHits(ref RaycastHit[] hits)	// Try to use Character hitbox (multiple RaycastHits to select one RaycastHit)
	{
		List<RaycastHit> hitList = new List<RaycastHit>();
		CharController lastCharCtrl = null;
		int iPriorityIndex = -1;
		int iMaxWeights = -1;
		int iIndex = 0;
		foreach (RaycastHit rchit in hits)
		{
			Collider collider = rchit.collider;
			bool prioritize = true;
			if (collider != null)
			{
				CharacterBoneCollider cb = collider.transform.GetComponent<CharacterBoneCollider>();
				if (cb != null)
				{
					prioritize = false;
					// A bone from a different character closes the previous run, so its chosen
					// bone is added before the new run starts.
					if (lastCharCtrl != cb.GetCharController())
					{
						if (iPriorityIndex >= 0)
							hitList.Add(hits[iPriorityIndex]);
						iPriorityIndex = iIndex;
						lastCharCtrl = cb.GetCharController();
						iMaxWeights = cb.GetRaycastSelectWeight();
					}
					else if (cb.GetRaycastSelectWeight() > iMaxWeights)
					{
						iMaxWeights = cb.GetRaycastSelectWeight();
						iPriorityIndex = iIndex;
					}
				}
				else
					lastCharCtrl = null;
			}

			if (iPriorityIndex >= 0 && (prioritize == true))
			{
				hitList.Add(hits[iPriorityIndex]);
				iPriorityIndex = -1;
			}
			if (prioritize == true)
				hitList.Add(rchit);

			iIndex++;
		}

		// Flushes a run that reached the end of the array with no non-bone hit after it.
		if (iPriorityIndex >= 0)	// for safety
		{
			hitList.Add(hits[iPriorityIndex]);
			iPriorityIndex = -1;
		}
		hits = hitList.ToArray();
	}
	
	/// <summary>
	/// Does the raycast update, and sends an out info that tells the caller if there was a hit.   When there is a hit, the
	/// projectile's transform is placed on the hit location.
	/// </summary>
	private bool RaycastUpdate( int rcBlockLayers = ~(1<<18), int rcHitLayers = -1, float scaleVelocity = 1.0f)
	{
		if( rcHitLayers == -1 )
		{
			rcHitLayers = raycastHitLayers;
		}

		bool hasHit = false;
		// A block mask of 0, as the first player frame passes, means no hit can stop the
		// projectile, so that call only applies impacts.
		raycastBlockLayers = rcBlockLayers;
		
		if( raycast )
		{
			// Using raycast instead of spherecast, as it's faster and also allows shooting through oil drums.
			float deltaTime = Time.deltaTime;
			
			// In debug mode the step covers at least 1/30 s, which lengthens the ray at high frame
			// rates.
			if( HUD_DebugOptions.Instance.debugProjectiles )
			{
				deltaTime = Mathf.Max( 1.0f/30.0f, deltaTime );
			}
			
			if( accelerateTime > 0.0f )
			{
				currentAcceleration += Time.deltaTime / accelerateTime;
				currentAcceleration = Mathf.Clamp( currentAcceleration, 0.0f, 1.0f );
			}
			else
			{
				currentAcceleration = 1.0f;
			}

			// At speed 300, full acceleration and 60 fps, the ray covers 5 units this frame, the
			// same distance Update then moves.
			float length = speed * currentAcceleration * deltaTime;
			RaycastHit[] hits;
			Vector3 vOrg = transform.position;
			// A negative scale starts the ray that many units behind the projectile and fixes its
			// length at 1.5, so with -1.5 it covers from 1.5 units back up to the current
			// position.
			if( scaleVelocity < 0 )
			{
				vOrg = vOrg + transform.forward * scaleVelocity;
				scaleVelocity = -scaleVelocity;
				length = 1.50f;                
			}
			// RaycastAll returns hits in no set order, so they are sorted by distance below before
			// being processed nearest first.
			hits = Physics.RaycastAll (vOrg, transform.forward, length, rcHitLayers);

			if (hits.Length == 0 && HUD_DebugOptions.Instance.debugProjectiles)
			{
				if (scaleVelocity < 0)
					Debug.DrawLine (vOrg, vOrg + transform.forward * scaleVelocity * length, Color.yellow);
				else
					Debug.DrawLine (vOrg, vOrg + transform.forward * scaleVelocity * length, Color.blue);
			}

			if (hits.Length == 0)
				return hasHit;
			
			System.Array.Sort (hits, (x, y) => x.distance.CompareTo (y.distance));

			if (hits.Length > 1)
				PreProcessHits(ref hits);	

			foreach (RaycastHit rchit in hits)
			{
			
				// Character controller capsules are skipped so that only hitbox and other
				// colliders register.
				if( rchit.collider as CharacterController ) 
				{
				 	continue;
				}
				else 
				{
					Collider collider = rchit.collider;
					GameObject receivingObject = rchit.collider.gameObject;
					if (receivingObject)
					{
						if (receivingObject == this.gameObject)
							continue;

						HitInfo hitInfo = CreateExplosionHitInfo();
						if( hitInfo != null )
						{
							hitInfo.hitPoint			= rchit.point;
							hitInfo.hitNormal 			= rchit.normal;
							hitInfo.receivingCollider	= rchit.collider;
							// Relies on OnFire having bound weaponDBInstance. For non-RPG ammo the
							// receiver's Hit handler runs first and can set ignoreHit or other
							// fields on hitInfo before Impact reads them.
							if( weaponDBInstance.ammoType != WeaponDatabase.AmmoType.RPG )
							{
								collider.SendMessage("Hit", hitInfo, SendMessageOptions.DontRequireReceiver);
							}
							else
							{
								hitInfo.ignoreHit = false;
							}
							if( hitInfo.ignoreHit == false )
							{
								int hitLayerbit = 1 << receivingObject.layer;
								if( (hitLayerbit & raycastBlockLayers) != 0 )
								{
									// Snapping to the hit point places the impact effect and the
									// ended flight at the surface instead of past it.
									transform.position = rchit.point;
									Impact(hitInfo);
									hasHit = true;
									break;
								}
								else
								{
									Impact( hitInfo );
								}
							}
						}
					}
				}
			}	// end foreach hit
		}
		return hasHit;
	}

	/// <summary>
	/// Builds the HitInfo shared by ray hits and shot-down projectiles; damage comes from the
	/// attack handler's base damage when one is set, otherwise from the weapon record's bullet
	/// attack.
	/// </summary>
	protected HitInfo CreateExplosionHitInfo()
	{
		HitInfo hitInfo = new HitInfo();
		if( hitInfo != null )
		{
			hitInfo.attackingObject			= this;
			hitInfo.ignoreHit				= false;
			hitInfo.attackSource			= attackSource;
			hitInfo.ownerTypeMask			= ownerTypeMask;
			hitInfo.weaponSkillIndex		= weaponSkillIndex;
			hitInfo.weaponType				= weaponDBInstance.type;
			hitInfo.ownerWeaponID			= weaponDBInstance.externalID;
			hitInfo.attackDamageHandler		= attackDamageHandler;
			if( attackDamageHandler != null )
			{
				hitInfo.SetDamage(attackDamageHandler.GetBaseDamage());
			}
			else
			{
				hitInfo.SetDamage(weaponDBInstance.bulletAttack);
			}
		}
		return hitInfo;
	}
	
	/// <summary>
	/// Uses a fixed attack source so that Hit's source check can pass, then clears deathTimeOut so
	/// Hit treats the projectile as still flying.
	/// </summary>
	private void ForceHitDestroy()
	{
		HitInfo hitInfo = new HitInfo();
		hitInfo.attackSource = Weapon.AttackSource.Crew_Slot0;
		hitInfo.hitPoint = transform.position;
		deathTimeOut = 0;
		Hit(hitInfo);
	}
	
	/// <summary>
	/// Public so that another projectile's ray can reach it by the "Hit" message. Hits from the
	/// same attack source are ignored, and only the first hit while flying produces an impact.
	/// </summary>
	public void Hit( HitInfo hitinfo )
	{
		if( hitinfo.attackSource != attackSource && deathTimeOut == 0 )
		{
			HitInfo eInfo = CreateExplosionHitInfo();
			eInfo.hitPoint = hitinfo.hitPoint;
			Impact(eInfo);
			deathTimeOut++;
		}
	}

	protected virtual void Update ()
	{
		bool hasHit = false;

		if (playerFirstFrame)
		{
			// Short backward ray for a player's first frame, with a fixed hit mask and no blocking
			// layers.
			hasHit |= RaycastUpdate( 0 , 512,-1.5f);
			playerFirstFrame = false;
		}

		//--- While the next cover point is being selected, projectiles go away instantly
		if (MonoSingletonAuto<CoverPointManager>.Instance.SelectingNextCoverPoint() )
		{
			if( canBeShot )
			{
				ForceHitDestroy();											// Bullet destroys itself.
				life = -1.0f;
			}
			else
				life = -1.0f;
		}
			
		if (deathTimeOut == 0)
		{
			if( hasHit == false )
			{
				hasHit = RaycastUpdate();
			}

			float deltaTime = Time.deltaTime;	
			if( HUD_DebugOptions.Instance.debugProjectiles )
			{
				deltaTime = Mathf.Max( 1.0f/30.0f, deltaTime );
			}

			if( hasHit == false )
			{
				// Uses the same acceleration value that RaycastUpdate just raised, so the move
				// matches the distance the ray checked.
				Vector3 frameVelocity = transform.forward * speed * currentAcceleration * deltaTime;		// Calculate this frame's forward movement.
				frameVelocity.y += gravity * deltaTime;
				// Turning to face the step makes transform.forward include the gravity drop, so
				// the next ray follows the curve.
				transform.rotation = Quaternion.LookRotation( frameVelocity );	// Lock rotation to movement for now.
				transform.position += frameVelocity;
			}

			// Clamped at zero, so life cannot go negative here; only the cover point branch sets
			// it below zero.
			life = Mathf.Max( 0 , life - Time.deltaTime );
		}
		else
		{
			// After an impact the projectile stops moving and stays visible for its trail until
			// the counter reaches TRAILDISPLAYFRAMES.
			if (deathTimeOut >= TRAILDISPLAYFRAMES)
				SceneManager.ObjectPools.Destroy(gameObject);

			deathTimeOut++;
		}


		if (life <= 0)
		{
			SceneManager.ObjectPools.Destroy(gameObject);
		}
	}
	
	/// <summary>
	/// Spawns the hit effect chosen by what was hit, raises an AI alert at the hit point, hides the
	/// turnOffOnImpact meshes, stops flight audio and marks the projectile as dying. Pass-through
	/// hits can call it several times in one ray step.
	/// </summary>
	protected virtual void Impact( HitInfo hitInfo )
	{
		AIAlertManager.AlertLevels alertLevel = AIAlertManager.AlertLevels.Weapon_ShotHit_Environment;
		
		GameObject impact = null;
		WeaponStatManager.RegisterShotHit( WeaponStatIndex, hitInfo  );
		// A ShieldController on the hit object uses the car effect, ahead of any layer-based
		// choice.
		if( hitInfo.receivingCollider && hitInfo.receivingCollider.gameObject && hitInfo.receivingCollider.gameObject.GetComponent<ShieldController>() != null )							// added for turret shield effects
		{
			impact = SceneManager.ObjectPools.Instantiate(hitEffectCar, hitInfo.hitPoint, Quaternion.identity);
		}
		else
		{
			// Stays -1 when there is no receiving collider, as with ForceHitDestroy, which selects
			// the environment effect.
			int nLayer = -1;
			if( hitInfo.receivingCollider && hitInfo.receivingCollider.gameObject )
			{
				nLayer = hitInfo.receivingCollider.gameObject.layer;
			}

			GameObject effect = null;
			// Layers 8 and 9 choose death, damage or no-damage effects and raise the alert level
			// to a character hit; layer 12 chooses the car effect.
			switch( nLayer )
			{
				case 8 :
				case 9 :
					if( hitInfo.hitKill && hitEffectDeath != null )
					{
						effect = hitEffectDeath;
					}
					else if( hitInfo.GetHitDamage() > 0 )
					{
						effect = hitEffectPlayer;
					}
					else
					{
						effect = hitEffectPlayerNoDamage;
					}
					alertLevel = AIAlertManager.AlertLevels.Weapon_ShotHit_Character;
					break;
				case 12:
					effect = hitEffectCar;
					break;
				default:
					effect = hitEffectEnvironment;
					break;
			}
			if (effect != null)
			{
				SplashDamage splash		= effect.GetComponent<SplashDamage>();
				if( splash != null)
				{
					// Writes the owner onto the prefab's SplashDamage before instantiating, not
					// onto the spawned instance.
					splash.ownerType	= ownerType;
				}
				impact = SceneManager.ObjectPools.Instantiate(effect, hitInfo.hitPoint, Quaternion.identity);
			}
		}
		MonoSingleton<AIAlertManager>.Instance.CreateNewAlerter(
			"ProjectileHit",
			hitInfo.hitPoint,
			AIAlerter.AlertType.ALL,
			10f,
			0.0001f,
			(int)alertLevel);
		
		if (impact)
		{
			impact.transform.position 	= hitInfo.hitPoint;
			// Points the effect's forward axis along the surface normal, away from the surface.
			impact.transform.LookAt		(hitInfo.hitPoint + hitInfo.hitNormal, Vector3.up);

			// assign to partition
			SceneManager.AddToPartition (impact.transform, PartitionID.VFX);

			SplashDamage sd				= impact.GetComponent<SplashDamage>();
			if (sd)
			{
				sd.attackSource			= hitInfo.attackSource;
				sd.weaponSourceType		= hitInfo.weaponType;
				sd.SetSplashDamage(hitInfo.GetHitDamage());
				sd.ownerWeaponID		= hitInfo.ownerWeaponID;
				sd.attackHandler		= hitInfo.attackDamageHandler;
			}
		}

		if( hitExplosiveSplash )
		{
			impact = SceneManager.ObjectPools.Instantiate(hitExplosiveSplash, hitInfo.hitPoint, Quaternion.identity);
			if( impact )
			{
				SplashDamage splash		= impact.GetComponent<SplashDamage>();
				if( splash )
				{
					splash.SetSplashDamage(hitInfo.GetHitDamage());
					splash.attackSource		= hitInfo.attackSource;
					splash.weaponSourceType	= hitInfo.weaponType;
					splash.ownerWeaponID	= hitInfo.ownerWeaponID;
					splash.ownerType		= ownerType;
					splash.attackHandler	= hitInfo.attackDamageHandler;
				}
				// assign to partition
				SceneManager.AddToPartition (impact.transform, PartitionID.VFX);
			}
		}

		foreach (GameObject turnOffThisGO in turnOffOnImpact)
		{
			MeshRenderer[] meshes = turnOffThisGO.GetComponentsInChildren<MeshRenderer> ();
			foreach (MeshRenderer m in meshes)
			{
				m.enabled = false;
			}
		}

		if (audioFlight != string.Empty)
		{
			Fabric.EventManager.Instance.PostEvent(audioFlight, Fabric.EventAction.StopSound, this.gameObject);
			audioFlight = string.Empty;
		}
		// Any impact makes deathTimeOut non-zero, so Update stops moving the projectile and starts
		// the trail countdown.
		deathTimeOut++;
	}

	/// <summary>
	/// Must run before the first Update, since ray hits read weaponDBInstance and the hit mask set
	/// here.
	/// </summary>
	public void OnFire(WeaponProjectile firedWeapon)
	{
		// Bind those member bits to the weapon that fired the projectile GO.
		BindWeapon( firedWeapon );
		SetupCollisionLayers();
	}

	/// <summary>
	/// Enemy and player owners get fixed hit masks; other owners keep the current raycastHitLayers
	/// value.
	/// </summary>
	private void SetupCollisionLayers()
	{
		switch( ownerType )
		{
			case Weapon.OwnerType.Enemy:
				raycastHitLayers = 2147466751;
				break;
			case Weapon.OwnerType.PlayerHuman:
			case Weapon.OwnerType.PlayerAI:
				raycastHitLayers = 2147467007;
				break;
			default:
				break;
		}		
	}

	/// <summary>
	/// Card ID and skill index are reset to 0 on every binding, whatever the previous flight used.
	/// </summary>
	private void BindWeapon( WeaponProjectile firedWeapon)
	{
		weaponStatIndex					= firedWeapon.StatIndex;
		weaponDBInstance				= firedWeapon.WeaponDBInstance;
		weaponCardID					= 0;
	    ownerType						= firedWeapon.ownerType;
		ownerTypeMask					= firedWeapon.ownerTypeMask;
		attackSource					= firedWeapon.attackSource;
		weaponSkillIndex				= 0;
		AssignWeaponDBStats( firedWeapon );
	}
	
	/// <summary>
	/// Gathers the PoolObject of each impact prefab, skipping empty slots and prefabs without one;
	/// a prefab used in two slots is added twice.
	/// </summary>
	public void GetEmbeddedPoolObjects( List<PoolObject> outPoolObjects )
	{
		GetPoolObject(hitEffectPlayer, outPoolObjects);
		GetPoolObject(hitEffectPlayerNoDamage, outPoolObjects);
		GetPoolObject(hitEffectEnvironment, outPoolObjects);
		GetPoolObject(hitEffectCar, outPoolObjects);
		GetPoolObject(hitEffectDeath, outPoolObjects);
		GetPoolObject(hitExplosiveSplash, outPoolObjects);
	}

	private void GetPoolObject( GameObject prefab, List<PoolObject> outPoolObjects )
	{
		if( prefab )
		{
			PoolObject poolObject = prefab.GetComponent<PoolObject>();
			if( poolObject )
			{
				outPoolObjects.Add(poolObject);
			}
		}
	}
#endregion

} // end Projectile CLASS
#region Support Classes
[System.Serializable]
public sealed class TypedProjectileGroup
{
	public GameObject normalProjectile;
	public GameObject dumDumProjectile;
	public GameObject armorPiercingProjectile;
	public GameObject explosiveProjectile;
	public GameObject tracerProjectile;
	public GameObject incendiaryProjectile;
	public GameObject hydroShockProjectile;
	public GameObject DUProjectile;
	public GameObject AbilityWeaponProjectile;

	
	/// <summary>
	/// Returns the prefab for the ammo type, falling back to normalProjectile when the slot is
	/// empty or the type is not listed, so it returns null only when normalProjectile is unset too.
	/// </summary>
	public GameObject GetProjectilePrefab( WeaponDatabase.AmmoType projectileType )
	{
		GameObject inProj = null;
		
		switch( projectileType )
		{
		case WeaponDatabase.AmmoType.Normal:
			inProj = normalProjectile;
			break;
		case WeaponDatabase.AmmoType.DumDum:
			inProj = dumDumProjectile;
			break;
		case WeaponDatabase.AmmoType.ArmourPiercing:
			inProj = armorPiercingProjectile;
			break;
		case WeaponDatabase.AmmoType.Tracer:
			inProj = tracerProjectile;
			break;
		case WeaponDatabase.AmmoType.Incendiary:
			inProj = incendiaryProjectile;
			break;
		case WeaponDatabase.AmmoType.HydroShock:
			inProj = hydroShockProjectile;
			break;
		case WeaponDatabase.AmmoType.DU:
			inProj = DUProjectile;
			break;
		case WeaponDatabase.AmmoType.GrenadeFrag:				// pools are looked up by ammo type, so all explosive types share one prefab
		case WeaponDatabase.AmmoType.GrenadeLaunched:
		case WeaponDatabase.AmmoType.Mine:
		case WeaponDatabase.AmmoType.RPG:
		case WeaponDatabase.AmmoType.Pipebomb:
		case WeaponDatabase.AmmoType.TNT:
		case WeaponDatabase.AmmoType.Molotov:
		case WeaponDatabase.AmmoType.ClusterGrenade:
		case WeaponDatabase.AmmoType.StunGrenade:
		case WeaponDatabase.AmmoType.Explosive:
			inProj = explosiveProjectile;
			break;
		}
		if( inProj != null )
			return inProj;
		else
		{
			return normalProjectile;
		}
	}

}

public sealed class ProjectileSet : MonoBehaviour
{
	//--- muzzleflash ---
	public GameObject muzzleFlash;
	public GameObject abilityWeaponMuzzleFlash;


	public TypedProjectileGroup playerHumanProjectiles	= new TypedProjectileGroup();
	public TypedProjectileGroup playerAIProjectiles		= new TypedProjectileGroup();
	public TypedProjectileGroup enemyProjectiles		= new TypedProjectileGroup();
	public TypedProjectileGroup enemyBossProjectiles	= new TypedProjectileGroup();
	
	/// <summary>
	/// Unknown and unlisted owner types both use the player-human group.
	/// </summary>
	public GameObject GetProjectilePrefab( Weapon.OwnerType ownerType, WeaponDatabase.AmmoType projectileType )
	{
		
		switch( ownerType )
		{
			case Weapon.OwnerType.PlayerAI:
				return playerAIProjectiles.GetProjectilePrefab(projectileType);
			case Weapon.OwnerType.PlayerHuman:
				return playerHumanProjectiles.GetProjectilePrefab(projectileType);
			case Weapon.OwnerType.Enemy:
				return enemyProjectiles.GetProjectilePrefab(projectileType);
			case Weapon.OwnerType.EnemyBoss:
				return enemyBossProjectiles.GetProjectilePrefab(projectileType);
			case Weapon.OwnerType.Unknown:
				// fall backs to something valid for now...
				return playerHumanProjectiles.GetProjectilePrefab(projectileType);
			default:
				return playerHumanProjectiles.GetProjectilePrefab(projectileType);
				
		}
	}
	
	/// <summary>
	/// The ability flash is used only when isCraftWeapon is false and that flash is assigned;
	/// otherwise the standard flash is returned, even if it is null.
	/// </summary>
	public GameObject GetMuzzleFlash(bool isCraftWeapon = true)
	{
		if(!isCraftWeapon && abilityWeaponMuzzleFlash != null)
		{
			return abilityWeaponMuzzleFlash;
		}
		return muzzleFlash;
		
	}
}

public sealed class TargetMarker : MonoBehaviour, IPoolRecycleable
{
	/// <summary>
	/// Bit flags, so a marker can be tested against several types at once; the upper-case names are
	/// aliases sharing the lower values.
	/// </summary>
	public enum TargetType
	{
		NONE			=		0,
		Enemy			=		(1<<0), 	// 1
		Environment		=		(1<<1), 	// 2
		Player	 		=		(1<<2),		// 4
		Projectile		=		(1<<3),		// 8
		Civilian		=		(1<<4),		// 16
		FORCETARGETTEST	=		(1<<5),
		Pickup = (1<<6), NPCAlly = (1<<7),
		PLAYER = Player, PLAYER_AI = Player, ENEMY = Enemy, ENEMIES = Enemy, ENEMY_KINEMATIC = Enemy, ENVIRONMENT = Environment, DESTRUCTIBLE = Environment,
		/// <summary>
		/// Civilian, FORCETARGETTEST, Pickup and NPCAlly are not included, so a query for ALL is
		/// not a match on every bit.
		/// </summary>
		ALL				= 		(1<<0)+(1<<1)+(1<<2)+(1<<3)		// 15
	};
	
	private EnemyBaseController enemyController = null;
	public DestructibleGroup desGroup = null;			// for breakable objects that have TargetMarkers

	void IPoolRecycleable.PoolObject_Warmup()
	{
	}

	void IPoolRecycleable.PoolObject_Start()
	{
	}

	/// <summary>
	/// Pooled objects may be destroyed without OnDestroy, so the marker is removed from the manager
	/// here as well.
	/// </summary>
	void IPoolRecycleable.PoolObject_OnDestroy()
	{
		// Remove from TargetMarkerManager if this object is pooled AND gets destroyed.
		if(MonoSingletonAuto<TargetMarkerManager>.ValidInstance())
		{
			MonoSingletonAuto<TargetMarkerManager>.Instance.RemoveMarker( this );
		}
	}

	public Vector3			vOffset				= Vector3.zero;
	public string			targetName			= string.Empty;
	public Vector3			vScreenPos			= Vector3.zero;
	public Vector3			vWorldPos			= Vector3.zero;
	public Vector3			vWorldPosPrevious	= Vector3.zero;
	public bool				inActiveList		= false;		// indicates at a glance if this marker was valid during last *cover* game frame test.
	public bool				forceIntoActiveList = false;		// used for testing and explicit things like demo missions, etc.
	/// <summary>
	/// Set back to false by the manager each time it rebuilds the active set; a marker with a
	/// desGroup sets it true again in its next Update.
	/// </summary>
	public bool				mover				= true;
	public TargetType		targetType			= TargetType.ALL;
	public Rigidbody		rbody				= null;			// Set if this Target was explicitly set to be by center of mass.
	/// <summary>
	/// Nothing in these types reads or writes it.
	/// </summary>
	public float			flattenedDistance2	= 0;
	public bool				damageLevelEnvironmentType = false;

	public Vector3 GetPosition()
	{
		return vWorldPos;
	}
	public EnemyBaseController GetEnemyController()
	{
		return enemyController;
	}

	/// <summary>
	/// The manager stores markers in hash sets, so registering in both Start and OnEnable adds a
	/// marker only once.
	/// </summary>
	private void Start()
	{
		MonoSingletonAuto<TargetMarkerManager>.Instance.AddMarker(this);
	}
	
	private void Update()
	{
		if( rbody != null)
		{
			// Reads the Rigidbody again with GetComponent each frame; rbody only selects this
			// branch.
			vWorldPos = vOffset + GetComponent<Rigidbody>().worldCenterOfMass;
		}
		else
			vWorldPos = vOffset  + transform.position;

		if ( desGroup != null)
			mover = true;

		// Screen position and previous position are refreshed only while the marker is in the
		// active set.
		if(Camera.main != null && inActiveList)
		{
			vScreenPos = Camera.main.WorldToScreenPoint( vWorldPos);
			vScreenPos.z = 0.0f;
			vWorldPosPrevious = vWorldPos;                                        	// track this actual target. We used vWorldPos in a lastframe vectoring / projectile hit test
		}
	}
	
	private void OnDestroy()
	{
		if(MonoSingletonAuto<TargetMarkerManager>.ValidInstance())
		{
			MonoSingletonAuto<TargetMarkerManager>.Instance.RemoveMarker( this );
		}
		enemyController = null;
		desGroup = null;
		rbody = null;
	}

	private void OnDisable()
	{
		if(MonoSingletonAuto<TargetMarkerManager>.ValidInstance())
		{
			MonoSingletonAuto<TargetMarkerManager>.Instance.RemoveMarker( this );
		}
	}

	private void OnEnable()
	{
		MonoSingletonAuto<TargetMarkerManager>.Instance.AddMarker( this );
	}
	
	/// <summary>
	/// Gets or adds the marker and links it to the enemy, clearing any destructible link so that
	/// only one owner is set.
	/// </summary>
	public static TargetMarker AddTargetMarker(EnemyBaseController obj)
	{
		TargetMarker tm = Helper.GetOrAddComponent<TargetMarker>(obj.gameObject);
		tm.enemyController = obj;
		tm.desGroup = null;
		return tm;
	}
	
	public static TargetMarker AddTargetMarker(DestructibleGroup obj)
	{
		TargetMarker tm = Helper.GetOrAddComponent<TargetMarker> (obj.gameObject);
		tm.enemyController = null;
		tm.desGroup = obj;
		return tm;
	}

	public void SetPositioningByRigidBodyCentre()
	{
		rbody = GetComponent<Rigidbody>();
	}
	
}	// end TargetMarker CLASS

public sealed class TargetMarkerManager : MonoSingletonAuto<TargetMarkerManager>
{
	/// <summary>
	/// Every registered marker, whatever its visibility; the active set is rebuilt from it.
	/// </summary>
	public HashSet<TargetMarker> markerList = new HashSet<TargetMarker>();		// Reference of all TargetMarkers in the WORLD
	public HashSet<TargetMarker> listActiveTM = new HashSet<TargetMarker>();	// List of TargetMarkers valid for this game frame view camera.
	
	public bool debugDrawInactive = false;
	public bool debugDrawActive = false;
	public bool debugRender = false;
	
	/// <summary>
	/// New markers join both sets right away and count as active until the next rebuild decides
	/// otherwise.
	/// </summary>
	public void AddMarker( TargetMarker marker )
	{
		if(!markerList.Contains(marker))
		{
			markerList.Add(marker);
		}
		if(!listActiveTM.Contains(marker))
		{
			listActiveTM.Add(marker);
			marker.inActiveList = true;
		}
	}
	
	public void RemoveMarker( TargetMarker marker )
	{
		markerList.Remove( marker );
		listActiveTM.Remove(marker);
	}

	/// <summary>
	/// For ALL this returns the manager's own active set rather than a new one; other types get a
	/// new set of markers sharing any bit, so Enemy | Player matches markers of either type.
	/// </summary>
	public static HashSet<TargetMarker> GetTargetMarkerList(TargetMarker.TargetType targetType = TargetMarker.TargetType.ALL)
	{
		if(targetType == TargetMarker.TargetType.ALL)
		{
			return MonoSingletonAuto<TargetMarkerManager>.Instance.listActiveTM;
		}
		HashSet<TargetMarker> list = new HashSet<TargetMarker>();
		foreach (TargetMarker marker in MonoSingletonAuto<TargetMarkerManager>.Instance.listActiveTM)
		{
			if((marker.targetType&targetType) > 0)
				list.Add (marker);
		}
		
		return list;
	}
	
	/// <summary>
	/// Rebuilds the active set: with no camera every marker becomes active, otherwise a marker must
	/// be on screen, within range and in front of the camera unless forceIntoActiveList is set.
	/// </summary>
	public void ProcessCoverPointActiveMarkers(Camera viewCam)
	{
		listActiveTM.Clear();
		
		if(viewCam == null)
		{
			listActiveTM.UnionWith( markerList );
			return;
		}
		
		Camera cam = viewCam;
		Vector3 position = cam.transform.position;
		
		// Compared against the squared distance, so the effective range is 30 units: a marker 20
		// units away (400) is kept, one 31 units away (961) is dropped.
		float maxDistance = 900f;
		float screenWidth = Screen.width;
		float screenHeight = Screen.height;
		
		Vector3 adjustedVector = Vector3.zero;
		Vector3 normalizedVector = Vector3.zero;
		Vector3 fwd = cam.transform.forward;
		
		Vector3 objectPosition = Vector3.zero;
		foreach (TargetMarker marker in MonoSingletonAuto<TargetMarkerManager>.Instance.markerList)
		{
			marker.inActiveList = false;
			marker.mover = false;
			
			objectPosition = marker.GetPosition();
			marker.vScreenPos = cam.WorldToScreenPoint(objectPosition);
			marker.vScreenPos.z = 0.0f;
			
			if(!marker.forceIntoActiveList)
			{
				if(marker.vScreenPos.x < 0 || marker.vScreenPos.x > screenWidth)
					continue;
				if(marker.vScreenPos.y < 0 || marker.vScreenPos.y > screenHeight)
					continue;
				
				adjustedVector = objectPosition - position;
				if(adjustedVector.sqrMagnitude > maxDistance)
					continue;
				
				normalizedVector = adjustedVector;
				// The front test ignores height, so only the horizontal direction decides it; it
				// also drops points behind the camera whose projected screen position can fall
				// inside the bounds.
				normalizedVector.y = 0;
				normalizedVector.Normalize();
				
				if(Vector3.Dot(fwd, normalizedVector) < 0)
					continue;
			}
			
			listActiveTM.Add(marker);
			marker.inActiveList = true;
			marker.vWorldPosPrevious = marker.vWorldPos;                                          // track this actual target. We used vWorldPos in a lastframe vectoring / projectile hit test
		}
	}
	
	#region Unity lifecycle
	/// <summary>
	/// Registers a level exit listener that clears both sets, so no marker from the previous level
	/// stays registered.
	/// </summary>
	public void Awake()
	{
		ZALVATIA.EventSet.EventDelegate parameterizedOnLevelExit = delegate(MonoBehaviour obj, System.EventArgs args)
		{
			OnLevelExit();
		};
		EventManager.AddListener("OnLevelExit", parameterizedOnLevelExit);
	}
	
	private void OnLevelExit() 
	{
		markerList.Clear();
		listActiveTM.Clear();
	}

	
	private void Update()
	{
	}
	#endregion Unity lifecycle
}	// end TargetMarkerManager CLASS
#endregion

using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Deals damage once per enable, on the first Update that finds a main camera.
/// </summary>
public sealed class SplashDamage : MonoBehaviour 
{
	public float				radius = 0.0f;
	public float				radiusOuter = 0.0f;
	public bool					willHitPlayer = true;
	public bool					willHitEnemies = true;
	public bool					willHitEnvironment = true;		
    public WeaponDatabase.WeaponType weaponSourceType = WeaponDatabase.WeaponType.Undefined;
	
	/// <summary>
	/// Set only through SetSplashDamage.
	/// </summary>
	private	float				damageSplash = 0.0f;	// Private because of online damage scaling
	
	private	TargetMarker.TargetType targetType = TargetMarker.TargetType.NONE;

    // Was originally meant as a way to apply a different amount of damage to players as compared to splash damage for Molotov and Grenade. However there are issues with sync resulting in some players taking damage and some not at different stages of an event!
    public float damagePlayers = 0.0f;
	
	private	bool				doneHits = false;
	
	public DamageHandler		attackHandler = null;
   
   	private	float				modifiedRadius = 0.0f;
	private	float				modifiedRadiusOuter = 0.0f;

    public void SetSplashDamage(float newSplashDamage)
    {
        damageSplash = newSplashDamage;
    }
    public void SetTargetType(TargetMarker.TargetType target)
    {
        targetType = target;
    }

    public Weapon.AttackSource attackSource { get; set; }
    public int ownerWeaponID { get; set; }             //This is the TeamMgr weaponId, not any sort of mpTypeId
	public Weapon.OwnerType ownerType { get; set; }
	public bool isVehicle { get; set; }
	
	/// <summary>
	/// Resetting doneHits lets pooled instances splash again when reused. The target mask is
	/// rebuilt from the flags, replacing any earlier SetTargetType.
	/// </summary>
	private void OnEnable()
	{
		doneHits = false;

		targetType = TargetMarker.TargetType.NONE;
		targetType |= (willHitPlayer)		?	TargetMarker.TargetType.PLAYER				:	TargetMarker.TargetType.NONE;
		targetType |= (willHitEnemies)		?	TargetMarker.TargetType.ENEMIES				:	TargetMarker.TargetType.NONE;
		targetType |= (willHitEnvironment)	?	TargetMarker.TargetType.DESTRUCTIBLE		:	TargetMarker.TargetType.NONE;
		
		if (attackHandler == null)
		{
			attackHandler = new DamageHandler();
		}
		
		// if this is a pooled object, find the pool prefab so the ownerType is accessible
		PoolObject pObj = gameObject.GetComponent<PoolObject>();
		// Pooled copies take ownerType from their pool prefab.
		if (pObj != null && pObj.GetPrefab() != null)
		{
			SplashDamage SPLashBase = pObj.GetPrefab().GetComponent<SplashDamage>();
			if (SPLashBase != null)
			{
				this.ownerType = SPLashBase.ownerType;
			}
		}
		
		// Enemy radii are used as authored. All other owners get them scaled by the
		// SplashDamageSize stat.
		if (ownerType == Weapon.OwnerType.Enemy || ownerType == Weapon.OwnerType.EnemyBoss)
		{
			modifiedRadius = this.radius;
			modifiedRadiusOuter = this.radiusOuter;
		}
		else
		{
			modifiedRadius = MonoSingletonAuto<MetaAbilityManager>.Instance.ModifyStat(this.radius, "SplashDamageSize", true, null, null);
			modifiedRadiusOuter = MonoSingletonAuto<MetaAbilityManager>.Instance.ModifyStat(this.radiusOuter, "SplashDamageSize", true, null, null);			
		}
	}
	
	// Update is called once per frame
	public void Update() 
	{
		Camera activeCamera = Camera.main;
		
		if (activeCamera == null)
		{
			// doneHits stays false, so the splash is retried on the next frame.
			return;
		}
		
		Vector3 splasherPos = gameObject.transform.position;
		float distanceAdjust = 2.0f;	// Modifier between 0-1 means we're making the radius smaller
		// With distanceAdjust 2 the scale is 0.25, so distance along the view counts half. A
		// target 4 units ahead counts as 2.
		float splashDistScale = 1.0f / (distanceAdjust * distanceAdjust);
		
		if (!doneHits)
		{
			// The damage string is parsed only while the handler's string is empty. A reused
			// handler keeps its first parse, even if damageSplash changed.
			if (attackHandler != null && attackHandler.damageString == string.Empty)
			{
				string damageStr = "EXPLOSIVE=" + damageSplash + " explosive_ON";
				
                // update for the fact player is not the only thing that can damaged by splash damage anymore
				damageStr = MonoSingletonAuto<MetaAbilityManager>.Instance.ModifySplashDamageString(damageStr, this);
				
				attackHandler.ParseAttacker(damageStr, null);
				attackHandler.ParseConditionStrings();
				
			}
			
			doneHits = true;	// Dont splash again until next call
			
			// sanity check
			if (modifiedRadiusOuter < modifiedRadius)
			{
				// Keeps the falloff band from going negative.
				modifiedRadiusOuter = modifiedRadius;
			}
			
			float outerRadiusDif = modifiedRadiusOuter - modifiedRadius;
			
			// no explosion damage for player in pvp
			if (this.ownerType == Weapon.OwnerType.PlayerAI)
			{
				// A PlayerAI owner never hits PLAYER_AI markers.
				targetType &= ~TargetMarker.TargetType.PLAYER_AI;
			}
			
			// sense all objects/terrain in Splash Damage Radius
			HashSet<TargetMarker> markerList = TargetMarkerManager.GetTargetMarkerList(targetType);
			List<TargetMarker> hitList = new List<TargetMarker>();
		
			Vector3 viewDir = splasherPos - Camera.main.transform.position;		// viewing from camera angle
			// Flattened to the horizontal. With the camera straight overhead, Normalize yields
			// zero, and all distance counts as flat.
			viewDir.y = 0.0f;
			viewDir.Normalize();
			
			foreach (TargetMarker thisTarget in markerList)
			{
				if (thisTarget != null)
				{
					
					Transform thisTransform = thisTarget.transform;

					float distanceToTarget	= Vector3.Dot(thisTransform.position - splasherPos, viewDir);
					Vector3 flatDistance	= ((thisTransform.position - splasherPos) - viewDir * distanceToTarget);
					
					// Squared distance, stored on the marker and reused by the damage loop below.
					thisTarget.flattenedDistance2 = splashDistScale * distanceToTarget * distanceToTarget + flatDistance.sqrMagnitude;
					
					if (thisTarget.flattenedDistance2 <= modifiedRadiusOuter * modifiedRadiusOuter)
					{
						hitList.Add(thisTarget);
					}
				}
			}
			
			foreach (TargetMarker target in hitList)
			{
				Transform targetTransform = target.transform;
				
				if (targetTransform.gameObject == null)
				{
					continue;
				}
				
				float flatDistance = Mathf.Sqrt(target.flattenedDistance2);
				float damageDist = 1.0f;
				
				if (outerRadiusDif > 0.0f)
				{
					// Example: radius 2, outer 6, distance 4 gives 1 - 2/4 = 0.5. Full damage
					// inside radius 2, zero at 6.
					damageDist = 1.0f - Mathf.Clamp((flatDistance - modifiedRadius) / outerRadiusDif, 0.0f, 1.0f);
				}
					
				CharController cCtrl = targetTransform.gameObject.GetComponent<CharController>();

				if (cCtrl != null)
				{
					HitInfo thisSplashHit = new HitInfo();
					thisSplashHit.hitPoint = cCtrl.GetHeadPos();
					thisSplashHit.attackDamageHandler = attackHandler;
					thisSplashHit.receiverDamageHandler = cCtrl.damageHandlerRef;
					thisSplashHit.SetDamage(damageDist * damageSplash);

					// Player targets: a positive damagePlayers replaces damageSplash, a negative
					// value skips them, and zero keeps damageSplash.
					if ((cCtrl.GetCharacterTypeMask() & (int)BasicActor.CharacterType.Player) > 0)
					{
						if (this.damagePlayers > 0)
						{
							thisSplashHit.SetDamage(damageDist * this.damagePlayers);
						}
						else if (this.damagePlayers < 0)
						{
							continue;	// Do not damage players!
						}
						else
						{
							thisSplashHit.SetDamage(damageDist * damageSplash);
						}

						
						// Player-owned splashes never hit player characters, whatever
						// damagePlayers says.
						if (this.ownerType == Weapon.OwnerType.PlayerAI || this.ownerType == Weapon.OwnerType.PlayerHuman)		// No explosion damage vs player in pvp
						{
							continue;
						}
					}
					
					thisSplashHit.damageType = HitInfo.DamageType.Explosion;
					thisSplashHit.attackSource = this.attackSource;
					thisSplashHit.weaponType = weaponSourceType;
					thisSplashHit.attackingObject = this;
					thisSplashHit.ownerWeaponID = this.ownerWeaponID;
					cCtrl.Hit(thisSplashHit);
				
					WeaponStatManager.RegisterExplosionHit(thisSplashHit);
				}
				else
				{
					DamageLevel[] damageCtrlComponents = targetTransform.gameObject.GetComponentsInChildren<DamageLevel>();
					
					// Only the first DamageLevel in the target's hierarchy receives the hit.
					if (damageCtrlComponents != null && damageCtrlComponents.Length > 0 && damageCtrlComponents[0] != null)
					{		
						float thisSplashDamage = damageDist * damageSplash;
						
						HitInfo thisHit = new HitInfo();
						thisHit.attackingObject = this;
						thisHit.receivingCollider = damageCtrlComponents[0].GetComponent<Collider>();
						thisHit.hitPoint = targetTransform.position;
						thisHit.hitNormal = Vector3.up;
						thisHit.ignoreHit = false;
						thisHit.attackSource = attackSource;
						thisHit.weaponType = weaponSourceType;
						thisHit.ownerWeaponID = ownerWeaponID;
						thisHit.attackDamageHandler = attackHandler;
						thisHit.SetDamage(thisSplashDamage);
						damageCtrlComponents[0].SendMessage("Hit", thisHit, SendMessageOptions.DontRequireReceiver);
						WeaponStatManager.RegisterExplosionHit(thisHit);
					}
				}
			}
		}
	}
}

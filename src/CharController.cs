/*
 * Drives one animated character: it holds a bit mask of character kinds, a one- or two-slot weapon
 * rig, cached skeleton bones, a steering destination, an outline glow, crowns and the
 * hit-to-damage-to-score path. Start fetches the Animator and Health components and pushes the
 * weapon animation set, then each Update checks whether the character has been on screen, caches
 * the Animator states and ticks the logic controller. Hit runs ApplyHitDamage, which changes
 * health, shows HUD popups, and on the transition into death calls GetScore, OnDeath and the death
 * HUD. Subclasses override the virtual hooks such as CanBeHit, GetScore, OnDeath and IsDead.
 */
using UnityEngine;
using System.Collections.Generic;

public class CharController : MonoBehaviour, IPauseable
{
	/// <summary>
	/// Each value is a separate bit, so several kinds can be OR-ed together into charMask and
	/// tested with a bitwise AND.
	/// </summary>
	public enum CType
	{
		None			    = 0x0,
		MainPlayer 			= 0x1,
		SideKick	  		= 0x2,
		Enemy 				= 0x4,
		ActiveEnemy 		= 0x8,
		Cop					= 0x10,
		Crew				= 0x20,
		Civilian			= 0x40,
		Boss				= 0x80,
		Dog					= 0x100,
		Female				= 0x200,
		Male				= 0x400,
		Dead				= 0x800,
		Armoured			= 0x1000,
		NonArmoured			= 0x2000,
		EnemyCrew           = 0x4000,
		Ally				= 0x8000,
        SpecialEvent        = 0x10000,
	};

	public enum EventSpecialTarget
	{
        None,
        Special,
        RaidBoss,
    };

    private Material glowMaterial;

	/// <summary>
	/// Ticked once per frame from Update after the Animator states are cached; Hit also reads its
	/// logic mode into onHitState.
	/// </summary>
	public LogicControllerBase			logicController					= new LogicControllerBase();
	private Color						glowColor						= new Color(1.0f, 0.0f, 0.0f, 0.5f);
	public AnimatorStateInfo			currentBaseState;
	public Transform[]					weapon;
	
	public Animator						anim;
	public AnimatorStateInfo 			nextBaseState;
	protected bool						weaponDetached 					= false;
	
	public List<Transform>				prop							= new List<Transform>();
	public Health						healthComponent;

	public EventSpecialTarget			eventSpecialTarget				= EventSpecialTarget.None;
	/// <summary>
	/// Stored through specialTargetTime: any value of 0 or more means true, so setting true resets
	/// the time to 0 and setting false stores -1.
	/// </summary>
	public bool							specialTarget					{ get { return specialTargetTime >= 0; } set { specialTargetTime = value ? 0.0f : -1.0f; } }
	protected float						specialTargetTime				= -1.0f;

	

	private bool flaggedForRemoval								= false;
	
	/// <summary>
	/// Blend value sent to the Animator's AnimSet float: 0 for machine guns, 1 for handguns (see
	/// SetAnimSet).
	/// </summary>
	public float												animSet;
	private int 												charMask;
	protected Transform											transformLeftFoot;
	protected Transform											transformRightFoot;
	private bool												hasDestination;
	private Vector3												destination;
	private Vector3												destRotation;
    /// <summary>
    /// Hashed once for the whole class so InitWeaponAnimSet does not hash the parameter name on
    /// every call.
    /// </summary>
    protected static int										animSetID										= Animator.StringToHash("AnimSet");
    protected Transform											headBone;
	private Transform											neckBone;
	private Transform											gameRootBone;
	public GameObject											targetHUD;
	/// <summary>
	/// Latches to true the first time CheckVisibility finds the character on screen and is never
	/// set back to false here.
	/// </summary>
	protected bool												beenSeen						= false;
	protected Vector3											viewPos;
	public AIBrain												aiBrain;
	public WeaponProjectile[]									weaponProjectile				{ get; set; }
	public bool													HasDestination					{ get { return hasDestination; } private set { hasDestination = value; } }
	public bool													trackSpawnPoint					= true;
	public CharBaseSpawn										spawnNode						{ get; protected set; }
	protected int												onHitState						= -1;
	private Transform 											crownInstance;
	private Transform 											crownPersonal;
	private Transform 											crownCartel;
	public int													CharMask						{ get { return charMask; } set { charMask = value; } }
	public float 												GetHealth()										{ return healthComponent.health; }
	public DamageHandler										damageHandlerRef				{ get; set; }

    /// <summary>
    /// Drops references to the logic controller, weapons, props and other objects when the
    /// component is destroyed.
    /// </summary>
    void OnDestroy()
    {
        logicController = null;
        glowMaterial = null;
        weaponProjectile = null;
        weapon = null;
        prop = null;
        spawnNode = null;
        aiBrain = null;
        damageHandlerRef = null;
    }

    /// <summary>
    /// InitWeaponAnimSet runs last, so an animSet chosen before Start reaches the Animator as soon
    /// as the Animator is found.
    /// </summary>
    protected virtual void Start ()
	{
		anim							= gameObject.GetComponent<Animator>();
		healthComponent					= gameObject.GetComponent<Health>();
		hasDestination					= false;
		
		InitWeaponAnimSet();
    }
	
	protected virtual void Update ()
	{
		// The on-screen check runs before the Animator states are cached and before the logic
		// controller ticks.
		CheckVisibility();

		if (anim)
		{
			currentBaseState			= anim.GetCurrentAnimatorStateInfo(0);
			nextBaseState				= anim.GetNextAnimatorStateInfo(0);
		}
		logicController.UpdateController();
	}

	public virtual void OnPause(bool doPause)
	{
		// A disabled MonoBehaviour gets no Update calls, so pausing freezes the visibility check,
		// the Animator state caching and the logic controller together.
		enabled = !doPause;
	}

	public bool hasBeenSeen()
	{
		return beenSeen;
	}

	public bool IsFlaggedForRemoval()
	{
		return flaggedForRemoval;
	}

	public void SetFlaggedForRemoval()
	{
		flaggedForRemoval = true;
	}

	public void ClearFlaggedForRemoval()
	{
		flaggedForRemoval = false;
	}

	public bool IsBoss()															{ return (charMask & (int)CType.Boss) > 0; }
	/// <summary>
	/// Sets or clears only the Boss bit and leaves every other kind flag in charMask unchanged; the
	/// Civilian and Female setters below work the same way.
	/// </summary>
	public void SetIsBoss(bool setIsBoss)											{ if(setIsBoss) charMask |= (int)CType.Boss; else charMask &= ~(int)CType.Boss; }
	public bool IsCivilian() 														{ return (charMask & (int)CType.Civilian) > 0; }
	public void SetIsCivilian(bool setIsCivilian)									{ if(setIsCivilian) charMask |= (int)CType.Civilian; else charMask &= ~(int)CType.Civilian; }
	public virtual bool IsFemale()													{ return (charMask & (int)CType.Female) > 0; }
	public void SetIsFemale(bool setIsFemale)										{ if(setIsFemale) charMask |= (int)CType.Female; else charMask &= ~(int)CType.Female; }
	
	public virtual void GetScore(HitInfo hitInfo)
	{
	}

	public virtual int GetCharacterTypeMask()
	{
		return charMask;
	}

	private void SetHeadScale(float scale)
	{
		if(headBone != null)
		{
			headBone.localScale = new Vector3(scale, scale, scale);			
		}
	}

	/// <summary>
	/// Lazily picks a material that has an _OutlineColor property, reading renderer.materials so
	/// per-instance materials are changed rather than shared ones. The break ends only the scan of
	/// the current renderer's materials, so a matching material on a later renderer replaces the
	/// earlier pick.
	/// </summary>
	private void GetGlowMaterial()
	{
		if(glowMaterial == null)
		{
			Renderer[] rendererComponents = gameObject.GetComponentsInChildren<Renderer>();
			foreach(Renderer renderer in rendererComponents)
			{
				foreach(Material mat in renderer.materials)
				{
                    if (mat.HasProperty("_OutlineColor"))
					{
						glowMaterial = mat;
						break;
					}
				}
			}
		}
	}

	/// <summary>
	/// Special, or the debug force-on option, adds an overhead marker and the SpecialEvent bit and
	/// drops Boss. RaidBoss only drops Boss. Any other value removes the marker and the
	/// SpecialEvent bit.
	/// </summary>
	public void InitEventSpecialTarget(EventSpecialTarget targetType)
	{
		eventSpecialTarget = targetType;
		if(targetType == EventSpecialTarget.Special || HUD_DebugOptions.Instance.forceSpecialEnemiesOn)
		{
			EnemyManager.CreateSpecialEventTargetHUD(gameObject, Vector3.zero);
			charMask |= (int)CType.SpecialEvent;
			charMask &= ~(int)CType.Boss;
		}
		else if(targetType == EventSpecialTarget.RaidBoss)
		{
			charMask &= ~(int)CType.Boss;
		}
		else
		{
			EnemyManager.RemoveTargetHUD(this);
			charMask &= ~(int)CType.SpecialEvent;
		}
	}

	/// <summary>
	/// The outline turns yellow when the character is made a special target and red otherwise,
	/// always at half alpha.
	/// </summary>
	public void InitSpecialTarget(bool isSpecial)
	{
		specialTarget = isSpecial;
		GetGlowMaterial();
		if(glowMaterial != null)
		{
			Color glowCol						= glowColor;
			if(specialTarget)
			{
				glowCol							= Color.yellow;
			}
			else if(isSpecial)
			{
				glowCol							= Color.white;
			}
			else
			{
				glowCol							= Color.red;
			}
			glowCol.a							= 0.5f;
			glowMaterial.SetColor("_OutlineColor", glowCol);
		}
	}

	public void SetGlowColour(Color c)
	{
		GetGlowMaterial();
		if(glowMaterial != null)
		{
			glowMaterial.SetColor("_OutlineColor", c);
		}
	}

	/// <summary>
	/// Unlike SetGlowColour, this colours every outline material on every child renderer instead of
	/// the single cached one.
	/// </summary>
	public void SetGlowColourMulti(Color c)
	{
		Renderer[] rendererComponents			= gameObject.GetComponentsInChildren<Renderer>();
		foreach(Renderer renderer in rendererComponents)
		{
			foreach(Material mat in renderer.materials)
			{
                if (mat.HasProperty("_OutlineColor"))
				{
					mat.SetColor("_OutlineColor", c);
				}
			}
		}
	}

	/// <summary>
	/// The margin applies only on the viewport x axis, while y must lie strictly between 0 and 1.
	/// Example: 0.01 needs 0.01 &lt; x &lt; 0.99; -0.1 widens the range to -0.1 &lt; x &lt; 1.1.
	/// The computed point is also stored in viewPos.
	/// </summary>
	private bool OnScreen(float yBorder)
	{
		if(Camera.main != null && transform != null)
		{
			viewPos				= Camera.main.WorldToViewportPoint(transform.position);
			return (viewPos.x > yBorder && viewPos.x < 1.0f-yBorder && viewPos.y > 0 && viewPos.y < 1.0f);
		}

		return false;
	}

	protected void CheckVisibility()
	{
		if(!beenSeen)
		{
			// The small positive margin means a character must be slightly inside the left and
			// right edges before it counts as seen.
			if(OnScreen(0.01f))
			{
				beenSeen		= true;
				if(specialTarget)
				{
					// Because beenSeen latches, this audio event is posted at most once per
					// character, and only if it was already a special target when first seen.
					Fabric.EventManager.Instance.PostEvent("Hud/Timed_Enemy_Appear", gameObject);
				}
			}
		}
	}

	protected bool CheckStillVisible()
	{
		// The negative margin lets the character drift 10% past the left and right screen edges
		// and still count as visible.
		return (OnScreen(-0.1f));
	}

	public virtual void SetWeapon(Transform weaponToAttach)
	{
		SetWeaponI(weaponToAttach, 0);
	}

	public virtual void SetWeapon2(Transform weaponToAttach)
	{
		SetWeaponI(weaponToAttach, 1);
	}

	/// <summary>
	/// Both arrays are replaced by fresh two-slot arrays whenever either is null or shorter than
	/// two, which drops any earlier entries. The index therefore has to be 0 or 1. A null weapon is
	/// ignored, and the projectile is tagged with the enemy owner type and this character's current
	/// type mask.
	/// </summary>
	protected void SetWeaponI(Transform weaponToAttach, int i)
	{
		if(weaponToAttach != null)
		{
			if(weapon == null || weapon.Length < 2)
			{
				weapon					= new Transform[2];
			}
			if(weaponProjectile == null || weaponProjectile.Length < 2)
			{
				weaponProjectile		= new WeaponProjectile[2];
			}
			weapon[i]					= weaponToAttach;
			
			AttachWeaponToPropBone(i, weapon[i]);
			
			weaponProjectile[i]			= weapon[i].GetComponent<WeaponProjectile>();
			if(weaponProjectile[i])
			{
				weaponProjectile[i].ownerType = Weapon.OwnerType.Enemy;
				weaponProjectile[i].ownerTypeMask = GetCharacterTypeMask();
				weaponProjectile[i].weaponIndex = i;
			}
		}
	}
	
	/// <summary>
	/// Index 0 and 1 parent to the right and left hand prop bones, 2 and 3 to the right and left
	/// palms, and any other index keeps the current parent. If the named bone is not found the
	/// search returns null, which unparents the weapon. In every case the weapon is activated and
	/// its local transform is reset to the bone's origin at unit scale.
	/// </summary>
	public void AttachWeaponToPropBone(int i, Transform weaponT)
	{
		if(i == 0)
		{
			Transform t			= SearchHierarchyForBone(transform, "R_Hand_Prop");
			weaponT.parent		= t;
		}
		else if(i == 1)
		{
			Transform t			= SearchHierarchyForBone(transform, "L_Hand_Prop");
			weaponT.parent		= t;
		}
		else if(i == 2)
		{
			Transform t			= SearchHierarchyForBone(transform, "R_Palm");
			weaponT.parent		= t;
		}
		else if(i == 3)
		{
			Transform t			= SearchHierarchyForBone(transform, "L_Palm");
			weaponT.parent		= t;
		}

		weaponT.gameObject.SetActive(true);
		weaponT.localPosition	= new Vector3(0f,0f,0f);
		weaponT.localRotation	= Quaternion.identity;
		weaponT.localScale		= new Vector3(1f, 1f, 1f);
	}

	public Transform GetWeapon()
	{
		if(weapon != null && weapon.Length > 0)
		{
			return weapon[0];
		}
		return null;
	}
	
	public WeaponProjectile GetWeaponProjectile()
	{
		return weaponProjectile[0];
	}
	
	/// <summary>
	/// Runs once per character because of weaponDetached. Each weapon stops firing, is moved into
	/// the enemy partition and gets a Rigidbody and a capsule collider so it falls as a physics
	/// object.
	/// </summary>
	public void DetachWeapon()
	{
		if(!weaponDetached && weapon != null)
		{
			for(int i = 0; i < weapon.Length; i++)
			{
				if(weapon[i] != null)
				{
					if(weaponProjectile[i] != null)
						weaponProjectile[i].StopFire();
					SceneManager.AddToPartition(weapon[i], PartitionID.Enemy);
					weapon[i].gameObject.AddComponent<Rigidbody>();
					// direction 2 aligns the capsule with the weapon's local Z axis: 1 unit long,
					// radius 0.1, centred 0.1 forward.
					CapsuleCollider cc = weapon[i].gameObject.AddComponent<CapsuleCollider>();
					cc.center = new Vector3(0.0f, 0.0f, 0.1f);
					cc.radius = 0.1f;
					cc.height = 1.0f;
					cc.direction = 2;
					weapon[i].gameObject.layer = LayerMask.NameToLayer("Enemy");
				}
			}

			weaponDetached = true;
		}
	}

	public void SetWeaponSkillActive(bool bActive)
	{
		for(int i = 0; i < weapon.Length; i++)
		{
			if(weapon[i] != null && weaponProjectile[i] != null)
			{
				weaponProjectile[i].SkillBoostActive = bActive;
                // When the skill boost ends and the clip is at or above the infinite-ammo size,
                // the clip is reset to normal capacity and reloaded so the boosted count does not
                // carry over.
                if(weaponProjectile[i].GetCurrentClipAmmo() >= WeaponDatabase.INFINITE_AMMO_CLIP_SIZE && !bActive)
                {
                    weaponProjectile[i].SetCurrentClipAmmo(weaponProjectile[i].GetClipCapacity(false, true));
                    weaponProjectile[i].Reload();
                }
            }
		}
	}

    /// <summary>
    /// Bone lookups are cached after the first successful search; while the bone is missing, every
    /// call searches the hierarchy again.
    /// </summary>
    public Transform GetNeck()
    {
		if(neckBone == null)
		{
			neckBone = SearchHierarchyForBone(transform, "Neck");
        }
		return neckBone;
    }

	public Transform GetHead()
	{
		if(headBone == null)
		{
			headBone = SearchHierarchyForBone(transform, "Head");
		}
		return headBone;		
	}

	public Transform GetGameRoot()
	{
		if(gameRootBone == null)
		{
			gameRootBone = SearchHierarchyForBone(transform, "GameRoot");
		}
		return gameRootBone;		
	}

	public Vector3 GetGameRootPos()
	{
		if(GetGameRoot())
		{
			return GetGameRoot().position;
		}
		return Vector3.zero;
	}

	public Vector3 GetHeadPos()
	{
		if(GetHead())
		{
			return GetHead().position;
		}
		return Vector3.zero;		
	}

	/// <summary>
	/// Depth-first, pre-order search by exact name, starting with the given transform itself. The
	/// first match in child order wins, and null is returned if no transform in the subtree has
	/// that name.
	/// </summary>
	public Transform SearchHierarchyForBone(Transform current, string name)
	{
		if(current.name == name)
		{
			return current;
		}
		else
		{
			for(int i = 0; i < current.childCount; i++)
			{
				Transform t = SearchHierarchyForBone(current.GetChild(i), name);
				if(t != null)
				{
					return t;
				}
			}
		}
		return null;
	}

	public virtual bool CanBeHit(bool Explosion = false)
	{
		return true;
	}

	/// <summary>
	/// With percentageAdjust the amount is a fraction of MaxHealth: 0.25 of 200 gives +50 health.
	/// The new value is clamped with an upper bound of MaxHealth before SetHealth is called.
	/// </summary>
	public void ApplyHealthAdjustment(float adjustAmount, bool percentageAdjust = false)
	{
		if(!healthComponent)
		{
			return;
		}

		float diff = adjustAmount;
		float currentMaxHealth = healthComponent.MaxHealth;
		if(percentageAdjust)
		{
			diff = currentMaxHealth*adjustAmount;
		}

		float newHealth = Mathf.Clamp(healthComponent.health + diff, diff, currentMaxHealth);
		healthComponent.SetHealth(newHealth);
	}

    public static bool ApplyHealthAdjust(CharController charController, float adjustAmount)
    {
        //percentage adjust if less than one
        bool percentageAdjust = adjustAmount < 1;
        charController.ApplyHealthAdjustment(adjustAmount, percentageAdjust);
        return true;
    }

    public virtual void DoAmmoSwap()
    {

    }

    /// <summary>
    /// An override of 1 or more sets every projectile's clip to its truncated value (2.7 becomes
    /// 2), otherwise each projectile reloads. The result is true if at least one projectile slot
    /// was filled.
    /// </summary>
    public static bool ApplyReloadSkill(CharController charController, float fClipOverride)
    {
        bool bResult = false;
        for(int i = 0; i < charController.weaponProjectile.Length; i++)
        {
            if (charController.weaponProjectile[i] != null)
            {
                if (fClipOverride >= 1)
                {
                    int nClipOverride = (int)fClipOverride;
                    charController.weaponProjectile[i].SetCurrentClipAmmo(nClipOverride);
                }
                else
                {
                    charController.weaponProjectile[i].Reload();
                }
               bResult = true;
            }
        }

        return bResult;
    }

	/// <summary>
	/// The attacker's damage handler can rescale the damage against the receiver's handler. The
	/// returned value is the damage actually passed to Health, which is also written back into
	/// hitinfo.
	/// </summary>
	public float ApplyHitDamage(HitInfo hitinfo)
	{
		float dmgVal = 0.0f;
		if(healthComponent)
		{
			//set the receiver dmg handler if needed
			if (hitinfo.receiverDamageHandler == null)
			{
				hitinfo.receiverDamageHandler = damageHandlerRef;
			}

			if (hitinfo.receiverDamageHandler != null && hitinfo.receiverDamageHandler != null && hitinfo.attackDamageHandler != null)
			{
				// The recomputed damage replaces the hit's damage before it is read back below,
				// and a critical hit reported by the receiver handler adds the CriticalHit flag.
				float newDmg = hitinfo.attackDamageHandler.ApplyToReceiver(hitinfo.receiverDamageHandler);
				hitinfo.SetDamage(newDmg);
				if (hitinfo.receiverDamageHandler.hasArmour)
				{
					//show the shield whenever the receiver has armour
					healthComponent.FlashShield();
				}
				if (hitinfo.receiverDamageHandler.criticalHit)
					hitinfo.damageType |= HitInfo.DamageType.CriticalHit;
			}

			dmgVal = hitinfo.GetHitDamage();

			if (hitinfo.IsOneHitKill())
			{
				hitinfo.damageType = HitInfo.DamageType.OneHitKill;
				// Scaling current health by 1000 makes the damage far exceed what is left; for
				// example 40 health becomes 40000 damage.
				dmgVal = healthComponent.health * 1000.0f;
			}

			hitinfo.SetDamage(dmgVal);
			DisplayDamageHUD(hitinfo);

			// Dead state is sampled before and after the damage so scoring, OnDeath and the death
			// HUD run only on the hit that causes the death, not on later hits to a corpse.
			bool originalDeadStatus = healthComponent.IsDead();

			healthComponent.SetDamage(dmgVal);

			if (healthComponent.IsDead() && !originalDeadStatus)
			{
				hitinfo.hitKill = true;
				GetScore(hitinfo);
				OnDeath(hitinfo);
				DisplayDeathHUD(hitinfo);
			}

			// Applies to a Crew_Slot0 hit with no damage-type flags, or to a hit whose type is
			// exactly HeadShot. Health here is read after the damage, so the callback fires only
			// when the damage is positive and the target still has health left.
			if ((hitinfo.attackSource == Weapon.AttackSource.Crew_Slot0 && (hitinfo.damageType == 0)) || (hitinfo.damageType == HitInfo.DamageType.HeadShot))
			{
				float deathdmgval = Mathf.Min(dmgVal, healthComponent.health);
				deathdmgval = Mathf.Clamp(deathdmgval, 0.0f, deathdmgval);
				if (deathdmgval > 0.0f)
				{
					Player.EnemyDamageCallback(dmgVal);
				}
			}
		}
		return dmgVal;
	}

	/// <summary>
	/// The damage type is compared for exact equality, so a critical or headshot hit that also
	/// carries other flags shows no popup. The popup sits 0.4 units above the head, the struck
	/// collider, or the hit point as a fallback.
	/// </summary>
	private void DisplayDeathHUD(HitInfo hitinfo)
	{
		if (hitinfo.damageType == HitInfo.DamageType.CriticalHit || hitinfo.damageType == HitInfo.DamageType.OneHitKill)
		{
			Transform head = GetHead();
			if (head != null)
			{
				DisplaySpecialDamagerOverheadIndicatorHUD(head.position + (Vector3.up * 0.4f), HUDManager_Crime.Instance.hudCriticalHitOverhead);
			}
			else
			{
				DisplaySpecialDamagerOverheadIndicatorHUD(hitinfo.hitPoint + (Vector3.up * 0.4f), HUDManager_Crime.Instance.hudCriticalHitOverhead);
			}
		}
		else if (hitinfo.damageType == HitInfo.DamageType.HeadShot)
		{
			if (hitinfo.receivingCollider != null && hitinfo.receivingCollider.transform != null)
			{
				DisplaySpecialDamagerOverheadIndicatorHUD(hitinfo.receivingCollider.transform.position + (Vector3.up * 0.4f), HUDManager_Crime.Instance.hudHeadShotOverhead);
			}
			else
			{
				DisplaySpecialDamagerOverheadIndicatorHUD(hitinfo.hitPoint + (Vector3.up * 0.4f), HUDManager_Crime.Instance.hudHeadShotOverhead);
			}
		}
	}

	/// <summary>
	/// Only spawns a popup when the HUD prefab exists and the attacker's handler has a non-empty
	/// display string. The popup comes from the object pool, is parented to the HUD partition and
	/// is then placed at the hit point.
	/// </summary>
	private void DisplayDamageHUD(HitInfo hitinfo)
	{
		bool displayDamage = false;

		displayDamage = true;
		if (HUDManager_Crime.Instance.hudDamageHitText && displayDamage && hitinfo.attackDamageHandler != null && hitinfo.attackDamageHandler.hudDamageDisplayString != string.Empty)
		{
			GameObject hudGameObj = SceneManager.ObjectPools.Instantiate(HUDManager_Crime.Instance.hudDamageHitText, Vector3.zero, Quaternion.identity, SceneManager.GetPartition(PartitionID.HUD), false);
			if (hudGameObj)
			{
				HUD_3DDamageHitPoints hud3dBase = hudGameObj.GetComponent<HUD_3DDamageHitPoints>();
				HUD_3DHUDWorldPositioner hud3dPositioner = hudGameObj.GetComponent<HUD_3DHUDWorldPositioner>();
				if (hud3dBase && hud3dPositioner)
				{
					hud3dPositioner.worldTargetPosition = hitinfo.hitPoint;
				}

				HUD_3DTextBase text = hudGameObj.GetComponent < HUD_3DTextBase>();
				if (text)
				{
					if (hitinfo.attackDamageHandler != null)
					{
						text.SetText(hitinfo.attackDamageHandler.hudDamageDisplayString, true);
					}
					else
					{
						text.SetText(string.Empty, false);
					}
				}
			}
		}
	}

	private void DisplaySpecialDamagerOverheadIndicatorHUD(Vector3 vWorldPos, GameObject HUDPrefabType)
	{
		GameObject hudGameObj = SceneManager.ObjectPools.Instantiate(HUDPrefabType, Vector3.zero, Quaternion.identity, SceneManager.GetPartition(PartitionID.HUD), false);
		if (hudGameObj)
		{
			HUD_3DHUDWorldPositioner hud3dPositioner = hudGameObj.GetComponent<HUD_3DHUDWorldPositioner>();
			if (hud3dPositioner)
			{
				hud3dPositioner.worldTargetPosition = vWorldPos;
			}

		}
	}
	
	/// <summary>
	/// RemoveHit deaths are skipped entirely. Otherwise, unless the hit is marked noXP, the score
	/// is registered at the head position (or the origin if there is no head) and the special
	/// target flag is cleared.
	/// </summary>
	public virtual void OnDeath (HitInfo hitInfo)
	{
		if (hitInfo.damageType == HitInfo.DamageType.RemoveHit)
		{
			return;
		}

		Vector3 worldPos = GetHeadPos();

		if(!hitInfo.noXP)
		{
			ProcessScore(hitInfo, worldPos, gameObject);
			specialTarget = false;
		}
	}

	public static void ProcessScore(HitInfo hitInfo, Vector3 Pos, GameObject go)
	{
		// A hit flagged as both SpecialTarget and Boss keeps only SpecialTarget. Subtracting the
		// Boss value is safe here because the check above proves that bit is set.
		if ((hitInfo.hitBonus & (HitBonus.SpecialTarget | HitBonus.Boss)) == (HitBonus.SpecialTarget | HitBonus.Boss))
		{
			hitInfo.hitBonus -= HitBonus.Boss;
		}

		int bonusMultiplier = 1;
		int bonusScore = 0;
		HitBonus hitBonus = (HitBonus)0;

		if((hitInfo.hitBonus & HitBonus.SpecialTarget) != 0)
		{
			bonusScore = 0;
			hitBonus = HitBonus.SpecialTarget;
		}

		Player mainPlayer = EnemyManager.GetMainPlayer();
		// A part score counts only when the main player exists and has a scope camera controller;
		// its value is truncated to an integer and stored as the hit's score reward before the
		// reward is registered with MissionManager.
		if(mainPlayer != null && mainPlayer.scopeCameraController != null && (hitInfo.hitBonus & HitBonus.PartScore) != 0)
		{
			bonusScore = (int)hitInfo.partScore;
			hitBonus = HitBonus.PartScore;

			hitInfo.scoreReward = bonusScore;
		}

		int scoreBonus = MissionManager.RegisterScoreReward(hitInfo);
	}

	public virtual void Hit(HitInfo hitinfo)
	{
		// Explosion hits are reported separately so subclasses can refuse them. The logic mode is
		// recorded after the damage, and the AIBrain is fetched lazily and told about the hit.
		if(CanBeHit(hitinfo.damageType == HitInfo.DamageType.Explosion))
		{
			ApplyHitDamage(hitinfo);
			onHitState			= logicController.GetLogicMode();
			
			if(aiBrain == null)
			{
				aiBrain			= gameObject.GetComponent<AIBrain>();
			}
			if(aiBrain != null)
			{
				aiBrain.HitBrain(hitinfo);
			}
		}
    }

	public virtual bool IsActive()
	{
		return true;
	}
	public virtual bool IsDead()
	{
		return false;
	}
	public virtual void SetSpawnNode(CharBaseSpawn spawn)
	{
		spawnNode					= spawn;
	}

	/// <summary>
	/// Hides the character and turns off its colliders, but any CharacterController is left enabled
	/// so movement collision keeps working.
	/// </summary>
	public void DisableRender()
	{
		Renderer[] renderComponents = GetComponentsInChildren<Renderer> ();
		foreach (Renderer comp in renderComponents) {
			comp.enabled = false;
		}
		Collider[] colliderComponents = GetComponentsInChildren<Collider> ();
		foreach (Collider comp in colliderComponents) {
            if ( !(comp is CharacterController) )
			    comp.enabled = false;
		}
	}

	public void EnableRender()
	{
		Renderer[] renderComponents = GetComponentsInChildren<Renderer> ();
		foreach (Renderer comp in renderComponents) {
			comp.enabled = true;
		}
		Collider[] colliderComponents = GetComponentsInChildren<Collider> ();
		foreach (Collider comp in colliderComponents) {
			if ( !(comp is CharacterController) )
				comp.enabled = true;
		}
	}

    /// <summary>
    /// Only CharacterController colliders are toggled here, the opposite set from the ones
    /// DisableRender and EnableRender touch.
    /// </summary>
    public void EnableColliders(bool state)
    {
        Collider[] colliderComponents = GetComponentsInChildren<Collider>();
        foreach (Collider comp in colliderComponents)
        {
            if (comp as CharacterController != null)
                comp.enabled = state;
        }
    }

    public void EnableSkinnedRenderers(bool state)
    {
        SkinnedMeshRenderer[] renderComponents = GetComponentsInChildren<SkinnedMeshRenderer>();
        foreach (SkinnedMeshRenderer comp in renderComponents)
        {
            comp.enabled = state;
        }
    }

	/// <summary>
	/// A null target position is passed straight to every non-null projectile's FireMultiple, along
	/// with the same shot count.
	/// </summary>
	protected void DoFire(int shots, Vector3? targetPos = null)
	{
		for(int i = 0; i < weaponProjectile.Length; i++)
		{
			if(weaponProjectile[i] != null)
			{
                weaponProjectile[i].FireMultiple(targetPos, shots);
            }
		}
	}

	protected float RotateTowardsDest(float t)
	{
		float deltaAng;
		return RotateTowardsDest(t, out deltaAng);
    }

    /// <summary>
    /// The yaw comes from Atan2(x, z) on the flattened direction, so 0 degrees faces +Z. The
    /// difference is wrapped into -180..180: current 350 and desired 10 give -340, which becomes
    /// +20. A turnRate of 1 or more snaps in one call, while 0.1 turns 2 degrees of that 20. It
    /// returns the horizontal distance to the target.
    /// </summary>
    public float RotateTowardsDest(float turnRate, Vector3 vDest, out float deltaAng)
    {
        float dist = 9999.0f;

        // Raw Euler Angles
        {
            Vector3 dir = vDest - transform.position;
            dir.y = 0;

            dist = dir.magnitude;
            float desiredAngle = Mathf.Atan2(dir.x, dir.z) * Mathf.Rad2Deg;
            float curAngle = transform.rotation.eulerAngles.y;
            deltaAng = desiredAngle - curAngle;
            if (deltaAng > 180.0f)
            {
                deltaAng -= 360.0f;
            }
            else if (deltaAng < -180.0f)
            {
                deltaAng += 360.0f;
            }
            if (turnRate > 1.0f)
            {
                turnRate = 1.0f;
            }
            transform.Rotate(0.0f, deltaAng * turnRate, 0.0f);
        }
        return dist;
    }

	/// <summary>
	/// Without a stored destination nothing rotates: deltaAng is 0 and the placeholder distance
	/// 9999 is returned.
	/// </summary>
	protected float RotateTowardsDest(float t, out float deltaAng)
	{
		float dist = 9999.0f;
		if( hasDestination )
		{
			return RotateTowardsDest(t, destination, out deltaAng );
		}
		deltaAng = 0;
		return dist;
	}

	/// <summary>
	/// A null transform clears the destination. Otherwise its position and rotation are copied, so
	/// later movement of that transform is not followed.
	/// </summary>
	public void SetDestination(Transform t)
	{
		if(t)
		{
			destination				= t.position;
			hasDestination			= true;
			destRotation			= t.rotation.eulerAngles;
		}
		else
		{
			hasDestination			= false;
		}
	}

	protected void SetDestinationPosRot(Vector3 pos, Vector3 rot)
	{
		destination				= pos;
		destRotation			= rot;
		hasDestination			= true;
	}

	protected void ClearDestination()
	{
		hasDestination			= false;
	}

	/// <summary>
	/// Turns toward the stored destination's facing minus offset, not toward its position. Example:
	/// destination yaw 90, offset 0, current 0, t 0.5 turns 45 degrees. The same -180..180 wrap and
	/// cap at 1 apply as in RotateTowardsDest.
	/// </summary>
	protected void FaceDestination(float t, float offset = 0)
	{
		if( hasDestination )
		{
			if(t > 1.0f)
			{
				t = 1.0f;
			}
			
			float deltaAngle = destRotation.y - offset - transform.eulerAngles.y;
			if(deltaAngle > 180.0f)
			{
				deltaAngle -= 360.0f;
			}
			else if(deltaAngle < -180.0f)
			{
				deltaAngle += 360.0f;
			}
			transform.Rotate(0.0f, deltaAngle * t, 0.0f);
		}
	}

	protected Vector3 Destination()
	{
		return destination;
	}

	/// <summary>
	/// Any anim set other than MachineGun and HandGun leaves the value at 0. The value only reaches
	/// the Animator through InitWeaponAnimSet.
	/// </summary>
	public void SetAnimSet(ArmedCharBaseSpawn.AnimSet aset)
	{ 
		animSet						= 0;
		switch(aset)
		{
		case ArmedCharBaseSpawn.AnimSet.MachineGun:	
			animSet					= 0.0f; 
			break;
		case ArmedCharBaseSpawn.AnimSet.HandGun:		
			animSet					= 1.0f; 
			break;
		}
	}
    /// <summary>
    /// Safe to call before an Animator is found; it simply does nothing until anim is set.
    /// </summary>
    public void InitWeaponAnimSet()
    {
        if (anim != null)                                            
        {
            anim.SetFloat(CharController.animSetID, animSet);
        }
    }

	/// <summary>
	/// Foot bones are found by name, and an existing shadow component on each foot is reused rather
	/// than added again. Either foot can be missing independently, and a null shadow object skips
	/// both.
	/// </summary>
	public void CreateShadow(GameObject shadowObject)
	{
		transformLeftFoot			= Helper.FindInChildren(transform, "L_Foot");
		transformRightFoot			= Helper.FindInChildren(transform, "R_Foot");
		
		if (shadowObject)
		{
			// Add/enable left foot shadow
			if (transformLeftFoot)
			{
				CharacterShadowLeft shadowFootComp			= transformLeftFoot.gameObject.GetComponent<CharacterShadowLeft>();
				if (!shadowFootComp)
				{	// Create it
					shadowFootComp							= transformLeftFoot.gameObject.AddComponent<CharacterShadowLeft>();
				}
				
				if(shadowFootComp)
				{	// initialise it
					shadowFootComp.ShadowPlane				= shadowObject;		// Shadow placeholder for foot shadow to position against
					
					shadowFootComp.objectRadius				= 0.32f;			// Not used in this group but just for information. May want to use for realistic shadow sizing
					
					shadowFootComp.Init();
				}
			}
			
			// Add/enable right foot shadow
			if (transformRightFoot)
			{
				CharacterShadowRight shadowFootComp			= transformRightFoot.gameObject.GetComponent<CharacterShadowRight>();
				if (!shadowFootComp)
				{	// Create it
					shadowFootComp							= transformRightFoot.gameObject.AddComponent<CharacterShadowRight>();
				}
				
				if(shadowFootComp)
				{	// initialise it
					shadowFootComp.ShadowPlane				= shadowObject;		// Shadow placeholder for foot shadow to position against
					
					shadowFootComp.objectRadius				= 0.32f;			// Not used in this group but just for information. May want to use for realistic shadow sizing			
					
					shadowFootComp.Init();
				}
			}			
		}
	}

	public void DestroyWeapon()
	{
		if(weapon != null)
		{
			for(int i = 0; i < weapon.Length; i++)
			{
				if(weapon[i] != null)
				{
					Destroy(weapon[i].gameObject);
				}
			}
		}
	}

	/// <summary>
	/// Destroys each prop's GameObject and then empties the list, so destroyed transforms are not
	/// kept in it.
	/// </summary>
	public void DestroyProps()
	{
		if(prop != null)
		{
			for (int i = 0; i < prop.Count; i++)
			{
				if (prop[i] != null)
				{
					Destroy(prop[i].gameObject);
				}
			}
		}
		prop.Clear();
	}

	public void AddProp(Transform newProp)
	{
		prop.Add(newProp);
	}

    /// <summary>
    /// Only toggles renderers, so the crown stays attached and active while hidden.
    /// </summary>
    public void SetCrownVisibility(bool visible)
    {
        if (crownInstance != null)
        {
            Renderer[] renderers = crownInstance.gameObject.GetComponentsInChildren<Renderer>();

            foreach (Renderer renderer in renderers)
            {
                renderer.enabled = visible;
            }
        }
    }

    /// <summary>
    /// The crown object is created once, on the first call that asks for either crown, and attached
    /// to the head bone. Later calls only switch its personal and cartel children on or off, and a
    /// call with both false destroys it. The frontend flag and the layer apply only at creation.
    /// </summary>
    public void DoMaintainCrowns(bool doPersonalCrown, bool doCartelCrown, int layer = -1, bool frontend = false)
    {
        if (doPersonalCrown || doCartelCrown)
        {
            if (crownInstance == null)
            {
                string crownPrefabName = frontend ? "Combined_Crown_MenuScreens" : "Combined_Crown";
                // The named resource prefab is wrapped in a new empty parent so the offsets set
                // below move the wrapper; if that prefab is not found, the EnemyManager crown
                // prefab is used instead.
                if (MonoSingleton<GameResourceHolder>.Instance.GetReferencedPrefab(crownPrefabName) != null)
                {
                    GameObject crownPrefabInst = Instantiate(MonoSingleton<GameResourceHolder>.Instance.GetReferencedPrefab((crownPrefabName))) as GameObject;
                    crownInstance = new GameObject().transform;
                    crownPrefabInst.transform.parent = crownInstance;
                }
                else if (MonoSingletonAuto<EnemyManager>.Instance.crownPrefab != null)
                    crownInstance = Instantiate(MonoSingletonAuto<EnemyManager>.Instance.crownPrefab) as Transform;

                if (crownInstance != null)
                {
                    crownInstance.parent = GetHead().transform;
                    crownInstance.localPosition = Vector3.zero;
                    crownInstance.localRotation = Quaternion.identity;
                    crownInstance.gameObject.SetActive(true);

                    crownPersonal = Helper.FindInChildren(crownInstance, "Solo Crown");
                    crownCartel = Helper.FindInChildren(crownInstance, "Cartel Crown");

                    // -1 means keep the crown prefab's own layers; any other value is applied to
                    // the whole crown hierarchy.
                    if (layer != -1)
                    {
                        MoveToLayer(crownInstance, layer);
                    }
                }
            }

            if (crownPersonal != null)
            {
                crownPersonal.gameObject.SetActive(doPersonalCrown);
            }

            if (crownCartel != null)
            {
                crownCartel.gameObject.SetActive(doCartelCrown);
            }
        }
        else
        {
            if (crownInstance != null)
            {
                GameObject.DestroyObject(crownInstance.gameObject);
                crownInstance = null;
                crownPersonal = null;
                crownCartel = null;
            }
        }
    }

    /// <summary>
    /// Recursively assigns the layer to the root and every descendant.
    /// </summary>
    private void MoveToLayer(Transform root, int layer)
    {
        root.gameObject.layer = layer;
        foreach( Transform child in root )
        {
            MoveToLayer(child, layer);
        }
    }
}

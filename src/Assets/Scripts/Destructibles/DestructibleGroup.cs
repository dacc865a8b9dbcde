  /*
   * Runs destructible scenery and vehicles, plus a few small effect behaviours. A DamageLevel
   * takes a hit, asks the HitInfo for the damage against its own DamageHandler and lowers its
   * health. It then either passes the hit to a parent DestructibleGroup, which keeps one health
   * pool for all its child DamageLevels, or, once at zero, swaps itself for the nextDamageLevel
   * prefab and spawns an effect that carries splash damage. Health, cash and splash values can be
   * replaced by a card pulled from the active mission's destruction deck. DestructibleTimeline and
   * DestructibleAnim keep these components disabled or enabled until a timeline ends or an
   * animation clip finishes. The remaining classes animate effects by position, colour, alpha or
   * scale, or restart a timeline when hit.
   */
  using UnityEngine;

/// <summary>
/// Holds one health pool for every DamageLevel below it. Children report hits through
/// OnChildDamaged, and the whole group is swapped out once the pool reaches zero.
/// </summary>
public sealed class DestructibleGroup : MonoBehaviour, IItemHealth
{
    public int TypeBits { get { return typeBits; } set { typeBits = value; } }
    public GameObject nextDamageLevel;
    public GameObject destroyedEffect;
    public GameObject halflifeEffect;
    /// <summary>
    /// Awake may overwrite this with the destruction card's health before it is copied into
    /// startHealth.
    /// </summary>
    public float health = 100;
    [HideInInspector]
    public int typeBits;
    public string effectPositionName = "FX_Position";
    public string destructionDeck = "medium";
    public string halflifePositionName = "Half_life_Position";
    /// <summary>
    /// Reference value for the half-life check. It is set to 0 once the half-life effect spawns, so
    /// startHealth*0.5 (then 0) can no longer exceed a health that is clamped at 0 or above.
    /// </summary>
    private float startHealth = 100;
    float cashValue = 10;

    /// <summary>
    /// isDestroyed keeps the cash and completion notice to a single hit. beenDestroyed and
    /// destroyMe block further damage once destruction has started.
    /// </summary>
    bool isDestroyed = false;
    bool beenDestroyed = false;
    bool destroyMe = false;
    public bool delayedDestroy = false;
    bool isVehicle = false;
    float splashDamage = 0;
    IItemHit hitInterface = null;


    /// <summary>
    /// Raises startHealth if health has grown above it. After the half-life effect has zeroed
    /// startHealth, a call here resets it to the current health (for example 0 to 30), which arms
    /// the half-life check again against 15.
    /// </summary>
    public float StartingHealth()
    {
        if(startHealth < health)
        {
            startHealth = health;
        }
        return startHealth;
    }

    public float CurrentHealth()
    {
        return health;
    }

    void Update()
    {
        // Handles the deferred destruction that ChangeToNextLevel requests when delayedDestroy is
        // set.
        if(destroyMe)
        {
            ProcessDestroy();
        }
    }

    void ProcessDestroy()
    {
        // Unity destroys the object only at the end of the frame, so the flags below stop further
        // hits from being counted in the meantime.
        Destroy(gameObject);
        beenDestroyed = true;
        destroyMe = false;
    }
    
    void Awake()
    {
        // Without an active mission the inspector values stay, and startHealth still takes the
        // inspector health.
        if(null != MissionManager.ActiveMissionInstance)
        {
            DestructionCard destructionCard = MissionManager.ActiveMissionInstance.PullDestructionCard(destructionDeck);
            if(null != destructionCard)
            {
                health = destructionCard.health;
                cashValue = (int)destructionCard.cash;
                splashDamage = destructionCard.damage;
            }
        }
        startHealth = health;
    }


    // Use this for initialization
    void Start()
    {
        // SetParent must run first. isVehicle must be known before SetupTargetMarkers, because
        // that method passes it on to every child DamageLevel.
        SetParent();
        if(null != destructionDeck)
        {
            // The null check guards StartsWith. Unlike DamageLevel.Start, both "veh_" and
            // "lootVehicle" prefixes count as a vehicle here.
            isVehicle = destructionDeck.StartsWith("veh_") || destructionDeck.StartsWith("lootVehicle");
        }
        SetupTargetMarkers();
        hitInterface = IItemHelpers.FindItemHitInterface(this);
    }

	/// <summary>
	/// Merges the collider bounds of the active child DamageLevels and places three markers: one at
	/// the centre and two at plus and minus 0.75 of the longest extent. For example, extents
	/// (2,1,0.5) give a scale of (1,0,0) and marker offsets of plus and minus (1.5,0,0). On a tie,
	/// both axes count, so (2,2,1) gives a diagonal offset of (1.5,1.5,0).
	/// </summary>
	void SetupTargetMarkers()
	{
        Bounds colliderBounds = new Bounds();
		bool colliderBoundsSet = false;

		DamageLevel damageLevel;
		// Without the includeInactive flag this skips inactive children, unlike SetParent.
		DamageLevel[] damageLevels = gameObject.GetComponentsInChildren<DamageLevel>();
		for(int i = 0;i < damageLevels.Length;i++)
		{	
			damageLevel = damageLevels[i];
            // Each child removes its own standalone marker and sets up its damage receiver.
            damageLevel.SetPartOfDestructibleGroup(isVehicle);
			Collider collider = damageLevel.GetComponent<Collider>();
			if(null != collider)
			{	
				// The first collider replaces the default Bounds instead of being encapsulated
				// into it. The default is centred on the world origin and would otherwise stretch
				// the box toward it.
				if(colliderBoundsSet)
				{
					colliderBounds.Encapsulate(collider.bounds);
				}
				else
				{
					colliderBounds = collider.bounds;
				}
				colliderBoundsSet = true;
			}
		}
		
		if(colliderBoundsSet)
		{
		    // Marker offsets are stored relative to the group's own position.
		    Vector3 offsetVector = colliderBounds.center - transform.position;

            Vector3 extentsScale = new Vector3(1.0f, 1.0f, 1.0f);
            extentsScale.x = (colliderBounds.extents.x >= colliderBounds.extents.y && colliderBounds.extents.x >= colliderBounds.extents.z) ? 1.0f : 0.0f;
            extentsScale.y = (colliderBounds.extents.y >= colliderBounds.extents.x && colliderBounds.extents.y >= colliderBounds.extents.z) ? 1.0f : 0.0f;
            extentsScale.z = (colliderBounds.extents.z >= colliderBounds.extents.y && colliderBounds.extents.z >= colliderBounds.extents.x) ? 1.0f : 0.0f;
            Vector3 offsetLengthVector = Vector3.Scale(colliderBounds.extents, extentsScale * 0.75f);

            TargetMarker targetMarker = TargetMarker.AddTargetMarker(this);
			if(targetMarker)
			{
				targetMarker.targetName = "Owner " + name;
				targetMarker.targetType = TargetMarker.TargetType.Environment;
			    targetMarker.vOffset = offsetVector;
			}
            
            TargetMarker targetMarker2 = TargetMarker.AddTargetMarker(this);
			if(targetMarker2)
			{
				targetMarker2.targetName = "Owner " + name;
				targetMarker2.targetType = TargetMarker.TargetType.Environment;
                targetMarker2.vOffset = offsetVector + offsetLengthVector;
			}

            TargetMarker targetMarker3 = TargetMarker.AddTargetMarker(this);
            if (targetMarker3)
            {
                targetMarker3.targetName = "Owner " + name;
                targetMarker3.targetType = TargetMarker.TargetType.Environment;
                targetMarker3.vOffset = offsetVector - offsetLengthVector;
            }

        }
	}

    /// <summary>
    /// Returns true only for the hit that first empties the pool. DamageLevel.Hit uses that result
    /// to flag the hit as destroying and to skip its own level change. Once destruction is pending,
    /// every call returns false without touching health.
    /// </summary>
    public bool OnChildDamaged(DamageLevel child, float hitDamageAmount, HitInfo hitInfo)
    {
        if(beenDestroyed || destroyMe)
        {
            return false;
        }

        // call our interface if we have one
        if (hitInterface != null)
        {
            hitInterface.OnHit(hitInfo);
        }

        Weapon.AttackSource attackS = hitInfo.attackSource;  

        // Clamps at zero, so for example 20 health and a 35-damage hit gives 0, not -15.
        if(health > 0)
        {
            health -= hitDamageAmount;
            if (health < 0)
            {
                health = 0;
            }
        }

        if(health == 0)
        {
            // This runs before the cash block below. Even without delayedDestroy, Destroy only
            // takes effect later, so the rest of this call still runs.
            ChangeToNextLevel(attackS);
        }

        // With startHealth 100, a drop to 40 fires the effect (50 > 40). Zeroing startHealth keeps
        // it to a single effect.
        if(startHealth*0.5f > health)
        {
            startHealth = 0;
            HalfLifeEffectOn();
        }

        if(health == 0 && !isDestroyed)
        {
            // The cash is reported through the HitInfo, and the completion notice is sent only
            // once, on the killing hit.
            hitInfo.damageCash = (int)cashValue;
            isDestroyed = true;
            ActionElement.OnElementComplete(gameObject);
            return true;
        }
        return false;
    }

    void ChangeToNextLevel( Weapon.AttackSource attackSource )
    {
        if(nextDamageLevel != null)
        {
            // The replacement is a sibling under the same parent, not a child, so it survives the
            // Destroy of this object.
            GameObject newDamageLevel = (GameObject)Instantiate(nextDamageLevel, transform.position, transform.rotation);
            newDamageLevel.transform.parent = gameObject.transform.parent;
            Animation anim = newDamageLevel.GetComponentInChildren<Animation>();
            if(anim)
            {
                // Turns off automatic playback and starts the first clip found under the
                // replacement explicitly.
                anim.playAutomatically = false;
                anim.Play();
            }

        }

        if(destroyedEffect != null)
        {        
            // The effect spawns at the named child if there is one, otherwise at the group's own
            // transform.
            GameObject effectPositionObj = Helper.FindInChildren(this.gameObject, effectPositionName);

            GameObject newDestroyedEffect = (GameObject)Instantiate(destroyedEffect, effectPositionObj != null ? effectPositionObj.transform.position : transform.position, effectPositionObj != null ? effectPositionObj.transform.rotation : transform.rotation);
            newDestroyedEffect.transform.parent = gameObject.transform.parent;
            SplashDamage splashDamageObj = newDestroyedEffect.GetComponent<SplashDamage>();
            if(splashDamageObj)
            {
                splashDamageObj.attackSource = attackSource;
                splashDamageObj.damagePlayers = MetaConstsManager.metaConsts.playerCarExplosionDamage;
                // The splash amount comes from the destruction card read in Awake, and stays 0
                // without one.
                splashDamageObj.SetSplashDamage(splashDamage);
            }
        }

        // Removes the group's markers right away, so nothing targets the object during a deferred
        // destroy.
        TargetMarker[] targetMarkers = gameObject.GetComponentsInChildren<TargetMarker>();
        foreach (TargetMarker targetMarker in targetMarkers)
        {
            Destroy(targetMarker);
        }

        if(delayedDestroy)
        {
            destroyMe = true;
        }
        else
        {
            ProcessDestroy();
        }
    }
    void HalfLifeEffectOn()
    {
        if (halflifeEffect != null)
        {
            GameObject effectPositionObj = Helper.FindInChildren(this.gameObject, halflifePositionName);
            // Uses the same placement fallback as the destroyed effect, but with its own anchor
            // name, and carries no splash damage.
            GameObject newHalfLifeEffect = (GameObject)Instantiate(halflifeEffect, effectPositionObj != null ? effectPositionObj.transform.position : transform.position, effectPositionObj != null ? effectPositionObj.transform.rotation : transform.rotation);
            newHalfLifeEffect.transform.parent = gameObject.transform.parent;
        }
    }

    void SetParent()
    {
        // Links every DamageLevel, active or not, so children that are activated later still route
        // their damage to the group.
        DamageLevel[] damageLevels = gameObject.GetComponentsInChildren<DamageLevel>(true); //Pick up inactive game objects as well
        foreach (DamageLevel child in damageLevels)
        {
            child.ParentGroup = this;
        }
    }

}
/// <summary>
/// Puts the destructibles under the timeline object (this object's parent) into the
/// activateDestructibles state at start, and into the opposite state when the timeline reaches its
/// end.
/// </summary>
public sealed class DestructibleTimeline : MonoBehaviour
{
    public bool activateDestructibles = true;
    bool gotDestructibles = false;

    MonoBehaviour[] damageLevelComponents;
    MonoBehaviour[] destructibleGroupComponents;

    Transform timelineTransform;
    ZALVATIA.TimelineController timelineController;

    public void Start()
    {
        // The timeline object is taken to be the direct parent. GetDestructibles searches below
        // it.
        timelineTransform = transform.parent;
        
        GetDestructibles();
        EnableDestructibles(activateDestructibles);
        
        if (timelineTransform != null)
        {
            // Looks for the controller on the parent first, then on the grandparent.
            timelineController = timelineTransform.GetComponent<ZALVATIA.TimelineController>();
            if(timelineController == null)
            {
                Transform timelineTransformParent = timelineTransform.transform.parent;
                if(timelineTransformParent)
                {
                    timelineController = timelineTransform.transform.parent.GetComponent<ZALVATIA.TimelineController>();
                }                 
            }

            if (timelineController != null)
            {
                // Plain assignment replaces any callback the controller already held.
                timelineController.EventCallback = new ZALVATIA.TimelineController.EventCallbackDelegate(EventControlCallback);
            }
        }
     
        foreach(DamageLevel dl in damageLevelComponents)
        {
            if(dl.gameObject.GetComponent<Rigidbody>() == null)
            {
                // Gives each damage level without a Rigidbody a kinematic one, which physics
                // forces will not move.
                Rigidbody rb = dl.gameObject.AddComponent<Rigidbody>();
                if(rb != null)
                {
                    rb.isKinematic = true;
                }
            }
        }
    }

    public ZALVATIA.TimelineEventCallbackData.ReturnType EventControlCallback(ZALVATIA.TimelineEventCallbackData cbData)
    {
        if (cbData.EventType == ZALVATIA.TimelineEvent.EventTypes.OnEndTime)
        {
            // Looks up the destructibles again if Start found no timeline parent.
            if (!gotDestructibles)
            {
                GetDestructibles();
            }

            // Flips to the opposite of the starting state. The return value always lets the
            // timeline continue.
            EnableDestructibles(!activateDestructibles);
        }

        return ZALVATIA.TimelineEventCallbackData.ReturnType.Continue;
    }


    void EnableDestructibles(bool state)
    {
        foreach(DamageLevel dl in damageLevelComponents)
        {
            // Destroyed Unity objects compare equal to null, so parts already broken by hits are
            // skipped.
            if(dl != null)
            {
		        dl.enabled = state;
            }
	    }

	    foreach(DestructibleGroup ds in destructibleGroupComponents)
	    {
            if (ds != null)
            {
                ds.enabled = state;
            }
	    }
    }

    void GetDestructibles()
    {
        if (timelineTransform != null)
        {
            // Only active objects are collected.
            damageLevelComponents = timelineTransform.GetComponentsInChildren<DamageLevel>();
            destructibleGroupComponents = timelineTransform.GetComponentsInChildren<DestructibleGroup>();
            gotDestructibles = true;
        }
    }
}
/// <summary>
/// One stage of a breakable object. It loses health on hits and at zero swaps itself for
/// nextDamageLevel. When it has a parent group, it hands the damage to that group first.
/// </summary>
public sealed class DamageLevel : MonoBehaviour, IItemHealth
{
    public int TypeBits { get { return typeBits; } set { typeBits = value; } }
	
	public GameObject nextDamageLevel;
	public GameObject destroyedEffect;
	public float health = 100;
    /// <summary>
    /// An immortal level still loses health and notifies its group, but never changes level itself.
    /// </summary>
    public bool immortal = false;

    [HideInInspector]
    public int typeBits;
    public string effectPositionName = "FX_Position";
    public string destructionDeck = "soft";
    /// <summary>
    /// Copied into timer at Start. Update lowers the timer by one each frame, so the value is a
    /// frame count during which hits are ignored.
    /// </summary>
    public float Animationlengh;
    float timer;

    public DestructibleGroup ParentGroup
    {
        get { return parentGroup; }
        set { parentGroup = value; }
    }
    DestructibleGroup parentGroup;

    private int cashValue = 10;
    /// <summary>
    /// Unlike health, this is not taken from the destruction card. StartingHealth raises it to
    /// health when health is larger.
    /// </summary>
    public float startHealth = 100;

    bool partOfDestructibleGroup = false;
    bool beenDestroyed = false;

    IItemHit hitInterface;

    /// <summary>
    /// Attached to each HitInfo before GetHitDamage, so the damage is computed for this receiver.
    /// </summary>
    DamageHandler receiverDamageHandler;
    float splashDamage = 0;
    bool isVehicle = false;
    
    public float StartingHealth()
    {
        if (startHealth < health)
        {
            startHealth = health;
        }
        return startHealth;
    }

    public float CurrentHealth()
    {
        return health;
    }

    void Start()
    {
        timer = Animationlengh;
        // A standalone marker is made only when no group has claimed this level yet. If the
        // group's Start runs later, SetPartOfDestructibleGroup removes this marker again.
        if ((parentGroup == null) && (!partOfDestructibleGroup) && 
            (GetComponent<HitInfoRedirector>() == null))
        {
            SetupTargetMarker();
        }

        if (null != MissionManager.ActiveMissionInstance)
        {
            DestructionCard destructionCard = MissionManager.ActiveMissionInstance.PullDestructionCard(destructionDeck);
            if (null != destructionCard)
            {
                health = destructionCard.health;
                cashValue = (int)destructionCard.cash;
                splashDamage = destructionCard.damage;
            }

        }

        // A handler already created by SetIsVehicle or SetPartOfDestructibleGroup is kept, along
        // with its receiver setup.
        if (null == receiverDamageHandler)
        {
            receiverDamageHandler = new DamageHandler();
            // Only the "veh_" prefix counts here. In ChangeToNextLevel the splash effect also
            // treats "lootVehicle" as a vehicle.
            if (destructionDeck.StartsWith("veh_"))
            {
                // On a PVP stage of the active mission the receiver string gains one more token.
                if (null != MissionManager.ActiveMissionInstance && MonoSingletonAuto<PVPManager>.Instance.IsPVPStage(MissionManager.ActiveMissionInstance.missionUID))
                {
                    receiverDamageHandler.ParseReceiver("BASE%100 vehicle_ON vehiclepvp_ON");
                }
                else
                {
                    receiverDamageHandler.ParseReceiver("BASE%100 vehicle_ON");
                }
                isVehicle = true;
            }
            else
            {
                receiverDamageHandler.ParseReceiver("BASE%100");
            }
            
        }

        hitInterface = IItemHelpers.FindItemHitInterface(this);
    }

    void SetSplashDamageFromDestructionDeck()
    {
        if (null != MissionManager.ActiveMissionInstance)
        {
            // Pulls a fresh card only to refresh the splash damage before a destroyed effect is
            // spawned.
            DestructionCard destructionCard = MissionManager.ActiveMissionInstance.PullDestructionCard(destructionDeck);
            if (null != destructionCard)
            {
                splashDamage = destructionCard.damage;
            }
        }
    }

    /// <summary>
    /// Called on the replacement stage so that it keeps the vehicle receiver setup of the level it
    /// replaces.
    /// </summary>
    public void SetIsVehicle()
    {
        if (null == receiverDamageHandler)
        {
            receiverDamageHandler = new DamageHandler();
        }

        if (null != MissionManager.ActiveMissionInstance && MonoSingletonAuto<PVPManager>.Instance.IsPVPStage(MissionManager.ActiveMissionInstance.missionUID))
        {
            receiverDamageHandler.ParseReceiver("BASE%100 vehicle_ON vehiclepvp_ON");
        }
        else
        {
            receiverDamageHandler.ParseReceiver("BASE%100 vehicle_ON");
        }
        isVehicle = true;
    }

    /// <summary>
    /// Called from the group's SetupTargetMarkers. It drops the standalone marker and sets up the
    /// receiver from the group's vehicle flag.
    /// </summary>
    public void SetPartOfDestructibleGroup(bool isVehicle)
    {
        partOfDestructibleGroup = true;
        TargetMarker targetMarker = (TargetMarker)GetComponent<TargetMarker>();
        if(targetMarker)
        {
            Destroy(targetMarker);
        }

        if (null == receiverDamageHandler)
        {
            receiverDamageHandler = new DamageHandler();
        }
        if (isVehicle)
        {
            if (null != MissionManager.ActiveMissionInstance && MonoSingletonAuto<PVPManager>.Instance.IsPVPStage(MissionManager.ActiveMissionInstance.missionUID))
            {
                receiverDamageHandler.ParseReceiver("BASE%100 vehicle_ON vehiclepvp_ON");
            }
            else
            {
                receiverDamageHandler.ParseReceiver("BASE%100 vehicle_ON");
            }
            this.isVehicle = true;
        }
        else
        {
            receiverDamageHandler.ParseReceiver("BASE%100");
        }
    }

    void SetupTargetMarker()
    {
        Bounds colliderBounds = new Bounds();
        bool colliderBoundsSet = false;

        // Only this object's own collider is used, and the single marker sits at its centre.
        Collider collider = GetComponent<Collider>();
        if (null != collider)
        {
            if (colliderBoundsSet)
            {
                colliderBounds.Encapsulate(collider.bounds);
            }
            else
            {
                colliderBounds = collider.bounds;
            }
            colliderBoundsSet = true;
        }

        if (colliderBoundsSet)
        {
            Vector3 offsetVector = colliderBounds.center - transform.position;

            TargetMarker targetMarker = gameObject.AddComponent<TargetMarker>();
            if (targetMarker)
            {
                targetMarker.targetName = "Owner " + name;
                targetMarker.targetType = TargetMarker.TargetType.Environment;
                targetMarker.vOffset = offsetVector;
                // Marks the marker as belonging to a lone damage level rather than to a group.
                targetMarker.damageLevelEnvironmentType = true;
            }
        }
    }
            
	
	// Update is called once per frame
	void Update () 
	{
        // Counts frames, not seconds. For example, Animationlengh 30 ignores hits for about 30
        // frames after Start.
        if(timer > 0)
        timer--;
	}

    public void SetHealth(float h)
    {
        health = h;
    }

	/// <summary>
	/// The steps are: attach the receiver, compute the damage, ignore the hit while the timer runs,
	/// notify the hit interface, lower health, forward to the group, then change level if this
	/// level is empty.
	/// </summary>
	void Hit(HitInfo hitInfo)
	{        
        if(beenDestroyed)
        {
            return;
        }

        hitInfo.receiverDamageHandler = receiverDamageHandler;

        float hitDamageAmount = hitInfo.GetHitDamage(hitInfo.receiverDamageHandler);
	    // The damage is computed before this check, but while the timer is positive it has no
	    // effect.
	    if(timer > 0)
	    {
	        return;
	    }

        // call our interface if we have one
        if (hitInterface != null)
        {
            hitInterface.OnHit(hitInfo);
        }

        health = health - hitDamageAmount;
		if(health < 0)
		{
			health = 0;
		}

        // Levels whose deck is "Glass" never share the group pool. If the group does not report
        // destruction, this level can still break on its own below.
        if (parentGroup && destructionDeck != "Glass")
        {
            hitInfo.hitDestructibleTypeBits = parentGroup.TypeBits;
            if(parentGroup.OnChildDamaged(this, hitDamageAmount, hitInfo))
            {
                hitInfo.hitDestructibleDestroyed = true;
                return;
            }
       }

        // A disabled component still loses health here, but does not change level until it is
        // enabled again.
        if (!immortal && enabled && health <= 0)
		{
            hitInfo.hitDestructibleTypeBits = TypeBits;
			// The hit is flagged as destroying, and the cash paid, only when the replacement is a
			// final stage.
			if(ChangeToNextLevel(hitInfo))
			{
                hitInfo.hitDestructibleDestroyed = true;
                hitInfo.damageCash = cashValue;
			}
		}
	}
   

    /// <summary>
    /// A WobbleCar call is handled exactly like a normal hit.
    /// </summary>
    private void WobbleCar(HitInfo hitInfo)
    {
        Hit(hitInfo);
    }

	/// <summary>
	/// Returns true when the replacement is a final stage (no nextDamageLevel of its own, or
	/// immortal) or has no DamageLevel at all. With no nextDamageLevel this object stays in the
	/// scene, returns false and ignores later hits because beenDestroyed is set.
	/// </summary>
	bool ChangeToNextLevel(HitInfo hitInfo)
	{
        Destroy(GetComponent<TargetMarker>());
        bool damageLevelDestroyed = false;

		if(destroyedEffect != null)
		{
            GameObject effectPositionObj = Helper.FindInChildren(this.gameObject, effectPositionName);

            GameObject newDestroyedEffect = (GameObject)Instantiate(destroyedEffect, effectPositionObj != null ? effectPositionObj.transform.position : transform.position, effectPositionObj != null ? effectPositionObj.transform.rotation : transform.rotation);
            newDestroyedEffect.transform.parent = gameObject.transform.parent;

            SetSplashDamageFromDestructionDeck();

            SplashDamage[] splashDamageObjs = newDestroyedEffect.GetComponentsInChildren<SplashDamage>();
            foreach (SplashDamage splashDamageObj in splashDamageObjs)
            {
                splashDamageObj.attackSource = hitInfo.attackSource;
                // Unlike Start, this counts "lootVehicle" decks as vehicles too.
                splashDamageObj.isVehicle = (destructionDeck.StartsWith("veh_")) || (destructionDeck.StartsWith("lootVehicle"));
                splashDamageObj.damagePlayers = MetaConstsManager.metaConsts.playerCarExplosionDamage;
                splashDamageObj.SetSplashDamage(splashDamage);
            }
		}
		
		if(nextDamageLevel != null)
		{
			GameObject newDamageLevel = (GameObject)Instantiate(nextDamageLevel, transform.position, transform.rotation);
			if(newDamageLevel != null)
			{
				newDamageLevel.transform.parent = gameObject.transform.parent;

                Renderer newRenderer = newDamageLevel.GetComponent<Renderer>();
                Renderer prevRenderer = GetComponent<Renderer>();
                // Copies the light probe anchor and shadow settings so the replacement is lit like
                // the old stage. If there are no root renderers, it falls back to a single-child
                // pair.
                if (null != newRenderer && null != prevRenderer)
                {
                    newRenderer.lightProbeAnchor = prevRenderer.lightProbeAnchor;
                    newRenderer.castShadows = prevRenderer.castShadows;
                    newRenderer.receiveShadows = prevRenderer.receiveShadows;
                }
                else if (transform.childCount == 1 && newDamageLevel.transform.childCount == 1)
                {
                    Transform prevTransform = transform.GetChild(0);
                    Transform newTransform = newDamageLevel.transform.GetChild(0);
                    if (null != prevTransform && null != newTransform)
                    {
                        Renderer prevChildRenderer = prevTransform.GetComponent<Renderer>();
                        Renderer newChildRenderer = newTransform.GetComponent<Renderer>();
                        if (null != prevChildRenderer && null != newChildRenderer)
                        {
                            newChildRenderer.lightProbeAnchor = prevChildRenderer.lightProbeAnchor;
                            newChildRenderer.castShadows = prevChildRenderer.castShadows;
                            newChildRenderer.receiveShadows = prevChildRenderer.receiveShadows;
                        }
                    }
                }
 
                // Puts the replacement on the same layer as this object.
                Helper.SetLayer(newDamageLevel, gameObject.layer, true);
				DamageLevel newDamageLevelComponent = newDamageLevel.GetComponent<DamageLevel>();			
				if(newDamageLevelComponent != null)
				{
					// Keeps the group link so that later stages still route damage to the group.
					newDamageLevelComponent.ParentGroup = parentGroup;

                    LootDrop.CloneOnDestroy(gameObject, newDamageLevel);
					
					// For example, if the new stage's nextDamageLevel is null, it is the last
					// stage and this returns true.
					damageLevelDestroyed = (newDamageLevelComponent.nextDamageLevel == null || newDamageLevelComponent.immortal);
				
                    if (isVehicle)
                    {
                        if(newDamageLevelComponent != null)
                        {
                            newDamageLevelComponent.SetIsVehicle();
                        }
                    }
                    SplashDamage[] splashDamageObjs = newDamageLevel.GetComponentsInChildren<SplashDamage>();
                    foreach (SplashDamage splashDamageObj in splashDamageObjs)
                    {
                        splashDamageObj.attackSource = hitInfo.attackSource;
                        splashDamageObj.damagePlayers = MetaConstsManager.metaConsts.playerCarExplosionDamage;
                        splashDamageObj.SetSplashDamage(splashDamage);
                    }
				}
				else
				{
					damageLevelDestroyed = true;
				}
			}
			Destroy(gameObject);
		}
        // Set even when nothing replaced this object, so later hits return early.
        beenDestroyed = true;
        return damageLevelDestroyed;        
	}
}
/// <summary>
/// Keeps the destructibles under this object disabled until its Animation clip has played to the
/// end. Without an Animation it disables itself.
/// </summary>
public sealed class DestructibleAnim : MonoBehaviour
{
	Animation animationComp;
	MonoBehaviour[] damageLevelComponents;
	MonoBehaviour[] destructibleGroupComponents;
    
	void Start()
	{
		animationComp = GetComponent<Animation>();
		
		if(animationComp)
		{
			EnumerateComponents();
			EnableComponents(false);
			AddAnimationEvent();
		}
		else
		{
			enabled = false;
		}
	}

	void EnumerateComponents()
	{
		damageLevelComponents = gameObject.GetComponentsInChildren<DamageLevel>();
		destructibleGroupComponents = gameObject.GetComponentsInChildren<DestructibleGroup>();
	}
	
	void EnableComponents(bool state)
	{
		foreach(MonoBehaviour dl in damageLevelComponents)
		{
			dl.enabled = state;
		}
		
		foreach(MonoBehaviour dg in destructibleGroupComponents)
		{
			dg.enabled = state;
		}
	}

	void AddAnimationEvent()
	{
        AnimationEvent aEvent = new AnimationEvent();
		aEvent.functionName = "OnAnimEnded";
		// Adds an event at the very end of the clip that calls OnAnimEnded with this object.
		aEvent.time = animationComp.clip.length;
		aEvent.objectReferenceParameter = gameObject;
        GetComponent<Animation>().clip.AddEvent(aEvent);
	}

	//Call after the animation ends using anim event
	public void OnAnimEnded(Object obj)
	{
		// Only an event that carries this same object enables the components again.
		if(ReferenceEquals(obj, gameObject))
		{
			EnableComponents(true);
		}
	}
}
/// <summary>
/// Spawns an effect on every hit, with no health kept. A WobbleCar call counts as a hit.
/// </summary>
public sealed class HitEffectPlay : MonoBehaviour 
{
	public GameObject destroyedEffect;
    public string effectPositionName = "FX_Position";

    void Hit(HitInfo hitInfo)
    {
        GameObject effectPositionObj = Helper.FindInChildren(this.gameObject, effectPositionName);

        GameObject newDestroyedEffect = (GameObject)Instantiate(destroyedEffect, effectPositionObj != null ? effectPositionObj.transform.position : transform.position, effectPositionObj != null ? effectPositionObj.transform.rotation : transform.rotation);
        newDestroyedEffect.transform.parent = gameObject.transform.parent;
    }

    void WobbleCar(HitInfo hitInfo)
    {
        Hit(hitInfo);
    }
}
/// <summary>
/// Moves this object from StartPosition toward Target, using the red curve, evaluated at the
/// TimeModifier's local time, as the blend factor.
/// </summary>
public class LerpFromAnotherObject : MonoBehaviour
{
    public AnimationCurve red;
    public AnimationCurve green;
    public AnimationCurve blue;
    public AnimationCurve alpha;
    public GameObject Target;
    public GameObject StartPosition;

    private Vector3 initialRot;
    private Vector3 initialPos;
    private Vector3 destinationPos;

    private float threadTime;
    private TimeModifier timeMod;

    private void OnEnable()
    {
        timeMod = GetComponent<TimeModifier>();
        if (this.Target != null)
        {
            initialPos = StartPosition.transform.position;
        }
        // The destination is read once on enable, so later movement of Target is not followed.
        destinationPos = Target.transform.position;
        transform.position = StartPosition.transform.position;
    }

    // Update is called once per frame
    void Update()
    {
        lerpObject();
    }

    void lerpObject()
    {
        threadTime = this.timeMod.LocalTime;
        Vector4 colourVector = new Vector4(0,0,0,0);

        colourVector.x = red.Evaluate(threadTime);
        float num = colourVector.x;

        // Vector3.Lerp clamps the factor to 0..1. For example, a curve value of 0.25 places the
        // object a quarter of the way along.
        transform.position = Vector3.Lerp(initialPos, destinationPos, num);
    }
}
/// <summary>
/// Raises alpha by fadeSpeed per second, starting at startAlphaValue, and grows the scale from
/// (1,1,1) by deltaSize per second.
/// </summary>
public sealed class MaterialAlphaFade : MonoBehaviour
{
    public float fadeSpeed = 1;
    public float startAlphaValue = 0.5f;
    public Color myColor = Color.white;
    public bool loop;
    private float privateStartAlphaValue = 1;
    private Color privateColour;
    public float startSize = 1;
    public Vector3 deltaSize = new Vector3(0,0,0);
    private Vector3 privateStartSize;
    private Transform thisTransform;
    void OnEnable()
    {
        privateStartAlphaValue = startAlphaValue;
        privateStartSize = new Vector3(1, 1, 1);
        thisTransform = this.transform;
    }
    
    void LateUpdate()
    {
        privateStartAlphaValue += Time.deltaTime * fadeSpeed;
        privateStartSize += Time.deltaTime * deltaSize;
        // With fadeSpeed 1 and a start of 0.5, alpha passes 1 after about half a second. With loop
        // set, OnEnable resets alpha and scale; otherwise both keep changing.
        if (privateStartAlphaValue < 0 || privateStartAlphaValue > 1)
        {
            if (loop)
            {
                OnEnable();
            }
                }
        privateColour = new Color(myColor.r, myColor.g, myColor.b, privateStartAlphaValue);
        // Accessing Renderer.material gives this renderer its own material instance, so other
        // objects sharing the material are not tinted.
        GetComponent<Renderer>().material.SetColor("_TintColor", privateColour);
        thisTransform.localScale = privateStartSize;
    }
}

/// <summary>
/// Rewinds the timeline controller on the same object to time 0 on every hit.
/// </summary>
public class HitTimelineRestart : MonoBehaviour
{
    ZALVATIA.TimelineController tlc;

    void Start()
    {
        tlc = GetComponent<ZALVATIA.TimelineController>();
    }

    // Update is called once per frame
    void Update()
    {

    }

    void Hit(HitInfo hitInfo)
    {
        if (tlc)
        {
            tlc.Time = 0;
        }
    }
}
/// <summary>
/// Drives the _TintColor of every child renderer, inactive ones included, from four curves over the
/// time since Start.
/// </summary>
public sealed class GUIAnimator : MonoBehaviour
{
    public AnimationCurve redCurve;
    public AnimationCurve greenCurve;
    public AnimationCurve blueCurve;
    public AnimationCurve alphaCurve;

    Color finalColour;

    Renderer[] renderers;
    Color[] colours;

    float timer;

    void OnEnable()
    {
        // Get renderers which can be enabled or disabled.
        renderers = GetComponentsInChildren<Renderer>(true);

        // Create a buffer for the current colour of each renderer. We will animate this buffer.
        colours = new Color[renderers.Length];

        // The index advances for every renderer, including those without _TintColor, so colours
        // stays aligned with renderers.
        int i = 0;

        foreach (Renderer renderer in renderers)
        {
            if (renderer.material.HasProperty("_TintColor"))
            {
                colours[i] = renderer.material.GetColor("_TintColor");
            }
            ++i;
        }
    }

    // Use this for initialization
    public void Start()
    {
        timer = 0;
    }

    void LateUpdate()
    {
        int colour = 0;

        foreach (Renderer r in renderers)
        {
            finalColour = colours[colour];

            if (r.material.HasProperty("_TintColor"))
            {
                // A curve with no keys leaves that channel at the colour captured in OnEnable.
                if (redCurve.length > 0)
                {
                    finalColour.r = redCurve.Evaluate(timer);
                }
                if (greenCurve.length > 0)
                {
                    finalColour.g = greenCurve.Evaluate(timer);
                }
                if (blueCurve.length > 0)
                {
                    finalColour.b = blueCurve.Evaluate(timer);
                }
                if (alphaCurve.length > 0)
                {
                    finalColour.a = alphaCurve.Evaluate(timer);
                }

                r.material.SetColor("_TintColor", finalColour);
            }

            ++colour;
        }

        // The timer is reset only in Start, so disabling and re-enabling the object continues from
        // the previous time.
        timer += Time.deltaTime;
    }
}
/// <summary>
/// Makes a glass shard wait a number of frames that depends on its distance from the centre, then
/// drift, fall and spin. Enabling the object again resets it to its Awake pose.
/// </summary>
public sealed class Glass_Shatter_Animation : MonoBehaviour
{
    public float randomOffsetZ = 1;
    public float randomOffsetY = 1; 
    public float randomRotate = 1; 
    public float delay = 0;
    public bool activate = true;
    public bool centerpieces = true;
    public float floor = -1.4f;

    private float xMove = 0;
    private float yMove = 0;
    private float zMove = 0;
    private float rotate = 1;
    private int frame = 0;
    private Vector3 initialPosition;
    private Quaternion initialRotation;

    void Awake()
    {
        initialPosition = transform.localPosition;
        initialRotation = transform.localRotation;
    }

    void OnEnable()
    {
        transform.localPosition = initialPosition;
        transform.localRotation = initialRotation;
       
        frame = 0;

        if (centerpieces) 
        {
            xMove = 0.005f;
        }
        else
        {
            activate = false;
        }
        // Each value is picked at random between the negative and positive offset.
        zMove = UnityEngine.Random.Range(randomOffsetZ, -randomOffsetZ);
        yMove = UnityEngine.Random.Range(randomOffsetY, -randomOffsetY);
        rotate = UnityEngine.Random.Range(randomRotate, -randomRotate);
        rotate *= (2-Mathf.Abs(transform.localPosition.z))*1.7f;
        // The sideways drift is added per frame, without deltaTime. For example, a centre piece at
        // local y 0.3 and z 0.5 gets 0.005 × 1.5 × 1.7 = 0.01275.
        xMove *= 2 - Mathf.Abs(transform.localPosition.z);
        xMove *= 2 - Mathf.Abs(transform.localPosition.y);
        
        // An inspector delay cancels the drift, but the piece still spins and falls.
        if (delay != 0)
        {
            zMove = 0;
            xMove = 0;
            yMove = 0;
        }

        // The delay is in frames. For example, with delay 0 at local y 0.3 and z 0.5, it becomes
        // 2.4, so movement starts on frame 3.
        delay += Mathf.Abs(transform.localPosition.z);	
        delay += Mathf.Abs(transform.localPosition.y);
	delay *= 3;

        // Update's frame counter alone decides when movement begins.
        activate = false;
    }
    
    void Update()
    {
        frame++;
        if (frame > delay)
            activate = true;
       
            if (activate)
            {
                // Lowering yMove every active frame before scaling it by deltaTime makes the fall
                // speed up.
                yMove -= 0.2f;
                transform.localPosition = transform.localPosition + new Vector3(xMove, yMove * Time.deltaTime, zMove * Time.deltaTime);
                transform.Rotate(Vector3.up, Time.deltaTime*rotate);
                transform.Rotate(Vector3.right, Time.deltaTime*rotate);
            }
    }
}

/*
 * Tracks a character's health and maximum, raises onDeathEvent when a health write takes the value
 * from above zero to zero or below, and feeds an EnemyHealthBar from a pooled HUD prefab with the
 * health fraction each frame. The health property reads and writes through hv, and every damage,
 * healing and reset path goes through that property. Start also runs on pool reuse through
 * PoolObject_Start, and it makes the current health the maximum, so health must be set before
 * Start to define the max. While dead, Update only counts deadTimer down, and WasRecentlyAlive
 * reads that timer.
 */
using UnityEngine;

public sealed class Health : MonoBehaviour, IPoolRecycleable
{
    public GameObject shieldHUDPrefab;
    float maxHealth;

    EnemyHealthBar enemyHealthBar;
    public float healthBarScale = 1.0f;
    public Vector3 offset = new Vector3(0.0f, 2.0f, 0.0f);

    CA hv = new CA(0.0f, 0.0f);

    /// <summary>
    /// Set to 0.1 whenever health is made full and counted down only while dead, so
    /// WasRecentlyAlive stays true for about 0.1 s after death.
    /// </summary>
    float deadTimer = 0.0f;

    // Allocations over time - the health value is periodically moved to a fresh allocation.

    bool dynamicMemory = false; // This character is created with a dynamic memory
    float dynamicAllocThreshold = 0.0f; // This value dictates how often the dynamic allocation happens

    float dynamicAllocDelay = 0.0f; // Never touch this!

    public void MakeDynamic(float threshold)
    {
        dynamicMemory = true;
        dynamicAllocThreshold = threshold;
        dynamicAllocDelay = 0.0f;
    }

    public void PoolObject_Start()
    {
        // The reference is dropped without DetachFromEnemy, so the CreateEnemyHealthBar call
        // inside Start pulls a fresh bar from the pool.
        this.enemyHealthBar = null;
        this.Start();
    }
    void IPoolRecycleable.PoolObject_Warmup()
    {
    }
    public void PoolObject_OnDestroy()
    {
        this.ClearHealthBar();
    }
    public void ClearDeathEvents()
    {
        this.onDeathEvent = null;
    }
    public float MaxHealth
    {
        get { return maxHealth; }
        set { maxHealth = value; }
    }
    public EnemyHealthBar EnemyHealthBar
    {
        get { return enemyHealthBar; }
    }

    public delegate void OnDeathHandler(GameObject go);

    public event OnDeathHandler onDeathEvent;

    public float health
    {
        get
        {
            return hv.val();
        }

        set
        {
            hv.Set(value, hv.syncval());
        }
    }

    public void DestroyHudIcons()
    {
        if (enemyHealthBar != null)
        {
            enemyHealthBar.DetachFromEnemy();
            this.enemyHealthBar = null;
        }
    }
    void Start()
    {
        // Passing the current health as both values makes it the maximum; e.g. health 120 before
        // Start gives 120 of 120.
        SetFullHealth(health, health);
        deadTimer = 0.1f;
        CreateEnemyHealthBar();
    }

    public void CreateEnemyHealthBar()
    {
        if (this.enemyHealthBar == null && shieldHUDPrefab != null)
        {
            GameObject healthBarObject = (GameObject)SceneManager.ObjectPools.Instantiate(this.shieldHUDPrefab, SceneManager.GetPartition(PartitionID.HUD));
            if (healthBarObject == null)
            {
                return;
            }
            enemyHealthBar = healthBarObject.GetComponent<EnemyHealthBar>();

            if (enemyHealthBar)
            {
                CharController charController = transform.GetComponent<CharController>();
                enemyHealthBar.Init(this, charController);
            }
        }
    }

    void Update()
    {
        if (IsDead())
        {
            this.deadTimer -= Time.deltaTime;
            return;
        }

        if (this.dynamicMemory == true)
        {
            this.dynamicAllocDelay += Time.deltaTime;
            // With a threshold of 0 the move happens on every frame with a nonzero deltaTime.
            if (this.dynamicAllocDelay > this.dynamicAllocThreshold)
            {
                this.dynamicAllocDelay = 0.0f;

                hv = new CA(hv.val(), hv.syncval());
            }
        }


        // Retried on each live frame while the prefab is set, because the pooled instantiate can
        // return null.
        if (!enemyHealthBar && shieldHUDPrefab)
        {
            CreateEnemyHealthBar();
        }

        if (enemyHealthBar)
        {
            enemyHealthBar.targetHealth = NormalisedHealth();
        }
    }

    public float GetHealth()
    {
        return (health);
    }

    public void IncrementHealth(float amountInc)
    {
        float newHealth = health + amountInc;
        // Example: health 90, max 100, +25 gives 115, which is clamped to 100; a negative amount
        // stops at 0.
        newHealth = Mathf.Clamp(newHealth, 0.0f, maxHealth);
        SetHealth(newHealth);
    }

    public void SetHealth(float amount)
    {
        float oldHealth = health;
        health = amount;
        // Fires only on the crossing from alive to dead, so further damage at zero or below raises
        // no second event.
        if (oldHealth > 0.0f && (health <= 0.0f))
        {
            if (onDeathEvent != null)
            {
                onDeathEvent(gameObject);
            }
        }
    }

    public void SetDamage(float damage)
    {
        // Not clamped, so health can go below zero and NormalisedHealth then returns a negative
        // fraction.
        SetHealth(health - damage);
    }

    public void FlashShield()
    {
        if (enemyHealthBar)
        {
            enemyHealthBar.FlashShield();
        }
    }

    public void ShowShield()
    {
        if (enemyHealthBar)
        {
            enemyHealthBar.ShowShield();
        }
    }

    public void OnChildDamaged(DamageLevel child, float hitDamageAmount)
    {
        SetDamage(hitDamageAmount);
    }

    public void SetFullHealth(float h, float max)
    {
        health = h;
        maxHealth = max;
        deadTimer = 0.1f;
    }

    public void Reset()
    {
        health = maxHealth;
    }

    public void ClearHealthBar()
    {
        if (enemyHealthBar)
        {
            // Keeps the bar and its reference and only empties the displayed target, unlike
            // DestroyHudIcons.
            enemyHealthBar.targetHealth = 0.0f;
        }
    }

    public float NormalisedHealth()
    {
        // A max of 0 reads as empty, which avoids dividing by zero; e.g. 30 of 120 gives 0.25.
        if (maxHealth > 0.0f)
        {
            return health / maxHealth;
        }

        return 0.0f;
    }

    public bool IsDead()
    {
        return (health <= 0.0f);
    }

    public bool WasRecentlyAlive()
    {
        return (deadTimer > 0.0f);
    }
}

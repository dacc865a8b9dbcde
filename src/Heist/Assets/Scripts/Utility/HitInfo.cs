/*
 * Carries one hit's details between attacker and receiver: the objects involved, where and how the
 * hit landed, and the outcomes recorded for it. Damage is either a stored flat value or, when both
 * sides have damage handlers, the attacker's handler resolved against the receiver's.
 */
using UnityEngine;

public sealed class HitInfo
{
    [System.Serializable]
    public enum DamageType
    {
        Normal,
        HeadShot,
        Explosion,
        Melee,
        OneHitKill,
        CriticalHit,
        RemoveHit
    }

    /// <summary>
    /// Damage above ONEHITKILL_DAMAGE minus 1 counts as a one-hit kill; REMOVE_DAMAGE stays below
    /// that threshold.
    /// </summary>
    public const float ONEHITKILL_DAMAGE = 999999.0f;
    public const float REMOVE_DAMAGE = 99999.0f;
    public const float EXPLOSION_SPLASH_DAMAGE = 2000.0f;
    
    public Component attackingObject;
    public Collider receivingCollider;
    public bool ignoreHit;

    public DamageType damageType;
    public Weapon.AttackSource attackSource;

    public int ownerTypeMask;
    public int ownerWeaponID;
    public int weaponSkillIndex;

    public bool hitKill;
    public bool hitDestructibleStateChange;
    public bool hitDestructibleDestroyed;
    public bool hitKillShield;
    public HitBonus hitBonus;
    public int damageCash;
    public int hitDestructibleTypeBits;
    public int scoreReward;
    public bool noXP;

    public Vector3 hitPoint = Vector3.zero;
    public Vector3 hitNormal = Vector3.forward;

    public float partScore = -1.0f;

    public WeaponDatabase.WeaponType weaponType = WeaponDatabase.WeaponType.Undefined;

    /// <summary>
    /// Defaults to 1 until SetDamage runs; returned whenever a handler pair is unavailable.
    /// </summary>
    private float damage = 1.0f;

    public void SetDamage(float value)
    {
        damage = value;
    }

    public DamageHandler attackDamageHandler { get; set; }
    
    public DamageHandler receiverDamageHandler { get; set; }

    public bool IsOneHitKill()
    {
        return damage > (ONEHITKILL_DAMAGE - 1.0f);
    }

    public float GetHitDamage()
    {
        return damage;
    }
    
    public float GetHitDamage(DamageHandler targetDamageHandler)
    {
        if (attackDamageHandler != null && targetDamageHandler != null)
        {
            return attackDamageHandler.ApplyToReceiver(targetDamageHandler);
        }
        return GetHitDamage();
    }
};

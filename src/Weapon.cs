using UnityEngine;
using System.Linq;

//no gameplay here yet just shared data. once we need to do weapon related thing that are shared
//and need to be implemented for player, friends and enemy, we can add the code in here

public class Weapon : LogicController, IPauseable
{
	public enum OwnerType
	{
		Unknown,
		Enemy,
		PlayerHuman,
		PlayerAI,
		EnemyBoss,
        PlayerUI,
		/// <summary>
		/// PlayerMain and PlayerSpec share the values of PlayerHuman and PlayerAI, so a check
		/// against PlayerHuman also matches PlayerMain.
		/// </summary>
		PlayerMain = PlayerHuman, PlayerSpec = PlayerAI,
    };
	public OwnerType ownerType = OwnerType.Unknown;
	
	public enum AttackSource
	{
		Unknown = 0,
		
		Crew_Slot0 = 1,
		Crew_Slot1 = 2,
		Crew_Slot2 = 3,
		
		Enemy = 4,
		PlayerWeaponCar = 5,
	}
	
	public AttackSource attackSource = AttackSource.Unknown;
	
	
	public int ownerTypeMask = 0;
	
	public int StatIndex {get; set; }
	
	public DamageHandler attackDamageHandler { get; set; }
	
	
	
	public void OnPause(bool doPause)
	{
		// Disabling the component stops Unity calling Update while paused; unpausing re-enables
		// it.
		this.enabled = !doPause;
	}
	
	protected int abilityCardExternalID = 0;
	public float characterboost_clipCapacity;
	public bool isCraftWeapon = true;
	
	private WeaponDatabase.WeaponInstance weaponDBInstance;
	
	public WeaponDatabase.WeaponInstance WeaponDBInstance
	{
		get {return weaponDBInstance;}
	}

	bool skillBoostActive = false;
	public bool SkillBoostActive  
	{
		get {return skillBoostActive;}
		set {skillBoostActive = value;}
	}
	
	// Use this for initialization
	protected override void Start () {
		base.Start();
		
	}
	
	protected override void Update () {
		base.Update();
	}
	
	public void RegisterWeapon(GameObject srcPrefab)
	{
		StatIndex = WeaponStatManager.RegisterWeapon(srcPrefab, gameObject);
	}
	
	public void BindWeaponDB(WeaponDatabase.WeaponInstance weaponInst)
	{
		weaponDBInstance = weaponInst;
		// The stat getters read weaponDBInstance, so this must run before any of them is called.
		InitialiseWeaponSkillData();
	}

    public bool IsCraftWeapon()
    {
        return isCraftWeapon;
    }

    public void SetIsCraftWeapon(bool _isCraftWeapon, int _abilityCardID)
    {
        isCraftWeapon = _isCraftWeapon;

        abilityCardExternalID = _abilityCardID;
    }

    void InitialiseWeaponSkillData()
    {
        
    }

	public WeaponDatabase.AmmoType GetAmmoType()
	{
		int index = (int)weaponDBInstance.ammoType;
		return (WeaponDatabase.AmmoType)index;
	}
	
	public float GetBulletsPerSecond() 
	{
		
		float stat = 0.0f;
		if (attackDamageHandler != null)
		{
			stat = attackDamageHandler.GetResolvedDamage("rof");
		}
		
		// Exactly zero counts as "not set" and falls back to the database value, so a handler
		// cannot force a rate of fire of zero.
		if (stat == 0.0f)
		{
			stat = WeaponDBInstance.bulletsPerSecond;
		}
		
		return stat;
	}

	public float GetBulletSpeed()
	{
		return WeaponDBInstance.bulletSpeed;
	}

	public float GetReloadTime() 
	{

		float stat = 0.0f;
		if (attackDamageHandler != null)
		{
			stat = attackDamageHandler.GetResolvedDamage("reload");
		}
		
		if (stat == 0.0f)
		{
			stat = WeaponDBInstance.reloadTime;
		}
		
		//2014.03.24 - added a new reload time ability card that trumps everything. 
        stat = MonoSingletonAuto<MetaAbilityManager>.Instance.ModifyStat(stat, "PlayerReload");
	
		return stat;
	}
	
	public virtual int GetClipCapacity(bool baseCapacity = false, bool flashCard = true)
	{
		float stat = 0.0f;
		if (attackDamageHandler != null)
		{
			stat = attackDamageHandler.GetResolvedDamage("clip");
		}
		
		if (stat == 0.0f)
		{
			stat = WeaponDBInstance.clipCapacity;
		}
		
		// Only human-player weapons get the card modifiers; enemies and AI use the raw stat.
		if (ownerType == OwnerType.PlayerHuman)
		{
            stat = MonoSingletonAuto<MetaAbilityManager>.Instance.ModifyStat(stat, "ClipSize", flashCard);

            // Non-craft weapons throw away both the handler value and the ClipSize modifier,
            // restarting from the database clip and applying AbilityClipSize instead.
            if (!isCraftWeapon)
			{
				// Clip size of weapon.... depends on what it is!
				// Examples: YOUR RPG-7 has 1 round per clip (by the detailed DB definition, it is the rpg-7 that has the clip capacity)
				// Examples: If you're using a rifle, but you're in Craft mode with a shotgun ability card, then you're actually using a shotgun!
				// So if we detect that here's actually using a PARTICULAR weapon then the PARTICULAR weapon number will be shown
				stat = WeaponDBInstance.clipCapacity;
				
				//*** BUT LETS STILL APPLY THE CARD EFFECTS....
                stat = MonoSingletonAuto<MetaAbilityManager>.Instance.ModifyStat(stat, "AbilityClipSize", flashCard);			
			}
		}
	
		// The cast truncates toward zero, so a modified 7.9 becomes 7.
		return (int)stat;
	}
	
	public float GetBulletLifetime()
	{
		// Minimum distance the bullets will go is 200m all things being equal
		float lifeTimePredicted = 200.0f / WeaponDBInstance.bulletSpeed; // if you want more more than 200m, use a faster weapon!
		return Mathf.Min(lifeTimePredicted, weaponDBInstance.bulletLifetime);
	}
	
}

/*
 * Gathers shooting and kill statistics per registered weapon and per owner type, and keeps a
 * running log of kills. A weapon calls RegisterWeapon once to get a stat index, then reports
 * shots, projectiles and hits with that index. Each report updates both that weapon's WeaponStat
 * and the matching owner total in globalOwnerStats. Explosion hits carry no index and update only
 * the owner totals, with the owner inferred from the attack source. ResetWeaponStats is the only
 * place that fills globalOwnerStats, so it must run before any indexed owner lookup, which
 * otherwise throws KeyNotFoundException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public sealed class WeaponStatManager : MonoSingletonAuto<WeaponStatManager>
{
	/// <summary>
	/// One entry per kill logged by RegisterKill, which always sets cardID to 0 and leaves killType
	/// at its default of 0.
	/// </summary>
	public struct Kill
	{
		public int cardID;

		public float timeStamp;

		public int weaponID;

		public int killType;
	}

	/// <summary>
	/// Serves both as a per-weapon record and as a per-owner total. The owner-only constructor
	/// leaves weaponName empty and weaponID at 0.
	/// </summary>
	public sealed class WeaponStat
	{
		public string weaponName = string.Empty;

		public int shotsFired;

		public int shotsHit;

		public int projectilesFired;

		public int totalKills;

		public int civilianKills;

		public int enemyKills;

		public int enemyShieldKills;

		public int vehicleKills;

		public int swatVehicleKills;

		public int destructibleKills;

		/// <summary>
		/// Position of this record in weaponStats. Callers pass it back to the Register methods.
		/// </summary>
		public int statIndex;

		public Weapon.OwnerType weaponOwner;

		public int weaponID;

		public int damageCash;

		public WeaponStat(Weapon comp)
		{
			this.weaponName = comp.WeaponDBInstance.name;
			this.weaponOwner = comp.ownerType;
			this.weaponID = comp.WeaponDBInstance.externalID;
		}

		public WeaponStat(Weapon.OwnerType ownerType)
		{
			this.weaponOwner = ownerType;
		}
	}

	/// <summary>
	/// Per-weapon records in registration order; a record's list position is its statIndex.
	/// </summary>
	private List<WeaponStatManager.WeaponStat> weaponStats = new List<WeaponStatManager.WeaponStat>();

	/// <summary>
	/// Maps "objectName_OwnerType" to its record, so re-registering the same name for the same
	/// owner reuses one record.
	/// </summary>
	private Dictionary<string, WeaponStatManager.WeaponStat> weaponStatMap = new Dictionary<string, WeaponStatManager.WeaponStat>();

	/// <summary>
	/// One total per owner type. Every report for a weapon is also added here under the weapon's
	/// owner.
	/// </summary>
	private Dictionary<Weapon.OwnerType, WeaponStatManager.WeaponStat> globalOwnerStats = new Dictionary<Weapon.OwnerType, WeaponStatManager.WeaponStat>();

	private List<WeaponStatManager.Kill> allKills = new List<WeaponStatManager.Kill>();

	private void Start()
	{
	}

	/// <summary>
	/// allKills is not cleared here, so the kill log survives a reset.
	/// </summary>
	public void ResetWeaponStats()
	{
		this.weaponStats.Clear();
		this.weaponStatMap.Clear();
		this.globalOwnerStats.Clear();
		foreach (Weapon.OwnerType owner in Enum.GetValues(typeof(Weapon.OwnerType)))
		{
			this.globalOwnerStats[owner] = new WeaponStatManager.WeaponStat(owner);
		}
	}

	/// <summary>
	/// Example: an object named "Rifle" owned by PlayerHuman gets the key "Rifle_PlayerHuman". A
	/// later object with the same name and owner gets back the same index and shares its counters.
	/// The object must carry a Weapon component, or the key line throws NullReferenceException.
	/// </summary>
	public static int RegisterWeapon(GameObject srcPrefab, GameObject weaponObject)
	{
        WeaponStatManager.WeaponStat weaponStat;
        Weapon component = weaponObject.GetComponent<Weapon>();
        string key = weaponObject.name + "_" + component.ownerType.ToString();
        if (!MonoSingletonAuto<WeaponStatManager>.Instance.weaponStatMap.TryGetValue(key, out weaponStat))
        {
            weaponStat = new WeaponStatManager.WeaponStat(component);
            MonoSingletonAuto<WeaponStatManager>.Instance.weaponStats.Add(weaponStat);
            MonoSingletonAuto<WeaponStatManager>.Instance.weaponStatMap[key] = weaponStat;
            // WeaponStat does not override Equals, so IndexOf matches by reference and returns the
            // index of the entry just appended.
            weaponStat.statIndex = MonoSingletonAuto<WeaponStatManager>.Instance.weaponStats.IndexOf(weaponStat);
        }
        return weaponStat.statIndex;
	}

	public static void RegisterProjectilesFired(int statIndex, int projectileCount)
	{
		// Guards only the upper bound; a negative statIndex still throws.
		if (statIndex < MonoSingletonAuto<WeaponStatManager>.Instance.weaponStats.Count)
		{
			MonoSingletonAuto<WeaponStatManager>.Instance.weaponStats[statIndex].projectilesFired += projectileCount;
			MonoSingletonAuto<WeaponStatManager>.Instance.globalOwnerStats[MonoSingletonAuto<WeaponStatManager>.Instance.weaponStats[statIndex].weaponOwner].projectilesFired += projectileCount;
		}
	}

	/// <summary>
	/// Example: with shotCount 3, the weapon's shotsFired grows by 1 while the owner total grows by
	/// 3.
	/// </summary>
	public static void RegisterShotFired(int statIndex, int shotCount = 1)
	{
		if (statIndex < MonoSingletonAuto<WeaponStatManager>.Instance.weaponStats.Count)
		{
			MonoSingletonAuto<WeaponStatManager>.Instance.weaponStats[statIndex].shotsFired++;
			MonoSingletonAuto<WeaponStatManager>.Instance.globalOwnerStats[MonoSingletonAuto<WeaponStatManager>.Instance.weaponStats[statIndex].weaponOwner].shotsFired += shotCount;
		}
	}

	public static void RegisterExplosionHit(HitInfo hitInfo)
	{
		Weapon.OwnerType ownerType = Weapon.OwnerType.Unknown;
		// Crew slot 0 counts as the human player and slots 1 and 2 as AI players. Any other source
		// stays Unknown.
		switch (hitInfo.attackSource)
		{
		case Weapon.AttackSource.Crew_Slot0:
			ownerType = Weapon.OwnerType.PlayerHuman;
			break;
		case Weapon.AttackSource.Crew_Slot1:
			ownerType = Weapon.OwnerType.PlayerAI;
			break;
		case Weapon.AttackSource.Crew_Slot2:
			ownerType = Weapon.OwnerType.PlayerAI;
			break;
		}
		// When the owner has no total yet (no reset has run), the counters are skipped, but the
		// kill is still logged and the mission manager is still notified.
		bool flag = MonoSingletonAuto<WeaponStatManager>.Instance.globalOwnerStats.ContainsKey(ownerType);
		if (hitInfo.hitKill)
		{
			if (flag)
			{
				MonoSingletonAuto<WeaponStatManager>.Instance.globalOwnerStats[ownerType].totalKills++;
			}
			// A kill is counted either as civilian or as enemy, never both. Shield kills are a
			// subset of enemy kills.
			if ((hitInfo.hitBonus & HitBonus.Civilian) != HitBonus.None)
			{
				if (flag)
				{
					MonoSingletonAuto<WeaponStatManager>.Instance.globalOwnerStats[ownerType].civilianKills++;
				}
			}
			else
			{
				if (flag)
				{
					MonoSingletonAuto<WeaponStatManager>.Instance.globalOwnerStats[ownerType].enemyKills++;
				}
				if (hitInfo.hitKillShield && flag)
				{
					MonoSingletonAuto<WeaponStatManager>.Instance.globalOwnerStats[ownerType].enemyShieldKills++;
				}
				if (ownerType == Weapon.OwnerType.PlayerHuman)
				{
					MonoSingletonAuto<MissionManager>.Instance.OnPlayerHitEnemy();
				}
			}
			WeaponStatManager.RegisterKill(hitInfo);
		}
		if (hitInfo.hitDestructibleDestroyed && flag)
		{
			MonoSingletonAuto<WeaponStatManager>.Instance.globalOwnerStats[ownerType].damageCash += hitInfo.damageCash;
		}
	}

	/// <summary>
	/// Unlike the fired counters, statIndex is not bounds-checked here, so an out-of-range index
	/// throws. A hit is counted only for colliders on the player or enemy layers. While a cover
	/// point is active, it is also counted for a car-surface collider that belongs to a
	/// HelicopterBoss.
	/// </summary>
	public static void RegisterShotHit(int statIndex, HitInfo hitInfo)
	{
		Layers layers = Layers.Default;
		// Unity's implicit bool on Object is false for a null or destroyed collider, leaving the
		// layer at Default so no hit is counted.
		if (hitInfo.receivingCollider)
		{
			layers = (Layers)hitInfo.receivingCollider.gameObject.layer;
		}
		if (layers == Layers.User_Player || layers == Layers.User_Enemy)
		{
			MonoSingletonAuto<WeaponStatManager>.Instance.weaponStats[statIndex].shotsHit++;
			MonoSingletonAuto<WeaponStatManager>.Instance.globalOwnerStats[MonoSingletonAuto<WeaponStatManager>.Instance.weaponStats[statIndex].weaponOwner].shotsHit++;
		}
		else if (MissionManager.ActiveCoverPoint != null && layers == Layers.User_CarSurface)
		{
			Transform transform = hitInfo.receivingCollider.transform;
			bool flag = false;
			// With num starting at 5, the loop checks the collider's own transform and at most
			// four ancestors before giving up.
			int num = 5;
			while (transform != null && !flag && num-- > 0)
			{
				flag = (transform.GetComponent<HelicopterBoss>() != null);
				bool flag2 = flag;
				if (flag2)
				{
					break;
				}
				transform = transform.parent;
			}
			if (flag)
			{
				MonoSingletonAuto<WeaponStatManager>.Instance.weaponStats[statIndex].shotsHit++;
				MonoSingletonAuto<WeaponStatManager>.Instance.globalOwnerStats[MonoSingletonAuto<WeaponStatManager>.Instance.weaponStats[statIndex].weaponOwner].shotsHit++;
			}
		}
		// Kills are counted even when the hit itself did not pass the layer test above.
		if (hitInfo.hitKill)
		{
			Weapon.OwnerType weaponOwner = MonoSingletonAuto<WeaponStatManager>.Instance.weaponStats[statIndex].weaponOwner;
			MonoSingletonAuto<WeaponStatManager>.Instance.weaponStats[statIndex].totalKills++;
			MonoSingletonAuto<WeaponStatManager>.Instance.globalOwnerStats[MonoSingletonAuto<WeaponStatManager>.Instance.weaponStats[statIndex].weaponOwner].totalKills++;
			if ((hitInfo.hitBonus & HitBonus.Civilian) != HitBonus.None)
			{
				MonoSingletonAuto<WeaponStatManager>.Instance.weaponStats[statIndex].civilianKills++;
				MonoSingletonAuto<WeaponStatManager>.Instance.globalOwnerStats[MonoSingletonAuto<WeaponStatManager>.Instance.weaponStats[statIndex].weaponOwner].civilianKills++;
			}
			else
			{
				MonoSingletonAuto<WeaponStatManager>.Instance.weaponStats[statIndex].enemyKills++;
				MonoSingletonAuto<WeaponStatManager>.Instance.globalOwnerStats[MonoSingletonAuto<WeaponStatManager>.Instance.weaponStats[statIndex].weaponOwner].enemyKills++;
				if (weaponOwner == Weapon.OwnerType.PlayerHuman)
				{
					MonoSingletonAuto<MissionManager>.Instance.OnPlayerHitEnemy();
				}
				if (hitInfo.hitKillShield)
				{
					MonoSingletonAuto<WeaponStatManager>.Instance.weaponStats[statIndex].enemyShieldKills++;
					MonoSingletonAuto<WeaponStatManager>.Instance.globalOwnerStats[MonoSingletonAuto<WeaponStatManager>.Instance.weaponStats[statIndex].weaponOwner].enemyShieldKills++;
				}
			}
			// The objective event is raised for every kill, civilian ones included.
			MonoSingletonAuto<ObjectiveManager>.Instance.OnObjectiveEvent("OBJ_KillCops", false);
			WeaponStatManager.RegisterKill(hitInfo);
		}
		if (hitInfo.hitDestructibleDestroyed)
		{
			MonoSingletonAuto<WeaponStatManager>.Instance.weaponStats[statIndex].damageCash += hitInfo.damageCash;
			MonoSingletonAuto<WeaponStatManager>.Instance.globalOwnerStats[MonoSingletonAuto<WeaponStatManager>.Instance.weaponStats[statIndex].weaponOwner].damageCash += hitInfo.damageCash;
		}
	}

	private static void RegisterKill(HitInfo hitInfo)
	{
		// Only projectile attackers supply a weapon ID; any other attacker logs weaponID 0.
		Projectile projectile = (object)hitInfo.attackingObject as Projectile;
		int cardID = 0;
		int weaponID = 0;
		// The mission time is passed through ZALVATIA.Math.Truncate with 2 as its second argument
		// before being stored.
		float timeStamp = ZALVATIA.Math.Truncate(MissionManager.MissionTimeElapsed(), 2);
		if (projectile != null && projectile.WeaponDBInstance != null)
		{
			weaponID = projectile.WeaponDBInstance.externalID;
		}
		MonoSingletonAuto<WeaponStatManager>.Instance.allKills.Add(new WeaponStatManager.Kill
		{
			cardID = cardID,
			timeStamp = timeStamp,
			weaponID = weaponID
		});
	}

	/// <summary>
	/// Returns a new array, but its elements are the stored WeaponStat objects.
	/// </summary>
	private WeaponStatManager.WeaponStat[] GetWeaponStatsByOwner(Weapon.OwnerType owner)
	{
		return (from stat in this.weaponStats
		where stat.weaponOwner == owner
		select stat).ToArray<WeaponStatManager.WeaponStat>();
	}

	/// <summary>
	/// Divides hits by projectiles fired, not by shots fired. Example: 200 projectiles and 50 hits
	/// give 25. An owner with no projectiles yields 0 instead of dividing by zero.
	/// </summary>
	public static float GetShotHitPercentage(Weapon.OwnerType owner)
	{
		float num = 0f;
		float num2 = 0f;
		foreach (WeaponStatManager.WeaponStat current in MonoSingletonAuto<WeaponStatManager>.Instance.weaponStats)
		{
			if (current.weaponOwner == owner)
			{
				num += (float)current.projectilesFired;
				num2 += (float)current.shotsHit;
			}
		}
		float num3 = (num == 0f) ? 0f : ZALVATIA.Math.Round(num2 / num * 100f, 2);
		return num3;
	}

	/// <summary>
	/// Sums per-weapon records, so kills from RegisterExplosionHit, which touch only owner totals,
	/// are not included.
	/// </summary>
	public static int GetTotalKills(Weapon.OwnerType owner)
	{
		int num = 0;
		foreach (WeaponStatManager.WeaponStat current in MonoSingletonAuto<WeaponStatManager>.Instance.weaponStats)
		{
			if (current.weaponOwner == owner)
			{
				num += current.totalKills;
			}
		}
		return num;
	}

	public static int GetEnemyKills(Weapon.OwnerType owner)
	{
		int num = 0;
		foreach (WeaponStatManager.WeaponStat current in MonoSingletonAuto<WeaponStatManager>.Instance.weaponStats)
		{
			if (current.weaponOwner == owner)
			{
				num += current.enemyKills;
			}
		}
		return num;
	}

	/// <summary>
	/// Reads the owner total rather than summing weapons, so explosion kills are included. Returns
	/// 0 when no total exists.
	/// </summary>
	public static int GetCivilianKills(Weapon.OwnerType owner)
	{
		if (MonoSingletonAuto<WeaponStatManager>.Instance.globalOwnerStats.ContainsKey(owner))
		{
			return MonoSingletonAuto<WeaponStatManager>.Instance.globalOwnerStats[owner].civilianKills;
		}
		return 0;
	}

	/// <summary>
	/// The per-weapon shotsFired grows by one per RegisterShotFired call, whatever shotCount was
	/// passed.
	/// </summary>
	public static int GetShotsFired(Weapon.OwnerType owner)
	{
		int num = 0;
		foreach (WeaponStatManager.WeaponStat current in MonoSingletonAuto<WeaponStatManager>.Instance.weaponStats)
		{
			if (current.weaponOwner == owner)
			{
				num += current.shotsFired;
			}
		}
		return num;
	}

	/// <summary>
	/// The array is new, but its elements are the live records; changing a field through them
	/// changes the stored statistics.
	/// </summary>
	public static WeaponStatManager.WeaponStat[] GetRawWeaponStats(Weapon.OwnerType owner)
	{
		return (from stat in (from stat in MonoSingletonAuto<WeaponStatManager>.Instance.weaponStats
		select stat)
		where stat.weaponOwner == owner
		select stat).ToArray<WeaponStatManager.WeaponStat>();
	}

	/// <summary>
	/// Kill is a struct, so the returned list holds copies that later changes to the log do not
	/// affect.
	/// </summary>
	public static List<WeaponStatManager.Kill> CopyKillList()
	{
		List<WeaponStatManager.Kill> list = new List<WeaponStatManager.Kill>();
		foreach (WeaponStatManager.Kill current in MonoSingletonAuto<WeaponStatManager>.Instance.allKills)
		{
			list.Add(current);
		}
		return list;
	}

	/// <summary>
	/// Each Global getter and setter indexes globalOwnerStats directly and throws
	/// KeyNotFoundException before ResetWeaponStats has run.
	/// </summary>
	public static int Global_GetProjectilesFired(Weapon.OwnerType owner)
	{
		return MonoSingletonAuto<WeaponStatManager>.Instance.globalOwnerStats[owner].projectilesFired;
	}

	public static int Global_GetShotsFired(Weapon.OwnerType owner)
	{
		return MonoSingletonAuto<WeaponStatManager>.Instance.globalOwnerStats[owner].shotsFired;
	}

	public static int Global_GetShotsHit(Weapon.OwnerType owner)
	{
		return MonoSingletonAuto<WeaponStatManager>.Instance.globalOwnerStats[owner].shotsHit;
	}

	public static int Global_GetDamageCash(Weapon.OwnerType owner)
	{
		return MonoSingletonAuto<WeaponStatManager>.Instance.globalOwnerStats[owner].damageCash;
	}

	/// <summary>
	/// Replaces the owner's damage total rather than adding to it.
	/// </summary>
	public static void Global_SetDamageCash(Weapon.OwnerType owner, int val)
	{
		MonoSingletonAuto<WeaponStatManager>.Instance.globalOwnerStats[owner].damageCash = val;
	}

	public static int Global_GetSWATVehicleKills(Weapon.OwnerType owner)
	{
		return MonoSingletonAuto<WeaponStatManager>.Instance.globalOwnerStats[owner].swatVehicleKills;
	}

	public static int Global_GetVehicleKills(Weapon.OwnerType owner)
	{
		return MonoSingletonAuto<WeaponStatManager>.Instance.globalOwnerStats[owner].vehicleKills;
	}

	public static int Global_GetEnemyShieldKills(Weapon.OwnerType owner)
	{
		return MonoSingletonAuto<WeaponStatManager>.Instance.globalOwnerStats[owner].enemyShieldKills;
	}

	public static int Global_GetEnemyKills(Weapon.OwnerType owner)
	{
		return MonoSingletonAuto<WeaponStatManager>.Instance.globalOwnerStats[owner].enemyKills;
	}

	public static int Global_GetCivilianKills(Weapon.OwnerType owner)
	{
		return MonoSingletonAuto<WeaponStatManager>.Instance.globalOwnerStats[owner].civilianKills;
	}
}

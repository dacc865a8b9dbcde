/*
 * Loads weapon definitions from the JSON data file requested through ServerDataManager, parses
 * them with LitJson into a list of WeaponDBItem, and builds a dictionary from externalID to list
 * index. Every lookup below goes through that list or dictionary, so LoadData's callback must have
 * run first. The lookups differ on a miss: one leaves its ref argument untouched, one returns the
 * first entry, one returns null. WeaponInstance copies a database item field by field and adds
 * per-instance progress.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using LitJson;
using System;
using System.Reflection;

public sealed class WeaponDatabase : MonoSingletonAuto<WeaponDatabase>
{
	public enum WeaponID
	{
		None = 0,
		
		RPG7_1000 = 1000,
		ChinaLake_1001 = 1001,
		P540_1002 = 1002,
		Minigun_1003 = 1003,
		T14_1004 = 1004,
		PKM_1005 = 1005,
		Model500_1006 = 1006,
		Galatz_1007 = 1007,
		
		CraftPistol = 1100,
		CraftRifle = 1101,
		CraftShotgun = 1102,
		CraftAutomatic = 1103,
		CraftFirst = CraftPistol,
		/// <summary>
		/// CraftLast is 1100 + 99 = 1199, so CraftWeapon accepts externalIDs 1100 to 1199
		/// inclusive.
		/// </summary>
		CraftLast = CraftPistol + 99 ,
		
		Glock_17_Enemy_Lvl_1_1200 = 1200,
		MP5_Enemy_Lvl_1_1201 = 1201,
		Remington_870_Enemy_Lvl_1_1202 = 1202,
		M4_Enemy_Lvl_1_1203 = 1203,
		Sig_SG_550_SR_Enemy_Lvl_1_1204 = 1204,
		
		Glock_24_Boss_Lvl_1_1300 = 1300,
		Beretta_93R_Boss_Lvl_1_1301 = 1301,
		Glock_17_Dual_Boss_Lvl_1_1302 = 1302,
		Raging_Bull_Dual_Boss_Lvl_1_1303 = 1303,
		M134_Minigun_Boss_Lvl1_1304 = 1304, 
		
		GrenadeThrow_Enemy_Lvl_1_1400 = 1400,
	}
	
	public enum WeaponType
	{
		AssaultRifle,
		Grenades,
		Pistol,
		Heavy,
		LMG,
		Rifle,
		Shotgun,
		SMG,
		Sniper,
		ThrownGrenade,
		Boost,
		
		Undefined,
		
	}
	
	public enum WeaponSkill
	{
		OneHitKill,
		Explosive,
	}

	public enum AmmoType
	{
		Normal,
		DumDum,
		ArmourPiercing,
		Incendiary,
		Tracer,
		Explosive,
		GrenadeFrag,
		GrenadeLaunched,
		Mine,
		RPG,
		Pipebomb,
		TNT,
		Molotov,
		ClusterGrenade,
        StunGrenade,
        HydroShock,
		DU, 
	
		/// <summary>
		/// None is an alias, so Undefined and None are the same value, -1.
		/// </summary>
		Undefined = -1,
		None = Undefined,


	}
	
	//Parse code here as we have a sync issue in enums on the server
	public static bool GetIsEventWeapon(int externalID)
	{
		// Inclusive range: 20000 and 29999 count as event weapons, 30000 does not.
		return (externalID >= 20000 &&
			externalID <= 29999);
	}
	
	public class WeaponDBItem
	{
		public string name;
		public int externalID;
		public string prefabPath;
		public string friendlyIcon;
        public WeaponType type;
        public WeaponSkill skill;
        public AmmoType ammoType;
        public int fireType;
		public bool automaticReload;	

		public float bulletsPerSecond;
		public float spread;
		public int blastCount;
		public float bulletSpeed;
		public float bulletLifetime;
		public int burstCount;

		public string soundShotPlayer;
		public string soundShotEnemy;
		public string[] soundShotAlternate;
		public string soundShotReload;
		public string soundCasing;	
	
		public string animType;
		public string projectileSet;


		public int clipCapacity;
		public float bulletAttack;
		public float reloadTime;

		public float XPBase;

		public int repPoints;
		public int rarity;
        public int[] evolveRP;
	}
	
	public sealed class WeaponInstance : WeaponDBItem
	{
		public int level;
		public float XP;
		public int evolutionLevel;
		
		public WeaponInstance(WeaponDBItem item)
		{
			
			// Reads each public field from the item's runtime type and writes it by name onto this
			// object. Every field of a WeaponDBItem exists here because WeaponInstance derives
			// from it. Arrays such as evolveRP end up as the same array reference, and level, XP
			// and evolutionLevel keep their defaults.
			Type type = item.GetType();
			FieldInfo[] WeaponDBAttributes = type.GetFields();
			foreach (var attribute in WeaponDBAttributes)
			{
				FieldInfo field = GetType().GetField(attribute.Name);
				var attributeValue = attribute.GetValue(item);
				field.SetValue(this, attributeValue);
				
			}
			
		}
		
		public bool CraftWeapon()
		{
			return (externalID >= (int)(WeaponID.CraftFirst) && 
				externalID <= (int)(WeaponID.CraftLast));
		}
		
	}
	
	static List<WeaponDBItem> weaponList = null;
	static Dictionary<int, int> weaponIDtoIndex = null;
	
	
	public static int INFINITE_AMMO_CLIP_SIZE = 9999;
	
	public static List<WeaponDBItem> WeaponList
	{
		get
		{
			return weaponList;
		}
	}
	
	public static void LoadData() 
	{
		// The callback returns true only if parsing and the index build both succeed. A duplicate
		// externalID makes Add throw, so it returns false with the dictionary holding only the
		// entries before the duplicate.
		MonoSingletonAuto<ServerDataManager>.Instance.RequestDataFile("HeistWeapons.JSON", delegate(string data)
		{
            try
            {
                weaponList = JsonMapper.ToObject<List<WeaponDBItem>>(data);
                
                // Create a lookup table to speed up access/lookup
                weaponIDtoIndex = new Dictionary<int, int>();
                for (int i=0; i<weaponList.Count; i++)
                {
                    WeaponDBItem w = weaponList[i];
                    weaponIDtoIndex.Add(w.externalID, i);
                }
            }
            catch (Exception)
            {
                return false;
            }
            
            return true;
		});
	}
	
	public bool GetWeaponByID(int externalID, ref WeaponDBItem w)
	{
		int index;
		// On a miss w keeps whatever it held on entry and the method returns false.
		if (weaponIDtoIndex.TryGetValue(externalID, out index) == true)
		{
			w = weaponList[ index ];
			return true;
		}
		return false;
	}

	public static WeaponDBItem GetWeaponByID(int externalID)
	{
		int index;
		if (weaponIDtoIndex.TryGetValue(externalID, out index) == true)
		{
			return weaponList[index];
		}

		// An unknown ID falls back to the first list entry, and an empty list throws here instead.
		return weaponList[0];
	}

	public static bool GetWeaponOutByID(int externalID, out WeaponDBItem w)
	{
		int index;
		if (weaponIDtoIndex.TryGetValue(externalID, out index) == true)
		{
			w = weaponList[ index ];
			return true;
		}
		w = null;
		return false;
	}
	
	public static string WeaponName(int id)
	{
		// Only the list is checked, so the dictionary is assumed to exist whenever the list does.
		if (weaponList == null)
			return "Cannot resolve weapon name";
		
		int index;
		if (weaponIDtoIndex.TryGetValue(id, out index) == true)
		{
			return weaponList[index].name;
		}
		
		return "WEAPON NOT FOUND";
	}
	
	public static int WeaponIDFromName(string weaponName)
	{
		// Linear search with an exact, case-sensitive name match. If no name matches, the result
		// is WeaponID.None, which is 0.
		WeaponDBItem found = weaponList.FirstOrDefault(weapon => weapon.name == weaponName);
		int id = (found != null) ? found.externalID : (int)WeaponID.None;
		return id;
	}
	
	public static string WeaponAssetPathFromID(int id)
	{
		int index;
		// An empty prefabPath counts as having no asset. For example, "Weapons/Rifle" becomes
		// "Weapons/Rifle.prefab".
		if (weaponIDtoIndex.TryGetValue(id, out index) == true &&
			weaponList[index].prefabPath != string.Empty)
		{
			return WeaponAssetFullPath(weaponList[index].prefabPath);
		}
		return string.Empty;
	}
	
	public static string WeaponAssetFullPath(string partialPath){ return partialPath + ".prefab"; }
	
	public static string WeaponAssetPrefabName(string partialPath)
	{
		// "Weapons/Guns/M4" gives "M4". A path with no slash gives LastIndexOf -1, so the whole
		// string is returned.
		return partialPath.Substring( partialPath.LastIndexOf("/") + 1);	
	}
		
	public static WeaponInstance CreateWeaponInstance(int id)
	{
		WeaponDBItem item = new WeaponDBItem();
		// If id is not found, item stays a blank WeaponDBItem, so the instance gets default field
		// values.
		WeaponDatabase.Instance.GetWeaponByID(id, ref item);
		
		WeaponInstance instance = new WeaponInstance(item);
	
		
		return instance;
	}
	
	public static WeaponDBItem FindWeaponFromPrefab(GameObject srcPrefab)
	{
		foreach (WeaponDBItem weapon in weaponList)
		{
			if (WeaponDatabase.WeaponAssetPrefabName(weapon.prefabPath) == srcPrefab.name)
			{
				WeaponDBItem instance = new WeaponDBItem();
				// The ref lookup replaces the new object with the list entry itself, so the caller
				// receives the shared entry, not a copy.
				WeaponDatabase.Instance.GetWeaponByID(weapon.externalID, ref instance);
				return instance;
			}
		}
		
		return null; 
	}
	
	public static WeaponType GetTypeFromName(string name)
	{
		// Enum.Parse is case-sensitive and throws on a name that is not a WeaponType member.
		return (WeaponType) Enum.Parse(typeof(WeaponType), name);
	}

	public static WeaponType GetWeaponType(int externalID)
	{
		WeaponDBItem weaponItem;
		if (GetWeaponOutByID(externalID, out weaponItem) == false) return WeaponDatabase.WeaponType.Undefined;
		return weaponItem.type;
	}
	
	public static WeaponDBItem GetRandomWeapon()
	{
		// The int overload excludes the maximum, so the index runs from 0 to Count - 1.
		int random = UnityEngine.Random.Range(0, weaponList.Count);
		return weaponList[random];
	}

    public static bool IsDualWield(int weaponID)
    {
        WeaponDBItem wepItem = GetWeaponByID(weaponID);

        // fireType 3 and 4 both count as dual wield. Unknown IDs are judged by the fallback first
        // entry.
        return wepItem.fireType == 4 || wepItem.fireType == 3;
    }
}

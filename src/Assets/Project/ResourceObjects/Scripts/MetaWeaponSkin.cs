using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Holds per-weapon-type material lists and turns each list into a lookup keyed by skinid_partid.
/// </summary>
public class MetaWeaponSkin : MonoBehaviour 
{	
	// Store references to useful materials; the material name (after any path) is expected to
	// start with skinid_partid
	public List<Material> materials_Rifle = new List<Material>();
	public List<Material> materials_Auto = new List<Material>();
	public List<Material> materials_Shotgun = new List<Material>();
	public List<Material> materials_Pistol = new List<Material>();
	
	/// <summary>
	/// A null GameObject or a missing MetaWeaponSkin gives an empty map, never null.
	/// </summary>
	public static IDictionary<string,Material> MaterialMap( GameObject go, string weaponType )
	{
		if( go != null )
		{
			MetaWeaponSkin skin = go.GetComponent<MetaWeaponSkin>();
			if( skin != null )
			{
				return skin.MaterialMap( weaponType );
			}
		}
		return new Dictionary<string, Material>();
	}

	// Build a lookup of material name by skinid_partid to the actual material object
	public IDictionary<string,Material> MaterialMap( string weaponType )
	{
		// The match is exact and case-sensitive. "Automatic" selects materials_Auto, and any other
		// string gives an empty map.
		if( weaponType == "Rifle" )
		{
			return BuildMaterialMap( materials_Rifle );
		}
		else if( weaponType == "Automatic" )
		{
			return BuildMaterialMap( materials_Auto );
		}
		else if( weaponType == "Shotgun" )
		{
			return BuildMaterialMap( materials_Shotgun );
		}
		else if( weaponType == "Pistol" )
		{
			return BuildMaterialMap( materials_Pistol );
		}
		return new Dictionary<string, Material>();
	}

	private IDictionary<string,Material> BuildMaterialMap( IList<Material> materials )
	{
		Dictionary<string,Material> lookup = new Dictionary<string, Material>();
		foreach( Material m in materials )
		{
			if( m == null )
			{
				continue;
			}
			// Strip any path from the material name, then key by its first two parts: skinid_partid
			string fullName = m.name;
			// With no slash LastIndexOf is -1, so start is 0. "Skins/12_3_metal" gives the key
			// "12_3".
			int start = fullName.LastIndexOf( "/" ) + 1;
			string shortName = fullName.Substring( start, fullName.Length - start );
			string[] split = shortName.Split( '_' );
			// Each short name needs an underscore, or split[1] is out of range.
			string key = split[0] + "_" + split[1];
			// A later material with the same key replaces the earlier one.
			lookup[key] = m;
		}
		return lookup;
	}

}

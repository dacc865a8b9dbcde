/*
 * Works as a scene-wide lookup table for animator controllers and projectile-set prefabs, keyed by
 * enum value. Each static accessor reads the MonoSingleton<WeaponResourceHolder>.Instance
 * component and casts its enum argument to an int index into one of four serialized lists. Each
 * list's element order must therefore match the enum's declaration order. A list shorter than its
 * enum throws ArgumentOutOfRangeException when a later member is requested.
 */
using System.Collections.Generic;
using UnityEngine;

public sealed class WeaponResourceHolder : MonoSingleton<WeaponResourceHolder>
{
	/// <summary>
	/// The declaration order is the list index: Pistol reads element 0 and MiniGun reads element 4
	/// of whichever controller list is asked for.
	/// </summary>
	public enum AnimControllerType
	{
		Pistol,
		Regular,
		DualWield,
		RPG,
		MiniGun
	}

	/// <summary>
	/// Set_AR maps to weaponProjectileSets[0] and Set_DU to [15], so that list needs sixteen
	/// entries in this order.
	/// </summary>
	public enum ProjectileSetTypes
	{
		Set_AR,
		Set_HG,
		Set_HVY,
		Set_LMG,
		Set_SG,
		Set_SMG,
		Set_GrenadeLaunched,
		Set_GrenadeThrown,
		Set_MiniGun,
		Set_TNTThrown,
		Set_MineThrown,
		Set_PipebombThrown,
		Set_MolotovThrown,
		Set_ClusterThrown,
		Set_StunThrown,
		Set_DU
	}

	public List<RuntimeAnimatorController> weaponAnimcontrollers;

	public List<RuntimeAnimatorController> weaponStandingAnimcontrollers;

	public List<RuntimeAnimatorController> weaponAllyAnimcontrollers;

	public List<GameObject> weaponProjectileSets;

	/// <summary>
	/// The three controller accessors share one enum, so the regular, standing and ally lists must
	/// be laid out alike.
	/// </summary>
	public static RuntimeAnimatorController AnimController(WeaponResourceHolder.AnimControllerType type)
	{
		return MonoSingleton<WeaponResourceHolder>.Instance.weaponAnimcontrollers[(int)type];
	}

	public static RuntimeAnimatorController AnimControllerStanding(WeaponResourceHolder.AnimControllerType type)
	{
		return MonoSingleton<WeaponResourceHolder>.Instance.weaponStandingAnimcontrollers[(int)type];
	}

	public static RuntimeAnimatorController AnimControllerAlly(WeaponResourceHolder.AnimControllerType type)
	{
		return MonoSingleton<WeaponResourceHolder>.Instance.weaponAllyAnimcontrollers[(int)type];
	}

	public static GameObject ProjectileSetPrefabs(WeaponResourceHolder.ProjectileSetTypes type)
	{
		return MonoSingleton<WeaponResourceHolder>.Instance.weaponProjectileSets[(int)type];
	}
}

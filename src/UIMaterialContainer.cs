/*
 * A serializable holder of material arrays for grunt, alternate grunt, commander and boss icons.
 */
using UnityEngine;

/// <summary>
/// Loading UI Material stuff.
/// </summary>
[System.Serializable]
public sealed class UIMaterialContainer
{
    public Material[] material_GruntIcon;
	public Material[] material_AlternateGruntIconA;
	public Material[] material_AlternateGruntIconB;
    public Material[] material_CommanderIcon;
    public Material[] material_BossIcon;
}

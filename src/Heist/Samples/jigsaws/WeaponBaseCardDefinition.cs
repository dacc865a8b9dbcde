/*
 * Base weapon definition from JSON; initialCraftParts lists friendly IDs of its starter reference
 * parts.
 */
using System;

public class WeaponBaseCardDefinition : CardDefinition
{
	public String type;
	public String damageString;
	public int[] partsPerRarity;
	public int weaponExternalID;
    public string jigsawFriendlyID;
	public String[] initialCraftParts;

	public WeaponBaseCardDefinition(){}
}

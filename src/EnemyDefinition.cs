// One enemy archetype of HeistEnemyDefs.JSON.
public class EnemyDefinition
{
	public string friendlyID;
	public string skinGroup;
	public int[] weaponExternalID;
	public string damageReceiveString;
}

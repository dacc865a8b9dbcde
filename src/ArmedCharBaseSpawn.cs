// A spawn point whose characters carry a weapon, held with one of the animation sets.
public class ArmedCharBaseSpawn : CharBaseSpawn
{
	public enum AnimSet
	{
		Unarmed,
		HandGun,
		MachineGun,
		DualWield,
		Heavy,
	}

	public AnimSet defaultAnimSet = AnimSet.MachineGun;

	public bool DefaultIsUnarmed()
	{
		return defaultAnimSet == AnimSet.Unarmed;
	}
}

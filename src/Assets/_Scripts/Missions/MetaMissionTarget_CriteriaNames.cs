// Target criteria of a mission stage; parsed by name from the mission's target parameters.
public enum MetaMissionTarget_CriteriaNames
{
	None,
	MaxBullets,
	MinAccuracy,
	MaxCivilians,
	PropertyDamage,
}

// The kinds of craftable weapon; each has a "<Type>Base" card (Pistol 4000, Shotgun 4001, Rifle 4002, Automatic 4003).
public enum CraftWeaponTypes
{
	None,
	Pistol,
	Shotgun,
	Rifle,
	Automatic,
}

// The part slots of a crafted weapon (a part card's partType names one).
public enum CraftWeaponPartTypes
{
	Body,
	Barrel,
	Feed,
	Accessory,
	Skin,
}

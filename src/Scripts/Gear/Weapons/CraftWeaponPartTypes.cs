public enum CraftWeaponPartTypes
{
Body,
}

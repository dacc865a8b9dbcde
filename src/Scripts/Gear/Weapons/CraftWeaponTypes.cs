public enum CraftWeaponTypes
{
None,
}

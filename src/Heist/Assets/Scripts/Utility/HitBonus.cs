public enum HitBonus
{
None,
}

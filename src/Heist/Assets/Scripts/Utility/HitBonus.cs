// What a hit scores extra for (flags, a hit can have several).
[System.Flags]
public enum HitBonus
{
	None = 0,
	Civilian = 0x1,
	SpecialTarget = 0x2,
	Boss = 0x4,
	PartScore = 0x8,
}

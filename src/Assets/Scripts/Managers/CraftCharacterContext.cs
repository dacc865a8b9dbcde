// Which crafted character a PlayerManager call is about.
public enum CraftCharacterContext
{
	Player,
	Profile,
	ProfileExternal,
	Opponent,
}

// Object layers of the game's own scenes.
public static class PlutoObjectLayer
{
	// The first user layer: the character creation camera renders the dressed-up puppets on it.
	public const int CharCreatePrefab = 8;
}

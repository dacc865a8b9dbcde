/// <summary>
/// Data holder pairing a deckSetID string with an array of deck strings.
/// </summary>
public class EnemyDeckSet
{
	public string deckSetID;
	public string[] decks;
}

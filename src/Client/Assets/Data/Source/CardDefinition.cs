public class CardDefinition
{
	public int externalID;
	public string friendlyID;
	public string rarity;
	public bool deprecated;
}

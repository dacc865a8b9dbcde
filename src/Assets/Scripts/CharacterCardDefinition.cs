public class CharacterCardDefinition : CardDefinition
{
	public string bodyType;

	public CharacterCardDefinition()
	{
	}
}

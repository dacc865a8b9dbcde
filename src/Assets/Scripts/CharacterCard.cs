public class CharacterCard : CardTypeBase
{
	public CharacterCard()
	{
	}
}

public class CharacterPartCard : CardTypeBase
{
	public CharacterPartCard()
	{
	}
}

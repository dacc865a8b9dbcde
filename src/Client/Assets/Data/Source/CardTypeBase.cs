public abstract class CardTypeBase
{
	protected CardTypeBase()
	{
	}
}

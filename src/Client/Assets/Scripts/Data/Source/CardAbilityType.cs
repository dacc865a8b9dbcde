/*
 * Card type marker for ability cards; Cards<AbilityCard> filters compare against it.
 */
using LitJson;

public class AbilityCard : CardTypeBase
{
    public AbilityCard() : base()
    {
    }
}

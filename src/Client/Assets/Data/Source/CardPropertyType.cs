/*
 * Card type marker for property cards; Cards<PropertyCard> filters compare against it.
 */
using LitJson;

public class PropertyCard : CardTypeBase
{
    public PropertyCard() : base()
	{
	}
}

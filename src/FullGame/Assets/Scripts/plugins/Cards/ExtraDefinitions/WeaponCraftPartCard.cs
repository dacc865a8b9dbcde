/// <summary>
/// Card type registered for craft-part definitions; it adds no state.
/// </summary>
public class WeaponCraftPartCard : CardTypeBase
{
    public WeaponCraftPartCard(){}
}

/// <summary>
/// Base weapon card; field index 0 holds base-part cards, 1 craft-part cards.
/// </summary>
public class WeaponBaseCard : CardTypeBase
{
    public enum FieldIndices
    {
        basePartCards = 0,
        craftPartCards = 1,
        dataSize
    }
    public WeaponBaseCard() {}
}

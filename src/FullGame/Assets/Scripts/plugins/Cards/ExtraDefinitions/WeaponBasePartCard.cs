/// <summary>
/// Card type for base-part (jigsaw) cards; MetaWeaponManager supplies their body text.
/// </summary>
public class WeaponBasePartCard : CardTypeBase 
{
	public WeaponBasePartCard(){}
}

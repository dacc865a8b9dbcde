/// <summary>
/// JSON-loaded base-part definition; type ties it to a weapon type's jigsaw count.
/// </summary>
public class WeaponBasePartCardDefinition : CardDefinition 
{
    public string type;
    public int partNumber;

	public WeaponBasePartCardDefinition(){}
}

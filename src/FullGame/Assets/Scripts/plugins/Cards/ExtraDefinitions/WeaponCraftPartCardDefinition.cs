/// <summary>
/// JSON-loaded craft part: weapon type, part slot, prefab path and damage string.
/// </summary>
public class WeaponCraftPartCardDefinition : CardDefinition
{
    public string type;
    public string partType;
    public string prefabPath;
    public string damageString;

    public WeaponCraftPartCardDefinition(){}
}

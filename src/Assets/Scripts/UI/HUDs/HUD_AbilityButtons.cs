using UnityEngine;

/// <summary>
/// SkillAbility class. Contains all information about a specific skill.
/// </summary>
public class SkillAbility
{
	public int skillID = 0;
	public int abilityCardID = 0;

	public string iconName = string.Empty;
	public string friendlyName = string.Empty;

	public int skillCount = -1;
	
	/// <summary>
	/// The parameter order (icon, skill id, count, name, card id) differs from the field order.
	/// </summary>
	public SkillAbility(string _iconName, int _skillID, int _skillCount, string _friendlyName, int _abilityCardID)
	{
		iconName = _iconName;
		skillID = _skillID;
		skillCount = _skillCount;
		friendlyName = _friendlyName;
		abilityCardID = _abilityCardID;
	}
}

/*
 * Ability card definition data, plus two calls that drive the HUD skill button at hudSkillIdx.
 */
using LitJson;

public class AbilityCardDefinition : CardDefinition
{
    public string actionType;
    public int[] awardExIDs;
    public string uiGroup;
    public string subText;
    public int level;
    public string[] modifyStatA;
    public string[] conditionA;
    public string[] modifyAmountA;
    public int masteryInc;
    public int maxMastery;
    public int hudSkillIdx;
    public bool pulsing;

    public AbilityCardDefinition()
    {
         
    }

	/// <summary>
	/// Calls PulseSkillActiveHUD with false only while pulsing is unset. PulseCard sets pulsing,
	/// after which FlashCard does nothing, and nothing in this class clears it.
	/// </summary>
	public void FlashCard()
	{
		if(!pulsing)
			HUD_3DSkillButton.Instance.PulseSkillActiveHUD(hudSkillIdx, false);
	}

	public void PulseCard()
	{
		pulsing = true;
		HUD_3DSkillButton.Instance.PulseSkillActiveHUD(hudSkillIdx, true);
	}
}

/// <summary>
/// Extension and static helpers for character cards and allies that do no work: each method returns
/// an empty string, zero or false, with any out values set to zero.
/// </summary>
public static class DEPRECATEDMetaUtils
{
	public static string DEPRECATEDAssetKey(this CharacterCard card)
	{
		return string.Empty;
	}

	public static string DEPRECATEDAllyCharacterAsset(DEPRECATEDMetaFellow ally)
	{
		return string.Empty;
	}

	/// <summary>
	/// The result is false and both levels are zero for any card.
	/// </summary>
	public static bool DEPRECATEDCharacterLevelChange(CharacterCard card, out int prevLevel, out int currLevel)
	{
		prevLevel = currLevel = 0;
		return false;
	}

	public static bool DEPRECATEDCharacterXPChange(CharacterCard card, out int prevXP, out int currXP)
	{
		prevXP = currXP = 0;
		return false;
	}

	public static float DEPRECATEDExpToNextLevel(CharacterCard card, int level)
	{
		return 0f;
	}
}

public class CharacterPartCardDefinition : CardDefinition
{
	public string bodyType;
	public string bodyPart;
	public string prefabPath;

	public CharacterPartCardDefinition()
	{
	}

	// Parts the player owns come first, then the rarer ones.
	public int SortKey()
	{
		CardRarity cardRarity;
		int rarityValue = System.Enum.TryParse(rarity, out cardRarity) ? (int)cardRarity : 0;
		if (MonoSingletonAuto<ProfileManager>.Instance.FindCard(externalID) != null)
		{
			return 1000 + rarityValue;
		}
		return rarityValue;
	}

	// The part's prefab if the asset exists, else the body type's default part (when asked for) or empty.
	public string ValidatedPrefabPath(bool useDefault)
	{
		if (!string.IsNullOrEmpty(prefabPath) && AssetManager.AssetExists(prefabPath))
		{
			return prefabPath;
		}
		if (useDefault)
		{
			return MonoSingletonAuto<CharacterManager>.Instance.DefaultPartAsset(bodyType, bodyPart);
		}
		return string.Empty;
	}
}

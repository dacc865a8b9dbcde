public enum CardRarity
{
	None,
	Common,
	Uncommon,
	Rare,
	Epic,
	Legendary,
}

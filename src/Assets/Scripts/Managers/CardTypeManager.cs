/*
 * Declares the card definition classes and card classes for access, gacha and commodity cards; of
 * the definitions, only gacha and commodity add fields of their own.
 */
using UnityEngine;

public class AccessCardDefinition : CardDefinition 
{
}

public class AccessCard : CardTypeBase
{
}

public class GachaCardDefinition : CardDefinition 
{
	public string	gachaDeck;
	public string	type;
}

public class GachaCard : CardTypeBase
{
	
}

public class CommodityCardDefinition : CardDefinition 
{
	public string	type;
}



public class CommodityCard : CardTypeBase
{
	public enum FieldIndices
	{
		amount = 0,
		type = 1,
		/// <summary>
		/// dataSize comes after type, so it equals 2, the number of data fields.
		/// </summary>
		dataSize,
	};
}

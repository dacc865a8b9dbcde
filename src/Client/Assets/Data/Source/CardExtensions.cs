/*
 * Typed accessors on MetaCard. The amount setters and the commodity getter check the card type
 * with VerifyType and do nothing, or return 0, when it does not match. The weapon base accessors
 * keep base part IDs in Data[0] and craft part IDs in Data[1] as comma-separated text.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public static class MetaCardExtensions
{
    #region CommodityCard
    public static int CommodityCardAmount(this MetaCard card)
    {
        if (!card.VerifyType<CommodityCard>(true))
            return 0;

        return card.GetValue();
    }

	public static void SetCommodityCardAmount( this MetaCard card, int amount )
	{
		if( !card.VerifyType<CommodityCard>(true) )
			return;
		
		card.SetValue( amount );
	}

	public static void SetWeaponBasePartCardAmount( this MetaCard card, int amount )
	{
		if( !card.VerifyType<WeaponBasePartCard>(true) )
			return;
		
		card.SetValue( amount );
	}

	public static void SetAbilityCardAmount(this MetaCard card, int amount)
	{
		if (!card.VerifyType<AbilityCard>(true))
			return;

		card.SetValue(amount);
	}

    #endregion

    #region WeaponBaseCard
    public static List<MetaID> WeaponBasePartCards(this MetaCard card)
    {
        card.VerifyType<WeaponBaseCard>(true);

        return CSVToStringArray(card.Data[0]);
    }

    public static void SetWeaponBasePartCards(this MetaCard card, List<MetaID> baseParts)
    {
        card.VerifyType<WeaponBaseCard>(true);
        card.Data[0] = CSVFromStringArray(baseParts);
    }

    public static List<MetaID> WeaponCraftPartCards(this MetaCard card)
    {
        card.VerifyType<WeaponBaseCard>(true);

        return CSVToStringArray(card.Data[1]);
    }

    public static void SetWeaponCraftPartCards(this MetaCard card, List<MetaID> craftParts)
    {
        card.VerifyType<WeaponBaseCard>(true);
        card.Data[1] = CSVFromStringArray(craftParts);
    }
    #endregion

    /// <summary>
    /// Splits on commas without trimming, so 'a,b' gives two IDs and an empty string gives one
    /// empty ID.
    /// </summary>
    private static List<MetaID> CSVToStringArray( string str )
    {
        string[] array = str.Split(',');
        var list = new List<MetaID>(array.Length);
        foreach (var v in array)
        {
            list.Add((MetaID) v);
        }
        return list;
    }

    private static string CSVFromStringArray( List<MetaID> vals )
    {
        // Duplicates are removed before joining, so [a, b, a] is stored as 'a,b', and an empty
        // list becomes an empty string.
        var valsSet = vals.Distinct().ToArray();
        var str = string.Empty;
		for( var i = 0; i < valsSet.Length; ++i )
        {
			str += (string) valsSet[i];
            if (i < valsSet.Length - 1)
                str += ",";
        }
        return str;
    }
}

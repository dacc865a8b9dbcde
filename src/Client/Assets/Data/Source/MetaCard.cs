using System;
using System.Collections.Generic;
using UnityEngine;

public class MetaCard
{
	// The card's data strings as the server sends them; Length is kept for the callers that treat it as an array.
	public class DataList : List<string>
	{
		public DataList()
		{
		}

		public DataList(IEnumerable<string> values) : base(values)
		{
		}

		public int Length
		{
			get { return Count; }
		}
	}

	public MetaID InternalID;
	public int ExternalID;
	public DataList Data;

	public MetaCard()
	{
	}

	public MetaCard(MetaCard other)
	{
		InternalID = other.InternalID;
		ExternalID = other.ExternalID;
		Data = other.Data == null ? null : new DataList(other.Data);
	}

	public MetaID internalID
	{
		get { return InternalID; }
	}

	public int externalID
	{
		get { return ExternalID; }
	}

	public Type CardType()
	{
		return MonoSingletonAuto<CardDefinitionManager>.Instance.CardTypeFromExternalID(ExternalID);
	}

	public bool VerifyType<T>(bool logError) where T : CardTypeBase
	{
		if (CardType() == typeof(T))
		{
			return true;
		}
		if (logError)
		{
			Debug.LogError("MetaCard " + ExternalID + " is not a " + typeof(T).Name);
		}
		return false;
	}

	public int GetValue()
	{
		int value;
		if (Data == null || Data.Count == 0 || !int.TryParse(Data[0], out value))
		{
			return 0;
		}
		return value;
	}

	public void SetValue(int value)
	{
		if (Data == null)
		{
			Data = new DataList();
		}
		if (Data.Count == 0)
		{
			Data.Add(value.ToString());
		}
		else
		{
			Data[0] = value.ToString();
		}
	}

	public bool IsAbilityCard()
	{
		return CardType() == typeof(AbilityCard);
	}

	public bool IsAccessCard()
	{
		return CardType() == typeof(AccessCard);
	}

	public bool IsCommodityCard()
	{
		return CardType() == typeof(CommodityCard);
	}

	public bool IsCharacterBaseCard()
	{
		return CardType() == typeof(CharacterCard);
	}

	public bool IsJigsawCard()
	{
		return CardType() == typeof(WeaponBasePartCard);
	}

	public bool IsWeaponBaseCard()
	{
		return CardType() == typeof(WeaponBaseCard);
	}

	public bool IsPVPStageCard()
	{
		return CardType() == typeof(PVPStageCard);
	}

	public bool IsPVPCard()
	{
		Type type = CardType();
		return type == typeof(PVPStageCard) || type == typeof(PVPDefenderCard);
	}
}

using System;
using UnityEngine;

/// <summary>
/// Collection of utilities that abstract away details of the PVP stage cards
/// The associated json format should be an impl detail of the PVPStageCards
/// </summary>
public static class PVPStageCardExtensions
{
	/// <summary>
	/// Deserializes the PVP data of a stage or defender card, returns null if it is not valid
	/// </summary>
	public static MetaPvPDataStruct Deserialize(this MetaCard card)
	{
		MetaPvPDataStruct pvpData = null;
		// A parse failure leaves pvpData null, so the validation below rejects it and null is
		// returned.
		try
		{
			pvpData = LitJson.JsonMapper.ToObject<MetaPvPDataStruct>(card.Data[0]);
		}
		catch (Exception e)
		{
			Debug.LogError("Failed to deserialize PVP stage card - " + e.Message);
		}
		if (card.CardType() == typeof(PVPDefenderCard))
		{
			if (ValidateDefender(pvpData))
			{
				return pvpData;
			}
		}
		else if (card.CardType() == typeof(PVPStageCard))//probably not needed, but just in case editor uses this method
		{
			if (ValidateStage(pvpData))
			{
				return pvpData;
			}
		}
		// Cards of any other type are never accepted.
		return null;
	}

	/// <summary>
	/// Validates the PVPData structure for a defender card
	/// </summary>
	private static bool ValidateDefender(MetaPvPDataStruct pvpData)
	{
		if (pvpData == null)
		{
			return false;
		}

		return true;
	}

	/// <summary>
	/// Validates the PVPData structure for a stage card
	/// </summary>
	private static bool ValidateStage(MetaPvPDataStruct pvpData)
	{
		if (pvpData == null)
		{
			return false;
		}

		// Missing arrays become empty so callers can loop over them without null checks; this
		// changes the returned struct in place.
		if (pvpData.DI == null)
		{
			pvpData.DI = new MetaID[0];
		}
		if (pvpData.DC == null)
		{
			pvpData.DC = new int[0];
		}
		if (pvpData.CI == null)
		{
			pvpData.CI = new MetaID[0];
		}
		if (pvpData.CC == null)
		{
			pvpData.CC = new int[0];
		}

		// DC holds one count per DI entry and CC one per CI entry, so their lengths must match.
		if (pvpData.DC.Length != pvpData.DI.Length)
		{
			return false;
		}
		if (pvpData.CC.Length != pvpData.CI.Length)
		{
			return false;
		}

		return true;
	}

}

/*
 * Holds a player's profile as public fields and builds a multi-line text dump of it. ToString
 * takes most values from these fields, but reads the UID, AnalID and health from
 * ProfileManager.Instance rather than from this object. It also turns the weapon and body card IDs
 * into friendly names through ProfileManager and CardDefinitionManager.
 */
using UnityEngine;

public class Profile
{
	public enum DEPRECATEDCrewSlots
	{
		DEPRECATEDcrewSlot0,
		DEPRECATEDcrewSlot1,
		DEPRECATEDcrewSlot2
	}

	public MetaUTF8String Name;

	public string AdminID;

	public string InviteID;

	public MetaID CartelUID;

	public MetaID ReqCartelMsg;

	public ServerTime FirstLogin;

	public ServerTime LastHealthUpdate;

	public float Health;

	public MetaID WeaponInternalID;

	public MetaID BodyInternalID;

	public int LastXPReward;

	public int LastIncomeReward;

	public string FaceBookID;

	public bool PendingPurchase;

	public bool Specere;

	public bool InviteUsed;

	public bool BeatenTheBank;

	public int IconLeaguePersonal;

	public ServerTime HaloPersonal;

	public int NGC4826;

	public int RainDay;

	public ServerTime RainLastTime;

	public string DEPRECATEDclientString;

	/// <summary>
	/// Equals the number of values in DEPRECATEDCrewSlots.
	/// </summary>
	public static readonly int DEPRECATEDMaxCrewMembers = 3;

	public override string ToString()
	{
		string text = string.Empty;
		// Each line is one label and value plus a newline; the string casts depend on conversions
		// declared for MetaUTF8String and MetaID.
		text = text + (string)Name + "\n";
		text = text + "ProfID " + (string)ProfileManager.Instance.GetUID() + "\n";
		text = text + "AnalID " + (string)ProfileManager.Instance.GetAnalID() + "\n";
		text = text + "AdminID " + AdminID + "\n";
		text = text + "InviteID " + InviteID + "\n";
		text = text + "InviteUsed " + InviteUsed + "\n";
		text = text + "BeatenTheBank " + BeatenTheBank + "\n";
		text = text + "Cartel " + (string)CartelUID + "\n";
		text = text + "Cartel request " + (string)ReqCartelMsg + "\n";
		text = text + "FirstLogin " + FirstLogin + "\n";
		text = text + "FaceBookID " + FaceBookID + "\n";
		text = text + "PendingPurchase " + PendingPurchase + "\n";
		text = text + "IconLeaguePersonal " + IconLeaguePersonal + "\n";
		text = text + "HaloPersonal " + HaloPersonal + "\n";
		text = text + "NGC4826 " + NGC4826 + "\n";
		text = text + "RainDay " + RainDay + "\n";
		text = text + "RainLastTime " + RainLastTime + "\n";
		// Health comes from ProfileManager here, not from the Health field.
		text = text + "Health " + ProfileManager.Instance.Health() + "\n";
		// The weapon line appears only when the ID is valid and the card is found; otherwise it is
		// left out without notice.
		if (WeaponInternalID.Valid())
		{
			MetaCard metaCard = ProfileManager.Instance.FindCard(WeaponInternalID);
			if (metaCard != null)
			{
				string text2 = CardDefinitionManager.Instance.ExternalIDToFriendlyID(metaCard.ExternalID);
				text = text + "Weapon " + text2 + "\n";
			}
		}
		if (BodyInternalID.Valid())
		{
			MetaCard metaCard2 = ProfileManager.Instance.FindCard(BodyInternalID);
			if (metaCard2 != null)
			{
				string text3 = CardDefinitionManager.Instance.ExternalIDToFriendlyID(metaCard2.ExternalID);
				text = text + "Body " + text3 + "\n";
			}
		}
		return text;
	}
}

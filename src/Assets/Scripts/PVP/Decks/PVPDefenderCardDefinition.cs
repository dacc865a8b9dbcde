using System;
using System.Collections.Generic;
using System.Linq;


/// <summary>
/// Mostly just extending CardDefinition to provide build cost.
/// </summary>
public class PVPDefenderCardDefinition : CardDefinition
{
	public int unlockLevel;
	public bool isConsumable;
	public int buildDays;
	public int buildTime;//New build time implementation - Interval in minutes
	public string[] buildCost;
	public string[] buyCost;//New Cost system - producer:itemCount 
	public string deckSet;
	public string[] deckBuffs;
	public string[] sourceDecks;
	public string[] targetDecks;
	public int numSlots;
	public bool canAdd;
	public bool canRemove;
	public int minInstances;//used for auto-adding default defenders

	public int BuildCost(string commodity, int notFound)
	{
		return CommodityCost(buildCost, commodity, notFound);
	}

	public int BuyCost(string commodity, int notFound)
	{
		return CommodityCost(buyCost, commodity, notFound);
	}

	/// <summary>
	/// Entries look like "name:count", and the first entry containing the commodity text is used. A
	/// missing entry, a wrong colon count or a non-integer count all return notFound. For example,
	/// "gold:250" gives 250.
	/// </summary>
	private int CommodityCost(string[] costs, string commodity, int notFound)
	{
		int idx = costs.FindIndex(0, x => x.Contains(commodity));
		if (idx == -1)
		{
			return notFound;
		}
		string[] toks = costs[idx].Split(':');
		if (toks.Length != 2)
		{
			return notFound;
		}
		int val;
		if (!int.TryParse(toks[1], out val))
		{
			return notFound;
		}
		return val;
	}

	/// <summary>
	/// Higher keys sort first in AllDefenders. Owned consumables get 10000 and unowned ones 9000;
	/// other owned defenders get 5000 minus the unlock level and the rest 2000 minus it, so lower
	/// unlock levels lead within each group.
	/// </summary>
	public int SortKey()
	{
		//Dragons are first
		if (isConsumable)
		{
			if (MonoSingletonAuto<ProfileManager>.Instance.FindCard(externalID) != null)
			{
				return 10000;
			}
			return 9000;
		}
		
		//Cards the player have always come first, also defenders
		if (MonoSingletonAuto<ProfileManager>.Instance.FindCard(externalID) != null)
		{
			return 5000 - unlockLevel;
		}

		return 2000 - unlockLevel;
	}

	/// <summary>
    /// Finds the external id of the corresponding PVPDefenderCard for the defender's card definition.
    /// </summary>
    public int TypeBaseExternalID()
    {
        List<PVPDefenderCardDefinition> allDefenders = CardDefinitionManager.Instance.CardDefinitions<PVPDefenderCardDefinition>().ToList();
        // The prefix is the text before the first underscore; the first definition whose friendly
        // ID contains it supplies the shared base ID. For example, "archer_2" looks for "archer".
        string myTypePrefix          = friendlyID.Split('_')[0];
        PVPDefenderCardDefinition defender = allDefenders.Find(x => x.friendlyID.Contains(myTypePrefix));
        return defender.externalID;
    }

}

/*
 * Prices shop entries and finds them by card ID or by entry ID. Each PurchaseItem reads its gold,
 * cash or token price from strings of the form commodity:amount, returning a sentinel when a price
 * is missing or malformed. Weapon discounts are subtracted from gold and cash prices.
 * MetaPurchaseManager loads the entries from HeistPurchase.JSON and builds two lookup maps that
 * all its queries read.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;
using LitJson;
using Prime31;

[System.Serializable]
public class PurchaseItem
{
	/// <summary>
	/// This sentinel marks a price that is absent or unparsable, and each CanBuyWith property
	/// compares against it.
	/// </summary>
	const int goldCostNotFound = 99999999;
	const int cashCostNotFound = 99999999;
	const int tokenCostNotFound = 99999999;

	public string[]		items;
	public string[]		visibilityCriteria;
	public string[]		costs;
	public string		id;
	public string		context;
	public bool discountWeapon;

	public bool CanBuyWithGold
	{
		get
		{
			return (GoldCost == goldCostNotFound) ? false : true;
		}
	}

	public bool CanBuyWithCash
	{
		get
		{
			return (CashCost == cashCostNotFound) ? false : true;
		}
	}

	public bool CanBuyWithTokens
	{
		get
		{
			return (TokenCost == tokenCostNotFound) ? false : true;
		}
	}


	public int GoldCost
	{
		get
		{ 
			return CommodityCost("commodityGold", goldCostNotFound);
		}
	}

	/// <summary>
	/// The buff percentage is divided by 100 and the discount is rounded up. For example, cost 33
	/// with 20 gives 33 - ceil(6.6) = 26.
	/// </summary>
	public int DiscountGoldCost
	{
		get
		{
			int costGold = CommodityCost("commodityGold", goldCostNotFound);
			if( discountWeapon && costGold != goldCostNotFound )
			{
				float discount = MonoSingletonAuto<ProfileManager>.Instance.PlotBuffDiscountWeaponPrice()/100.0f;
				return (costGold - Mathf.CeilToInt(costGold*discount));
			}
			return costGold;
		}
	}

	public int CashCost
	{
		get
		{
			return CommodityCost("commodityCash", cashCostNotFound);
		}
	}

	public int DiscountCashCost
	{
		get
		{
			int costCash = CommodityCost("commodityCash", cashCostNotFound);
			if( discountWeapon && costCash != cashCostNotFound )
			{
				float discount = MonoSingletonAuto<ProfileManager>.Instance.PlotBuffDiscountWeaponPrice()/100.0f;
				return (costCash - Mathf.CeilToInt(costCash*discount));
			}
			return costCash;
		}
	}
	
	public int TokenCost
	{
		get
		{
			return CommodityCost("commodityToken", tokenCostNotFound);
		}
	}

	public int DiscountTokenCost
	{
		get
		{
			return TokenCost; // No building that discounts Tokens right now
		}
	}
	
	/// <summary>
	/// Only the first priced currency is checked, in the order gold, cash, token. An entry with
	/// both gold and cash prices is judged on gold alone.
	/// </summary>
	public bool CanAfford()
	{
		int costGold = DiscountGoldCost;
		if( costGold != goldCostNotFound )
		{
			return MonoSingletonAuto<ProfileManager>.Instance.Gold() >= costGold;
		}
		
		int costCash = DiscountCashCost;
		if( costCash != cashCostNotFound )
		{
			return MonoSingletonAuto<ProfileManager>.Instance.Cash() >= costCash;
		}

		int costToken = DiscountTokenCost;
		if( costToken != tokenCostNotFound )
		{
			return MonoSingletonAuto<ProfileManager>.Instance.Token() >= costToken;
		}
		
		return false;
	}
	
	/// <summary>
	/// The first entry containing the commodity name is used. It must split on ':' into exactly two
	/// parts with an integer second part, so "commodityCash:250" gives 250.
	/// </summary>
	int CommodityCost(string commodity, int notFound)
	{
	    int index = CollectionExtensionMethods.FindIndex(costs, 0 , x => x.Contains(commodity));
		if(index == -1)
		{
			return notFound;
		}
		
		string[] costString = costs[index].Split(new char[] {':'});
		if(costString.Length != 2)
		{
			return notFound;
		}
		
		int cost;
		if(!int.TryParse(costString[1], out cost))
		{
			return notFound;
		}

		return cost;
	}
}

public sealed class MetaPurchaseManager : MonoSingletonAuto<MetaPurchaseManager>
{	
	List<PurchaseItem> metaPurchaseItems;
	
	Dictionary<string, List<PurchaseItem>> metaPurchaseIDToItemMap;
	Dictionary<string, PurchaseItem> metaPurchaseUIDToItemMap;

	public void LoadData()
	{
		MonoSingletonAuto<ServerDataManager>.Instance.RequestDataFile(
			"HeistPurchase.JSON",
			(string data) =>
			{
				try
				{
					
				   metaPurchaseItems = JsonMapper.ToObject<List<PurchaseItem>>(data);			    
				    BuildPurchaseMap();
				}
				catch (Exception e)
				{
					Debug.LogError("!!!!! " + e.ToString());
					return false;
				}
				return true;
			});
	}

	/// <summary>
	/// One entry is listed under every card ID in its items. In the UID map, a repeated entry id
	/// keeps the last entry.
	/// </summary>
	void BuildPurchaseMap()
	{		
		metaPurchaseIDToItemMap = new Dictionary<string,List<PurchaseItem>>();
		metaPurchaseUIDToItemMap = new Dictionary<string, PurchaseItem>();
		
		foreach(PurchaseItem purchaseItem in metaPurchaseItems)
		{
			foreach(string id in purchaseItem.items)
			{
				if(!metaPurchaseIDToItemMap.ContainsKey(id))
				{
					metaPurchaseIDToItemMap[id] = new List<PurchaseItem>();
				}
				
				metaPurchaseIDToItemMap[id].Add(purchaseItem);
			}
			metaPurchaseUIDToItemMap[purchaseItem.id] = purchaseItem;
		}
	}
	
	public List<PurchaseItem> GetPurchaseItemsByCardID(int externalID)
	{
		string friendlyID = MonoSingletonAuto<CardDefinitionManager>.Instance.ExternalIDToFriendlyID(externalID);
		return GetPurchaseItemsByCardID(friendlyID);
	}
	
	public List<PurchaseItem> GetPurchaseItemsByCardID(string friendlyID)
	{	
		List<PurchaseItem> purchaseItems = null;

		if(!metaPurchaseIDToItemMap.TryGetValue(friendlyID, out purchaseItems))
		{
			return null;
		}
		
		return purchaseItems;
	}

	public List<PurchaseItem> GetPurchaseItemsByCardIDAndContext(int externalID, string context)
	{
		string friendlyID = MonoSingletonAuto<CardDefinitionManager>.Instance.ExternalIDToFriendlyID(externalID);
		return GetPurchaseItemsByCardIDAndContext(friendlyID, context);
	}

	/// <summary>
	/// A card with no entries returns null, while a card whose entries match no context returns an
	/// empty list.
	/// </summary>
	public List<PurchaseItem> GetPurchaseItemsByCardIDAndContext(string friendlyID, string context)
	{	
		List<PurchaseItem> purchaseItems = GetPurchaseItemsByCardID(friendlyID);
		if(purchaseItems == null)
		{
			return null;
		}

		List<PurchaseItem> purchaseitem_in_context = purchaseItems.Where(x => x.context == context)
													.Select(x => x).ToList();
		return purchaseitem_in_context;
	}
	

	public PurchaseItem GetPurchaseItem(string uid)
	{
		PurchaseItem item = null;
		
		if(!metaPurchaseUIDToItemMap.TryGetValue(uid, out item))
		{
			return null;
		}
		
		return item;	
	}


	public bool CanAffordItem( PurchaseItem item )
	{		
		return item.CanAfford();
	}

}

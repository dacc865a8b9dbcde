/*
 * Describes a card event. PurchaseUID picks the index-th purchase UID, and MetaPurchaseManager
 * resolves it into a gold cost or a number of card pulls. Both return 0 when no purchase item is
 * found. The friendly ID is appended to fixed prefixes to build the text keys that TextManager
 * turns into heading and body text.
 */
using UnityEngine;

public class CardEventItem
{
	public CardEventItem()
	{
	}
	
	public string friendlyID;
	public string uid;
	public string[] purchaseUIDs;
	public string[] exampleRewards;
	public string[] assetPath;
	
	public int GoldCost(int index)
	{
		PurchaseItem purchaseItem = MetaPurchaseManager.Instance.GetPurchaseItem(this.PurchaseUID(index));
		
		if(purchaseItem == null)
		{
			return 0;
		}
		else
		{
			return purchaseItem.GoldCost;
		}
	}
	
	public int NumCardPulls(int index)
	{
		PurchaseItem purchaseItem = MetaPurchaseManager.Instance.GetPurchaseItem(this.PurchaseUID(index));
		
		if(purchaseItem == null)
		{
			return 0;
		}
		else
		{
			return purchaseItem.items.Length;
		}
	}
		
	/// <summary>
	/// An index outside purchaseUIDs throws here, so GoldCost and NumCardPulls throw too.
	/// </summary>
	public string PurchaseUID(int index)
	{
		return this.purchaseUIDs[index];
	}
	
	public string HeadingTextRaw()
	{
		return "CARDEVENT_HDR_" + this.friendlyID;
	}
	
	public string HeadingText()
	{
		return TextManager.Msg(this.HeadingTextRaw());
	}
	
	public string BodyText()
	{
		return TextManager.Msg("CARDEVENT_BODY_" + this.friendlyID);
	}
}

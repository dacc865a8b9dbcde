using System;
using System.Collections.Generic;
using UnityEngine;

// In-app purchases of gold packs. The packs come from MetaConsts.goldTiersA
// ("productId,goldQuantity,priceTier" entries joined by '|'). A purchase is pre-validated with the
// meta server, then the store is asked, then the store's receipt is validated with the meta server,
// whose reply gives the gold. The store is SmartIAPListener, the billing service stand-in: it lists no
// prices (itemInfo stays null) and answers a purchase unpaid unless its answer (StorePurchasePaid) came first.
public sealed class PurchaseManager : MonoSingletonAuto<PurchaseManager>
{
	public enum PurchaseErrorCodes
	{
		None,
		Completed,
		Cancelled,
		Failed,
		Invalid,
		InvalidCanRetry,
		Network,
		Populate,
		Cache,
		Restricted,
		PreFailed,
	}

	public delegate void PurchaseDelegate(PurchaseErrorCodes errorCode, string errorText);

	public sealed class IapItemInfo
	{
		public string title;
		public string price;
		public string priceCurrencyCode;
		public float priceValue;
	}

	public sealed class IapItem
	{
		public string productId;
		public int quantity;
		public int priceTier;
		public int offerQuantity;
		public IapItemInfo itemInfo;
		public string lm_formatted_price = string.Empty;
	}

	IapItem[] iapCacheItems = new IapItem[0];
	string iapCacheSource;
	IapItem pendingItem;
	PurchaseDelegate pendingDelegate;
	string storeReceipt;
	string storeSignature;

	public IapItem[] IapCacheItems { get { return iapCacheItems; } }

	// True once the store has listed every pack (title and price).
	public bool IapCacheValid
	{
		get
		{
			foreach (IapItem item in iapCacheItems)
			{
				if (item.itemInfo == null)
				{
					return false;
				}
			}
			return iapCacheItems.Length > 0;
		}
	}

	public bool PurchaseOffers { get; private set; }
	public string PurchaseUid { get; private set; }
	public string PurchaseStoreName { get; private set; }
	public string PurchaseIapId { get; private set; }
	public int PurchaseGoldQuantity { get; private set; }
	public int PurchasePriceTier { get; private set; }
	public float PurchaseTotalPricePaid { get; private set; }
	public string PurchaseCurrencyCode { get; private set; }

	public void PrepareToPurchase(int storeMode)
	{
		PurchaseOffers = storeMode == (int)OfferManager.StoreMode.Offers;
		PurchaseUid = string.Empty;
		PurchaseStoreName = SmartIAPListener.StoreName;
		PurchaseIapId = string.Empty;
		PurchaseGoldQuantity = 0;
		PurchasePriceTier = 0;
		PurchaseTotalPricePaid = 0.0f;
		PurchaseCurrencyCode = string.Empty;

		string source = MetaConstsManager.metaConsts != null ? MetaConstsManager.metaConsts.goldTiersA : null;
		if (source != iapCacheSource)
		{
			iapCacheSource = source;
			iapCacheItems = ParseGoldTiers(source);
		}
	}

	// Returns how many packs are left without a gold quantity.
	public int UpdateIapQuantities()
	{
		int missing = 0;
		foreach (IapItem item in iapCacheItems)
		{
			item.offerQuantity = item.quantity;
			if (item.quantity <= 0)
			{
				missing++;
			}
		}
		return missing;
	}

	// Returns how many packs are left without a price tier.
	public int UpdateIapTiers()
	{
		int missing = 0;
		foreach (IapItem item in iapCacheItems)
		{
			if (item.priceTier <= 0)
			{
				missing++;
			}
		}
		return missing;
	}

	public void RequestPurchase(IapItem item, PurchaseDelegate del)
	{
		if (pendingItem != null)
		{
			del(PurchaseErrorCodes.PreFailed, "A purchase is already in progress");
			return;
		}

		PurchaseUid = Guid.NewGuid().ToString();
		PurchaseStoreName = SmartIAPListener.StoreName;
		PurchaseIapId = item.productId;
		PurchaseGoldQuantity = Mathf.CeilToInt((item.offerQuantity > 0 ? item.offerQuantity : item.quantity) * MonoSingletonAuto<OfferManager>.Instance.ConsumeIAPMultiplier());
		PurchasePriceTier = item.priceTier;
		PurchaseTotalPricePaid = 0.0f;
		PurchaseCurrencyCode = item.itemInfo != null ? item.itemInfo.priceCurrencyCode : string.Empty;

		pendingItem = item;
		pendingDelegate = del;
		storeReceipt = null;
		storeSignature = null;
		MonoSingletonAuto<AnalyticsDataManager>.Instance.IapAction("PurchaseStart", PurchaseErrorCodes.None, string.Empty);

		MonoSingletonAuto<ProfileManager>.Instance.RequestPurchasePreValidate(item.productId, PurchaseCurrencyCode, item.lm_formatted_price, PurchaseGoldQuantity, delegate(bool error)
		{
			if (error)
			{
				PurchaseAnswer(PurchaseErrorCodes.PreFailed, MonoSingletonAuto<ServerDataManager>.Instance.GetErrorString());
			}
			else if (storeReceipt == null)
			{
				PurchaseAnswer(PurchaseErrorCodes.Failed, SmartIAPListener.UnpaidAnswer);
			}
			else
			{
				ValidatePurchase();
			}
		});
	}

	// The store's answer that the purchase in progress is paid: the purchase's receipt and its signature.
	public void StorePurchasePaid(string receipt, string signature)
	{
		if (pendingItem != null)
		{
			storeReceipt = receipt;
			storeSignature = signature;
		}
	}

	// The meta server checks the store's receipt and, if it accepts, its reply gives the gold.
	void ValidatePurchase()
	{
		if (pendingItem.itemInfo != null)
		{
			PurchaseTotalPricePaid = pendingItem.itemInfo.priceValue;
		}

		ServerDataManager.ServerResponseDel validated = delegate(bool error)
		{
			if (!error)
			{
				PurchaseAnswer(PurchaseErrorCodes.Completed, string.Empty);
			}
			else if (MonoSingletonAuto<ServerDataManager>.Instance.GetErrorType() == ServerDataManager.ServerErrorType.NetworkError)
			{
				PurchaseAnswer(PurchaseErrorCodes.InvalidCanRetry, MonoSingletonAuto<ServerDataManager>.Instance.GetErrorString());
			}
			else
			{
				PurchaseAnswer(PurchaseErrorCodes.Invalid, MonoSingletonAuto<ServerDataManager>.Instance.GetErrorString());
			}
		};
#if UNITY_ANDROID
		MonoSingletonAuto<ProfileManager>.Instance.RequestPurchaseValidateGoogle(storeSignature, storeReceipt, validated);
#else
		MonoSingletonAuto<ProfileManager>.Instance.RequestPurchaseValidateApple(storeReceipt, validated);
#endif
	}

	void PurchaseAnswer(PurchaseErrorCodes errorCode, string errorText)
	{
		PurchaseDelegate del = pendingDelegate;
		pendingItem = null;
		pendingDelegate = null;

		MonoSingletonAuto<AnalyticsDataManager>.Instance.IapAction("VerifyEnd", errorCode, errorText);
		del(errorCode, errorText);
	}

	static IapItem[] ParseGoldTiers(string goldTiers)
	{
		List<IapItem> items = new List<IapItem>();
		if (!string.IsNullOrEmpty(goldTiers))
		{
			foreach (string entry in goldTiers.Split('|'))
			{
				string[] fields = entry.Split(',');
				IapItem item = new IapItem();
				item.productId = fields[0].Trim();
				if (fields.Length > 1)
				{
					int.TryParse(fields[1], out item.quantity);
				}
				if (fields.Length > 2)
				{
					int.TryParse(fields[2], out item.priceTier);
				}
				items.Add(item);
			}
		}
		return items.ToArray();
	}
}

using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// Helpers the menu screens share: currency checks before a purchase (and what the purchase
// spent, for analytics), time and rank formatting, the icon sprite names of cartels and
// leagues, offers at trigger points, and the Android back button.
public static class MenuMode_Helpers
{
	// Player levels are grouped into ranks of this many levels.
	public const int LevelsPerRank = 10;

	private static readonly Color[] rankColours =
	{
		new Color(0.80f, 0.80f, 0.80f), new Color(0.40f, 0.85f, 0.30f), new Color(0.25f, 0.55f, 1.00f),
		new Color(0.65f, 0.35f, 0.95f), new Color(1.00f, 0.60f, 0.10f), new Color(1.00f, 0.25f, 0.25f)
	};

	public static int cachedPurchaseCost_CashSpent = 0;
	public static int cachedPurchaseCost_GoldSpent = 0;
	public static int cachedPurchaseCost_TokenSpent = 0;

	// Each purchase checks the player's balance: when it covers the cost the spend is recorded
	// and onComplete is told the purchase was not cancelled. Otherwise the shop is offered:
	// onCurrencyPurchase hears whether currency was bought (without it the purchase is tried
	// again after buying, and cancelled when the shop is closed); with no shop, or when the
	// caller asks for none, it is cancelled.
	public static void AttemptPurchaseWithCash(int cost, ServerDataManager.ServerResponseDel onComplete, ServerDataManager.ServerResponseDel onCurrencyPurchase = null)
	{
		AttemptPurchase(cost, 0, onComplete, onCurrencyPurchase);
	}

	public static void AttemptPurchaseWithCash(int cost, ServerDataManager.ServerResponseDel onComplete, bool offerShop)
	{
		AttemptPurchase(cost, 0, onComplete, null, offerShop);
	}

	public static void AttemptPurchaseWithGold(int cost, ServerDataManager.ServerResponseDel onComplete, ServerDataManager.ServerResponseDel onCurrencyPurchase = null)
	{
		AttemptPurchase(cost, 1, onComplete, onCurrencyPurchase);
	}

	public static void AttemptPurchaseWithToken(int cost, ServerDataManager.ServerResponseDel onComplete, ServerDataManager.ServerResponseDel onCurrencyPurchase = null)
	{
		AttemptPurchase(cost, 2, onComplete, onCurrencyPurchase);
	}

	private static int Balance(int currency)
	{
		ProfileManager profile = MonoSingletonAuto<ProfileManager>.Instance;
		return currency == 0 ? profile.Cash() : (currency == 1 ? profile.Gold() : profile.Token());
	}

	private static void AttemptPurchase(int cost, int currency, ServerDataManager.ServerResponseDel onComplete, ServerDataManager.ServerResponseDel onCurrencyPurchase, bool offerShop = true)
	{
		int balance = Balance(currency);
		cost = Mathf.Max(0, cost);
		bool affordable = cost <= balance;
		cachedPurchaseCost_CashSpent = (affordable && currency == 0) ? cost : 0;
		cachedPurchaseCost_GoldSpent = (affordable && currency == 1) ? cost : 0;
		cachedPurchaseCost_TokenSpent = (affordable && currency == 2) ? cost : 0;
		if (affordable)
		{
			if (onComplete != null)
			{
				onComplete(false);
			}
			return;
		}

		ModalShopDialog shop = ModalShopDialog.FindDialogObject("UIRoot:ShopDialog");
		if (!offerShop || shop == null || !shop.SetDialogCamera(MenuController.CurrentPrimaryMenuScene()))
		{
			if (onComplete != null)
			{
				onComplete(true);
			}
			return;
		}

		// However the shop is left, currency was bought only if the balance went up.
		Action<UIControl> onShopDone = x =>
			{
				bool bought = Balance(currency) > balance;
				if (onCurrencyPurchase != null)
				{
					onCurrencyPurchase(!bought);
				}
				else if (bought)
				{
					AttemptPurchase(cost, currency, onComplete, null);
				}
				else if (onComplete != null)
				{
					onComplete(true);
				}
			};
		shop.SetActionHandler(onShopDone, true);
		shop.SetCloseHandler(onShopDone, true);
		shop.InvokeDialog(false);
	}

	// Tests PVP defences on the PVP mission's job cards: the player's own at the stage the
	// meta constants name, or another player's at the stage given.
	public static void TestPVPDefences()
	{
		TestPVPDefences(null, MetaConstsManager.metaConsts.pvpTestDefendStageIndex);
	}

	public static void TestPVPDefences(string profileID, int stageIndex)
	{
		MissionData missionData = MonoSingletonAuto<MissionManager>.Instance.Mission(MetaConstsManager.metaConsts.pvpMissionUIDs[0]);
		missionData.EnumerateStages(delegate(bool error)
			{
				if (error)
				{
					ServerErrorHandler.ProcessServerError();
					return;
				}
				missionData.SelectStage(stageIndex);
				MetaID opponentID = profileID != null ? (MetaID)profileID : null;
				MonoSingleton<MenuController>.Instance.RawLogicMode<MenuMode_JobCards>().SetMissionData(missionData, false, false, opponentID, null);
				MenuController.TransitionToMode(MenuController.MenuModes.jobCards);
			});
	}

	// Lays out and renders the UI under a GameObject now rather than at the next frame.
	public static void ForceUpdate(GameObject go)
	{
		if (go == null)
		{
			return;
		}
		UIElement[] elements = go.GetComponentsInChildren<UIElement>(true);
		foreach (UIElement element in elements)
		{
			element.Invalidate(UIElement.InvalidateFlags.Measure | UIElement.InvalidateFlags.Arrange | UIElement.InvalidateFlags.Render);
		}
		List<UIRoot> roots = new List<UIRoot>();
		foreach (UIElement element in elements)
		{
			UIRoot root = element as UIRoot ?? element.Root;
			if (root != null && !roots.Contains(root))
			{
				roots.Add(root);
			}
		}
		foreach (UIRoot root in roots)
		{
			root.ForceUpdate();
		}
	}

	// "2d 05h", "5h 07m" or "7m 09s"; times in the past show as "0m 00s".
	public static string FormatTime(TimeSpan time)
	{
		if (time < TimeSpan.Zero)
		{
			time = TimeSpan.Zero;
		}
		if (time.Days > 0)
		{
			return string.Format("{0}d {1:00}h", time.Days, time.Hours);
		}
		if (time.Hours > 0)
		{
			return string.Format("{0}h {1:00}m", time.Hours, time.Minutes);
		}
		return string.Format("{0}m {1:00}s", time.Minutes, time.Seconds);
	}

	public static int GetRank(int level)
	{
		return Mathf.Max(0, level - 1) / LevelsPerRank;
	}

	public static int GetLevelForNextRank(int level)
	{
		return (GetRank(level) + 1) * LevelsPerRank + 1;
	}

	// How far a level is through its rank, 0 at the rank's first level.
	public static float GetNormalisedRankProgress(int level)
	{
		return (Mathf.Max(0, level - 1) % LevelsPerRank) / (float)LevelsPerRank;
	}

	public static string GetRankName(int rank)
	{
		return TextManager.Msg("RANK_" + rank);
	}

	public static void SetRankName(UITextBlock textBlock, int rank)
	{
		if (textBlock != null)
		{
			textBlock.Text = GetRankName(rank);
		}
	}

	public static Color GetRankColor(int rank)
	{
		return rankColours[Mathf.Clamp(rank, 0, rankColours.Length - 1)];
	}

	public static Color GetAbilityCardMasteryColor(int masteryLevel)
	{
		return rankColours[Mathf.Clamp(masteryLevel, 0, rankColours.Length - 1)];
	}

	public static float GetNormalisedHealth()
	{
		ProfileManager profile = MonoSingletonAuto<ProfileManager>.Instance;
		float pool = profile.AttributeHealthRemapValue();
		return pool > 0.0f ? Mathf.Clamp01(profile.Health() / pool) : 0.0f;
	}

	public static string GetCartelAccessibilityAsManagedText(MetaCartel.Accessibility access)
	{
		return "CARTEL_Accessibility_" + access;
	}

	public static string GetCartelRankAsText(MetaCartelRank rank)
	{
		return TextManager.Msg("CARTEL_Rank_" + rank);
	}

	public static string GetCartelIconFromIndex(int index)
	{
		return string.Format("CartelIcon_{0:00}", index);
	}

	public static string GetCartelLeagueIconFromIndex_Small(int index)
	{
		return string.Format("LeagueCartel_{0:00}_Small", index);
	}

	public static string GetCartelLeagueIconFromIndex_Large(int index)
	{
		return string.Format("LeagueCartel_{0:00}_Large", index);
	}

	public static string GetPlayerLeagueIconFromIndex_Small(int index)
	{
		return string.Format("LeaguePlayer_{0:00}_Small", index);
	}

	public static string GetPlayerLeagueIconFromIndex_Large(int index)
	{
		return string.Format("LeaguePlayer_{0:00}_Large", index);
	}

	// Presents the offer the trigger point selects, if any. onComplete hears whether the offer was
	// taken once its dialog is closed or acted on, or false straight away when no offer is
	// presented. Returns whether an offer was presented.
	public static bool ProcessOfferTriggerPoint(string triggerPointID, ServerDataManager.ServerResponseDel onComplete = null)
	{
		string offerUID = MonoSingletonAuto<OfferManager>.Instance.ProcessTriggerPoint(triggerPointID);
		if (string.IsNullOrEmpty(offerUID))
		{
			if (onComplete != null)
			{
				onComplete(false);
			}
			return false;
		}
		return PresentOffer(offerUID, onComplete);
	}

	// Shows the offer's dialog as the menu shows its modal dialogs: found by name, given the scene's
	// camera, its text and images loaded, then invoked. The dialog counts the offer as shown and
	// clears OfferManager.presentingOffer when it is closed or acted on.
	public static bool PresentOffer(string offerUID, ServerDataManager.ServerResponseDel onComplete = null)
	{
		ModalOfferDialog dialog = ModalDialog.FindDialogObject<ModalOfferDialog>("UIRoot:ContentOfferDialog2");
		if (dialog == null || !dialog.SetDialogCamera(MenuController.CurrentPrimaryMenuScene()))
		{
			if (onComplete != null)
			{
				onComplete(false);
			}
			return false;
		}
		OfferManager offers = MonoSingletonAuto<OfferManager>.Instance;
		offers.presentingOffer = true;
		dialog.BindOffer(offers.GetOfferContentFriendlyID(offerUID), offerUID);
		offers.StartCoroutine(PresentOffer_Async(dialog, onComplete));
		return true;
	}

	// The dialog is not shown when its images fail to load. The offer is taken when the dialog's
	// action is pressed; the dialog goes away on its own once that is done with.
	private static IEnumerator PresentOffer_Async(ModalOfferDialog dialog, ServerDataManager.ServerResponseDel onComplete)
	{
		OfferManager offers = MonoSingletonAuto<OfferManager>.Instance;
		bool loaded = false;
		bool loadError = false;
		dialog.LoadAssets((bool error) =>
			{
				loaded = true;
				loadError = error;
			});
		while (!loaded)
		{
			yield return null;
		}

		bool taken = false;
		if (loadError)
		{
			offers.presentingOffer = false;
		}
		else
		{
			dialog.InvokeDialog();
			UIButton action = Helper.FindInChildren<UIButton>(dialog.gameObject, "Button:Action");
			Action<UIControl> onAction = x => taken = true;
			action.onReleaseEvent += onAction;
			while (offers.presentingOffer)
			{
				yield return null;
			}
			action.onReleaseEvent -= onAction;
		}
		if (onComplete != null)
		{
			onComplete(taken);
		}
	}

	public static void RecordAnalyticsForCardReward(List<MetaCard> rewardCards, string rewardReason, string sourceID)
	{
		if (rewardCards == null)
		{
			return;
		}
		foreach (MetaCard card in rewardCards)
		{
			CardDefinition definition = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitionFromExternalID(card.externalID);
			string name = definition != null ? definition.friendlyID : card.externalID.ToString();
			string rarity = definition != null ? definition.rarity.ToString() : string.Empty;
			MonoSingletonAuto<AnalyticsDataManager>.Instance.PlayerReceivesCard(rewardReason, sourceID, name, rarity, 0, card.GetValue());
		}
	}

	// The back key (Escape on Android) pressed this frame while the UI takes input.
	public static bool TestForAndroidBackButton()
	{
		return UIManager.ProcessControlEvents && Input.GetKeyDown(KeyCode.Escape);
	}
}

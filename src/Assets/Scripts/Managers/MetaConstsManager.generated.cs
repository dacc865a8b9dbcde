/*
 * Holds tuning values parsed from a JSON data file supplied by the server, and turns some of them
 * into game numbers. LoadData passes a response callback to ServerDataManager. That callback maps
 * the first element of a JSON array onto a MetaConsts object and stores it in the shared static
 * metaConsts field. The public conversion methods read breakpoint arrays from that object and run
 * them through PieceWiseLinear, which interpolates between neighbouring pairs through Lerp. The
 * callback is the only code here that sets metaConsts, and every conversion method dereferences
 * it, so a successful load must come first.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plain data target for LitJson: each public field is filled from the JSON property with the same
/// name, so renaming a field cuts it off from its data. The fields the conversion code reads are
/// flat breakpoint arrays laid out as input, output, input, output and so on.
/// </summary>
public class MetaConsts
{
	public int tweakVersion;
	public float crew1XPPercentage;
	public float crew2XPPercentage;
	public float playerHealthPerHour;
	public float playerHealthPerToken;
	public int playerBaseAttack;
	public int playerBaseArmour;
	public int playerBaseHealth;
	public int playerBaseRecovery;
	public int playerBaseBusiness;
	public int playerAttackIncrement;
	public int playerArmourIncrement;
	public int playerHealthIncrement;
	public int playerRecoveryIncrement;
	public int playerBusinessIncrement;
	public int[] playerArmourRemapFrom;
	public int[] playerArmourRemapTo;
	/// <summary>
	/// Breakpoint pairs read by HealthRemap, with the same layout as timeToGold.
	/// </summary>
	public int[] playerHealthRemap;
	public int[] playerAttackRemapFrom;
	public int[] playerAttackRemapTo;
	/// <summary>
	/// Breakpoint pairs read by RecoveryRemap.
	/// </summary>
	public int[] playerRecoveryRemap;
	/// <summary>
	/// Breakpoint pairs read by BusinessRemap.
	/// </summary>
	public int[] playerBusinessRemap;
	public float playerCarExplosionDamage;
	public int helperCharacterAggression;
	public string timeFormatDH;
	public string timeFormatHM;
	public string timeFormatM;
	public string timeFormatMS;
	public string timeFormatS;
	public int languageTextEntryMaxWordLength;
	public string[] languageSortedAvailableList;
	public float uiElementGenericFadeInDuration;
	public int bragBlockerDuration;
	public float bragBlockerDuration_Gacha;
	public float bragBlockerDuration_Generic;
	public float bragBlockerDuration_Mission;
	public float bragBlockerDuration_Property;
	public float bragBlockerDuration_PVP;
	public int cartelMaxMembers;
	public bool[] cartelLeaderPermit;
	public bool[] cartelElderPermit;
	public bool[] cartelMemberPermit;
	public int cartelMaxNameLength;
	public int cartelMaxMottoLength;
	public int cartelMaxSearchLength;
	public int cartelCostToCreate;
	public int cartelMinMembersForMission;
	public int cartelCreateMinPlayerLevel;
	public int cartelCreateMaxPlayerLevel;
	public int cartelCreateMinPlayerTrophy;
	public int cartelCreateMaxPlayerTrophy;
	public int cartelCreateMinTrophyStep;
	public bool cartelLimitEntryByTrophy;
	public int chatCartelMessagesRefreshInterval;
	public int chatCartelMessagesRefresh_IntervalMin;
	public int chatCartelMessagesRefresh_IntervalMax;
	public int chatCartelMessagesRefresh_IntervalDelta;
	public int chatCartelMaxMessageCount;
	public int chatCartelMaxMessageCount_v2;
	public int chatGlobalMessagesRefreshInterval;
	public int chatGlobalMessagesRefresh_IntervalMin;
	public int chatGlobalMessagesRefresh_IntervalMax;
	public int chatGlobalMessagesRefresh_IntervalDelta;
	public int chatGlobalMaxMessageCount;
	public int chatGlobalMaxMessageCount_v2;
	public int chatMaxMessageLength;
	public int chatNewPostCheckInterval;
	public int chatNewPostCheck_IntervalMin;
	public int chatNewPostCheck_IntervalMax;
	public int chatNewPostCheck_IntervalDelta;
	public float chatDelayBeforeDeletion;
	public float chatLifetimeOfVisibleCardRequests;
	public string[] chatAutoPositive;
	public string[] chatAutoNegative;
	public string[] chatAutoUseParam1AsTitle;
	public string[] chatAutoHasNoTitle;
	public string[] chatAutoRequiresInboxCheck_v2;
	public bool chatCartelMissionPrompt_NowActive;
	public bool chatCartelMissionPrompt_Finished;
	public bool chatCartelMissionPrompt_12Hour;
	public float chatCartelMissionPrompt_12Hour_min;
	public float chatCartelMissionPrompt_12Hour_max;
	public bool chatCartelMissionPrompt_1Hour;
	public float chatCartelMissionPrompt_1Hour_min;
	public float chatCartelMissionPrompt_1Hour_max;
	public float chatCartelDelayBetweenHelpRequests;
	public int[] chatMessageColourUser;
	public int[] chatMessageColourSystem;
	public bool gachaShowPurchaseConfirmation;
	public int healthTokensForRecovery;
	public int inboxNewPostCheckInterval;
	public int inboxNewPostCheck_IntervalMin;
	public int inboxNewPostCheck_IntervalMax;
	public int inboxNewPostCheck_IntervalDelta;
	public float inboxUnreadMessageLifetime;
	public float inboxReadMessageLifetime;
	public int[] rankColours;
	public int[] abilityCardMasteryColours;
	public string jobListPromptCartelReward;
	public string jobListPromptSpecialReward;
	public int jobListLimitedCartelMissionsCount;
	public int jobListLimitedSpecialMissionsCount;
	public string[] jobListRecommendedCartelMissionUIDs;
	public string[] jobListRecommendedSpecialMissionUIDs;
	public string[] jobListVIPMissionUIDs;
	public int playerMaxNameLength;
	public bool showAdPromptHealthRestoreiOS;
	public bool showAdPromptHealthRestoreAndroid;
	public bool showAdPromptHealthRestoreOther;
	public string watchAdvertReward;
	public bool enableAdAttributioniOS;
	public bool enableAdAttributionAndroid;
	public bool enableAdAttributionOther;
	public string fuseZone_exitLevel;
	public int analyticsLeveliOS;
	public int analyticsLevelAndroid;
	public int analyticsLevelOther;
	public string analyticsCurrentExperiment;
	public string analyticsLevelCountryiOS;
	public string analyticsLevelCountryAndroid;
	public string analyticsLevelCountryOther;
	public string goldTiersA;
	public int[] VIPTokensPerGoldPack;
	public int applePurchaseChunkSize;
	/// <summary>
	/// Breakpoint pairs for TimeToGold: even indices are durations in seconds, in ascending order,
	/// and odd indices are the gold value at that duration.
	/// </summary>
	public int[] timeToGold;
	/// <summary>
	/// Same pair layout for CashToGold, with cash amounts on the even indices.
	/// </summary>
	public int[] cashToGold;
	/// <summary>
	/// Same pair layout for TokenToGold, keyed by token count.
	/// </summary>
	public int[] tokenToGold;
	public int buttonMostPopular;
	public int buttonBestValue;
	public int[] colourBlockCommon;
	public int[] colourBorderCommon;
	public int[] colourBlockUncommon;
	public int[] colourBorderUncommon;
	public int[] colourBlockRare;
	public int[] colourBorderRare;
	public int[] colourBlockEpic;
	public int[] colourBorderEpic;
	public int[] colourBlockLegendary;
	public int[] colourBorderLegendary;
	public int nextPlotUnlockCost;
	public int minTreasureTime;
	public int maxTreasureTime;
	public int maxTreasureChests;
	public float architectSecondsToCash;
	public float architectUIPercentPerUnit;
	public float buildCancelRefund;
	public int delayBetweenSuccessiveCollects;
	public float safeExtortionThreshold;
	public int maxVisibleBuyStates;
	public int[] bottomStripRibbonOrder;
	public float delayToVisibleModeSwitch;
	public int costToShuffleAbilities;
	public string[] defaultDestructionDecks;
	public string[] filterRewardCards;
	public string[] characterStartingCards;
	public string[] availableCharacterTypes;
	public string[] availableCharacterTypes_107;
	public string[] availableCharacterTypes_109;
	public string defaultPlayerCard;
	public string defaultPlayerCard_107;
	public string[] defaultCharacterAssets;
	public string[] defaultCharacterAssets_107;
	public string[] defaultCharacterAssets_109;
	public bool use107Characters;
	public bool use109Characters;
	public int[] fallbackBodyParts;
	public string fallbackBodyType;
	public string[] allBodyTypes;
	public string[] baseBodyTypeMaps;
	public string[] availableWeaponTypes;
	public string hydroShockDamageBonus;
	public bool enableGameThriveAndroid;
	public bool enableGameThriveiOS;
	public int healthFullNotifEnabled;
	public float healthFullNotifMinSeconds;
	public float healthFullNotifExtraSeconds;
	public int comeBackNotifEnabledSmall;
	public int comeBackNotifEnabledMedium;
	public int comeBackNotifEnabledLarge;
	public float comeBackNotifHoursSmall;
	public float comeBackNotifHoursMedium;
	public float comeBackNotifHoursLarge;
	public int plotReadyNotifEnabled;
	public int jobReadyNotifEnabled;
	public int cartelJobNotifEnabled;
	public bool savePopupsEnabled;
	public bool savePopupAfterPurchase;
	public bool savePopupAfterLevelUp;
	public int[] savePopupAtLevelUps;
	public int savePopupLevelIncrement;
	public float savePopupMainMenuDelay;
	public float savePopupIntervalHours;
	public string appUpdateURL_iOS;
	public string appUpdateURL_Android;
	public string urlPrivacyPolicy;
	public string urlTermsOfService;
	public bool forumPage_isVisible;
	public string forumPage_url_iOS;
	public string forumPage_url_Android;
	public bool faqPage_isVisible;
	public string faqPage_url_iOS;
	public string faqPage_url_Android;
	public bool updatePage_isVisible;
	public string updatePage_url_iOS;
	public string updatePage_url_Android;
	public bool issueReport_isVisible;
	public string issueReport_email_iOS;
	public string issueReport_email_Android;
	public string socialURL_Community;
	public string socialURL_Facebook;
	public string socialURL_Instagram;
	public string socialURL_Twitch;
	public string socialURL_Twitter;
	public string socialURL_YouTube;
	public int raidSyncFrequency;
	public string tutorialMissionUID;
	public int specialMissionUnlockProgression;
	public int doMarmitePromptAtLevel;
	public string[] devicesLoMemModel_iOS;
	public string[] devicesNonResidentUI_iOS;
	public string[] devicesHiMemModel_Android;
	public string[] devicesResidentUI_Android;
	public float uiSpinnerVisDelay;
	public bool gameCenterAppPrompt;
	public float gameCenterPostScoreTimeout;
	public bool allowGoogleSignOut;
	public string[] gameCenterAchievements;
	public string[] googlePlayAchievements;
	public string[] gameCenterLeaderboards;
	public string[] googlePlayLeaderboards;
	public string loadPolicy_PC;
	public string loadPolicy_iOS;
	public string loadPolicy_Android;
	public bool assetManagerThrowOnNullBundle_FILE;
	public bool assetManagerfallbackToWWWLoader;
	public int pvpMinHoursDismiss;
	public string[] pvpMissionUIDs;
	public int pvpAttackStageIndex;
	public int pvpTestDefendStageIndex;
	public float pvpUpgradeCancelRefund;
	public string[] pvpShieldCosts;
	public int[] pvpShieldDays;
	public int pvpUnlockAtLevel;
	public int pvpShowAtLevel;
	public int pvpMexicoPlotID;
	public int[] pvpDefaultDefenderIDs;
	public string[] pvpLevelToBaseAssetSuffix;
	public bool pvpEnabled;
	public int pvpHeartbeatFrequency;
	public bool pvpUseDefenderOrder;
	public string[] excludeClientMissionVersions;
	public bool bootVerifyReceipts;
	public bool processConnectivity;
	public float retryConnectivityDelay;
	public bool checkTimeSync;
	public float maxTimeDrift;
	public int minCrewDeathNagInterval;
	public int minSwatDeathNagInterval;
	public int minBossDeathNagInterval;
	public int minArmourDeathNagInterval;
	public int minGachaDeathNagInterval;
	public int minNewClothesNagInterval;
	public int minAffordableWeaponNagInterval;
	public string rewardForRedeem;
	public string rewardForInvite;
	public int inviteRewardAtLevel;
	public int inviteRedeemByLevel;
	public int inviteCodeLength;
	public float inviteMediaWaitTimeout;
	public int inviteEnabledSocialPlatformsMask;
	public string inviteAppLink_iOS;
	public string inviteAppLink_Android;
	public bool enableDebugAdColonyAwards;
	public bool enableVideoAd;
	public bool enableVideoAd_512;
	public bool dumpResourcesVideoAd_1Gb;
	public bool dumpResourcesVideoAd_512;
	public bool enableAdsOnWiFiOnly;
	public string[] armouredCarMissionUIDs;
	public int armouredCarMinWaitTime;
	public int armouredCarMaxWaitTime;
	public int armouredCarMinAppearTime;
	public int armouredCarMaxAppearTime;
	public string[] mapModelPrefabs_v105;
	public string[] mapModelPrefabs_v108;
	public string specialPurchaseFGmaterial;
	public string specialPurchaseBGmaterial;
	public float canExtortThresHold;
	public int playerVIPTokensForPlatinumMissions;
	public string[] pvpVIPFreeConsumables;
	public string[] loadingScreens;
	public string beatTheBankMaterial1;
	public string beatTheBankMaterial2;
	public int beatTheBankNagInterval;
	public string[] cardCollectionFilterOut;
	public string[] hudWeaponRemap;
	public float baseShieldHealth;
	public float percentageShieldHealth;
	public int inactivityTimeOutSeconds;
	public string offerContentURL;
	public int leaderboardsValidHours_BestCriminals;
	public int leaderboardsValidHours_CartelKings;
	public int leaderboardsValidHours_CrimeLeague;
	public int leaderboardsValidHours_TopCartels;
	public int leaderboardsValidHours_HighestRank;
	public bool leaderboardsActive_BestCriminals;
	public bool leaderboardsActive_CartelKings;
	public bool leaderboardsActive_CrimeLeague;
	public bool leaderboardsActive_TopCartels;
	public bool leaderboardsActive_HighestRank;
	public bool leaderboardsActive_HallOfFame;
	public string[] activeOffers;
	public string[] offerContent;
	public bool sdkEnableFuse;
	public bool sdkEnableSyvoRa;
	public bool debugTestDailyLogin;
	public bool showPrintFactory_iOS;
	public bool showPrintFactory_Android;
	public float dailyLoginMinHours;
	public float dailyLoginMinProgression;
	public float dailyLoginSwipeIncrement;
	public float dailyLoginSwipeDecrement;
	public float dailyLoginSwipeDistanceInches;
	public bool abilityWeaponScalingEnabled;
	/// <summary>
	/// Float breakpoint pairs for AbilityWeaponScalingRemap; its result is returned without
	/// rounding, unlike the integer remaps.
	/// </summary>
	public float[] abilityWeaponScalingRemap;
	public string[] customizeCharacterAllowedParts;
}

public static class MetaConstsManager
{
	/// <summary>
	/// Shared result of the last successful parse; a failed parse leaves the previous value, or
	/// null, in place.
	/// </summary>
	public static MetaConsts metaConsts;

	/// <summary>
	/// Callback handed to RequestDataFile; it receives the file text and returns true only when a
	/// MetaConsts was stored.
	/// </summary>
	static ServerDataManager.ServerResponseDataFile MetaConstsResponse = delegate(string data)
	{
		try
		{
			// The JSON top level must be an array and only its first element is used; an empty
			// array throws here and ends as a false return.
			metaConsts = LitJson.JsonMapper.ToObject<List<MetaConsts>>(data)[0];
		}
		catch(System.Exception)
		{
			// Any mapping error, including a missing first element, is reported as false rather
			// than thrown to the caller.
			return false;
		}

		return true;

	};
	
	
	public static void LoadData()
	{
		// Starts the request with MetaConstsResponse as the handler; metaConsts is set only when
		// that handler parses the reply successfully.
		ServerDataManager.Instance.RequestDataFile("NewHeistTweak.JSON", MetaConstsResponse);
	}

	/// <summary>
	/// Reads ranges as ascending (input, output) pairs and finds the first pair whose input is
	/// strictly greater than value. A value below the first input returns the first output
	/// unchanged. A value between two inputs is interpolated linearly. A value equal to or above
	/// the last input returns -1. Example with {60, 1, 3600, 20}: value 30 gives 1, value 1830
	/// lands between 60 and 3600 and gives 10.5, and value 3600 gives -1.
	/// </summary>
	static float PieceWiseLinear(int value, int[] ranges)
	{
		for (int i = 0; i < ranges.Length; i += 2)
		{
			// The comparison is strict, so a value equal to a breakpoint moves on to the next
			// pair, where interpolation gives exactly that breakpoint's output. It also guarantees
			// that the previous input is not greater than value, so the two inputs passed to Lerp
			// always differ and its division is never by zero.
			if (ranges[i] > value)
			{
				if (i == 0)
					return ranges[1];
				// The current pair is passed as the minimum and the previous pair as the maximum;
				// Lerp's formula is symmetric, so the result is the same straight line through
				// both points. For 1830 between (60, 1) and (3600, 20): ratio (1830 - 3600) / (60
				// - 3600) = 0.5, output 20 + (1 - 20) * 0.5 = 10.5.
				return Lerp(ranges[i], ranges[i - 2], ranges[i + 1], ranges[i - 1], value);
			}
		}

		// Reached when no input exceeds value, including for an empty array; callers that round
		// with CeilToInt pass -1 through unchanged.
		return -1;
	}

	/// <summary>
	/// Float twin of the integer overload, with the same pair layout and edge cases; used by
	/// AbilityWeaponScalingRemap.
	/// </summary>
	static float PieceWiseLinear(float value, float[] ranges)
	{
		for (int i = 0; i < ranges.Length; i += 2)
		{
			if (ranges[i] > value)
			{
				if (i == 0)
					return ranges[1];
				return Lerp(ranges[i], ranges[i - 2], ranges[i + 1], ranges[i - 1], value);
			}
		}

		return -1;
	}

	public static int TimeToGold(System.TimeSpan span)
	{
		// Partial seconds round up before the lookup, so 90.2 seconds is priced as 91.
		int seconds = Mathf.CeilToInt((float)span.TotalSeconds);
		float gold = PieceWiseLinear(seconds, metaConsts.timeToGold);
		// The gold amount rounds up as well, so 10.5 becomes 11; a -1 from the lookup stays -1.
		return Mathf.CeilToInt(gold);
	}

	/// <summary>
	/// Interpolates cash through cashToGold and rounds up, with the same below-first, between and
	/// past-last behaviour as PieceWiseLinear.
	/// </summary>
	public static int CashToGold(int cash)
	{
		float gold = PieceWiseLinear(cash, metaConsts.cashToGold);
		return Mathf.CeilToInt(gold);
	}

	/// <summary>
	/// Same rounding-up lookup as CashToGold, over tokenToGold.
	/// </summary>
	public static int TokenToGold(int tokens)
	{
		float gold = PieceWiseLinear(tokens, metaConsts.tokenToGold);
		return Mathf.CeilToInt(gold);
	}

	/// <summary>
	/// This and the business and recovery remaps below share one shape: interpolate through the
	/// matching player remap array, then round up to a whole number.
	/// </summary>
	public static int HealthRemap(int health)
	{
		float remap = PieceWiseLinear(health, metaConsts.playerHealthRemap);
		return Mathf.CeilToInt(remap);
	}

	public static int BusinessRemap(int bus)
	{
		float remap = PieceWiseLinear(bus, metaConsts.playerBusinessRemap);
		return Mathf.CeilToInt(remap);
	}

	public static int RecoveryRemap(int rec)
	{
		float remap = PieceWiseLinear(rec, metaConsts.playerRecoveryRemap);
		return Mathf.CeilToInt(remap);
	}

	/// <summary>
	/// Maps value from the span valMin..valMax onto numMin..numMax along a straight line. The
	/// division is done in float, so integer inputs from the int overload are not truncated. A
	/// valMax equal to valMin would divide by zero, which PieceWiseLinear's strict comparison rules
	/// out.
	/// </summary>
	static float Lerp(float valMin, float valMax, float numMin, float numMax, float value)
	{
		float delta = valMax - valMin;
		float ratio = (value - valMin) / delta;
		float num = (numMax - numMin) * ratio + numMin;
		return num;
	}

	public static float AbilityWeaponScalingRemap(float mult)
	{
		// Returns the interpolated float as is, so the result is -1 when mult is at or past the
		// last breakpoint.
		return PieceWiseLinear(mult, metaConsts.abilityWeaponScalingRemap);
	}
}

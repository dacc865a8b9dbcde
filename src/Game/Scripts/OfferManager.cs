/*
 * Manages in-game offers whose definitions come from experiment strings named in the meta
 * constants' active offer list. InitOffers parses each string into an OfferData by matching its
 * public field names, and indexes the offers by UID and by storage key. It also reads a separate
 * beat-the-bank experiment for a gold multiplier and eligibility thresholds. Game code queues
 * trigger point events with OnTriggerPointEvent; ProcessTriggerPoint later consumes the events
 * mapped to a trigger point, builds a table of player statistics and evaluates candidate offers'
 * trigger expressions with ExpressionEval. A shown timed offer is tracked in AnalyticsDataManager
 * by storage key and start ticks, and Update clears it once its minutes run out.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Reflection;

/// <summary>
/// InitOffers must run before trigger points are processed, since every offer map starts empty.
/// </summary>
public sealed class OfferManager : MonoSingletonAuto<OfferManager>
{
	public enum StoreMode { Everything, Offers }
	
	// Trigger Point IDs
	public static readonly string triggerPointID_OnMainMenu_Begin = "OnMainMenu_Begin";
	public static readonly string triggerPointID_OnMainMenu_End = "OnMainMenu_End";
	public static readonly string triggerPointID_OnCharacterMenu_End = "OnCharacterMenu_End";
	public static readonly string triggerPointID_OnWeaponMenu_End = "OnWeaponMenu_End";
	public static readonly string triggerPointID_OnCartelMenu_End = "OnCartelMenu_End";
	public static readonly string triggerPointID_OnOpenShopDialog = "OnOpenShopDialog";

	// Trigger Point Events
	public static readonly string triggerPointEventID_FailMission = "FailMission";
	public static readonly string triggerPointEventID_CompleteMission = "CompleteMission";
	public static readonly string triggerPointEventID_QuitMission = "QuitMission";
	public static readonly string triggerPointEventID_PlayerKilled = "PlayerKilled";
	public static readonly string triggerPointEventID_PurchaseState = "PurchaseState";
	public static readonly string triggerPointEventID_StartBuilding = "StartBuilding";
	public static readonly string triggerPointEventID_UpgradeBuilding = "UpgradeBuilding";
	public static readonly string triggerPointEventID_LevelUpPlayer = "LevelUpPlayer";
	public static readonly string triggerPointEventID_LevelUpWeapon = "LevelUpWeapon";
	public static readonly string triggerPointEventID_JoinCartel = "JoinCartel";
	public static readonly string triggerPointEventID_ReturnToUI = "ReturnToUI";
	public static readonly string triggerPointEventID_OpenShopDialog = "OpenShopDialog";
	
	#region Public Properties
	
	/// <summary>
	/// Inspector test switches; Update acts on each one once and then clears it.
	/// </summary>
	public string		expressionTest;
	public bool			testExpression = false;
	public string		triggerTest;
	public bool			testTrigger = false;
	public bool 		testAd = false;

	public bool 		forceTestAd = false;

	/// <summary>
	/// Remaining beat-the-bank nag count, written by SavePrefs and restored by LoadPrefs.
	/// </summary>
	private int			btbNagCounter = 0;
	
	public bool			testBeatTheBank = false;
	
	// used in various ways to see if it is appropriate to present anything else
	public bool 		presentingOffer = false;

	#endregion
		
	#region Storage for Data Types
	
	/// <summary>
	/// Set from the beat-the-bank experiment; it goes back to -1 when that experiment has a missing
	/// or negative value, which turns the gold multiplier off.
	/// </summary>
	private int			offerID = -1;
	private int			streamID = -1;
	
	// Beat the bank values
	private int			btbMinDays = -1;
	private int			btbMaxDays = -1;
	private int			btbCommodityProgression = -1;
	private int			btbXPLevel = -1;
	private float		btbGoldMultiplier = -1;
	
	/// <summary>
	/// The list keeps parsed offers in active-list order, activeOfferUIDs keeps that order for
	/// trigger evaluation, and the two maps give lookup by UID and by the storage key saved for
	/// timed offers.
	/// </summary>
	private List<OfferData>		offerData = new List<OfferData>();
	private List<string>		activeOfferUIDs = new List<string>();
	private Dictionary<string, OfferData> offerUIDToOfferDataMap = new Dictionary<string, OfferData>();
	private Dictionary<int, OfferData> offerStorageKeyToOfferDataMap = new Dictionary<int, OfferData>();
	
	// iap offer multipler (== 1 if none)
	float 									openIAPMultiplier = 1f;
	
	// Map of offerParameter replacements
	Dictionary<string, int>					offerParameterMap = new Dictionary<string, int>(512);

	/// <summary>
	/// Event IDs wait here until a matching trigger point consumes them; duplicates are kept.
	/// </summary>
	List<string>                            activeTriggerPointEvents = new List<string>();

	// Map of trigger points to map of trigger point event names
	Dictionary<string, List<string>>		triggerPointToTriggerPointEventMap = new Dictionary<string, List<string>>();
	#endregion
	
	public void InitOffers()
	{
		BuildOffers();
		// BuildOffers does not touch offerID, so it is reset here before the experiment may set it
		// again.
		offerID = -1;
		
		// Beat The Bank Logic
		MetaExperiment experiment = MetaExperimentManager.GetExperimentValue("beatTheBank");
		if (experiment != null)
		{
			// The value is a '|'-separated list of key=value entries, e.g.
			// "minday=2|maxday=7|offerID=5".
			string[] experimentData = experiment.Value.Split('|');
			foreach (string s in experimentData)
			{
				if (s.StartsWith("minday="))
				{
					// TryParse sets its out value to 0 on failure, so the field is set back to -1
					// to keep the validity check below failing on bad text.
					if (!int.TryParse(s.Substring("minday=".Length), out btbMinDays)) btbMinDays = -1;
				}
				if (s.StartsWith("maxday="))
				{
					if (!int.TryParse(s.Substring("maxday=".Length), out btbMaxDays)) btbMaxDays = -1;
				}
				if (s.StartsWith("commodityProgression="))
				{
					if (!int.TryParse(s.Substring("commodityProgression=".Length), out btbCommodityProgression)) btbCommodityProgression = -1;
				}
				if (s.StartsWith("xPLevel="))
				{
					if (!int.TryParse(s.Substring("xPLevel=".Length), out btbXPLevel)) btbXPLevel = -1;
				}
				if (s.StartsWith("offerID="))
				{
					if (!int.TryParse(s.Substring("offerID=".Length), out offerID)) offerID = -1;
				}
				if (s.StartsWith("streamID="))
				{
					if (!int.TryParse(s.Substring("streamID=".Length), out streamID)) streamID = -1;
				}
				if (s.StartsWith("goldMultiplier="))
				{
					if (!float.TryParse(s.Substring("goldMultiplier=".Length), out btbGoldMultiplier)) btbGoldMultiplier = -1;
				}
			}
			// Check if the experiment and data was valid
			if (btbMinDays >= 0
			 && btbMaxDays >= 0
			 && btbCommodityProgression >= 0
			 && btbXPLevel >= 0
			 && btbGoldMultiplier >= 0
				&& offerID >= 0
				&& streamID >= 0)
			{
				// All seven values were found and non-negative, so the stream ID is reported to
				// analytics. On failure only offerID and streamID are reset, which alone disables
				// the multiplier.
				MonoSingletonAuto<AnalyticsDataManager>.Instance.OfferSetStreamId(streamID.ToString());
			}
			else
			{
				//Just in case some wrong data got in there
				offerID = -1;
				streamID = -1;
			}
		}
		// Restores the nag counter after the experiment values are read.
		LoadPrefs();
	}
		
	public bool DoBeatTheBankNag()
	{
		// The counter is saved after each decrement, and the method reports true once it reaches
		// zero or below. With an interval of 3, the third call after ResetBeatTheBankCounter is
		// the first to return true. A counter that was never reset loads as 0, so the first call
		// already returns true.
		btbNagCounter--;
		SavePrefs();
		return btbNagCounter <= 0;
	}
	
	public void ResetBeatTheBankCounter()
	{
		btbNagCounter = MetaConstsManager.metaConsts.beatTheBankNagInterval;
		SavePrefs();
	}
	
	public bool ShowBeatTheBank()
	{
		if (MonoSingletonAuto<ProfileManager>.Instance.Commodity("commodityProgression") >= btbCommodityProgression
			&& PlayerPromotionData.GetLevel() >= btbXPLevel)
		{
			// Days since install
			DateTime firstLogin = MonoSingletonAuto<ProfileManager>.Instance.GetProfile().FirstLogin.Time();
			DateTime dateNow = MonoSingletonAuto<ProfileManager>.Instance.GetServerTime();
			// TimeSpan.Days drops the fractional day, so 47 hours counts as 1 day; both day bounds
			// are inclusive.
			int days = (dateNow - firstLogin).Days;
		
			if (days >= btbMinDays
				&& days <= btbMaxDays
				&& !MonoSingletonAuto<ProfileManager>.Instance.HasBeatenTheBank())
			{
				return true;
			}
		}
		return false;
	}
	
	public string GetCurrentOfferID()
	{
		return offerID.ToString();
	}
	
	public int ApplyOfferGoldFactor(int goldAmount)
	{
		// Rounds up after scaling: with a multiplier of 1.05, 10 gold becomes 10.5 and then 11.
		return Mathf.CeilToInt(goldAmount * GetBeatTheBankGoldMultiplier());
	}
	
	public float GetBeatTheBankGoldMultiplier()
	{
		// A valid offer ID from the experiment turns the multiplier on; otherwise gold is
		// unchanged.
		return (offerID < 0)? 1 : btbGoldMultiplier;
	}
	
	public void SavePrefs()
	{
		PlayerPrefsHelper.WriteInt("BeatTheBankNagCounter", btbNagCounter);
	}
	
	public void LoadPrefs()
	{
		btbNagCounter = PlayerPrefsHelper.ReadInt("BeatTheBankNagCounter", 0);
	}
	
	void Awake()
	{
	}
	
	/// Private Functions
		
	// Offer Functions
	
	private void BuildOffers()
	{
		// Clearing first lets InitOffers run again without keeping offers from an earlier call.
		offerData.Clear();
		activeOfferUIDs.Clear();

		BuildTriggerPointEventMap();

		// Only public instance fields of OfferData are filled, and only string, int and float
		// fields get a value; the rest keep their defaults.
		FieldInfo[] offerDataFields = typeof(OfferData).GetFields(BindingFlags.Instance | BindingFlags.Public);
		
		// Generate a list of all active offers from META
		foreach (string experimentOfferName in MetaConstsManager.metaConsts.activeOffers)
		{
			MetaExperiment experiment = MetaExperimentManager.GetExperimentValue(experimentOfferName);
		
			if (experiment == null) continue;
			
			OfferData offer = new OfferData();
			
			// Build data structure parsing meta data for each entry
			// Offer meta data entries are in the form:
			// field1=value|field2=value...
			string[] experimentData = experiment.Value.Split('|');
			
			offer.rawExperimentData = experiment.Value;
			
			foreach (FieldInfo field in offerDataFields)
			{
				// The first entry whose text starts with the field name is used, and its value is
				// everything after the first '=', e.g. "activeTimeMinutes=30" gives 30.
				int index = Array.FindIndex(experimentData, x => x.StartsWith(field.Name));
				if (index != -1)
				{	
					string entry = experimentData[index];
					string val = entry.Substring(entry.IndexOf('=') + 1);
					
					if (field.FieldType == typeof(string))
					{
						field.SetValue(offer,val);
					}
					else if (field.FieldType == typeof(int))
					{
						// int.Parse and float.Parse throw on non-numeric text, and the exception
						// leaves BuildOffers unfinished.
						field.SetValue(offer,int.Parse(val));
					}
					else if (field.FieldType == typeof(float))
					{
						field.SetValue(offer,float.Parse(val));
					}
				}
			}
			offerData.Add(offer);
		}
		
		// Build our hashmap for offer operations
		offerUIDToOfferDataMap.Clear();
		offerStorageKeyToOfferDataMap.Clear();
		foreach (OfferData data in offerData)
		{
			// A repeated UID or storage key lets the later offer replace the earlier one in the
			// map, while activeOfferUIDs lists that UID twice.
			offerUIDToOfferDataMap[data.UID] = data;
			offerStorageKeyToOfferDataMap[data.storageKey] = data;
			activeOfferUIDs.Add(data.UID);
		}
	}

	private void BuildOfferParameterMap(string offerUID)
	{
		// The table is rebuilt for each offer because the timing and shown-count entries depend on
		// offerUID.
		offerParameterMap.Clear();

		foreach (CommodityCardDefinition def in MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitions<CommodityCardDefinition>())
		{
			int commodityValue = MonoSingletonAuto<ProfileManager>.Instance.Commodity(def.friendlyID);
			
			if (def.friendlyID == "commodityLevel") // exception due to XP lookup required
			{
				// The stored commodity is replaced by the player level derived from XP.
				commodityValue = PlayerPromotionData.GetLevel(MonoSingletonAuto<ProfileManager>.Instance.XP());
			}

			offerParameterMap[def.friendlyID] = commodityValue;
		}

		offerParameterMap["health"] = (int)MonoSingletonAuto<ProfileManager>.Instance.Health();

		offerParameterMap["plotsUnlocked"] = (MonoSingletonAuto<ProfileManager>.Instance.Plots == null) ? 0 : MonoSingletonAuto<ProfileManager>.Instance.Plots.Count;

		offerParameterMap["healthLossPercent"] = (MissionManager.ActiveMissionInstance == null) ? 0 : MissionManager.ActiveMissionInstance.healthLossPercent;
		
		int shortestFailWindow = 0;
		
		foreach (MissionData m in MonoSingletonAuto<MissionManager>.Instance.GetMissionData())
		{
			// Each mission also gets its own key, "consecutiveFails_" followed by its UID.
			int concurrentFails = MonoSingletonAuto<AnalyticsDataManager>.Instance.GetMissionConsecutiveFails(m.UID());
			offerParameterMap["consecutiveFails_" + m.UID()] = concurrentFails;
			
			// Record missions with more than shortest fail window.
			shortestFailWindow = (concurrentFails > shortestFailWindow) ? concurrentFails : shortestFailWindow;
		}
		
		// shortestFailWindow ends up as the highest consecutive-fail count over all missions, e.g.
		// counts 2, 5 and 1 give 5, and 0 when there are no missions.
		offerParameterMap["consecutiveFails"] = shortestFailWindow;
		
		// METRICS
		
		// Days Since Last Login - diff current timestamp and one from previous session.
		DateTime loginTimeStamp = new DateTime(MonoSingletonAuto<AnalyticsDataManager>.Instance.CurrentSessionLoginTimeStamp);
		DateTime priorLoginTimeStamp = new DateTime(MonoSingletonAuto<AnalyticsDataManager>.Instance.PreviousSessionLoginTimeStamp);
		TimeSpan daysSinceLastLogin = loginTimeStamp - priorLoginTimeStamp;
		int days = daysSinceLastLogin.Days;
		offerParameterMap["daysSinceLastLogin"] = days;
		
		// Days Login in past 32 days - calculated from rolling login bits.
		offerParameterMap["daysLoggedInLast32Days"] = ZALVATIA.Math.NumberOfBitsSet((UInt32)MonoSingletonAuto<AnalyticsDataManager>.Instance.RollingDailyLoginBits);
		
		// Days since first login.
		DateTime firstLogin = MonoSingletonAuto<ProfileManager>.Instance.GetProfile().FirstLogin.Time();
		DateTime dateNow = MonoSingletonAuto<ProfileManager>.Instance.GetServerTime();
		days = (dateNow - firstLogin).Days;
		offerParameterMap["daysSinceFirstLogin"] = days;
		
		// Timers only offers that can be seen once.
		long logValue = MonoSingletonAuto<AnalyticsDataManager>.Instance.GetOfferTimeStamp(offerUID);
		DateTime offerLastSeen = new DateTime(logValue);
		DateTime serverNow = MonoSingletonAuto<ProfileManager>.Instance.GetServerTime();
		TimeSpan timeDiff = serverNow.Subtract(offerLastSeen);
		
		offerParameterMap["timesShown"] = MonoSingletonAuto<AnalyticsDataManager>.Instance.GetOfferCounter(offerUID);
		// The same elapsed span is stored in three units, each truncated toward zero, e.g. 150
		// minutes gives 150, 2 and 0.
		offerParameterMap["minutesSinceLastShown"] = (int)timeDiff.TotalMinutes;
        offerParameterMap["hoursSinceLastShown"] = (int)timeDiff.TotalHours;
		offerParameterMap["daysSinceLastShown"] = (int)timeDiff.TotalDays;
		
		// Booleans become 1 or 0 so that trigger expressions can compare them.
		offerParameterMap["beatenTheBank"] = MonoSingletonAuto<ProfileManager>.Instance.HasBeatenTheBank() ? 1 : 0;
	}
	
	private float EvaluateTrigger(string srcTrigger)
	{
		string translatedTrigger = srcTrigger;

		// Keys are replaced longest first so that a key containing a shorter key is substituted
		// whole: "consecutiveFails_m1" must become its number before "consecutiveFails" is
		// replaced, or the text would read like "3_m1".
		List<string> sortedKeys = new List<string>(offerParameterMap.Keys);
		sortedKeys.Sort((a, b) => b.Length.CompareTo(a.Length));

		foreach (string key in sortedKeys)
		{
			if (translatedTrigger.Contains(key))
			{
				// Names with no key stay as text and reach Eval, where float.Parse throws on them.
				translatedTrigger = translatedTrigger.Replace(key, offerParameterMap[key].ToString());
			}
		}

		ExpressionEval eval = new ExpressionEval();

		float result = eval.Eval(translatedTrigger);

		// Each evaluation is written to the error log with both the source text and the
		// substituted text.
		Debug.LogError(srcTrigger + " [" + translatedTrigger + "] = " + result);

		return result;
	}

	void Update()
	{
		if (testExpression)
		{
			// Clearing the flag first makes each test run once per toggle.
			testExpression = false;

			ExpressionEval eval = new ExpressionEval();

			float result = eval.Eval(expressionTest);

			Debug.LogError(expressionTest + " = " + result);
		}

		if (testTrigger)
		{
			testTrigger = false;

			// The test trigger is evaluated against a freshly built statistics table with an empty
			// offer UID.
			BuildOfferParameterMap(string.Empty);

			EvaluateTrigger(triggerTest);
		}

		if (testAd)
		{
			testAd = false;

			// The "_" suffix still matches in ProcessTriggerPoint, which finds queued events by
			// substring.
			MonoSingletonAuto<OfferManager>.Instance.OnTriggerPointEvent(triggerPointEventID_CompleteMission + "_");
			MenuMode_Helpers.ProcessOfferTriggerPoint(triggerPointID_OnMainMenu_Begin);
		}

		if (forceTestAd)
		{
			forceTestAd = false;

			MenuMode_Helpers.PresentOffer("08018C0D");
		}

		// Runs every frame so an expired timed offer is cleared without any caller asking.
		UpdateTimedOffers();
	}
	
	public string GetOfferContentFriendlyID(string offerID)
	{
		if (!offerUIDToOfferDataMap.ContainsKey(offerID)) return string.Empty;

		OfferData data = offerUIDToOfferDataMap[offerID];
		return data.contentID;
	}

	public int GetOfferActiveTimeMinutes(string offerID)
	{
		if (!offerUIDToOfferDataMap.ContainsKey(offerID)) return 0;

		OfferData data = offerUIDToOfferDataMap[offerID];
		return data.activeTimeMinutes;
	}
	
	public void OnOfferShown(string offerUID)
	{
		// The dictionary indexer throws for an unknown UID, unlike the lookup helpers below, which
		// return defaults.
		OfferData offerData = offerUIDToOfferDataMap[offerUID];
		openIAPMultiplier = 1f; // never propagate more than one offer, so clear if not present.
		openIAPMultiplier = offerData.iapMultiplier;
		
		MonoSingletonAuto<AnalyticsDataManager>.Instance.IncrementOfferCounter(offerUID);
		// The shown count and last-shown ticks feed the timesShown and sinceLastShown values of
		// later trigger checks.
		MonoSingletonAuto<AnalyticsDataManager>.Instance.SetOfferTimeStamp(offerUID, MonoSingletonAuto<ProfileManager>.Instance.GetServerTime().Ticks);
		
		// First view of timed offer. Record the time and which type of offer.
		if (offerData.activeTimeMinutes > 0 && MonoSingletonAuto<AnalyticsDataManager>.Instance.GetTimedOfferKeyID() != offerData.storageKey)
		{
			// The clock starts only when a different timed offer is shown, so showing the same one
			// again keeps its original start time.
			MonoSingletonAuto<AnalyticsDataManager>.Instance.SetTimedOfferKeyID(offerData.storageKey);
			MonoSingletonAuto<AnalyticsDataManager>.Instance.SetTimedOfferStartTime(MonoSingletonAuto<ProfileManager>.Instance.GetServerTime().Ticks);
		}
	}
	
	public float ConsumeIAPMultiplier()
	{
		// The multiplier is handed out once and then reset to 1, so it reaches a single consumer.
		float returnValue = openIAPMultiplier;
		openIAPMultiplier = 1f;
		return returnValue;
	}

	private void BuildTriggerPointEventMap()
	{
		// Lists are recreated on every call, so running BuildOffers again adds no duplicate event
		// names. The character and weapon menu points keep empty lists and never consume events.
		triggerPointToTriggerPointEventMap[OfferManager.triggerPointID_OnMainMenu_Begin] = new List<string>();
		triggerPointToTriggerPointEventMap[OfferManager.triggerPointID_OnMainMenu_End] = new List<string>();
		triggerPointToTriggerPointEventMap[OfferManager.triggerPointID_OnCharacterMenu_End] = new List<string>();
		triggerPointToTriggerPointEventMap[OfferManager.triggerPointID_OnWeaponMenu_End] = new List<string>();
		triggerPointToTriggerPointEventMap[OfferManager.triggerPointID_OnCartelMenu_End] = new List<string>();
		triggerPointToTriggerPointEventMap[OfferManager.triggerPointID_OnOpenShopDialog] = new List<string>();

		triggerPointToTriggerPointEventMap[OfferManager.triggerPointID_OnMainMenu_Begin].Add(OfferManager.triggerPointEventID_FailMission);
		triggerPointToTriggerPointEventMap[OfferManager.triggerPointID_OnMainMenu_Begin].Add(OfferManager.triggerPointEventID_CompleteMission);
		triggerPointToTriggerPointEventMap[OfferManager.triggerPointID_OnMainMenu_Begin].Add(OfferManager.triggerPointEventID_QuitMission);
		triggerPointToTriggerPointEventMap[OfferManager.triggerPointID_OnMainMenu_Begin].Add(OfferManager.triggerPointEventID_PlayerKilled);
		triggerPointToTriggerPointEventMap[OfferManager.triggerPointID_OnMainMenu_Begin].Add(OfferManager.triggerPointEventID_StartBuilding);
		triggerPointToTriggerPointEventMap[OfferManager.triggerPointID_OnMainMenu_Begin].Add(OfferManager.triggerPointEventID_LevelUpPlayer);
		triggerPointToTriggerPointEventMap[OfferManager.triggerPointID_OnMainMenu_Begin].Add(OfferManager.triggerPointEventID_LevelUpWeapon);
		triggerPointToTriggerPointEventMap[OfferManager.triggerPointID_OnMainMenu_Begin].Add(OfferManager.triggerPointEventID_ReturnToUI);
		triggerPointToTriggerPointEventMap[OfferManager.triggerPointID_OnMainMenu_End].Add(OfferManager.triggerPointEventID_PurchaseState);
		triggerPointToTriggerPointEventMap[OfferManager.triggerPointID_OnMainMenu_End].Add(OfferManager.triggerPointEventID_UpgradeBuilding);
		triggerPointToTriggerPointEventMap[OfferManager.triggerPointID_OnCartelMenu_End].Add(OfferManager.triggerPointEventID_JoinCartel);
		triggerPointToTriggerPointEventMap[OfferManager.triggerPointID_OnOpenShopDialog].Add(OfferManager.triggerPointEventID_OpenShopDialog);
	}

	public void OnTriggerPointEvent(string pointEventID)
	{
		// An event stays queued until a trigger point mapped to its name is processed.
		activeTriggerPointEvents.Add(pointEventID);
	}

	public string ProcessTriggerPoint(string pointID)
	{
		string eventID = string.Empty;

		string result = string.Empty;

		if (triggerPointToTriggerPointEventMap.ContainsKey(pointID))
		{
			foreach (string pointEvent in triggerPointToTriggerPointEventMap[pointID])
			{
				// Matching is by substring, so a queued "FailMission_42" satisfies "FailMission".
				// For each mapped name the first match is removed, and if several names match,
				// eventID keeps the last one found in map order.
				int eventIndex = activeTriggerPointEvents.FindIndex(x => x.Contains(pointEvent));
				if (eventIndex != -1)
				{
					eventID = activeTriggerPointEvents[eventIndex];
					activeTriggerPointEvents.RemoveAt(eventIndex);
				}
			}
		}

		// an event to process
		if (eventID != string.Empty)
		{
			// Every offer allowed to trigger on the event is checked. When several evaluate to
			// exactly 1, the one latest in activeOfferUIDs order is returned; an empty result
			// means none.
			foreach (string offerUID in activeOfferUIDs)
			{
				OfferData offerData = offerUIDToOfferDataMap[offerUID];
				
				// This offer is not triggered by this event
				if (offerData.CanTrigger(eventID) == false)
				{ 
					continue;
				}
				
				// OfferData can trigger on the supplied point event so build the lookup map with data
				BuildOfferParameterMap(offerData.UID);
		
				// Evaluate the offer trigger expression
				if (EvaluateTrigger(offerData.triggerExpression) == 1f)
				{
					result = offerData.UID;
				}
			}
		}
		
		return result;
	}

	public string OfferSKU(string offerUID)
	{
		if (!offerUIDToOfferDataMap.ContainsKey(offerUID)) return string.Empty;
		
		OfferData data = offerUIDToOfferDataMap[offerUID];
		return data.skuID;
	}
	
	public string OfferIAP(string offerUID)
	{
		if (!offerUIDToOfferDataMap.ContainsKey(offerUID)) return string.Empty;
		
		return string.Empty;
	}
	
	public string OfferAnalyticsID(string offerUID)
	{
		if (!offerUIDToOfferDataMap.ContainsKey(offerUID)) return string.Empty;
		
		OfferData data = offerUIDToOfferDataMap[offerUID];
		return data.analyticsID;
	}
	
	public TimeSpan GetRemainingOfferTime()
	{
		// The timed offer is found by the storage key saved in AnalyticsDataManager, not by UID.
		int offerID = MonoSingletonAuto<AnalyticsDataManager>.Instance.GetTimedOfferKeyID();
		if(!offerStorageKeyToOfferDataMap.ContainsKey(offerID))
		{
			return new TimeSpan(0);
		}
		
		OfferData timedOfferData = offerStorageKeyToOfferDataMap[offerID];
		
		// Get time left on timed offer.
		TimeSpan timeElapsed = MonoSingletonAuto<ProfileManager>.Instance.GetServerTime()
				.Subtract(new DateTime(MonoSingletonAuto<AnalyticsDataManager>.Instance.GetTimedOfferStartTime()));
		TimeSpan timeTotal = new TimeSpan(0, timedOfferData.activeTimeMinutes, 0);
		// The result turns negative once the offer has run out; e.g. 60 active minutes with 45
		// elapsed leaves 15 minutes.
		TimeSpan remaining = timeTotal.Subtract(timeElapsed);
		
		return remaining;
	}
	
	public bool ActiveTimedOffer()
	{
		int offerID = MonoSingletonAuto<AnalyticsDataManager>.Instance.GetTimedOfferKeyID();
		if(!offerStorageKeyToOfferDataMap.ContainsKey(offerID))
		{
			return false;
		}
		
		OfferData timedOfferData = offerStorageKeyToOfferDataMap[offerID];
		
		// Get time left on timed offer.
		TimeSpan timeElapsed = MonoSingletonAuto<ProfileManager>.Instance.GetServerTime()
				.Subtract(new DateTime(MonoSingletonAuto<AnalyticsDataManager>.Instance.GetTimedOfferStartTime()));
		TimeSpan timeTotal = new TimeSpan(0, timedOfferData.activeTimeMinutes, 0);
		TimeSpan remaining = timeTotal.Subtract(timeElapsed);

		// Zero remaining still counts as active; UpdateTimedOffers clears the key only when the
		// value drops below zero.
		if (remaining.TotalSeconds >= 0.0)
		{
			return true;
		}
		
		return false;
	}
	
	public string ActiveTimedOfferUID()
	{
		int offerID = MonoSingletonAuto<AnalyticsDataManager>.Instance.GetTimedOfferKeyID();
		if(!offerStorageKeyToOfferDataMap.ContainsKey(offerID))
		{
			return string.Empty;
		}
		
		OfferData timedOfferData = offerStorageKeyToOfferDataMap[offerID];
		// Returns empty when the stored key matches no loaded offer.
		return timedOfferData.UID;
	}

	private void UpdateTimedOffers()
	{
		// Scan any timed offers to see if the time on them has ran out and clear them.
		int offerID = MonoSingletonAuto<AnalyticsDataManager>.Instance.GetTimedOfferKeyID();
		if(offerStorageKeyToOfferDataMap.ContainsKey(offerID))
		{
			OfferData timedOfferData = offerStorageKeyToOfferDataMap[offerID];
			
			// Get time left on timed offer.
			TimeSpan timeElapsed = MonoSingletonAuto<ProfileManager>.Instance.GetServerTime()
				.Subtract(new DateTime(MonoSingletonAuto<AnalyticsDataManager>.Instance.GetTimedOfferStartTime()));
			TimeSpan timeTotal = new TimeSpan(0, timedOfferData.activeTimeMinutes, 0);
			TimeSpan remaining = timeTotal.Subtract(timeElapsed);
						
			// Time has elapsed so make this offer go away.
			if(remaining.TotalSeconds < 0.0)
			{
				MonoSingletonAuto<AnalyticsDataManager>.Instance.ClearTimedOfferKeyID();
			}
		
		}
	}
}

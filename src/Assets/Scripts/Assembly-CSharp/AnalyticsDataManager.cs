/*
 * Collects gameplay, purchase, ad, cartel and session statistics for the current player profile
 * and reports them as named events through LogEvent. LogEvent filters events by a logging level
 * worked out at each session start and fills in shared context for each one. Per-session counters
 * are plain fields that PlayerStartsSession zeroes and PlayerFinishesSession reports together; the
 * sessionStarted flag pairs the two calls. Lifetime counters, offer counters, timestamps and fail
 * counts live in the dicInt store. PlayerProfileChanged_Async loads that store from the profile
 * server, and the PeriodicWrite coroutine or a profile change writes back the keys that changed. A
 * 20-slot ring and a push/pop stack record where the player has been for several events.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

/// <summary>
/// Singleton component reached through MonoSingletonAuto. Its state is per-instance, apart from the
/// public acquisition and ad-provider statics, which this class only reads.
/// </summary>
public sealed class AnalyticsDataManager : MonoSingletonAuto<AnalyticsDataManager>
{
    /// <summary>
    /// Game point names offered to callers of SetGamePoint and PushGamePoint; none of them is read
    /// inside this class.
    /// </summary>
    public static readonly string gamePoints_Boot = "Boot";
    public static readonly string gamePoints_LoadingUI = "LoadingUI";
    public static readonly string gamePoints_LoadingGame = "LoadingGame";
    public static readonly string gamePoints_PlayGame = "PlayGame";
    public static readonly string gamePoints_InGame_CoverPoint = "InGame_Point";
    public static readonly string gamePoints_uiDialog_Shop = "uiDialog_Shop";

    /// <summary>
    /// Capacity of the gpQueue ring, so GetLastGamePoints reports at most this many names.
    /// </summary>
    const int NumGamePoints = 20;
    /// <summary>
    /// Ring of recent game point names. gpQueueInd is the slot the next SetGamePoint writes, so the
    /// newest name sits at gpQueueInd - 1, wrapping to slot 19.
    /// </summary>
    string[] gpQueue = new string[NumGamePoints];
    int gpQueueInd = 0;
    /// <summary>
    /// Previous game points saved by PushGamePoint for PopGamePoint to restore; it works apart from
    /// the ring's order.
    /// </summary>
    Stack<string> gamePointStack = new Stack<string>(32);
    string gamePointCurrent = String.Empty;
    /// <summary>
    /// Scratch builder shared by GetLastGamePoints and SetMissionCompleteValue. Each resets Length
    /// to 0 and copies the result out with ToString before returning, so the two must not run
    /// interleaved.
    /// </summary>
    StringBuilder stringBuf = new StringBuilder(512);

    /// <summary>
    /// Sticky flag: once GetServerTime has seen a valid profile, it keeps using server time even if
    /// the profile later stops being valid.
    /// </summary>
    bool useServerTime = false;
    /// <summary>
    /// Read from meta consts when the profile changes and sent with every event as tweak_version.
    /// </summary>
    int tweakVersion = 0;

    /// <summary>
    /// Lets the extra finish and restart in PlayerProfileChanged_Async happen only once per
    /// instance.
    /// </summary>
    bool sentSessionStart = false;

    //Session Variables
    int sessionEndSequence = 0;
    /// <summary>
    /// Start values snapshot by PlayerStartsSession. PlayerFinishesSession reports each one with
    /// its finish value and the difference.
    /// </summary>
    float sessionStartHealth;
    int sessionStartXp;
    int sessionStartLevel;
    /// <summary>
    /// Server time when the session started, the base for SessionDurationSecs and
    /// ActiveSessionDurationSecs.
    /// </summary>
    DateTime sessionStartTime;
    /// <summary>
    /// When true, OnApplicationPause leaves the session open.
    /// </summary>
    bool sessionEndIgnore = false;
    /// <summary>
    /// Set by OnSessionFinish and cleared on the next Update, which then starts a new session.
    /// While it is set, a second finish is blocked.
    /// </summary>
    bool sessionPaused = false;
    /// <summary>
    /// Guards the start and finish pair: PlayerStartsSession runs only while this is false, and
    /// PlayerFinishesSession only while it is true.
    /// </summary>
    bool sessionStarted = false;
    /// <summary>
    /// Session currency totals, zeroed at session start. Only IapAction raises the purchased gold,
    /// on a verified purchase; the Earn and Spend methods and PlayerPurchasesItem raise the rest.
    /// </summary>
    int sessionGoldPurchased;
    int sessionGoldEarnt;
    int sessionGoldSpent;
    int sessionCashEarnt;
    int sessionCashSpent;

    int sessionCartelChatsCreated;
    bool sessionCartelChatVisited;

    /// <summary>
    /// Spent tokens rise only in PlayerPurchasesItem when a purchase succeeds; earned tokens rise
    /// only through EarnTokens.
    /// </summary>
    int sessionTokensSpent;
    int sessionTokensEarnt;

    /// <summary>
    /// Raised by TributeAction, one counter per action keyword.
    /// </summary>
    int sessionInspectTributeCount;
    int sessionRejectTributeCount;
    int sessionRequestTributeCount;
    int sessionSentTributeCount;

    /// <summary>
    /// Cinema ad funnel: each of the matching methods adds one, and PlayerFinishesSession reports
    /// the totals.
    /// </summary>
    int sessionCinemaAdWantedCount;
    int sessionCinemaAdAvailableCount;
    int sessionCinemaAdStartedCount;
    int sessionCinemaAdCompletedCount;

    /// <summary>
    /// Interstitial ad funnel, counted one per call the same way as the cinema counters.
    /// </summary>
    int sessionInterstitialOpportunityCount;
    int sessionInterstitialAvailableCount;
    int sessionInterstitialViewedCount;
    int sessionInterstitialClickedCount;
    int sessionInterstitialVerifiedCount;
    int sessionInterstitialVerifiedFailedCount;

    /// <summary>
    /// These rise by the amount passed to the Pvp methods, not by one per call.
    /// </summary>
    int sessionPvpCashLost, sessionPvpTrophiesLost;
    int sessionPvpTimesRaided, sessionPvpRaidDefeats, sessionPvpRaidVictories;

    int sessionInboxMsgsRead;

    /// <summary>
    /// Counted by PlayerCompletesCartelMission and zeroed at each session start.
    /// </summary>
    int cartelMissionsAttempted;
    int cartelMissionsCompleted;

    /// <summary>
    /// Counts the events that pass the LogEvent filter in this instance. It is never reset at
    /// session start, so it keeps rising across sessions.
    /// </summary>
    int eventIndex = 0;

    /// <summary>
    /// Limits the login timestamp and daily-bit update to the first session started in this
    /// instance, so a restart after a pause does not move PreviousSessionLoginTimeStamp.
    /// </summary>
    bool trackedSessionBootTimeStamp = false;

    //Background variables
    DateTime gamePausedStartTime;
    /// <summary>
    /// Total paused time this session. PauseGame adds to it, and ActiveSessionDurationSecs
    /// subtracts it.
    /// </summary>
    TimeSpan gamePausedDuration;

    //Store player profile tracking variables
    bool profileDataDirty = false;

    //Missions
    int missionsAttemptedSession = 0;
    /// <summary>
    /// Session mission counts, reset at session start. missionWasSuccessful keeps the last
    /// finalised mission's result for the tribute event and the reaction event.
    /// </summary>
    int missionsCompletedSession = 0;
    bool missionWasSuccessful = false;
    /// <summary>
    /// Balances snapshot by PrepareForEvents. Events report them as the before values, so
    /// PrepareForEvents has to run before the change being logged.
    /// </summary>
    int lastGoldBalance = 0;
    int lastCashBalance = 0;
    int lastTokenBalance = 0;

    //Lifetime integer data values
    static readonly string sessionSequenceLifetimeId = "v0";
    /// <summary>
    /// Short keys under which lifetime values are stored in the profile's analytic data. Renaming a
    /// key leaves the value saved under the old key unread.
    /// </summary>
    static readonly string goldPurchaseCountLifetimeId = "v1";
    static readonly string itemPurchaseCountLifetimeId = "v2";
    static readonly string missionsAttemptedLifetimeId = "v3";
    static readonly string missionsCompletedLifetimeId = "v4";
    static readonly string storeVisitsLifetimeId = "v5";
    static readonly string buildCountLifetimeId = "v6";
    static readonly string currentSessionLoginTimeStampId = "v7";
    static readonly string previousSessionLoginTimeStampId = "v8";
    static readonly string cartelJoinTimeStampId = "v9";
    static readonly string cartelQuitTimeStampId = "v10";
    static readonly string playedCartelMissionTimeStampId = "v11";
    static readonly string playedPVPMissionTimeStampId = "v12";
    
    /// <summary>
    /// This key is not in the seeded dictionary, so it reads 0 until it is first written.
    /// </summary>
    static readonly string rollingDailyLoginId = "v13";

    /// <summary>
    /// Per-item keys are built as prefix plus id, so values for many ids share one dictionary
    /// without meeting the short v keys.
    /// </summary>
    static readonly string offerTimeStampIdPrefix = "fkT0_";
    static readonly string offerCountIdPrefix = "fkC0_";

    /// <summary>
    /// Used alone as a key, so only one timed offer id and one start time are stored at a time.
    /// </summary>
    static readonly string timedOfferKeyId = "toK0_";
    static readonly string timedOfferStartTimeId = "toT0_";

    /// <summary>
    /// Per-mission fail counts are stored under this prefix plus the mission id.
    /// </summary>
    static readonly string missionFailCountIdPrefix = "mfC0_";
    
    /// <summary>
    /// True while a load or save request is in flight. SetDicVal and SetDirtyFlags do nothing while
    /// it is set, so values changed in that time are not kept.
    /// </summary>
    bool dicLock = false;
    /// <summary>
    /// Seeded with zeros for the lifetime keys. LoadFromPlayerProfile clears it and refills it from
    /// the server; after that, any key the server did not return reads 0 through GetDicVal.
    /// </summary>
    Dictionary<string, long> dicInt = new Dictionary<string, long>(32)
        { { sessionSequenceLifetimeId, 0 },
            { goldPurchaseCountLifetimeId, 0 },
            { itemPurchaseCountLifetimeId, 0 },
            { missionsAttemptedLifetimeId, 0 },
            { missionsCompletedLifetimeId, 0 },
            { storeVisitsLifetimeId, 0 },
            { buildCountLifetimeId, 0 },
            { currentSessionLoginTimeStampId, 0 },
            { previousSessionLoginTimeStampId, 0 },
            { cartelJoinTimeStampId, 0 },
            { cartelQuitTimeStampId, 0 },
            { playedCartelMissionTimeStampId, 0 },
            { playedPVPMissionTimeStampId, 0 }
    };
    /// <summary>
    /// Per-key flag marking values changed since the last save; SaveToPlayerProfile sends only the
    /// flagged pairs.
    /// </summary>
    Dictionary<string, bool> dicDirty = new Dictionary<string, bool>(32);

    /// <summary>
    /// Gate used by LogEvent: None drops every event, PurchaseOnly lets only iap_action through,
    /// and All lets every event through.
    /// </summary>
    enum LoggingLevel
    {
        None,
        PurchaseOnly,
        All
    }

    LoggingLevel analyticsEnableLevel;
    /// <summary>
    /// Effective level number after the country override. PlayerStartsSession compares it with the
    /// experiment ratio, and every event reports it.
    /// </summary>
    int analyticsTwkData;
    /// <summary>
    /// Second detail field of the analyticsStrata experiment, reported as analytics_strat.
    /// </summary>
    int analyticsBucketMax;

    /// <summary>
    /// UID of the profile whose session is tracked. While it is empty, session start, session
    /// finish and saving are all skipped.
    /// </summary>
    string profileIdCurrent = String.Empty;
    int sampleQuotient = 100;
    /// <summary>
    /// Id and value of the experiment named by analyticsCurrentExperiment, refreshed at each
    /// session start and attached to every event.
    /// </summary>
    string curExpKey = String.Empty;
    string curExpVal = String.Empty;
    string analyticsExpData = String.Empty;

    /// <summary>
    /// Copied into every logged event; this class never assigns them.
    /// </summary>
    static public string acquisitonNetwork = String.Empty;
    static public string acquisitonCampaign = String.Empty;
    static public string acquisitonAdgroup = String.Empty;
    static public string acquisitonCreative = String.Empty;

    /// <summary>
    /// Reported with the session totals at session finish.
    /// </summary>
    static public string videoAdProvider = String.Empty;
    static public int videoAdProviderRaw = 0;

    static public string interstitialAdProvider = String.Empty;
    static public string interstitialAdConfig = String.Empty;

    /// <summary>
    /// Pause time is measured in server time, and each pause and resume pair adds its gap. Example:
    /// pause at 10:00:00 and resume at 10:02:30 adds 150 s, so a 600 s session reports 450 s of
    /// playtime.
    /// </summary>
    public void PauseGame(bool pause)
    {
        if (pause)
        {
            gamePausedStartTime = GetServerTime();
        }
        else
        {
            gamePausedDuration += GetServerTime() - gamePausedStartTime;
        }
    }

    /// <summary>
    /// Writes into the ring and moves the index on modulo 20. After slot 19 is written, the next
    /// write goes to slot 0 and overwrites the oldest name.
    /// </summary>
    public void SetGamePoint(string gpName)
    {
        gpQueue[gpQueueInd] = gpName;
        gpQueueInd = (gpQueueInd + 1) % NumGamePoints;
        gamePointCurrent = gpName;
    }

    /// <summary>
    /// Prefixes the MenuModes name with uiMode_, which keeps menu modes apart from other game
    /// points in the ring.
    /// </summary>
    public void SetUIGamePoint(MenuController.MenuModes gamePoint)
    {
        string gpName = "uiMode_" + EnumHelper.EnumName(typeof(MenuController.MenuModes), (int)gamePoint);
        SetGamePoint(gpName);
    }

    /// <summary>
    /// Saves the current point for a later PopGamePoint, then switches to the new one. Both
    /// switches also enter the ring.
    /// </summary>
    public void PushGamePoint(string gamePoint)
    {
        gamePointStack.Push(gamePointCurrent);
        SetGamePoint(gamePoint);
    }

    /// <summary>
    /// Restores the point saved by the matching PushGamePoint. Stack.Pop throws
    /// InvalidOperationException when nothing has been pushed.
    /// </summary>
    public void PopGamePoint()
    {
        string gp = gamePointStack.Pop();
        SetGamePoint(gp);
    }

    /// <summary>
    /// Walks the ring from newest to oldest and joins the non-empty names with commas. Example:
    /// with gpQueueInd at 2, n = 1 reads slot 1, n = 2 reads slot 0, and n = 3 wraps to slot 19,
    /// ending at slot 2, the oldest.
    /// </summary>
    string GetLastGamePoints()
    {
        stringBuf.Length = 0;
        for (int n = 1; n <= NumGamePoints; ++n)
        {
            int m = gpQueueInd - n;
            if (m < 0)
            {
                m += NumGamePoints;
            }
            string gp = gpQueue[m];
            if (!String.IsNullOrEmpty(gp))
            {
                stringBuf.Append(gp);
                stringBuf.Append(',');
            }
        }
        // Drops the trailing comma; an empty ring gives an empty string.
        if (stringBuf.Length != 0 && stringBuf[stringBuf.Length - 1] == ',')
        {
            stringBuf.Length--;
        }
        return stringBuf.ToString();
    }

    /// <summary>
    /// Callers set this around work that pauses the app but should not close the session.
    /// </summary>
    public void IgnoreSessionEnd(bool flag)
    {
        sessionEndIgnore = flag;
    }

    /// <summary>
    /// Amounts are added with no sign check, so a negative amount lowers the session total.
    /// </summary>
    public void EarnGold(int amount)
    {
        sessionGoldEarnt += amount;
    }

    public void SpendGold(int amount)
    {
        sessionGoldSpent += amount;
    }

    public void EarnCash(int amount)
    {
        sessionCashEarnt += amount;
    }

    public void SpendCash(int amount)
    {
        sessionCashSpent += amount;
    }

    public void PlayerVisitsCartelChat()
    {
        sessionCartelChatVisited = true;
    }

    public void PlayerCreatesCartelChatMsg()
    {
        sessionCartelChatsCreated++;
    }

    public void EarnTokens(int amount)
    {
        sessionTokensEarnt += amount;
    }
    
    public void CinemaAdWanted()
    {
        sessionCinemaAdWantedCount++;
    }

    public void CinemaAdAvailable()
    {
        sessionCinemaAdAvailableCount++;
    }

    public void CinemaAdStarted()
    {
        sessionCinemaAdStartedCount++;
    }

    public void CinemaAdCompleted()
    {
        sessionCinemaAdCompletedCount++;
    }

    public void InterstitalAdOpportunity()
    {
        sessionInterstitialOpportunityCount++;
    }

    public void InterstitalAdAvailable()
    {
        sessionInterstitialAvailableCount++;
    }

    public void InterstitalAdViewed()
    {
        sessionInterstitialViewedCount++;
    }

    public void InterstitalAdClicked()
    {
        sessionInterstitialClickedCount++;
    }

    public void InterstitalAdVerified()
    {
        sessionInterstitialVerifiedCount++;
    }

    public void InterstitalAdVerifiedFailed()
    {
        sessionInterstitialVerifiedFailedCount++;
    }

    /// <summary>
    /// This and the other Pvp methods add the given amount and do no range check.
    /// </summary>
    public void PvpCashLost(int amount)
    {
        sessionPvpCashLost += amount;
    }

    public void PvpTrophiesLost(int amount)
    {
        sessionPvpTrophiesLost += amount;
    }

    public void PvpTimesRaided(int amount)
    {
        sessionPvpTimesRaided += amount;
    }

    public void PvpRaidDefeats(int amount)
    {
        sessionPvpRaidDefeats += amount;
    }

    public void PvpRaidVictories(int amount)
    {
        sessionPvpRaidVictories += amount;
    }

    public void ReadInboxMessage()
    {
        sessionInboxMsgsRead++;
    }

    /// <summary>
    /// Lifetime values are stored as long and cast to int here. Using ++ on one of these properties
    /// reads the value, adds one and writes it back through SetDicVal, so the increment is lost
    /// while dicLock is set.
    /// </summary>
    public int sessionSequenceLifetime
    {
        get { return (int)GetDicVal(sessionSequenceLifetimeId); }
        set { SetDicVal(sessionSequenceLifetimeId, value); }
    }

    public int goldPurchaseCountLifetime
    {
        get { return (int)GetDicVal(goldPurchaseCountLifetimeId); }
        set { SetDicVal(goldPurchaseCountLifetimeId, value); }
    }

    public int itemPurchaseCountLifetime
    {
        get { return (int)GetDicVal(itemPurchaseCountLifetimeId); }
        set { SetDicVal(itemPurchaseCountLifetimeId, value); }
    }

    public int missionsAttemptedLifetime
    {
        get { return (int)GetDicVal(missionsAttemptedLifetimeId); }
        set { SetDicVal(missionsAttemptedLifetimeId, value); }
    }

    public int missionsCompletedLifetime
    {
        get { return (int)GetDicVal(missionsCompletedLifetimeId); }
        set { SetDicVal(missionsCompletedLifetimeId, value); }
    }

    public int storeVisitsLifetime
    {
        get { return (int)GetDicVal(storeVisitsLifetimeId); }
        set { SetDicVal(storeVisitsLifetimeId, value); }
    }

    public int buildCountLifetime
    {
        get { return (int)GetDicVal(buildCountLifetimeId); }
        set { SetDicVal(buildCountLifetimeId, value); }
    }

    /// <summary>
    /// Timestamps are DateTime ticks. PlayerStartsSession moves the current value into the previous
    /// one once per instance.
    /// </summary>
    public long CurrentSessionLoginTimeStamp
    {
        get { return GetDicVal(currentSessionLoginTimeStampId); }
        set { SetDicVal(currentSessionLoginTimeStampId, value); }
    }

    public long PreviousSessionLoginTimeStamp
    {
        get { return GetDicVal(previousSessionLoginTimeStampId); }
        set { SetDicVal(previousSessionLoginTimeStampId, value); }
    }

    public long CartelJoinTimeStamp
    {
        get { return GetDicVal(cartelJoinTimeStampId); }
        set { SetDicVal(cartelJoinTimeStampId, value); }
    }

    public long CartelQuitTimeStamp
    {
        get { return GetDicVal(cartelQuitTimeStampId); }
        set { SetDicVal(cartelQuitTimeStampId, value); }
    }

    public long PlayerCartelMissionTimeStamp
    {
        get { return GetDicVal(playedCartelMissionTimeStampId); }
        set { SetDicVal(playedCartelMissionTimeStampId, value); }
    }

    /// <summary>
    /// 32-bit mask with one bit per day, picked by the day number modulo 32. Only
    /// PlayerStartsSession sets bits, and nothing here clears them.
    /// </summary>
    public int RollingDailyLoginBits
    {
        get { return (int)GetDicVal(rollingDailyLoginId); }
        set { SetDicVal(rollingDailyLoginId, value); }
    }

    /// <summary>
    /// Offers never counted read 0.
    /// </summary>
    public int GetOfferCounter(string offerUID)
    {
        string key = offerCountIdPrefix + offerUID;
        long val = GetDicVal(key);

        return (int)val;
    }

    /// <summary>
    /// Read, add one, write back. While the dictionary is locked the write is dropped and the count
    /// does not change.
    /// </summary>
    public void IncrementOfferCounter(string offerUID)
    {
        string key = offerCountIdPrefix + offerUID;
        long val = GetDicVal(key);

        // Increment counter
        val += 1;

        SetDicVal(key, val);
    }

    /// <summary>
    /// The time is stored as the given ticks, one value per offer id.
    /// </summary>
    public void SetOfferTimeStamp(string offerUID, long ticks)
    {
        string key = offerTimeStampIdPrefix + offerUID;

        SetDicVal(key, ticks);
    }

    public long GetOfferTimeStamp(string offerUID)
    {
        string key = offerTimeStampIdPrefix + offerUID;

        return GetDicVal(key);
    }

    /// <summary>
    /// Stores the id under the single timed-offer key, replacing any earlier id.
    /// </summary>
    public void SetTimedOfferKeyID(int id)
    {
        string key = timedOfferKeyId;
        
        SetDicVal(key, id);
    }

    /// <summary>
    /// 0 is the cleared value, which is also what GetTimedOfferKeyID returns when nothing has been
    /// stored.
    /// </summary>
    public void ClearTimedOfferKeyID()
    {
        SetTimedOfferKeyID(0);
    }
 
    public void SetTimedOfferStartTime(long ticks)
    {
        string key = timedOfferStartTimeId;

        SetDicVal(key, ticks);
    }

    public int GetTimedOfferKeyID()
    {
        string key = timedOfferKeyId;

        return (int) GetDicVal(key);
    }

    public long GetTimedOfferStartTime()
    {
        string key = timedOfferStartTimeId;

        return GetDicVal(key);
    }

    /// <summary>
    /// Returns 0 when no fails are stored for the mission.
    /// </summary>
    public int GetMissionConsecutiveFails(string missionUID)
    {
        string key = missionFailCountIdPrefix + missionUID;

        return (int) GetDicVal(key);
    }

    public void IncrementMissionConsecutiveFails(string missionUID)
    {
        string key = missionFailCountIdPrefix + missionUID;
        long val = GetDicVal(key);

        // Increment counter
        val += 1;

        SetDicVal(key, val);
    }

    /// <summary>
    /// If the key is absent it is still added with 0 and marked dirty; if it already holds 0,
    /// SetDicVal writes nothing.
    /// </summary>
    public void ClearMissionConsecutiveFails(string missionUID)
    {
        string key = missionFailCountIdPrefix + missionUID;

        SetDicVal(key, 0);      // clear counter
    }

    /// <summary>
    /// Adds one under the raw key and returns the new count, so a key never seen before returns 1.
    /// </summary>
    int CountItem(string key)
    {
        long val = GetDicVal(key);
        val += 1;

        SetDicVal(key, val);
        return (int)val;
    }

    /// <summary>
    /// Missing keys read 0, and every getter above relies on that.
    /// </summary>
    long GetDicVal(string key)
    {
        long val;
        if (dicInt.TryGetValue(key, out val))
            return val;
        else
            return 0;
    }

    /// <summary>
    /// Writes only when the key is new or its value differs, then marks that key and the profile
    /// dirty for the next save. Example: setting v5 from 3 to 3 changes nothing; setting it from 3
    /// to 4 marks v5 dirty.
    /// </summary>
    void SetDicVal(string key, long val)
    {
        if (!dicLock)
        {
            if (!dicInt.ContainsKey(key) || dicInt[key] != val)
            {
                dicInt[key] = val;
                dicDirty[key] = true;

                profileDataDirty = true;
            }
        }
    }

    /// <summary>
    /// Puts every key's flag and profileDataDirty into one state, and does nothing while locked.
    /// The keys are copied with ToArray first, because setting values through the indexer while
    /// enumerating Keys can invalidate the enumerator.
    /// </summary>
    void SetDirtyFlags(bool state)
    {
        if (!dicLock)
        {
            foreach (string k in dicDirty.Keys.ToArray())
                dicDirty[k] = state;

            profileDataDirty = state;
        }
    }
    //////////////////////////////////////////////////////////////////////

    public DateTime GetServerTime()
    {
        // Uses ProfileManager's server time once a profile has been valid; before that, device UTC
        // is used.
        DateTime st;
        if (useServerTime || ProfileValid())
        {
            useServerTime = true;
            st = MonoSingletonAuto<ProfileManager>.Instance.GetServerTime();
        }
        else
        {
            st = DateTime.UtcNow;
        }
        return st;
    }

    /// <summary>
    /// Wall-clock seconds since session start, paused time included.
    /// </summary>
    float SessionDurationSecs()
    {
        return ZALVATIAAnalyticsManager.TimeSpanAsSecs(GetServerTime() - sessionStartTime);
    }

    /// <summary>
    /// Session length minus the pause time PauseGame has built up.
    /// </summary>
    float ActiveSessionDurationSecs()
    {
        return ZALVATIAAnalyticsManager.TimeSpanAsSecs(GetServerTime() - sessionStartTime - gamePausedDuration);
    }

    /// <summary>
    /// Defers to ProfileManager.SafeToRequest; each server-dependent step in this class checks it
    /// first.
    /// </summary>
    bool ProfileValid()
    {
        return MonoSingletonAuto<ProfileManager>.Instance.SafeToRequest();
    }

    /// <summary>
    /// Starts the save loop, which runs for the life of this component.
    /// </summary>
    void Start()
    {
        StartCoroutine(PeriodicWrite());
    }

    /// <summary>
    /// Restarts the session on the first frame that runs after OnSessionFinish set sessionPaused.
    /// </summary>
    void Update()
    {
        if (sessionPaused)
        {
            sessionPaused = false;
            OnSessionStart();
        }
    }

    /// <summary>
    /// Waits 30 s, then checks every 60 s and saves only when something has been marked dirty. A
    /// save that cannot run, such as with no valid profile or a request in flight, leaves the flag
    /// set, so the next check tries again.
    /// </summary>
    IEnumerator PeriodicWrite()
    {
        yield return new WaitForSeconds(30);

        for ( ; ; )
        {
            if (profileDataDirty)
                SaveToPlayerProfile();

            yield return new WaitForSeconds(60);
        }
    }

    void OnApplicationQuit()
    {
    }

    /// <summary>
    /// Ends the session unless IgnoreSessionEnd is in effect; the next Update starts a new one.
    /// </summary>
    void OnApplicationPause()
    {
        if (!sessionEndIgnore)
        {
            OnSessionFinish();
        }
    }

    void OnSessionStart()
    {
        PlayerStartsSession();
    }

    /// <summary>
    /// sessionPaused blocks a second finish until Update has restarted the session.
    /// </summary>
    void OnSessionFinish()
    {
        if (!sessionPaused)
        {
            sessionPaused = true;
            PlayerFinishesSession();
        }
    }

    /// <summary>
    /// Runs only with a tracked profile, a valid profile and no open session. It raises the
    /// lifetime session sequence, snapshots start values and zeroes every session counter and the
    /// offer tallies. It then works out this session's logging level and current experiment. An
    /// exception is logged and leaves the rest of the setup undone, while sessionStarted may
    /// already be true.
    /// </summary>
    void PlayerStartsSession()
    {
        try
        {
            if (profileIdCurrent != String.Empty)                
            {
                if (ProfileValid() && !sessionStarted)
                {
                    sessionStarted = true;

                    missionsAttemptedSession = 0;
                    missionsCompletedSession = 0;
                    missionWasSuccessful = false;

                    // The increment goes through SetDicVal, so the new sequence is saved on the
                    // next write.
                    sessionSequenceLifetime++;

                    sessionStartTime = GetServerTime();
                    sessionStartHealth = MonoSingletonAuto<ProfileManager>.Instance.Health();
                    sessionStartXp = MonoSingletonAuto<ProfileManager>.Instance.XP();
                    sessionStartLevel = PlayerPromotionData.GetLevel(sessionStartXp);

                    sessionGoldPurchased = 0;
                    sessionGoldEarnt = 0;
                    sessionGoldSpent = 0;
                    sessionCashEarnt = 0;
                    sessionCashSpent = 0;

                    sessionTokensSpent = 0;
                    sessionTokensEarnt = 0;

                    sessionCartelChatsCreated = 0;
                    sessionCartelChatVisited = false;

                    sessionInspectTributeCount = 0;
                    sessionRejectTributeCount = 0;
                    sessionRequestTributeCount = 0;
                    sessionSentTributeCount = 0;

                    sessionCinemaAdWantedCount = 0;
                    sessionCinemaAdAvailableCount = 0;
                    sessionCinemaAdStartedCount = 0;
                    sessionCinemaAdCompletedCount = 0;

                    sessionInterstitialOpportunityCount = 0;
                    sessionInterstitialAvailableCount = 0;
                    sessionInterstitialViewedCount = 0;
                    sessionInterstitialClickedCount = 0;
                    sessionInterstitialVerifiedCount = 0;
                    sessionInterstitialVerifiedFailedCount = 0;

                    sessionPvpCashLost = 0;
                    sessionPvpTrophiesLost = 0;
                    sessionPvpTimesRaided = 0;
                    sessionPvpRaidDefeats = 0;
                    sessionPvpRaidVictories = 0;

                    sessionInboxMsgsRead = 0;

                    cartelMissionsAttempted = 0;
                    cartelMissionsCompleted = 0;

                    offerCounts.Clear();

                    //Background prep
                    gamePausedStartTime = sessionStartTime;
                    // Pause time starts from zero for each session.
                    gamePausedDuration = new TimeSpan(0);

                    // Runs once per instance, so restarts after a pause don't shift the login
                    // timestamps or set another day bit.
                    if (!trackedSessionBootTimeStamp)
                    {
                        trackedSessionBootTimeStamp = true;

                        // Update latest login timestamps
                        PreviousSessionLoginTimeStamp = CurrentSessionLoginTimeStamp;
                        CurrentSessionLoginTimeStamp = sessionStartTime.Ticks;

                        // Converts ticks, which count 100 ns steps from year 1, to whole days:
                        // 10,000,000 ticks per second, then divided by 60, 60 and 24.
                        long secs = sessionStartTime.Ticks / 10000000;
                        long mins = secs / 60;
                        long hrs = mins / 60;
                        long days = hrs / 24;

                        // Keeps the low five bits of the day number, giving 0 to 31. Example: day
                        // 738000 gives 738000 & 31 = 16, so bit 16 is set; the same bit comes
                        // round again 32 days later and is still set.
                        int bitpos = (int)(days & 31);   // 0..31
                        RollingDailyLoginBits |= (1 << (bitpos & 31));
                    }

                    // Setup logging enable data;
                    int analyticsLevelAndroid = MetaConstsManager.metaConsts.analyticsLevelAndroid;
                    // Expected as comma-separated pairs of COUNTRY=level.
                    string analyticsLevelCountryAndroid = MetaConstsManager.metaConsts.analyticsLevelCountryAndroid;

                    // Session defaults: logging stays off unless the level below is worked out.
                    analyticsEnableLevel = LoggingLevel.None;
                    analyticsTwkData = analyticsLevelAndroid;
                    analyticsExpData = string.Empty;

                    // A level of -2 keeps logging at None for the whole session and skips the
                    // country and experiment lookups.
                    if (analyticsTwkData != -2)
                    {
                        string ip_country = ZALVATIAAnalyticsManager.GetCountry();
                        // Countries are compared trimmed and upper-cased, and the first matching
                        // pair wins. Pairs without exactly one '=' are skipped. int.TryParse sets
                        // the level to 0 when the value does not parse.
                        if (!string.IsNullOrEmpty(ip_country) && !string.IsNullOrEmpty(analyticsLevelCountryAndroid))
                        {
                            ip_country = ip_country.Trim().ToUpper();

                            string[] countryLevels = analyticsLevelCountryAndroid.Split(',');
                            foreach (var pair in countryLevels)
                            {
                                var kv = pair.Split('=');
                                if (kv.Length == 2)
                                {
                                    var country = kv[0].Trim().ToUpper();
                                    if (country == ip_country)
                                    {
                                        int.TryParse(kv[1], out analyticsLevelAndroid);
                                        break;
                                    }
                                }
                            }
                        }

                        // The country override, if any, replaces the meta level reported with
                        // events.
                        analyticsTwkData = analyticsLevelAndroid;

                        // With no usable experiment the ratio stays 101, so only a level of 101 or
                        // more gives All.
                        int ratio = 101;

                        analyticsBucketMax = 0;
                        var analyticsStrata = MetaExperimentManager.GetExperimentValue("analyticsStrata");
                        //expected meta exp format looks like this:
                        //	if	T0_paymentx2,ActiveOps__control	="401=FALSE|100"
                        //	elseif	T0_test_analyticsBucket	="1=TRUE|100|2"

                        if (analyticsStrata != null && analyticsStrata.Value != null)
                        {
                            // The raw experiment value is reported even when it enables nothing.
                            analyticsExpData = analyticsStrata.Value;
                            string[] values = analyticsStrata.Value.Split('=');
                            if (values.Length == 2)
                            {
                                string[] details = values[1].Trim().Split('|');
                                // Only a first detail of exactly TRUE applies the ratio. In the
                                // FALSE sample above the ratio stays 101; in the TRUE sample it
                                // becomes 1 and analyticsBucketMax becomes 100. A ratio that fails
                                // to parse becomes 0.
                                if (details.Length >= 1 && details[0].Trim() == "TRUE")
                                {
                                    int.TryParse(values[0], out ratio);
                                    if (details.Length >= 2)
                                    {
                                        int.TryParse(details[1], out analyticsBucketMax);
                                    }
                                }
                            }
                        }

                        // Example: level 100 with ratio 1 gives All; level 100 with ratio 101
                        // gives PurchaseOnly.
                        analyticsEnableLevel = ratio <= analyticsTwkData ? LoggingLevel.All : LoggingLevel.PurchaseOnly;
                    }

                    curExpKey = string.Empty;
                    curExpVal = string.Empty;

                    // If the named experiment is missing, both fields stay empty for this session.
                    string key = MetaConstsManager.metaConsts.analyticsCurrentExperiment;
                    if (!string.IsNullOrEmpty(key))
                    {
                        MetaExperiment me = MetaExperimentManager.GetExperimentValue(key);
                        if (me != null)
                        {
                            curExpKey = me.Id;
                            curExpVal = me.Value;
                        }
                    }
                }
            }
        }
        catch (System.Exception e)
        {
            // Session setup errors are logged and never rethrown to the caller.
            UnityEngine.Debug.LogError("PlayerStartsSession() : " + e.ToString());
        }
    }

    /// <summary>
    /// Sends only the dirty key/value pairs, as strings, and only while the loaded profile is still
    /// ProfileManager's current one, so a profile switch can't receive the old profile's data.
    /// Dirty flags are cleared before the request, and dicLock is held until the server answers. A
    /// failed request does not restore the flags, so those values wait until they change again.
    /// </summary>
    void SaveToPlayerProfile()
    {
        try
        {
            if (!dicLock && profileDataDirty)
            {
                if (profileIdCurrent != String.Empty && ProfileValid())
                {
                    if ((MetaID) profileIdCurrent == MonoSingletonAuto<ProfileManager>.Instance.GetUID())
                    {
                        // List is in "pairs" (key, val, key, val, ...)
                        List<string> list = new List<string>(16);
                        foreach (var kp in dicInt)
                        {
                            // Needs a dicDirty entry for every key in dicInt. SetDicVal adds both
                            // together, and LoadFromPlayerProfile removes the seeded keys, so a
                            // missing entry throws into the catch below.
                            if (dicDirty[kp.Key])
                            {
                                list.Add(kp.Key);
                                list.Add(kp.Value.ToString());
                            }
                        }
                        // Has to run before dicLock is set, because SetDirtyFlags does nothing
                        // while locked.
                        SetDirtyFlags(false);

                        // Only pwn the system call if one of the values is dirty
                        if (list.Count > 0)
                        {
                            dicLock = true;

                            MonoSingletonAuto<ProfileManager>.Instance.RequestSetAnalyticData(
                                list.ToArray(),
                                delegate(bool svrError)
                                {
                                    dicLock = false;
                                    if (svrError)
                                    {
                                        string error = MonoSingletonAuto<ServerDataManager>.Instance.GetErrorString();
                                    }
                                });
                        }
                    }
                }
            }
        }
        catch (System.Exception)
        {
            // On any error the lock is released and pending flags are dropped rather than retried.
            dicLock = false;
            SetDirtyFlags(false);
        }
    }

    /// <summary>
    /// Replaces the whole store with the server's data. The server list alternates keys and values;
    /// a server error, an empty list or an odd length leaves the store empty, and values that don't
    /// parse as Int64 are skipped. The callback gets the error flag. If the profile isn't valid, no
    /// request is made and the callback never runs.
    /// </summary>
    void LoadFromPlayerProfile(Func<bool, bool> del)
    {
        try
        {
            dicInt.Clear();
            dicDirty.Clear();
            SetDirtyFlags(false);

            if (ProfileValid())
            {
                dicLock = true;

                MonoSingletonAuto<ProfileManager>.Instance.RequestGetAnalyticData( 
                    delegate(bool svrError)
                    {
                        // Unlocked first so that the SetDicVal calls below take effect.
                        dicLock = false;

                        if (!svrError)
                        {
                            string [] list = MonoSingletonAuto<ProfileManager>.Instance.AnalyticData;
                            // An odd length means the list is not whole key/value pairs, so none
                            // of it is used. Example: 6 entries give 3 pairs, while 5 entries are
                            // ignored.
                            if (list != null && list.Length != 0 && (list.Length & 1) == 0)
                            {
                                for ( int i = 0; i < list.Length; i += 2 )
                                {
                                    string key = list[i];
                                    string valStr = list[i + 1];

                                    long val;
                                    if (Int64.TryParse(valStr, out val))
                                    {
                                        SetDicVal(key, val);
                                    }
                                }
                            }
                        }
                        else
                        {
                            string error = MonoSingletonAuto<ServerDataManager>.Instance.GetErrorString();
                        }

                        // The values just loaded went through SetDicVal and were marked dirty;
                        // clearing the flags here keeps them from being sent straight back.
                        SetDirtyFlags(false);

                        del(svrError);
                    });
            }
        }
        catch (System.Exception)
        {
            dicLock = false;
            dicInt.Clear();
            dicDirty.Clear();
            SetDirtyFlags(false);
        }
    }

    /// <summary>
    /// Coroutine that binds to the current profile. It records the profile's UID and tweak version,
    /// loads the stored values and waits one frame at a time for the load callback before starting
    /// a session. If no profile is valid, the tracked id stays empty and nothing else runs.
    /// </summary>
    public IEnumerator PlayerProfileChanged_Async()
    {
        profileIdCurrent = String.Empty;
        if (ProfileValid())
        {
            profileIdCurrent = (string)MonoSingletonAuto<ProfileManager>.Instance.GetUID();
            tweakVersion = MetaConstsManager.metaConsts.tweakVersion;

            bool responseComplete = false;
            bool responseError = false;
            LoadFromPlayerProfile(delegate(bool error)
                {
                    responseComplete = true;
                    responseError = error;
                    return true;
                });

            while (!responseComplete)
            {
                yield return null;
            }

            PlayerStartsSession();

            // On the first call in this instance, when the start above succeeded, the new session
            // is finished and started again. This logs one player_finishes_session event and
            // raises the session sequence a second time.
            if (!sentSessionStart)
            {
                sentSessionStart = true;

                PlayerFinishesSession();
                PlayerStartsSession();
            }
        }
    }

    /// <summary>
    /// Closes the session and saves dirty values for the outgoing profile, then stops tracking it.
    /// This only happens while the old profile is still valid; otherwise its session and unsaved
    /// values are left behind.
    /// </summary>
    public void PlayerProfileChanging()
    {
        try
        {
            if (profileIdCurrent != String.Empty && ProfileValid())
            {
                PlayerFinishesSession();

                SaveToPlayerProfile();
            }

            profileIdCurrent = String.Empty;
        }
        catch (System.Exception)
        {
        }
    }

    /// <summary>
    /// Drops the event unless the session's level allows it: every event at All, only iap_action at
    /// PurchaseOnly, and none at None.
    /// </summary>
    void LogEvent(string eventName, Dictionary<string, object> dic)
    {
        if (analyticsEnableLevel == LoggingLevel.All ||
            (analyticsEnableLevel == LoggingLevel.PurchaseOnly && eventName == "iap_action"))
        {
            // Context fields go into the shared CommonPayload dictionary, not into dic, and they
            // are rewritten on each call.
            var extra = ZALVATIAAnalyticsManager.CommonPayload;

            var profile = MonoSingletonAuto<ProfileManager>.Instance;
            var prfl = profile.GetProfile();

            // The first login time is reported both as is and after SetTimeZero.
            var dt = prfl.FirstLogin.Time();
            var fgpat = dt;
            var fgpon = ZALVATIAAnalyticsManager.SetTimeZero(fgpat);
            var dt_now = GetServerTime();

            string characterBodyType = String.Empty;
            // The body type stays empty when the body card or its character definition can't be
            // found.
            var card = profile.FindCard(MonoSingletonAuto<ProfileManager>.Instance.GetBody());
            if (card != null)
            {
                var cdef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitionFromExternalID(card.externalID) as CharacterCardDefinition;
                if (cdef != null)
                {
                    characterBodyType = cdef.bodyType;
                }
            }

            // Post-increment: the first event logged by this instance gets index 0.
            extra["event_index"] = eventIndex++;

            extra["tweak_version"] = tweakVersion;
            extra["data2_indicator"] = prfl.Specere;

            extra["session_sequence"] = sessionSequenceLifetime;
            extra["player_id"] = profile.GetAnalID();
            extra["cartel_id"] = prfl.CartelUID;
            extra["character_body_type"] = characterBodyType;

            extra["first_game_played_at"] = ZALVATIAAnalyticsManager.ToISO8601(fgpat);
            extra["first_game_played_on"] = ZALVATIAAnalyticsManager.ToISO8601(fgpon);
            // Both dates pass through SetTimeZero before subtracting, and TotalDays is truncated
            // to an int.
            extra["days_since_first_game"] = (int)(ZALVATIAAnalyticsManager.SetTimeZero(dt_now) - fgpon).TotalDays;

            extra["acquisition_network"] = acquisitonNetwork;
            extra["acquisition_campaign"] = acquisitonCampaign;
            extra["acquisition_adgroup"] = acquisitonAdgroup;
            extra["acquisition_creative"] = acquisitonCreative;

            extra["event_timestamp"] = ZALVATIAAnalyticsManager.ToISO8601(dt_now);
            extra["event_datestamp"] = ZALVATIAAnalyticsManager.ToISO8601(ZALVATIAAnalyticsManager.SetTimeZero(dt_now));
            // Positive when the device clock is ahead of server time.
            extra["local_timedelta"] = ZALVATIAAnalyticsManager.TimeSpanAsSecs(DateTime.UtcNow - dt_now);

            extra["game_language"] = MonoSingletonAuto<LanguageManager>.Instance.GameLanguage;

            extra["sample_quotient"] = sampleQuotient;

            extra["current_exp_key"] = curExpKey;
            extra["current_exp_value"] = curExpVal;

            // invariant data fields
            extra["vip_level"] = profile.VIPToken();
            extra["pvp_trophy_count"] = profile.Trophies();
            extra["analytics_exp_data"] = analyticsExpData;
            extra["analytics_twk_data"] = analyticsTwkData;
            extra["current_player_level"] = profile.Progression();
            extra["analytics_strat"] = analyticsBucketMax;

            // Hands the event name, its own field dictionary and the server time to the shared
            // analytics manager.
            ZALVATIAAnalyticsManager.LogEvent(eventName, dic, dt_now);
        }
    }

    // Track previous states NEXT time we call
    public void PrepareForEvents()
    {
        // Snapshot used as the previous or before balances by the store, item, build and
        // cartel-creation events.
        lastGoldBalance = MonoSingletonAuto<ProfileManager>.Instance.Gold();
        lastCashBalance = MonoSingletonAuto<ProfileManager>.Instance.Cash();
        lastTokenBalance = MonoSingletonAuto<ProfileManager>.Instance.Token();
    }

    public void PlayerStartsMission()
    {
    }

    /// <summary>
    /// Built up between OpenPlayerCompletesMission and FinalisePlayerCompletesMission, which must
    /// be called in that order. The same instance is passed to LogEvent.
    /// </summary>
    Dictionary<string, object> dicMissionComplete = new Dictionary<string, object>(128);

    /// <summary>
    /// Starts a new mission record by dropping the last one's values.
    /// </summary>
    public void OpenPlayerCompletesMission()
    {
        dicMissionComplete.Clear();
    }

    /// <summary>
    /// Collections are flattened into one comma-separated string of their items' ToString values,
    /// and items whose text is empty are skipped. Example: a list of A, an empty string and B
    /// becomes A,B. Any other value, null included, is stored as is.
    /// </summary>
    public void SetMissionCompleteValue(string key, System.Object val)
    {
        if (val is System.Collections.ICollection)
        {
            stringBuf.Length = 0;
            foreach (var item in (System.Collections.ICollection)val)
            {
                var str = item.ToString();
                if (!string.IsNullOrEmpty(str))
                {
                    stringBuf.Append(str);
                    stringBuf.Append(',');
                }
            }
            if (stringBuf.Length != 0 && stringBuf[stringBuf.Length - 1] == ',')
            {
                stringBuf.Length--;
            }
            dicMissionComplete[key] = stringBuf.ToString();
        }
        else
        {
            dicMissionComplete[key] = val;
        }
    }

    /// <summary>
    /// Counts an attempt, and a completion when mission_success_indicator is true. It then logs the
    /// record with the lifetime attempt number added as mission_sequence. The indicator must be a
    /// boxed bool: any other type throws on the cast, and the swallowed exception skips the event
    /// even though the attempt counts have already risen.
    /// </summary>
    public void FinalisePlayerCompletesMission()
    {
        try
        {
            missionsAttemptedSession++;
            missionsAttemptedLifetime++;

            string key = "mission_success_indicator";
            missionWasSuccessful = false;
            if (dicMissionComplete.ContainsKey(key))
            {
                missionWasSuccessful = (bool)dicMissionComplete[key];
            }

            if (missionWasSuccessful)
            {
                missionsCompletedSession++;
                missionsCompletedLifetime++;
            }

            // Overwrites any mission_sequence the caller set, so the event always carries this
            // class's count.
            dicMissionComplete["mission_sequence"] = missionsAttemptedLifetime;

            LogEvent("player_completes_mission", dicMissionComplete);
        }
        catch (System.Exception)
        {
        }
    }

    /// <summary>
    /// Session-only tallies; they are not stored in the profile.
    /// </summary>
    public void PlayerCompletesCartelMission(bool won)
    {
        cartelMissionsAttempted++;
        if (won)
        {
            cartelMissionsCompleted++;
        }
    }

    /// <summary>
    /// Runs only when a session is open for a tracked, valid profile. It clears sessionStarted
    /// first, so repeat calls do nothing until the next start. It gathers end values and session
    /// counters into one player_finishes_session event, then logs the offer tallies.
    /// </summary>
    public void PlayerFinishesSession()
    {
        try
        {
            if (profileIdCurrent != String.Empty)
            {
                if (ProfileValid() && sessionStarted)
                {
                    sessionStarted = false;

                    var profile = MonoSingletonAuto<ProfileManager>.Instance;
                    float healthAtFinish = profile.Health();
                    int xpAtFinish = profile.XP();
                    int levelAtFinish = PlayerPromotionData.GetLevel(xpAtFinish);

                    // True only while the lifetime sequence is 1, which PlayerStartsSession set
                    // for the profile's first session.
                    bool firstSessionIndicator = sessionSequenceLifetime == 1;

                    int outstandingTributeCount = 0;

                    // These stay 0 and false if the lookups below throw.
                    bool pvpEnabled = false;
                    bool cartelEnabled = false;

                    try //This block can fail if called before ProfileManager has been properly initialised
                    {
                        if (profile.Chests != null)
                        {
                            foreach (var chest in profile.Chests)
                            {
                                // Counts chests whose ActiveTime has passed and for which IsChest
                                // is false.
                                if (chest != null && chest.ActiveTime.IsInThePast() && !chest.IsChest())
                                {
                                    outstandingTributeCount++;
                                }
                            }
                        }

                        pvpEnabled = MonoSingletonAuto<PVPManager>.Instance.PVPIsPlayable();

                        // Cartel play counts as enabled once at least one cartel mansion is owned.
                        int numMansions = PlayerMapManager.GetNumberOwned("blueprintCartelMansion");
                        cartelEnabled = (numMansions != 0);
                    }
                    catch {}

                    // session_end_sequence counts finishes in this instance, starting at 0, and is
                    // not stored in the profile.
                    var dic = new Dictionary<string, object>()
                    {
                        {"session_end_sequence", sessionEndSequence++},

                        {"mission_sequence", missionsAttemptedLifetime},
                        {"missions_attempted", missionsAttemptedSession},
                        {"missions_completed", missionsCompletedSession},

                        {"duration_secs", SessionDurationSecs()},
                        {"playtime_duration_secs", ActiveSessionDurationSecs()},
                        {"health_at_start", sessionStartHealth},
                        {"health_at_finish", healthAtFinish},
                        {"health_delta", healthAtFinish - sessionStartHealth},
                        {"xp_at_start", sessionStartXp},
                        {"xp_at_end", xpAtFinish},
                        {"xp_delta", xpAtFinish - sessionStartXp},
                        {"player_level_at_start", sessionStartLevel},
                        {"player_level_at_end", levelAtFinish},
                        {"player_level_delta", levelAtFinish - sessionStartLevel},
                        
                        {"gold_balance", profile.Gold()},
                        {"gold_spent", sessionGoldSpent},
                        {"gold_acquired", sessionGoldEarnt + sessionGoldPurchased},
                        {"gold_acquired_purchased", sessionGoldPurchased},
                        {"gold_acquired_non_purchase", sessionGoldEarnt},

                        {"cash_balance", profile.Cash()},
                        {"cash_spent", sessionCashSpent},
                        {"cash_earned", profile.analTotalCash},
                        {"cash_earned_non_mission", profile.analTotalCash - profile.analMissionCash},

                        {"cinema_token_balance", profile.Token()},
                        {"cinema_tokens_spent", sessionTokensSpent},
                        {"cinema_tokens_earned", sessionTokensEarnt},

                        {"started_at", ZALVATIAAnalyticsManager.ToISO8601(sessionStartTime)},
                        {"started_on", ZALVATIAAnalyticsManager.ToISO8601(ZALVATIAAnalyticsManager.SetTimeZero(sessionStartTime))},
                        {"finished_at", ZALVATIAAnalyticsManager.ToISO8601(GetServerTime())},
                        {"first_session_indicator", firstSessionIndicator},

                        {"last_ui_point", gamePointCurrent},
                        {"previous_ui_points", GetLastGamePoints()},

                        {"video_ad_provider", videoAdProvider},
                        {"cinema_ad_wanted_count", sessionCinemaAdWantedCount},
                        {"cinema_ad_available_count", sessionCinemaAdAvailableCount},
                        {"cinema_ad_started_count", sessionCinemaAdStartedCount},
                        {"cinema_ad_completed_count", sessionCinemaAdCompletedCount},

                        {"cartel_chats_created_count", sessionCartelChatsCreated},
                        {"cartel_chat_visited_indicator", sessionCartelChatVisited},

                        {"interstital_ad_provider", interstitialAdProvider},
                        {"interstital_ad_config", interstitialAdConfig},
                        {"interstital_ad_opportunity_count", sessionInterstitialOpportunityCount},
                        {"interstital_ad_available_count", sessionInterstitialAvailableCount},
                        {"interstital_ad_viewed_count", sessionInterstitialViewedCount},
                        {"interstital_ad_clicked_count", sessionInterstitialClickedCount},
                        {"interstital_ad_verified_count", sessionInterstitialVerifiedCount},
                        {"interstital_ad_verification_failed_count", sessionInterstitialVerifiedFailedCount},

                        {"outstanding_tribute_count", outstandingTributeCount},
                        {"inspect_tribute_count", sessionInspectTributeCount},
                        {"reject_tribute_count", sessionRejectTributeCount},
                        {"request_tribute_count", sessionRequestTributeCount},
                        {"sent_tribute_count", sessionSentTributeCount},

                        {"pvp_cash_lost", sessionPvpCashLost},
                        {"pvp_trophies_lost", sessionPvpTrophiesLost},
                        {"pvp_times_raided", sessionPvpTimesRaided},
                        {"pvp_raid_defeats", sessionPvpRaidDefeats},
                        {"pvp_raid_victories", sessionPvpRaidVictories},

                        {"cartel_missions_attempted", cartelMissionsAttempted},
                        {"cartel_missions_completed", cartelMissionsCompleted},

                        {"inbox_messages_read", sessionInboxMsgsRead},
                        {"inbox_messages_left_unread", ChatInboxManager.UnreadMessageCount},

                        {"pvp_enabled", pvpEnabled},
                        {"cartel_enabled", cartelEnabled},
                    };

                    LogEvent("player_finishes_session", dic);

                    // Logs one event per offer; the tallies are cleared only at the next session
                    // start.
                    OfferMadeToPlayer();
                }
            }
        }
        catch (System.Exception)
        {
        }
    }

    /// <summary>
    /// Logs a card reward with the player's mission and session position; no counters change.
    /// </summary>
    public void PlayerReceivesCard(string rewardReason,
                                    string sourceId,
                                    string cardName,
                                    string cardRarity,
                                    int cardLevel,
                                    int itemQuantity
                                    )
    {
        try
        {
            var dic = new Dictionary<string, object>(32)
            {
                {"last_mission_sequence", missionsAttemptedLifetime},
                {"last_mission_this_session_sequence", missionsAttemptedSession},
                {"duration_this_session_sec", SessionDurationSecs()},
                {"reward_reason", rewardReason},
                {"source_id", sourceId},
                {"card_name", cardName},
                {"card_rarity", cardRarity},
                {"card_level", cardLevel},
                {"item_quantity", itemQuantity},
            };

            LogEvent("player_receives_card", dic);
        }
        catch (System.Exception)
        {
        }
    }

    /// <summary>
    /// Every call counts as a store visit, whatever the outcome. Completed maps to success,
    /// Cancelled to cancelled and every other code to rejected, so exactly one indicator is true.
    /// </summary>
    public void PlayerVisitsGoldStore(
                                        PurchaseManager.PurchaseErrorCodes errorCode,
                                        string errorText,
                                        string storeName,
                                        int goldQuantity,
                                        int priceTier,
                                        float totalPricePaid,
                                        string currencyCode,
                                        DateTime purchaseStartTime)
    {
        try
        {
            storeVisitsLifetime++;

            bool purchaseSuccessInd = false;
            bool purchaseCancelledInd = false;
            bool purchaseRejectedInd = false;
            switch (errorCode)
            {
                case PurchaseManager.PurchaseErrorCodes.Completed:
                    purchaseSuccessInd = true;
                    break;
                case PurchaseManager.PurchaseErrorCodes.Cancelled:
                    purchaseCancelledInd = true;
                    break;
                default:
                    purchaseRejectedInd = true;
                    break;
            }

            var dic = new Dictionary<string, object>(32)
            {
                {"store_name", SmartIAPListener.StoreName},
                {"store_visit_count", storeVisitsLifetime},

                {"lifetime_mission_sequence", missionsAttemptedLifetime},
                {"session_mission_sequence", missionsAttemptedSession},

                {"duration_this_session_sec", SessionDurationSecs()},
                {"duration_of_store_visit", ZALVATIAAnalyticsManager.TimeSpanAsSecs(GetServerTime() - purchaseStartTime)},

                {"previous_gold_balance", lastGoldBalance},
                {"current_gold_balance", MonoSingletonAuto<ProfileManager>.Instance.Gold()},

                {"gold_quantity", goldQuantity},
                {"price_tier", priceTier},
                {"total_price_paid", totalPricePaid},
                {"currency", ZALVATIAAnalyticsManager.FixNull(currencyCode).ToLower()},
                {"purchase_count", goldPurchaseCountLifetime},

                {"purchase_successful_indicator", purchaseSuccessInd},
                {"purchase_cancelled_indicator", purchaseCancelledInd},
                {"purchase_rejected_indicator", purchaseRejectedInd},
                {"purchase_error_code", errorCode.ToString()},
                {"purchase_error_text", errorText},

                {"last_ui_point", gamePointCurrent},
                {"previous_ui_points", GetLastGamePoints()},

                {"show_offers", MonoSingletonAuto<PurchaseManager>.Instance.PurchaseOffers},
            };

            LogEvent("player_visits_gold_store", dic);
        }
        catch (System.Exception)
        {
        }
    }

    /// <summary>
    /// Reads the purchase details from PurchaseManager's current purchase, not from parameters.
    /// Only a Completed code from the VerifyEnd source raises the lifetime purchase count and the
    /// session's purchased gold. Completed and None both report action_success.
    /// </summary>
    public void IapAction(
                            string actionSource,
                            PurchaseManager.PurchaseErrorCodes errorCode,
                            string errorText)
    {
        try
        {
            var pm = MonoSingletonAuto<PurchaseManager>.Instance;

            string uid = pm.PurchaseUid;
            string storeName = pm.PurchaseStoreName;
            string iapId = pm.PurchaseIapId;
            int goldQuantity = pm.PurchaseGoldQuantity;
            int priceTier = pm.PurchasePriceTier;
            float totalPricePaid = pm.PurchaseTotalPricePaid;
            string currencyCode = pm.PurchaseCurrencyCode;

            bool actionSuccess = false;
            switch (errorCode)
            {
                case PurchaseManager.PurchaseErrorCodes.Completed:
                    actionSuccess = true;
                    // Counting only at VerifyEnd keeps other Completed stages from counting the
                    // same purchase again.
                    if (actionSource == "VerifyEnd")
                    {
                        goldPurchaseCountLifetime++;
                        sessionGoldPurchased += goldQuantity;
                    }
                    break;

                case PurchaseManager.PurchaseErrorCodes.None:
                    actionSuccess = true;
                    break;
            }

            // quote unquote 'invariant' data columns
            var dic = new Dictionary<string, object>(32)
            {
                {"action_source", actionSource},

                {"action_success", actionSuccess},
                {"error_code", errorCode.ToString()},
                {"error_text", errorText},

                {"purchase_count", goldPurchaseCountLifetime},

                //ACTION_SOURCE-specific data columns

                {"uid", uid},
                {"store_name", storeName},
                {"iap_id", iapId},
                {"gold_quantity", goldQuantity},
                {"price_tier", priceTier},
                {"total_price_paid", totalPricePaid},
                {"currency", ZALVATIAAnalyticsManager.FixNull(currencyCode).ToLower()},

                {"show_offers", pm.PurchaseOffers},
            };

            LogEvent("iap_action", dic);
        }
        catch (System.Exception)
        {
        }
    }

    /// <summary>
    /// Outcome of an in-game item purchase; each value maps to one of the three indicators in
    /// PlayerPurchasesItem.
    /// </summary>
    public enum ItemPurchaseErrorCodes
    {
        Ok = 0,
        Cancelled = 1,
        Rejected = 2
    }

    /// <summary>
    /// The spend totals and the overall item purchase count change only for Ok, while the per-type
    /// count rises on every call.
    /// </summary>
    public void PlayerPurchasesItem(ItemPurchaseErrorCodes errorCode,   //Ok, Rejected, Cancelled
                                    string errorText,
                                    string itemType,
                                    string itemCode,
                                    int quantity,
                                    int totalCashPaid,
                                    int totalGoldPaid,
                                    int totalTokensPaid,
                                    bool tutorialIndicator = false
                                    )
    {
        try
        {
            if (errorCode == ItemPurchaseErrorCodes.Ok)
            {
                itemPurchaseCountLifetime++;

                sessionCashSpent += totalCashPaid;
                sessionGoldSpent += totalGoldPaid;
                sessionTokensSpent += totalTokensPaid;
            }

            // itemType is used as a key as is, with no prefix, in the same store as the lifetime
            // keys, and it is saved with them.
            int itemTypePurchaseCount = CountItem(itemType);

            var dic = new Dictionary<string, object>(32)
            {
                {"lifetime_mission_sequence", missionsAttemptedLifetime},
                {"session_mission_sequence", missionsAttemptedSession},

                {"duration_this_session_sec", SessionDurationSecs()},

                {"item_type", itemType},
                {"item_code", itemCode},
                {"quantity", quantity},

                {"total_cash_paid", totalCashPaid},
                {"total_gold_paid", totalGoldPaid},
                {"total_tokens_paid", totalTokensPaid},

                {"gold_balance_before", lastGoldBalance},
                {"gold_balance_after", MonoSingletonAuto<ProfileManager>.Instance.Gold()},

                {"cash_balance_before", lastCashBalance},
                {"cash_balance_after", MonoSingletonAuto<ProfileManager>.Instance.Cash()},
                {"token_balance_before", lastTokenBalance},
                {"token_balance_after", MonoSingletonAuto<ProfileManager>.Instance.Token()},

                {"overall_purchase_count", itemPurchaseCountLifetime},
                {"item_type_purchase_count", itemTypePurchaseCount},
                {"purchase_successful_indicator", errorCode == ItemPurchaseErrorCodes.Ok},
                {"purchase_cancelled_indicator", errorCode == ItemPurchaseErrorCodes.Cancelled},
                {"purchase_rejected_indicator", errorCode == ItemPurchaseErrorCodes.Rejected},
                {"purchase_rejected_reason", errorText},

                {"last_ui_point", gamePointCurrent},
                {"previous_ui_points", GetLastGamePoints()},

                {"tutorial_indicator", tutorialIndicator},
            };

            LogEvent("player_purchases_item", dic);
        }
        catch (System.Exception)
        {
        }
    }

    /// <summary>
    /// Build action reported with each build event; Start, Insta and Skip count toward the build
    /// sequence.
    /// </summary>
    public enum BuildActions
    {
        Start=0,
        Insta,
        Skip,
        Abort,
        Destroy
    }

    public void PlayerInitiatesBuildAction(BuildActions action,     //Start, Insta, Skip, Abort, Destroy
                                        string buildingType,
                                        int buildingLevel,
                                        TimeSpan buildDuration,
                                        TimeSpan defaultBuildDuration,
                                        int cashPrice, int goldPrice)
    {
        try
        {
            // Abort and Destroy report the current count unchanged, so first_build_indicator can
            // also be true for them when the count is 1.
            switch (action)
            {
                case BuildActions.Start:
                case BuildActions.Insta:
                case BuildActions.Skip:
                    buildCountLifetime++;
                    break;

                default:
                    break;
            }

            var dic = new Dictionary<string, object>(32)
            {
                {"lifetime_mission_sequence", missionsAttemptedLifetime},
                {"session_mission_sequence", missionsAttemptedSession},

                {"duration_this_session_sec", SessionDurationSecs()},

                {"previous_gold_balance", lastGoldBalance},
                {"current_gold_balance", MonoSingletonAuto<ProfileManager>.Instance.Gold()},

                {"previous_cash_balance", lastCashBalance},
                {"current_cash_balance", MonoSingletonAuto<ProfileManager>.Instance.Cash()},

                {"build_sequence", buildCountLifetime},

                {"building_type", buildingType},
                {"building_level", buildingLevel},

                {"build_duration", ZALVATIAAnalyticsManager.TimeSpanAsMins(buildDuration)},
                {"default_build_duration", ZALVATIAAnalyticsManager.TimeSpanAsMins(defaultBuildDuration)},
                {"scheduled_completion_time", ZALVATIAAnalyticsManager.ToISO8601(GetServerTime() + buildDuration)},

                {"cash_price", cashPrice},
                {"gold_price", goldPrice},

                {"action", action},

                {"first_build_indicator", buildCountLifetime == 1},
                {"previous_ui_points", GetLastGamePoints()},
            };

            LogEvent("player_initiates_build_action", dic);
        }
        catch (System.Exception)
        {
        }
    }

    /// <summary>
    /// Logs a cartel join with the player's current level taken from XP; no counters change.
    /// </summary>
    public void PlayerJoinsCartel(
        string invitedByPlayerId,
        string acceptingPlayerId,
        string idOfCartelJoined,
        bool isOpen)
    {
        try
        {
            var dic = new Dictionary<string, object>(32)
            {
                {"last_mission_sequence", missionsAttemptedLifetime},
                {"last_mission_this_session_sequence", missionsAttemptedSession},
                {"current_player_level", PlayerPromotionData.GetLevel(MonoSingletonAuto<ProfileManager>.Instance.XP())},
                {"duration_this_session_sec", SessionDurationSecs()},

                {"invited_by_player_id", invitedByPlayerId},
                {"last_ui_point", gamePointCurrent},
                {"previous_ui_points", GetLastGamePoints()},
                {"open_cartel_indicator", isOpen},
                {"accepting_player_id", acceptingPlayerId},
            };

            LogEvent("player_joins_cartel", dic);
        }
        catch (System.Exception)
        {
        }
    }

    /// <summary>
    /// Logs a request to join a cartel; the open flag and cartel id come from the caller.
    /// </summary>
    public void PlayerRequestsJoinsCartel(
        string requestedToJoinCartelId,
        bool isOpen)
    {
        try
        {
            var dic = new Dictionary<string, object>(32)
            {
                {"last_mission_sequence", missionsAttemptedLifetime},                
                {"last_mission_this_session_sequence", missionsAttemptedSession},
                {"duration_this_session_sec", SessionDurationSecs()},

                {"requested_to_join_cartel_id", requestedToJoinCartelId},
                {"last_ui_point", gamePointCurrent},
                {"previous_ui_points", GetLastGamePoints()},
                {"open_cartel_indicator", isOpen},
                {"current_player_level", PlayerPromotionData.GetLevel(MonoSingletonAuto<ProfileManager>.Instance.XP())},
            };

            LogEvent("player_requests_join_cartel", dic);
        }
        catch (System.Exception)
        {
        }
    }

    public void PlayerRejectsJoinCartelRequest(string playerIdRejected)
    {
        try
        {
            var dic = new Dictionary<string, object>(32)
            {
                {"player_id_rejected", playerIdRejected}
            };

            LogEvent("player_rejects_join_cartel_request", dic);
        }
        catch (System.Exception)
        {
        }
    }

    /// <summary>
    /// Logs leaving a cartel with the player's level and session position.
    /// </summary>
    public void PlayerLeavesCartel(string lastCartelId)
    {
        try
        {
            var dic = new Dictionary<string, object>(32)
            {
                {"last_mission_sequence", missionsAttemptedLifetime},                
                {"last_mission_this_session_sequence", missionsAttemptedSession},
                {"duration_this_session_sec", SessionDurationSecs()},

                {"last_cartel_id", lastCartelId},
                {"current_player_level", PlayerPromotionData.GetLevel(MonoSingletonAuto<ProfileManager>.Instance.XP())},
            };

            LogEvent("player_leaves_cartel", dic);
        }
        catch (System.Exception)
        {
        }
    }

    public void PlayerKicksPlayerFromCartel(string playerIdKicked)
    {
        try
        {
            var dic = new Dictionary<string, object>(32)
            {
                {"last_mission_sequence", missionsAttemptedLifetime},                
                {"player_id_kicked", playerIdKicked}
            };

            LogEvent("player_kicks_player_from_cartel", dic);
        }
        catch (System.Exception)
        {
        }
    }

    /// <summary>
    /// The after balances are the PrepareForEvents snapshot minus the prices, not values read back
    /// from the profile. Example: snapshot cash 5000 and cashPaid 1200 give cash_balance_after
    /// 3800.
    /// </summary>
    public void PlayerCreatesCartel(int cashPaid, int goldPaid)
    {
        try
        {
            var dic = new Dictionary<string, object>(32)
            {
                {"last_mission_sequence", missionsAttemptedLifetime},
                {"last_mission_this_session_sequence", missionsAttemptedSession},

                {"cash_balance_before", lastCashBalance},
                {"cash_paid", cashPaid},
                {"cash_balance_after", lastCashBalance - cashPaid},

                {"gold_balance_before", lastGoldBalance},
                {"gold_paid", goldPaid},
                {"gold_balance_after", lastGoldBalance - goldPaid},
                {"current_player_level", PlayerPromotionData.GetLevel(MonoSingletonAuto<ProfileManager>.Instance.XP())},
            };

            LogEvent("player_creates_cartel", dic);
        }
        catch (System.Exception)
        {
        }
    }

    /// <summary>
    /// Logs up to three requested cards; empty slots are passed through as given.
    /// </summary>
    public void PlayerRequestsCards(string cardRequestId,
                                    string missionId,
                                    string tributeGachaId,
                                    string cardRequested1,
                                    string cardRequested2,
                                    string cardRequested3)
    {
        try
        {
            var dic = new Dictionary<string, object>(32)
            {
                {"last_mission_sequence", missionsAttemptedLifetime},

                {"card_request_id", cardRequestId},
                {"mission_id", missionId},

                {"tribute_gacha_id", tributeGachaId},
                {"card_requested_1", cardRequested1},
                {"card_requested_2", cardRequested2},
                {"card_requested_3", cardRequested3},
            };

            LogEvent("player_requests_cards", dic);
        }
        catch (System.Exception)
        {
        }
    }

    public void PlayerGiftsCard(string cardRequestId,
								string giftedPlayerId,
								string cardName)
    {
        try
        {
            var dic = new Dictionary<string, object>(32)
            {
                {"last_mission_sequence", missionsAttemptedLifetime},

                {"card_request_id", cardRequestId},
                {"gifted_player_id", giftedPlayerId},
                {"card_name", cardName}
            };

            LogEvent("player_gifts_card", dic);
        }
        catch (System.Exception)
        {
        }
    }

    /// <summary>
    /// Ad format reported by PlayerRequestsAd as the enum name.
    /// </summary>
    public enum AdTypes
    {
        Banner=0,
        Interstitial,
        Video
    }

    /// <summary>
    /// Logs one ad request outcome; the session ad funnel counters are not touched here.
    /// </summary>
    public void PlayerRequestsAd(bool adCancelled,
                                    bool adAvailable,
                                    bool adCompleted,
                                    bool adVerified,
                                    string adProvider,
                                    string adSource,
                                    AdTypes adType)
    {
        try
        {
            var dic = new Dictionary<string, object>(32)
            {
                {"mission_sequence", missionsAttemptedLifetime},
                {"ad_source", adSource},
                {"ad_type", adType.ToString()},

                {"ad_cancelled_indicator", adCancelled},
                {"ad_available_indicator", adAvailable},
                {"ad_completed_indicator", adCompleted},
                {"ad_verified_indicator", adVerified},

                {"ad_provider", adProvider},
            };

            LogEvent("player_requests_ad", dic);
        }
        catch (System.Exception)
        {
        }
    }

    /// <summary>
    /// Logs a yes or no reaction together with the last finalised mission's result.
    /// </summary>
    public void MarmiteTest(bool lovedIt)
    {
        try
        {
            var dic = new Dictionary<string, object>(32)
            {
				{"mission_sequence", missionsAttemptedLifetime},
                {"last_mission_success_indicator", missionWasSuccessful},
                {"loved_it_indicator", lovedIt}
            };

            LogEvent("marmite_test", dic);
        }
        catch (System.Exception)
        {
        }
    }

    /// <summary>
    /// Logs an invite the player sent, with the lifetime mission count.
    /// </summary>
    public void PlayerInvitesFriend(string inviteMethod, string inviteId)
    {
        try
        {
            var dic = new Dictionary<string, object>(32)
            {
                {"mission_sequence", missionsAttemptedLifetime},
                {"invite_method", inviteMethod},
                {"invite_id", inviteId}
            };

            LogEvent("player_invites_friend", dic);
        }
        catch (System.Exception)
        {
        }
    }

    /// <summary>
    /// Logs an accepted invite; it carries no mission or session position.
    /// </summary>
    public void InvitesAccepted(string inviteMethod, string inviteId, string invitingPlayerId)
    {
        try
        {
            var dic = new Dictionary<string, object>(32)
            {
                {"invite_method", inviteMethod},
                {"invite_id", inviteId},
                {"inviting_player_id", invitingPlayerId},
            };

            LogEvent("invites_accepted", dic);
        }
        catch (System.Exception)
        {
        }
    }

    /// <summary>
    /// Counts inspect, reject, request and sent, in any letter case, toward the session totals;
    /// other actions are still logged but not counted. A null tributeAction throws on ToLower, and
    /// the event is skipped.
    /// </summary>
    public void TributeAction(string tributeAction, string difficulty, string cardNames)
    {
        try
        {
            switch (tributeAction.ToLower())
            {
                case "inspect":
                    sessionInspectTributeCount++;
                    break;
                case "reject":
                    sessionRejectTributeCount++;
                    break;
                case "request":
                    sessionRequestTributeCount++;
                    break;
                case "sent":
                    sessionSentTributeCount++;
                    break;
                default:
                    break;
            }

            var dic = new Dictionary<string, object>(8)
            {
                {"mission_sequence", missionsAttemptedLifetime},
                {"last_mission_success_indicator", missionWasSuccessful},
                {"tribute_action", tributeAction},
                {"difficulty", difficulty},
                {"card_names", cardNames}
            };

            LogEvent("tribute_action", dic);
        }
        catch (System.Exception)
        {
        }
    }

    /// <summary>
    /// Per-offer tallies of how often an offer was shown, answered and completed in this session.
    /// </summary>
    class OfferCounts
    {
        public int presentCount;
        public int respondCount;
        public int succeedCount;
    }

    /// <summary>
    /// Reported as offer_friendly_id on every offer event and not reset at session start.
    /// </summary>
    string offerStreamId = string.Empty;
    /// <summary>
    /// Keyed by offer id; cleared at session start and reported at session finish.
    /// </summary>
    Dictionary<string, OfferCounts> offerCounts = new Dictionary<string, OfferCounts>(8);

    public void OfferSetStreamId(string streamId)
    {
        offerStreamId = streamId;
    }

    /// <summary>
    /// Null or empty ids are ignored here and in the two methods below.
    /// </summary>
    public void OfferPresent(string offerId)
    {
        OfferCounts oc = GetOfferCounts(offerId);
        if (oc != null) oc.presentCount++;
    }

    public void OfferRespond(string offerId)
    {
        OfferCounts oc = GetOfferCounts(offerId);
        if (oc != null) oc.respondCount++;
    }

    public void OfferSucceed(string offerId)
    {
        OfferCounts oc = GetOfferCounts(offerId);
        if (oc != null) oc.succeedCount++;
    }

    /// <summary>
    /// Creates a zeroed entry on first use and returns null for a null or empty id.
    /// </summary>
    OfferCounts GetOfferCounts(string offerId)
    {
        OfferCounts oc = null;
        if (!string.IsNullOrEmpty(offerId))
        {
            if (!offerCounts.TryGetValue(offerId, out oc))
            {
                oc = new OfferCounts();
                offerCounts.Add(offerId, oc);
            }
        }
        return (oc);
    }

    /// <summary>
    /// One event per offer id, each carrying the shared stream id. An exception stops the offers
    /// not yet logged.
    /// </summary>
    void OfferMadeToPlayer()
    {
        try
        {
            foreach (var offer in offerCounts)
            {
                var dic = new Dictionary<string, object>(8)
                {
                    {"offer_friendly_id", offerStreamId},
                    {"offer_variant", offer.Key},
                    {"offer_present_count", offer.Value.presentCount},
                    {"offer_respond_count", offer.Value.respondCount},
                    {"offer_succeed_count", offer.Value.succeedCount},
                };

                LogEvent("offer_made_to_player", dic);
            }
        }
        catch (System.Exception)
        {
        }
    }
}

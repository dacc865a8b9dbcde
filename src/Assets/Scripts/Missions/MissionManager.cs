/*
 * Runs the lifecycle of one mission as a Unity singleton. It builds a MissionInstance from server
 * stage data, tracks timers, score and cover-point state while the level plays, settles the final
 * exit reason, and reports the result to the server and to analytics. A run goes through
 * RequestStartMission (enter, then proceed, which sets the active instance and starts the server
 * session), then Update and the static hooks that gameplay calls, then EndMission, which stores
 * the exit reason that RequestEndMission later submits. Server calls take callbacks and are
 * wrapped in coroutines that poll a completion flag each frame. Raid missions also sync
 * accumulated damage with the server, using a reference count on the instance so that only one
 * sync runs at a time. It also builds the ordered mission list for the UI, caches stage data per
 * mission UID and keeps a few player preferences.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using ZALVATIA;
using ZALVATIAAnalytics;

/// <summary>
/// Most public statics are thin wrappers that read or write fields on Instance, so callers can use
/// the class name without holding a reference to the component.
/// </summary>
public sealed class MissionManager : MonoSingletonAuto<MissionManager>
{
	public bool debugBigXPRewards = false;
	public int debugXPAwardCrew0 = 10000;
	public int debugXPAwardCrew1 = 5000;
	public int debugXPAwardCrew2 = 2500;
	
	public float timeScale = 1.0f;
	
	/// <summary>
	/// Starts at 1. It goes up by one on each special-target hit and back to 1 on a civilian hit or
	/// a call to ClearScoreMultiplier. RegisterScoreReward multiplies positive rewards by it.
	/// </summary>
	private int scoreMultiplier = 1;
	
	public int lootDropKillCount = -1;
	public int lootdropWeaponCount = -1;
	public int lootdropOtherCount = -1;
	
	/// <summary>
	/// Used as denominators in the special-target score methods; a value of 0 makes those methods
	/// return 0 instead of dividing.
	/// </summary>
	public int levelNumSpecialTargets {get;set;}
	public int coverNumSpecialTargets {get;set;}

	[HideInInspector]
	public bool debugRevealAllMissions = false;
	
	/// <summary>
	/// All bits are set by default, so no mission type is masked out unless a caller narrows the
	/// mask through AllowedMissionTypeMask.
	/// </summary>
	private uint allowedMissionTypeMask = 0xFFFFFFFF;
	
	/// <summary>
	/// These are the values shown before the first EndMission. EndMission and
	/// CreateMissionFailureReason later overwrite them with localised text, and the failure text
	/// and icon are reset to empty first.
	/// </summary>
	private string missionFailureReasonText = "FAIL";
	private string missionFailureReasonIcon = string.Empty;
	private string missionCompletionText = "PASS";
	
	/// <summary>
	/// Reads the stage type from the active instance, so it needs a mission built by
	/// RequestProceedMission_Async first. IsTargetMission and TestMissionType depend on it.
	/// </summary>
	public MetaMissionType CurrentMissionType => ActiveMissionInstance.stageType;
	public LevelController.LevelExitReason ExitReason	{get;set;}
	
	private int currentSelectedTierIndex = -1;
	
	
	private string missionLevel = null;
	private DEPRECATEDMetaFellow missionAlly = null;
	
	private CoverPoint activeCoverPoint = null;

	public static int CashReward
	{
		get{return Instance.cashReward;}
		set{Instance.cashReward = value;}
	}
	
	private CoverPoint activeCameraCoverPoint = null;	
	public static CoverPoint ActiveCoverPoint => Instance.activeCoverPoint;	
	public static CoverPoint ActiveCameraCoverPoint => Instance.activeCameraCoverPoint;
	
	/// <summary>
	/// Assigned near the end of RequestProceedMission_Async and cleared by PreBoot. Many gameplay
	/// hooks here dereference it.
	/// </summary>
	private MissionInstance activeMissionInstance = null;
	public static MissionInstance ActiveMissionInstance => Instance.activeMissionInstance;

	/// <summary>
	/// Static UI-side mission selection. Text token delegates check it before the active instance,
	/// so mission text can be resolved from the menu.
	/// </summary>
	public static MissionData ActiveUIMissionData  {get; set;}

	private LocalMissionStats localMissionStats = new LocalMissionStats();
	
	private MetaMissionTarget_CriteriaNames missionCriteria = MetaMissionTarget_CriteriaNames.None;

	/// <summary>
	/// Seconds left on the mission clock. UpdateLevelTimer counts it down and ends the level with a
	/// timeout when it reaches 0.
	/// </summary>
	private float levelTime = 0.0f;
	
	/// <summary>
	/// Public lists edited in the Unity inspector. GetStarAwards and GetMiniBossBehaviour hand them
	/// out by reference, so a caller that modifies one changes the shared list.
	/// </summary>
	public List<float> starAwards;
	public List<float> miniBossBehaviour;
	
	/// <summary>
	/// Time.time captured in OnLevelAwake; MissionTimeElapsed measures from this value.
	/// </summary>
	private float missionStartTime = 0.0f;
	private int civiliansKilled = 0;
	/// <summary>
	/// Each call to an UpdatePlayerTime* method adds Time.deltaTime to these.
	/// CreateMissionCompletionData reports total minus idle as the time out of cover.
	/// </summary>
	private float playerTotalTime = 0.0f;
	private float playerTimeInIdle = 0.0f;
	/// <summary>
	/// True from OnLevelAwake until EndMission; it gates the per-frame target checks in
	/// UpdateMissionSpecifics.
	/// </summary>
	private bool missionGameRunning = false;
	private float cashSaverMaxCash;
	private float cashSaverRemainingCash;
	private float cashSaverDisplayCash;
	private int cashReward = 0;
	
	/// <summary>
	/// Per-crew-slot score totals kept as floats and clamped at zero after each reward; the public
	/// getters truncate them to int.
	/// </summary>
	private float scoreRewardTotal_Crew0 = 0;
	private float scoreRewardTotal_Crew1 = 0;
	private float scoreRewardTotal_Crew2 = 0;
	/// <summary>
	/// The public rewards are read from the crew 0 total. Crew 0 gets it directly, and crews 1 and
	/// 2 get a percentage of it taken from meta constants. For example, a total of 1000 with
	/// crew1XPPercentage 40 gives 400, because the division by 100.0f keeps the maths in float
	/// until the int cast.
	/// </summary>
	public static int ScoreReward_Crew0 => (int)Instance.scoreRewardTotal_Crew0;		
	public static int ScoreReward_Crew1 => (int)(Instance.scoreRewardTotal_Crew0 * (MetaConstsManager.metaConsts.crew1XPPercentage/100.0f));
	public static int ScoreReward_Crew2 => (int)(Instance.scoreRewardTotal_Crew0 * (MetaConstsManager.metaConsts.crew2XPPercentage/100.0f));
	
	public int XPReward {get;set;}
	
	/// <summary>
	/// Special-target kill counts, level-wide and per cover point. OnNewCoverPoint resets the cover
	/// count along with cover damage and cover time.
	/// </summary>
	private int levelSpecialTargetsKilled = 0;
	private int coverSpecialTargetsKilled = 0;
	
	private float coverTimeTaken = 0;
	private float coverDamageTaken = 0;
	
	/// <summary>
	/// Boss countdown in seconds. UpdateBossTimeLimit subtracts from it, and any value at or below
	/// 0 counts as expired.
	/// </summary>
	private float coverBossTimeLimit = 0;
	
	/// <summary>
	/// Inspector mirrors of the active instance and the score totals. RequestProceedMission_Async
	/// and RegisterScoreReward write them so they can be watched during play.
	/// </summary>
	public MissionInstance editorViewMissionInstance;
	public int editorViewScoreReward_Crew0;
	public int editorViewScoreReward_Crew1;
	public int editorViewScoreReward_Crew2;
	
	public int PlayingTierIndex { get; set; }
	public int PlayingMissionIndex { get; set; }

	public float NormalisedProgression { get; private set; }

	private float playerTimeOutOfCover = 0;
	
	public bool debugForceCompletionCriteria = false;
	public static bool DebugForceCompletionCriteria 
	{
		get{return Instance.debugForceCompletionCriteria;} 
		set{Instance.debugForceCompletionCriteria = value;} 
	}
	
	public static uint AllowedMissionTypeMask 
	{
		get { return Instance.allowedMissionTypeMask; } 
		set { Instance.allowedMissionTypeMask = value; }
	}
	
	public static DEPRECATEDMetaFellow MissionAlly 
	{
		get { return Instance.missionAlly; } 
		set { Instance.missionAlly = value; }
	}
	
	public static string MissionFailureReasonText { get { return Instance.missionFailureReasonText; } }
	public static string MissionFailureReasonIcon { get { return Instance.missionFailureReasonIcon; } }
	public static string MissionCompletionText { get { return Instance.missionCompletionText; } }

	/// <summary>
	/// TestTargetParameters_Work2Targets sets this to the first criterion that failed, and
	/// CreateMissionFailureReason reads it to build the target failure text.
	/// </summary>
	private MetaMissionTarget_CriteriaNames targetMissionFailureCriteria = MetaMissionTarget_CriteriaNames.None;
	public MetaMissionTarget_CriteriaNames TargetMissionFailureCriteria
	{
		get { return targetMissionFailureCriteria; }
		set { targetMissionFailureCriteria = value; }
	}
	
	public static int CurrentSelectedTierIndex 
	{
		get{return Instance.currentSelectedTierIndex;} 
		set{Instance.currentSelectedTierIndex = value;}
	}
	
	public LocalMissionStats LocalMissionStats() { return localMissionStats; }
	
	private bool showDebugMenu = false;
	public static bool ShowDebugMenu {
		get{return Instance.showDebugMenu;} 
		set{Instance.showDebugMenu = value;}
	}
	
	/// <summary>
	/// Default thresholds. EvaluateParameter_Work2Targets overwrites them with the mission's own
	/// criterion values as each criterion is evaluated, so the static getters below reflect the
	/// active mission only after that evaluation has run.
	/// </summary>
	private int maxCiviliansKillsAllowed = 5;
	private int maxShotsAllowed = 100;
	private float maxCoverTimeAllowed = 10.0f;

	private float minAccuracyRequired = 0.25f;
	private float minHealthAllowed = 0.25f;

	/// <summary>
	/// Read-only statics so that HUD and results code can show the current thresholds and counters
	/// without holding a reference to the component.
	/// </summary>
	public static int MaxCiviliansKillsAllowed => Instance.maxCiviliansKillsAllowed;
	public static int MaxShotsAllowed => Instance.maxShotsAllowed;
	public static float PlayerTimeOutOfCover => Instance.playerTimeOutOfCover;
	public static float MaxCoverTimeAllowed => Instance.maxCoverTimeAllowed;
	public static float MinAccuracyRequired => Instance.minAccuracyRequired;
	public static float MinHealthAllowed => Instance.minHealthAllowed;
	public static int MinPropertyDamageValue => Instance.minPropertyDamageValue;
	public static int MinCopCarsDestroyed => Instance.minCopCarsDestroyed;
	public static int MinVehiclesDestroyed => Instance.minVehiclesDestroyed;
	public static int MinEnemyShieldKills => Instance.minEnemyShieldKills;
		
	private int minPropertyDamageValue = 0;
	private int minCopCarsDestroyed = 0;
	private int minVehiclesDestroyed = 0;
	private int minEnemyShieldKills = 0;
	
	public static float CashSaverDisplayCash => Instance.cashSaverDisplayCash;
	public static float CashSaverMaxCash => Instance.cashSaverMaxCash;
	
	/// <summary>
	/// Counts the mission clock down by the frame delta while the level is playing, and returns the
	/// time left. When the clock crosses zero it is clamped to 0 and the level ends with a timeout.
	/// For example, 0.5 s left and a 0.6 s frame gives -0.1, which is stored as 0 before EndLevel
	/// is called.
	/// </summary>
	public static float UpdateLevelTimer()
	{
		if(LevelController.IsLevelPlaying())
		{
			if(Instance.MissionCanUpdateLevelTimer())
			{
				Instance.levelTime -= Time.deltaTime;
				if (Instance.levelTime <= 0)
				{
					Instance.levelTime = 0;
					LevelController.EndLevel(LevelController.LevelExitReason.missionFail_timeOut);
				}
			}			
		}
		
		return Instance.levelTime;
	}
	
	/// <summary>
	/// Passes the value through MetaAbilityManager.ModifyStat under the "MissionTime" stat, so
	/// equipped abilities can change the mission time. SetLevelTimer stores a raw value instead.
	/// </summary>
	public static void SetLevelTime(float newTime)
	{
		Instance.levelTime = MonoSingletonAuto<MetaAbilityManager>.Instance.ModifyStat(newTime, "MissionTime");
	}
	
	/// <summary>
	/// Returns true, so both the level timer and the boss timer count down whenever their callers
	/// run.
	/// </summary>
	private bool MissionCanUpdateLevelTimer()
	{
		return true;
	}
	
	public static float GetLevelTime()
	{
		return Instance.levelTime;
	}
	
	/// <summary>
	/// Stores the value unmodified, bypassing the ability modifier that SetLevelTime applies.
	/// </summary>
	public static void SetLevelTimer(float LevelTime)
	{
		Instance.levelTime = LevelTime;
	}
	
	/// <summary>
	/// Formats the remaining time as minutes plus zero-padded seconds and drops fractions. For
	/// example, 125.7 s gives 2 minutes and 125 - 120 = 5 seconds, shown as "2:05".
	/// </summary>
	public static string GetLevelTimeAsString()
	{
		int minutes = (int)(Instance.levelTime / 60);
		int seconds = (int)Instance.levelTime - (minutes * 60); 
		
		return String.Format("{0}:{1:D2}", minutes, seconds);
	}
	
	public static List<float> GetStarAwards()
	{
		return Instance.starAwards;
	}
	
	public static List<float> GetMiniBossBehaviour()
	{
		return Instance.miniBossBehaviour;
	}
	
	/// <summary>
	/// Stage lists keyed by mission UID. RequestCachedStagesData fills them, RefreshStageCache
	/// patches them after a stage ends, and OnBootResourcesLoaded clears them. The initial capacity
	/// only presizes the dictionary.
	/// </summary>
	private Dictionary<string, List<MetaStage>> missionStageCache = new Dictionary<string, List<MetaStage>>(512);
	private void ClearMissionStageCache()
	{
		missionStageCache.Clear();
	}
	
	/// <summary>
	/// On a cache hit, del gets the cached list synchronously. On a miss, ProfileManager is asked
	/// for the stages, and the list is stored under the UID only if no error came back; on error
	/// del gets null and true and nothing is cached, so the next call tries again. The bool that
	/// del returns is ignored.
	/// </summary>
	public void RequestCachedStagesData(string UID, Func<List<MetaStage>, bool, bool> del)
	{
		if (!missionStageCache.ContainsKey(UID))
		{
			ProfileManager.Instance.RequestStagesData(UID, (error)=>
			{
				List<MetaStage> data = null;
				if (!error)
				{
					// Stores the list reference that ProfileManager.Stages returns at this point,
					// so later RefreshStageCache edits act on that list object.
					missionStageCache[UID] = ProfileManager.Instance.Stages;
					data = ProfileManager.Instance.Stages;
				}
				del(data,error);
			});
		}
		else
		{
			del(missionStageCache[UID],false);
		}
	}
	
	/// <summary>
	/// Swaps in the stage stats the server returned after a stage ended. Both guards log and return
	/// if the UID was never cached or the index is past the end of the list, leaving the cache
	/// unchanged.
	/// </summary>
	private void RefreshStageCache(string UID, int stage, MetaStage updateStage)
	{
		if (!missionStageCache.ContainsKey(UID))
		{
			Debug.LogError("ERROR! Attempting to update nonexistant stage cache");
			return;
		}
		if (missionStageCache[UID].Count <= stage)
		{
			Debug.LogError("ERROR! Stage cache index out of range");
			return;
		}
		
		// The old entry's StageSS is copied onto the new object, so the refreshed stage keeps the
		// spreadsheet data that RequestProceedMission_Async reads through stage.StageSS to build a
		// RuntimeMissionStage.
		StageSpreadSheet ss = missionStageCache[UID][stage].StageSS;							
		missionStageCache[UID][stage] = updateStage;
		missionStageCache[UID][stage].StageSS = ss;
	}
	
	/// <summary>
	/// Event listeners and text token delegates are registered once per component, in Awake.
	/// </summary>
	private void Awake()
	{
		RegisterEventListeners();
		RegisterTextTokenDelegates();
	}
	
	void Update()
	{
		UpdateMissionSpecifics();
		
		// Note, required to remove late update discrepancy with some mobile platforms.
		int markSolver = ZALVATIA.Rand.RandomInt();
	}

	/// <summary>
	/// Runs target checks only while a mission is in progress (from OnLevelAwake until EndMission)
	/// and an instance exists.
	/// </summary>
	private void UpdateMissionSpecifics()
	{
		if(missionGameRunning && ActiveMissionInstance != null)
		{
			UpdateMissionTargets();
		}
	}
	
	/// <summary>
	/// Settles the final exit reason, stores it in ExitReason, builds the completion and failure
	/// texts, fires offer trigger events and updates the consecutive-failure counter. The returned
	/// reason can differ from the one passed in, so callers should use the return value.
	/// </summary>
	public static LevelController.LevelExitReason EndMission(LevelController.LevelExitReason reason)
	{
		var markQuitting = false;
		var markCompletion = false;
		var markFailure = false;
		var markSquadDeath = false;
		var eventByTrigger = true;
		
		Instance.missionGameRunning = false;
		// The failure text is the default; it is replaced below only for a completion or a
		// raid-progress result.
		Instance.missionCompletionText = TextManager.Msg("MISSIONEND_MissionFail");
		
		// A tutorial mission on its first play counts as complete whatever reason was passed in,
		// and eventByTrigger suppresses its offer trigger events.
		if (ActiveMissionInstance.IsTutorialMission() && ActiveMissionInstance.missionPlays == 0)
		{
			reason = LevelController.LevelExitReason.missionComplete;
			eventByTrigger = false;
		}
		
		if (reason == LevelController.LevelExitReason.missionComplete)
		{
			// A completed target mission is re-tested with every criterion, which is the only time
			// accuracy and property damage are checked. A failed test turns the result into a
			// target failure, or into raid progress for raid-type missions.
			if (IsTargetMission())
			{
				// NOTE: The same routine in UpdateMissionTargets will also mark a new exit reason.
				if(!Instance.TestTargetParameters_Work2Targets_LevelEnd())
				{
					if(!ActiveMissionInstance.IsRaidType())
					{					
						reason = LevelController.LevelExitReason.missionFail_targets;
					}
					else
					{
						reason = LevelController.LevelExitReason.missionProgress_raid;	
					}
				}
			}
			else if (ActiveMissionInstance.stageType == MetaMissionType.CartelAccumulateCrewHits)
			{
				reason = LevelController.LevelExitReason.missionProgress_raid;
			}
			else if (ActiveMissionInstance.stageType == MetaMissionType.CartelRaidLootCollection)
			{
				reason = LevelController.LevelExitReason.missionProgress_raid;
			}
			else if (ActiveMissionInstance.stageType == MetaMissionType.CartelRaidHiddenLoot)
			{
				reason = LevelController.LevelExitReason.missionProgress_raid;
			}
			else if (ActiveMissionInstance.stageType == MetaMissionType.CartelRaidSurvival)
			{
				reason = LevelController.LevelExitReason.missionProgress_raid;
			}
			
			// Still missionComplete here only if none of the branches above changed it.
			if (reason == LevelController.LevelExitReason.missionComplete)
			{
				Instance.missionCompletionText = TextManager.Msg("MISSIONEND_MissionComplete");
			}
		}	
		
		if (reason == LevelController.LevelExitReason.missionProgress_raid)
		{
			// Uses the tokenised message, so tokens such as <MissionProgress> registered in
			// RegisterTextTokenDelegates are resolved inside the text.
			Instance.missionCompletionText = TextManager.TokenisedMsg("MISSIONEND_MissionProgress");	
		}		
		
		// Squad death is flagged on its own so it can fire its own offer trigger in addition to
		// whichever category below it falls into.
		markSquadDeath = reason==LevelController.LevelExitReason.missionFail_squadDead;
				
		Instance.ExitReason = reason;
		// Must come after the target re-test above, because the target failure text is built from
		// the criterion that test recorded.
		Instance.CreateMissionFailureReason(reason);
		
		// Classifies the result for triggers and analytics. A quit is its own case. Completion
		// covers missionComplete and any reason whose enum value is at or above
		// missionParameterProgress, which relies on the enum's ordering. Everything else is a
		// failure.
		if ((reason == LevelController.LevelExitReason.gameQuit))
		{
			markQuitting = true;
		}
		else if (reason == LevelController.LevelExitReason.missionComplete ||
			reason>=LevelController.LevelExitReason.missionParameterProgress)
		{
			markCompletion = true;
		}
		else
		{
			markFailure = true;
		}
		
		// Offer trigger ids join the event prefix, the mission type name and the mission UID with
		// underscores.
		if (eventByTrigger)
		{
			if (markQuitting)
			{
				MonoSingletonAuto<OfferManager>.Instance.OnTriggerPointEvent (OfferManager.triggerPointEventID_QuitMission + "_" + ActiveMissionInstance.stageTypeName + "_" + ActiveMissionInstance.missionUID);
			}
			if (markCompletion)
			{
				MonoSingletonAuto<OfferManager>.Instance.OnTriggerPointEvent (OfferManager.triggerPointEventID_CompleteMission + "_" + ActiveMissionInstance.stageTypeName + "_" + ActiveMissionInstance.missionUID);
			}
			if (markFailure)
			{
				MonoSingletonAuto<OfferManager>.Instance.OnTriggerPointEvent (OfferManager.triggerPointEventID_FailMission + "_" + ActiveMissionInstance.stageTypeName + "_" + ActiveMissionInstance.missionUID);
			}
			if (markSquadDeath)
			{
				MonoSingletonAuto<OfferManager>.Instance.OnTriggerPointEvent (OfferManager.triggerPointEventID_PlayerKilled + "_" + ActiveMissionInstance.stageTypeName + "_" + ActiveMissionInstance.missionUID);
			}
		}
		
		// The analytics consecutive-failure count per mission UID is cleared on any completion and
		// raised on any failure; a quit touches neither.
		if (markCompletion)
		{
			MonoSingletonAuto<AnalyticsDataManager>.Instance.ClearMissionConsecutiveFails (ActiveMissionInstance.missionUID);
		}
		
		if (markFailure)
		{
			MonoSingletonAuto<AnalyticsDataManager>.Instance.IncrementMissionConsecutiveFails (ActiveMissionInstance.missionUID);
		}
		
		return Instance.ExitReason;
	}
	
	/// <summary>
	/// Broadcasts before storing the new camera cover point, so listeners that read
	/// ActiveCameraCoverPoint during the event still see the previous one.
	/// </summary>
	public static void NewCoverPointCamera(CoverPoint coverPoint)
	{
		EventManager.BroadcastEvent("OnNewCoverPointCamera", Instance, new CoverPointEventArgs() { coverPointIn = coverPoint });
		Instance.activeCameraCoverPoint = coverPoint;
	}
	
	/// <summary>
	/// Stores the new cover point before broadcasting, so listeners see it through ActiveCoverPoint
	/// and get the previous one as coverPointOut. This instance's own OnNewCoverPoint listener
	/// resets the per-cover counters during that broadcast. Afterwards an analytics game point is
	/// set from the mission UID, the owning action stage name and the cover point name.
	/// </summary>
	public static void NewCoverPoint(CoverPoint coverPointTo)
	{
		CoverPoint coverPointFrom = Instance.activeCoverPoint;
		Instance.activeCoverPoint = coverPointTo;
		
		ZALVATIARemoteLog.Log("CP : " + coverPointTo.name);
		
		EventManager.BroadcastEvent("OnNewCoverPoint", Instance, new CoverPointEventArgs() { coverPointIn = coverPointTo, coverPointOut = coverPointFrom});
		
		// Used when no action stage owns the cover point, so the analytics id can still be built.
		string coverLocation = "???";
		ActionStage stageOwningCP = ActionController.Instance.ActionStageByCoverPoint(coverPointTo);
		if (stageOwningCP != null) 
		{
			coverLocation = stageOwningCP.name;				
		}
		
		string coverPoint = AnalyticsDataManager.gamePoints_InGame_CoverPoint + "_" + ActiveMissionInstance.missionUID + "_" + coverLocation + "_" + coverPointTo.name;
		MonoSingletonAuto<AnalyticsDataManager>.Instance.SetGamePoint(coverPoint);
	}

	/// <summary>
	/// Passes the same cover point as both the in and the out argument.
	/// </summary>
	public static void CoverPointComplete(CoverPoint coverPoint)
	{
		EventManager.BroadcastEvent("OnCompleteCoverPoint", Instance, new CoverPointEventArgs() { coverPointIn = coverPoint, coverPointOut = coverPoint});
	}
	
	/// <summary>
	/// coverPointIn is the cover point active at the time of the call, which can already differ
	/// from coverPointFrom if NewCoverPoint ran first.
	/// </summary>
	public static void EndCoverPoint(CoverPoint coverPointFrom)
	{
		CoverPoint coverPointIn = Instance.activeCoverPoint;
		
		EventManager.BroadcastEvent("OnEndCoverPoint", Instance, new CoverPointEventArgs() { coverPointIn = coverPointIn, coverPointOut = coverPointFrom});
	}

	public static void NewActionStage(ActionStage stage)
	{
		Instance.OnNewActionStage(stage);	
	}
	
	/// <summary>
	/// Per-cover statistics start from zero at each new cover point. This runs from the
	/// OnNewCoverPoint broadcast sent by NewCoverPoint.
	/// </summary>
	private void OnNewCoverPoint()
	{
		coverSpecialTargetsKilled = 0;
		coverDamageTaken = 0;
		coverTimeTaken = 0;
	}
	
	private void OnCompleteCoverPoint ()
	{
	}
	
	private void OnEndCoverPoint ()
	{
	}
	
	/// <summary>
	/// On CoverPointTimeLimit missions, each action stage restarts the clock with that stage's time
	/// override, passed through the ability modifier by SetLevelTime. The stage's decks are then
	/// built on the active instance, an end stage plays the level's ending sound, and the PVP
	/// manager is told about the new stage.
	/// </summary>
	private void OnNewActionStage(ActionStage stage)
	{	
		if (ActiveMissionInstance.stageType == MetaMissionType.CoverPointTimeLimit)
		{
			int stageTime = ActionController.Instance.StageTimeOverride (stage);
			SetLevelTime(stageTime);
		}
		
		ActiveMissionInstance.BuildStageDeckMaps (stage);
		
		if (stage.IsEndStage())
		{
			Fabric.EventManager.Instance.PostEvent(LevelController.Instance.endingCopsSound);
		}
		
		PVPManager.Instance.OnNewActionStage(stage);
	}
	
	/// <summary>
	/// Special-target score for the current cover point: kills divided by four times the number of
	/// targets. For example, 3 kills against 2 targets gives 3 / 8 = 0.375. The int kill count is
	/// divided by a float, so the result is not truncated.
	/// </summary>
	public float GetNormalisedSpecialTargetScore()
	{
		//Total points = (targetHitBonus * numSpecialTargets)
		if (coverNumSpecialTargets > 0)
		{
			return coverSpecialTargetsKilled / (coverNumSpecialTargets * 4.0f);
		}
		
		return 0;
	}
	
	/// <summary>
	/// The same formula over the whole level, using the level-wide counters.
	/// </summary>
	public float GetLevelSpecialTargetScore()
	{
		//Total points = (targetHitBonus * numSpecialTargets)
		if (levelNumSpecialTargets > 0)
		{
			return levelSpecialTargetsKilled / (levelNumSpecialTargets * 4.0f);
		}
		
		return 0;
	}

	/// <summary>
	/// Adds to the per-cover damage total, which resets at the next cover point.
	/// </summary>
	public void RegisterPlayerDamage(float damage)
	{
		coverDamageTaken +=  damage;
	}
	
	public float GetCoverDamageTaken()
	{
		return coverDamageTaken;
	}
	
	public float GetCoverTimeTaken()
	{
		return coverTimeTaken;
	}
	
	/// <summary>
	/// Reads the human player's civilian kill count from WeaponStatManager.
	/// </summary>
	public static int GetCiviliansKilled()
	{
		return WeaponStatManager.GetCivilianKills (Weapon.OwnerType.PlayerHuman);
	}
	
	/// <summary>
	/// Per-frame raid upkeep. It returns early unless there is an active raid-type mission whose
	/// server session is open; the session opens at the end of RequestProceedMission_Async and
	/// closes in RequestEndMission_Async. On survival raids the time bar drains by the frame delta,
	/// except while the next cover point is being chosen.
	/// </summary>
	public void UpdateRaidMissionData()
	{
		if (ActiveMissionInstance == null)
		{
			return;
		}
		
		if (!ActiveMissionInstance.IsRaidType())
		{
			return;
		}
		
		if (!ActiveMissionInstance.sessionOpen)
		{
			return;
		}
		
		if (ActiveMissionInstance.stageType == MetaMissionType.CartelRaidSurvival)
		{
			if (!CoverPointManager.Instance.SelectingNextCoverPoint ())
			{
				HUD_RaidTimeBar.AdjustHealth (-Time.deltaTime);
			}
		}
		
		// sending update message immediately after any previous in-flight packets have been sent
		// this ensures changes are send quickly while rate-limiting
		if (ActiveMissionInstance.UpdateRaidSyncTimer ())
		{
			// A new sync starts only when no sync holds a reference, so this path has at most one
			// UpdateRaidMissionData_Async in flight.
			if (ActiveMissionInstance.RaidSyncRefs () == 0)
			{
				StartCoroutine (UpdateRaidMissionData_Async ());
			}
		}
	}
	
	/// <summary>
	/// Reconciles local raid progress with the server. Local progress for each mission type is read
	/// from the matching HUD bar as max minus current, or from the destruction damage cash stat.
	/// The part above the server-known currentRaidDamage is registered as new damage. The server
	/// total is then fetched, capped at the boss health, stored, and written back into the HUD bar.
	/// Mission types not listed skip the whole sync.
	/// </summary>
	private IEnumerator UpdateRaidMissionData_Async()
	{		
		int totalDamage = 0;
		int baseDamage = 0;
		bool validUpdate = true;
		
		if (ActiveMissionInstance.stageType == MetaMissionType.RaidBossDestruction			
			||
			ActiveMissionInstance.stageType == MetaMissionType.CartelRaidBossDestruction)
		{
			// On destruction raids progress is measured as damage cash.
			// RequestProceedMission_Async seeded that stat with the server total, so the
			// difference is only this session's damage.
			totalDamage = WeaponStatManager.Global_GetDamageCash(Weapon.OwnerType.PlayerHuman);
			
			baseDamage = ActiveMissionInstance.currentRaidDamage;	
		}
		else if (
			ActiveMissionInstance.stageType == MetaMissionType.RaidBoss
			||
			ActiveMissionInstance.stageType == MetaMissionType.CartelRaidBoss)
		{
			// For example, a bar with max 1000 and current 700 gives 300 of local progress; with
			// 250 already known to the server, 50 is registered.
			totalDamage = (int)(HUD_HealthBarRaidBoss.MaxHealth() - HUD_HealthBarRaidBoss.Health());
			baseDamage = ActiveMissionInstance.currentRaidDamage;				
		}
		else if (ActiveMissionInstance.stageType == MetaMissionType.CartelAccumulateCrewHits)
		{
			totalDamage = (int)(HUD_RaidHits.MaxHealth() - HUD_RaidHits.Health());
			baseDamage = ActiveMissionInstance.currentRaidDamage;
		}
		else if (ActiveMissionInstance.stageType == MetaMissionType.CartelRaidLootCollection ||
			ActiveMissionInstance.stageType == MetaMissionType.CartelRaidHiddenLoot)
		{
			totalDamage = (int)(HUD_RaidCashBar.MaxHealth() - HUD_RaidCashBar.Health());
			baseDamage = ActiveMissionInstance.currentRaidDamage;
		}
		else if (ActiveMissionInstance.stageType == MetaMissionType.CartelRaidSurvival)
		{
			totalDamage = (int)(HUD_RaidTimeBar.MaxHealth() - HUD_RaidTimeBar.Health());
			baseDamage = ActiveMissionInstance.currentRaidDamage;
		}
		else
		{
			validUpdate = false;
		}
		
		// A zero or negative delta sends nothing; the code then only refreshes the server total
		// below.
		int deltaDamage = totalDamage - baseDamage;
		
		bool responseComplete;
		bool responseError;
		
		if (validUpdate)
		{
			// wait for any other ref others to be released
			while (ActiveMissionInstance.RaidSyncRefs () != 0) { yield return null; }
			
			// The reference is taken right after the wait, with no yield in between, so no other
			// sync can start in between. Every exit below releases it.
			ActiveMissionInstance.AddRaidSyncRef ();			
			
			responseComplete = false;
			responseError = false;
			
			if (deltaDamage > 0)
			{
				responseComplete = false;
				ProfileManager.Instance.RequestRegisterDamage (deltaDamage, (bool error)=>
				{
					responseComplete = true;
					responseError = error;
				});
				while (!responseComplete) { yield return null; }
				if (responseError)
				{
					// On a server error, the shared error handler runs and the reference is
					// released so later syncs can start. currentRaidDamage stays unchanged.
					ServerErrorHandler.ProcessServerError();
					ActiveMissionInstance.ReleaseRaidSyncRef ();
					yield break;
				}
			}
			
			responseComplete = false;
			ProfileManager.Instance.RequestTotalDamage (ActiveMissionInstance.missionUID, ActiveMissionInstance.missionStageIndex, (bool error)=>
			{
				responseComplete = true;
				responseError = error;
			});
			while (!responseComplete) { yield return null; }
			if (responseError)
			{
				ServerErrorHandler.ProcessServerError();
				ActiveMissionInstance.ReleaseRaidSyncRef ();
				yield break;
			}

			// Caps the server total at the boss health; for example, 5200 against a boss health of
			// 5000 stores 5000.
			int newTotalDamage = ProfileManager.Instance.TotalDamage;
			
			if (newTotalDamage > ActiveMissionInstance.bossHealth)
			{
				newTotalDamage = ActiveMissionInstance.bossHealth;
			}
			
			ActiveMissionInstance.currentRaidDamage = newTotalDamage;
		}
		
		// Writes the synced total back as remaining health; for example, max 1000 minus 320 shows
		// 680. Destruction raids have no bar to update, so their branch is empty. The reference is
		// released only after the HUD update.
		if (validUpdate)
		{
			int newTotalDamage = ActiveMissionInstance.currentRaidDamage;
			
			if (ActiveMissionInstance.stageType == MetaMissionType.RaidBossDestruction			
			    ||
			    ActiveMissionInstance.stageType == MetaMissionType.CartelRaidBossDestruction)
			{
			}
			else if (
				ActiveMissionInstance.stageType == MetaMissionType.RaidBoss
				||
				ActiveMissionInstance.stageType == MetaMissionType.CartelRaidBoss)
			{
				HUD_HealthBarRaidBoss.SetHealth(HUD_HealthBarRaidBoss.MaxHealth() - newTotalDamage);
			}
			else if (ActiveMissionInstance.stageType == MetaMissionType.CartelAccumulateCrewHits)
			{
				HUD_RaidHits.SetHealth(HUD_RaidHits.MaxHealth() - newTotalDamage);
			}
			else if (ActiveMissionInstance.stageType == MetaMissionType.CartelRaidLootCollection ||
				ActiveMissionInstance.stageType == MetaMissionType.CartelRaidHiddenLoot)
			{
				HUD_RaidCashBar.SetHealth(HUD_RaidCashBar.MaxHealth() - newTotalDamage);
			}
			else if (ActiveMissionInstance.stageType == MetaMissionType.CartelRaidSurvival)
			{
				HUD_RaidTimeBar.SetHealth(HUD_RaidTimeBar.MaxHealth() - newTotalDamage);
			}
			
			ActiveMissionInstance.ReleaseRaidSyncRef ();			
		}
	}
	
	/// <summary>
	/// Posts a cartel chat message about progress, for cartel raid types only. The message is five
	/// strings: a key built from the mission type name, "UID:stageIndex", the mission's display
	/// text, a difficulty text key chosen by stage index, and the progress percentage from the
	/// &lt;MissionProgress&gt; token.
	/// </summary>
	private IEnumerator UpdateRaidMissionChat_Async()
	{
		if (ActiveMissionInstance.stageType == MetaMissionType.CartelRaidBossDestruction			
			||
			ActiveMissionInstance.stageType == MetaMissionType.CartelRaidBoss	
			||
			ActiveMissionInstance.stageType == MetaMissionType.CartelAccumulateCrewHits
			||
			ActiveMissionInstance.stageType == MetaMissionType.CartelRaidHiddenLoot
			||
			ActiveMissionInstance.stageType == MetaMissionType.CartelRaidLootCollection
			||
			ActiveMissionInstance.stageType == MetaMissionType.CartelRaidSurvival)
		{
			string typeName = EnumHelper.EnumName(typeof(MetaMissionType), (int)ActiveMissionInstance.stageType);
			string msgKey = "CARTELMESSAGE_MissionProgress_" + typeName;
			
			string missionName = string.Empty;
			string missionDifficulty = string.Empty;
			
			// Indexed by stage index. Index 0 gives the first key, and an index of 4 or more
			// leaves the difficulty empty because of the bounds check below.
			string[] difficultyTextKeys = new string[4] { "MISSION_Page_Easy", "MISSION_Page_Medium", "MISSION_Page_Hard", "MISSION_Page_Extreme" };

			// Linear search for the mission's display text, which stays empty if the UID is not
			// among the loaded missions.
			foreach (MetaNewMission mission in ProfileManager.Instance.Missions)
			{
				if (mission.UID == ActiveMissionInstance.missionUID)
				{
					missionName = mission.Text;
					break;
				}
			}
			
			if (ActiveMissionInstance.missionStageIndex < difficultyTextKeys.Length)
			{
				missionDifficulty = difficultyTextKeys[ActiveMissionInstance.missionStageIndex];
			}
			
			// Resolved through the token delegate registered for <MissionProgress>. In
			// RequestEndMission_Async this runs after the final damage sync.
			string missionProgress = TextManager.TokenisedMsg("<MissionProgress>");

			string missionUIDandStage = System.String.Format ("{0}:{1}", ActiveMissionInstance.missionUID, ActiveMissionInstance.missionStageIndex);
			
			string[] msgStrings = new string[5] { msgKey, missionUIDandStage, missionName, missionDifficulty, missionProgress };
			
			bool responseComplete = false;
			bool responseError = false;
			
			ProfileManager.Instance.RequestCartelChatPutNew (msgStrings, (bool error) =>
			                             {
				responseComplete = true;
				responseError = error;		
			});
			while (!responseComplete) { yield return null; }
			// Chat errors go to the shared handler. The caller carries on either way, because
			// yield break ends only this coroutine.
			if (responseError) 
			{
				ServerErrorHandler.ProcessServerError();
				yield break;
			}
		}
	}
	
	
	/// <summary>
	/// Subscribes to named events broadcast through EventManager. Each delegate ignores its sender
	/// and args and calls the matching private handler. The cover point event names match the ones
	/// NewCoverPoint, CoverPointComplete and EndCoverPoint broadcast, so this instance hears its
	/// own broadcasts.
	/// </summary>
	private void RegisterEventListeners()
	{
		ZALVATIA.EventSet.EventDelegate del = delegate(MonoBehaviour obj, System.EventArgs args){OnLevelReady();};
		EventManager.AddListener("OnLevelReady",del);
		
		ZALVATIA.EventSet.EventDelegate delOnLevelExit = delegate(MonoBehaviour obj, System.EventArgs args){OnLevelExit();};
		EventManager.AddListener("OnLevelExit",delOnLevelExit);

		ZALVATIA.EventSet.EventDelegate delOnLevelAwake = delegate(MonoBehaviour obj, System.EventArgs args){OnLevelAwake();};
		EventManager.AddListener("OnLevelAwake",delOnLevelAwake);
		
		ZALVATIA.EventSet.EventDelegate delOnNewCoverPoint = delegate(MonoBehaviour obj, System.EventArgs args){OnNewCoverPoint();};
		EventManager.AddListener("OnNewCoverPoint",delOnNewCoverPoint);
										
		ZALVATIA.EventSet.EventDelegate delOnCompleteCoverPoint = delegate(MonoBehaviour obj, System.EventArgs args){OnCompleteCoverPoint();};
		EventManager.AddListener("OnCompleteCoverPoint",delOnCompleteCoverPoint);				   

		ZALVATIA.EventSet.EventDelegate delOnEndCoverPoint = delegate(MonoBehaviour obj, System.EventArgs args){OnEndCoverPoint();};
		EventManager.AddListener("OnEndCoverPoint",delOnEndCoverPoint);
				
		ZALVATIA.EventSet.EventDelegate delOnBeginBootFlow= delegate(MonoBehaviour obj, System.EventArgs args){OnBeginBootFlow();};
		EventManager.AddListener("OnBeginBootFlow",delOnBeginBootFlow);
		
		ZALVATIA.EventSet.EventDelegate delOnBootResourcesLoaded= delegate(MonoBehaviour obj, System.EventArgs args){OnBootResourcesLoaded();};
		EventManager.AddListener("OnBootResourcesLoaded",delOnBootResourcesLoaded);
	}
	
	/// <summary>
	/// Needs activeMissionInstance to be set by the time the level is ready.
	/// RequestProceedMission_Async assigns it before setting GameFlowController.LevelToLoad to the
	/// mission shell.
	/// </summary>
	private void OnLevelReady()
	{
		activeMissionInstance.EvaluateMissionDescription(activeMissionInstance.description);
	}
	
	/// <summary>
	/// Cover point references are dropped on level exit, so ActiveCoverPoint and
	/// ActiveCameraCoverPoint return nothing from a finished level.
	/// </summary>
	private void OnLevelExit()
	{
		activeCoverPoint = null;
		activeCameraCoverPoint = null;
	}
	
	/// <summary>
	/// After boot resources load, stored local stats are reloaded and cached stage lists are
	/// discarded, so the next request fetches stage data from the server.
	/// </summary>
	private void OnBootResourcesLoaded()
	{
		localMissionStats.ReadFromPlayerPrefs();
		ClearMissionStageCache ();
	}
	
	/// <summary>
	/// Resets Time.timeScale to normal speed, marks the mission start and turns on the per-frame
	/// target checks.
	/// </summary>
	private void OnLevelAwake()
	{
		Time.timeScale = 1.0f;
		missionStartTime = Time.time;
		missionGameRunning = true;
	}
	
	private void OnBeginBootFlow()
	{

	}

	/// <summary>
	/// Measured in scaled game time (Time.time), so time spent with Time.timeScale at 0 does not
	/// count.
	/// </summary>
	public static float MissionTimeElapsed()
	{
		return Time.time - Instance.missionStartTime;
	}
	
	/// <summary>
	/// Takes a snapshot of player stats for the results. healthPercent keeps its default when no
	/// main player health bar exists. The time out of cover here is total player time minus idle
	/// time, not the playerTimeOutOfCover accumulator. That value and the remaining time both go
	/// through ZALVATIA.Math.Truncate with 1.
	/// </summary>
	public static MissionCompletionData CreateMissionCompletionData(LevelController.LevelExitReason reason)
	{
		MissionCompletionData missionData = new MissionCompletionData();

		missionData.allKills = WeaponStatManager.CopyKillList();		
		missionData.civiliansKilled = WeaponStatManager.GetCivilianKills(Weapon.OwnerType.PlayerHuman);
		missionData.enemiesKilled = WeaponStatManager.GetEnemyKills(Weapon.OwnerType.PlayerHuman);
		
		if (HUD_HealthBarMainPlayer.Instance)
		{
			missionData.healthPercent = HUD_HealthBarMainPlayer.NormalisedHealth  * 100.0f;
		}
		
		missionData.shotsFired = WeaponStatManager.GetShotsFired(Weapon.OwnerType.PlayerHuman);
		missionData.shotAccuracy = Mathf.RoundToInt(WeaponStatManager.GetShotHitPercentage(Weapon.OwnerType.PlayerHuman));
		missionData.timeOutOfCover = ZALVATIA.Math.Truncate((Instance.playerTotalTime - Instance.playerTimeInIdle), 1);	
		missionData.timeRemaining = ZALVATIA.Math.Truncate(MissionManager.GetLevelTime(), 1);
		missionData.exitReason = reason.ToString();
		
		return missionData;
	}
	
	/// <summary>
	/// Adds the frame delta to the mission total and to the per-cover time; the per-cover time
	/// restarts at each new cover point.
	/// </summary>
	public static void UpdatePlayerTime()
	{
		Instance.playerTotalTime += Time.deltaTime;
		Instance.coverTimeTaken += Time.deltaTime;
	}
	
	public static void UpdatePlayerTimeOutOfCover()
	{
		Instance.playerTimeOutOfCover += Time.deltaTime;	
	}
	
	public static void UpdatePlayerTimeInIdle()
	{
		Instance.playerTimeInIdle += Time.deltaTime;
	}
	
	/// <summary>
	/// Resets the multiplier to 1 and pushes it to the active instance, so a mission instance must
	/// exist.
	/// </summary>
	public static void ClearScoreMultiplier()
	{
		Instance.scoreMultiplier = 1;
		UpdateMultiplierHUD ();
	}
	
	public static int GetScoreMultiplier()
	{
		return Instance.scoreMultiplier;
	}
	
	/// <summary>
	/// Passes the current multiplier to Add on the active instance's sm member, and so dereferences
	/// activeMissionInstance.
	/// </summary>
	static void UpdateMultiplierHUD()
	{
		int multi = Instance.scoreMultiplier;
		Instance.activeMissionInstance.sm.Add(multi);
	}
	
	/// <summary>
	/// Adds a hit's score to the crew slot that made it and returns the reward after the
	/// multiplier. A special-target hit raises the multiplier before the reward is scaled, a
	/// civilian hit resets it to 1, and a hit with both flags ends at 1. Only positive rewards are
	/// multiplied: with multiplier 3 a reward of 50 becomes 150, while a penalty of -20 stays -20.
	/// Each total is clamped at 0 after adding, so 10 plus -20 stores 0.
	/// </summary>
	public static int RegisterScoreReward(HitInfo hitInfo)
	{
		if ((hitInfo.hitBonus & HitBonus.SpecialTarget) != 0)
		{
			Instance.scoreMultiplier ++;
			UpdateMultiplierHUD ();
		}
		
		if ((hitInfo.hitBonus & HitBonus.Civilian) != 0)
		{
			ClearScoreMultiplier();
		}
		
		int scoreReward = (hitInfo.scoreReward>0) ? hitInfo.scoreReward * Instance.scoreMultiplier : hitInfo.scoreReward;
				                                    
		// Attack sources other than the three crew slots change no total but still return the
		// scaled reward.
		if (hitInfo.attackSource == Weapon.AttackSource.Crew_Slot0)
		{
			Instance.scoreRewardTotal_Crew0 += scoreReward;
			Instance.scoreRewardTotal_Crew0 = ZALVATIA.Math.Max(0f, Instance.scoreRewardTotal_Crew0);
		}
		if (hitInfo.attackSource == Weapon.AttackSource.Crew_Slot1)
		{
			Instance.scoreRewardTotal_Crew1 += scoreReward;
			Instance.scoreRewardTotal_Crew1 = ZALVATIA.Math.Max(0f, Instance.scoreRewardTotal_Crew1);
		}
		if (hitInfo.attackSource == Weapon.AttackSource.Crew_Slot2)
		{
			Instance.scoreRewardTotal_Crew2 += scoreReward;		
			Instance.scoreRewardTotal_Crew2 = ZALVATIA.Math.Max(0f, Instance.scoreRewardTotal_Crew2);
		}
		
		Instance.editorViewScoreReward_Crew0 = (int)Instance.scoreRewardTotal_Crew0;
		Instance.editorViewScoreReward_Crew1 = (int)Instance.scoreRewardTotal_Crew1;
		Instance.editorViewScoreReward_Crew2 = (int)Instance.scoreRewardTotal_Crew2;
		
		return scoreReward;
	}
	
	/// <summary>
	/// Marks the boss timer as expired.
	/// </summary>
	public static void ForceBossTimeLimitUp()
	{
		Instance.coverBossTimeLimit = 0.0f;
	}
	
	public static bool IsBossTimeLimitUp()
	{
		return Instance.coverBossTimeLimit <= 0.0f;
	}
	
	/// <summary>
	/// Subtracts t in place and reports whether the timer is now at or below 0; for example, 1.5
	/// left minus 2.0 gives -0.5 and true. The value is not clamped, so it keeps going down on
	/// later calls.
	/// </summary>
	public static bool UpdateBossTimeLimit(float t)
	{
		if(Instance.MissionCanUpdateLevelTimer())
		{
			return ((Instance.coverBossTimeLimit -= t) <= 0);
		}
		
		return false;
	}
	
	/// <summary>
	/// Zeroes all crew totals and resets the multiplier; the multiplier reset reaches into the
	/// active instance.
	/// </summary>
	private void ClearMissionScore()
	{
		scoreRewardTotal_Crew0 = 0;
		scoreRewardTotal_Crew1 = 0;
		scoreRewardTotal_Crew2 = 0;
		
		ClearScoreMultiplier();
	}
	
	
	
	/// <summary>
	/// Editor entry point. It fetches the stage list for the UID, stops on a server error, and
	/// otherwise runs the normal start flow with no response delegate.
	/// </summary>
	public IEnumerator EDITOR_TryStartStandaloneMission(string UID, int stageIndex)
	{
		bool responseComplete = false;
		bool responseError = false;
			
		ProfileManager.Instance.RequestStagesData(UID, (bool error) =>
		{
			responseComplete = true;
			responseError = error;
		});
		while(!responseComplete){yield return null;}

		if (responseError) 
		{
			ServerErrorHandler.ProcessServerError();
			yield break;
		}		
		
		yield return StartCoroutine(RequestStartMission_Async(UID, stageIndex, null));
	}
	
	/// <summary>
	/// First half of starting a mission: asks the server to play the stage and reports the outcome
	/// through responseDel.
	/// </summary>
	public void RequestEnterMission(string UID, int stageIndex, ServerDataManager.ServerResponseDel responseDel)
	{
		StartCoroutine( RequestEnterMission_Async(UID, stageIndex, responseDel) );
	}
	
	/// <summary>
	/// Reports an error when the request fails or the server's answer is not GoodToGo. On success
	/// the ProceedPlayStage answer stays in ProfileManager, where RequestProceedMission_Async reads
	/// it.
	/// </summary>
	private IEnumerator RequestEnterMission_Async(string UID, int stageIndex, ServerDataManager.ServerResponseDel responseDel)
	{
		bool responseComplete = false;
		bool responseError = false;
		
		ProfileManager.Instance.RequestPlayStage(UID, stageIndex, (bool error)=>
		{
			responseComplete = true;
			responseError = error;
		});
		while (!responseComplete) { yield return null; }
		
		if (responseError)
		{
			responseDel(true);
			yield break;
		}
		
		MetaProceedPlayStage proceed = ProfileManager.Instance.ProceedPlayStage;
		
		if (!proceed.GoodToGo)
		{
			responseDel(true);
			yield break;
		}
		
		responseDel(false);
	}
	
	/// <summary>
	/// The tutorial event is consumed before the attack request is sent, so it stays consumed even
	/// if the request fails.
	/// </summary>
	public void RequestEnterPVPMission(int baseID, ServerDataManager.ServerResponseDel responseDel)
	{
		TutorialEventManager.Instance.Consume("pvpMexicoUnlocked");
		StartCoroutine (RequestEnterPVPMission_Async(baseID, responseDel));
	}

	/// <summary>
	/// Asks the server to start a PVP attack on baseID and reports only whether the request
	/// errored.
	/// </summary>
	private IEnumerator RequestEnterPVPMission_Async(int baseID, ServerDataManager.ServerResponseDel responseDel)
	{
		bool responseComplete = false;
		bool responseError = false;
		
		ProfileManager.Instance.RequestPvPAttack(baseID, (bool error)=>
		{
			responseComplete = true;
			responseError = error;
		});
		while (!responseComplete) { yield return null; }
		
		if (responseError)
		{
			responseDel (true);
			yield break;
		}
		
		responseDel (false);		
	}
	
	
	/// <summary>
	/// Ordinary missions: not PVP and no opponent.
	/// </summary>
	public void RequestProceedMission(string UID, int stageIndex, bool skippedRequirements, int skipCost, ServerDataManager.ServerResponseDel responseDel)
	{
		StartCoroutine( RequestProceedMission_Async(UID, stageIndex, skippedRequirements, skipCost, false, null, null, responseDel));
	}
	
	/// <summary>
	/// PVP missions use stage 0 and pass the opponent's identity through to the instance.
	/// </summary>
	public void RequestProceedPVPMission(string UID, MetaID opponentID, MetaUTF8String opponentName, ServerDataManager.ServerResponseDel responseDel)
	{	
		StartCoroutine( RequestProceedMission_Async(UID, 0, false, 0, true, opponentID, opponentName, responseDel));
	}
	
	/// <summary>
	/// Test runs on a PVP stage use stage index 1 without an opponent and 2 with one, and are
	/// flagged as not PVP. PVPManager.IsMission and IsLocalTest use that index to decide which
	/// opponent branch RequestProceedMission_Async takes.
	/// </summary>
	public void RequestProceedPVPTestMission(string UID, MetaID opponentID, ServerDataManager.ServerResponseDel responseDel)
	{		
		if (opponentID == null)
		{
			StartCoroutine( RequestProceedMission_Async(UID, 1, false, 0, false, opponentID, null, responseDel));
		}
		else
		{
			StartCoroutine( RequestProceedMission_Async(UID, 2, false, 0, false, opponentID, null, responseDel));
		}
	}
	
	/// <summary>
	/// Builds the MissionInstance for a stage after the server has agreed to play it. The steps run
	/// in order: check the stored proceed answer, get the stage list, fetch cartel data if the
	/// player is in a cartel, set up any PVP opponent, and copy stage data into the instance. It
	/// then makes the instance active, selects the mission shell level, fetches deposit box status,
	/// sets the raid HUD bars from the server total, and tells the server the stage has started.
	/// Failures before the instance is assigned leave the previous active instance in place.
	/// </summary>
	private IEnumerator RequestProceedMission_Async(string UID, int stageIndex, bool skippedRequirements, int skipCost, bool isPVP, MetaID opponentID, MetaUTF8String opponentName, ServerDataManager.ServerResponseDel responseDel)
	{
		bool responseComplete = false;
		bool responseError = false;
		
		MetaProceedPlayStage proceed = ProfileManager.Instance.ProceedPlayStage;
		
		// Relies on RequestEnterMission_Async having stored a GoodToGo answer in ProfileManager;
		// without one, nothing is built.
		if (proceed == null || !proceed.GoodToGo)
		{
			responseDel(true);
			yield break;
		}
		
		// GET STAGE
		List<MetaStage> stages = null;
				
		// Goes through the stage cache, so a stage list fetched earlier for this UID is reused.
		RequestCachedStagesData (UID, (List<MetaStage> _stages, bool _error) =>
		                         {
			responseComplete = true;
			responseError = _error;
			stages = _stages;
			return true;
		});
		while (!responseComplete) { yield return null; }		
				
		if (responseError)
		{
			responseDel(true);
			yield break;
		}
		
		// stageIndex must be within the list; the PVP test indices 1 and 2 index it directly as
		// well.
		MetaStage stage = stages[stageIndex];
						
		MissionInstance missionInstance = new MissionInstance();
		
		responseComplete = false;
		responseError = false;
		// Cartel data is fetched only for players whose profile has a valid cartel UID. Local PVP
		// test runs on a PVP stage then use the player's own cartel halo.
		if (ProfileManager.Instance.GetProfile() != null &&
			ProfileManager.Instance.GetProfile().CartelUID.Valid())
		{
			ProfileManager.Instance.RequestCartelData(ProfileManager.Instance.GetProfile().CartelUID, (bool error)=>
			                               {
				responseComplete = true;
				responseError = error;
			});
			while (!responseComplete) { yield return null; }		
			
			if (responseError)
			{
				responseDel(true);
				yield break;
			}
			
			if (PVPManager.Instance.IsPVPStage(UID) &&
			    !PVPManager.Instance.IsMission(UID, stageIndex) &&
			    PVPManager.Instance.IsLocalTest(UID, stageIndex) &&
			    ProfileManager.Instance.CartelData != null)
			{
				missionInstance.pvpHaloCartel = ProfileManager.Instance.CartelData.HaloCartel;
			}
		}
		
		
		// ARRANGE PVP OPPONENT
		MetaCard[] opponentCards = null;
		int opponentMaxStage = 0;
		// PVP stages have three opponent setups. A real mission takes cards from the proceed
		// answer and peeks the opponent's profile for halos, with body type and parts built from
		// the proceed cards. A local test uses the player's own profile and the fixed
		// PVPManager.pvpMaxStage. Any other case takes everything from the opponent's peeked
		// cards.
		if (PVPManager.Instance.IsPVPStage(UID))
		{
			bool mission = PVPManager.Instance.IsMission(UID, stageIndex);
			bool localTest = PVPManager.Instance.IsLocalTest(UID, stageIndex);
			
			if (mission)
			{
				MetaProceedPlayStage peek = ProfileManager.Instance.ProceedPlayStage;
				if (peek != null)
				{
					opponentCards = peek.PvPCards;
					opponentMaxStage = peek.PvPMaxStage;
					responseComplete = false;
					ProfileManager.Instance.RequestPeekProfile(opponentID, (bool error)=>{	responseComplete = true;	responseError = error;});
					while (!responseComplete) { yield return null; }		
		
					if (responseError)
					{
						responseDel(true);
						yield break;
					}
					
					MetaProfilePeek profilePeek = ProfileManager.Instance.ProfilePeek;
		
					missionInstance.pvpHaloCartel = profilePeek.HaloCartel;
					missionInstance.pvpHaloPersonal = profilePeek.HaloPersonal;
					missionInstance.pvpOpponentBodyType = ProfileManager.Instance.GetExternalProfileBodyType(proceed.PvPCards);
					missionInstance.pvpOpponentBodyParts = ProfileManager.Instance.GetExternalProfileBodyParts(proceed.PvPCards);
				}
			}
			else
			{
				if (localTest)
				{
					// testing against own card deck
					opponentMaxStage = PVPManager.pvpMaxStage;
					missionInstance.pvpHaloPersonal = ProfileManager.Instance.HaloPersonal();
					missionInstance.pvpOpponentBodyType = ProfileManager.Instance.GetLocalProfileBodyType();
					missionInstance.pvpOpponentBodyParts = ProfileManager.Instance.GetLocalProfileBodyParts();
				}
				else
				{
					// fork : testing against side-kicks
					responseComplete = false;
					ProfileManager.Instance.RequestPeekProfile(opponentID, (bool error)=>{	responseComplete = true;	responseError = error;});
					while (!responseComplete) { yield return null; }		
		
					if (responseError)
					{
						responseDel(true);
						yield break;
					}
				
					MetaProfilePeek profilePeek = ProfileManager.Instance.ProfilePeek;
					
					opponentCards = profilePeek.Cards;
					missionInstance.pvpHaloCartel = profilePeek.HaloCartel;
					missionInstance.pvpHaloPersonal = profilePeek.HaloPersonal;
					missionInstance.pvpOpponentBodyType = ProfileManager.Instance.GetExternalProfileBodyType(opponentCards);
					missionInstance.pvpOpponentBodyParts = ProfileManager.Instance.GetExternalProfileBodyParts(opponentCards);
					// The opponent's max stage is the number of their cards whose type is
					// PVPStageCard; for example, three such cards give 3. The Select is an
					// identity projection.
					opponentMaxStage = opponentCards.Where(x => x.CardType() == typeof(PVPStageCard)).Select(x => x).Count();
				}
			}

			PVPManager.Instance.BuildPVPMission(opponentCards, opponentMaxStage);
		}

		// BUILD RUNTIME MISSION DATA
		RuntimeMissionStage runtimeStage = new RuntimeMissionStage (stage.StageSS, UID);
		
		missionInstance.proceedPlayStage = proceed;
		missionInstance.missionUID = UID;
		missionInstance.missionStageIndex = stageIndex;
		missionInstance.missionPlays = stage.Played;
		missionInstance.isPVPMission = isPVP;
		missionInstance.pvpOpponentID = opponentID;
		missionInstance.pvpOpponentName = opponentName;
		missionInstance.playerStartingXP = ProfileManager.Instance.XP();
		// Starting XP and level are kept so the completion analytics can report how they changed
		// over the mission.
		missionInstance.playerStartingLevel = PlayerPromotionData.GetLevel(missionInstance.playerStartingXP);
		
		// Enemy decks are built with this flag set, except on PVP stages when the meta constants
		// ask for defender order.
		bool dropRaceKnell = true;
		if (PVPManager.Instance.IsPVPStage(UID) && MetaConstsManager.metaConsts.pvpUseDefenderOrder)
		{
			dropRaceKnell = false;
		}

		// MAP ENEMY DECKS
		foreach (KeyValuePair<string, IList<string>> entry in runtimeStage.enemyDeckMap)
		{			
			missionInstance.AddEnemyDeck(entry.Key, new EnemyDeck(entry.Value, dropRaceKnell));
		}
	
		// ATTACK DECKS
		foreach (KeyValuePair<string, IList<string>> entry in runtimeStage.destructionDeckMap)
		{			
			missionInstance.AddDestructionDeck(entry.Key, new DestructionDeck(entry.Value));
		}
		
		// ENEMY BUFFS
		if(runtimeStage.enemyDeckBuffs != null)
		{
			foreach(string buffStr in runtimeStage.enemyDeckBuffs)
			{
				missionInstance.ApplyEnemyDeckBuff(new EnemyBuffCard(buffStr));
			}
		}
		
		// missionLocation is either location or location:timeOfDay. For example, "Docks:Night"
		// gives location Docks and time Night, while "Docks" alone gets a random time of day. The
		// location is then rebuilt with the chosen time, so it ends with ":time" in both cases.
		string[] locationAndTime = runtimeStage.missionLocation.Split(new Char[] {':'});
		missionInstance.missionLocation = locationAndTime[0];
		if (locationAndTime.Length > 1)
		{
			missionInstance.timeOfDay = locationAndTime[1];
		}
		else
		{
			missionInstance.timeOfDay = ActionLocation.RandomTimeOfDay();
		}
		missionInstance.missionLocation += ":" + missionInstance.timeOfDay;

		missionInstance.actionStages = runtimeStage.ActionStageString ();
		missionInstance.stageFlow = runtimeStage.StageFlowString();
		missionInstance.stageTextOverrides = runtimeStage.StageTextString();
		missionInstance.stageTimeOverrides = runtimeStage.StageTimeString();
		missionInstance.stageDeckOverrides = runtimeStage.StageDeckString();
		

		missionInstance.missionDifficulty = runtimeStage.ResolveDifficulty(stageIndex);
		missionInstance.numActionStages = runtimeStage.actionStages.Length;
		missionInstance.activeTargetCriteria = EnumerateMissionTargets(runtimeStage);
		missionInstance.activeTargetCriteriaNames = EnumerateMissionTargetNames(runtimeStage);
		missionInstance.stageTypeName = runtimeStage.type;
		// The stage type name is kept as text and also converted to the enum by name; most type
		// checks in this class compare the enum.
		missionInstance.stageType = (MetaMissionType)EnumHelper.EnumIntValue (typeof(MetaMissionType), runtimeStage.type);
		missionInstance.bossHealth = runtimeStage.bossHealth;
		missionInstance.maxEnemiesPerActionStage = runtimeStage.maxEnemiesPerActionStage;
		missionInstance.description = runtimeStage.description;
		missionInstance.timeLimit = runtimeStage.timeLimit;
		// Starting health and server start time are kept for the end-of-mission health loss and
		// the analytics duration.
		missionInstance.startingHealth = ProfileManager.Instance.Health();
		missionInstance.startTime = ProfileManager.Instance.GetServerTime();
		missionInstance.skippedRequirements = skippedRequirements;
		missionInstance.skipCostInGold = skipCost;
		
		// Records whether an entry-requirements marker was stored for this mission and stage, then
		// deletes the marker, so it is reported with this run only.
		missionInstance.pendingRequirementsRequest = PendingEntryRequirementsRequest(missionInstance.missionUID, missionInstance.missionStageIndex);
		ReleaseEntryRequirementsRequest(missionInstance.missionUID, missionInstance.missionStageIndex);
		
		// Starts the clock at the stage time limit, passed through the ability modifier.
		MissionManager.SetLevelTime(runtimeStage.timeLimit);
		
		// From here the new instance is the active one and the mission shell level is selected to
		// load, so the static accessors now refer to this mission.
		activeMissionInstance = missionInstance;
		GameFlowController.LevelToLoad = "Mission Shell";
		editorViewMissionInstance = missionInstance;
		
		// Resets weapon statistics so that kills, shots and damage count for this mission only.
		WeaponStatManager.Instance.ResetWeaponStats();
		
		// CACHE BOXES OPENED IF WE NEED THE INFO
		if (stage.DepositBoxStage())
		{
			responseComplete = false;
			responseError = false;
			
			ProfileManager.Instance.RequestBoxStatuses(UID, stageIndex, (bool error) =>
			                                  {
				responseComplete = true;
				responseError = error;
			});
			while (!responseComplete) { yield return null; }
			
			if (responseError && responseDel != null)
			{
				responseDel(true);
				yield break;
			}
		}
		
		// RAID STUFF
		
		HUD_HealthBarRaidBoss.ShowInverse(false);
		// All raid bars are first set back to non-inverse display; the type checks below then set
		// up the bar this mission uses.
		HUD_RaidCashBar.ShowInverse(false);
		HUD_RaidTimeBar.ShowInverse(false);
		HUD_RaidHits.ShowInverse(false);


		// Raid progress starts from the server total in the proceed answer. Destruction raids seed
		// the damage cash stat with it. Bar raids get max set to the boss health and current set
		// to boss health minus that total; for example, 5000 and 1200 give 3800.
		if(missionInstance.stageType == MetaMissionType.RaidBossDestruction 				
			||
			missionInstance.stageType == MetaMissionType.CartelRaidBossDestruction)
		{
			missionInstance.currentRaidDamage = proceed.TotalDamage;
			
			WeaponStatManager.Global_SetDamageCash(Weapon.OwnerType.PlayerHuman, missionInstance.currentRaidDamage);
		} 
		
		if(missionInstance.stageType == MetaMissionType.RaidBoss				
			||
			missionInstance.stageType == MetaMissionType.CartelRaidBoss)
		{
			missionInstance.currentRaidDamage = proceed.TotalDamage;
			HUD_HealthBarRaidBoss.SetMaxHealth(runtimeStage.bossHealth, true);
			HUD_HealthBarRaidBoss.SetHealth(runtimeStage.bossHealth - missionInstance.currentRaidDamage);
		}
		
		if (missionInstance.stageType == MetaMissionType.CartelAccumulateCrewHits)
		{
			missionInstance.currentRaidDamage = proceed.TotalDamage;
			HUD_RaidHits.SetMaxHealth(runtimeStage.bossHealth, true);
			HUD_RaidHits.SetHealth(runtimeStage.bossHealth - missionInstance.currentRaidDamage);
		}

		if (missionInstance.stageType == MetaMissionType.CartelRaidLootCollection ||
			missionInstance.stageType == MetaMissionType.CartelRaidHiddenLoot)
		{	
			missionInstance.currentRaidDamage = proceed.TotalDamage;
			HUD_RaidCashBar.SetMaxHealth(runtimeStage.bossHealth, true);
			HUD_RaidCashBar.SetHealth(runtimeStage.bossHealth - missionInstance.currentRaidDamage);
		}
		
		if (missionInstance.stageType == MetaMissionType.CartelRaidSurvival)
		{
			missionInstance.currentRaidDamage = proceed.TotalDamage;
			
			HUD_RaidTimeBar.SetMaxHealth(runtimeStage.bossHealth, true);
			HUD_RaidTimeBar.SetHealth(runtimeStage.bossHealth - missionInstance.currentRaidDamage);
		}
		
		// BossHits missions use the raid boss bar, with only its max set.
		if (missionInstance.stageType == MetaMissionType.BossHits)
		{
			HUD_HealthBarRaidBoss.SetMaxHealth(runtimeStage.bossHealth, true);
		}
		
		missionInstance.BuildCashProgression();		
		
		// Ordinary missions and PVP attacks use different start requests. PVP test runs count as
		// ordinary here, because isPVP is false for them.
		responseComplete = false;
		if (!isPVP)
		{
			ProfileManager.Instance.RequestPlayStageStart((bool error)=>{	responseComplete = true;	responseError = error;});
		}
		else
		{
			ProfileManager.Instance.RequestPvPAttackStart((bool error)=>{	responseComplete = true;	responseError = error;});
		}
		while (!responseComplete) { yield return null; }		
		
		// The start analytics event is recorded whether or not the start request errored; the
		// error is only handed to responseDel.
		AnalyticsDataManager.Instance.PlayerStartsMission();
		
		if (responseDel != null)
		{
			responseDel(responseError);
		}
		
		// The session opens last, so UpdateRaidMissionData starts syncing only after the start
		// request has returned.
		missionInstance.sessionOpen = true;
	}
	
	public void RequestStartMission(string UID, int stageIndex, ServerDataManager.ServerResponseDel responseDel)
	{
		StartCoroutine( RequestStartMission_Async(UID, stageIndex, responseDel) );
	}
	
	/// <summary>
	/// Chains the two halves: enter first, and proceed with the same responseDel only if entering
	/// succeeded. The enter step is waited on by polling a flag that its callback sets.
	/// </summary>
	private IEnumerator RequestStartMission_Async(string UID, int stageIndex, ServerDataManager.ServerResponseDel responseDel)
	{
		bool requestComplete = false;
		bool requestError = false;
		
		StartCoroutine(RequestEnterMission_Async(UID, stageIndex, (bool error)=>
		{
			requestError = error;
			requestComplete = true;
		}));
		while (!requestComplete) { yield return null; }
		
		if (requestError)
		{
			responseDel(true);
			yield break;
		}
		
		yield return StartCoroutine(RequestProceedMission_Async(UID, stageIndex, false, 0, false, null, null, responseDel));
	}
	
	public void RequestEndMission(ServerDataManager.ServerResponseDel del)
	{
		StartCoroutine( RequestEndMission_Async(del) );
	}
	
	/// <summary>
	/// Submits the result of the mission that EndMission settled. Only missionComplete counts as
	/// won; raid progress does not. The cash reported is the finishing cash dropped plus the
	/// instance's total cash, and the score sent is the fixed 1000.
	/// </summary>
	private IEnumerator RequestEndMission_Async(ServerDataManager.ServerResponseDel del)
	{
		bool responseComplete = false;
		bool responseError = false;
		
		bool won = Instance.ExitReason == LevelController.LevelExitReason.missionComplete;
		int cash = (int)LootDropManager.Instance.FinishingCashDropped() + (int)ActiveMissionInstance.totalCash.val();
		int score = 1000;
		List<string> dataValidation = new List<string>();
		
		int finalHealth = (int)EnemyManager.GetMainPlayerHealth();
		// Test runs on a PVP stage report the health the player started with, so no health loss is
		// counted for them.
		if (PVPManager.Instance.IsPVPStage(ActiveMissionInstance.missionUID) && !ActiveMissionInstance.isPVPMission)
		{
			finalHealth = (int)ActiveMissionInstance.startingHealth;
		}
		
		// Waits for any deposit box request started by RequestOpenNextBox_Async, so box results
		// are settled before the stage ends.
		while (activeMissionInstance.boxRequestInFlight) { yield return null; }
		
		ActiveMissionInstance.finishTime = ProfileManager.Instance.GetServerTime();
		// Closing the session stops per-frame raid syncing in UpdateRaidMissionData before the
		// final sync below.
		ActiveMissionInstance.sessionOpen = false;
		
		dataValidation.Add(DateTime.UtcNow.ToString());
		
		// Non-PVP runs first do a last raid sync and post the cartel chat message; each of these
		// returns at once for types it does not handle. They then end the stage, and on success
		// the server's LastStageStats replace the cached stage entry.
		if (!ActiveMissionInstance.isPVPMission)
		{
			yield return Instance.StartCoroutine(Instance.UpdateRaidMissionData_Async());
			yield return Instance.StartCoroutine(Instance.UpdateRaidMissionChat_Async());
			
			ProfileManager.Instance.RequestEndStage(won, score, cash, finalHealth, (int)Instance.ExitReason, dataValidation.ToArray(), (bool error)=>
			{
				responseComplete = true;
				responseError = error;
			});
			while (!responseComplete) { yield return null; }
			
			if (!responseError)
			{
				RefreshStageCache(ActiveMissionInstance.missionUID, ActiveMissionInstance.missionStageIndex, ProfileManager.Instance.LastStageStats);
			}
		}
		else
		{
			ProfileManager.Instance.RequestPvPAttackEnd(won, ActiveMissionInstance.pvpStageReached, finalHealth, (int)Instance.ExitReason, dataValidation.ToArray(), (bool error)=>
			{
				responseComplete = true;
				responseError = error;
			});
			while (!responseComplete) { yield return null; }
		}
		
		// The caller hears the outcome before the local follow-up work; on error, nothing below
		// runs.
		del(responseError);
		
		if (responseError)
		{
			yield break;
		}
		
		// Health loss is a percentage of the attribute health remap value. For example, starting
		// at 800 and ending at 600 with a remap value of 1000 gives (800 - 600) / 1000 * 100 = 20.
		float sHealth = activeMissionInstance.startingHealth;
		float eHealth = finalHealth;
		float mHealth = ProfileManager.Instance.AttributeHealthRemapValue();
		activeMissionInstance.healthLossPercent = (int)((sHealth - eHealth) / mHealth * 100.0f);
		
		// The analytics record is built between the Open and Finalise calls.
		AnalyticsDataManager.Instance.OpenPlayerCompletesMission();
		Instance.BuildMissionCompleteAnalyticsEvent(won, cash, finalHealth);
		AnalyticsDataManager.Instance.FinalisePlayerCompletesMission();
		
		if (IsCartelType(activeMissionInstance.stageType))
		{
			AnalyticsDataManager.Instance.PlayerCompletesCartelMission(won);
		}
		
		Instance.localMissionStats.OnPlayerCompletesMission(won, cash, finalHealth, Instance.activeMissionInstance);
	}
	
	/// <summary>
	/// Converts a type name to the enum by name through EnumHelper.
	/// </summary>
	public static MetaMissionType GetMissionTypeFromTypeName(string typeName)
	{
		return (MetaMissionType)EnumHelper.EnumIntValue(typeof(MetaMissionType), typeName);
	}
	
	public static bool TestMissionType(MetaMissionType missionType)
	{
		return missionType == Instance.CurrentMissionType;
	}
	
	public static bool IsTargetMission()
	{
		return IsTargetMission(Instance.CurrentMissionType);
	}
	
	/// <summary>
	/// Target missions are the types whose result depends on the criteria in activeTargetCriteria;
	/// EndMission and UpdateMissionTargets test those criteria only for these types.
	/// </summary>
	public static bool IsTargetMission(MetaMissionType missionType)
	{
		return (missionType == MetaMissionType.AccuracyLimit || missionType == MetaMissionType.AmmoLimit || missionType == MetaMissionType.CollateralDamage || missionType == MetaMissionType.Destruction
			|| missionType == MetaMissionType.RaidBossDestruction
			|| missionType == MetaMissionType.CartelRaidBossDestruction);
	}	
	
	/// <summary>
	/// With no main player health bar the player counts as full health, 100 percent. Otherwise the
	/// normalised health is truncated; for example, 0.756 gives 75.
	/// </summary>
	public static int HealthAsPercentage()
	{
		if (HUD_HealthBarMainPlayer.Instance)
		{
			return (int)(HUD_HealthBarMainPlayer.NormalisedHealth * 100.0f);	
		}
		
		return 100;
	}
	
	public static float NormalisedHealth()
	{
		if (HUD_HealthBarMainPlayer.Instance)
		{
			return (float)(HUD_HealthBarMainPlayer.NormalisedHealth);	
		}
		
		return 1.0f;
	}
	
	public static int PlayerTimeInIdle()
	{
		return (int)Instance.playerTimeInIdle;
	}
	
	public static float PlayerOutOfCover()
	{
		return Instance.playerTimeOutOfCover;
	}
	
	/// <summary>
	/// Both methods return the dictionaries held by the runtime stage itself, so the instance
	/// shares those dictionary objects.
	/// </summary>
	private Dictionary<MetaMissionTarget_CriteriaNames, int> EnumerateMissionTargets(RuntimeMissionStage rm)
	{
		return rm.targetCriteriaMap;
	}
	
	private Dictionary<string, string> EnumerateMissionTargetNames(RuntimeMissionStage rm)
	{
		return rm.targetCriteriaNamesMap;
	}
	
	/// <summary>
	/// Per-frame check during target missions with testAllConditions set to false, so only the
	/// limits that can be broken mid-level (bullets and civilians) end the level early.
	/// </summary>
	private void UpdateMissionTargets()
	{
		if (IsTargetMission())
		{
			// NOTE: The same routine in EndMission will also mark a new exit reason.
			if(!TestTargetParameters_Work2Targets(false))
			{
				LevelController.EndLevel(LevelController.LevelExitReason.missionFail_targets);
			}
		}
	}
	
	public bool TestTargetParameters_Work2Targets_LevelEnd()
	{
		return TestTargetParameters_Work2Targets(true);
	}
	
	/// <summary>
	/// Evaluates the criteria in the dictionary's enumeration order and stops at the first failure,
	/// recording it in targetMissionFailureCriteria for the failure text. Criteria after the
	/// failing one do not have their thresholds copied into the display fields on that call.
	/// </summary>
	private bool TestTargetParameters_Work2Targets(bool testAllConditions)
	{
		foreach (KeyValuePair<MetaMissionTarget_CriteriaNames, int> entry in activeMissionInstance.activeTargetCriteria)
		{			
			if(!EvaluateParameter_Work2Targets(entry.Key, entry.Value, testAllConditions))
			{
				targetMissionFailureCriteria = entry.Key;
				return false;
			}
		}
		
		return true;
	}
	
	/// <summary>
	/// Copies each criterion's threshold into the field that the matching static getter exposes,
	/// then tests it. With testAllConditions false, the minimum criteria pass without a test
	/// because they can still be reached before the level ends. Criteria not listed always pass.
	/// </summary>
	private bool EvaluateParameter_Work2Targets(MetaMissionTarget_CriteriaNames criteria, int testValue, bool testAllConditions)
	{
		switch (criteria)
		{		
			case MetaMissionTarget_CriteriaNames.MinAccuracy:	
			{
				minAccuracyRequired = testValue;	
				if (!testAllConditions)	{return true;}		
				
				// The hit percentage is truncated to int before the comparison, so 24.9 against a
				// requirement of 25 fails.
				int accuracy = (int)WeaponStatManager.GetShotHitPercentage(Weapon.OwnerType.PlayerHuman);
				return (accuracy>=testValue);
			}
			case MetaMissionTarget_CriteriaNames.PropertyDamage:
			{
				minPropertyDamageValue = testValue;
				if (!testAllConditions) 
				{
					return true;
				}
				
				// Damage cash from both the human player and the player AI counts towards the
				// property damage target.
				int propertyDamage =
				WeaponStatManager.Global_GetDamageCash(Weapon.OwnerType.PlayerHuman) +
				WeaponStatManager.Global_GetDamageCash(Weapon.OwnerType.PlayerAI);
				
				
				return (propertyDamage>=testValue);
			}
			case MetaMissionTarget_CriteriaNames.MaxBullets:
			{
				// The limits are inclusive, so firing exactly the allowed number of shots passes.
				int shots = WeaponStatManager.Global_GetShotsFired(Weapon.OwnerType.PlayerHuman);
				maxShotsAllowed = testValue;
				return (shots <= testValue);
			}
			case MetaMissionTarget_CriteriaNames.MaxCivilians:
			{
				maxCiviliansKillsAllowed = testValue;
				int civies = MissionManager.GetCiviliansKilled();
				return (civies <= testValue);
			}			
			default:
			{
				return true;
			}
		}
	}
	
	/// <summary>
	/// Rebuilds the failure text for the exit reason. Completion, plain failure and raid progress
	/// leave it empty. A target failure uses a key built from the recorded criterion name; for
	/// example, MaxBullets gives "MFAIL_TargetMission_MaxBullets". Reasons not listed get a fixed
	/// literal string that is not passed through TextManager.
	/// </summary>
	private void CreateMissionFailureReason(LevelController.LevelExitReason reason)
	{
		missionFailureReasonText = string.Empty;
		missionFailureReasonIcon = string.Empty; 
		
		switch (reason)
		{
			case LevelController.LevelExitReason.missionComplete:
			case LevelController.LevelExitReason.missionFail:
			case LevelController.LevelExitReason.missionProgress_raid:
			{
				break;
			}
			case LevelController.LevelExitReason.gameQuit:
			{
				missionFailureReasonText = TextManager.Msg("MFAIL_GameQuit");
				break;
			}
			case LevelController.LevelExitReason.missionFail_timeOut:
			{
				missionFailureReasonText = TextManager.Msg("MFAIL_TimeOut");
				break;
			}
			case LevelController.LevelExitReason.missionFail_squadDead:
			{
				missionFailureReasonText = TextManager.Msg("MFAIL_SquadDead");
				break;
			}
			case LevelController.LevelExitReason.missionFail_targets:
			{
				string parameter = targetMissionFailureCriteria.ToString();
				missionFailureReasonText = TextManager.Msg("MFAIL_TargetMission_" + parameter);
				break;	
			}
			default:
			{
				missionFailureReasonText = "UNKNOWN REASON - TODO:";
				break;	
			}
		}
	}	
	
	/// <summary>
	/// On CartelAccumulateCrewHits missions, each hit lowers the crew hits bar by one.
	/// UpdateRaidMissionData_Async later syncs the bar's distance from max as progress.
	/// </summary>
	public void OnPlayerHitEnemy()
	{
		if (ActiveMissionInstance.stageType == MetaMissionType.CartelAccumulateCrewHits)
		{
			HUD_RaidHits.AdjustHealth (-1.0f);
		}
	}
	
	/// <summary>
	/// Registers TextManager token handlers so that mission text can show live values. One shared
	/// handler covers every criterion name written as a token in angle brackets. The others read
	/// time limits, raid progress, meta constants and boss health.
	/// </summary>
	private void RegisterTextTokenDelegates()
	{
		TextManager.TokenDelegate special = delegate(string token, string key)
		{
			string output = "[Evaluation failed!]";
			// We can call specifically from the gameflow to pre-empt the missionInstance construct later.				
			Dictionary<string,string> targetNamesMap = null;
			
			if(ActiveUIMissionData != null)
			{
				targetNamesMap = ActiveUIMissionData.ActiveTargetCriteriaNames();
			}
			else if (ActiveMissionInstance != null)
			{
				targetNamesMap = ActiveMissionInstance.activeTargetCriteriaNames;
			}
			
			if (targetNamesMap != null)
			{
				// Strips the first and last characters, turning "<MaxBullets>" into "MaxBullets".
				// Once that is confirmed as a criterion name, it is looked up in the target names
				// map.
				string criteria = token.Substring(1,token.Length-2);
				if (EnumHelper.Contains (typeof(MetaMissionTarget_CriteriaNames), criteria))
				{
					if (targetNamesMap.TryGetValue(criteria, out output))
					{
						return output;
					}
				}
			}
			
			return output;
		};
		
		// One registration per enum value, such as "<MinAccuracy>", all sharing the handler above.
		foreach (var v in System.Enum.GetValues(typeof(MetaMissionTarget_CriteriaNames)))
		{
			string key = "<" + System.Enum.GetName (typeof(MetaMissionTarget_CriteriaNames), v) + ">";
			TextManager.RegisterTokenDelegate(key, special);
		}
		
		TextManager.RegisterTokenDelegate("<StageEnemies>", delegate(string token, string key)
	    {
			// Returns the first action stage's enemy count, or an empty string when there is no
			// first stage.
			ActionStage firstStage = ActionController.Instance.FirstStage();
			
			if (firstStage)
			{
				return firstStage.NumEnemies().ToString();
			}
			
			return string.Empty;
		});
		
		TextManager.RegisterTokenDelegate("<TimeLimit>", delegate(string token, string key)
		{
			// Both time limit tokens show the selected stage time after the same ability modifier
			// that SetLevelTime applies. Without UI mission data they show question marks.
			if (ActiveUIMissionData != null)
			{	
				return MonoSingletonAuto<MetaAbilityManager>.Instance.ModifyStat(ActiveUIMissionData.SelectedStageTime(), "MissionTime").ToString();
			}

			return "????";
		});
		
		TextManager.RegisterTokenDelegate("<StageTimeLimit>", delegate(string token, string key)
		{
			if (ActiveUIMissionData != null)
			{
				return MonoSingletonAuto<MetaAbilityManager>.Instance.ModifyStat(ActiveUIMissionData.SelectedStageTime(), "MissionTime").ToString();
			}
			return "????";
		});
		
		TextManager.RegisterTokenDelegate("<SURVIVALCASH>", delegate(string token, string key)
		{
			return ActiveMissionInstance.ProgressCash().ToString();
		});
		
		// Raid progress as a percentage, passed through ZALVATIA.Math.Truncate with 0. The Inv
		// variant gives 100 minus that value.
		TextManager.RegisterTokenDelegate("<MissionProgress>", delegate(string token, string key)
		{
			return ZALVATIA.Math.Truncate(ActiveMissionInstance.NormalisedRaidProgress() * 100.0f, 0).ToString();
		});
		
		TextManager.RegisterTokenDelegate("<InvMissionProgress>", delegate(string token, string key)
		{
			return (100.0f - ZALVATIA.Math.Truncate(ActiveMissionInstance.NormalisedRaidProgress() * 100.0f, 0)).ToString();
		});
		
		TextManager.RegisterTokenDelegate("<MINCARTELMISSION>", delegate(string token, string key)
		{
			return MetaConstsManager.metaConsts.cartelMinMembersForMission.ToString();
		});
		
		TextManager.RegisterTokenDelegate("<SPECIALMISSIONUNLOCK>", delegate(string token, string key)
		{
			return MetaConstsManager.metaConsts.specialMissionUnlockProgression.ToString();
		});
		
		// The raid health tokens read only the UI mission data; with none selected, they show
		// question marks.
		TextManager.RegisterTokenDelegate("<RaidHealthPercent>", delegate(string token, string key)
		{
			if (ActiveUIMissionData != null)
			{
				return ((int)(ActiveUIMissionData.RemainingNormalisedBossHealth() * 100.0f)).ToString();
			}
			
			return "???";
		});
		
		// Boss health already removed, computed as starting minus remaining.
		TextManager.RegisterTokenDelegate("<InvRaidHealthValue>", delegate(string token, string key)
		{
			if (ActiveUIMissionData != null)
			{
				return (ActiveUIMissionData.StartingBossHealth() - ActiveUIMissionData.RemainingBossHealth()).ToString();
			}
			
			return "???";
		});
		
		TextManager.RegisterTokenDelegate("<RaidHealthValue>", delegate(string token, string key)
		{
			if (ActiveUIMissionData != null)
			{
				return ActiveUIMissionData.RemainingBossHealth().ToString();
			}
			
			return "???";
		});
		
		// Shows the remaining boss health as minutes and seconds; for example, 135 gives 2 minutes
		// and 15 seconds, "2:15".
		TextManager.RegisterTokenDelegate("<RaidHealthValueAsTime>", delegate(string token, string key)
		{
			if (ActiveUIMissionData != null)
			{
				int seconds = ActiveUIMissionData.RemainingBossHealth();
				int minutes = (int)(seconds / 60);
				int secs = seconds - (minutes * 60); 
				
				string output = String.Format("{0}:{1:D2}", minutes, secs);
					
				return output;
			}

			return "???";
		});
	}
	
	/// <summary>
	/// Audio and control options are stored in PlayerPrefs as 0 or 1 ints. Music and sound effects
	/// default to on (1), while left hand and aim above default to off (0). Any stored value other
	/// than 1 reads as off.
	/// </summary>
	public bool GameMusicOn
	{
		get
		{
			int value = PlayerPrefs.GetInt("Audio_GameMusicOn",1);
			return (value==1);
		}
		set
		{
			int newValue = (value)?1:0;
			PlayerPrefs.SetInt("Audio_GameMusicOn",newValue);		
		}
	}
	
	public bool GameSfxOn 
	{
		get
		{
			int value = PlayerPrefs.GetInt("Audio_GameSfxOn",1);
			return (value==1);
		}
		set
		{
			int newValue = (value)?1:0;
			PlayerPrefs.SetInt("Audio_GameSfxOn",newValue);		
		}
	}
	
	public bool LeftHandOn
	{
		get
		{
			int value = PlayerPrefs.GetInt("Option_LeftHandOn",0);
			return (value==1);
		}
		set
		{
			int newValue = (value)?1:0;
			PlayerPrefs.SetInt("Option_LeftHandOn",newValue);		
		}
	}

	public bool AimAboveOn
	{
		get
		{
			int value = PlayerPrefs.GetInt("Option_AimAboveOn",0);
			return (value==1);
		}
		set
		{
			int newValue = (value)?1:0;
			PlayerPrefs.SetInt("Option_AimAboveOn",newValue);		
		}
	}
	
	private void UpdateAudio_Boot()
	{
		UpdateAudioState(GameMusicOn, GameSfxOn);
	}
	
	/// <summary>
	/// Sets the sound effect and music groups to full volume or silence through Fabric; nothing
	/// happens when no Fabric event manager instance exists.
	/// </summary>
	private void UpdateAudioState(bool musicOn, bool sfxOn)
	{
		if(Fabric.EventManager.Instance)
		{
			Fabric.EventManager.Instance.PostEvent("Group_SfxALL", Fabric.EventAction.SetVolume, (sfxOn)?1.0f:0.0f);
			Fabric.EventManager.Instance.PostEvent("Group_Music", Fabric.EventAction.SetVolume, (musicOn)?1.0f:0.0f);	
		}
	}
	
	/// <summary>
	/// Clears the active mission and starts a new, empty mission list ahead of boot.
	/// </summary>
	public void PreBoot()
	{
		activeMissionInstance = null;
		missionData = new List<MissionData> ();
	}
	
	/// <summary>
	/// Applies the stored music and sound effect settings.
	/// </summary>
	public void OnBoot()
	{
		UpdateAudio_Boot();
	}
	
	/// <summary>
	/// Builds the mission-complete analytics record from the active instance, the player's profile,
	/// weapon and ability state, weapon stats and, for PVP, opponent data. It must run between
	/// OpenPlayerCompletesMission and FinalisePlayerCompletesMission, as RequestEndMission_Async
	/// does. The equipped weapon's card is dereferenced, so it must be found in the profile.
	/// </summary>
	void BuildMissionCompleteAnalyticsEvent(bool won, int cash, int finalHealth)
	{
		MetaID weaponID = ProfileManager.Instance.GetWeapon();
		MetaCard weaponCard = ProfileManager.Instance.FindCard(weaponID);
		
		string[] weaponParts = ProfileManager.Instance.WeaponParts(weaponID);
		
		string weaponFriendID = CardDefinitionManager.Instance.ExternalIDToFriendlyID(weaponCard.externalID);
		string weaponRarity = CardDefinitionManager.Instance.CardDefinitionRarity(weaponCard.externalID);
		
		string missionDifficulty = ActiveMissionInstance.missionDifficulty;
		
		int xpOriginal = ActiveMissionInstance.playerStartingXP;
		int levelOriginal = ActiveMissionInstance.playerStartingLevel;
		
		int xpCompleted = ProfileManager.Instance.XP();
		int levelCompleted = PlayerPromotionData.GetLevel(xpCompleted);
		
		IEnumerable<string> equippedAbilityFriendlyIDs = MonoSingletonAuto<MetaAbilityManager>.Instance.EquippedAbilityFriendlyIDs();
		IEnumerable<string> rejectedAbilityFriendlyIDs = MonoSingletonAuto<MetaAbilityManager>.Instance.RejectedAbilityFriendlyIDs();
		IEnumerable<string> lockedAbilityFriendlyIDs = MonoSingletonAuto<MetaAbilityManager>.Instance.LockedAbilityFriendlyIDs();
		IEnumerable<string> equippedWeaponAbilityFriendlyIDs = MonoSingletonAuto<MetaAbilityManager>.Instance.EquippedWeaponAbilityFriendlyIDs();
		
		MetaCard pistolBaseCard = ProfileManager.Instance.FindCard ((MetaID)"PistolBase");
		MetaCard shotgunBaseCard = ProfileManager.Instance.FindCard ((MetaID)"ShotgunBase");
		MetaCard automaticBaseCard = ProfileManager.Instance.FindCard ((MetaID)"AutomaticBase");
		MetaCard rifleBaseCard = ProfileManager.Instance.FindCard ((MetaID)"RifleBase");
		
		string pistolBaseRarity = ProfileManager.Instance.WeaponBaseRarity("Pistol").ToString();
		string shotgunBaseRarity = ProfileManager.Instance.WeaponBaseRarity("Shotgun").ToString();
		string automaticBaseRarity = ProfileManager.Instance.WeaponBaseRarity("Automatic").ToString();
		string rifleBaseRarity = ProfileManager.Instance.WeaponBaseRarity("Rifle").ToString();
		
		// The cover point id is reported only for a lost mission; a win reports an empty string.
		string bossDiedAtCoverPointId = (won) ? string.Empty : ActionController.Instance.coverPointAnalyticsID;
		
		// "0" for non-PVP stages, "1" for a real PVP mission and "2" for a test run on a PVP
		// stage.
		string missionType = "0";
		if (PVPManager.Instance.IsPVPStage(ActiveMissionInstance.missionUID))
		{
			missionType = (ActiveMissionInstance.isPVPMission) ? "1" : "2";
		}
		
		#region PVP TEST MISSION
		string oppID = string.Empty;
		string cashGained = "0";
		string trophiesGained = "0";
		string oppLvl = string.Empty;
		string trophyCount = string.Empty;
		
		// The opponent fields stay empty or "0" except on real PVP missions, and cash and trophy
		// gains are reported only on a win.
		if (PVPManager.Instance.IsPVPStage(ActiveMissionInstance.missionUID) && ActiveMissionInstance.isPVPMission)
		{
			oppID = ActiveMissionInstance.pvpOpponentID.ToString();
			cashGained = (won)?ProfileManager.Instance.PVPCashRewards((MetaID)oppID).ToString():"0";
			trophiesGained = (won)?ProfileManager.Instance.PVPTrophyRewards((MetaID)oppID).ToString():"0";
			oppLvl = ProfileManager.Instance.PVPOpponentLevel((MetaID)oppID).ToString();
			trophyCount = ProfileManager.Instance.PVPOpponentTrophies((MetaID)oppID).ToString();
		}
		#endregion
		
		
		MonoSingletonAuto<AnalyticsDataManager>.Instance.SetMissionCompleteValue("mission_success_indicator", won);
		MonoSingletonAuto<AnalyticsDataManager>.Instance.SetMissionCompleteValue("mission_id", ActiveMissionInstance.missionUID);
		MonoSingletonAuto<AnalyticsDataManager>.Instance.SetMissionCompleteValue("vip_club_flag", System.Linq.Enumerable.Contains (MetaConstsManager.metaConsts.jobListVIPMissionUIDs, ActiveMissionInstance.missionUID));
		MonoSingletonAuto<AnalyticsDataManager>.Instance.SetMissionCompleteValue("stage_sequence", ActiveMissionInstance.missionPlays);
		MonoSingletonAuto<AnalyticsDataManager>.Instance.SetMissionCompleteValue("mission_difficulty", missionDifficulty);
		MonoSingletonAuto<AnalyticsDataManager>.Instance.SetMissionCompleteValue("stage_index", ActiveMissionInstance.missionStageIndex);
		MonoSingletonAuto<AnalyticsDataManager>.Instance.SetMissionCompleteValue("died_at_coverpoint", bossDiedAtCoverPointId);
		MonoSingletonAuto<AnalyticsDataManager>.Instance.SetMissionCompleteValue("mission_end_reason", EnumHelper.EnumName (typeof(LevelController.LevelExitReason), (int)MissionManager.Instance.ExitReason));
		MonoSingletonAuto<AnalyticsDataManager>.Instance.SetMissionCompleteValue("health_at_start", ActiveMissionInstance.startingHealth);
		MonoSingletonAuto<AnalyticsDataManager>.Instance.SetMissionCompleteValue("health_at_finish", finalHealth);
		// The health delta is finish minus start, so a loss is negative.
		MonoSingletonAuto<AnalyticsDataManager>.Instance.SetMissionCompleteValue("health_delta", finalHealth - ActiveMissionInstance.startingHealth);
		MonoSingletonAuto<AnalyticsDataManager>.Instance.SetMissionCompleteValue("xp_at_start", xpOriginal);
		MonoSingletonAuto<AnalyticsDataManager>.Instance.SetMissionCompleteValue("xp_at_finish", xpCompleted);
		MonoSingletonAuto<AnalyticsDataManager>.Instance.SetMissionCompleteValue("player_level_at_start", levelOriginal);
		MonoSingletonAuto<AnalyticsDataManager>.Instance.SetMissionCompleteValue("player_level_at_end", levelCompleted);
		MonoSingletonAuto<AnalyticsDataManager>.Instance.SetMissionCompleteValue("started_at", ZALVATIAAnalyticsManager.ToISO8601(ActiveMissionInstance.startTime));
		MonoSingletonAuto<AnalyticsDataManager>.Instance.SetMissionCompleteValue("started_on", ZALVATIAAnalyticsManager.ToISO8601(ZALVATIAAnalyticsManager.SetTimeZero (ActiveMissionInstance.startTime)));
		MonoSingletonAuto<AnalyticsDataManager>.Instance.SetMissionCompleteValue("finished_at", ZALVATIAAnalyticsManager.ToISO8601(ActiveMissionInstance.finishTime));		
		MonoSingletonAuto<AnalyticsDataManager>.Instance.SetMissionCompleteValue("duration_secs", ZALVATIAAnalyticsManager.TimeSpanAsSecs(ActiveMissionInstance.finishTime - ActiveMissionInstance.startTime));
		MonoSingletonAuto<AnalyticsDataManager>.Instance.SetMissionCompleteValue("weapon_used", weaponFriendID);
		MonoSingletonAuto<AnalyticsDataManager>.Instance.SetMissionCompleteValue("weapon_level_used", weaponRarity);
		MonoSingletonAuto<AnalyticsDataManager>.Instance.SetMissionCompleteValue("weapon_parts_used", weaponParts);
		MonoSingletonAuto<AnalyticsDataManager>.Instance.SetMissionCompleteValue("ability_weapon_cards_taken", equippedWeaponAbilityFriendlyIDs);
		MonoSingletonAuto<AnalyticsDataManager>.Instance.SetMissionCompleteValue("shots_fired", WeaponStatManager.Global_GetShotsFired(Weapon.OwnerType.PlayerHuman) );
		MonoSingletonAuto<AnalyticsDataManager>.Instance.SetMissionCompleteValue("shots_hit", WeaponStatManager.Global_GetShotsHit(Weapon.OwnerType.PlayerHuman) );
		MonoSingletonAuto<AnalyticsDataManager>.Instance.SetMissionCompleteValue("shots_missed", WeaponStatManager.Global_GetShotsFired(Weapon.OwnerType.PlayerHuman) - WeaponStatManager.Global_GetShotsHit(Weapon.OwnerType.PlayerHuman));
		MonoSingletonAuto<AnalyticsDataManager>.Instance.SetMissionCompleteValue("ability_cards_locked", lockedAbilityFriendlyIDs);
		MonoSingletonAuto<AnalyticsDataManager>.Instance.SetMissionCompleteValue("ability_cards_taken", equippedAbilityFriendlyIDs);
		MonoSingletonAuto<AnalyticsDataManager>.Instance.SetMissionCompleteValue("ability_cards_rejected", rejectedAbilityFriendlyIDs);
		MonoSingletonAuto<AnalyticsDataManager>.Instance.SetMissionCompleteValue("entry_requirements_skipped_indicator", ActiveMissionInstance.skippedRequirements);
		MonoSingletonAuto<AnalyticsDataManager>.Instance.SetMissionCompleteValue("entry_requirements_gold_cost", ActiveMissionInstance.skipCostInGold);
		MonoSingletonAuto<AnalyticsDataManager>.Instance.SetMissionCompleteValue("mission_access_cards_requested", ActiveMissionInstance.pendingRequirementsRequest);
		MonoSingletonAuto<AnalyticsDataManager>.Instance.SetMissionCompleteValue("enemies_killed", WeaponStatManager.Global_GetEnemyKills(Weapon.OwnerType.PlayerHuman));
		MonoSingletonAuto<AnalyticsDataManager>.Instance.SetMissionCompleteValue("civilians_killed", WeaponStatManager.Global_GetCivilianKills(Weapon.OwnerType.PlayerHuman));
		MonoSingletonAuto<AnalyticsDataManager>.Instance.SetMissionCompleteValue("shotgun_base_level", shotgunBaseRarity);
		MonoSingletonAuto<AnalyticsDataManager>.Instance.SetMissionCompleteValue("pistol_base_level", pistolBaseRarity);
		MonoSingletonAuto<AnalyticsDataManager>.Instance.SetMissionCompleteValue("rifle_base_level", rifleBaseRarity);
		MonoSingletonAuto<AnalyticsDataManager>.Instance.SetMissionCompleteValue("automatic_base_level", automaticBaseRarity);
		
		MonoSingletonAuto<AnalyticsDataManager>.Instance.SetMissionCompleteValue("business_at_start", ProfileManager.Instance.AttributeBusinessValue());
		MonoSingletonAuto<AnalyticsDataManager>.Instance.SetMissionCompleteValue("armour_at_start", ProfileManager.Instance.AttributeArmourValue());
		MonoSingletonAuto<AnalyticsDataManager>.Instance.SetMissionCompleteValue("attack_at_start", ProfileManager.Instance.AttributeAttackValue());
		MonoSingletonAuto<AnalyticsDataManager>.Instance.SetMissionCompleteValue("recovery_at_start", ProfileManager.Instance.AttributeRecoveryValue());
		
		MonoSingletonAuto<AnalyticsDataManager>.Instance.SetMissionCompleteValue("pvp_mission_type", missionType);
		MonoSingletonAuto<AnalyticsDataManager>.Instance.SetMissionCompleteValue("pvp_opponent_player_id", oppID);
		MonoSingletonAuto<AnalyticsDataManager>.Instance.SetMissionCompleteValue("pvp_cash_gained", cashGained);
		MonoSingletonAuto<AnalyticsDataManager>.Instance.SetMissionCompleteValue("pvp_trophies_gained", trophiesGained);
		MonoSingletonAuto<AnalyticsDataManager>.Instance.SetMissionCompleteValue("pvp_opponent_player_level", oppLvl);
		MonoSingletonAuto<AnalyticsDataManager>.Instance.SetMissionCompleteValue("pvp_opponent_trophy_count", trophyCount);
		
		// Per-player weapon handling stats are added only when a main player exists.
		if (EnemyManager.GetMainPlayer() != null)
		{
			MonoSingletonAuto<AnalyticsDataManager>.Instance.SetMissionCompleteValue("statMainWeaponClipSize", EnemyManager.GetMainPlayer().statMainWeaponClipSize);
			MonoSingletonAuto<AnalyticsDataManager>.Instance.SetMissionCompleteValue("statTotalReloads", EnemyManager.GetMainPlayer().statTotalReloads);
			MonoSingletonAuto<AnalyticsDataManager>.Instance.SetMissionCompleteValue("statManualReloads", EnemyManager.GetMainPlayer().statManualReloads);
			MonoSingletonAuto<AnalyticsDataManager>.Instance.SetMissionCompleteValue("statFastReloads", EnemyManager.GetMainPlayer().statFastReloads);
			MonoSingletonAuto<AnalyticsDataManager>.Instance.SetMissionCompleteValue("statReloadBulletsAdded", EnemyManager.GetMainPlayer().statReloadBulletsAdded);
			MonoSingletonAuto<AnalyticsDataManager>.Instance.SetMissionCompleteValue("statShotSequencesStarted", EnemyManager.GetMainPlayer().statShotSequencesStarted);
			MonoSingletonAuto<AnalyticsDataManager>.Instance.SetMissionCompleteValue("statSwitchWeaponCount", EnemyManager.GetMainPlayer().statSwitchWeaponCount);
			MonoSingletonAuto<AnalyticsDataManager>.Instance.SetMissionCompleteValue("statMainWeaponReloadTimeModAbility", EnemyManager.GetMainPlayer().statMainWeaponReloadTimeModAbility);
			MonoSingletonAuto<AnalyticsDataManager>.Instance.SetMissionCompleteValue("statReloadTimeModifiedAbility", EnemyManager.GetMainPlayer().statReloadTimeModifiedAbility);
			MonoSingletonAuto<AnalyticsDataManager>.Instance.SetMissionCompleteValue("statMainWeaponReloadTimeModAbility", EnemyManager.GetMainPlayer().statMainWeaponReloadTimeModAbility);
			MonoSingletonAuto<AnalyticsDataManager>.Instance.SetMissionCompleteValue("statMainWeaponReloadTimeModAll", EnemyManager.GetMainPlayer().statMainWeaponReloadTimeModAll);
			MonoSingletonAuto<AnalyticsDataManager>.Instance.SetMissionCompleteValue("statReloadTimeModifiedAll", EnemyManager.GetMainPlayer().statReloadTimeModifiedAll);
		}
		
		// On a quit, the enemy manager's state text is recorded and then its info is cleared by
		// setting its length to 0.
		if (MissionManager.Instance.ExitReason == LevelController.LevelExitReason.gameQuit)
		{
			AnalyticsDataManager.Instance.SetMissionCompleteValue("enemy_manager_state", EnemyManager.Instance.GetEnemyInfoString());
			EnemyManager.Instance.enemyInfo.Length = 0;				
		}
		
		// DEBUG PVP
		if (PVPManager.Instance.IsPVPStage (ActiveMissionInstance.missionUID))
		{
			string debugMsg = PVPManager.Instance.GetStateDebugString();
			MonoSingletonAuto<AnalyticsDataManager>.Instance.SetMissionCompleteValue("pvp_manager_state", debugMsg);
			if (!string.IsNullOrEmpty(debugMsg))
			{
				Debug.LogError("pvp_manager_state : " + debugMsg);
			}
		}
	}
	
	/// <summary>
	/// Requests a box and, on success, re-fetches the box statuses for the active mission before
	/// reporting, so DepositBoxOpened sees the change. An error from either call is passed to del.
	/// </summary>
	public void RequestOpenDepositBox(int id, ServerDataManager.ServerResponseDel del)
	{
		ProfileManager.Instance.RequestRequestTakeBox(id, (bool error) =>
		{
			if (error)
			{
				del(error);
			}
			else
			{
				// make sure we've got the latest data
				ProfileManager.Instance.RequestBoxStatuses(activeMissionInstance.missionUID, activeMissionInstance.missionStageIndex, (bool error2)=>
				{
					del(error2);
				});
			}
		});
	}
	
	/// <summary>
	/// A box counts as opened when the server lists it as requested or taken. IDs at or beyond the
	/// instance's BoxCap also count as opened, so they are never offered. If there is no status
	/// list, or no entry for the ID, the box counts as not opened.
	/// </summary>
	public bool DepositBoxOpened(int clientIndex)
	{
		List<MetaBoxStatus> stats = ProfileManager.Instance.BoxStatuses;
		
		if (stats == null) {return false;}
		
		if (clientIndex >= ActiveMissionInstance.BoxCap) {return true;}
		
		int index = stats.FindIndex(x => x.ID == clientIndex);
		if (index == -1)
		{
			return false;
		}

		return stats[index].Requested || stats[index].Taken; 
	}
	
	public void RequestOpenNextBox(ServerDataManager.ServerResponseDel del)
	{
		StartCoroutine(RequestOpenNextBox_Async(del));
	}
	
	/// <summary>
	/// After a fresh status fetch, takes the lowest box ID from 0 to BoxCap - 1 that has no status
	/// entry on the server; for example, with statuses for 0, 1 and 3 and a cap of 5 it takes 2.
	/// boxRequestInFlight is set for the whole request and cleared on every exit, since
	/// RequestEndMission_Async waits on it. When every box already has a status, del gets false and
	/// no request is made.
	/// </summary>
	private IEnumerator RequestOpenNextBox_Async(ServerDataManager.ServerResponseDel del)
	{
		bool responseComplete = false;
		bool responseError = false;		
		
		ActiveMissionInstance.boxRequestInFlight = true;
		
		ProfileManager.Instance.RequestBoxStatuses(activeMissionInstance.missionUID, activeMissionInstance.missionStageIndex, (bool error)=>
		{
			responseComplete = true;
			responseError = error;
		});
		while(!responseComplete){yield return null;}
		if (responseError) {del(true); ActiveMissionInstance.boxRequestInFlight = false; yield break;}
		
		int boxID = -1;
		
		for(int i=0;i<activeMissionInstance.BoxCap;i++)
		{
			if (ProfileManager.Instance.BoxStatuses.FindIndex(x => x.ID == i) == -1)
			{
				boxID = i;
				break;
			}
		}
		
		if (boxID == -1) {del(false); ActiveMissionInstance.boxRequestInFlight = false;  yield break;}
		
		responseComplete = false;
		ProfileManager.Instance.RequestRequestTakeBox(boxID,  (bool error)=>
		{
			responseComplete = true;
			responseError = error;
		});
		while(!responseComplete){yield return null;}
		
		if (responseError) {del(true); ActiveMissionInstance.boxRequestInFlight = false;  yield break;}
		
		ActiveMissionInstance.boxRequestInFlight = false;

		
		del(false);
		
	}
	
	/// <summary>
	/// Count of the ordered list that EnumerateAvailableMissions_Async builds.
	/// </summary>
	public int NumMissions
	{ 
		get{return missionData.Count;} 
	}
	
	/// <summary>
	/// Indexes the ordered list: active missions first, then pending, waiting and other.
	/// </summary>
	public MissionData Mission (int missionIndex)
	{
		return missionData[missionIndex];
	}
	
	/// <summary>
	/// Returns null for an unknown UID.
	/// </summary>
	public MissionData Mission (string missionUID)
	{
		MissionData data = null; 
		
		if (!missionUIDToMissionDataMap.TryGetValue (missionUID, out data)) 
		{
			return null; 
		}
		
		return data;
	}
	
	private List<MissionData> missionData = new List<MissionData>();
	
	public IList<MissionData> GetMissionData()
	{
		return missionData;
	}
	
	public bool MissionsAvailable()
	{
		return missionData.Count > 0;
	}
	
	private Dictionary<string, MissionData> missionUIDToMissionDataMap = new Dictionary<string, MissionData>();
	
	/// <summary>
	/// Fixed values that do not depend on the mission.
	/// </summary>
	public int MaxActiveEnemies ()
	{
		return 5;	
	}
	
	public int MinActiveEnemies ()
	{
		return 5;	
	}
	
	public int MinActiveCivilians ()
	{
		return 5;	
	}
	
	public int MaxActiveCivilians ()
	{
		return 5;	
	}

	public string EnemySet ()
	{
		return "CREW";	
	}

	/// <summary>
	/// Frame number of the last successful enumeration, so callers can tell whether the mission
	/// list has been rebuilt.
	/// </summary>
	private int missionEnumerateTimeStamp;
	public int MissionEnumerateTimeStamp ()
	{
		return missionEnumerateTimeStamp;
	}
	
	public void EnumerateAvailableMissions(ServerDataManager.ServerResponseDel del)
	{
		StartCoroutine(EnumerateAvailableMissions_Async(del));
	}
	
	/// <summary>
	/// Rebuilds the mission list from the server. The list and the UID map are cleared first, so
	/// they stay empty if any request fails. Pending stage results are grouped by mission and
	/// resolved one mission at a time, and then the missions are bucketed and sorted for display.
	/// </summary>
	private IEnumerator EnumerateAvailableMissions_Async(ServerDataManager.ServerResponseDel del)
	{
		bool requestComplete = false;
		bool requestError = false;
		
		missionUIDToMissionDataMap.Clear ();
		missionData.Clear ();
		
		ProfileManager.Instance.RequestGetAvailableMissions((bool error)=>{requestComplete = true; requestError = error;});
		while(!requestComplete){yield return null;}
		
		if (requestError) 
		{ 
			if (del != null){del(true);} 
			yield break;
		}
		
		
		requestComplete = false;
		ProfileManager.Instance.RequestPendingStageResults((bool error)=>{requestComplete = true; requestError = error;});
		while(!requestComplete){yield return null;}
		
		if (requestError) 
		{
			if (del != null){del(true);} 
			yield break;
		}
		
		List<MissionData> allMissions = new List<MissionData>();
		Dictionary<string, MissionData> allMissionsMap = new Dictionary<string, MissionData>();
				
		// Keeps only missions that report themselves as available.
		foreach (MetaNewMission metaMission in ProfileManager.Instance.Missions)
		{
			MissionData newMissionData = new MissionData(metaMission);
			if (newMissionData.IsAvailable())
			{
				allMissions.Add(newMissionData);
				allMissionsMap[metaMission.UID] = newMissionData;
			}
		}

		MetaStageResults[] pendingResults = ProfileManager.Instance.StageResults.ToArray();		
		Dictionary<string, List<MetaStageResults>> pendingResultsMap = new Dictionary<string, List<MetaStageResults>>();
		
		foreach(MetaStageResults result in pendingResults)
		{
			// A result UID carries the mission UID before its first colon, so "M1:2" is grouped
			// under "M1". Results for missions not kept above are dropped.
			string[] split = result.UID.Split (new Char[] {':'});
			string key = split[0];
			
			if (!pendingResultsMap.ContainsKey(key))
			{
				pendingResultsMap[key] = new List<MetaStageResults>();
			}
			
			pendingResultsMap[key].Add(result);
		}
		
		foreach (KeyValuePair<string, List<MetaStageResults>> pair in pendingResultsMap)
		{
			MissionData mission;
			if (allMissionsMap.TryGetValue(pair.Key, out mission))
			{
				mission.AddPendingStageResults(pair.Value);	
			}
		}

		// Each mission's pending results are processed to completion before the next mission
		// starts, and the first error aborts the whole enumeration.
		foreach (MissionData mission in allMissions)
		{
			if (mission.HasPendingResults())
			{
				bool taskComplete = false;
				bool taskError = false;
				
				StartCoroutine(mission.EnumeratePendingResults_Async((bool error)=> {taskComplete = true; taskError = error;}));
				while(!taskComplete){yield return null;}
				if (taskError) 
				{
					if (del != null){del(true);} 
					yield break;
				}
			}
		}
		
		List<MissionData> active = new List<MissionData>();
		List<MissionData> pending = new List<MissionData>();
		List<MissionData> waiting = new List<MissionData>();
		List<MissionData> other = new List<MissionData>();
		
		// A visible mission goes to waiting if it is waiting for rewards and not active, otherwise
		// to active, otherwise to pending; visible missions that match none of these are left out.
		// Missions that are not visible go to other.
		foreach (MissionData mData in allMissions)
		{
			if (mData.IsVisible ())
			{
				if (mData.WaitingForRewards () && !mData.Active ())
				{
					waiting.Add (mData);
				} else 
				if (mData.Active())
				{
					active.Add (mData);
				}
				else if (mData.Pending())
				{
					pending.Add (mData);
				}
			} else
			if (mData.IsAvailable())
			{
				other.Add (mData);
			}
		}
		
		// Only the active and pending buckets are sorted; waiting and other keep the server's
		// order.
		active.Sort(delegate(MissionData x, MissionData y) {return MissionData.PredicateActiveSort(x,y);});
		pending.Sort(delegate(MissionData x, MissionData y) {return MissionData.PredicatePendingSort(x,y);});
		
		missionData.AddRange (active);
		missionData.AddRange (pending);
		missionData.AddRange (waiting);
		missionData.AddRange (other);
		foreach (MissionData data in missionData)
		{
			missionUIDToMissionDataMap[data.UID()] = data;		
		}
		
		missionEnumerateTimeStamp = Time.frameCount;
		
		if (del != null)
		{
			del(requestError);
		}
	}
	
	public string GetStartingCoverPointName()
	{
		string name = string.Empty;
		return name;
	}
	
	/// <summary>
	/// The string overloads convert the type name to the enum by name before testing it.
	/// </summary>
	public bool IsRaidType(string gameType)
	{
		MetaMissionType type = (MetaMissionType)EnumHelper.EnumIntValue (typeof(MetaMissionType), gameType);
		return IsRaidType(type);
	}

	/// <summary>
	/// The raid types include the special enemy and crew hits types as well as the boss, loot and
	/// survival cartel raids.
	/// </summary>
	public bool IsRaidType(MetaMissionType type)
	{
		return (type == MetaMissionType.RaidBoss || 
			type == MetaMissionType.RaidBossDestruction || 
			type == MetaMissionType.SpecialEnemy ||
			type == MetaMissionType.AccumulateCrewHits ||
			type == MetaMissionType.CartelRaidBoss || 
			type == MetaMissionType.CartelRaidBossDestruction || 
			type == MetaMissionType.CartelSpecialEnemy ||
			type == MetaMissionType.CartelAccumulateCrewHits ||
			type == MetaMissionType.CartelRaidLootCollection ||
			type == MetaMissionType.CartelRaidHiddenLoot ||
			type == MetaMissionType.CartelRaidSurvival
			);
	}
	
	public bool IsCashCollectionType(string gameType)
	{
		MetaMissionType type = (MetaMissionType)EnumHelper.EnumIntValue (typeof(MetaMissionType), gameType);
		return IsCashCollectionType(type);
	}
	
	public bool IsCashCollectionType(MetaMissionType type)
	{
		return (type == MetaMissionType.LootCollection ||
			type == MetaMissionType.HiddenLoot ||
			type == MetaMissionType.CartelRaidLootCollection ||
			type == MetaMissionType.CartelRaidHiddenLoot ||
			type == MetaMissionType.Survival
			);
	}
	
	public bool IsCartelType(string gameType)
	{
		MetaMissionType type = (MetaMissionType)EnumHelper.EnumIntValue (typeof(MetaMissionType), gameType);
		return IsCartelType(type);
	}
	
	public bool IsCartelType(MetaMissionType type)
	{
		return (type == MetaMissionType.CartelAccumulateCrewHits ||
			type == MetaMissionType.CartelDepositBox ||
			type == MetaMissionType.CartelRaidBoss ||
			type == MetaMissionType.CartelRaidBossDestruction ||
			type == MetaMissionType.CartelSpecialEnemy ||
			type == MetaMissionType.CartelRaidLootCollection ||
			type == MetaMissionType.CartelRaidHiddenLoot
			);
	}
	
	public bool IsDepositBoxType(string gameType)
	{
		MetaMissionType type = (MetaMissionType)EnumHelper.EnumIntValue (typeof(MetaMissionType), gameType);
		return IsDepositBoxType(type);
	}
	
	public bool IsDepositBoxType(MetaMissionType type)
	{
		return (type == MetaMissionType.CartelDepositBox ||
			type == MetaMissionType.DepositBoxLocal ||
			type == MetaMissionType.DepositBoxSingle);			
	}
	
	/// <summary>
	/// Entry-requirements markers in PlayerPrefs are keyed per profile, mission and stage: the
	/// constant prefix, then the profile UID, the mission UID and the stage index, joined by single
	/// spaces.
	/// </summary>
	private static readonly string entryRequirementsRequestKey = "MREQREQ";
	private static readonly string entryRequirementsRequestSeparator = " ";
	private string EntryRequirementsRequestKey(string missionUID, int stageIndex)
	{
		string key = entryRequirementsRequestKey;
		string sep = entryRequirementsRequestSeparator;
		key += sep + ProfileManager.Instance.GetUID().ToString();
		key += sep + missionUID;
		key += sep + stageIndex;
		return key;
	}
	
	/// <summary>
	/// Marks an entry-requirements request by storing the server time under the key; only the key's
	/// presence is read later.
	/// </summary>
	public void RecordEntryRequirementsRequest(string missionUID, int stageIndex)
	{
		string key = EntryRequirementsRequestKey(missionUID, stageIndex);
		string value = ProfileManager.Instance.GetServerTime().ToString();
		PlayerPrefs.SetString(key, value);
	}
	
	/// <summary>
	/// True while a marker exists. RequestProceedMission_Async reads this and then releases the
	/// marker.
	/// </summary>
	public bool PendingEntryRequirementsRequest(string missionUID, int stageIndex)
	{
		string key = EntryRequirementsRequestKey(missionUID, stageIndex);
		return (PlayerPrefs.HasKey(key));
	}
	
	private void ReleaseEntryRequirementsRequest(string missionUID, int stageIndex)
	{	
		string key = EntryRequirementsRequestKey(missionUID, stageIndex);
		if (PlayerPrefs.HasKey(key))
		{
			PlayerPrefs.DeleteKey(key);
		}

	}
	
	private Dictionary<string,List<int>> clientVersionMissionExcludeMap = null;
	/// <summary>
	/// Decides whether a mission version can run on this client. Exclusions come from meta
	/// constants as "clientVersion:missionVersion" strings and are parsed into a map on the first
	/// call; later calls reuse that map. An entry "X:7" makes mission version 7 incompatible for
	/// client version X. Entries that do not split into exactly two parts are logged and skipped,
	/// and a non-integer mission version makes int.Parse throw.
	/// </summary>
	public bool CheckClientMissionCompatibility(int checkMissionVersion)
	{
		if (clientVersionMissionExcludeMap == null)
		{
			clientVersionMissionExcludeMap = new Dictionary<string, List<int>>(); 
			foreach (string excludeStr in MetaConstsManager.metaConsts.excludeClientMissionVersions)
			{
				string[] splitStr = excludeStr.Split(new Char[] {':'});
				
				if (splitStr.Length != 2)
				{
					Debug.LogError ("Malformed client / mission version exclude setting");
					continue;
				}
				
				string key = splitStr[0];
				int value = int.Parse(splitStr[1]); 
				
				if (!clientVersionMissionExcludeMap.ContainsKey(key))
				{
					clientVersionMissionExcludeMap[key] = new List<int>();	
				}
				
				clientVersionMissionExcludeMap[key].Add(value);	
			}			
		}
		
		// Returns false only if the running client version has an exclusion equal to
		// checkMissionVersion.
		if (clientVersionMissionExcludeMap.ContainsKey(GlobalVersion.Version))
		{
			foreach (int exclusion in clientVersionMissionExcludeMap[GlobalVersion.Version])
			{
				if (checkMissionVersion == exclusion)
				{
					return false;
				}
			}
		}
		
		return true;
	}
}

/*
 * Plays the end-of-mission heading and drives a short queue of stages for it. Show(true) builds
 * the heading once from a prefab, binds its text blocks, and hooks the TimelineControllers under
 * it to callbacks here. It then reads the mission outcome into a Rewards object and queues stages
 * to match. Each frame, UpdateSequence takes the next stage whenever nextStage is set: the stars
 * stage fills in the texts and turns the heading on, and timeline events from the heading either
 * set nextStage again or pause playback until the hide-heading stage arrives. XPAwardStats is a
 * separate state machine that animates an XP bar filling across one or more level steps.
 */
using UnityEngine;
using System.Collections;
using System.Linq;
using System;
using ZALVATIA;
using System.Collections.Generic;

public sealed class HUD_3DMissionComplete : HUD_ElementBase
{
    public bool testShow = false;
    /// <summary>
    /// Cached singleton, filled on the first access to Instance and reused after that.
    /// </summary>
    static HUD_3DMissionComplete instance = null;

    /// <summary>
    /// Guards InitialiseHUD so the heading prefab is instantiated and bound only once per
    /// component, however often Show is called.
    /// </summary>
    bool hudInitialised = false;
    public GameObject missionCompleteHeadingPrefab = null;
    GameObject missionCompleteHeading = null;

    TimelineController missionCompleteHeadingTimelineController;

    /// <summary>
    /// Set by timeline events; UpdateSequence clears it and takes one stage from the queue for each
    /// request.
    /// </summary>
    bool nextStage = true;

    /// <summary>
    /// Set by the hide-heading stage and read by the HeadingWait event, which keeps the heading
    /// timeline paused until this becomes true.
    /// </summary>
    bool hideHeading = false;

    bool showStars = true;
    public bool SequenceComplete { get; set; }
    float globalXPAwarded;

    XPAwardStats[] xpAwardStats = new XPAwardStats[3];

    /// <summary>
    /// Outcome values for the current showing, refilled by CalculateRewards on each Show(true).
    /// </summary>
    Rewards rewards = new Rewards();

    /// <summary>
    /// Filled by UIFieldAttribute.BindGroupElements for the "Heading" group in InitSubTimelines, so
    /// it is null until the HUD has been initialised.
    /// </summary>
    [UIFieldAttribute("Heading")]
    UITextBlockCustom uiTextBlock_missionFail;
    [UIFieldAttribute("Heading")]
    UITextBlockCustom uiTextBlock_missionSuccess;
    [UIFieldAttribute("Heading")]
    UITextBlockCustom uiTextBlock_pvpPoints;

    /// <summary>
    /// Stages in the order they are queued; a null entry queued after stage_complete marks the end
    /// of the queue.
    /// </summary>
    enum CompletionStages
    {
        stage_stars,
        stage_starsFail,
        stage_hideHeading,
        stage_complete
    }

    class CompletionStage
    {
        public CompletionStages stageID;
    }

    delegate void delInitSubTimelineControllers(TimelineController ctrl);

    /// <summary>
    /// Replaced by InitSequence on each Show(true); UpdateSequence only peeks at it and dequeues
    /// from it.
    /// </summary>
    Queue<CompletionStage> completionStageQueue;

    CompletionStage currentStage;
    XPAwardStats currentAwardStats = null;
    int currentAwardSlot;

    public static HUD_3DMissionComplete Instance
    {
        // Resources.FindObjectsOfTypeAll also returns inactive objects, so the HUD is found even
        // while hidden, and only objects with a parent transform are accepted. If more than one
        // qualifies, an error is logged and the last one found is kept.
        get
        {
            if (instance == null)
            {
                HUD_3DMissionComplete[] list = Resources.FindObjectsOfTypeAll(typeof(HUD_3DMissionComplete)) as HUD_3DMissionComplete[];
                foreach (HUD_3DMissionComplete singleton in list)
                    if (singleton.transform.parent != null)
                    {
                        if (instance != null) Debug.LogError("HUD singleton " + list.GetType().Name + " has " + list.Length + " items. more than 1 in scene!!!");
                        instance = singleton;
                    }
            }
            return instance;
        }
    }

    /// <summary>
    /// Writes through Instance, so it can trigger the lookup. CalculateRewards sets the count back
    /// to 0 when the mission was not completed.
    /// </summary>
    public static void SetStarCount(int numberStarsCollected)
    {
        Instance.rewards.starsAwarded = numberStarsCollected;
    }

    void InitialiseHUD()
    {
        if (!hudInitialised)
        {
            InitSubTimelines();
            InitTimelineControllers();
            hudInitialised = true;
        }
    }

    protected override void Start()
    {
        base.Start();

        SequenceComplete = false;
        // A click only counts after buttonThroughDuration seconds have passed since Start or the
        // last Show(true).
        buttonThroughTimer = buttonThroughDuration;
    }

    void Update()
    {
        bool alwaysUpdate = true;
        if (alwaysUpdate)
        {
            UpdateSequence();
            UpdateStats();
            UpdateButtonThrough();
        }
    }

    float buttonThroughDuration = 1.0f;

    float buttonThroughTimer = 1.0f;
    /// <summary>
    /// The timer keeps counting below zero while there is no click. The first left click after it
    /// expires restarts the one-second wait and asks ForceEndCurrentStage whether to move to the
    /// next stage.
    /// </summary>
    void UpdateButtonThrough()
    {
        buttonThroughTimer -= Time.deltaTime;
        if (buttonThroughTimer <= 0 && Input.GetMouseButtonDown(0))
        {
            buttonThroughTimer = buttonThroughDuration;
            if (ForceEndCurrentStage())
                nextStage = true;
        }
    }

    public override void Show(bool bShow = true)
    {
        base.Show(bShow);
        // Runs on hide as well as show, so the heading and its controllers exist before they are
        // reset.
        InitialiseHUD();

        if (bShow)
        {
            // Must run before InitSequence, because the queue that gets built depends on
            // rewards.missionWasCompleted.
            CalculateRewards();
            InitSequence();
            ResetAllTimelines();
            buttonThroughTimer = buttonThroughDuration;
        }
    }

    public void InitSequence()
    {
        // A new queue drops any stages left over from an earlier showing.
        completionStageQueue = new Queue<CompletionStage>();

        if (rewards.missionWasCompleted)
            InitSequence_MissionComplete();
        else
            InitSequence_MissionFail();
    }

    /// <summary>
    /// Success queue: stars, hide heading, complete, then the null end marker. It also clears this
    /// showing's XP totals and award slots.
    /// </summary>
    void InitSequence_MissionComplete()
    {
        CompletionStages starCompletionStage = CompletionStages.stage_stars;

        globalXPAwarded = 0;
        xpAwardStats[0] = null;
        xpAwardStats[1] = null;
        xpAwardStats[2] = null;
        showStars = true;

        showStars = false;

        completionStageQueue.Enqueue(new CompletionStage() { stageID = starCompletionStage });

        completionStageQueue.Enqueue(new CompletionStage() { stageID = CompletionStages.stage_hideHeading });
        completionStageQueue.Enqueue(new CompletionStage() { stageID = CompletionStages.stage_complete });
        // The trailing null stays at the head once stage_complete is taken, so Peek in
        // UpdateSequence never runs on an empty queue.
        completionStageQueue.Enqueue((CompletionStage)null);

        SequenceComplete = false;
        nextStage = true;
        hideHeading = false;
        currentAwardStats = null;
    }

    /// <summary>
    /// Mirrors the success queue with stage_starsFail first, but leaves the XP fields untouched.
    /// </summary>
    void InitSequence_MissionFail()
    {
        completionStageQueue.Enqueue(new CompletionStage() { stageID = CompletionStages.stage_starsFail });

        completionStageQueue.Enqueue(new CompletionStage() { stageID = CompletionStages.stage_hideHeading });
        completionStageQueue.Enqueue(new CompletionStage() { stageID = CompletionStages.stage_complete });
        completionStageQueue.Enqueue((CompletionStage)null);

        SequenceComplete = false;
        nextStage = true;

        showStars = false;
    }

    /// <summary>
    /// Takes at most one stage per nextStage request. When the null marker is at the head it is
    /// left in place, so requests that arrive after stage_complete do nothing. On success, the
    /// first frame after Show takes stage_stars; a later NextStage event takes stage_hideHeading,
    /// which releases a HeadingWait pause; a further request takes stage_complete and sets
    /// SequenceComplete.
    /// </summary>
    void UpdateSequence()
    {
        if (nextStage)
        {
            nextStage = false;

            if (completionStageQueue.Peek() == null)
                return;

            currentStage = completionStageQueue.Dequeue();

            switch (currentStage.stageID)
            {
                case CompletionStages.stage_stars:
                    {
                        InitStarsStage(true);
                    }
                    break;
                case CompletionStages.stage_starsFail:
                    {
                        InitStarsStage(false);
                    }
                    break;

                case CompletionStages.stage_hideHeading:
                    hideHeading = true;
                    break;
                    
                case CompletionStages.stage_complete:
                    SequenceComplete = true;
                    break;
            }
        }
    }

    bool ForceEndCurrentStage()
    {
        bool ret = true;

        switch (currentStage.stageID)
        {
            default:
                ret = false;
                break;
        }

        return ret;
    }

    /// <summary>
    /// Turning the heading off and rewinding it to time 0 before setting the texts, then turning it
    /// back on, makes it replay from the start with the new texts. On success, the fail text block
    /// holds a second line: the completion text after a raid exit, a test-defences message on a PVP
    /// stage entered outside a PVP mission, and a well-done message otherwise. On failure, that
    /// block shows the failure reason.
    /// </summary>
    void InitStarsStage(bool missionComplete)
    {
        missionCompleteHeading.SetActive(false);
        missionCompleteHeadingTimelineController.Time = 0;
        // Play the appropriate mission complete/failed heading
        if (missionComplete)
        {
            uiTextBlock_missionSuccess.RefreshText = MissionManager.MissionCompletionText;

            Fabric.EventManager.Instance.PostEvent("Hud/Mission_Complete", gameObject);

            if (MonoSingletonAuto<MissionManager>.Instance.ExitReason == LevelController.LevelExitReason.missionProgress_raid)
            {
                uiTextBlock_missionFail.RefreshText = MissionManager.MissionCompletionText;
            }
            else if (MonoSingletonAuto<PVPManager>.Instance.IsPVPStage(MissionManager.ActiveMissionInstance.missionUID) && !MissionManager.ActiveMissionInstance.isPVPMission)
            {
                uiTextBlock_missionFail.RefreshText = TextManager.Msg("MISSIONEND_MissionCompleteTestDefences");
            }
            else
            {
                uiTextBlock_missionFail.RefreshText = TextManager.Msg("MISSIONEND_MissionCompleteWellDone");
            }
        }
        else
        {
            Fabric.EventManager.Instance.PostEvent("Hud/Mission_Fail", gameObject);

            uiTextBlock_missionSuccess.RefreshText = MissionManager.MissionCompletionText;
            uiTextBlock_missionFail.RefreshText = MissionManager.MissionFailureReasonText;
        }

        // The PVP points line is cleared for both outcomes.
        uiTextBlock_pvpPoints.RefreshText = string.Empty;

        missionCompleteHeading.SetActive(true);
    }

    void UpdateStats()
    {
        if (currentAwardStats != null)
        {
            float percent = currentAwardStats.NormalisedXP;
            float xpLeftColour = 1 - ((currentAwardStats.BaseGlobalXPAwarded + currentAwardStats.DisplayXPAwarded) / globalXPAwarded);

            string totalScoreDisplayed = currentAwardStats.DisplayLevel.ToString();
            string totalScore = "/" + currentAwardStats.MaxLevel.ToString();
        }
    }

    /// <summary>
    /// Parents the new heading under this object and binds the fields tagged with the "Heading"
    /// group from its children. It must run before InitTimelineControllers, which reads
    /// missionCompleteHeading.
    /// </summary>
    void InitSubTimelines()
    {
        missionCompleteHeading = Instantiate(missionCompleteHeadingPrefab) as GameObject;
        missionCompleteHeading.transform.parent = gameObject.transform;
        
        UIFieldAttribute.BindGroupElements("Heading", missionCompleteHeading, this);
    }

    void InitTimelineControllers()
    {
        // The first TimelineController found under the heading, inactive ones included, becomes
        // the main controller; only it gets the thread callback.
        missionCompleteHeadingTimelineController = missionCompleteHeading.GetComponentsInChildren<TimelineController>(true).First();
        missionCompleteHeadingTimelineController.ThreadCallback = ThreadCallback_Heading;
        missionCompleteHeadingTimelineController.EventCallback = EventCallback_All;

        {
            // Gives every other controller under the main one the same event callback, so events
            // from nested timelines also reach ProcessHUDEvent.
            delInitSubTimelineControllers initCtrl = (TimelineController parent) =>
            {
                TimelineController[] subs = parent.gameObject.GetComponentsInChildren<TimelineController>(true);
                foreach (TimelineController sub in subs)
                    if (sub != parent)
                    {
                        sub.EventCallback = EventCallback_All;
                    }
            };

            initCtrl(missionCompleteHeadingTimelineController);
        }

        ResetAllTimelines();
    }
    /// <summary>
    /// Hides the heading and rewinds it, so nothing plays until the stars stage turns it on.
    /// </summary>
    void ResetAllTimelines()
    {
        missionCompleteHeading.SetActive(false);
        missionCompleteHeadingTimelineController.Time = 0;
    }

    bool ThreadCallback_Root(TimelineThreadCallbackData cbData)
    {
        return true;
    }
    /// <summary>
    /// When a thread asks to become active, threads whose name contains COMPLETE run only after
    /// success, and those containing FAILED only after failure. COMPLETE is tested first, so a name
    /// with both follows the success rule. Any other thread or callback type gets true.
    /// </summary>
    bool ThreadCallback_Heading(TimelineThreadCallbackData cbData)
    {
        if (cbData.CallbackType == TimelineThreadCallbackData.CallbackTypes.ThreadActive)
        {
            if (cbData.TimelineThread.name.Contains("COMPLETE"))
            {
                return rewards.missionWasCompleted;
            }
            else if (cbData.TimelineThread.name.Contains("FAILED"))
            {
                return !rewards.missionWasCompleted;
            }
        }

        return true;
    }

    /// <summary>
    /// Event names from both HUD_MissionCompleteEvent and TimelineEventData go through
    /// ProcessHUDEvent. If one event carries both, the TimelineEventData result is the one
    /// returned.
    /// </summary>
    TimelineEventCallbackData.ReturnType EventCallback_All(TimelineEventCallbackData cbData)
    {
        HUD_MissionCompleteEvent evtData = cbData.TimelineEvent.GetComponent<HUD_MissionCompleteEvent>();
        HUD_CameraShakeEvent shakeEvtData = cbData.TimelineEvent.GetComponent<HUD_CameraShakeEvent>();
        TimelineEventData tedData = cbData.TimelineEvent.GetComponent<TimelineEventData>();

        TimelineEventCallbackData.ReturnType ret = TimelineEventCallbackData.ReturnType.Continue;

        if (evtData)
            ret = ProcessHUDEvent(evtData.EventName);

        if (tedData)
            ret = ProcessHUDEvent(tedData.eventID);

        return ret;
    }
    /// <summary>
    /// NextStage, StartCash and EndMarker all request the next stage. HeadingWait pauses the
    /// timeline until hideHeading is set, then clears it as it lets playback continue, so a later
    /// HeadingWait pauses again. Any other name lets the timeline continue.
    /// </summary>
    TimelineEventCallbackData.ReturnType ProcessHUDEvent(string evtName)
    {
        TimelineEventCallbackData.ReturnType ret = TimelineEventCallbackData.ReturnType.Continue;

        switch (evtName)
        {
            case "NextStage":
            case "StartCash":
            case "EndMarker":
                {
                    nextStage = true;
                }
                break;

            case "HeadingWait":
            {
                if (hideHeading == false)
                    ret = TimelineEventCallbackData.ReturnType.Pause;
                else
                    hideHeading = false;
            }
            break;
        }
        return ret;
    }

    /// <summary>
    /// A jump goes ahead unless ProcessHUDJump says otherwise; that method returns ProcessJump for
    /// every name, XPBarLoop included.
    /// </summary>
    TimelineJumpCallbackData.ReturnType JumpCallback_All(TimelineJumpCallbackData cbData)
    {
        HUD_MissionCompleteEvent evtData = cbData.TimelineJump.GetComponent<HUD_MissionCompleteEvent>();

        TimelineJumpCallbackData.ReturnType ret = TimelineJumpCallbackData.ReturnType.ProcessJump;

        if (evtData)
            ret = ProcessHUDJump(evtData.EventName);

        return ret;
    }
    TimelineJumpCallbackData.ReturnType ProcessHUDJump(string evtName)
    {
        TimelineJumpCallbackData.ReturnType ret = TimelineJumpCallbackData.ReturnType.ProcessJump;

        switch (evtName)
        {
            case "XPBarLoop":
                break;
        }

        return ret;
    }

    /// <summary>
    /// Both a raid exit and a normal completion count as completed. The special target score
    /// becomes a truncated percentage, so 0.756 gives 75. Health records the share of health lost:
    /// a normalised health of 0.3 gives round(70.0) = 70.
    /// </summary>
    void CalculateRewards()
    {
        rewards.missionWasCompleted = (
            LevelController.LevelExitReason.missionComplete == MonoSingletonAuto<MissionManager>.Instance.ExitReason ||
            LevelController.LevelExitReason.missionProgress_raid == MonoSingletonAuto<MissionManager>.Instance.ExitReason);

        if (rewards.missionWasCompleted == false)
            rewards.starsAwarded = 0;

        rewards.missionTime = MissionManager.GetLevelTimeAsString();

        rewards.specialEnemy = (int)(MonoSingletonAuto<MissionManager>.Instance.GetLevelSpecialTargetScore() * 100);

        Profile tempProfile = null;
        rewards.playerRankedUp = false;

        if(tempProfile != null)
        {
            rewards.totalMoney = 0;
            rewards.playerRankedUp = false;
        }

        DEPRECATEDCardMessageServerReward messageReward = null;
        if (messageReward != null && messageReward.DEPRECATEDrewardProfile != null)
        {
            rewards.accuracyMoney = messageReward.DEPRECATEDrewardProfile.DEPRECATEDaccuracyMoney;
            rewards.timeMoney = messageReward.DEPRECATEDrewardProfile.DEPRECATEDtimeMoney;
            rewards.skillMoney = messageReward.DEPRECATEDrewardProfile.DEPRECATEDskillMoney;
            rewards.civilliansMoney = messageReward.DEPRECATEDrewardProfile.DEPRECATEDciviliansMoney;
            rewards.allyMoney = messageReward.DEPRECATEDrewardProfile.DEPRECATEDfellowMoney;
            rewards.goldAwarded = messageReward.DEPRECATEDrewardProfile.DEPRECATEDstarsRP;
        }

        rewards.kills = WeaponStatManager.GetTotalKills(Weapon.OwnerType.PlayerHuman);

        rewards.health = Mathf.RoundToInt((1.0f - HUD_HealthBarMainPlayer.NormalisedHealth) * 100.0f);

        rewards.weaponsRewarded = 0;
    }

    /// <summary>
    /// Plain value holder for one showing; RewardMoney simply returns totalMoney.
    /// </summary>
    class Rewards
    {
        public bool missionWasCompleted = false;

        public bool playerRankedUp = false;

        public int starsAwarded = 0;

        public string missionTime = string.Empty;
        public int kills = 0;
        public int specialEnemy = 0;
        public int health = 0;

        public int goldAwarded = 0;

        public int accuracyMoney = 0;
        public int timeMoney = 0;
        public int skillMoney = 0;
        public int civilliansMoney = 0;
        public int allyMoney = 0;
        public int totalMoney = 0;

        public int weaponsRewarded;

        public int RewardMoney
        {
            get { return totalMoney; }
        }
    }
}

/// <summary>
/// Animates an XP bar through a list of AwardProgression steps, one per level. The first Update
/// moves from None to UpdateXP; when a step fills, the state moves to FadeBar, then back to
/// UpdateXP for the next step with displayLevel one higher, or to Complete after the last step.
/// Callers call Update each frame and read NormalisedXP, DisplayLevel and Complete.
/// </summary>
public sealed class XPAwardStats
{
    private enum AwardState
    {
        None,
        UpdateXP,
        FadeBar,
        HideBar,
        Complete,
    }

    List<AwardProgression> awardProgressionData = new List<AwardProgression>();

    int nextLevelXP;
    int displayXP;
    int finalXP;
    int maxXP;
    int maxLevel;
    int finalLevel;
    int displayLevel;

    float totalXPAwarded;
    float displayTotalXPAwarded;
    AwardState awardState;
    AwardState nextState;

    private float displayNormalisedXP;
    private float baseGlobalXPAwarded;

    public int CrewSlot { get; set; }

    public float NormalisedXP
    {
        get { return displayNormalisedXP; }
    }

    public int DisplayLevel
    {
        get { return displayLevel; }
    }

    public int MaxLevel
    {
        get { return maxLevel; }
    }

    /// <summary>
    /// Makes sure the quick fill loop sound is posted only once across the steps of a run.
    /// </summary>
    bool xpBarAudioLoopPlaying;
    bool levelUp;
    /// <summary>
    /// A read-once flag: it returns true at most once each time it is set, and clears itself as it
    /// is read.
    /// </summary>
    public bool LevelUp
    {
        get
        {
            if (levelUp)
            {
                levelUp = false;
                return true;
            }
            else
                return false;
        }
    }

    public bool Complete
    {
        get { return awardState == AwardState.Complete; }
    }

    /// <summary>
    /// True while the bar eases back to zero after the last step has filled.
    /// </summary>
    public bool FadingFinalBar
    {
        get { return awardState == AwardState.FadeBar && nextState == AwardState.Complete; }
    }

    public float DisplayXPAwarded
    {
        get { return displayTotalXPAwarded; }
    }

    public float TotalXPAwarded
    {
        get { return totalXPAwarded; }
    }

    public float BaseGlobalXPAwarded
    {
        get { return baseGlobalXPAwarded; }
    }

    private int awardProgressionIndex;

    /// <summary>
    /// Stores the slot as an int and the base global XP for BaseGlobalXPAwarded. It resets the
    /// display to level 1 of 5 and empties the progression list, restarting from step 0.
    /// </summary>
    public void Init(Profile.DEPRECATEDCrewSlots crewSlot, float baseGlobalXP, bool debugOverride = false)
    {
        CrewSlot = (int)crewSlot;

        CharacterCard card = MonoSingletonAuto<ProfileManager>.Instance.DEPRECATEDCrewMemberCard((int)crewSlot);

        displayXP = Mathf.CeilToInt(50);
        displayLevel = 1;
        maxLevel = 5;


        displayTotalXPAwarded = 0;
        baseGlobalXPAwarded = baseGlobalXP;

        awardProgressionData = new List<AwardProgression>();
        awardProgressionIndex = 0;
    }

    public void Update()
    {
        UpdateStats();
    }

    /// <summary>
    /// The first call moves from None into UpdateXP. Once Complete, every call posts a stop for the
    /// slow loop sound.
    /// </summary>
    private void UpdateStats()
    {
        if (awardState == AwardState.None)
            BeginUpdateXP();

        switch (awardState)
        {
            case AwardState.UpdateXP:
                UpdateXP();
                break;

            case AwardState.FadeBar:
                UpdateFadeBar();
                break;

            case AwardState.Complete:
                Fabric.EventManager.Instance.PostEvent("Hud/Results_XP_BarFill_Slow_Loop", Fabric.EventAction.StopSound);
                break;
        }
    }

    /// <summary>
    /// The last step stops the quick fill loop and plays the slow loop with its start sound.
    /// Earlier steps start the quick loop only once and play a quick cue for each step.
    /// </summary>
    private void BeginUpdateXP()
    {
        if (awardProgressionIndex == awardProgressionData.Count - 1)
        {
            Fabric.EventManager.Instance.PostEvent("Hud/Results_XP_BarFill_Quick_Loop", Fabric.EventAction.StopSound);
            Fabric.EventManager.Instance.PostEvent("Hud/Results_XP_BarFill_Slow_Loop");
            Fabric.EventManager.Instance.PostEvent("Hud/Results_XP_BarFill_Slow_Start");
        }
        else
        {
            if (!xpBarAudioLoopPlaying)
            {
                Fabric.EventManager.Instance.PostEvent("Hud/Results_XP_BarFill_Quick_Loop");
                xpBarAudioLoopPlaying = true;
            }

            Fabric.EventManager.Instance.PostEvent("Hud/Results_XP_BarFill_Quick");
        }
        awardState = AwardState.UpdateXP;
    }

    /// <summary>
    /// XPIncrement is finalXP * deltaTime, so a step fills at finalXP per second and takes at most
    /// one second; finalXP 200 at 60 fps adds about 3.33 per frame. Filling a step that is not the
    /// last posts the level-up sound and starts the fade. After the last step fills, the next call
    /// finds CanUpdate false and heads for Complete.
    /// </summary>
    private void UpdateXP()
    {
        if (awardProgressionData[awardProgressionIndex].CanUpdate())
        {
            displayTotalXPAwarded += awardProgressionData[awardProgressionIndex].XPIncrement();
            displayNormalisedXP = awardProgressionData[awardProgressionIndex].NormalisedXP();

            if (awardProgressionData[awardProgressionIndex].Update() && awardProgressionIndex < awardProgressionData.Count - 1)
            {
                awardState = AwardState.FadeBar;
                nextState = AwardState.UpdateXP;

                Fabric.EventManager.Instance.PostEvent("Hud/Results_XP_LevelUp");
            }
        }
        else
        {
            awardState = AwardState.FadeBar;
            nextState = AwardState.Complete;

            if (xpBarAudioLoopPlaying)
            {
                xpBarAudioLoopPlaying = false;
            }
        }
    }

    /// <summary>
    /// Before the next step, the bar value climbs by 10 per second up to 2.0 (from 1.0 that takes
    /// 0.1 s). It then resets to 0, moves to the next step and raises the level. Before Complete,
    /// it eases toward 0 by 10% per 1/60 s of frame time and snaps to 0 once below 0.01.
    /// </summary>
    private void UpdateFadeBar()
    {
        if (nextState == AwardState.UpdateXP)
        {
            displayNormalisedXP += Time.deltaTime * 10.0f;

            if (displayNormalisedXP >= 2.0f)
            {
                displayNormalisedXP = 0.0f;
                awardState = nextState;
                awardProgressionIndex++;
                displayLevel = displayLevel + 1;
                BeginUpdateXP();
            }
        }
        else
        {
            if (displayNormalisedXP >= 2.0f)
            {
                displayNormalisedXP = 0.0f;
                awardState = nextState;
            }
            else
            {
                displayNormalisedXP = displayNormalisedXP + ((0.0f - displayNormalisedXP) * 0.1f * (Time.deltaTime * 60));

                if (displayNormalisedXP <= 0.01f)
                {
                    displayNormalisedXP = 0;
                    awardState = nextState;
                }
            }
        }
    }

    /// <summary>
    /// calcXP keeps the fractional total so small per-frame increments still build up, while
    /// displayXP is its truncated value, clamped to finalXP.
    /// </summary>
    private class AwardProgression
    {
        private int finalXP;
        private int maxXP;
        private int displayXP;
        private float calcXP;

        public AwardProgression(int _finalXP, int _maxXP, int _displayXP)
        {
            finalXP = _finalXP;
            maxXP = _maxXP;
            displayXP = _displayXP;
            calcXP = _displayXP;
        }

        public float NormalisedXP()
        {
            return calcXP / (float)maxXP;
        }

        /// <summary>
        /// XP still to gain before finalXP; XPText below instead counts down to maxXP.
        /// </summary>
        public float InverseXP()
        {
            return finalXP - displayXP;
        }

        public string XPText()
        {
            return (maxXP - displayXP).ToString();
        }

        public bool CanUpdate()
        {
            return displayXP < finalXP;
        }

        public float XPIncrement()
        {
            return finalXP * Time.deltaTime;
        }

        /// <summary>
        /// Returns true once displayXP has reached finalXP, which ends the step.
        /// </summary>
        public bool Update()
        {
            calcXP += XPIncrement();
            displayXP = (int)calcXP;

            if (displayXP >= finalXP)
            {
                displayXP = finalXP;
                return true;
            }

            return false;
        }
    }
}

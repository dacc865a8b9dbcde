/*
 * Drives a HUD element's child TimelineController through an intro, a looping section and an exit.
 * Setup finds the controller among the children and hooks two callbacks. The jump callback records
 * that a loop has happened and answers IgnoreJump instead of ProcessJump once loopContinue is set.
 * Any timeline event destroys, pools away or disables the object. StartHUD plays the "intro"
 * range, and StopHUD or a hide request sets loopContinue and, depending on continueBehaviour,
 * plays continueJumpToRange at once, after a first loop, or after the intro range stops playing,
 * which Update checks each frame.
 */
using ZALVATIA;
using UnityEngine;

public class HUD_TimelineController : HUD_ElementBase
{
    public bool useIntroLoopExit;
    public enum ContinueBehaviour
    {
        ContinueOnLoopEnd,
        JumpToRangeAnytime,
        JumpToRangeAnytimeAfterLoop,
        JumpToRangeAfterIntro,
    }

    /// <summary>
    /// Chooses what LoopContinue(true) does besides setting loopContinue; ContinueOnLoopEnd
    /// performs no range jump, and the other behaviours jump only when continueJumpToRange is
    /// non-empty.
    /// </summary>
    public ContinueBehaviour continueBehaviour;
    public string continueJumpToRange = string.Empty;
    public string continueJumpIntroRange = string.Empty;
    /// <summary>
    /// Set by every jump callback and cleared by StartHUD; JumpToRangeAnytimeAfterLoop jumps only
    /// once this is true.
    /// </summary>
    private bool doneFirstLoop;
    /// <summary>
    /// Armed by LoopContinue under JumpToRangeAfterIntro; Update then waits until
    /// continueJumpIntroRange is no longer the active range, plays continueJumpToRange once and
    /// clears this flag.
    /// </summary>
    private bool continueJumpOnIntroExit;

    public bool useContinueJumpOnlyAfterFirstLoop;
    /// <summary>
    /// Seconds after which Update sets loopContinue by itself; zero or below disables it. With 3,
    /// the flag is set on the first frame where the accumulated time passes 3 seconds, and no range
    /// jump is made.
    /// </summary>
    public float automaticContinueloopTime = -1.0f;

    public bool loopContinue;
    public bool destroyOnEndOfTimeline;
    public bool disableOnEndOfTimeline;
    private float loopTimeCount;
    public TimelineController timelineController;

    protected override void Start()
    {
        SetupTimeLineAndController();
        loopContinue = false;
        loopTimeCount = 0.0f;
    }

    public void ClearTimelineController()
    {
        timelineController = null;
    }

    public virtual void Update()
    {
        // No controller yet: the child search is retried every frame, and timing waits until one
        // is found.
        if (timelineController == null)
        {
            SetupTimeLineAndController();
            return;
        }

        loopTimeCount += Time.deltaTime;
        if (automaticContinueloopTime > 0.0f)
        {
            if (loopTimeCount > automaticContinueloopTime)
            {
                loopContinue = true;
            }
        }

        if (continueJumpOnIntroExit)
        {
            if (!IsRangePlaying(continueJumpIntroRange))
            {
                PlayRange(continueJumpToRange);
                continueJumpOnIntroExit = false;
            }
        }
    }

    private void SetupTimeLineAndController()
    {
        // GetComponentInChildren also checks this object itself; each call overwrites the
        // controller's callbacks with this component's handlers.
        timelineController = this.transform.GetComponentInChildren<TimelineController>();
        if (timelineController != null)
        {
            timelineController.JumpCallback = LoopControlCallback;
            timelineController.EventCallback = EventControlCallback;
        }
    }

    public TimelineJumpCallbackData.ReturnType LoopControlCallback(TimelineJumpCallbackData cbData)
    {
        // Any reported jump counts as a completed loop, even one that is then ignored.
        doneFirstLoop = true;
        if (loopContinue)
            return TimelineJumpCallbackData.ReturnType.IgnoreJump;
        return TimelineJumpCallbackData.ReturnType.ProcessJump;
    }

    public TimelineEventCallbackData.ReturnType EventControlCallback(TimelineEventCallbackData cbData)
    {
        // cbData is not inspected, so every event the timeline reports runs the end handling
        // below. The timeline is rewound to 0 before the object is returned to the pool or
        // destroyed.
        if (destroyOnEndOfTimeline == true)
        {
            timelineController.Time = 0;
            if (GetComponent<PoolObject>())
            {
                SceneManager.ObjectPools.Destroy(gameObject);
            }
            else
            {
                Destroy(gameObject);
            }
        }
        else if (disableOnEndOfTimeline == true)
        {
            gameObject.SetActive(false);
        }
        return TimelineEventCallbackData.ReturnType.Continue;
    }

    public void LoopContinue(bool bContinue)
    {
        loopContinue = bContinue;
        if (loopContinue == false)
            return;

        if (continueJumpToRange != string.Empty)
        {
            if (continueBehaviour == ContinueBehaviour.JumpToRangeAnytimeAfterLoop)
            {
                if (doneFirstLoop == true)
                {
                    PlayRange(continueJumpToRange);
                }
            }
            else if (continueBehaviour == ContinueBehaviour.JumpToRangeAnytime)
            {
                PlayRange(continueJumpToRange);
            }
            else if (continueBehaviour == ContinueBehaviour.JumpToRangeAfterIntro)
            {
                if (continueJumpIntroRange != string.Empty)
                {
                    continueJumpOnIntroExit = true;
                }
            }
        }
    }

    public void StartHUD(bool forceTimelineReassess = false)
    {
        doneFirstLoop = false;
        continueJumpOnIntroExit = false;

        if (timelineController == null||forceTimelineReassess==true)
        {
            SetupTimeLineAndController();
        }

        // Per-run state is reset only when a controller exists. Clearing loopContinue makes jumps
        // processed again, and the timer restarts for automaticContinueloopTime.
        if (timelineController != null)
        {
            loopContinue = false;
            timelineController.PlayRange("intro");
            loopTimeCount = 0;
        }
    }

    public void StopHUD()
    {
        LoopContinue(true);
    }

    public override void Show(bool bShow = true)
    {
        base.Show(bShow);

        if (timelineController == null)
        {
            SetupTimeLineAndController();
        }
        // Hiding with useIntroLoopExit keeps the object active and calls StopHUD instead of
        // switching the timeline object off.
        if (useIntroLoopExit == true && bShow == false)
        {
            gameObject.SetActive(true);
            StopHUD();
        }
        else if (useIntroLoopExit == true && bShow == true)
        {
            StartHUD();
            if (timelineController != null)
                timelineController.gameObject.SetActive(bShow);
        }
        else
        {
            if (timelineController != null)
                timelineController.gameObject.SetActive(bShow);
        }
    }

    public override bool Activate(bool bActivate)
    {
        // Deactivation is skipped while useIntroLoopExit is set; activation always applies, and
        // the result is always true.
        if (bActivate == true || useIntroLoopExit == false)
        {
            gameObject.SetActive(bActivate);
        }
        return true;
    }

    protected void PlayRange(string rangeName)
    {
        if (timelineController != null)
        {
            timelineController.PlayRange(rangeName);
        }
    }

    protected bool IsRangePlaying(string rangeName)
    {
        if (timelineController != null && timelineController.ActiveRange != null)
        {
            // Compares by identifier. Returns false when there is no controller or no active
            // range, which Update treats as the intro having ended.
            return (timelineController.ActiveRange.identifier == rangeName);
        }
        return (false);
    }
}

using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using UnityEngine;
using ZALVATIA;

/// <summary>
/// Menu mode logic interface class. Provides C#-only functionality and custom references to automatically
/// detect and process user transition timelines.
/// </summary>
public abstract class MenuMode : LogicMode
{
    #region Class Sealed Implementation - NO TOUCHIE

    /// <summary>
    /// Filled once by EnumerateScenes, so later changes in DoEnumerateScenes results are not picked
    /// up.
    /// </summary>
    private string[] modeScenes;

    /// <summary>
    /// Starts as an empty array so ProcessTransitions reports false and loops are safe before Awake
    /// runs.
    /// </summary>
    private ZALVATIA.TimelineController[] transitionControllers = new ZALVATIA.TimelineController[0];
    private bool transitionInActive;
    private bool transitionOutActive;
    private int transitionStartDelay;

    protected MenuMode()
        : base()
    {
    }

    /// <summary>
    /// The sealed overrides forward to the MenuController overloads, which subclasses override
    /// instead.
    /// </summary>
    public sealed override void Begin(int prevMode)
    {
        Begin(MenuController.Instance, prevMode);
    }

    public sealed override void Update()
    {
        Update(MenuController.Instance);
    }

    public sealed override void LateUpdate()
    {
        LateUpdate(MenuController.Instance);
    }

    public sealed override void End(int nextMode)
    {
        End(MenuController.Instance, nextMode);
    }

    public sealed override bool Change(int nextMode)
    {
        return (Change(MenuController.Instance, nextMode));
    }

    public sealed override void Shutdown()
    {
        // Callbacks are cleared before the subclass Shutdown runs; afterwards ProcessTransitions
        // reports false.
        DoReleaseTransitions();
        Shutdown(MenuController.Instance);
    }

    #endregion // Class Sealed Implementation - NO TOUCHIE
    #region Class Virtual Implementation (Proper)

    /// <summary>
    /// Builds the transition list; until this runs, Begin and Change act as if the mode has no
    /// transitions.
    /// </summary>
    public virtual void Awake(MenuController menuController)
    {
        DoInitTransitions();
    }

    public virtual void Begin(MenuController menuController, int prevMode)
    {
        UITutorialArrow.Remove();

        // DoTransitionIn turns UI events off again, so with transitions they stay off until the
        // in-transition ends.
        UIManager.ProcessControlEvents = true;

        if (ProcessTransitions())
        {
            DoTransitionIn();
        }
    }

    public virtual void Update(MenuController menuController)
    {
    }

    public virtual void LateUpdate(MenuController menuController)
    {
    }

    public virtual void End(MenuController menuController, int nextMode)
    {
        UITutorialArrow.Remove();
    }

    public virtual void Shutdown(MenuController menuController)
    {
    }

    /// <summary>
    /// True lets the switch happen now; false defers it until DoEndTransitionOut forces the mode
    /// through ChangeModeOnTransitionEnd.
    /// </summary>
    public virtual bool Change(MenuController menuController, int nextMode)
    {
        if (!ProcessTransitions())
        {
            return true;
        }

        // A change to LockedLayer skips the out-transition and leaves this mode's scenes enabled.
        if (nextMode == (int)MenuController.MenuModes.LockedLayer)
        {
            return true;
        }

        UIManager.ProcessControlEvents = false;

        DoTransitionOut();

        return false;
    }

    #endregion // Class Virtual Implementation (Proper)
    #region Class External Logic

    public string ModeName
    {
        get
        {
            // Enum member name of the ID; an undefined ID gives its number as text, which also
            // feeds the timeline and event keys.
            return (((MenuController.MenuModes)ModeID).ToString());
        }
    }

    public string ModeFromName
    {
        get
        {
            return (((MenuController.MenuModes)PreviousModeID).ToString());
        }
    }

    public string ModeToName
    {
        get
        {
            return (((MenuController.MenuModes)NextModeID).ToString());
        }
    }

    /// <summary>
    /// Adds transformations to the given transforms and their corresponding transform scale to a provided transform list.
    /// </summary>
    public virtual void CameraShakeTransforms(List<Transform> shakeTransforms, List<Vector3> shakeScales)
    {
    }

    /// <summary>
    /// Returns all menu objects associated with the menu mode.
    /// </summary>
    public string[] EnumerateScenes()
    {
        if (modeScenes == null)
        {
            modeScenes = DoEnumerateScenes();
        }

        return (modeScenes);
    }

    /// <summary>
    /// Worker method that returns all menu objects associated with the menu mode in a string array.
    /// </summary>
    protected virtual string[] DoEnumerateScenes()
    {
        // A single empty name, which DoInitTransitions skips.
        return (new string[] { string.Empty });
    }

    /// <summary>
    /// Returns true if the menu mode has processable logical mode transitions (exit, enter names by default).
    /// </summary>
    public bool ProcessTransitions()
    {
        if (transitionControllers == null)
        {
            return (false);
        }

        return (transitionControllers.Length > 0);
    }

    /// <summary>
    /// Returns all custom transitions stored in the scene rootnode. Do not search over all
    /// scenes as this needlessly overloads the menu for other modes.
    /// </summary>
    public virtual TimelineController[] EnumerateTransitions()
    {
        return (new TimelineController[] { });
    }

    #endregion // Class External Logic
    #region Class Internal Logic

    /// <summary>
    /// Flow control method that detects menu mode transitions and registers them with the controller.
    /// </summary>
    private void DoInitTransitions()
    {
        List<TimelineController> timelineControllers = new List<TimelineController>();

        // Enumerate all valid timelines beneath each scene. Note that this is purely for convenience - all
        // transitions can also be immediately set in the menu mode subclass.
        string[] sceneNames = EnumerateScenes();
        foreach (string curSceneName in sceneNames)
        {
            if (string.IsNullOrEmpty(curSceneName))
            {
                continue;
            }

            GameObject curSceneRoot = MenuController.GetSceneRootNode(curSceneName);
            if (curSceneRoot != null)
            {
                // Only children matching "TransitionController" under each scene root are
                // collected.
                timelineControllers.AddRange(Helper.FindAllInChildren<TimelineController>(curSceneRoot, "TransitionController"));
            }
        }

        // Also append any custom transitions specified by the menu mode.
        timelineControllers.AddRange(EnumerateTransitions());

        // Append default generic transition if it's enabled.
        MenuSceneRoot sceneRoot = MenuController.LogicModeMenuSceneRoot((MenuController.MenuModes)ModeID);
        // The generic timeline is only registered while the scene root has
        // processDefaultTransition set at this point.
        if (sceneRoot != null && sceneRoot.processDefaultTransition == true)
        {
            ZALVATIA.TimelineController defaultTransitonController = MenuController.Instance.GetGenericTransitionTimeline();
            if (defaultTransitonController != null)
            {
                timelineControllers.Add(defaultTransitonController);
            }
        }

        // Validate all encountered timeline controllers.
        TimelineController[] validTimelineControllers = timelineControllers.Distinct().ToArray<TimelineController>();
        if (validTimelineControllers != null && validTimelineControllers.Length > 0)
        {
            foreach (TimelineController curController in validTimelineControllers)
            {
                curController.EventCallback = EventCallback_Transition;
            }

            // Only replaced when something was found; otherwise the empty array stays and the mode
            // has no transitions.
            transitionControllers = validTimelineControllers.ToArray<TimelineController>();
        }
    }

    /// <summary>
    /// Flow control method that resets transition controller event callbacks.
    /// </summary>
    private void DoReleaseTransitions()
    {
        foreach (var curController in transitionControllers)
        {
            curController.EventCallback = null;
        }

        transitionControllers = null;
    }

    /// <summary>
    /// Passthrough flow control method that begins the menu mode transition in animation and resets all transitions.
    /// </summary>
    private void DoTransitionIn()
    {
        // Disable UI events until transition begins.
        UIManager.ProcessControlEvents = false;

        transitionInActive = true;

        TimelineController defaultTransitonController = MenuController.Instance.GetGenericTransitionTimeline();
        MenuSceneRoot sceneRoot = MenuController.LogicModeMenuSceneRoot((MenuController.MenuModes)ModeID);

        // Enable all registered transitions.
        foreach (var curController in transitionControllers)
        {
            // Every registered timeline restarts from zero for this transition.
            curController.Time = 0.0f;

            // The generic timeline is held on its "Pause" range; all others stay disabled until
            // BeginTransitionIn plays them.
            if (curController == defaultTransitonController)
            {
                if (sceneRoot.processDefaultTransition == true)
                {
                    bool usesCurBottomStrip = MenuController.Instance.GetUsesBottomStrip((MenuController.MenuModes)ModeID);
                    bool usesPrevBottomStrip = MenuController.Instance.GetUsesBottomStrip((MenuController.MenuModes)PreviousModeID);
                    // Hidden only when both modes use the bottom strip; current true and previous
                    // false gives true.
                    bool showBottomStrip = !(usesCurBottomStrip && usesPrevBottomStrip) ? true : false;
                    MenuController.Instance.EnableGenericTransition(sceneRoot.defaultTransitionFadeTopStrip, showBottomStrip, sceneRoot.defaultTransitionZIndex);
                }
                else
                {
                    MenuController.Instance.DisableGenericTransition();
                }
                curController.PlayRange("Pause");
            }
            else
            {
                curController.enabled = false;
            }
        }

        // Enable all registered scenes.
        string[] sceneNames = EnumerateScenes();
        foreach (string curSceneName in sceneNames)
        {
            MenuController.EnableSceneRoot(curSceneName, true);
        }

        // Async delay transition in playback for N frames.
        MenuController.Instance.StartCoroutine(AsyncTransitionIn(transitionStartDelay));
    }

    /// <summary>
    /// Passhthrough flow control method that begins the menu mode transition out animation.
    /// </summary>
    private void DoTransitionOut()
    {
        // Disable UI events until transition begins.
        UIManager.ProcessControlEvents = false;

        transitionOutActive = true;

        BeginTransitionOut();
    }

    /// <summary>
    /// Async flow control method that delays the menu mode transition in animation.
    /// </summary>
    IEnumerator AsyncTransitionIn(int delay)
    {
        for (int i = 0; i < delay; i++)
        {
            yield return Core.WaitForEndOfFrame;
        }

        while (!CanBeginTransitionIn())
        {
            yield return Core.WaitForEndOfFrame;
        }

        BeginTransitionIn();
    }

    /// <summary>
    /// Flow control method that enables and processes all menu mode transition in timelines.
    /// </summary>
    private void BeginTransitionIn()
    {
        MenuSceneRoot sceneRoot = MenuController.LogicModeMenuSceneRoot((MenuController.MenuModes)ModeID);
        // True when there is no scene root or its processTransitions is off; then playback is
        // skipped and the in-transition ends at once.
        bool processTransitions = (sceneRoot == null);
        if (sceneRoot != null)
        {
            processTransitions = (sceneRoot.processTransitions == false);
        }

        if (processTransitions)
        {
            MenuController.Instance.DisableGenericTransition();

            OnBeginTransitionIn();

            DoEndTransitionIn();
        }
        else
        {
            if (sceneRoot.processDefaultTransition == false)
            {
                MenuController.Instance.DisableGenericTransition();
            }

            OnBeginTransitionIn();

            // From A to B this gives "TransitionIn_A_B" and "TransitionIn_B"; each controller
            // falls back on its own, so different controllers can play different ranges.
            string fullTransitionInKey = "TransitionIn_" + ModeFromName + "_" + ModeName;
            string simpleTransitionInKey = "TransitionIn_" + ModeName;

            // Enable all registered transitions
            foreach (var curController in transitionControllers)
            {
                curController.enabled = true;
                // The generic timeline is shared by all modes and each assigns its own callback,
                // so it is set again here so this mode receives the end event.
                curController.EventCallback = EventCallback_Transition;

                // Inactive objects are activated before playback.
                if (curController.gameObject.activeInHierarchy == false)
                {
                    curController.gameObject.SetActive(true);
                }

                // First look for TransitionIn_<FromMode>_<ToMode>, then TransitionIn_<ToMode>, then TransitionIn.
                if (curController.PlayRange(fullTransitionInKey) == false)
                {
                    if (curController.PlayRange(simpleTransitionInKey) == false)
                    {
                        curController.PlayRange("TransitionIn");
                    }
                }
            }
        }
    }

    private void BeginTransitionOut()
    {
        MenuSceneRoot sceneRoot = MenuController.LogicModeMenuSceneRoot((MenuController.MenuModes)ModeID);
        // Same rule as BeginTransitionIn: no scene root or processTransitions off means the
        // out-transition ends immediately.
        bool processTransitions = (sceneRoot == null);
        if (sceneRoot != null)
        {
            processTransitions = (sceneRoot.processTransitions == false);
        }

        if (processTransitions)
        {
            MenuController.Instance.DisableGenericTransition();

            OnBeginTransitionOut();

            DoEndTransitionOut();
        }
        else
        {
            OnBeginTransitionOut();
        
            string fullTransitionOutKey = "TransitionOut_" + ModeName + "_" + ModeToName;
            string simpleTransitionOutKey = "TransitionOut_" + ModeName;
        
            if (sceneRoot.processDefaultTransition == true)
            {
                // Here ModeID is the outgoing mode and NextModeID the incoming one; the strip is
                // hidden only when both use it.
                bool usesPrevBottomStrip = MenuController.Instance.GetUsesBottomStrip((MenuController.MenuModes)ModeID);
                bool usesCurBottomStrip = MenuController.Instance.GetUsesBottomStrip((MenuController.MenuModes)NextModeID);
                bool showBottomStrip = !(usesPrevBottomStrip && usesCurBottomStrip) ? true : false;
                MenuController.Instance.EnableGenericTransition(sceneRoot.defaultTransitionFadeTopStrip, showBottomStrip, sceneRoot.defaultTransitionZIndex);
            }
            else
            {
                MenuController.Instance.DisableGenericTransition();
            }
        
            // Enable all registered transitions.
            foreach (var curController in transitionControllers)
            {
                curController.enabled = true;
                curController.EventCallback = EventCallback_Transition;
        
                // First look for TransitionOut_<FromMode>_<ToMode>, then TransitionOut_<FromMode>, then TransitionOut.
                if (curController.PlayRange(fullTransitionOutKey) == false)
                {
                    if (curController.PlayRange(simpleTransitionOutKey) == false)
                    {
                        curController.PlayRange("TransitionOut");
                    }
                }
            }
        }
    }

    private void DoEndTransitionIn()
    {
        // Every registered controller can send the end event; the flag makes only the first one
        // count.
        if (!transitionInActive)
        {
            return;
        }

        // For a mode named X this broadcasts "OnTransitionInEnd_X" before the subclass hook and
        // before UI events return.
        string menuID = "OnTransitionInEnd_" + ((MenuController.MenuModes)ModeID).ToString();
        EventManager.BroadcastEvent(menuID, null, null);

        transitionInActive = false;

        MenuController.Instance.DisableGenericTransition();

        OnEndTransitionIn();

        // Enable UI events after transition ends.
        UIManager.ProcessControlEvents = true;
    }

    private void DoEndTransitionOut()
    {
        if (!transitionOutActive)
        {
            return;
        }

        // Cleared first so further end events from other controllers return early.
        transitionOutActive = false;

        // Disable all registered scenes.
        string[] sceneNames = EnumerateScenes();
        foreach (string curSceneName in sceneNames)
        {
            // Scenes are disabled before controllers so nothing of this mode remains visible when
            // the next mode begins.
            MenuController.EnableSceneRoot(curSceneName, false);
        }

        TimelineController defaultTransitonController = MenuController.Instance.GetGenericTransitionTimeline();

        // Disable all registered transitions.
        foreach (var curController in transitionControllers)
        {
            // Custom controllers are left enabled once they complete their in transition to support their original, persistent state.
            if (curController != defaultTransitonController)
            {
                // Every controller except the generic timeline is disabled here; the generic one
                // stays enabled.
                curController.enabled = false;
            }
        }

        // If a derived MenuMode sets CanChangeModeOnTransitionEnd, we don't send the transition end trigger.
        if (CanChangeModeOnTransitionEnd())
        {
            // Forces the deferred switch to NextModeID; if an override returns false, the mode
            // stays until something else changes it.
            ChangeModeOnTransitionEnd();
        }
        
        // Notify any clients we're done.
        OnEndTransitionOut();
    }

    #endregion // Class Internal Logic
    #region Class Overloadable Transition Client

    public virtual void OnBeginTransitionIn()
    {
    }

    public virtual void OnEndTransitionIn()
    {
    }

    public virtual void OnBeginTransitionOut()
    {
    }

    public virtual void OnEndTransitionOut()
    {
    }
    
    #endregion // Class Overloadable Transition Client
    #region Class Optional Logic

    /// <summary>
    /// Polled once per frame after the start delay; returning false holds the in-transition back.
    /// </summary>
    public virtual bool CanBeginTransitionIn()
    {
        return (true);
    }

    public virtual bool CanChangeModeOnTransitionEnd()
    {
        return (true);
    }

    protected void ChangeModeOnTransitionEnd()
    {
        MenuController.ForceSetMode((MenuController.MenuModes)NextModeID);
    }

    #endregion // Class Optional Logic
    #region Class Callbacks

    /// <summary>
    /// Event callback that processes transition timeline end message sent from timeline component "TimelineEventData"
    /// attached to a child of the timeline object. This method is subscribed for all registered timeline
    /// controllers in DoInitTransitions and when a transition begins.
    /// </summary>
    private TimelineEventCallbackData.ReturnType EventCallback_Transition(TimelineEventCallbackData cbData)
    {
        TimelineEventData eventData = cbData.TimelineEvent.GetComponent<TimelineEventData>();
        if (eventData != null)
        {
            // Further constrain processing to known timelines from scenes loaded just after the mode transition was created.
            if (transitionControllers.Contains<TimelineController>(cbData.TimelineController))
            {
                // If last custom timeline has finished transitioning in, query object and fire callback that transition has ended.
                if (eventData.eventID == "OnTransitionInEnd")
                {
                    DoEndTransitionIn();
                }

                // If last custom timeline has finished transitioning out, query object and fire callback that transition has ended.
                if (eventData.eventID == "OnTransitionOutEnd")
                {
                    DoEndTransitionOut();
                }
            }
        }

        // Always Continue, whether or not the event was handled here.
        return (TimelineEventCallbackData.ReturnType.Continue);
    }

    #endregion // Class Callbacks
}

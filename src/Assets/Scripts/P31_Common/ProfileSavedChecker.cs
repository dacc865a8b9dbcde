/*
 * Game events feed a static queue of InvokeContext values: OnShopPurchase and OnLevelUp enqueue
 * through RegisterContextCheck when their MetaConsts settings allow. Every frame, Update asks
 * CheckCanShowDialogOnMainMenu. That method drops the queue while the interval has not passed, and
 * otherwise waits for unbroken main-menu time before dequeuing contexts until one passes
 * MustShowDialog. ShowNotSavedDialog then stores the show time through LastDialogTimeTicks and
 * opens a text dialog. Its OK button asks for Google Play sign-in if the user is not already
 * signed in.
 */
using System;
using System.Collections.Generic;
using Fabric;
using UnityEngine;
using ZALVATIA;

// Contains all the logic for deciding whether or not to invoke the ModalSaveProfileDialog.
// Record the last time a dialog was shown, so we can enforce the interval defined in MetaConsts. Store in PlayerPrefs to be persistent.
// Triggered by game events, but only invoked when returning to the main menu. This is to avoid obscuring something else the user is looking at.
public class ProfileSavedChecker : MonoBehaviour
{
    public enum InvokeContext
    {
        MadeAPurchase,
        LevelUp,
    }

    public delegate void ProfileStatusDelegate(bool mustShowDialog);
       

    /// <summary>
    /// Seconds spent on the main menu in one unbroken stretch with work pending. It resets to zero
    /// whenever the conditions in CheckCanShowDialogOnMainMenu fail.
    /// </summary>
    private float timeInMainMenu = 0.0f;
    /// <summary>
    /// Kept so the same delegate instances can be passed to RemoveListener in OnDestroy.
    /// </summary>
    private EventSet.EventDelegate itemPurchasedDel;
    private EventSet.EventDelegate levelUpDel;

    private static ProfileSavedChecker instance = null;
    /// <summary>
    /// Static, so RegisterContextCheck can enqueue without an instance.
    /// </summary>
    private static Queue<InvokeContext> pendingInvocations = new Queue<InvokeContext>(4);


    /// <summary>
    /// 0 means not yet read from PlayerPrefs; 1 means read but unset.
    /// </summary>
    private static long lastDialogTimeCache = 0;
    /// <summary>
    /// In the getter, a stored "0" or an unparsable string loads as 0, becomes 1 and returns 0.
    /// After the setter runs, the cache holds the new value and returns it directly. Setting 0 also
    /// writes "0", so the next get reloads and again returns 0.
    /// </summary>
    private static long LastDialogTimeTicks
    {
        get
        {
            if (lastDialogTimeCache == 0)
            {
                string valStr = PlayerPrefs.GetString("SAVE_POPUP_TIMESTAMP", "0");
                long.TryParse(valStr, out lastDialogTimeCache);
                ++lastDialogTimeCache;      // Use lastDialogTimeCache==1 to represent "unset" in the PlayerPrefs.
            }

            return (lastDialogTimeCache > 1) ? lastDialogTimeCache : 0;
        }
        set
        {
            PlayerPrefs.SetString("SAVE_POPUP_TIMESTAMP", value.ToString());
            PlayerPrefs.Save();

            lastDialogTimeCache = value;
        }
    }


    /// <summary>
    /// Registers the listeners on creation. The static instance reference is written only here and
    /// cleared in OnDestroy.
    /// </summary>
    void Awake()
    {
        instance = this;
        timeInMainMenu = 0.0f;

        AddEventListeners();
    }

    void OnDestroy()
    {
        RemoveEventListeners();
        instance = null;
    }

    void Update()
    {
        if (CheckCanShowDialogOnMainMenu())
        {
            ShowNotSavedDialog();
        }
    }

    void AddEventListeners()
    {
        // Register for Shop purchases.
        itemPurchasedDel = (MonoBehaviour obj, System.EventArgs args) => { OnShopPurchase(); };
        EventManager.AddListener("OnShopPurchase", itemPurchasedDel);

        // Register for LevelUp
        levelUpDel = (MonoBehaviour obj, System.EventArgs args) => { OnLevelUp(args as LevelUpEventArgs); };
        EventManager.AddListener("OnLevelUp", levelUpDel);
    }

    void RemoveEventListeners()
    {
        // Listeners are removed only while the event manager instance is still valid.
        if (EventManager.ValidInstance())
        {
            if (itemPurchasedDel != null)
            {
                EventManager.RemoveListener("OnShopPurchase", itemPurchasedDel);
            }
            if (levelUpDel != null)
            {
                EventManager.RemoveListener("OnLevelUp", levelUpDel);
            }
        }
    }

    void OnShopPurchase()
    {
        if (MetaConstsManager.metaConsts.savePopupAfterPurchase)
        {
            // Clearing the timestamp before enqueueing means the interval check does not block a
            // purchase prompt.
            ResetShownRecently();
            RegisterContextCheck(InvokeContext.MadeAPurchase);
        }
    }

    void OnLevelUp(LevelUpEventArgs args)
    {
        if (args == null)
        {
            return;
        }

        int[] levelUpsToTrigger = MetaConstsManager.metaConsts.savePopupAtLevelUps;
        if (levelUpsToTrigger == null)
        {
            return;
        }
        
        // Level is the starting point. When it is above TargetLevel, the range is walked from
        // TargetLevel up instead.
        int lowestLevel = args.Level;
        if (lowestLevel > args.TargetLevel)
        {
            // We're a LevelUpReset.
            lowestLevel = args.TargetLevel;
        }

        int marmiteLevel = MetaConstsManager.metaConsts.doMarmitePromptAtLevel;
        // If any level in the range is a promotion level or the marmite prompt level, no save
        // prompt is queued for this event.
        for (int level = lowestLevel; level <= args.TargetLevel; ++level)
        {
            if (PlayerPromotionData.GetIsPromotionLevel(level))
            {
                return;
            }
            if (level == marmiteLevel)
            {
                return;     // The moving saves dialog will trigger.
            }
        }

        // Reads the last entry of the configured list as the highest trigger level. Up to that
        // level, only listed levels trigger; above it, every increment-th level does. With {3, 6,
        // 10} and an increment of 5, levels 3, 6, 10, 15 and 20 trigger but 12 does not. Only
        // lowestLevel is tested, not each level in the range.
        int maxTriggeredLevel = levelUpsToTrigger[levelUpsToTrigger.GetUpperBound(0)];
        if (lowestLevel <= maxTriggeredLevel)
        {
            for (int i=0; i<levelUpsToTrigger.Length; ++i)
            {
                if(lowestLevel == levelUpsToTrigger[i])
                {
                    RegisterContextCheck(InvokeContext.LevelUp);
                    break;
                }
            }
        }
        else if ((lowestLevel - maxTriggeredLevel) % MetaConstsManager.metaConsts.savePopupLevelIncrement == 0)
        {
            RegisterContextCheck(InvokeContext.LevelUp);
        }
    }

    bool CheckCanShowDialogOnMainMenu()
    {
        if (pendingInvocations.Count > 0 && ShownDialogRecently())
        {
            // Not allowed to invoke again yet.  Clear the pending list.
            pendingInvocations.Clear();
        }

        // All of these conditions must hold on the same frame. If any fails, the code falls
        // through to the reset below, so the delay counts unbroken main-menu time. With a 2-second
        // delay, leaving the menu after 1.5 seconds starts the count over.
        if (pendingInvocations.Count > 0 && MonoSingleton<MenuController>.ValidInstance(false) &&
            (MenuController.GetMode() == MenuController.MenuModes.mainMenu) && !UIRoot.IsModalActive())
        {
            timeInMainMenu += Time.deltaTime;
            if (timeInMainMenu < MetaConstsManager.metaConsts.savePopupMainMenuDelay)
            {
                return false;
            }

            // Dequeue and see if any pending event wants us to invoke.
            do
            {
                // Contexts that fail MustShowDialog are discarded, not requeued.
                InvokeContext context = pendingInvocations.Dequeue();
                if (MustShowDialog(context))
                {
                    pendingInvocations.Clear();     // Having shown at least one dialog, don't try any more.
                    return true;
                }
            } while (pendingInvocations.Count > 0);
        }
        timeInMainMenu = 0.0f;
        return false;
    }

    /// <summary>
    /// Applies three checks in sequence: ProfilePermutation must be 1 or 5, save popups must be
    /// enabled globally, and the flag for the given context must be on. Any failure gives false.
    /// </summary>
    static bool MustShowDialog(InvokeContext context)
    {
        bool showDialog = false;

        switch (MonoSingletonAuto<ProfileManager>.Instance.ProfilePermutation)
        {
            case 1:
            case 5:
                showDialog = true;
                break;

            default:
                showDialog = false;
                break;
        }

        if (!MetaConstsManager.metaConsts.savePopupsEnabled)
        {
            showDialog = false;
        }

        if (showDialog)
        {
            switch (context)
            {
                case InvokeContext.MadeAPurchase:
                    if (!MetaConstsManager.metaConsts.savePopupAfterPurchase)
                    {
                        showDialog = false;
                    }
                    break;
                case InvokeContext.LevelUp:
                    if (!MetaConstsManager.metaConsts.savePopupAfterLevelUp)
                    {
                        showDialog = false;
                    }
                    break;
                default:
                    showDialog = false;
                    break;
            }
        }
        return showDialog;
    }

    static void ShowNotSavedDialog()
    {
        ModalDialog dlgObject = ModalDialog.FindDialogObject("UIRoot:Dialog");
        if (dlgObject != null && MonoSingleton<MenuController>.ValidInstance(false) && dlgObject.SetDialogCamera(MenuController.CurrentPrimaryMenuScene()))
        {
            // The timestamp is written once the dialog and camera are ready, before the text is
            // set, so the interval counts from this showing.
            LastDialogTimeTicks = DateTime.Now.Ticks;

            // The action handler asks for Google Play sign-in only when the user is not already
            // authenticated; closing the dialog does nothing extra.
            dlgObject.SetActionHandler((UIControl x) =>
            {
                if (!MonoSingletonAuto<GooglePlaySingleton>.Instance.IsUserAuthenticated())
                {
                    RequestGooglePlayLogin();
                }
            }, true);
            dlgObject.SetCloseHandler(null, true);

            // Now do the dialog's text.
            string title = TextManager.Msg("SAVEPOPUP_Title");
            string body = TextManager.Msg("SAVEPOPUP_Body_Android");
            string buttonTitle = TextManager.Msg("BTN_OK");

            dlgObject.InvokeDialogForText(title, body, buttonTitle);
        }
    }

    static void RequestGooglePlayLogin()
    {        
        MonoSingletonAuto<GooglePlaySingleton>.Instance.SignIn(null, GooglePlaySingleton.InitCallbackStage.AfterInitComplete);
    }

    public static void RegisterContextCheck(InvokeContext context)
    {
        pendingInvocations.Enqueue(context);
    }


    /// <summary>
    /// Compares local clock time with the stored ticks. With an interval of 24 hours, a dialog
    /// shown 10 hours ago returns true and pending requests are dropped.
    /// </summary>
    static bool ShownDialogRecently()
    {
        if (LastDialogTimeTicks == 0)
        {
            return false;
        }
        DateTime lastShown = new DateTime(LastDialogTimeTicks);
        float hoursSince = (float)(DateTime.Now - lastShown).TotalHours;
        return (hoursSince < MetaConstsManager.metaConsts.savePopupIntervalHours);
    }

    /// <summary>
    /// Writes 0, which LastDialogTimeTicks reports as unset, so ShownDialogRecently returns false
    /// until the next dialog is shown.
    /// </summary>
    static void ResetShownRecently()
    {
        LastDialogTimeTicks = 0;      
    }
}

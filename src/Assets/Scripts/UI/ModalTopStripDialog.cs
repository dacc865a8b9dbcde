/*
 * Drives the top strip HUD that shows health, level and XP, four currency counters, a cash-cap
 * bar, a chat notification icon and a back button. Static entry points find the one component on
 * MenuController's top-strip UIRoot and do nothing when it is absent. Start binds the named child
 * elements and buttons, and Populate seeds the displayed values. Each frame, Update eases those
 * displays toward the profile's values, gated by menu mode and a delay time, and starts level-up
 * reward requests. The displayed values are kept in static fields, so they survive a new dialog
 * instance until OnBeginBootFlow clears them. Back-button state and z-depth are kept on stacks:
 * each Show or Promote call needs a matching Hide or Revert.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public sealed
class ModalTopStripDialog : MonoBehaviour
{
    /// <summary>
    /// When true, the chat notification icon is shown in Update whether or not any chat is pending.
    /// </summary>
    public bool debugShowNotificationIcon = false;

    //////////////////////////////////////////////////////////////////////////////////
    // static fields
    //////////////////////////////////////////////////////////////////////////////////

    private static bool haveLastShownHealth = false;
    /// <summary>
    /// The health fraction currently drawn, not the profile's value; Update moves it toward the
    /// real value at half a unit per second. haveLastShownHealth tells Populate whether it must
    /// seed this from the profile.
    /// </summary>
    private static float lastShownNormalisedHealth = 0;
    /// <summary>
    /// False means the next Populate takes the level and XP straight from PlayerPromotionData, so
    /// nothing animates on the first show.
    /// </summary>
    private static bool haveLastShownLevelAndXP = false;
    /// <summary>
    /// The level drawn on screen. It can lag behind the real level while Update plays the XP bar
    /// filling once per level gained.
    /// </summary>
    private static int lastShownLevel = 0;
    private static float lastShownNormalisedXP = 0;

    /// <summary>
    /// Static so the counters keep their shown values when the dialog is rebuilt. Null means
    /// Populate creates each one at the profile's current amount, so it starts with no count-up.
    /// Only cash and gold are given a sound event.
    /// </summary>
    private static TweenIntValue shownValueCash = null;
    private static TweenIntValue shownValueGold = null;
    private static TweenIntValue shownValueToken = null;
    private static TweenIntValue shownValueTrophy = null;

    //////////////////////////////////////////////////////////////////////////////////
    // static fields: constants
    //////////////////////////////////////////////////////////////////////////////////

    private static readonly int requiredZIndex = 100;

    /// <summary>
    /// One hour, used by SuspendUpdate; ResumeUpdate ends it early by setting the delay to now.
    /// </summary>
    private static readonly TimeSpan timeSpanSuspendDuration = new TimeSpan(1, 0, 0);

    /// <summary>
    /// Health tint while the shown fraction is below 0.99; colorHealthBarFull is used at or above
    /// 0.99.
    /// </summary>
    private static readonly Color colorHealthBar =     new Color32(230, 76, 60, 255);  // EXPLODE
    private static readonly Color colorHealthBarFull = new Color32(230, 76, 60, 255);  // EXPLODE

    /// <summary>
    /// A currency timeline is rewound only once it has run past this many seconds. This stops a
    /// counter that rises every frame from restarting its animation on every frame.
    /// </summary>
    private static readonly float currencyAnimationMinResetTime = 0.15f;

    //////////////////////////////////////////////////////////////////////////////////
    // static methods: getters
    //////////////////////////////////////////////////////////////////////////////////

    private static
    UIRoot GetUIRoot()
    {
        // Returns null if the singleton or its common elements are missing. The as-cast also gives
        // null when the top-strip element is not a UIRoot.
        if (MonoSingleton<MenuController>.Instance != null && MonoSingleton<MenuController>.Instance.uiCommonElements != null)
        {
            return MonoSingleton<MenuController>.Instance.uiCommonElements.uiElement_topStrip as UIRoot;
        }
        return null;
    }

    private static
    ModalTopStripDialog GetDialog()
    {
        // Every static helper below checks this result for null, so calls made before the menu
        // exists are ignored.
        UIRoot root = GetUIRoot();
        
        if (root != null) return root.GetComponent<ModalTopStripDialog>();
        
        return null;
    }

    //////////////////////////////////////////////////////////////////////////////////
    // static methods: show hide
    //////////////////////////////////////////////////////////////////////////////////

    public static
    void SetLayer(int layer)
    {
        UIRoot root = GetUIRoot();
        if (root != null)
        {
            // Only the root's layer changes; the z-index is handled separately by Enable,
            // PromoteDepth and RevertDepth.
            root.Layer = layer;
        }
    }

    public static
    void Enable()
    {
        UIRoot root = GetUIRoot();
        if (root != null)
        {
            // Activating the root and its game object is not enough on its own: the child's
            // z-index is forced back to 100 each time. Enable does not clear the depth stack, so a
            // later RevertDepth can still restore an older depth.
            root.Activate(true);
            root.gameObject.SetActive(true);
            root.Child.ZIndex = requiredZIndex;
        }
    }

    public static
    void Disable()
    {
        UIRoot root = GetUIRoot();
        if (root != null)
        {
            // Only the game object is turned off; the root is not deactivated and the back-button
            // and depth stacks are kept.
            root.gameObject.SetActive(false);
        }
    }

    //////////////////////////////////////////////////////////////////////////////////
    // static methods: show hide additions to deal with z depth and back button
    //////////////////////////////////////////////////////////////////////////////////

    public static
    void SetIgnoreButtons(bool ignore)
    {
        // While set, the Back, Buy Hard Currency, Health, Level and Chat handlers and the Android
        // back key do nothing. The currency tooltip buttons ignore this flag.
        ModalTopStripDialog dialog = GetDialog();
        if (dialog != null)
        {
            dialog.ignoreButtons = ignore;
        }
    }

    public static
    void PromoteDepth(int newDepth)
    {
        // Both the root and the dialog are needed, because the old depth is saved on the dialog
        // while the new depth is written to the root's child.
        UIRoot root = GetUIRoot();
        ModalTopStripDialog dialog = GetDialog();
        if (root != null && dialog != null)
        {
            // Pushes the current depth so RevertDepth can restore it. For example, with depth 100,
            // PromoteDepth(200) leaves the stack as [100] and the depth as 200.
            dialog.stateStackZDepth.Add(root.Child.ZIndex);
            root.Child.ZIndex = newDepth;
        }
    }

    public static
    void RevertDepth()
    {
        UIRoot root = GetUIRoot();
        ModalTopStripDialog dialog = GetDialog();
        if (root != null && dialog != null)
        {
            // When no promotion is pending, the depth falls back to the fixed 100 rather than
            // staying where it is.
            if (dialog.stateStackZDepth.Count > 0)
            {
                // Pop is given the last index, so depths come back in reverse order of the
                // PromoteDepth calls that saved them.
                root.Child.ZIndex = dialog.stateStackZDepth.Pop(dialog.stateStackZDepth.Count - 1);
            }
            else
            {
                root.Child.ZIndex = requiredZIndex;
            }
        }
    }

    public static
    void ShowBackButton(Action<UIControl> onClick = null)
    {
        ModalTopStripDialog dialog = GetDialog();
        if (dialog != null)
        {
            // The previous active flag and handler are pushed together. HideBackButton pops both,
            // and it checks the count of this stack alone, so the two lists must stay the same
            // length.
            dialog.stateStackIsBackActive.Add(dialog.backButtonIsActive);
            dialog.stateStackBackHandler.Add(dialog.onClickBackButton);
            // Visibility is set explicitly because Start leaves the back button Hidden. The
            // buy-hard-currency button is turned off while back is shown.
            dialog.buttonBack.SetActive(true);
            dialog.buttonBack.SetVisibility(UIElement.VisibilityType.Visible);
            dialog.buttonBuyHardCurrency.SetActive(false);
            // A null handler is valid: OnButtonBack then transitions to the previous menu mode.
            dialog.onClickBackButton = onClick;
            dialog.backButtonIsActive = true;
        }
    }

    public static
    void HideBackButton()
    {
        ModalTopStripDialog dialog = GetDialog();
        if (dialog != null)
        {
            if (dialog.stateStackIsBackActive.Count > 0)
            {
                // Restores the state from before the matching ShowBackButton. For example, two
                // nested Show calls followed by one Hide leave the first handler active and the
                // back button still visible.
                dialog.backButtonIsActive = dialog.stateStackIsBackActive.Pop(dialog.stateStackIsBackActive.Count - 1);
                if (dialog.backButtonIsActive)
                {
                    dialog.buttonBack.SetActive(true);
                    dialog.buttonBuyHardCurrency.SetActive(false);
                }
                else
                {
                    dialog.buttonBack.SetActive(false);
                    dialog.buttonBuyHardCurrency.SetActive(true);
                }
                // The handler is popped in the same step as the flag, which keeps the two stacks
                // in step.
                dialog.onClickBackButton = dialog.stateStackBackHandler.Pop(dialog.stateStackBackHandler.Count - 1);
            }
            else
            {
                // With nothing to pop, the strip falls back to its default: back hidden, buy
                // button shown, no handler.
                dialog.buttonBack.SetActive(false);
                dialog.buttonBuyHardCurrency.SetActive(true);
                dialog.onClickBackButton = null;
                dialog.backButtonIsActive = false;
            }
        }
    }

    // XXX Needed so tutorials can track when the back button is activated
    public static
    UIButton GetUIBackButton()
    {
        ModalTopStripDialog dialog = GetDialog();
        if (dialog != null)
        {
            // The wrapped UIButton itself is returned, not the XUIButton.
            return dialog.buttonBack.GetUIButton();
        }
        return null;
    }

    //////////////////////////////////////////////////////////////////////////////////
    // static methods: getters
    //////////////////////////////////////////////////////////////////////////////////

    // XXX Tutorial passes the game object to a UITutorialArrow component and now that's in UIElement I can return the UIElement, wheras  it was UIButton before.
    // may cause problems in the future
    public static
    GameObject GetCashRootObject()
    {
        ModalTopStripDialog dialog = GetDialog();
        if (dialog != null)
        {
            // Returns the soft-currency image element's game object rather than the currency
            // button.
            return dialog.uiElementSoftCurrency.gameObject;
        }
        return null;
    }

    public static
    UIElement GetCashButton()
    {
        ModalTopStripDialog dialog = GetDialog();
        if (dialog != null)
        {
            // Returns the soft-currency image element, even though the method name says button.
            return dialog.uiElementSoftCurrency;
        }
        return null;
    }

    public static
    UIElement GetChatButton()
    {
        ModalTopStripDialog dialog = GetDialog();
        if (dialog != null)
        {
            // Unlike the cash getter, this one returns the chat UIButton.
            return dialog.buttonChat.GetUIButton();
        }
        return null;
    }

    public static
    GameObject GetGoldRootObject()
    {
        ModalTopStripDialog dialog = GetDialog();
        if (dialog != null)
        {
            // Returns the hard-currency image element's game object.
            return dialog.uiElementHardCurrency.gameObject;
        }
        return null;
    }


    public static
    GameObject GetTokenRootObject()
    {
        ModalTopStripDialog dialog = GetDialog();
        if(dialog != null)
        {
            // Returns the token-currency image element's game object.
            return dialog.uiElementTokenCurrency.gameObject;
        }
        return null;
    }

    // XXX used by tutorial as a look at
    public static
    GameObject GetLevelRootObject()
    {
        ModalTopStripDialog dialog = GetDialog();
        if (dialog != null)
        {
            // Returns the level number text block's game object.
            return dialog.uiTextBlockLevelIndex.gameObject;
        }
        return null;
    }

    public static
    void DelayUpdateUntil(DateTime time)
    {
        ModalTopStripDialog dialog = GetDialog();
        if (dialog != null)
        {
            // Update compares this against DateTime.Now each frame. While it lies in the future,
            // health, level and currency animation and the promotion rollover stop. The reward
            // check, cash bar, PvP grid and chat updates keep running.
            dialog.delayUpdateUntil = time;
        }
    }

    public static
    void DelayUpdateFor(TimeSpan span)
    {
        // Uses local wall-clock time, the same clock Update compares against.
        DelayUpdateUntil(DateTime.Now + span);
    }

    public static
    void SuspendUpdate()
    {
        DelayUpdateUntil(DateTime.Now + timeSpanSuspendDuration);
    }

    public static
    void ResumeUpdate()
    {
        // Setting the time to now means the next Update is no longer delayed.
        DelayUpdateUntil(DateTime.Now);
    }

    public static
    void OnBeginBootFlow()
    {
        // Clearing the have-flags and nulling the tweens makes the next Populate seed everything
        // from the profile again, so values from a previous session do not animate into the new
        // one.
        haveLastShownHealth = false;
        lastShownNormalisedHealth = 0;
        haveLastShownLevelAndXP = false;
        lastShownLevel = 0;
        lastShownNormalisedXP = 0;

        shownValueCash = null;
        shownValueGold = null;
        shownValueToken = null;
        shownValueTrophy = null;
    }

    //////////////////////////////////////////////////////////////////////////////////
    // public methods
    //////////////////////////////////////////////////////////////////////////////////

    public static
    void HandleAndroidBackButton()
    {
        ModalTopStripDialog dialog = GetDialog();
        // Does nothing while buttons are ignored or while the back button is not enabled.
        if (dialog != null && !dialog.ignoreButtons)
        {
            if (dialog.buttonBack.IsEnabled())
            {
                UIButton backButton = dialog.buttonBack.GetUIButton();
                // If the back button is enabled but not actually on screen, the key opens the quit
                // dialog instead of pressing back.
                if (backButton != null && backButton.gameObject.activeInHierarchy && backButton.GetIsVisibleInHierarchy())
                {
                    dialog.OnButtonBack(dialog.buttonBack.GetUIButton());
                }
                else
                {
                    ModalQuitDialog dialogQuit = ModalQuitDialog.FindDialogObject("UIRoot:QuitDialog");
                    // The quit dialog is shown only if it is found and its camera can be set for
                    // the current primary menu scene.
                    if (dialogQuit != null && dialogQuit.SetDialogCamera(MenuController.CurrentPrimaryMenuScene()))
                    {
                        dialogQuit.InvokeDialog();
                    }
                }
            }
        }
    }

    //////////////////////////////////////////////////////////////////////////////////
    // private fields
    //////////////////////////////////////////////////////////////////////////////////

    private UIRoot              uiDialogRoot           = null;
    /// <summary>
    /// All of these are found by child name in Start, so renaming an object in the hierarchy leaves
    /// the field null.
    /// </summary>
    private UIImage             uiImageHealthBar       = null;
    private UITextBlock         uiTextBlockLevelIndex  = null;
    private UIImage             uiImageLevelBar        = null;
    private UIElement           uiElementSoftCurrency  = null;
    private UIElement           uiElementHardCurrency  = null;
    private UIElement           uiElementTokenCurrency = null;
    private UIElement           uiElementTrophyCurrency= null;
    private UITextBlock         uiTextBlockSoftCurrency= null;
    private UITextBlock         uiTextBlockHardCurrency= null;
    private UITextBlock         uiTextBlockTokenCurrency = null;
    private UITextBlock         uiTextBlockTrophyCurrency = null;
    private UIBorder            uiBorderSoftCurrencyProgressValue = null;
    /// <summary>
    /// Wraps the cash-cap grid. Its range is reset to 0 to the cash cap on every Update.
    /// </summary>
    private XUIProgressBar      progressSoftCurrency   = new XUIProgressBar();
    private UIGrid              uiGridTokensAndTrophies= null;

    /// <summary>
    /// Each wrapper is bound to its UIButton and click handler in Start. The four currency wrappers
    /// also get hold handlers.
    /// </summary>
    private XUIButton buttonBack                    = new XUIButton();
    private XUIButton buttonBuyHardCurrency         = new XUIButton();
    private XUIButton buttonChat                    = new XUIButton();
    private XUIButton buttonHardCurrency            = new XUIButton();
    private XUIButton buttonHealth                  = new XUIButton();
    private XUIButton buttonLevel                   = new XUIButton();
    private XUIButton buttonSoftCurrency            = new XUIButton();
    private XUIButton buttonTokenCurrency           = new XUIButton();
    private XUIButton buttonTrophyCurrency          = new XUIButton();

    /// <summary>
    /// Fetched from the currency buttons' game objects. Setting Time back to 0 replays the counter
    /// animation.
    /// </summary>
    private ZALVATIA.TimelineController timelineHardCurrency = null;
    private ZALVATIA.TimelineController timelineSoftCurrency = null;
    private ZALVATIA.TimelineController timelineTokenCurrency = null;
    private ZALVATIA.TimelineController timelineTrophyCurrency = null;


    private NotificationIcon                        chatNotificationIcon = null;

    /// <summary>
    /// The current back handler and active flag. The three lists below are the saved states for
    /// nested Show/Hide and Promote/Revert calls.
    /// </summary>
    private Action<UIControl>                       onClickBackButton       = null;
    private bool                                    backButtonIsActive      = false;
    private List<int>                               stateStackZDepth        = new List<int>();
    private List<bool>                              stateStackIsBackActive  = new List<bool>();
    private List<Action<UIControl>>                 stateStackBackHandler   = new List<Action<UIControl>>();
    /// <summary>
    /// Set when the player has reached a promotion level and the rank animation must wait until the
    /// shown level catches up. While set, the level-reward check in Update is skipped.
    /// </summary>
    private bool                                    showLevelPromotionRewardsOnRollover = false;
    private bool                                    ignoreButtons           = false;
    /// <summary>
    /// Set for the whole of OnButtonChat, so a call that arrives while the handler is still running
    /// returns at once.
    /// </summary>
    private bool                                    processingChatButton    = false; // Localy added property to guard against double activation.

    /// <summary>
    /// Starts at the moment of construction, so updates are not delayed at first.
    /// </summary>
    private DateTime                                delayUpdateUntil        = DateTime.Now;

    /// <summary>
    /// The cash-bar border blends between these two colours while cash is at or above the cap.
    /// </summary>
    private Color                                   cashBarNormalColor      = new Color(44f / 255, 84f / 255, 63f / 255); // FromColour(colorDarkGreyBlue)
    private Color                                   cashBarPulseColor       = new Color(1f, 0.25f, 0.25f); // from 255,64,64
    /// <summary>
    /// Accumulates time while cash is capped. It is not reset when cash falls below the cap, so the
    /// next pulse carries on from where the last one stopped.
    /// </summary>
    private float                                   pulseTimer              = 0f;
    private Color                                   tweenColor              = default(Color);

    //////////////////////////////////////////////////////////////////////////////////
    // private methods: MonoBehaviour
    //////////////////////////////////////////////////////////////////////////////////

    void Start()
    {
        // The dialog's own UIRoot, which is not necessarily the one GetUIRoot finds through the
        // MenuController.
        uiDialogRoot = GetComponent<UIRoot>();

        uiImageHealthBar                        = Helper.FindInChildren<UIImage>(       gameObject, "Image: Health Bar");
        uiTextBlockLevelIndex                   = Helper.FindInChildren<UITextBlock>(   gameObject, "TextBlock: Level Index");
        uiImageLevelBar                         = Helper.FindInChildren<UIImage>(       gameObject, "Image: Level Bar");
        uiElementSoftCurrency                   = Helper.FindInChildren<UIElement>(     gameObject, "Image: Soft Currency");
        uiElementHardCurrency                   = Helper.FindInChildren<UIElement>(     gameObject, "Image: Hard Currency");
        uiElementTokenCurrency                  = Helper.FindInChildren<UIElement>(     gameObject, "Image: Token Currency");
        uiElementTrophyCurrency                 = Helper.FindInChildren<UIElement>(     gameObject, "Image: Trophy Currency");
        uiTextBlockSoftCurrency                 = Helper.FindInChildren<UITextBlock>(   gameObject, "TextBlock: Soft Currency");
        uiTextBlockHardCurrency                 = Helper.FindInChildren<UITextBlock>(   gameObject, "TextBlock: Hard Currency");
        uiTextBlockTokenCurrency                = Helper.FindInChildren<UITextBlock>(   gameObject, "TextBlock: Token Currency");
        uiTextBlockTrophyCurrency               = Helper.FindInChildren<UITextBlock>(   gameObject, "TextBlock: Trophy Currency");

        // The cash bar is bound to its grid with text off. Its placeholder range and values are
        // overwritten by Populate at the end of Start.
        UIElement uiElementSoftCurrencyProgress = Helper.FindInChildren<UIElement>(     gameObject, "Grid: Soft Currency Progress");
        progressSoftCurrency.Bind(uiElementSoftCurrencyProgress);
        progressSoftCurrency.ShowText(false);
        progressSoftCurrency.SetRange(0, 1);
        progressSoftCurrency.SetValues(0.5f, 1);
        // The border is looked up under the bar's Value child; Update tints it to show that cash
        // is capped.
        uiBorderSoftCurrencyProgressValue       = Helper.FindInChildren<UIBorder>(      Helper.FindInChildren(uiElementSoftCurrencyProgress.gameObject, "Value"), "Border");
        uiGridTokensAndTrophies                 = Helper.FindInChildren<UIGrid>(        gameObject, "Grid: TokensAndTrophies");

        buttonBack          .Bind(Helper.FindInChildren<UIButton>(gameObject, "Button: Back"            ), OnButtonBack,          XUIButton.StateType.AnimateBorderColours);
        buttonBuyHardCurrency.Bind(Helper.FindInChildren<UIButton>(gameObject, "Button: Buy Hard Currency"), OnButtonBuyHardCurrency, XUIButton.StateType.AnimateBorderColours);
        buttonChat          .Bind(Helper.FindInChildren<UIButton>(gameObject, "Button: Chat"            ), OnButtonChat         , XUIButton.StateType.AnimateBorderColours);
        // The four currency buttons pass an extra true to Bind, unlike the other five buttons.
        buttonHardCurrency  .Bind(Helper.FindInChildren<UIButton>(gameObject, "Button: Hard Currency"   ), OnButtonHardCurrency , XUIButton.StateType.AnimateBorderColours, true);
        buttonHealth        .Bind(Helper.FindInChildren<UIButton>(gameObject, "Button: Health"          ), OnButtonHealth       , XUIButton.StateType.AnimateBorderColours);
        buttonLevel         .Bind(Helper.FindInChildren<UIButton>(gameObject, "Button: Level"           ), OnButtonLevel        , XUIButton.StateType.AnimateBorderColours);
        buttonSoftCurrency  .Bind(Helper.FindInChildren<UIButton>(gameObject, "Button: Soft Currency"   ), OnButtonSoftCurrency , XUIButton.StateType.AnimateBorderColours, true);
        buttonTokenCurrency .Bind(Helper.FindInChildren<UIButton>(gameObject, "Button: Token Currency"  ), OnButtonTokenCurrency, XUIButton.StateType.AnimateBorderColours, true);
        buttonTrophyCurrency.Bind(Helper.FindInChildren<UIButton>(gameObject, "Button: Trophy Currency" ), OnButtonTrophyCurrency, XUIButton.StateType.AnimateBorderColours, true);
        buttonHardCurrency  .SetHoldEventHandler(OnButtonHoldHardCurrency);
        buttonSoftCurrency  .SetHoldEventHandler(OnButtonHoldSoftCurrency);
        buttonTokenCurrency .SetHoldEventHandler(OnButtonHoldTokenCurrency);
        buttonTrophyCurrency.SetHoldEventHandler(OnButtonHoldTrophyCurrency);
        // Called after every Bind and every hold handler has been set up.
        buttonBack          .InstallEventHandlers();
        buttonBuyHardCurrency.InstallEventHandlers();
        buttonChat          .InstallEventHandlers();
        buttonHardCurrency  .InstallEventHandlers();
        buttonHealth        .InstallEventHandlers();
        buttonLevel         .InstallEventHandlers();
        buttonSoftCurrency  .InstallEventHandlers();
        buttonTokenCurrency .InstallEventHandlers();
        buttonTrophyCurrency.InstallEventHandlers();
        // These are looked up after binding, because GetUIButton returns the UIButton that Bind
        // attached.
        timelineHardCurrency   = buttonHardCurrency  .GetUIButton().GetComponent<ZALVATIA.TimelineController>();
        timelineSoftCurrency   = buttonSoftCurrency  .GetUIButton().GetComponent<ZALVATIA.TimelineController>();
        timelineTokenCurrency  = buttonTokenCurrency .GetUIButton().GetComponent<ZALVATIA.TimelineController>();
        timelineTrophyCurrency = buttonTrophyCurrency.GetUIButton().GetComponent<ZALVATIA.TimelineController>();

        UIElement uiElementChatNotificationIcon = Helper.FindInChildren<UIElement>(this.gameObject, "Grid: Chat NIcon");
        // Only the element is supplied; the other two arguments are null.
        chatNotificationIcon = new NotificationIcon(uiElementChatNotificationIcon, null, null);

        // explicity call the back button hide so as not to interfere with the state stack on screen change.
        buttonBack.SetVisibility(UIElement.VisibilityType.Hidden);
        // Cleared here so that a new instance does not start in the waiting state of the promotion
        // flow.
        showLevelPromotionRewardsOnRollover = false;
        Populate();
    }

    private
    void Populate()
    {

        // Seeds the shown health only once per boot flow, so a rebuilt dialog continues from the
        // static values instead of jumping to the profile's.
        if (!haveLastShownHealth)
        {
            lastShownNormalisedHealth = MenuMode_Helpers.GetNormalisedHealth();
            haveLastShownHealth = true;
        }

        if (!haveLastShownLevelAndXP)
        {
            lastShownLevel = PlayerPromotionData.GetLevel();
            lastShownNormalisedXP = PlayerPromotionData.GetNormalisedLevelProgress();
            haveLastShownLevelAndXP = true;
        }

        if (shownValueCash == null)
        {
            // A tween created here starts at the current amount, so no count-up is played for what
            // is already owned.
            shownValueCash = new TweenIntValue(MonoSingletonAuto<ProfileManager>.Instance.Cash(), "Hud/IncrementCash");
        }
        if (shownValueGold == null)
        {
            shownValueGold = new TweenIntValue(MonoSingletonAuto<ProfileManager>.Instance.Gold(), "Hud/IncrementGold");
        }
        if (shownValueToken == null)
        {
            shownValueToken = new TweenIntValue(MonoSingletonAuto<ProfileManager>.Instance.Token());
        }
        if (shownValueTrophy == null)
        {
            shownValueTrophy = new TweenIntValue(MonoSingletonAuto<ProfileManager>.Instance.Trophies());
        }

        uiImageHealthBar.FillAmount = lastShownNormalisedHealth;
        // The shown value, not the target, sets the fill and tint, so the bar matches what the
        // animation has reached.
        uiImageHealthBar.TintColour = (lastShownNormalisedHealth < 0.99f) ? colorHealthBar : colorHealthBarFull;

        uiTextBlockLevelIndex.Text = string.Format("{0}", lastShownLevel);
        uiImageLevelBar.FillAmount = lastShownNormalisedXP;
        // The level bar's colour follows the rank derived from the shown level.
        int rank = MenuMode_Helpers.GetRank(lastShownLevel);
        uiImageLevelBar.TintColour = MenuMode_Helpers.GetRankColor(rank);

        // WorkingValue rounds the tween's float, so the first text matches the starting amount.
        uiTextBlockSoftCurrency.Text = string.Format("{0}", shownValueCash.WorkingValue());
        uiTextBlockHardCurrency.Text = string.Format("{0}", shownValueGold.WorkingValue());
        uiTextBlockTokenCurrency.Text = string.Format("{0}", shownValueToken.WorkingValue());
        uiTextBlockTrophyCurrency.Text = string.Format("{0}", shownValueTrophy.WorkingValue());

        // Sets the cash bar from the real cash amount, not the tweened count.
        int cashCap = MonoSingletonAuto<ProfileManager>.Instance.CalulateCashCap();
        progressSoftCurrency.SetRange(0, cashCap);
        progressSoftCurrency.SetValue(MonoSingletonAuto<ProfileManager>.Instance.Cash());
        progressSoftCurrency.Update();

        // Runs one pass of the per-frame logic at once, so the strip is correct before the first
        // frame draws. Unity still calls Update every frame as well.
        Update();
    }

    //////////////////////////////////////////////////////////////////////////////////
    // private methods: Update supporting methods
    //////////////////////////////////////////////////////////////////////////////////
    public
    void Update()
    {
        // Do these updates as much as possible

        float targetHealth = MenuMode_Helpers.GetNormalisedHealth();

        // Don't update the header until these conditions are met
        bool canUpdate = true;
        // Gates only the animated parts. These modes either run their own animation or have no
        // valid profile data to show.
        switch (MenuController.GetMode())
        {
            case MenuController.MenuModes.rewards:
            case MenuController.MenuModes.levelUpAnimation:
            case MenuController.MenuModes.exit:
            case MenuController.MenuModes.debug:
            case MenuController.MenuModes.noMode:
            case MenuController.MenuModes.boot:
                canUpdate = false;
                break;

            default:
                break;
        }

        // If the current mode is none of theses modes (i.e. it's in an unknown mode)
        if (MenuController.GetMode() == MenuController.MenuModes.noMode)
        {
            canUpdate = false;
        }

        // attributes and promotion mode
        if (MenuController.GetMode() == MenuController.MenuModes.attributes &&
            MenuMode_Attributes.currentMode == MenuMode_Attributes.Mode.Promotion)
        {
            canUpdate = false;
        }

        //If can update header/topstrip - store it as Bool until the end
        bool canUpdatePostLevelUpCheck = canUpdate;

        // Don't update anything until this time
        if (delayUpdateUntil > DateTime.Now)
        {
            canUpdate = false;
        }

        /************************************************************************************************/
        /* Contains checks to see if need to give player promotion Rewards, this is called here so it is always checking regrdless of Can Update or not */
        /************************************************************************************************/
        if (canUpdatePostLevelUpCheck == true && (MenuController.GetMode() == MenuController.MenuModes.mainMenu || MenuController.GetMode() == MenuController.MenuModes.jobs))
        {
            // Check for UI root, because it checks and will reward card only when the player screen is mainmenu/jobs mode.
            if (UIRoot.IsModalActive() == false 
                && MonoSingletonAuto<TutorialEventManager>.Instance.IsActive("upgradeWeapon") == false 
                && showLevelPromotionRewardsOnRollover == false)
            {
                // LastXPReward is converted to a level. If that level is below the current one,
                // rewards are owed. For example, last rewarded at level 4 and now at level 6 gives
                // an OnLevelUp with Level 5 and TargetLevel 6.
                int LevelReward_ExpectedLevel = MonoSingletonAuto<ProfileManager>.Instance.GetProfile().LastXPReward;
                int LevelReward_CurrentLevel = PlayerPromotionData.GetLevel(LevelReward_ExpectedLevel);

                // Checking for no. of levels rewarded from server (This step may not be necessary)
                if (LevelReward_CurrentLevel < PlayerPromotionData.GetLevel())
                {
                    // A promotion level needs the card-reward flow, so it waits for the shown
                    // level to roll over instead of asking the server now.
                    if (PlayerPromotionData.GetIsPromotionLevel(PlayerPromotionData.GetLevel()) == true)
                    {
                        // A negative duration is passed; the wait dialog is dismissed later by the
                        // rollover code or when the shop opens.
                        UIHelper.ShowServerWaitDialog(-1.0f);  // wait dialog until the rank animation is presented

                        // Server gives no. (from huge list), of Promotions are possible, wait till  you show the level animation
                        // so you can batch them each promotion has to animated, by giving them as stack and showing them one by one,
                        // so inorder to get rid of those stacked requests we want to pass them at a sinle go!!(so handled this scenario in MenuMode_LevelUpAnimation)
                        showLevelPromotionRewardsOnRollover = true;
                    }
                    else
                    {
                        UIHelper.ShowServerWaitDialog(-1.0f);  // wait dialog until the rank animation is presented

                        // Post the Rewards to the player as just a resource gain from level up.
                        MonoSingletonAuto<ProfileManager>.Instance.RequestCheckXPReward
                        (
                            delegate(bool errorOccurred)
                            {
                                // The callback closes the wait dialog whether the request
                                // succeeded or failed.
                                UIHelper.DismissServerWaitDialog();

                                if (errorOccurred == false)
                                {
                                    LevelUpEventArgs lvArgs = new LevelUpEventArgs();
                                    // Captured from this frame, so the event starts one level
                                    // after the last rewarded level.
                                    lvArgs.Level = LevelReward_CurrentLevel + 1;
                                    lvArgs.TargetLevel = PlayerPromotionData.GetLevel();
                                    EventManager.BroadcastEvent("OnLevelUp", null, lvArgs);
                                }
                                else
                                {
                                    ServerErrorHandler.ProcessServerError();
                                }
                            }
                        );
                    }

                    // Let's notify the OfferManager that we just levelled up. Hopefully it will show an offer
                    // if the conditions are valid. Also trigger the dialog if red numbers are pressed.
                    MonoSingletonAuto<OfferManager>.Instance.OnTriggerPointEvent(OfferManager.triggerPointEventID_LevelUpPlayer);
                    // Each report passes the current level as the progress value and 10, 25, 50 or
                    // 100 as its target.
                    MonoSingletonAuto<GooglePlaySingleton>.Instance.ReportAchievementProgress("achievementReachLevel10", PlayerPromotionData.GetLevel(), 10);
                    MonoSingletonAuto<GooglePlaySingleton>.Instance.ReportAchievementProgress("achievementReachLevel25", PlayerPromotionData.GetLevel(), 25);
                    MonoSingletonAuto<GooglePlaySingleton>.Instance.ReportAchievementProgress("achievementReachLevel50", PlayerPromotionData.GetLevel(), 50);
                    MonoSingletonAuto<GooglePlaySingleton>.Instance.ReportAchievementProgress("achievementReachLevel100", PlayerPromotionData.GetLevel(), 100);
                }
            }
        }

        /*******************************************************************************/

        // if have to show level along with shop, wait for shopdialog (it may be on the way)
        if (showLevelPromotionRewardsOnRollover == true)
        {
            // If the shop opens while a promotion is pending, the pending flow is dropped and the
            // wait dialog is closed.
            ModalShopDialog shopModalShopDialog = ModalShopDialog.FindDialogObject("UIRoot:ShopDialog");
            if (shopModalShopDialog != null && shopModalShopDialog.gameObject.activeInHierarchy)
            {
                showLevelPromotionRewardsOnRollover = false;
                UIHelper.DismissServerWaitDialog();
            }
        }

        if (canUpdate)
        {
            if (haveLastShownHealth)
            {
                // Eases at 0.5 per second in either direction and clamps at the target. For
                // example, going from 0.2 to 0.8 takes 1.2 seconds.
                if (lastShownNormalisedHealth != targetHealth)
                {
                    if (lastShownNormalisedHealth < targetHealth)
                    {
                        lastShownNormalisedHealth += Time.deltaTime * 0.5f;
                        if (lastShownNormalisedHealth > targetHealth)
                        {
                            lastShownNormalisedHealth = targetHealth;
                        }
                    }
                    else
                    {
                        lastShownNormalisedHealth -= Time.deltaTime * 0.5f;
                        if (lastShownNormalisedHealth < targetHealth)
                        {
                            lastShownNormalisedHealth = targetHealth;
                        }
                    }

                    uiImageHealthBar.FillAmount = lastShownNormalisedHealth;
                    uiImageHealthBar.TintColour = (lastShownNormalisedHealth < 0.99f) ? colorHealthBar : colorHealthBarFull;
                }
            }

            if (haveLastShownLevelAndXP)
            {
                // Get current level and progress
                float currentLevelProgress = PlayerPromotionData.GetNormalisedLevelProgress();

                // Below expects at least one update to occur before level up!
                if (lastShownLevel < PlayerPromotionData.GetLevel())
                {
                    lastShownNormalisedXP += Time.deltaTime * 0.5f;
                    if (lastShownNormalisedXP > 1.0f)
                    {
                        lastShownNormalisedXP = 0.0f;
                        ++lastShownLevel;
                    }

                    uiTextBlockLevelIndex.Text = string.Format("{0}", lastShownLevel);
                    uiImageLevelBar.FillAmount = lastShownNormalisedXP;
                    int rank = MenuMode_Helpers.GetRank(lastShownLevel);
                    uiImageLevelBar.TintColour = MenuMode_Helpers.GetRankColor(rank);
                }
                // Check if XP has changed since last tick
                else if (lastShownNormalisedXP < currentLevelProgress)
                {
                    lastShownNormalisedXP += Time.deltaTime * 0.5f;
                    if (lastShownNormalisedXP > currentLevelProgress)
                    {
                        // The leaderboard is posted only on the frame the shown XP reaches its
                        // target.
                        lastShownNormalisedXP = currentLevelProgress;
                        //player levelling up also updates the xp in leaderboard
                        PostXPToLeaderboard();
                    }

                    uiTextBlockLevelIndex.Text = string.Format("{0}", lastShownLevel);
                    uiImageLevelBar.FillAmount = lastShownNormalisedXP;
                    int rank = MenuMode_Helpers.GetRank(lastShownLevel);
                    uiImageLevelBar.TintColour = MenuMode_Helpers.GetRankColor(rank);
                }

            }

            // TweenIntValue.Update returns true only while a counter is moving, so the text is
            // rewritten only on those frames.
            if (shownValueCash.Update(Time.deltaTime, MonoSingletonAuto<ProfileManager>.Instance.Cash()))
            {
                uiTextBlockSoftCurrency.Text = string.Format("{0}", shownValueCash.WorkingValue());
                // Replays the counter animation only when counting up and only once the previous
                // replay has run past the minimum time.
                if (shownValueCash.WorkingValue() < MonoSingletonAuto<ProfileManager>.Instance.Cash())
                {
                    if (timelineSoftCurrency.Time > currencyAnimationMinResetTime)
                    {
                        timelineSoftCurrency.Time = 0;
                    }
                }
            }
            if (shownValueGold.Update(Time.deltaTime, MonoSingletonAuto<ProfileManager>.Instance.Gold()))
            {
                uiTextBlockHardCurrency.Text = string.Format("{0}", shownValueGold.WorkingValue());
                if (shownValueGold.WorkingValue() < MonoSingletonAuto<ProfileManager>.Instance.Gold())
                {
                    if (timelineHardCurrency.Time > currencyAnimationMinResetTime)
                    {
                        timelineHardCurrency.Time = 0;
                    }
                }
            }
            if (shownValueToken.Update(Time.deltaTime, MonoSingletonAuto<ProfileManager>.Instance.Token()))
            {
                uiTextBlockTokenCurrency.Text = string.Format("{0}", shownValueToken.WorkingValue());
                if (shownValueToken.WorkingValue() < MonoSingletonAuto<ProfileManager>.Instance.Token())
                {
                    if (timelineTokenCurrency.Time > currencyAnimationMinResetTime)
                    {
                        timelineTokenCurrency.Time = 0;
                    }
                }
            }
            if (shownValueTrophy.Update(Time.deltaTime, MonoSingletonAuto<ProfileManager>.Instance.Trophies()))
            {
                uiTextBlockTrophyCurrency.Text = string.Format("{0}", shownValueTrophy.WorkingValue());
                if (shownValueTrophy.WorkingValue() < MonoSingletonAuto<ProfileManager>.Instance.Trophies())
                {
                    if (timelineTrophyCurrency.Time > currencyAnimationMinResetTime)
                    {
                        timelineTrophyCurrency.Time = 0;
                    }
                }
            }

            // The promotion flow starts only once the XP animation has shown the player reaching
            // the current level.
            if (showLevelPromotionRewardsOnRollover && haveLastShownLevelAndXP)
            {
                if (lastShownLevel == PlayerPromotionData.GetLevel())
                {
                    showLevelPromotionRewardsOnRollover = false;

                    // show promtion rewards
                    //read this as - i received a reward

                    //create card helper to get reward cards
                    RewardCardHelper rewardCardHelper = new RewardCardHelper();

                    // take snapshot of cards, for changed cards check.
                    MonoSingletonAuto<ProfileManager>.Instance.SnapshotCards();
                    // Read before the request, because a successful reply is expected to move
                    // LastXPReward forward.
                    int promotionStartLevel = PlayerPromotionData.GetLevel(MonoSingletonAuto<ProfileManager>.Instance.GetProfile().LastXPReward);

                    MonoSingletonAuto<ProfileManager>.Instance.RequestCheckXPReward
                    (
                        delegate(bool errorOccurred)
                        {
                            UIHelper.DismissServerWaitDialog();

                            if (errorOccurred == false)
                            {
                                //get rewards if any
                                List<MetaCard> rewards = rewardCardHelper.GatherRewards();
                                // if have rewards, show animation
                                if (rewards != null && rewards.Count > 0)
                                {
                                    MenuController.TransitionToMode(MenuController.MenuModes.levelUpAnimation);
                                    LevelUpEventArgs lvArgs = new LevelUpEventArgs();
                                    lvArgs.Level = promotionStartLevel + 1;
                                    lvArgs.TargetLevel = PlayerPromotionData.GetLevel();
                                    EventManager.BroadcastEvent("OnLevelUp", null, lvArgs);
                                }
                            }
                            else
                            {
                                ServerErrorHandler.ProcessServerError();
                            }
                        }
                    );
                }
            }

        }

        // Runs every frame even when canUpdate is false, so the cap bar and its pulse never stop.
        int cashCap = MonoSingletonAuto<ProfileManager>.Instance.CalulateCashCap();
        progressSoftCurrency.SetRange(0, cashCap);
        progressSoftCurrency.SetValues(MonoSingletonAuto<ProfileManager>.Instance.Cash(), cashCap);

        // A cap of 0 or below never counts as reached.
        if (MonoSingletonAuto<ProfileManager>.Instance.Cash() >= cashCap && cashCap > 0)
        {
            // Flag that the user has max cash
            TutorialDialog.DoFirstMaxCash();

            // Tween the border
            const float halfPeriod = 1;
            pulseTimer += Time.deltaTime;
            // Folds the timer into a triangle wave from 0 to 1 and back over two seconds. At
            // pulseTimer 1.5, the remainder 1.5 folds to 0.5, an even mix. At 0 the pulse colour
            // shows; at 1 the normal colour shows.
            float pulseTier = pulseTimer % (halfPeriod * 2);
            if (pulseTier > halfPeriod)
            {
                pulseTier = (halfPeriod * 2) - pulseTier;
            }
            tweenColor.r = cashBarNormalColor.r * pulseTier + cashBarPulseColor.r * (1f - pulseTier);
            tweenColor.g = cashBarNormalColor.g * pulseTier + cashBarPulseColor.g * (1f - pulseTier);
            tweenColor.b = cashBarNormalColor.b * pulseTier + cashBarPulseColor.b * (1f - pulseTier);
            tweenColor.a = 1f;
            uiBorderSoftCurrencyProgressValue.Colour = tweenColor;
        }
        else
        {
            // Default the color
            uiBorderSoftCurrencyProgressValue.Colour = cashBarNormalColor;
        }

        progressSoftCurrency.Update();

        // toggle token and trophy grid based on if pvp is available, you want it toggle regardless of updating or not
        // this section introduces bug if pvp gets locked when dialog up,  the token currency layout wont be updated till the next time reset is called, never mind!!!
        if (uiGridTokensAndTrophies.ColumnDefinitions != null && uiGridTokensAndTrophies.ColumnDefinitions.Count == 2)
        {
            if (MonoSingletonAuto<PVPManager>.Instance.PVPIsPlayable())
            {
                // is playable but not showing, add trophies as main currency
                if (uiGridTokensAndTrophies.ColumnDefinitions[1].Width.Value == 0)
                {
                    List<UIGridColumn> uiGridColumns = new List<UIGridColumn>();
                    UIGridColumn uiGridColumn0 = new UIGridColumn();
                    UIGridColumn uiGridColumn1 = new UIGridColumn();
                    uiGridColumn0.Width = new UIGridLength(1, UIGridUnitType.Star);
                    uiGridColumn1.Width = new UIGridLength(1, UIGridUnitType.Star);
                    uiGridColumns.Add(uiGridColumn0);
                    uiGridColumns.Add(uiGridColumn1);
                    uiGridTokensAndTrophies.ColumnDefinitions = uiGridColumns;
                }
            }
            else
            {
                // currently showing pvp but hide it now
                if (uiGridTokensAndTrophies.ColumnDefinitions[1].Width.Value == 1)
                {
                    List<UIGridColumn> uiGridColumns = new List<UIGridColumn>();
                    UIGridColumn uiGridColumn0 = new UIGridColumn();
                    UIGridColumn uiGridColumn1 = new UIGridColumn();
                    uiGridColumn0.Width = new UIGridLength(1, UIGridUnitType.Star);
                    uiGridColumn1.Width = new UIGridLength(0, UIGridUnitType.Star);
                    uiGridColumns.Add(uiGridColumn0);
                    uiGridColumns.Add(uiGridColumn1);
                    uiGridTokensAndTrophies.ColumnDefinitions = uiGridColumns;
                }
            }
        }


        // The icon is refreshed every frame from the chat managers' pending state or the debug
        // flag.
        chatNotificationIcon.Update(ModalTopStripDialog.hasPendingChat() || debugShowNotificationIcon);

        // this call has to come here to focus on the health button before showing the dialog raised by health button
        // states that are collapse until level 2, will show arrow when lifting after level 2, till then you ll have to lift before level 2 for the first time to show arrow 
        if (UITutorialArrowHelpers.GetFocusOn_TopStrip() == true)
        {
            // Keeps the tutorial arrow on the health button while the top strip has tutorial
            // focus.
            UITutorialArrow.Track(buttonHealth.GetUIButton(), UITutorialArrow.Position.Right, UITutorialArrow.ZTrack.Relative, 10);
        }

        // chat manager update runs regardless of whether we are updating this modal or not
        MonoSingletonAuto<ChatCartelManager>.Instance.Update();
        MonoSingletonAuto<ChatInboxManager>.Instance.Update();
        NotifyIcon_CartelMissions.Update();
    }


    public static
    bool hasPendingChat()
    {
        // True if either the cartel chat or the inbox has something pending.
        return MonoSingletonAuto<ChatCartelManager>.Instance.GetHasPending() || MonoSingletonAuto<ChatInboxManager>.Instance.GetHasPending();
    }

    public static
    bool hasPendingInbox()
    {
        return MonoSingletonAuto<ChatInboxManager>.Instance.GetHasPending();
    }

    //////////////////////////////////////////////////////////////////////////////////
    // private methods: control event handling
    //////////////////////////////////////////////////////////////////////////////////

    private
    void OnButtonBack(UIControl uiControl)
    {
        // The Android back key also routes here through HandleAndroidBackButton.
        if (ignoreButtons)
        {
            return ;
        }

        // With no handler pushed by ShowBackButton, back simply returns to the previous menu mode.
        if (onClickBackButton != null)
        {
            onClickBackButton(uiControl);
        }
        else
        {
            MenuController.TransitionToPreviousMode();
        }
    }

    private
    void OnButtonChat(UIControl control)
    {
        // Guard against double activation (doing one action or the other).
        if (processingChatButton)
        {
            return;
        }
        processingChatButton = true;

        if (ignoreButtons)
        {
            processingChatButton = false;
            return ;
        }

        // Chat is blocked while the shop, the tutorial page mode, the VIP or Beat the Bank
        // dialogs, an active tutorial, or any of the listed tutorial steps are showing.
        ModalShopDialog shopModalDialog = ModalShopDialog.FindDialogObject("UIRoot:ShopDialog");
        if(shopModalDialog != null && shopModalDialog.gameObject.activeInHierarchy)
        {
            processingChatButton = false;
            return;
        }

        switch (MenuController.GetMode())
        {
            case MenuController.MenuModes.tutorialPage:
                processingChatButton = false;
                return;
            default:
                break;
        }

        if (ModalVIPDialog.isActive())
        {
            processingChatButton = false;
            return;
        }

        if (ModalBeatTheBankDialog.isActive())
        {
            processingChatButton = false;
            return;
        }

        if (TutorialDialog.IsActiveCheap()) // There were crash after starting a tut and leaving it, tutorial state was active so chat state was disabled. 
        {
            processingChatButton = false;
            return;
        }

        switch (UITutorialArrowHelpers.tutorialType)
        {
            case UITutorialArrowHelpers.TutorialType.SelectHomeState_EnterName:
            case UITutorialArrowHelpers.TutorialType.SelectHomeState_ChooseCharacter:
            case UITutorialArrowHelpers.TutorialType.SelectHomeState_ChooseState:
            case UITutorialArrowHelpers.TutorialType.SelectHomeState_ChooseStateMapClicked:
            case UITutorialArrowHelpers.TutorialType.BuildMobBank_Intro:
            case UITutorialArrowHelpers.TutorialType.BuildMobBank_UnlockState:
            case UITutorialArrowHelpers.TutorialType.BuildMobBank_SelectPlot:
            case UITutorialArrowHelpers.TutorialType.BuildMobBank_SelectMobBankBlueprint:
            case UITutorialArrowHelpers.TutorialType.BuildMobBank_SelectInstantBuild:
                processingChatButton = false;
                return;
        }

        // About : Level Ilevel-63-3: If player lift the chat button in chat-tut2 state, chatToggle component for toggling was not removed, it was not removed as tutorial was hiden by chatMode Hide
        //                            where it checks if it have pending request , cleanup. It is safe to leave chat tutorial from chat mode.
        //                            however If player opens its health or level dialog from chat.

        if (MenuController.GetMode() == MenuController.MenuModes.chat)
        {
            //  Dismiss any dialog that would be opened if you had clicked the button normally.
            bool capturetouch = false;
            ModalHealthDialog modalHealthDialog = ModalHealthDialog.FindDialogObject("UI");
            if (modalHealthDialog != null && modalHealthDialog.gameObject.activeInHierarchy)
            {
                ModalHealthDialog.DismissDialog("UI");
                capturetouch = true;
            }

            ModalLevelDialog modalLevelDialog = ModalLevelDialog.FindDialogObject("UI");
            if (modalLevelDialog != null && modalLevelDialog.gameObject.activeInHierarchy)
            {
                ModalLevelDialog.DismissDialog("UI");
                capturetouch = true;
            }

            if(!capturetouch)
            {
                MenuController.TransitionToPreviousMode();
            }
        }
        else
        {
            // The main menu's lists are closed before chat is shown.
            if (MenuController.GetMode() == MenuController.MenuModes.mainMenu)
            {
                (MonoSingleton<MenuController>.Instance.RawLogicMode(MenuController.MenuModes.mainMenu) as MenuMode_MainMenu).CloseLists();
            }

            MenuMode_Chat.Show();
        }
        processingChatButton = false;
    }

    private
    void OnButtonHoldHardCurrency(UIControl control)
    {
        // The hold handlers only refresh the pressed button's border colour; the tooltip comes
        // from the click handler.
        buttonHardCurrency.RefreshBorderColour();
    }

    private
    void OnButtonHardCurrency(UIControl control)
    {
        ModalToolTipDialog.ShowTip(control, TextManager.Msg("TOPSTRIP_GoldHelp_Desc"));
    }

    private
    void OnButtonHoldSoftCurrency(UIControl control)
    {
        buttonSoftCurrency.RefreshBorderColour();
    }

    private
    void OnButtonSoftCurrency(UIControl control)
    {
        string tutMessage = TextManager.Msg("TOPSTRIP_CashHelp_Desc");
        tutMessage += "\n\n";
        // The cap is worked out when the button is pressed and written over the <CASHCAP> token in
        // the second message.
        tutMessage += TextManager.Msg("TOPSTRIP_CashHelp_Desc_part2").Replace("<CASHCAP>", MonoSingletonAuto<ProfileManager>.Instance.CalulateCashCap().ToString());

        ModalToolTipDialog.ShowTip(control, tutMessage);
    }

    private
    void OnButtonHoldTokenCurrency(UIControl control)
    {
        buttonTokenCurrency.RefreshBorderColour();
    }

    private
    void OnButtonTokenCurrency(UIControl control)
    {
        ModalToolTipDialog.ShowTip(control, TextManager.Msg("TOPSTRIP_TokenHelp_Desc"));
    }

    private
    void OnButtonHoldTrophyCurrency(UIControl control)
    {
        buttonTrophyCurrency.RefreshBorderColour();
    }

    private
    void OnButtonTrophyCurrency(UIControl control)
    {
        ModalToolTipDialog.ShowTip(control, TextManager.Msg("TOPSTRIP_TrophyHelp_Desc"));
    }

    private
    void OnButtonBuyHardCurrency(UIControl control)
    {
        if (ignoreButtons)
        {
            return ;
        }

        ModalShopDialog dialog = ModalShopDialog.FindDialogObject("UIRoot:ShopDialog");
        if (dialog != null)
        {
            // The shop opens only if its camera can be set. Null action and close handlers are
            // passed.
            if (dialog.SetDialogCamera(MenuController.CurrentPrimaryMenuScene()))
            {
                dialog.SetActionHandler(null, true);
                dialog.SetCloseHandler(null, true);
                dialog.InvokeDialog(false);
            }
        }
    }

    private
    void OnButtonHealth(UIControl uiControl)
    {
        if (ignoreButtons)
        {
            return ;
        }

        ModalShopDialog shopModalDialog = ModalShopDialog.FindDialogObject("UIRoot:ShopDialog");
        if (shopModalDialog != null && shopModalDialog.gameObject.activeInHierarchy)
        {
            return;
        }

        // Health and level dialogs are never open together: opening one closes the other first.
        ModalLevelDialog level = ModalLevelDialog.FindDialogObject("UI");
        if (level != null && level.gameObject.activeInHierarchy)
        {
            ModalLevelDialog.DismissDialog("UI");
        }

        ModalHealthDialog modalDialog = ModalHealthDialog.FindDialogObject("UI");
        if (modalDialog != null)
        {
            // Pressing the button again while the dialog is open closes it, so the button toggles.
            if (modalDialog.gameObject.activeInHierarchy)
            {
                ModalHealthDialog.DismissDialog("UI");
            }
            else
            {
                if (modalDialog.SetDialogCamera(MenuController.CurrentPrimaryMenuScene()))
                {
                    modalDialog.InvokeDialog();
                }
            }
        }
    }

    private
    void OnButtonLevel(UIControl uiControl)
    {
        if (ignoreButtons)
        {
            return ;
        }

        ModalShopDialog shopModalDialog = ModalShopDialog.FindDialogObject("UIRoot:ShopDialog");
        if (shopModalDialog != null && shopModalDialog.gameObject.activeInHierarchy)
        {
            return;
        }

        // This mirrors OnButtonHealth with the two dialogs swapped.
        ModalHealthDialog health = ModalHealthDialog.FindDialogObject("UI");
        if (health != null && health.gameObject.activeInHierarchy)
        {
            ModalHealthDialog.DismissDialog("UI");
        }

        ModalLevelDialog modalDialog = ModalLevelDialog.FindDialogObject("UI");
        if (modalDialog != null)
        {
            if (modalDialog.gameObject.activeInHierarchy)
            {
                ModalLevelDialog.DismissDialog("UI");
            }
            else
            {
                if (modalDialog.SetDialogCamera(MenuController.CurrentPrimaryMenuScene()))
                {
                    modalDialog.InvokeDialog();
                }
            }
        }
    }

    private void PostXPToLeaderboard()
    {
        // Skips posting when the profile says requests cannot be made yet.
        if (!MonoSingletonAuto<ProfileManager>.Instance.SafeToRequest())
        {
            return;
        }

        long gamerXP = MonoSingletonAuto<ProfileManager>.Instance.XP();
        // Zero or negative XP is never reported, and a score is sent only when the platform user
        // is signed in.
        bool isParseXP = gamerXP > 0;
        
        if (isParseXP == true)
        {
            if (MonoSingletonAuto<GooglePlaySingleton>.Instance.IsUserAuthenticated() == true)
            {
                MonoSingletonAuto<GooglePlaySingleton>.Instance.ReportScore(gamerXP, "agbleaderboard1", null);
            }            
        }
    }

    //////////////////////////////////////////////////////////////////////////////////
    // private classes
    //////////////////////////////////////////////////////////////////////////////////

    private sealed
    class TweenIntValue
    {
        /// <summary>
        /// A count shown on screen that chases a changing amount. Each new target is reached in
        /// about one second, since delta is the whole gap per second. Targets that arrive while it
        /// is moving are ignored until it lands.
        /// </summary>
        private bool   isValid   = false;
        private float  current   = 0;
        private int    target    = 0;
        private float  delta     = 0;
        private string incSound  = null;
        private int    prevTarget= 0;

        public
        TweenIntValue(int value, string sound = null)
        {
            // The starting amount is shown at once. target and delta are zero, so the first Update
            // compares against the actual value.
            current = value;
            target = 0;
            delta = 0f;
            incSound = sound;
            isValid = true;
        }

        public
        int WorkingValue()
        {
            // current is a float so that fractional steps add up; the shown integer is rounded.
            return Mathf.RoundToInt(current);
        }

        public
        bool Update(float timeDelta, int actualValue)
        {
            if (isValid)
            {
                // Steps toward the target and clamps when it passes. Returns true on the clamping
                // frame too, so the caller writes the final value.
                if (delta < 0f)
                {
                    current += (delta * timeDelta);
                    if (current < target)
                    {
                        current = target;
                        delta = 0f;
                    }
                    return true;
                }
                else if (delta > 0f)
                {
                    current += (delta * timeDelta);
                    if (current > target)
                    {
                        current = target;
                        delta = 0f;
                    }
                    return true;
                }
                else if (current != actualValue)
                {
                    // A new target only sets delta; this frame returns false and movement starts
                    // on the next call. For example, going from 100 to 160 gives delta 60, so at
                    // 0.5 s per frame the count reads 130, then 160.
                    target = actualValue;
                    delta  = target - current;
                    // The sound plays once per distinct target, so a repeat of the same target
                    // makes no sound.
                    if (target != prevTarget && incSound != null) {
                        Fabric.EventManager.Instance.PostEvent(incSound);
                    }
                    prevTarget = target;
                }
            }
            return false;
        }
    }
}

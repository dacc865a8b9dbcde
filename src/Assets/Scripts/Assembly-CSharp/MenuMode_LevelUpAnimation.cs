/*
 * Plays the promotion screen. Begin shows the new level number, plays the timeline's "In" range
 * and enables the Next button. Pressing Next, the Android back button or calling ForceProgression
 * disables the button and plays "Out". The timeline's "Event:End" event then records analytics and
 * opens the card reward dialog. Closing that dialog opens the attributes screen or goes on toward
 * the main menu.
 */
using System;
using UnityEngine;
using ZALVATIA;

public sealed class MenuMode_LevelUpAnimation : MenuMode
{
    private UITextBlock uiTextBlockNewLevel;
    private UITextBlock uiTextBlockLevelNumber;
    private TimelineController timelineController;
    private XUIButton buttonNext = new XUIButton();
    private string textNewLevel = "You got a promotion";
    public static readonly string modeScene = "MenuScene_LevelUpAnimation";

    public MenuMode_LevelUpAnimation()
    {
    }

    public override void Awake(MenuController menuController)
    {
        base.Awake(menuController);
        GameObject sceneRootNode = MenuController.GetSceneRootNode(modeScene);
        uiTextBlockNewLevel = Helper.FindInChildren<UITextBlock>(sceneRootNode, "TextBlock:NewLevel");
        uiTextBlockLevelNumber = Helper.FindInChildren<UITextBlock>(sceneRootNode, "TextBlock:LevelNumber");
        // The button is bound once in Awake. Begin and End only install and remove its event
        // handlers.
        buttonNext.Bind(Helper.FindInChildren<UIButton>(sceneRootNode, "Collect Button"), new Action<UIControl>(OnButtonNext), XUIButton.StateType.AnimateBorderColours);
        GameObject timelineControllerObject = Helper.FindInChildren(sceneRootNode, "TLC_RewardAnimation");
        timelineController = timelineControllerObject.GetComponent<TimelineController>();
        // The timeline reports its events through this callback, which is where the reward flow
        // starts.
        timelineController.EventCallback = new TimelineController.EventCallbackDelegate(TimelineEventCallback);
    }

    public override void Begin(MenuController menuController, int prevMode)
    {
        base.Begin(menuController, prevMode);
        RegisterEventListeners();
        InitMenuScene(menuController);
        AddButtonHandlers();
        ModalTopStripDialog.Disable();
        ModalBottomStripDialog.Disable();
        MenuController.EnableSkyboxCamera(true);
        MenuController.ForceUIRootUpdate(modeScene);
        // The matching pop in End uses a new delegate for the same method on this instance. C#
        // delegates built that way compare equal.
        MonoSingleton<MenuController>.Instance.PushBackButtonDelegate(new MenuController.BackButtonDelegate(OnAndroidBackButton));
    }

    public override void End(MenuController menuController, int nextMode)
    {
        MonoSingleton<MenuController>.Instance.PopBackButtonDelegate(new MenuController.BackButtonDelegate(OnAndroidBackButton));
        ModalTopStripDialog.Enable();
        ModalBottomStripDialog.Enable();
        RemoveButtonHandlers();
        RemoveEventListeners();
    }

    private void AddButtonHandlers()
    {
        buttonNext.InstallEventHandlers();
    }

    private void RemoveButtonHandlers()
    {
        buttonNext.RemoveEventHandlers();
    }

    private void OnAndroidBackButton()
    {
        // OnButtonNext disables the button, so repeated back presses do nothing once progression
        // has begun.
        if (buttonNext.IsEnabled())
        {
            OnButtonNext(buttonNext.GetUIButton());
        }
    }

    private void OnButtonNext(UIControl control)
    {
        buttonNext.DisableButton();
        timelineController.PlayRange("Out");
    }

    public void ForceProgression()
    {
        if (buttonNext.IsEnabled())
        {
            // Passing null is fine because OnButtonNext never reads its control argument.
            OnButtonNext(null);
        }
    }

    public void PerformOnGUI()
    {
        MenuController.OnGUI_TestDebugMenu(MenuController.MenuModes.mainMenu);
    }

    private void InitMenuScene(MenuController menuController)
    {
        MenuController.DisableAllCameras();
        Camera sceneCamera = MenuController.GetSceneCamera(modeScene);
        sceneCamera.GetComponent<Camera>().enabled = true;
        MenuController.SetUIRootCamera(modeScene);

        uiTextBlockNewLevel.Text = textNewLevel;
        // Gives the bare level number, for example "7" when GetLevel returns 7.
        uiTextBlockLevelNumber.Text = string.Format("{0}", PlayerPromotionData.GetLevel());

        // The button is enabled as soon as "In" starts, so the player can skip ahead to "Out"
        // before the intro finishes.
        timelineController.PlayRange("In");
        buttonNext.EnableButton();
    }

    private TimelineEventCallbackData.ReturnType TimelineEventCallback(TimelineEventCallbackData cbData)
    {
        if (cbData.EventType == 0)
        {
            // Only an event of type 0 named "Event:End" triggers rewards. Every other event falls
            // through to Continue.
            if (cbData.TimelineEvent.name == "Event:End")
            {
                var rewardHelper = new RewardCardHelper();
                var metaCards = rewardHelper.GatherRewards();

                MenuMode_Helpers.RecordAnalyticsForCardReward(metaCards, "level_up", string.Empty);

                // The dialog is shown only if it is found and its camera can be attached to the
                // current primary scene. Only then is OnDismissRewardCards registered as its close
                // action.
                ModalCardRewardDialog rewardDialog = ModalCardRewardDialog.FindDialogObject("UIRoot:CardRewardDialog");
                if (rewardDialog != null)
                {
                    if (rewardDialog.SetDialogCamera(MenuController.CurrentPrimaryMenuScene()))
                    {
                        rewardDialog.InvokeDialog_Generic(metaCards, new Action(OnDismissRewardCards));
                    }
                }
            }
        }

        // Continue is returned for every event, including the one that opened the dialog.
        return TimelineEventCallbackData.ReturnType.Continue;
    }

    private void OnDismissRewardCards()
    {
        // The attributes screen needs at least one unspent point and an attribute below max level.
        bool canAttribute = MonoSingletonAuto<ProfileManager>.Instance.AttributeAny() > 0;
        bool canAttributeLevelUp = !PlayerPromotionData.GetAreAllAttributesAtMaxLevel();
        if (canAttribute && canAttributeLevelUp)
        {
            // While the "useAttributes" tutorial is active, at least 2 points are required. With 1
            // point it falls through to the main menu. With the tutorial inactive, 1 point is
            // enough.
            bool canForceAttribute = MonoSingletonAuto<TutorialEventManager>.Instance.IsActive("useAttributes") && MonoSingletonAuto<ProfileManager>.Instance.AttributeAny() >= 2;
            if (canForceAttribute || !MonoSingletonAuto<TutorialEventManager>.Instance.IsActive("useAttributes"))
            {
                MenuMode_Attributes.ShowFromPromotion();
                return;
            }
        }
        // When the tutorial helper returns true, the main-menu transition is skipped.
        if(!UITutorialArrowHelpers.LaunchTutorialInsteadOfMenuMode(MenuController.MenuModes.mainMenu)) {
          MenuController.TransitionToMode(MenuController.MenuModes.mainMenu);
        } 
    }

    private void RegisterEventListeners()
    {
    }

    private void RemoveEventListeners()
    {
    }

    protected override string[] DoEnumerateScenes()
    {
        return new string[] { modeScene };
    }
}

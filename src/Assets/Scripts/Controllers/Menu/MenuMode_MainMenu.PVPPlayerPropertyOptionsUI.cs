/*
 * Runs two map option panels for PVP: one for an enemy base and one for the player's own safehouse
 * plot. Entering a PVP mission is a coroutine that makes two server requests in turn, pausing each
 * frame until a callback sets a shared flag, and it stops at the first failure or shielded base.
 * The safehouse panel reads the plot record, its building level and the next level's record in
 * Show. It then chooses which option buttons to offer and keeps the shield countdown and resource
 * highlight current in Update. Cancel and finish actions go through a confirm dialog, then a
 * server request, analytics and a closing of the panel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Fabric;
using UnityEngine;

public sealed partial class MenuMode_MainMenu : MenuMode
{
    /// <summary>
    /// Battle-log outcome returned by GetPVPBattleLogState. Success and None share the value 0, so
    /// code can only test for the two Attacked values, which is what Show does.
    /// </summary>
    public enum BattleLogState
    {
        None = 0,
        Success = None, // not attacked, as the _Project piece names it

        Attacked,
        AttackedAndDestroyed,
    }

    public sealed partial class MapUI
    {
        sealed class TouchPanData
        {
            public bool isActive = false;
            public int fingerID;
            public Vector2 initialPosition = Vector2.zero;
            public Vector2 deltaPosition = Vector2.zero;
            public Vector2 lastGoodPosition = Vector2.zero;
        } // class TouchPanData

        sealed class TouchPinchZoomData
        {
            public bool isActive = false;
            public int fingerID_A;
            public int fingerID_B;
            public float lastGoodDistance;
        } // class TouchPinchZoomData

        sealed partial class PVPEnemyPropertyOptionsUI : PropertyOptionsUIBase
        {        
            /// <summary>
            /// Coroutine that enters a PVP mission and then opens the job-cards mode for it. The
            /// UID argument picks the MissionData that is loaded and shown. Control moves in strict
            /// order: the enter request, the shield check, the stage enumeration, then the mode
            /// change.
            /// </summary>
            IEnumerator EnterPVPMission_Async(int baseID, MetaID opponentID, MetaUTF8String opponentName, string UID)
            {
                // Captured by both callbacks below. The coroutine reads them after each yield, so
                // they carry a result from a server callback back into this enumerator.
                bool responseComplete = false;
                bool responseError = false;

                MonoSingletonAuto<MissionManager>.Instance.RequestEnterPVPMission(
                    pvpEnemyBase.InternalID,
                    delegate(bool error)
                {
                    responseComplete = true;
                    responseError = error;
                });

                // Yields one frame at a time until the callback fires. If the callback never runs,
                // the coroutine waits forever.
                while (!responseComplete)
                    yield return null;

                // Each failure exit in this coroutine dismisses the server wait dialog before it
                // yields break.
                if (responseError)
                {
                    UIHelper.DismissServerWaitDialog();

                    ServerErrorHandler.ProcessServerError();
                    yield break;
                }

                // The enter request can succeed and still report that play may not go ahead. In
                // that case the player gets a dialog, nothing further is requested and the mission
                // is not opened.
                if (!MonoSingletonAuto<ProfileManager>.Instance.ProceedPlayStage.GoodToGo)
                {
                    // PVP base was shielded since we viewed it
                    // inform player & reload PVP play stages
                    ModalDialog uiDialog = ModalDialog.FindDialogObject("UIRoot:Dialog");
                    // The notice is shown only when the dialog object exists and can be attached
                    // to the current primary menu scene. Otherwise the coroutine still dismisses
                    // the wait dialog and ends with no message.
                    if (uiDialog != null)
                    {
                        if (uiDialog.SetDialogCamera(MenuController.CurrentPrimaryMenuScene()))
                        {
                            // With null action and close handlers, the dialog only informs.
                            // Closing it triggers nothing in this panel.
                            uiDialog.SetActionHandler(null, true);
                            uiDialog.SetCloseHandler(null, true);
                            
                            uiDialog.InvokeDialogForText(
                                TextManager.Msg("PVP_TITLE_BaseShielded"),
                                TextManager.Msg("PVP_BODY_BaseShielded"),
                                TextManager.Msg("PVP_BTN_BaseShielded"));
                        }
                    }

                    UIHelper.DismissServerWaitDialog();
                    yield break;
                }

                // Plays a spend sound from the cached purchase cost. Gold wins when both are
                // non-zero, and nothing plays when both are zero.
                if (MenuMode_Helpers.cachedPurchaseCost_GoldSpent > 0)
                    Fabric.EventManager.Instance.PostEvent("Hud/SpendGold");
                else if (MenuMode_Helpers.cachedPurchaseCost_CashSpent > 0)
                    Fabric.EventManager.Instance.PostEvent("Hud/Spend");

                MissionData missionData = MonoSingletonAuto<MissionManager>.Instance.Mission(UID);

                // Must be reset before the flag is reused. Otherwise the wait loop below would
                // exit at once on the value left by the first request. responseError needs no
                // reset because the callback always overwrites it.
                responseComplete = false;
                missionData.EnumerateStages(
                    delegate(bool error)
                {
                    responseComplete = true;
                    responseError = error;
                });

                while (!responseComplete)
                    yield return null;

                // A failed stage enumeration ends the coroutine before any mode change, so the
                // job-cards screen never opens with stages that were not loaded.
                if (responseError)
                {
                    UIHelper.DismissServerWaitDialog();

                    ServerErrorHandler.ProcessServerError();
                    yield break;
                }

                // show PVP mission
                MonoSingleton<MenuController>.Instance.RawLogicMode<MenuMode_JobCards>().SetMissionData(missionData, false, true, opponentID, opponentName); // PVP mission
                MenuController.TransitionToMode(MenuController.MenuModes.jobCards);
            }

            /// <summary>
            /// Dismisses the current enemy base so that a new one can be searched for. This happens
            /// only when the base is Active and its timestamp has passed; otherwise the click does
            /// nothing.
            /// </summary>
            void OnClickNewEnemy(UIControl uiControl)
            {
                if (pvpEnemyBase.State == MetaPvPBaseState.Active && pvpEnemyBase.TimeStamp.IsInThePast())
                {
                    UIHelper.ShowServerWaitDialog(-1.0f);
                    // The search border stays visible only while the dismiss request is pending.
                    // Both callback branches hide it again.
                    uiBorderNewEnemySearch.gameObject.SetActive(true);

                    MonoSingletonAuto<ProfileManager>.Instance.RequestPvPDismissBase(pvpEnemyBase.InternalID, delegate(bool errorOccurred)
                    {
                        if (!errorOccurred)
                        {
                            uiBorderNewEnemySearch.gameObject.SetActive(false);
                            UIHelper.DismissServerWaitDialog();

                            // On success this only raises refreshPVPEnemies; the list is not
                            // rebuilt here.
                            refreshPVPEnemies = true;
                        }
                        else
                        {
                            uiBorderNewEnemySearch.gameObject.SetActive(false);
                            UIHelper.DismissServerWaitDialog();
                            ServerErrorHandler.ProcessServerError();
                        }
                    });
                }
            }

            void OnClickViewProfile(UIControl uiControl)
            {
                // Opens the external profile from the enemy base's profile ID, XP and trophy
                // count.
                MenuMode_ProfileExternal.ShowProfileForPlayer(pvpEnemyBase.ProfileID, pvpEnemyBase.XP, pvpEnemyBase.Trophies);
            }
        } // class PVPEnemyPropertyOptionsUI

        /// <summary>
        /// Option panel for the player's own safehouse plot. Bind must run once before Show, Update
        /// and CloseUI, because those use the text blocks and buttons it looks up.
        /// </summary>
        sealed class PVPPlayerPropertyOptionsUI : PropertyOptionsUIBase
        {
            /// <summary>
            /// Fixed plot index. Every plot lookup, skip, cancel, finish and upgrade call in this
            /// panel uses it, so they all act on the same plot.
            /// </summary>
            readonly int stateIndex = 48;
            
            XUIButton buttonMenu = new XUIButton();
            XUIButton buttonOption1 = new XUIButton();
            XUIButton buttonOption2 = new XUIButton();
            XUIButton buttonOption3 = new XUIButton();
            XUIButton buttonOption4 = new XUIButton();
            XUIButton buttonOption5 = new XUIButton();
            XUIButton buttonOption6 = new XUIButton();
            XUIButton buttonOption7 = new XUIButton();

            UITextBlock uiTextBlockLevel;
            UITextBlock uiTextBlockShield;
            UITextBlock uiTextBlockTrophyCount;

            StateUIData stateUIData;

            /// <summary>
            /// Plot record read again on each Show. The cancel and finish handlers read its upgrade
            /// start and end times, so they depend on Show having set it.
            /// </summary>
            MetaPlot plotData;
            MapPlotBuildings.Info buildingInfo;
            /// <summary>
            /// Record for ExternalID + 1, the next level. It is null when no such record exists,
            /// and then the upgrade option is hidden.
            /// </summary>
            MapPlotBuildings.Info upgradedBuildingInfo;

            int cachedCostToSkipBuild;
            /// <summary>
            /// Computed in OnClickFinishBuild and read later by OnClickDoFinishBuild. The dialog
            /// must open before the purchase runs, or a stale amount would be charged and logged.
            /// </summary>
            int onClickFinishBuild_GoldAmount;

            /// <summary>
            /// Finds the three text blocks and eight buttons by child name under the root. The
            /// seven option buttons are bound with no click handler here; Show gives each visible
            /// one its handler through ShowButton.
            /// </summary>
            public void Bind(GameObject goRoot)
            {            
                base.Bind(goRoot);
                
                uiTextBlockLevel        = Helper.FindInChildren<UITextBlock>(this.goRoot, "TextBlock:SafehouseLevel");
                uiTextBlockShield       = Helper.FindInChildren<UITextBlock>(this.goRoot, "TextBlock:SafehouseShield");
                uiTextBlockTrophyCount  = Helper.FindInChildren<UITextBlock>(this.goRoot, "TextBlock: Trophy Count");

                buttonMenu.Bind(Helper.FindInChildren<UIButton>(this.goRoot, "Button: Menu"), OnClickMenu, XUIButton.StateType.AnimateBorderColours);
                buttonMenu.InstallEventHandlers();

                buttonOption1.Bind(Helper.FindInChildren<UIButton>(this.goRoot, "Button: PropertyOption1"), null, XUIButton.StateType.AnimateBorderColours);
                buttonOption2.Bind(Helper.FindInChildren<UIButton>(this.goRoot, "Button: PropertyOption2"), null, XUIButton.StateType.AnimateBorderColours);
                buttonOption3.Bind(Helper.FindInChildren<UIButton>(this.goRoot, "Button: PropertyOption3"), null, XUIButton.StateType.AnimateBorderColours);
                buttonOption4.Bind(Helper.FindInChildren<UIButton>(this.goRoot, "Button: PropertyOption4"), null, XUIButton.StateType.AnimateBorderColours);
                buttonOption5.Bind(Helper.FindInChildren<UIButton>(this.goRoot, "Button: PropertyOption5"), null, XUIButton.StateType.AnimateBorderColours);
                buttonOption6.Bind(Helper.FindInChildren<UIButton>(this.goRoot, "Button: PropertyOption6"), null, XUIButton.StateType.AnimateBorderColours);
                buttonOption7.Bind(Helper.FindInChildren<UIButton>(this.goRoot, "Button: PropertyOption7"), null, XUIButton.StateType.AnimateBorderColours);

                buttonOption1.InstallEventHandlers();
                buttonOption2.InstallEventHandlers();
                buttonOption3.InstallEventHandlers();
                buttonOption4.InstallEventHandlers();
                buttonOption5.InstallEventHandlers();
                buttonOption6.InstallEventHandlers();
                buttonOption7.InstallEventHandlers();

                // Deactivates the root at the end, so the panel stays hidden until Show runs.
                this.goRoot.SetActive(false);
            }

            /// <summary>
            /// Shows either the battle log or this panel, never both. An unseen attack takes
            /// priority, and the panel is built only when there is none.
            /// </summary>
            public void Show(StateUIData data)
            {
                // A second Show while the panel is open does nothing, so the state and buttons set
                // up earlier are kept.
                if (isActive)
                    return;

            ServerTime lastBattleReportViewTime;
            BattleLogState pvpBattleState = MenuMode_MainMenu.GetPVPBattleLogState(out lastBattleReportViewTime);
                // An Attacked or AttackedAndDestroyed state marks the log as shown and closes this
                // panel. It then opens the battle-log mode from the last report view time instead
                // of showing options.
                if (pvpBattleState == BattleLogState.Attacked || pvpBattleState == BattleLogState.AttackedAndDestroyed)
                {
                    MenuMode_MainMenu.DoneShowPVPBattleLog();

                    CloseUI();
                    MenuMode_PVPBattleLog.viewFrom = lastBattleReportViewTime;
                    MenuController.TransitionToMode(MenuController.MenuModes.pvpBattleLog);
                }
                else 
                {
                    if(UITutorialArrowHelpers.tutorialType == UITutorialArrowHelpers.TutorialType.PVPMexico_Safehouse)
                    {
                        TutorialDialog.DoPVPMexico_Safehouse();
                    }

                    this.stateUIData = data;

                    // Both records are cleared first, so a missing plot or building cannot leave
                    // values from an earlier Show.
                    buildingInfo = upgradedBuildingInfo = null;

                    this.plotData = PlayerMapManager.GetPlotData(stateIndex);
                    if (this.plotData != null)
                    {
                        this.buildingInfo = MapPlotBuildings.GetFromExternalID(this.plotData.ExternalID);

                        if (this.buildingInfo != null)
                        {
                            // Looked up only when the current level has a record, because the next
                            // level is found by adding 1 to the same ExternalID.
                            this.upgradedBuildingInfo = MapPlotBuildings.GetFromExternalID(this.plotData.ExternalID + 1);
                        }
                    }

                    // Trophy count is read once per Show. The shield text, by contrast, is
                    // refreshed again on every Update.
                    uiTextBlockTrophyCount.Text = MonoSingletonAuto<ProfileManager>.Instance.Trophies().ToString();

                    SetShieldText();

                    uiTextBlockLevel.Text = TextManager.Msg("MAPOPTIONS_PVPPlayer_SubTitle").Replace("<LEVEL>", buildingInfo.level.ToString());

                    // PVP based options
                    if (this.plotData.TimeTillUpgrade.IsInThePast())
                    {
                        // Reached when the upgrade time is in the past, so no build is running.
                        // Option1 is then the upgrade button if a next level exists, and option2
                        // is hidden.
                        if (upgradedBuildingInfo != null) // upgradable
                        {
                            ShowButton(buttonOption1, "MAPOPTIONS_PVPEnemy_ButtonText_UpgradeSafehouse", "PVP_Upgrade_Safehouse", colourCircleGreen, OnClickUpgradeSafehouse);
                        }
                        else // not upgradable
                        {
                            HideButton(buttonOption1);
                        }

                        HideButton(buttonOption2);
                    }
                    else // upgrading atm
                    {
                        // While a build is running, option1 becomes cancel and option2 becomes
                        // finish. This replaces the upgrade button.
                        ShowButton(buttonOption1, "MAPOPTIONS_ButtonText_Cancel", "ButtonIcons_MapCancel", colourCircleRed, OnClickCancelBuild);
                        ShowButton(buttonOption2, "MAPOPTIONS_ButtonText_Finish", "ButtonIcons_MapFinish", colourCircleGreen, OnClickFinishBuild);

                        // Overwrites the level text set above. For example, a plot whose record
                        // already holds level 3 shows level 2 until the build completes.
                        uiTextBlockLevel.Text = TextManager.Msg("MAPOPTIONS_PVPPlayer_SubTitle").Replace("<LEVEL>", (buildingInfo.level - 1).ToString()); // we are building from the safehouseLevel we have and not the intended one
                    }

                    // Options 3 to 6 are the same in both upgrade states.
                    ShowButton(buttonOption3, "MAPOPTIONS_PVPEnemy_ButtonText_UpgradeDefences", "PVP_Upgrade_Defenders", colourCircleGreen, OnClickUpgradeDefences);
                    ShowButton(buttonOption4, "MAPOPTIONS_PVPEnemy_ButtonText_AssignDefenders", "PVP_Assign_Defenders", colourCircleGreen, OnClickAssignDefenders);
                    ShowButton(buttonOption5, "MAPOPTIONS_PVPEnemy_ButtonText_TestDefences", "PVP_Test_Defenders", colourCircleGreen, OnClickTestDefences);
                    ShowButton(buttonOption6, "MAPOPTIONS_PVPEnemy_ButtonText_Protect", "PVP_Protect", colourCircleGreen, OnClickProtect);
                    HideButton(buttonOption7); // unused

                    List<MetaPvPBattleLog> pvpBattleLog = MonoSingletonAuto<ProfileManager>.Instance.PvpBattleLog;
                    // The menu button, which opens the battle log, is enabled only when the
                    // profile has at least one battle-log entry. A null or empty log disables it.
                    buttonMenu.EnableButton(pvpBattleLog != null && pvpBattleLog.Count > 0);

                    ShowUI();
                }
            }

            /// <summary>
            /// Builds the shield countdown from the shield end time minus one hour, measured
            /// against server time. For example, a shield ending 3h from now shows 2h. A shield
            /// ending in 50 minutes gives a negative span, so the text is empty.
            /// </summary>
            void SetShieldText()
            {
                // The text stays empty when there is no PVP data or less than one second remains.
                // Either way, the text block is cleared rather than left with an old value.
                string shieldText = string.Empty;

                if (MonoSingletonAuto<ProfileManager>.Instance.PvpData != null)
                {
                    DateTime evalShieldTimestamp = MonoSingletonAuto<ProfileManager>.Instance.PvpData.ShieldTime.Time() - TimeSpan.FromHours(1.0); // must be at least 1h
                    TimeSpan evalShield = evalShieldTimestamp - MonoSingletonAuto<ProfileManager>.Instance.GetServerTime();
                    if (evalShield.TotalSeconds >= 1.0)
                    {
                        shieldText = TextManager.Msg("MAPOPTIONS_PVPPlayer_Shield").Replace("<TIME>", MenuMode_Helpers.FormatTime(evalShield));
                    }
                }

                uiTextBlockShield.Text = shieldText;
            }

            /// <summary>
            /// The base update runs before the isActive check. The highlight and shield refresh run
            /// only while the panel is open, and the shield refresh each frame keeps the countdown
            /// moving.
            /// </summary>
            public override void Update()
            {
                base.Update();
                if (!isActive)
                    return;

                if (stateUIData != null)
                {
                    UpdateHighlight(stateUIData.resourceItem.buildingMaterial, stateUIData.resourceItem.uiIconImage);
                }

                SetShieldText();
            }

            /// <summary>
            /// Closing twice is harmless because of the isActive guard. The highlight reset undoes
            /// the highlight Update applies to the same resource item.
            /// </summary>
            public override void CloseUI()
            {
                if (!isActive)
                    return;

                base.CloseUI();

                ResetHighlight(stateUIData.resourceItem.buildingMaterial, stateUIData.resourceItem.uiIconImage);
            }

            /// <summary>
            /// The menu button is restored before the base shutdown runs.
            /// </summary>
            public override void Shutdown()
            {
                buttonMenu.RestoreToOriginal();
                base.Shutdown();
            }

            /// <summary>
            /// True when any of the eight buttons, the menu button included, is in the Pressed
            /// state.
            /// </summary>
            public bool IsButtonPressed()
            {
                bool pressed =
                    buttonMenu.GetUIButton().State == UIControl.StateType.Pressed ||
                    buttonOption1.GetUIButton().State == UIControl.StateType.Pressed ||
                    buttonOption2.GetUIButton().State == UIControl.StateType.Pressed ||
                    buttonOption3.GetUIButton().State == UIControl.StateType.Pressed ||
                    buttonOption4.GetUIButton().State == UIControl.StateType.Pressed ||
                    buttonOption5.GetUIButton().State == UIControl.StateType.Pressed ||
                    buttonOption6.GetUIButton().State == UIControl.StateType.Pressed ||
                    buttonOption7.GetUIButton().State == UIControl.StateType.Pressed;

                return pressed;
            }

            /// <summary>
            /// Closes the panel, then opens the battle log from the last view time. The returned
            /// state is ignored, and unlike Show this path does not call DoneShowPVPBattleLog.
            /// </summary>
            void OnClickMenu(UIControl uiControl) // menu
            {
                CloseUI();

                ServerTime lastBattleReportViewTime;
                MenuMode_MainMenu.GetPVPBattleLogState(out lastBattleReportViewTime);
                MenuMode_PVPBattleLog.viewFrom = lastBattleReportViewTime;
                MenuController.TransitionToMode(MenuController.MenuModes.pvpBattleLog);
            }

            /// <summary>
            /// The panel closes before either outcome. The player then gets the upgrade details or
            /// a denial dialog.
            /// </summary>
            void OnClickUpgradeSafehouse(UIControl uiControl)
            {
                CloseUI();

                int mansionLevel = PlayerMapManager.GetMansionLevel();
                // Compares the mansion level against the next level's minLevel. For example, with
                // minLevel 5 a mansion at level 4 gets the denial dialog with 5 filled in, while
                // level 5 or above may upgrade.
                bool canUpgrade = mansionLevel >= upgradedBuildingInfo.minLevel;

                if (canUpgrade)
                {
                    PropertyCardDefinition cardBase = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitionFromFriendlyID(buildingInfo.neededCard) as PropertyCardDefinition;
                    // The upgrade screen opens only when the needed card resolves to a
                    // PropertyCardDefinition. If the cast fails, nothing is shown.
                    if (cardBase != null)
                    {
                        MenuMode_PropertyDetails.ShowForUpgrade(stateIndex, cardBase, buildingInfo, upgradedBuildingInfo);
                    }
                }
                else
                {
                    ModalDialog uiDialog = ModalDialog.FindDialogObject("UIRoot:Dialog");
                    if (uiDialog != null)
                    {
                        if (uiDialog.SetDialogCamera(MenuController.CurrentPrimaryMenuScene()))
                        {
                            uiDialog.SetActionHandler(null, true);
                            uiDialog.SetCloseHandler(null, true);

                            uiDialog.InvokeDialogForText(
                                TextManager.Msg("MAPOPTIONS_UpgradeDenied_Title"),
                                TextManager.Msg("MAPOPTIONS_UpgradeDenied_Desc").Replace("<VALUE>", upgradedBuildingInfo.minLevel.ToString()),
                                TextManager.Msg("MAPOPTIONS_UpgradeDenied_Action"));
                        }
                    }
                }


                // Runs after either branch, so the tutorial step follows both the upgrade screen
                // and the denial dialog.
                if (MonoSingletonAuto<TutorialEventManager>.Instance.IsActive("pvpUpgradeSafehouse"))
                {
                    TutorialDialog.PVPUpgradeSafehouse();
                }
            }

            void OnClickUpgradeDefences(UIControl uiControl)
            {
                MenuController.TransitionToMode(MenuController.MenuModes.pvpUpgradeDefences);
            }

            void OnClickAssignDefenders(UIControl uiControl)
            {
                MenuController.TransitionToMode(MenuController.MenuModes.pvpAssignDefenders);
            }

            void OnClickTestDefences(UIControl uiControl)
            {
                MenuMode_Helpers.TestPVPDefences();
            }

            /// <summary>
            /// Opens the shield purchase dialog only when it is found and attached to the current
            /// primary menu scene. This panel stays open.
            /// </summary>
            void OnClickProtect(UIControl uiControl)
            {
                ModalPVPPurchaseShieldDialog uiDialog = ModalPVPPurchaseShieldDialog.FindDialogObject("UI");
                if (uiDialog != null)
                {
                    if (uiDialog.SetDialogCamera(MenuController.CurrentPrimaryMenuScene()))
                    {
                        uiDialog.InvokeDialog();
                    }
                }
            }

            void OnClickDoSkipBuildTimeAnalytics(AnalyticsDataManager.ItemPurchaseErrorCodes errorCode)
            {
                string analyticsErrorStr = (errorCode == AnalyticsDataManager.ItemPurchaseErrorCodes.Rejected) ? MonoSingletonAuto<ServerDataManager>.Instance.GetErrorString() : string.Empty;

                MonoSingletonAuto<AnalyticsDataManager>.Instance.PlayerPurchasesItem(errorCode, analyticsErrorStr, "Map_Skip_Build", string.Empty, 1, MenuMode_Helpers.cachedPurchaseCost_CashSpent, MenuMode_Helpers.cachedPurchaseCost_GoldSpent, 0);
            }

            void OnClickDoSkipBuildTime(UIControl uiControl)
            {
                ModalTopStripDialog.SuspendUpdate();

                MenuMode_Helpers.AttemptPurchaseWithCash(cachedCostToSkipBuild, delegate(bool purchaseCancelled)
                {
                    if (!purchaseCancelled)
                    {
                        UIHelper.ShowServerWaitDialog(-1.0f);

                        MonoSingletonAuto<AnalyticsDataManager>.Instance.PrepareForEvents();
                        MonoSingletonAuto<ProfileManager>.Instance.RequestPlotSkipBuild(stateIndex, delegate(bool errorOccurred)
                        {
                            UIHelper.DismissServerWaitDialog();
                            ModalTopStripDialog.ResumeUpdate();

                            if (!errorOccurred)
                            {
                                refreshResourceIcons = true;
                                OnClickDoSkipBuildTimeAnalytics(AnalyticsDataManager.ItemPurchaseErrorCodes.Ok);

                                CloseUI();
                            }
                            else
                            {
                                OnClickDoSkipBuildTimeAnalytics(AnalyticsDataManager.ItemPurchaseErrorCodes.Rejected);

                                ServerErrorHandler.ProcessServerError();
                            }
                        });
                    }
                    else
                    {
                        OnClickDoSkipBuildTimeAnalytics(AnalyticsDataManager.ItemPurchaseErrorCodes.Cancelled);
                        ModalTopStripDialog.ResumeUpdate();
                    }
                });
            }

            void OnClickSkipBuildTime(UIControl uiControl)
            {
                cachedCostToSkipBuild = Mathf.CeilToInt((float)buildingInfo.GetAdjustedBuildTime().TotalSeconds * 0.05f * MetaConstsManager.metaConsts.architectSecondsToCash);
                
                if (cachedCostToSkipBuild > 0)
                {
                    ModalDialog uiDialog = ModalDialog.FindDialogObject("UIRoot:Dialog");
                    if (uiDialog != null)
                    {
                        if (uiDialog.SetDialogCamera(MenuController.CurrentPrimaryMenuScene()))
                        {
                            uiDialog.SetActionHandler(OnClickDoSkipBuildTime, true);
                            uiDialog.SetCloseHandler(null, true);

                            uiDialog.InvokeDialogForSoftCurrency(
                                TextManager.Msg("MAPOPTIONS_SkipBuildTime_Title"),
                                TextManager.Msg("MAPOPTIONS_SkipBuildTime_Desc"),
                                cachedCostToSkipBuild);
                        }
                    }
                }
            }

            /// <summary>
            /// Action handler for the cancel confirmation dialog. It sends the cancel request and,
            /// on success, logs an Abort build action and closes the panel.
            /// </summary>
            void OnClickDoCancelBuild(UIControl uiControl)
            {
                UIHelper.ShowServerWaitDialog(-1.0f);

                // For analytics
                MonoSingletonAuto<AnalyticsDataManager>.Instance.PrepareForEvents();
                // Both spans are taken before the request, so analytics records the build as it
                // was before the cancel. For example, a build started 30 minutes ago with a 2h
                // total gives 2h duration and 30 minutes elapsed.
                TimeSpan tsBuildDuration = this.plotData.TimeTillUpgrade.Time() - this.plotData.TimeStartedUpgrade.Time();
                TimeSpan tsBuildElapsed = this.plotData.TimeStartedUpgrade.SpanFromServer();

                MonoSingletonAuto<ProfileManager>.Instance.RequestPlotCancelBuild(stateIndex, delegate(bool errorOccurred)
                {
                    UIHelper.DismissServerWaitDialog();

                    if (!errorOccurred)
                    {
                        // Abort is logged only when the server accepts the cancel. A failure goes
                        // to the server error handler with no analytics.
                        MonoSingletonAuto<AnalyticsDataManager>.Instance.PlayerInitiatesBuildAction(AnalyticsDataManager.BuildActions.Abort, buildingInfo.neededCard, buildingInfo.level, tsBuildElapsed, tsBuildDuration, 0, 0);
                        refreshResourceIcons = true;
                        CloseUI();
                    }
                    else
                    {
                        ServerErrorHandler.ProcessServerError();
                    }
                });
            }

            /// <summary>
            /// Asks for confirmation and runs OnClickDoCancelBuild only through the dialog's
            /// action.
            /// </summary>
            void OnClickCancelBuild(UIControl uiControl)
            {
                ModalDialog uiDialog = ModalDialog.FindDialogObject("UIRoot:Dialog");
                if (uiDialog != null)
                {
                    if (uiDialog.SetDialogCamera(MenuController.CurrentPrimaryMenuScene()))
                    {
                        uiDialog.SetActionHandler(OnClickDoCancelBuild, true);
                        uiDialog.SetCloseHandler(null, true);

                        // The refund value is a percentage: buildCancelRefund times 100, rounded.
                        // For example, 0.5 shows as 50.
                        uiDialog.InvokeDialogForText(
                            TextManager.Msg("MAPOPTIONS_Cancel_Title"),
                            TextManager.Msg("MAPOPTIONS_Cancel_Desc").Replace("<VALUE>", Mathf.RoundToInt(MetaConstsManager.metaConsts.buildCancelRefund * 100.00f).ToString()),
                            TextManager.Msg("MAPOPTIONS_Cancel_Action"));
                    }
                }
            }

            /// <summary>
            /// Charges onClickFinishBuild_GoldAmount and then asks the server to finish the build.
            /// A cancelled purchase logs Cancelled and closes the panel without a request.
            /// </summary>
            void OnClickDoFinishBuild(UIControl uiControl)
            {
                MenuMode_Helpers.AttemptPurchaseWithGold(onClickFinishBuild_GoldAmount, delegate(bool purchaseCancelled)
                {
                    if (!purchaseCancelled)
                    {
                        UIHelper.ShowServerWaitDialog(-1.0f);

                        // For analytics
                        MonoSingletonAuto<AnalyticsDataManager>.Instance.PrepareForEvents();
                        // As with cancel, duration and elapsed time are taken before the finish
                        // request changes the plot.
                        TimeSpan tsBuildDuration = this.plotData.TimeTillUpgrade.Time() - this.plotData.TimeStartedUpgrade.Time();
                        TimeSpan tsBuildElapsed = this.plotData.TimeStartedUpgrade.SpanFromServer();

                        MonoSingletonAuto<ProfileManager>.Instance.RequestPlotFinishBuild(stateIndex, delegate(bool errorOccurred)
                        {
                            UIHelper.DismissServerWaitDialog();

                            if (!errorOccurred)
                            {
                                refreshResourceIcons = true;

                                // On success, cash and gold spend come from the cached purchase
                                // cost, and a Skip build action is logged with the gold amount. On
                                // a rejection the purchase is logged instead, with the server
                                // error string.
                                MonoSingletonAuto<AnalyticsDataManager>.Instance.SpendCash(MenuMode_Helpers.cachedPurchaseCost_CashSpent);
                                MonoSingletonAuto<AnalyticsDataManager>.Instance.SpendGold(MenuMode_Helpers.cachedPurchaseCost_GoldSpent);
                                MonoSingletonAuto<AnalyticsDataManager>.Instance.PlayerInitiatesBuildAction(AnalyticsDataManager.BuildActions.Skip, buildingInfo.neededCard, buildingInfo.level, tsBuildElapsed, tsBuildDuration, 0, onClickFinishBuild_GoldAmount);
                                CloseUI();
                            }
                            else
                            {
                                OnClickDoFinishBuildAnalytics(AnalyticsDataManager.ItemPurchaseErrorCodes.Rejected);
                                ServerErrorHandler.ProcessServerError();
                            }
                        });
                    }
                    else
                    {
                        OnClickDoFinishBuildAnalytics(AnalyticsDataManager.ItemPurchaseErrorCodes.Cancelled);
                        CloseUI();
                    }
                }, null);
            }

            /// <summary>
            /// The server error string is added only for Rejected, and every other code sends an
            /// empty string.
            /// </summary>
            void OnClickDoFinishBuildAnalytics(AnalyticsDataManager.ItemPurchaseErrorCodes errorCode)
            {
                string analyticsErrorStr = (errorCode == AnalyticsDataManager.ItemPurchaseErrorCodes.Rejected) ? MonoSingletonAuto<ServerDataManager>.Instance.GetErrorString() : string.Empty;

                MonoSingletonAuto<AnalyticsDataManager>.Instance.PlayerPurchasesItem(errorCode, analyticsErrorStr, "Map_Finish_Build", string.Empty, 1, MenuMode_Helpers.cachedPurchaseCost_CashSpent, MenuMode_Helpers.cachedPurchaseCost_GoldSpent, 0);
            }

            /// <summary>
            /// Turns the build's remaining time into a gold cost and asks for confirmation. When
            /// the cost is 0 or less, the panel just closes and no dialog or purchase happens.
            /// </summary>
            void OnClickFinishBuild(UIControl uiControl)
            {
                float progress;
                TimeSpan timeLeft;
                PlayerMapManager.GetBuildingProgress(this.plotData, out progress, out timeLeft);

                // Stored in a field, not a local, because OnClickDoFinishBuild runs later from the
                // dialog and reads this same amount.
                onClickFinishBuild_GoldAmount = MetaConstsManager.TimeToGold(timeLeft);

                if (onClickFinishBuild_GoldAmount > 0)
                {
                    ModalDialog uiDialog = ModalDialog.FindDialogObject("UIRoot:Dialog");
                    if (uiDialog != null)
                    {
                        if (uiDialog.SetDialogCamera(MenuController.CurrentPrimaryMenuScene()))
                        {
                            uiDialog.SetActionHandler(OnClickDoFinishBuild, true);
                            uiDialog.SetCloseHandler(null, true);

                            uiDialog.InvokeDialogForHardCurrency(
                                TextManager.Msg("MAPOPTIONS_Finish_Title"),
                                TextManager.Msg("MAPOPTIONS_Finish_Desc"),
                                onClickFinishBuild_GoldAmount);
                        }
                    }
                }
                else
                {
                    CloseUI();
                }
            }

        } // class PVPPlayerPropertyOptionsUI 
    } // class MapUI
}

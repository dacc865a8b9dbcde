/*
 * Drives the options panel for a plot on the player's map, with one set of up to four buttons for
 * a building still under construction and another for one already built. The Show methods look up
 * the plot and building data, fill in the title and level, and assign each button's label, icon,
 * colour and handler. These lookups fill the shared fields that the click handlers read later.
 * Most actions happen in two stages: an OnClick handler computes a cost or text and opens a
 * confirmation dialog, and the dialog's action runs the matching OnClickDo handler. That handler
 * charges the player if needed, sends a server request through ProfileManager, records analytics,
 * and then closes or refreshes the panel.
 */
using System;
using UnityEngine;

/// <summary>
/// Extension of <see cref="MenuMode_MainMenu"/> to show UI for property options.
/// </summary>
public sealed partial class MenuMode_MainMenu : MenuMode {

	public sealed partial class MapUI
	{
		private sealed partial class PropertyOptionsUI : PropertyOptionsUIBase
		{

            // ----------------------------------------------------------------------------
            // DISPLAY OPTIONS FOR BUILDINGS BEING BUILT
            // ----------------------------------------------------------------------------
            public void ShowUIForBuilding(int stateIndex, MenuMode_MainMenu.MapUI.StateUIData stateUIData, bool forceUpdate)
			{

				// forceUpdate lets the skip-build callback redraw the panel while it is still
				// open.
				if (isActive && !forceUpdate) {
					return;
				}

				// These fields are overwritten before the lookups. If the plot or its building is
				// not found, the panel stays as it was but later calls see the new index.
				this.stateIndex = stateIndex;
				this.stateUIData = stateUIData;

				buildingInfo = null;
				upgradedBuildingInfo = null;
				plotData = PlayerMapManager.GetPlotData(stateIndex);
				if (plotData != null) {
					buildingInfo = MapPlotBuildings.GetFromExternalID(plotData.ExternalID);
					if (buildingInfo != null) {

						// A bust plot is one whose construction was interrupted. It changes the
						// level shown, blocks cancelling, and relabels Finish as Reopen.
						bool bust = PlayerMapManager.GetIsBust(plotData);
						string friendlyID = MonoSingletonAuto<CardDefinitionManager>.Instance.CardTitleText(buildingInfo.neededCard);
						string localisedName = MapPlotData.GetLocalisedName(stateIndex);
						uiTextBlockTitle.Text = TextManager.Msg("MAPOPTIONS_Title").Replace("<NAME>", localisedName + " - " + friendlyID);

						// building wont have upgraded yet, so we temporarily set its level below the target
						int buildingLevel = buildingInfo.level;
						// During a pending upgrade, the plot already points to the target level,
						// so one level lower is shown. For example, an upgrade to level 3 shows 2,
						// while a first build at level 1 shows Max(1, 0) = 1.
						bool upgradePending = plotData.TimeTillUpgrade.IsInTheFuture();
						if (upgradePending && !bust) {
							buildingLevel = ZALVATIA.Math.Max(1, buildingLevel - 1);
						}

						uiTextBlockLevel.Text = TextManager.Msg("MAPOPTIONS_Level").Replace("<LEVEL>", buildingLevel.ToString());

						if (PlayerMapManager.GetCanSkipBuildTime(plotData)) {
							ShowButton(buttonOption1, "MAPOPTIONS_ButtonText_Skip", "ButtonIcons_SkipTime", colourCircleGreen, OnClickSkipBuildTime);
						} else {
							HideButton(buttonOption1);
						}

						// if a building is bust, you CAN'T CANCEL IT (build halfway through and player did build cancel)
						if ((buildingInfo.bType == PlayerMapManager.mansionBuildingType && buildingInfo.level == 1) || bust) {
							HideButton(buttonOption2);
						} else {
							ShowButton(buttonOption2, "MAPOPTIONS_ButtonText_Cancel", "ButtonIcons_MapCancel", colourCircleRed, OnClickCancelBuild);
						}

						// Finish and Reopen share the same handler. The bust flag only changes the
						// button label here and the dialog text in OnClickFinishBuild.
						ShowButton(buttonOption3, bust ? "MAPOPTIONS_ButtonText_Reopen" : "MAPOPTIONS_ButtonText_Finish", "ButtonIcons_MapFinish", colourCircleGreen, OnClickFinishBuild);
						ShowButton(buttonOption4, "MAPOPTIONS_ButtonText_Info", "ButtonIcons_MapInfo", colourCircleGreen, OnClickInfoForUpgrading);

						ShowUI();
					}
				}
			}

			// ----------------------------------------------------------------------------
			// DISPLAY OPTIONS FOR BUILDINGS ALREADY BUILT
			// ----------------------------------------------------------------------------
			public void ShowUIForBuilt(int stateIndex, MenuMode_MainMenu.MapUI.StateUIData stateUIData)
			{

				// Unlike ShowUIForBuilding, this method has no force option, so an open panel is
				// never refreshed by it.
				if (isActive) {
					return;
				}

				this.stateIndex = stateIndex;
				this.stateUIData = stateUIData;

				buildingInfo = null;
				upgradedBuildingInfo = null;
				plotData = PlayerMapManager.GetPlotData(stateIndex);
				if (plotData != null) {
					buildingInfo = MapPlotBuildings.GetFromExternalID(plotData.ExternalID);
					if (buildingInfo != null) {
						string friendlyID = MonoSingletonAuto<CardDefinitionManager>.Instance.CardTitleText(buildingInfo.neededCard);
						string localisedName = MapPlotData.GetLocalisedName(stateIndex);
						uiTextBlockTitle.Text = TextManager.Msg("MAPOPTIONS_Title").Replace("<NAME>", localisedName + " - " + friendlyID);
						uiTextBlockLevel.Text = TextManager.Msg("MAPOPTIONS_Level").Replace("<LEVEL>", buildingInfo.level.ToString());

						// The first slot is used only for skipping construction, so it is always
						// hidden for finished buildings.
						HideButton(buttonOption1);

						if (buildingInfo.sellable) {
							ShowButton(buttonOption2, "MAPOPTIONS_ButtonText_Demolish", "ButtonIcons_MapDemolish", colourCircleRed, OnClickDemolish);
						} else {
							HideButton(buttonOption2);
						}

						// Check if an upgrade is available
						upgradedBuildingInfo = MapPlotBuildings.GetFromExternalID(plotData.ExternalID + 1);
						if (upgradedBuildingInfo != null) {
							ShowButton(buttonOption3, "MAPOPTIONS_ButtonText_Upgrade", "MapIcons_OnMapUpgrade", colourCircleGreen, OnClickUpgrade);
						} else {
							HideButton(buttonOption3);
						}

						ShowButton(buttonOption4, "MAPOPTIONS_ButtonText_Info", "ButtonIcons_MapInfo", colourCircleGreen, OnClickInfo);

						ShowUI();
					}
				}
			}

			public override void CloseUI()
			{
				if (isActive == false) {
					return;
				}

				// The highlight is reset before the base class closes the panel. This relies on
				// stateUIData having been set by a Show call while the panel was active.
				ResetHighlight(stateUIData.resourceItem.buildingMaterial, stateUIData.resourceItem.uiIconImage);
				
				base.CloseUI();
			}

			public override void Update()
			{
				base.Update();
				if (isActive == false) {
					return;
				}

				if (stateUIData != null) {
					// Pulses the plot's icon each frame while the panel is open.
					UpdateHighlight(stateUIData.resourceItem.buildingMaterial, stateUIData.resourceItem.uiIconImage);
				}
				
			}

			/// <summary>
			/// True while any of the four option buttons is held down.
			/// </summary>
			public bool IsButtonPressed()
			{
				bool result = buttonOption1.GetUIButton().State == UIControl.StateType.Pressed
				           || buttonOption2.GetUIButton().State == UIControl.StateType.Pressed
				           || buttonOption3.GetUIButton().State == UIControl.StateType.Pressed
				           || buttonOption4.GetUIButton().State == UIControl.StateType.Pressed;
				return result;
			}

			// ----------------------------------------------------------------------------
			// SKIP BUILD TIME
			// ----------------------------------------------------------------------------
			private void OnClickDoSkipBuildTimeAnalytics(AnalyticsDataManager.ItemPurchaseErrorCodes errorCode) {
				// An error description is fetched from the server data only for rejected
				// purchases. The cash and gold spent are the figures MenuMode_Helpers cached
				// during the purchase attempt.
				string errorDescription = (errorCode == AnalyticsDataManager.ItemPurchaseErrorCodes.Rejected) ? MonoSingletonAuto<ServerDataManager>.Instance.GetErrorString() : string.Empty;
				MonoSingletonAuto<AnalyticsDataManager>.Instance.PlayerPurchasesItem(
					errorCode, errorDescription,
					"Map_Skip_Build", string.Empty, 1,
					MenuMode_Helpers.cachedPurchaseCost_CashSpent, MenuMode_Helpers.cachedPurchaseCost_GoldSpent, 0 , false
				);
			}
			private void OnClickDoSkipBuildTime(UIControl uiControl) {

				// Every path below resumes top-strip updates: the cancel branch does so directly,
				// and the server callback does so on both success and error.
				ModalTopStripDialog.SuspendUpdate(); // sneaky timing issue: server wait dialog can be dismissed before purchase confirmation has finished, so suspend topstrip updates over this entire flow

				MenuMode_Helpers.AttemptPurchaseWithCash(cachedCostToSkipBuild, (bool purchaseCancelled) => {
					if (purchaseCancelled == false) {
						UIHelper.ShowServerWaitDialog();
						MonoSingletonAuto<AnalyticsDataManager>.Instance.PrepareForEvents(); // Start a period of analytics called "Events" because we're expecting some "give" response from the server

						MonoSingletonAuto<ProfileManager>.Instance.RequestPlotSkipBuild(stateIndex, delegate(bool errorOccurred) {
							UIHelper.DismissServerWaitDialog();
							ModalTopStripDialog.ResumeUpdate();

							if (!errorOccurred) {
								refreshResourceIcons = true;
								OnClickDoSkipBuildTimeAnalytics(AnalyticsDataManager.ItemPurchaseErrorCodes.Ok);
								// Re-display UI for building now that state has changed
								ShowUIForBuilding(stateIndex, stateUIData, true);

							} else {
								OnClickDoSkipBuildTimeAnalytics(AnalyticsDataManager.ItemPurchaseErrorCodes.Rejected);
								ServerErrorHandler.ProcessServerError();
							}
						});
					} else {
						OnClickDoSkipBuildTimeAnalytics(AnalyticsDataManager.ItemPurchaseErrorCodes.Cancelled);
						ModalTopStripDialog.ResumeUpdate();
					}
				});
			}

			/// <summary>
			/// The cost is computed from the building's full adjusted build time, not the time
			/// remaining. For example, 600 seconds × 0.05 × architectSecondsToCash of 2 gives 60,
			/// rounded up. The value is cached for OnClickDoSkipBuildTime.
			/// </summary>
			private void OnClickSkipBuildTime(UIControl uiControl) {
				// Calculate
				cachedCostToSkipBuild = Mathf.CeilToInt((float)buildingInfo.GetAdjustedBuildTime().TotalSeconds * 0.05f * MetaConstsManager.metaConsts.architectSecondsToCash);

				// A cost of zero or less opens no dialog and leaves the panel open.
				if(cachedCostToSkipBuild > 0) {
					ModalDialog popup = ModalDialog.FindDialogObject("UIRoot:Dialog");
					if(popup != null && popup.SetDialogCamera(MenuController.CurrentPrimaryMenuScene())) {
						popup.SetActionHandler(OnClickDoSkipBuildTime, true);
						popup.SetCloseHandler(null, true);
						popup.InvokeDialogForSoftCurrency(TextManager.Msg("MAPOPTIONS_SkipBuildTime_Title"),
														  TextManager.Msg("MAPOPTIONS_SkipBuildTime_Desc"), cachedCostToSkipBuild);
					}
				}
			}

			// ----------------------------------------------------------------------------
			// CANCEL BUILD
			// ----------------------------------------------------------------------------
			private void OnClickDoCancelBuild(UIControl uiControl) {
				UIHelper.ShowServerWaitDialog();
				MonoSingletonAuto<AnalyticsDataManager>.Instance.PrepareForEvents(); // Start a period of analytics called "Events" because we're expecting some "give" response from the server

				// Both spans are taken before the request is sent, so the analytics report the
				// plot's timestamps as they were when the cancel was confirmed. Duration is the
				// planned start-to-finish span, and elapsed comes from the start time through
				// SpanFromServer.
				TimeSpan tsBuildDuration = plotData.TimeTillUpgrade.Time() - plotData.TimeStartedUpgrade.Time();
				TimeSpan tsBuildElapsed = plotData.TimeStartedUpgrade.SpanFromServer();

				MonoSingletonAuto<ProfileManager>.Instance.RequestPlotCancelBuild(stateIndex, delegate(bool errorOccurred) {
					UIHelper.DismissServerWaitDialog();
					if (!errorOccurred) {
						MonoSingletonAuto<AnalyticsDataManager>.Instance.PlayerInitiatesBuildAction(
							AnalyticsDataManager.BuildActions.Abort,
							buildingInfo.neededCard, buildingInfo.level,
							tsBuildElapsed, tsBuildDuration, 0, 0	// no charge for cancelling
						);
						refreshResourceIcons = true;
						// Cancelling is reported with zero cash and gold spent, and the panel
						// closes once the plot has been reset.
						CloseUI();
					} else {
						ServerErrorHandler.ProcessServerError();
					}
				});
			}

			private void OnClickCancelBuild(UIControl uiControl) {
				ModalDialog popup = ModalDialog.FindDialogObject("UIRoot:Dialog");
				if (popup != null && popup.SetDialogCamera(MenuController.CurrentPrimaryMenuScene())) {
					popup.SetActionHandler(OnClickDoCancelBuild, true);
					popup.SetCloseHandler(null, true);
					// The refund fraction is shown as a whole percentage. For example, a
					// buildCancelRefund of 0.75 is shown as 75.
					popup.InvokeDialogForText(TextManager.Msg("MAPOPTIONS_Cancel_Title"),
											  TextManager.Msg("MAPOPTIONS_Cancel_Desc").Replace("<VALUE>", Mathf.RoundToInt(MetaConstsManager.metaConsts.buildCancelRefund * 100f).ToString()),
											  TextManager.Msg("MAPOPTIONS_Cancel_Action"));
				}
			}

			// ----------------------------------------------------------------------------
			// FINISH BUILD
			// ----------------------------------------------------------------------------
			private void OnClickDoFinishBuildAnalytics(AnalyticsDataManager.ItemPurchaseErrorCodes errorCode) {
				string errorDescription = (errorCode == AnalyticsDataManager.ItemPurchaseErrorCodes.Rejected) ? MonoSingletonAuto<ServerDataManager>.Instance.GetErrorString() : string.Empty;
				MonoSingletonAuto<AnalyticsDataManager>.Instance.PlayerPurchasesItem(
					errorCode, errorDescription,
					"Map_Finish_Build", string.Empty, 1,
					MenuMode_Helpers.cachedPurchaseCost_CashSpent, MenuMode_Helpers.cachedPurchaseCost_GoldSpent, 0 , false
				);
			}
			private void OnClickDoFinishBuild(UIControl uiControl) {

				// Spends the gold amount that OnClickFinishBuild cached just before opening its
				// dialog. A cancelled purchase is logged and also closes the panel.
				MenuMode_Helpers.AttemptPurchaseWithGold(onClickFinishBuild_GoldAmount, (bool purchaseCancelled) => {
					if (purchaseCancelled == false) {
						UIHelper.ShowServerWaitDialog();
						MonoSingletonAuto<AnalyticsDataManager>.Instance.PrepareForEvents(); // Start a period of analytics called "Events" because we're expecting some "give" response from the server

						// As with cancelling, the build timings are captured before the finish
						// request is sent.
						TimeSpan tsBuildDuration = plotData.TimeTillUpgrade.Time() - plotData.TimeStartedUpgrade.Time();
						TimeSpan tsBuildElapsed = plotData.TimeStartedUpgrade.SpanFromServer();
						MonoSingletonAuto<ProfileManager>.Instance.RequestPlotFinishBuild(stateIndex, delegate(bool errorOccurred) {
							UIHelper.DismissServerWaitDialog();

							if (!errorOccurred) {
								refreshResourceIcons = true;
								// On success, the cash and gold that MenuMode_Helpers recorded are
								// logged as spent, and the build action is reported as Skip
								// together with the gold paid.
								MonoSingletonAuto<AnalyticsDataManager>.Instance.SpendCash(MenuMode_Helpers.cachedPurchaseCost_CashSpent);
								MonoSingletonAuto<AnalyticsDataManager>.Instance.SpendGold(MenuMode_Helpers.cachedPurchaseCost_GoldSpent);
								MonoSingletonAuto<AnalyticsDataManager>.Instance.PlayerInitiatesBuildAction(
									AnalyticsDataManager.BuildActions.Skip,
									buildingInfo.neededCard, buildingInfo.level,
									tsBuildElapsed, tsBuildDuration, 0, onClickFinishBuild_GoldAmount
								);
								CloseUI();
							} else {
								OnClickDoFinishBuildAnalytics(AnalyticsDataManager.ItemPurchaseErrorCodes.Rejected);
								ServerErrorHandler.ProcessServerError();
							}
						});
					} else {
						OnClickDoFinishBuildAnalytics(AnalyticsDataManager.ItemPurchaseErrorCodes.Cancelled);
						// close ui
						CloseUI();
					}
				}, null);
			}
			private void OnClickFinishBuild(UIControl uiControl) {
				float fProgress;
				TimeSpan tsTimeToComplete;
				// Only the remaining time is used, and it is converted to gold. When it converts
				// to zero, the build is treated as already finishable and the panel just closes.
				PlayerMapManager.GetBuildingProgress(plotData, out fProgress, out tsTimeToComplete);
				onClickFinishBuild_GoldAmount = MetaConstsManager.TimeToGold(tsTimeToComplete);

				if (onClickFinishBuild_GoldAmount > 0) {
					ModalDialog popup = ModalDialog.FindDialogObject("UIRoot:Dialog");
					if(popup != null && popup.SetDialogCamera(MenuController.CurrentPrimaryMenuScene())) {
						// Bust is checked again here so the dialog says Reopen instead of Finish,
						// to match the button label.
						bool bust = PlayerMapManager.GetIsBust(plotData);

						popup.SetActionHandler(OnClickDoFinishBuild, true);
	                    popup.SetCloseHandler(null, true);
					    popup.InvokeDialogForHardCurrency(TextManager.Msg(bust ? "MAPOPTIONS_Reopen_Title" : "MAPOPTIONS_Finish_Title"),
						                                  TextManager.Msg(bust ? "MAPOPTIONS_Reopen_Desc" : "MAPOPTIONS_Finish_Desc"), onClickFinishBuild_GoldAmount);
					}
				} else {
					CloseUI();
				}
			}

			// ----------------------------------------------------------------------------
			// INFORMATION
			// ----------------------------------------------------------------------------
			private void OnClickInfo(UIControl uiControl) {
				// Closes the panel first, then opens the details screen for the building's current
				// level.
				CloseUI();
				PropertyCardDefinition propertyCard = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitionFromFriendlyID(buildingInfo.neededCard) as PropertyCardDefinition;
				if (propertyCard != null) {
					MenuMode_PropertyDetails.ShowForInfoOnly(propertyCard, buildingInfo);
				}
			}
			private void OnClickInfoForUpgrading(UIControl uiControl) {
				CloseUI();
				PropertyCardDefinition propertyCard = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitionFromFriendlyID(buildingInfo.neededCard) as PropertyCardDefinition;
				if (propertyCard != null) {
					// The plot under construction already points to the target level, so
					// ExternalID - 1 is the level being upgraded from. For a first-level build no
					// earlier entry exists, and the target level itself is shown.
					MapPlotBuildings.Info currentLevelInfo = MapPlotBuildings.GetFromExternalID(plotData.ExternalID - 1);
					if (currentLevelInfo == null) {
						currentLevelInfo = buildingInfo;
					}

					MenuMode_PropertyDetails.ShowForInfoOnly(propertyCard, currentLevelInfo);
				}
			}

			// ----------------------------------------------------------------------------
			// UPGRADE
			// ----------------------------------------------------------------------------
			private void OnClickUpgrade(UIControl uiControl) {
				CloseUI();

				// The upgrade needs the mansion to have reached the next level's minLevel. For
				// example, with minLevel 4 and the mansion at 3, the denial dialog appears with 4
				// in place of <VALUE>. The panel is closed in either case.
				int currentMansionLevel = PlayerMapManager.GetMansionLevel();
				bool mansionLevelOK = (currentMansionLevel >= upgradedBuildingInfo.minLevel);

				if (mansionLevelOK) {
					PropertyCardDefinition propertyCard = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitionFromFriendlyID(buildingInfo.neededCard) as PropertyCardDefinition;
					if (propertyCard != null) {
						MenuMode_PropertyDetails.ShowForUpgrade(stateIndex, propertyCard, buildingInfo, upgradedBuildingInfo);
					}
				} else {
					ModalDialog popup = ModalDialog.FindDialogObject("UIRoot:Dialog");
					if(popup != null && popup.SetDialogCamera(MenuController.CurrentPrimaryMenuScene())) {
						// The denial dialog is only informational, so it has no action.
						popup.SetActionHandler(null, true);
						popup.SetCloseHandler(null, true);
						popup.InvokeDialogForText(TextManager.Msg("MAPOPTIONS_UpgradeDenied_Title"),
														  TextManager.Msg("MAPOPTIONS_UpgradeDenied_Desc").Replace("<VALUE>", upgradedBuildingInfo.minLevel.ToString()),
														  TextManager.Msg("MAPOPTIONS_UpgradeDenied_Action"));
					}
				}
			}

			// ----------------------------------------------------------------------------
			// DEMOLISH
			// ----------------------------------------------------------------------------
			private void OnClickDemolishBuilding(UIControl uiControl) {
				UIHelper.ShowServerWaitDialog();

				MonoSingletonAuto<AnalyticsDataManager>.Instance.PrepareForEvents(); // Start a period of analytics called "Events" because we're expecting some "give" response from the server
				// The sale is logged as a Destroy action with zero timings and zero cost. Unlike
				// cancel and finish, demolishing does not set refreshResourceIcons.
				MonoSingletonAuto<ProfileManager>.Instance.RequestPlotSell(stateIndex, delegate(bool errorOccurred) {
					UIHelper.DismissServerWaitDialog();

					if (!errorOccurred) {
						MonoSingletonAuto<AnalyticsDataManager>.Instance.PlayerInitiatesBuildAction(
							AnalyticsDataManager.BuildActions.Destroy,
							buildingInfo.neededCard, buildingInfo.level,
							TimeSpan.Zero, TimeSpan.Zero, 0, 0
						);
						CloseUI();
					} else {
						ServerErrorHandler.ProcessServerError();
					}
				});
			}
			private void OnClickDemolish(UIControl uiControl) {
				ModalDialog popup = ModalDialog.FindDialogObject("UIRoot:Dialog");
				if (popup != null && popup.SetDialogCamera(MenuController.CurrentPrimaryMenuScene())) {
					popup.SetActionHandler(OnClickDemolishBuilding, true);
					popup.SetCloseHandler(null, true);
					popup.InvokeDialogForText(TextManager.Msg("MAPOPTIONS_Demolish_Title"),
											  TextManager.Msg("MAPOPTIONS_Demolish_Desc").Replace("<VALUE>", buildingInfo.refund.ToString()),
											  TextManager.Msg("MAPOPTIONS_Demolish_Action"));
				}
			}
		}
	}
}

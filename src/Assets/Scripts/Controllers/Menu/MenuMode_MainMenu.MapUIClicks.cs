/*
 * Handles the main-menu map's resource items and what happens when the player taps them.
 * ResourceItemRaw builds one 3D map item per state from a prefab, wires its buttons to that
 * state's index and loads its map-model material asynchronously. The MapUI handlers then route a
 * tap by state index: buying a state, collecting a chest or tribute, building on an empty plot,
 * collecting cash or cards, extorting, or opening PvP options. Most actions suspend the top strip,
 * show a server wait dialog, send a ProfileManager request and finish in a callback that refreshes
 * the map UI or hands errors to ServerErrorHandler.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using ZALVATIA;
using PS;
using P31RestKit;
using Fabric;

public sealed partial class MenuMode_MainMenu : MenuMode
{
	public sealed partial class MapUI
	{
		public partial class ResourceItemRaw
		{
			/// <summary>
			/// Child elements below are looked up by name in the constructor; each field holds the
			/// element found under the prefab's "Root".
			/// </summary>
			public UIElement uiRoot;
			public UIButton uiButton;
			public UIImage uiIconImage;
			public UIElement uiElementBankrupt;
			public TimelineController bankruptTimelineController;
			public UIButton uiHasIncomeButton;
			public UIElement uiElementHasIncome;
			public UIImage uiImageHasIncome;
			public UIImage uiImageHasIncomeBackground;
			public UIImage uiImageLevelBar;
			public UITextBlock uiTextBlockHasIncome;
			public UITextBlock uiTextBlockIncomeValue;
			public UIElement uiElementProgressRoot;
			public UITextBlock uiTextBlockTimeLeft;
			public UIImage uiImageProgressIcon;
			/// <summary>
			/// The progress bar and circle are created with the item and bound to their UI elements
			/// in the constructor.
			/// </summary>
			public XUIProgressBar progressBar = new XUIProgressBar();
			public XUIProgressCircle progressCircle = new XUIProgressCircle();
			public GameObject goEffectRoot;
			public GameObject goEffectAttachRoot;
			public GameObject goUIEffectAttachRoot;
			public GameObject go3DMapItem;
			public GameObject goBuildingModel;
			/// <summary>
			/// Material and model scale for the building model; buildingModelScaleFactor starts at
			/// 1, so the model keeps its prefab scale until changed.
			/// </summary>
			public Material buildingMaterial;
			public float buildingModelScaleFactor = 1f;
			/// <summary>
			/// Index of the map state this item shows; it is also stored as UserData on both
			/// buttons.
			/// </summary>
			public int stateID;
			/// <summary>
			/// Offset of the UI root, captured once at construction.
			/// </summary>
			public Vector2 corner;
			/// <summary>
			/// Path of the material being loaded or loaded; MaterialLoaded ignores callbacks while
			/// this is empty.
			/// </summary>
			private string materialAsset = string.Empty;
			private bool materialLoaded;
			public Camera mapCamera;
			/// <summary>
			/// Returns the state index unchanged, so button UserData holds the plain state index.
			/// </summary>
			public static int BuildCombinedIndex(int state)
			{
				return state;
			}
			/// <summary>
			/// Inverse of BuildCombinedIndex; returns its argument unchanged.
			/// </summary>
			public static int ExtractStateIndex(int combined)
			{
				return combined;
			}
			/// <summary>
			/// Builds the item from the map resource-item prefab and resolves every named child it
			/// needs. goUIEffectAttachRoot may be null, in which case the income text stays under
			/// its prefab parent.
			/// </summary>
			public ResourceItemRaw(int stateIndex, GameObject goEffectAttachRoot, GameObject goUIEffectAttachRoot)
			{
				this.stateID = stateIndex;
				// The instance is created through InstantiateDisabled with no parent.
				this.go3DMapItem = Helper.InstantiateDisabled(MonoSingleton<MenuController>.Instance.uiPrefabs.prefabUIMap3DResourceItem, null);
				// Awake is called on every PrefabLink, including inactive ones (the true
				// argument), before any of the name lookups below run.
				PrefabLink[] components = this.go3DMapItem.GetComponentsInChildren<PrefabLink>(true);
				for (int i = 0; i < components.Length; i++)
				{
					PrefabLink prefabLink = components[i];
					prefabLink.Awake();
				}
				this.uiRoot = Helper.FindInChildren<UIRoot>(this.go3DMapItem, "Root");
				this.corner = this.uiRoot.Offset;
				this.uiButton = Helper.FindInChildren<UIButton>(this.uiRoot, "ResourceButton");
				// Both buttons carry the state index so a shared click handler can tell which
				// state was tapped.
				this.uiButton.UserData = MenuMode_MainMenu.MapUI.ResourceItemRaw.BuildCombinedIndex(stateIndex);
				this.uiHasIncomeButton = Helper.FindInChildren<UIButton>(this.uiRoot, "HasIncomeButton");
				this.uiHasIncomeButton.UserData = MenuMode_MainMenu.MapUI.ResourceItemRaw.BuildCombinedIndex(stateIndex);
				this.uiIconImage = Helper.FindInChildren<UIImage>(this.uiRoot, "Image:Icon");
				this.uiElementBankrupt = Helper.FindInChildren<UIElement>(this.uiRoot, "Grid:Bankrupt");
				this.bankruptTimelineController = Helper.FindInChildren<TimelineController>(this.uiElementBankrupt, "Timeline Controller Bankrupt");
				this.uiElementHasIncome = Helper.FindInChildren<UIElement>(this.uiRoot, "Grid:HasIncome");
				// Draw order for the has-income grid is -40 scaled by UIManager.DefinitionScalar
				// and truncated to int; with a scalar of 2 it becomes -80.
				this.uiElementHasIncome.ZIndex = (int)(-40f * UIManager.DefinitionScalar);
				this.uiTextBlockHasIncome = Helper.FindInChildren<UITextBlock>(this.uiRoot, "TextBlock:HasIncome");
				this.uiImageHasIncome = Helper.FindInChildren<UIImage>(this.uiRoot, "Image: HasIncome");
				this.uiImageHasIncomeBackground = Helper.FindInChildren<UIImage>(this.uiRoot, "Image: HasIncomeBackground");
				this.uiImageLevelBar = Helper.FindInChildren<UIImage>(this.uiRoot, "Image: LevelBar");
				this.goEffectRoot = Helper.FindInChildren(this.uiRoot.gameObject, "Particle Root");
				this.goEffectAttachRoot = goEffectAttachRoot;
				this.goUIEffectAttachRoot = goUIEffectAttachRoot;
				this.uiTextBlockIncomeValue = Helper.FindInChildren<UITextBlock>(this.uiRoot, "TextBlock:IncomeValue");
				if (this.goUIEffectAttachRoot != null)
				{
					// The floating income value is moved under the shared UI effect root when one
					// is given, keeping its local transform values.
					Helper.SetParentLocal(this.uiTextBlockIncomeValue.transform, this.goUIEffectAttachRoot.transform);
				}
				Helper.SetLayer(this.uiTextBlockIncomeValue.gameObject, 13, false);
				// The income value text starts hidden.
				this.uiTextBlockIncomeValue.gameObject.SetActive(false);
				this.uiElementProgressRoot = Helper.FindInChildren<UIElement>(this.uiRoot, "Grid:Progress");
				this.uiTextBlockTimeLeft = Helper.FindInChildren<UITextBlock>(this.uiRoot, "TextBlock:TimeLeft");
				this.uiImageProgressIcon = Helper.FindInChildren<UIImage>(this.uiRoot, "Image:ProgressIcon");
				// Both progress widgets start empty with a 0 to 1 range; the bar shows no text.
				this.progressBar.Bind(Helper.FindInChildren<UIElement>(this.uiRoot, "Progress"));
				this.progressBar.ShowText(false);
				this.progressBar.SetValues(0f, 1f);
				this.progressBar.SetRange(0f, 1f);
				// The progress circle binds to the same "Grid:HasIncome" element that
				// uiElementHasIncome refers to.
				this.progressCircle.Bind(Helper.FindInChildren<UIElement>(this.uiRoot, "Grid:HasIncome"));
				this.progressCircle.SetValues(0f, 1f);
				this.progressCircle.SetRange(0f, 1f);
			}
			/// <summary>
			/// Starts an asynchronous load of the map-model material. CleanUp runs first, then the
			/// path is recorded and materialLoaded reset, so MaterialLoaded later sees the new
			/// path.
			/// </summary>
			public void LoadMaterial(string materialPath)
			{
				this.CleanUp();
				this.materialAsset = materialPath;
				this.materialLoaded = false;
				CardDefinitionManager.CardGFXType cGFXType = CardDefinitionManager.CardGFXType.MapModel;
				bool loadStarted = MonoSingletonAuto<CardMaterialManager>.Instance.LoadAsset(materialPath, new AssetManager.AssetLoadedDelegate(this.MaterialLoaded), cGFXType);
			}
			/// <summary>
			/// Resolves the material path for a card friendly ID and icon as a map-model graphic,
			/// then loads it through the path overload.
			/// </summary>
			public void LoadMaterial(string friendlyID, string icon)
			{
				string materialPath = MonoSingletonAuto<CardDefinitionManager>.Instance.RequestCardImageMaterialPath(friendlyID, CardDefinitionManager.CardGFXType.MapModel, icon);
				this.LoadMaterial(materialPath);
			}
			/// <summary>
			/// Callback from CardMaterialManager. A null asset is unloaded and its loading flag
			/// cleared; a loaded asset is kept only if AddAsset reports it was added, otherwise it
			/// is unloaded again.
			/// </summary>
			public void MaterialLoaded(AssetRef aref)
			{
				// A callback that arrives while no material path is recorded is dropped.
				if (this.materialAsset == string.Empty)
				{
					return;
				}
				if (aref.Asset == null)
				{
					MonoSingletonAuto<CardMaterialManager>.Instance.UnLoadAsset(aref.AssetPath);
					MonoSingletonAuto<CardMaterialManager>.Instance.ClearLoadingFlag(aref.AssetPath);
				}
				else
				{
					bool added = MonoSingletonAuto<CardMaterialManager>.Instance.AddAsset(aref.AssetPath);
					if (added)
					{
						// Only a successful add marks the material loaded and applies it to the
						// plot.
						this.materialAsset = aref.AssetPath;
						this.materialLoaded = true;
						this.AssignMaterialToPlot(aref);
					}
					else
					{
						MonoSingletonAuto<CardMaterialManager>.Instance.UnLoadAsset(aref.AssetPath);
					}
				}
			}
		}
		/// <summary>
		/// Points the tutorial arrow at the plot to build the bank on. If PlayerMapManager reports
		/// a free plot (ID of 0 or above) that plot becomes the selection; otherwise the previous
		/// selectedBuildMobBankStateIndex is used unchanged.
		/// </summary>
		public void TrackPlotToBuildBank()
		{
			if (PlayerMapManager.GetFreePlotID() >= 0)
			{
				MenuMode_MainMenu.MapUI.selectedBuildMobBankStateIndex = PlayerMapManager.GetFreePlotID();
			}
			this.stateUIData[MenuMode_MainMenu.MapUI.selectedBuildMobBankStateIndex].resourceItem.TrackWithTutorialArrow();
			this.uiTextBlockGPPrompt.TextManagerMessage = "MAP_GenericPrompt_TabPlotToBuild";
			// Makes the tutorial arrow visible after it has been aimed.
			UITutorialArrow.visibility = UIElement.VisibilityType.Visible;
		}
		/// <summary>
		/// Server reply to RequestPlotUnlock sent from PurchaseState. It resumes the top strip that
		/// PurchaseState suspended, in both outcomes.
		/// </summary>
		private void OnServerResponsePlotUnlock(bool errorOccurred)
		{
			ModalTopStripDialog.ResumeUpdate();
			if (!errorOccurred)
			{
				string nonLocalisedName = MapPlotData.GetNonLocalisedName(this.purchaseStateIndex);
				// The offer trigger fires only for states with a non-empty name, as the
				// purchase-state trigger ID joined to that name with "_".
				if (nonLocalisedName != string.Empty)
				{
					MonoSingletonAuto<OfferManager>.Instance.OnTriggerPointEvent(OfferManager.triggerPointEventID_PurchaseState + "_" + nonLocalisedName);
				}
				// Plot lists are cached again before colouring states and setting up icons, so
				// those steps see the newly owned state.
				this.CachePlotLists();
				this.ColourStates();
				this.SetupAllStateIcons();
				this.SetupAllResourceIcons();
				this.PurchaseStatedAnalytics(AnalyticsDataManager.ItemPurchaseErrorCodes.Ok);
				// In the bank-building tutorial, buying the state moves it on to selecting a plot
				// and aims the arrow at the selected state.
				if (UITutorialArrowHelpers.tutorialType == UITutorialArrowHelpers.TutorialType.BuildMobBank_UnlockState)
				{
					UITutorialArrowHelpers.tutorialType = UITutorialArrowHelpers.TutorialType.BuildMobBank_SelectPlot;
					this.stateUIData[MenuMode_MainMenu.MapUI.selectedBuildMobBankStateIndex].resourceItem.TrackWithTutorialArrow();
					this.uiTextBlockGPPrompt.TextManagerMessage = "MAP_GenericPrompt_TabPlotToBuild";
				}
				UIHelper.DismissServerWaitDialog();
			}
			else
			{
				// A failed unlock is recorded as a rejected purchase before the server error is
				// handled.
				this.PurchaseStatedAnalytics(AnalyticsDataManager.ItemPurchaseErrorCodes.Rejected);
				ServerErrorHandler.ProcessServerError();
			}
		}
		/// <summary>
		/// Logs a "Map_Purchase_State" purchase of quantity 1 with the cash and gold costs cached
		/// in MenuMode_Helpers. The server error string is attached only for Rejected; Ok and
		/// Cancelled send an empty parameter.
		/// </summary>
		private void PurchaseStatedAnalytics(AnalyticsDataManager.ItemPurchaseErrorCodes errorCode)
		{
			string parameter = (errorCode != AnalyticsDataManager.ItemPurchaseErrorCodes.Rejected) ? string.Empty : MonoSingletonAuto<ServerDataManager>.Instance.GetErrorString();
			MonoSingletonAuto<AnalyticsDataManager>.Instance.PlayerPurchasesItem(errorCode, parameter, "Map_Purchase_State", string.Empty, 1, MenuMode_Helpers.cachedPurchaseCost_CashSpent, MenuMode_Helpers.cachedPurchaseCost_GoldSpent, 0, false);
		}
		/// <summary>
		/// Buys a state with cash after a confirmation. States not in plotIndicesAvailable are
		/// ignored.
		/// </summary>
		private void PurchaseState(int stateIndex)
		{
			// While the buildMobBank tutorial is at its intro, unlock-state or select-plot step,
			// buying is blocked as long as a free plot exists; with no free plot the purchase goes
			// ahead.
			if (MonoSingletonAuto<TutorialEventManager>.Instance.IsActive("buildMobBank"))
			{
				switch (UITutorialArrowHelpers.tutorialType)
				{
				case UITutorialArrowHelpers.TutorialType.BuildMobBank_Intro:
				case UITutorialArrowHelpers.TutorialType.BuildMobBank_UnlockState:
				case UITutorialArrowHelpers.TutorialType.BuildMobBank_SelectPlot:
					if (PlayerMapManager.GetFreePlotID() >= 0)
					{
						return;
					}
					break;
				}
			}
			if (this.plotIndicesAvailable.Contains(stateIndex))
			{
				// The top strip is suspended here and resumed either in the cancel branch or in
				// OnServerResponsePlotUnlock.
				ModalTopStripDialog.SuspendUpdate();
				MonoSingletonAuto<AnalyticsDataManager>.Instance.PrepareForEvents();
				MenuMode_Helpers.AttemptPurchaseWithCash(PlayerMapManager.GetCostToPurchase(stateIndex), delegate(bool purchaseCancelled)
				{
					if (!purchaseCancelled)
					{
						UIHelper.ShowServerWaitDialog(-1f);
						// The index is stored both as the tutorial selection and as
						// purchaseStateIndex, which OnServerResponsePlotUnlock reads for the offer
						// trigger.
						MenuMode_MainMenu.MapUI.selectedBuildMobBankStateIndex = stateIndex;
						this.purchaseStateIndex = stateIndex;
						MonoSingletonAuto<ProfileManager>.Instance.RequestPlotUnlock(stateIndex, new ServerDataManager.ServerResponseDel(this.OnServerResponsePlotUnlock));
					}
					else
					{
						this.PurchaseStatedAnalytics(AnalyticsDataManager.ItemPurchaseErrorCodes.Cancelled);
						ModalTopStripDialog.ResumeUpdate();
					}
				});
			}
		}
		/// <summary>
		/// Selects a state by running the resource-icon click handler with a highlight time of 1.
		/// </summary>
		public void SelectStateIcon(int stateIndex)
		{
			this.OnClickResourceIcon(stateIndex, 1f);
		}
		/// <summary>
		/// A tap on a state icon buys the state if it is available; otherwise it opens the chest or
		/// tribute whose ID equals the state index, provided its active time has passed.
		/// </summary>
		private void OnClickStateIcon(int stateIndex)
		{
			if (this.plotIndicesAvailable.Contains(stateIndex))
			{
				this.PurchaseState(stateIndex);
			}
			else
			{
				MetaChest metaChest = MonoSingletonAuto<ProfileManager>.Instance.Chests.Find((MetaChest x) => x.ID == stateIndex);
				if (metaChest != null && metaChest.ActiveTime.IsInThePast())
				{
					if (metaChest.IsChest())
					{
						MenuMode_MainMenu.MapUI.StateUIData stateUIData = this.stateUIData[stateIndex];
						MenuMode_MainMenu.MapUI.StateUIData.NotificationItem notificationUIItem = stateUIData.notificationItem;
						// The first reward entry is split on ':' and its second part read as gold;
						// for a reward of the form "x:250", gainedGold is 250. If parsing fails,
						// no gold effect plays and gainedGold stays 0.
						string[] rewardParts = metaChest.Rewards[0].Split(new char[]
						{
							':'
						});
						int gainedGold;
						if (int.TryParse(rewardParts[1], out gainedGold))
						{
							// The gold effect plays before the server request, so it shows even if
							// collection later fails.
							notificationUIItem.PlayEffectGold(gainedGold);
						}
						UIHelper.ShowServerWaitDialog(-1f);
						MonoSingletonAuto<ProfileManager>.Instance.RequestChestCollect(stateIndex, delegate(bool errorOccurred)
						{
							UIHelper.DismissServerWaitDialog();
							if (!errorOccurred)
							{
								// Gold is reported to analytics only after the server confirms
								// collection.
								MonoSingletonAuto<AnalyticsDataManager>.Instance.EarnGold(gainedGold);
								// The chest click is handled only if the state has not become
								// available for purchase in the meantime.
								if (!this.plotIndicesAvailable.Contains(stateIndex))
								{
									notificationUIItem.HandleChestClick(metaChest);
								}
							}
							else
							{
								ServerErrorHandler.ProcessServerError();
							}
						});
					}
					else
					{
						// A non-chest entry is shown in the state request dialog; it is marked
						// seen and its notification resynced only when the dialog is found and its
						// camera set.
						ModalMapStateRequestDialog modalMapStateRequestDialog = ModalMapStateRequestDialog.FindDialogObject("UI");
						if (modalMapStateRequestDialog != null && modalMapStateRequestDialog.SetDialogCamera(MenuController.CurrentPrimaryMenuScene()))
						{
							PlayerMapManager.MarkTributeAsSeen(metaChest.InternalID);
							MenuMode_MainMenu.MapUI.StateUIData stateUIData2 = this.stateUIData[stateIndex];
							MenuMode_MainMenu.MapUI.StateUIData.NotificationItem notificationUIItem2 = stateUIData2.notificationItem;
							notificationUIItem2.Resync();
							modalMapStateRequestDialog.InvokeDialog(metaChest);
						}
					}
				}
			}
		}
		/// <summary>
		/// Main tap handler for a state's resource item. Before the map is set up, a tap only
		/// chooses the home state and shows its name. Afterwards it dispatches on the plot: the PvP
		/// plot, an empty plot, a finished building with resources, a finished building without
		/// them, or a building still under construction.
		/// </summary>
		private void OnClickResourceIcon(int stateIndex, float highlightTime)
		{
			if (!PlayerMapManager.GetMapIsSetup())
			{
				MenuMode_MainMenu.MapUI.selectedPickHomeStateIndex = stateIndex;
				this.uiTextBlockPHSStateName.Text = MapPlotData.GetLocalisedName(MenuMode_MainMenu.MapUI.selectedPickHomeStateIndex);
			}
			else
			{
				// highlightTime is stored on the property options UI before any lists are closed
				// or panels opened.
				this.propertyOptionsUI.highlightTime = highlightTime;
				this.CloseLists();
				// The PvP plot either shows a disabled message, opens PvP options when playable,
				// or explains the unlock level by replacing "<LEVEL>" in the message.
				if (stateIndex == MetaConstsManager.metaConsts.pvpMexicoPlotID)
				{
					if (!MetaConstsManager.metaConsts.pvpEnabled)
					{
						ModalDialog modalDialog = ModalDialog.FindDialogObject("UIRoot:Dialog");
						if (modalDialog != null && modalDialog.SetDialogCamera(MenuController.CurrentPrimaryMenuScene()))
						{
							modalDialog.SetActionHandler(null, true);
							modalDialog.SetCloseHandler(null, true);
							modalDialog.InvokeDialogForText(TextManager.Msg("PVP_TITLE_Disabled"), TextManager.Msg("PVP_BODY_Disabled"), TextManager.Msg("PVP_BTN_Disabled"));
						}
					}
					else if (MonoSingletonAuto<PVPManager>.Instance.PVPIsPlayable())
					{
						this.pvpPlayerPropertyOptionsUI.Show(this.stateUIData[stateIndex]);
						MenuController.ForceUIRootUpdate(MenuMode_MainMenu.modeScene);
					}
					else
					{
						ModalDialog modalDialog2 = ModalDialog.FindDialogObject("UIRoot:Dialog");
						if (modalDialog2 != null && modalDialog2.SetDialogCamera(MenuController.CurrentPrimaryMenuScene()))
						{
							modalDialog2.SetActionHandler(null, true);
							modalDialog2.SetCloseHandler(null, true);
							modalDialog2.InvokeDialogForText(TextManager.Msg("PVP_TITLE_NotPlayable"), TextManager.Msg("PVP_BODY_NotPlayable").Replace("<LEVEL>", MetaConstsManager.metaConsts.pvpUnlockAtLevel.ToString()), TextManager.Msg("PVP_BTN_NotPlayable"));
						}
					}
				}
				else
				{
					MetaPlot plotData = PlayerMapManager.GetPlotData(stateIndex);
					if (plotData != null)
					{
						// An ExternalID of 0 is treated as an empty plot where a new building can
						// be placed.
						if (plotData.ExternalID == 0)
						{
							Fabric.EventManager.Instance.PostEvent("Hud/Select");
							int maxBuildable = PlayerMapManager.GetMaxBuildable();
							// Building is allowed only while owned count is below GetMaxBuildable;
							// at or above it a dialog shows the cap in place of "<VALUE>".
							if (PlayerMapManager.GetNumberOwned() < maxBuildable)
							{
								// Choosing a plot in the select-plot tutorial step advances it to
								// the blueprint step, hides the generic prompt and enables the
								// bottom strip.
								if (UITutorialArrowHelpers.tutorialType == UITutorialArrowHelpers.TutorialType.BuildMobBank_SelectPlot)
								{
									UITutorialArrowHelpers.tutorialType = UITutorialArrowHelpers.TutorialType.BuildMobBank_SelectMobBankBlueprint;
									this.goGenericPromptRoot.SetActive(false);
									ModalBottomStripDialog.Enable();
								}
								MenuMode_PropertyList.Show(stateIndex);
							}
							else
							{
								ModalDialog modalDialog3 = ModalDialog.FindDialogObject("UIRoot:Dialog");
								if (modalDialog3 != null && modalDialog3.SetDialogCamera(MenuController.CurrentPrimaryMenuScene()))
								{
									modalDialog3.SetActionHandler(null, true);
									modalDialog3.SetCloseHandler(null, true);
									modalDialog3.InvokeDialogForText(TextManager.Msg("MAP_NewBuildDenied_Title"), TextManager.Msg("MAP_NewBuildDenied_Desc").Replace("<VALUE>", maxBuildable.ToString()), TextManager.Msg("MAP_NewBuildDenied_Action"));
								}
							}
						}
						else
						{
							bool tutorialBlocksPlot = false;
							// During the unlock-state and select-plot tutorial steps, taps on
							// built plots do nothing.
							switch (UITutorialArrowHelpers.tutorialType)
							{
							case UITutorialArrowHelpers.TutorialType.BuildMobBank_UnlockState:
							case UITutorialArrowHelpers.TutorialType.BuildMobBank_SelectPlot:
								tutorialBlocksPlot = true;
								break;
							}
							if (!tutorialBlocksPlot)
							{
								// An upgrade time in the past means the building is finished;
								// otherwise the under-construction UI is shown with false.
								if (plotData.TimeTillUpgrade.IsInThePast())
								{
									if (PlayerMapManager.GetDoesPlotHaveResourcesForCollection(plotData))
									{
										MapPlotBuildings.Info buildingInfo = MapPlotBuildings.GetFromExternalID(plotData.ExternalID);
										if (buildingInfo != null)
										{
											MapPlotBuildings.Info.BenefitType benefitType = buildingInfo.GetBenefitType();
											// Collection depends on the building's benefit type;
											// None and unknown types do nothing.
											switch (benefitType)
											{
											case MapPlotBuildings.Info.BenefitType.Cash:
											{
												MenuMode_MainMenu.MapUI.StateUIData stateUIData = this.stateUIData[stateIndex];
												MenuMode_MainMenu.MapUI.StateUIData.ResourceItem resourceUIItem = stateUIData.resourceItem;
												// Cash is collected only when the item allows it,
												// and the item is flagged as collecting first so
												// repeated taps are refused.
												if (resourceUIItem.GetCanCollect())
												{
													resourceUIItem.FlagAsCollecting();
													int cashToCollect = PlayerMapManager.GetPlotResourcesForCollection(plotData);
													// The shown amount is trimmed to the cash cap: with
													// 900 cash, 300 to collect and a cap of 1000,
													// cashAfterCollect is 1200, so 200 is removed and
													// 100 is shown.
													int cashAfterCollect = MonoSingletonAuto<ProfileManager>.Instance.Cash() + cashToCollect;
													int cashCap = MonoSingletonAuto<ProfileManager>.Instance.CalulateCashCap();
													if (cashAfterCollect > cashCap)
													{
														cashToCollect -= cashAfterCollect - cashCap;
													}
													resourceUIItem.PlayEffectCollect(cashToCollect);
													resourceUIItem.PlayEffectCollectNumbers(cashToCollect);
													// The top strip is suspended during collection and,
													// success or failure, resumes after
													// MenuMode_MainMenu.timeSpanVFXDelay so the effects
													// play first.
													ModalTopStripDialog.SuspendUpdate();
													int currentCash = MonoSingletonAuto<ProfileManager>.Instance.Cash();
													MonoSingletonAuto<ProfileManager>.Instance.RequestPlotCollect(stateIndex, delegate(bool errorOccurred)
													{
														if (errorOccurred)
														{
															ServerErrorHandler.ProcessServerError();
														}
														ModalTopStripDialog.DelayUpdateFor(MenuMode_MainMenu.timeSpanVFXDelay);
													});
												}
												break;
											}
											// Card buildings show a wait dialog and snapshot the
											// player's cards before the request; on success
											// GatherRewards builds the reward list, which is
											// logged and shown in the card reward dialog.
											case MapPlotBuildings.Info.BenefitType.Gacha:
												UIHelper.ShowServerWaitDialog(-1f);
												{
													RewardCardHelper rewardCardHelper = new RewardCardHelper();
													MonoSingletonAuto<ProfileManager>.Instance.SnapshotCards();
													MonoSingletonAuto<ProfileManager>.Instance.RequestPlotCollect(stateIndex, delegate(bool errorOccurred)
													{
														if (!errorOccurred)
														{
															List<MetaCard> rewardCards = rewardCardHelper.GatherRewards();
															MenuMode_Helpers.RecordAnalyticsForCardReward(rewardCards, "building", buildingInfo.friendlyID);
															ModalCardRewardDialog modalCardRewardDialog = ModalCardRewardDialog.FindDialogObject("UIRoot:CardRewardDialog");
															if (modalCardRewardDialog != null && modalCardRewardDialog.SetDialogCamera(MenuController.CurrentPrimaryMenuScene()))
															{
																modalCardRewardDialog.InvokeDialog_Property(rewardCards, null);
															}
															// The wait dialog is dismissed on both success and
															// error.
															UIHelper.DismissServerWaitDialog();
														}
														else
														{
															UIHelper.DismissServerWaitDialog();
															ServerErrorHandler.ProcessServerError();
														}
													});
												}
												break;
											// Extortion buildings open the built-plot options
											// first, then step the item's extortion flags, but
											// only when GetResourceProgress succeeds and the item
											// is not NotReadyForExtortion.
											case MapPlotBuildings.Info.BenefitType.Extortion:
											{
												this.propertyOptionsUI.ShowUIForBuilt(stateIndex, this.stateUIData[stateIndex]);
												MenuController.ForceUIRootUpdate(MenuMode_MainMenu.modeScene);
												MenuMode_MainMenu.MapUI.StateUIData stateUIData2 = this.stateUIData[stateIndex];
												MenuMode_MainMenu.MapUI.StateUIData.ResourceItem resourceUIItem2 = stateUIData2.resourceItem;
												float progress;
												string timeLeft;
												if (PlayerMapManager.GetResourceProgress(plotData, out progress, out timeLeft) && resourceUIItem2.extortionState != MenuMode_MainMenu.MapUI.StateUIData.ResourceItem.ExtortionState.NotReadyForExtortion)
												{
													// The first qualifying tap only sets
													// ClickedBeforeExtortion, refreshes the extortion UI
													// and starts its effect; a later tap sets
													// BeingExtorted and collects.
													if ((resourceUIItem2.extortionState & MenuMode_MainMenu.MapUI.StateUIData.ResourceItem.ExtortionState.ClickedBeforeExtortion) == MenuMode_MainMenu.MapUI.StateUIData.ResourceItem.ExtortionState.None)
													{
														resourceUIItem2.extortionState |= MenuMode_MainMenu.MapUI.StateUIData.ResourceItem.ExtortionState.ClickedBeforeExtortion;
														resourceUIItem2.UpdateExtortionUI(null, true);
														this.InitializeEffectExtortion(true, resourceUIItem2);
													}
													else
													{
														resourceUIItem2.extortionState |= MenuMode_MainMenu.MapUI.StateUIData.ResourceItem.ExtortionState.BeingExtorted;
														if (resourceUIItem2.GetCanCollect())
														{
															resourceUIItem2.FlagAsCollecting();
															ModalTopStripDialog.SuspendUpdate();
															this.PlayEffectExtortion(resourceUIItem2, "Fist");
															resourceUIItem2.PlayEffectCollect(1);
															// Cash is read before the request so the amount
															// gained can be worked out afterwards: 1000 before
															// and 1150 after shows 150.
															int currentCash2 = MonoSingletonAuto<ProfileManager>.Instance.Cash();
															MonoSingletonAuto<ProfileManager>.Instance.RequestPlotCollect(stateIndex, delegate(bool errorOccurred)
															{
																// The collecting flag is cleared as soon as the
																// server replies, whatever the outcome.
																resourceUIItem2.FlagAsDoneCollecting();
																if (!errorOccurred)
																{
																	plotData = PlayerMapManager.GetPlotData(stateIndex);
																	// Plot data is read again after collection; a bust
																	// plot plays the final effect, resets extortion to
																	// NotReadyForExtortion and switches to the
																	// under-construction options with true.
																	if (PlayerMapManager.GetIsBust(plotData))
																	{
																		this.PlayEffectExtortion(resourceUIItem2, "FinalFist");
																		Fabric.EventManager.Instance.PostEvent("Hud/Build_Bankrupt");
																		resourceUIItem2.extortionState = MenuMode_MainMenu.MapUI.StateUIData.ResourceItem.ExtortionState.NotReadyForExtortion;
																		resourceUIItem2.UpdateExtortionUI(plotData, true);
																		this.propertyOptionsUI.ShowUIForBuilding(stateIndex, this.stateUIData[stateIndex], true);
																		MenuController.ForceUIRootUpdate(MenuMode_MainMenu.modeScene);
																	}
																	else
																	{
																		int cashGained = MonoSingletonAuto<ProfileManager>.Instance.Cash() - currentCash2;
																		resourceUIItem2.PlayEffectCollectNumbers(cashGained);
																		resourceUIItem2.UpdateExtortionUI(plotData, true);
																	}
																	ModalTopStripDialog.DelayUpdateFor(MenuMode_MainMenu.timeSpanVFXDelay);
																}
																else
																{
																	ModalTopStripDialog.DelayUpdateFor(MenuMode_MainMenu.timeSpanVFXDelay);
																	ServerErrorHandler.ProcessServerError();
																}
															});
														}
													}
												}
												break;
											}
											case MapPlotBuildings.Info.BenefitType.None:
											default:
												break;
											}
										}
									}
									else
									{
										// A finished building with nothing to collect shows the
										// built-plot options.
										this.propertyOptionsUI.ShowUIForBuilt(stateIndex, this.stateUIData[stateIndex]);
										MenuController.ForceUIRootUpdate(MenuMode_MainMenu.modeScene);
									}
								}
								else
								{
									this.propertyOptionsUI.ShowUIForBuilding(stateIndex, this.stateUIData[stateIndex], false);
									MenuController.ForceUIRootUpdate(MenuMode_MainMenu.modeScene);
								}
							}
						}
					}
				}
			}
		}
		/// <summary>
		/// Cinema, print factory, PvP enemy and armoured car taps are ignored until the map is set
		/// up.
		/// </summary>
		private void OnClickCinemaIcon()
		{
			if (!PlayerMapManager.GetMapIsSetup())
			{
				return;
			}
			Fabric.EventManager.Instance.PostEvent("Hud/Select");
			this.cinemaUI.PlayAd();
		}
		private void OnClickPrintFactoryIcon()
		{
			if (!PlayerMapManager.GetMapIsSetup())
			{
				return;
			}
			// With the daily login active the menu moves to the daily login mode; otherwise the
			// tutorial dialog's daily-login-closed step runs.
			if (MonoSingletonAuto<DailyLoginManager>.Instance.IsActive())
			{
				Fabric.EventManager.Instance.PostEvent("Hud/Select");
				MenuController.TransitionToMode(MenuController.MenuModes.dailyLogin);
			}
			else
			{
				TutorialDialog.DoDailyLoginClosed();
			}
		}
		private void OnClickPVPEnemyBaseIcon(int stateIndex)
		{
			if (!PlayerMapManager.GetMapIsSetup())
			{
				return;
			}
			if (!MetaConstsManager.metaConsts.pvpEnabled)
			{
				ModalDialog modalDialog = ModalDialog.FindDialogObject("UIRoot:Dialog");
				if (modalDialog != null && modalDialog.SetDialogCamera(MenuController.CurrentPrimaryMenuScene()))
				{
					modalDialog.SetActionHandler(null, true);
					modalDialog.SetCloseHandler(null, true);
					modalDialog.InvokeDialogForText(TextManager.Msg("PVP_TITLE_DisabledEnemy"), TextManager.Msg("PVP_BODY_DisabledEnemy"), TextManager.Msg("PVP_BTN_DisabledEnemy"));
				}
			}
			else if (!MonoSingletonAuto<PVPManager>.Instance.PVPIsPlayable())
			{
				ModalDialog modalDialog2 = ModalDialog.FindDialogObject("UIRoot:Dialog");
				if (modalDialog2 != null && modalDialog2.SetDialogCamera(MenuController.CurrentPrimaryMenuScene()))
				{
					modalDialog2.SetActionHandler(null, true);
					modalDialog2.SetCloseHandler(null, true);
					modalDialog2.InvokeDialogForText(TextManager.Msg("PVP_TITLE_NotPlayable"), TextManager.Msg("PVP_BODY_NotPlayable").Replace("<LEVEL>", MetaConstsManager.metaConsts.pvpUnlockAtLevel.ToString()), TextManager.Msg("PVP_BTN_NotPlayable"));
				}
			}
			else
			{
				// The enemy base slot is the distance of the state index from
				// specialStatePVPEnemyStart; an index three past the start selects slot 3.
				int index = ZALVATIA.Math.Abs(stateIndex - MenuMode_MainMenu.specialStatePVPEnemyStart);
				this.pvpEnemyPropertyOptionsUI.Show(this.pvpEnemyBaseUI[index], false);
				MenuController.ForceUIRootUpdate(MenuMode_MainMenu.modeScene);
			}
		}
		private void OnClickArmouredCar()
		{
			if (!PlayerMapManager.GetMapIsSetup())
			{
				return;
			}
			Fabric.EventManager.Instance.PostEvent("Hud/Select");
			// The tap time is stored and saved to player prefs before the mission starts.
			this.armouredTruckTicksStored = DateTime.Now.Ticks;
			this.StoreArmouredTruckPlayerPrefs();
			MenuMode_MainMenu.StartArmouredCarMission();
		}
		public void ShowAsDefault()
		{
			this.goGenericPromptRoot.SetActive(false);
			this.goPickHomeStateRoot.SetActive(false);
		}
		/// <summary>
		/// Pick-home-state layout: shows the home-state panel with the current choice, disables
		/// cinema and print factory, hides the armoured truck if present and slows the tutorial
		/// bounce to a time scale of 0.7.
		/// </summary>
		public void ShowForPickHomeState()
		{
			this.goGenericPromptRoot.SetActive(false);
			this.goPickHomeStateRoot.SetActive(true);
			this.uiTextBlockPHSStateName.Text = MapPlotData.GetLocalisedName(MenuMode_MainMenu.MapUI.selectedPickHomeStateIndex);
			this.cinemaUI.Disable();
			this.printFactoryUI.Disable();
			if (this.goArmouredTruck != null)
			{
				this.goArmouredTruck.SetActive(false);
			}
			this.ctrlTutorialBounce.GetTimeModifierComponent().TimeScale = 0.7f;
		}
		public void ShowForEnterName()
		{
			this.goGenericPromptRoot.SetActive(false);
			this.goPickHomeStateRoot.SetActive(false);
			this.cinemaUI.Disable();
			this.printFactoryUI.Disable();
			if (this.goArmouredTruck != null)
			{
				this.goArmouredTruck.SetActive(false);
			}
		}
		/// <summary>
		/// Confirms the chosen home state by requesting its first unlock; on success the panel is
		/// hidden, the map focuses on that state and PostSetup runs, and a choose-state tutorial
		/// step is cleared to None.
		/// </summary>
		private void OnClickPickedHomeState(UIControl uiControl)
		{
			UIHelper.ShowServerWaitDialog(-1f);
			MonoSingletonAuto<ProfileManager>.Instance.RequestPlotUnlockFirst(MenuMode_MainMenu.MapUI.selectedPickHomeStateIndex, delegate(bool errorOccurred)
			{
				if (!errorOccurred)
				{
					this.goPickHomeStateRoot.SetActive(false);
					UIHelper.DismissServerWaitDialog();
					this.FocusOnState(MenuMode_MainMenu.MapUI.selectedPickHomeStateIndex);
					this.PostSetup();
					if (UITutorialArrowHelpers.tutorialType == UITutorialArrowHelpers.TutorialType.SelectHomeState_ChooseState || UITutorialArrowHelpers.tutorialType == UITutorialArrowHelpers.TutorialType.SelectHomeState_ChooseStateMapClicked)
					{
						UITutorialArrowHelpers.tutorialType = UITutorialArrowHelpers.TutorialType.None;
					}
				}
				else
				{
					ServerErrorHandler.ProcessServerError();
				}
			});
		}
		/// <summary>
		/// Bank-building layout: the prompt text follows the tutorial step, and the select-plot
		/// step also aims the arrow at the plot.
		/// </summary>
		public void ShowForBuildMobBank()
		{
			this.goPickHomeStateRoot.SetActive(false);
			this.goGenericPromptRoot.SetActive(true);
			switch (UITutorialArrowHelpers.tutorialType)
			{
			case UITutorialArrowHelpers.TutorialType.BuildMobBank_UnlockState:
				this.uiTextBlockGPPrompt.TextManagerMessage = "MAP_GenericPrompt_TapStateToPurchase";
				break;
			case UITutorialArrowHelpers.TutorialType.BuildMobBank_SelectPlot:
				this.uiTextBlockGPPrompt.TextManagerMessage = "MAP_GenericPrompt_TabPlotToBuild";
				this.TrackPlotToBuildBank();
				break;
			}
		}
		/// <summary>
		/// Updates the safe house model on the PvP plot's resource item, only when that plot has
		/// state UI data.
		/// </summary>
		public void UpdatePVPSafeHouseModel(MenuMode_MainMenu.BattleLogState state)
		{
			if (this.stateUIData[MetaConstsManager.metaConsts.pvpMexicoPlotID] != null)
			{
				this.stateUIData[MetaConstsManager.metaConsts.pvpMexicoPlotID].resourceItem.UpdateSafeHouseModel(state);
			}
		}
	}
}

/*
 * Shows the details of one property card in three ways: read-only info, a new purchase, or an
 * upgrade of an existing plot. The static Show methods write setup fields onto the controller's
 * instance of this mode and then transition to it. Begin runs InitMenuScene, which calls one
 * PopulateFor method; that fills the shared state (plot index, costs, building infos) and calls
 * Populate. Populate picks a benefit layout and starts loading the banner and icon materials, and
 * Update removes the wait dialog once loading ends. Action 1 spends gold to build instantly,
 * action 2 spends cash, and a server response logs analytics and returns to the previous mode.
 */
using UnityEngine;
using System.Collections.Generic;

// Menu mode for the property details scene
public sealed class MenuMode_PropertyDetails : MenuMode
{
	/// <summary>
	/// Chooses which PopulateFor method InitMenuScene runs and which server request the two action
	/// buttons send. None matches no case in either switch, so the scene stays unpopulated and both
	/// buttons do nothing.
	/// </summary>
	private enum DisplayType
	{
		None = 0,	// Shouldn't happen
		Info,		// Information purposes, view from map, marketplace
		Purchase,	// In-progress purchase processes
		Upgrade,	// In-progress upgrade processes
	}	
	
	// -----------------------------------------------
	// Scene reference...
	// -----------------------------------------------
	
	public static readonly string modeScene = "MenuScene_PropertyDetails";

	// -----------------------------------------------
	// Setup data...
	// -----------------------------------------------
	
	private DisplayType displayType = DisplayType.None;
	
	/// <summary>
	/// The static Show methods write these setup fields before the transition, and InitMenuScene
	/// reads them during Begin. They keep their values between visits, so a Show call that skips
	/// one leaves the old value in place. Only the populate path for the matching display type
	/// reads each field, so a stale value there goes unused.
	/// </summary>
	private int setupData_stateIndex = -1;
	private PropertyCardDefinition setupData_cardDef = null;
	private MapPlotBuildings.Info setupData_buildingInfo = null;
	private MapPlotBuildings.Info setupData_upgradedBuildingInfo = null;
	
	// -----------------------------------------------
	// Setup into a mode to display just information on a particular property...
	// -----------------------------------------------
	
	public static void ShowForInfoOnly(PropertyCardDefinition cardDef, MapPlotBuildings.Info buildingInfo)
	{
		// The setup is written onto the mode object held by the controller, not onto a new
		// instance. InitMenuScene, which runs from Begin, reads these fields, so they must be set
		// before TransitionToMode is called.
		MenuMode_PropertyDetails mm = MonoSingleton<MenuController>.Instance.RawLogicMode(MenuController.MenuModes.propertyDetails) as MenuMode_PropertyDetails;
		mm.displayType = DisplayType.Info;
		mm.setupData_cardDef = cardDef;
		mm.setupData_buildingInfo = buildingInfo;
		
		MenuController.TransitionToMode(MenuController.MenuModes.propertyDetails);
	}
	
	/// <summary>
	/// The stateIndex given here is the plot later passed to RequestPlotBuild. The card's
	/// externalID becomes the blueprint id sent with that request.
	/// </summary>
	public static void ShowForPurchase(int stateIndex, PropertyCardDefinition cardDef, MapPlotBuildings.Info buildingInfo)
	{
		MenuMode_PropertyDetails mm = MonoSingleton<MenuController>.Instance.RawLogicMode(MenuController.MenuModes.propertyDetails) as MenuMode_PropertyDetails;
		mm.displayType = DisplayType.Purchase;
		mm.setupData_stateIndex = stateIndex;
		mm.setupData_cardDef = cardDef;
		mm.setupData_buildingInfo = buildingInfo;
		
		MenuController.TransitionToMode(MenuController.MenuModes.propertyDetails);		
	}

	/// <summary>
	/// buildingInfo describes the current level and upgradedBuildingInfo the next one. Costs and
	/// build time are charged from the next level, and benefit rows show the change between the
	/// two.
	/// </summary>
	public static void ShowForUpgrade(int stateIndex, PropertyCardDefinition cardDef, MapPlotBuildings.Info buildingInfo, MapPlotBuildings.Info upgradedBuildingInfo)
	{
		MenuMode_PropertyDetails mm = MonoSingleton<MenuController>.Instance.RawLogicMode(MenuController.MenuModes.propertyDetails) as MenuMode_PropertyDetails;
		mm.displayType = DisplayType.Upgrade;
		mm.setupData_stateIndex = stateIndex;
		mm.setupData_cardDef = cardDef;
		mm.setupData_buildingInfo = buildingInfo;
		mm.setupData_upgradedBuildingInfo = upgradedBuildingInfo;
		
		MenuController.TransitionToMode(MenuController.MenuModes.propertyDetails);
	}
	
	// -----------------------------------------------
	// 
	// -----------------------------------------------
	
	public override void Awake(MenuController menuController)
	{
	    // Each control is found by its object name under the scene root, once per Awake. The
	    // strings must match the scene's object names exactly, including "Image:BuildingIcon",
	    // which has no space after the colon.
	    base.Awake(menuController);
	    
	    //
	    
	    GameObject menuSceneRoot = MenuController.GetSceneRootNode(modeScene);
		
		uiGridMainLayout = Helper.FindInChildren <UIGrid>(menuSceneRoot, "Grid: Main Layout");
		uiImagePreview = Helper.FindInChildren <UIImage>(menuSceneRoot, "Image: Preview");
		uiImageBuildingIcon = Helper.FindInChildren <UIImage>(menuSceneRoot, "Image:BuildingIcon");
		uiTextBlockDescription = Helper.FindInChildren <UITextBlock>(menuSceneRoot, "TextBlock: Description");
		uiTextBlockName = Helper.FindInChildren <UITextBlock>(menuSceneRoot, "TextBlock: Name");
		uiTextBlockSubName = Helper.FindInChildren <UITextBlock>(menuSceneRoot, "TextBlock: SubName");
		
		// Benefit group: a prompt, the current value, and an optional signed change shown only in
		// upgrade view.
		uiInfoElementBenefit = Helper.FindInChildren <UIElement>(menuSceneRoot, "Grid: Benefit");
		uiInfoTextBlockBenefitPrompt = Helper.FindInChildren <UITextBlock>(menuSceneRoot, "TextBlock: Benefit Prompt");
		uiInfoTextBlockBenefit = Helper.FindInChildren <UITextBlock>(menuSceneRoot, "TextBlock: Benefit");
		uiInfoTextBlockBenefitUpgrade = Helper.FindInChildren <UITextBlock>(menuSceneRoot, "TextBlock: Benefit Upgrade");
		
		// The limit group has the same prompt/value/change layout. Some benefit types collapse it
		// entirely.
		uiInfoElementBenefitLimit = Helper.FindInChildren <UIElement>(menuSceneRoot, "Grid: Benefit Limit");
		uiInfoTextBlockBenefitLimitPrompt = Helper.FindInChildren <UITextBlock>(menuSceneRoot, "TextBlock: Benefit Limit Prompt");
		uiInfoTextBlockBenefitLimit = Helper.FindInChildren <UITextBlock>(menuSceneRoot, "TextBlock: Benefit Limit");
		uiInfoTextBlockBenefitLimitUpgrade = Helper.FindInChildren <UITextBlock>(menuSceneRoot, "TextBlock: Benefit Limit Upgrade");
		
		// Holds the optional comment line. Populate collapses it each time, and only
		// PopulateBenefit_Cash can make it visible again.
		uiInfoElementComment = Helper.FindInChildren <UIElement>(menuSceneRoot, "Grid: Info Comment");
		uiInfoTextBlockComment = Helper.FindInChildren <UITextBlock>(menuSceneRoot, "TextBlock: Info Comment");
		
		// Gained XP and build time rows are collapsed in info view and shown for purchases and
		// upgrades.
		uiInfoElementGainedXP = Helper.FindInChildren <UIElement>(menuSceneRoot, "Grid: Gained XP");
		uiInfoTextBlockGainedXP = Helper.FindInChildren <UITextBlock>(menuSceneRoot, "TextBlock: Gained XP");
		uiInfoElementBuildTime = Helper.FindInChildren <UIElement>(menuSceneRoot, "Grid: Build Time");
		uiInfoTextBlockBuildTime = Helper.FindInChildren <UITextBlock>(menuSceneRoot, "TextBlock: Build Time");
		
		// Label blocks above the two buttons. The buttons' own text carries the gold or cash
		// amount.
		uiTextBlockAction1 = Helper.FindInChildren <UITextBlock>(menuSceneRoot, "TextBlock: Action1");
		uiTextBlockAction2 = Helper.FindInChildren <UITextBlock>(menuSceneRoot, "TextBlock: Action2");
		
		uiElementButtonsRow = Helper.FindInChildren <UIElement>(menuSceneRoot, "Grid: Buttons Row");

		//

		buttonAction1.Bind(Helper.FindInChildren<UIButton>(menuSceneRoot, "Button: Action1"), OnClickAction1, XUIButton.StateType.AnimateBorderColours);
		// Bind links each UIButton to its click handler. The handlers are installed in Begin and
		// removed in End, and Shutdown restores the buttons to their original state.
		buttonAction2.Bind(Helper.FindInChildren<UIButton>(menuSceneRoot, "Button: Action2"), OnClickAction2, XUIButton.StateType.AnimateBorderColours);
	}
	
	public override void Begin(MenuController menuController, int prevMode)
	{
	    // Order matters: InitMenuScene fills the controls from the setup data before the button
	    // handlers are installed and before the forced UI update.
	    base.Begin(menuController, prevMode);		
	    
	    // Paired with RemoveEventListeners in End; both bodies are currently empty.
	    RegisterEventListeners();

	    InitMenuScene(menuController);
	    
	    //
	    
	    AddButtonHandlers();
	    
		// Common setup for all controls in this mode
		ModalTopStripDialog.ShowBackButton(OnClickClose);
		// The bottom strip is disabled while this mode is active, and End enables it again.
		ModalBottomStripDialog.Disable();
		
		MenuController.EnableSkyboxCamera(true);

		// Runs after InitMenuScene, so the forced update sees the text and visibility that were
		// just set.
		MenuController.ForceUIRootUpdate(modeScene);
	}
	
	public override void Update(MenuController menuController)
	{
		base.Update(menuController);
		
		// Dismiss the wait dialog once the images have loaded
		if (waitingForImages && MonoSingletonAuto<CardMaterialManager>.Instance.AreAssetsLoading() == false)
		{
			waitingForImages = false;
			
			UIHelper.DismissServerWaitDialog();
		}
	}

	/// <summary>
	/// CleanUp releases the banner and icon materials and puts the atlas sprites back before the
	/// mode is left. Button handlers and listeners are detached last.
	/// </summary>
	public override void End(MenuController menuController, int nextMode) 
	{		
	    // Clean up	    
	    CleanUp();
	    
		ModalTopStripDialog.HideBackButton();
		ModalBottomStripDialog.Enable();
		
		//
	    
	    RemoveButtonHandlers();
	    
	    RemoveEventListeners();
	}
	
	/// <summary>
	/// Undoes the Bind calls made in Awake before the base shutdown runs.
	/// </summary>
	public override void Shutdown(MenuController menuController)
	{
		buttonAction1.RestoreToOriginal();
		buttonAction2.RestoreToOriginal();

	    base.Shutdown(menuController);
	}
	
	//
	
	void AddButtonHandlers()
	{
		buttonAction1.InstallEventHandlers();
		buttonAction2.InstallEventHandlers();
	}
	
	void RemoveButtonHandlers()
	{
		buttonAction1.RemoveEventHandlers();
		buttonAction2.RemoveEventHandlers();
	}

	void OnClickClose(UIControl uiControl)
	{
		// Closing during the instant-build tutorial step moves the tutorial back to choosing the
		// blueprint, so it can be picked again.
		if (UITutorialArrowHelpers.tutorialType == UITutorialArrowHelpers.TutorialType.BuildMobBank_SelectInstantBuild)
		{
			UITutorialArrowHelpers.tutorialType = UITutorialArrowHelpers.TutorialType.BuildMobBank_SelectMobBankBlueprint;
		}
	
		// returnToPreviousMode is true only for purchases. For info and upgrade views the previous
		// mode is removed first, so going back skips past it.
		if (returnToPreviousMode == false)
		{
			// We're not returning to an active/executing mode, so remove the back history
			// This typically happens when we go directly from a plot to this mode
			// Examples: Info, Upgrading
			MenuController.RemovePreviousMode();
		}

		MenuController.TransitionToPreviousMode();	
	}
	
	void OnClickEnterShop(UIControl uiControl)
	{
		// The shop opens only when its dialog object exists and accepts this scene's camera.
		// Action and close handlers are cleared to null, so nothing here reacts to shop results.
		ModalShopDialog shop = ModalShopDialog.FindDialogObject("UIRoot:ShopDialog");		
		if (shop != null && shop.SetDialogCamera(MenuController.CurrentPrimaryMenuScene()) == true)
		{
			shop.SetActionHandler(null);
			shop.SetCloseHandler(null);
			shop.InvokeDialog();
		}	
	}
	
	/// <summary>
	/// Handles the reply to RequestPlotBuild from either action button. ResumeUpdate undoes the
	/// SuspendUpdate made before a cash purchase. On success, purchases have a null
	/// upgradedBuildingInfo, so the buildingInfo branch supplies the card id and level. Build times
	/// stay zero for an instant build: a gold purchase logs action Insta with both spans zero. A
	/// cash build logs Start with the adjusted and original times.
	/// </summary>
	void OnServerResponseRequestPlotBuild(bool errorOccurred)
	{
		ModalTopStripDialog.ResumeUpdate();

		if (errorOccurred == false)
		{
			System.TimeSpan timeSpan = System.TimeSpan.Zero;
			System.TimeSpan buildTimeOriginal = System.TimeSpan.Zero;
			
			string cardID = string.Empty;
			int buildingLevel = 0;
			
			if (upgradedBuildingInfo != null)
			{
				if (analyticsWasInstantBuildOrUpgrade == false)
				{
					timeSpan = upgradedBuildingInfo.GetAdjustedBuildTime();
					buildTimeOriginal = upgradedBuildingInfo.GetOriginalBuildTime();
				}
			
				cardID = upgradedBuildingInfo.neededCard;
				buildingLevel = upgradedBuildingInfo.level;
			}
			else
			{
				if (analyticsWasInstantBuildOrUpgrade == false)
				{
					timeSpan = buildingInfo.GetAdjustedBuildTime();
					buildTimeOriginal = buildingInfo.GetOriginalBuildTime();
				}
			
				cardID = buildingInfo.neededCard;
				buildingLevel = buildingInfo.level;
			}
			
			//
			
			AnalyticsDataManager.BuildActions action = analyticsWasInstantBuildOrUpgrade ? AnalyticsDataManager.BuildActions.Insta : AnalyticsDataManager.BuildActions.Start;
			
			// Spend amounts come from the cached values in MenuMode_Helpers, not from costInCash
			// or costInGold. The same two values are also passed to the build-action event.
			MonoSingletonAuto<AnalyticsDataManager>.Instance.SpendCash(MenuMode_Helpers.cachedPurchaseCost_CashSpent);
			MonoSingletonAuto<AnalyticsDataManager>.Instance.SpendGold(MenuMode_Helpers.cachedPurchaseCost_GoldSpent);
			
			MonoSingletonAuto<AnalyticsDataManager>.Instance.PlayerInitiatesBuildAction(action, cardID, buildingLevel, timeSpan, buildTimeOriginal,
																						MenuMode_Helpers.cachedPurchaseCost_CashSpent, MenuMode_Helpers.cachedPurchaseCost_GoldSpent);
			
			//
			
			MenuMode_MainMenu.MapUI.refreshResourceIcons = true;
			
			// Sound
			Fabric.EventManager.Instance.PostEvent("Hud/Build");

			// Trigger removal of preview mode object
			MenuController.RemovePreviousMode();
			
			// 
			UIHelper.DismissServerWaitDialog();
			
			// In the instant-build tutorial step, a successful build either ends the tutorial
			// through TutorialDialog (when debugNewTutorial is set) or simply clears the tutorial
			// type.
			if (UITutorialArrowHelpers.tutorialType == UITutorialArrowHelpers.TutorialType.BuildMobBank_SelectInstantBuild)
			{
				if (MonoSingletonAuto<TutorialEventManager>.Instance.debugNewTutorial == true)
				{
					TutorialDialog.DoBuildMobBank_End();
				}
				else
				{			
					UITutorialArrowHelpers.tutorialType = UITutorialArrowHelpers.TutorialType.None;
				}
			}
				
			// Offer Evaluation:
			MonoSingletonAuto<OfferManager>.Instance.OnTriggerPointEvent(OfferManager.triggerPointEventID_StartBuilding + "_" + cardID);
				
			// Runs last, after analytics, sound, dialog dismissal and the offer trigger. It
			// returns to whatever previous mode remains after the RemovePreviousMode call above.
			MenuController.TransitionToPreviousMode();	
		}
		else
		{
			// On failure the wait dialog is closed and the error goes to ServerErrorHandler. No
			// transition is made, so this mode stays open.
			UIHelper.DismissServerWaitDialog();			
			
			ServerErrorHandler.ProcessServerError();
		}
	}
	
	/// <summary>
	/// Mirrors the build response for RequestPlotUpgrade. In upgrade view Populate stored the
	/// next-level info, so analytics normally reports the upgraded level and card. On success the
	/// map is also told which plot is now upgrading.
	/// </summary>
	void OnServerResponseRequestPlotUpgrade(bool errorOccurred)
	{
		ModalTopStripDialog.ResumeUpdate();
	
		if (errorOccurred == false)
		{
			// Analytics
	
			System.TimeSpan timeSpan = System.TimeSpan.Zero;
			System.TimeSpan buildTimeOriginal = System.TimeSpan.Zero;
			
			string cardID = string.Empty;
			int buildingLevel = 0;
			
			if (upgradedBuildingInfo != null)
			{
				if (analyticsWasInstantBuildOrUpgrade == false)
				{
					timeSpan = upgradedBuildingInfo.GetAdjustedBuildTime();
					buildTimeOriginal = upgradedBuildingInfo.GetOriginalBuildTime();
				}
			
				cardID = upgradedBuildingInfo.neededCard;
				buildingLevel = upgradedBuildingInfo.level;
			}
			else
			{
				if (analyticsWasInstantBuildOrUpgrade == false)
				{
					timeSpan = buildingInfo.GetAdjustedBuildTime();
					buildTimeOriginal = buildingInfo.GetOriginalBuildTime();
				}
			
				cardID = buildingInfo.neededCard;
				buildingLevel = buildingInfo.level;
			}
			
			//
			
			AnalyticsDataManager.BuildActions action = analyticsWasInstantBuildOrUpgrade ? AnalyticsDataManager.BuildActions.Insta : AnalyticsDataManager.BuildActions.Start;
			
			MonoSingletonAuto<AnalyticsDataManager>.Instance.SpendCash(MenuMode_Helpers.cachedPurchaseCost_CashSpent);
			MonoSingletonAuto<AnalyticsDataManager>.Instance.SpendGold(MenuMode_Helpers.cachedPurchaseCost_GoldSpent);
			
			MonoSingletonAuto<AnalyticsDataManager>.Instance.PlayerInitiatesBuildAction(action, cardID, buildingLevel, timeSpan, buildTimeOriginal,
																						MenuMode_Helpers.cachedPurchaseCost_CashSpent, MenuMode_Helpers.cachedPurchaseCost_GoldSpent);	
	
			//			
	
			// So we're a go!
			MenuMode_MainMenu.MapUI.refreshResourceIcons = true;
			// Passes the plot index saved by PopulateForUpgrade, so the main map can mark that
			// resource as upgrading.
			MenuMode_MainMenu.MapUI.flagResourceAsUpgrading = stateIndex;
			
			// Sound
			Fabric.EventManager.Instance.PostEvent("Hud/Build");
	
			// Trigger removal of preview mode object
			MenuController.RemovePreviousMode();
			
			// 
			UIHelper.DismissServerWaitDialog();
			
			// Offer Evaluation:
			MonoSingletonAuto<OfferManager>.Instance.OnTriggerPointEvent(OfferManager.triggerPointEventID_UpgradeBuilding + "_" + cardID);
			
			// 
			MenuController.TransitionToPreviousMode();
		}
		else
		{
			UIHelper.DismissServerWaitDialog();			
			
			ServerErrorHandler.ProcessServerError();
		}		
	}
	
	/// <summary>
	/// Runs after the gold purchase attempt. If it was not cancelled, it sends the build or upgrade
	/// request with the instant flag set to true. Info and None views send nothing.
	/// </summary>
	void OnAction1ResultDelegate(bool purchaseCancelled)
	{
		if (purchaseCancelled == false)
		{
			switch (displayType)
			{
				case DisplayType.Purchase:
				{
					UIHelper.ShowServerWaitDialog();
					
					// The analytics flag is set before the request goes out, because the server
					// response reads it to choose Insta or Start and whether to log build times.
					MonoSingletonAuto<AnalyticsDataManager>.Instance.PrepareForEvents();
					analyticsWasInstantBuildOrUpgrade = true;
					
					// blueprintExtID was taken from the card's externalID in PopulateForPurchase.
					MonoSingletonAuto<ProfileManager>.Instance.RequestPlotBuild(stateIndex, blueprintExtID, true, OnServerResponseRequestPlotBuild);
					break;
				}
				
				case DisplayType.Upgrade:
				{
					UIHelper.ShowServerWaitDialog();
					
					MonoSingletonAuto<AnalyticsDataManager>.Instance.PrepareForEvents();
					analyticsWasInstantBuildOrUpgrade = true;
					
					// Upgrade requests identify the plot only by stateIndex; no blueprint id is
					// needed.
					MonoSingletonAuto<ProfileManager>.Instance.RequestPlotUpgrade(stateIndex, true, OnServerResponseRequestPlotUpgrade);
					break;
				}
			}
		}
	}

	/// <summary>
	/// The gold path goes straight to the purchase attempt. Unlike the cash path, it does not check
	/// for another building in progress.
	/// </summary>
	void OnClickAction1(UIControl uiControl)
	{
		switch (displayType)
		{
			case DisplayType.Purchase:
			case DisplayType.Upgrade:
			{
				MenuMode_Helpers.AttemptPurchaseWithGold(costInGold, OnAction1ResultDelegate);
				break;
			}
		}
	}

	/// <summary>
	/// Cash counterpart of OnAction1ResultDelegate, sending requests with instant set to false. On
	/// cancel it resumes the top strip, which OnClickAction2 or OnFinishBuildFirst suspended before
	/// the cash attempt.
	/// </summary>
	void OnAction2ResultDelegate(bool purchaseCancelled)
	{
		if (purchaseCancelled == false)
		{
			switch (displayType)
			{
				case DisplayType.Purchase:
				{
					UIHelper.ShowServerWaitDialog();
					
					MonoSingletonAuto<AnalyticsDataManager>.Instance.PrepareForEvents();
					analyticsWasInstantBuildOrUpgrade = false;
					
					MonoSingletonAuto<ProfileManager>.Instance.RequestPlotBuild(stateIndex, blueprintExtID, false, OnServerResponseRequestPlotBuild);
					break;
				}
				
				case DisplayType.Upgrade:
				{
					UIHelper.ShowServerWaitDialog();
					
					MonoSingletonAuto<AnalyticsDataManager>.Instance.PrepareForEvents();
					analyticsWasInstantBuildOrUpgrade = false;
					
					MonoSingletonAuto<ProfileManager>.Instance.RequestPlotUpgrade(stateIndex, false, OnServerResponseRequestPlotUpgrade);
					break;
				}
			}
		}
		else
		{
			ModalTopStripDialog.ResumeUpdate();
		}
	}
	
	/// <summary>
	/// A two-step flow. First gold is spent to finish the build already running on another plot.
	/// When the server confirms, the cash purchase for this property starts. The gold amount and
	/// plot index were saved by OnClickAction2 when the prompt opened.
	/// </summary>
	void OnFinishBuildFirst(UIControl uiControl)
	{
		// Attempt to spend some gold!
		MenuMode_Helpers.AttemptPurchaseWithGold(costToFinishCurrentBuild, (bool purchaseCancelled) =>
																		   {
																				if (purchaseCancelled == false)
																				{
																					// currentlyActiveBuildingStateIndex is the ID of the
																					// plot under construction, captured in
																					// OnClickAction2.
																					MonoSingletonAuto<ProfileManager>.Instance.RequestPlotFinishBuild(currentlyActiveBuildingStateIndex, (bool errorOccurred) =>
																																											{
																																												 if (errorOccurred == false)
																																												 {
																																													ModalTopStripDialog.SuspendUpdate();

																																													// Logged as a Skip with zero times, zero cash, and
																																													// the gold spent. If the building info lookup
																																													// failed, the card id falls back to an empty string
																																													// and the level to 0. For example, a 12-gold finish
																																													// logs cash 0 and gold 12.
																																													MonoSingletonAuto<AnalyticsDataManager>.Instance.PlayerInitiatesBuildAction(AnalyticsDataManager.BuildActions.Skip,
																																																												analyticsCurrentBuildInfo != null ? analyticsCurrentBuildInfo.neededCard : string.Empty,
																																																												analyticsCurrentBuildInfo != null ? analyticsCurrentBuildInfo.level : 0,
																																																												System.TimeSpan.Zero, System.TimeSpan.Zero,
																																																												0, costToFinishCurrentBuild);
																																													
																																													// Same cash purchase as the direct path, so its
																																													// result also ends in OnAction2ResultDelegate.
																																													MenuMode_Helpers.AttemptPurchaseWithCash(costInCash, OnAction2ResultDelegate);
																																												 }
																																												 else
																																												 {
																																													// On failure the wait dialog is closed and the error
																																													// goes to ServerErrorHandler. No cash purchase is
																																													// attempted.
																																													UIHelper.DismissServerWaitDialog();
																																													
																																													ServerErrorHandler.ProcessServerError();
																																												 }
																																											});
																				}
																		   }
																	   );
	}
	
	/// <summary>
	/// Before spending cash, it checks for another plot under construction. If one exists, it works
	/// out the gold needed to finish it, opens a prompt whose confirm button leads to
	/// OnFinishBuildFirst, and returns without buying. Otherwise it goes straight to the cash
	/// purchase.
	/// </summary>
	void OnClickAction2(UIControl uiControl)
	{
		switch (displayType)
		{
			case DisplayType.Purchase:
			case DisplayType.Upgrade:
			{
				MetaPlot plotInProgress = PlayerMapManager.GetResourceBeingBuilt();
				if (plotInProgress != null)
				{
					currentlyActiveBuildingStateIndex = plotInProgress.ID;
					
					//
					
					System.TimeSpan timeTillUpgrade = plotInProgress.TimeTillUpgrade.SpanToServer();
					// The remaining time is converted to gold when the click happens. The prompt
					// and OnFinishBuildFirst both use this stored amount, even if more time passes
					// before the player confirms.
					costToFinishCurrentBuild = MetaConstsManager.TimeToGold(timeTillUpgrade);

					analyticsCurrentBuildInfo = MapPlotBuildings.GetFromExternalID(plotInProgress.ExternalID);
					
					//
					
					ModalDialog modalGoldDialog = ModalDialog.FindDialogObject("UIRoot:Dialog");
					// If the dialog cannot be found or its camera cannot be set, no prompt
					// appears. The return below still prevents the cash purchase.
					if (modalGoldDialog != null && modalGoldDialog.SetDialogCamera(MenuController.CurrentPrimaryMenuScene()) == true)
					{
						modalGoldDialog.SetActionHandler(OnFinishBuildFirst);
						modalGoldDialog.SetCloseHandler(null);
						modalGoldDialog.InvokeDialogForHardCurrency(TextManager.Msg("PROPERTY_Details_FreeBuilderTitle"), TextManager.Msg("PROPERTY_Details_FreeBuilderPrompt"), costToFinishCurrentBuild);
					}
					
					return;
				}
			
				// Nothing else is building, so attempt to spend cash!
				ModalTopStripDialog.SuspendUpdate();
				// The top strip stays suspended until OnAction2ResultDelegate resumes it on
				// cancel, or a server response resumes it.
				MenuMode_Helpers.AttemptPurchaseWithCash(costInCash, OnAction2ResultDelegate);
				break;
			}
		}
	}
	
	// -----------------------------------------------
	// Set state...
	// -----------------------------------------------
	
	public void PerformOnGUI()
	{
		// Draws the debug test menu for the main menu mode.
		MenuController.OnGUI_TestDebugMenu(MenuController.MenuModes.mainMenu);
	}
	
	/// <summary>
	/// Turns off every camera, enables only this scene's camera and binds the UI root to it, then
	/// fills the controls for the current display type. None matches no case, so the controls keep
	/// whatever they held before.
	/// </summary>
	void InitMenuScene(MenuController menuController)
	{
		// Disable all cameras
		MenuController.DisableAllCameras();

		// Enable our camera
		Camera camera = MenuController.GetSceneCamera(modeScene);
		camera.GetComponent<Camera>().enabled = true;
		
		//
		MenuController.SetUIRootCamera(modeScene);
		
		//
		switch (displayType)
		{
			case DisplayType.Info:
			{
				PopulateForInfoOnly(setupData_cardDef, setupData_buildingInfo);
				break;
			}
			
			case DisplayType.Purchase:
			{
				PopulateForPurchase(setupData_stateIndex, setupData_cardDef, setupData_buildingInfo);
				break;
			}
			
			case DisplayType.Upgrade:
			{
				PopulateForUpgrade(setupData_stateIndex, setupData_cardDef, setupData_buildingInfo, setupData_upgradedBuildingInfo);
				break;
			}
		}
	}
	
	// -----------------------------------------------
	// Internal details...
	// -----------------------------------------------
	
	UIGrid uiGridMainLayout = null;
	/// <summary>
	/// Control references filled once in Awake. They are read by every populate, benefit and
	/// material method.
	/// </summary>
	UIImage uiImagePreview = null;
	UIImage uiImageBuildingIcon = null;
	UITextBlock uiTextBlockDescription = null;
	UITextBlock uiTextBlockName = null;
	UITextBlock uiTextBlockSubName = null;

	UIElement uiInfoElementBenefit = null;
	UITextBlock uiInfoTextBlockBenefitPrompt = null;
	UITextBlock uiInfoTextBlockBenefit = null;
	UITextBlock uiInfoTextBlockBenefitUpgrade = null;
	
	UIElement uiInfoElementBenefitLimit = null;	
	UITextBlock uiInfoTextBlockBenefitLimitPrompt = null;
	UITextBlock uiInfoTextBlockBenefitLimit = null;
	UITextBlock uiInfoTextBlockBenefitLimitUpgrade = null;

	UIElement uiInfoElementComment = null;	
	UITextBlock uiInfoTextBlockComment = null;
	
	UIElement uiInfoElementGainedXP = null;
	UITextBlock uiInfoTextBlockGainedXP = null;
	UIElement uiInfoElementBuildTime = null;
	UITextBlock uiInfoTextBlockBuildTime = null;
	
	UITextBlock uiTextBlockAction1 = null;
	UITextBlock uiTextBlockAction2 = null;

	UIElement uiElementButtonsRow = null;

	XUIButton buttonAction1 = new XUIButton();
	XUIButton buttonAction2 = new XUIButton();

	/// <summary>
	/// The plot index sent with build and upgrade requests, and flagged as upgrading after a
	/// successful upgrade. It is -1 in info view.
	/// </summary>
	int stateIndex = -1;
	/// <summary>
	/// Card externalID for purchases; -1 for info and upgrade views, because the upgrade request
	/// does not take it.
	/// </summary>
	int blueprintExtID = -1;
	
	/// <summary>
	/// Stored by Populate. The server response handlers read these to choose the card id, level and
	/// times for analytics.
	/// </summary>
	MapPlotBuildings.Info buildingInfo = null;
	MapPlotBuildings.Info upgradedBuildingInfo = null;
	
	/// <summary>
	/// Cash and gold prices shown on the buttons and charged on click. They are -1 in info view,
	/// where the buttons are hidden.
	/// </summary>
	int costInCash = -1;
	int costInGold = -1;

	// Used for Purchases and Upgrades
	bool returnToPreviousMode = false;

	// Used for Upgrades which require clearing of another upgrade in progress	
	int currentlyActiveBuildingStateIndex = -1;
	
	/// <summary>
	/// True for gold (instant) requests and false for cash requests. It is set just before each
	/// request and read by the server response handlers.
	/// </summary>
	bool analyticsWasInstantBuildOrUpgrade = false;
	/// <summary>
	/// Info for the building being skipped via OnFinishBuildFirst. It is looked up by external ID
	/// in OnClickAction2.
	/// </summary>
	MapPlotBuildings.Info analyticsCurrentBuildInfo = null;
	
	/// <summary>
	/// Asset paths currently requested or held. An empty string means nothing to release: CleanUp
	/// skips RemoveAsset, and late load callbacks are ignored.
	/// </summary>
	string materialBannerAsset = string.Empty;
	string materialIconAsset = string.Empty;
	/// <summary>
	/// Set when a load callback keeps its asset, and reset when a new load starts.
	/// </summary>
	bool materialBannerLoaded = false;
	bool materialIconLoaded = false;

	/// <summary>
	/// Set by Populate and cleared by Update once asset loading finishes.
	/// </summary>
	bool waitingForImages = false;
	/// <summary>
	/// Gold needed to finish the other plot's build. It is set in OnClickAction2 and charged and
	/// logged in OnFinishBuildFirst.
	/// </summary>
	int costToFinishCurrentBuild = 0;
	int tempGoldAmount = 0;
	
	/// <summary>
	/// Read-only view. No plot, no costs, no action buttons, and no build time or XP rows; the
	/// description and benefit rows from Populate remain.
	/// </summary>
	public void PopulateForInfoOnly(PropertyCardDefinition cardDef, MapPlotBuildings.Info buildingInfo)
	{
		stateIndex = -1;
		blueprintExtID = cardDef.externalID;

		costInCash = -1;
		costInGold = -1;
		
		// No need as we cannot make purchases
		returnToPreviousMode = false;

		Populate(cardDef, buildingInfo, null);
		
		uiInfoElementBuildTime.Visibility = UIElement.VisibilityType.Collapsed;
		uiInfoElementGainedXP.Visibility = UIElement.VisibilityType.Collapsed;
		
		uiElementButtonsRow.Visibility = UIElement.VisibilityType.Collapsed;
		buttonAction1.SetActive(false);
		buttonAction2.SetActive(false);
	}
	
	/// <summary>
	/// Gold price is the adjusted cash cost converted to gold plus the adjusted build time
	/// converted to gold. For example, if CashToGold gives 10 and TimeToGold gives 5, the instant
	/// button shows 15.
	/// </summary>
	public void PopulateForPurchase(int stateIndex, PropertyCardDefinition cardDef, MapPlotBuildings.Info buildingInfo)
	{
		this.stateIndex = stateIndex;
		blueprintExtID = cardDef.externalID;
		
		costInCash = buildingInfo.GetAdjustedCost();
		costInGold = MetaConstsManager.CashToGold(buildingInfo.GetAdjustedCost()) + MetaConstsManager.TimeToGold(buildingInfo.GetAdjustedBuildTime());
		
		returnToPreviousMode = true;

		Populate(cardDef, buildingInfo, null);
		
		uiInfoElementBuildTime.Visibility = UIElement.VisibilityType.Visible;
		uiInfoElementGainedXP.Visibility = UIElement.VisibilityType.Visible;
		
		uiElementButtonsRow.Visibility = UIElement.VisibilityType.Visible;

		// Check if we can still build more of these
		int numberOwned = PlayerMapManager.GetNumberOwned(cardDef.friendlyID);
		
		// Gold
		uiTextBlockAction1.TextManagerMessage = "PROPERTY_Details_InstantBuildButton";
		buttonAction1.SetText(string.Format("{0}", costInGold));
		// Both buttons are disabled once the number owned reaches the card's build limit; with
		// buildMax 3 and 3 owned, neither can be pressed. The cash button is also disabled during
		// the instant-build tutorial step, which leaves only the gold option.
		buttonAction1.EnableButton(numberOwned < buildingInfo.buildMax);
		buttonAction1.SetActive(true);
		
		// Cash
		uiTextBlockAction2.TextManagerMessage = "PROPERTY_Details_BuildButton";	
		buttonAction2.SetText(string.Format("{0}", costInCash));
		buttonAction2.EnableButton(numberOwned < buildingInfo.buildMax &&
								   UITutorialArrowHelpers.tutorialType != UITutorialArrowHelpers.TutorialType.BuildMobBank_SelectInstantBuild);
		buttonAction2.SetActive(true);
		
		//
			
		if (UITutorialArrowHelpers.GetFocusOn_ResourceSpecDialog_PurchaseInstant())
		{
			UITutorialArrow.Track(buttonAction1.GetUIButton(), UITutorialArrow.Position.AboveLeft);
		}
	}
	
	/// <summary>
	/// Prices come from the next level's info. The gold price uses the same cash-plus-time
	/// conversion as purchases. Both buttons are always enabled here, with no ownership limit
	/// check.
	/// </summary>
	public void PopulateForUpgrade(int stateIndex, PropertyCardDefinition cardDef, MapPlotBuildings.Info buildingInfo, MapPlotBuildings.Info upgradedBuildingInfo)
	{
		this.stateIndex = stateIndex;
		blueprintExtID = -1;
		
		costInCash = upgradedBuildingInfo.GetAdjustedCost();
		costInGold = MetaConstsManager.CashToGold(upgradedBuildingInfo.GetAdjustedCost()) + MetaConstsManager.TimeToGold(upgradedBuildingInfo.GetAdjustedBuildTime());

		returnToPreviousMode = false;
		
		Populate(cardDef, buildingInfo, upgradedBuildingInfo);
		
		uiInfoElementBuildTime.Visibility = UIElement.VisibilityType.Visible;
		uiInfoElementGainedXP.Visibility = UIElement.VisibilityType.Visible;
		
		uiElementButtonsRow.Visibility = UIElement.VisibilityType.Visible;
		
		// Gold
		uiTextBlockAction1.TextManagerMessage = "PROPERTY_Details_InstantUpgradeButton";
		buttonAction1.SetText(string.Format("{0}", costInGold));
		buttonAction1.EnableButton(true);
		buttonAction1.SetActive(true);
		
		// Cash
		uiTextBlockAction2.TextManagerMessage = "PROPERTY_Details_UpgradeButton";
		buttonAction2.SetText(string.Format("{0}", costInCash));
		buttonAction2.EnableButton(true);
		buttonAction2.SetActive(true);	
	}

	/// <summary>
	/// Fills everything shared by the three views. It saves the building infos for the server
	/// handlers, starts the material loads, and chooses the description, title, benefit rows and
	/// wait dialog. A non-null upgradedBuildingInfo switches the text to upgrade wording and signed
	/// changes.
	/// </summary>
	void Populate(PropertyCardDefinition cardDef, MapPlotBuildings.Info buildingInfo, MapPlotBuildings.Info upgradedBuildingInfo)
	{
		this.buildingInfo = buildingInfo;
		this.upgradedBuildingInfo = upgradedBuildingInfo;
		
		// GUI hack
		List<UIGridRow> rowDefs = new List<UIGridRow>(uiGridMainLayout.RowDefinitions);
		rowDefs[1].MaxHeight = Screen.width * 0.5f;
		uiGridMainLayout.RowDefinitions = rowDefs;

		// Basic visual
		uiImagePreview.TintColour = Color.black;
		uiImageBuildingIcon.TintColour = Color.black;
		
		// LoadMaterial calls CleanUp first, so materials from a previous visit are released before
		// new ones are requested.
		LoadMaterial(cardDef.friendlyID);

		// Query description...
		string textManagerKeyScriptCard = "CDESC_" + cardDef.friendlyID + "_" + (upgradedBuildingInfo != null ? upgradedBuildingInfo.level : buildingInfo.level);
		if (TextManager.GetHasMessage(textManagerKeyScriptCard) == false)
		{
			textManagerKeyScriptCard = "CDESC_" + cardDef.friendlyID;
		}
		
		//
		
		string descriptionText = TextManager.Msg(textManagerKeyScriptCard);
		
		// The mansion adds a second paragraph with live totals, filled into the message's
		// placeholder tags.
		if (buildingInfo.bType == PlayerMapManager.mansionBuildingType)
		{
			string mansionInfo = TextManager.Msg("PROPERTY_Details_MansionInfo");
			
			mansionInfo = mansionInfo.Replace("<PROPERTYCOUNT>", PlayerMapManager.GetNumberOwned().ToString());
			mansionInfo = mansionInfo.Replace("<HOURLYINCOME>", PlayerMapManager.CalculateResourceCashIncomePerHour().ToString());
			mansionInfo = mansionInfo.Replace("<INCOMESTORAGE>", PlayerMapManager.CalculateResourceCashStorage().ToString());
			mansionInfo = mansionInfo.Replace("<MAXCASHCAP>", MonoSingletonAuto<ProfileManager>.Instance.CalulateCashCap().ToString());
			mansionInfo = mansionInfo.Replace("<STATESOWNED>", PlayerMapManager.GetPlotsOwned().ToString());

			descriptionText += "\n\n" + mansionInfo;
		}

		uiTextBlockDescription.Text = descriptionText;
		
		//

		if (upgradedBuildingInfo != null)
		{		
			// Info: Cost / Time / XP
	
			uiInfoTextBlockBuildTime.Text = MenuMode_Helpers.FormatTime(upgradedBuildingInfo.GetAdjustedBuildTime());
			uiInfoTextBlockGainedXP.Text = string.Format("+{0}", upgradedBuildingInfo.GetBuildRewardAsXPString());
			
			// Title
			
			string cardName = MonoSingletonAuto<CardDefinitionManager>.Instance.CardTitleText(cardDef.friendlyID);
			// Upgrade title: the card name and the level being upgraded to. The owned-count
			// subtitle is cleared and collapsed.
			uiTextBlockName.Text = TextManager.Msg("PROPERTY_Details_UpgradePrompt").Replace("<NAME>", cardName).Replace("<LEVEL>", upgradedBuildingInfo.level.ToString());
			
			// Sub Title
			
			uiTextBlockSubName.Text = string.Empty;
			uiTextBlockSubName.Visibility = UIElement.VisibilityType.Collapsed;

		}
		else
		{	

			// Info: Cost / Time / XP
	
			uiInfoTextBlockBuildTime.Text = MenuMode_Helpers.FormatTime(buildingInfo.GetAdjustedBuildTime());
			uiInfoTextBlockGainedXP.Text = string.Format("+{0}", buildingInfo.GetBuildRewardAsXPString());

			// Title
			
			string cardName = MonoSingletonAuto<CardDefinitionManager>.Instance.CardTitleText(cardDef.friendlyID);
			// Title for info and purchase views: the card name at the current level, with the
			// owned-count text as a visible subtitle.
			uiTextBlockName.Text = TextManager.Msg("PROPERTY_Details_InfoPrompt").Replace("<NAME>", cardName).Replace("<LEVEL>", buildingInfo.level.ToString());
			
			// Sub Title
			
			uiTextBlockSubName.Text = PlayerMapManager.GetNumberOwnedAsText(cardDef.friendlyID, true);
			uiTextBlockSubName.Visibility = UIElement.VisibilityType.Visible;
		}


		// Comment
		uiInfoElementComment.Visibility = UIElement.VisibilityType.Collapsed;

		//
		switch (buildingInfo.GetBenefitType())
		{
			// Layout choice is based only on the current level's info. Cash and Extortion share
			// one layout and Gacha has its own. Anything else falls through to the buff type, and
			// if no buff type matches, the generic stored-cash and max-buildable layout is used.
			case MapPlotBuildings.Info.BenefitType.Cash:
			{
				PopulateBenefit_Cash(cardDef, buildingInfo, upgradedBuildingInfo);
				break;
			}

			case MapPlotBuildings.Info.BenefitType.Extortion:
			{
				PopulateBenefit_Extortion(cardDef, buildingInfo, upgradedBuildingInfo);
				break;
			}
			
			case MapPlotBuildings.Info.BenefitType.Gacha:
			{
				PopulateBenefit_Gacha(cardDef, buildingInfo, upgradedBuildingInfo);
				break;
			}
			
			case MapPlotBuildings.Info.BenefitType.None:
			default:
			{
				switch (buildingInfo.GetBuffType())
				{
					case MapPlotBuildings.Info.BuffType.DiscountBuildingCost:
					{
						PopulateBenefit_DiscountBuildingCost(cardDef, buildingInfo, upgradedBuildingInfo);
						break;
					}

					case MapPlotBuildings.Info.BuffType.DiscountWeaponPrice:
					{
						PopulateBenefit_DiscountWeaponPrice(cardDef, buildingInfo, upgradedBuildingInfo);
						break;
					}
					
					case MapPlotBuildings.Info.BuffType.HealthRestoreRate:
					{
						PopulateBenefit_HealthRestoreRate(cardDef, buildingInfo, upgradedBuildingInfo);
						break;
					}

					case MapPlotBuildings.Info.BuffType.ReduceBuildingTime:
					{
						PopulateBenefit_ReduceBuildingTime(cardDef, buildingInfo, upgradedBuildingInfo);
						break;
					}
					
					case MapPlotBuildings.Info.BuffType.SkipBuildingTime:
					{
						PopulateBenefit_SkipBuildingTime(cardDef, buildingInfo, upgradedBuildingInfo);
						break;
					}
					
					case MapPlotBuildings.Info.BuffType.None:
					default:
					{
						// Generic fallback
						PopulateBenefit_Generic(cardDef, buildingInfo, upgradedBuildingInfo);
						break;
					}
				}
			
				break;
			}
		}

		// Wait for images
		waitingForImages = true;
		// Shown after the loads are requested. Update dismisses it once the material manager
		// reports no loading.
		UIHelper.ShowServerWaitDialog();
	}
	
	/// <summary>
	/// Releases the previous materials, then requests the banner and map icon for this card. Each
	/// path is recorded and its loaded flag cleared before LoadAsset, so the callback's non-empty
	/// path check passes whenever it runs.
	/// </summary>
	void LoadMaterial(string friendlyID)
	{
		CleanUp();
			
		//
		
		string bannerPath = MonoSingletonAuto<CardDefinitionManager>.Instance.RequestCardImageMaterialPath(friendlyID, CardDefinitionManager.CardGFXType.BuildingBanner, string.Empty);
		
		materialBannerAsset = bannerPath;
        materialBannerLoaded = false;

        bool ret = MonoSingletonAuto<CardMaterialManager>.Instance.LoadAsset(bannerPath, MaterialBannerLoaded, CardDefinitionManager.CardGFXType.BuildingBanner);
        
		//
		
		string iconPath = MonoSingletonAuto<CardDefinitionManager>.Instance.RequestCardImageMaterialPath(friendlyID, CardDefinitionManager.CardGFXType.MapIcon, string.Empty);
		
		materialIconAsset = iconPath;
        materialIconLoaded = false;
		
		ret = MonoSingletonAuto<CardMaterialManager>.Instance.LoadAsset(iconPath, MaterialIconLoaded, CardDefinitionManager.CardGFXType.MapIcon);
	}
	
	/// <summary>
	/// Ignored once CleanUp has cleared the banner path. A null asset is unloaded and its loading
	/// flag cleared, leaving the black atlas sprite. If AddAsset accepts the asset, it is kept and
	/// assigned to the preview; if not, it is unloaded again.
	/// </summary>
	public void MaterialBannerLoaded(AssetRef aref)
	{
		if (materialBannerAsset != string.Empty)
		{
			if (aref.Asset == null)
			{
				MonoSingletonAuto<CardMaterialManager>.Instance.UnLoadAsset(aref.AssetPath);
				MonoSingletonAuto<CardMaterialManager>.Instance.ClearLoadingFlag(aref.AssetPath);
			}
			else if (MonoSingletonAuto<CardMaterialManager>.Instance.AddAsset(aref.AssetPath) == true)
			{
				materialBannerAsset = aref.AssetPath;
		        materialBannerLoaded = true;
		        		
			    AssignMaterialBanner(aref);
			}
			else
			{
				MonoSingletonAuto<CardMaterialManager>.Instance.UnLoadAsset(aref.AssetPath);
			}
		}
	}
	
	/// <summary>
	/// Same handling as the banner callback, applied to the map icon image.
	/// </summary>
	public void MaterialIconLoaded(AssetRef aref)
	{
		if (materialIconAsset != string.Empty)
		{
			if (aref.Asset == null)
			{
				MonoSingletonAuto<CardMaterialManager>.Instance.UnLoadAsset(aref.AssetPath);
				MonoSingletonAuto<CardMaterialManager>.Instance.ClearLoadingFlag(aref.AssetPath);
			}
			else if (MonoSingletonAuto<CardMaterialManager>.Instance.AddAsset(aref.AssetPath) == true)
			{
				materialIconAsset = aref.AssetPath;
		        materialIconLoaded = true;
		        		
			    AssignMaterialIcon(aref);
			}
			else
			{
				MonoSingletonAuto<CardMaterialManager>.Instance.UnLoadAsset(aref.AssetPath);
			}
		}
	}
	
	/// <summary>
	/// Switches the preview from the atlas sprite to the loaded material and clears the black tint.
	/// </summary>
	void AssignMaterialBanner(AssetRef aref)
	{
		uiImagePreview.Type = UIImage.ImageType.Material;
		uiImagePreview.ImageMaterial = aref.Asset as Material;
		uiImagePreview.TintColour = Color.white;
	}
	
	/// <summary>
	/// Switches the building icon to the loaded material and clears the black tint.
	/// </summary>
	void AssignMaterialIcon(AssetRef aref)
	{
		uiImageBuildingIcon.Type = UIImage.ImageType.Material;
		uiImageBuildingIcon.ImageMaterial = aref.Asset as Material;
		uiImageBuildingIcon.TintColour = Color.white;
	}
		
	/// <summary>
	/// The atlas sprites are put back first, so the images no longer use the materials when they
	/// are removed from the manager. Clearing both paths afterwards makes any late load callback
	/// ignore its asset.
	/// </summary>
	public void CleanUp()
	{
		// Bind atlas back to controls
		RestoreAtlasMaterial();

		//
		
		if (materialBannerAsset != string.Empty)
		{
			MonoSingletonAuto<CardMaterialManager>.Instance.RemoveAsset(materialBannerAsset);			
		}

		if (materialIconAsset != string.Empty)
		{
			MonoSingletonAuto<CardMaterialManager>.Instance.RemoveAsset(materialIconAsset);			
		}
		
		materialBannerAsset = string.Empty;
		materialIconAsset = string.Empty;
	}
	
	/// <summary>
	/// Returns both images to the "blueprintCasino" atlas sprite with a black tint. This is the
	/// placeholder shown until a material loads.
	/// </summary>
	public void RestoreAtlasMaterial()
	{
		uiImagePreview.ImageMaterial = null;
		uiImagePreview.AtlasSprite = "blueprintCasino";
		uiImagePreview.Type = UIImage.ImageType.Atlas;
		uiImagePreview.TintColour = Color.black;
		
		//
		
		uiImageBuildingIcon.ImageMaterial = null;
		uiImageBuildingIcon.AtlasSprite = "blueprintCasino";
		uiImageBuildingIcon.Type = UIImage.ImageType.Atlas;
		uiImageBuildingIcon.TintColour = Color.black;
	}
		
	/// <summary>
	/// Shows production rate and storage cap. In upgrade view each row also shows a signed change
	/// against the next level. The rate is rounded, so 12.4 shows as 12. With an upgraded rate of
	/// 15.6, the change is round(3.2) = 3; a zero change leaves the upgrade text empty.
	/// </summary>
	void PopulateBenefit_Cash(PropertyCardDefinition cardDef, MapPlotBuildings.Info buildingInfo, MapPlotBuildings.Info upgradedBuildingInfo)
	{
		uiInfoTextBlockBenefitPrompt.TextManagerMessage = "PROPERTY_Benefit_Cash_ValuePrompt";
		uiInfoTextBlockBenefitLimitPrompt.TextManagerMessage = "PROPERTY_Benefit_Cash_ValueLimitPrompt";

		if (upgradedBuildingInfo != null)
		{		
			// Production Value
			int hourlyCashPerSec = Mathf.RoundToInt(buildingInfo.resourceRate);
			uiInfoTextBlockBenefit.Text = TextManager.Msg("PROPERTY_Benefit_Cash_Value").Replace("<VALUE>", hourlyCashPerSec.ToString());
	
			// Upgraded Value
			int hourlyCashPerSecUpgrade = Mathf.RoundToInt(upgradedBuildingInfo.resourceRate - buildingInfo.resourceRate);
			if (hourlyCashPerSecUpgrade != 0)
			{
				uiInfoTextBlockBenefitUpgrade.Text = ((hourlyCashPerSecUpgrade < 0) ? "-" : "+") + TextManager.Msg("PROPERTY_Benefit_Cash_Value").Replace("<VALUE>", hourlyCashPerSecUpgrade.ToString());
			}
			else
			{
				uiInfoTextBlockBenefitUpgrade.Text = string.Empty;
			}	

			// Cap Value
			hourlyCashPerSec = buildingInfo.resourceMax;
			uiInfoTextBlockBenefitLimit.Text = TextManager.Msg("PROPERTY_Benefit_Cash_Value").Replace("<VALUE>", hourlyCashPerSec.ToString());

			// Upgraded Value
			hourlyCashPerSecUpgrade = upgradedBuildingInfo.resourceMax - buildingInfo.resourceMax;
			if (hourlyCashPerSecUpgrade != 0)
			{
				uiInfoTextBlockBenefitLimitUpgrade.Text = ((hourlyCashPerSecUpgrade < 0) ? "-" : "+") + TextManager.Msg("PROPERTY_Benefit_Cash_Value").Replace("<VALUE>", hourlyCashPerSecUpgrade.ToString());
			}
			else
			{
				uiInfoTextBlockBenefitLimitUpgrade.Text = string.Empty;
			}
		}
		else
		{
			// Production Value
			int hourlyCashPerSec = Mathf.RoundToInt(buildingInfo.resourceRate);
			uiInfoTextBlockBenefit.Text = TextManager.Msg("PROPERTY_Benefit_Cash_Value").Replace("<VALUE>", hourlyCashPerSec.ToString());
			uiInfoTextBlockBenefitUpgrade.Text = string.Empty;

			// Cap Value
			hourlyCashPerSec = buildingInfo.resourceMax;
			uiInfoTextBlockBenefitLimit.Text = TextManager.Msg("PROPERTY_Benefit_Cash_Value").Replace("<VALUE>", hourlyCashPerSec.ToString());
			uiInfoTextBlockBenefitLimitUpgrade.Text = string.Empty;
		}	

		//

		uiInfoElementBenefit.Visibility = UIElement.VisibilityType.Visible;
		uiInfoElementBenefitLimit.Visibility = UIElement.VisibilityType.Visible;


		// Comment on bonus income from current business attribute level...
		
		float bonusExtra = MonoSingletonAuto<ProfileManager>.Instance.AttributeBusinessRemapValue() - 100;
		if (bonusExtra > 0.0f)
		{
			uiInfoTextBlockComment.Text = TextManager.Msg("PROPERTY_Comment_Cash").Replace("<PERCENTEXTRA>", bonusExtra.ToString());

			if (uiInfoTextBlockComment.Text.Length > 0)
			{
				uiInfoElementComment.Visibility = UIElement.VisibilityType.Visible;
			}
		}
	}
	
	/// <summary>
	/// Shared single-row layout for the buff types. The value is buffValue times the multiplier,
	/// rounded. The change is taken from the scaled values before rounding: 2.4 to 3.1 gives
	/// round(0.7) = 1. The limit row is always collapsed.
	/// </summary>
	void PopulateBenefit_GenericBuff(PropertyCardDefinition cardDef, MapPlotBuildings.Info buildingInfo, MapPlotBuildings.Info upgradedBuildingInfo,
									 string managerTextValue, string managerTextValuePrompt, float valueMultipler)
	{
		uiInfoTextBlockBenefitPrompt.TextManagerMessage = managerTextValuePrompt;

		if (upgradedBuildingInfo != null)
		{		
			// Production Value
			int value = Mathf.RoundToInt(buildingInfo.buffValue * valueMultipler);
			uiInfoTextBlockBenefit.Text = TextManager.Msg(managerTextValue).Replace("<VALUE>", value.ToString());
	
			// Upgraded Value
			int valueUpgrade = Mathf.RoundToInt((upgradedBuildingInfo.buffValue * valueMultipler) - (buildingInfo.buffValue * valueMultipler));
			if (valueUpgrade != 0)
			{
				uiInfoTextBlockBenefitUpgrade.Text = ((valueUpgrade < 0) ? "-" : "+") + TextManager.Msg(managerTextValue).Replace("<VALUE>", valueUpgrade.ToString());
			}
			else
			{
				uiInfoTextBlockBenefitUpgrade.Text = string.Empty;
			}	
		}
		else
		{
			// Production Value
			int value = Mathf.RoundToInt(buildingInfo.buffValue * valueMultipler);
			uiInfoTextBlockBenefit.Text = TextManager.Msg(managerTextValue).Replace("<VALUE>", value.ToString());
			uiInfoTextBlockBenefitUpgrade.Text = string.Empty;
		}	

		//

		uiInfoElementBenefit.Visibility = UIElement.VisibilityType.Visible;
		uiInfoElementBenefitLimit.Visibility = UIElement.VisibilityType.Collapsed;
	}
	
	void PopulateBenefit_DiscountBuildingCost(PropertyCardDefinition cardDef, MapPlotBuildings.Info buildingInfo, MapPlotBuildings.Info upgradedBuildingInfo)
	{
		PopulateBenefit_GenericBuff(cardDef, buildingInfo, upgradedBuildingInfo,
								    "PROPERTY_Benefit_DiscountBuildingCost_Value", "PROPERTY_Benefit_DiscountBuildingCost_ValuePrompt", 1.0f);
	}
	
	void PopulateBenefit_DiscountWeaponPrice(PropertyCardDefinition cardDef, MapPlotBuildings.Info buildingInfo, MapPlotBuildings.Info upgradedBuildingInfo)
	{
		PopulateBenefit_GenericBuff(cardDef, buildingInfo, upgradedBuildingInfo,
								    "PROPERTY_Benefit_DiscountWeaponPrice_Value", "PROPERTY_Benefit_DiscountWeaponPrice_ValuePrompt", 1.0f);
	}
	
	/// <summary>
	/// Extortion uses the same rate and cap layout as cash.
	/// </summary>
	void PopulateBenefit_Extortion(PropertyCardDefinition cardDef, MapPlotBuildings.Info buildingInfo, MapPlotBuildings.Info upgradedBuildingInfo)
	{
		// Same...
		PopulateBenefit_Cash(cardDef, buildingInfo, upgradedBuildingInfo);
	}
	
	/// <summary>
	/// Shows the minutes per unit as 60 divided by resourceRate, so a rate of 2 gives 30 minutes.
	/// Upgrading to rate 3 gives 20, a change of -10. The sign is written separately and the
	/// absolute value formatted, so the text reads "-" followed by 10 minutes.
	/// </summary>
	void PopulateBenefit_Gacha(PropertyCardDefinition cardDef, MapPlotBuildings.Info buildingInfo, MapPlotBuildings.Info upgradedBuildingInfo)
	{
		uiInfoTextBlockBenefitPrompt.TextManagerMessage = "PROPERTY_Benefit_Gacha_ValuePrompt";

		if (upgradedBuildingInfo != null)
		{		
			// Production Value
			int benefit = Mathf.RoundToInt(60.0f / buildingInfo.resourceRate);
			uiInfoTextBlockBenefit.Text = MenuMode_Helpers.FormatTime(System.TimeSpan.FromMinutes(benefit));
	
			// Upgraded Value
			int benefitUpgrade = Mathf.RoundToInt(60.0f / upgradedBuildingInfo.resourceRate) - Mathf.RoundToInt(60.0f / buildingInfo.resourceRate);
			if (benefitUpgrade != 0)
			{	
				// NOTE: Need to invert values when time as a reduction (we use signs to represent interpretation)
				uiInfoTextBlockBenefitUpgrade.Text = ((benefitUpgrade < 0) ? "-" : "+") + MenuMode_Helpers.FormatTime(System.TimeSpan.FromMinutes(Mathf.Abs(benefitUpgrade)));
			}
			else
			{
				uiInfoTextBlockBenefitUpgrade.Text = string.Empty;
			}	
		}
		else
		{
			// Production Value
			int benefit = Mathf.RoundToInt(60.0f / buildingInfo.resourceRate);
			uiInfoTextBlockBenefit.Text = MenuMode_Helpers.FormatTime(System.TimeSpan.FromMinutes(benefit));
			uiInfoTextBlockBenefitUpgrade.Text = string.Empty;
		}	

		//

		uiInfoElementBenefit.Visibility = UIElement.VisibilityType.Visible;
		uiInfoElementBenefitLimit.Visibility = UIElement.VisibilityType.Collapsed;
	}
	
	void PopulateBenefit_HealthRestoreRate(PropertyCardDefinition cardDef, MapPlotBuildings.Info buildingInfo, MapPlotBuildings.Info upgradedBuildingInfo)
	{
		PopulateBenefit_GenericBuff(cardDef, buildingInfo, upgradedBuildingInfo,
								    "PROPERTY_Benefit_HealthRestoreRate_Value", "PROPERTY_Benefit_HealthRestoreRate_ValuePrompt", 1.0f);
	}
	
	void PopulateBenefit_ReduceBuildingTime(PropertyCardDefinition cardDef, MapPlotBuildings.Info buildingInfo, MapPlotBuildings.Info upgradedBuildingInfo)
	{
		PopulateBenefit_GenericBuff(cardDef, buildingInfo, upgradedBuildingInfo,
								    "PROPERTY_Benefit_ReduceBuildingTime_Value", "PROPERTY_Benefit_ReduceBuildingTime_ValuePrompt", 1.0f);
	}

	void PopulateBenefit_SkipBuildingTime(PropertyCardDefinition cardDef, MapPlotBuildings.Info buildingInfo, MapPlotBuildings.Info upgradedBuildingInfo)
	{
		// Uses a multiplier from the meta constants; the other buff types pass 1.
		PopulateBenefit_GenericBuff(cardDef, buildingInfo, upgradedBuildingInfo,
								    "PROPERTY_Benefit_SkipBuildingTime_Value", "PROPERTY_Benefit_SkipBuildingTime_ValuePrompt", MetaConstsManager.metaConsts.architectUIPercentPerUnit);
	}
	
	/// <summary>
	/// Each row appears only when the current level's value is positive. A next level that adds
	/// stored cash or a build limit where the current level has none shows no row.
	/// </summary>
	void PopulateBenefit_Generic(PropertyCardDefinition cardDef, MapPlotBuildings.Info buildingInfo, MapPlotBuildings.Info upgradedBuildingInfo)
	{
		if (buildingInfo.storedCash > 0)
		{
			uiInfoTextBlockBenefitPrompt.TextManagerMessage = "PROPERTY_Benefit_StoredCash_ValuePrompt";

			if (upgradedBuildingInfo != null)
			{
				// Value
				int cashValue = buildingInfo.storedCash;
				uiInfoTextBlockBenefit.Text = TextManager.Msg("PROPERTY_Benefit_StoredCash_Value").Replace("<VALUE>", cashValue.ToString());
		
				// Upgraded Value
				int cashValueUpgrade = upgradedBuildingInfo.storedCash - buildingInfo.storedCash;
				if (cashValueUpgrade != 0)
				{
					uiInfoTextBlockBenefitUpgrade.Text = ((cashValueUpgrade < 0) ? "-" : "+") + TextManager.Msg("PROPERTY_Benefit_StoredCash_Value").Replace("<VALUE>", cashValueUpgrade.ToString());
				}
				else
				{
					uiInfoTextBlockBenefitUpgrade.Text = string.Empty;
				}	
			}
			else
			{
				// Value
				int cashValue = buildingInfo.storedCash;
				uiInfoTextBlockBenefit.Text = TextManager.Msg("PROPERTY_Benefit_StoredCash_Value").Replace("<VALUE>", cashValue.ToString());
				uiInfoTextBlockBenefitUpgrade.Text = string.Empty;
			}

			uiInfoElementBenefit.Visibility = UIElement.VisibilityType.Visible;
		}
		else
		{
			uiInfoElementBenefit.Visibility = UIElement.VisibilityType.Collapsed;
		}

		//

		if (buildingInfo.maxBuildable > 0)
		{
			uiInfoTextBlockBenefitLimitPrompt.TextManagerMessage = "PROPERTY_Benefit_MaxBuildable_ValuePrompt";
			
			if (upgradedBuildingInfo != null)
			{
				// Value
				int maxBuildableValue = buildingInfo.maxBuildable;
				uiInfoTextBlockBenefitLimit.Text = TextManager.Msg("PROPERTY_Benefit_MaxBuildable_Value").Replace("<VALUE>", maxBuildableValue.ToString());
		
				// Upgraded Value
				int maxBuildableValueUpgrade = upgradedBuildingInfo.maxBuildable - buildingInfo.maxBuildable;
				if (maxBuildableValueUpgrade != 0)
				{
					uiInfoTextBlockBenefitLimitUpgrade.Text = ((maxBuildableValueUpgrade < 0) ? "-" : "+") + TextManager.Msg("PROPERTY_Benefit_MaxBuildable_Value").Replace("<VALUE>", maxBuildableValueUpgrade.ToString());
				}
				else
				{
					uiInfoTextBlockBenefitLimitUpgrade.Text = string.Empty;
				}	
			}
			else
			{
				// Value
				int maxBuildableValue = buildingInfo.maxBuildable;
				uiInfoTextBlockBenefitLimit.Text = TextManager.Msg("PROPERTY_Benefit_MaxBuildable_Value").Replace("<VALUE>", maxBuildableValue.ToString());
				uiInfoTextBlockBenefitLimitUpgrade.Text = string.Empty;
			}

			uiInfoElementBenefitLimit.Visibility = UIElement.VisibilityType.Visible;
		}
		else
		{
			uiInfoElementBenefitLimit.Visibility = UIElement.VisibilityType.Collapsed;
		}
	}

	// -----------------------------------------------
	// Callback handlers...
	// -----------------------------------------------
	
	void RegisterEventListeners()
	{
		// N/A
	}
	
	void RemoveEventListeners()
	{
		// N/A
	}
	
	/// <summary>
	/// This mode uses only its own scene.
	/// </summary>
	protected override string[] DoEnumerateScenes()
	{
	    return new string[] {
	        modeScene
	    };
	}
}

/*
 * NotifyIcon_Gacha holds static state that decides whether a new card event notice should show.
 * GetHasNewEvent polls the scheduled event at most once every updateFrequency seconds and compares
 * its friendlyID with the last one saved in player preferences. MenuMode_Gacha runs the gacha
 * screen. Awake looks up its scene widgets by name, Begin turns the notice off and fills in the
 * current event, and Update swaps buttons and cameras around the reward dialog and refills the
 * screen once the event timer runs out. End unloads the pack material and syncs the seen event ID
 * before turning the notice back on. A purchase spends gold first, then sends a server purchase
 * request, then plays a burn timeline; when that timeline's "Event: Finished" completes, input
 * comes back and the rewarded cards are shown.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;
using Fabric;

using ZALVATIA;
using P31RestKit;

/**
 * Globally keep track of whether or not there's a new card event, and if someone has
 * seen it (by visiting the gacha screen).
 */
public sealed class NotifyIcon_Gacha
{
	/// <summary>
	/// Turning the notice on does not touch haveNewEvent; the next poll in GetHasNewEvent, once
	/// timeNextCheck has passed, works out the value again.
	/// </summary>
	public static void Enable(bool enable)
	{
		enableCheck = enable;
		if (!enable)
			haveNewEvent = false; // no need to continue to show the notification once disabled
	}

	/// <summary>
	/// A null item keeps the current eventFriendlyID but still writes it to preferences and clears
	/// the flag. The notice then stays off until a scheduled event with a different friendlyID
	/// shows up.
	/// </summary>
	public static void Sync(CardEventItem cardEventItem)
	{
		if (cardEventItem != null)
			eventFriendlyID = cardEventItem.friendlyID;
		UnityEngine.PlayerPrefs.SetString(preferenceKey, eventFriendlyID);
		haveNewEvent = false;
	}

	public static bool GetHasNewEvent()
	{
		// The check is skipped when a new event is already cached (the flag stays true until Sync
		// or Enable(false)), when checking is off, when the method is re-entered, or when it is
		// too early. timeNextCheck starts at class load time, so the first call runs a check.
		if (!haveNewEvent && enableCheck && !inCheck && timeNextCheck < DateTime.Now) {
			inCheck = true;
			// The saved ID is read from preferences only once, on the first check, and is then
			// cached in memory.
			if (eventFriendlyID == null) {
				if (UnityEngine.PlayerPrefs.HasKey (preferenceKey)) {
					eventFriendlyID = UnityEngine.PlayerPrefs.GetString (preferenceKey);
				} else {
					// think this is good to force a new event (rather than UID which will be '0')
					eventFriendlyID = string.Empty;
				}
			}

			// Example: saved ID "A" and scheduled ID "B" raise the flag. An empty saved ID counts
			// any scheduled event with a non-empty ID as new.
			CardEventItem scheduledItem = MonoSingletonAuto<CardEventManager>.Instance.ScheduledEventItem();
			if (scheduledItem != null && scheduledItem.friendlyID != eventFriendlyID)
				haveNewEvent = true;

			// Example: a check at 12:00:00 with updateFrequency 60 blocks further checks until
			// after 12:01:00.
			timeNextCheck = DateTime.Now + TimeSpan.FromSeconds(updateFrequency);
			inCheck = false;
		}
		return haveNewEvent;
	}

	private static bool enableCheck = true; //default to TRUE to check for logic consistency
	private static DateTime timeNextCheck = DateTime.Now;
	private static bool inCheck = false; // block reentrance in the function since it's being called from multiple places
	private static string eventFriendlyID = null; // the ID of the last event we saw; null if Sync has never been called
	private static bool haveNewEvent = false; // the currently cached value of whether or not we have a new event to show
	private static readonly double updateFrequency = 60; // how many seconds between checks
	private static readonly string preferenceKey = "UI_Chat_LastSeenCardEventUID"; // the key name used to store the entry in the player preferences
}

public sealed class MenuMode_Gacha : MenuMode
{
	public static readonly string	modeScene	= "MenuScene_Gasha";

	/// <summary>
	/// Every widget is found by its child name under the scene root. The four card previews, both
	/// button pairs and both burn timelines are wired here once, while the buy-button handlers are
	/// installed per visit in Begin.
	/// </summary>
	public override void Awake(MenuController menuController)
	{
		base.Awake(menuController);

		GameObject rootNode = MenuController.GetSceneRootNode(MenuMode_Gacha.modeScene);

		uiTextBlockTitle = Helper.FindInChildren<UITextBlock >(rootNode, "TextBlock: Title");
		uiTextBlockTime = Helper.FindInChildren<UITextBlock >(rootNode, "TextBlock: Time");
		uiTextBlockDetails = Helper.FindInChildren<UITextBlock >(rootNode, "TextBlock: Details");

		uiTextBlockCountSingle = Helper.FindInChildren<UITextBlock >(rootNode, "TextBlock: Count Single");
		uiTextBlockCountMultiple = Helper.FindInChildren<UITextBlock >(rootNode, "TextBlock: Count Multiple");

		cardPreview1.Bind(Helper.FindInChildren(rootNode, "Card Root 1"));
		cardPreview2.Bind(Helper.FindInChildren(rootNode, "Card Root 2"));
		cardPreview3.Bind(Helper.FindInChildren(rootNode, "Card Root 3"));
		cardPreview4.Bind(Helper.FindInChildren(rootNode, "Card Root 4"));
		cardPreview1.EnabledPreviewOnClick();
		cardPreview2.EnabledPreviewOnClick();
		cardPreview3.EnabledPreviewOnClick();
		cardPreview4.EnabledPreviewOnClick();

		uiButtonCardSingle = Helper.FindInChildren<UIButton>(rootNode, "Button: CardSingle");
		// Existing event handlers are reset before subscribing, so each click calls
		// OnClickBuySingle only once.
		uiButtonCardSingle.ResetAllEvents();
		uiButtonCardSingle.onReleaseEvent += OnClickBuySingle;

		uiButtonCardMultiple = Helper.FindInChildren<UIButton>(rootNode, "Button: CardMultiple");
		uiButtonCardMultiple.ResetAllEvents();
		uiButtonCardMultiple.onReleaseEvent += OnClickBuyMultiple;

		// The 1X and 10X buttons go to the same handlers as the card buttons. Their handlers are
		// installed in AddButtonHandlers and removed in RemoveButtonHandlers.
		buttonBuySingle.Bind(Helper.FindInChildren<UIButton>(rootNode, "Button: Buy 1X"), OnClickBuySingle, XUIButton.StateType.AnimateBorderColours);
		buttonBuyMultiple.Bind(Helper.FindInChildren<UIButton>(rootNode, "Button: Buy 10X"), OnClickBuyMultiple, XUIButton.StateType.AnimateBorderColours);

		cameraCardPackSilver = Helper.FindInChildren<Camera>(rootNode, "Camera: CardPackSilver");
		cameraCardPackGold = Helper.FindInChildren<Camera>(rootNode, "Camera: CardPackGold");

		goCardIntro = Helper.FindInChildren(rootNode, "Grid - Card Intro");
		goCardPackSilver		= Helper.FindInChildren(rootNode, "Viewport3D:CardPackSilver");
		goCardPackSilverBurn	= Helper.FindInChildren(rootNode, "Viewport3D:CardPackSilverBurn");
		goCardPackGold			= Helper.FindInChildren(rootNode, "Viewport3D:CardPackGold");
		goCardPackGoldBurn		= Helper.FindInChildren(rootNode, "Viewport3D:CardPackGoldBurn");

		timelineControllerSilver		= Helper.FindInChildren<TimelineController>(goCardPackSilver, "Timeline Controller");
		timelineControllerGold			= Helper.FindInChildren<TimelineController>(goCardPackGold, "Timeline Controller");
		timelineControllerSilverBurn	= Helper.FindInChildren<TimelineController>(goCardPackSilverBurn, "Timeline Controller Silver Card Burn");
		// Both burn timelines share one callback, which reacts only to the "Event: Finished"
		// completion.
		timelineControllerSilverBurn.EventCallback = BurnTimelineEventCallback;
		timelineControllerGoldBurn		= Helper.FindInChildren<TimelineController>(goCardPackGoldBurn, "Timeline Controller Gold Card Burn");
		timelineControllerGoldBurn.EventCallback = BurnTimelineEventCallback;

		// These lists are gathered again in InitMenuScene on each visit, because the renderers and
		// flares sit in pooled scene objects.
		GatherMeshRenderers();
		GatherLensFlares();

		// Each of these lists holds one text block per pack, and PopulateForCurrentEvent writes
		// the same label to every entry.
		listPackTextSingleCost.Add(Helper.FindInChildren<UITextBlock>(goCardPackSilver, "TextBlock: Cost"));
		listPackTextMultipleCost.Add(Helper.FindInChildren<UITextBlock>(goCardPackGold, "TextBlock: Cost"));
		listPackTextSingleCount.Add(Helper.FindInChildren<UITextBlock>(goCardPackSilver, "TextBlock: PackSize"));
		listPackTextMultipleCount.Add(Helper.FindInChildren<UITextBlock>(goCardPackGold, "TextBlock: PackSize"));
	}

	/// <summary>
	/// Collects renderers in the order silver, silver burn, gold, gold burn. PackMaterialLoaded
	/// gives all four the same material, and End and PopulateForCurrentEvent clear all four before
	/// unloading it.
	/// </summary>
	private void GatherMeshRenderers()
	{
		listPackMeshRenderers.Clear();

		GameObject goMat = Helper.FindInChildren(goCardPackSilver, "MET_CardPackSilver");
		listPackMeshRenderers.Add(goMat.GetComponent<MeshRenderer>());
		goMat = Helper.FindInChildren(goCardPackSilverBurn, "MET_CardPackSilver");
		listPackMeshRenderers.Add(goMat.GetComponent<MeshRenderer>());

		goMat = Helper.FindInChildren(goCardPackGold, "MET_CardPackGold");
		listPackMeshRenderers.Add(goMat.GetComponent<MeshRenderer>());
		goMat = Helper.FindInChildren(goCardPackGoldBurn, "MET_CardPackGold");
		listPackMeshRenderers.Add(goMat.GetComponent<MeshRenderer>());
	}

	/// <summary>
	/// Collects the silver and gold flares. Update turns them on or off each frame and skips null
	/// entries.
	/// </summary>
	private void GatherLensFlares()
	{
		listPackLensFlares.Clear();

		LensFlare lfSilver = Helper.FindInChildren<LensFlare>(goCardPackSilver, "TextFlare");

		listPackLensFlares.Add(lfSilver);
		lfSilver = Helper.FindInChildren<LensFlare>(goCardPackGold, "TextFlare");
		listPackLensFlares.Add(lfSilver);
	}

	/// <summary>
	/// Order matters: the notice is turned off first, InitMenuScene fills in the event (which sets
	/// cardEventItem), and only then are the buy handlers installed.
	/// </summary>
	public override void Begin(MenuController menuController, int prevMode)
	{
		base.Begin(menuController, prevMode);

		NotifyIcon_Gacha.Enable(false); // since we're visiting the gacha mode, we turn off the notification for the new event
		RegisterEventListeners();
		InitMenuScene(menuController);
		AddButtonHandlers();

		ModalTopStripDialog.ShowBackButton(null);

		// modalDialog is read by Update every frame, so Update relies on Begin having run first.
		modalDialog = ModalCardRewardDialog.FindDialogObject("UIRoot:CardRewardDialog");

		MenuController.EnableSkyboxCamera(true);

		MenuController.ForceUIRootUpdate(MenuMode_Gacha.modeScene);
	}

	public override void Update(MenuController menuController)
	{
		base.Update(menuController);

		// A frame countdown: PackMaterialLoaded and OnDismissRewardCards set it to 2. The first
		// Update lowers it to 1, and the second lowers it to 0 and turns the pack visuals on.
		if (enableCardPackGraphics > 0)
		{
			enableCardPackGraphics--;
			if (0 == enableCardPackGraphics)
			{
				EnableCardPackVisuals(true);
			}
		}

		// Flares are hidden whenever any modal is active, not only the reward dialog.
		bool bIsModel = UIRoot.IsModalActive();
		foreach (LensFlare lensFlare in listPackLensFlares)
		{
			if (lensFlare != null)
				lensFlare.enabled = !bIsModel;
		}

		// While the reward dialog is showing, both buy buttons are disabled and the pack cameras
		// are switched off.
		if (modalDialog.gameObject.activeInHierarchy)
		{
			buttonBuySingle.EnableButton(false);
			buttonBuyMultiple.EnableButton(false);

			uiButtonCardSingle.gameObject.SetActive(false);
			uiButtonCardMultiple.gameObject.SetActive(false);

			cameraCardPackSilver.enabled = false;
			cameraCardPackGold.enabled = false;
		}
		else
		{
			buttonBuySingle.EnableButton(true);
			buttonBuyMultiple.EnableButton(true);

			uiButtonCardSingle.gameObject.SetActive(true);
			uiButtonCardMultiple.gameObject.SetActive(true);

			cameraCardPackSilver.enabled = true;
			cameraCardPackGold.enabled = true;

			// The countdown is measured against server time, not the local clock.
			TimeSpan timeLeft = eventEndTime - MonoSingletonAuto<ProfileManager>.Instance.GetServerTime();
			if (timeLeft.TotalSeconds >= 0.0)
			{
				uiTextBlockTime.Text = MenuMode_Helpers.FormatTime(timeLeft);
			}
			else
			{
				// Once the event has ended the timer shows zero. The screen is refilled only while
				// neither burn animation is active, so a pack opening in progress is not cut
				// short.
				uiTextBlockTime.Text = MenuMode_Helpers.FormatTime(TimeSpan.Zero);
				if (timeLeft.TotalSeconds < 1.0 &&
					!goCardPackSilverBurn.activeSelf &&
					!goCardPackGoldBurn.activeSelf)
				{
					PopulateForCurrentEvent();
				}
			}
		}

		//force hide card packs
		cameraCardPackSilver.gameObject.SetActive(false);
		cameraCardPackGold.gameObject.SetActive(false);
	}

	public override void End(MenuController menuController, int nextMode)
	{
		// The material is detached from every renderer before the asset is unloaded. The path is
		// then cleared so a later End or refill does not unload it again.
		ModalTopStripDialog.HideBackButton();

		if (loadedCardPackAssetPath.Length > 0)
		{
			foreach (MeshRenderer meshRenderer in listPackMeshRenderers)
			{
				if (meshRenderer != null)
					meshRenderer.sharedMaterial = null;
			}
			AssetManager.UnloadAsset(loadedCardPackAssetPath);
			loadedCardPackAssetPath = string.Empty;
		}

		cardPreview1.CleanUp();
		cardPreview2.CleanUp();
		cardPreview3.CleanUp();
		cardPreview4.CleanUp();

		// Syncing before Enable(true) stores the event just viewed, so the notice does not fire at
		// once for that event.
		NotifyIcon_Gacha.Sync(cardEventItem); // when we leave the Gacha mode, we remember what event we last saw
		NotifyIcon_Gacha.Enable(true);
		RemoveButtonHandlers();
		RemoveEventListeners();
	}

	public override void Shutdown(MenuController menuController)
	{
		// Both buttons are restored before the base shutdown runs.
		buttonBuyMultiple.RestoreToOriginal();
		buttonBuySingle.RestoreToOriginal();

		base.Shutdown(menuController);
	}

	private void AddButtonHandlers()
	{
		buttonBuySingle.InstallEventHandlers();
		buttonBuyMultiple.InstallEventHandlers();
	}

	private void RemoveButtonHandlers()
	{
		buttonBuySingle.RemoveEventHandlers();
		buttonBuyMultiple.RemoveEventHandlers();
	}

	/// <summary>
	/// pItem is looked up here only to show its gold cost in the confirmation dialog; DoPurchase
	/// looks it up again. If the dialog is missing or its camera cannot be set, the click does
	/// nothing.
	/// </summary>
	private void OnClickBuySingle(UIControl uiControl)
	{
		string uidStr = cardEventItem.PurchaseUID((int)PackIndex.Single);
		PurchaseItem pItem = MonoSingletonAuto<MetaPurchaseManager>.Instance.GetPurchaseItem(uidStr);

		if (MetaConstsManager.metaConsts.gachaShowPurchaseConfirmation)
		{
			ModalDialog noticeDialog = ModalDialog.FindDialogObject("UIRoot:Dialog");
			if (noticeDialog != null && noticeDialog.SetDialogCamera(MenuController.CurrentPrimaryMenuScene()))
			{
				noticeDialog.SetActionHandler((control) => { DoPurchase(true); }, true); //true = auto close
				// A null close handler means closing the dialog just dismisses it without buying.
				noticeDialog.SetCloseHandler(null, true); //true = auto close
				noticeDialog.InvokeDialogForHardCurrency(TextManager.Msg("GACHA_PurchaseConfirmation_Title"), TextManager.Msg("GACHA_PurchaseConfirmation_Prompt"), pItem.GoldCost);
			}
		}
		else
		{
			DoPurchase(true);
		}
	}

	/// <summary>
	/// Same flow as OnClickBuySingle but for the multiple pack, passing false to DoPurchase.
	/// </summary>
	private void OnClickBuyMultiple(UIControl uiControl)
	{
		string uidStr = cardEventItem.PurchaseUID((int)PackIndex.Multiple);
		PurchaseItem pItem = MonoSingletonAuto<MetaPurchaseManager>.Instance.GetPurchaseItem(uidStr);

		if (MetaConstsManager.metaConsts.gachaShowPurchaseConfirmation)
		{
			ModalDialog noticeDialog = ModalDialog.FindDialogObject("UIRoot:Dialog");
			if (noticeDialog != null && noticeDialog.SetDialogCamera(MenuController.CurrentPrimaryMenuScene()))
			{
				noticeDialog.SetActionHandler((control) => { DoPurchase(false); }, true); //true = auto close
				noticeDialog.SetCloseHandler(null, true); //true = auto close
				noticeDialog.InvokeDialogForHardCurrency(TextManager.Msg("GACHA_PurchaseConfirmation_Title"), TextManager.Msg("GACHA_PurchaseConfirmation_Prompt"), pItem.GoldCost);
			}
		}
		else
		{
			DoPurchase(false);
		}
	}

	/// <summary>
	/// An error message is included only for rejected purchases. A missing item or ID is reported
	/// as an empty string, and the quantity is always 1.
	/// </summary>
	private void DoPurchaseAnalytics(AnalyticsDataManager.ItemPurchaseErrorCodes errorCode, PurchaseItem pItem)
	{
		string errorMessage = ((errorCode == AnalyticsDataManager.ItemPurchaseErrorCodes.Rejected) ? MonoSingletonAuto<ServerDataManager>.Instance.GetErrorString() : string.Empty);
		string iapID = (pItem != null && pItem.id != null ? pItem.id : string.Empty);

		MonoSingletonAuto<AnalyticsDataManager>.Instance.PlayerPurchasesItem(
			errorCode, errorMessage,
			"Gacha_Deck", iapID, 1,
			MenuMode_Helpers.cachedPurchaseCost_CashSpent, MenuMode_Helpers.cachedPurchaseCost_GoldSpent, 0, false);
	}

	/// <summary>
	/// Control moves through two nested callbacks. The gold spend attempt reports a cancel, and the
	/// server purchase request reports an error; only success on both starts a burn animation. Each
	/// outcome (Ok, Rejected, Cancelled) sends one analytics record.
	/// </summary>
	private void DoPurchase(bool singleItem)
	{
		string uidStr = cardEventItem.PurchaseUID(singleItem ? (int)PackIndex.Single : (int)PackIndex.Multiple);
		PurchaseItem pItem = MonoSingletonAuto<MetaPurchaseManager>.Instance.GetPurchaseItem(uidStr);
		GachaRewardCardHelper rewardCardHelper = new GachaRewardCardHelper(); // for keeping track of what was rewarded (using 'snapshot'/'cardDifferences')

		// The snapshot must be taken before the server request so GatherRewards can diff the cards
		// afterwards.
		MonoSingletonAuto<ProfileManager>.Instance.SnapshotCards(); // in case we win something

		//first, attempt to spend the necessary cost - this will
		// * will throw up an error if we don't have enough gold
		// * will close the dialog box if chosen
		// * nothing if the user cancels out or presses the back button
		MenuMode_Helpers.AttemptPurchaseWithGold(pItem.GoldCost,
			new ServerDataManager.ServerResponseDel((bool purchaseCancelled) =>
			{
				if (!purchaseCancelled)
				{
					UIHelper.ShowServerWaitDialog();
					MonoSingletonAuto<AnalyticsDataManager>.Instance.PrepareForEvents();
					MonoSingletonAuto<ProfileManager>.Instance.RequestPurchaseItem(pItem.id,
						new ServerDataManager.ServerResponseDel((bool errorOccurred) =>
						{
							if (!errorOccurred)
							{
								// The gold spent is recorded under extIDForCommodityGold before
								// the rewards are gathered.
								rewardCardHelper.RecordCommoditySpend(extIDForCommodityGold, pItem.GoldCost);
								rewardCards = rewardCardHelper.GatherRewards();

								DoPurchaseAnalytics(AnalyticsDataManager.ItemPurchaseErrorCodes.Ok, pItem);
								MenuMode_Helpers.RecordAnalyticsForCardReward(rewardCards, "gacha_pull", pItem.id);

								UIHelper.DismissServerWaitDialog();

								// block user input while the pack opening animation plays
								UIManager.ProcessControlEvents = false;

								// The intro grid is hidden and the matching burn timeline restarts
								// from time zero. Input stays blocked until
								// BurnTimelineEventCallback sees the finish event.
								goCardIntro.SetActive(false);
								if (singleItem)
								{
									timelineControllerSilverBurn.Time = 0.0f;
									goCardPackSilverBurn.SetActive(true);
								}
								else
								{
									timelineControllerGoldBurn.Time = 0.0f;
									goCardPackGoldBurn.SetActive(true);
								}
							}
							else
							{
								// On a server error the wait dialog is dismissed, and input was
								// never blocked.
								DoPurchaseAnalytics(AnalyticsDataManager.ItemPurchaseErrorCodes.Rejected, pItem);
								UIHelper.DismissServerWaitDialog();
								ServerErrorHandler.ProcessServerError();
							}
						})
					);
				}
				else
				{
					DoPurchaseAnalytics(AnalyticsDataManager.ItemPurchaseErrorCodes.Cancelled, pItem);
				}
			})
		);
	}

	public void PerformOnGUI()
	{
		// Draws the test debug menu with the main menu as its target mode.
		MenuController.OnGUI_TestDebugMenu(MenuController.MenuModes.mainMenu);
	}

	private void InitMenuScene(MenuController menuController)
	{
		// All cameras are disabled first so that only this scene's camera renders.
		MenuController.DisableAllCameras();
		Camera sceneCamera = MenuController.GetSceneCamera (modeScene);
		sceneCamera.GetComponent<Camera>().enabled = true;

		MenuController.SetUIRootCamera(modeScene);

		//update mesh renderers (they're in a pooled object from the scene, hence the reference indirection)
		GatherMeshRenderers();
		//update light renderers (they're in a pooled object from the scene, hence the reference indirection)
		GatherLensFlares();

		// The intro must be inactive here: PackMaterialLoaded replays the intro animation only
		// when it finds the intro off.
		goCardIntro.SetActive(false);
		goCardPackSilverBurn.SetActive(false);

		goCardPackGoldBurn.SetActive(false);

		PopulateForCurrentEvent();
	}

	private void PopulateForCurrentEvent()
	{
		// The wait dialog shown here is dismissed in PackMaterialLoaded, which may run later when
		// the asset finishes loading.
		UIHelper.ShowServerWaitDialog();
		//needs to be set AFTER UIHelper.ShowServerWaitDialog or else the content doesn't display
		cardEventItem = MonoSingletonAuto<CardEventManager>.Instance.ScheduledEventItem(out eventEndTime);

		string labelString = string.Empty;
		// Example: 10 pulls gives the plural message with "<VALUE>" replaced by "10", while 1 or
		// fewer gives the single message.
		int cardSpawnCount = cardEventItem.NumCardPulls((int)PackIndex.Single);
		if (cardSpawnCount > 1)
		{
			labelString = TextManager.Msg("GACHA_CountPrompt_Plural").Replace("<VALUE>", cardSpawnCount.ToString());
		}
		else
		{
			labelString = TextManager.Msg("GACHA_CountPrompt_Single");
		}
		uiTextBlockCountSingle.Text = labelString;
		foreach (UITextBlock uiLabel in listPackTextSingleCount)
			uiLabel.Text = labelString;

		cardSpawnCount = cardEventItem.NumCardPulls((int)PackIndex.Multiple);
		if (cardSpawnCount > 1)
		{
			labelString = TextManager.Msg("GACHA_CountPrompt_Plural").Replace("<VALUE>", cardSpawnCount.ToString());
		}
		else
		{
			labelString = TextManager.Msg("GACHA_CountPrompt_Single");
		}
		uiTextBlockCountMultiple.Text = labelString;
		foreach (UITextBlock uiLabel in listPackTextMultipleCount)
			uiLabel.Text = labelString;

		// The gold cost text goes to both the buy button and the pack's cost labels.
		labelString = cardEventItem.GoldCost((int)PackIndex.Single).ToString();
		buttonBuySingle.SetText(labelString);
		foreach (UITextBlock uiLabel in listPackTextSingleCost)
			uiLabel.Text = labelString;

		labelString = cardEventItem.GoldCost((int)PackIndex.Multiple).ToString();
		buttonBuyMultiple.SetText(labelString);
		foreach (UITextBlock uiLabel in listPackTextMultipleCost)
			uiLabel.Text = labelString;

		uiTextBlockTitle.Text = cardEventItem.HeadingText();
		uiTextBlockDetails.Text = cardEventItem.BodyText();

		TimeSpan timeLeft = eventEndTime - MonoSingletonAuto<ProfileManager>.Instance.GetServerTime();
		// Here an ended or zero timer shows empty text, while Update shows a formatted zero.
		uiTextBlockTime.Text = (timeLeft.TotalSeconds > 0.0) ? MenuMode_Helpers.FormatTime(timeLeft) : string.Empty;

		//card previews
		PopulatePreviewCard(0, cardPreview1);
		PopulatePreviewCard(1, cardPreview2);
		PopulatePreviewCard(2, cardPreview3);
		PopulatePreviewCard(3, cardPreview4);


		// Pack visuals stay hidden until the enableCardPackGraphics countdown in Update runs out
		// after the material is set.
		EnableCardPackVisuals(false); //turn off for the meantime


		//unload prev material
		if (loadedCardPackAssetPath.Length > 0)
		{
			// The previous material is detached and unloaded before the new event's material is
			// loaded.
			foreach (MeshRenderer meshRenderer in listPackMeshRenderers)
			{
				if (meshRenderer != null)
					meshRenderer.sharedMaterial = null;
			}
			AssetManager.UnloadAsset(loadedCardPackAssetPath);
			loadedCardPackAssetPath = string.Empty;
		}

		// Only the Single pack's asset path is loaded, and the result is applied to all four
		// renderers, gold ones included.
		loadedCardPackAssetPath = cardEventItem.assetPath[(int)PackIndex.Single];
		AssetRef assetRef = AssetManager.FindAssetByPartialPath(loadedCardPackAssetPath);
		// If the asset is already in memory, the callback runs right away instead of through
		// LoadAsset.
		if (null == assetRef || null == assetRef.Asset)
		{
			AssetManager.LoadAsset(loadedCardPackAssetPath, PackMaterialLoaded, true);
		}
		else
		{
			PackMaterialLoaded(assetRef);
		}
	}

	/// <summary>
	/// If the asset is not a Material, the renderers keep whatever they had, which is null after an
	/// unload.
	/// </summary>
	void PackMaterialLoaded(AssetRef aref)
	{
		//assign the material
		Material material = aref.Asset as Material;
		if (null != material)
		{
			foreach(MeshRenderer meshRenderer in listPackMeshRenderers)
			{
				if (meshRenderer != null)
					meshRenderer.sharedMaterial = material;
			}
		}

		UIHelper.DismissServerWaitDialog();

		if (!goCardIntro.activeSelf) // so we don't reset with the timeline controller on a repopulate (when our time is up)
		{
			Fabric.EventManager.Instance.PostEvent("Hud/CardPack_Appear");
			goCardIntro.SetActive(true);
			timelineControllerSilver.Time = 0.0f;
			timelineControllerGold.Time = 0.0f;
			// Calling Update applies time zero at once rather than waiting for the controllers'
			// next tick.
			timelineControllerSilver.Update();
			timelineControllerGold.Update();
		}

		//hack to fix card pack mesh renderer not being properly set after loading the above material.
		enableCardPackGraphics = 2;
	}

	/// <summary>
	/// Toggles only the info border and mesh object of the two main packs, not the burn copies. Any
	/// child not found is skipped.
	/// </summary>
	private void EnableCardPackVisuals(bool enable)
	{
		GameObject goIgnored;
		goIgnored = Helper.FindInChildren(goCardPackSilver, "Border: CardPackInfo");
		if (goIgnored != null)
			goIgnored.SetActive(enable);
		goIgnored = Helper.FindInChildren(goCardPackSilver, "MET_CardPackSilver");
		if (goIgnored != null)
			goIgnored.SetActive(enable);

		goIgnored = Helper.FindInChildren(goCardPackGold, "Border: CardPackInfo");
		if (goIgnored != null)
			goIgnored.SetActive(enable);
		goIgnored = Helper.FindInChildren(goCardPackGold, "MET_CardPackGold");
		if (goIgnored != null)
			goIgnored.SetActive(enable);
	}

	/// <summary>
	/// Example: with 2 example rewards, previews 1 and 2 are filled and shown, while 3 and 4 are
	/// hidden.
	/// </summary>
	private void PopulatePreviewCard(int index, XUICard card)
	{
		if (index < cardEventItem.exampleRewards.Length)
		{
			card.Populate(cardEventItem.exampleRewards[index]);
			card.SetActive(true);
		}
		else
		{
			card.SetActive(false);
		}
	}

	private void RegisterEventListeners()
	{
	}

	private void RemoveEventListeners()
	{
	}

	private TimelineEventCallbackData.ReturnType BurnTimelineEventCallback(TimelineEventCallbackData cbData)
	{
		// Only the completion of the timeline event named "Event: Finished" is handled; every
		// other event is ignored.
		if (TimelineEventType.OnEventCompleted == cbData.EventType)
		{
			if (cbData.TimelineEvent.name.Equals("Event: Finished"))
			{
				goCardPackSilverBurn.SetActive(false);
				goCardPackGoldBurn.SetActive(false);

				// it's time to reenable the user interface
				UIManager.ProcessControlEvents = true;

				// display the reward card modal if we can
				if (modalDialog != null && modalDialog.SetDialogCamera(MenuController.CurrentPrimaryMenuScene()))
				{
					// rewardCards comes from the most recent successful purchase in DoPurchase.
					modalDialog.InvokeDialog_Gacha(cardEventItem.HeadingTextRaw(), rewardCards, OnDismissRewardCards);
				}
			}
		}

		// Continue is returned for every event, handled or not.
		return TimelineEventCallbackData.ReturnType.Continue;
	}

	/// <summary>
	/// Replays the intro after the reward dialog closes. Unlike PackMaterialLoaded it does this
	/// every time, hiding the visuals and restarting the two-frame countdown.
	/// </summary>
	private void OnDismissRewardCards()
	{
		Fabric.EventManager.Instance.PostEvent("Hud/CardPack_Appear");
		EnableCardPackVisuals(false); //turn off for the meantime

		goCardIntro.SetActive(true);
		timelineControllerSilver.Time = 0.0f;
		timelineControllerGold.Time = 0.0f;
		timelineControllerSilver.Update();
		timelineControllerGold.Update();
		enableCardPackGraphics = 2;
	}

	protected override string[] DoEnumerateScenes()
	{
		// The mode uses a single scene.
		return new string[]{ modeScene };
	}

	private UITextBlock uiTextBlockTitle = null;
	private UITextBlock uiTextBlockTime = null;
	private UITextBlock uiTextBlockDetails = null;

	private UITextBlock uiTextBlockCountSingle = null;
	private UITextBlock uiTextBlockCountMultiple = null;

	private XUICard cardPreview1 = new XUICard();
	private XUICard cardPreview2 = new XUICard();
	private XUICard cardPreview3 = new XUICard();
	private XUICard cardPreview4 = new XUICard();

	private UIButton uiButtonCardSingle = null;
	private UIButton uiButtonCardMultiple = null;

	private XUIButton buttonBuySingle = new XUIButton();
	private XUIButton buttonBuyMultiple = new XUIButton();

	/// <summary>
	/// Set in PopulateForCurrentEvent and used by the buy handlers, the burn callback and End's
	/// Sync.
	/// </summary>
	private CardEventItem cardEventItem = null;
	/// <summary>
	/// An end time on the server's clock, compared against GetServerTime.
	/// </summary>
	private DateTime eventEndTime;
	private List<MetaCard> rewardCards = null;

	private Camera cameraCardPackSilver = null;
	private Camera cameraCardPackGold = null;

	// visual game objects
	GameObject goCardIntro = null;

	private List<MeshRenderer> listPackMeshRenderers = new List<MeshRenderer>(); // so we may swap out which pack material is displayed
	private List<LensFlare> listPackLensFlares = new List<LensFlare>(); // turning off the entire prefab went poorly, so try controlling the visible state this way

	GameObject goCardPackSilver = null;
	GameObject goCardPackSilverBurn = null;
	private List<UITextBlock> listPackTextSingleCost = new List<UITextBlock>();
	private List<UITextBlock> listPackTextSingleCount = new List<UITextBlock>();

	GameObject goCardPackGold = null;
	GameObject goCardPackGoldBurn = null;
	private List<UITextBlock> listPackTextMultipleCost = new List<UITextBlock>();
	private List<UITextBlock> listPackTextMultipleCount = new List<UITextBlock>();

	TimelineController timelineControllerSilver = null;
	TimelineController timelineControllerGold = null;
	TimelineController timelineControllerSilverBurn = null;
	TimelineController timelineControllerGoldBurn = null;

	private string loadedCardPackAssetPath = string.Empty;
	/// <summary>
	/// Frames left before the pack visuals are turned back on; 0 means no countdown is pending.
	/// </summary>
	private int enableCardPackGraphics = 0;
	private ModalCardRewardDialog modalDialog = null;

	/// <summary>
	/// The values 0 and 1 index PurchaseUID, NumCardPulls, GoldCost and assetPath on the event
	/// item.
	/// </summary>
	private enum PackIndex
	{
		Single,
		Multiple
	}

	private readonly int extIDForCommodityGold = 18000; // quasi-preset value representing the in-game 'gold' currency
}

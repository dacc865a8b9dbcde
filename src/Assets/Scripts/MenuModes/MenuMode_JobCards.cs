/*
 * Runs the job-cards menu screen, which shows up to three ability cards for the chosen mission,
 * lets the player lock cards by tapping them, pay gold to reshuffle the unlocked ones, and then
 * start the mission. Awake binds the scene objects once, and Begin resets the slots and loads the
 * card set; coming back from the leaderboard, Begin first re-enters the mission on the server.
 * Update waits for card assets before playing the timeline's "Range: In", tells taps from drags,
 * and calls FanCards every frame to turn the scroll position into card rotations. A reshuffle runs
 * from the purchase callback to the "Range: Out" timeline, then to CardTimelineEventCallback, a
 * server shuffle and PopulateCards, and back to "Range: In". Begin and Update read missionData, so
 * SetMissionData has to run before Begin.
 */
using UnityEngine;
using ZALVATIA;
using System.Collections.Generic;
using System.Linq;
using System;

public sealed class MenuMode_JobCards : MenuMode
{
	/// <summary>
	/// Scene name used to find the root node and camera, to force UI root updates, and in
	/// DoEnumerateScenes.
	/// </summary>
	public static readonly string modeScene = "MenuScene_JobCards";
	/// <summary>
	/// ZIndex given to every card's UIElement in Awake and again in InitMenuScene.
	/// </summary>
	static readonly int cardZBase = 10;
	static readonly int cardZDepth = 40;

	private UIStackPanel uiStackPanel;
	private UIScrollViewer uiScrollViewer;
	private XUIButton buttonReshuffle = new XUIButton();
	private XUIButton buttonPlay = new XUIButton();
	private UIImage uiImageShuffleGold;

	private TimelineController cardTimeline;
	private Camera cardCamera;
	/// <summary>
	/// One offset controller per timeline "Card n" node, in slot order; a slot's controller is
	/// disabled while it is locked and enabled again on unlock.
	/// </summary>
	private List<HUD_OffsetController> cardTimelineThreadCards = new List<HUD_OffsetController>();
	private List<XUICard> cardSlots = new List<XUICard>();
	private List<GameObject> lockIcons = new List<GameObject>();

	/// <summary>
	/// Card ID per slot; string.Empty marks a slot with no card, and code tests slots with Valid().
	/// </summary>
	private MetaID[] selectedCards = new MetaID[] { string.Empty, string.Empty, string.Empty };
	/// <summary>
	/// Holds a slot's card ID while that slot is locked, empty otherwise; SelectRandomCards leaves
	/// locked IDs out of the rejected set.
	/// </summary>
	private MetaID[] lockedCards = new MetaID[] { string.Empty, string.Empty, string.Empty };
	private List<MetaID> usedCards = new List<MetaID>();
	/// <summary>
	/// Collects every card replaced by reshuffles since SelectInitialCards, and is passed to
	/// RegisterCards on Play.
	/// </summary>
	private List<MetaID> rejectedCards = new List<MetaID>();

	/// <summary>
	/// True from a completed reshuffle purchase until the timeline reaches "Event: InEnd"; while
	/// set, card taps, reshuffle and play are ignored.
	/// </summary>
	private bool reshuffleIsActive;
	/// <summary>
	/// Gold price shown on the reshuffle button; it rises by costToShuffleAbilities after each
	/// purchase, and zero or less shows the free label.
	/// </summary>
	private int costToReshuffle;
	private MissionData missionData;
	private bool skippedRequirements;
	/// <summary>
	/// Set by OnClickPlay so End keeps the cards instead of cleaning them up.
	/// </summary>
	private bool transitionOut;
	/// <summary>
	/// Asks Update to play "Range: In" once card assets finish loading; while it is set, pointer
	/// input is not processed.
	/// </summary>
	private bool playRangeIn;
	private bool isPVPMission;
	private MetaID pvpOpponentID;
	private MetaUTF8String pvpOpponentName;
	private int initialShuffleCost;
	private ModalQuitDialog modalQuitDialog;

	// Card Roll.
	bool mouseDragActive;
	/// <summary>
	/// Becomes true once the pointer moves past the drag threshold, so the following release counts
	/// as a drag, not a tap.
	/// </summary>
	bool scrollViewFocus;
	Vector3 initialMouseDragPos;
	UIControl touchedControl;
	/// <summary>
	/// Phase and amplitude of the wobble FanCards applies to the touched card.
	/// </summary>
	float touchedTime;
	float touchedAmp;

	/// <summary>
	/// Only stores the values; Begin, Update and OnClickPlay read them later.
	/// </summary>
	public void SetMissionData(MissionData data, bool skipped, bool isPVP, MetaID _pvpOpponentID, MetaUTF8String _pvpOpponentName)
	{
		this.missionData = data;
		this.skippedRequirements = skipped;
		this.isPVPMission = isPVP;
		this.pvpOpponentID = _pvpOpponentID;
		this.pvpOpponentName = _pvpOpponentName;
	}

	// Use this for initialization
	public override void Awake(MenuController menuController)
	{
		base.Awake(menuController);
		GameObject rootNode = MenuController.GetSceneRootNode(modeScene);

		// Timeline for animating cards.
		this.cardTimeline = Helper.FindInChildren<TimelineController>(rootNode, "CardTimelineController");
		// The timeline callback carries out the reshuffle once the cards have left the screen.
		this.cardTimeline.EventCallback = this.CardTimelineEventCallback;
		// Added in slot order so index i here matches cardSlots[i], lockIcons[i] and the button
		// UserData i.
		this.cardTimelineThreadCards.Add(Helper.FindInChildren(this.cardTimeline.gameObject, "Card 0").GetComponent<HUD_OffsetController>());
		this.cardTimelineThreadCards.Add(Helper.FindInChildren(this.cardTimeline.gameObject, "Card 1").GetComponent<HUD_OffsetController>());
		this.cardTimelineThreadCards.Add(Helper.FindInChildren(this.cardTimeline.gameObject, "Card 2").GetComponent<HUD_OffsetController>());
		
		this.uiStackPanel = Helper.FindInChildren<UIStackPanel>(rootNode, "StackPanel: Layout");
		
		// UIScrollViewer for rolling the cards on drag.
		this.uiScrollViewer = Helper.FindInChildren<UIScrollViewer>(rootNode, "ScrollViewer");
		
		this.cardCamera = Helper.FindInChildren<Camera>(rootNode, "CardCamera");

		this.buttonReshuffle.Bind(Helper.FindInChildren<UIButton>(rootNode, "Button: Reshuffle"), this.OnClickReshuffle, XUIButton.StateType.AnimateBorderColours);
		this.buttonPlay.Bind(Helper.FindInChildren<UIButton>(rootNode, "Button: Play"), this.OnClickPlay, XUIButton.StateType.AnimateBorderColours);
		this.uiImageShuffleGold = this.buttonReshuffle.GetUIButton().FindInChildren<UIImage>("Image");
		
		this.cardSlots.Clear();

		// Cache off card slots.
		for (int i = 0; i < 3; ++i)
		{
			// Each slot area holds one card and one lock icon, and both are cached at the same
			// index.
			string areaName = string.Format("Area: Slot {0}", i);
			UIElement area = uiStackPanel.FindInChildren<UIElement>(areaName);
			XUICard card = new XUICard();
			card.Bind(Helper.FindInChildren(area.gameObject, "UI Reward Card"), false);
			card.SetActive(false);

			// Get and set up the UIButton.
			UIButton button = card.GetObject().GetComponent<UIButton>();
			// OnClickCard reads this back to find the slot index.
			button.UserData = i;
			// Card taps reach OnClickCard through the raycast in Update, not through button
			// events.
			button.ResetAllEvents();

			// Get z-index for when card is flipped.
			UIElement element = card.GetObject().GetComponent<UIElement>();
			element.ZIndex = cardZBase;

			// Let ui cam render cards.
			card.GetObject().SetLayer(31, true);

			this.cardSlots.Add(card);
			this.lockIcons.Add(Helper.FindInChildren(area.gameObject, "Lock Icon"));
		}
		
		// Store off world position of slot area for when cards are not in play. (ie have no parent)
		this.OnBeginTransitionOut();
	}

	private void FocusOnCenterCard()
	{
		// With DefinitionScalar 1 this is 392, which FanCards turns into scroll (392-36)/365 ≈
		// 0.975, so the middle card sits at about -0.6°, almost facing front.
		float offsetX = UIManager.DefinitionScalar * 392;
		// Sets focus, target and current scroll together so the view snaps to the middle card at
		// once.
		this.uiScrollViewer.SetFocusPosition(new Vector3(offsetX, 0, 0));
		this.uiScrollViewer.SetTargetPosition(new Vector3(offsetX, 0, 0), false);
		this.uiScrollViewer.ScrollPosition = new Vector2(offsetX, 0);
	}

	private void MoveToCenterCard()
	{
		// Sets only the target, so the scroll viewer moves to the middle card rather than jumping
		// there.
		float offsetX = UIManager.DefinitionScalar * 392;
		this.uiScrollViewer.SetTargetPosition(new Vector3(offsetX, 0,0), false);
	}

	public override void Begin(MenuController menuController, int prevMode)
	{
		base.Begin(menuController, prevMode);
		this.RegisterEventListeners();
		this.InitMenuScene(menuController);
		this.AddButtonHandlers();
		
		// Hide dialogs.
		ModalBottomStripDialog.Disable();

		// Always show back button in PVP for now.
		if (MonoSingletonAuto<PVPManager>.Instance.IsPVPStage(missionData.UID()) && !isPVPMission)
		{
			// Show back button in PVP.
			ModalTopStripDialog.ShowBackButton(null);
		}
		else
		{
			// Hide back button for now (looks like if it appears, it always stays on, could be a race condition).
			ModalTopStripDialog.HideBackButton();
		}

		// Find the quit dialog.
		modalQuitDialog = ModalQuitDialog.FindDialogObject("UIRoot:QuitDialog");
		
		// Stays up until Update dismisses it after card assets finish loading.
		UIHelper.ShowServerWaitDialog(-1.0f);

		if (prevMode == (int)MenuController.MenuModes.leaderBoard)
		{
			this.playRangeIn = false;

			// When exiting leader board, update mission data with new rewards, update reshuffle, then select cards...
			MenuController.ForceUIRootUpdate(modeScene);
			
			// Mission data is refreshed from the server first, and the cards are only selected in
			// the callback; on error no cards are selected.
			MonoSingletonAuto<MissionManager>.Instance.RequestEnterMission(missionData.UID(), missionData.SelectedStage(), (error) =>
			{
				if (!error)
				{
					// NOTE, this is slow, it should really wait on the server reshuffle call.
					this.SelectInitialCards();
					this.FocusOnCenterCard();
					this.playRangeIn = true;
					// Reads the shuffle cost from the profile's ProceedPlayStage after the server
					// reply.
					this.initialShuffleCost = MonoSingletonAuto<ProfileManager>.Instance.ProceedPlayStage.ShuffleCost;
					this.costToReshuffle = initialShuffleCost;
					this.SetupShuffleButton(true);
				}
				else
				{
					ServerErrorHandler.ProcessServerError();
				}
			});
		}
		else
		{
			MenuController.ForceUIRootUpdate(modeScene);
			
			this.SelectInitialCards();
			this.FocusOnCenterCard();
			this.playRangeIn = true;

			// Store off the initial shuffle cost while we are in the library doing reshuffles.
			if (prevMode == (int)MenuController.MenuModes.Library || (missionData.UID() == MetaConstsManager.metaConsts.pvpMissionUIDs[0] && (missionData.SelectedStage()==1 || missionData.SelectedStage()==2)))
			{
				this.initialShuffleCost = MonoSingletonAuto<ProfileManager>.Instance.ProceedPlayStage.ShuffleCost;
				this.costToReshuffle = initialShuffleCost;
			}

			this.SetupShuffleButton(true);
		}

		// Parks the slot areas off screen again so "Range: In" starts from the same place on every
		// entry.
		this.OnBeginTransitionOut();
		this.transitionOut = false;
		MenuController.EnableSkyboxCamera(true);

		// TUTORIALS:
		if (MonoSingletonAuto<PVPManager>.Instance.IsPVPStage(missionData.UID()) && !isPVPMission && pvpOpponentID == null)
		{
			// Test PVP mission path.
			if (MonoSingletonAuto<TutorialEventManager>.Instance.IsActive("pvpTestDefenders"))
			{
				TutorialDialog.PVPTestDefences();
			}
		}
		else
		{
			// Non-test PVP mission path.
			if (MonoSingletonAuto<TutorialEventManager>.Instance.IsActive("vipShuffle"))
			{
				TutorialDialog.DoVIPShuffle();
			}
		}
	}

	public override void Update(MenuController menuController)
	{
		base.Update(menuController);

		// Checked every frame so the tutorial arrow stays on the play button while that focus is
		// active.
		if (UITutorialArrowHelpers.GetFocusOn_JobCards_Play(missionData.UID(), missionData.SelectedStage()))
		{
			UITutorialArrow.Track(this.buttonPlay.GetUIButton(), UITutorialArrow.Position.LeftEdge, UITutorialArrow.ZTrack.Relative, 10);
		}
		
		// Give control to timeline.
		if (this.playRangeIn)
		{
			if (!MonoSingletonAuto<CardMaterialManager>.Instance.AreAssetsLoading())
			{
				this.playRangeIn = false;
				this.cardTimeline.PlayRange("Range: In");
				UIHelper.DismissServerWaitDialog();
			}
		}
		else if (!this.mouseDragActive)
		{
			// Is the quit dialog showing? then block mouse clicks.
			bool quitDialogShowing = ((this.modalQuitDialog != null) && this.modalQuitDialog.gameObject.activeInHierarchy);

			// Detect for mouse click.
			if (!quitDialogShowing && Input.GetMouseButtonDown(0))
			{
				this.mouseDragActive = true;
				this.scrollViewFocus = false;
				this.initialMouseDragPos = Input.mousePosition;

				// Store off clicked card.
				this.touchedTime = 0.0f;
				// Ray length is 2000 past the camera's distance from its parent; a camera at local
				// z -1000 gives 3000.
				Ray ray = this.cardCamera.ScreenPointToRay(Input.mousePosition);
				RaycastHit hitInfo;
				bool hit = Physics.Raycast(ray.origin, ray.direction, out hitInfo, -this.cardCamera.transform.localPosition.z + 2000);
				if(hit)
				{
					// Only colliders on the UI3D layer count as cards.
					if ((hitInfo.collider.gameObject.layer == LayerMask.NameToLayer("UI3D")))
					{
						this.touchedControl = hitInfo.collider.gameObject.GetComponent<UIControl>();
					}
				}
				else
				{
					this.touchedControl = null;
				}
			}
		}
		else
		{
			// Mouse is currently dragging. Calculate distance moved in mouse and if this is greater than threshold...
			// then disable events on cards and activate scroll view.
			if (!this.scrollViewFocus)
			{
				Vector3 delta = (Input.mousePosition - initialMouseDragPos);
				// The threshold is 25 units scaled for screen definition; past it the release is
				// treated as a roll of the scroll view.
				if (ZALVATIA.Math.magnitudeXY(delta) > UIUtility.AdjustForDefinition(25.0f))
				{
					this.scrollViewFocus = true;
				}
			}

			if (Input.GetMouseButtonUp(0))
			{
				this.mouseDragActive = false;

				// If scroll view isn't focused then focus the touch.
				if (!this.scrollViewFocus)
				{
					Ray ray = this.cardCamera.ScreenPointToRay(Input.mousePosition);
					RaycastHit hitInfo;
					bool hit = Physics.Raycast(ray.origin, ray.direction, out hitInfo, -this.cardCamera.transform.localPosition.z + 2000);
					// Starts above the clamp of 50 in FanCards, so at 120 per second the wobble
					// holds its full amplitude for about 0.42 s and then dies out over another
					// 0.42 s.
					this.touchedAmp = 100.0f;
					if(hit)
					{
						if ((hitInfo.collider.gameObject.layer == LayerMask.NameToLayer("UI3D")))
						{
							UIControl control = hitInfo.collider.gameObject.GetComponent<UIControl>();
							// touchedControl still holds the card hit on press, so FanCards
							// wobbles that card.
							this.OnClickCard(control);
						}
						else
						{
							this.touchedControl = null;
						}
					}
					else
					{
						this.touchedControl = null;
					}
				}
			}
		}

		// Runs every frame, also while waiting for assets, so the cards follow the scroll view at
		// all times.
		this.FanCards();
	}

	private void FanCards()
	{
		Vector3 angle = Vector3.zero;
		int cardIndex = 0;

		foreach (XUICard card in this.cardSlots)
		{
			// Scroll position mapped to card steps: 36 is subtracted and each 365 scaled units is
			// one step; a raw position of 36 gives 0.
			float scroll = (this.uiScrollViewer.ScrollPosition.x - 36f) / 365 / UIManager.DefinitionScalar;
			// Cards are 25° apart; at scroll 0 the angles are 0°, -25° and -50°, and at scroll 1
			// the middle card faces front.
			angle.y = scroll * 25.0f - cardIndex * 25.0f;
			card.GetObject().transform.parent.GetComponent<UIElement>().Rotation = angle;
		
			Vector3 cardOffset = card.GetObject().transform.parent.transform.position;

			// Only the touched card bobs in depth, by touchedAmp times the sine of touchedTime
			// around z 80.
			if (this.touchedControl == card.GetObject().gameObject.GetComponent<UIControl>())
			{
				// Card animation!
				this.touchedTime += 20.0f * Time.deltaTime;
				this.touchedAmp -= 120.0f * Time.deltaTime;
				this.touchedAmp = Mathf.Clamp(this.touchedAmp, 0, 50);
				cardOffset.z = 80.0f + this.touchedAmp * Mathf.Sin(this.touchedTime);
				card.GetObject().transform.parent.transform.position = cardOffset;
			}
			else
			{
				// Every other card is held at depth 80.
				cardOffset.z = 80.0f;
			}

			card.GetObject().transform.parent.transform.position = cardOffset;
			cardIndex++;
		}
	}

	public override void End(MenuController menuController, int nextMode)
	{
		// After Play the cards are kept for the outgoing transition, so cleanup only happens
		// otherwise.
		if (this.transitionOut != true)
		{
			this.CleanUpCards(true);
		}

		// Apply top strip dialog.
		if (nextMode != (int)MenuController.MenuModes.bout)
		{
			ModalTopStripDialog.HideBackButton();
			ModalBottomStripDialog.Enable();
		}
		
		// When we enter a bout, the card we use in play is consumed (and ALL other cards are returned to shuffle...
		// therefore we only ever want to store the played card in use...
		if (nextMode == (int)MenuController.MenuModes.bout)
		{
			// Entering a bout ends the first card shuffle tutorial if it is still active.
			if (MonoSingletonAuto<TutorialEventManager>.Instance.IsActive(TutorialEventManager.FirstCardShuffle()))
			{
				MonoSingletonAuto<TutorialEventManager>.Instance.Consume(TutorialEventManager.FirstCardShuffle());
			}

			UITutorialArrowHelpers.HandleOnStartMission(missionData.UID(), missionData.SelectedStage());
		}

		this.RemoveButtonHandlers();
		this.RemoveEventListeners();
	}

	public override void Shutdown(MenuController menuController)
	{
		// Forced cleanup also clears locked cards, and then every timeline card controller is
		// disabled.
		this.CleanUpCards(true);
		foreach (HUD_OffsetController selectableCard in this.cardTimelineThreadCards)
		{
			selectableCard.enabled = false;
		}
		
		this.buttonReshuffle.RestoreToOriginal();
		this.buttonPlay.RestoreToOriginal();

		ModalTopStripDialog.HideBackButton();
	}

	public override void OnBeginTransitionOut()
	{
		// Move the cards off screen to improve fps

		for (int i = 0; i < 3; ++i)
		{
			string areaName = string.Format("Area: Slot {0}", i);
			UIElement area = this.uiStackPanel.FindInChildren<UIElement>(areaName);
			area.Offset = new Vector2(0, -10000);
		}

		base.OnBeginTransitionOut();
	}
	
	private void AddButtonHandlers()
	{
		this.buttonReshuffle.InstallEventHandlers();
		this.buttonPlay.InstallEventHandlers();
	}
	
	private void RemoveButtonHandlers()
	{
		this.buttonReshuffle.RemoveEventHandlers();
		this.buttonPlay.RemoveEventHandlers();
	}

	private void OnClickCard(UIControl uiControl)
	{
		// Locks can't change while a reshuffle is animating or waiting on the server.
		if (this.reshuffleIsActive)
		{
			return;
		}
		
		Fabric.EventManager.Instance.PostEvent("Hud/Cards_Lock");

		UIButton uiButton = uiControl as UIButton;
		int slotIndex = uiButton.UserData;
		// Tapping toggles the lock: an unlocked slot stores its current card and shows the lock
		// icon, and a locked slot clears both.
		if (lockedCards[slotIndex].Valid() == false)
		{
			this.lockedCards[slotIndex] = this.selectedCards[slotIndex];
			this.lockIcons[slotIndex].SetActive(true);
			cardTimelineThreadCards[slotIndex].enabled = false;			
		}
		else
		{
			this.lockedCards[slotIndex] = string.Empty;
			this.lockIcons[slotIndex].SetActive(false);
			cardTimelineThreadCards[slotIndex].enabled = true;
		}

		// Only enable reshuffle if at least one card is unlocked.
		bool allCardsLocked = true;
		for (int i = 0; i < this.selectedCards.Length; ++i)
		{
			if (this.selectedCards[i].Valid() && this.lockedCards[i].Valid() == false)
			{
				allCardsLocked = false;
				break;
			}
		}

		// Reshuffle also needs the tutorial gate to allow shuffling and more than three ability
		// cards in the profile, the same test as in SetupShuffleButton.
		bool enable = !allCardsLocked && UITutorialArrowHelpers.Get_JobCards_CanShuffleCards(this.missionData.UID(), this.missionData.SelectedStage()) && ProfileManagerExtensions.AbilityCards(MonoSingletonAuto<ProfileManager>.Instance).Length > 3;
		this.buttonReshuffle.EnableButton(enable);
	}

	private void OnPurchaseReshuffleAnalytics(AnalyticsDataManager.ItemPurchaseErrorCodes errorCode)
	{
		// A server error text is attached only to rejected purchases.
		string errMsg = (errorCode == AnalyticsDataManager.ItemPurchaseErrorCodes.Rejected) ? MonoSingletonAuto<ServerDataManager>.Instance.GetErrorString() : string.Empty;

		MonoSingletonAuto<AnalyticsDataManager>.Instance.PlayerPurchasesItem(errorCode, errMsg, "Card_Shuffle", string.Empty, 1, 
																				MenuMode_Helpers.cachedPurchaseCost_CashSpent, MenuMode_Helpers.cachedPurchaseCost_GoldSpent, 0, false);
	}

	private void OnPurchaseReshuffleDelegate(bool purchaseCancelled)
	{
		// On success the price rises before SetShuffleButton runs, so the label shows the next
		// price; the shuffle itself waits for "Event: OutEnd".
		if (!purchaseCancelled)
		{
			costToReshuffle += MetaConstsManager.metaConsts.costToShuffleAbilities;
			this.SetShuffleButton(true);
			this.reshuffleIsActive = true;

			MoveToCenterCard();
			this.cardTimeline.PlayRange("Range: Out");
		}
		else
		{
			OnPurchaseReshuffleAnalytics(AnalyticsDataManager.ItemPurchaseErrorCodes.Cancelled);
		}
	}

	private void OnClickReshuffle(UIControl uiControl)
	{
		if (this.reshuffleIsActive)
		{
			return;
		}

		MonoSingletonAuto<AnalyticsDataManager>.Instance.PrepareForEvents();
		// A negative cost is charged as zero.
		MenuMode_Helpers.AttemptPurchaseWithGold(ZALVATIA.Math.Max(0, costToReshuffle), OnPurchaseReshuffleDelegate, null);
	}
	
	private void OnClickPlay(UIControl uiControl)
	{
		if (this.reshuffleIsActive)
		{
			return;
		}

		// Set before anything else so End, which may run when the mode changes, skips card
		// cleanup.
		this.transitionOut = true; // Don't clean up cards on mode End.

		// Hands the current, replaced and locked cards to the ability manager before the server
		// request.
		MonoSingletonAuto<MetaAbilityManager>.Instance.RegisterCards(this.selectedCards, this.rejectedCards, this.lockedCards);

		// Block input.
		UIManager.ProcessControlEvents = false;
		UIHelper.ShowServerWaitDialog(-1.0f);

		Fabric.EventManager.Instance.PostEvent("Hud/MissionLetsGo", Fabric.EventAction.PlaySound);

		// Consume tutorials...
		if (MonoSingletonAuto<TutorialEventManager>.Instance.IsActive("upgradeWeapon"))
		{
			MonoSingletonAuto<TutorialEventManager>.Instance.Consume("upgradeWeapon");
		}
		if (MonoSingletonAuto<TutorialEventManager>.Instance.IsActive("customizeCharacter"))
		{
			MonoSingletonAuto<TutorialEventManager>.Instance.Consume("customizeCharacter");
		}
		if (MonoSingletonAuto<TutorialEventManager>.Instance.IsActive("dailyLogin") && UITutorialArrowHelpers.tutorialType == UITutorialArrowHelpers.TutorialType.DailyLogin_Intro) //it is possible for dailyLogin to be active, but tutorialType to be left with list rewards focus.. need to ensure both of these, to safely consume
		{
			MonoSingletonAuto<TutorialEventManager>.Instance.Consume("dailyLogin");
		}
		UITutorialArrowHelpers.tutorialType = UITutorialArrowHelpers.TutorialType.None;

		// On success the mode switches to exit and the profile takes a card snapshot; on error the
		// shared server error handler runs.
		ServerDataManager.ServerResponseDel onCompleted = delegate(bool error)
		{
			UIHelper.DismissServerWaitDialog();

			if (!error)
			{
				MenuController.SetMode(MenuController.MenuModes.exit);
				MonoSingletonAuto<ProfileManager>.Instance.SnapshotCards();
			}
			else
			{
				ServerErrorHandler.ProcessServerError();
			}
		};

		// if player is playing "squad challenge" or "pvp" then use the new proceedPVP_request call..
		if (isPVPMission)
		{
			MonoSingletonAuto<MissionManager>.Instance.RequestProceedPVPMission(missionData.UID(), this.pvpOpponentID, this.pvpOpponentName, onCompleted);
		}
		else if (MonoSingletonAuto<PVPManager>.Instance.IsPVPStage(missionData.UID()))
		{
			MonoSingletonAuto<MissionManager>.Instance.RequestProceedPVPTestMission(missionData.UID(), this.pvpOpponentID, onCompleted);
		}
		else
		{
			MonoSingletonAuto<MissionManager>.Instance.RequestProceedMission(missionData.UID(), missionData.SelectedStage(), skippedRequirements, 
																				missionData.EntryRequirementsGoldCost(), onCompleted);
		}
	}
	
	public void PerformOnGUI()
	{
		MenuController.OnGUI_TestDebugMenu(MenuController.MenuModes.mainMenu);
	}

	private void InitMenuScene(MenuController menuController)
	{
		// Every camera is disabled before this scene's camera is enabled and made the UI root
		// camera.
		MenuController.DisableAllCameras();
		Camera sceneCamera = MenuController.GetSceneCamera(modeScene);

		sceneCamera.GetComponent<Camera>().enabled = true;
		MenuController.SetUIRootCamera(modeScene);

		// Clears all slots and locks so nothing from an earlier visit carries over.
		for (int i = 0; i < selectedCards.Length; i++)
		{
			this.selectedCards[i] = string.Empty;
		}

		for (int i = 0; i < lockedCards.Length; i++)
		{
			this.lockedCards[i] = string.Empty;
		}

		foreach (GameObject lockIcon in this.lockIcons)
		{
			lockIcon.SetActive(false);
		}

		foreach (HUD_OffsetController selectableCard in this.cardTimelineThreadCards)
		{
			selectableCard.enabled = true;
		}

		foreach (XUICard card in this.cardSlots)
		{
			card.GetObject().GetComponent<UIElement>().ZIndex = cardZBase;
		}

		// Setup reshuffle logic.
		this.SetupShuffleButton(false);

		// Runs only with the debugNewTutorial flag; with commodityProgression at 9 or more the
		// tutorial is consumed instead of shown.
		if (MonoSingletonAuto<TutorialEventManager>.Instance.GetActive(TutorialEventManager.FirstCardShuffle()) != null && MonoSingletonAuto<TutorialEventManager>.Instance.debugNewTutorial)
		{
			if (MonoSingletonAuto<ProfileManager>.Instance.Commodity("commodityProgression") >= 9)
			{
				MonoSingletonAuto<TutorialEventManager>.Instance.Consume(TutorialEventManager.FirstCardShuffle());
			}
			else
			{
				TutorialDialog.DoFirstCardShuffle_JobBoostersIntro();
			}
		}

		if (UITutorialArrowHelpers.GetFocusOn_JobCards_Play(this.missionData.UID(), this.missionData.SelectedStage()))
		{
			UITutorialArrow.Track(this.buttonPlay.GetUIButton(), UITutorialArrow.Position.LeftEdge, UITutorialArrow.ZTrack.Relative, 10);
		}
	}

	private void SetupShuffleButton(bool enable)
	{
		this.SetShuffleButton(enable);
		// Also ends any reshuffle state, so this must not run during a reshuffle animation.
		this.reshuffleIsActive = false;

		// Visible is not enough: the button is enabled only if enable is true, the tutorial allows
		// shuffling and the profile has more than three ability cards.
		bool auto_enable = UITutorialArrowHelpers.Get_JobCards_CanShuffleCards(this.missionData.UID(), this.missionData.SelectedStage()) && ProfileManagerExtensions.AbilityCards(MonoSingletonAuto<ProfileManager>.Instance).Length > 3;
		this.buttonReshuffle.EnableButton(auto_enable && enable);
	}

	private void SetShuffleButton(bool enable)
	{
		if (enable)
		{
			this.buttonReshuffle.SetVisibility(UIElement.VisibilityType.Visible);
			this.buttonReshuffle.GetUITextBlock().Visibility = UIElement.VisibilityType.Visible;
			
			// A positive cost shows the amount with the gold icon and text in column 1; otherwise
			// the free label replaces it, the icon is hidden and the text moves to column 0 with a
			// wider margin.
			if (costToReshuffle > 0)
			{
				this.buttonReshuffle.SetText(string.Format("{0}", ZALVATIA.Math.Max(0, costToReshuffle)));
				this.uiImageShuffleGold.Visibility = UIElement.VisibilityType.Visible;
				// Uninitialised, so pulling from the prefab...
				this.buttonReshuffle.SetColours(new Color(0.1882353f, 0.73333335f, 0.33333334f, 1.0f), new Color(0.078431375f, 0.59607846f, 0.25490198f, 1.0f));
				this.buttonReshuffle.GetUITextBlock().Column = 1;
				this.buttonReshuffle.GetUITextBlock().Margin.left = 4;
			}
			else
			{
				this.buttonReshuffle.SetText(TextManager.Msg("JOBCARDS_Free"));
				this.uiImageShuffleGold.Visibility = UIElement.VisibilityType.Hidden;
				this.buttonReshuffle.SetColours(new Color(0.99607843f, 0.70588243f, 0.07450981f, 1), new Color(0.99607843f, 0.70588243f, 0.07450981f, 0.5f));
				this.buttonReshuffle.GetUITextBlock().Column = 0;
				this.buttonReshuffle.GetUITextBlock().Margin.left = 20;
			}
		}
		else
		{
			this.buttonReshuffle.SetVisibility(UIElement.VisibilityType.Hidden);
			this.buttonReshuffle.GetUITextBlock().Visibility = UIElement.VisibilityType.Hidden;
		}
	}

	private void SelectInitialCards()
	{
		this.usedCards.Clear();
		this.rejectedCards.Clear();

		// Retrieve the three cards used in the last mission or random three for first mission.
		if (MonoSingletonAuto<ProfileManager>.Instance.RandomAbilities != null)
		{
			// Cards come from the profile's RandomAbilities; if that is null, all three slots are
			// left empty.
			this.selectedCards = MonoSingletonAuto<ProfileManager>.Instance.RandomAbilities.ToArray();
		}
		else
		{
			this.selectedCards = new MetaID[] { string.Empty, string.Empty, string.Empty };
		}

		PopulateCards();
	}

	private void PopulateCards()
	{
		// Locked slots are skipped so their card stays as shown, and slots past the array or with
		// no valid ID are hidden.
		for (int i = 0; i < this.cardSlots.Count(); ++i)
		{
			if (i < this.selectedCards.Length && this.selectedCards[i].Valid()) 
			{
				// Reset card if it's not locked.
				if (this.lockedCards[i].Valid() == false)
				{
					this.cardSlots[i].Populate(selectedCards[i]);
					this.cardSlots[i].SetActive(true);
				}
			}
			else
			{
				// No card for this slot.
				this.cardSlots[i].SetActive(false);
			}
		}
	}

	private void CleanUpCards(bool forceClean)
	{
		// Clean up reward cards.
		for (int i = 0; i < this.cardSlots.Count(); ++i)
		{
			// Slots with no valid card are skipped; forceClean also cleans locked slots.
			if (i < this.selectedCards.Length && this.selectedCards[i].Valid())
			{
				// Reset card if it's not locked.
				if (this.lockedCards[i].Valid() == false || forceClean)
				{
					this.cardSlots[i].CleanUp();
				}
			}
		}
	}
	
	private void SelectRandomCards()
	{
		UIHelper.ShowServerWaitDialog(-1.0f);
		
		// Exclude locked cards.
		var rejected = this.selectedCards.Except(this.lockedCards).ToArray();
		this.rejectedCards.AddRange(rejected);

		MonoSingletonAuto<ProfileManager>.Instance.RequestAbilityRandomShuffle(rejected, (error) =>
		{
			OnPurchaseReshuffleAnalytics(AnalyticsDataManager.ItemPurchaseErrorCodes.Ok);

			this.usedCards.Clear();
			// The profile's RandomAbilities replace the whole array, and PopulateCards then leaves
			// the locked slots untouched.
			this.selectedCards = MonoSingletonAuto<ProfileManager>.Instance.RandomAbilities.ToArray();

			// Update ui.
			this.PopulateCards();
			// Tells Update to play "Range: In" once the new card assets load, which also dismisses
			// the wait dialog.
			this.playRangeIn = true;
			if (error)
			{
				ServerErrorHandler.ProcessServerError();
			}
		});
	}

	private void RegisterEventListeners()
	{
		
	}
	
	private void RemoveEventListeners()
	{
		
	}

	private TimelineEventCallbackData.ReturnType CardTimelineEventCallback(TimelineEventCallbackData cbData)
	{
		if (cbData.EventType == TimelineEvent.EventTypes.OnEndTime)
		{
			// "Event: OutEnd" comes at the end of "Range: Out", when the cards are off screen and
			// can be swapped.
			if (cbData.TimelineEvent.name == "Event: OutEnd")
			{
				if (this.reshuffleIsActive)
				{
					// Unlocked cards are cleaned up before the shuffle request replaces them.
					CleanUpCards(false);
					this.SelectRandomCards();
					UIHelper.ShowServerWaitDialog(-1.0f);

					return TimelineEventCallbackData.ReturnType.TimeModified;
				}
			}
			else if (cbData.TimelineEvent.name == "Event: InEnd")
			{
				if (this.reshuffleIsActive)
				{
					// Once the cards are back in, clearing the flag allows taps, reshuffle and
					// play again.
					this.reshuffleIsActive = false;
				}
			}
		}

		return TimelineEventCallbackData.ReturnType.Continue;
	}
	
	protected override string[] DoEnumerateScenes()
	{
		// Lists only this mode's scene.
		return new []
		{
			MenuMode_JobCards.modeScene
		};
	}
}

/*
 * Drives the character screen, where the player picks a body type and previews, equips or buys its
 * head, torso, accessory and legs parts. It has two modes: Base shows the base panel for stepping
 * through bodies, and Parts shows the part panel and slot icons. Both panels bind their buttons to
 * the same outer click handlers, which branch on currentMode. Begin loads the body in use and
 * starts an async load. Update turns the model by mouse drag and eases the model and carousel
 * camera each frame. Change holds back leaving until any newly chosen body has been sent to the
 * profile.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using ZALVATIA;
using UnityEngine;
using Fabric;

/// <summary>
/// Class <c>MenuMode_CharacterNew</c> customize character
/// </summary>
public sealed class MenuMode_CharacterNew : MenuMode
{
	/// <summary>
	/// Controls which panel is active and how the shared Previous, Next and Action handlers behave.
	/// Begin and OnClickClose reset it to Base, and only SetPartMode switches it to Parts.
	/// </summary>
	private enum Mode
	{
		Base,
		Parts,
	}

	/// <summary>
	/// Scene name used to find the root node and camera, and the only scene returned by
	/// DoEnumerateScenes.
	/// </summary>
	static readonly public string modeScene = "MenuScene_CharacterNew";

	private CharacterPartPanel partPanel = new CharacterPartPanel();
	private Mode currentMode = Mode.Base;
	private int ActiveCrewSlot
	{
		get;
		set;
	}

	/// <summary>
	/// SetupForCharacterSelect sets this, and Awake and End clear it. When set, the base action
	/// button reads Select and closes the screen instead of opening part editing, Begin goes full
	/// screen, and the Whole camera sits at z 2.7 instead of 3.2.
	/// </summary>
	private bool CharacterSelectActive
	{
		get;
		set;
	}

	/// <summary>
	/// Resolves the profile's current body card to its character definition, then asks the crafting
	/// character for that body type whether any clothes are purchasable. Returns false when there
	/// is no crafting character for that body type. It is static, so it works without an instance
	/// of this mode.
	/// </summary>
	public static bool HasPurchasableClothes()
	{
		MetaID characterID = MonoSingletonAuto<ProfileManager>.Instance.GetBody();
		MetaCard characterCard = MonoSingletonAuto<ProfileManager>.Instance.FindCard(characterID);
		CharacterCardDefinition characterDefinition = MonoSingletonAuto<CardDefinitionManager>.Instance
			.CardDefinitionFromExternalID(characterCard.externalID) as CharacterCardDefinition;
		CharacterManager.CraftCharacter craftCharacter = MonoSingletonAuto<PlayerManager>.Instance.CraftingCharacter(CraftCharacterContext.Player, characterDefinition.bodyType);
		if (craftCharacter != null)
		{
			return craftCharacter.HasPurchasableClothes();
		}
		else
		{
			return false;
		}
	}

	/// <summary>
	/// Wraps the base panel grid. Bind must run before Populate or SetActive, because both
	/// dereference the root and the text blocks that Bind finds.
	/// </summary>
	private class CharacterBasePanel
	{
		//Root
		private GameObject goRoot;
		/// <summary>
		/// Kept public as raw UIButton references so DoTutorialArrow can point the tutorial arrow
		/// at them.
		/// </summary>
		public UIButton uiButtonNextBase;
		public UIButton uiButtonPrevBase;
		public UIButton uiButtonAction;
		private UITextBlock uiTextBlockItemTitle;
		private UITextBlock uiTextBlockItemDescription;
		private UITextBlock uiTextBlockActionEdit;

		private MenuMode_CharacterNew menuMode;
		/// <summary>
		/// Public so RefreshPlayer can disable stepping between bodies while a body is loading.
		/// </summary>
		public XUIButton buttonPrevious = new XUIButton();
		public XUIButton buttonNext = new XUIButton();
		private XUIButton buttonAction = new XUIButton();

		/// <summary>
		/// Finds controls by child name under the panel root. The buttons call the outer mode's
		/// handlers, so one set of handlers serves both panels.
		/// </summary>
		public void Bind(GameObject goRoot, MenuMode_CharacterNew mode)
		{
			this.goRoot = goRoot;
			menuMode = mode;

			//Buttons
			buttonPrevious.Bind(goRoot.FindInChildren<UIButton>("Button: Previous"),
					menuMode.OnClickPrevious);
			buttonNext.Bind(goRoot.FindInChildren<UIButton>("Button: Next"),
					menuMode.OnClickNext);
			buttonAction.Bind(goRoot.FindInChildren<UIButton>("Button: Action"), menuMode.OnClickAction);

			//Text blocks
			uiTextBlockItemTitle = goRoot.FindInChildren<UITextBlock>("TextBlock: Title");
			uiTextBlockItemDescription = goRoot.FindInChildren<UITextBlock>("TextBlock: Description");

			// The same buttons are fetched again as plain UIButton references for arrow tracking.
			// The XUIButton wrappers above handle the clicks.
			uiButtonNextBase = goRoot.FindInChildren<UIButton>("Button: Next");
			uiButtonPrevBase = goRoot.FindInChildren<UIButton>("Button: Previous");
			uiButtonAction = goRoot.FindInChildren<UIButton>("Button: Action");

			uiTextBlockActionEdit = goRoot.FindInChildren<UITextBlock>("TextBlock: Equip");
		}

		public void SetActive(bool active)
		{
			goRoot.SetActive(active);
		}

		public void InstallEventHandlers()
		{
			buttonPrevious.InstallEventHandlers();
			buttonNext.InstallEventHandlers();
			buttonAction.InstallEventHandlers();
		}

		public void RemoveEventHandlers()
		{
			buttonPrevious.RemoveEventHandlers();
			buttonNext.RemoveEventHandlers();
			buttonAction.RemoveEventHandlers();
		}

		/// <summary>
		/// Text keys are built from the edited body type: "BlackMale" gives "CHARNAME_BlackMale"
		/// and "CHARDESC_BlackMale". The action label shows Select in select mode and Edit
		/// otherwise.
		/// </summary>
		public void Populate()
		{
			uiTextBlockItemTitle.Text = TextManager.Msg("CHARNAME_" + menuMode.editingCraftCharacter);
			uiTextBlockItemDescription.Text = TextManager.Msg("CHARDESC_" + menuMode.editingCraftCharacter);

			if (menuMode.CharacterSelectActive)
			{
				uiTextBlockActionEdit.Text = TextManager.Msg("BTN_Select");
			}
			else // equip mode
			{
				uiTextBlockActionEdit.Text = TextManager.Msg("BTN_Edit");
			}
		}
	}

	/// <summary>
	/// Wraps the part panel grid, which shows the part in the current slot and whether it is owned,
	/// equipped or priced in gold or tokens.
	/// </summary>
	private class CharacterPartPanel
	{
		/// <summary>
		/// Member names are used as strings through ToString: as part slot keys on the crafting
		/// character, in text keys, and as camera keys ("Camera" + name). Renaming a member changes
		/// every one of those lookups.
		/// </summary>
		public enum EquipMode
		{
			Head,
			Torso,
			Accessory,
			Legs,
			Whole
		}

		//Root
		private GameObject goRoot;

		public UIButton uiButtonPrevPart;
		public UIButton uiButtonNextPart;
		public UIButton uiButtonAction;
		private UIBorder uiBorderActionEquip;
		private UIBorder uiBorderActionEquipped;
		private UITextBlock uiTextBlockItemDescription;
		private UITextBlock uiTextBlockItemTitle;

		private UIBorder uiBorderActionGold;
		private UIImage uiImageGoldCost;
		private UITextBlock uiTextBlockGoldCost;
		private UITextBlock uiTextBlockActionPrompt;
		private UITextBlock uiTextBlockActionEquip;

		private UIBorder uiBorderActionToken;
		private UITextBlock uiTextBlockTokenCost;

		private MenuMode_CharacterNew menuMode;
		private XUIButton buttonAction = new XUIButton();
		private XUIButton buttonPrevious = new XUIButton();
		private XUIButton buttonNext = new XUIButton();

		/// <summary>
		/// Starts as Whole, and for Whole Populate returns without touching the UI.
		/// </summary>
		private EquipMode currentEquipMode = EquipMode.Whole;

		/// <summary>
		/// This panel's previous and next buttons are named "Previous2" and "Next2". The cost and
		/// equip text blocks are searched under the action button, while the gold and token borders
		/// are searched from the panel root.
		/// </summary>
		public void Bind(GameObject goRoot, MenuMode_CharacterNew mode)
		{
			this.goRoot = goRoot;
			menuMode = mode;

			//Buttons
			buttonAction.Bind(goRoot.FindInChildren<UIButton>("Button: Action"), menuMode.OnClickAction);
			buttonPrevious.Bind(goRoot.FindInChildren<UIButton>("Button: Previous2"),
					menuMode.OnClickPrevious);
			buttonNext.Bind(goRoot.FindInChildren<UIButton>("Button: Next2"),
					menuMode.OnClickNext);

			//Text blocks
			uiTextBlockItemDescription = goRoot.FindInChildren<UITextBlock>("TextBlock: Description");
			uiTextBlockItemTitle = goRoot.FindInChildren<UITextBlock>("TextBlock: Title");

			uiButtonNextPart = goRoot.FindInChildren<UIButton>("Button: Next2");
			uiButtonPrevPart = goRoot.FindInChildren<UIButton>("Button: Previous2");
			uiButtonAction = goRoot.FindInChildren<UIButton>("Button: Action");
			uiBorderActionEquip = goRoot.FindInChildren<UIBorder>("Border: Equip");
			uiBorderActionEquipped = goRoot.FindInChildren<UIBorder>("Border: Equipped");
			
			uiBorderActionGold = goRoot.FindInChildren<UIBorder>("Border: Gold");
			var goAction = goRoot.FindInChildren("Button: Action");
			uiImageGoldCost = goAction.FindInChildren<UIImage>("Image: Cost");
			uiTextBlockGoldCost = goAction.FindInChildren<UITextBlock>("TextBlock: Cost");
			uiTextBlockActionEquip = goAction.FindInChildren<UITextBlock>("TextBlock: Equip");
			uiBorderActionToken = goRoot.FindInChildren<UIBorder>("Border: Tokens");
			uiTextBlockTokenCost = goAction.FindInChildren<UITextBlock>("TextBlock: Tokens");
		}

		public void SetActive(bool active)
		{
			goRoot.SetActive(active);
		}

		public void InstallEventHandlers()
		{
			buttonAction.InstallEventHandlers();
			buttonPrevious.InstallEventHandlers();
			buttonNext.InstallEventHandlers();
		}

		public void RemoveEventHandlers()
		{
			buttonAction.RemoveEventHandlers();
			buttonPrevious.RemoveEventHandlers();
			buttonNext.RemoveEventHandlers();
		}

		/// <summary>
		/// Disabled while a part loads or an equip or purchase request is pending. The matching
		/// callbacks turn the buttons back on.
		/// </summary>
		public void EnableButtons(bool state)
		{
			buttonAction.EnableButton(state);
			buttonPrevious.EnableButton(state);
			buttonNext.EnableButton(state);
		}

		/// <summary>
		/// Repopulates at once so the title, description and cost match the new slot.
		/// </summary>
		public void SetMode(EquipMode newMode)
		{
			currentEquipMode = newMode;
			Populate();
		}

		public EquipMode GetMode()
		{
			return currentEquipMode;
		}

		/// <summary>
		/// Reads the part the crafting character has in the current slot, looks up its purchase
		/// data, and shows one action state: a price when the part is not owned, Equipped when the
		/// body already uses it, or Equip otherwise.
		/// </summary>
		public void Populate()
		{
			// Whole has no single part to describe, so the text from the last slot is left in
			// place.
			if (currentEquipMode == EquipMode.Whole)
				return;

			var craftCharacter = MonoSingletonAuto<PlayerManager>.Instance.CraftingCharacter(CraftCharacterContext.Player, menuMode.editingCraftCharacter);
			var itemCardFriendlyID = craftCharacter.EquippedPartFriendlyID(currentEquipMode.ToString());
			List<PurchaseItem> purchaseData = MonoSingletonAuto<MetaPurchaseManager>.Instance.GetPurchaseItemsByCardID(itemCardFriendlyID);

			// "??" means no price. The visibility checks below compare against this exact string.
			string price = "??";
			string tokenPrice = "??";
			// Only the first purchase item is used, and it shows either a gold price or a token
			// price. For example, CanBuyWithGold false with TokenCost 5 leaves price as "??" and
			// tokenPrice as "5", so only the token border is shown.
			if (purchaseData != null)
			{
				if (purchaseData[0].CanBuyWithGold)
				{
					price = purchaseData[0].GoldCost.ToString();
				}
				else
				{
					tokenPrice = purchaseData[0].TokenCost.ToString();
				}
			}
			uiTextBlockGoldCost.Text = price;
			uiTextBlockTokenCost.Text = tokenPrice;

			// A body picked on this screen (requestUseBodyID) takes precedence over the profile's
			// body, so Equipped reflects the body that will be used when the screen is left.
			var bodyCard = menuMode.requestUseBodyID != null ?
				MonoSingletonAuto<ProfileManager>.Instance.FindCard(menuMode.requestUseBodyID) : MonoSingletonAuto<ProfileManager>.Instance.FindCard(MonoSingletonAuto<ProfileManager>.Instance.GetBody());
			var equippedPartDefinition = craftCharacter.EquippedPartCardDefinition(currentEquipMode.ToString());
			var itemCard = MonoSingletonAuto<ProfileManager>.Instance.FindCard(equippedPartDefinition.externalID);
			// A null card means the profile does not own this part.
			if (itemCard == null)
			{
				// part not owned - show its price if it has one
				uiBorderActionEquip.Visibility = UIElement.VisibilityType.Hidden;
				uiBorderActionEquipped.Visibility = UIElement.VisibilityType.Hidden;
				uiBorderActionGold.Visibility = ((price != "??") ? UIElement.VisibilityType.Visible : UIElement.VisibilityType.Hidden);
				uiBorderActionToken.Visibility = ((tokenPrice != "??") ? UIElement.VisibilityType.Visible : UIElement.VisibilityType.Hidden);
			}
			else
			{
				uiBorderActionGold.Visibility = UIElement.VisibilityType.Hidden;
				uiBorderActionToken.Visibility = UIElement.VisibilityType.Hidden;
				// The part counts as equipped when the body card's Data list holds the part's
				// internal ID. FindIndex returns -1 when it is absent.
				if (equippedPartDefinition != null && bodyCard.Data.FindIndex(0, x => (MetaID)x == itemCard.internalID) != -1)
				{
					uiBorderActionEquip.Visibility = UIElement.VisibilityType.Hidden;
					uiBorderActionEquipped.Visibility = UIElement.VisibilityType.Visible;
				}
				else
				{
					uiBorderActionEquip.Visibility = UIElement.VisibilityType.Visible;
					uiBorderActionEquipped.Visibility = UIElement.VisibilityType.Hidden;
				}
			}

			// The title is keyed by slot (e.g. "CHARITEM_Head") and the description by the
			// equipped part's friendly ID.
			uiTextBlockItemTitle.Text = TextManager.Msg("CHARITEM_" + currentEquipMode.ToString());
			uiTextBlockItemDescription.Text = TextManager.Msg("CHARPART_" + craftCharacter.EquippedPartFriendlyID(currentEquipMode.ToString()));
		}
	}

	/// <summary>
	/// Runs once per scene. It binds the slot buttons and both panels, and creates the UI players
	/// under "PoolCharacters", which Shutdown releases.
	/// </summary>
	public override void Awake(MenuController menuController)
	{
		base.Awake(menuController);

		GameObject goRoot = MenuController.GetSceneRootNode(modeScene);

		//Buttons
		buttonAccessory.Bind(goRoot.FindInChildren<UIButton>("Button: Accessory"), OnClickAccessory);
		buttonHead.Bind(goRoot.FindInChildren<UIButton>("Button: Head"), OnClickHead);
		buttonLegs.Bind(goRoot.FindInChildren<UIButton>("Button: Legs"), OnClickLegs);
		buttonTorso.Bind(goRoot.FindInChildren<UIButton>("Button: Torso"), OnClickTorso);

		// Raw button references kept as tutorial arrow targets.
		uiButtonHead = goRoot.FindInChildren<UIButton>("Button: Head");
		uiButtonTorso = goRoot.FindInChildren<UIButton>("Button: Torso");
		uiButtonLegs = goRoot.FindInChildren<UIButton>("Button: Legs");

		// Both panels route their clicks back to this instance's handlers.
		basePanel.Bind(goRoot.FindInChildren("Grid: Base Panel"), this);
		partPanel.Bind(goRoot.FindInChildren("Grid: Part Panel"), this);

		// icon panel is the group of 4 character part buttons
		iconPanel = goRoot.FindInChildren<UIGrid>("Grid: PartIcons");

		// character screen grid
		uiGridCharacterScreen = goRoot.FindInChildren<UIGrid>("Grid: CharacterScreen");

		CharacterSelectActive = false;

		// Create all the child characters
		MonoSingletonAuto<PlayerManager>.Instance.CreateUIPlayers(CraftCharacterContext.Player, MonoSingleton<MenuController>.Instance.uiPrefabs.prefabUIPlayer,
					MenuController.GetSceneRootNode(modeScene).FindInChildren("PoolCharacters"));
	}
	
	/// <summary>
	/// Finds the registered character logic mode and, if it is this type, turns on
	/// CharacterSelectActive. Begin reads the flag, and End clears it.
	/// </summary>
	public static void SetupForCharacterSelect(bool select)
	{
		var menu = MonoSingleton<MenuController>.Instance.RawLogicMode(MenuController.MenuModes.character) as MenuMode_CharacterNew;
		if (menu != null)
		{
			menu.CharacterSelectActive = true;
		}
	}

	/// <summary>
	/// Order matters here. The edited body comes from the profile first, then the scene and
	/// handlers are set up, then the camera map is filled before UpdateCarouselCamera reads it, and
	/// last the model load starts.
	/// </summary>
	public override void Begin(MenuController menuController, int prevMode)
	{
		base.Begin(menuController, prevMode);

		var characterID = MonoSingletonAuto<ProfileManager>.Instance.GetBody();
		var characterCard = MonoSingletonAuto<ProfileManager>.Instance.FindCard(characterID);
		CharacterCardDefinition characterDefinition = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitionFromExternalID(characterCard.externalID)
																		as CharacterCardDefinition;
		// The screen opens on the body type the player currently uses.
		editingCraftCharacter = characterDefinition.bodyType;

		ActiveCrewSlot = 0;
		// Empty until the cartel request in InitMenuScene fills it.
		haloCartelTime = new ServerTime(null);

		RegisterEventListeners();

		InitMenuScene(menuController);
		InstallEventHandlers();
		ModalTopStripDialog.ShowBackButton(OnClickClose);

		// The screen always opens in Base mode with the slot icons hidden.
		currentMode = Mode.Base;
		iconPanel.Visibility = UIElement.VisibilityType.Hidden;
		basePanel.Populate();
		basePanel.SetActive(currentMode == Mode.Base);
		partPanel.Populate();
		partPanel.SetActive(currentMode == Mode.Parts);
		// Counts Next clicks in Base mode for the select-home-state tutorial arrow.
		numNextClicks = 0;

		//Character buttons.
		SetPartButtonColours(CharacterPartPanel.EquipMode.Head);

		//Camera.
		MenuController.EnableSkyboxCamera(true);
		// Fills the slot-to-camera map. BeginCameraTransition(true) sets the easing time to 1, so
		// the camera snaps to the Whole pose instead of easing.
		EnumeratePartCameras();
		BeginCameraTransition(true);
		UpdateCarouselCamera(CharacterPartPanel.EquipMode.Whole);

		// Side 0 starts the model 4 units to the right of its target, and it eases in from there.
		BeginPlayerTransition(0);

		//UI pages
		GoFullScreen(CharacterSelectActive);

		// Have alt characters indicator if character is selectable
		if (CharacterSelectActive == true)
		{
			TutorialDialog.DoSelectHomeState_ChooseCharacter();
		}

		// update crafting players
		basePanel.Populate();
		// Resets the part slot to Whole, for which the part panel shows nothing new.
		partPanel.SetMode(CharacterPartPanel.EquipMode.Whole);

		// hide all players
		MonoSingletonAuto<PlayerManager>.Instance.HideAllCraftPlayers(); // showing first player with wrong parameters caused rendering issues
		// move to start so we can see the loading player
		MonoSingletonAuto<PlayerManager>.Instance.StartCoroutine(LoadAndShowPlayer_Async());


		Populate();

		//Flag to reinitialise ui body when we quit this screen
		requestUseBodyID = null;

		MenuController.ForceUIRootUpdate(modeScene);
	}

	/// <summary>
	/// Releases the UI players created in Awake.
	/// </summary>
	public override void Shutdown(MenuController menuController)
	{
		MonoSingletonAuto<PlayerManager>.Instance.ReleaseUIPlayers(CraftCharacterContext.Player);
	}

	/// <summary>
	/// Handler for the top strip back button. In Parts mode it drops previewed part changes by
	/// reloading crafted players from the profile, reloads the model and returns to Base. In Base
	/// mode it leaves the screen, which goes through Change.
	/// </summary>
	private void OnClickClose(UIControl uiControl)
	{
		if (currentMode == Mode.Parts)
		{
			// Remove any changes to characters crafted parts in profile
			MonoSingletonAuto<PlayerManager>.Instance.UpdateAllCraftPlayersFromProfile();
			MonoSingletonAuto<PlayerManager>.Instance.StartCoroutine(LoadAndShowPlayer_Async());
			currentMode = Mode.Base;
			iconPanel.Visibility = UIElement.VisibilityType.Hidden;
			basePanel.Populate();
			basePanel.SetActive(currentMode == Mode.Base);
			partPanel.Populate();
			partPanel.SetActive(currentMode == Mode.Parts);
			partPanel.SetMode(CharacterPartPanel.EquipMode.Whole);
			BeginCameraTransition(false);
			GoFullScreen(false);
			Populate();
		}
		else
		{
			MenuController.TransitionToPreviousMode();
		}
	}

	/// <summary>
	/// Shows the wait dialog, loads the props for the edited body, and polls a flag that the load
	/// callback sets. It then waits six end-of-frame yields before showing the model and crown and
	/// closing the dialog. The body type is captured at the start, so a later change to
	/// editingCraftCharacter does not redirect this load.
	/// </summary>
	IEnumerator LoadAndShowPlayer_Async()
	{
		var characterID = editingCraftCharacter;
		var context = CraftCharacterContext.Player;

		//load
		bool loadComplete = false;
		bool show = true;
		UIHelper.ShowServerWaitDialog();
		MonoSingletonAuto<PlayerManager>.Instance.LoadAndCreateCraftCharacterProps(context, MonoSingletonAuto<PlayerManager>.Instance.UIPlayerRoot(context, characterID), characterID, show, () => {
			loadComplete = true;
			return true;
		});
		while (loadComplete == false)
		{
			yield return null;
		}

		//wait to be ready
		for (int wait = 0; wait < 6; wait++)
		{
			yield return Core.WaitForEndOfFrame;
		}

		MonoSingletonAuto<PlayerManager>.Instance.ShowPlayer(characterID, true);

		ShowCrown();

		UIHelper.DismissServerWaitDialog();
	}

	/// <summary>
	/// Runs each frame. When a model exists it handles drag to turn it and eases its fly-in
	/// position. The carousel camera is eased every frame either way.
	/// </summary>
	public override void Update(MenuController menuController)
	{
		base.Update(menuController);

		var goPlayer = MonoSingletonAuto<PlayerManager>.Instance.UIPlayerRoot(CraftCharacterContext.Player, editingCraftCharacter);
		if (goPlayer != null)
		{
			//Animation and initial rotation
			velocity *= 0.9f;
			float dampedAngle = 0f;
			if (mouseDragActive == false)
			{
				// A drag starts only when a ray from the UI camera hits nothing within 1000 units,
				// so a press on a UI control does not spin the model.
				if (Input.GetMouseButtonDown(0))
				{
					// Return if we clicked on a UI object
					Camera uiCamera = MenuController.GetSceneCamera(MenuController.CurrentPrimaryMenuScene());
					Ray ray = uiCamera.ScreenPointToRay(Input.mousePosition);
					RaycastHit uiHit;
					bool uiHitFound = Physics.Raycast(ray.origin, ray.direction, out uiHit, 1000f);
					if (uiHitFound == false)
					{
						mouseDragActive = true;
						previousMouseDragPos = Input.mousePosition;
						currentMouseDragPos = Input.mousePosition;
						initialMouseDragPos = Input.mousePosition;
					}
				}
			}
			else
			{
				if (Input.GetMouseButtonUp(0))
				{
					mouseDragActive = false;
				}
				else
				{
					currentMouseDragPos = Input.mousePosition;
					// Adds the drag delta scaled by 1000 over the screen width. A 19.2-pixel move
					// on a 1920-wide screen adds 10.
					velocity += (1000.0f * (currentMouseDragPos - previousMouseDragPos) / Screen.width);
					previousMouseDragPos = currentMouseDragPos;

					// Drag distance from the drag start is taken as a fraction of the screen
					// width, clamped to ±0.5, and multiplied by 140, which caps it at ±70 degrees.
					// Dragging 480 pixels left on a 1920-wide screen gives 0.25, which becomes 35
					// degrees.
					float diff = (initialMouseDragPos.x - currentMouseDragPos.x);
					float dampedDiff = Mathf.Clamp(diff / Screen.width, -0.5f, 0.5f);
					dampedAngle = dampedDiff * 140;

					//Debug
					MonoSingletonAuto<CharacterManager>.Instance.debugNrm = diff / Screen.width;
				}
			}

			//Angle model to target rotation
			Vector3 characterRotation = goPlayer.transform.eulerAngles;
			float characterAngleRad = ZALVATIA.Math.DegToRad(characterRotation.y);
			float dampedAngleRad = ZALVATIA.Math.DegToRad(dampedAngle);
			float diffAngle = ZALVATIA.Math.AngleDiff(characterAngleRad, dampedAngleRad);
			MonoSingletonAuto<CharacterManager>.Instance.debugAng = dampedAngle;
			characterAngleRad += diffAngle * 0.1f * Time.deltaTime * 60;

			//Rotate model by mouse velocity
			goPlayer.transform.Rotate(Vector3.up, -velocity.x * Time.deltaTime, Space.World);

			//Fly in from left or right when switching character
			UpdatePlayerPosition(goPlayer);
		}

		//Fly to edit part on right panel
		UpdateCarouselCamera(partPanel.GetMode());
	}

	/// <summary>
	/// Turns off both crowns. It is called before the model is released or switched and when the
	/// screen ends.
	/// </summary>
	public void ReleaseCrown()
	{
		var goPlayer = MonoSingletonAuto<PlayerManager>.Instance.UIPlayerRoot(CraftCharacterContext.Player, editingCraftCharacter);
		if (goPlayer != null)
		{
			var playerController = goPlayer.GetComponent<CharController>();
			if (playerController != null)
			{
				//Finalise
				playerController.DoMaintainCrowns(false, false, -1, false);
			}
		}
	}

	/// <summary>
	/// The personal crown shows when the profile's personal halo time is in the future, and the
	/// cartel crown when haloCartelTime is. Both are drawn on the "Player" layer. It is called
	/// after each load and again when cartel data arrives.
	/// </summary>
	public void ShowCrown()
	{
		var goPlayer = MonoSingletonAuto<PlayerManager>.Instance.UIPlayerRoot(CraftCharacterContext.Player, editingCraftCharacter);
		if (goPlayer != null)
		{
			var playerController = goPlayer.GetComponent<CharController>();
			if (playerController != null)
			{
				//Initialise crown state
				bool mainCrownActive = MonoSingletonAuto<ProfileManager>.Instance.HaloPersonal().IsInTheFuture();
				bool cartelCrownActive = haloCartelTime.IsInTheFuture();
				playerController.DoMaintainCrowns(mainCrownActive, cartelCrownActive, LayerMask.NameToLayer("Player"), true);
			}
		}
	}

	/// <summary>
	/// Used after editingCraftCharacter changes in Base mode. It hides all players and blocks
	/// further body stepping until the load finishes, records the matching owned body card as
	/// requestUseBodyID, and loads props with the model inactive. The callback starts the fly-in,
	/// shows the model and crown, and re-enables the buttons.
	/// </summary>
	public void RefreshPlayer(int transitionSide)
	{
		ReleaseCrown();
		// hide all players
		MonoSingletonAuto<PlayerManager>.Instance.HideAllCraftPlayers(); // showing first player with wrong parameters caused rendering issues

		basePanel.buttonPrevious.EnableButton(false);
		basePanel.buttonNext.EnableButton(false);
		var characterID = editingCraftCharacter;

		// Find matching body part ID to use
		var characterCards = MonoSingletonAuto<ProfileManager>.Instance.CharacterCards();
		// Takes the first owned character card whose body type matches. If none matches,
		// requestUseBodyID keeps its earlier value.
		foreach (var charCard in characterCards)
		{
			var charDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitionFromExternalID(charCard.externalID) as CharacterCardDefinition;
			if (charDef.bodyType == characterID)
			{
				// Stored for Change to send later, not sent now.
				requestUseBodyID = charCard.InternalID;  // don't make the update until we've got all the costume assets
				break;
			}
		}

		var context = CraftCharacterContext.Player;
		var goPlayer = MonoSingletonAuto<PlayerManager>.Instance.UIPlayerRoot(context, characterID);
		// Stays inactive during the load so a half-built model is not shown.
		goPlayer.SetActive(false);

		bool showAbove = true;
		MonoSingletonAuto<PlayerManager>.Instance.LoadAndCreateCraftCharacterProps(context, goPlayer, characterID, showAbove, () => {
			// Previous passes side 0, so the model enters from +4 on x. Next passes side 1, so it
			// enters from -4.
			BeginPlayerTransition(transitionSide);
			UpdatePlayerPosition(goPlayer);
			goPlayer.SetActive(true);

			ShowCrown();

			basePanel.buttonPrevious.EnableButton(true);
			basePanel.buttonNext.EnableButton(true);
			return true;
		});
	}

	/// <summary>
	/// Reloads the model's props after a part change in Parts mode. The part panel buttons stay
	/// disabled until the load callback runs.
	/// </summary>
	private void RefreshPlayerParts()
	{
		partPanel.EnableButtons(false);
		var characterID = editingCraftCharacter;

		var context = CraftCharacterContext.Player;
		var goPlayer = MonoSingletonAuto<PlayerManager>.Instance.UIPlayerRoot(context, characterID);

		bool showAbove = true;
		MonoSingletonAuto<PlayerManager>.Instance.LoadAndCreateCraftCharacterProps(context, goPlayer, characterID, showAbove, () => {
			partPanel.EnableButtons(true);
			return true;
		});
	}

	/// <summary>
	/// Shared by both panels. In Base mode it releases the current body and steps to the previous
	/// body type. In Parts mode it steps the current slot to the previous part on the crafting
	/// character, as a preview that OnClickClose and End reload from the profile.
	/// </summary>
	private void OnClickPrevious(UIControl uiControl)
	{
		if (currentMode == Mode.Base)
		{
			ReleaseCrown();
			MonoSingletonAuto<PlayerManager>.Instance.ReleaseCraftCharacter(CraftCharacterContext.Player, editingCraftCharacter);
			editingCraftCharacter = MonoSingletonAuto<PlayerManager>.Instance.PreviousCraftCharacter(editingCraftCharacter);
			basePanel.Populate();
			RefreshPlayer(0);
		}
		else
		{
			MonoSingletonAuto<PlayerManager>.Instance.CraftingCharacter(CraftCharacterContext.Player, editingCraftCharacter).SelectPreviousPart(partPanel.GetMode().ToString());
			partPanel.Populate();
			RefreshPlayerParts();
		}

		Populate();
	}

	private void OnClickNext(UIControl uiControl)
	{
		if (currentMode == Mode.Base)
		{
			ReleaseCrown();
			MonoSingletonAuto<PlayerManager>.Instance.ReleaseCraftCharacter(CraftCharacterContext.Player, editingCraftCharacter);
			editingCraftCharacter = MonoSingletonAuto<PlayerManager>.Instance.NextCraftCharacter(editingCraftCharacter);
			basePanel.Populate();
			RefreshPlayer(1);
			// Counted only for Next in Base mode. DoTutorialArrow compares it with the number of
			// available character types.
			numNextClicks++;
		}
		else
		{
			MonoSingletonAuto<PlayerManager>.Instance.CraftingCharacter(CraftCharacterContext.Player, editingCraftCharacter).SelectNextPart(partPanel.GetMode().ToString());
			partPanel.Populate();
			RefreshPlayerParts();
		}

		Populate();
	}

	/// <summary>
	/// Logs one "Body_Part" purchase with the cached costs from MenuMode_Helpers. The server error
	/// string is attached only when the code is Rejected.
	/// </summary>
	void OnClickPurchaseBodyPartAnalytics(PurchaseItem item, AnalyticsDataManager.ItemPurchaseErrorCodes errorCode)
	{
		string resultReason = (errorCode == AnalyticsDataManager.ItemPurchaseErrorCodes.Rejected) ? MonoSingletonAuto<ServerDataManager>.Instance.GetErrorString() : string.Empty;

		MonoSingletonAuto<AnalyticsDataManager>.Instance.PlayerPurchasesItem(
			errorCode,
			resultReason,
			"Body_Part",
			item.id,
			1,
			MenuMode_Helpers.cachedPurchaseCost_CashSpent,
			MenuMode_Helpers.cachedPurchaseCost_GoldSpent,
			MenuMode_Helpers.cachedPurchaseCost_TokenSpent,
			MonoSingletonAuto<TutorialEventManager>.Instance.IsActive(MetaEventType.customizeCharacter)
		);
	}

	/// <summary>
	/// First requests the purchase and polls until the callback answers. On success it logs
	/// analytics, may advance the tutorial, then equips the newly owned card on the crafting
	/// character's body card and waits again before repopulating the part panel. A server error on
	/// either request goes to ServerErrorHandler.
	/// </summary>
	private IEnumerator PurchaseBodyPart_Async(PurchaseItem item, int partID)
	{
		bool responseComplete = false;
		bool responseError = false;
		// Called before the purchase request is sent.
		MonoSingletonAuto<AnalyticsDataManager>.Instance.PrepareForEvents();
		MonoSingletonAuto<ProfileManager>.Instance.RequestPurchaseItem(item.id,
																				(error) => { responseError = error; responseComplete = true; }
																				);
		while (responseComplete == false)
		{
			yield return null;
		}

		if (responseError == true)
		{
			ServerErrorHandler.ProcessServerError();
		}
		else
		{
			OnClickPurchaseBodyPartAnalytics(item, AnalyticsDataManager.ItemPurchaseErrorCodes.Ok);

			// custom player tutorial stuff
			if (MonoSingletonAuto<TutorialEventManager>.Instance.IsActive(MetaEventType.customizeCharacter)
					&& UITutorialArrowHelpers.tutorialType < UITutorialArrowHelpers.TutorialType.CustomizeCharacter_SelectCloseCharacter)
			{
				UITutorialArrowHelpers.tutorialType = UITutorialArrowHelpers.TutorialType.CustomizeCharacter_NextJob;
			}

			// equip to character
			MetaCard card = MonoSingletonAuto<ProfileManager>.Instance.FindCard(partID);
			if (card != null)
			{
				// Send usage of equip string
				responseComplete = false;
				MonoSingletonAuto<ProfileManager>.Instance.RequestUseBodyPart(MonoSingletonAuto<PlayerManager>.Instance.CraftingCharacter(CraftCharacterContext.Player,
																						editingCraftCharacter).BodyCard().internalID, new MetaID[] { card.internalID },
																						(error) =>
					{
						responseComplete = true; responseError = error;
					}
					);
				while (responseComplete == false)
				{
					yield return null;
				}
				if (responseError == true)
				{
					ServerErrorHandler.ProcessServerError();
					yield break;
				}

				Populate();
			}
			partPanel.EnableButtons(true);
			partPanel.Populate();
		}
	}

	/// <summary>
	/// In Base mode, Action either closes the screen (select mode) or opens part editing on Head
	/// and eases the camera. In Parts mode it disables the part buttons and then equips the part if
	/// it is owned, or else tries to buy it. Each path turns the buttons back on, either directly
	/// or in a callback.
	/// </summary>
	private void OnClickAction(UIControl uiControl)
	{
		if (currentMode == Mode.Base)
		{
			if (CharacterSelectActive)
			{
				OnClickClose(uiControl);
			}
			else
			{
				// We are in base selection
				SetPartMode(CharacterPartPanel.EquipMode.Head);
				BeginCameraTransition(false);
			}
		}
		else
		{
			partPanel.EnableButtons(false);

			// We are in part selection - try to equip
			var craftCharacter = MonoSingletonAuto<PlayerManager>.Instance.CraftingCharacter(CraftCharacterContext.Player, editingCraftCharacter);
			var itemCardFriendlyID = craftCharacter.EquippedPartFriendlyID(partPanel.GetMode().ToString());
			// The external ID is used both to check ownership and, after a purchase, to find the
			// new card in PurchaseBodyPart_Async.
			var partEXID = craftCharacter.EquippedPartExternalID(partPanel.GetMode().ToString());
			MetaCard itemCard = MonoSingletonAuto<ProfileManager>.Instance.FindCard(partEXID);
			if (itemCard != null)
			{
				// Try to equip
				var bodyCard = craftCharacter.BodyCard();
				if (bodyCard != null)
				{
					// -- This will cause UI Body to update but we can't create the props yet, as we dont know if the body parts have any vestiges with the authored setup
					// to set Enabled state
					MonoSingletonAuto<ProfileManager>.Instance.RequestUseBodyPart(bodyCard.internalID,
						new MetaID[] { itemCard.internalID }, (error) => { partPanel.EnableButtons(true); partPanel.Populate(); });
				}
				else
				{
					partPanel.EnableButtons(true);
					Populate();
				}
			}
			else
			{
				// Try to purchase
				List<PurchaseItem> purchase = MonoSingletonAuto<MetaPurchaseManager>.Instance.GetPurchaseItemsByCardIDAndContext(itemCardFriendlyID, "character");
				if (purchase != null)
				{
					if (purchase[0].CanBuyWithGold)
					{
						MenuMode_Helpers.AttemptPurchaseWithGold(purchase[0].GoldCost, (error) =>
						{
							if (error == false)
							{
								// The coroutine runs on MenuController, so it is not bound to this
								// menu mode object.
								MenuController.Instance.StartCoroutine(PurchaseBodyPart_Async(purchase[0], partEXID));
							}
							else
							{
								partPanel.EnableButtons(true);
							}
						});
					}
					else
					{
						// Buying with tokens
						MenuMode_Helpers.AttemptPurchaseWithToken(purchase[0].TokenCost, (error) =>
						{
							if (error == false)
							{
								MenuController.Instance.StartCoroutine(PurchaseBodyPart_Async(purchase[0], partEXID));
							}
							else
							{
								partPanel.EnableButtons(true);
							}
						});
					}

				}
				else
				{
					partPanel.EnableButtons(true);
				}
			}
		}

		// Runs right away, before any async equip or purchase callback finishes. The callbacks
		// repopulate again later.
		Populate();
	}

	/// <summary>
	/// Refreshes only the tutorial arrow after each user action.
	/// </summary>
	private void Populate()
	{
		DoTutorialArrow();
	}

	/// <summary>
	/// Picks the tutorial stage and moves the arrow. With a character-part focus card it checks
	/// whether the card can be obtained and where the player is, sets tutorialType, and points the
	/// arrow at the matching control. With no focus card it handles the alternate-character and
	/// select-home-state guides instead.
	/// </summary>
	private void DoTutorialArrow()
	{
		int cardID = UITutorialArrowHelpers.GetFocusOn_Character();

		bool mapAlternativeID = (cardID != 0);
		// A nonzero focus card is replaced by a fixed card ID chosen by the edited body type. A
		// body type not listed here keeps the focus ID unchanged.
		if (mapAlternativeID)
		{
			// any job completion with alt character
			if (editingCraftCharacter == "WhiteMale")         // CARD_CHARACTER_WHITE_MALE
			{
				cardID = 30302;
			}
			else if (editingCraftCharacter == "BlackMale")    // CARD_CHARACTER_BLACK_MALE
			{
				cardID = 30002;
			}
			else if (editingCraftCharacter == "WhiteFemale")  // CARD_CHARACTER_WHITE_FEMALE
			{
				cardID = 30151;
			}
			else if (editingCraftCharacter == "AsianFemale")  // CARD_CHARACTER_ASIAN_FEMALE
			{
				cardID = 30401;
			}
		}

		bool eatInput = false;
		if (cardID != 0)
		{
			bool cannotAquire = false;
			MetaCard equipCard = MonoSingletonAuto<ProfileManager>.Instance.FindCard(cardID);
			// An owned card sets eatInput, which steers the tutorial toward closing.
			if (equipCard != null)
			{
				cannotAquire = false;
				eatInput = true;
			}
			else
			{
				cannotAquire = true;
				List<PurchaseItem> updatePartData = MonoSingletonAuto<MetaPurchaseManager>.Instance.GetPurchaseItemsByCardID(cardID);
				// The card counts as obtainable when its first purchase item can be bought with
				// gold and the profile has at least that much gold. With 100 gold and a cost of
				// 150 it is not.
				if ((updatePartData != null)
					&& (updatePartData[0].CanBuyWithGold) && (MonoSingletonAuto<ProfileManager>.Instance.Gold() >= updatePartData[0].GoldCost))
				{
					cannotAquire = false;
				}
			}
			// Once the stage has reached SelectCloseCharacter, part guidance is skipped. For an
			// owned card this else branch still runs, but the eatInput block below replaces the
			// stage it sets.
			if (cannotAquire || (UITutorialArrowHelpers.tutorialType >= UITutorialArrowHelpers.TutorialType.CustomizeCharacter_SelectCloseCharacter))
			{
				// no card / cash to buy card
				eatInput = true;
			}
			else
			{
				var partDefinition = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitionFromExternalID<CharacterPartCardDefinition>(cardID);
				var craftCharacter = MonoSingletonAuto<PlayerManager>.Instance.CraftingCharacter(CraftCharacterContext.Player, editingCraftCharacter);
				if (partDefinition != null)
				{
					// In Base mode, a part that does not fit the current body points to the next
					// body, and a part that fits points to Edit.
					if (currentMode == Mode.Base)
					{
						if (MonoSingletonAuto<CharacterManager>.Instance.IsCompatiblePart(craftCharacter.bodyType, partDefinition) == false)
						{
							UITutorialArrowHelpers.tutorialType = UITutorialArrowHelpers.TutorialType.CustomizeCharacter_SelectNextBase;
						}
						else
						{
							UITutorialArrowHelpers.tutorialType = UITutorialArrowHelpers.TutorialType.CustomizeCharacter_SelectEdit;
						}
					}
					else
					{
						// In Parts mode, an incompatible part points back. If the slot is not Head
						// the arrow points to Head. If Head shows a different part it points to
						// Next, and if it shows the focus part it points to Buy.
						if (MonoSingletonAuto<CharacterManager>.Instance.IsCompatiblePart(craftCharacter.bodyType, partDefinition) == false)
						{
							UITutorialArrowHelpers.tutorialType = UITutorialArrowHelpers.TutorialType.CustomizeCharacter_SelectCloseEdit;
						}
						else
						{
							if (partPanel.GetMode() != CharacterPartPanel.EquipMode.Head)
							{
								UITutorialArrowHelpers.tutorialType = UITutorialArrowHelpers.TutorialType.CustomizeCharacter_SelectHead;
							}
							else
							{
								var craftEquippedCardID = craftCharacter.EquippedPartExternalID(partPanel.GetMode().ToString());
								if (craftEquippedCardID != cardID)
								{
									UITutorialArrowHelpers.tutorialType = UITutorialArrowHelpers.TutorialType.CustomizeCharacter_SelectNextPart;
								}
								else
								{
									UITutorialArrowHelpers.tutorialType = UITutorialArrowHelpers.TutorialType.CustomizeCharacter_SelectBuy;
								}
							}
						}
					}
				}
			}
			// In Parts mode, when the debug tutorial flag is set and the stage is before NextJob,
			// the NextJob dialog opens. Otherwise the stage becomes SelectCloseEdit. In Base mode
			// the stage becomes SelectCloseCharacter.
			if (eatInput == true)
			{
				if (currentMode == Mode.Parts)
				{
					if (MonoSingletonAuto<TutorialEventManager>.Instance.debugNewTutorial && UITutorialArrowHelpers.tutorialType < UITutorialArrowHelpers.TutorialType.CustomizeCharacter_NextJob)
					{
						TutorialDialog.DoCustomizeCharacter_NextJob();
					}
					else
					{
						UITutorialArrowHelpers.tutorialType = UITutorialArrowHelpers.TutorialType.CustomizeCharacter_SelectCloseEdit;
					}
				}
				else
				{
					UITutorialArrowHelpers.tutorialType = UITutorialArrowHelpers.TutorialType.CustomizeCharacter_SelectCloseCharacter;
				}
			}

			// Maps the stage to an arrow target. Stages not listed leave the arrow where it is.
			switch (UITutorialArrowHelpers.tutorialType)
			{
				case UITutorialArrowHelpers.TutorialType.CustomizeCharacter_SelectEdit:
					UITutorialArrow.Track(basePanel.uiButtonAction, UITutorialArrow.Position.Above, UITutorialArrow.ZTrack.Relative);
					break;
				case UITutorialArrowHelpers.TutorialType.CustomizeCharacter_SelectNextBase:
					UITutorialArrow.Track(basePanel.uiButtonNextBase, UITutorialArrow.Position.Above, UITutorialArrow.ZTrack.Relative);
					break;
				case UITutorialArrowHelpers.TutorialType.CustomizeCharacter_SelectHead:
					UITutorialArrow.Track(uiButtonHead, UITutorialArrow.Position.Above, UITutorialArrow.ZTrack.Relative);
					break;
				case UITutorialArrowHelpers.TutorialType.CustomizeCharacter_SelectNextPart:
					UITutorialArrow.Track(partPanel.uiButtonNextPart, UITutorialArrow.Position.Above, UITutorialArrow.ZTrack.Relative);
					break;
				case UITutorialArrowHelpers.TutorialType.CustomizeCharacter_SelectPrevPart:
					UITutorialArrow.Track(partPanel.uiButtonPrevPart, UITutorialArrow.Position.Above, UITutorialArrow.ZTrack.Relative);
					break;
				case UITutorialArrowHelpers.TutorialType.CustomizeCharacter_SelectBuy:
					UITutorialArrow.Track(partPanel.uiButtonAction, UITutorialArrow.Position.Left, UITutorialArrow.ZTrack.Relative);
					break;
				case UITutorialArrowHelpers.TutorialType.CustomizeCharacter_NextJob:
				case UITutorialArrowHelpers.TutorialType.CustomizeCharacter_SelectCloseEdit:
					UITutorialArrow.Track(ModalTopStripDialog.GetUIBackButton(), UITutorialArrow.Position.Left, UITutorialArrow.ZTrack.Relative);
					break;
				case UITutorialArrowHelpers.TutorialType.CustomizeCharacter_SelectCloseCharacter:
					UITutorialArrow.Track(ModalTopStripDialog.GetUIBackButton(), UITutorialArrow.Position.Left, UITutorialArrow.ZTrack.Relative);
					break;
				// The None stage removes the arrow and consumes the customizeCharacter event.
				case UITutorialArrowHelpers.TutorialType.None:
					UITutorialArrow.Remove();
					MonoSingletonAuto<TutorialEventManager>.Instance.Consume(MetaEventType.customizeCharacter);
					break;
			}
		}
		else
		{
			// Alternate-character guide. In Base mode the arrow stays on Next until the edited
			// body matches the target body type, and then the end dialog opens. In Parts mode the
			// arrow points to the back button.
			string characterRef = UITutorialArrowHelpers.GetFocusOn_AlternateCharacter();
			if (characterRef != null)
			{
				var characterDefinition = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitionFromFriendlyID<CharacterCardDefinition>(characterRef);
				if (characterDefinition != null)
				{
					if (currentMode == Mode.Base)
					{

						if (editingCraftCharacter != characterDefinition.bodyType)
						{
							UITutorialArrow.Track(basePanel.uiButtonNextBase, UITutorialArrow.Position.Above, UITutorialArrow.ZTrack.Relative);
						}
						else
						{
							TutorialDialog.DoAlternateCharacterEnd();
						}
					}
					else
					{
						UITutorialArrow.Track(ModalTopStripDialog.GetUIBackButton(), UITutorialArrow.Position.Left, UITutorialArrow.ZTrack.Relative);
					}
				}
			}
			else if (MonoSingletonAuto<TutorialEventManager>.Instance.IsActive(MetaEventType.selectHomeState)
					&& UITutorialArrowHelpers.tutorialType == UITutorialArrowHelpers.TutorialType.SelectHomeState_ChooseCharacter)
			{
				// The arrow stays on Next until Next has been clicked as many times as there are
				// available character types. With 4 types it is removed after the fourth click.
				if (numNextClicks < MonoSingletonAuto<CharacterManager>.Instance.AvailableCharacterTypes.Count())
				{
					UITutorialArrow.Track(basePanel.uiButtonNextBase, UITutorialArrow.Position.Above, UITutorialArrow.ZTrack.Relative);
				}
				else
				{
					UITutorialArrow.Remove();
				}
			}
		}
	}

	private int oldPrevMode = 1;

	/// <summary>
	/// Refuses a change while a body request is pending. If a body chosen here differs from the
	/// profile's body card, it sends RequestUseBody, stores the target mode and returns false. On
	/// success the callback performs the transition, and on error it clears the pending mode and
	/// stays.
	/// </summary>
	public override bool Change(MenuController menuController, int nextMode)
	{
		// Non-negative means a RequestUseBody answer is still pending.
		if (nextModePending >= 0)
		{
			return false;
		}

		// Check if we are trying to leave this screen to headline services and in this scenario we requested to ue a body whose meshes at
		// the character root gameObject has been disabled - while the UI version has newly added parts that we haven't created
		var characterID = MonoSingletonAuto<ProfileManager>.Instance.GetBody();
		var characterCard = MonoSingletonAuto<ProfileManager>.Instance.FindCard(characterID);
		CharacterCardDefinition characterDefinition = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitionFromExternalID(characterCard.externalID)
																		as CharacterCardDefinition;
		// The crafting character's body card for the profile's current body type is what
		// requestUseBodyID is compared against.
		var metaBenchBody = MonoSingletonAuto<PlayerManager>.Instance.CraftingCharacter(CraftCharacterContext.Player, characterDefinition.bodyType).BodyCard().internalID;
		if (requestUseBodyID != null && metaBenchBody != requestUseBodyID)
		{
			nextModePending = nextMode;
			UIHelper.ShowServerWaitDialog(-1);
			MonoSingletonAuto<ProfileManager>.Instance.RequestUseBody(requestUseBodyID, (error) =>
			{
				if (error == false)
				{
					UIHelper.DismissServerWaitDialog();
					var pendingMode = (MenuController.MenuModes)nextModePending;
					// Cleared before TransitionToMode so the guard at the top of Change does not
					// refuse this transition.
					nextModePending = -1;
					MenuController.TransitionToMode(pendingMode);
				}
				else
				{
					nextModePending = -1;
					UIHelper.DismissServerWaitDialog();
					ServerErrorHandler.ProcessServerError();
				}
			});
			return false;
		}
		return base.Change(menuController, nextMode);
	}

	/// <summary>
	/// Hides the back button and reloads crafted players from the profile, which drops unsaved part
	/// previews. It restores the bottom strip, removes handlers and crowns, settles tutorial exits,
	/// and clears the new-content flag and select mode.
	/// </summary>
	public override void End(MenuController menuController, int nextMode)
	{
		var menuModeCamera = MenuController.GetSceneCamera(modeScene);
		ModalTopStripDialog.HideBackButton();
		MonoSingletonAuto<PlayerManager>.Instance.UpdateAllCraftPlayersFromProfile();

		GoFullScreen(false);

		RemoveEventHandlers();

		ReleaseCrown();

		// tutorial exit
		if (MonoSingletonAuto<TutorialEventManager>.Instance.IsActive(MetaEventType.selectHomeState)
				&& UITutorialArrowHelpers.tutorialType == UITutorialArrowHelpers.TutorialType.SelectHomeState_ChooseCharacter)
		{
			TutorialDialog.DoSelectHomeState_Page2();
		}
		// Leaving at the SelectCloseCharacter stage completes the customize tutorial and consumes
		// its event.
		if (MonoSingletonAuto<TutorialEventManager>.Instance.IsActive(MetaEventType.customizeCharacter)
				&& UITutorialArrowHelpers.tutorialType == UITutorialArrowHelpers.TutorialType.CustomizeCharacter_SelectCloseCharacter)
		{
			UITutorialArrowHelpers.tutorialType = UITutorialArrowHelpers.TutorialType.None;
			UITutorialArrow.Remove();
			MonoSingletonAuto<TutorialEventManager>.Instance.Consume(MetaEventType.customizeCharacter);
		}

		NotifyIcon_Character.SetHasNewContent(false);
		CharacterSelectActive = false;
	}

	/// <summary>
	/// Paired with RemoveEventHandlers. Begin installs the handlers and End removes them.
	/// </summary>
	private void InstallEventHandlers()
	{
		//Buttons
		buttonAccessory.InstallEventHandlers();
		buttonHead.InstallEventHandlers();
		buttonLegs.InstallEventHandlers();
		buttonTorso.InstallEventHandlers();
		basePanel.InstallEventHandlers();
		partPanel.InstallEventHandlers();
	}

	private void RemoveEventHandlers()
	{
		//Buttons
		buttonAccessory.RemoveEventHandlers();
		buttonHead.RemoveEventHandlers();
		buttonLegs.RemoveEventHandlers();
		buttonTorso.RemoveEventHandlers();
		basePanel.RemoveEventHandlers();
		partPanel.RemoveEventHandlers();
	}
	/// <summary>
	/// In Parts mode the selected slot's button gets alpha 1.0 and the others 0.5. Whole in Parts
	/// mode dims all four. In Base mode all four are at 1.
	/// </summary>
	private void SetPartButtonColours(CharacterPartPanel.EquipMode mode)
	{
		if (currentMode == Mode.Parts)
		{
			buttonAccessory.SetImageAlpha(0.5f + ((mode == CharacterPartPanel.EquipMode.Accessory) ? 0.5f : 0.0f));
			buttonHead.SetImageAlpha(0.5f + ((mode == CharacterPartPanel.EquipMode.Head) ? 0.5f : 0.0f));
			buttonLegs.SetImageAlpha(0.5f + ((mode == CharacterPartPanel.EquipMode.Legs) ? 0.5f : 0.0f));
			buttonTorso.SetImageAlpha(0.5f + ((mode == CharacterPartPanel.EquipMode.Torso) ? 0.5f : 0.0f));
		}
		else
		{
			buttonAccessory.SetImageAlpha(1f);
			buttonHead.SetImageAlpha(1f);
			buttonLegs.SetImageAlpha(1f);
			buttonTorso.SetImageAlpha(1f);
		}
	}

	/// <summary>
	/// From Base mode it shows the slot icons, sets the slot, switches to Parts, swaps the panels
	/// and goes full screen. In Parts mode it only changes the slot. The colours are set after
	/// currentMode is updated, so the dimming applies.
	/// </summary>
	private void SetPartMode(CharacterPartPanel.EquipMode newMode)
	{
		if (currentMode == Mode.Base)
		{
			iconPanel.Visibility = UIElement.VisibilityType.Visible;
			partPanel.SetMode(newMode);
			currentMode = Mode.Parts;
			basePanel.SetActive(currentMode == Mode.Base);
			partPanel.SetActive(currentMode == Mode.Parts);
			GoFullScreen(true);
		}
		else if (currentMode == Mode.Parts)
		{
			partPanel.SetMode(newMode);
		}
		SetPartButtonColours(newMode);
	}

	/// <summary>
	/// Each slot button starts a new camera ease from the current pose toward that slot's camera.
	/// </summary>
	private void OnClickAccessory(UIControl uiControl)
	{
		SetPartMode(CharacterPartPanel.EquipMode.Accessory);
		BeginCameraTransition(false);
		Populate();
	}

	private void OnClickHead(UIControl uiControl)
	{
		SetPartMode(CharacterPartPanel.EquipMode.Head);
		BeginCameraTransition(false);
		Populate();
	}

	private void OnClickLegs(UIControl uiControl)
	{
		SetPartMode(CharacterPartPanel.EquipMode.Legs);
		BeginCameraTransition(false);
		Populate();
	}

	private void OnClickTorso(UIControl uiControl)
	{
		SetPartMode(CharacterPartPanel.EquipMode.Torso);
		BeginCameraTransition(false);
		Populate();
	}

	/// <summary>
	/// For each EquipMode name it looks for a "Camera" + name transform under CharacterCrewScene,
	/// such as "CameraHead". A missing one is stored as null, and UpdateCarouselCamera then skips
	/// moving the camera.
	/// </summary>
	void EnumeratePartCameras()
	{
		characterPartToCameraMap.Clear();	// Used for moving camera between different parts
		IList<string> partEnums = ZALVATIA.EnumHelper.EnumNames(typeof(CharacterPartPanel.EquipMode));

		var goRoot = MenuController.GetSceneRootNode(modeScene);
		Transform transformCrewScene = goRoot.FindInChildren("CharacterCrewScene").transform;
		foreach (string partEnum in partEnums)
		{
			Transform t = transformCrewScene.gameObject.FindInChildren<Transform>("Camera" + partEnum);
			characterPartToCameraMap[partEnum] = t;
		}

		// This camera is the one the carousel moves.
		sceneCamera = transformCrewScene.gameObject.FindInChildren<Camera>("CrewCarousel_Camera");
		if (characterPartToCameraMap["Whole"] != null)
		{
			Vector3 lp = characterPartToCameraMap["Whole"].transform.localPosition;
			// The Whole view sits closer in select mode: z 2.7 instead of 3.2.
			lp.z = CharacterSelectActive ? 2.7f : 3.2f;
			characterPartToCameraMap["Whole"].transform.localPosition = lp;
		}
	}
	/// <summary>
	/// Records the camera's current pose as the start of the ease. A time of 0 eases from it, and 1
	/// snaps to the destination on the next update.
	/// </summary>
	void BeginCameraTransition(bool forceToEnd = false)
	{
		dampedCameraTime = (forceToEnd ? 1.0f : 0.0f);
		dampedCameraSourceRotation = sceneCamera.transform.localRotation;
		dampedCameraSourcePosition = sceneCamera.transform.localPosition;
	}
	/// <summary>
	/// Interpolates between the recorded start pose and the slot camera by the easing time, then
	/// moves that time 6% of the way to 1 per 60 fps frame. From 0 it goes to 0.06 and then 0.1164.
	/// </summary>
	void UpdateCarouselCamera(CharacterPartPanel.EquipMode partType)
	{
		Transform destination = null;
		destination = characterPartToCameraMap[partType.ToString()];
		// Unity's object-to-bool conversion is false for a null or destroyed transform.
		if (destination)
		{
			Transform cameraTransform = sceneCamera.transform;
			cameraTransform.localPosition = Vector3.Lerp(dampedCameraSourcePosition,
								destination.position, dampedCameraTime);
			cameraTransform.localRotation = Quaternion.Lerp(dampedCameraSourceRotation,
							destination.rotation, dampedCameraTime);
			dampedCameraTime += (1.0f - dampedCameraTime) * 0.06f * (60f * Time.deltaTime);
		}
	}

	/// <summary>
	/// The low bit selects the offset: 0 gives +4 on x and 1 gives -4, and any other integer maps
	/// by its low bit, so 2 behaves like 0.
	/// </summary>
	void BeginPlayerTransition(int playerTransitionSide)
	{
		playerSourcePosition = playerTargetPosition + playerTransitionSideOffset[playerTransitionSide & 1];
		playerCurrentPosition = playerSourcePosition;
		dampedPlayerTime = 0f;
	}
	/// <summary>
	/// Eases the model's local position toward the target, covering 10% of the remaining distance
	/// per 60 fps frame. From 0 the time goes to 0.1 and then 0.19.
	/// </summary>
	void UpdatePlayerPosition(GameObject goPlayer)
	{
		playerCurrentPosition = Vector3.Lerp(playerSourcePosition, playerTargetPosition, dampedPlayerTime);
		goPlayer.transform.localPosition = playerCurrentPosition;
		dampedPlayerTime += ((1.0f - dampedPlayerTime) * 0.1f * (60f * Time.deltaTime));
	}

	/// <summary>
	/// The body card chosen by stepping bodies on this screen. RefreshPlayer sets it, Begin clears
	/// it, and Change sends it to the profile before leaving.
	/// </summary>
	private MetaID requestUseBodyID = null;

	private int numNextClicks = 0;

	/*
	 * Mouse drag state.
	 */
	private bool mouseDragActive = false;
	/// <summary>
	/// Drag positions in screen pixels: the previous and current frame positions for velocity, and
	/// the drag start for the clamped angle.
	/// </summary>
	Vector3 previousMouseDragPos;
	Vector3 currentMouseDragPos;
	Vector3 initialMouseDragPos;

	float dampedCameraTime = 0.0f;
	Camera sceneCamera;
	Quaternion dampedCameraSourceRotation = Quaternion.identity;
	Vector3 dampedCameraSourcePosition = Vector3.zero;
	
	float dampedPlayerTime = 0.0f;
	/// <summary>
	/// Only its x component turns the model.
	/// </summary>
	Vector3 velocity = Vector3.zero;
	/// <summary>
	/// -1 means no transition is waiting on RequestUseBody. Otherwise it holds the target MenuModes
	/// value.
	/// </summary>
	int nextModePending = -1;
	Vector3 playerTargetPosition = Vector3.zero;
	Vector3 playerCurrentPosition = Vector3.zero;
	Vector3 playerSourcePosition = Vector3.zero;
	/// <summary>
	/// Entry offsets for the model fly-in, indexed by side &amp; 1.
	/// </summary>
	Vector3[] playerTransitionSideOffset = new Vector3[] { new Vector3(4.0f, 0.0f, 0.0f), new Vector3(-4.0f, 0.0f, 0.0f) };

	/// <summary>
	/// The body type string used to look up crafting characters, UI players and text keys. Begin
	/// overwrites it from the profile.
	/// </summary>
	string editingCraftCharacter = "BlackMale";

	XUIButton buttonAccessory = new XUIButton();
	XUIButton buttonHead = new XUIButton();
	XUIButton buttonLegs = new XUIButton();
	XUIButton buttonTorso = new XUIButton();

	/// <summary>
	/// Cartel crown time. InitMenuScene resets it to empty and the cartel data callback fills it.
	/// </summary>
	ServerTime haloCartelTime = new ServerTime(null);

	UIButton uiButtonHead;
	UIButton uiButtonTorso;
	UIButton uiButtonLegs;
	CharacterBasePanel basePanel = new CharacterBasePanel();
	UIGrid uiGridCharacterScreen;
	UIGrid iconPanel;
	// fly to part
	private Dictionary<string, Transform> characterPartToCameraMap = new Dictionary<string, Transform>();

	ZALVATIA.EventSet.EventDelegate onAssignNewCrewMemberDel;
	ZALVATIA.EventSet.EventDelegate onCharacterSwipeDel;
	ZALVATIA.EventSet.EventDelegate eventDelOnButtomStripCustomButton;

	/// <summary>
	/// Returns the one timeline controller under CharacterCrewScene that drives this screen's
	/// transition.
	/// </summary>
	public override ZALVATIA.TimelineController[] EnumerateTransitions()
	{
		GameObject goScene = MenuController.GetSceneRootNode(MenuMode_CharacterNew.modeScene);
		ZALVATIA.TimelineController characterScreenTransition = goScene.FindInChildren("CharacterCrewScene").FindInChildren<ZALVATIA.TimelineController>("TransitionController");

		return new ZALVATIA.TimelineController[] { characterScreenTransition };
	}

	public void PerformOnGUI()
	{
		MenuController.OnGUI_TestDebugMenu(MenuController.MenuModes.mainMenu);
	}

	/// <summary>
	/// Disables all cameras and enables this scene's camera with depth-only clear, so it draws over
	/// the existing colour buffer. It then refreshes both panels and, when the profile has a valid
	/// cartel UID, requests cartel data to set the cartel crown time.
	/// </summary>
	void InitMenuScene(MenuController menuController)
	{
		MenuController.DisableAllCameras();
		Camera camera = MenuController.GetSceneCamera(modeScene);
		camera.clearFlags = CameraClearFlags.Depth;
		camera.enabled = true;
		MenuController.SetUIRootCamera(modeScene);


		
		// Update character panel etc
		basePanel.Populate();
		basePanel.SetActive(currentMode == Mode.Base);
		partPanel.Populate();
		partPanel.SetActive(currentMode == Mode.Parts);

		// Check haloes. -- is used if we load a body then click headline services
		haloCartelTime = new ServerTime(null);
		if (MonoSingletonAuto<ProfileManager>.Instance.GetProfile() != null)
		{
			if (MonoSingletonAuto<ProfileManager>.Instance.GetProfile().CartelUID.Valid() == true)
			{
				MonoSingletonAuto<ProfileManager>.Instance.RequestCartelData(MonoSingletonAuto<ProfileManager>.Instance.GetProfile().CartelUID,
					(errorOccurred) =>
					{
						if (errorOccurred == false)
						{
							// Missing cartel data gives an empty time, so the cartel crown stays
							// off. ShowCrown re-applies the crowns once the data arrives.
							haloCartelTime = (MonoSingletonAuto<ProfileManager>.Instance.CartelData == null) ?
								new ServerTime(null) : MonoSingletonAuto<ProfileManager>.Instance.CartelData.HaloCartel;
							ShowCrown();
						}
						else
						{
							ServerErrorHandler.ProcessServerError();
						}
					});
			}
		}
	}

	/// <summary>
	/// Full screen hides the bottom strip and drops the character grid's bottom margin to 0.
	/// Otherwise the strip returns and the margin is 154.
	/// </summary>
	public void GoFullScreen(bool fullscreen)
	{
		if (fullscreen == true)
		{
			ModalBottomStripDialog.Disable();
			uiGridCharacterScreen.Margin.bottom = 0;
		}
		else
		{
			ModalBottomStripDialog.Enable();
			uiGridCharacterScreen.Margin.bottom = 154;
		}
	}

	private void RegisterEventListeners()
	{
	}

	private void RemoveEventListeners()
	{
	}

	/// <summary>
	/// The only scene this mode uses.
	/// </summary>
	protected override string[] DoEnumerateScenes()
	{
		return new string[] { modeScene };
	}
	public override void CameraShakeTransforms(List<Transform> shakeTransforms, List<Vector3> shakeScales)
	{
	}
}

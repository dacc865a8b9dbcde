/*
 * Shows a crafted weapon in 3D, lets the player spin it by dragging, and fills two panels with its
 * stats and rarity. Awake binds the panels, finds one stage and camera anchor per weapon type,
 * lays the stages on a circle and hands them to the crafting editor. SetBaseWeapon must store the
 * card and profile list before Begin, which initialises the editor from them. Each Update spins
 * the weapon from drag or idle velocity and eases the shared camera toward the anchor of the type
 * being edited. End restores the bottom strip and destroys the editor's weapon objects.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using P31RestKit;
using System.Collections;

public sealed class MenuMode_WeaponExternal : MenuMode
{
	public static readonly string modeScene = "MenuScene_WeaponExternal";

	// Base weapon we are editing
	public void SetBaseWeapon(MetaCard c, List<MetaCard> cardList)
	{
		// Both values are only stored here; Begin passes them to craftingEditor.InitFromCard, so
		// this must be called before the mode begins.
		weaponBaseCard = c;
		this.profileCardList = cardList;
	}

	public override void Awake(MenuController menuController)
	{
		base.Awake(menuController);

		GameObject weaponSceneRoot = MenuController.GetSceneRootNode(modeScene);

		this.detailsPanel.Bind(weaponSceneRoot.FindInChildren("Grid: WeaponDetails"), this);
		this.namePanel.Bind(weaponSceneRoot.FindInChildren("Grid: WeaponName"), this);
		
		this.iconPanel = weaponSceneRoot.FindInChildren<UIGrid>("Grid: PartIcons");
		this.uiGridWeaponScreen = weaponSceneRoot.FindInChildren<UIGrid>("Grid: WeaponScreen");
		
		EnumerateWeaponCameras(weaponSceneRoot.FindInChildren<Transform>("CraftWeaponView").gameObject);

		// Must follow EnumerateWeaponCameras, because it iterates the map that call fills.
		SetWeaponStages();
	}

	public static MenuMode_WeaponExternal GetMenuMode()
	{
		// The as cast yields null when the registered mode is not this class.
		return MonoSingleton<MenuController>.Instance.RawLogicMode(MenuController.MenuModes.weaponExternal) as MenuMode_WeaponExternal;
	}

	public static WeaponManager.CraftingEditor CraftingWeaponEditor()
	{
		MenuMode_WeaponExternal mode = GetMenuMode();
		if(mode != null)
		{
			return mode.craftingEditor;
		}

		return null;
	}	
		
	public override void Begin(MenuController menuController, int prevMode)
	{
		base.Begin(menuController, prevMode);
		// The editor must be initialised before the camera calls below, which read
		// editingWeaponType from it.
		craftingEditor.InitFromCard(weaponBaseCard, profileCardList);
		
		InitWeaponCamera();
		UpdateWeaponCamera(craftingEditor.editingWeaponType, craftingEditor.editingPartType);

		InitMenuScene(menuController);
		iconPanel.Visibility = UIElement.VisibilityType.Hidden;
		ModalTopStripDialog.ShowBackButton(OnClickClose);
		
		
		GoFullScreen(true);
		Populate();
		// Passing true snaps the weapon to the fixed presentation rotation now and again once the
		// async refresh completes.
		RefreshWeapon_Async(true);
		// Starting at the 5-second threshold makes idle spin begin at once: the next frame pushes
		// the timer past 5, giving a target speed of min(10, 2*5-2.5) = 7.5.
		stationaryTimer = 5.0f;
		MenuController.EnableSkyboxCamera(true);
		MenuController.ForceUIRootUpdate(modeScene);
	}

	private void OnClickClose(UIControl uiControl)
	{
		MenuController.TransitionToPreviousMode();
	}

	public void InitWeaponCamera()
	{
		// Throws KeyNotFoundException if the edited type has no camera entry. The camera starts 12
		// units along x from the whole-view anchor, at identity rotation and with the blend
		// already at 0.5, so UpdateWeaponCamera eases it in from there.
		Vector3 pos = this.weaponTypeToCameraMap[this.craftingEditor.editingWeaponType].wholeViewCamera.position;
		pos.x += 12.0f;
		dampedCameraSourceRotation = Quaternion.identity;
		dampedCameraSourcePosition = pos;
		dampedCameraTime = 0.5f;
	}

	public override void Update(MenuController menuController)
	{
		base.Update(menuController);

		// Drag and spin are skipped while the editor is busy, but the camera update at the end of
		// the method still runs.
		if( craftingEditor.Busy() == false )
		{
			GameObject weaponRoot = craftingEditor.GetWeaponRoot(craftingEditor.editingWeaponType);
			if( weaponRoot != null )
			{
				// Time accumulator for inactive weapon
				stationaryTimer += Time.deltaTime;

				// Idle timer wait here and count backwards
				// SmartDamp to the velocity to restore idle
				Vector3 timerVelocity = Vector3.zero;
				// Idle spin: once more than 5 s have passed without dragging, the target x speed
				// is 2t-2.5, capped at 10; e.g. t=5.5 gives 8.5, and t=6.25 reaches the cap.
				if (stationaryTimer > 5.0f)
				{
					timerVelocity.x = Mathf.Min(10.0f, (stationaryTimer*2.0f) - 2.5f);
				}
				// Moves velocity 5% of the way toward the target each frame, so both drag speed
				// and idle speed change smoothly; while the timer is at or below 5 the target is
				// zero and any spin dies out.
				this.velocity += (timerVelocity - velocity)*0.05f;

				if( !mouseDragActive )
				{
					// A drag starts only when the ray from the press hits no collider within 1000
					// units, so presses that land on a collider never start a spin.
					if(Input.GetMouseButtonDown(0))
					{
						Camera cam = MenuController.GetSceneCamera(MenuController.CurrentPrimaryMenuScene());
						Ray ray = cam.ScreenPointToRay(Input.mousePosition);
						RaycastHit hit;
						bool wasCollision = Physics.Raycast(ray.origin, ray.direction, out hit, 1000.0f);
						
						// We want the drag to start in front of the gun trigger, not the opposite direction
						if(!wasCollision)
						{
							mouseDragActive = true;
							previousMouseDragPos = Input.mousePosition;
							currentMouseDragPos = Input.mousePosition;
						}
					}
				}
				else
				{
					if(Input.GetMouseButtonUp(0))
					{
						mouseDragActive = false;
					}
					else
					{
						// Each drag frame resets the idle timer and adds twice the mouse delta in
						// pixels; e.g. a 10 px move right adds 20 to velocity.x.
						stationaryTimer = 0.0f;
						currentMouseDragPos = Input.mousePosition;
						velocity += 2.0f * (currentMouseDragPos - previousMouseDragPos);

						previousMouseDragPos = currentMouseDragPos;
					}
				}

				// x velocity turns the weapon about world up with its sign negated, and y velocity
				// tilts it about world right; both are scaled by frame time, so they act as
				// degrees per second.
				weaponRoot.transform.Rotate(Vector3.up, -velocity.x * Time.deltaTime, Space.World);
				weaponRoot.transform.Rotate(Vector3.right, velocity.y * Time.deltaTime, Space.World);
			}
		}

		// Runs every frame, even while the editor is busy, so camera blending keeps going.
		UpdateWeaponCamera(craftingEditor.editingWeaponType, craftingEditor.editingPartType);
	}

	private void Populate()
	{
		namePanel.Populate();
		detailsPanel.Populate();
		iconPanel.Visibility = UIElement.VisibilityType.Hidden;
	}
	
	public override void End(MenuController menuController, int nextMode)
	{
		Camera camera = MenuController.GetSceneCamera(modeScene);
		ModalTopStripDialog.HideBackButton();
		
		GoFullScreen(false);

		// Weapon objects are torn down on leaving; Begin reinitialises the editor from the stored
		// card on the next entry.
		craftingEditor.DestroyWeaponObjects();
	}

	public void GoFullScreen(bool fullscreen)
	{
		if(fullscreen)
		{
			ModalBottomStripDialog.Disable();
			// Full screen drops the grid's bottom margin to 0; otherwise 154 is left for the
			// bottom strip, which is re-enabled.
			uiGridWeaponScreen.Margin.bottom = 0;
		}
		else
		{
			ModalBottomStripDialog.Enable();
			uiGridWeaponScreen.Margin.bottom = 154;
		}
	}

	public void RefreshWeapon_Async(bool setRotation = false)
	{
		// Both strips ignore buttons until the refresh callback clears the flag, and the rotation
		// is reset again in that callback after the refresh has run.
		ModalBottomStripDialog.SetIgnoreButtons(true);
		ModalTopStripDialog.SetIgnoreButtons(true);
		ResetRotation(setRotation);
		craftingEditor.Refresh_Async(()=>{ModalBottomStripDialog.SetIgnoreButtons(false);ModalTopStripDialog.SetIgnoreButtons(false);ResetRotation(setRotation);return true;});
	}

	public void ResetRotation(bool setRotation = false)
	{
		if(setRotation)
		{
			// Indexes the editor's map directly, so a missing type throws; a null entry or a null
			// root just skips the reset.
			WeaponManager.CraftingWeapon cw = craftingEditor.weaponTypeToCraftWeaponMap[craftingEditor.editingWeaponType];
			if( cw != null && cw.weaponRoot != null)
			{
				cw.weaponRoot.transform.localRotation = Quaternion.Euler(new Vector3(320, 40, 45));
			}
		}
	}
	
	
	void EnumerateWeaponCameras(GameObject root)
	{
		IList<string> weaponTypes = EnumHelper.EnumNames(typeof(CraftWeaponTypes));
		IList<string> weaponPartTypes = EnumHelper.EnumNames(typeof(CraftWeaponPartTypes));

		Transform cameras = root.FindInChildren<Transform>("CraftWeaponCameras");

		foreach(string type in weaponTypes)
		{
			// The enum's None name gets no stage; every other name needs a child with that name
			// under CraftWeaponCameras, and that child needs a Whole child as its view anchor.
			if(type != "None")
			{
				Transform weapon = cameras.FindInChildren(type);
				
				WeaponPartCameras weaponCameras = new WeaponPartCameras();
				weaponCameras.stageTransform = weapon.transform;
				weaponCameras.wholeViewCamera = weapon.gameObject.FindInChildren<Transform>("Whole");

				weaponTypeToCameraMap[type] = weaponCameras;
			}
		}

		// Create a circlic pattern for the weapon heroes
		float angle = 0.0f;
		float stageCount = weaponTypeToCameraMap.Values.Count;
		// Spaces the stages evenly on a circle of radius 128 in the XZ plane; e.g. with 4 types
		// the step is π/2, placing them at (0,0,128), (128,0,0), (0,0,-128) and (-128,0,0).
		float angleIncrement = Mathf.PI*2.0f / stageCount; //(2.0*Pi / n)*i	where i [0, n)
		float radius = 128.0f;
		foreach(var weaponCameras in weaponTypeToCameraMap.Values)
		{
			weaponCameras.stageTransform.position = new Vector3(Mathf.Sin(angle), 0.0f, Mathf.Cos(angle)) * radius;

			angle += angleIncrement;
		}

		weaponCamera = root.FindInChildren<Camera>("CraftWeaponCamera");
	}

	void SetWeaponStages()
	{
		foreach(var pair in weaponTypeToCameraMap)
		{
			// Each stage object is passed to the editor under the same enum name used as the key
			// in the camera map.
			craftingEditor.SetWeaponStage(pair.Key, pair.Value.stageTransform.gameObject);
		}
	}

	private void BeginCameraTransition()
	{
		// Restarts the blend from the camera's current local pose, so the next UpdateWeaponCamera
		// eases from there toward the target anchor.
		this.dampedCameraTime = 0.0f;
		this.dampedCameraSourceRotation = weaponCamera.transform.localRotation;
		this.dampedCameraSourcePosition = weaponCamera.transform.localPosition;
	}
	
	void UpdateWeaponCamera(string weaponType, string partType)
	{
		WeaponPartCameras weaponCameras = null;
		// An unknown weapon type leaves the camera and the blend time untouched.
		if(this.weaponTypeToCameraMap.TryGetValue(weaponType, out weaponCameras))
		{
			Transform wholeCameraTransform = null;
			
			// Close-ups on the current weapon

				if(wholeCameraTransform == null)
				{
					wholeCameraTransform = weaponCameras.wholeViewCamera;
				}

				
				Transform camTransform = weaponCamera.transform;

				if (wholeCameraTransform != null)
				{
					// Blends from the saved source pose to the anchor's world pose by
					// dampedCameraTime, writing the result into the camera's local position and
					// rotation.
					camTransform.localPosition = Vector3.Lerp(dampedCameraSourcePosition, wholeCameraTransform.position, dampedCameraTime);
					camTransform.localRotation = Quaternion.Lerp(dampedCameraSourceRotation, wholeCameraTransform.rotation, dampedCameraTime);
				}

				// Camera accel to weapon
				float springConstant = 0.15f * (60.0f * Time.deltaTime);
				// The spring is 0.15 per 60 Hz frame, clamped to 0.1, so at 60 fps each frame
				// closes 10% of the remaining gap: 0.5 becomes 0.55, then 0.595, approaching 1
				// without reaching it.
				springConstant = Mathf.Clamp(springConstant, 0.0f, 0.1f);
				dampedCameraTime += ((1.0f - dampedCameraTime) * springConstant);
		}
	}


	/*
	 * 
	 * UI delegates
	 *
	 * */

	public void PerformOnGUI()
	{
		MenuController.OnGUI_TestDebugMenu(MenuController.MenuModes.mainMenu);
	}

	void InitMenuScene(MenuController menuController)
	{
		// Move to Init
		MenuController.DisableAllCameras();

		// Background
		Camera cam = MenuController.GetSceneCamera(modeScene);
		// Clears only depth, keeping whatever colour earlier cameras have already drawn.
		cam.clearFlags = CameraClearFlags.Depth;
		cam.enabled = true;
		
		MenuController.SetUIRootCamera(modeScene);

		this.detailsPanel.Populate();
		this.namePanel.Populate();
	}

	protected override string[] DoEnumerateScenes()
	{
		return new string[] { modeScene };
	}
	
	
	/// <summary>
	/// Shows reload, clip size, rate of fire and base damage for the edited weapon, resolved by
	/// DamageHandler from the weapon's database entry plus the damage strings of its current parts.
	/// </summary>
	sealed class DetailsPanel
	{
		GameObject goRoot;
		UITextBlock uiTextBlockClipSize;
		UITextBlock uiTextBlockDamage;
		UITextBlock uiTextBlockReload;
		UITextBlock uiTextBlockRateOfFire;		
		UIGrid uiGridLocked;
		UIGrid uiGridDetails;		

		MenuMode_WeaponExternal menuMode;
		
		public void Bind(GameObject goRoot, MenuMode_WeaponExternal mode)
		{
			this.goRoot = goRoot;
			this.menuMode = mode;
			// Details panel
			this.uiTextBlockClipSize = goRoot.FindInChildren<UITextBlock>("TextBlock: ClipSize");
			this.uiTextBlockDamage = goRoot.FindInChildren<UITextBlock>("TextBlock: Damage");
			this.uiTextBlockReload = goRoot.FindInChildren<UITextBlock>("TextBlock: Reload");
			this.uiTextBlockRateOfFire = goRoot.FindInChildren<UITextBlock>("TextBlock: ROF");
			this.uiGridLocked = goRoot.FindInChildren<UIGrid>("Grid: Locked");
			this.uiGridDetails = goRoot.FindInChildren<UIGrid>("Grid: Details");
		}
		
		public void SetActive(bool active)
		{
			this.goRoot.SetActive(active);
			// Toggling the panel also restarts the camera blend through InitWeaponCamera.
			menuMode.InitWeaponCamera();
		}
		
		public void Populate()
		{
			string weaponType = menuMode.craftingEditor.editingWeaponType;

			uiGridLocked.Visibility = UIElement.VisibilityType.Hidden;
			uiGridDetails.Visibility = UIElement.VisibilityType.Visible;

			// Summarise current stats
			var weapon = menuMode.craftingEditor.EditingWeapon();
			string weaponDamageString = string.Empty;
			// Joins, each prefixed with a space, the damage strings of every current part that
			// resolves to a part card definition with a non-empty string; e.g. parts with "a" and
			// "b" give " a b".
			foreach(var partPair in weapon.partTypeToCurrentPartMap)
			{
				// If there is a card for this type
		    	WeaponCraftPartCardDefinition cd = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitionFromFriendlyID(partPair.Value) as WeaponCraftPartCardDefinition;
				if(cd != null && cd.damageString != string.Empty)
				{	
					weaponDamageString += (" " + cd.damageString);
				}
			}

			// Get DB
			int craftWeaponDB = MonoSingletonAuto<MetaWeaponManager>.Instance.CraftWeaponDBidFromType(weaponType);
	   		WeaponDatabase.WeaponDBItem weaponDB = WeaponDatabase.GetWeaponByID(craftWeaponDB);
			
			DamageHandler damageHandler = new DamageHandler();
			// Parsing runs even when weaponDB is null; only the text update below is skipped, so
			// the texts shown before are left in place.
			damageHandler.ParseAttacker(weaponDamageString, weaponDB);
			if(weaponDB != null)
			{
				float resultReloadTime = damageHandler.GetResolvedDamage("reload");
				// Clip size and base damage are truncated to whole numbers by the int cast, while
				// reload and rate of fire keep their fractions.
				float resultClipSize = (int)damageHandler.GetResolvedDamage("clip");
				float resultRateOfFire = damageHandler.GetResolvedDamage("rof");
				float baseDamage = (int)  damageHandler.GetResolvedDamage("BASE");

				uiTextBlockDamage.Text = DeltaString(baseDamage,string.Empty);
				uiTextBlockReload.Text = DeltaString(resultReloadTime,"s");
				uiTextBlockClipSize.Text = DeltaString(resultClipSize,string.Empty);
				uiTextBlockRateOfFire.Text = DeltaString(resultRateOfFire,string.Empty);
				
				float dpm = resultClipSize*baseDamage/(resultClipSize/resultRateOfFire+resultReloadTime);
			}
		}

		private string DeltaString(float newValue, string secs)
		{
			// Prints at most two decimals with no trailing zeros, inside the markup tags; e.g. 1.5
			// with "s" gives 1.5s, and 30 gives 30.
			return String.Format("<#ffb513>{0:0.##}{1}</>", newValue, secs);
		}
	}
	
	/// <summary>
	/// Shows the localised name of the edited weapon type plus a rarity label and icon, derived
	/// from how many of a matching profile card the player holds.
	/// </summary>
	sealed class NamePanel
	{
		GameObject goRoot;
		UITextBlock uiTextBlockItemTitle;
		UITextBlock uiTextBlockItemDesc1;
		UIImage uiImageIconRarity;

		MenuMode_WeaponExternal menuMode;
		
		public void Bind(GameObject goRoot, MenuMode_WeaponExternal mode)
		{
			this.goRoot = goRoot;
			this.menuMode = mode;
			this.uiTextBlockItemTitle = goRoot.FindInChildren<UITextBlock>("TextBlock: Title");
			this.uiTextBlockItemDesc1 = goRoot.FindInChildren<UITextBlock>("TextBlock: Description");
			this.uiImageIconRarity = goRoot.FindInChildren<UIImage>("Image: Rarity");
		}
		
		public void SetActive(bool active)
		{
			this.goRoot.SetActive(active);
		}

		public void Populate()
		{
			string weaponType = menuMode.craftingEditor.editingWeaponType.ToString();

			uiTextBlockItemTitle.Text = TextManager.Msg("WEAP_Name_"+weaponType);
			
			// Base card definitions are looked up by the type name with Base appended.
			string cardFriendlyID = menuMode.craftingEditor.editingWeaponType + "Base";

			// Bias default to common
			CardRarity itemRarity = CardRarity.Common;

   			WeaponBaseCardDefinition waepCd = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitionFromFriendlyID(cardFriendlyID) as WeaponBaseCardDefinition;
			if(waepCd != null)
			{
				int cardId = 0;

				// Types not listed keep cardId 0, so the count then comes from any profile card
				// whose external id is 0.
				switch(waepCd.type)
				{
					case "Automatic" : cardId = 4003; break;
					case "Pistol" : cardId = 4000; break;
					case "Shotgun" : cardId = 4001; break;
					case "Rifle" : cardId = 4002; break;
				}

				int cardCount = 0;
				// If several cards share the id, the value of the last one wins.
				foreach(var card in menuMode.profileCardList)
				{
					if(card.ExternalID == cardId)
					{
						cardCount = card.GetValue();
					}
				}
				
				// Find out equivalent rarity
				for(int i = 0; i < waepCd.partsPerRarity.Length; ++i)
				{
					if(waepCd.partsPerRarity[i] <= cardCount)
					{
						itemRarity = (CardRarity)(i+1);
					}
				}
			}
			
			if(itemRarity == CardRarity.None)
			{
				itemRarity = CardRarity.Common;
			}
			
			// The text key and the sprite name are both built from the enum name, so each rarity
			// needs a RARITY_ message and a Rarity_ sprite.
			uiTextBlockItemDesc1.Text = TextManager.Msg("RARITY_"+itemRarity.ToString()).ToUpper();
			uiImageIconRarity.AtlasSprite = "Rarity_"+itemRarity.ToString();
		}
	}
	
	/*
	 *
	 * Internals
	 *
	 * */
	

	// Details Panel
	private DetailsPanel detailsPanel = new DetailsPanel();
	// Name Panel
	private NamePanel namePanel = new NamePanel();

	/// <summary>
	/// Per weapon type: the stage transform the weapon sits on, placed on the circle, and the
	/// anchor the camera blends toward.
	/// </summary>
	class WeaponPartCameras
	{
		public Transform stageTransform;
		public Transform wholeViewCamera;
	}
	
	// Generated list of weapons data, indexed by enum name
	Dictionary<string, WeaponPartCameras> weaponTypeToCameraMap = new Dictionary<string, WeaponPartCameras>();
	/// <summary>
	/// Created once and reused on every Begin, which reinitialises it from the stored card.
	/// </summary>
	WeaponManager.CraftingEditor craftingEditor = new WeaponManager.CraftingEditor();
	UIGrid iconPanel;
	UIGrid uiGridWeaponScreen;

	/// <summary>
	/// Seconds since the last drag frame; above 5, idle spin takes over.
	/// </summary>
	float stationaryTimer;
	
	// Idle rotation stuff. This is silly but yes, we've lost datastructure control as SmartDamp only calcs
	// when the titlebar animates
	bool mouseDragActive;
	
	// Initial mouse state and current velocity
	Vector3 previousMouseDragPos;
	Vector3 currentMouseDragPos;
   	/// <summary>
   	/// Spin speed, with x turning about world up and y about world right; the drag positions above
   	/// are in screen pixels.
   	/// </summary>
   	Vector3 velocity = Vector3.zero;
	
	MetaCard weaponBaseCard;

	List<MetaCard> profileCardList;
	
	Camera weaponCamera;

	/// <summary>
	/// Blend factor between 0 and 1 from the source pose below toward the current anchor.
	/// </summary>
	float dampedCameraTime = 0.0f;
	Quaternion dampedCameraSourceRotation = Quaternion.identity;
	Vector3 dampedCameraSourcePosition = Vector3.zero;
}

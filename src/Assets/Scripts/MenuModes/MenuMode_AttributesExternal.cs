/*
 * Shows five attribute values read-only, with no way to spend points. Callers write the values
 * into the static fields, and Begin copies them into each row's value text through InitMenuScene.
 * Awake binds each row to its grid in the scene once, and Begin reads the fields, so they must be
 * set before the transition. End removes the back button and re-enables the bottom strip.
 */
using Exitgames.UnityMiniJSON;
using UnityEngine;

//////////////////////////////////////////////////////////////////////////////
//
//////////////////////////////////////////////////////////////////////////////
public sealed class MenuMode_AttributesExternal : MenuMode
{
	/// <summary>
	/// Name of the single scene this mode owns and enumerates.
	/// </summary>
	public static readonly string		modeScene="MenuScene_AttributesExternal";

	public MenuMode_AttributesExternal()
	{
	}

	public override void Awake(MenuController menuController)
	{
		base.Awake(menuController);

		GameObject goParent=MenuController.GetSceneRootNode(modeScene);

		attributeArmour.Bind(Helper.FindInChildren(goParent,"Grid: Armour"));
		attributeAttack.Bind(Helper.FindInChildren(goParent,"Grid: Attack"));
		attributeBusiness.Bind(Helper.FindInChildren(goParent,"Grid: Business"));
		attributeHealth.Bind(Helper.FindInChildren(goParent,"Grid: Health"));
		attributeRecovery.Bind(Helper.FindInChildren(goParent,"Grid: Recovery"));
	}

	public override void Begin(MenuController menuController,int prevMode)
	{
		base.Begin(menuController,prevMode);

		RegisterEventListeners();

		InitMenuScene(menuController);

		AddButtonHandlers();

		// The back button is shown with no callback here, and there is nothing to commit.
		ModalTopStripDialog.ShowBackButton();
		ModalBottomStripDialog.Disable();

		MenuController.EnableSkyboxCamera(true);
		
		MenuController.ForceUIRootUpdate(modeScene);
	}

	public override void Update(MenuController menuController)
	{
		base.Update(menuController);
	}

	public override void End(MenuController menuController,int nextMode)
	{
		ModalTopStripDialog.HideBackButton();
		ModalBottomStripDialog.Enable();

		RemoveButtonHandlers();

		RemoveEventListeners();
	}

	void AddButtonHandlers()
	{
		// None
	}

	void RemoveButtonHandlers()
	{
		// None
	}

	public void PerformOnGUI()
	{
		MenuController.OnGUI_TestDebugMenu(MenuController.MenuModes.mainMenu);
	}

	/// <summary>
	/// Enables only this scene's camera, then writes the static values into the rows.
	/// </summary>
	void InitMenuScene(MenuController menuController)
	{
		MenuController.DisableAllCameras();

		// Ensure only menu scene camera active.
		Camera sceneCamera=MenuController.GetSceneCamera(modeScene);
		sceneCamera.GetComponent<Camera>().enabled=true;

		MenuController.SetUIRootCamera(modeScene);

		attributeArmour.SetCurrent(attributeValueArmour);
		attributeAttack.SetCurrent(attributeValueAttack);
		attributeBusiness.SetCurrent(attributeValueBusiness);
		attributeHealth.SetCurrent(attributeValueHealth);
		attributeRecovery.SetCurrent(attributeValueRecovery);
	}

	/// <summary>
	/// Display-only row holding just the value text.
	/// </summary>
	sealed class AttributeItem
	{
		UITextBlock uiTextBlockValue;

		public AttributeItem()
		{
		}

		public void Bind(GameObject goParent)
		{
			uiTextBlockValue=Helper.FindInChildren<UITextBlock>(goParent,"TextBlock: Value");
		}

		public void SetCurrent(int value)
		{
			uiTextBlockValue.Text=string.Format("{0}",value);
		}
	}

	/// <summary>
	/// Set by callers before entering the mode; read only when the scene is initialised and default
	/// to 0.
	/// </summary>
	public static int				attributeValueArmour;
	public static int				attributeValueAttack;
	public static int				attributeValueBusiness;
	public static int				attributeValueHealth;
	public static int				attributeValueRecovery;

	AttributeItem					attributeArmour=new AttributeItem();
	AttributeItem					attributeAttack=new AttributeItem();
	AttributeItem					attributeBusiness=new AttributeItem();
	AttributeItem					attributeHealth=new AttributeItem();
	AttributeItem					attributeRecovery=new AttributeItem();

	void RegisterEventListeners()
	{
		// None
	}

	void RemoveEventListeners()
	{
		// None
	}

	protected override string[] DoEnumerateScenes()
	{
		return new string[]{modeScene};
	}
};

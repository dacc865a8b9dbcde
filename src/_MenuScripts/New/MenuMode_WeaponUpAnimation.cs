/*
 * Plays a weapon level-up animation that is chosen by the static weaponType and weaponRarity
 * fields, which callers set before moving into this mode. Awake collects one timeline per
 * CraftWeaponTypes name and hides them. Begin records the mode it came from, sets up the scene
 * camera, shows and plays the matching timeline with only the matching rarity text visible, and
 * unlocks achievements. The mode leaves through DoExit when the timeline starts its "Event:End"
 * event, when the Android back button is pressed, or at once if no timeline was found. End removes
 * the back-button delegate and re-enables the strip dialogs that Begin disabled.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using ZALVATIA;

public sealed class MenuMode_WeaponUpAnimation : MenuMode
{
	public	static	readonly	string									modeScene							= "MenuScene_WeaponUpAnimation";
	/// <summary>
	/// Must be a CraftWeaponTypes name when Begin runs, because InitMenuScene uses it as a
	/// dictionary key. DoExit resets it to empty.
	/// </summary>
	public	static				string									weaponType							= string.Empty;
	public	static				string									weaponRarity						= string.Empty;

	private	Dictionary<string, TimelineController>						timelineControllers					= new Dictionary<string, TimelineController>();
	/// <summary>
	/// Stays -1 until Begin stores the incoming mode. DoExit compares it with MenuModes to choose
	/// where to go next.
	/// </summary>
	private	int															previousMode						= -1;

	public override void Awake(MenuController menuController) 
	{
		base.Awake(menuController);
		
		GameObject menuRoot = MenuController.GetSceneRootNode(modeScene);

		foreach (string weapon in EnumHelper.EnumNames(typeof(CraftWeaponTypes)))
		{
			// Looks each timeline up by name, for example "Timeline Controller Rifle
			// weapon_complete". Entries that are not found stay in the dictionary as null, so
			// later lookups by type name still find a key.
			timelineControllers[weapon] = Helper.FindInChildren<TimelineController>(menuRoot, "Timeline Controller " + weapon + " weapon_complete");

			if (timelineControllers[weapon] != null)
			{
				timelineControllers[weapon].gameObject.SetActive(false);
			}
		}
	}

	public override void Begin(MenuController menuController, int prevMode) 
	{
		previousMode = prevMode;
		
		base.Begin(menuController, prevMode);
		
		RegisterEventListeners();
		
		InitMenuScene(menuController);
		
		AddButtonHandlers();

		ModalTopStripDialog.Disable();
		ModalBottomStripDialog.Disable();

		MenuController.EnableSkyboxCamera(true);

		MenuController.ForceUIRootUpdate(modeScene);

		MonoSingleton<MenuController>.Instance.PushBackButtonDelegate(this.OnAndroidBackButton);

		//LevelUpRifle
		//LevelUpRifleLegendary
		if (weaponType == CraftWeaponTypes.Rifle.ToString())
		{
			// A Rifle unlocks this achievement on every visit, and a Legendary rarity unlocks a
			// second one as well. Automatic weapons only unlock an achievement when Legendary.
			MonoSingletonAuto<GooglePlaySingleton>.Instance.UnlockAchievement("achievementUnlockTheRifle");
			
			if (weaponRarity == CardRarity.Legendary.ToString())
			{
				MonoSingletonAuto<GooglePlaySingleton>.Instance.UnlockAchievement("achievementLevelUpTheRifleToLegendary");
			}
		}
		//LevelUpAutomaticLegendary
		else if (weaponType == CraftWeaponTypes.Automatic.ToString())
		{
			if (weaponRarity == CardRarity.Legendary.ToString())
			{
				MonoSingletonAuto<GooglePlaySingleton>.Instance.UnlockAchievement("achievementLevelUpTheAutomaticToLegendary");
			}
		}
	}

	public override void End(MenuController menuController, int nextMode) 
	{
		MonoSingleton<MenuController>.Instance.PopBackButtonDelegate(this.OnAndroidBackButton);

		ModalTopStripDialog.Enable();
		ModalBottomStripDialog.Enable();

		RemoveButtonHandlers();
		
		RemoveEventListeners();
	}

	private void OnAndroidBackButton()
	{
		DoExit();
	}

	private void AddButtonHandlers()
	{
	}

	private void RemoveButtonHandlers()
	{
	}

	private void InitMenuScene(MenuController menuController)
	{
		MenuController.DisableAllCameras();
		
		Camera sceneCamera = MenuController.GetSceneCamera(MenuMode_WeaponUpAnimation.modeScene);
		
		// DisableAllCameras has just switched every camera off, so only this scene's camera
		// renders.
		sceneCamera.gameObject.GetComponent<Camera>().enabled = true;
		
		MenuController.SetUIRootCamera(MenuMode_WeaponUpAnimation.modeScene);

		foreach (TimelineController tlCont in timelineControllers.Values)
		{
			if (tlCont != null)
			{
				tlCont.gameObject.SetActive(false);
			}
		}

		// The dictionary indexer needs weaponType to be one of the keys that Awake added.
		if (timelineControllers[weaponType] != null)
		{
			timelineControllers[weaponType].gameObject.SetActive(true);
			
			timelineControllers[weaponType].PlayRange("In");
			timelineControllers[weaponType].EventCallback = TimelineEventCallback;

			foreach (string rarity in EnumHelper.EnumNames(typeof(CardRarity)))
			{
				GameObject textControllerObj = Helper.FindInChildren(timelineControllers[weaponType].gameObject, rarity + "_Text");

				if (textControllerObj != null)
				{
					// Only the text object named after the current rarity stays active. With
					// "Legendary", "Legendary_Text" is shown and every other rarity's text is
					// hidden.
					textControllerObj.SetActive(rarity == weaponRarity);
				}
			}
		}
		else
		{
			//no timelineController, so just exit.
			DoExit();
		}
	}

	private TimelineEventCallbackData.ReturnType TimelineEventCallback(TimelineEventCallbackData cbData)
	{
		// Only the start of the event named "Event:End" leaves the mode. Every event, including
		// that one, returns Continue.
		if (cbData.EventType == TimelineEvent.EventTypes.OnStartTime && cbData.TimelineEvent.name == "Event:End")
		{
			DoExit();
		}

		return TimelineEventCallbackData.ReturnType.Continue;
	}

	private void DoExit()
	{
		weaponType = String.Empty;
		weaponRarity = String.Empty;

		// Coming from newWeapon or craftWeapon leads back to mainMenu. Any other previous mode,
		// including the initial -1, leads to rewards.
		if (previousMode == (int)MenuController.MenuModes.newWeapon || previousMode == (int)MenuController.MenuModes.craftWeapon)
		{
			MenuController.TransitionToMode(MenuController.MenuModes.mainMenu);
		}
		else
		{
			MenuController.TransitionToMode(MenuController.MenuModes.rewards);
		}
	}

	private	void		RegisterEventListeners									()
	{
	}

	private	void		RemoveEventListeners									()
	{
	}
	
	override protected string[] DoEnumerateScenes()
	{
		return (new string[] {MenuMode_WeaponUpAnimation.modeScene});
	}
}

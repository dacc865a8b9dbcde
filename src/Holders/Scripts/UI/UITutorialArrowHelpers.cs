/*
 * Answers UI questions about which control the tutorial should highlight by querying
 * TutorialEventManager for active tutorial events and by reading the shared static tutorialType
 * step. Most getters check events in a fixed priority order (selectHomeState, then afterMission2,
 * then buildMobBank). They return the first active event's data[0] as a mission or panel UID, or a
 * default such as null, empty string, 0 or noMode. LaunchTutorialInsteadOfMenuMode runs when a
 * menu mode opens. It tries candidate TutorialDialogs in priority order, bumps and saves the nag
 * counters on the way, and returns at the first one taken. HandleOnStartMission consumes events
 * once their mission starts, which moves the focus getters on to the next event.
 */
using UnityEngine;

using System;

public class UITutorialArrowHelpers {
	public enum TutorialType {
		None,
		SelectHomeState_EnterName,
		SelectHomeState_ChooseCharacter,
		SelectHomeState_ChooseState,
		SelectHomeState_ChooseStateMapClicked,
		SelectHomeState_SelectJobIntro,
		SelectHomeState_SelectJob,
		AfterMission2,
		FirstCardShuffle_PickBoostersIntro,
		FirstCardShuffle_PickBoosters,
		BuildMobBank_Intro,
		BuildMobBank_UnlockState,
		BuildMobBank_SelectPlot,
		BuildMobBank_SelectMobBankBlueprint,
		BuildMobBank_SelectInstantBuild,
		BuildMobBank_End,
		BuildCartelMansion_Intro,
		BuildCartelMansion_Build,
		CartelMansionBuilt_Intro,
		CartelMansionBuilt_Join,
		UpgradeWeapon_Intro,
		UpgradeWeapon_SelectWeapon,
		UpgradeWeapon_SelectEdit,
		UpgradeWeapon_SelectBarrel,
		UpgradeWeapon_SelectNext,
		UpgradeWeapon_SelectPrev,
		UpgradeWeapon_SelectBuy,
		UpgradeWeapon_NextJob,
		UpgradeWeapon_SelectCloseEdit,
		UpgradeWeapon_SelectCloseWeapon,
		UpgradeWeapon_SelectJob,
		UpgradeWeapon_End,
		CustomizeCharacter_Intro,
		CustomizeCharacter_SelectCharacter,
		CustomizeCharacter_SelectEdit,
		CustomizeCharacter_SelectHead,
		CustomizeCharacter_SelectNextPart,
		CustomizeCharacter_SelectPrevPart,
		CustomizeCharacter_SelectNextBase,
		CustomizeCharacter_SelectPrevBase,
		CustomizeCharacter_SelectBuy,
		CustomizeCharacter_NextJob,
		CustomizeCharacter_SelectCloseEdit,
		CustomizeCharacter_SelectCloseCharacter,
		SpecialMission_Intro,
		SpecialMission_SelectJob,
		UseAttributes_Intro,
		UseAttributes_Armour,
		UseAttributes_Remainder,
		FirstDeath_Intro,
		FirstDeath_Health,
		FirstDeath_HealthIntro,
		AlternateCharacter_Intro,
		AlternateCharacter_Swap,
		AlternateCharacter_End,
		PVPMexico_Intro,
		PVPMexico_Safehouse,
		DailyLogin_Intro,
		Undefined
	}

	/// <summary>
	/// Current tutorial step shared by the whole UI; its default None matches none of the step
	/// checks below, so those getters return their no-focus value until it is assigned.
	/// </summary>
	public static TutorialType tutorialType = TutorialType.None;

	/// <summary>
	/// True for as long as selectHomeState is active, so the text input keeps focus through the
	/// whole home-state selection flow.
	/// </summary>
	public static Boolean GetFocusOn_Tutorial_TextInput () {
		return TutorialEventManager.Instance.IsActive ("selectHomeState");
	}

	/// <summary>
	/// Returns the mission UID to highlight in the jobs view from the first active event among
	/// selectHomeState, afterMission2 and buildMobBank, or null when none is active. Each active
	/// event's data must hold at least one entry, since data[0] is read without a length check.
	/// </summary>
	public static String GetFocusOn_Jobs_Play () {
		TutorialEventManager.TutorialData td = TutorialEventManager.Instance.GetActive ("selectHomeState");

		if (td != null) {
			return td.data [0]; // mission UID
		} else {
			td = TutorialEventManager.Instance.GetActive ("afterMission2");

			if (td != null) {
				return td.data [0]; // mission UID
			} else {
				td = TutorialEventManager.Instance.GetActive ("buildMobBank");

				if (td != null) {
					return td.data [0]; // mission UID
				} else {
					return null;
				}
			}
		}
	}

	/// <summary>
	/// Highlights the play button only for stage 0 while the FirstCardShuffle event is active;
	/// missionUID is never read.
	/// </summary>
	public static Boolean GetFocusOn_JobCards_Play (String missionUID, Int32 stageIndex) {
		// With debugNewTutorial set, only the FirstCardShuffle_PickBoostersIntro step may
		// highlight; every other step returns false before the event is looked up.
		if (TutorialEventManager.Instance.debugNewTutorial && tutorialType != TutorialType.FirstCardShuffle_PickBoostersIntro) {
			return false;
		}

		if (stageIndex == 0) {
			TutorialEventManager.TutorialData td = TutorialEventManager.Instance.GetActive (TutorialEventManager.FirstCardShuffle ());

			if (td != null) {
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Returns true for every mission and stage; neither argument is read.
	/// </summary>
	public static Boolean Get_JobCards_CanShuffleCards (String missionUID, Int32 stageIndex) {
		return true;
	}

	public static Boolean GetFocusOn_JobList_Special () {
		if (TutorialEventManager.Instance.IsActive ("specialMissionsUnlocked")) {
			return true;
		}

		return false;
	}

	/// <summary>
	/// Panel UID the job list should scroll to; an empty string means no panel is forced.
	/// </summary>
	public static String GetFocusOn_JobList_PanelUID () {
		TutorialEventManager.TutorialData td = TutorialEventManager.Instance.GetActive ("selectHomeState");

		if (td != null) {
			return td.data [0]; // this is the panel
		}

		// During an active daily login, afterMission2 and buildMobBank are passed over so the job
		// list is not moved, but selectHomeState above still wins.
		if (TutorialEventManager.Instance.IsActive ("dailyLogin") && DailyLoginManager.Instance.IsActive ()) {
			return string.Empty;
		}

		td = TutorialEventManager.Instance.GetActive ("afterMission2");

		if (td != null) {
			return td.data [0]; // this is the panel
		}

		td = TutorialEventManager.Instance.GetActive ("buildMobBank");

		// buildMobBank focuses a panel only once at least one blueprintMobBank is owned; before
		// that, the resource dialog getters below point at getting the blueprint instead.
		if (td != null && PlayerMapManager.GetNumberOwned ("blueprintMobBank") > 0) {
			return td.data [0]; // this is the panel
		}

		return string.Empty; // uninteresting because you can scroll around to any panel you really want
	}

	/// <summary>
	/// Names the blueprint to highlight while buildMobBank is active and no blueprintMobBank is
	/// owned yet; once one is owned this returns empty and GetFocusOn_JobList_PanelUID takes over.
	/// </summary>
	public static String GetFocusOn_ResourceDialog_BlueprintFID () {
		if (TutorialEventManager.Instance.IsActive ("buildMobBank") && PlayerMapManager.GetNumberOwned ("blueprintMobBank") == 0) {
			return "blueprintMobBank";
		}

		return string.Empty;
	}

	/// <summary>
	/// Uses the same condition as GetFocusOn_ResourceDialog_BlueprintFID, so the instant-purchase
	/// button is highlighted in the same step as the blueprint.
	/// </summary>
	public static Boolean GetFocusOn_ResourceSpecDialog_PurchaseInstant () {
		return TutorialEventManager.Instance.IsActive ("buildMobBank") && PlayerMapManager.GetNumberOwned ("blueprintMobBank") == 0;
	}

	/// <summary>
	/// Returns -1 on every call, whatever the tutorial state.
	/// </summary>
	public static Int32 GetFocusOn_CartelListIndex () {
		return -1;
	}

	/// <summary>
	/// Decided by tutorialType alone, so the join button stays highlighted through both
	/// CartelMansionBuilt steps.
	/// </summary>
	public static Boolean GetFocusOn_CartelView_Join () {
		return tutorialType == TutorialType.CartelMansionBuilt_Join || tutorialType == TutorialType.CartelMansionBuilt_Intro;
	}

	/// <summary>
	/// Parses the weapon index from the upgradeWeapon event's data[0]; "2" gives 2, while a
	/// non-integer such as "abc" or an inactive event gives 0.
	/// </summary>
	public static Int32 GetFocusOn_Weapons () {
		if (TutorialEventManager.Instance.IsActive ("upgradeWeapon")) {
			TutorialEventManager.TutorialData td = TutorialEventManager.Instance.GetActive ("upgradeWeapon");

			if (td != null) {
				Int32 index = 0;

				if (Int32.TryParse (td.data [0], out index)) {
					return index;
				}
			}
		}

		return 0;
	}

	/// <summary>
	/// Same parsing as GetFocusOn_Weapons, applied to the customizeCharacter event.
	/// </summary>
	public static Int32 GetFocusOn_Character () {
		if (TutorialEventManager.Instance.IsActive ("customizeCharacter")) {
			TutorialEventManager.TutorialData td = TutorialEventManager.Instance.GetActive ("customizeCharacter");

			if (td != null) {
				Int32 index = 0;

				if (Int32.TryParse (td.data [0], out index)) {
					return index;
				}
			}
		}

		return 0;
	}

	/// <summary>
	/// Returns the alternateCharacter event's first data entry only during the Intro and Swap
	/// steps; it checks data.Length, so an event with no data yields null instead of reading index
	/// 0.
	/// </summary>
	public static String GetFocusOn_AlternateCharacter () {
		if (TutorialEventManager.Instance.IsActive ("alternateCharacter")) {
			if (tutorialType == TutorialType.AlternateCharacter_Intro || tutorialType == TutorialType.AlternateCharacter_Swap) {
				TutorialEventManager.TutorialData td = TutorialEventManager.Instance.GetActive ("alternateCharacter");

				if (td != null) {
					if (td.data.Length > 0) {
						return td.data [0];
					}
				}
			}
		}

		return null;
	}

	/// <summary>
	/// Needs both the useAttributes event and the Intro or Armour step; the Remainder step returns
	/// false.
	/// </summary>
	public static Boolean GetFocusOn_Attributes () {
		if (TutorialEventManager.Instance.IsActive ("useAttributes")) {
			if (tutorialType == TutorialType.UseAttributes_Intro || tutorialType == TutorialType.UseAttributes_Armour) {
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Picks the bottom strip mode the tutorial wants, trying rules in order and returning the
	/// first match; a rule is skipped when its mode is already current, and noMode means no change
	/// is requested.
	/// </summary>
	public static MenuController.MenuModes GetFocusOn_BottomStripMode () {
		// Daily login overrides every other rule, including selectHomeState.
		if (TutorialEventManager.Instance.IsActive ("dailyLogin") && DailyLoginManager.Instance.IsActive ()) {
			return MenuController.MenuModes.noMode;
		}

		if (MenuController.GetMode () != MenuController.GetJobListMode ()) {
			// Uses the same three events, with the same blueprint condition on buildMobBank, as
			// the job and panel getters above.
			if (TutorialEventManager.Instance.IsActive ("selectHomeState") ||
				TutorialEventManager.Instance.IsActive ("afterMission2") ||
				(TutorialEventManager.Instance.IsActive ("buildMobBank") && PlayerMapManager.GetNumberOwned ("blueprintMobBank") > 0)) {
				return MenuController.GetJobListMode ();
			}
		}

		if (MenuController.GetMode () != MenuController.MenuModes.weapon && TutorialEventManager.Instance.IsActive ("upgradeWeapon")) {
			// Until the tutorial weapon is equipped, and outside the NextJob and SelectJob steps,
			// weapon mode is requested; otherwise the job list is returned, even when the job list
			// is already the current mode.
			if (!WeaponManager.Instance.AlreadyEquippedTutorialWeapon () && tutorialType != UITutorialArrowHelpers.TutorialType.UpgradeWeapon_NextJob && tutorialType != UITutorialArrowHelpers.TutorialType.UpgradeWeapon_SelectJob) {
				return MenuController.MenuModes.weapon;
			} else {
				return MenuController.GetJobListMode ();
			}
		}

		if (MenuController.GetMode () != MenuController.MenuModes.character) {
			// The AlternateCharacter steps reuse character mode and are matched by tutorialType,
			// not by event.
			if (TutorialEventManager.Instance.IsActive ("customizeCharacter") || tutorialType == TutorialType.AlternateCharacter_Intro || tutorialType == TutorialType.AlternateCharacter_Swap) {
				return MenuController.MenuModes.character;
			}
		}

		if (MenuController.GetMode () != MenuController.MenuModes.cartelUtils) {
			if (tutorialType == TutorialType.CartelMansionBuilt_Join || tutorialType == TutorialType.CartelMansionBuilt_Intro) {
				return MenuController.MenuModes.cartelUtils;
			}
		}

		return MenuController.MenuModes.noMode;
	}

	/// <summary>
	/// Only the FirstDeath_Health step focuses the top strip.
	/// </summary>
	public static Boolean GetFocusOn_TopStrip () {
		return tutorialType == TutorialType.FirstDeath_Health;
	}

	/// <summary>
	/// Called with the menu mode being opened. In mainMenu it checks tutorial events first, then
	/// post-mission nags, and shows the first applicable TutorialDialog. It returns true only when
	/// the Marmite prompt is shown, and false on every other path, including the ones that show a
	/// dialog.
	/// </summary>
	public static Boolean LaunchTutorialInsteadOfMenuMode (MenuController.MenuModes mode) {
		if (mode == MenuController.MenuModes.mainMenu) {
			// Several branches run only when debugNewTutorial is set; without it those events are
			// passed over and the later checks are tried.
			if (TutorialEventManager.Instance.debugNewTutorial &&
				TutorialEventManager.Instance.IsActive ("selectHomeState")) { // special case here, we always show this until they pick someone
				// If DoSelectHomeState returns false, the checks below carry on.
				if (TutorialDialog.DoSelectHomeState ()) {
					return false;
				}
			}
			if (TutorialEventManager.Instance.IsActive ("dailyLogin") && DailyLoginManager.Instance.IsActive ()) {
				TutorialDialog.DoDailyLogin ();
				return false;
			}

			if (TutorialEventManager.Instance.debugNewTutorial &&
				TutorialEventManager.Instance.IsActive ("afterMission2")) {
				TutorialDialog.DoAfterMission2 ();
				return false;
			}

			if (TutorialEventManager.Instance.debugNewTutorial &&
				TutorialEventManager.Instance.IsActive ("buildMobBank")) {
				TutorialDialog.DoBuildMobBank ();
				return false;
			}

			if (TutorialEventManager.Instance.IsActive ("pvpMexicoUnlocked") && PVPManager.Instance.PVPIsPlayable ()) {
				TutorialDialog.DoPVPMexico_Intro ();
				return false;
			}

			if (TutorialEventManager.Instance.IsActive ("buildCartelMansion") && TutorialEventManager.Instance.debugNewTutorial) {
				if (TutorialDialog.DoBuildCartelMansion ()) {
					return false;
				}
			}

			// With the tutorial weapon already equipped, upgradeWeapon is consumed without a
			// dialog and the checks continue.
			if (TutorialEventManager.Instance.IsActive ("upgradeWeapon")) {
				if (WeaponManager.Instance.AlreadyEquippedTutorialWeapon ()) {
					TutorialEventManager.Instance.Consume ("upgradeWeapon");
				} else if (TutorialEventManager.Instance.debugNewTutorial) {
					TutorialDialog.DoUpgradeWeapon ();
					return false;
				}
			}

			if (TutorialEventManager.Instance.IsActive ("customizeCharacter") && TutorialEventManager.Instance.debugNewTutorial) {
				TutorialDialog.DoCustomizeCharacter ();
				return false;
			}

			if (TutorialEventManager.Instance.IsActive ("firstJigsaw")) {
				if (TutorialDialog.DoFirstJigsaw ()) {
					return false;
				}
			}

			if (TutorialEventManager.Instance.IsActive ("firstChatNotification") && ModalTopStripDialog.hasPendingInbox ()) {
				TutorialDialog.DoPendingChat ();
				return false;
			}

			// The Marmite prompt needs the current mode to be attributes or levelUpAnimation, and
			// the player level to equal doMarmitePromptAtLevel exactly.
			if (MenuController.GetMode () == MenuController.MenuModes.attributes || MenuController.GetMode () == MenuController.MenuModes.levelUpAnimation) {
				if (PlayerPromotionData.GetLevel () == MetaConstsManager.metaConsts.doMarmitePromptAtLevel &&
					MenuMode_TutorialPage.DoMarmitePrompt ()) {
					return true;
				}
			}

			// weaponRarityUnlocked is cleared before the dialog is shown, so each unlock produces
			// the dialog once.
			if (TutorialEventManager.Instance.weaponRarityUnlocked != string.Empty) {
				TutorialEventManager.Instance.weaponRarityUnlocked = string.Empty;

				TutorialDialog.DoNewWeaponRarity ();

				return false;
			}

			// Each visit that gets this far adds one to every listed nag counter, and the counters
			// are saved before any nag below resets one.
			TutorialEventManager.Instance.missionsSinceCrewDeathNag++;
			TutorialEventManager.Instance.missionsSinceSwatDeathNag++;
			TutorialEventManager.Instance.missionsSinceBossDeathNag++;
			TutorialEventManager.Instance.missionsSinceArmourDeathNag++;
			TutorialEventManager.Instance.missionsSinceNewClothesNag++;
			TutorialEventManager.Instance.missionsSinceAffordableWeaponNag++;

			TutorialEventManager.Instance.SavePrefs ();

			// Death nags apply only when the last mission ended with the squad dead and profile
			// health is below 200.
			if (TutorialEventManager.Instance.prevMissionExitReason == LevelController.LevelExitReason.missionFail_squadDead && ProfileManager.Instance.Health () < 200.0f) {
				// The first such death shows the firstDeath tutorial in place of any nag.
				if (TutorialEventManager.Instance.IsActive ("firstDeath")) {
					TutorialDialog.DoFirstDeath ();
					return false;
				} else {
					if (MissionManager.ActiveMissionInstance != null && MissionManager.ActiveUIMissionData != null) {
						// A mission with under one hour left takes priority over the interval nags
						// and resets no counter.
						if (MissionManager.ActiveUIMissionData.Active () && MissionManager.ActiveUIMissionData.RemainingTime () < new TimeSpan (1, 0, 0)) {
							TutorialDialog.DoDeathExpiringSoon ();
							return false;
						} else if (MissionManager.ActiveUIMissionData.IsBoss () && TutorialEventManager.Instance.missionsSinceBossDeathNag > MetaConstsManager.metaConsts.minBossDeathNagInterval) {
							TutorialEventManager.Instance.missionsSinceBossDeathNag = 0;

							TutorialDialog.DoDeathAgainstBoss ();

							TutorialEventManager.Instance.SavePrefs ();

							return false;
						} else if (MissionManager.ActiveUIMissionData.IsSwat ()) {
							if (TutorialEventManager.Instance.missionsSinceSwatDeathNag > MetaConstsManager.metaConsts.minSwatDeathNagInterval) {
								TutorialEventManager.Instance.missionsSinceSwatDeathNag = 0;

								TutorialDialog.DoDeathAgainstSwat ();

								TutorialEventManager.Instance.SavePrefs ();

								return false;
							}
						} else if (TutorialEventManager.Instance.missionsSinceCrewDeathNag > MetaConstsManager.metaConsts.minCrewDeathNagInterval) {
							TutorialEventManager.Instance.missionsSinceCrewDeathNag = 0;

							TutorialDialog.DoDeathAgainstCrew ();

							TutorialEventManager.Instance.SavePrefs ();

							return false;
						}

						// Reached when no type-specific nag fired; gacha is tried before armour.
						if (TutorialEventManager.Instance.missionsSinceGachaDeathNag > MetaConstsManager.metaConsts.minGachaDeathNagInterval) {
							TutorialEventManager.Instance.missionsSinceGachaDeathNag = 0;

							TutorialDialog.DoDeathAgainstGacha ();

							TutorialEventManager.Instance.SavePrefs ();

							return false;
						} else if (TutorialEventManager.Instance.missionsSinceArmourDeathNag > MetaConstsManager.metaConsts.minArmourDeathNagInterval) {
							TutorialEventManager.Instance.missionsSinceArmourDeathNag = 0;

							TutorialDialog.DoDeathAgainstArmour ();

							TutorialEventManager.Instance.SavePrefs ();

							return false;
						}
					}
				}
			}

			// The result of DoAlternateCharacter decides whether to stop here or go on to the
			// clothes and weapon nags.
			if (TutorialEventManager.Instance.IsActive ("alternateCharacter") && TutorialDialog.DoAlternateCharacter ()) {
				return false;
			}

			// Needs both an elapsed interval and purchasable clothes; the counter keeps growing
			// while nothing is purchasable, so the nag can fire on the first visit after clothes
			// become available.
			if (TutorialEventManager.Instance.missionsSinceNewClothesNag > MetaConstsManager.metaConsts.minNewClothesNagInterval && MenuMode_CharacterNew.HasPurchasableClothes ()) {
				TutorialEventManager.Instance.missionsSinceNewClothesNag = 0;
				TutorialDialog.DoNewClothes ();
				TutorialEventManager.Instance.SavePrefs ();
				return false;
			}

			// Same pattern for weapon parts, with GetAffordablePart as the second condition.
			if (TutorialEventManager.Instance.missionsSinceAffordableWeaponNag > MetaConstsManager.metaConsts.minAffordableWeaponNagInterval && MenuMode_WeaponNew.GetAffordablePart ()) {
				TutorialEventManager.Instance.missionsSinceAffordableWeaponNag = 0;

				TutorialDialog.DoAffordableWeapon ();

				TutorialEventManager.Instance.SavePrefs ();

				return false;
			}
		} else if (mode == MenuController.GetJobListMode ()) {
			if (TutorialEventManager.Instance.IsActive ("specialMissionsUnlocked") && TutorialEventManager.Instance.debugNewTutorial) {
				TutorialDialog.DoSpecialMission ();
				return false;
			}
		}

		return false;
	}

	/// <summary>
	/// Runs as a mission starts. selectHomeState is consumed for any mission and stage, while
	/// afterMission2 and buildMobBank are consumed only when the started mission matches their
	/// data[0] at stage 0, the same UID the focus getters pointed to.
	/// </summary>
	public static void HandleOnStartMission (String missionUID, Int32 stageIndex) {
		TutorialEventManager.TutorialData td = TutorialEventManager.Instance.GetActive ("selectHomeState");

		if (td != null) {
			TutorialEventManager.Instance.Consume ("selectHomeState");
		}

		td = TutorialEventManager.Instance.GetActive ("afterMission2");

		if (td != null && missionUID == td.data [0] && stageIndex == 0) {
			TutorialEventManager.Instance.Consume ("afterMission2");
		}

		td = TutorialEventManager.Instance.GetActive ("buildMobBank");

		if (td != null && missionUID == td.data [0] && stageIndex == 0) {
			TutorialEventManager.Instance.Consume ("buildMobBank");
		}

		// Runs on every mission start, whichever events were consumed.
		TutorialDialog.ResetMaxCashTutorial ();
	}
}

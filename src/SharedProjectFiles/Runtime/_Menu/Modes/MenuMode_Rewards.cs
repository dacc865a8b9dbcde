/*
 * Shows the card rewards from the active mission and then decides where the menu goes next.
 * InitMenuScene gathers the rewards through RewardCardHelper, records them for analytics and opens
 * the card reward dialog in a PVP, mission or generic form, each calling OnDismissRewardCards when
 * it closes. Dismissal goes to the weapon-up animation if a weapon type is set. Otherwise it runs
 * the level-up check, which asks the server to check XP rewards and then moves to the level-up
 * animation, a tutorial or the main menu. Re-entry from the level-up animation skips the dialog
 * and runs the check directly.
 */
using UnityEngine;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using P31RestKit.MiniJSON;

public sealed class MenuMode_Rewards : MenuMode 
{
	public static readonly string modeScene = "MenuScene_Rewards";
	
	public MenuMode_Rewards() {}
	
	/// <summary>
	/// Gathers the rewards through a new helper and reports whether any exist.
	/// </summary>
	public static bool GetHasRewardCardsToShow()
	{
		List<MetaCard> allRewards = BuildRewardCardsToShow();
		return allRewards.Count > 0;
	}
	
	
	private static List<MetaCard> BuildRewardCardsToShow()
	{
		RewardCardHelper helper = new RewardCardHelper();
        List<MetaCard> allRewards = helper.GatherRewards();

		return allRewards;
	}

	public override void Awake(MenuController menuController)
	{
		base.Awake(menuController);
	}
	
	public override void Begin(MenuController menuController, int prevMode) 
	{
		base.Begin(menuController, prevMode);

		RegisterEventListeners();
		
		InitMenuScene(menuController, prevMode);
		
		AddButtonHandlers();
		
		MenuController.EnableSkyboxCamera(true);
		
		MenuController.ForceUIRootUpdate(modeScene);	
	}

	public override void End(MenuController menuController, int nextMode) 
	{
		RemoveButtonHandlers();

		RemoveEventListeners();
	}
	
	private void AddButtonHandlers()
	{
	}
	
	private void RemoveButtonHandlers()
	{
	}
	
	public void PerformOnGUI()
	{
		MenuController.OnGUI_TestDebugMenu(MenuController.MenuModes.mainMenu);
	}
	
	private void InitMenuScene(MenuController menuController, int prevMode)
	{
		MenuController.DisableAllCameras();
		
		Camera camera = MenuController.GetSceneCamera(modeScene);
		camera.GetComponent<Camera>().enabled = true;

		MenuController.SetUIRootCamera(modeScene);
		
		// Coming back from the level-up animation skips the reward dialog and goes straight to the
		// level check.
		if (prevMode == (int)MenuController.MenuModes.levelUpAnimation)
		{
			OnDismissRewardCards_CheckLevelUp();
			return;
		}
		
		// Fire off the info to GA as soon as we know we're getting the cards rather than in ModalCardRewardDialog.
		// This is because ModalCardRewardDialog also gets shown when we open a card pack, but packs have already
		// been sent to analytics elsewhere.
		List<MetaCard> allRewards = BuildRewardCardsToShow();
		MenuMode_Helpers.RecordAnalyticsForCardReward(allRewards, "mission", MissionManager.ActiveMissionInstance.missionUID);
		
		ModalCardRewardDialog dialogObject = ModalCardRewardDialog.FindDialogObject("UIRoot:CardRewardDialog");
		// A variant is invoked only when the dialog object exists and its camera can be set on the
		// current primary scene.
		if (dialogObject != null && dialogObject.SetDialogCamera(MenuController.CurrentPrimaryMenuScene()))
		{
			if (MissionManager.ActiveMissionInstance.isPVPMission)
			{
				// PVP missions with a known opponent name use the PVP variant. A null name falls
				// back to the generic dialog.
				if (MissionManager.ActiveMissionInstance.pvpOpponentName != null)
				{
					dialogObject.InvokeDialog_PVP(MissionManager.ActiveMissionInstance.pvpOpponentName, allRewards, OnDismissRewardCards);
				}
				else
				{
					dialogObject.InvokeDialog_Generic(allRewards, OnDismissRewardCards);
				}
			}
			else
			{
				MissionData missionData = MonoSingletonAuto<MissionManager>.Instance.Mission(MissionManager.ActiveMissionInstance.missionUID);
				// If the mission data cannot be found, the generic dialog is used instead.
				if (missionData != null)
				{
					dialogObject.InvokeDialog_Mission(missionData, MissionManager.ActiveMissionInstance.missionDifficulty, allRewards, OnDismissRewardCards);
				}
				else
				{
					dialogObject.InvokeDialog_Generic(allRewards, OnDismissRewardCards);
				}
			}
		}
	}
	
	private void OnDismissRewardCards()
	{
		// A non-empty weapon type sends the menu to the weapon-up animation first, and the level
		// check is not run from here.
		if (MenuMode_WeaponUpAnimation.weaponType != string.Empty)
		{
			MenuController.TransitionToMode(MenuController.MenuModes.weaponUpAnimation);
			return;
		}
		
		OnDismissRewardCards_CheckLevelUp();
	}
	
	private void OnDismissRewardCards_CheckLevelUp()
	{
		// if we are above the current level, transition to the level up animation
		int xpRewarded = MonoSingletonAuto<ProfileManager>.Instance.GetProfile().LastXPReward;
		// Converts the last XP reward into a level so it can be compared with the player's current
		// level.
		int lastRewardedLevel = PlayerPromotionData.GetLevel(xpRewarded);
		
		// For example, a reward level of 3 with a current level of 4 takes this branch, while a
		// reward level of 5 with a current level of 4 goes straight to the tutorial or main menu.
		if ( lastRewardedLevel <= PlayerPromotionData.GetLevel() )
		{
			// The dialog stays up until the server callback dismisses it.
			UIHelper.ShowServerWaitDialog(-1f);
			
			// At a promotion level the cards are snapshotted before the request, so new cards can
			// be revealed afterwards.
			if (PlayerPromotionData.GetIsPromotionLevel(PlayerPromotionData.GetLevel()))
			{
				RewardCardHelper helper = new RewardCardHelper();
				
				// Snapshot for animated reveal.
                ProfileManager profileManager = MonoSingletonAuto<ProfileManager>.Instance;
				profileManager.SnapshotCards();
				
				profileManager.RequestCheckXPReward(delegate(bool errorOccurred)
				{
					UIHelper.DismissServerWaitDialog();
					
					if (!errorOccurred)
					{
						LevelUpEventArgs args = new LevelUpEventArgs();
						// With a reward level of 3 and a current level of 5, the event carries
						// Level 4 and TargetLevel 5.
						args.Level = lastRewardedLevel+1;
						args.TargetLevel = PlayerPromotionData.GetLevel();
						EventManager.BroadcastEvent("OnLevelUp", null, args);
						
						List<MetaCard> newRewards = helper.GatherRewards();
						// If new rewards exist, the menu goes to the level-up animation, which
						// brings it back here as prevMode.
						if(newRewards != null && newRewards.Count > 0)
						{
							MenuController.TransitionToMode(MenuController.MenuModes.levelUpAnimation);
						}
						else
						{
							// A true result means a tutorial has taken over instead of the main
							// menu.
							if (UITutorialArrowHelpers.LaunchTutorialInsteadOfMenuMode(MenuController.MenuModes.mainMenu))
							{
                                return;
							}
							
							MenuController.TransitionToMode(MenuController.MenuModes.mainMenu);
						}
					}
					else
					{
						// On a server error the error is handed to ServerErrorHandler, and no
						// transition is made.
						ServerErrorHandler.ProcessServerError();
					}
				});
			}
			else
			{
				// The same request runs without a snapshot, and it ends at a tutorial or the main
				// menu.
				MonoSingletonAuto<ProfileManager>.Instance.RequestCheckXPReward(delegate(bool errorOccurred)
				{
					UIHelper.DismissServerWaitDialog();
					
					if (!errorOccurred)
					{
						LevelUpEventArgs args = new LevelUpEventArgs();
						args.Level = lastRewardedLevel+1;
						args.TargetLevel = PlayerPromotionData.GetLevel();
						EventManager.BroadcastEvent("OnLevelUp", null, args);

						if (UITutorialArrowHelpers.LaunchTutorialInsteadOfMenuMode(MenuController.MenuModes.mainMenu))
						{
							return;
						}
						
						MenuController.TransitionToMode(MenuController.MenuModes.mainMenu);
					}
					else
					{
						ServerErrorHandler.ProcessServerError();
					}
				});
			}
		}
		else
		{
			if (UITutorialArrowHelpers.LaunchTutorialInsteadOfMenuMode(MenuController.MenuModes.mainMenu))
			{
				return;
			}
			
			MenuController.TransitionToMode(MenuController.MenuModes.mainMenu);
		}
	}
	
	private void RegisterEventListeners()
	{}
	
	private void RemoveEventListeners()
	{}
	
	protected override string[] DoEnumerateScenes()
	{
		return new string[] {modeScene};
	}
}

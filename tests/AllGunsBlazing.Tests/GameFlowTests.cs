using System;
using System.Reflection;
using UnityEngine;
using Xunit;

public class GameFlowTests : EngineTest
{
	[Fact]
	public void InactivityTimeOutAnswersNotifyRestartOnceItsTimeHasPassed()
	{
		GameFlowController.ResetInactivityTimeOut();
		RunFrames(60);
		Assert.Equal(GameFlowController.InactivityTimeOutResult.noRestart, GameFlowController.TestInactivityTimeOut(2));
		RunFrames(61);
		Assert.Equal(GameFlowController.InactivityTimeOutResult.notifyRestart, GameFlowController.TestInactivityTimeOut(2));
		Assert.Equal(GameFlowController.InactivityTimeOutResult.noRestart, GameFlowController.TestInactivityTimeOut(0));

		GameFlowController.ResetInactivityTimeOut();
		Assert.Equal(GameFlowController.InactivityTimeOutResult.noRestart, GameFlowController.TestInactivityTimeOut(2));
	}

	[Fact]
	public void MissionStartedFromTheJobCardsSetsTheLevelToLoadAndConsumesTheShuffleTutorialOnLeaving()
	{
		MenuController menu = Boot();
		Assert.NotNull(MonoSingletonAuto<ProfileManager>.Instance.GetProfile());

		// the job cards screen is up with the tutorial of the first card shuffle (the server's tutorial data is empty)
		TutorialEventManager tutorials = MonoSingletonAuto<TutorialEventManager>.Instance;
		tutorials.LoadData();
		Assert.True(MetaDataTests.FeedDataFile("HeistTutorialData.JSON", "[{'onBoardingSet':[0],'friendlyID':'" + TutorialEventManager.FirstCardShuffle() + "','profileID':'T1','criteria':[],'data':[]},{'onBoardingSet':[0],'friendlyID':'dailyLogin','profileID':'T1','criteria':[],'data':[]}]"));
		Assert.True(tutorials.IsActive(TutorialEventManager.FirstCardShuffle()));
		UITutorialArrowHelpers.tutorialType = UITutorialArrowHelpers.TutorialType.DailyLogin_Intro;
		MenuMode_JobCards jobCards = menu.RawLogicMode<MenuMode_JobCards>();
		// the mission as the jobs screen hands it on, its stages enumerated
		Assert.True(RunUntil(() => MonoSingletonAuto<MissionManager>.Instance.Mission("M0001") != null));
		MissionData mission = MonoSingletonAuto<MissionManager>.Instance.Mission("M0001");
		bool enumerated = false;
		mission.EnumerateStages(error => enumerated = !error);
		Assert.True(RunUntil(() => enumerated));
		jobCards.SetMissionData(mission, false, false, null, null);
		FrontEndTests.Press(menu, () => MenuController.SetMode(MenuController.MenuModes.jobCards));
		Assert.Equal(MenuController.MenuModes.jobCards, MenuController.GetMode());

		StartMission();
		Assert.Equal("M0001", MissionManager.ActiveMissionInstance.missionUID);
		Assert.Equal("Mission Shell", GameFlowController.LevelToLoad);

		// Play, the daily login tutorial at its intro: that tutorial is used up, and the server's answer leaves the
		// screen for the mission, the shuffle tutorial used up. (The screen's End then stops at its buttons, unbound
		// on the blank scene, so the exit mode itself is not entered.)
		Assert.True(tutorials.IsActive("dailyLogin"));
		FrontEndTests.Press(menu, () => typeof(MenuMode_JobCards).GetMethod("OnClickPlay", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(jobCards, new object[] { null }));
		Assert.False(tutorials.IsActive("dailyLogin"));
		Assert.True(RunUntil(() => !tutorials.IsActive(TutorialEventManager.FirstCardShuffle())));
	}

	// The game as it starts: the boot scene's GameFlowController logs in and brings up the front end.
	internal static MenuController Boot()
	{
		Assert.NotNull(TestMetaServer.Url);
		new GameObject("Boot").AddComponent<GameFlowController>();
		Assert.True(RunUntil(() => MonoSingleton<MenuController>.ValidInstance(false)));
		return MonoSingleton<MenuController>.Instance;
	}

	// The start of mission M0001 on the meta server. The bars it resets are HUD scene content (not written):
	// the HUD holding them is handed back.
	internal static GameObject StartMission()
	{
		GameObject hud = new GameObject("HUD");
		foreach (Type bar in new[] { typeof(HUD_HealthBarRaidBoss), typeof(HUD_HealthBarMainPlayer), typeof(HUD_RaidCashBar), typeof(HUD_RaidTimeBar), typeof(HUD_RaidHits) })
			new GameObject(bar.Name, bar).transform.parent = hud.transform;
		bool answered = false;
		bool failed = true;
		MonoSingletonAuto<MissionManager>.Instance.RequestStartMission("M0001", 0, error => { answered = true; failed = error; });
		Assert.True(RunUntil(() => answered));
		Assert.False(failed);
		return hud;
	}
}

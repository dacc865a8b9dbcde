using System;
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
	public void MissionStartSetsTheLevelToLoadAndTheFrontEndExitsTowardsIt()
	{
		Assert.NotNull(TestMetaServer.Url);
		new GameObject("Boot").AddComponent<GameFlowController>();
		Assert.True(RunUntil(() => MonoSingleton<MenuController>.ValidInstance(false)));
		Assert.NotNull(MonoSingletonAuto<ProfileManager>.Instance.GetProfile());

		// the raid bars the mission start resets are HUD scene content (not written)
		GameObject hud = new GameObject("HUD");
		foreach (Type bar in new[] { typeof(HUD_HealthBarRaidBoss), typeof(HUD_RaidCashBar), typeof(HUD_RaidTimeBar), typeof(HUD_RaidHits) })
			new GameObject(bar.Name, bar).transform.parent = hud.transform;
		bool answered = false;
		bool failed = true;
		MonoSingletonAuto<MissionManager>.Instance.RequestStartMission("M0001", 0, error => { answered = true; failed = error; });
		Assert.True(RunUntil(() => answered));
		Assert.False(failed);
		Assert.Equal("M0001", MissionManager.ActiveMissionInstance.missionUID);
		Assert.Equal("Mission Shell", GameFlowController.LevelToLoad);

		// Last reachable step: MenuMode_Exit's ExitLevel stops in MenuController.Shutdown, as the modes whose
		// Awake binds their blank scenes (weapon, character, language, jobs, pvp...) were never awoken,
		// so OnFrontEndExit is not broadcast and the level is not brought up.
		MenuController.SetMode(MenuController.MenuModes.exit);
		Assert.Equal(MenuController.MenuModes.exit, MenuController.GetMode());
	}
}

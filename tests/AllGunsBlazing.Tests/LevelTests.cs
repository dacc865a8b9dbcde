using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using ZALVATIA;

public class LevelTests : EngineTest
{
	// A mission's level as the game plays it: the boot scene's GameFlowController has logged in and brought up
	// the front end, the mission is started and its level brought up as GameFlowController brings up the level
	// it was given (the front end's own exit into it stops on the blank scenes); played once it has loaded.
	static void PlayMission()
	{
		GameFlowTests.Boot();

		// the level HUD's content its modes look up (scene content, not written)
		GameObject hud = GameFlowTests.StartMission();
		HUD_3DSkillButton skillButton = new GameObject("HUD_SkillButton").AddComponent<HUD_3DSkillButton>();
		skillButton.transform.parent = hud.transform;
		skillButton.skillIconObj = new GameObject("SkillIcon", typeof(MeshRenderer)).transform;
		skillButton.skillIconObj.parent = skillButton.transform;
		MissionCompleteHUD(hud.transform);
		WeaponResourceHolder weapons = new GameObject("WeaponResourceHolder").AddComponent<WeaponResourceHolder>();
		weapons.weaponProjectileSets = new List<GameObject>(new GameObject[Enum.GetValues(typeof(WeaponResourceHolder.ProjectileSetTypes)).Length]);

		GameObject level = MonoSingleton<LevelData>.Instance.GetSceneGroup(GameFlowController.LevelToLoad).gameObject;
		level.transform.parent = null;
		level.AddComponent<LevelController>();
		level.SetActive(true);
		RunFrames(2);
		Assert.Equal(LevelController.Mode.loading, LevelController.CurrentMode);

		// 3 s of minimum loading, then the wait until GameFlowController finalises the level's load
		Assert.True(RunUntil(() => LevelController.CurrentMode != LevelController.Mode.loading, 2500));
		Assert.Equal(LevelController.Mode.missionIntro, LevelController.CurrentMode);
		RunFrames(2);
		Assert.Equal(LevelController.Mode.playing, LevelController.CurrentMode);
	}

	// The end of the mission goes to the meta server; once it has answered, the results HUD plays its heading
	// timeline to its end marker, then the level exits.
	static void EndMission(LevelController.LevelExitReason reason, LevelController.Mode results)
	{
		LevelController.EndLevel(reason);
		Assert.Equal(results, LevelController.CurrentMode);
		Assert.True(RunUntil(() => LevelController.Instance.ExitResponseValid));
		Assert.Equal(ServerDataManager.ServerErrorType.None, MonoSingletonAuto<ServerDataManager>.Instance.GetErrorType());
		Assert.Equal(results, LevelController.CurrentMode);

		Assert.True(LevelController.LevelRunning);
		bool exitHeard = false;
		EventManager.AddListener("OnLevelExit", (MonoBehaviour sender, EventArgs args) => exitHeard = true);
		Assert.True(RunUntil(() => LevelController.CurrentMode == LevelController.Mode.exit, 600));
		Assert.True(RunUntil(() => exitHeard, 600));
		Assert.False(LevelController.LevelRunning);
	}

	[Fact]
	public void LevelStepsFromBootThroughLoadingIntroPlayingAndResultsToExit()
	{
		PlayMission();
		EndMission(LevelController.LevelExitReason.missionComplete, LevelController.Mode.missionComplete);
		Assert.Equal(1, MonoSingletonAuto<MissionManager>.Instance.LocalMissionStats().TotalPlays("M0001"));
	}

	[Fact]
	public void FailedMissionGoesToGameOverAndExitsOnceTheServerHasAnswered()
	{
		PlayMission();
		EndMission(LevelController.LevelExitReason.missionFail, LevelController.Mode.gameOver);
	}

	// the level HUD's results element: its (inactive, editor-linked) heading prefab's timeline says "NextStage" then "EndMarker"
	static void MissionCompleteHUD(Transform hud)
	{
		GameObject heading = new GameObject("Heading");
		heading.SetActive(false);
		foreach (string text in new[] { "uiTextBlock_missionFail", "uiTextBlock_missionSuccess", "uiTextBlock_pvpPoints" })
			new GameObject(text, typeof(UITextBlockCustom)).transform.parent = heading.transform;
		TimelineController timeline = heading.AddComponent<TimelineController>();
		timeline.endTime = 1f;
		timeline.threadAnimations = new[] { Animation(Marker(heading, "NextStage"), 0, 0.1f, 0.2f), Animation(Marker(heading, "EndMarker"), 1, 0.5f, 0.6f) };
		HUD_3DMissionComplete results = new GameObject("HUD_MissionComplete").AddComponent<HUD_3DMissionComplete>();
		results.transform.parent = hud;
		results.missionCompleteHeadingPrefab = heading;
	}

	static TimelineThread Marker(GameObject root, string eventID)
	{
		TimelineThread thread = Thread(root, eventID);
		thread.controllerObject = root.GetComponent<TimelineController>();
		thread.gameObject.AddComponent<TimelineEvent>().EventType = TimelineEvent.EventTypesMask.OnStartTime;
		thread.gameObject.AddComponent<TimelineEventData>().eventID = eventID;
		return thread;
	}

	[Fact]
	public void TransitionManagerReportsCompleteOnceTheFadeHasRun()
	{
		GameObject root = new GameObject("Transitions");
		root.AddComponent<TransitionManager>();
		GameObject fade = new GameObject("Transition Fade");
		fade.transform.parent = root.transform;
		fade.AddComponent<TransitionFade>();
		TransitionManager.Init();
		Assert.False(fade.activeSelf);

		TransitionManager.StartTransitionOut(TransitionManager.Type.fade);
		RunFrames(20);
		Assert.False(TransitionManager.TransitionComplete());
		Assert.True(fade.activeSelf);
		RunFrames(20);
		Assert.True(TransitionManager.TransitionComplete());
		Assert.False(fade.activeSelf);

		// held: stays up and complete until it is stopped
		TransitionManager.StartTransitionOutAndHold(TransitionManager.Type.fade);
		RunFrames(40);
		Assert.True(TransitionManager.TransitionComplete());
		Assert.True(fade.activeSelf);
		TransitionManager.ForceStopTransition();
		Assert.False(fade.activeSelf);
	}

	[Fact]
	public void MissionStatsTotalThePlaysOfEachMissionAndSurviveARestart()
	{
		LocalMissionStats stats = MonoSingletonAuto<MissionManager>.Instance.LocalMissionStats();
		MissionInstance first = new MissionInstance();
		first.missionUID = "M0001";
		MissionInstance second = new MissionInstance();
		second.missionUID = "M0001";
		second.missionStageIndex = 1;
		MissionInstance other = new MissionInstance();
		other.missionUID = "M0002";

		stats.OnPlayerCompletesMission(true, 100, 50, first);
		stats.OnPlayerCompletesMission(false, 0, 0, first);
		stats.OnPlayerCompletesMission(true, 10, 40, second);
		stats.OnPlayerCompletesMission(false, 0, 0, other);
		Assert.Equal(3, stats.TotalPlays("M0001"));
		Assert.Equal(1, stats.TotalPlays("M0002"));
		Assert.Equal(0, stats.TotalPlays("M0003"));

		LocalMissionStats reread = new LocalMissionStats();
		reread.ReadFromPlayerPrefs();
		Assert.Equal(3, reread.TotalPlays("M0001"));
		Assert.Equal(1, reread.TotalPlays("M0002"));
		Assert.Equal(1, reread.missionStatsMap["M0001"][0].wins);
		Assert.Equal(1, reread.missionStatsMap["M0001"][0].fails);
	}

	[Fact]
	public void TimelineRunsItsThreadsAndJumpsBackAsTheJumpSays()
	{
		// as a loaded prefab: threads awake, the controller set up before it wakes
		GameObject root = new GameObject("Timeline");
		TimelineThread intro = Thread(root, "Intro");
		TimelineThread loop = Thread(root, "Loop");
		TimelineJump jump = loop.gameObject.AddComponent<TimelineJump>();
		jump.jumpType = TimelineJump.JumpType.Backward;
		jump.repeatCount = 1;
		root.SetActive(false);
		TimelineController timeline = root.AddComponent<TimelineController>();
		timeline.endTime = 4f;
		timeline.threadAnimations = new[] { Animation(intro, 0, 0f, 1f), Animation(loop, 1, 1f, 2f) };
		root.SetActive(true);

		int introFrames = 0;
		int jumps = 0;
		float previous = 0f;
		for (int frame = 0; frame < 240; frame++)
		{
			RunFrames(1);
			introFrames += intro.gameObject.activeSelf ? 1 : 0;
			jumps += timeline.Time < previous ? 1 : 0;
			previous = timeline.Time;
		}
		Assert.InRange(introFrames, 55, 65);
		Assert.False(intro.gameObject.activeSelf);
		// the loop's end jumped back to its start once (repeatCount 1): 4 s played, timeline at 3 s
		Assert.Equal(1, jumps);
		Assert.InRange(timeline.Time, 2.9f, 3.05f);
	}

	[Fact]
	public void LoopingTimelineFiresItsEventOncePerLoop()
	{
		GameObject root = new GameObject("Timeline");
		TimelineThread marker = Thread(root, "Marker");
		marker.gameObject.AddComponent<TimelineEvent>().EventType = TimelineEvent.EventTypesMask.OnStartTime;
		root.SetActive(false);
		TimeModifier clock = root.AddComponent<TimeModifier>();
		clock.clampMode = TimeModifier.ClampModes.Loop;
		clock.clampStartTime = 0f;
		clock.clampEndTime = 1f;
		TimelineController timeline = root.AddComponent<TimelineController>();
		marker.controllerObject = timeline;
		timeline.endTime = 1f;
		timeline.threadAnimations = new[] { Animation(marker, 0, 0.5f, 0.6f) };
		int fired = 0;
		timeline.EventCallback = cb => { fired++; return TimelineEventCallbackData.ReturnType.Continue; };
		root.SetActive(true);

		RunFrames(60 * 3 + 10);
		Assert.InRange(fired, 3, 4);
	}

	static TimelineThread Thread(GameObject root, string name)
	{
		GameObject thread = new GameObject(name);
		thread.transform.parent = root.transform;
		return thread.AddComponent<TimelineThread>();
	}

	static TimelineThreadAnimation Animation(TimelineThread thread, int id, float start, float end)
	{
		TimelineThreadAnimation animation = new TimelineThreadAnimation();
		animation.threadComponent = thread;
		animation.threadID = id;
		animation.startTime = start;
		animation.endTime = end;
		animation.animationProperties = new TimelineAnimationProperty[0];
		return animation;
	}
}

using System;
using UnityEngine;
using Xunit;

public class FrameworkTests : EngineTest
{
	[Fact]
	public void EventManagerDeliversBroadcastUntilListenerIsRemoved()
	{
		int heard = 0;
		ZALVATIA.EventSet.EventDelegate listener = (MonoBehaviour obj, EventArgs args) => heard++;
		EventManager.AddListener("OnLevelReady", listener);
		EventManager.BroadcastEvent("OnLevelReady");
		EventManager.BroadcastEvent("OnLevelExit");
		Assert.Equal(1, heard);

		EventManager.RemoveListener("OnLevelReady", listener);
		EventManager.BroadcastEvent("OnLevelReady");
		Assert.Equal(1, heard);
	}

	[Fact]
	public void LogicControllerKeepsItsModeWhenTheModeRefusesTheChange()
	{
		LogicControllerBase controller = new LogicControllerBase();
		controller.RegisterLogicMode(0, new LogicModeBase(null, null, null, next => false));
		controller.RegisterLogicMode(1, new LogicModeBase());
		controller.SetLogicMode(0);
		Assert.False(controller.SetLogicMode(1));
		Assert.Equal(0, controller.CurrentMode);
	}

	[Fact]
	public void SceneGroupLoadsItsLevelsScenesAndReportsLoaded()
	{
		Core.Init();
		new GameObject("Boot").AddComponent<LevelData>();
		SceneGroup group = MonoSingleton<LevelData>.Instance.GetSceneGroup("Mission Shell");
		Assert.False(group.Loaded);

		Assert.True(group.LoadAsync());
		RunFrames(10);
		Assert.True(group.Loaded);
		string scene = Assert.Single(group.RootObjectMap.Keys);
		Assert.StartsWith("LVL_MissionShell", scene);
		Assert.Same(group.RootObject(scene), GameObject.Find(scene));
	}
}

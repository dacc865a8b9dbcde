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

	static void UseAssetFileList(params ZALVATIA.AssetInfo[] infos)
	{
		ZALVATIA.AssetList list = new ZALVATIA.AssetList();
		list.assetInfo.AddRange(infos);
		list.BuildAssetMaps();
		typeof(AssetManager).GetField("fileList", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(AssetManager.Instance, list);
	}

	// Each caller of a load is called back once: a second caller while the asset loads, or once it has loaded.
	[Fact]
	public void AssetLoadCallsEachCallerBackOnce()
	{
		UseAssetFileList(new ZALVATIA.AssetInfo("props/crates", "Props/Crate", "crate", "guid1", new string[0], true, false, false));
		int first = 0, second = 0, third = 0;
		AssetManager.LoadAsset("Props/Crate", r => first++, true);
		AssetManager.LoadAsset("Props/Crate", r => second++, true);
		Assert.True(RunUntil(() => AssetManager.FindAsset("Props/Crate").Loaded, 500));
		RunFrames(3);
		AssetManager.LoadAsset("Props/Crate", r => third++, true);
		RunFrames(2);
		Assert.Equal(new[] { 1, 1, 1 }, new[] { first, second, third });
	}
}

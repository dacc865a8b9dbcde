using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class FrameworkTests : EngineTest
{
	[Fact]
	public void MonoSingletonAutoManagerIsCreatedOnFirstUseAndFoundAgain()
	{
		Assert.False(MonoSingletonAuto<SceneManager>.ValidInstance());
		SceneManager first = MonoSingletonAuto<SceneManager>.Instance;
		Assert.NotNull(first);
		Assert.Same(first, MonoSingletonAuto<SceneManager>.Instance);
		Assert.Same(first, Object.FindObjectOfType<SceneManager>());
		Assert.NotNull(SceneManager.GetPartition(PartitionID.SceneGroups));
	}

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
	public void LogicControllerSwitchesModesCallingBeginUpdateEndInOrder()
	{
		List<string> calls = new List<string>();
		LogicControllerBase controller = new LogicControllerBase();
		for (int id = 0; id < 2; id++)
		{
			int mode = id;
			controller.RegisterLogicMode(mode, new LogicModeBase(
				prev => calls.Add("B" + mode + "<" + prev),
				() => calls.Add("U" + mode),
				next => calls.Add("E" + mode + ">" + next),
				next => true));
		}

		Assert.True(controller.SetLogicMode(0));
		controller.UpdateController();
		Assert.True(controller.SetLogicMode(1));
		controller.UpdateController();
		Assert.Equal(1, controller.CurrentMode);
		Assert.Equal(new[] { "B0<-1", "U0", "E0>1", "B1<0", "U1" }, calls);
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
	public void ObjectPoolHandsBackARecycledInstance()
	{
		GameObject prefab = new GameObject("Bullet");
		prefab.AddComponent<PoolObject>().poolSize = 2;

		SceneManager.Create();
		ObjectPoolManager pools = SceneManager.ObjectPools;
		GameObject first = pools.Instantiate(prefab);
		Assert.True(first.activeSelf);
		Assert.True(pools.Destroy(first));
		Assert.False(first.activeSelf);

		GameObject second = pools.Instantiate(prefab);
		Assert.Same(first, second);
		Assert.Equal(2, pools.PoolInstances(prefab).Count);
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

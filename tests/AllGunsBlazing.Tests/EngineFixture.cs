using System;
using System.IO;
using UnityEngine;
using Xunit;

// The engine stand-in is one static world: tests run one at a time, each on a fresh world.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class EngineTest : IDisposable
{
	protected EngineTest()
	{
		EngineLoop.Reset();
		EngineLoop.SetDataPath(Path.Combine(Path.GetTempPath(), "AllGunsBlazing.Tests", GetType().Name));
	}

	protected static void RunFrames(int count)
	{
		for (int i = 0; i < count; i++)
			EngineLoop.RunFrame();
	}

	public void Dispose()
	{
		EngineLoop.Reset();
	}
}

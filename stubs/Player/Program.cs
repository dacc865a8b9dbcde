// Stand-in for the Unity player: lays out the boot scene (its one start object) and runs the
// engine stand-in's frame loop until the game quits or --frames N frames have run.
using System;
using System.IO;
using UnityEngine;

public static class Program
{
	public static int Main(string[] args)
	{
		int frames = -1;
		string dataPath = Path.Combine(Path.GetTempPath(), "AllGunsBlazing");
		for (int i = 0; i < args.Length - 1; i++)
		{
			if (args[i] == "--frames")
				frames = int.Parse(args[i + 1]);
			else if (args[i] == "--data")
				dataPath = args[i + 1];
		}
		Directory.CreateDirectory(dataPath);
		EngineLoop.SetDataPath(dataPath);

		// The boot scene: one object carrying the game's start class.
		Type start = Type.GetType("GameFlowController, Assembly-CSharp");
		if (start != null)
			new GameObject("GameFlowController").AddComponent(start);
		else
			Debug.LogError("Player: the boot scene's start class GameFlowController is not in the build");

		// Frames are paced at 60 a second of real time, as the device's display paces them.
		System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
		for (int frame = 0; (frames < 0 || frame < frames) && !EngineLoop.QuitRequested; frame++)
		{
			EngineLoop.RunFrame();
			int ahead = (int)((frame + 1) * 1000L / 60 - clock.ElapsedMilliseconds);
			if (ahead > 0)
				System.Threading.Thread.Sleep(ahead);
		}
		System.Console.WriteLine("Player: stopped after " + Time.frameCount + " frames" + (EngineLoop.QuitRequested ? " (the game quit)" : ""));
		return 0;
	}
}

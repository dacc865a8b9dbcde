/*
 * Static entry point that creates the global managers once, in a fixed order. It also offers
 * shared yield instructions plus coroutine and reflection helpers.
 */
using System;
using System.Reflection;
using System.Collections;

using ZALVATIA;
using UnityEngine;
using Object=UnityEngine.Object;

public static class Core 
{
	static Sprite forceSpriteRef;
	static SpriteRenderer forceSpriteRendererRef;

	static bool coreInitialized = false;

	/// <summary>
	/// One cached instance of each kind is reused by every coroutine that yields it, instead of
	/// allocating a new one per yield.
	/// </summary>
	static YieldInstruction waitForEndOfFrame = new WaitForEndOfFrame();
	static YieldInstruction waitForFixedUpdate = new WaitForFixedUpdate();

	public static YieldInstruction WaitForEndOfFrame
	{
		get
		{
			return waitForEndOfFrame;
		}
	}

	public static YieldInstruction WaitForFixedUpdate
	{
		get
		{
			return waitForFixedUpdate;
		}
	}

	public static void Init()
	{
		
		// The guard keeps repeated calls from creating the managers again; the flag is set only
		// after SceneManager.Create returns.
		if(!coreInitialized)
		{
			SingletonGlobals.Init();
			DeviceSettings.Create();
			TimeManager.Create();
			
			ProjectGlobals.CreateManagers();
			
			SceneManager.Create();
			
			coreInitialized = true;
		}
	}

	public static IEnumerator UnloadUnusedAssets()
	{
		// Waits for Unity to release unreferenced assets and then for a frame end before forcing a
		// managed collection, and waits once more so callers resume after it.
		yield return Resources.UnloadUnusedAssets();
		yield return WaitForEndOfFrame;

		System.GC.Collect();
		yield return WaitForEndOfFrame;
	}

	public static void DumpClasses()
	{
		System.Reflection.Assembly[] allAssemblies = AppDomain.CurrentDomain.GetAssemblies();
		foreach (System.Reflection.Assembly currentAssembly in allAssemblies)
		{
			foreach (Type type in currentAssembly.GetTypes())
			{
		       if(type.IsClass)
		       {
				   // Logged at error level, one line per class in every loaded assembly.
				   Debug.LogError("Assembly : " + currentAssembly.FullName + " Class : " + type.Name);
			   }
			}
		}
	}
}

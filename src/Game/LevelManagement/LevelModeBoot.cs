using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using P31;

/// <summary>
/// Level mode base. Use this as a base class for all Level Controller derivative Modes - easy access for common functionality.
/// </summary>
public class LevelMode : LogicMode
{
	/// <summary>
	/// Modes are not MonoBehaviours, so their coroutines run on the LevelController instance and
	/// share its lifetime.
	/// </summary>
	protected static Coroutine StartCoroutine(IEnumerator routine)
	{
		return MonoSingleton<LevelController>.Instance.StartCoroutine(routine);
	}
}

public sealed class LevelModeBoot : LevelMode 
{
	
	// Called at the start of your mode to perform Mode Entry
	public override void Begin( int prevMode ) 
	{
		LevelController.EnableChildren(false);
	}
	
	// Called at the start of each frame
	public override void Update() 				
	{ 
		// Boot lasts a single frame; the first Update moves straight on to loading.
		LevelController.SetMode(LevelController.Mode.loading);
	}
	
	// Called at the end of your Mode, use this to perform Exit reseets
	public override void End( int nextMode ) 	{ }
	
}

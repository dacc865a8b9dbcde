using UnityEngine;

using P31;

public sealed class LevelModePlaying : LevelMode
{
	// Called at the start of your mode to perform Mode Entry
	public override void Begin( int prevMode ) 	
	{ 
	}
	
	// Called at the start of each frame
	public override void Update() 				
	{ 
		// Escape pauses only while unpaused and while the pause button is visible.
		if (!MonoSingletonAuto<PauseManager>.Instance.GamePaused && HUDManager.isShowing("HUD_PauseButton") && Input.GetKeyDown(KeyCode.Escape))
		{
			LevelController.PauseGame();
		}
		
		// if disconnected from backend pause the game
		if ( !ServerErrorHandler.UpdateConnectivity() )
		{
			// Guarded so that a lost connection pauses once instead of every frame.
			if (!MonoSingletonAuto<PauseManager>.Instance.GamePaused)
			{
				LevelController.PauseGame();
			}
		}
	}
	
	// Called at the end of your Mode, use this to perform Exit reseets
	public override void End( int nextMode ) 
	{ 
		// The pause button is hidden whichever mode comes next.
		LevelController.ShowPauseButton(false);
	}
}

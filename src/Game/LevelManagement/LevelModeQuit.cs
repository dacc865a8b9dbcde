using UnityEngine;
using System.Collections.Generic;

using P31;

public sealed class LevelModeQuit : LevelMode
{

	// Called at the start of your mode to perform Mode Entry
	public override void Begin( int prevMode ) 
	{
		HUDManager.DisableAllHUDs();
		
		// set all players as having completed level; all actions will cease
		List<Player> allPlayers = EnemyManager.GetPlayerList();
		foreach (Player player in allPlayers)
		{
			player.SetLevelComplete();
		}
		
		// stop all other audio
		Fabric.EventManager.Instance.PostEvent("Music/Mission", Fabric.EventAction.StopSound);
		Fabric.EventManager.Instance.PostEvent("Music/Mission_Boss", Fabric.EventAction.StopSound);
		Fabric.EventManager.Instance.PostEvent("Music/Mission_Xmas", Fabric.EventAction.StopSound);
		// Unlike the results and game over modes, quitting starts no end music and also stops the
		// fail track.
		Fabric.EventManager.Instance.PostEvent("Music/Mission_Fail", Fabric.EventAction.StopSound);
		Fabric.EventManager.Instance.PostEvent("Group_Sfx", Fabric.EventAction.StopAllSoundsAndEvents);		
		Fabric.EventManager.Instance.PostEvent("Amb/Frontend");

		// The end request is still sent on quit. Its answer arrives later through the callback.
		LevelController.Instance.RequestEndMission();
	}
	
	// Called at the start of each frame
	public override void Update() 				
	{ 
		// Moves to exit on the first frame without waiting for ExitResponseValid.
		LevelController.SetMode(LevelController.Mode.exit);
	}
	
	// Called at the end of your Mode, use this to perform Exit reseets
	public override void End( int nextMode ) 	{ }
	
}	

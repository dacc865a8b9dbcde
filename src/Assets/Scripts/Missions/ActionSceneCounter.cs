using UnityEngine;

/*
	An action scene that activates child scenes up until the number of required completions has been met 
*/
public class ActionSceneCounter : ActionScene 
{	
	public int numCompletionsRequired = 0; // The number of child scene completions that are required for this scene to count as complete
		
	public int numComplete = 0; // Child Scene Completion Count
		
	public bool setCompletionsRequiredFromMissionManager = true; // Sets the required number of completions to the number required by the level's mission manager
	
	public bool onlySpawnRequiredEnemies = true; // Restricts spawning of child scenes to the number of the remaining completions left
	
	public override void OnChildElementComplete ()
	{
		numComplete++;
		
		// With 3 required, the first two child completions each activate another child scene and
		// the third completes this scene. With 0 required, the first completion completes it.
		bool activateAnotherScene = (numComplete < numCompletionsRequired);
		
		if(activateAnotherScene)
		{
			ActivateNextChildScene();
		}
		else
		{
			OnComplete();
		}
	}
	
	public int NumCompletionsRemaining()
	{
		// Child completions keep counting after this scene completes, so this can go negative.
		return numCompletionsRequired - numComplete;
	}
}

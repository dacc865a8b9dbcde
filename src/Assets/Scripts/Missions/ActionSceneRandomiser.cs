/*
 * Enables this scene and then either every incomplete child scene or one incomplete child scene
 * picked at random.
 */
using UnityEngine;
using System.Collections.Generic;

public class ActionSceneRandomiser : ActionSceneCounter 
{
	public bool activateAllChildren = false;
	
	public int debugForceSelection = -1;
	
	public override void EnableScene ()
	{	
		gameObject.SetActive (true);
		
		if(activateAllChildren)
		{
			ActivateAllChildScenes();
		}
		else
		{
			ActivateNextRandomChildScene();
		}
	}
	
	protected void ActivateNextRandomChildScene()
 	{
		List<ActionScene> incompleteScenes = new List<ActionScene>();
		
		foreach(ActionScene s in childScenes)
		{
			if(!s.Complete)
			{
				incompleteScenes.Add(s);
			}
		}
		
		if(incompleteScenes.Count > 0)
		{	
			// The integer Random.Range excludes its maximum, so this gives 0 to Count-1. A
			// non-negative debugForceSelection wraps instead; for example, 5 with 3 incomplete
			// scenes gives 2.
			int selection = Random.Range (0, incompleteScenes.Count);
		
			if(debugForceSelection > -1)
			{
				selection = debugForceSelection % incompleteScenes.Count;
			}
		
			EnableChildScene(selection);			
		}
	}
	
	protected void ActivateAllChildScenes()
	{
		int index = 0;
 		foreach(ActionScene s in childScenes)
		{			
			// The index counts every child, so it advances for complete children too.
			if(!s.Complete)
			{
				EnableChildScene(index);
			}
			
			index++;
		}			
	}
}

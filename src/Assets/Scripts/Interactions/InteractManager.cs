/*
 * Keeps a global set of interact controllers that add and remove themselves, and clears it on
 * level exit. ProcessInteractMessage checks every controller against one location.
 */
using UnityEngine;
using System.Collections.Generic;

public sealed class InteractManager : MonoSingletonAuto<InteractManager>
{
	public HashSet<InteractController>	interactList = new HashSet<InteractController>(); 
	
	public void AddInteractObj(InteractController interactObj)
	{
		if (!interactList.Contains(interactObj))
		{
			interactList.Add(interactObj);
		}
	}
	
	public void RemoveInteractObj(InteractController interactObj)
	{
		interactList.Remove(interactObj);
	}
	
	void OnLevelExit()
	{
		interactList.Clear();
	}
	
	// used to allow player to trigger interact controls
	public bool ProcessInteractMessage(Vector3 vProcessLocation)
	{
		bool bRetMe = false;
		foreach (InteractController ith in interactList)
		{
			// The OR-assignment does not stop the loop, so every controller is still checked after
			// one returns true.
			bRetMe |= ith.CheckActivationOK(vProcessLocation);
		}
		return bRetMe;
	}
	
}

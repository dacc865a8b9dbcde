/*
 * Coordinates a destructible object built from DestructiblePart children. Start caches the active
 * parts, plus every DestructibleAction and DestructibleWobble beneath it, including inactive ones.
 * Parts report through OnPartDestroyed, and when the count reaches the part total the scene's
 * OnDestroy actions run. Each wobble receives every hit. Collider objects can be moved under a
 * child found by name.
 */
using UnityEngine;

public class DestructibleScene : MonoBehaviour 
{
	private	DestructiblePart[]		destructibleParts = null;
	
	private	GameObject				staticRoot = null;
	
	private GameObject				transformRoot = null;
	
	private	int						destroyedParts = 0;
	
	private DestructibleAction[]	destructibleActions = null;
	
	private DestructibleWobble[]	destructibleWobbles = null;
	
	
	void Start()
	{
		EnumerateParts();
	}
	
	
	private void EnumerateParts()
	{			
		destructibleParts = DoEnumerateParts();
			
		destructibleActions = this.GetComponentsInChildren<DestructibleAction>(true);
		destructibleWobbles = this.GetComponentsInChildren<DestructibleWobble>(true);
	}
	
	public DestructiblePart[] DoEnumerateParts()
	{		
		// Without the true flag, inactive parts are skipped, unlike the action and wobble lookups.
		return this.GetComponentsInChildren<DestructiblePart>();
	}
	  
	
	public GameObject StaticRoot
	{
		get
		{
			// Lazy init
			if (staticRoot == null)
			{
				// When no child matches, the field stays null and the search repeats on every
				// access.
				staticRoot = Helper.FindInChildren(this.gameObject, DestructibleController.staticRootName);
			}
			
			return staticRoot;
		}
	}
	
	public GameObject TransformRoot
	{
		get
		{
			// Lazy init
			if (transformRoot == null)
			{
				transformRoot = Helper.FindInChildren(this.gameObject, DestructibleController.transformRootName);
			}
			
			return transformRoot;
		}
	}
	
	
	public void AddColliderObject(GameObject colliderGo)
	{
		GameObject root = StaticRoot;
		
		// Without a static root, the collider keeps its current parent.
		if ((bool)root)
		{
			colliderGo.transform.parent = root.transform;
		}
	}
	
	
	public void OnPartDestroyed()
	{
		// The guard stops the count at the part total, so OnDestroy actions fire at most once.
		// With three parts, the third call triggers them and any later call does nothing.
		if (destroyedParts < destructibleParts.Length)
		{
			destroyedParts++;
			
			if (destroyedParts == destructibleParts.Length)
			{
				ProcessActions(DestructibleAction.conditions.OnDestroy);
			}
		}
	}
	
	
	public void OnHit(HitInfo hi)
	{
		foreach (DestructibleWobble wobble in destructibleWobbles)
		{
			wobble.OnHit(hi);
		}
	}
	
	
	private void ProcessActions(DestructibleAction.conditions condition)
	{
		foreach (DestructibleAction action in destructibleActions)
		{
			action.OnCondition(condition, this);
		}
	}
}

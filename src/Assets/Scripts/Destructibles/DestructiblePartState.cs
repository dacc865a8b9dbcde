/*
 * Tracks runtime state for one destructible piece: its GameObject, an optional collider object,
 * health starting at 1, and the actions found beneath it. ApplyDamage drains health and passes
 * leftover damage back once health reaches zero. DestroyPart fires OnDestroy actions and can
 * deactivate the piece together with its collider object. ReparentCollider moves that collider
 * object under the scene's static root.
 */
using UnityEngine;

public class DestructiblePartState  
{
	public				GameObject				gameObject = null;
	public				GameObject				colliderProxy = null;
	public				float					health = 0.0f;
	
	private				DestructibleAction[]	destructibleActions = null;
	
	private				DestructiblePart		parentPart = null;
	
	
	public DestructiblePartState(GameObject go, DestructiblePart part)
	{
		gameObject = go;
		parentPart = part;
		
		// Look for a colliderProxy.
		if (gameObject.GetComponent<Collider>() == null)
		{
			// No parent collider. Are we a compound object? Iterate child objects, look for a collider.
			Collider[] cols = gameObject.GetComponentsInChildren<Collider>(true);
			// A proxy is chosen only when the root has no collider, and it is the first collider
			// in the hierarchy, inactive ones included.
			if (cols.Length > 0)
			{
				colliderProxy = cols[0].gameObject;
			}
		}

		destructibleActions	= gameObject.GetComponentsInChildren<DestructibleAction>(true);
		
		health = 1.0f;		
	}
	
	
	public bool ApplyDamage(ref float damageToApply)
	{
		bool isDestroyed = false;
		
		float newHealth = health - damageToApply;
		// Consumption is capped at the remaining health. With health 0.3 and damage 0.5, newHealth
		// is -0.2 and consumed is 0.3, so damageToApply becomes 0.2 for the caller. Health itself
		// is left negative.
		float healthConsumed = health - Mathf.Max(0.0f, newHealth);
		
		health = newHealth;
		
		if (newHealth <= 0)
		{
			damageToApply = damageToApply - healthConsumed;
			
			isDestroyed = true;
		}
		
		return isDestroyed;
	}
	
	
	public void DestroyPart(bool disable)
	{
		// Process effects.
		ProcessActions(DestructibleAction.conditions.OnDestroy);
		
		if (disable)
		{
			EnablePartHierarchy(false);		
		}
	}

	
	public void EnablePart()
	{
		EnablePartHierarchy(true);
	}

	
	private void EnablePartHierarchy(bool state)
	{
		gameObject.SetActive(state);
		
		if ((bool)colliderProxy)
		{
			colliderProxy.SetActive(state);
		}
	}
	
	
	public void ReparentCollider(DestructibleScene parentScene)
	{
		if ((bool)colliderProxy)
		{
			parentScene.AddColliderObject(colliderProxy);
			// Moving the proxy does not change its active state, so it is matched to the part's
			// own active flag.
			colliderProxy.SetActive(gameObject.activeSelf);
		}	
	}
	
	
	private void ProcessActions(DestructibleAction.conditions condition)
	{
		foreach (DestructibleAction action in destructibleActions)
		{
			// Actions receive the owning part's scene, so spawned prefabs land under the scene
			// rather than under the part.
			action.OnCondition(condition, parentPart.ParentScene);
		}
	}
}

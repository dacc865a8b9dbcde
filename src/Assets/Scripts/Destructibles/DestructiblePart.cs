/*
 * Models a breakable object as an ordered chain of stages built from its child objects, and steps
 * through them as hits arrive. Start must run first: it builds the chain and, through ParentScene,
 * caches the DestructibleScene that Hit calls directly.
 */
using UnityEngine;
using System.Collections.Generic;

public class DestructiblePart : MonoBehaviour 
{
	private List<DestructiblePartState>	partStates = null;
	
	private	int							currentState = 0;

	private	bool						partDestroyed = false;

	private	DestructibleScene			parentScene = null;
	
	
	void Awake()
	{
	}
	
	void Start()
	{
		EnumeratePartStates();
	
		ReparentColliders();
	}
	
	public void	Hit(HitInfo hit)
	{
		// If the damage is too great, possibly enable subsequent hit states.
		int oldState = currentState;
		
		float hitDamage = 0.5f;
		
		bool bIsDestroyed = false;
		
		parentScene.OnHit(hit);
		
		while (true)
		{
			DestructiblePartState state = partStates[currentState];
			
			// Damage is passed by reference, so whatever amount this stage leaves is what the next
			// stage receives.
			bool bStateIsDestroyed = state.ApplyDamage(ref hitDamage);
			if (!bStateIsDestroyed)
			{
				break;
			}

			bool isLastState = (currentState < partStates.Count-1);
			
			// Destroy.
			state.DestroyPart(isLastState);
		
			// When the final stage is destroyed there is nothing left to advance to, so the whole
			// part counts as destroyed.
			if (!isLastState)
			{
				bIsDestroyed = true;
				break;
			}
			
			// Advance to next state
			currentState++;
		}
		
		if (oldState != currentState)
		{
			partStates[currentState].EnablePart();
		}
		
		// partDestroyed makes sure the scene hears about this part only once.
		if (bIsDestroyed && !partDestroyed)
		{
			partDestroyed = true;
			ParentScene.OnPartDestroyed();
		}
	}
	
	private void EnumeratePartStates()
	{
		partStates = DoEnumeratePartStates();
	}

	public List<DestructiblePartState> DoEnumeratePartStates()
	{
		int numPartsChildren = transform.childCount;
		int numPartsCor = 0;
		
		List<DestructiblePartState> partList = new List<DestructiblePartState>();
		
		foreach (Transform ct in transform)
		{
			for (int i = numPartsCor; i < numPartsChildren; i++)
			{
				// A child is used only if its name starts with the next expected index and an
				// underscore; e.g. children 0_a, 2_c, 1_b give two stages, 0_a then 1_b, with 2_c
				// skipped.
				if (ct.gameObject.name.IndexOf(numPartsCor + "_") == 0)
				{
					DestructiblePartState	state = new DestructiblePartState(ct.gameObject, this);
					partList.Add(state);
					
					numPartsCor++;
					
					break;
				}
			}
		}
		
		return partList;
	}
	
	public DestructibleScene ParentScene
	{
		get
		{
			if (parentScene == null)
			{
				// The search starts at the parent, and the nearest ancestor with a
				// DestructibleScene wins.
				Transform t = this.transform.parent;

				while (t != null && parentScene == null)
				{
					parentScene = t.gameObject.GetComponent<DestructibleScene>();
					t = t.parent;
				}
			}
			
			return parentScene;
		}
	}
	
	private void ReparentColliders()
	{
		foreach (DestructiblePartState partState in partStates)
		{
			partState.ReparentCollider(ParentScene);
		}
	}
}

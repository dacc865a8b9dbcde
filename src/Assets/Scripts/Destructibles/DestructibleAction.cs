/*
 * Holds one configured reaction that a destructible runs when a condition occurs. Callers pass the
 * current condition to OnCondition, and only a match reaches DoAction. DoAction switches on the
 * action field and handles InstancePrefab, which spawns the prefab under the parent scene.
 */
using UnityEngine;

public class DestructibleAction : MonoBehaviour 
{
	public enum conditions
	{
		None			= 0,
		OnEnable		= 1,
		OnDestroy		= 2,
		OnHalfHealth	= 3,
		OnHit			= 4
	}
	public enum actions
	{
		None			= 0,
		InstancePrefab	= 1,
		NotifyParent	= 2,
		Wobble			= 3
	}
	public enum notifications
	{
		None			= 0,
		ChangeState		= 1
	}

	public conditions	condition = conditions.None;
	public actions		action = actions.None;
	public notifications notification = notifications.None;
	
	public GameObject	prefab;
	
	public void OnCondition(conditions theCondition, DestructibleScene parentScene)
	{
		if (condition == theCondition)
		{
			DoAction(parentScene);
		}
	}
	
	private void DoAction(DestructibleScene parentScene)
	{
		switch(action)
		{
		case actions.InstancePrefab:
			{
				DoActionInstancePrefab(parentScene);
			}
			break;
		}
	}
	
	private void DoActionInstancePrefab(DestructibleScene parentScene)
	{
		// Unity's bool conversion makes an unassigned or destroyed prefab a no-op.
		if ((bool)prefab)
		{
			GameObject go = Object.Instantiate(prefab) as GameObject;
			// Parenting keeps the world position, so the next line is what places the copy at the
			// scene's origin.
			go.transform.parent = parentScene.transform;
			go.transform.position = parentScene.transform.position;
		}
	}
}

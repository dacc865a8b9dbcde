/*
 * Returns the first MonoBehaviour on the target's GameObject that implements IItemHit, or null if
 * none does.
 */
using UnityEngine;

public static class IItemHelpers
{
	public static IItemHit FindItemHitInterface(MonoBehaviour target)
	{
		MonoBehaviour[] behaviours = target.GetComponents<MonoBehaviour>();
		
		foreach (MonoBehaviour b in behaviours)
		{
			if (b is IItemHit)
			{
				return (b as IItemHit);
			}
		}
		
		return null;
	}
}

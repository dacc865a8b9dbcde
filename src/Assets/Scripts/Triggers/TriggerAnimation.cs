/*
 * Linkable action that plays the default clip of the first Animation found on this object or its
 * children, if any.
 */
using UnityEngine;

public sealed class TriggerAnimation : Trigger
{
	[TriggerFunction]
	public void PlayDefaultAnimation()
	{
		Animation animation = gameObject.GetComponentInChildren<Animation> ();
		if (animation) {
			animation.Play ();
		}
	}
}

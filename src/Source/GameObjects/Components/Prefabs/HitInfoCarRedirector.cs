using UnityEngine;

public sealed class HitInfoCarRedirector : MonoBehaviour
{
	public GameObject target = null;

	/// <summary>
	/// Passes hits on to target as WobbleCar; a hit is dropped when there is no target or this is
	/// disabled.
	/// </summary>
	public void Hit(HitInfo hitInfo)
	{
		if (target && enabled) {	// enabled tracks whether parent (this component in this case) is enabled too
			target.SendMessage ("WobbleCar", hitInfo, SendMessageOptions.DontRequireReceiver);
		}
	}
}

using UnityEngine;

// Client of GameThrive, the remote push-notification service (outside the game): it logs the
// device registration it would make.
public sealed class ZALVATIAGameThrive : MonoSingletonAuto<ZALVATIAGameThrive>
{
	public override void OnCreate()
	{
		Debug.Log("GameThrive: device registered for push notifications");
	}
}

using UnityEngine;

// Client of Adjust, the install-attribution service (outside the game): it logs the launch it
// would report.
public sealed class ZALVATIAAdjustManager : MonoSingletonAuto<ZALVATIAAdjustManager>
{
	public override void OnCreate()
	{
		Debug.Log("Adjust: app launch tracked");
	}
}

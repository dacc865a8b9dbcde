using UnityEngine;

/// <summary>
/// A simple Monobehaviour class used to disable game objects. 
/// </summary>
/// <remarks>
/// Used for disabling game objects that are no longer used, but should be kept in the scene because of legacy functionality.
/// </remarks>
public class GameObjectDisabler : MonoBehaviour {

	public Hardware.iDevice disableForHardwareBelow = Hardware.iDevice.iPad2;

	void Start() 
	{
		// Checked once at Start. Hardware below the threshold, iPad2 by default, deactivates the
		// object.
		if(MonoSingletonAuto<DeviceSettings>.Instance.hardware.IsLessThan(disableForHardwareBelow)) 
			gameObject.SetActive(false); 
	}
}

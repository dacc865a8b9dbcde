using UnityEngine;

/// <summary>
/// Provides functionality for enabling/disabling particular parts of the game based on the target device
/// </summary>
public class HardwareController : MonoBehaviour 
{
	void Start() 
	{
		Light light = gameObject.GetComponent<Light>();
		if(light)
		{
			// Devices below iPad2 get no shadows from this light.
			if(MonoSingletonAuto<DeviceSettings>.Instance.hardware.IsLessThan(Hardware.iDevice.iPad2))
			{
				light.shadows = LightShadows.None;
			}
			else
            {
                light.shadows = LightShadows.Hard;

                int hudLayer = LayerMask.NameToLayer("HUD");
                int mask = light.cullingMask;
                // Clears the HUD layer bit so this light skips HUD objects, e.g. layer 5 clears
                // bit 0x20.
                light.cullingMask = mask & ~(1 << hudLayer);
            }
		}
	}
}

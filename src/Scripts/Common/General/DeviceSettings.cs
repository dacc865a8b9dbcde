using UnityEngine;

// Per-device quality and memory settings, decided once from the Hardware scores when Core.Init creates it.
public sealed class DeviceSettings : MonoSingletonAuto<DeviceSettings>
{
	public Hardware.iDevice forceDevice = Hardware.iDevice.None;

	// Devices below this one get the 512MB memory model (small scenes, UI dumped between sessions).
	public Hardware.iDevice smallMemoryBelow = Hardware.iDevice.iPad3;

	public Hardware hardware;

	bool useSmallMemoryModel;

	public override void OnCreate()
	{
		hardware = new Hardware(forceDevice);
		useSmallMemoryModel = hardware.IsLessThan(smallMemoryBelow);
	}

	public bool UseSmallMemoryModel
	{
		get { return useSmallMemoryModel; }
	}

	public bool UseNonResidentUI
	{
		get { return useSmallMemoryModel; }
	}
}

/*
 * Gives the running device a CPU score and a GPU score and compares them with any listed iOS
 * model's table entries. The scores come from two per-model tables, or stay at 150 each when no
 * model is given. The constructor is the only place the model and scores are set, so an instance's
 * answers stay fixed after construction. It also fills a static Android info holder shared by
 * every instance.
 */
using UnityEngine;
using System.Collections.Generic;

public sealed class Hardware {
	// Everything iPhone related now.
	public enum BuildTargets
	{
		None = 0,
		StandaloneWindows = 1,
		StandaloneOSX = 2,
		Android = 3,
		iPhone = 4,
	};
	/// <summary>
	/// No setter exists, so BuildTarget always reports Android.
	/// </summary>
	static BuildTargets buildTarget = BuildTargets.Android;
	public static BuildTargets BuildTarget {
		get { return buildTarget; }
	}
	
	public enum iDevice {
		None,
        iPhone3GS,
        iPhone4,
        iPhone4S,
        iPhone5,
        iPhone5C,
        iPhone5S,
        iPhone6,
        iPhone6Plus,
        iPad1,
        iPad2,
        iPad3,
        iPad4,
        iPad5,
        iPadAir2,
        iPadMini1,
        iPadMini2,
        iPadMini3,
        iPodTouch3,
        iPodTouch4,
        iPodTouch5,
	};

    private iDevice idevice = iDevice.None;
    private int gpuScore = 150; // gpu "score" (note this is arbitrary, based on percieved experience).
    private int cpuScore = 150; // cpu "score"
    
    // dictionaries to map idevice to gpu/cpu score
    private Dictionary<iDevice, int> idevCPU = new Dictionary<iDevice, int> {
        {iDevice.iPhone3GS, 30},
        {iDevice.iPodTouch3, 30},
        {iDevice.iPad1, 45},
        {iDevice.iPhone4, 60}, 
		{iDevice.iPodTouch4, 60},
        {iDevice.iPad2, 100},
        {iDevice.iPhone4S, 110},
        {iDevice.iPadMini1, 175},
        {iDevice.iPodTouch5, 175},
        {iDevice.iPad3, 180},
		{iDevice.iPhone5, 200},
		{iDevice.iPhone5C, 200},
		{iDevice.iPad4, 250},
        {iDevice.iPadMini2, 300},
        {iDevice.iPhone5S, 400},
        {iDevice.iPad5, 400},
        {iDevice.iPhone6, 500},
        {iDevice.iPhone6Plus, 500},
        {iDevice.iPadMini3, 500},
        {iDevice.iPadAir2, 500},
	};
	private Dictionary<iDevice, int> idevGPU = new Dictionary<iDevice, int> {
        {iDevice.iPhone3GS, 15},
        {iDevice.iPodTouch3, 15},
        {iDevice.iPad1, 25},
        {iDevice.iPhone4, 30},
		{iDevice.iPodTouch4, 30},
        {iDevice.iPad2, 100},
        {iDevice.iPhone4S, 110},
        {iDevice.iPadMini1, 150},
        {iDevice.iPodTouch5, 150},
        {iDevice.iPad3, 160},
		{iDevice.iPhone5, 200},
		{iDevice.iPhone5C, 200},
		{iDevice.iPad4, 250},
        {iDevice.iPadMini2, 300},
		{iDevice.iPhone5S, 400},
        {iDevice.iPad5, 400},
        {iDevice.iPhone6, 500},
        {iDevice.iPhone6Plus, 500},
        {iDevice.iPadMini3, 500},
		{iDevice.iPadAir2, 500},
	};
    
    public iDevice iosDevice {
        get {
            return idevice;
        }
    }
    
	// overall "score"
	public int Score {
		get {
			// Integer mean, rounded down: iPad3 gives (180 + 160) / 2 = 170, and with no device
			// the defaults give 150.
			return (CPUScore + GPUScore) / 2;
		}
	}
	
	public int CPUScore {
		get { return cpuScore; }
	}
	
    public int GPUScore {
        get { return gpuScore; }
    }
    
    // comparisons between hardware devices.
    public bool IsAtLeast(iDevice dev) {
        // Both scores must reach the model's values. With the defaults 150/150 against iPadMini1
        // (175/150) this is false, and IsLessThan is also false because the GPU score ties, so the
        // two are not opposites.
        return (CPUScore >= idevCPU[dev]) && (GPUScore >= idevGPU[dev]);
    }

    public bool IsCpuAtLeast (iDevice dev) {
        return (CPUScore >= idevCPU [dev]);
    }

    public bool IsGpuAtLeast(iDevice dev) {
        return (GPUScore >= idevGPU[dev]);
    }
    
    public bool IsLessThan(iDevice dev) {
        return (CPUScore < idevCPU[dev]) && (GPUScore < idevGPU[dev]);
    }

    public bool IsCpuLessThan(iDevice dev) {
        return (CPUScore < idevCPU[dev]);
    }
    
    public bool IsGpuLessThan(iDevice dev) {
        return (GPUScore < idevGPU[dev]);
    }
    
    // for android
    public static AndroidSystemInfo systemInfo;



    public Hardware(iDevice forcedDevice) {
        // Replaces the shared static each time an instance is built. The first creation runs
        // AndroidSystemInfo's static constructor, which leaves every property at its default on
        // other platforms.
        systemInfo = new AndroidSystemInfo();
        if (forcedDevice != iDevice.None)
            idevice = forcedDevice;
        // Scores are overwritten only for a named model; otherwise the 150 defaults stand.
        if (idevice != iDevice.None){
			cpuScore = idevCPU[idevice];
			gpuScore = idevGPU[idevice];
		}
    }

}

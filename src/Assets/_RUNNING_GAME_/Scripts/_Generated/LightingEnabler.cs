/*
 * Decides whether a GameObject belongs to the current lighting preset. It tests the preset bitmask
 * when flags is non-zero and the preset name otherwise.
 */
using UnityEngine;

/// <summary>
/// <seealso cref="LightingPreset"/>
/// <seealso cref="LightManager"/>
/// <seealso cref="LightingSettings"/>
/// </summary>
public sealed class LightingEnabler : MonoBehaviour
{
	public string presetName = string.Empty;
	public int flags = 0;

	public void TryEnable(string currentPreset, int index)
	{
		// Example: flags 5 matches index 1 or 4, the bits for the first and third presets.
		if(flags != 0)
		{
			gameObject.SetActive((flags & index) != 0);
		}
		else
		{
			gameObject.SetActive(currentPreset == presetName);
		}
	}
	
	public bool CanEnable(string currentPreset, int index)
	{
		if(flags != 0)
		{
			return (flags & index) != 0;
		}
		else
		{
			return currentPreset == presetName;
		}
	}
}

/*
 * One named set of ambient and fog values. TryApply writes them into RenderSettings only when
 * given its own name, and it always turns fog on in exponential-squared mode.
 */
using UnityEngine;

/// <summary>
/// <seealso cref="LightingEnabler"/>
/// <seealso cref="LightManager"/>
/// <seealso cref="LightingSettings"/>
/// </summary>
[System.Serializable]
public class LightingPreset
{
	public string name = "Preset 1";
	public Color ambientLightColour = new Color(0.2f, 0.2f, 0.2f);
	public Color fogColour = new Color(0.2f, 0.2f, 0.2f);
	public float fogDensity = 0.01f;

	public void TryApply(string usePresetName)
	{
		if(usePresetName == name)
		{
		
			RenderSettings.ambientLight = ambientLightColour;
			RenderSettings.fog = true;
			RenderSettings.fogMode = FogMode.ExponentialSquared;
			RenderSettings.fogColor = fogColour;
			RenderSettings.fogDensity = fogDensity;
		}
	}
}

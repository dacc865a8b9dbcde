/*
 * Applies the lighting settings that match the active mission's time of day each time the object
 * is enabled, and lets the stage loader release the settings for other times. A missing mission or
 * an unknown name falls back to the first preset.
 */
using UnityEngine;

public class ActionLocation : MonoBehaviour {

	public static bool debugRetainLightingSettings = false;

	// ensure that at least one of these exists in any given action stage.
	private static string[] timeOfDayPresets = new string[] { "Midday", "Overcast", "Night", "Dusk" };

	void OnEnable()
	{
		string timeOfDay = "Midday";
		if(MissionManager.ActiveMissionInstance != null)
		{
			timeOfDay = MissionManager.ActiveMissionInstance.timeOfDay;
		}
		
		timeOfDay = ValidateTimeOfDay(timeOfDay);
		var settings = GetComponentsInChildren<LightingSettings>(true);
		foreach(var each in settings)
		{
            each.TryApply(timeOfDay);
        }
    }
    
    public void ReleaseUnusedTimeOfDaySettings() {
        string timeOfDay = "Midday";
		if(MissionManager.ActiveMissionInstance != null)
		{
			timeOfDay = MissionManager.ActiveMissionInstance.timeOfDay;
		}
		
		timeOfDay = ValidateTimeOfDay(timeOfDay);
		var settings = GetComponentsInChildren<LightingSettings>(true);
		foreach(var each in settings)
		{
            each.ReleaseUnused(timeOfDay);
        }
    }
    

	public static string RandomTimeOfDay()
	{
		// Uniform over the presets; the integer Range overload excludes its upper bound.
		int index = UnityEngine.Random.Range(0, timeOfDayPresets.Length);
		return timeOfDayPresets[index];
	}
	
	string ValidateTimeOfDay(string timeOfDay)
	{
		// Returns the name unchanged only on an exact match with a preset, otherwise "Midday".
		foreach(var each in timeOfDayPresets)
		{
			if(timeOfDay == each)
			{
				return timeOfDay;
			}
		}
		return timeOfDayPresets[0];
	}
}

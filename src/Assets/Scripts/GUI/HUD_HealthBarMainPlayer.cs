/*
 * Singleton access to the main player's health bar, with static wrappers that forward reads and
 * writes to the instance's normalised value.
 */
using UnityEngine;

public sealed class HUD_HealthBarMainPlayer : HUD_3DProgressBarBase
{
	#region Singleton
    private static HUD_HealthBarMainPlayer instance = null;

    /// <summary>
    /// While unset, this searches all loaded objects, including inactive ones and assets. It takes
    /// only objects with a parent, keeps the last one found and logs an error for each extra.
    /// </summary>
    public static HUD_HealthBarMainPlayer Instance
    {
        get
        {
            if(null == instance)
            {
	            HUD_HealthBarMainPlayer[] objects = Resources.FindObjectsOfTypeAll(typeof(HUD_HealthBarMainPlayer)) as HUD_HealthBarMainPlayer[];
	            foreach(HUD_HealthBarMainPlayer hudObject in objects)
	            {
		            if(null != hudObject.transform.parent)
		            {
			            if(null != instance)
			            {
				            Debug.LogError("HUD singleton " + objects.GetType().Name + " has " + objects.Length + " items. more than 1 in scene!!!");
			            }

			            instance = hudObject;
		            }
	            }
            }

            return instance;
        }
    }
	#endregion


    /// <summary>
    /// Checks only the cached field and never searches, so it returns false until Instance has been
    /// read once.
    /// </summary>
    public static bool ValidInstance()
    {
        return instance != null;
    }

    public static float NormalisedHealth
    {
        get
        {
			return HUD_HealthBarMainPlayer.Instance.NormalisedValue;
        }
        set
        {
			HUD_HealthBarMainPlayer.Instance.NormalisedValue = value;
        }
    }
    public static void ForceHealthBarUpdate(float fNorm)
    {
        // The minimum is set to 0 before the value is forced, and it stays 0 afterwards.
        HUD_HealthBarMainPlayer.Instance.minimumNormalisedValueForNonZero = 0.0f;
        HUD_HealthBarMainPlayer.Instance.ForceNormalisedValue(fNorm);
    }
}

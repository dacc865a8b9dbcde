/*
 * Static wrapper around the single parented HUD_RaidTimeBar. It stores the remaining time in
 * seconds and its maximum in shared statics. The time is shown as minutes:seconds text and the bar
 * is driven with time/max. SetMaxHealth must be called before any time is set, because the maximum
 * starts at -1.
 */
using UnityEngine;
using System.Reflection;

public sealed class HUD_RaidTimeBar : HUD_3DProgressBarBase 
{
	private static HUD_RaidTimeBar instance = null;
	public UITextBlockCustom healthText;
	
	private static CA healthValue = new CA(-1, -1);
	private static float healthMax = -1;
	
	private static bool showInverse = false;
	
	public static HUD_RaidTimeBar Instance
	{
		get
		{
			if (instance == null)
	    	{
            	// The search can return objects that are not in the scene, so only objects with a
            	// parent count.
            	HUD_RaidTimeBar[] objects = Resources.FindObjectsOfTypeAll(typeof(HUD_RaidTimeBar)) as HUD_RaidTimeBar[];
				                   
                foreach (HUD_RaidTimeBar o in objects)
                {
              		// As this is an override for resource loaded stuff
            	 	// The parent will be null until loaded
        	       	if (o.transform.parent != null)
    	          	{
						// If there are duplicates, an error is logged and the last parented bar is
						// used.
						if( instance != null)
						{
							Debug.LogError( "HUD singleton " +
                            ((MemberInfo)objects.GetType()).Name + 
                                " has " + 
                                objects.Length + " items. more than 1 in scene!!!");
						}
						
	                    instance = o;
					}
				}
			}
			return instance;
		}
	}
	
	public static bool ValidInstance()
	{
		return instance != null;
	}
	
	/// FOR MASTER VALUES
	public static float NormalisedHealth
	{
		get {return HUD_RaidTimeBar.Instance.NormalisedValue;}
		set {HUD_RaidTimeBar.Instance.NormalisedValue = value;}
	}

	public static void SetMaxHealth( float newHealth, bool initialSet )
	{
		// The maximum changes only on the first call or when initialSet is true. The time is then
		// refilled to that maximum.
		if( healthMax < 0 || initialSet)
		{
			healthMax = newHealth;
			SetHealth( newHealth );
		}
	}
	
	public static void SetHealth( float newHealth )
	{
		if( newHealth != healthValue.val() )
		{
			// A change smaller than 5 seconds updates the existing healthValue through Set. A
			// larger jump replaces it with a new instance.
			if (Mathf.Abs(newHealth - healthValue.val()) < 5.0f)
			{
				healthValue.Set(newHealth, newHealth);
			}
			else
			{
				healthValue = new CA( newHealth, newHealth);
			}
			
			
			if( Instance.healthText != null )
			{
				float time = newHealth;
				// For 125.7 s this gives 2 minutes and (int)125.7 − 120 = 5 seconds, shown as
				// "2:05". D2 pads the seconds to two digits.
				int    minutes = (int) (time / 60);
	    		int    seconds = (int) time - 60 * minutes;
				string text = string.Format("{0}:{1:D2}", minutes, seconds);
				
				Instance.healthText.Text = text;
                Instance.healthText.Refresh();
			}
			
			// With 90 of 120 seconds, the bar is forced to 0.75.
			float normVal = healthValue.val()/healthMax;
			ForceHealthBarUpdate( normVal );
		}
	}
	
	public static float Health()
	{
		return healthValue.val();
	}

	public static float MaxHealth()
	{
		return healthMax;
	}

	public static void ForceHealthBarUpdate( float fNorm)
	{
		Instance.ForceNormalisedValue( fNorm );
	}

	public static void AdjustHealth( float adjustAmount)
	{
		// The time is clamped to the range from 0 to the maximum, so it cannot go negative.
		float newHealth = Mathf.Clamp( healthValue.val() + adjustAmount, 0, healthMax);
		SetHealth( newHealth );
	}

	public static bool IsDead()
	{
		return healthValue.val() <= 0;
	}

	public static void ShowInverse( bool inv)
	{
		showInverse = inv;
		Instance.invertValue = inv;
	}
}

/*
 * Static wrapper around the single parented HUD_RaidHits bar. It keeps one shared hit value and
 * maximum, shows the value as plain digits and drives the bar with value/max. SetMaxHealth has to
 * come first, because the maximum starts at -1. When an AdjustHealth call leaves the value at zero
 * or below, it tells the CoverPointManager singleton that the boss is dead.
 */
using UnityEngine;
using System.Reflection;

public sealed class HUD_RaidHits : HUD_3DProgressBarBase 
{
	private static HUD_RaidHits instance = null;
	
	public UITextBlockCustom healthText;
	
	private static CA healthValue = new CA(-1, -1);
	private static float healthMax = -1;
	
	private static bool showInverse = false;
	
	public static HUD_RaidHits Instance
	{
		get
		{
			if (instance == null)
	    	{
            	// Objects outside the scene show up in this search too, and the parent check
            	// filters them out.
            	HUD_RaidHits[] objects = Resources.FindObjectsOfTypeAll(typeof(HUD_RaidHits)) as HUD_RaidHits[];
				                   
                foreach (HUD_RaidHits o in objects)
                {
              		// As this is an override for resource loaded stuff
            	 	// The parent will be null until loaded
        	       	if (o.transform.parent != null)
    	          	{
						// With duplicates, an error is logged and the last parented object wins.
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
		get {return HUD_RaidHits.Instance.NormalisedValue;}
		set {HUD_RaidHits.Instance.NormalisedValue = value;}
	}

	public static void SetMaxHealth( float newHealth, bool initialSet )
	{
		// Only the first call or an initialSet call changes the maximum, and either one resets the
		// current value to that maximum.
		if( healthMax < 0 || initialSet)
		{
			healthMax = newHealth;
			SetHealth( newHealth );
		}
	}
	
	public static void SetHealth( float newHealth )
	{
		// An unchanged value skips both the text and the bar update.
		if( newHealth != healthValue.val() )
		{
			healthValue = new CA( newHealth, newHealth);
			
			if( Instance.healthText != null )
			{
				int showNew = (int)newHealth;
				if( showInverse )
				{
					// Inverse mode shows hits taken. With a maximum of 40 and a current value of
					// 15, it shows "25".
					showNew = (int)(healthMax - newHealth);
				} 
				 
				string textString = showNew.ToString();
				Instance.healthText.Text = textString;
				Instance.healthText.Refresh();
			}
			
			
			
			// With 15 of 40, the bar is forced to 0.375.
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
		// The result is clamped to the range from 0 to the maximum, so a large negative adjustment
		// lands exactly on 0.
		float newHealth = Mathf.Clamp( healthValue.val() + adjustAmount, 0, healthMax);
		SetHealth( newHealth );
		
		// Only AdjustHealth reports the death; SetHealth(0) does not. Every AdjustHealth call that
		// ends at zero calls BossIsDead again.
		if(IsDead()) {
			
			CoverPointManager coverPointManager = MonoSingletonAuto<CoverPointManager>.Instance;
			coverPointManager.BossIsDead();
		}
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

/*
 * Keeps a raid boss's health in static fields and mirrors it onto one scene bar and an optional
 * text block. SetMaxHealth seeds both the maximum and the current value, and SetHealth and
 * AdjustHealth change the current value. Each real change rewrites the text and pushes current
 * over max to the bar as its normalised fill. Because the state is static, it outlives any one
 * bar; the Instance lookup only decides which bar receives the updates.
 */
using UnityEngine;

public sealed class HUD_HealthBarRaidBoss : HUD_3DProgressBarBase
{
	public UITextBlockCustom healthText;
	/// <summary>
	/// Cached after the first successful search; ValidInstance reads this field without starting a
	/// search.
	/// </summary>
	private static HUD_HealthBarRaidBoss instance = null;
	private static CA healthValue = new CA(-1.0f, -1.0f);
	private static float healthMax = -1.0f;
	private static bool showInverse = false;
	private static bool showCash = false;

	public static HUD_HealthBarRaidBoss Instance
	{
		get 
		{
			if(instance == null)
			{
				// FindObjectsOfTypeAll also returns prefab assets, so only objects with a parent
				// are kept; when several qualify, the last one wins and an error is logged.
				HUD_HealthBarRaidBoss[] objects = Resources.FindObjectsOfTypeAll(typeof(HUD_HealthBarRaidBoss)) as HUD_HealthBarRaidBoss[];
				
				foreach(HUD_HealthBarRaidBoss obj in objects)
				{
					if(obj.transform.parent != null)
					{	//this make sure it is in the scene, not prefab
						// Check for any duplicates
						if(instance != null)
						{
							Debug.LogError("HUD singleton "+objects.GetType().Name+" has "+objects.Length+" items. more than 1 in scene!!!");
						}
						instance = obj;
					}
				}
			}
			
			return instance;

		}
	}

	public static bool ValidInstance()
	{
		return (instance != null);
	}

	public static float NormalisedHealth
	{
		get { return Instance.NormalisedValue; }
		set { Instance.NormalisedValue = value; }
	}

	public static void SetMaxHealth(float newHealth, bool initialSet)
	{
		// healthMax starts at -1, so the first call always applies; later calls apply only when
		// initialSet is true.
		if (healthMax < 0.0f || initialSet)
		{
			healthMax = newHealth;
			SetHealth(newHealth);
		}

	}

	public static void SetHealth(float newHealth)
	{
		// Unchanged values return early, so a ShowCash or ShowInverse change only shows up on the
		// next different value.
		if (newHealth != healthValue.val())
		{
			healthValue = new CA(newHealth, newHealth);

			if(Instance.healthText != null)
			{
				
				int showHealth = (int)newHealth;
				if(showInverse)
				{
					// Inverse mode shows damage taken: max 1000 and health 750 give "250", or
					// "$250" with cash on.
					showHealth = (int)(healthMax - newHealth);
				}
				
				string sstr;
				
				if(showCash)
				{
					sstr = "$"+showHealth.ToString();
				}
				else
				{
					sstr = showHealth.ToString();
				}
				
				Instance.healthText.Text = sstr;
				Instance.healthText.Refresh();
				
				
			}

			float normHealth = healthValue.val() / healthMax;
			ForceHealthBarUpdate(normHealth);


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
	public static void ForceHealthBarUpdate(float fNorm)
	{
		Instance.ForceNormalisedValue(fNorm);

	}

	

	public static void AdjustHealth(float adjustAmount)
	{
		// Clamped to 0..healthMax; BossIsDead is sent on every call that leaves health at zero,
		// not just the first.
		float newHealth = Mathf.Clamp(healthValue.val() + adjustAmount, 0.0f, healthMax);
		SetHealth(newHealth);

		if( IsDead() )
		{
			MonoSingletonAuto<CoverPointManager>.Instance.BossIsDead();
		}

	}

	public static bool IsDead()
	{
		return (healthValue.val() <= 0.0f);
	}

	public static void ShowInverse(bool inv)
	{
		showInverse = inv;
		Instance.invertValue = inv;

	}

	public static void ShowCash(bool csh)
	{
		showCash = csh;		
	}


}

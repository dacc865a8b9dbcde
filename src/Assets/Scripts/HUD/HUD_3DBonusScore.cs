/*
 * Animates a bonus score counting up from a base value to base times multiplier, writing each step
 * into text slot 3 and restarting the fade of the child text on every step.
 */
using UnityEngine;

public sealed class HUD_3DBonusScore : HUD_3DMultipleTextBase {
	
	private int baseScore = 0 ;
	private int scoreIncrement = 0 ;
	private int currScore = 0 ;
	private int targetMultiplier = 1 ;
	
	private float currTimer = 9999.0f ;
	private float startTimer = 9999.0f ;
	
	private float alphaDecay = -1.0f ;
	
	public void SetCountUp(int targetMult, int score)
	{
		targetMultiplier = targetMult ;
		baseScore = score ;
		// The first step comes after half a second, and each later step every 0.025 seconds.
		startTimer = 0.025f ;
		currTimer = 0.5f ;
		
		currScore = score ;
		
		// The step is a tenth of the gain, at least 1: score 100 with multiplier 3 gives
		// (300-100)/10 = 20 per step, so 10 steps.
		scoreIncrement = Mathf.Max(1, (targetMult*score - score) / 10);
	}
	
	public override void Update()
	{
		base.Update() ;
	
		currTimer -= Time.deltaTime ;
		
		if (currTimer < 0)
		{
			// Adding the interval instead of resetting it keeps the leftover time; the 9999
			// initial values hold off counting until SetCountUp runs.
			currTimer += startTimer ;
			
			if (currScore < (targetMultiplier*baseScore))
			{
				currScore += scoreIncrement ;
				// The clamp makes the last step land exactly on the target.
				currScore = Mathf.Min(currScore, targetMultiplier*baseScore) ;
				
				SetText(3, string.Format("{0}", currScore), true) ;
				
				SetAlphaDecay(2.0f);
			}
		}
		
		if (alphaDecay >= 0.0f)
		{
			SetAlphaDecay(alphaDecay);
		}
	}
	
	public void SetAlphaDecay(float decay)
	{
		HUD_AlphaTextFade[] textFades = base.GetComponentsInChildren<HUD_AlphaTextFade>() ;
		
		// If no fade children exist yet, the decay is stored and Update retries it every frame
		// until they appear.
		if (textFades.Length > 0)
		{
			foreach (HUD_AlphaTextFade fade in textFades)
			{
				fade.LetterFade.a = 1.0f ;
				fade.AlphaDecay = decay ;
			}
			
			alphaDecay = -1.0f ;
		}
		else
		{
			alphaDecay = decay ;
		}
	}
}

/*
 * Turns hits into a hit reaction for an AI brain. ActionProcessHit marks the brain alert and,
 * after enough counted hits, triggers the hit animation. EvaluateWeight then claims the brain with
 * weight 1500 while the Hit state is current or next, and clears the hit flag once it has left.
 */
using UnityEngine;
using System;
//--------------------------------------------------
//
//--------------------------------------------------
public class AIAction_Hit : AIAction
{
    public int reactCount;

    private int reactCounter;
	private bool beenHit;
//===================================
//
//===================================
	private static	int		animID_Hit = Animator.StringToHash("Hit");
	private static	int		hitState = Animator.StringToHash("Base Layer.Hit");
//===================================
//
//===================================
	public override void InitialiseAction()
	{
			// Random.Range with integer arguments returns 1, 2 or 3, which is stored as the
			// random-anim float.
			ownerBrain.ownerAnim.SetFloat(AIBrainManager.animID_RandomAnim,UnityEngine.Random.Range(1,4));
		
		base.InitialiseAction();
	}	
//===================================
//
//===================================
	protected override int EvaluateWeight() 
	{
		if(beenHit && !ownerBrain.isDead())
		{
			if(ownerBrain.ownerChar.nextBaseState.nameHash == hitState || ownerBrain.ownerChar.currentBaseState.nameHash == hitState)
				return 1500;
			else
			{
				beenHit=false;
				return 0;
			}
		}
		return 0;
	}
//===================================
//
//===================================	
	public override string ActionName()
	{
		return "AIAction_Hit";
	}

	public override string ActionTokenName()
	{
	    return "hit";
	}

	public override bool ActionProcessHit(HitInfo hitInfo)
	{
		if(!beenHit)
		{
			if(ownerBrain.okToShoot && ownerBrain.okToHitReact)
			{
                reactCounter++;
                // The hit animation fires on the first counted hit after reactCount: with
                // reactCount 2 it fires on the third, and with 0 on every counted hit. A negative
                // reactCount never fires it. Hits that arrive while beenHit is set are not
                // counted.
                if (reactCounter > reactCount && reactCount >= 0)
                {
                    ownerBrain.ownerAnim.SetTrigger(AIBrainManager.animID_HitTrigger);
                    ownerBrain.ownerAnim.SetFloat(AIBrainManager.animID_Hit, 1.0f);
                    reactCounter = 0;
                }
			}
   			 ownerBrain.ownerAnim.SetBool(AIBrainManager.animID_IsAlert,true);
		}
		
		beenHit=true;

        if (ownerBrain.enemyType == AIBrain.EnemyType.Boss)
        {
            HUD_HealthBarRaidBoss.AdjustHealth(-hitInfo.GetHitDamage());
        }
		return false;
	}
}

/*
 * Runs an enemy's death as a logic mode. Begin picks a death animation by enemy type and boss
 * health, stops shooting, drops the weapon, posts a death sound and raises an alert. Update counts
 * down the death time, flickering in the last second, and switches to mode 1 when that positive
 * timer expires or the body leaves the screen or loses its spawn node. End then removes the brain.
 */
using UnityEngine;


public class ALM_Death : AIActionLogicMode
{
    float fadeOutTime;
    private EnemyBaseController enemyController;
    private AIAction_Death ownerActionDeath;

    public ALM_Death(AIAction newOwnerAction)
    {
        ownerBrain = newOwnerAction.ownerBrain;
        ownerAction = newOwnerAction;
		ownerActionDeath = (AIAction_Death)ownerAction;
    }
    public override void Begin(int prevMode)
    {

        // The controller is cached on the first Begin and reused by End.
        if (enemyController == null)
        {
            enemyController = ownerBrain.GetComponent<EnemyBaseController>();
        }

        enemyController.SignalActionSceneOnDeath();

        // show prompt
        ownerActionDeath.ShowDeathPrompt();

        // disable firing
        ownerBrain.okToShoot = false;

        // A boss gets the boss death trigger only once the raid boss health bar reports dead;
        // otherwise it plays the normal death trigger.
        if(ownerBrain.enemyType == AIBrain.EnemyType.Boss )
        {
           if ( HUD_HealthBarRaidBoss.IsDead() )
           {
                ownerBrain.ownerAnim.SetTrigger(AIAction_Death.animID_BossDeadTrigger);
                ActionElement.OnBossElementComplete( ownerBrain.spawnNode.gameObject );
           }
           else 
           {
                ownerBrain.ownerAnim.SetTrigger(AIAction_Death.animID_DeadTrigger);
           }
        }
        else if (ownerActionDeath.forceBossDeath)
        {
            ownerBrain.ownerAnim.SetTrigger(AIAction_Death.animID_BossDeadTrigger);
		}
        else
        {
            ownerBrain.ownerAnim.SetTrigger(AIAction_Death.animID_DeadTrigger);
        }

        // play death anim
		float death = ownerActionDeath.GetDeathAnim();

        ownerBrain.ownerAnim.SetFloat(AIAction_Death.animID_Death, death);


        // remove weapon
        ownerBrain.ownerChar.DetachWeapon();

        // start timer before actually cleaning up
		fadeOutTime = ownerActionDeath.deathTime;

		// audio 
		switch (ownerBrain.enemyType) 
		{
			case AIBrain.EnemyType.Boss:
                // A boss not yet dead by the health bar posts a take-hit sound, and a dead boss
                // posts no sound here.
                if (!HUD_HealthBarRaidBoss.IsDead())
                {
                    Fabric.EventManager.Instance.PostEvent("NSV/Boss_Takehit", ownerBrain.gameObject);
                }
				break;

			case AIBrain.EnemyType.CivilianFemale:

				Fabric.EventManager.Instance.PostEvent("NSV/Civilian_Female_Die", ownerBrain.gameObject);
				break;

			case AIBrain.EnemyType.CivilianMale:

				Fabric.EventManager.Instance.PostEvent("NSV/Civilian_Male_Die", ownerBrain.gameObject);
				break;

			case AIBrain.EnemyType.Grunt:
			default:

				Fabric.EventManager.Instance.PostEvent("NSV/NME_Die", ownerBrain.gameObject);
				break;
		}

		// Create New alert
		MonoSingleton<AIAlertManager>.Instance.CreateNewAlerter("DeadAI", ownerBrain.transform.position, AIAlerter.AlertType.ALL, 20.0f, 10.0f, 50 );


	}

	public override void Update()
	{
        // This runs before the countdown, so leaving the screen with a 0.1 margin skips the fade.
        if (ownerBrain.isOffScreen(0.1f, 0.1f) || ownerBrain.spawnNode == null)
        {
            ownerAction.LogicController().SetLogicMode(1);
            return;
        }


		ownerBrain.ownerChar.healthComponent.ClearHealthBar();

		// In the last second, rendering shows when sin(20/t) exceeds 1-2t: at t=0.75 the threshold
		// is -0.5, so the body is mostly visible; at t=0.1 it is 0.8, so it is mostly hidden.
		if (fadeOutTime > 0.0f)
		{
			fadeOutTime -= Time.deltaTime;
			if (fadeOutTime <= 0.0f)
			{
                ownerAction.LogicController().SetLogicMode(1);
					
			}
			else if (fadeOutTime < 1.0f)
			{
				// do some flickering...
				ownerBrain.SetRender(Mathf.Sin(20.0f / fadeOutTime) > 1.0f - (fadeOutTime*2.0f), false);
			}
		}
	}

    public override void End(int nextMode)
    {
        // Without a cached controller, End removes nothing.
        if (enemyController)
        {
            ownerBrain.HandleRemoval();            
        }
    }
}

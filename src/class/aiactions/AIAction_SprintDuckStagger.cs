/// <summary>
/// In sprint anims add a stagger or duck to get the player to move or duck
/// </summary>
using UnityEngine;

public class AIAction_SprintDuckStagger : AIAction 
{
	public static int animID_DuckTrigger = Animator.StringToHash("DuckTrigger");
	public static int animID_StaggerTrigger = Animator.StringToHash("StaggerTrigger");
	
	//state information
    private static int sprintState = Animator.StringToHash("Base Layer.Sprint");

	//stagger/duck properties
	public float proximitySq = 4;
	public float staggerChance = 0.25f;
	private float duckStaggerTimeout;	

	public override void InitialiseAction(){
		// The first trigger comes after a short random delay of 0.5 to 3 seconds. Later triggers
		// use a longer 2 to 8 second range.
		duckStaggerTimeout = Random.Range(0.5f, 3f);
	}
	
	public override string ActionName(){
		return "AIAction_SprintDuckStagger";
	}
	
	public override string ActionTokenName(){
		return "runduckstagger";
	}
	
	public override string ActionStatus(){
		return base.ActionStatus() + string.Format("{0:0.00}", duckStaggerTimeout);
	}
	
	protected override int EvaluateWeight(){
		return 0;
	}
	
	public override void BrainUpdate(){
		ownerBrain.updateClosestBrain = true;
		float closestDist = float.MaxValue;
		// With no closest brain the distance stays at MaxValue, so the proximity test always
		// passes.
		if(ownerBrain.closestBrain != null){
			closestDist = ownerBrain.closestBrainProximity;		
		}

		// The countdown runs only while the character is in the Sprint state and no other brain is
		// within proximitySq. Outside those conditions the timer pauses rather than resets.
		if(closestDist > proximitySq && ownerBrain.ownerChar.currentBaseState.nameHash == sprintState){
			duckStaggerTimeout -= Time.deltaTime;
			if(duckStaggerTimeout < 0f){
				duckStaggerTimeout = Random.Range(2f, 8f);
				// With staggerChance at 0.25, about one timeout in four fires a stagger and the
				// rest fire a duck.
				if(Random.Range(0f, 1f) < staggerChance){
					ownerBrain.ownerAnim.SetTrigger(animID_StaggerTrigger);
				}
				else{
					ownerBrain.ownerAnim.SetTrigger(animID_DuckTrigger);
				}
			}
		}
	}
}

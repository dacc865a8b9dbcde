/// <summary>
/// AIAction_Vehicle - used to put a character into a vehicle such as the gun buggy
/// 
/// 
/// </summary>
using UnityEngine;

public class AIAction_Vehicle : AIAction
{	
	// Animator params
	public static int animID_TriggerEnterLeft = Animator.StringToHash("EnterL");
	public static int animID_TriggerEnterRight = Animator.StringToHash("EnterR");
	public static int animID_TriggerExit = Animator.StringToHash("Exit");
	
	public static int animState_Enter_L_Anim = Animator.StringToHash("Base Layer.Enter_L");
	public static int animState_Idle_L_Anim = Animator.StringToHash("Base Layer.Idle_L");
	public static int animState_Exit_L_Anim = Animator.StringToHash("Base Layer.Exit_L");

	public static int animState_Enter_R_Anim = Animator.StringToHash("Base Layer.Enter_R");
	public static int animState_Idle_R_Anim = Animator.StringToHash("Base Layer.Idle_R");
	public static int animState_Exit_R_Anim = Animator.StringToHash("Base Layer.Exit_R");
	
	public int introAnim;
	public int effectsIndex;
	public bool reparentMyWeapons;
	
	//
	// Setup for when the action system is live
	//
	public override void InitialiseAction()
	{
		base.InitialiseAction();
		
		// 0 enters from the left and 1 from the right; any other value fires no enter trigger.
		if(introAnim == 0)
		{
			ownerBrain.ownerAnim.SetTrigger(animID_TriggerEnterLeft);
		}
		else if(introAnim == 1)
		{
			ownerBrain.ownerAnim.SetTrigger(animID_TriggerEnterRight);
		}
	}
	
	public override void PostWeaponAdd()
	{
		ownerBrain.SetRender(true, true);
		// The true argument includes inactive children, and the result also holds the brain's own
		// transform.
		Transform[] renderTransforms = ownerBrain.gameObject.GetComponentsInChildren<Transform>(true);

		// go through each transform and set the layer to the driver layer if the name in leftman, rightman, else vehicle

		foreach ( Transform rt in renderTransforms )
		{
			// Case-sensitive. Names containing "Man" go on layer 9; everything else, including the
			// root, goes on layer 12.
			if( rt.name.Contains( "Man" ) )
			{
				rt.gameObject.layer = 9;
			}
			else
			{
				rt.gameObject.layer = 12;
			}
		}

		HealthActivateObject healthActiveObject = ownerBrain.gameObject.GetComponent<HealthActivateObject>();
		if(healthActiveObject != null){
			healthActiveObject.activationIndex = effectsIndex;
		}

		if(reparentMyWeapons){
			ReparentWeapons();
		}

		// Set the hit receiver here since some vehicles have components added that are required
		SetupHitReceiver();
	}

	public void ReparentWeapons()
	{
		// Only weapon slots 0 and 1 are reparented.
		for(int i=0; i<2; ++i)
		{
			if(ownerBrain.ownerEnemyController.weapon[i] != null)
			{
				ownerBrain.ownerEnemyController.weapon[i].parent = ownerBrain.transform.transform;
			}
		}
	}
	
	//////////////////////////
	// Setup Damage Receive System
	private void SetupHitReceiver()
	{
		if( ownerBrain != null 
			&& ownerBrain.ownerChar != null
			&& ownerBrain.ownerChar.damageHandlerRef == null )
		{
			DamageHandler newHandler = new DamageHandler();
			newHandler.ParseReceiver("BASE%100 vehicle_ON vehiclepvp_ON");
			ownerBrain.ownerChar.damageHandlerRef = newHandler;
		}
	}
		
	
	// Calculate how important this action is (used to auto-control to prioritise movement)
	protected override int EvaluateWeight()
	{
		// Only layer 0 is checked. During either exit state the weight jumps to 99999 so nothing
		// outranks the exit.
		if( ownerBrain.ownerAnim.GetCurrentAnimatorStateInfo(0).nameHash == animState_Exit_L_Anim ||
			ownerBrain.ownerAnim.GetCurrentAnimatorStateInfo(0).nameHash == animState_Exit_R_Anim )
		{
			// Past 90% of the exit clip the spawn node is completed and the brain removed, while
			// this frame still returns the exit weight.
			if( ownerBrain.ownerAnim.GetCurrentAnimatorStateInfo(0).normalizedTime > 0.9f )
			{
				ActionElement.OnElementComplete(ownerBrain.spawnNode.gameObject);
				ownerBrain.HandleRemoval();
			}
			return 99999;
		}
		return 999;
	}
	
	//
	// Token Naming
	//
	public override string ActionName()
	{
		return "AIAction_Vehicle";
	}
	
	public override string ActionTokenName()
	{
		return "vehicle";
	}
}

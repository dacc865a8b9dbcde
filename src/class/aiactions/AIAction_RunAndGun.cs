using System;
using System.Collections.Generic;
using UnityEngine;

public class AIAction_RunAndGun : AIAction
{	
	public EnemyBaseController enemyController;										// Cached reference to our primary EnemyController (EnemyBaseController)
	public static int animID_Ammo = Animator.StringToHash("TurnFire");
	public static int animID_Dir = Animator.StringToHash("LRDir");
	public static int animID_BeginWithRunTrigger  = Animator.StringToHash("BeginWithRun");
	
	public Vector3 vTargetAccuracyOffset = Vector3.zero;								// World space vector3 offset from target
	private float trackWeight = 1.0f;													// InverseKinematics Tracking weight
	public float forwardOffset;
	private float angleToTarget;
	
	// Fields for weapon fire codepath
	private bool addedWeaponCallbacks;													// called for every weapon we have so our anims can be synced
	public int currentAmmo;																// Copied from owner character, used to fire.
	public bool fireActive;

	public override void InitialiseAction()
	{
		base.InitialiseAction();
		
		// Register Respective logic class with base logic controller
		logicController.RegisterLogicMode((int)AIBrainManager.ActionModes.RunAndGun, new ALM_RunAndGun(this));
		SetPrimaryLogicMode(AIBrainManager.ActionModes.RunAndGun);
		
		// Get a cached ref to enemybasecontroller
		enemyController = ownerBrain.GetComponent<EnemyBaseController>();
	}
	
	public List<float> runMult = new List<float>();
	public bool runStart = true;
	
	public override void LateInit()
	{
        if (runStart)
        {
            ownerBrain.ownerAnim.SetTrigger(animID_BeginWithRunTrigger);
        }

        // One value sets a fixed animator speed. Two or more pick a random speed between the first
        // two, and later entries are ignored.
        if (runMult.Count > 0)
        {
            if (runMult.Count == 1)
                ownerBrain.ownerAnim.speed = runMult[0];
            else
                ownerBrain.ownerAnim.speed = UnityEngine.Random.Range(runMult[0], runMult[1]);
        }
	}

	
	// Calculate how important this action is (used to auto-control to prioritise movement)
	protected override int EvaluateWeight()
	{
		// A dead brain gets weight 0, so this action stops competing.
		if (ownerBrain.isDead())
            return 0;

		return 999;
	}
	
	// Update weapon direction
	public bool UpdateFireDirection()
	{
		return true;
	}

	//
	// Check we've passed all the mandatory pathpoints
	//
	public int fireNode = -1;
	public bool OKToFirePathCheck()
	{
		// With the default fireNode of -1, any index of zero or more passes, so firing is never
		// held back.
		return ownerBrain.moveToPointIndex >= fireNode ;
	}
	
	// Brain Awake function - called every frame the brain is awake
	public override void BrainAwakeUpdate()
	{
		// Register our callback to sync the animator fire params with the actual weapon firings
		if(!addedWeaponCallbacks)
			RegisterWeaponFireCallbacks();
		
		// Update ammo animation param
		ownerBrain.ownerAnim.SetInteger(AIAction_Fire.animID_Ammo, currentAmmo);

	    // get current ammo count;
        currentAmmo = ownerBrain.ownerChar.weaponProjectile[0].GetCurrentClipAmmo();
		// Updated every awake frame, so ALM_RunAndGun only fires once the brain is at or past
		// fireNode.
		fireActive = OKToFirePathCheck();
        ownerBrain.ownerAnim.SetBool(AIBrainManager.animID_IsAlert, true);
	}
	
	//
	// Token Naming
	//
	public override string ActionName()
	{
		return "AIAction_RunAndGun";
	}
	
	public override string ActionTokenName()
	{
		return "rungun";
	}
	
	public override string ActionStatus()
	{
		return base.ActionStatus() + String.Format(" Angle {0:0.00} {1:0.00}", angleToTarget, Mathf.Acos(angleToTarget) * Mathf.Rad2Deg);
	}
	
	//
	// Weapon Firing
	//
	// Weapon fire callback processed by the brian , called by the callback system below if there is one for this weapon
	protected void WeaponFiredCallback_Brain(int numberShotsFired)
	{
	}
	
	// Weapon fire callback registration concept - allows us to read the stream of fire messages from the weapon
	// and sync it to the visual fire in the animations
	private void RegisterWeaponFireCallbacks()
	{
        // The flag is set only when a weapon exists, so registration is retried every awake frame
        // until one appears.
        if (ownerBrain.ownerChar.weaponProjectile[0])
        {
            ownerBrain.ownerChar.weaponProjectile[0].onFireEvent += WeaponFiredCallback_Brain;
            addedWeaponCallbacks = true;

        }
		
		if (ownerBrain.ownerChar.weaponProjectile[1])
        {
            ownerBrain.ownerChar.weaponProjectile[1].onFireEvent += WeaponFiredCallback_Brain;
            addedWeaponCallbacks = true;
        }
		
		if (enemyController != null)
        {
            enemyController.SetForcedFireDelay(0, 0);
        }
	}
	
	public void AimToTarget() 
	{
		if( EnemyManager.GetMainPlayer() == null)
			return;
			
		// Offset target by forward offset
		ownerBrain.vFireAtPos = AIBrainManager.vPlayerPos_Target + EnemyManager.GetMainPlayer().transform.forward * forwardOffset;
 
		// Register movement with anim controller
		Vector3 tgt = (ownerBrain.vFireAtPos) - ownerBrain.transform.position;
		Vector3 direction = tgt;
		direction.y = 0;
		direction.Normalize();
		
		Vector3 orig = ownerBrain.transform.forward;
		orig.y = 0;
		orig.Normalize();
        // Both vectors are flattened and normalised, so this is 0 when facing the target, 1 at 90
        // degrees and 2 directly behind.
        float angle = 1.0f - Vector3.Dot(orig, direction);

		angleToTarget = angle;
		// Targets on the brain's right make the value negative. For example, 90 degrees right
		// gives -1.
		if( Vector3.Dot( direction, ownerBrain.transform.right ) > 0 )
		{
			angle = -angle;
		}
		
		// Moves 20% of the way each call. From 0 toward -1, the first frame gives -0.2.
		float dir = Mathf.Lerp(ownerBrain.ownerAnim.GetFloat(animID_Dir), angle, 0.2f);
		ownerBrain.ownerAnim.SetFloat(animID_Dir, dir);
	}
	
	public override void Message_AlertMe( AIAlerter alerter )
	{
		// Alerts below alertResponse are ignored.
		if(alerter.alertLevel < alertResponse)
			return;

		if (ownerBrain && ownerBrain.ownerAnim)
        {
            ownerBrain.SetMovementMode(AIAction_MoveTo.MovementMode.Run);
        }
	}
}

//
// Logic mode class that controls the core run and gun behaviour
//
public class ALM_RunAndGun : AIActionLogicMode
{
	private AIAction_RunAndGun ownerActionFire;
	
	public ALM_RunAndGun(AIAction newOwnerAction)
	{
		ownerBrain = newOwnerAction.ownerBrain;
		ownerAction = newOwnerAction;
		
		// The owner must be an AIAction_RunAndGun, or this cast throws.
		ownerActionFire = (AIAction_RunAndGun)ownerAction;
	}

	public override void Begin(int prevMode)
	{
	}

	public override void Update()
	{
        if (ownerActionFire.ownerBrain.isDead())
            return;
        ownerActionFire.AimToTarget();

		// Aiming runs every frame, but firing needs a controller, a loaded clip and a passed
		// fireNode check.
		if (ownerActionFire.enemyController && ownerActionFire.currentAmmo > 0 && ownerActionFire.fireActive)
		{
			ownerActionFire.enemyController.UpdateAimFire(ownerBrain.vFireAtPos);
		}
	}
	
	public override void End(int nextMode)
	{
		// Restores the default animator speed that LateInit may have changed through runMult.
		ownerBrain.ownerAnim.speed = 1.0f;
	}
}

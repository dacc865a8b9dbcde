/*
 * Walks an enemy to its brain's stand position. Each update sets a stopping distance from the
 * current or next animator state and measures the flat distance to the target. On first arrival it
 * records the stop point and angle and tells the brain. While stopping, Animator.MatchTarget pulls
 * the root onto that stop point. Otherwise, while in a moving state, the character turns toward
 * the stand position.
 */
using UnityEngine;

public class AIAction_MoveTo : AIAction
{
	/// <summary>
	/// Overwritten each update when the current or next state has a stopping distance; otherwise
	/// the last value stays.
	/// </summary>
	public float closeProximity = 2.0f;
	private Vector3 vPreviousPosition = Vector3.zero;
	/// <summary>
	/// Snapshot taken on arrival, so later changes to the stand position do not shift the stop
	/// target.
	/// </summary>
	private Vector3 vStopPoint = Vector3.zero;
	private float stopPointAngle;
	
	/// <summary>
	/// Stays -1 until the first distance check.
	/// </summary>
	public float distanceToTarget = -1f;
	
	private float stoppingValue;
	
	/// <summary>
	/// Keyed by animator state hash and filled on first use.
	/// </summary>
	private System.Collections.Generic.Dictionary<int, float> stoppingDistances = new System.Collections.Generic.Dictionary<int, float>();
	
	/// <summary>
	/// Ensures arrival handling runs once each time the owner enters stopping range.
	/// </summary>
	private bool locationReached;
	
	/// <summary>
	/// Ensures MatchTarget starts once per stop and is interrupted on death.
	/// </summary>
	private bool matchTargetInitialised;
	
	public float turnRate = 4.0f;
	public float maxTurn = 12.0f;
	
	public bool initFacing = true;

	private static System.Collections.Generic.Dictionary<string, float> weaponAimAngleAdjust = new System.Collections.Generic.Dictionary<string, float>()
	{
		// {WEAPON NAME, AIM ANGLE}
		{ "HandGun", 5.0f },
		{ "HandThrownGrenade", 70.0f }
	};

	public enum MovementMode { Cower = -1, Idle = 0, StartStop, Walk, Run };
	
    public static int walkStartState = Animator.StringToHash("Base Layer.WalkStart");
    public static int walkState = Animator.StringToHash("Base Layer.Walk");
	public static int walkStateB = Animator.StringToHash("Base Layer.WalkB");
	public static int walkStopState = Animator.StringToHash("Base Layer.WalkStop");
	public static int walkStopFireState = Animator.StringToHash("Base Layer.Fire");
	public static int sprintStartState = Animator.StringToHash("Base Layer.SprintStart");
	public static int sprintState = Animator.StringToHash("Base Layer.Sprint");
	public static int sprintStopState = Animator.StringToHash("Base Layer.SprintStop");
	public static int stumbleState = Animator.StringToHash("Base Layer.Stumble");
	public static int sprintTurnState = Animator.StringToHash("Base Layer.SprintTurn");
	
	public static int animID_StopStartDir = Animator.StringToHash("StopStartDir");
	public static int animID_MoveMode = Animator.StringToHash("MoveMode");

	public override void InitialiseAction()
	{
		base.InitialiseAction();

		vPreviousPosition = ownerBrain.ownerObject.transform.position;

		ownerBrain.ownerAnim.SetFloat( animID_StopStartDir, 0 );
	}
	
	public override void LateInit()
	{
		if( initFacing )
		{
			ownerBrain.ForceFacingTarget();
		}
	}

	/// <summary>
	/// Example: current state Sprint gives 2.5; current unknown and next WalkB gives 0.3; neither
	/// known keeps the previous value, 2.0 by default.
	/// </summary>
	public void CalculateCloseProximity()
	{
		if( stoppingDistances.Count == 0 )
		{
			// {STATE,VALUE}
			stoppingDistances.Add(AIAction_MoveTo.sprintState,2.5f);
			stoppingDistances.Add(AIAction_MoveTo.walkState,0.3f);
			stoppingDistances.Add(AIAction_MoveTo.walkStateB,0.3f);
		}
		
		if( stoppingDistances.ContainsKey(ownerBrain.ownerChar.currentBaseState.nameHash) )
		{
			closeProximity = stoppingDistances[ownerBrain.ownerChar.currentBaseState.nameHash];
		}
		else if( stoppingDistances.ContainsKey(ownerBrain.ownerChar.nextBaseState.nameHash) )
		{
			closeProximity = stoppingDistances[ownerBrain.ownerChar.nextBaseState.nameHash];
		}
	}

	protected override int EvaluateWeight()
	{
		if( ownerBrain.isDead() )
		{
			return 0;
		}
		return 999;
	}
	
	public override string ActionName()
	{
		return "AIAction_MoveTo";
	}

	public override string ActionTokenName()
	{
		return "moveto";
	}
	
	public override void BrainAwakeUpdate()
	{
		ownerBrain.SetRender( true, false );
		if( ownerBrain.isDead() )
		{
			return;
		}
		CalculateCloseProximity();
		// Arrival needs the horizontal distance to be above zero and within closeProximity.
		if( CalculateDistanceToTarget() )
		{
			if( !locationReached )
			{
				vStopPoint = ownerBrain.vStandPos;
				stopPointAngle = ownerBrain.standPosAngle;
				ownerBrain.Message_LocationReached();
				locationReached = true;
				matchTargetInitialised = false;
			}
			bool isStopping = UpdateStop();
		}
		else
		{
			locationReached = false;
			// Stopping takes priority; turning only happens outside a stop and in a moving state.
			bool isStopping = UpdateStop();
			if( !isStopping && inMove() )
			{
				UpdateRotation();
			}
		}
	}
	
	public virtual bool UpdateRotation()
	{
		float angle = 0f;
		// Each call replaces the public maxTurn value with 30.
		maxTurn = 30;
		float turnLerp =  0.1f;
		// With defaults the rate is Lerp(4, 30, 0.1) = 6.6, times frame time.
		float turnAmount = Time.deltaTime * Mathf.Lerp(turnRate,maxTurn,turnLerp);
		ownerBrain.ownerChar.RotateTowardsDest( turnAmount, ownerBrain.vStandPos,out angle );
		// True once the remaining angle is under 5.
		return ( angle < 5f );
	}
	
	
	private bool inMove()
	{
		if( ownerBrain.ownerChar.currentBaseState.nameHash == AIAction_MoveTo.walkState||
		    ownerBrain.ownerChar.currentBaseState.nameHash == AIAction_MoveTo.walkStateB||
			ownerBrain.ownerChar.currentBaseState.nameHash == AIAction_MoveTo.sprintState||
		    ownerBrain.ownerChar.currentBaseState.nameHash == AIAction_MoveTo.walkStartState||
		    ownerBrain.ownerChar.currentBaseState.nameHash == AIAction_MoveTo.stumbleState||
		    ownerBrain.ownerChar.currentBaseState.nameHash == AIAction_MoveTo.sprintTurnState
		  )
		{
			return true;
		}
		// SprintStart counts as moving only after a quarter of its clip has played.
		if( ownerBrain.ownerChar.currentBaseState.nameHash == AIAction_MoveTo.sprintStartState )
		{
			return ownerBrain.ownerAnim.GetCurrentAnimatorStateInfo(0).normalizedTime > 0.25f;
		}
		return false;
		
	}

	/// <summary>
	/// Returns true while entering or playing a walk or sprint stop. When dead, it cancels any
	/// running match and returns false.
	/// </summary>
	public virtual bool UpdateStop()
	{
		bool isStopping = false;
		
		if( ownerBrain.isDead() )
		{
			if( matchTargetInitialised )
			{
				ownerBrain.ownerAnim.InterruptMatchTarget( false );
				matchTargetInitialised = false;
			}
			return false;
		}

		if( ownerBrain.ownerChar.nextBaseState.nameHash == AIAction_MoveTo.walkStopState||
			ownerBrain.ownerChar.nextBaseState.nameHash == AIAction_MoveTo.sprintStopState)
		{
			isStopping = true;
		}
		else if( ownerBrain.ownerChar.currentBaseState.nameHash == AIAction_MoveTo.walkStopState||
				 ownerBrain.ownerChar.currentBaseState.nameHash == AIAction_MoveTo.sprintStopState)
		{
			isStopping = true;
			float distance = 0f;
			// Since distance is 0, the product is zero and the angle equals stopPointAngle.
			float distanceVariance = -ownerBrain.ownerAnim.GetFloat( AIAction_MoveTo.animID_StopStartDir );
			float angle = stopPointAngle + distanceVariance*distance;
			Quaternion dest = Quaternion.Euler(0,angle,0);
			if( !matchTargetInitialised )
			{
				ownerBrain.ownerAnim.InterruptMatchTarget( false );
				// Matches full position and rotation over 5% to 75% of the stop clip's normalized
				// time.
				ownerBrain.ownerAnim.MatchTarget( vStopPoint, dest, AvatarTarget.Root,
									 new MatchTargetWeightMask( Vector3.one, 1.0f ), 0.05f, 0.75f );
				matchTargetInitialised = true;
			}
		}
	    else if( ownerBrain.ownerChar.nextBaseState.nameHash == AIAction_MoveTo.walkStopFireState)
		{
			// Moves 20% of the remaining gap per frame, so 1 m becomes 0.8 m after one frame.
			ownerBrain.transform.position = Vector3.Lerp(ownerBrain.transform.position,vStopPoint,0.2f);
		}
		
		return isStopping;
	}
	
	private bool CalculateDistanceToTarget()
	{
		// Example: a stand position 3 m across and 4 m ahead gives 5, which is outside a sprint's
		// 2.5 range.
		Vector3 vOwnerDist = ownerBrain.vStandPos - ownerBrain.ownerObject.transform.position;
		vOwnerDist.y = 0;
		Vector3 ownerMoved = ownerBrain.ownerObject.transform.position - vPreviousPosition;
		vPreviousPosition = ownerBrain.ownerObject.transform.position;
		Vector3 distToStopPoint = ownerBrain.vStandPos - ownerBrain.ownerObject.transform.position;
		distToStopPoint.y = 0;
		distanceToTarget = distToStopPoint.magnitude;
		// A distance of exactly 0 counts as not reached.
		return ( distanceToTarget <= closeProximity && distanceToTarget > 0 );
	}
	
	public override string ActionStatus ()
	{
		// Shows distance against closeProximity, the brain's move speed and the stopping value.
		return base.ActionStatus() + string.Format( "{0:0.00}m vs {1:0.00} {2:0.00}m/s\nStop{3:0.00}",
			distanceToTarget, 
			closeProximity,
			ownerBrain.currentMoveSpeed,
			stoppingValue 
		);
	}	
}

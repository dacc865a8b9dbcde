/*
 * Flies a hovering enemy between its spawn node's position points and drives its intro, idle and
 * exit animation phases. MovementSpring moves a point toward a target by adding the scaled offset
 * to a velocity, damping it and applying it once per call, with no time scaling. The action uses
 * one spring for the owner's position and a second, lagging spring on a point below it; how far
 * that point lags sets the bank and pitch. EvaluateWeight reads the animator state: in Exit it
 * fades the tilt and removes the owner near the end, in Idle it returns 999, and in any other
 * state it snaps both springs to the current position. A hit on a dead owner fires the exit
 * trigger.
 */
using UnityEngine;


public class MovementSpring
{
    public Vector3 vTargetPosition = Vector3.zero;
    private Vector3 vPosition  = Vector3.zero;
    private Vector3 vVelocity  = Vector3.zero;
     
    public float springConstant = 0.75f;
    public float springInertia  = 0.9f;

    public MovementSpring(float _springC,float _springI)
    {
        springConstant = _springC;
        springInertia  = _springI;
    }

    public Vector3 UpdateSpring(Vector3 vNewPos)
    {
        vTargetPosition  = vNewPos;
        Vector3 vNewPosition = vPosition;
        Vector3 vDiff = vTargetPosition - vPosition;
        // Worked example with constant 0.75 and inertia 0.9, starting at 0 with target 10:
        // velocity becomes 6.75 and position 6.75, then velocity 8.27 and position 15.02, so low
        // inertia settles fast while high values overshoot.
        vVelocity += vDiff * springConstant;
        vVelocity *= springInertia;
        vNewPosition += vVelocity;
        vPosition    = vNewPosition;
        return  vPosition;
    }

    public void SetSpringProperties(float springC,float springI)
    {
        springConstant = springC;
        springInertia  = springI;
    }

    public void InitialiseSpringPosition(Vector3 vTargetPos)
    {
            // Clearing the velocity makes the next UpdateSpring start at rest from this point
            // instead of carrying old motion.
            vTargetPosition = vPosition = vTargetPos;
            vVelocity =  Vector3.zero;    
    }
}
//--------------------------------------------------
//
//--------------------------------------------------
public class AIAction_HeliAssaultMove : AIAction
{
	public  float exitDir				= 0.0f;

    public float speed = 2.0f;
    public float springConstant = 0.75f;
    public float springInertia  = 0.9f;

    public float tiltConstant = 0.001f;
    public float tiltInertia  = 0.978f;

    private Quaternion qBank;//Current bank anim values.
    private Quaternion qPitch;//Current pitch anim values.

    public float bankMax  = 30;//Max possible banking angle in degrees.
    public float pitchMax = 10;//Max possible pitch angle in degrees.

    public float idleMin = 2.0f;
    public float idleMax = 5.0f;

    private int      targetPositionIndex   = 0;
    private float idleCount = 0;

    private float tiltScale = 1;
    
    private Vector3 vTargetPosition = Vector3.zero;
    private Vector3 vVelocity       = Vector3.zero;
    
    /// <summary>
    /// These constructor values are replaced in InitialiseAction by the public spring and tilt
    /// fields.
    /// </summary>
    private MovementSpring moveSpring = new MovementSpring(0.002f,0.975f);
    private MovementSpring tiltSpring = new MovementSpring(0.002f,0.975f);

    private Vector3 vTiltPosition = Vector3.zero;
    private Vector3 vTiltNormalised = Vector3.zero;
//================================
//
//================================
	public static	int		animID_ExitTrigger = Animator.StringToHash("ExitTrigger");
	public static	int		animID_ExitDir = Animator.StringToHash("ExitDir");

	public static	int		animState_Intro        = Animator.StringToHash("Base Layer.Intro");
	public static	int		animState_Idle	 	  = Animator.StringToHash("Base Layer.Idle");
	public static	int		animState_Exit		  = Animator.StringToHash("Base Layer.Exit");

	public	float playerTrackWeight = 0.75f;
//================================
//
//================================
	public override void InitialiseAction()
	{
		base.InitialiseAction();

        GetNewRandomPoint();
        Vector3 _vTargetPosition = ownerBrain.transform.position + Vector3.up * 18;
        moveSpring.SetSpringProperties(springConstant,springInertia);
        moveSpring.InitialiseSpringPosition(ownerBrain.transform.position);

        tiltSpring.SetSpringProperties(tiltConstant,tiltInertia);
        // The tilt spring follows a point 3 units below the owner, and its lag behind that point
        // becomes vTiltNormalised.
        vTiltPosition = ownerBrain.transform.position - Vector3.up * 3;
        tiltSpring.InitialiseSpringPosition(vTiltPosition);

		ownerBrain.ownerAnim.SetFloat(animID_ExitDir,exitDir);



	}

	public override void	 LateInit()
	{
        	ownerBrain.vFireAtPos = AIBrainManager.vPlayerPos_Base;
	}

	protected override int EvaluateWeight()
	{		
		
		ownerBrain.SetRender(true,true);
		
		if(ownerBrain.ownerAnim.GetCurrentAnimatorStateInfo(0).nameHash == animState_Exit)
		{
			// Each call moves tiltScale 5% of the way to zero, so from 1 it falls below 0.05 after
			// about 59 calls and the pitch and banking updates stop.
			tiltScale = Mathf.Lerp(tiltScale,0,0.05f);
			
			if(tiltScale > 0.05f)
				UpdatePitchAndBanking();			
			
			float animTime = ownerBrain.ownerAnim.GetCurrentAnimatorStateInfo(0).normalizedTime;
			
			// Once the exit animation passes 90% of its length, the spawn element is reported
			// complete and the owner is removed.
			if(animTime > 0.9f)
			{
				ActionElement.OnElementComplete(ownerBrain.spawnNode.gameObject);
				
				ownerBrain.HandleRemoval();
			}
			
            float exitTragetOverrideBlendTime = 0.5f;
            // With weight 0.75 and animTime 0.25, timeBlend is 0.5 and the tracking weight is
            // 0.875; tracking stops once animTime reaches about 0.495.
            float timeBlend = Mathf.Clamp01(animTime / exitTragetOverrideBlendTime);
            
            if (timeBlend < 0.99f)
                ownerBrain.TrackMe(playerTrackWeight + (1-playerTrackWeight)*timeBlend, -(Vector3.up * 2.0f), 0.2f);


			// This weight is higher than the Idle weight of 999.
			return 99999;		
		}
		
		if(EnemyManager.GetMainPlayerHealth() > 0)
		{
			ownerBrain.TrackMe(playerTrackWeight,-(Vector3.up * 2.0f),1.0f);
			CameraManager.ZoomTrackPointSetHoldTime(1.0f);
		}
		else
		{
			CameraManager.ZoomTrackPointSetHoldTime(0.1f);
		}
		
		// Outside Idle, for example during Intro, the springs are kept on the animated position so
		// that Idle starts from rest where the animation left the owner.
		if(ownerBrain.ownerAnim.GetCurrentAnimatorStateInfo(0).nameHash != animState_Idle)
		{
			moveSpring.InitialiseSpringPosition(ownerBrain.transform.position);
			vTiltPosition = ownerBrain.transform.position - Vector3.up * 3;
			tiltSpring.InitialiseSpringPosition(vTiltPosition);
			UpdatePitchAndBanking();
			return 0;
		}
		
		return 999;
	}

	public override string ActionName()
	{
		return "AIAction_HeliAssaultMove";
	}

	public override string ActionTokenName()
	{
	    return "HeliAssaultMove";
	}
	public override string ActionStatus()
	{
		
		
		return base.ActionStatus();
		
	}
   
//====UPDATES====
	public override void	 BrainAwakeUpdate()
	{
		ownerBrain.SetRender(true,false);
		
		if(ownerBrain.ownerAnim.GetCurrentAnimatorStateInfo(0).nameHash == animState_Idle)
		{
			MoveTowardsTarget();
			UpdatePitchAndBanking();
		}
    }

    void GetNewRandomPoint()
    {
        // The step is from 1 to Count-2, since the int maximum is exclusive; with 5 points and
        // index 0, the next index is 1, 2 or 3.
        targetPositionIndex += Random.Range(1, ownerBrain.spawnNode.positionPoints.Count - 1);//Make sure we go somewhere else on the list.

        //Make sure we loop around.
        targetPositionIndex = targetPositionIndex % ownerBrain.spawnNode.positionPoints.Count;

        vTargetPosition = ownerBrain.spawnNode.positionPoints[targetPositionIndex].position;

        // Seconds to hover before choosing a new point; MoveTowardsTarget counts this down by
        // Time.deltaTime.
        idleCount = Random.Range(idleMin,idleMax);
    }

    void MoveTowardsTarget()
    {
            Vector3 vNewPosition = moveSpring.UpdateSpring(vTargetPosition);

            ownerBrain.transform.position = vNewPosition;

            Vector3 vNewTiltPos = ownerBrain.transform.position - Vector3.up * 3;

            vTiltPosition = tiltSpring.UpdateSpring(vNewTiltPos); 
            // This is a world-space offset: X drives banking and Y drives pitch in
            // UpdatePitchAndBanking.
            vTiltNormalised = vTiltPosition - vNewTiltPos;

            Debug.DrawLine(ownerBrain.transform.position,vNewTiltPos,Color.cyan);
            Debug.DrawLine(ownerBrain.transform.position,vTiltPosition,Color.magenta);

            idleCount -= Time.deltaTime;
            
            if(idleCount < 0)
            GetNewRandomPoint();
    }

    void UpdatePitchAndBanking(bool LookTowardsTarget = true)
    {
            //----We can look either at exactly where the player is, or up a little bit and forwards
            if(LookTowardsTarget)
            {
                // With tiltScale 1 the owner faces 2 units above vFireAtPos; as tiltScale falls it
                // turns toward a level point 1000 units ahead along its forward.
                Vector3 vLookAtPos = ownerBrain.vFireAtPos + Vector3.up * 2.0f;

                Vector3 vLookStraight = ownerBrain.transform.forward * 1000;
                vLookStraight.y = 0;
                vLookStraight += ownerBrain.transform.position;

                vLookAtPos = Vector3.Lerp(vLookStraight,vLookAtPos,tiltScale);

                ownerBrain.transform.LookAt(vLookAtPos);
            }

            //----BANKING----
            float normaliser = 2.0f;
            // An offset of 3 clamps to 2 and normalises to 1, giving a full 30 degree bank; -1
            // gives -15 degrees.
            vTiltNormalised.x = Mathf.Clamp(vTiltNormalised.x,-normaliser,normaliser) / normaliser;

            Quaternion qTiltTarget = Quaternion.Euler(0,0,vTiltNormalised.x * bankMax);
            // Slerping 10% per call smooths the bank so sudden changes in the spring offset don't
            // snap the rotation.
            qBank = Quaternion.Slerp(qBank,qTiltTarget,0.1f);
    
            //----PITCH----
            normaliser = 1.0f;
            // Pitch uses a range of ±1, so a vertical lag of 0.5 targets 5 degrees with pitchMax
            // 10.
            vTiltNormalised.y = Mathf.Clamp(vTiltNormalised.y,-normaliser,normaliser) / normaliser;

            Quaternion qPitchTarget = Quaternion.Euler(vTiltNormalised.y * pitchMax,0,0);
            qPitch = Quaternion.Slerp(qPitch,qPitchTarget,0.1f);

            Quaternion qNewRot = ownerBrain.transform.rotation;

            // Bank and pitch are applied on top of the orientation that LookAt has just set.
            ownerBrain.transform.rotation = qNewRot * qBank * qPitch;
    }

	public override bool ActionProcessHit(HitInfo hitInfo)
	{
        // The trigger fires only once the owner is dead, and the hit is always reported as not
        // handled.
        if(ownerBrain.isDead())
        {
            ownerBrain.ownerAnim.SetTrigger(animID_ExitTrigger);
        }

		return false;
	}


    void TrackHeli()
    {
        Vector3 vHeliPos = ownerBrain.transform.position - Vector3.up * 2;
        Vector3 vPlayerPOS = EnemyManager.GetMainPlayer().transform.position + Vector3.up * 1.5f;

        // With weight 0.75 the camera point sits three quarters of the way from the spot 2 units
        // below the owner to the spot 1.5 units above the player.
        Vector3 useVector = vPlayerPOS * playerTrackWeight + vHeliPos * (1-playerTrackWeight);

        CameraManager.ZoomTrackPoint (useVector,1.0f,1.0f,1000000);
        
        CameraManager.ZoomTrackPointUpdateTarget(useVector,1.0f);
    }


}

/*
 * Flies this object around a list of transforms. Each frame it turns toward the current target
 * node with a capped yaw rate, moves forward along its horizontal facing, and climbs or descends
 * toward the node's height. Once inside pathNodeProximity it picks the next node, either looping
 * in order or at random. Update computes the offset to the target once, then calls target, turn
 * and move in that order. Pitch and bank are applied inside UpdateTurn; UpdatePitch and
 * UpdateBanking are empty.
 */
using UnityEngine;
using System.Collections.Generic;

public class ObjectPathFollower : MonoBehaviour
{
    public enum PathFollowMethod
    {
        LoopPath,
        RandomPath
    }
	
    public PathFollowMethod moveMode;
    public float speed = 10.0f;
    public float upDownSpeed = 10.0f;
    public float turnRate = 1.0f;
    public float pitchMax = 20.0f;
    public float pitchMaxAt = 3.0f;
    public float pitchInterp = 0.05f;
    public float bankMax = 20.0f;
    public float bankMaxAt = 3.0f;
    public float bankInterp = 0.05f;
	
    public List<Transform> PathList = new List<Transform>();
    public float pathNodeProximity = 5.0f;
	
    public float velocityLerp = 0.1f;
	
	
    public bool startAtRandomNode = true;
	
    public Vector3 currentVelocity = Vector3.zero;
	
    private Vector3 vDeltaToTarget = Vector3.zero;
    private float pitchCurrent = 0.0f;
    private float bankCurrent = 0.0f;
	
    private int pathNodeIndex = 0;
    private int maxPathNodes = 0;
	
    // Use this for initialization
    void Start()
    {
        // The node count is cached once, so PathList must hold at least one node before Start
        // runs. Nodes added later are never visited.
        maxPathNodes = PathList.Count;
        if (startAtRandomNode)
        {
            pathNodeIndex = UnityEngine.Random.Range(0, maxPathNodes);
        }
		else
        {
            pathNodeIndex = 0;
        }
		
        // The object snaps onto the starting node, then targets the next one so it does not aim at
        // the node it is sitting on.
        transform.position = PathList[pathNodeIndex].position;
        SetNextNodeIndex();
    }
	


	

    // Update is called once per frame
    void Update()
    {
        // The offset is taken before UpdatePathTarget runs, so on the frame a node is reached,
        // turning and moving still use the old node's offset.
        vDeltaToTarget = PathList[pathNodeIndex].position - transform.position;
        UpdatePathTarget();
        UpdateTurn();
        UpdateMove();
        UpdatePitch();
        UpdateBanking();
    }
	
    void UpdatePathTarget()
    {
        // Have we reached our bucket?
        if (vDeltaToTarget.sqrMagnitude < pathNodeProximity * pathNodeProximity)
        {
            // Comparing squared lengths avoids a square root. A proximity of 5 means any offset
            // shorter than 5 units counts as arrival.
            SetNextNodeIndex();
        }
    }
	
    void UpdateTurn()
    {
        Vector3 vDeltaUD = vDeltaToTarget;
        vDeltaUD.y = 0.0f;
        float fDistance = vDeltaUD.magnitude;
		
        // Calculate angle change to target
        float fAngleToFlowPositionDelta = Mathf.Atan2(vDeltaUD.x, vDeltaUD.z) * 57.29578f;
        // The heading from Atan2(x, z) above is converted to degrees (57.29578 per radian), with 0
        // along +z, to match the yaw in eulerAngles.y.
        float fAngleToFlowPosition = transform.rotation.eulerAngles.y;
        float fDeltaRotation = fAngleToFlowPositionDelta - fAngleToFlowPosition;
		
        // Make sure the quaternion doesn't wrap around when we set it
        if (fDeltaRotation > 180.0f)
        {
            // This keeps the turn the short way round. A target heading of 350 with a current
            // heading of 10 gives 340, which becomes -20.
            fDeltaRotation -= 360.0f;
        }
		
        else if (fDeltaRotation < -180.0f)
        {
            fDeltaRotation += 360.0f;
        }
		
        // Apply max turn rate
        float fMaxTurnThisFrame = Mathf.Clamp(fDeltaRotation, -turnRate * Time.deltaTime, turnRate * Time.deltaTime);
        // turnRate is in degrees per second. With turnRate 1 and a deltaTime of 0.02, the heading
        // changes by at most 0.02 degrees this frame.
        fAngleToFlowPosition += fMaxTurnThisFrame;
        Quaternion qDeltaTurnRotation = Quaternion.Euler(0.0f, fAngleToFlowPosition, 0.0f);
		
        // Calculate roll from target steering
        float fTargetBank = (Mathf.Clamp(fDeltaRotation / bankMaxAt, -1.0f, 1.0f)) * bankMax;
        // Bank scales with the remaining turn. A delta of 1.5 with bankMaxAt 3 and bankMax 20
        // gives 10 degrees. The Lerp moves a fixed fraction each frame, so the smoothing depends
        // on frame rate.
        bankCurrent = Mathf.Lerp(bankCurrent, fTargetBank, bankInterp);
        Quaternion qBank = Quaternion.Euler(0.0f, 0.0f, bankCurrent);
		
        // Pitch is largest when already facing the target (a delta of 0 gives pitchMax) and drops
        // to zero once the delta reaches pitchMaxAt.
        float fTargetPitch = (1.0f - Mathf.Abs(Mathf.Clamp(fDeltaRotation / pitchMaxAt, -1.0f, 1.0f))) * pitchMax;
        pitchCurrent = Mathf.Lerp(pitchCurrent, fTargetPitch, pitchInterp);
        Quaternion qPitch = Quaternion.Euler(pitchCurrent, 0.0f, 0.0f);
		
        // Apply new rotation to model
        transform.rotation = qDeltaTurnRotation * qPitch * qBank;   // Pitch and Roll are applied relative to the plays current rotation
    }
	
    void UpdateMove()
    {
        Vector3 vDeltaUD = vDeltaToTarget;
        vDeltaUD.Normalize();
        Vector3 vFwd = transform.forward;
        vFwd.y = 0.0f;
        vFwd.Normalize();
		
        // Figure out where we think we need to move based on the direction defined in the user interface.
        Vector3 vTargetMomentum = vFwd * speed * Time.deltaTime;
        // Horizontal motion follows the flattened forward vector, not the direct line to the
        // target. Vertical speed comes from the y part of the normalized offset, so steep climbs
        // approach upDownSpeed.
        vTargetMomentum.y = vDeltaUD.y * upDownSpeed * Time.deltaTime;
		
		
        // currentVelocity already includes deltaTime, so it is a displacement per frame, eased
        // toward the target by a fixed fraction.
        currentVelocity = Vector3.Lerp(currentVelocity, vTargetMomentum, velocityLerp);
        transform.position += currentVelocity;
    }
	
    void UpdatePitch()
    {

    }
	
    void UpdateBanking()
    {

    }
	
    void SetNextNodeIndex()
    {
        if (moveMode == PathFollowMethod.RandomPath)
        {
            pathNodeIndex = UnityEngine.Random.Range(0, maxPathNodes);
        }
        else
        {
            pathNodeIndex++;
        }
		
        // The modulo wraps a looping path: with 4 nodes, index 3 becomes 4 and then 0. In random
        // mode it changes nothing, and the random pick can repeat the current node.
        pathNodeIndex = pathNodeIndex % maxPathNodes;
    }
	
	
}

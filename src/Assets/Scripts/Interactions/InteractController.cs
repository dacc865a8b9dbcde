/*
 * Makes an object activatable from within a set range. It registers with InteractManager and plays
 * a waiting timeline range, and on activation plays the activate range and can unregister on later
 * Updates. Without a TimelineController the object is not registered and activation plays nothing.
 */
using UnityEngine;
using ZALVATIA;

public class InteractController : MonoBehaviour 
{
	private TimelineController	timelineController = null;
	
	public	float				interactRange = 3.0f;
	private	float				interactRangeSQ = 9.0f;
	public bool					rangeCheck2d = true;
	
	public string				waitRangeName = "Closed";
	public string				activateRangeName = "Open";
	public bool					removeOnActivate = true;

	public Transform			objectLocator = null;
	
	private	bool				markedForRemove = false;
	
	
	void Start()
	{	
		if (timelineController == null)
		{
			timelineController = GetComponent<TimelineController>();
		}
		
		if (timelineController)
		{
			timelineController.PlayRange(waitRangeName);
			MonoSingletonAuto<InteractManager>.Instance.AddInteractObj(this);
		}
		
		// The squared range is computed once here, so changing interactRange after Start has no
		// effect; e.g. 3 gives 9.
		interactRangeSQ = interactRange * interactRange;
	}
	
	void Update() 
	{
		if (markedForRemove)
		{
			MonoSingletonAuto<InteractManager>.Instance.RemoveInteractObj(this);
		}
	}

	public void ActivateMe()
	{
		if ((bool)timelineController)
		{
			timelineController.PlayRange(activateRangeName);
			
			if (removeOnActivate)
			{
				markedForRemove = true;
			}
		}
	}
	
	void OnDestroy()
	{
		if (MonoSingletonAuto<InteractManager>.ValidInstance())
		{
			MonoSingletonAuto<InteractManager>.Instance.RemoveInteractObj(this);
		}
	}

	public bool CheckActivationOK(Vector3 vActivationPos)
	{
		Vector3 vObjPos = transform.position;
		if (objectLocator != null)
		{
			vObjPos = objectLocator.position;
		}		
		Vector3 vDiff = (vActivationPos - vObjPos);

		if (rangeCheck2d)
		{
			// Height is ignored, so a point 2 across, 2 along and 5 above gives 8, inside a range
			// of 3.
			vDiff.y = 0.0f;	// 2d check!
		}

		float fDistSQ = vDiff.sqrMagnitude;
		
		// The comparison is strict, so a point exactly at interactRange does not activate.
		if (fDistSQ < interactRangeSQ)
		{
			ActivateMe();
			return true;
		}
		
		return false;
	}
}

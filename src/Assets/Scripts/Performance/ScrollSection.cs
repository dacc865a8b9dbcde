/*
 * Measures a pooled level section and switches its trigger object with visibility. WarmUp stores
 * mesh-renderer bounds relative to the transform, and UpdateWorldBounds turns them into world
 * space for NormalisePosition. Returning to the pool resets visibility and detaches the trigger.
 */
using UnityEngine;
using System.Collections.Generic;

public class ScrollSection : MonoBehaviour, IPoolRecycleable
{
	public UnityEngine.Bounds SectionBounds
	{
		get;
		private set;
	}
	private SectionTrigger sectionTrigger = null;

	//-------------------------
	//	New boxes
	//-------------------------
	private SectionInfo[] sectionInfos = null;
	private Bounds[] sectionInfosBounds = null;

	List<Bounds> allBounds = new List<Bounds>();

	//helpers
	public UnityEngine.Vector3 HalfWidth()
	{
		return new UnityEngine.Vector3(SectionBounds.size.x*0.5f, 0,0);
	}

	public UnityEngine.Vector3 CentreX()
	{
		return new UnityEngine.Vector3(SectionBounds.center.x,0,0);
	}

	public UnityEngine.Bounds WorldBounds
	{
		get;
		private set;
	}

	public bool Visible
	{
		get;
		private set;
	}

	public void WarmUp()
	{
		Bounds returnBounds = new Bounds(transform.position, Vector3.zero);
		
		MeshRenderer[] meshRends = this.gameObject.GetComponentsInChildren<MeshRenderer>(true);
		MeshFilter[] meshFilters = this.gameObject.GetComponentsInChildren<MeshFilter>(true);

		sectionInfos = this.gameObject.GetComponentsInChildren<SectionInfo>(true);

		foreach(MeshRenderer mr in meshRends)
		{
			returnBounds.Encapsulate(mr.bounds);
		}

			// Stored relative to transform.position; WorldBounds adds the position back.
			SectionBounds = new Bounds(returnBounds.center - transform.position, returnBounds.size);

		//-----------------
		// Section info bits
		//-----------------

		sectionInfosBounds = new Bounds[sectionInfos.Length];
		for(int i = 0; i < sectionInfosBounds.Length; ++i)
		{
			// Each box spans from zero to maxPos - minPos in the info's own space. For example,
			// minPos (2,0,0) and maxPos (6,4,0) give centre (2,2,0) and size (4,4,0).
			sectionInfosBounds[i] = new Bounds((sectionInfos[i].maxPos - sectionInfos[i].minPos) / 2.0f,	sectionInfos[i].maxPos - sectionInfos[i].minPos);

		}

					
	}


	public void OnDrawGizmos()
	{
		Color col = Color.white;
		if(name.Contains("Section01"))
			col = Color.red;
		if(name.Contains("Section02"))
			col = Color.green;
		if(name.Contains("Section03"))
			col = Color.blue;
		if(name.Contains("Section04"))
			col = Color.yellow;
		if(name.Contains("Section05"))
			col = Color.magenta;

		if(sectionTrigger == null)
			col = new Color(col.r * 0.25f, col.g * 0.25f, col.b * 0.25f, 1.0f);

		Gizmos.color = col;
		Gizmos.DrawWireCube(SectionBounds.center + transform.position, SectionBounds.size);
	}

	public void OnVisibilityStateChange(bool newState)
	{
		// Acting only on a change stops repeated calls from toggling the trigger again.
		if(newState != Visible)
		{
			Visible = newState;
			UpdateTriggerState(newState);
		}
	}

	public void AttachTriggerSection(SectionTrigger triggers)
	{
		if(triggers)
		{
			// The trigger starts inactive and is switched on only by a later visibility change.
			triggers.gameObject.SetActive(false);
			triggers.transform.parent = this.transform;
			triggers.transform.localPosition = Vector3.zero;
		}

		sectionTrigger = triggers;
	}

	public void UpdateTriggerState(bool state)
	{
		if(sectionTrigger)
		{
			sectionTrigger.gameObject.SetActive(state);
		}
	}

	public void UpdateWorldBounds()
	{
		WorldBounds = new Bounds(transform.position + SectionBounds.center, SectionBounds.size);
	}

	public Vector3 NormalisePosition(Vector3 pos)
	{
		// Maps each axis so that WorldBounds.min is 0 and max is 1. For example, min x 10, size 20
		// and pos.x 15 give 0.25.
		float newX = (pos.x - WorldBounds.min.x) / WorldBounds.size.x;
		float newY = (pos.y - WorldBounds.min.y) / WorldBounds.size.y;
		float newZ = (pos.z - WorldBounds.min.z) / WorldBounds.size.z;
		return new Vector3(newX, newY, newZ);
	}

    public SectionInfo GetSectionInfo(Vector3 pos)
    {
		for (int i = 0; i < sectionInfosBounds.Length; i++)
		{
			// The first info whose box holds the point wins; the method returns null if none does.
			Vector3 adjustedPoint = sectionInfos[i].PositionInSectionInfoSpace(pos);
			
			if (sectionInfosBounds[i].Contains(adjustedPoint))
			{
				return sectionInfos[i];
			}
		}

		return null;
    }


	public void PoolObject_Start()
	{
		// Resetting to false lets a later OnVisibilityStateChange(true) turn the trigger on again.
		Visible = false;
	}

	public void PoolObject_OnDestroy()
	{
		if(sectionTrigger)
			sectionTrigger.Detach();
	}

	public void PoolObject_Warmup()
	{
	}
}

/*
 * Shows or hides its own GameObject depending on which cover point is active. Start hides the
 * object and subscribes three delegates to cover-point events. The delegates are kept in fields so
 * that OnDestroy can remove the same instances. Either new-cover-point event shows the object when
 * the cover point's name is listed. The end event hides it only when the name is not listed.
 */
using UnityEngine;
using ZALVATIA;
using System.Collections.Generic;

public sealed class CoverPointDisplay : MonoBehaviour
{
	/// <summary>
	/// Matched against the cover point's GameObject name by exact string comparison, so an empty
	/// list keeps the object hidden.
	/// </summary>
	public		List<string>			displayOnActiveCoverPoint = new List<string>();
	
	private		EventSet.EventDelegate	onNewCoverPointCameraDelegate;
	private		EventSet.EventDelegate	onNewCoverPointDelegate;
	private		EventSet.EventDelegate	onEndCoverPointDelegate;
	
	public void Start()
	{
		onNewCoverPointCameraDelegate = ((MonoBehaviour obj, System.EventArgs args)=>
		{
			OnNewCoverPoint(args as CoverPointEventArgs);
		});
		
		EventManager.AddListener("OnNewCoverPointCamera", onNewCoverPointCameraDelegate);
		
		onNewCoverPointDelegate = ((MonoBehaviour obj, System.EventArgs args)=>
		{
			OnNewCoverPoint(args as CoverPointEventArgs);
		});
		
		EventManager.AddListener("OnNewCoverPoint", onNewCoverPointDelegate);
		
		onEndCoverPointDelegate = ((MonoBehaviour obj, System.EventArgs args)=>
		{
			OnEndCoverPoint(args as CoverPointEventArgs);
		});
		
		EventManager.AddListener("OnEndCoverPoint", onEndCoverPointDelegate);
		
		// Runs after the listeners are added, so the lambdas can still reactivate the object while
		// it is hidden.
		this.gameObject.SetActive(false);
	}
	
	public void OnDestroy()
	{
		EventManager.RemoveListener("OnNewCoverPointCamera", onNewCoverPointCameraDelegate);
		EventManager.RemoveListener("OnNewCoverPoint", onNewCoverPointDelegate);
		EventManager.RemoveListener("OnEndCoverPoint", onEndCoverPointDelegate);
	}
	
	private void OnNewCoverPoint(CoverPointEventArgs args)
	{
		if (displayOnActiveCoverPoint.Contains(args.coverPointIn.name))
		{
			this.gameObject.SetActive(true);
		}
	}
	
	private void OnEndCoverPoint(CoverPointEventArgs args)
	{
		// An ending cover point whose name is listed leaves the object visible.
		if (!displayOnActiveCoverPoint.Contains(args.coverPointIn.name))
		{
			this.gameObject.SetActive(false);
		}
	}
}

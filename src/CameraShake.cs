/*
 * Plays a named shake range on the TimelineController attached to the same GameObject and applies
 * it to a set of target transforms. ApplyCameraShake records the targets, their per-target scales
 * and their current world positions. On each range callback the child "ProxyGameObject" local
 * position is scaled, rotated into each target's orientation and added to that target's recorded
 * position. Update clears the targets once the controller no longer reports an active range. Start
 * must run before ApplyCameraShake, because the controller is looked up there.
 */
using UnityEngine;
using System.Collections.Generic;
using ZALVATIA;



public sealed class CameraShake : MonoBehaviour {
	
	/// <summary>
	/// Assigned only in Start, and ApplyCameraShake uses it without a null check.
	/// </summary>
	private TimelineController timelineController;
	/// <summary>
	/// Its local position, read on every range callback, is the raw shake offset before any
	/// scaling.
	/// </summary>
	private Transform shakeProxyTransform;
	/// <summary>
	/// Held so UpdateRange can tell when the controller's active range has gone from set to null.
	/// </summary>
	private TimelineRangeEntry activeTimelineRange;
	/// <summary>
	/// These three lists are parallel, so index i in each belongs to the same target; the scales
	/// list needs at least as many entries as there are targets.
	/// </summary>
	private List<Transform> activeTargetTransforms = new List<Transform>();
	private List<Vector3> initialPositions = new List<Vector3>();
	private List<Vector3> activeTargetScales = new List<Vector3>();

	//multiplies all shake positions at runtime
	public Vector3 globalScale = Vector3.one;
	
	private void Start() {
		timelineController = GetComponent<TimelineController>();
		if(timelineController != null) {
			timelineController.RangeCallback = RangeCallback;
			
			shakeProxyTransform = transform.Find("ProxyGameObject");
		}
	}
	
	private void Update () {
		UpdateRange();
	}
	
	public void ApplyCameraShake(List<Transform> targetTransforms, List<Vector3> targetScales, string rangeName) {
		// Only when PlayRange returns true are the old targets restored and the new ones captured;
		// on false the current shake carries on untouched.
		if(timelineController.PlayRange(rangeName)) {
			activeTimelineRange = timelineController.ActiveRange;
			// Runs before initialPositions is cleared, because it needs the old positions to put
			// the previous targets back.
			ReleaseTransforms();
			
			initialPositions.Clear();
			activeTargetTransforms.Clear();
			activeTargetScales.Clear();
			
			activeTargetTransforms.AddRange(targetTransforms);
			activeTargetScales.AddRange(targetScales);

			foreach(Transform t in targetTransforms) {
				initialPositions.Add(t.position);
			}
		}
	}
	
	public void ReleaseTransforms() {
		
		for(int i = 0; i < activeTargetTransforms.Count; i++) {
			activeTargetTransforms[i].position = initialPositions[i];
		}
		
		activeTargetTransforms.Clear();
		activeTargetScales.Clear();
	}
	
	/// <summary>
	/// Example: proxy local (0.2, 0, 0), target scale (2, 1, 1), globalScale (1, 1, 1) gives (0.4,
	/// 0, 0), which is rotated so it points along the target's local x axis and then added to its
	/// recorded position.
	/// </summary>
	private void RangeCallback(TimelineRangeCallbackData cbData) {
		if(activeTargetTransforms.Count == 0)
			return;
		
		for(int i = 0; i < activeTargetTransforms.Count; i++) {
			Vector3 shakePosition = shakeProxyTransform.localPosition;
			
			//scale it
			shakePosition.Scale(activeTargetScales[i]);
			shakePosition.Scale(globalScale);
			
			//rotate the shake position by the view direction at the camera pos
			shakePosition = activeTargetTransforms[i].rotation * shakePosition;
			
			//make shake position relative to the initial position of the camera
			activeTargetTransforms[i].position = initialPositions[i] + shakePosition;
		}
	}
	
	private void UpdateRange() {
		//clear out the old range if it's null now but it wasn't null last update
		if(activeTimelineRange != null && timelineController.ActiveRange == null) {
			activeTimelineRange = null;
			activeTargetTransforms.Clear();
			initialPositions.Clear();
		}
	}
}

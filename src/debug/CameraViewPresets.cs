/*
 * Runs in edit mode too. While alwaysDebugDisplay is set and a coverPointCamera is assigned, it
 * draws a red cross of half-length 0.25 at that camera every frame, plus a 100-unit blue ray along
 * its forward. SetCoverPointCamera copies another camera's view onto coverPointCamera.
 */
using UnityEngine;

[ExecuteInEditMode]
public class CameraViewPresets : MonoBehaviour
{
	public System.Collections.Generic.List<Camera> cameraViews = new System.Collections.Generic.List<Camera>();
	public Camera coverPointCamera;
	public bool alwaysDebugDisplay;

	void Start()
	{
	}

	void Update()
	{
		if ( coverPointCamera != null && alwaysDebugDisplay ) {
			Vector3 pos = coverPointCamera.transform.position;
			float boxSize = 0.25f;
			Debug.DrawLine( pos + ( Vector3.up * boxSize ), pos - ( Vector3.up * boxSize ), Color.red );
			Debug.DrawLine( pos + ( Vector3.forward * boxSize ), pos - ( Vector3.forward * boxSize ), Color.red );
			Debug.DrawLine( pos + ( Vector3.left * boxSize ), pos - ( Vector3.left * boxSize ), Color.red );
			Debug.DrawLine( pos, pos + (coverPointCamera.transform.forward * 100f), Color.blue );
		}
	}

	public void SetCoverPointCamera( Camera targetCamera ) {
		if ( coverPointCamera != null ) {
			// Local position and rotation are copied, so the world result depends on
			// coverPointCamera's own parent.
			coverPointCamera.transform.localPosition = targetCamera.transform.localPosition;
			coverPointCamera.transform.localRotation = targetCamera.transform.localRotation;
			coverPointCamera.fieldOfView = targetCamera.fieldOfView;
		}
	}
}

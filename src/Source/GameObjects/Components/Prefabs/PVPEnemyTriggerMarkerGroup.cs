using UnityEngine;

public class PVPEnemyTriggerMarkerGroup : MonoBehaviour {

	public Camera viewCamera = null;

	private PVPEnemyTriggerMarker [] pvpMarkers;

	public int Rows = 15;
	public int Cols = 7;

	// Use this for initialization
	void Start () {
		InitialiseMarkerGroup();
	}

	private void InitialiseMarkerGroup()
	{
		// The grid must exist before any marker calls AddMarker, which indexes into it.
		MonoSingletonAuto<PVPEnemyTriggerMarkerManager>.Instance.InitialiseList (Rows, Cols);

		pvpMarkers = GetComponentsInChildren<PVPEnemyTriggerMarker> (true);

		// So that the markers are all on screen and set their correct positions in the grid
		// Set the fieldOfView of the viewCamera to the correct viewCamera
		float oldFov = viewCamera.fieldOfView;
        float newFov = MonoSingletonAuto<CameraManager>.Instance.CalculateAspectCorrectedVFOV(viewCamera.fieldOfView, viewCamera.aspect);
		viewCamera.fieldOfView = newFov;

		foreach (PVPEnemyTriggerMarker marker in pvpMarkers)
		{
			marker.InitialiseMarker(viewCamera);
		}

		// Restore the original field of view; the corrected one is only for the markers' screen
		// tests.
		viewCamera.fieldOfView = oldFov;
	}

	void OnDisable()
	{
		// Clears the shared manager's grid and lists whenever this group is disabled.
		MonoSingletonAuto<PVPEnemyTriggerMarkerManager>.Instance.CleanUp ();
	}
}

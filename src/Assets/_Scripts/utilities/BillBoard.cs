/*
 * Turns the object so that its forward points along the camera's back direction, with the camera's
 * up, making it face the camera. Start aligns it once. Update repeats this every frame except in
 * the AtCoverPoint camera mode, unless expensive_billboard is set.
 */
using UnityEngine;

public sealed class BillBoard : MonoBehaviour
{
	public bool expensive_billboard = false;
	void Start ()
	{
		if (Camera.main != null)
		{
			Quaternion qBingBong = Camera.main.transform.rotation;
			transform.LookAt (transform.position + (qBingBong * Vector3.back), qBingBong * Vector3.up);
		}
	}
	
	void Enable ()
	{
		if (Camera.main != null)
		{
			Quaternion qBingBong = Camera.main.transform.rotation;
			transform.LookAt (transform.position + (qBingBong * Vector3.back), qBingBong * Vector3.up);
		}		
	}
	
	// Update is called once per frame
	void Update ()
	{
		if (CameraManager.GetCameraMode() != CameraManager.CameraMode.AtCoverPoint &&
			Camera.main != null)
		{
			Quaternion qBingBong = Camera.main.transform.rotation;
			transform.LookAt (transform.position + (qBingBong * Vector3.back), qBingBong * Vector3.up);
		}
		
		if (expensive_billboard && Camera.main != null)
		{
			Quaternion qBingBong = Camera.main.transform.rotation;
			transform.LookAt (transform.position + (qBingBong * Vector3.back), qBingBong * Vector3.up);
		}
	}
}

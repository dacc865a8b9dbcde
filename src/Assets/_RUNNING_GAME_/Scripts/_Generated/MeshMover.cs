using UnityEngine;

public sealed class MeshMover : MonoBehaviour
{
	public Vector3 direction = Vector3.zero;
	public Vector3 cutoffPosition = Vector3.zero;
	public Vector3 startPosition = Vector3.zero;
	public bool clampDeltaTime = false;

	// Use this for initialization
	void Start ()
	{
	}
	
	// Update is called once per frame
	void Update ()
	{
		float dt = Time.deltaTime;

		if(clampDeltaTime)
		{
			dt = Mathf.Min(dt, 0.05f); // clamp at 20 FPS, this ensures a dt never gets through that causes the meshes to go right through the camera in cases where the game framerate is really low.
		}


		// Local position, so movement is relative to the parent.
		Vector3 pos = transform.localPosition;
		pos += direction * dt;
		// The cutoff test uses only greater-than, so a reset happens only when moving along a
		// positive axis.
		if(pos.x > cutoffPosition.x || pos.y > cutoffPosition.y || pos.z > cutoffPosition.z)
		{
			pos = startPosition;
		}
		transform.localPosition = pos;
	}
}

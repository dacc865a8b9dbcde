using UnityEngine;

public sealed class MeshOptimizer : MonoBehaviour
{
	Vector3 TransPos;

	// Use this for initialization
	void Start ()
	{
		// .mesh returns this object's own copy, so optimizing leaves the shared asset unchanged.
		Mesh mesh = GetComponent<MeshFilter>().mesh;
		mesh.Optimize();
	}
}

using UnityEngine;

// A projectile's trail: while enabled it keeps the last positions of its object (up to maxPoints, for length seconds)
// in its LineRenderer; disabling it clears the trail.
public class Trail : MonoBehaviour
{
	public float length = 0.25f;
	public int maxPoints = 16;

	readonly System.Collections.Generic.List<Vector3> points = new System.Collections.Generic.List<Vector3>();
	readonly System.Collections.Generic.List<float> times = new System.Collections.Generic.List<float>();
	LineRenderer line;

	void OnEnable()
	{
		line = GetComponent<LineRenderer>();
		points.Clear();
		times.Clear();
	}

	void OnDisable()
	{
		points.Clear();
		times.Clear();
		if (line != null)
		{
			line.SetVertexCount(0);
		}
	}

	void LateUpdate()
	{
		points.Add(transform.position);
		times.Add(Time.time);
		while (points.Count > 0 && (points.Count > maxPoints || Time.time - times[0] > length))
		{
			points.RemoveAt(0);
			times.RemoveAt(0);
		}
		if (line != null)
		{
			line.SetVertexCount(points.Count);
			for (int i = 0; i < points.Count; ++i)
			{
				line.SetPosition(i, points[i]);
			}
		}
	}
}

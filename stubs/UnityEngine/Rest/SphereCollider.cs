// Stand-in for Unity's UnityEngine.SphereCollider: a sphere (center, radius) scaled by the largest axis of its transform's scale.
namespace UnityEngine
{
	public class SphereCollider : Collider
	{
		public Vector3 center { get; set; }

		public float radius { get; set; } = 0.5f;

		float WorldRadius
		{
			get
			{
				Vector3 s = transform.lossyScale;
				return radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
			}
		}

		public override Bounds bounds
		{
			get
			{
				float r = WorldRadius;
				return new Bounds(transform.TransformPoint(center), new Vector3(r, r, r) * 2f);
			}
		}

		internal override bool IntersectRay(Ray ray, out float distance, out Vector3 normal)
		{
			Vector3 c = transform.TransformPoint(center);
			float r = WorldRadius;
			Vector3 toOrigin = ray.origin - c;
			float b = Vector3.Dot(toOrigin, ray.direction);
			float q = toOrigin.sqrMagnitude - r * r;
			float disc = b * b - q;
			distance = 0f;
			normal = Vector3.zero;
			if (q < 0f || disc < 0f || b > 0f)
			{
				return false;
			}
			distance = -b - Mathf.Sqrt(disc);
			normal = (ray.GetPoint(distance) - c).normalized;
			return true;
		}
	}
}

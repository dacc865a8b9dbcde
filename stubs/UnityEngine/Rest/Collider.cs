// Stand-in for Unity's UnityEngine.Collider: a shape on its transform that rays can hit; the base answers with its world bounding box, the shapes refine it.
namespace UnityEngine
{
	public class Collider : Component
	{
		public bool enabled { get; set; } = true;

		public bool isTrigger { get; set; }

		public virtual Bounds bounds
		{
			get { return new Bounds(transform.position, Vector3.zero); }
		}

		public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			hitInfo = new RaycastHit();
			float distance;
			Vector3 normal;
			if (!enabled || !IntersectRay(ray, out distance, out normal) || distance > maxDistance)
			{
				return false;
			}
			hitInfo.collider = this;
			hitInfo.distance = distance;
			hitInfo.point = ray.GetPoint(distance);
			hitInfo.normal = normal;
			return true;
		}

		internal virtual bool IntersectRay(Ray ray, out float distance, out Vector3 normal)
		{
			Bounds b = bounds;
			return IntersectBox(ray.origin, ray.direction, b.min, b.max, out distance, out normal);
		}

		internal static bool IntersectBox(Vector3 origin, Vector3 direction, Vector3 min, Vector3 max, out float distance, out Vector3 normal)
		{
			float tNear = float.NegativeInfinity;
			float tFar = float.PositiveInfinity;
			int nearAxis = -1;
			float nearSign = 0f;
			distance = 0f;
			normal = Vector3.zero;
			for (int axis = 0; axis < 3; axis++)
			{
				float o = origin[axis];
				float d = direction[axis];
				if (Mathf.Abs(d) < 1e-8f)
				{
					if (o < min[axis] || o > max[axis])
					{
						return false;
					}
					continue;
				}
				float t1 = (min[axis] - o) / d;
				float t2 = (max[axis] - o) / d;
				float sign = -1f;
				if (t1 > t2)
				{
					float swap = t1;
					t1 = t2;
					t2 = swap;
					sign = 1f;
				}
				if (t1 > tNear)
				{
					tNear = t1;
					nearAxis = axis;
					nearSign = sign;
				}
				tFar = Mathf.Min(tFar, t2);
				if (tNear > tFar || tFar < 0f)
				{
					return false;
				}
			}
			if (tNear < 0f)
			{
				// The ray starts inside the box: Unity does not report the box it starts in.
				return false;
			}
			distance = tNear;
			if (nearAxis >= 0)
			{
				Vector3 n = Vector3.zero;
				n[nearAxis] = nearSign;
				normal = n;
			}
			return true;
		}
	}
}

// Stand-in for Unity's UnityEngine.BoxCollider: a box (center, size) in its transform's space; rays are tested against the oriented box.
namespace UnityEngine
{
	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; }

		public Vector3 size { get; set; } = Vector3.one;

		public override Bounds bounds
		{
			get { return Renderer.TransformBounds(transform, new Bounds(center, size)); }
		}

		internal override bool IntersectRay(Ray ray, out float distance, out Vector3 normal)
		{
			Vector3 localOrigin = transform.InverseTransformPoint(ray.origin);
			Vector3 localDirection = transform.InverseTransformPoint(ray.origin + ray.direction) - localOrigin;
			Vector3 half = size * 0.5f;
			Vector3 localNormal;
			if (!IntersectBox(localOrigin, localDirection, center - half, center + half, out distance, out localNormal))
			{
				normal = Vector3.zero;
				return false;
			}
			normal = transform.TransformDirection(localNormal);
			return true;
		}
	}
}

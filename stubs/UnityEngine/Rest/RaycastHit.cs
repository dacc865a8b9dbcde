// Stand-in for Unity's UnityEngine.RaycastHit: what a ray hit: the collider, where, the surface normal and how far along the ray.
namespace UnityEngine
{
	public struct RaycastHit
	{
		public Vector3 point { get; set; }

		public Vector3 normal { get; set; }

		public float distance { get; set; }

		public Collider collider { get; internal set; }

		public Transform transform
		{
			get { return collider != null ? collider.transform : null; }
		}
	}
}

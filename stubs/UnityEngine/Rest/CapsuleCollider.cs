// Stand-in for Unity's UnityEngine.CapsuleCollider: a capsule (center, radius, height along direction 0=X 1=Y 2=Z); rays are tested against its box.
namespace UnityEngine
{
	public class CapsuleCollider : Collider
	{
		public Vector3 center { get; set; }

		public float radius { get; set; } = 0.5f;

		public float height { get; set; } = 2f;

		public int direction { get; set; } = 1;

		public override Bounds bounds
		{
			get
			{
				Vector3 size = new Vector3(radius * 2f, radius * 2f, radius * 2f);
				size[direction] = Mathf.Max(height, radius * 2f);
				return Renderer.TransformBounds(transform, new Bounds(center, size));
			}
		}
	}
}

// Stand-in for Unity's UnityEngine.CharacterController: an upright capsule collider (center, radius, height) that rays hit by its box.
namespace UnityEngine
{
	public class CharacterController : Collider
	{
		public Vector3 center { get; set; }

		public float radius { get; set; } = 0.5f;

		public float height { get; set; } = 2f;

		public override Bounds bounds
		{
			get { return Renderer.TransformBounds(transform, new Bounds(center, new Vector3(radius * 2f, Mathf.Max(height, radius * 2f), radius * 2f))); }
		}
	}
}

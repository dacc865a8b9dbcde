// Stand-in for Unity's UnityEngine.MeshCollider: a collider shaped by a mesh; rays are tested against the mesh's box on the transform.
namespace UnityEngine
{
	public class MeshCollider : Collider
	{
		public Mesh sharedMesh { get; set; }

		public override Bounds bounds
		{
			get
			{
				if (sharedMesh == null)
				{
					return base.bounds;
				}
				return Renderer.TransformBounds(transform, sharedMesh.bounds);
			}
		}
	}
}

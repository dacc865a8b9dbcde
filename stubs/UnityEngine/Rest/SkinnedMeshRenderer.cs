// Stand-in for Unity's UnityEngine.SkinnedMeshRenderer: keeps its mesh, bones and root bone; bounds come from its own mesh.
namespace UnityEngine
{
	public class SkinnedMeshRenderer : Renderer
	{
		public Mesh sharedMesh { get; set; }

		public Transform[] bones { get; set; } = new Transform[0];

		public Transform rootBone { get; set; }

		protected override Mesh BoundsMesh()
		{
			return sharedMesh;
		}
	}
}

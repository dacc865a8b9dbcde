// Stand-in for Unity's UnityEngine.MeshFilter: holds the mesh a renderer draws; `mesh` gives this filter its own copy once like Unity.
namespace UnityEngine
{
	public sealed class MeshFilter : Component
	{
		public Mesh sharedMesh { get; set; }

		public Mesh mesh
		{
			get
			{
				if (sharedMesh == null)
				{
					sharedMesh = new Mesh();
					sharedMesh.m_InstancedBy = this;
				}
				else if (sharedMesh.m_InstancedBy != this)
				{
					sharedMesh = Mesh.Copy(sharedMesh);
					sharedMesh.m_InstancedBy = this;
				}
				return sharedMesh;
			}
			set
			{
				sharedMesh = value;
				if (value != null)
				{
					value.m_InstancedBy = this;
				}
			}
		}
	}
}

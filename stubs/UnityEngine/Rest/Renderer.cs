// Stand-in for Unity's UnityEngine.Renderer: keeps its materials and flags; `material` gives this renderer its own copy once like Unity; bounds come from the mesh on the transform.
namespace UnityEngine
{
	public class Renderer : Component
	{
		Material[] m_SharedMaterials = new Material[0];

		public bool enabled { get; set; } = true;

		public bool castShadows { get; set; } = true;

		public bool receiveShadows { get; set; } = true;

		public bool useLightProbes { get; set; }

		public Transform lightProbeAnchor { get; set; }

		public Material sharedMaterial
		{
			get { return m_SharedMaterials.Length > 0 ? m_SharedMaterials[0] : null; }
			set { SetSlot(0, value, false); }
		}

		public Material[] sharedMaterials
		{
			get { return (Material[])m_SharedMaterials.Clone(); }
			set
			{
				m_SharedMaterials = value != null ? (Material[])value.Clone() : new Material[0];
			}
		}

		public Material material
		{
			get
			{
				if (m_SharedMaterials.Length == 0 || m_SharedMaterials[0] == null)
				{
					return null;
				}
				Instance(0);
				return m_SharedMaterials[0];
			}
			set { SetSlot(0, value, true); }
		}

		public Material[] materials
		{
			get
			{
				for (int i = 0; i < m_SharedMaterials.Length; i++)
				{
					Instance(i);
				}
				return (Material[])m_SharedMaterials.Clone();
			}
			set
			{
				sharedMaterials = value;
				foreach (Material m in m_SharedMaterials)
				{
					if (m != null)
					{
						m.m_InstancedBy = this;
					}
				}
			}
		}

		public Bounds bounds
		{
			get
			{
				Mesh mesh = BoundsMesh();
				if (mesh == null)
				{
					return new Bounds(transform.position, Vector3.zero);
				}
				return TransformBounds(transform, mesh.bounds);
			}
		}

		protected virtual Mesh BoundsMesh()
		{
			MeshFilter filter = GetComponent<MeshFilter>();
			return filter != null ? filter.sharedMesh : null;
		}

		internal static Bounds TransformBounds(Transform t, Bounds local)
		{
			Vector3 c = local.center;
			Vector3 e = local.extents;
			Bounds world = new Bounds(t.TransformPoint(c - e), Vector3.zero);
			for (int i = 1; i < 8; i++)
			{
				Vector3 corner = new Vector3((i & 1) != 0 ? e.x : -e.x, (i & 2) != 0 ? e.y : -e.y, (i & 4) != 0 ? e.z : -e.z);
				world.Encapsulate(t.TransformPoint(c + corner));
			}
			return world;
		}

		void Instance(int slot)
		{
			Material shared = m_SharedMaterials[slot];
			if (shared != null && shared.m_InstancedBy != this)
			{
				Material copy = new Material(shared);
				copy.name = shared.name + " (Instance)";
				copy.m_InstancedBy = this;
				m_SharedMaterials[slot] = copy;
			}
		}

		void SetSlot(int slot, Material value, bool owned)
		{
			if (m_SharedMaterials.Length <= slot)
			{
				System.Array.Resize(ref m_SharedMaterials, slot + 1);
			}
			m_SharedMaterials[slot] = value;
			if (owned && value != null)
			{
				value.m_InstancedBy = this;
			}
		}
	}
}

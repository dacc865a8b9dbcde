// Stand-in for Unity's UnityEngine.Mesh: vertex, index, uv and colour arrays kept as given, with bounds worked out from them.
namespace UnityEngine
{
	public sealed class Mesh : Object
	{
		Vector3[] m_Vertices = new Vector3[0];
		Vector2[] m_Uv = new Vector2[0];
		Vector2[] m_Uv2 = new Vector2[0];
		Color[] m_Colors = new Color[0];
		int[] m_Triangles = new int[0];
		internal MeshFilter m_InstancedBy;

		public bool isDynamic { get; private set; }

		public Bounds bounds { get; set; }

		public Vector3[] vertices
		{
			get { return (Vector3[])m_Vertices.Clone(); }
			set
			{
				m_Vertices = value != null ? (Vector3[])value.Clone() : new Vector3[0];
				RecalculateBounds();
			}
		}

		public Vector2[] uv
		{
			get { return (Vector2[])m_Uv.Clone(); }
			set { m_Uv = value != null ? (Vector2[])value.Clone() : new Vector2[0]; }
		}

		public Vector2[] uv2
		{
			get { return (Vector2[])m_Uv2.Clone(); }
			set { m_Uv2 = value != null ? (Vector2[])value.Clone() : new Vector2[0]; }
		}

		public Color[] colors
		{
			get { return (Color[])m_Colors.Clone(); }
			set { m_Colors = value != null ? (Color[])value.Clone() : new Color[0]; }
		}

		public int[] triangles
		{
			get { return (int[])m_Triangles.Clone(); }
			set
			{
				int[] indices = value != null ? value : new int[0];
				for (int i = 0; i < indices.Length; i++)
				{
					if (indices[i] < 0 || indices[i] >= m_Vertices.Length)
					{
						Debug.LogError("Mesh.triangles is out of bounds: index " + indices[i] + " with " + m_Vertices.Length + " vertices");
						return;
					}
				}
				m_Triangles = (int[])indices.Clone();
				RecalculateBounds();
			}
		}

		public void Clear()
		{
			m_Vertices = new Vector3[0];
			m_Uv = new Vector2[0];
			m_Uv2 = new Vector2[0];
			m_Colors = new Color[0];
			m_Triangles = new int[0];
			bounds = new Bounds(Vector3.zero, Vector3.zero);
		}

		public void RecalculateBounds()
		{
			if (m_Vertices.Length == 0)
			{
				bounds = new Bounds(Vector3.zero, Vector3.zero);
				return;
			}
			Vector3 min = m_Vertices[0];
			Vector3 max = m_Vertices[0];
			for (int i = 1; i < m_Vertices.Length; i++)
			{
				min = Vector3.Min(min, m_Vertices[i]);
				max = Vector3.Max(max, m_Vertices[i]);
			}
			bounds = new Bounds((min + max) * 0.5f, max - min);
		}

		internal static Mesh Copy(Mesh source)
		{
			Mesh copy = new Mesh();
			copy.name = source.name + " Instance";
			copy.m_Vertices = source.m_Vertices;
			copy.m_Uv = source.m_Uv;
			copy.m_Uv2 = source.m_Uv2;
			copy.m_Colors = source.m_Colors;
			copy.m_Triangles = source.m_Triangles;
			copy.bounds = source.bounds;
			copy.isDynamic = source.isDynamic;
			return copy;
		}

		public void MarkDynamic()
		{
			isDynamic = true;
		}

		public void Optimize()
		{
			// Reordering for the GPU's vertex cache changes nothing a script can see; the arrays stay as given.
		}
	}
}

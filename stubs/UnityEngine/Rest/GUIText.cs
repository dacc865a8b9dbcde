// Stand-in for Unity's UnityEngine.GUIText: keeps its text and gives it a material of its own to colour.
namespace UnityEngine
{
	public sealed class GUIText : GUIElement
	{
		Material m_Material;

		public string text { get; set; } = string.Empty;

		public Material material
		{
			get
			{
				if (m_Material == null)
				{
					m_Material = new Material(Shader.Find("GUI/Text Shader"));
				}
				return m_Material;
			}
			set { m_Material = value; }
		}
	}
}

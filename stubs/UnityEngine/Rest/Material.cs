// Stand-in for Unity's UnityEngine.Material: a shader and its property values kept by name; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Material : Object
	{
		internal Renderer m_InstancedBy;
		Shader m_Shader;
		Dictionary<string, Color> m_Colors = new Dictionary<string, Color>();
		Dictionary<string, float> m_Floats = new Dictionary<string, float>();
		Dictionary<string, Texture> m_Textures = new Dictionary<string, Texture>();
		Dictionary<string, Vector4> m_Vectors = new Dictionary<string, Vector4>();
		Dictionary<string, Vector2> m_TextureOffsets = new Dictionary<string, Vector2>();
		Dictionary<string, Vector2> m_TextureScales = new Dictionary<string, Vector2>();

		public Material(Shader shader)
		{
			m_Shader = shader;
			name = shader != null ? shader.name : string.Empty;
		}

		public Material(Material source)
		{
			m_Shader = source.m_Shader;
			name = source.name;
			CopyPropertiesFromMaterial(source);
		}

		public Shader shader
		{
			get { return m_Shader; }
			set { m_Shader = value; }
		}

		public string[] shaderKeywords { get; set; } = new string[0];

		public int renderQueue { get; set; } = 2000;

		public Color color
		{
			get { return GetColor("_Color"); }
			set { SetColor("_Color", value); }
		}

		public Texture mainTexture
		{
			get { return GetTexture("_MainTex"); }
			set { SetTexture("_MainTex", value); }
		}

		public Vector2 mainTextureOffset
		{
			get { return GetTextureOffset("_MainTex"); }
			set { SetTextureOffset("_MainTex", value); }
		}

		public Vector2 mainTextureScale
		{
			get { return GetTextureScale("_MainTex"); }
			set { SetTextureScale("_MainTex", value); }
		}

		public void SetColor(string propertyName, Color value)
		{
			m_Colors[propertyName] = value;
		}

		public Color GetColor(string propertyName)
		{
			Color value;
			return m_Colors.TryGetValue(propertyName, out value) ? value : new Color(0f, 0f, 0f, 0f);
		}

		public void SetFloat(string propertyName, float value)
		{
			m_Floats[propertyName] = value;
		}

		public float GetFloat(string propertyName)
		{
			float value;
			return m_Floats.TryGetValue(propertyName, out value) ? value : 0f;
		}

		public void SetTexture(string propertyName, Texture value)
		{
			m_Textures[propertyName] = value;
		}

		public Texture GetTexture(string propertyName)
		{
			Texture value;
			return m_Textures.TryGetValue(propertyName, out value) ? value : null;
		}

		public void SetTextureOffset(string propertyName, Vector2 offset)
		{
			m_TextureOffsets[propertyName] = offset;
		}

		public Vector2 GetTextureOffset(string propertyName)
		{
			Vector2 value;
			return m_TextureOffsets.TryGetValue(propertyName, out value) ? value : Vector2.zero;
		}

		public void SetTextureScale(string propertyName, Vector2 scale)
		{
			m_TextureScales[propertyName] = scale;
		}

		public Vector2 GetTextureScale(string propertyName)
		{
			Vector2 value;
			return m_TextureScales.TryGetValue(propertyName, out value) ? value : Vector2.one;
		}

		public void SetVector(string propertyName, Vector4 value)
		{
			m_Vectors[propertyName] = value;
		}

		public Vector4 GetVector(string propertyName)
		{
			Vector4 value;
			if (m_Vectors.TryGetValue(propertyName, out value))
			{
				return value;
			}
			Color c = GetColor(propertyName);
			return new Vector4(c.r, c.g, c.b, c.a);
		}

		public bool HasProperty(string propertyName)
		{
			return m_Colors.ContainsKey(propertyName) || m_Floats.ContainsKey(propertyName) || m_Textures.ContainsKey(propertyName)
				|| m_Vectors.ContainsKey(propertyName) || m_TextureOffsets.ContainsKey(propertyName) || m_TextureScales.ContainsKey(propertyName);
		}

		public bool SetPass(int pass)
		{
			return m_Shader != null;
		}

		public void CopyPropertiesFromMaterial(Material source)
		{
			m_Colors = new Dictionary<string, Color>(source.m_Colors);
			m_Floats = new Dictionary<string, float>(source.m_Floats);
			m_Textures = new Dictionary<string, Texture>(source.m_Textures);
			m_Vectors = new Dictionary<string, Vector4>(source.m_Vectors);
			m_TextureOffsets = new Dictionary<string, Vector2>(source.m_TextureOffsets);
			m_TextureScales = new Dictionary<string, Vector2>(source.m_TextureScales);
			shaderKeywords = (string[])source.shaderKeywords.Clone();
			renderQueue = source.renderQueue;
		}
	}
}

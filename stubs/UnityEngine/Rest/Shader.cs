// Stand-in for Unity's UnityEngine.Shader: a named shader (Find answers one instance per name) and the global shader values kept by name.
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Shader : Object
	{
		static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();
		static readonly Dictionary<string, Color> s_GlobalColors = new Dictionary<string, Color>();
		static readonly Dictionary<string, Vector4> s_GlobalVectors = new Dictionary<string, Vector4>();

		Shader(string shaderName)
		{
			name = shaderName;
		}

		public static int globalMaximumLOD { get; set; } = int.MaxValue;

		public static Shader Find(string name)
		{
			if (string.IsNullOrEmpty(name))
			{
				return null;
			}
			Shader shader;
			if (!s_Shaders.TryGetValue(name, out shader))
			{
				shader = new Shader(name);
				s_Shaders[name] = shader;
			}
			return shader;
		}

		public static void SetGlobalColor(string propertyName, Color color)
		{
			s_GlobalColors[propertyName] = color;
		}

		public static void SetGlobalVector(string propertyName, Vector4 vec)
		{
			s_GlobalVectors[propertyName] = vec;
		}

		public static void WarmupAllShaders()
		{
			Debug.Log("Shader.WarmupAllShaders: " + s_Shaders.Count + " shaders known");
		}
	}
}

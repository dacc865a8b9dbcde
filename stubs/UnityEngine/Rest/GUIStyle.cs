// Stand-in for Unity's UnityEngine.GUIStyle: a named style for the immediate-mode GUI (a string names a style of the skin, as in Unity).
namespace UnityEngine
{
	public sealed class GUIStyle
	{
		public GUIStyle()
		{
			name = string.Empty;
		}

		public string name { get; set; }

		public static implicit operator GUIStyle(string str)
		{
			GUIStyle style = new GUIStyle();
			style.name = str;
			return style;
		}
	}
}

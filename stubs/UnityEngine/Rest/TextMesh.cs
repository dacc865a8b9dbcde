// Stand-in for Unity's UnityEngine.TextMesh: keeps the text it shows, its colour and font size.
namespace UnityEngine
{
	public sealed class TextMesh : Component
	{
		public string text { get; set; } = string.Empty;

		public Color color { get; set; } = Color.white;

		public int fontSize { get; set; }
	}
}

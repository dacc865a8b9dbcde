// Stand-in for Unity's UnityEngine.Gizmos: scene-view drawing, which a player never shows; the colour is kept.
namespace UnityEngine
{
	public sealed class Gizmos
	{
		public static Color color { get; set; } = Color.white;

		public static void DrawLine(Vector3 from, Vector3 to)
		{
			// Gizmos only show in the editor's scene view.
		}

		public static void DrawSphere(Vector3 center, float radius)
		{
			// Gizmos only show in the editor's scene view.
		}

		public static void DrawWireCube(Vector3 center, Vector3 size)
		{
			// Gizmos only show in the editor's scene view.
		}

		public static void DrawIcon(Vector3 center, string name)
		{
			// Gizmos only show in the editor's scene view.
		}
	}
}

// Stand-in for Unity's UnityEngine.RenderSettings: the scene's fog and ambient light, kept as set.
namespace UnityEngine
{
	public sealed class RenderSettings : Object
	{
		public static bool fog { get; set; }

		public static FogMode fogMode { get; set; } = FogMode.ExponentialSquared;

		public static Color fogColor { get; set; } = new Color(0.5f, 0.5f, 0.5f, 1f);

		public static float fogDensity { get; set; } = 0.01f;

		public static Color ambientLight { get; set; } = new Color(0.2f, 0.2f, 0.2f, 1f);
	}
}

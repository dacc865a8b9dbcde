// Stand-in for Unity's UnityEngine.LightmapSettings: the scene's baked light probes (none unless set).
namespace UnityEngine
{
	public sealed class LightmapSettings : Object
	{
		public static LightProbes lightProbes { get; set; }
	}
}

using UnityEngine;

namespace ZALVATIA
{
	// Carries a scene's baked light probes; SceneGroup assigns the first one it finds once the scenes are loaded.
	public sealed class LightProbeHelper : MonoBehaviour
	{
		public LightProbes lightProbes;

		public void Assign()
		{
			LightmapSettings.lightProbes = lightProbes;
		}
	}
}

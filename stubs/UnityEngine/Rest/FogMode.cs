// Stand-in for Unity's UnityEngine.FogMode: fog falloff modes.
namespace UnityEngine
{
	public enum FogMode
	{
		ExponentialSquared = 3
	}
}

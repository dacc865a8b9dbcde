// Stand-in for Unity's UnityEngine.LightShadows: light shadow types.
namespace UnityEngine
{
	public enum LightShadows
	{
		None = 0,
		Hard = 1
	}
}

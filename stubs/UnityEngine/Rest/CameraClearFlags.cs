// Stand-in for Unity's UnityEngine.CameraClearFlags: how a camera clears its background.
namespace UnityEngine
{
	public enum CameraClearFlags
	{
		Skybox = 1,
		Depth = 3
	}
}

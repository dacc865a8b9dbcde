// Stand-in for Unity's UnityEngine.PlayMode: how Animation.Play treats other playing states.
namespace UnityEngine
{
	public enum PlayMode
	{
		StopSameLayer = 0,
		StopAll = 4
	}
}

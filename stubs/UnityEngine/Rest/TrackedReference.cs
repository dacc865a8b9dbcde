// Stand-in for Unity's UnityEngine.TrackedReference: the base of engine-owned handles such as AnimationState.
namespace UnityEngine
{
	public class TrackedReference
	{
	}
}

// Stand-in for Unity's UnityEngine.AnimatorCullingMode: Animator culling modes.
namespace UnityEngine
{
	public enum AnimatorCullingMode
	{
		AlwaysAnimate = 0
	}
}

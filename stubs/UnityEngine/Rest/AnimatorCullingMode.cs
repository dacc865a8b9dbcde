// Stand-in for Unity's UnityEngine.AnimatorCullingMode: Animator culling modes.
namespace UnityEngine
{
	public enum AnimatorCullingMode
	{
		AlwaysAnimate = 0,
		BasedOnRenderers = 1,
		CullCompletely = 2
	}
}

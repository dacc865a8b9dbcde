// Stand-in for Unity's UnityEngine.StaticBatchingUtility: static batching only merges draw calls on the GPU, so Combine has nothing a script can see to change.
namespace UnityEngine
{
	public sealed class StaticBatchingUtility
	{
		public static void Combine(GameObject[] gos, GameObject staticBatchRoot)
		{
			// No draw calls to merge without a GPU: the objects, meshes and transforms stay as they are.
		}
	}
}

// Stand-in for Unity's UnityEngine.Caching: the cache of downloaded asset bundles, which nothing fills here (there are no bundles).
namespace UnityEngine
{
	public sealed class Caching
	{
		public static bool CleanCache()
		{
			return true;
		}
	}
}

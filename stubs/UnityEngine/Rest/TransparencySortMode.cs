// Stand-in for Unity's UnityEngine.TransparencySortMode: how a camera sorts transparent objects.
namespace UnityEngine
{
	public enum TransparencySortMode
	{
		Orthographic = 2
	}
}

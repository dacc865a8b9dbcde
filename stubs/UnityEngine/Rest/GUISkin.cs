// Stand-in for Unity's UnityEngine.GUISkin: an asset of GUI styles; only its type is used.
namespace UnityEngine
{
	public sealed class GUISkin : ScriptableObject
	{
	}
}

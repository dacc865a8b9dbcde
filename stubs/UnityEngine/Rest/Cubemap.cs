// Stand-in for Unity's UnityEngine.Cubemap: a six-faced texture asset; only its type is used.
namespace UnityEngine
{
	public class Cubemap : Texture
	{
	}
}

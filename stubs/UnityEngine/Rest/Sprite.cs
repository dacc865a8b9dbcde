// Stand-in for Unity's UnityEngine.Sprite: a sprite asset; only its type is used.
namespace UnityEngine
{
	public sealed class Sprite : Object
	{
	}
}

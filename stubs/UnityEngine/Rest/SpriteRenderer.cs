// Stand-in for Unity's UnityEngine.SpriteRenderer: only its type is used (a reference kept to force the type in).
namespace UnityEngine
{
	public sealed class SpriteRenderer : Renderer
	{
	}
}

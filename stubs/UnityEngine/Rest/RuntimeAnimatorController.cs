// Stand-in for Unity's UnityEngine.RuntimeAnimatorController: an animator controller asset; only its identity is used.
namespace UnityEngine
{
	public class RuntimeAnimatorController : Object
	{
	}
}

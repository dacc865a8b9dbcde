// Stand-in for Unity's UnityEngine.YieldInstruction: base of the values a coroutine yields to wait on the engine.
namespace UnityEngine
{
	public class YieldInstruction
	{
	}
}

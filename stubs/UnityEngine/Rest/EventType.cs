// Stand-in for Unity's UnityEngine.EventType: the kinds of immediate-mode GUI events (Unity's values).
namespace UnityEngine
{
	public enum EventType
	{
	}
}

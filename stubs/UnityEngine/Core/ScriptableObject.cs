// Stand-in for Unity's UnityEngine.ScriptableObject: a data object not attached to a GameObject; gets Awake/OnEnable when created.
namespace UnityEngine
{
	public class ScriptableObject : Object
	{
	}
}

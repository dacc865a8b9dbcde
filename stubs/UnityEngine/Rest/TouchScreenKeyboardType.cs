// Stand-in for Unity's UnityEngine.TouchScreenKeyboardType: on-screen keyboard layouts.
namespace UnityEngine
{
	public enum TouchScreenKeyboardType
	{
		Default = 0
	}
}

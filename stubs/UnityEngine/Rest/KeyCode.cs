// Stand-in for Unity's UnityEngine.KeyCode: key codes (the keys the scripts ask about).
namespace UnityEngine
{
	public enum KeyCode
	{
		Escape = 27,
		I = 105,
		LeftShift = 304
	}
}

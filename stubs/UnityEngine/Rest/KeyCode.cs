// Stand-in for Unity's UnityEngine.KeyCode: key codes (the keys the scripts ask about and their neighbours).
namespace UnityEngine
{
	public enum KeyCode
	{
		None = 0,
		Backspace = 8,
		Tab = 9,
		Return = 13,
		Escape = 27,
		Space = 32,
		A = 97,
		I = 105,
		UpArrow = 273,
		DownArrow = 274,
		RightArrow = 275,
		LeftArrow = 276,
		RightShift = 303,
		LeftShift = 304,
		Menu = 319,
		Mouse0 = 323,
		Mouse1 = 324
	}
}

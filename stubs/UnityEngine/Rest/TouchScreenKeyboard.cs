// Stand-in for Unity's UnityEngine.TouchScreenKeyboard: an on-screen keyboard nobody types on: it opens with the given text and stays open until hidden.
namespace UnityEngine
{
	public class TouchScreenKeyboard
	{
		TouchScreenKeyboard(string text, TouchScreenKeyboardType keyboardType)
		{
			this.text = text ?? string.Empty;
			active = true;
		}

		public string text { get; set; }

		public bool active { get; set; }

		public bool done { get; private set; }

		public bool wasCanceled { get; private set; }

		public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType, bool autocorrection, bool multiline, bool secure, bool alert, string textPlaceholder)
		{
			return new TouchScreenKeyboard(text, keyboardType);
		}
	}
}

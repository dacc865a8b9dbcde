// Stand-in for Unity's UnityEngine.GUI: the immediate-mode GUI with no screen and no pointer: nothing is drawn, no button is ever clicked and controls hand back the value they were given.
namespace UnityEngine
{
	public class GUI
	{
		public static Color color { get; set; } = Color.white;

		public static int depth { get; set; }

		public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

		public static void Label(Rect position, string text)
		{
			Label(position, text, (GUIStyle)"label");
		}

		public static void Label(Rect position, string text, GUIStyle style)
		{
			// Nothing to draw on: a label has no other effect.
		}

		public static void Box(Rect position, string text)
		{
			// Nothing to draw on: a box has no other effect.
		}

		public static bool Button(Rect position, string text)
		{
			return false;
		}

		public static bool Toggle(Rect position, bool value, string text)
		{
			return value;
		}

		public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue)
		{
			return Mathf.Clamp(value, Mathf.Min(leftValue, rightValue), Mathf.Max(leftValue, rightValue));
		}
	}
}

// Stand-in for Unity's UnityEngine.Input: a device with no touches and no keys, and a mouse that stays
// still and unpressed unless the player's host moves or presses it (SetMouse); GetTouch is out of range like Unity.
using System;

namespace UnityEngine
{
	public sealed class Input
	{
		public static int touchCount
		{
			get { return 0; }
		}

		static Vector3 s_MousePosition = Vector3.zero;
		static bool s_MousePressed;
		static int s_MouseChangedFrame = -1;

		public static Vector3 mousePosition
		{
			get { return s_MousePosition; }
		}

		// The host's mouse: where it is and whether its first button is held; a change shows as
		// GetMouseButtonDown/Up during the next frame.
		public static void SetMouse(Vector3 position, bool pressed)
		{
			s_MousePosition = position;
			if (pressed != s_MousePressed)
			{
				s_MousePressed = pressed;
				s_MouseChangedFrame = Time.frameCount;
			}
		}

		public static Touch GetTouch(int index)
		{
			if (index < 0 || index >= touchCount)
			{
				throw new ArgumentException("Index out of bounds.");
			}
			return new Touch();
		}

		public static bool GetKey(KeyCode key)
		{
			return false;
		}

		public static bool GetKeyDown(KeyCode key)
		{
			return false;
		}

		internal static void Reset()
		{
			s_MousePosition = Vector3.zero;
			s_MousePressed = false;
			s_MouseChangedFrame = -1;
		}

		public static bool GetMouseButton(int button)
		{
			return button == 0 && s_MousePressed;
		}

		public static bool GetMouseButtonDown(int button)
		{
			return GetMouseButton(button) && s_MouseChangedFrame == Time.frameCount;
		}

		public static bool GetMouseButtonUp(int button)
		{
			return button == 0 && !s_MousePressed && s_MouseChangedFrame == Time.frameCount;
		}
	}
}

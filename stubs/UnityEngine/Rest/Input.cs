// Stand-in for Unity's UnityEngine.Input: a device with no touches, no keys and no mouse pressed: every query answers "nothing", and GetTouch is out of range like Unity.
using System;

namespace UnityEngine
{
	public sealed class Input
	{
		public static int touchCount
		{
			get { return 0; }
		}

		public static Vector3 mousePosition
		{
			get { return Vector3.zero; }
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

		public static bool GetMouseButton(int button)
		{
			return false;
		}

		public static bool GetMouseButtonDown(int button)
		{
			return false;
		}

		public static bool GetMouseButtonUp(int button)
		{
			return false;
		}
	}
}

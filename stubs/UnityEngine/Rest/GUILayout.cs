// Stand-in for Unity's UnityEngine.GUILayout: the automatic-layout GUI with no screen: areas and scroll views nest as in Unity, nothing is drawn and scroll positions stay where they are.
using System;

namespace UnityEngine
{
	public class GUILayout
	{
		static int s_AreaDepth;
		static int s_ScrollDepth;

		public static void BeginArea(Rect screenRect)
		{
			s_AreaDepth++;
		}

		public static void EndArea()
		{
			if (s_AreaDepth == 0)
			{
				throw new ArgumentException("You are pushing more GUIClips than you are popping. Make sure they are balanced");
			}
			s_AreaDepth--;
		}

		public static Vector2 BeginScrollView(Vector2 scrollPosition)
		{
			s_ScrollDepth++;
			return scrollPosition;
		}

		public static void EndScrollView()
		{
			if (s_ScrollDepth == 0)
			{
				throw new ArgumentException("EndScrollView called without a matching BeginScrollView");
			}
			s_ScrollDepth--;
		}

		public static void Label(string text)
		{
			// Nothing to draw on: a label has no other effect.
		}
	}
}

// Stand-in for Unity's UnityEngine.GL: the low-level immediate drawing calls with no GPU: the begin/end and matrix nesting is checked, nothing is drawn.
using System;

namespace UnityEngine
{
	public sealed class GL
	{
		public const int QUADS = 7;

		static int s_Mode = -1;
		static int s_MatrixDepth;

		public static void Begin(int mode)
		{
			s_Mode = mode;
		}

		public static void End()
		{
			if (s_Mode < 0)
			{
				Debug.LogError("GL.End requires a matching GL.Begin");
			}
			s_Mode = -1;
		}

		public static void Vertex3(float x, float y, float z)
		{
			CheckInBegin("GL.Vertex3");
		}

		public static void Color(Color c)
		{
			CheckInBegin("GL.Color");
		}

		public static void TexCoord2(float x, float y)
		{
			CheckInBegin("GL.TexCoord2");
		}

		public static void PushMatrix()
		{
			s_MatrixDepth++;
		}

		public static void PopMatrix()
		{
			if (s_MatrixDepth == 0)
			{
				throw new InvalidOperationException("GL.PopMatrix without GL.PushMatrix");
			}
			s_MatrixDepth--;
		}

		public static void LoadOrtho()
		{
			// The orthographic projection would only matter to vertices that are drawn.
		}

		static void CheckInBegin(string call)
		{
			if (s_Mode < 0)
			{
				Debug.LogError(call + " called outside GL.Begin/GL.End");
			}
		}
	}
}

// Stand-in for Unity's UnityEngine.Mathf: float maths helpers with Unity's semantics (RoundToInt rounds half to even, Sign(0) is 1, Lerp clamps t).
using System;

namespace UnityEngine
{
	public struct Mathf
	{
		public const float PI = (float)Math.PI;
		public const float Infinity = float.PositiveInfinity;
		public const float NegativeInfinity = float.NegativeInfinity;
		public const float Deg2Rad = PI / 180f;
		public const float Rad2Deg = 180f / PI;
		public static readonly float Epsilon = float.Epsilon;

		public static float Sin(float f) { return (float)Math.Sin(f); }
		public static float Cos(float f) { return (float)Math.Cos(f); }
		public static float Tan(float f) { return (float)Math.Tan(f); }
		public static float Acos(float f) { return (float)Math.Acos(f); }
		public static float Atan(float f) { return (float)Math.Atan(f); }
		public static float Atan2(float y, float x) { return (float)Math.Atan2(y, x); }
		public static float Sqrt(float f) { return (float)Math.Sqrt(f); }
		public static float Abs(float f) { return Math.Abs(f); }
		public static int Abs(int value) { return Math.Abs(value); }
		public static float Pow(float f, float p) { return (float)Math.Pow(f, p); }
		public static float Ceil(float f) { return (float)Math.Ceiling(f); }
		public static float Floor(float f) { return (float)Math.Floor(f); }
		public static float Round(float f) { return (float)Math.Round(f); }
		public static int CeilToInt(float f) { return (int)Math.Ceiling(f); }
		public static int FloorToInt(float f) { return (int)Math.Floor(f); }
		public static int RoundToInt(float f) { return (int)Math.Round(f); }
		public static float Sign(float f) { return f >= 0f ? 1f : -1f; }

		public static float Min(float a, float b) { return a < b ? a : b; }
		public static int Min(int a, int b) { return a < b ? a : b; }
		public static float Max(float a, float b) { return a > b ? a : b; }
		public static int Max(int a, int b) { return a > b ? a : b; }

		public static float Clamp(float value, float min, float max)
		{
			if (value < min)
			{
				return min;
			}
			return value > max ? max : value;
		}

		public static int Clamp(int value, int min, int max)
		{
			if (value < min)
			{
				return min;
			}
			return value > max ? max : value;
		}

		public static float Clamp01(float value)
		{
			return Clamp(value, 0f, 1f);
		}

		public static float Lerp(float a, float b, float t)
		{
			return a + (b - a) * Clamp01(t);
		}

		// Where value lies between a and b as a fraction in [0, 1]; 0 when a and b are the same.
		public static float InverseLerp(float a, float b, float value)
		{
			if (a == b)
			{
				return 0f;
			}
			return Clamp01((value - a) / (b - a));
		}

		// Steps current towards target by at most maxDelta, without passing it.
		public static float MoveTowards(float current, float target, float maxDelta)
		{
			if (current < target)
			{
				return Math.Min(current + maxDelta, target);
			}
			return Math.Max(current - maxDelta, target);
		}

		// t wrapped into [0, length).
		public static float Repeat(float t, float length)
		{
			return t - Floor(t / length) * length;
		}

		// t going up from 0 to length and back down again, over and over.
		public static float PingPong(float t, float length)
		{
			t = Repeat(t, length * 2f);
			return t <= length ? t : length * 2f - t;
		}

		// Equal within a small tolerance that grows with the size of the numbers (1e-5 for numbers up to 1).
		public static bool Approximately(float a, float b)
		{
			float scale = Math.Max(1f, Math.Max(Math.Abs(a), Math.Abs(b)));
			return Math.Abs(a - b) <= 1e-5f * scale;
		}
	}
}

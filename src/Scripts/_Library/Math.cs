using UnityEngine;

namespace ZALVATIA
{
	public static class Math
	{
		public const float TWOPI = 2f * Mathf.PI;

		public static int Abs(int value)
		{
			return value < 0 ? -value : value;
		}

		public static float Abs(float value)
		{
			return value < 0f ? -value : value;
		}

		public static int Min(int a, int b)
		{
			return a < b ? a : b;
		}

		public static float Min(float a, float b)
		{
			return a < b ? a : b;
		}

		public static int Max(int a, int b)
		{
			return a > b ? a : b;
		}

		public static float Max(float a, float b)
		{
			return a > b ? a : b;
		}

		public static int Limit(int value, int min, int max)
		{
			return value < min ? min : (value > max ? max : value);
		}

		public static float Limit(float value, float min, float max)
		{
			return value < min ? min : (value > max ? max : value);
		}

		// Wraps value into [min, max).
		public static int Wrap(int value, int min, int max)
		{
			int range = max - min;
			if (range <= 0)
			{
				return min;
			}
			int offset = (value - min) % range;
			return min + (offset < 0 ? offset + range : offset);
		}

		public static float DegToRad(float degrees)
		{
			return degrees * Mathf.Deg2Rad;
		}

		public static float RadToDeg(float radians)
		{
			return radians * Mathf.Rad2Deg;
		}

		public static float Atan2f(float y, float x)
		{
			return (float)System.Math.Atan2(y, x);
		}

		// The signed smallest angle (radians, in [-PI, PI]) that turns 'from' into 'to'.
		public static float AngleDiff(float from, float to)
		{
			float diff = (to - from) % TWOPI;
			if (diff > Mathf.PI)
			{
				diff -= TWOPI;
			}
			else if (diff < -Mathf.PI)
			{
				diff += TWOPI;
			}
			return diff;
		}

		public static float magnitudeXY(Vector3 v)
		{
			return Mathf.Sqrt(v.x * v.x + v.y * v.y);
		}

		public static float Round(float value, int digits)
		{
			return (float)System.Math.Round(value, digits);
		}

		// Drops the digits after the given number of decimals.
		public static float Truncate(float value, int digits)
		{
			double scale = System.Math.Pow(10, digits);
			return (float)(System.Math.Truncate(value * scale) / scale);
		}

		public static int NumberOfBitsSet(uint value)
		{
			int count = 0;
			while (value != 0)
			{
				value &= value - 1;
				count++;
			}
			return count;
		}
	}
}

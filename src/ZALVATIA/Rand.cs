namespace ZALVATIA
{
	// The game's random numbers (bounds inclusive for the int forms).
	public static class Rand
	{
		static readonly System.Random random = new System.Random();

		public static int RandomInt()
		{
			return random.Next();
		}

		public static int RandomInt(int max)
		{
			return RandomInt(0, max);
		}

		public static int RandomInt(int min, int max)
		{
			if (max <= min)
			{
				return min;
			}
			return random.Next(min, max + 1);
		}

		public static uint Random32()
		{
			return (uint)random.Next(1 << 16) << 16 | (uint)random.Next(1 << 16);
		}

		// In [0, range).
		public static float RandomFloat(float range)
		{
			return (float)random.NextDouble() * range;
		}

		public static float RandomFastFloat(float range)
		{
			return RandomFloat(range);
		}
	}
}

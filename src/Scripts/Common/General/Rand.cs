// The ZALVATIA random numbers for scripts outside that namespace.
public static class Rand
{
	public static float RandomFloat(float range)
	{
		return ZALVATIA.Rand.RandomFloat(range);
	}

	public static float RandomFastFloat(float range)
	{
		return ZALVATIA.Rand.RandomFastFloat(range);
	}
}

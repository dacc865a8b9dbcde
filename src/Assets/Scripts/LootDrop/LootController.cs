// Whether loot can be collected: only while the level is being played (not paused, not in its
// intro or outro).
public static class LootController
{
	public static bool IsLooting { get; private set; }

	public static void StartLooting()
	{
		IsLooting = true;
	}

	public static void StopLooting()
	{
		IsLooting = false;
	}
}

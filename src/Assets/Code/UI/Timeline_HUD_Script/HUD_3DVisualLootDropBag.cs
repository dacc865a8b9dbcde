/*
 * Provides a lazily found, cached single instance of the loot bag collect HUD.
 */
using UnityEngine;

public sealed class HUD_3DVisualLootDropBag : HUD_3DCollectHUD
{


    private static HUD_3DVisualLootDropBag instance;

	public HUD_3DVisualLootDropBag()
	{
	}
	/// <summary>
	/// Objects at the root of a hierarchy, such as prefab assets that FindObjectsOfTypeAll returns,
	/// are skipped, and the last match wins. When nothing matches, null is returned and the search
	/// repeats on the next access.
	/// </summary>
	public static HUD_3DVisualLootDropBag Instance
	{
		get
		{
			if (instance == null)
			{
                HUD_3DVisualLootDropBag[] objs = UnityEngine.Resources.FindObjectsOfTypeAll(typeof(HUD_3DVisualLootDropBag)) as HUD_3DVisualLootDropBag[];

				for (int i = 0; i < objs.Length; i++)
				{
					if (objs[i].transform.parent != null)
					{
						if (instance != null)
						{
							UnityEngine.Debug.LogError("HUD singleton " + objs.GetType().Name + " has " + objs.Length + " items. more than 1 in scene!!!");
						}

						instance = objs[i];
					}
				}
			}

			return instance;
		}
	}
}

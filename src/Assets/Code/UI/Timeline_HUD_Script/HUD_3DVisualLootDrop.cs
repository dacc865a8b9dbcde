/*
 * Spawns a loot-drop visual that moves to the collect HUD using one of two timelines, one for guns
 * and one for everything else. Each collected item adds one to the loot bag's count.
 */
using UnityEngine;
using Fabric;

public sealed class HUD_3DVisualLootDrop : HUD_MoveToCollectHUD
{
	public HUD_3DVisualLootDrop()
	{
	}
	public GameObject lootDropGunTimeline;
	public GameObject lootDropOtherTimeline;

	public void Spawn(Vector3 vWorld, LootDropType type)
	{		
		bool isGun = type == LootDropType.Gun;

		// Only the timeline that matches the drop type is spawned and left active; the other is
		// deactivated. A timeline that is not assigned is skipped.
		GameObject TargetTimelineInstance = isGun ? lootDropGunTimeline : lootDropOtherTimeline;

		if (TargetTimelineInstance)
		{
			Spawn(vWorld, TargetTimelineInstance, string.Empty, 0f);
		}

		if (lootDropOtherTimeline)
		{
			lootDropOtherTimeline.SetActive(isGun == false);
		}

		if (lootDropGunTimeline)
		{
			lootDropGunTimeline.SetActive(isGun == true);
		}
	}

	public override void ItemCollected()
	{
		HUD_3DVisualLootDropBag.Instance.IncrementCollectCount(1.0f);
	}
}

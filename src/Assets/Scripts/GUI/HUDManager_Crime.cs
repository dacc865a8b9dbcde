using UnityEngine;

// The game's HUD manager: the level HUD manager with the prefabs of the crime game's HUD
// (boss target, hit and head-shot overheads, damage text, card reward animations and cards).
public class HUDManager_Crime : HUDManager
{
	public GameObject hudBossTargetPrefab = null;
	public GameObject hudCriticalHitOverhead = null;
	public GameObject hudHeadShotOverhead = null;
	public GameObject hudDamageHitText = null;
	public GameObject hudCardRewardAnimCommon = null;
	public GameObject hudCardRewardAnimUncommon = null;
	public GameObject hudCardRewardAnimRare = null;
	public GameObject hudCardRewardAnimEpic = null;
	public GameObject hudCardRewardAnimLegendary = null;
	public GameObject prefabRewardCard = null;
	public GameObject prefabRewardCardJigsaw = null;

	public static HUDManager_Crime Instance
	{
		get { return instance as HUDManager_Crime; }
	}
}

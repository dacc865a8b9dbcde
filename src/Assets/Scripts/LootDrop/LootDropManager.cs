/*
 * Chooses, per level, which LootDrop components are live and what each one pays, then answers
 * award queries and keeps a running cash total. On "OnSceneReady" it gathers the LootDrops under
 * the action controller's stages and disables them all. It then re-enables only some of them,
 * based on the mission type. Loot-collection missions get their single-drop items back.
 * Hidden-loot missions get non-single items, each with assigned cash and box indices. Other
 * mission types keep every drop disabled. The award methods read the lists and map filled here,
 * and "OnLevelExit" clears them.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using ZALVATIA;


public class LootDropManager : MonoSingletonAuto<LootDropManager>
{
	CA csh = new CA(0, 0);
	List<LootDrop> levelSingleDropItems = new List<LootDrop>();
	List<LootDrop> levelMultiDropItems = new List<LootDrop>();
	/// <summary>
	/// Per-drop award for hidden-loot missions; one drop can carry cash, a box index, or both.
	/// </summary>
	Dictionary<LootDrop,LootDropManager.CashLoot> levelMultiDropCashLootMap = new Dictionary<LootDrop,LootDropManager.CashLoot>();


	void Awake()
	{
		this.RegisterEventListeners();
	}


	private void RegisterEventListeners()
	{
		EventSet.EventDelegate onScenceReady = (MonoBehaviour obj, System.EventArgs args) => {OnSceneReady();};
		EventManager.AddListener("OnSceneReady", onScenceReady);

		EventSet.EventDelegate onLevelReady = (MonoBehaviour obj, System.EventArgs args) => {OnLevelReady();};
		EventManager.AddListener("OnLevelReady", onLevelReady);

		EventSet.EventDelegate onLevelExit = (MonoBehaviour obj, System.EventArgs args) => {OnLevelExit();};
		EventManager.AddListener("OnLevelExit", onLevelExit);
	}


	void OnSceneReady()
	{
		FixupLootItems();
	}


	void OnLevelReady()
	{

	}


	void OnLevelExit()
	{
		ReleaseLootItems();
	}


	private bool IsLootMission(MetaMissionType stageType)
	{
		if(stageType == MetaMissionType.LootCollection ||
		   stageType == MetaMissionType.CartelRaidLootCollection ||
		   stageType == MetaMissionType.HiddenLoot ||
		   stageType == MetaMissionType.CartelRaidHiddenLoot)
		{
			return true;
		}

		return false;		
	}


	private bool IsLootCollectionMission(MetaMissionType stageType)
	{
		if(stageType == MetaMissionType.LootCollection || 
		   stageType == MetaMissionType.CartelRaidLootCollection )
		{
			return true;
		}
		return false;
	}


	private bool IsHiddenLootMission(MetaMissionType stageType)
	{
		if(stageType == MetaMissionType.HiddenLoot ||
		   stageType == MetaMissionType.CartelRaidHiddenLoot)
		{
			return true;
		}
		
		return false;
	}


	private bool IsRaidMission(MetaMissionType stageType)
	{
		if(stageType == MetaMissionType.CartelRaidLootCollection ||
		   stageType == MetaMissionType.CartelRaidHiddenLoot)
		{
			return true;
		}

		return false;
	}


	private void FixupLootItems()
	{
		// Resetting the total before the controller check means even a scene without an
		// ActionController starts from zero.
		csh = new CA(0, 0);
		
		if ( !MonoSingleton<ActionController>.ValidInstance() )
		{
			return;
		}
		
		IList<ActionStage> stages = MonoSingleton<ActionController>.Instance.ActionStages();

		List<LootDrop> lootDrops = new List<LootDrop>();
		List<Safeboxes> safeboxes = new List<Safeboxes>();

		levelSingleDropItems.Clear();
		levelMultiDropItems.Clear();

		foreach(ActionStage stage in stages)
		{
			// Passing true includes inactive children, so drops under stages that are not yet
			// active are still gathered.
			lootDrops.AddRange( stage.GetComponentsInChildren<LootDrop>( true ) );
			safeboxes.AddRange( stage.GetComponentsInChildren<Safeboxes>(true)  );
		}

		// Every drop starts disabled, and the mission-specific pass below re-enables only the ones
		// it keeps.
		DisableAllLootDrops(lootDrops);

		MetaMissionType stageType = MissionManager.ActiveMissionInstance.stageType;

		if(IsLootCollectionMission(stageType))
		{
			FixupLootItems_LootCollection(lootDrops);
		}
		else if(IsHiddenLootMission(stageType))
		{
			FixupLootItems_HiddenLoot(lootDrops);
		}
	}


	private void ReleaseLootItems()
	{
		levelSingleDropItems.Clear();
		levelMultiDropItems.Clear();
		levelMultiDropCashLootMap.Clear();
	}


	private void DisableAllLootDrops(IList<LootDrop> lootDrops)
	{
		foreach(LootDrop lootDrop in lootDrops)
		{
			lootDrop.enabled = false;
		}
	}


	private void FixupLootItems_LootCollection(IList<LootDrop>lootDrops)
	{
		foreach(LootDrop lootDrop in lootDrops)
		{
			if(lootDrop.singleDrop)
			{
				lootDrop.enabled = true;
				levelSingleDropItems.Add(lootDrop);
			}
		}
	}


	public int GetBoxCount()
	{
		if(MissionManager.ActiveMissionInstance == null)
		{
			return 0;
		}

		MetaMissionType stageType = MissionManager.ActiveMissionInstance.stageType;
		if(IsLootCollectionMission(stageType))
		{
			// Both loot mission kinds report at most one box: 1 when BoxCap is positive, else 0.
			return (MissionManager.ActiveMissionInstance.BoxCap > 0) ? 1 : 0;
		}
		else if(IsHiddenLootMission(stageType))
		{
			return (MissionManager.ActiveMissionInstance.BoxCap > 0) ? 1 : 0;
		}
		else
		{
			return 0;
		}
	}


	
	private void FixupLootItems_HiddenLoot(IList<LootDrop>lootDrops)
	{
		List<LootDrop> drops = new List<LootDrop>( lootDrops.Where(x => !x.singleDrop).Select(x => x) );
		LootDrop[] dropsArr = drops.ToArray();

		// Four of every whole five drops get cash only. For example, 12 drops gives 12/5 = 2, so 8
		// cash drops, and a CashCap of 400 pays each of them 50.
		int numCashOnlyDrops = 4 * (drops.Count / 5);
		float cashAward = MissionManager.ActiveMissionInstance.CashCap;
		int numLootDrops = MissionManager.ActiveMissionInstance.BoxCap;

		float cashPer = cashAward / (float)numCashOnlyDrops;
		int cash = 0;
		int loot = 0;
		for(int i=0; i < numCashOnlyDrops; i++)
		{
			LootDrop lootDrop = drops.PopRandom();
			levelMultiDropCashLootMap[lootDrop] = new CashLoot(cashPer, -1);
			levelMultiDropItems.Add(lootDrop);
		}

		// The drops still left each take the next box index, counting from 0, until BoxCap indices
		// are handed out or the drops run out. With 4 left and BoxCap 3 they get 0, 1 and 2.
		if(drops.Count > 0)
		{
			for(; loot < numLootDrops && drops.Count > 0; loot++)
			{
				LootDrop lootDrop = drops.PopRandom();
				levelMultiDropCashLootMap[lootDrop] = new CashLoot(0, loot);
				levelMultiDropItems.Add(lootDrop);
			}
		}

		// If the drops ran out first, the unassigned indices go to random cash-only drops, which
		// then pay both. For example, BoxCap 6 with 4 left assigns 4 and 5 to two of the 8 cash
		// drops.
		if(loot != numLootDrops)
		{
			drops.AddRange(levelMultiDropItems.Where(x => levelMultiDropCashLootMap[x].loot == -1));

			for(; loot < numLootDrops && drops.Count > 0; loot++)
			{
				LootDrop lootDrop = drops.PopRandom();
				// CashLoot is a class, so this updates the entry already held in the map.
				levelMultiDropCashLootMap[lootDrop].loot = loot;
			}
		}

		// Drops never picked stay disabled from DisableAllLootDrops.
		foreach(LootDrop lootDrop in levelMultiDropItems)
		{
			lootDrop.enabled = true;
		}
	}


	public bool IsActiveLootItem(LootDrop lootItem)
	{
		if(MissionManager.ActiveMissionInstance == null)
		{
			return false;
		}

		MetaMissionType stageType = MissionManager.ActiveMissionInstance.stageType;
		if(IsLootCollectionMission(stageType))
		{
			return levelSingleDropItems.Contains(lootItem);
		}
		else if(IsHiddenLootMission(stageType))
		{
			return levelMultiDropItems.Contains(lootItem);
		}
		else
		{
			return false;
		}
	}


	/// <summary>
	/// Loot-collection drops all pay the full CashCap over 20 drops. Hidden-loot drops pay their
	/// own assigned share over 3 drops, or nothing if they are not in the map.
	/// </summary>
	public void GetCashAward(LootDrop lootItem, out float cashAward, out int numCashDrops)
	{
		cashAward = 0.0f;
		numCashDrops = 0;

		MetaMissionType stageType = MissionManager.ActiveMissionInstance.stageType;
		if(IsLootCollectionMission(stageType))
		{
			cashAward = MissionManager.ActiveMissionInstance.CashCap;
			numCashDrops = 20;
		}
		else if(IsHiddenLootMission(stageType))
		{
			LootDropManager.CashLoot cashLoot;
			if(levelMultiDropCashLootMap.TryGetValue(lootItem, out cashLoot))
			{
				cashAward = cashLoot.cash;
				numCashDrops = 3;
			}
		}
	}


	/// <summary>
	/// For hidden loot, baseBoxID is the drop's assigned index, and numDrops is 1 when an index was
	/// assigned and 0 when it is -1. Loot collection returns index 0 with BoxCap drops.
	/// </summary>
	public void GetLootAward(LootDrop lootItem, out int baseBoxID, out int numDrops)
	{
		baseBoxID = 0;
		numDrops = 0;

		MetaMissionType stageType = MissionManager.ActiveMissionInstance.stageType;
		if(IsLootCollectionMission(stageType))
		{
			baseBoxID = 0;
			numDrops = MissionManager.ActiveMissionInstance.BoxCap;
		}
		else if(IsHiddenLootMission(stageType))
		{
			LootDropManager.CashLoot cashLoot;
			if(levelMultiDropCashLootMap.TryGetValue(lootItem, out cashLoot))
			{
				baseBoxID = cashLoot.loot;
				numDrops = (cashLoot.loot==-1) ? 0 : 1;
			}
		}
	}


	public float CashAward()
	{
		return MissionManager.ActiveMissionInstance.CashCap;
	}

	public int NumCashDrops()
	{
		return 10;
	}

	public int BaseLootID()
	{
		return 0;
	}

	public int NumLootDrops()
	{
		return 1;
	}

	public void AddCash(float cash)
	{
		// Builds a new CA from the old val plus the amount and carries syncval across unchanged.
		// It then shows the total on the HUD, truncated to an int.
		csh = new CA( (csh.val() + cash), csh.syncval() );

		HUDManager.GetHUDElementComponent<HUD_3DCashAmount>("HUD_CashAmount").SetCash( (int)csh.val(), false );

		// Adjust the HP bar for missions with more cash than max target hp
		HUD_RaidCashBar.AdjustHealth( -cash );
	}

	public float TotalCashDropped()
	{
		return csh.val();
	}


	/// <summary>
	/// Raid missions report no finishing cash; other missions report the whole running total.
	/// </summary>
	public float FinishingCashDropped()
	{
		MetaMissionType stageType = MissionManager.ActiveMissionInstance.stageType;

		if(IsRaidMission(stageType))
		{
			return 0.0f;
		}

		return TotalCashDropped();
	}


	public float SyncCash()
	{
		return csh.syncval();
	}


	/// <summary>
	/// Award record for one hidden-loot drop; a loot value of -1 means no box index was assigned.
	/// </summary>
	private class CashLoot
	{
		public float cash;
		public int loot;

		public CashLoot(float _cash, int _loot)
		{
			cash = _cash;
			loot = _loot;
		}
	}
}

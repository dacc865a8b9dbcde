/*
 * Releases cash and loot boxes gradually as a damageable item loses health, but only when
 * LootDropManager marks this object as an active loot item. Start binds the item's health source
 * and asks the manager for the cash award and box range. It turns these into a cash-per-health
 * rate and random health thresholds. Each hit clamps its damage to the remaining health and pays
 * cash in fixed-size drops as an accumulator fills. It then requests the current box once health
 * falls below that box's threshold.
 */
using UnityEngine;
using System.Collections.Generic;

// The LootDrop class is responsible for instantiating cash and items on command of the LootDropManager.

public class LootDrop : MonoBehaviour, IItemHit
{
	public		bool					singleDrop = false;
		
	private		float					healthToCash = 0.0f;
	private		float					minCashDrop = 0.0f;
	private		float					cashDropAccumulator = 0.0f;

	private		float					maxCash;
	private		float					totalCashDropped = 0.0f;
	
	private		int						maxBoxes;
	
	private		float					currentHealth = 0.0f;
	private		float					maxHealth = 0.0f;
	private		int						currentDropBox = 0;
	
	private		List<float>				lootDropThresholds = new List<float>();
	private		List<int>				lootBoxIDs = new List<int>();
	private		List<bool>				lootDropped = new List<bool>();
	
	private		IItemHealth				lootItem;

	
	public		float					debugShowCash = 1234.0f;
	public		int						debugShowNumCashDrops = -1;
	public		int						debugShowBaseBox = -1;
	public		int						debugShowNumBoxDrops = -1;
	
	
	private void Start()
	{
		if (MonoSingletonAuto<LootDropManager>.Instance.IsActiveLootItem(this))
		{
			BindLootItem();
	
			// Cash setup
			float cashAward = 0.0f;
			int numCashDrops = 0;
			
			int baseLootBoxID = 0;
			int numLootBoxesDrops = 0;
			
			MonoSingletonAuto<LootDropManager>.Instance.GetCashAward(this, out cashAward, out numCashDrops);
			MonoSingletonAuto<LootDropManager>.Instance.GetLootAward(this, out baseLootBoxID, out numLootBoxesDrops);
			
			// InitCashDrop zeroes maxBoxes, so it has to run before InitLootDrops, which sets the
			// real box count.
			InitCashDrop(cashAward, numCashDrops);
			InitLootDrops(baseLootBoxID, numLootBoxesDrops);
		
			// Set debug
			debugShowCash = cashAward;
			debugShowNumCashDrops = numCashDrops;
			
			debugShowBaseBox = baseLootBoxID;
			debugShowNumBoxDrops = numLootBoxesDrops;
		}
	}
	
	public static void CloneOnDestroy(GameObject goSrc, GameObject goDst)
	{
		LootDrop src = goSrc.GetComponent<LootDrop>();
		
		if (src != null)
		{
			LootDrop dst = goDst.AddComponent<LootDrop>();
			
			// copy members
			dst.singleDrop = src.singleDrop;
			
			dst.healthToCash = src.healthToCash;
			dst.minCashDrop = src.minCashDrop;
			dst.cashDropAccumulator = src.cashDropAccumulator;

			dst.maxCash = src.maxCash;
			dst.maxBoxes = src.maxBoxes;
			
			// Lists are reference types, so the copy shares the threshold, ID and dropped-flag
			// lists with the source.
			dst.lootDropThresholds = src.lootDropThresholds;
			dst.lootBoxIDs = src.lootBoxIDs;
			dst.lootDropped = src.lootDropped;
			
			dst.currentHealth = src.currentHealth;
			dst.currentDropBox = src.currentDropBox;
			
			// The item reference is not copied; it is looked up again on the destination object.
			dst.BindLootItem(); 
		}
	}
	
	private void BindLootItem()
	{
		// Inactive children are searched too, and the first IItemHealth found is used.
		MonoBehaviour[] behaviours = GetComponentsInChildren<MonoBehaviour>(true);
		
		foreach (MonoBehaviour b in behaviours)
		{
			IItemHealth itemHealth = b as IItemHealth;
			
			if (itemHealth != null)
			{
				lootItem = itemHealth;
				break;
			}
		}
	}
	
	// Cash setup
	private void InitCashDrop(float cashAward, int numDrops)
	{
		currentHealth = lootItem.StartingHealth();
		maxCash = cashAward;
		maxBoxes = 0;
		// This is cash per point of health; e.g. an award of 100 over 200 health gives 0.5, and 10
		// drops make each drop 10.
		healthToCash = maxCash / currentHealth;
		maxHealth = currentHealth;
		
		minCashDrop = cashAward / numDrops;
		cashDropAccumulator = 0.0f;
	}
	
	
	private void InitLootDrops(int baseLootID, int numDrops)
	{

		currentHealth = lootItem.StartingHealth();
		maxBoxes = numDrops;
		currentDropBox = 0;
		
		for (int i = 0; i < numDrops; i++)
		{
			// Each threshold is starting health scaled by 0.1 plus Rand.RandomFloat(0.5). Box IDs
			// run on from the base, e.g. base 4 with three drops gives 4, 5, 6.
			lootDropThresholds.Add((0.1f + Rand.RandomFloat(0.5f)) * currentHealth);
			lootBoxIDs.Add(baseLootID + i);
			lootDropped.Add(false);
		}
	}
	
	private void InitCashAndLootDrop()
	{
		int numLootBoxesDrops = MonoSingletonAuto<LootDropManager>.Instance.GetBoxCount();
		
		InitCashDrop(MissionManager.ActiveMissionInstance.CashCap, 10);
		InitLootDrops(0, numLootBoxesDrops);			
	}

	
	
	// Event fired to us from something that derives from IItemHit:
	public void OnHit(HitInfo hitInfo)
	{
		if (lootItem != null)
		{
			float	attackDamage = hitInfo.GetHitDamage(hitInfo.receiverDamageHandler);

			// Health is read before damage is applied, because ApplyDamage clamps against it.
			currentHealth = lootItem.CurrentHealth();

			ApplyDamage(attackDamage, hitInfo.hitPoint);

			if (maxBoxes > 0 && currentDropBox < lootDropThresholds.Count)
			{
				if (!lootDropped[currentDropBox])
				{
					if (lootItem.CurrentHealth() < lootDropThresholds[currentDropBox])
					{
						DropLoot(currentDropBox, transform.position);
					}
				}

				// The index moves on only once the box is flagged, so if DropLoot returned early
				// the same threshold is tried again on the next hit.
				if (lootDropped[currentDropBox])
				{
					currentDropBox++;
				}
			}
		}
	}
	
	
	private void ApplyDamage(float damage, Vector3 hitPoint)
	{
		// Damage beyond the remaining health earns nothing; e.g. 30 damage at 0.5 cash per health
		// adds 15, which releases one drop of 10 and leaves 5.
		float amtApply = Mathf.Min(damage, currentHealth);
		
		cashDropAccumulator += amtApply * healthToCash;

		if (totalCashDropped < maxCash && cashDropAccumulator >= minCashDrop && maxCash > 0.0f)
		{
			while ( cashDropAccumulator >= minCashDrop )
			{
				float dropAmt = (cashDropAccumulator >= minCashDrop ? minCashDrop : cashDropAccumulator);

				TriggerCashDropFX(hitPoint);
				
				// Alert manager of cash drop
				MonoSingletonAuto<LootDropManager>.Instance.AddCash(dropAmt);
				
				cashDropAccumulator -= minCashDrop;

				// Safety
				cashDropAccumulator = Mathf.Max(0.0f, cashDropAccumulator);
				
				totalCashDropped += dropAmt;
			}
		}
	}
	
	
	// The cash drop fx is generated locally for the instantiating machine only, with no online sync.
	private void TriggerCashDropFX(Vector3 hitPoint)
	{
		GameObject obj = MonoSingleton<GameResourceHolder>.Instance.GetReferencedPrefab("Money_Drop");
		
		if ((bool)obj)
		{
			SceneManager.ObjectPools.Instantiate(obj, hitPoint, Quaternion.identity, SceneManager.GetPartition(PartitionID.VFX), false);
		}
	}

	
	private void DropLoot(int dropIndex, Vector3 hitPoint)
	{
		// While the session is closed or another box request is pending, nothing is flagged and
		// the box stays open for a later hit.
		if (!MissionManager.ActiveMissionInstance.sessionOpen)
			return;
		if (MissionManager.ActiveMissionInstance.boxRequestInFlight)
			return;
		if (!lootDropped[dropIndex])
		{
			
			// The flag is set before the request goes out, so later hits do not ask for this box
			// again while it is pending or after it fails.
			lootDropped[dropIndex] = true;
		
			// Server side says we get the next box, so let's request it.
			MonoSingletonAuto<MissionManager>.Instance.RequestOpenNextBox( delegate(bool error) 
			{
				if (!error)
				{
					GameObject obj = MonoSingleton<GameResourceHolder>.Instance.GetReferencedPrefab("Loot_Drop");
				
					if ((bool)obj)
					{						
						SceneManager.ObjectPools.Instantiate(obj, hitPoint, Quaternion.identity, SceneManager.GetPartition(PartitionID.VFX), false);
					}
				}
				else
				{
					ServerErrorHandler.ProcessServerError();
				}
			});
		}
	}
}

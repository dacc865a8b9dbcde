using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
public class PVPStageEditor
{
	private PVPStageCardDefinition stageCardDefinition;
	private List<PVPDefenderCardDefinition> 	  defenderCardDefinitions = new List<PVPDefenderCardDefinition>(128);
	private List<MetaID> 						  defenderCardIDs	  	  = new List<MetaID>(128);
	private List<int> 							  defenderCardCounts      = new List<int>(128);

	private List<MetaCard> defenderCards = null;

	private MetaID stageCardID;

	private int environmentSkin;

	/// <summary>
	/// True once the defender list differs from what was loaded; CommitToProfile sends nothing
	/// while it is false.
	/// </summary>
	private bool isDirty;

	private PVPStageEditor(){}

	/// <summary>
	/// creates an editor for a new stage of the specific external id
	/// logs an error if the specified stage card definition is not valid
	/// 
	/// This is Deprecated, not being used currently
	/// </summary>
	public PVPStageEditor(int stageCardExID)
	{
		stageCardDefinition = CardDefinitionManager.Instance.CardDefinitionFromExternalID(stageCardExID) as PVPStageCardDefinition;
		if (stageCardDefinition == null)
		{
			Debug.LogError("Invalid stage card external ID : " + stageCardExID);
		}
	}
	/// <summary>
	/// Creates an editor for the specific stage card
	/// logs an error if the specified stage card is not valid
	/// </summary>
	/// <param name="stageCard"></param>
	public PVPStageEditor(MetaCard stageCard,MetaCard[] allDefenderCards,int maxStage)
	{
		// Reset the arrays
		this.defenderCardDefinitions = new List<PVPDefenderCardDefinition>(128);
		this.defenderCardIDs		 = new List<MetaID>(128);
		this.defenderCardCounts      = new List<int>(128);


		// After any early return below, the stage definition can remain null, which NumSlots
		// reports as zero slots.
		if (!stageCard.IsPVPStageCard())
		{
			Debug.LogError("INVALID PVP STAGE CARD");
			return;
		}

		this.defenderCards = allDefenderCards.ToList();

		stageCardID = stageCard.internalID;

		MetaPvPDataStruct pvpData = stageCard.Deserialize();
		if (pvpData == null)
		{
			return;
		}

		int externasID = stageCard.externalID;
		// A nonzero B is a due time; once it has passed, the definition at the next external ID is
		// used instead of the card's own.
		if (pvpData.B != 0)
		{
			ServerTime  dueTime = new ServerTime(pvpData.B.ToString());
			if( dueTime.IsInThePast())
				externasID++;
		}
		stageCardDefinition = CardDefinitionManager.Instance.CardDefinitionFromExternalID<PVPStageCardDefinition>(externasID);
		if (stageCardDefinition == null)
		{
			Debug.LogError("Invalid stage card external ID : " + externasID);
			return;
		}
		
		//build a mapping from defender base id -> defender card
		Dictionary<int, MetaCard> defenderMap = new Dictionary<int, MetaCard>();
		// Keys are type base IDs, so different levels of one defender collapse into a single
		// entry; CI entries are read after DI and overwrite matching keys.
		for (int i = 0; i < pvpData.DI.Length; i++)
		{
			MetaID id = pvpData.DI[i];
			int idx = allDefenderCards.FindIndex(0, x => x.internalID == id);
			if (idx == -1)
			{
				continue;
			}
			MetaCard defenderCard = allDefenderCards[idx];
			PVPDefenderCardDefinition defenderDef = CardDefinitionManager.Instance.CardDefinitionFromExternalID<PVPDefenderCardDefinition>(defenderCard.externalID);
			if (defenderDef != null)
			{
				defenderMap[defenderDef.TypeBaseExternalID()] = defenderCard;
			}
		}
		
		for (int i = 0; i < pvpData.CI.Length; i++)
		{
			MetaID id = pvpData.CI[i];
			int idx = allDefenderCards.FindIndex(0, x => x.internalID == id);
			if (idx == -1)
			{
				continue;
			}
			MetaCard defenderCard = allDefenderCards[idx];
			PVPDefenderCardDefinition defenderDef = CardDefinitionManager.Instance.CardDefinitionFromExternalID<PVPDefenderCardDefinition>(defenderCard.externalID);
			if (defenderDef != null)
			{
				defenderMap[defenderDef.TypeBaseExternalID()] = defenderCard;
			}
		}


		// The stored order is used only when every entry parsed and the flag is on; otherwise the
		// order is rebuilt from the deck counts.
		List<int> defenderOrder = DefenderOrder(pvpData);
		if (defenderOrder.Count == 0 || !MetaConstsManager.metaConsts.pvpUseDefenderOrder)
		{
			defenderOrder = DefaultDefenderOrder(pvpData,allDefenderCards);
		}
		// Repeated base IDs add repeated copies, and base IDs with no card in the map are skipped.
		// The card's own external ID is added, not the base ID.
		foreach (int baseDefenderID in defenderOrder)
		{
			if (!defenderMap.ContainsKey(baseDefenderID))
			{
				continue;
			}
			int extID = defenderMap[baseDefenderID].externalID;

            PVPDefenderCardDefinition defenderCardDefinition = CardDefinitionManager.Instance.CardDefinitionFromExternalID<PVPDefenderCardDefinition>(extID);
            if (defenderCardDefinition != null)
			{
                bool canAddDefender = true;
                if (defenderCardDefinition.isConsumable)
                {
                    // Consumables are only placed on a stage at or past maxStage.
                    canAddDefender = stageCardDefinition.stageNumber >= maxStage;
                }
                if (canAddDefender)
                {
                    // When the slots are full AddDefender refuses, so later defenders that do not
                    // fit are dropped.
                    AddDefender(extID);
                }
			}
		}

		//Add Missing Default Defenders
		foreach (MetaCard card in allDefenderCards)
		{
            PVPDefenderCardDefinition defenderCardDefinition = CardDefinitionManager.Instance.CardDefinitionFromExternalID<PVPDefenderCardDefinition>(card.externalID);
            if (defenderCardDefinition == null)
			{
				continue;
			}
            if (stageCardDefinition.ResolvedExcludeDefenders().Contains(defenderCardDefinition.friendlyID))
			{
				continue;
			}
            int defenderCount  = CountDefenders(defenderCardDefinition.externalID);
            if (defenderCount < defenderCardDefinition.minInstances)
			{
                int toAdd = defenderCardDefinition.minInstances - defenderCount;
                AddDefenders(defenderCardDefinition.externalID,toAdd);
			}
		}

		environmentSkin = pvpData.S;

		// Loading went through AddDefender, which sets the flag; clearing it keeps an untouched
		// stage from being resent.
		isDirty = false;
	}

	/// <summary>
	/// The friendly ID of the stage card underlying this editor
	/// </summary>
	public string StageFriendlyID()
	{
		return stageCardDefinition.friendlyID;
	}

	public MetaID StageMetaID()
	{
		return stageCardID;
	}

	/// <summary>
    /// Returns the number of slots that currently have defenders in them.
    /// </summary>
	public int UsedSlots()
	{
		// A defender can take more than one slot, so this sums numSlots rather than counting
		// entries.
		int slots = 0;
		foreach (PVPDefenderCardDefinition def in defenderCardDefinitions)
		{
			slots += def.numSlots;
		}
		return slots;
	}

	/// <summary>
	/// The number of total defender slots.
	/// </summary>
	public int NumSlots()
	{
        if (stageCardDefinition != null)
        {
		    return stageCardDefinition.defenderSlots;
        }
        else
        {
            return 0;
        }
	}

	public PVPStageCardDefinition StageDefinition()
	{
		return stageCardDefinition;
	}

	/// <summary>
	/// Groups the current defenders by target deck. A defender with several target decks appears
	/// under each one, and each copy is listed separately.
	/// </summary>
	public Dictionary<string, IList<int>> DefenderMap()
	{
		Dictionary<string, IList<int>> map = new Dictionary<string, IList<int>>();
		
		List<PVPDefenderCardDefinition> defs = this.defenderCardDefinitions;
		foreach (PVPDefenderCardDefinition defender in defs)
		{
			int defenderExtID = defender.externalID;

			//Check if a Defender that has Upgraded the InternalID - if so we need to return the defenders map of the upgraded version
			if (defenderCards != null)
			{
				//Check the attached defender if has any deployment timer that has expired - than we need to return the updated defender URL
				//We can only do this with the server for real defenders
				//We can assume that only consumables has this and so basicly we check if this this is a real defender
				MetaCard attachedDefender = defenderCards.Find(x => x.externalID == defenderExtID);
				if (attachedDefender != null)
				{
					MetaPvPDataStruct pvpData = attachedDefender.Deserialize();
					if (pvpData != null)
					{
						// A passed due time on the player's card means the defender has upgraded;
						// the next external ID is reported only if a definition exists for it.
						if (pvpData.B != 0)
						{
							ServerTime dueTime = new ServerTime(pvpData.B.ToString());
							if (dueTime.IsInThePast())
								{
                                    int upgraded = defenderExtID + 1;
                                    if (CardDefinitionManager.Instance.CardDefinitionFromExternalID(upgraded) != null)
                                        defenderExtID = upgraded;
								}
						}
					}
				}
			}

			foreach (string deck in defender.targetDecks)
			{
				// make sure the target deck is in the map
				if (!map.ContainsKey(deck))
				{
					map[deck] = new List<int>();
				}
				map[deck].Add(defenderExtID);

			}
		}
		return map;
	}

	private List<int> DefenderOrder(MetaPvPDataStruct pvpData)
	{
		List<int> defenderOrder = new List<int>();
		if (pvpData == null)
		{
			return defenderOrder;
		}

		if (String.IsNullOrEmpty(pvpData.O))
		{
			return defenderOrder;
		}

		// Entries in O are offsets from the stage card type base ID, the same encoding
		// CommitToProfile writes. For example, base 5000 and "3,7" give 5003 and 5007.
		int baseID = CardDefinitionManager.Instance.CardTypeToBaseExternalID(typeof(PVPStageCard));
		string[] idList = pvpData.O.Split(',');
		foreach (string id in idList)
		{
			int intID = 0;
			if (!int.TryParse(id, out intID))
			{
				Debug.LogError("PVP defender order has an unparsable int32 in it : " + pvpData.O);
				// One bad entry discards the whole order, so the caller falls back to the default
				// order instead of using a partial one.
				defenderOrder.Clear();
				break;
			}
			int defenderExtID = baseID + intID;
			if (CardDefinitionManager.Instance.CardDefinitionFromExternalID(defenderExtID) == null)
			{
				Debug.LogError("Invalid external ID in defender order : " + pvpData.O);
				defenderOrder.Clear();
				break;
			}
			defenderOrder.Add(defenderExtID);
		}
		return defenderOrder;
	}

	private List<int> DefaultDefenderOrder(MetaPvPDataStruct pvpData,MetaCard[] allDefenderCards)
	{
		List<int> defenderCardExIDs = new List<int>();
				
		// Relies on ValidateStage having matched the length of DC to DI.
		for (int i = 0; i < pvpData.DI.Length; i++)
		{
			MetaID id = pvpData.DI[i];
			
			int defenderIndex = allDefenderCards.FindIndex(0, x => x.internalID == id);
			if (defenderIndex == -1)
			{
				continue;
			}
			MetaCard defenderCard = allDefenderCards[defenderIndex];
			
			
			PVPDefenderCardDefinition defenderCardDef = CardDefinitionManager.Instance.CardDefinitionFromExternalID<PVPDefenderCardDefinition>(defenderCard.externalID);
			if (defenderCardDef == null)
			{
				continue;
			}
			int extID = defenderCardDef.TypeBaseExternalID();
			
			// stick the extID in as many times as the external deck indicates
			for (int j = 0; j < pvpData.DC[i]; ++j)
			{
				defenderCardExIDs.Add(extID);
			}
		}

		for (int i = 0; i < pvpData.CI.Length; i++)
		{
			MetaID id = pvpData.CI[i];

			int defenderIndex = allDefenderCards.FindIndex(0, x => x.internalID == id);
			if (defenderIndex == -1)
			{
				continue;
			}
			MetaCard defenderCard = allDefenderCards[defenderIndex];

			PVPDefenderCardDefinition defenderCardDef = CardDefinitionManager.Instance.CardDefinitionFromExternalID<PVPDefenderCardDefinition>(defenderCard.externalID);
			if (defenderCardDef == null)
			{
				continue;
			}

			
			int extID = defenderCardDef.TypeBaseExternalID();
			
			// just stick the defender in once
			if (pvpData.CC[i] >= 1)
			{
				defenderCardExIDs.Add(extID);
			}
		}
		return defenderCardExIDs;
	}



	/// <summary>
	/// Returns true if the specified defender card can be added to this stage
	/// </summary>
	public bool CanAddDefender(int defenderCardExID)
	{
		PVPDefenderCardDefinition def = CardDefinitionManager.Instance.CardDefinitionFromExternalID(defenderCardExID) as PVPDefenderCardDefinition;
		return CanAddDefender(def);
	}

	/// <summary>
	/// adds a defender card of the specified external id, returns false if this is not possible
	/// </summary>
	/// returns true if successful, false otherwise
	public bool AddDefender(int defenderCardExID)
	{
		PVPDefenderCardDefinition def = CardDefinitionManager.Instance.CardDefinitionFromExternalID(defenderCardExID) as PVPDefenderCardDefinition;
		if (!CanAddDefender(defenderCardExID))
		{
			Debug.LogError("NO SLOTS AVAILABLE TO ADD");
			return false;
		}

		defenderCardDefinitions.Add(def);
		isDirty = true;
		return true;
	}

	/// <summary>
	/// Stops at the first refusal; copies added before it stay in the list.
	/// </summary>
	public bool AddDefenders(int defenderCardExID,int count)
	{
		for (int i = 0; i < count; i++)
		{
			if (!AddDefender(defenderCardExID))
			{
				return false;
			}
		}
		return true;
	}

	public int CountDefenders(int defenderCardExID)
	{
		PVPDefenderCardDefinition cardDef = CardDefinitionManager.Instance.CardDefinitionFromExternalID(defenderCardExID) as PVPDefenderCardDefinition;
		int count = 0;
		foreach (PVPDefenderCardDefinition def in defenderCardDefinitions)
		{
			// Matches by definition instance, as returned by the lookup.
			if (def == cardDef)
			{
				count++;
			}
		}
		return count;
	}

	/// <summary>
	/// returns the list of all added defender cards for this stage
	/// </summary>
	public IList<PVPDefenderCardDefinition> DefenderList()
	{
		// This is the editor's own list, not a copy; changes made through it skip the slot check
		// and do not set isDirty.
		return defenderCardDefinitions;
	}

	/// <summary>
	/// removes the defender card of the specified external id from the stage
	/// </summary>
	/// returns true if successful, false otherwise
	public bool RemoveDefender(int defenderCardExID)
	{
		PVPDefenderCardDefinition cardDef = CardDefinitionManager.Instance.CardDefinitionFromExternalID(defenderCardExID) as PVPDefenderCardDefinition;
		if (!defenderCardDefinitions.Contains(cardDef))
		{
			return false;
		}

	    isDirty = true;
		// Removes only the first matching copy.
		defenderCardDefinitions.Remove(cardDef);
		return true;
	}

	/// <summary>
    /// Returns true if the specified defender card can be added to this stage
    /// </summary>
    private bool CanAddDefender(PVPDefenderCardDefinition defenderCardDef)
    {
        int usedSlots = UsedSlots();
        // For example, with 8 slots used, a 3-slot defender and 10 stage slots, 11 > 10, so it is
        // refused.
        if (usedSlots + defenderCardDef.numSlots > stageCardDefinition.defenderSlots)
        {
            return false;
        }

        return true;
    }

	/// <summary>
	/// Returns one definition per base name, limited to defenders the player has a card for, and
	/// skips deprecated and stage-excluded ones.
	/// </summary>
	public List<PVPDefenderCardDefinition> AvailableDefenders()
	{
		List<PVPDefenderCardDefinition> ret = new List<PVPDefenderCardDefinition>();
		IEnumerable<PVPDefenderCardDefinition> allDefendersDefs = CardDefinitionManager.Instance.CardDefinitions(typeof(PVPDefenderCardDefinition)).Cast<PVPDefenderCardDefinition>();
		List<MetaCard>  onlyAvailable = MonoSingletonAuto<ProfileManager>.Instance.PVPDefenderCards().ToList();

		foreach ( PVPDefenderCardDefinition def in allDefendersDefs)
		{
			if (def.deprecated )
			{
				continue;
			}
			string baseName = def.friendlyID.Substring(0,def.friendlyID.IndexOf("_") - 1);
			if (ret.Find(x => x.friendlyID.Contains(baseName)) == null)
			{
				// Do not allow resolved excluded defenders
				if (stageCardDefinition.ResolvedExcludeDefenders().Contains(def.friendlyID))
					continue;

                PVPDefenderCardDefinition defenderCardDefinition = CardDefinitionManager.Instance.CardDefinitionFromExternalID<PVPDefenderCardDefinition>(def.externalID);
                if (defenderCardDefinition		 == null)
					continue;
				// Make sure the player has this defender card
				if (onlyAvailable.Find(x => x.externalID == defenderCardDefinition.externalID) == null)
				{
					continue;
				}
				ret.Add(defenderCardDefinition);
			}
		}
		return ret;
	}

	public List<PVPDefenderCardDefinition> AllDefenders()
	{
		// Starts from the owned list so owned definitions win the base-name check; unowned ones
		// only fill base names not yet covered.
		List<PVPDefenderCardDefinition> ret = AvailableDefenders();
		IEnumerable<PVPDefenderCardDefinition> allDefendersDefs = CardDefinitionManager.Instance.CardDefinitions(typeof(PVPDefenderCardDefinition)).Cast<PVPDefenderCardDefinition>();
		
		foreach ( PVPDefenderCardDefinition def in allDefendersDefs)
		{
			if (def.deprecated )
			{
				continue;
			}
			string baseName = def.friendlyID.Substring(0,def.friendlyID.IndexOf("_") - 1);
			if (ret.Find(x => x.friendlyID.Contains(baseName)) == null)
			{
				// Do not allow resolved excluded defenders
				if (stageCardDefinition.ResolvedExcludeDefenders().Contains(def.friendlyID))
					continue;
				
				ret.Add(def);
			}
		}

		//Sort cards based on the player - shows the non owned cards last - helps with guidence to purchase more cards
		ret.Sort((x,y) => y.SortKey() - x.SortKey());

		return ret;
	}

	/// <summary>
	/// Commits the stage to the ProfileManager by sending a place defender request.
	/// </summary>
	public void CommitToProfile(ServerDataManager.ServerResponseDel del)
	{
		// With nothing changed, no request is sent and the callback fires at once with no error.
		if (isDirty)
		{
			int pvpTypeID = CardDefinitionManager.Instance.CardTypeToBaseExternalID(typeof(PVPStageCard));

			StringBuilder defenderOrder = new StringBuilder();
			defenderCardIDs.Clear();
			defenderCardCounts.Clear();

			foreach (PVPDefenderCardDefinition def in defenderCardDefinitions)
			{
				// Defenders with no matching card in the profile are left out of both the order
				// and the counts.
				MetaCard defenderCard	= MonoSingletonAuto<ProfileManager>.Instance.cards.Find (x=> x.externalID == def.externalID);
				if ( defenderCard == null )
					continue;
				
				// Stored as an offset from the stage card type base ID, matching the decoding in
				// DefenderOrder; negative offsets are not written.
				int defenderExtId = def.TypeBaseExternalID() - pvpTypeID;
				if (defenderExtId >= 0)
				{
					if (defenderOrder.Length != 0)
					{
						defenderOrder.Append(",");
					}
					defenderOrder.Append(defenderExtId.ToString());
				}
				//Cant Add consumables - Cannot Create Those
				if (def.isConsumable)
				{
					// Consumables still appear in the order string above but get no card count.
					continue;
				}

				//Check if we have already added the Metacard before
				int idx		= defenderCardIDs.FindIndex(x=> x == defenderCard.internalID);
				// Counts are grouped by card internal ID, and the two lists share the same index.
				if (idx == -1)
				{
					defenderCardIDs.Add(defenderCard.internalID);
					defenderCardCounts.Add(1);
				}
				else
				{
					defenderCardCounts[idx] += 1;
				}
			}
			string defenderOrderString = String.Empty;
			// With the flag off an empty order is sent, and the constructor ignores the stored
			// order in that case anyway.
			if (MetaConstsManager.metaConsts.pvpUseDefenderOrder)
			{
				defenderOrderString = defenderOrder.ToString();
			}
			MonoSingletonAuto<ProfileManager>.Instance.RequestPvPPlaceDefenders2(stageCardID, defenderCardIDs.ToArray(), defenderCardCounts.ToArray(),defenderOrderString,delegate(bool error)
			{
				del(error);
			});
		}
		else
		{
			del(false);
		}
	}

	public int EnvironmentSkin()
	{
		return environmentSkin;
	}
}

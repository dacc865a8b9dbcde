/*
 * Loads ability card definitions from a server JSON file, registers them with the card definition
 * manager, and keeps the player's equipped, rejected and locked ability cards. Equipped cards
 * drive gameplay: ModifyStat folds each matching boostStat or dropStat entry into a stat value,
 * and the damage string methods append card amounts to a damage string and report them to damage
 * handlers, some deferred as conditions. Mastery, derived from a card's value, raises the numbers
 * written in a card's text before they are used. RegisterCards rebuilds all three lists, then
 * IndexEquippedCards hands out HUD skill slots in equip order. Every lookup goes from a card's
 * externalID to the definition registered by LoadData.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using LitJson;

public class MetaAbilityManager : MonoSingletonAuto<MetaAbilityManager>
{	
	/// <summary>
	/// Stays null until the LoadData callback has parsed the JSON.
	/// </summary>
	private List<AbilityCardDefinition> abilityCardDefs;
 	/// <summary>
 	/// Order matters: ModifyStat and the damage strings apply cards in this order, and
 	/// IndexEquippedCards numbers HUD slots by it.
 	/// </summary>
 	private List<MetaCard> equippedAbilityCards = new List<MetaCard>();	
	private List<MetaCard> rejectedAbilityCards = new List<MetaCard>();
	/// <summary>
	/// Holds selected cards whose definition matches the definition of a locked card (see
	/// RegisterCards), not the locked cards themselves.
	/// </summary>
	private List<MetaCard> lockedAbilityCards = new List<MetaCard>();
	private int equippedWeaponSkill;
	
	public void Start()
	{
	}
	
	public void Awake()
	{
	}
	
	public IEnumerable<AbilityCardDefinition> AbilityCardDefs()
	{
		return abilityCardDefs;
	}	
	
	#region Data Loading, Validation & Manipulation
	/// <summary>
	/// The callback's bool reports success: a parse or registration exception yields false.
	/// Validation runs only after a successful parse and sits outside the try, so its exceptions
	/// are not turned into false.
	/// </summary>
	public void LoadData()
	{
		MonoSingletonAuto<ServerDataManager>.Instance.RequestDataFile("HeistAbilityCards.JSON", 
		(data) => 
		{		
			try
			{
				abilityCardDefs = JsonMapper.ToObject<List<AbilityCardDefinition>>(data);
				// Hooks this manager into card creation, title text, body text and filtering for
				// AbilityCard instances.
				MonoSingletonAuto<CardDefinitionManager>.Instance.RegisterCardDefinitions(
					abilityCardDefs.Cast<CardDefinition>(),
					typeof(AbilityCardDefinition),
					typeof(AbilityCard),
					OnAbilityCardInstanced);

				MonoSingletonAuto<CardDefinitionManager>.Instance.RegisterCardTitleTextMap(
					typeof(AbilityCard), GetAbilityCardTitleText);
				MonoSingletonAuto<CardDefinitionManager>.Instance.RegisterCardBodyTextMap(
					typeof(AbilityCard), GetAbilityCardBodyText);
				MonoSingletonAuto<CardDefinitionManager>.Instance.RegisterCardFilterPredicate(
					typeof(AbilityCard), AbilityCardFilterPredicate);
			}
			catch(Exception)
			{
				return false;
			}
			ValidateAbilityCards();
			
			return true;
		});
	}
	
	/// <summary>
	/// Normalises the parsed arrays so later code can index conditionA[i] for every modifyStatA[i].
	/// </summary>
	public void ValidateAbilityCards()
	{
		foreach(AbilityCardDefinition acd in abilityCardDefs)
		{
			if(acd.modifyStatA.Length != acd.modifyAmountA.Length)
			{
			}
			else if(acd.conditionA.Length == 0 && acd.modifyStatA.Length > 0)
			{
				acd.conditionA = new string[acd.modifyStatA.Length];
				for(int i = 0; i < acd.modifyStatA.Length; ++i)
					acd.conditionA[i] = string.Empty;
			}
			else if(acd.conditionA.Length != acd.modifyAmountA.Length)
			{
			}
				
			// A "*" condition means "always" and becomes the empty string, which ModifyStat and
			// ModifyDamageString treat as no condition.
			for(int i = 0; i < acd.conditionA.Length; ++i)
			{
				if(acd.conditionA[i] == "*")
				{
					acd.conditionA[i] = string.Empty;
				}
			}
		}
	}	
	
	/// <summary>
	/// Passed to the definition manager as the instancing callback; it returns the same card it was
	/// given, after optionally setting its amount.
	/// </summary>
	private MetaCard OnAbilityCardInstanced(CardDefinition d, MetaCard c, object initialiser)
	{
		AbilityCardDefinition acd = d as AbilityCardDefinition;
		MetaCard newCard = c;
		
		// Set the Amount if a valid initialiser was received
		string level = (string)initialiser;
		if(level != null)
		{
			string[] split = level.Split(':');
			int paramAmount = 0;
			
			// "name:3" sets amount 3. With no colon, more than one colon, or a non-number after
			// it, the amount is set to 0.
			if(split.Length == 2)
				int.TryParse(split[1], out paramAmount);
			newCard.SetAbilityCardAmount(paramAmount);
		}
		
		return newCard;
	}
			
	/// <summary>
	/// Returns an empty string when the card has no ability definition.
	/// </summary>
	private string GetAbilityCardTitleText(MetaCard card)
	{
		AbilityCardDefinition acd = MonoSingletonAuto<CardDefinitionManager>.Instance.
			CardDefinitionFromExternalID(card.externalID) as AbilityCardDefinition;
		if(acd == null)
			return string.Empty;
					
		// Strips the "_level" suffix from the friendly ID. For example, "Shield_2" at level 2
		// gives "Shield", so the text key is "CTITLE_Shield". The ID must contain "_" plus the
		// level, or the index is -1 and Substring throws.
		int index = acd.friendlyID.LastIndexOf("_" + acd.level);
		string firstPart = acd.friendlyID.Substring(0, index);
		string titleText = TextManager.Msg("CTITLE_" + firstPart);
		
		return titleText;
	}
	
	/// <summary>
	/// Builds the localised body text, filling &lt;CLIP&gt;/&lt;DAMAGE&gt; for weapon-award cards
	/// and &lt;VALUE&gt; for the rest, with mastery applied.
	/// </summary>
	private string GetAbilityCardBodyText(MetaCard card)
	{
		AbilityCardDefinition acd = MonoSingletonAuto<CardDefinitionManager>.Instance.
			CardDefinitionFromExternalID(card.externalID) as AbilityCardDefinition;
		if(acd == null)
			return string.Empty;

		// check if this has a mastery			
		int backup_statValue = 0;
		int newStatValue = 0;
		GetMasterySubstitutionValues(card, out backup_statValue, out newStatValue);
	
		int index = acd.friendlyID.LastIndexOf("_" + acd.level);
		string firstPart = acd.friendlyID.Substring(0, index);
		
		string bodyText = TextManager.Msg("CBODY_" + firstPart);
		// A leading apostrophe in the localised text is dropped before substitution.
		if(bodyText.StartsWith("'"))
			bodyText = bodyText.Substring(1);
	
		// Weapon-award cards return as soon as their first awarded weapon is found, so <VALUE> is
		// never filled for them.
		if(acd.actionType == "awardPrimary" || acd.actionType == "awardSecondary")
		{
			if(acd.awardExIDs.Length > 0)
			{
				int weaponExternalID = acd.awardExIDs[0];
				WeaponDatabase.WeaponDBItem wdbi = WeaponDatabase.GetWeaponByID(weaponExternalID);
				if(wdbi != null)
				{
					int clip = wdbi.clipCapacity;
					float damage = (float)wdbi.bulletAttack;
					// Damage is the weapon's bullet attack times the global ability weapon
					// multiplier, then raised by the mastery boost as a percentage.
					damage *= MonoSingletonAuto<MetaWeaponManager>.Instance.GetAbilityWeaponDamageMultiplier();	
					int abilityLevel = GetMasteryBoost(card);
					if(abilityLevel > 0)
                    {
                        // Example: bulletAttack 40, multiplier 1, boost 10 gives 40 * 110 / 100 =
                        // 44.
                        damage *= (float)((float)abilityLevel + 100.0f) / 100.0f;
                    }                    
                    
					bodyText = bodyText.Replace("<CLIP>", clip.ToString());
					if(wdbi.blastCount > 1)
					{
						// Multi-blast weapons show per-blast damage with integer division. For
						// example, 44 with blastCount 4 gives "11 x 4", and 45 would also give "11
						// x 4".
						return bodyText.Replace("<DAMAGE>", ((int)damage / wdbi.blastCount).ToString() + " x " + wdbi.blastCount);
					}
					
					return bodyText.Replace("<DAMAGE>", ((int)damage).ToString());						
				}
			}
		}
		
		// With mastery, each occurrence of the base number in subText is swapped for the boosted
		// one, e.g. "15%" becomes "25%".
		if(newStatValue > 0)
		{
			string subText = acd.subText.Replace(backup_statValue.ToString(), newStatValue.ToString());
			return bodyText.Replace("<VALUE>", subText);	
		}
		else if(acd.subText != string.Empty)
		{
			return bodyText.Replace("<VALUE>", acd.subText);
		}
		
		// With no subText, the value is level times the step. AttributePercentageStep returns 10
		// for every attribute, so level 3 shows "30".
		return bodyText.Replace("<VALUE>", (acd.level * AttributePercentageStep(acd.actionType)).ToString());
	}			
	
	/// <summary>
	/// Returns the percentage boost used for weapon-award damage; zero below mastery level 2 or
	/// when the definition is missing.
	/// </summary>
	public int GetMasteryBoost(MetaCard card)
	{
		AbilityCardDefinition acd = MonoSingletonAuto<CardDefinitionManager>.Instance.
			CardDefinitionFromExternalID(card.externalID) as AbilityCardDefinition;
		if(acd == null)
			return 0;
		
		// figure out the mastery level
		int mastery = (card.GetValue() + 5) / 5;
		if(mastery <= 1)
			return 0;
		
		int adjustment = acd.masteryInc * (mastery - 1);
		
		// Example: value 12 gives mastery 3; with masteryInc 5 that is 10, capped at maxMastery.
		return Mathf.Min(acd.maxMastery, adjustment);
	}

	/// <summary>
	/// Parses the base number out of subText and computes its mastery-raised replacement. Callers
	/// substitute the first for the second in text, conditions and amounts. Both outputs stay 0
	/// when there is no definition, mastery is below 2, or no positive number parses.
	/// </summary>
	private void GetMasterySubstitutionValues(MetaCard card, out int statValue, out int newStatValue)
	{
		statValue = 0;
		newStatValue = 0;
		AbilityCardDefinition acd = MonoSingletonAuto<CardDefinitionManager>.Instance.
			CardDefinitionFromExternalID(card.externalID) as AbilityCardDefinition;
		if(acd == null)
			return;
		
		// figure out the mastery level
		int mastery = (card.GetValue() + 5) / 5;
		if(mastery <= 1)
			return;

		// Accepts "15", "15%" and "15%%". A failed TryParse resets statValue to 0, so each
		// fallback starts from zero.
		if(!int.TryParse(acd.subText, out statValue))
		{
			// This might be a string ending with %
			if(acd.subText.Length > 2 && !int.TryParse(acd.subText.Substring(0, acd.subText.Length - 1), out statValue))
			{
				// Or, it could be a string ending with %%
				if(acd.subText.Length > 3)
				{
					int.TryParse(acd.subText.Substring(0, acd.subText.Length - 2), out statValue);
				}
			}
		}
		// Example: subText "15%", masteryInc 5, maxMastery 25, card value 10 gives mastery 3, so
		// 15 + 5*2 = 25, then min(25, 25) = 25.
		if(statValue > 0)
		{		
			newStatValue = statValue + acd.masteryInc * (mastery - 1);
			// maxMastery is a ceiling for rising stats and a floor for falling ones, where
			// masteryInc is negative.
			if(acd.masteryInc > 0)
			{
				newStatValue = Mathf.Min(newStatValue, acd.maxMastery);
			}
			else
			{
				newStatValue = Mathf.Max(newStatValue, acd.maxMastery);
			}
		}
	}
	
	#endregion
	
	#region Card Manipulation
	/// <summary>
	/// Rebuilds all card lists from ID lists; a null list is skipped. Afterwards HUD skill slots
	/// are reassigned to match the new equip order.
	/// </summary>
	public void RegisterCards(
		IList<MetaID> selectedCards, 
		IList<MetaID> rejectedCards,
		IList<MetaID> lockedCards)
	{
		ClearCards();
	
        if (selectedCards != null)
		{
		    foreach (MetaID id in selectedCards)
		    {
				if(id.Valid())
				{
					EquipAbilityCard(id);
				}
		    }
		}
        if (rejectedCards != null)
        {
		    foreach(MetaID id in rejectedCards)
		    {
				if(id.Valid())
			    	RegisterRejectedCard(id);
		    }
		}
		
		// Locked IDs are reduced to definition external IDs, so a selected card counts as locked
		// when it shares a definition with any locked card, even as a different instance.
		List<int> locked = new List<int>();
		if (lockedCards != null)
        {
		    foreach(MetaID id in lockedCards)
		    {
				if(id == "")
					continue;
					
				MetaCard card = MonoSingletonAuto<ProfileManager>.Instance.FindCard(id);
				if(card != null)
					locked.Add(card.externalID);
		    }
		}
		
		if (selectedCards != null)
		{
			foreach(MetaID id in selectedCards)
			{
				MetaCard card = MonoSingletonAuto<ProfileManager>.Instance.FindCard(id);
				if(card != null)
				{
					CardDefinition def = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitionFromExternalID(card.externalID);
					if(def != null && locked.FindIndex(x=>{return x == def.externalID;}) != -1)
					{
						RegisterLockedCard(id);
					}
				}
			}
		}
		
		// Runs after equipping so HUD slots follow the final equipped order.
		IndexEquippedCards();
	}
	
	/// <summary>
	/// Unknown IDs are ignored. No duplicate check is made, so registering the same ID twice adds
	/// it twice.
	/// </summary>
	public void RegisterRejectedCard(MetaID internalID)
	{
		MetaCard card = MonoSingletonAuto<ProfileManager>.Instance.CardFromID(internalID);
		if(card != null)
			rejectedAbilityCards.Add(card);
	}
	
	public void RegisterLockedCard(MetaID internalID)
	{
		MetaCard card = MonoSingletonAuto<ProfileManager>.Instance.CardFromID(internalID);
		if(card != null)
			lockedAbilityCards.Add(card);
	}
	
	/// <summary>
	/// Empties every list but leaves HUD slot indices on the definitions unchanged until
	/// IndexEquippedCards runs.
	/// </summary>
	public void ClearCards()
	{
		rejectedAbilityCards.Clear();
		lockedAbilityCards.Clear();
		equippedAbilityCards.Clear();	
	}
	
	public bool EquipAbilityCard(MetaID internalID)
	{		
		MetaCard card = MonoSingletonAuto<ProfileManager>.Instance.CardFromID(internalID);
		return EquipAbilityCard(card);
	}
	
	public bool DeEquipAbilityCard(MetaID internalID)
	{		
		MetaCard card = MonoSingletonAuto<ProfileManager>.Instance.CardFromID(internalID);		
		return DeEquipAbilityCard(card);
	}
	
	/// <summary>
	/// Ignores null cards and cards already equipped by internalID; returns true in every case,
	/// including when nothing was added.
	/// </summary>
	public bool EquipAbilityCard(MetaCard card)
	{
		if(card != null && equippedAbilityCards.Find(x=>{return (x.internalID == card.internalID);}) == null)
		{
			equippedAbilityCards.Add(card);	
		}		
		return true;
	}
	
	/// <summary>
	/// The presence test matches by internalID, but the removal itself is by the MetaCard reference
	/// passed in.
	/// </summary>
	public bool DeEquipAbilityCard(MetaCard card)
	{
		if(equippedAbilityCards.Find(x=>{return (x.internalID == card.internalID);}) != null)
		{
			equippedAbilityCards.Remove(card);
		}
		return true;
	}
	
	/// <summary>
	/// Equipped-ness is decided by internalID, not by reference.
	/// </summary>
	public bool AbilityCardEquipped(MetaCard card)
	{
		return (equippedAbilityCards.Find(x=>{return (x.internalID == card.internalID);}) == null) ? false : true;
	}

	public void DeEquipAbilityCards()
	{
		equippedAbilityCards.Clear();
	}
	
	/// <summary>
	/// Gives each equipped card with an ability definition the next HUD slot from 0 and clears its
	/// pulsing flag. Cards without a definition take no slot, so the indices stay contiguous.
	/// </summary>
	public void IndexEquippedCards()
	{
		int skillIdx = 0;
		foreach(MetaCard card in equippedAbilityCards)
		{
			AbilityCardDefinition acd = MonoSingletonAuto<CardDefinitionManager>.Instance.
									CardDefinitionFromExternalID(card.externalID) as AbilityCardDefinition;
			if(acd != null)
			{
				acd.pulsing = false;
				acd.hudSkillIdx = skillIdx++;
				HUD_3DSkillButton.Instance.SetFriendlyID(acd.hudSkillIdx, acd.friendlyID);
			}
		}
	}
	
	public IEnumerable<MetaCard> EquippedAbilityCards()
	{
		return equippedAbilityCards;
	}
	
	public IEnumerable<string> EquippedAbilityFriendlyIDs()
	{
		List<string> ids = new List<string>();
		foreach(MetaCard card in equippedAbilityCards)
		{
			ids.Add(MonoSingletonAuto<CardDefinitionManager>.Instance.ExternalIDToFriendlyID(card.externalID));	
		}
		return ids;
	}
	
	/// <summary>
	/// Only cards whose definition awards weapons (non-empty awardExIDs) are returned.
	/// </summary>
	public IEnumerable<string> EquippedWeaponAbilityFriendlyIDs()
	{
		List<string> ids = new List<string>();
		foreach(MetaCard card in equippedAbilityCards)
		{
			AbilityCardDefinition acd = MonoSingletonAuto<CardDefinitionManager>.Instance.
										CardDefinitionFromExternalID(card.externalID) as AbilityCardDefinition;
			if(acd.awardExIDs.Length > 0)
			{
				ids.Add(acd.friendlyID);	
			}
		}
		return ids;
	}
	
	public IEnumerable<string> RejectedAbilityFriendlyIDs()
	{
		List<string> ids = new List<string>();
		foreach(MetaCard card in rejectedAbilityCards)
		{
			ids.Add(MonoSingletonAuto<CardDefinitionManager>.Instance.ExternalIDToFriendlyID(card.externalID));	
		}
		return ids;
	}
	
	public IEnumerable<string> LockedAbilityFriendlyIDs()
	{
		List<string> ids = new List<string>();
		foreach(MetaCard card in lockedAbilityCards)
		{
			ids.Add(MonoSingletonAuto<CardDefinitionManager>.Instance.ExternalIDToFriendlyID(card.externalID));	
		}
		return ids;
	}
	
	/// <summary>
	/// Flashes every equipped card with this external ID, so two instances of one definition flash
	/// it twice.
	/// </summary>
	public void FlashCard(int externalID)
	{
		foreach(MetaCard card in equippedAbilityCards)
		{
			if(card.externalID == externalID)
			{
				AbilityCardDefinition acd = MonoSingletonAuto<CardDefinitionManager>.Instance.
											CardDefinitionFromExternalID(card.externalID) as AbilityCardDefinition;
				if(acd != null)
				{
					acd.FlashCard();
				}
			}
		}
	}	
	/// <summary>
	/// Registered as the filter predicate for AbilityCard. Two cards match when their definitions
	/// share an actionType, and a card with no ability definition matches nothing.
	/// </summary>
	private bool AbilityCardFilterPredicate(MetaCard cardA, MetaCard cardB)
	{
		AbilityCardDefinition acardA = MonoSingletonAuto<CardDefinitionManager>.Instance.
										CardDefinitionFromExternalID(cardA.externalID) as AbilityCardDefinition;
		AbilityCardDefinition acardB = MonoSingletonAuto<CardDefinitionManager>.Instance.
										CardDefinitionFromExternalID(cardB.externalID) as AbilityCardDefinition;
		if(acardA == null || acardB == null)
			return false;
		
		return (acardA.actionType == acardB.actionType);
	}
	#endregion
    
    #region Action List
    private float AttributePercentageStep(string boostAttribute)
	{
		return 10.0f;
	}
	#endregion
	
	#region Weapon Skills
	public bool EquipSecondaryWeaponSkillFromWeaponID(int externalID)
	{
		equippedWeaponSkill = 0;
		return (equippedWeaponSkill > 0);
	}
	
	public void DeEquipSecondaryWeaponSkill()
	{
		equippedWeaponSkill = 0;
	}
	
	public int EquippedWeaponSkill()
	{
		return equippedWeaponSkill;
	}
	#endregion
		
	#region Modify Stats
	/// <summary>
	/// Folds every equipped boostStat/dropStat entry for StatName into value, in equipped order,
	/// then clamps the result at 0. Order matters: with value 100, "20%" then "#50" gives 50, while
	/// "#50" then "20%" gives 60.
	/// </summary>
	public float ModifyStat(float value, string StatName, bool flashCard = true,
		DamageHandler damageHandler = null, DamageHandlerCarrier[] carriers = null)
	{
		foreach(MetaCard card in equippedAbilityCards)
		{
			AbilityCardDefinition acd = MonoSingletonAuto<CardDefinitionManager>.Instance.
										CardDefinitionFromExternalID(card.externalID) as AbilityCardDefinition;
			if(acd != null)
			{
				if((acd.actionType == "boostStat" || acd.actionType == "dropStat"))
				{
					for(int i = 0; i < acd.modifyStatA.Length; ++i)
					{
						// Entries with an empty amount are skipped before any condition is checked
						// or any card flashes.
						if(acd.modifyStatA[i] == StatName && acd.modifyAmountA[i] != string.Empty)
						{
							// check if this has a mastery			
							int backup_statValue = 0;
							int newStatValue = 0;
							GetMasterySubstitutionValues(card, out backup_statValue, out newStatValue);

							string condition = acd.conditionA[i];
							// Mastery raises the numbers inside the condition too; e.g. "HP<%15"
							// becomes "HP<%25".
							if(condition != string.Empty && backup_statValue > 0)
							{
								condition = acd.conditionA[i].Replace(backup_statValue.ToString(), newStatValue.ToString());
							}
							if(condition == string.Empty || CheckModifyStatCondition(condition))
							{
								if(flashCard)
								{
									// For armour and health stats the card is not flashed.
									// Instead, when the incoming value is positive, the card is
									// credited on the given damage handlers.
									if(StatName == "PlayerArmour" || StatName == "EnemyArmour" || StatName == "EnemyHealth")
									{
										if(value > 0.0f)
										{
											if(damageHandler != null && value > 0.0f)
											{
												damageHandler.AddDamageToExternalID("base", card.externalID, false);
											}
											
											if(carriers != null)
											{
												for(int j = 0; j < carriers.Length; ++j)
												{
													carriers[j].damageHandler.AddDamageToExternalID("base", card.externalID, false);
												}
											}
										}
									}
									else
									{
										acd.FlashCard();
									}
								}

							    string amount = acd.modifyAmountA[i];
								if(amount != string.Empty && backup_statValue > 0)
								{
									amount = acd.modifyAmountA[i].Replace(backup_statValue.ToString(), newStatValue.ToString());
								}							    
							    
								// "#50" replaces the value with 50, "20%" multiplies it by 1.2,
								// and a plain "-5" adds -5. An unparseable amount leaves value
								// unchanged.
								if(amount.StartsWith("#"))
								{
									// Replace Exactly Value
									float statModifierValue = 0.0f;
									if(float.TryParse(amount.Substring(1, amount.Length - 1), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out statModifierValue))
									{
										value = statModifierValue;
									}
								}
								else if(amount.EndsWith("%"))
								{
									// Increment Value By Percentage
									float statModifierValue = 0.0f;
									if(float.TryParse(amount.Substring(0, amount.Length - 1), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out statModifierValue))
									{
										value *= (100.0f + statModifierValue) / 100.0f;
									}
								}
								else
								{
									// Increment Value By Amount
									float val = 0.0f;
									if(float.TryParse(amount, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out val))
									{ 
										value += val;
									}
								}
							}
						}
					}
				}
			}
		}
		return Mathf.Max(0.0f, value);
	}	

	/// <summary>
	/// Applies equipped "SplashAttack" entries whose condition names isVehicle, only when the
	/// splash hit a vehicle.
	/// </summary>
	public string ModifySplashDamageString(string damageString, SplashDamage splash)
	{
		damageString = ModifyDamageString(damageString, "SplashAttack", splash);
		return damageString;
	}

	public string ModifyEnemyDamageString(string damageString, WeaponProjectile wproj)
	{
		damageString = ModifyDamageString(damageString, "EnemyAttack", wproj);
		return damageString;
	}

	public string ModifyPlayerDamageString(string damageString, WeaponProjectile wproj)
	{
		damageString = ModifyDamageString(damageString, "WeaponDamage", wproj);
		return damageString;
	}
	
	/// <summary>
	/// Returns as soon as one card's amount is appended, so at most one card contributes to a
	/// splash.
	/// </summary>
	private string ModifyDamageString(string damageString, string modifyType, SplashDamage splash)
	{
		foreach(MetaCard card in equippedAbilityCards)
		{
			AbilityCardDefinition acd = MonoSingletonAuto<CardDefinitionManager>.Instance.
										CardDefinitionFromExternalID(card.externalID) as AbilityCardDefinition;
			if(acd != null)
			{
				if((acd.actionType == "boostStat" || acd.actionType == "dropStat"))
				{
					for(int i = 0; i < acd.modifyStatA.Length; ++i)
					{
						// Entries without a condition are never applied to splash damage.
						if(acd.modifyStatA[i] == modifyType && acd.conditionA[i] != string.Empty)
						{
							int isVehicle = acd.conditionA[i].IndexOf("isVehicle");
							if(isVehicle >= 0 && splash.isVehicle)
							{
								acd.FlashCard();
								if(acd.modifyAmountA[i] != string.Empty)
								{
									// check if this has a mastery			
									int backup_statValue = 0;
									int newStatValue = 0;
									GetMasterySubstitutionValues(card, out backup_statValue, out newStatValue);
									
									string amount = acd.modifyAmountA[i];
									if(backup_statValue > 0)
									{
										amount = acd.modifyAmountA[i].Replace(backup_statValue.ToString(), newStatValue.ToString());
									}
									damageString += " " + amount;
									// Add any damages to the damage handler
									string[] splitTokens = amount.Split(' ');
									foreach(string token in splitTokens)
									{
										string[] damageSplit = token.Split(new Char [] {'%', '#', '=', '_'});
										if(damageSplit.Length >= 2)
										{
											splash.attackHandler.AddDamageToExternalID(damageSplit[0], acd.externalID, false);
										}
									}
									return damageString;
								}
							}
						}
					}
				}
			}
		}		
		return damageString;
	}
	
	/// <summary>
	/// Applies every matching equipped entry to a projectile's damage string, unlike the splash
	/// version which stops after one. Conditions true now apply immediately; those that can only be
	/// judged later are registered on the projectile's damage handler.
	/// </summary>
	private string ModifyDamageString(string damageString, string modifyType, WeaponProjectile wproj)
	{
		DamageHandler damageHandler = wproj.attackDamageHandler;
		foreach(MetaCard card in equippedAbilityCards)
		{
			AbilityCardDefinition acd = MonoSingletonAuto<CardDefinitionManager>.Instance.
										CardDefinitionFromExternalID(card.externalID) as AbilityCardDefinition;
			if(acd != null)
			{
				if((acd.actionType == "boostStat" || acd.actionType == "dropStat"))
				{
					for(int i = 0; i < acd.modifyStatA.Length; ++i)
					{
						if(acd.modifyStatA[i] == modifyType)
						{
							// check if this has a mastery			
							int backup_statValue = 0;
							int newStatValue = 0;
							GetMasterySubstitutionValues(card, out backup_statValue, out newStatValue);
						
							bool execute = true;
							// An empty condition leaves execute true, so the amount applies at
							// once.
							if(acd.conditionA[i] != string.Empty)
							{
								string condition = acd.conditionA[i];
								string amount = acd.modifyAmountA[i];
								if(backup_statValue > 0)
								{
									condition = acd.conditionA[i].Replace(backup_statValue.ToString(), newStatValue.ToString());
									amount = acd.modifyAmountA[i].Replace(backup_statValue.ToString(), newStatValue.ToString());
								}
								if(CheckAbilityCondition(condition, wproj))
								{
									execute = true;
								}
								else
								{
									// Check for any embedded conditionals with values that can be tested at the end
									// rather than at the beginning when we are un-sure of the weapon or enemy
									execute = false;
									// When the condition fails now, each
									// DamageHandler.ConditionType name found in it is read as
									// name, then a two-character operator, then a number. For
									// example, "Name>%50" gives GreatherThan and 50, and the
									// handler gets the mastery-adjusted amount to apply later.
									IList<string> strings = EnumHelper.EnumNames(typeof(DamageHandler.ConditionType));
									foreach(string modifier in strings)
									{
										if(modifier != "None")
										{
										    int index = condition.IndexOf(modifier);
										    if (index >= 0)
										    {											
										        string condString = condition.Substring(index + modifier.Length);
										        DamageHandler.ConditionComparison comp = DamageHandler.ConditionComparison.None;
										        if(condString.StartsWith(">%"))
										            comp = DamageHandler.ConditionComparison.GreatherThan;
										        else if(condString.StartsWith("<%"))
										            comp = DamageHandler.ConditionComparison.LessThan;
										        else if(condString.StartsWith("=%"))
										            comp = DamageHandler.ConditionComparison.Equals;
										        else if(condString.StartsWith("//"))
										        	comp = DamageHandler.ConditionComparison.Modulus;

										        // Unknown operators or unparseable numbers register
										        // nothing, and the amount is dropped for this hit.
										        if (comp != DamageHandler.ConditionComparison.None)
										        {
										            float compValue = 0.0f;
									            	if(float.TryParse(condString.Substring(2), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out compValue) && damageHandler != null)
									            	{
							            				damageHandler.AddCondition((DamageHandler.ConditionType)EnumHelper.EnumIntValue(typeof(DamageHandler.ConditionType), modifier),
							            					comp, compValue, amount, acd.externalID);
							            			}
										        }
										    }
										}
									}
								}
								
							}
							if(execute)
							{
								// The amount here is recomputed from the raw entry because the one
								// above is scoped to the condition block.
								if(acd.modifyAmountA[i] != string.Empty)
								{
									string amount = acd.modifyAmountA[i];
									if(backup_statValue > 0)
									{
										amount = acd.modifyAmountA[i].Replace(backup_statValue.ToString(), newStatValue.ToString());
									}

									damageString += " " + amount;
									// Add any damages to the damage handler
									string[] splitTokens = amount.Split(' ');
									foreach(string token in splitTokens)
									{
										string[] damageSplit = token.Split(new Char [] {'%', '#', '=', '_'});
										if(damageSplit.Length >= 2 && damageHandler != null)
										{
											damageHandler.AddDamageToExternalID(damageSplit[0], acd.externalID, false);
										}
									}
								}
							}
						}
					}
				}
			}
		}
		return damageString;
	}	

	/// <summary>
	/// Evaluates HP and Rand conditions of the form keyword, two-character operator, number. When
	/// "HP" is present its result is returned and Rand is never checked.
	/// </summary>
	private bool CheckModifyStatCondition(string condition)
	{
		bool conditionMet = false;
		
		int hpIndex = condition.IndexOf("HP");
		if(hpIndex >= 0)
		{
			string compareString = condition.Substring(hpIndex + "HP".Length);
			float compareValue = 0.0f;
			if(float.TryParse(compareString.Substring(2), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out compareValue))
			{
				// For example, "HP<%30" is met when the main player's health percent is below 30.
				float playerHealthPercent = EnemyManager.GetMainPlayerHealthPercent();
				compareString = compareString.Substring(0, 2);
				switch(compareString)
				{
					case "<%":
						conditionMet = (playerHealthPercent < compareValue);
						break;
					case ">%":
						conditionMet = (playerHealthPercent > compareValue);
						break;
					case "==":
						conditionMet = (playerHealthPercent == compareValue);
						break;
				}
			}
			return conditionMet;
		}
		
		int random = condition.IndexOf("Rand");
		if(random >= 0)
		{
			string compareString = condition.Substring(random + "Rand".Length);
			float compareValue = 0.0f;
			if(float.TryParse(compareString.Substring(2), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out compareValue))
			{
				// For example, "Rand<%25" draws from 0–100 and passes about a quarter of the time;
				// a new draw happens on every call.
				float randomNumber = UnityEngine.Random.Range(0.0f, 100.0f);
				compareString = compareString.Substring(0, 2);
				switch(compareString)
				{
					case "<%":
						conditionMet = (randomNumber < compareValue);
						break;
					case ">%":
						conditionMet = (randomNumber > compareValue);
						break;
					case "==":
						conditionMet = (randomNumber == compareValue);
						break;
				}
			}
		}
		
		return conditionMet;
	}
	
	/// <summary>
	/// Tests weapon and enemy qualifiers in turn, returning true on the first match. Each qualifier
	/// takes the rest of the string after its marker, so it must come last in the condition.
	/// </summary>
	private bool CheckAbilityCondition(string condition, WeaponProjectile wproj)
	{
		int	index = condition.IndexOf("EnemyWeap=");
		if(index >= 0)
		{
			// Exact, case-sensitive comparison against the weapon type name.
			string qualification = condition.Substring(index + "EnemyWeap=".Length);
			if(wproj != null)
			{
				string weapString = wproj.WeaponDBInstance.type.ToString();
				if(qualification == weapString)
				{
					return true;
				}
			}
		}

		index = condition.IndexOf("Weapon=");
		if(index >= 0)
		{
			// Case-insensitive comparison, with assaultrifle treated as "automatic".
			string qualification = condition.Substring(index + "Weapon=".Length).ToLower();
			if(wproj.WeaponDBInstance != null)
			{
				string weapString = wproj.WeaponDBInstance.type.ToString().ToLower();
				if(weapString == "assaultrifle")
					weapString = "automatic"; 
				
				if(weapString == qualification)
				{
					return true;
				}
			}
		}
		
		index = condition.IndexOf("Enemy=");
		if(index >= 0)
		{
			string qualification = condition.Substring(index + "Enemy=".Length);
			if(wproj != null)
			{
				// Walks up from the projectile's transform to the nearest CharController, which
				// must be an enemy controller whose damageReceiveString contains the qualifier
				// plus "_ON".
				Transform t = wproj.transform;
				CharController controller = null;
				while(t != null && controller == null)
				{
					controller = t.GetComponent<CharController>();
					t = t.parent;
				}
				
				if(controller != null)
				{
					EnemyBaseController enemyController = controller as EnemyBaseController;
					if(enemyController != null && 
						enemyController.damageReceiveString.Contains(qualification + "_ON"))
					{
						return true;
					}
				} 
			}
		} 
		return false;
	}	
	#endregion
	
    #region Emulation Of Ability Name To Function Mapping
    private class AbilityCardActionPair
	{
		public Func<MetaCard, AbilityCardDefinition, bool> applyAction;
		public Func<MetaCard, AbilityCardDefinition, bool> removeAction;
		
		private AbilityCardActionPair()
		{
		}
		
		public AbilityCardActionPair(
			Func<MetaCard, AbilityCardDefinition, bool> apply, 
			Func<MetaCard, AbilityCardDefinition, bool> remove)
		{
			applyAction = apply;
			removeAction = remove;
		}
	}
	#endregion
}

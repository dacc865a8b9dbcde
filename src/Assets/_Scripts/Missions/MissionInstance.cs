/*
 * MissionRequirement parses an "id:param" requirement, and ResolveRequirements marks each one
 * passed or failed against the profile's criteria check. MissionInstance holds the state of one
 * mission play: enemy and destruction deck tables, cash progression for survival missions, raid
 * sync timing and PVP opponent data. Enemy decks are reached through a remap layer. AddEnemyDeck
 * registers each deck under its own name in a base remap, and BuildStageDeckMaps rebuilds the
 * active remap from that base plus the current action stage's overrides. Survival cash needs
 * BuildCashProgression before AdvanceCashProgression or ProgressCash.
 */
using System;
using System.Collections.Generic;
using PT.Protocol.MetaGame;
using UnityEngine;

public class MissionRequirement
{
    public string rawRequirement;
    public string friendlyID;
    public int param;
    public bool passed;

    /// <summary>
    /// friendlyID is always the first part; param is set only when there are exactly two parts, and
    /// stays 0 if the second part isn't an integer.
    /// </summary>
    public MissionRequirement(string single)
    {
        string[] sections = single.Split(':');
        rawRequirement = single;
        friendlyID = sections[0];
        if (sections.Length != 2)
        {
            return;
        }

        Int32.TryParse(sections[1], out param);
    }

    /// <summary>
    /// Sends every raw requirement to ProfileManager.CheckCriteria in one call. Everything starts
    /// as passed, then each returned criterion fails every requirement whose friendlyID equals its
    /// first part, so duplicate ids fail together. Last, any commodityLevel requirement whose param
    /// is at or below the player's level passes again whatever the check said; for example,
    /// "commodityLevel:5" at level 6 passes.
    /// </summary>
    public static void ResolveRequirements(IList<MissionRequirement> allRequirements)
    {
        List<string> allUnresolved = new List<string>();
        foreach (MissionRequirement mr in allRequirements)
        {
            allUnresolved.Add(mr.rawRequirement);
        }

        List<string> challengedResult = MonoSingletonAuto<ProfileManager>.Instance.CheckCriteria(allUnresolved.ToArray());
        foreach (MissionRequirement mr in allRequirements)
        {
            mr.passed = true;
        }

        foreach (string criteria in challengedResult)
        {
            string[] splitCriteria = criteria.Split(':');
            foreach (MissionRequirement mr in allRequirements)
            {
                if (mr.friendlyID == splitCriteria[0])
                {
                    mr.passed = false;
                }
            }
        }

        foreach (MissionRequirement mr in allRequirements)
        {
            if (mr.friendlyID.Contains("commodityLevel") && mr.param <= PlayerPromotionData.GetLevel())
            {
                mr.passed = true;
            }
        }
    }
}

[Serializable]
public sealed class MissionInstance
{
    /// <summary>
    /// Enemy decks keyed by real deck name; lookups reach it only through enemyDeckRemap.
    /// </summary>
    private Dictionary<string, EnemyDeck> enemyDeckMap = new Dictionary<string, EnemyDeck>();

    private Dictionary<string, DestructionDeck> destructionDeckMap = new Dictionary<string, DestructionDeck>();

    /// <summary>
    /// Active name translation for the current action stage, rebuilt by BuildStageDeckMaps.
    /// </summary>
    private Dictionary<string, string> enemyDeckRemap = new Dictionary<string, string>();

    /// <summary>
    /// Identity mapping for every added deck, used as the reset point for enemyDeckRemap.
    /// </summary>
    private Dictionary<string, string> enemyDeckBaseRemap = new Dictionary<string, string>();

    public MetaProceedPlayStage proceedPlayStage;

    public List<int> sm = new List<int>(new int[1]
    {
        1
    });

    public string missionUID;

    public int missionStageIndex;

    public int missionPlays;

    public string missionLocation;

    public string timeOfDay;

    public string actionStages;

    public string stageFlow;

    public string stageTextOverrides;

    public string stageTimeOverrides;

    public string stageDeckOverrides;

    public string description;

    public string missionDifficulty;

    public int numActionStages;

    /// <summary>
    /// Reads through proceedPlayStage, so that must be assigned before CashCap or BoxCap is used.
    /// </summary>
    public int CashCap => proceedPlayStage.CashCap;

    public int BoxCap => proceedPlayStage.BoxCap;

    public string missionName;

    public string missionDescription;

    public string levelToUse;

    public string stageTypeName;

    public MetaMissionType stageType;

    public float bossTimeLimit;

    public float enemyAccuracy;

    public int currentRaidDamage;

    public int bossHealth;

    public int[] maxEnemiesPerActionStage;

    public int timeLimit;

    public float startingHealth;

    public int healthLossPercent;

    public DateTime startTime;

    public DateTime finishTime;

    public bool skippedRequirements;

    public int skipCostInGold;

    public int playerStartingXP;

    public int playerStartingLevel;

    public bool pendingRequirementsRequest;

    public bool sessionOpen;

    public bool boxRequestInFlight;

    public List<int> cashProgression = new List<int>();

    /// <summary>
    /// Running cash total; AdvanceCashProgression replaces it with a new CA holding the updated
    /// value.
    /// </summary>
    public CA totalCash = new CA(0f, 0f);

    public bool isPVPMission;

    public int pvpStageReached;

    public MetaID pvpOpponentID;

    public MetaUTF8String pvpOpponentName;

    public string pvpOpponentBodyType = string.Empty;

    public List<int> pvpOpponentBodyParts;

    public ServerTime pvpHaloPersonal = new ServerTime((string)null);

    public ServerTime pvpHaloCartel = new ServerTime((string)null);

    public Dictionary<MetaMissionTarget_CriteriaNames, int> activeTargetCriteria;

    public Dictionary<string, string> activeTargetCriteriaNames;

    /// <summary>
    /// Next cashProgression entry to add; reset to 0 by BuildCashProgression.
    /// </summary>
    public int cashProgressionIndex;

    /// <summary>
    /// Starts at 0, so the first UpdateRaidSyncTimer call reports a sync due.
    /// </summary>
    private float raidSyncTimer;

    private int raidSyncRefCount;

    /// <summary>
    /// TimeLimit, BossHits and CartelRaidBoss have a timer only with a positive timeLimit;
    /// CoverPointTimeLimit always has one, and every other type has none.
    /// </summary>
    public bool MissionHasTimer()
    {
        if (stageType == MetaMissionType.TimeLimit || stageType == MetaMissionType.BossHits || stageType == MetaMissionType.CartelRaidBoss)
        {
            return timeLimit > 0;
        }

        return stageType == MetaMissionType.CoverPointTimeLimit;
    }

    /// <summary>
    /// Flattens all enemy decks into one list in dictionary order.
    /// </summary>
    public IEnumerable<EnemyCard> AllEnemyCards()
    {
        List<EnemyCard> enemyCards = new List<EnemyCard>();
        foreach (KeyValuePair<string, EnemyDeck> enemyDeckPair in enemyDeckMap)
        {
            foreach (ItemCard item in enemyDeckPair.Value.AllCards())
            {
                enemyCards.Add(item as EnemyCard);
            }
        }

        return enemyCards;
    }

    /// <summary>
    /// Each deck contributes a "*** name ***" header line followed by the names of its cards.
    /// </summary>
    public IList<string> AllEnemyDeckNames()
    {
        List<string> enemyDecks = new List<string>();
        foreach (KeyValuePair<string, EnemyDeck> enemyDeckPair in enemyDeckMap)
        {
            enemyDecks.Add("*** " + enemyDeckPair.Key + " ***");
            foreach (ItemCard icard in enemyDeckPair.Value.AllCards())
            {
                EnemyCard enemyCard = icard as EnemyCard;
                enemyDecks.Add(enemyCard.name);
            }
        }

        return enemyDecks;
    }

    /// <summary>
    /// Looks up a definition per card, so repeated cards give repeated definitions; cards without a
    /// definition are skipped.
    /// </summary>
    public IEnumerable<EnemyDefinition> AllEnemyDefs()
    {
        List<EnemyDefinition> enemyDefs = new List<EnemyDefinition>();
        foreach (KeyValuePair<string, EnemyDeck> enemyDeckPair in enemyDeckMap)
        {
            foreach (ItemCard icard in enemyDeckPair.Value.AllCards())
            {
                EnemyCard enemyCard = icard as EnemyCard;
                EnemyDefinition def = MonoSingletonAuto<EnemyManager>.Instance.EnemyDefinition(enemyCard.name);
                if (def != null)
                {
                    enemyDefs.Add(def);
                }
            }
        }

        return enemyDefs;
    }

    /// <summary>
    /// Replaces any deck of the same name and maps the name to itself in both remaps, so the deck
    /// is found even before BuildStageDeckMaps runs.
    /// </summary>
    public void AddEnemyDeck(string deckName, EnemyDeck deck)
    {
        enemyDeckMap[deckName] = deck;
        enemyDeckRemap[deckName] = deckName;
        enemyDeckBaseRemap[deckName] = deckName;
    }

    /// <summary>
    /// Offers the buff to every enemy deck; each deck's TryApplyBuffCard decides whether it
    /// applies.
    /// </summary>
    public void ApplyEnemyDeckBuff(EnemyBuffCard card)
    {
        foreach (KeyValuePair<string, EnemyDeck> enemyDeckPair in enemyDeckMap)
        {
            enemyDeckPair.Value.TryApplyBuffCard(card);
        }
    }

    public void AddDestructionDeck(string deckName, DestructionDeck deck)
    {
        destructionDeckMap[deckName] = deck;
    }

    /// <summary>
    /// Same lookup as the other enemy deck methods: translate through enemyDeckRemap, falling back
    /// to the requested name, then find the deck. Returns 0 when none exists.
    /// </summary>
    public int GetEnemyDeckSize(string deck)
    {
        EnemyDeck enemyDeck = null;
        string remapped;
        if (!enemyDeckRemap.TryGetValue(deck, out remapped))
        {
            remapped = deck;
        }

        if (enemyDeckMap.TryGetValue(remapped, out enemyDeck))
        {
            return enemyDeck.CardCount();
        }

        return 0;
    }

    public void ConsumeCard(string deck, EnemyCard consumeCard)
    {
        EnemyDeck enemyDeck = null;
        string remapped;
        if (!enemyDeckRemap.TryGetValue(deck, out remapped))
        {
            remapped = deck;
        }

        if (enemyDeckMap.TryGetValue(remapped, out enemyDeck))
        {
            enemyDeck.ConsumeCard(consumeCard);
        }
    }

    public EnemyCard PullEnemyCard(string deck)
    {
        EnemyDeck enemyDeck = null;
        string remapped;
        if (!enemyDeckRemap.TryGetValue(deck, out remapped))
        {
            remapped = deck;
        }

        if (enemyDeckMap.TryGetValue(remapped, out enemyDeck))
        {
            return enemyDeck.PullCard() as EnemyCard;
        }

        // With no matching deck, a card is drawn from the "grunt" deck by its literal name,
        // without remapping; the result is null if that deck is missing too.
        if (enemyDeckMap.TryGetValue("grunt", out enemyDeck))
        {
            return enemyDeck.PullCard() as EnemyCard;
        }

        return null;
    }

    public bool HasEnemyDeck(string deck)
    {
        EnemyDeck enemyDeck = null;
        string remapped;
        if (!enemyDeckRemap.TryGetValue(deck, out remapped))
        {
            remapped = deck;
        }

        if (enemyDeckMap.TryGetValue(remapped, out enemyDeck))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Each entry reads "source:target" for the current stage mapping.
    /// </summary>
    public List<string> EnemyDeckRemapNames()
    {
        List<string> deckRemapNames = new List<string>();
        foreach (KeyValuePair<string, string> remapPair in enemyDeckRemap)
        {
            deckRemapNames.Add(remapPair.Key + ":" + remapPair.Value);
        }

        return deckRemapNames;
    }

    public List<string> EnemyDeckNames()
    {
        List<string> deckNames = new List<string>();
        foreach (KeyValuePair<string, EnemyDeck> deckPair in enemyDeckMap)
        {
            deckNames.Add(deckPair.Key);
        }

        return deckNames;
    }

    /// <summary>
    /// Tries, in order: the exact deck, the name without a "veh_" prefix ("veh_car" becomes "car"),
    /// the "soft" deck, then whichever deck the dictionary enumerates first. Returns null only when
    /// there are no destruction decks.
    /// </summary>
    public DestructionCard PullDestructionCard(string deck)
    {
        DestructionDeck destructionDeck = null;
        if (destructionDeckMap.TryGetValue(deck, out destructionDeck))
        {
            return destructionDeck.PullNextCard() as DestructionCard;
        }

        if (deck.StartsWith("veh_") && destructionDeckMap.TryGetValue(deck.Substring(4), out destructionDeck))
        {
            return destructionDeck.PullNextCard() as DestructionCard;
        }

        if (destructionDeckMap.TryGetValue("soft", out destructionDeck))
        {
            return destructionDeck.PullNextCard() as DestructionCard;
        }

        if (destructionDeckMap.Count > 0)
        {
            Dictionary<string, DestructionDeck>.ValueCollection.Enumerator enumerator = destructionDeckMap.Values.GetEnumerator();
            enumerator.MoveNext();
            destructionDeck = enumerator.Current;
            return destructionDeck.PullNextCard() as DestructionCard;
        }

        return null;
    }

    /// <summary>
    /// An empty key is replaced by one built from the stage type name, e.g. "MDESC_" + "Survival"
    /// gives "MDESC_Survival", before the tokenised lookup.
    /// </summary>
    public void EvaluateMissionDescription(string key)
    {
        if (key == string.Empty)
        {
            key = "MDESC_" + stageTypeName;
        }

        missionDescription = TextManager.TokenisedMsg(key);
    }

    /// <summary>
    /// Starts each action stage from the base identity remap, so one stage's overrides don't carry
    /// into the next. Overrides take effect only for source decks already registered; others are
    /// ignored, and a null override list leaves the identity mapping.
    /// </summary>
    public void BuildStageDeckMaps(ActionStage stage)
    {
        enemyDeckRemap.Clear();
        foreach (KeyValuePair<string, string> remapPair in enemyDeckBaseRemap)
        {
            enemyDeckRemap[remapPair.Key] = remapPair.Value;
        }

        List<ActionController.DeckRemap> stageOverrides = MonoSingleton<ActionController>.Instance.StageDeckOverrides(stage);
        if (stageOverrides == null)
        {
            return;
        }

        foreach (ActionController.DeckRemap mapPair in stageOverrides)
        {
            if (enemyDeckRemap.ContainsKey(mapPair.sourceDeck))
            {
                enemyDeckRemap[mapPair.sourceDeck] = mapPair.targetDeck;
            }
        }
    }

    public bool IsRaidType()
    {
        return MonoSingletonAuto<MissionManager>.Instance.IsRaidType(stageType);
    }

    public bool IsCashCollectionMission()
    {
        return MonoSingletonAuto<MissionManager>.Instance.IsCashCollectionType(stageType);
    }

    /// <summary>
    /// Survival only: splits CashCap into numActionStages - 1 equal integer increments. For
    /// example, CashCap 1000 over 5 stages gives four steps of 250, while over 4 stages it gives
    /// three steps of 333, totalling 999.
    /// </summary>
    public void BuildCashProgression()
    {
        if (stageType == MetaMissionType.Survival)
        {
            int maxActionStages = numActionStages - 1;
            int weightedIncrement = CashCap / maxActionStages;
            for (int i = 0; i < maxActionStages; i++)
            {
                cashProgression.Add(weightedIncrement);
            }

            cashProgression.Sort();
            cashProgressionIndex = 0;
        }
    }

    public void AdvanceCashProgression()
    {
        // Adds the next increment and moves the index on; the index must still be below
        // cashProgression.Count. The HUD cash display then shows the new total.
        float val = ((float)totalCash.val() + (float)cashProgression[cashProgressionIndex++]);
        totalCash = new CA(val, val);
        HUDManager.GetHUDElementComponent<HUD_3DCashAmount>("HUD_CashAmount").SetCash((int)totalCash.val(), false);
    }

    /// <summary>
    /// Previews the total after the next increment without advancing. Outside Survival, or once the
    /// increments are used up, it is the current total.
    /// </summary>
    public int ProgressCash()
    {
        if (stageType == MetaMissionType.Survival && cashProgressionIndex < cashProgression.Count)
        {
            return (int)totalCash.val() + cashProgression[cashProgressionIndex];
        }

        return (int)totalCash.val();
    }

    /// <summary>
    /// Fraction of boss health dealt, e.g. 250 damage on 1000 health gives 0.25.
    /// </summary>
    public float NormalisedRaidProgress()
    {
        return (float)currentRaidDamage / (float)bossHealth;
    }

    /// <summary>
    /// Counts down by frame time and returns true once per raidSyncFrequency interval, resetting
    /// the countdown when it fires.
    /// </summary>
    public bool UpdateRaidSyncTimer()
    {
        raidSyncTimer -= Time.deltaTime;
        if (raidSyncTimer <= 0f)
        {
            raidSyncTimer = MetaConstsManager.metaConsts.raidSyncFrequency;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Counter raised and lowered by the two methods below, with no bounds check.
    /// </summary>
    public int RaidSyncRefs()
    {
        return raidSyncRefCount;
    }

    public void AddRaidSyncRef()
    {
        raidSyncRefCount++;
    }

    public void ReleaseRaidSyncRef()
    {
        raidSyncRefCount--;
    }

    public bool IsTutorialMission()
    {
        return missionUID == MetaConstsManager.metaConsts.tutorialMissionUID;
    }

    /// <summary>
    /// True for BossHits, RaidBoss and CartelRaidBoss.
    /// </summary>
    public bool IsBossMission()
    {
        if (stageType != MetaMissionType.BossHits && stageType != MetaMissionType.RaidBoss)
        {
            return stageType == MetaMissionType.CartelRaidBoss;
        }

        return true;
    }
}

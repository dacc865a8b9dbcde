/*
 * Extension helpers classify stage definitions. RuntimeMissionStage turns a spreadsheet stage
 * definition into a per-mission copy with parsed lookup tables. Its constructor copies the
 * definition's public fields, swaps in PVP flow and decks for PVP missions, expands deck lists
 * through EnemyManager into keyed deck maps, and splits "name:value" target parameters into two
 * dictionaries. The string helpers flatten the copied arrays, and ResolveDifficulty falls back to
 * a difficulty taken from the stage index.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using PT.Protocol.MetaGame;
using UnityEngine;

public static class MissionExtensions
{
    /// <summary>
    /// Matches by substring, not equality, and Where is deferred, so the entries are checked only
    /// when the result is enumerated.
    /// </summary>
    public static IEnumerable<string> FilteredEntryCriteria(this StageSpreadSheet def, string filter)
    {
        return def.entryCriteria.Where(x => x.Contains(filter)).Select(x => x);
    }

    public static bool DepositBoxStage(this StageSpreadSheet def)
    {
        // Only these three type strings count as deposit-box stages, compared exactly and
        // case-sensitively.
        if (def.type == "DepositBoxLocal" || def.type == "DepositBoxSingle" || def.type == "CartelDepositBox")
        {
            return true;
        }

        return false;
    }

    public static bool DepositBoxStage(this MetaStage stage)
    {
        return stage.StageSS.DepositBoxStage();
    }
}

public class RuntimeMissionStage : StageSpreadSheet
{
    public Dictionary<string, IList<string>> enemyDeckMap;

    public Dictionary<string, IList<string>> destructionDeckMap;

    public Dictionary<string, IList<string>> destructionDefaultDeckMap;

    public List<string> enemyDeckBuffs;

    public Dictionary<MetaMissionTarget_CriteriaNames, int> targetCriteriaMap;

    public Dictionary<string, string> targetCriteriaNamesMap;

    public RuntimeMissionStage(StageSpreadSheet def, string missionUID)
    {
        // Each public field found on the definition's runtime type is looked up by name on this
        // instance and given the definition's value, so everything below starts from the
        // definition's data.
        System.Type r_type = def.GetType();
        FieldInfo[] fields = r_type.GetFields();

        foreach (FieldInfo field in fields)
        {
            FieldInfo copyField = this.GetType().GetField(field.Name);
            object val = field.GetValue(def);
            copyField.SetValue(this, val);
        }

        // The PVP replacements must come before the deck maps are built, because
        // BuildDeckDefinitions below reads this.enemyDecks.
        if (MonoSingletonAuto<PVPManager>.Instance.IsPVPStage(missionUID))
        {
            List<string> pvpActionStages = new List<string>();
            List<string> pvpActionStageFlow = new List<string>();
            int[] stageIds = MonoSingletonAuto<PVPManager>.Instance.PVPStageIDs();
            int skinIndex = MonoSingletonAuto<PVPManager>.Instance.PVPSkinIndex();
            MonoSingletonAuto<PVPManager>.Instance.BuildPVPStageFlow(stageIds, skinIndex, pvpActionStages, pvpActionStageFlow);
            this.actionStages = pvpActionStages.ToArray();
            this.stageFlow = pvpActionStageFlow.ToArray();
            this.enemyDecks = MonoSingletonAuto<PVPManager>.Instance.BuildPVPDecks();
            this.enemyDeckBuffs = MonoSingletonAuto<PVPManager>.Instance.BuildPVPDeckBuffs();
        }

        // Enemy decks are tokenized with the "enemy" pattern and both destruction deck sets with
        // "item", through the same import expansion.
        this.enemyDeckMap = this.BuildDeckDefinitions(this.enemyDecks, "enemy");
        this.destructionDeckMap = this.BuildDeckDefinitions(this.destructionDecks, "item");
        this.destructionDefaultDeckMap = this.BuildDeckDefinitions(MetaConstsManager.metaConsts.defaultDestructionDecks, "item");
        // apply each default destruction deck the stage does not define itself
        foreach (KeyValuePair<string, IList<string>> defaultMap in destructionDefaultDeckMap)
        {
            if (!destructionDeckMap.ContainsKey(defaultMap.Key))
            {
                destructionDeckMap[defaultMap.Key] = defaultMap.Value;
            }
        }

        // Both maps read the same targetParam entries: the first keeps integer values keyed by
        // enum, the second keeps the raw text keyed by name.
        this.targetCriteriaMap = this.BuildTargetCriteria(this.targetParam);
        this.targetCriteriaNamesMap = this.BuildTargetCriteriaNames(this.targetParam);
    }

    /// <summary>
    /// Replaces each "import:name" entry with the entries of the named import deck from
    /// EnemyManager, keeps other entries as they are, then tokenizes the combined list. For
    /// example, "import:bosses" splices in the entries of "bosses". An import entry that doesn't
    /// split into exactly two parts adds nothing.
    /// </summary>
    private Dictionary<string, IList<string>> BuildDeckDefinitions(string[] _decks, string pattern)
    {
        List<string> deckDefs = new List<string>();
        foreach (string deckDef in _decks)
        {
            if (deckDef.Contains("import:"))
            {
                string[] deckDefParts = deckDef.Split(':');
                if (deckDefParts.Length == 2)
                {
                    string importDeck = deckDefParts[1];
                    string[] enemyDeck = MonoSingletonAuto<EnemyManager>.Instance.GetImportEnemyDeck(importDeck);
                    if (enemyDeck != null)
                    {
                        deckDefs.AddRange(enemyDeck);
                    }
                    else
                    {
                        // A missing import deck logs an error and pauses the editor, and the stage
                        // carries on without those entries.
                        Debug.LogError("ERROR - FAILED TO IMPORT DECK : " + importDeck);
                        Debug.Break();
                    }
                }
            }
            else
            {
                deckDefs.Add(deckDef);
            }
        }
        return MonoSingletonAuto<EnemyManager>.Instance.TokenizeEnemyDeck(deckDefs.ToArray(), pattern);
    }

    /// <summary>
    /// Keeps only entries with exactly two parts and an integer second part, and turns the first
    /// part into the enum member of that name. For example, "X:10" stores 10 under the value named
    /// X. A later duplicate name overwrites an earlier one.
    /// </summary>
    private Dictionary<MetaMissionTarget_CriteriaNames, int> BuildTargetCriteria(string[] tgtParams)
    {
        Dictionary<MetaMissionTarget_CriteriaNames, int> map = new Dictionary<MetaMissionTarget_CriteriaNames, int>();
        foreach (string tgtParam in tgtParams)
        {
            string[] _tgtParam = tgtParam.Split(':');
            int targetIdx;
            if (_tgtParam.Length == 2 && int.TryParse(_tgtParam[1], out targetIdx))
            {
                map[(MetaMissionTarget_CriteriaNames)EnumHelper.EnumIntValue(typeof(MetaMissionTarget_CriteriaNames), _tgtParam[0])] = targetIdx;
            }
        }

        return map;
    }

    /// <summary>
    /// Keeps the value as text, so entries with non-numeric values survive here while the integer
    /// map drops them.
    /// </summary>
    private Dictionary<string, string> BuildTargetCriteriaNames(string[] tgtParams)
    {
        Dictionary<string, string> map = new Dictionary<string, string>();
        foreach (string tgtParam in tgtParams)
        {
            string[] _tgtParam = tgtParam.Split(':');
            if (_tgtParam.Length == 2)
            {
                map[_tgtParam[0]] = _tgtParam[1];
            }
        }

        return map;
    }

    public string ActionStageString()
    {
        return this.SingleString(this.actionStages);
    }

    public string StageFlowString()
    {
        return this.SingleString(this.stageFlow);
    }

    public string StageTimeString()
    {
        return this.SingleString(this.timeOverrides);
    }

    public string StageTextString()
    {
        return this.SingleString(this.textOverrides);
    }

    /// <summary>
    /// Returns null when there are no overrides, so callers can tell them apart from an empty
    /// concatenation.
    /// </summary>
    public string StageDeckString()
    {
        if (this.deckOverrides == null)
        {
            return null;
        }

        return this.SingleString(this.deckOverrides);
    }

    /// <summary>
    /// Joins with no separator: {"a","b"} gives "ab", and an empty array gives string.Empty.
    /// </summary>
    private string SingleString(string[] strings)
    {
        string output = string.Empty;

        foreach (string st in strings)
        {
            output += st;
        }

        return output;
    }

    /// <summary>
    /// A non-empty explicit difficulty wins. Otherwise index 0, 1 and 2 map to Easy, Medium and
    /// Hard, and any other index, negatives included, gives Extreme.
    /// </summary>
    public string ResolveDifficulty(int stageIndex)
    {
        if (this.difficulty != null && this.difficulty != string.Empty)
        {
            return this.difficulty;
        }

        if (stageIndex == 0)
        {
            return "Easy";
        }
        else if (stageIndex == 1)
        {
            return "Medium";
        }
        else if (stageIndex == 2)
        {
            return "Hard";
        }
        return "Extreme";
    }
}

/*
 * Holds the stages of an action: the start and end names, a map from stage names to string arrays,
 * and a pool of stages that refills itself.
 */
using System.Collections.Generic;

public class ActionStageFlow 
{
    private string startStage;
    private string endStage;
    private Dictionary<string, string[]> stageFlow;
    private List<string> initialPoolStages;
    private List<string> poolStages;

	private ActionStageFlow() {}

    public ActionStageFlow(string _startStage, string _endStage, Dictionary<string, string[]> _stageFlow, List<string> _poolStages)
    {
        startStage = _startStage;
        endStage = _endStage;
        stageFlow = _stageFlow;
        // The caller's list is kept, not copied, so removals from it show up here.
        // initialPoolStages is a separate snapshot used for refills, and a null list makes
        // AddRange throw.
        poolStages = _poolStages;
        initialPoolStages = new List<string>();
        initialPoolStages.AddRange(_poolStages); 
    }

    public List<string> PoolStages()
    {
        // An emptied pool is refilled from the snapshot and the same list object is returned; if
        // the constructor got an empty list, the pool stays empty.
        if (poolStages.Count == 0)
        {
            poolStages.AddRange(initialPoolStages);
        }
        return poolStages;
    }

    public string StartStage()
    {
        return startStage;
    }

    public string EndStage()
    {
        return endStage;
    }

    public Dictionary<string, string[]> StageFlow()
    {
        return stageFlow;
    }
}

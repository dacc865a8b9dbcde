/*
 * MissionCompletionData is a plain record of one mission result. LocalMissionStats keeps win and
 * fail counts per mission and per stage in memory and mirrors them to PlayerPrefs, so
 * ReadFromPlayerPrefs must run before the map reflects earlier sessions. Each mission UID gets a
 * storage slot, and its keys are built from that slot: "_lmd_<slot>_uid" holds the UID, and
 * "_lmd_<slot>_stage<j>" with "_wins" and "_fails" suffixes holds the stage counts.
 */
using System.Collections.Generic;
using UnityEngine;

public sealed class MissionCompletionData
{
    public int shotsFired;

    public float healthPercent;

    public int civiliansKilled;

    public int enemiesKilled;

    public float timeRemaining;

    public float timeOutOfCover;

    public float shotAccuracy;

    public string exitReason;

    public int stars;

    public List<WeaponStatManager.Kill> allKills;
}

public class LocalMissionStats
{
    public class StageCompletionData
    {
        public int stageIndex;

        public int wins;

        public int fails;

        public StageCompletionData(int index)
        {
            stageIndex = index;
        }
    }

    /// <summary>
    /// Maps each mission UID to its stage records; records are matched by stageIndex, not by list
    /// position.
    /// </summary>
    public Dictionary<string, List<StageCompletionData>> missionStatsMap = new Dictionary<string, List<StageCompletionData>>();

    /// <summary>
    /// Walks slots from 0 and stops at the first slot with no UID key, so only a contiguous run of
    /// slots is loaded. Within a mission it reads stages 0 to 3 and stops at the first missing
    /// stage key, so a stage recorded after a gap isn't loaded.
    /// </summary>
    public void ReadFromPlayerPrefs()
    {
        for (int i = 0; i < MaxMissionIndices(); i++)
        {
            string missionIndexUIDKey = ConstructUIDKey(i);
            if (!PlayerPrefsHelper.ContainsKey(missionIndexUIDKey))
            {
                break;
            }

            string missionUID = PlayerPrefsHelper.ReadString(missionIndexUIDKey, string.Empty);
            missionStatsMap[missionUID] = new List<StageCompletionData>();
            for (int j = 0; j < MaxStageIndices(); j++)
            {
                string stageIndexKey = ConstructStageKey(i, j);
                string stageWinsKey = ConstructStageWinsKey(i, j);
                string stageFailsKey = ConstructStageFailsKey(i, j);
                if (!PlayerPrefsHelper.ContainsKey(stageIndexKey))
                {
                    break;
                }

                StageCompletionData stageInfo = new StageCompletionData(j);
                stageInfo.wins = PlayerPrefsHelper.ReadInt(stageWinsKey, 0);
                stageInfo.fails = PlayerPrefsHelper.ReadInt(stageFailsKey, 0);
                missionStatsMap[missionUID].Add(stageInfo);
            }
        }
    }

    /// <summary>
    /// Finds or creates the record for this mission and stage, bumps wins or fails, then writes the
    /// UID, stage marker and both counts under the mission's storage slot.
    /// </summary>
    public void OnPlayerCompletesMission(bool won, int cash, int finalHealth, MissionInstance mi)
    {
        string missionUID = mi.missionUID;
        int missionStage = mi.missionStageIndex;
        StageCompletionData stageStats = null;
        if (!missionStatsMap.ContainsKey(missionUID))
        {
            missionStatsMap[missionUID] = new List<StageCompletionData>();
        }
        else
        {
            foreach (StageCompletionData completionData in missionStatsMap[missionUID])
            {
                if (completionData.stageIndex == missionStage)
                {
                    stageStats = completionData;
                    break;
                }
            }
        }

        if (stageStats == null)
        {
            stageStats = new StageCompletionData(missionStage);
            missionStatsMap[missionUID].Add(stageStats);
        }

        // The slot is looked up or allocated here; the UID key written below is what marks the
        // slot as taken for later allocations.
        int missionIndex = GetMissionStorageIndex(missionUID);
        string missionIndexUIDKey = ConstructUIDKey(missionIndex);
        string stageIndexKey = ConstructStageKey(missionIndex, missionStage);
        string stageWinsKey = ConstructStageWinsKey(missionIndex, missionStage);
        string stageFailsKey = ConstructStageFailsKey(missionIndex, missionStage);
        if (won)
        {
            stageStats.wins++;
        }
        else
        {
            stageStats.fails++;
        }

        PlayerPrefsHelper.WriteString(missionIndexUIDKey, missionUID);
        // the stage key only marks that stats are stored for this stage
        PlayerPrefsHelper.WriteInt(stageIndexKey, 0);
        PlayerPrefsHelper.WriteInt(stageWinsKey, stageStats.wins);
        PlayerPrefsHelper.WriteInt(stageFailsKey, stageStats.fails);
    }

    /// <summary>
    /// Sums wins and fails over all recorded stages; returns 0 for an unknown mission.
    /// </summary>
    public int TotalPlays(string missionUID)
    {
        if (!missionStatsMap.ContainsKey(missionUID))
        {
            return 0;
        }

        int total = 0;
        foreach (StageCompletionData scd in missionStatsMap[missionUID])
        {
            total += scd.wins + scd.fails;
        }

        return total;
    }

    private string ConstructKeyBase(int storageIndex)
    {
        return "_lmd_" + storageIndex;
    }

    private string ConstructUIDKey(int storageIndex)
    {
        return ConstructKeyBase(storageIndex) + "_uid";
    }

    private string ConstructStageKey(int storageIndex, int missionStage)
    {
        return ConstructKeyBase(storageIndex) + "_stage" + missionStage;
    }

    /// <summary>
    /// For slot 3, stage 1 this gives "_lmd_3_stage1_wins".
    /// </summary>
    private string ConstructStageWinsKey(int storageIndex, int missionStage)
    {
        return ConstructStageKey(storageIndex, missionStage) + "_wins";
    }

    private string ConstructStageFailsKey(int storageIndex, int missionStage)
    {
        return ConstructStageKey(storageIndex, missionStage) + "_fails";
    }

    /// <summary>
    /// A reverse key "_lmd_uidi_&lt;uid&gt;" remembers the slot once it is chosen. Otherwise the
    /// first slot without a UID key is taken and recorded, and -1 is returned when all 512 slots
    /// are in use.
    /// </summary>
    private int GetMissionStorageIndex(string missionUID)
    {
        string missionIndexReverseKey = "_lmd_uidi_" + missionUID;
        if (PlayerPrefsHelper.ContainsKey(missionIndexReverseKey))
        {
            return PlayerPrefsHelper.ReadInt(missionIndexReverseKey, -1);
        }

        for (int k = 0; k < MaxMissionIndices(); k++)
        {
            string missionUidKey = ConstructUIDKey(k);
            if (!PlayerPrefsHelper.ContainsKey(missionUidKey))
            {
                PlayerPrefsHelper.WriteInt(missionIndexReverseKey, k);
                return k;
            }
        }

        return -1;
    }

    private int MaxMissionIndices()
    {
        return 512;
    }

    private int MaxStageIndices()
    {
        return 4;
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using LitJson;

/// <summary>
/// Generic tutorial event manager - acts as hub for reporting tutorial event conditions and querying the conditions being met
/// </summary>
public class TutorialEventManager : MonoSingletonAuto<TutorialEventManager>
{
	/// <summary>
	/// Individual tutorial data loaded from JSON files
	/// </summary>
	public class TutorialData
	{
		public int[]		onBoardingSet;
		public string 		friendlyID;
		public string		profileID;
		public string[] 	criteria;
		public string[]		data;
	}
	
	//-------------------------------------------------------------------------
	// Properties
	//-------------------------------------------------------------------------
	public List<TutorialData> tutorialData { get; private set; }
	
	//-------------------------------------------------------------------------
	// Variables
	//-------------------------------------------------------------------------
	private bool tutorialStatusDirty = false;
	private int statusWriteRequests = 0;

	private int currentOnBoardingSet;
	public	LevelController.LevelExitReason	prevMissionExitReason;

	//-------------------------------------------------------------------------
	// Fields
	//-------------------------------------------------------------------------
	private Dictionary<string, TutorialData> tutorialDataMap = new Dictionary<string, TutorialData>();
	/// <summary>
	/// Completion flags keyed by profileID, while tutorialDataMap is keyed by friendlyID. Tutorials
	/// that share a profileID share one completion flag.
	/// </summary>
	private Dictionary<string, bool> tutorialStatus = new Dictionary<string, bool>();
	[UnityEngine.HideInInspector]	public bool debugNewTutorial = true;

	public int missionsSinceCrewDeathNag =0;
    public int missionsSinceSwatDeathNag = 0;
	public int missionsSinceBossDeathNag =0;
	public int missionsSinceArmourDeathNag =0;
    public int missionsSinceGachaDeathNag =0;
    public int missionsSinceNewClothesNag =0;
    public int missionsSinceAffordableWeaponNag = 0;
	public string weaponRarityUnlocked = string.Empty;

	//-------------------------------------------------------------------------
	// Methods
	//-------------------------------------------------------------------------
	void Awake()
	{
		EventManager.AddListener("OnBeginBootFlow",              delegate(UnityEngine.MonoBehaviour obj, EventArgs args) { this.OnBeginBootFlow();});
	}
	
	/// <summary>
	/// Loads the tutorial meta data from JSON
	/// </summary>
	public void LoadData()
	{
		MonoSingletonAuto<ServerDataManager>.Instance.RequestDataFile( "HeistTutorialData.JSON", delegate(string data)
		                                              {
			try 
			{
				// The map is not cleared first, so a reload keeps entries whose friendlyID is
				// missing from the new file. A repeated friendlyID keeps the later entry.
				tutorialData = JsonMapper.ToObject<List<TutorialData>>(data);
				foreach (TutorialData d in tutorialData)
				{
					tutorialDataMap[d.friendlyID] = d;
				}
			} 
			catch (Exception)
			{
				// Any parse failure reports false to the data request instead of throwing.
				return false;
			}
			
			return true;
		});
	}
	
	/// <summary>
	/// Reads the tutorial status from the profile manager
	/// </summary>
	public IEnumerator ReadStatus_Async()
	{
		bool requestDone = false;
		bool requestError = false;
		MonoSingletonAuto<ProfileManager>.Instance.RequestGetClientData(delegate(bool error)
		{
			requestDone = true;
			requestError = error;
		});
		while (!requestDone)
		{
			yield return null;
		}
		if (requestError)
		{
			ServerErrorHandler.ProcessServerError();
			yield break;
		}
		// Cleared only after a successful read, so a failed request keeps the previous status.
		tutorialStatus.Clear();
		
		if (MonoSingletonAuto<ProfileManager>.Instance.ClientData != null && MonoSingletonAuto<ProfileManager>.Instance.ClientData.Length > 0)
		{
			foreach (string s in MonoSingletonAuto<ProfileManager>.Instance.ClientData)
			{
				string[] split = s.Split(':');
				if (split.Length == 2)
				{
					// Entries look like "profileID:1". Any value other than "0" counts as
					// complete, and entries without exactly one colon are skipped.
					tutorialStatus[split[0]] = (split[1] == "0" ? false : true);
				}
			}
		}
		
		// For all tutorial item that don't have status > add
		foreach(TutorialData d in tutorialData)
		{
			if (!tutorialStatus.ContainsKey(d.profileID))
			{
				tutorialStatus[d.profileID] = false;
			}
		}
		
		LoadPrefs();
	}
	
	public void SavePrefs()
	{
		// The keys here must match those in LoadPrefs, and they differ from the field names (Gacha
		// uses "CardsDeathMiss").
		PlayerPrefsHelper.WriteInt("CrewDeathMiss", MonoSingletonAuto<TutorialEventManager>.Instance.missionsSinceCrewDeathNag);
        PlayerPrefsHelper.WriteInt("SwatDeathMiss", MonoSingletonAuto<TutorialEventManager>.Instance.missionsSinceSwatDeathNag);
		PlayerPrefsHelper.WriteInt("BossDeathMiss", MonoSingletonAuto<TutorialEventManager>.Instance.missionsSinceBossDeathNag);
		PlayerPrefsHelper.WriteInt("ArmourDeathMiss", MonoSingletonAuto<TutorialEventManager>.Instance.missionsSinceArmourDeathNag);
        PlayerPrefsHelper.WriteInt("CardsDeathMiss", MonoSingletonAuto<TutorialEventManager>.Instance.missionsSinceGachaDeathNag);
        PlayerPrefsHelper.WriteInt("NewClothesMiss", MonoSingletonAuto<TutorialEventManager>.Instance.missionsSinceNewClothesNag);
        PlayerPrefsHelper.WriteInt("AffordableWeaponMiss", MonoSingletonAuto<TutorialEventManager>.Instance.missionsSinceAffordableWeaponNag);
	}

	public void LoadPrefs()
	{
		MonoSingletonAuto<TutorialEventManager>.Instance.missionsSinceCrewDeathNag = PlayerPrefsHelper.ReadInt("CrewDeathMiss", 0);
        MonoSingletonAuto<TutorialEventManager>.Instance.missionsSinceSwatDeathNag = PlayerPrefsHelper.ReadInt("SwatDeathMiss", 0);
		MonoSingletonAuto<TutorialEventManager>.Instance.missionsSinceBossDeathNag = PlayerPrefsHelper.ReadInt("BossDeathMiss", 0);
		MonoSingletonAuto<TutorialEventManager>.Instance.missionsSinceArmourDeathNag = PlayerPrefsHelper.ReadInt("ArmourDeathMiss", 0);
        MonoSingletonAuto<TutorialEventManager>.Instance.missionsSinceGachaDeathNag = PlayerPrefsHelper.ReadInt("CardsDeathMiss", 0);
        MonoSingletonAuto<TutorialEventManager>.Instance.missionsSinceNewClothesNag = PlayerPrefsHelper.ReadInt("NewClothesMiss", 0);
        MonoSingletonAuto<TutorialEventManager>.Instance.missionsSinceAffordableWeaponNag = PlayerPrefsHelper.ReadInt("AffordableWeaponMiss", 0);
	}

	/// <summary>
	/// Sends the current tutorial status to the profile manager for writing
	/// </summary>
	public IEnumerator WriteStatus_Async()
	{
        if (!tutorialStatusDirty)
        {
            yield break;
        }
		
		// The check and the increment run with no yield between them, so only one write request is
		// in flight at a time.
		while (statusWriteRequests > 0)
		{
			yield return null;
		}
		statusWriteRequests++;
		
		List<string> writeList = new List<string>();
		// The whole status map is sent each time, not just the changed entries.
		foreach (KeyValuePair<string, bool>pair in tutorialStatus)
		{
			string st = pair.Key + ":" + ((pair.Value == false) ? "0" : "1");
			writeList.Add(st);
		}
		
		bool requestComplete = false;
		bool requestError = false;
		
		MonoSingletonAuto<ProfileManager>.Instance.RequestSetClientData(writeList.ToArray(), delegate(bool error)
		{
			requestComplete = true;
			requestError = error;
		});
		
		while (!requestComplete)
		{
			yield return null;
		}
		
		// Cleared even when the request failed, so a failed write is not retried until the next
		// Consume or Reset.
		tutorialStatusDirty = false;
		statusWriteRequests--;
		
		if (requestError)
		{
			ServerErrorHandler.ProcessServerError();
		}
		
	}

	public static string FirstCardShuffle()
	{
		return "firstCardShuffleNew";
	}


	/// <summary>
	/// Queries the second state of the specified tutorial item being active - includes pending status
	/// </summary>
	/// <param name='id'>A string to identify the requested tutorial item</param>
	public bool IsActive(string id)
	{
		if (!tutorialDataMap.ContainsKey(id))
		{
			return false;
		}
		
		return IsActive(tutorialDataMap[id]);
	}
	
	/// <summary>
	/// Retrieves the tutorial information about a given tutorial if it is currently active.  <SEE ALSO IsActive>
	/// </summary>
	/// <returns>
	/// 	If the item is active then a tutorial information object.  Otherwise null is unless IsActive would have returned true/
	/// </returns>
	public TutorialData GetActive(string id)
	{
		if (!IsActive(id))
		{
			return null;
		}
		
		return tutorialDataMap[id];
	}
	
	/// <summary>
	/// Determines if the specified tutorial item is complete.
	/// </summary>
	/// <param name='id'>
	/// String id of appropriate tutorial
	/// </param>
	public bool IsComplete(string friendlyID)
	{
		if (!tutorialDataMap.ContainsKey(friendlyID))
		{
			return false;
		}
		
		TutorialData td = tutorialDataMap[friendlyID];
		// Assumes ReadStatus_Async has run, since a profileID missing from tutorialStatus throws
		// here.
		return tutorialStatus[td.profileID];
	}
	
	/// <summary>
	/// Determines if a specific tutorial item is pending.  This is a special case of the IsActive call - 
	/// pending means we are waiting the appropriate time to make it active. If it is not complete or active
	/// it is pending.
	/// </summary>
	/// <returns>
	/// Returns true if the specific pending
	/// </returns>
	/// <param name='friendlyID'>
	/// Friendly I.
	/// </param>
	public bool IsPending(string friendlyID)
	{
		if (!tutorialDataMap.ContainsKey(friendlyID))
		{
			return false;
		}
		
		if (IsActive(friendlyID) || IsComplete(friendlyID))
		{
			return false;
		}
		
		// A known tutorial that is neither complete nor active, either because its criteria fail
		// or because it is outside the current onboarding set.
		return true;
	}
	
	/// <summary>
	/// Retrieves the tutorial data.
	/// </summary>
	/// <returns>
	/// Tutorial data associated with the given key, might be uninitialised object
	/// </returns>
	/// <param name='id'>
	/// ID to query
	/// </param>
	public TutorialData GetData(string id)
	{
		// Unlike the other queries, an unknown id throws KeyNotFoundException instead of returning
		// a default.
		return tutorialDataMap[id]; 
	}
	
	/// <summary>
	/// Gets all the active prompts in reverse order - this provides the caller with the opportunity to 
	/// display the most important tutorial prompt on top.
	/// </summary>
	/// <returns>
	/// The active prompts in reverse priority order (reverse of their JSON order)
	/// </returns>
	public List<TutorialData> GetActive()
	{
		List<TutorialData> activeData = new List<TutorialData>();
		if (tutorialData != null)
		{
			foreach (TutorialData td in tutorialData)
			{
				if (IsActive(td))
				{
					activeData.Add(td);
				}
			}
			// JSON order is priority order, so reversing puts the most important prompt last and
			// lets it be drawn on top.
			activeData.Reverse();
		}
		return activeData;
	}
	
	/// <summary>
	/// Marks a tutorial as consumed by the player
	/// </summary>
	public void Consume(string id)
	{
		if (!tutorialDataMap.ContainsKey(id))
		{
			return;
		}
		
		TutorialData td = tutorialDataMap[id];

		tutorialStatus[td.profileID] = true;
		tutorialStatusDirty = true;
        // Every call starts its own write. Overlapping calls queue behind statusWriteRequests.
        StartCoroutine(WriteStatus_Async());
    }

    /// <summary>
    /// Marks a tutorial as not yet consumed by the player
    /// </summary>
    public void Reset(string id)
    {
        if (!tutorialDataMap.ContainsKey(id))
        {
            return;
        }

        TutorialData td = tutorialDataMap[id];

        tutorialStatus[td.profileID] = false;
        tutorialStatusDirty = true;
        StartCoroutine(WriteStatus_Async());
    }

    /// <summary>
    /// Determines is a given tutorial is active based on its data, status and the outside criteria
    /// </summary>
    private bool IsActive(TutorialData data)
	{
		// Early out if the data item is at the end (looking for IsPending or IsComplete)
		if (tutorialStatus.ContainsKey(data.profileID) && tutorialStatus[data.profileID])
		{
			return false;
		}
		
		// Early out if the item isn't the in current onboarding set
		if (!data.onBoardingSet.Contains(currentOnBoardingSet))
		{
			return false;
		}
		
		List<string> failingCriteria = MonoSingletonAuto<ProfileManager>.Instance.CheckCriteria(data.criteria);
		// Active only when every criterion passes. An empty failing list means none failed.
		return (failingCriteria.Count == 0);
	}

	public void OnBeginBootFlow()
    {
        prevMissionExitReason = LevelController.LevelExitReason.none;

        UITutorialArrowHelpers.tutorialType = UITutorialArrowHelpers.TutorialType.None;
	}
}

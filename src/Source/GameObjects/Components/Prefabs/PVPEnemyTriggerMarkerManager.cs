/*
 * Keeps the grid of PVP enemy markers and hands them out to enemies by usage, weighting the pick
 * away from columns already in use. InitialiseList builds an empty Rows by Cols grid, markers fill
 * it through AddMarker, and enemies take a marker with FindMeAMarker and give it back with
 * ReleaseMyMarker. Each take or release reruns UpdateMarkerStatus, which blocks or reopens markers
 * along that row and reweights the column. activeMarkerList holds what can be handed out now,
 * while the per-usage lists only grow until CleanUp, so lookups intersect the two.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public sealed class PVPEnemyTriggerMarkerManager : MonoSingletonAuto<PVPEnemyTriggerMarkerManager> {

	public enum DebugHighlightType
	{
		None = -1,
		All,
		Normal,
		Ranged,
		Melee
	}

	/// <summary>
	/// Indexed as [row][col]; a cell stays null until a marker registers there.
	/// </summary>
	public List<List<PVPEnemyTriggerMarker>> markerList = new List<List<PVPEnemyTriggerMarker>>();

	public List<PVPEnemyTriggerMarker> activeMarkerList = new List<PVPEnemyTriggerMarker>();

	/// <summary>
	/// The usage lists are filled once at registration and are not pruned when a status changes.
	/// </summary>
	public List<PVPEnemyTriggerMarker> markerList_Normal = new List<PVPEnemyTriggerMarker>();
	public List<PVPEnemyTriggerMarker> markerList_Melee = new List<PVPEnemyTriggerMarker>();
	public List<PVPEnemyTriggerMarker> markerList_Ranged = new List<PVPEnemyTriggerMarker>();
	public List<PVPEnemyTriggerMarker> markerList_MidRanged = new List<PVPEnemyTriggerMarker>();

	private PVPEnemyTriggerMarker foundMarker = null;

	public int Cols = 7;
	public int Rows = 15;

	public DebugHighlightType debugType = DebugHighlightType.Normal;


	/// <summary>
	/// Maps AI names to the marker usage they need; lookups are case-sensitive.
	/// </summary>
	private Dictionary<string, PVPEnemyTriggerMarker.Usage> pvpAIToUsage = new Dictionary<string, PVPEnemyTriggerMarker.Usage>()
	{ { "pvppopup", PVPEnemyTriggerMarker.Usage.Normal },
		{ "pvpstrafeorshield", PVPEnemyTriggerMarker.Usage.Normal },
		{ "pvpsprint", PVPEnemyTriggerMarker.Usage.Normal },
		{ "pvpmelee", PVPEnemyTriggerMarker.Usage.Melee },
		{ "pvppopupranged", PVPEnemyTriggerMarker.Usage.Ranged },
		{ "pvpsprintranged", PVPEnemyTriggerMarker.Usage.Ranged },
		{ "pvpgrenadier", PVPEnemyTriggerMarker.Usage.MidRange }
	};

	public bool debugStatus = true;

	// Use this for initialization
	void Start () {
	
	}

	/// <summary>
	/// Needs InitialiseList first so the row lists exist. Only markers that register as Available
	/// join the active and usage lists. A MidRange marker goes into both the Normal and MidRanged
	/// lists, so Normal requests can also receive it.
	/// </summary>
	public void AddMarker(PVPEnemyTriggerMarker marker)
	{
		if (marker.Row < Rows && marker.Col < Cols)
		{
			markerList[marker.Row][marker.Col] = marker;

			if (marker.status == PVPEnemyTriggerMarker.MarkerStatus.Available)
			{
				activeMarkerList.Add (marker);

				if (marker.usage == PVPEnemyTriggerMarker.Usage.Melee)
				{
					markerList_Melee.Add (marker);
				}
				else if (marker.usage == PVPEnemyTriggerMarker.Usage.Ranged)
				{
					markerList_Ranged.Add (marker);
				}
				else if (marker.usage == PVPEnemyTriggerMarker.Usage.Normal)
				{
					markerList_Normal.Add (marker);
				}
				else if (marker.usage == PVPEnemyTriggerMarker.Usage.MidRange)
				{
					markerList_Normal.Add (marker);
					markerList_MidRanged.Add (marker);
				}
			}
		}
	}

	public void RemoveMarker(PVPEnemyTriggerMarker marker)
	{
	}

	/// <summary>
	/// Debug lines rise from each marker with height scaled by weight: yellow at 1.25 times for all
	/// active markers, and cyan, red or green for the Normal, Melee and Ranged lists; None draws
	/// none of these. With debugStatus on, each filled grid cell also gets a half-unit line
	/// coloured by its status.
	/// </summary>
	void DebugUpdate()
	{
		bool drawAll = false;
		bool drawMelee = false;
		bool drawRanged = false;
		bool drawNormal = false;
		
		switch (debugType)
		{
		case DebugHighlightType.All:
			drawAll = true;
			drawMelee = true;
			drawRanged = true;
			drawNormal = true;
			break;
		case DebugHighlightType.Normal:
			drawNormal = true;
			break;
		case DebugHighlightType.Melee:
			drawMelee = true;
			break;
		case DebugHighlightType.Ranged:
			drawRanged = true;
			break;
		}

		if (drawAll)
		{
			foreach (PVPEnemyTriggerMarker marker in activeMarkerList)
			{
				Debug.DrawLine (marker.transform.position, marker.transform.position + Vector3.up * 1.25f * marker.weight, Color.yellow);
			}
		}

		if (drawNormal)
		{
			foreach (PVPEnemyTriggerMarker marker in markerList_Normal)
			{
				Debug.DrawLine (marker.transform.position, marker.transform.position + Vector3.up * marker.weight, Color.cyan);
			}
		}

		if (drawMelee)
		{
			foreach (PVPEnemyTriggerMarker marker in markerList_Melee)
			{
				Debug.DrawLine (marker.transform.position, marker.transform.position + Vector3.up * marker.weight, Color.red);
			}
		}

		if (drawRanged)
		{
			foreach (PVPEnemyTriggerMarker marker in markerList_Ranged)
			{
				Debug.DrawLine (marker.transform.position, marker.transform.position + Vector3.up * marker.weight, Color.green);
			}
		}

		float colMargine = 0.15f;

		if (markerList.Count == 0)
		{
			return;
		}

		if (debugStatus)
		{
			for(int row=0; row<Rows; row++)
			{
				for (int col=0; col<Cols; col++)
				{
					if (markerList[row][col] != null)
					{
						Color clr = Color.cyan;
						switch(markerList[row][col].status)
						{
						case PVPEnemyTriggerMarker.MarkerStatus.Available:
							clr = Color.cyan;
							break;
						case PVPEnemyTriggerMarker.MarkerStatus.Obstacle:
							clr = Color.red;
							break;
						case PVPEnemyTriggerMarker.MarkerStatus.Unavailable:
							clr = Color.black;
							break;
						case PVPEnemyTriggerMarker.MarkerStatus.Used:
							clr = Color.white;
							break;
						case PVPEnemyTriggerMarker.MarkerStatus.NotVisible:
							clr = Color.grey;
							break;
						}
						Debug.DrawLine (markerList[row][col].transform.position, markerList[row][col].transform.position + Vector3.up *0.5f, clr);
					}
				}
			}
		}

	}

	// Update is called once per frame
	void Update () {
	}

	/// <summary>
	/// Returns true for any name not in the map. For a known name it returns true only if a marker
	/// of the mapped usage is in the active list right now.
	/// </summary>
	public bool CheckForAvailablePVPTrigger(string pvpTriggerType)
	{
		if (pvpAIToUsage.ContainsKey (pvpTriggerType))
		{
			PVPEnemyTriggerMarker.Usage usageType = pvpAIToUsage [pvpTriggerType];

			List<PVPEnemyTriggerMarker> markerTypeList = null;
			switch (usageType)
			{
			case PVPEnemyTriggerMarker.Usage.Normal:
				markerTypeList = markerList_Normal;
				break;
			case PVPEnemyTriggerMarker.Usage.Melee:
				markerTypeList = markerList_Melee;
				break;
			case PVPEnemyTriggerMarker.Usage.Ranged:
				markerTypeList = markerList_Ranged;
				break;
			case PVPEnemyTriggerMarker.Usage.MidRange:
				markerTypeList = markerList_MidRanged;
				break;
			default:
				return false;
			}

			List<PVPEnemyTriggerMarker> marker = markerTypeList.Intersect(activeMarkerList).ToList();

			return (marker.Count > 0);
		}
		return true;
	}

	/// <summary>
	/// Makes a weighted random pick among the active markers of the requested kind and marks it
	/// Used; returns null when none match. Markers are sorted by ascending weight. When any of them
	/// has weight 0.5 or more, the draw starts past the sum of the lighter ones, so those are never
	/// chosen. Weights 0.01, 0.01, 1, 1 give a total of 2.02 and a light sum of 0.02: the draw
	/// falls in 0.02 to 2.02, and the running sums 0.01, 0.02, 1.02, 2.02 pick the third marker
	/// below 1.02 and the fourth above it.
	/// </summary>
	public PVPEnemyTriggerMarker FindMeAMarker(PVPEnemyTriggerMarker.Usage usageType = PVPEnemyTriggerMarker.Usage.Normal)
	{
		PVPEnemyTriggerMarker foundMarker = null;

		List<PVPEnemyTriggerMarker> markerTypeList = null;
		switch (usageType)
		{
		case PVPEnemyTriggerMarker.Usage.Normal:
			markerTypeList = markerList_Normal;
			break;
		case PVPEnemyTriggerMarker.Usage.Melee:
			markerTypeList = markerList_Melee;
			break;
		case PVPEnemyTriggerMarker.Usage.Ranged:
			markerTypeList = markerList_Ranged;
			break;
		case PVPEnemyTriggerMarker.Usage.MidRange:
			markerTypeList = markerList_MidRanged;
			break;
		default:
			markerTypeList = markerList_Normal;
			break;
		}

		List<PVPEnemyTriggerMarker> marker = markerTypeList.Intersect(activeMarkerList).ToList();

		if (marker.Count > 0)
		{
			List<PVPEnemyTriggerMarker> availableMarkers = marker.OrderBy (x => x.weight).ToList();

			float totalWeight = 0.0f;
			float lessThanPointFiveTotal = 0.0f;
			for (int i=0; i<availableMarkers.Count; i++)
			{
				totalWeight += availableMarkers[i].weight;
				if (availableMarkers[i].weight < 0.5f)
				{
					lessThanPointFiveTotal += availableMarkers[i].weight;
				}
			}

			float randNum = Random.Range (0.0f, totalWeight);
			// When every weight is under 0.5 the two sums are equal, and the first draw over the
			// whole range is kept.
			if (lessThanPointFiveTotal < totalWeight)
			{
				randNum = Random.Range(lessThanPointFiveTotal, totalWeight);
			}

			float validWeight = 0.0f;
			foundMarker = null;
			for (int i=0; i<availableMarkers.Count; i++)
			{
				validWeight += availableMarkers[i].weight;
				// A draw equal to the total never breaks the loop and falls through to the last
				// marker.
				foundMarker = availableMarkers[i];

				if (validWeight > randNum)
				{
					break;
				}
			}

			if (foundMarker == null)
			{
				return null;
			}

			foundMarker.status = PVPEnemyTriggerMarker.MarkerStatus.Used;
			UpdateMarkerStatus(foundMarker.Row, foundMarker.Col);
		}
		
		return foundMarker;
	}

	/// <summary>
	/// Sets the marker back to Available, and the row walk then reopens the markers it was
	/// blocking.
	/// </summary>
	public void ReleaseMyMarker(PVPEnemyTriggerMarker marker)
	{
		marker.status = PVPEnemyTriggerMarker.MarkerStatus.Available;
		UpdateMarkerStatus (marker.Row, marker.Col);
	}

	/// <summary>
	/// Sets every marker in the column to weight 0.01 if any of them is Used, or back to 1.0
	/// otherwise, which steers FindMeAMarker towards free columns.
	/// </summary>
	private void SetColStatus(int row, int col, PVPEnemyTriggerMarker.MarkerStatus newStatus)
	{
		bool markerFound = false;

		float noEntryColWeight = 3.0f;
		float markerUsedWeight = 0.01f;

		int unavailableSafetyCount = 0;

		for (int i=Rows-1; i>=0; i--)
		{
			if (markerList[i][col].status == PVPEnemyTriggerMarker.MarkerStatus.Used)
			{
				markerFound = true;
				break;
			}
		}

		for (int i=Rows-1; i>=0; i--)
		{
			if (markerFound)
			{
				markerList[i][col].weight = markerUsedWeight;
			}
			else
			{
				markerList[i][col].weight = 1.0f;
			}
		}
	}

	/// <summary>
	/// Debug text for one row: the row number, then each column's status symbol, in square brackets
	/// when the marker is active and in braces otherwise, e.g. "3 [.]{X}{x}".
	/// </summary>
	string GetRowString(int row)
	{
		string rowStr = row.ToString() + " ";

		Dictionary<PVPEnemyTriggerMarker.MarkerStatus, string> statusLookup = new Dictionary<PVPEnemyTriggerMarker.MarkerStatus, string>()
		{
			{ PVPEnemyTriggerMarker.MarkerStatus.Obstacle, "O" },
			{ PVPEnemyTriggerMarker.MarkerStatus.Available, "." },
			{ PVPEnemyTriggerMarker.MarkerStatus.Used, "X" },
			{ PVPEnemyTriggerMarker.MarkerStatus.Unavailable, "x" },
			{ PVPEnemyTriggerMarker.MarkerStatus.NotVisible, "-" }
		};
		
		for (int i=0; i<Cols; i++)
		{
			if (activeMarkerList.Contains(markerList[row][i]) == false)
			{
				rowStr += "{" + statusLookup[markerList[row][i].status] + "}";
			}
			else
			{
				rowStr += "[" + statusLookup[markerList[row][i].status] + "]";
			}
		}

		return rowStr;
	}

	/// <summary>
	/// First syncs the changed marker's membership in the active list. It then walks the whole row
	/// from the side its entry direction names, stopping at the first marker with a different entry
	/// direction. Once a Used or Obstacle marker has been passed, later Available markers become
	/// Unavailable; before that point, Unavailable markers are reopened. With columns 0 to 2
	/// entering from the left and column 1 taken, column 2 is blocked and column 0 stays free;
	/// releasing column 1 reopens column 2.
	/// </summary>
	void UpdateMarkerStatus(int row, int col)
	{
		int startCol = 0;
		int endCol = Cols;

		if (markerList != null && markerList.Count == 0)
		{
			return;
		}

		if (markerList == null || markerList.Count < row || markerList[row].Count < col)
		{

			return;
		}

		PVPEnemyTriggerMarker.EntryDirection selectedEntryDirection = markerList[row][col].entryDirection;

		bool usedMarkerEncountered = false;

		if (markerList[row][col].status == PVPEnemyTriggerMarker.MarkerStatus.Available)
		{
			if (activeMarkerList.Contains(markerList[row][col]) == false)
				activeMarkerList.Add(markerList[row][col]);
		}
		else
		{
			if (activeMarkerList.Contains(markerList[row][col]) == true)
				activeMarkerList.Remove(markerList[row][col]);
		}

		for (int i=0; i<Cols; i++)
		{
			int workingCol = i;
			// FromRight walks from the last column inward; every other direction walks from column
			// 0.
			if (selectedEntryDirection == PVPEnemyTriggerMarker.EntryDirection.FromRight)
			{
				workingCol = Cols - i - 1;
			}

			// for each marker in that row that is right of us, invalidate or revalidate it
			if (markerList[row][workingCol].entryDirection != selectedEntryDirection)
			{
				break;
			}

			usedMarkerEncountered |= 
				((markerList[row][workingCol].status == PVPEnemyTriggerMarker.MarkerStatus.Used) 
					|| (markerList[row][workingCol].status == PVPEnemyTriggerMarker.MarkerStatus.Obstacle));

			if (usedMarkerEncountered)
			{
				if (markerList[row][workingCol].status == PVPEnemyTriggerMarker.MarkerStatus.Available)
				{
					if (activeMarkerList.Contains(markerList[row][workingCol]))
						activeMarkerList.Remove(markerList[row][workingCol]);
					
					markerList[row][workingCol].status = PVPEnemyTriggerMarker.MarkerStatus.Unavailable;
				}
			}
			else
			{
				if (markerList[row][workingCol].status == PVPEnemyTriggerMarker.MarkerStatus.Unavailable)
				{
					markerList[row][workingCol].status = PVPEnemyTriggerMarker.MarkerStatus.Available;
					
					if (activeMarkerList.Contains(markerList[row][workingCol]) == false)
						activeMarkerList.Add(markerList[row][workingCol]);
				}
			}
		}

		// Reweights the column after the row walk so the weights match the new statuses.
		SetColStatus (row, col, markerList[row][col].status);
	}

	/// <summary>
	/// Listens for level exit so the grid and all lists are emptied between levels.
	/// </summary>
	public void Awake()
	{
		// Global Listeners
		ZALVATIA.EventSet.EventDelegate onLevelExit = delegate(MonoBehaviour obj,
		                                                  System.EventArgs args) { this.OnLevelExit(); };

		EventManager.AddListener("OnLevelExit", onLevelExit);
	}

	/// <summary>
	/// Zeroing Rows and Cols makes AddMarker reject every marker until InitialiseList runs again.
	/// </summary>
	public void CleanUp()
	{
		markerList.Clear ();
		Rows = 0;
		Cols = 0;

		activeMarkerList.Clear();
		markerList_Melee.Clear ();
		markerList_Normal.Clear ();
		markerList_Ranged.Clear ();
		markerList_MidRanged.Clear ();
	}

	void OnLevelExit()
	{
		CleanUp ();
	}

	/// <summary>
	/// Starts from an empty state, then fills a Rows by Cols grid with nulls for AddMarker to write
	/// into.
	/// </summary>
	public void InitialiseList(int _rows, int _cols)
	{
		CleanUp ();

		Rows = _rows;
		Cols = _cols;

		for (int i=0; i<Rows; i++)
		{
			markerList.Add(new List<PVPEnemyTriggerMarker>());
			for (int j=0; j<Cols; j++)
			{
				markerList[i].Add(null);
			}
		}
	}
}

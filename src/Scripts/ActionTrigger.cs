/*
 * Decides which cover point follows another within one stage, using a configured flow that is
 * consecutive, looping or random. For PVP missions, Start swaps in a flow built by PVPManager and
 * then marks which points advance on their own. SelectableCoverPoints dispatches on the flow type.
 * Consecutive flows end after their last point, while looping and random flows cycle from
 * flowRangeMin onward. Every result is returned in one shared single-element array.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class ActionTrigger : MonoBehaviour
{
	public MoveToCoverPointInfo moveToDeathCamInfo;
	
	public CoverPointFlowType coverpointFlowType;
	
	int actionPointsTriggered = 0;
	
	public bool breakEndlessFlow = false;
	
	public CoverPoint[] coverPointFlow = new CoverPoint[0];
	/// <summary>
	/// This one array is reused by every selection, so each call overwrites the contents a caller
	/// received from the previous call.
	/// </summary>
	private CoverPoint[] coverPointFlowResult = new CoverPoint[1];
	
	public enum CoverPointFlowType {
		CP_Consecutive,
		CP_Random,
		CP_Looping
	};
	
	/// <summary>
	/// A negative value means looping and random flows restart from index 0.
	/// </summary>
	public int flowRangeMin = -1;
	
	// Use this for initialization
	void Start()
	{
		if (MonoSingletonAuto<PVPManager>.Instance.IsPVPStage(MissionManager.ActiveMissionInstance.missionUID))
		{
			coverPointFlow = MonoSingletonAuto<PVPManager>.Instance.BuildCoverPointFlow(this).ToArray();
		}
		
		// Link the coverpoints
		// Make it so that all but the last point link to their successor
		ConnectCoverPoints();
		
		actionPointsTriggered = 0;
	}
	
	public CoverPoint[] SelectableCoverPoints(CoverPoint sourceCoverPoint) {
		// Endless flows, meaning looping or random ones, can be stopped by breakEndlessFlow, which
		// makes the selection return null.
		if (IsEndlessCoverPointFlow() && breakEndlessFlow) 
			return null;
		
		actionPointsTriggered++;
		
		switch (coverpointFlowType) {
		case CoverPointFlowType.CP_Consecutive:
			return SelectableCoverPointsConsecutive(sourceCoverPoint);
		case CoverPointFlowType.CP_Looping:
			return SelectableCoverPointsLooping(sourceCoverPoint);
		case CoverPointFlowType.CP_Random:
			return SelectableCoverPointsRandom(sourceCoverPoint);
		}
		
		return SelectableCoverPointsConsecutive(sourceCoverPoint);
	}
	
	private CoverPoint[] SelectableCoverPointsConsecutive(CoverPoint sourceCoverPoint) {
		bool print = false;
		
		if (print) {
			Debug.Log ("SelectableCoverPointsConsecutive");
			
			if (sourceCoverPoint != null)
				Debug.Log ("SelectableCoverPointsConsecutive " + sourceCoverPoint.name);
			
			Debug.Log("SelectableCoverPointsConsecutive coverPointFlow size is " + coverPointFlow.Length);
			
			for (int c = 0; c < coverPointFlow.Length; c++) {
				if (coverPointFlow[c] != null)
					Debug.Log("SelectableCoverPointsConsecutive coverPointFlow[" + c + "] = " + coverPointFlow[c].name);
				else
					Debug.Log("SelectableCoverPointsConsecutive coverPointFlow[" + c + "] = NULL");
			}
		}
		
		int index = Array.FindIndex<CoverPoint>(coverPointFlow, delegate(CoverPoint x) { return x == sourceCoverPoint; });
			
		if (print) 
			Debug.Log ("SelectableCoverPointsConsecutive Index is " + index);
			
		// Null means there is no next point, either because the source is not in the flow or
		// because it is the last point.
		if (index == -1)
			return null;
		
		if (index == coverPointFlow.Length - 1)
			return null;
		
		coverPointFlowResult[0] = coverPointFlow[index + 1];
		return coverPointFlowResult;
	}
	
	private CoverPoint[] SelectableCoverPointsLooping(CoverPoint sourceCoverPoint) {
		int index = Array.FindIndex<CoverPoint>(coverPointFlow, delegate(CoverPoint x) { return x == sourceCoverPoint; } );
		
		if (index == -1) {
			return null;
		}
		
		int max = coverPointFlow.Length - 1;
		int min = flowRangeMin >= 0 ? flowRangeMin : 0;
		
		// From the last index the flow jumps back to min. For example, with 5 points and
		// flowRangeMin 2, index 4 goes to 2.
		if (index >= max) {
			index = min;
		}
		else {
			index++;
		}
		
		coverPointFlowResult[0] = coverPointFlow[index];
		return coverPointFlowResult;
	}
	
	private CoverPoint[] SelectableCoverPointsRandom(CoverPoint sourceCoverPoint) {
		// Flows of fewer than three points use looping selection instead.
		if (coverPointFlow.Length < 3)
			return SelectableCoverPointsLooping(sourceCoverPoint);
		
		int index = Array.FindIndex<CoverPoint>(coverPointFlow, delegate(CoverPoint x) { return x == sourceCoverPoint; } );
		
		if (index == -1) {
			return null;
		}
		
		int min = flowRangeMin >= 0 ? flowRangeMin : 0;
		int max = coverPointFlow.Length - 1;
		int range = max - min;
		// The random step is 1 to range - 1, and overshooting max wraps back by range. For
		// example, with 6 points and min 0, index 3 plus a step of 4 gives 7, which wraps to 2.
		int randomIndex = UnityEngine.Random.Range(1, range);
		
		index += randomIndex;
		
		if (index > max) {
			index -= range;
		}

		coverPointFlowResult[0] = coverPointFlow[index];
		return coverPointFlowResult;
	}
	
	public bool IsEndlessCoverPointFlow() {
		return coverpointFlowType != CoverPointFlowType.CP_Consecutive;
	}
	
	public CoverPoint FirstCoverPoint() {
		if (coverPointFlow.Length > 0) {
			return coverPointFlow[0];
		}

		return null;
	}
	
	public IEnumerable<CoverPoint> CoverPoints() { 
		return coverPointFlow;
	}
	
	public bool ContainsCoverPoint(CoverPoint cp) {
		return (System.Array.Find<CoverPoint>(coverPointFlow, delegate(CoverPoint x) { return x == cp; }) != null);
	}
	
	void ConnectCoverPoints() {
		if (coverPointFlow.Length > 0) {
			CoverPoint exitcp = coverPointFlow[coverPointFlow.Length - 1];
			
			// In a consecutive flow every point except the last advances on its own; in looping
			// and random flows all points do.
			if (coverpointFlowType != CoverPointFlowType.CP_Consecutive) {
				exitcp = null;
			}
			
			foreach (CoverPoint cp in coverPointFlow) {
				if (cp != exitcp)
					cp.AutomaticMoveToNextCoverPoint = true;
			}
		}		
	}
}

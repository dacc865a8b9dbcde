using System;
using UnityEngine;

// The player's way through a level's cover points: the first one, the one the player moves to
// (through the action stages of ActionController), and whether the player is choosing the next
// one because the active cover point's action has been completed.
public sealed class CoverPointManager : MonoSingletonAuto<CoverPointManager>
{
	bool selectingNextCoverPoint;
	bool bossIsDead;
	ZALVATIA.EventSet.EventDelegate onCompleteCoverPoint;

	public override void OnCreate()
	{
		onCompleteCoverPoint = delegate(MonoBehaviour obj, EventArgs args)
		{
			CoverPointEventArgs coverArgs = args as CoverPointEventArgs;
			if (coverArgs != null && coverArgs.coverPointIn == MissionManager.ActiveCoverPoint)
			{
				selectingNextCoverPoint = true;
			}
		};
		EventManager.AddListener("OnCompleteCoverPoint", onCompleteCoverPoint);
	}

	public override void OnDestroy()
	{
		EventManager.RemoveListener("OnCompleteCoverPoint", onCompleteCoverPoint);
		base.OnDestroy();
	}

	// The level's first cover point; asking for it starts the level's way through its cover points.
	public CoverPoint InitialCoverPoint()
	{
		selectingNextCoverPoint = false;
		bossIsDead = false;
		return ActionController.Instance.FirstCoverPoint();
	}

	public void ActivateCoverPointCamera(CoverPoint coverPoint)
	{
		ActionController.Instance.ActivateCoverPointCamera(coverPoint);
		MissionManager.NewCoverPointCamera(coverPoint);
	}

	public void ActivateCoverPoint(CoverPoint coverPoint)
	{
		selectingNextCoverPoint = false;
		ActionController.Instance.ActivateCoverPoint(coverPoint);
		MissionManager.NewCoverPoint(coverPoint);
	}

	public bool SelectingNextCoverPoint()
	{
		return selectingNextCoverPoint;
	}

	// The raid boss's health reached zero: the active cover point's fight ends (once).
	public void BossIsDead()
	{
		if (bossIsDead)
		{
			return;
		}
		bossIsDead = true;
		CoverPoint coverPoint = MissionManager.ActiveCoverPoint;
		if (coverPoint != null)
		{
			coverPoint.isEnding = true;
			MissionManager.CoverPointComplete(coverPoint);
		}
	}
}

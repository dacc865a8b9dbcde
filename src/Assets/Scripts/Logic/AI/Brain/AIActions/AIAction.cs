using UnityEngine;

// One behaviour of an AI brain (move, fire, melee, hit react, death ...). The brain initialises its actions in order,
// asks each for its weight every frame, runs the logic controller of the heaviest one (its current action),
// and offers hits, alerts, arrivals and animation events to them in order.
public class AIAction : MonoBehaviour
{
	public AIBrain ownerBrain;
	public LogicControllerBase logicController = new LogicControllerBase();
	public int alertResponse = -1;
	public bool removeMeFromBrain;
	public int currentWeight;

	int primaryLogicMode = LogicControllerBase.NoMode;

	public LogicControllerBase LogicController()
	{
		return logicController;
	}

	public void SetPrimaryLogicMode(AIBrainManager.ActionModes mode)
	{
		SetPrimaryLogicMode((int)mode);
	}

	public void SetPrimaryLogicMode(int modeID)
	{
		primaryLogicMode = modeID;
	}

	public bool IsCurrentAction()
	{
		return ownerBrain != null && ownerBrain.currentAction == this;
	}

	public int UpdateWeight()
	{
		currentWeight = EvaluateWeight();
		return currentWeight;
	}

	// Made the brain's current action: its primary logic mode starts the first time.
	public void Activate()
	{
		if (logicController.GetLogicMode() == LogicControllerBase.NoMode && primaryLogicMode != LogicControllerBase.NoMode)
		{
			logicController.SetLogicMode(primaryLogicMode);
		}
	}

	public virtual void InitialiseAction()
	{
		currentWeight = 0;
		removeMeFromBrain = false;
	}

	public virtual void LateInit()
	{
	}

	protected virtual int EvaluateWeight()
	{
		return 0;
	}

	public virtual void BrainUpdate()
	{
	}

	public virtual void BrainAwakeUpdate()
	{
	}

	public virtual void LateUpdateFromBrain()
	{
	}

	// True when this action has dealt with the hit and the actions after it are not offered it.
	public virtual bool ActionProcessHit(HitInfo hitInfo)
	{
		return false;
	}

	public virtual void Message_AlertMe(AIAlerter alerter)
	{
	}

	public virtual void Message_LocationReached(bool lastNode)
	{
	}

	public virtual void OnAnimEvent_AIBrainHandler(int i)
	{
	}

	public virtual void PostWeaponAdd()
	{
	}

	public virtual string ActionName()
	{
		return GetType().Name;
	}

	public virtual string ActionTokenName()
	{
		return string.Empty;
	}

	public string BasicStatus()
	{
		return string.Format("{0}{1} w{2} m{3} ", IsCurrentAction() ? "*" : " ", ActionName(), currentWeight, logicController.GetLogicMode());
	}

	public virtual string ActionStatus()
	{
		return BasicStatus();
	}
}

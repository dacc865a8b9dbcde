using UnityEngine;

// A MonoBehaviour that runs its own LogicControllerBase each Update (Weapon, HelicopterDropOff).
public class LogicController : MonoBehaviour
{
	// Mode ids shared with controllers whose own mode enums do not name them.
	public enum LogicModes
	{
		TutorialFreezeAim = 1000,
	}

	readonly LogicControllerBase logicController = new LogicControllerBase();

	protected virtual void Awake()
	{
	}

	protected virtual void Start()
	{
	}

	protected virtual void Update()
	{
		logicController.UpdateController();
	}

	public void RegisterLogicMode(int modeID, LogicModeBase.BeginDelegate begin, LogicModeBase.UpdateDelegate update, LogicModeBase.EndDelegate end)
	{
		logicController.RegisterLogicMode(modeID, begin, update, end);
	}

	public void RegisterLogicMode(int modeID, LogicModeBase.BeginDelegate begin, LogicModeBase.UpdateDelegate update, LogicModeBase.EndDelegate end, LogicModeBase.ChangeDelegate change)
	{
		logicController.RegisterLogicMode(modeID, begin, update, end, change);
	}

	public bool SetLogicMode(int modeID)
	{
		return logicController.SetLogicMode(modeID);
	}

	public int GetLogicMode()
	{
		return logicController.GetLogicMode();
	}
}

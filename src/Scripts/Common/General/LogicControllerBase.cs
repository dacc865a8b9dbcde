using System;
using System.Collections.Generic;
using UnityEngine;

// A state machine of LogicModeBase modes keyed by int: one current mode, Begin/End on every change.
public class LogicControllerBase
{
	public const int NoMode = -1;

	readonly Dictionary<int, LogicModeBase> modes = new Dictionary<int, LogicModeBase>();

	LogicModeBase currentLogicMode;
	int currentMode = NoMode;
	float modeStartTime;

	public int CurrentMode
	{
		get { return currentMode; }
	}

	public void RegisterLogicMode(int modeID, LogicModeBase logicMode)
	{
		logicMode.ModeID = modeID;
		logicMode.PreviousModeID = NoMode;
		logicMode.NextModeID = NoMode;
		modes[modeID] = logicMode;
	}

	public void RegisterLogicMode(int modeID, LogicModeBase.BeginDelegate begin, LogicModeBase.UpdateDelegate update, LogicModeBase.EndDelegate end)
	{
		RegisterLogicMode(modeID, new LogicModeBase(begin, update, end, null));
	}

	public void RegisterLogicMode(int modeID, LogicModeBase.BeginDelegate begin, LogicModeBase.UpdateDelegate update, LogicModeBase.EndDelegate end, LogicModeBase.ChangeDelegate change)
	{
		RegisterLogicMode(modeID, new LogicModeBase(begin, update, end, change));
	}

	public int GetLogicMode()
	{
		return currentMode;
	}

	// The current mode object.
	public LogicModeBase RawLogicMode()
	{
		return currentLogicMode;
	}

	public LogicModeBase RawLogicMode(int modeID)
	{
		LogicModeBase logicMode;
		modes.TryGetValue(modeID, out logicMode);
		return logicMode;
	}

	public LogicModeBase RawLogicMode(Type modeType)
	{
		foreach (LogicModeBase logicMode in modes.Values)
		{
			if (logicMode.GetType() == modeType)
			{
				return logicMode;
			}
		}
		return null;
	}

	// Changes mode if the current one agrees (Change); returns whether the change happened.
	public bool SetLogicMode(int modeID)
	{
		LogicModeBase nextLogicMode = RawLogicMode(modeID);
		if (nextLogicMode == null)
		{
			Debug.LogError("LogicControllerBase : mode " + modeID + " is not registered");
			return false;
		}

		if (currentLogicMode != null)
		{
			currentLogicMode.NextModeID = modeID;
			if (!currentLogicMode.Change(modeID))
			{
				return false;
			}
		}

		ChangeMode(nextLogicMode);
		return true;
	}

	// Changes mode at once, without asking the current mode.
	public void ForceLogicMode(int modeID)
	{
		LogicModeBase nextLogicMode = RawLogicMode(modeID);
		if (nextLogicMode == null)
		{
			Debug.LogError("LogicControllerBase : mode " + modeID + " is not registered");
			return;
		}

		if (currentLogicMode != null)
		{
			currentLogicMode.NextModeID = modeID;
		}
		ChangeMode(nextLogicMode);
	}

	// Ends and begins the current mode again.
	public void ResetLogicMode()
	{
		if (currentLogicMode != null)
		{
			ForceLogicMode(currentMode);
		}
	}

	void ChangeMode(LogicModeBase nextLogicMode)
	{
		int prevMode = currentMode;
		if (currentLogicMode != null)
		{
			currentLogicMode.End(nextLogicMode.ModeID);
		}

		currentLogicMode = nextLogicMode;
		currentMode = nextLogicMode.ModeID;
		modeStartTime = Time.time;

		nextLogicMode.PreviousModeID = prevMode;
		nextLogicMode.NextModeID = NoMode;
		nextLogicMode.Begin(prevMode);
	}

	public void UpdateController()
	{
		if (currentLogicMode != null)
		{
			currentLogicMode.Update();
		}
	}

	public void LateUpdateController()
	{
		if (currentLogicMode != null)
		{
			currentLogicMode.LateUpdate();
		}
	}

	// True once the current mode has run for at least the given seconds.
	public bool LogicModeTimeElapsed(float seconds)
	{
		return Time.time - modeStartTime >= seconds;
	}

	public void Shutdown()
	{
		foreach (LogicModeBase logicMode in modes.Values)
		{
			logicMode.Shutdown();
		}
	}
}

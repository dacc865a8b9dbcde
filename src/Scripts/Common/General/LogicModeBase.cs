// One mode of a LogicControllerBase: either built from delegates or subclassed (LogicMode) with the virtuals overridden.
public class LogicModeBase
{
	public delegate void BeginDelegate(int prevMode);
	public delegate void UpdateDelegate();
	public delegate void EndDelegate(int nextMode);
	public delegate bool ChangeDelegate(int nextMode);

	BeginDelegate beginDelegate;
	UpdateDelegate updateDelegate;
	EndDelegate endDelegate;
	ChangeDelegate changeDelegate;

	public LogicModeBase()
	{
	}

	public LogicModeBase(BeginDelegate begin, UpdateDelegate update, EndDelegate end, ChangeDelegate change)
	{
		beginDelegate = begin;
		updateDelegate = update;
		endDelegate = end;
		changeDelegate = change;
	}

	public int ModeID { get; set; }

	public int PreviousModeID { get; set; }

	public int NextModeID { get; set; }

	public virtual void Begin(int prevMode)
	{
		if (beginDelegate != null)
		{
			beginDelegate(prevMode);
		}
	}

	public virtual void Update()
	{
		if (updateDelegate != null)
		{
			updateDelegate();
		}
	}

	public virtual void LateUpdate()
	{
	}

	public virtual void End(int nextMode)
	{
		if (endDelegate != null)
		{
			endDelegate(nextMode);
		}
	}

	// Asked before leaving this mode for nextMode; false keeps the current mode.
	public virtual bool Change(int nextMode)
	{
		return changeDelegate == null || changeDelegate(nextMode);
	}

	public virtual void Shutdown()
	{
	}
}

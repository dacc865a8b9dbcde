/*
 * A pooled HUD pop-up that appears at a world position, waits, then flies across the screen to a
 * named collect HUD element and credits it. A LogicControllerBase drives three modes registered in
 * Start. Appearing waits idleTime, and MovingToCollectPoint moves the positioner's normalised
 * screen position toward the target. Disappearing stops the timeline or deactivates the object,
 * and adds collectValue to the target's count. Spawn resets text, position and mode, so a recycled
 * object starts over.
 */
using UnityEngine;

public class HUD_MoveToCollectHUD : MonoBehaviour, IPoolRecycleable
{
	public enum collectitemHUDState
	{
		Appearing=0,
		MovingToCollectPoint,
		Disappearing
	};
	
	public enum LootDropType
	{
		Gun=0,
		Other,
	};
	
	/// <summary>
	/// Mode handlers are registered in Start; Update ticks whichever mode is active.
	/// </summary>
	private LogicControllerBase logicController = new LogicControllerBase();
	private HUD_TimelineController timelineController = null;

	private HUD_3DTextBase hudText;

	private float moveToCollectPointCounter;
	public float moveToCollectPointDuration = 0.5f;
	public float idleTime = 1.0f;
	public string startMoveAudio = string.Empty;

	public Vector2 vStartNorm;
	public Vector2 vEndNorm;
	
	private float timeScale = 1.0f;

	private GameObject activeTimeline;

	public string hudTargetName = string.Empty;
	public GameObject targetHUDObject;
	private HUD_3DCollectHUD targetHUDObjectCollect;

	private HUD_3DHUDWorldPositioner hudPositioner;

	public float collectValue = 0.0f;

	#region IPoolRecycleable implementation
	public void PoolObject_Warmup ()
	{
		
	}
	
	public void PoolObject_Start ()
	{

	}
	
	public void PoolObject_OnDestroy ()
	{
		
	}

	#endregion

	public void Spawn(Vector3 vWorld, string textString = "", float colValue = 0)
	{
		// Falls back to this object as the timeline holder.
		if(!activeTimeline)
		{
			activeTimeline = gameObject;
		}
		if(activeTimeline)
		{
			Spawn(vWorld, activeTimeline, textString, colValue);
		}
	}

	public void Spawn(Vector3 vWorld, GameObject timeline, string textString, float colValue = 0)
	{
		collectValue = colValue;

		activeTimeline = timeline;
		// The controller is read from this object, not from the timeline argument; Update later
		// looks on activeTimeline if none is found here.
		timelineController = GetComponent<HUD_TimelineController>();
		if(timelineController)
		{
			timelineController.StartHUD(true);
		}
		hudText = GetComponent<HUD_3DTextBase>();
		if(hudText)
		{
			hudText.SetText(textString, true);
		}

		if(!hudPositioner)
		{
			hudPositioner = GetComponent<HUD_3DHUDWorldPositioner>();
		}
		if(hudPositioner)
		{
			hudPositioner.SetWorldTargetPositionAndUpdate(vWorld, false);
		}
		// Restarting at Appearing lets a pooled object run its full sequence again.
		logicController.SetLogicMode((int)collectitemHUDState.Appearing);
	}

	// Use this for initialization
	void Start () 
	{
		hudPositioner = GetComponent<HUD_3DHUDWorldPositioner>();

		logicController.RegisterLogicMode((int)collectitemHUDState.Appearing,
		                                  new LogicModeBase.BeginDelegate(Appearing_Start),
		                                  new LogicModeBase.UpdateDelegate(Appearing_Update),
		                                  new LogicModeBase.EndDelegate(Appearing_End),
		                                  null);
		
		logicController.RegisterLogicMode((int)collectitemHUDState.MovingToCollectPoint,
		                                  new LogicModeBase.BeginDelegate(Moving_Start),
		                                  new LogicModeBase.UpdateDelegate(Moving_Update),
		                                  new LogicModeBase.EndDelegate(Moving_End),
		                                  null);
		
		logicController.RegisterLogicMode((int)collectitemHUDState.Disappearing, 
		                                  new LogicModeBase.BeginDelegate(Disappearing_Start),
		                                  new LogicModeBase.UpdateDelegate(Disappearing_Update),
		                                  new LogicModeBase.EndDelegate(Disappearing_End),
		                                  null);


		logicController.SetLogicMode((int)collectitemHUDState.Appearing);

		SetupCollectHUDObject();
	}

	public virtual void SetupCollectHUDObject()
	{
		// If no element matches, the serialized targetHUDObject stays the flight target, but
		// targetHUDObjectCollect stays unset and nothing is credited.
		GameObject newTarget = HUDManager.GetHUDElementObject(hudTargetName);
		if(newTarget)
		{
			targetHUDObject = newTarget;
			targetHUDObjectCollect = newTarget.GetComponent<HUD_3DCollectHUD>();
		}

	}
	
	// Update is called once per frame
	void Update () 
	{
		if(timelineController==null && activeTimeline)
		{
			timelineController = activeTimeline.GetComponent<HUD_TimelineController>();
		}
		logicController.UpdateController(); 	//update the current mode of the Panel
	}

	
	void KillMe()
	{
		// With a timeline controller, stopping the timeline does the hiding; otherwise the object
		// is simply deactivated.
		if(timelineController)
		{
			timelineController.StopHUD();
		}
		else
		{
		    gameObject.SetActive(false);
		}
	}

	public virtual void ItemCollected()
	{
		if(targetHUDObjectCollect)
		{
			targetHUDObjectCollect.IncrementCollectCount(collectValue);
		}
	}





	#region LogicControllerHandler Delegates
	
	protected void Appearing_Start(int PrevMode)
	{
	}
	
	protected void Appearing_Update()
	{
		
		if(logicController.LogicModeTimeElapsed(idleTime)==true)
		{
			logicController.SetLogicMode((int)collectitemHUDState.MovingToCollectPoint);
		}
	}
	
	protected void Appearing_End(int NextMode)
	{

	}
	
	protected void Moving_Start(int PrevMode)
	{
		if(startMoveAudio!=string.Empty)
		{
			Fabric.EventManager.Instance.PostEvent(startMoveAudio);
		}
		moveToCollectPointCounter = 0;
		vStartNorm.Set(hudPositioner.normalisedPositionX,hudPositioner.normalisedPositionY);
		// Destination used when no target positioner is found: the normalised point (0.5, 0).
		vEndNorm.Set(0.5f,0.0f);
		if(targetHUDObject)
		{
			HUD_3DHUDPositioner hudPos = targetHUDObject.GetComponent<HUD_3DHUDPositioner>();
			if(hudPos)
			{
				vEndNorm.Set(hudPos.normalisedPositionX, hudPos.normalisedPositionY);
				
			}
		}
		// Distance in normalised screen units; dividing the counter by it keeps the speed
		// constant. A flight of 0.5 units with duration 0.5 therefore takes 0.25 seconds. With a
		// positive frame time, a zero distance makes the counter infinite and ends the move at
		// once.
		timeScale = (vEndNorm-vStartNorm).magnitude;
	}
	
	protected void Moving_Update()
	{
		moveToCollectPointCounter += Time.deltaTime/timeScale;
		
		float jump = Mathf.Min(moveToCollectPointCounter/moveToCollectPointDuration,1.0f);
		
		hudPositioner.normalisedPositionX = Mathf.Lerp(vStartNorm.x, vEndNorm.x, jump);
		// Squaring the progress on Y eases the vertical motion in, so the path curves.
		hudPositioner.normalisedPositionY = Mathf.Lerp(vStartNorm.y, vEndNorm.y, (jump*jump));
		
		if(jump>=1.0f)
		{
			logicController.SetLogicMode((int)collectitemHUDState.Disappearing);
		}
	}
	
	protected void Moving_End(int NextMode)
	{
		
	}
	
	protected void Disappearing_Start(int PrevMode)
	{
		// The target is credited in the same step that stops the pop-up.
		KillMe();
		ItemCollected();
	}
	
	protected void Disappearing_Update()
	{
		// Without a timeline controller, KillMe deactivates the object on each update in this
		// mode.
		if(!timelineController)
		{
			KillMe();
		}
	}
	
	protected void Disappearing_End(int NextMode)
	{
		
	}

	
	#endregion
	
	
}

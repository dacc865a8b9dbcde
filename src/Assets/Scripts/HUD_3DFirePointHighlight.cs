/*
 * Runs a spinning aim reticule that sits at the player's aim point while the left button is held,
 * or at a world point projected to the screen. A four-state logic controller plays timeline ranges
 * on the reticule. Pulse forces Idle and plays "pulse". Idle then counts down while the button is
 * up, and drops to Inactive when the count runs out or the game is paused. Awake registers the
 * states, so mainTimelineObject must be assigned by then for the timeline to be found.
 */
using System;
using UnityEngine;
using ZALVATIA;
 
public sealed class HUD_3DFirePointHighlight : MonoBehaviour 
{	
	private TimelineController mainTimelineController;
	
	public GameObject mainTimelineObject;
	public bool dying;
	
	private HUD_3DHUDPositioner hudPositioner;
	
	public enum fphState
	{
		Inactive,
		Appear,
		Idle ,
		Disappear
	}
	
	public float disappearCounter;
	public float spinRate = 360;
	public float pulseSpinMin = 90.0f;
	public float pulseSpinMax = 180.0f;
	
	public float disappearDelay = 0.5f;
	
	private Transform targetCircle;
	
	public bool targetMousePosition = true;
	public bool updateMousePosOnPulseOnly = false;
	private bool updateMousePosThisFrame = true;
	
	public Vector2 screenTargetPosition;
	public Vector3 worldTargetPosition;
	
	private Vector3 vSpin = Vector3.zero;
	
	private LogicControllerBase logicController = new LogicControllerBase();
		
	void Start()
	{
		dying = false;
	}
	
	private void Awake ()
	{
		if( mainTimelineObject != null )
		{
			mainTimelineController = mainTimelineObject.transform.GetComponent<TimelineController>();
		}
		
		hudPositioner = GetComponent<HUD_3DHUDPositioner>();
		
		disappearCounter = disappearDelay;
		
		// Each state is registered under its enum value cast to int, and the SetLogicMode calls
		// below use the same casts.
		logicController.RegisterLogicMode( (int)fphState.Inactive, new LogicModeBase.BeginDelegate(Inactive_Start), new LogicModeBase.UpdateDelegate(Inactive_Update), new LogicModeBase.EndDelegate(Inactive_End), null );
		logicController.RegisterLogicMode( (int)fphState.Appear , new LogicModeBase.BeginDelegate(Appear_Start), new LogicModeBase.UpdateDelegate(Appear_Update), new LogicModeBase.EndDelegate(Appear_End), null );
		logicController.RegisterLogicMode( (int)fphState.Idle   , new LogicModeBase.BeginDelegate(Idle_Start), new LogicModeBase.UpdateDelegate(Idle_Update), new LogicModeBase.EndDelegate(Idle_End), null );
		logicController.RegisterLogicMode( (int)fphState.Disappear   , new LogicModeBase.BeginDelegate(Disappear_Start), new LogicModeBase.UpdateDelegate(Disappear_Update), new LogicModeBase.EndDelegate(Disappear_End), null );
		
		logicController.SetLogicMode( (int)fphState.Inactive );
	}
	
	void Update()
	{
		logicController.UpdateController();
		
		UpdatePositionFromScreen();
		
		SpinReticule();
		
		// Set the alpha based on the reticule size
		if( targetCircle == null )
		{
			if( mainTimelineObject != null)
			{
				// The circle is looked up by name every frame until found; until then no alpha is
				// applied.
				targetCircle = mainTimelineObject.transform.FindChild("TargetCircle");
			}
		}
		else
		{
			Material mat = targetCircle.GetComponent<Renderer>().material;
			Color tint = mat.GetColor("_TintColor");
 			// Alpha follows the circle's local z scale clamped to 0..1, so a scale of 0.4 gives
 			// alpha 0.4 and anything from 1 up stays opaque.
 			tint.a = Mathf.Clamp(targetCircle.transform.localScale.z,0.0f, 1.0f);
 			mat.SetColor("_TintColor", tint);
		}
	}
	
	private void UpdatePositionFromScreen()
	{
		if( targetMousePosition )
		{
			// In mouse mode the position only changes while the left button is held; otherwise the
			// last screen position is kept.
			if( !Input.GetMouseButton(0) )
			{
				return;
			}
			
			if( updateMousePosOnPulseOnly )
			{
				// Pulse-only mode lets through one position update per Pulse call: the flag is
				// cleared here and set again in Pulse.
				if( !updateMousePosThisFrame )
					return;
				updateMousePosThisFrame = false;
			}
			
			// Z movement controlled by the aimed point, out the bottom of the screen
  			 Vector3 screenPos = EnemyManager.GetMainPlayer().GetAdjustedAimPosition();
			 screenTargetPosition.x = screenPos.x;
			 // Flips y so the origin is the screen top, which the HUD positioner expects; aim y
			 // 100 on a 1080-high screen becomes 980.
			 screenTargetPosition.y = Screen.height - screenPos.y;
 		}
		else
		{		
 			if( Camera.main != null )
			{
				screenTargetPosition = Camera.main.WorldToScreenPoint( worldTargetPosition );
				screenTargetPosition.y = Screen.height - screenTargetPosition.y;
			}
		}
		
		if( hudPositioner )
		{
			// Converts to 0..1 screen fractions, e.g. x 960 on a 1920-wide screen gives 0.5.
			float normalisedPosX = screenTargetPosition.x/Screen.width;
			float normalisedPosY = screenTargetPosition.y/Screen.height;
			
			hudPositioner.normalisedPositionX = normalisedPosX;
			hudPositioner.normalisedPositionY = normalisedPosY;
		}
	}
	
	
	private void SpinReticule()
	{
		if( mainTimelineObject)
		{
			// spinRate is in degrees per second about z, so 360 gives one full turn per second.
			vSpin.z = spinRate * Time.deltaTime;
			mainTimelineObject.transform.Rotate( vSpin );			
		}
	}
	
	public void PulseMe()
	{
		Pulse();
	}

	public void Appear()
	{
	}
	
	public void Pulse()
	{
		// Setting the mode first means any "idle" range started by Idle_Start is replaced by the
		// "pulse" range played next.
		logicController.SetLogicMode((int)fphState.Idle);
		
  		if( mainTimelineController ) 
		{
 			mainTimelineController.PlayRange( "pulse");
		}
		
		disappearCounter = disappearDelay;
		
		// Each pulse adds a one-off random jump of pulseSpinMin to pulseSpinMax degrees;
		// mainTimelineObject must be set before Pulse is called.
		vSpin.z = UnityEngine.Random.Range( pulseSpinMin, pulseSpinMax);
		mainTimelineObject.transform.Rotate( vSpin );
		
		if( updateMousePosOnPulseOnly )
		{
			updateMousePosThisFrame = true;
		}
 	}
	
	private void Inactive_Start( int PrevMode ) 
	{
		if( mainTimelineController ) 
		{
 			mainTimelineController.PlayRange( "Inactive");
		}
	}
	private void Inactive_Update() {}
	private void Inactive_End( int NextMode )
	{
	}

	private void Appear_Start( int PrevMode ) 
	{
  		if( mainTimelineController ) 
		{
 			mainTimelineController.PlayRange( "intro");
		}	

 		disappearCounter = disappearDelay;
	}
	
	private void Appear_Update() 
	{
		if( mainTimelineController ) 
		{
			// Appear ends as soon as the timeline is no longer running "intro", whether it
			// finished or was replaced.
			if( mainTimelineController.ActiveRange == null 
			  ||( mainTimelineController.ActiveRange.identifier != "intro" ) )
  			{
				logicController.SetLogicMode( (int)fphState.Idle );
			}
		}
	}
	
	private void Appear_End( int NextMode )
	{
	}

	private void Idle_Start( int PrevMode ) 
	{
 		disappearCounter = disappearDelay;
		if( mainTimelineController  ) 
		{
			mainTimelineController.PlayRange( "idle");
		}
	}
	
	private void Idle_Update() 
	{
		// While "pulse" plays, the countdown is frozen. Afterwards it drains only while the button
		// is up, so holding the button keeps the reticule alive. mainTimelineController must be
		// set while in Idle.
		if( mainTimelineController.ActiveRange == null 
		 || ( mainTimelineController.ActiveRange.identifier != "pulse" ) )
		{
			if( !Input.GetMouseButton(0) )
			{
				disappearCounter -= Time.deltaTime;
				mainTimelineController.PlayRange( "idle");
			}
		}
		
		// With disappearDelay 0.5 the reticule goes Inactive after half a second of released input
		// once the pulse ends; a zero timeScale ends it at once.
		if( disappearCounter <= 0 || Time.timeScale == 0 )
		{
			logicController.SetLogicMode( (int)fphState.Inactive );
		}
	}
		
	private void Idle_End( int NextMode )
	{
	}
	private void Disappear_Start( int PrevMode ) 
	{
  		if( mainTimelineController ) 
		{
			mainTimelineController.PlayRange( "outro");
		}
	}
	
	private void Disappear_Update() 
	{
		if( mainTimelineController) 
		{
			// Disappear returns to Inactive once "outro" is no longer the active range.
			if( mainTimelineController.ActiveRange == null
				|| ( mainTimelineController.ActiveRange.identifier != "outro" ) )
  			{
				logicController.SetLogicMode( (int)fphState.Inactive );
			}
		}
		
	}
	private void Disappear_End( int NextMode )
	{
	}
}

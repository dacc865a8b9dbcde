/*
 * Runs one race as a state machine. Start gathers and configures the player and opponent cars,
 * registers one mode object per RaceMode and enters Intro. Each frame, the logic controller drives
 * the current mode. Intro moves to Racing when the intro timeline finishes or no cutscene is set,
 * and Racing moves to Won or Lost depending on which car completes first. The nested modes reach
 * shared state through the RaceController singleton instance.
 */
using UnityEngine;

public class RaceController : MonoSingleton<RaceController>
{
	// Internal
	public enum RaceMode
	{
		Intro,
		Racing,
		Won,
		Lost
	}
	
	public GameObject introCutscene;
	public GameObject playerCarTimeline;
	public GameObject opponentCarTimeline;
	public GameObject successCutscene;
	public GameObject failureCutscene;

	public RaceMode raceMode = RaceMode.Intro;
	protected RaceCar playerCar = null;
	protected RaceCar opponentCar = null;
	protected bool raceOver = false;

	public float cameraDistance = 10.0f;
	public float cameraHeight = 2.0f;
	public float cameraTweenSpeed = 1.0f;
	
	/// <summary>
	/// Maps each RaceMode, cast to int, to its mode object. RegisterLogicModes fills it in Start
	/// just before SetLogicMode selects Intro.
	/// </summary>
	LogicControllerBase logicController = new LogicControllerBase();

	private void RegisterLogicModes()
	{
		logicController.RegisterLogicMode((int)RaceMode.Intro, new RaceModeIntro());
		logicController.RegisterLogicMode((int)RaceMode.Racing, new RaceModeRacing());
		logicController.RegisterLogicMode((int)RaceMode.Won, new RaceModeWon());
		logicController.RegisterLogicMode((int)RaceMode.Lost, new RaceModeLost());
	}
	
	// Use this for initialization
	void Start ()
	{
		// Create the car objects from the data on prefabs.
		if(playerCarTimeline != null)
		{
			// The car component is taken from the timeline object, which is then hidden. If no
			// component is found, a fresh RaceCar is created below.
			playerCar = playerCarTimeline.GetComponent<RaceCar>();
			playerCarTimeline.SetActive(false);
		}
		
		if(playerCar == null)
		{
			playerCar = new RaceCar();
		}
		
		playerCar.InitCar(this);
		
		playerCar.revSound = "Vehicles/Car_Engine1";
		playerCar.gearChangeSound = "Vehicles/Car_GearChange1";
		playerCar.startPoint = new Vector3(10, 0, 0);
		
		if(opponentCarTimeline != null)
		{
			opponentCar = opponentCarTimeline.GetComponent<RaceCar>();
			opponentCarTimeline.SetActive(false);
		}
		
		if(opponentCar == null)
		{
			opponentCar = new RaceCar();
		}
		
		opponentCar.InitCar(this);
		opponentCar.autoChangeUp = 6200;
		opponentCar.revSound = "Vehicles/Car_Engine2";
		opponentCar.gearChangeSound = "Vehicles/Car_GearChange2";
		
		opponentCar.distance = -10;
		
		raceOver = false;
		
		RegisterLogicModes();
		
		logicController.SetLogicMode((int)RaceMode.Intro);
	}
	
	public void Update()
	{
		logicController.UpdateController();
	}

	public void Reset ()
	{
		playerCar.ResetCar();
		opponentCar.ResetCar();
	}

	public void SetCamera()
	{
		// Places the main camera cameraDistance beyond the player, on the line from opponent to
		// player and cameraHeight up, looking back along that line. Example: player at the origin,
		// opponent at (0,0,-4), distance 10 and height 2 put the camera at (0,2,10) facing
		// (0,0,-1).
		if(playerCarTimeline != null && opponentCarTimeline != null)
		{
			// Look down the vector of the third camera.
			Vector3 rightCameraVec = playerCarTimeline.transform.position - opponentCarTimeline.transform.position;
			rightCameraVec.Normalize();
			
			Vector3 tweenTo = playerCarTimeline.transform.position + rightCameraVec * cameraDistance;
			tweenTo.y += cameraHeight;
			Camera.main.transform.position = tweenTo;
			
			Quaternion lookDir = new Quaternion();
			lookDir.SetLookRotation(-rightCameraVec, Vector3.up);
			Camera.main.transform.rotation = lookDir;
		}
	}
	
	public void OnDestroy()
	{
	}
	
	public class RaceModeIntro : LogicMode
	{
		public override void Begin(int prevMode)
		{
			// With no intro cutscene, Begin switches straight to Racing.
			if(MonoSingleton<RaceController>.Instance.introCutscene)
			{
				MonoSingleton<RaceController>.Instance.introCutscene.SetActive(true);
			}
			else
			{
				MonoSingleton<RaceController>.Instance.logicController.SetLogicMode((int)RaceMode.Racing);
			}
		}
		
		public override void Update ()
		{
			// Check for timeline end
			ZALVATIA.TimelineController tc = MonoSingleton<RaceController>.Instance.introCutscene.GetComponentInChildren<ZALVATIA.TimelineController>();
			
			// Stays in Intro while the timeline is missing or still before endTime.
			if(tc != null && tc.Time >= tc.endTime)
			{
				MonoSingleton<RaceController>.Instance.logicController.SetLogicMode((int)RaceMode.Racing);
			}
		}
	}
	
	public class RaceModeRacing : LogicMode
	{
		public override void Begin(int prevMode)
		{
			MonoSingleton<RaceController>.Instance.playerCar.StartCar();
			MonoSingleton<RaceController>.Instance.opponentCar.StartCar();
			
			if(MonoSingleton<RaceController>.Instance.introCutscene != null)
			{
				MonoSingleton<RaceController>.Instance.introCutscene.SetActive(false);
			}
			
			CameraManager.StartRaceCamera();
		}
		
		public override void Update ()
		{
			MonoSingleton<RaceController>.Instance.playerCar.UpdateCar();
			MonoSingleton<RaceController>.Instance.opponentCar.UpdateCar();
			
			// The player is checked first, so if both cars complete in the same frame the race
			// counts as won.
			if(MonoSingleton<RaceController>.Instance.playerCar.HasCompleted())
			{
				MonoSingleton<RaceController>.Instance.logicController.SetLogicMode((int)RaceMode.Won);
			}
			else if(MonoSingleton<RaceController>.Instance.opponentCar.HasCompleted())
			{
				MonoSingleton<RaceController>.Instance.logicController.SetLogicMode((int)RaceMode.Lost);
			}
		}
		
		/// <summary>
		/// Releases the race camera started in Begin.
		/// </summary>
		public override void End(int nextMode)
		{
			CameraManager.EndRaceCamera();
		}
	}
	
	public class RaceModeWon : LogicMode
	{
		public override void Begin(int prevMode)
		{
			// Reports completion using the controller's own GameObject.
			ActionElement.OnElementComplete(MonoSingleton<RaceController>.Instance.gameObject);
		}
	}
	
	public class RaceModeLost : LogicMode
	{
		public override void Begin(int prevMode)
		{
			// Losing ends the level with the time-out mission-failure reason.
			LevelController.EndLevel(LevelController.LevelExitReason.missionFail_timeOut);
		}
	}
}

/*
 * Runs a timed swipe minigame. After a countdown animation, each upward pointer drag longer than
 * SwipeScreenDistance boosts a decaying spin speed. The accumulated spin pays out cashValue times
 * the whole-number multiplier every spinAmountForReward degrees, capped at cashCap. Update drives
 * everything through the swipeMode state machine and reads and writes the fields shared by the
 * helper methods. Initialise(MakeItRainData) is the entry point: it sets the data, the time limit
 * and the note denomination, then calls Initialise(). When time runs out and the spinner has
 * stopped, the result goes to DailyLoginManager, and the mode becomes GameOver once its callback
 * fires.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public class CashSwipe : MonoSingleton<CashSwipe>
{
	public bool testLocalScene = false;
	public bool testHoldToSwipe = false;
	public bool dbgTurnOffTimer = false;

	public LogicControllerBase logicController = new LogicControllerBase();

	/// <summary>
	/// The order here matches bankNoteTextures indices 0 to 10 in UpdateMaterials.
	/// </summary>
	public enum Demonination
	{
		OneDollar,
		FiveDollar,
		TenDollar,
		TwentyDollar,
		FiftyDollar,
		OneHundredDollar,
		TwoHundredDollar,
		FiveHundredDollar,
		OneThousandDollar,
		TwoThousandDollar,
		FiveThousandDollar
	}
	public Demonination noteDemonination = Demonination.OneDollar;
	
	/// <summary>
	/// Golden tickets triggered this round, limited to mirData.specialCap.
	/// </summary>
	int specialCount = 0;
	/// <summary>
	/// Upward drag distance as a fraction of SwipeScreenDistance; a value above 1 counts as a
	/// completed swipe.
	/// </summary>
	float swipeProgress = 0.0f;
	/// <summary>
	/// Set while the right button is held during a swipe, so the swipe ends without a boost.
	/// </summary>
	bool rejectSwipe = false;
	
	public float countDown = 10.0f;
	
	float cashAwardTotal = 0f;
	/// <summary>
	/// The total shown on the HUD, brought up to cashAwardTotal in UpdateHUD.
	/// </summary>
	float cashAwardHUD = 0f;

	MakeItRainData mirData = new MakeItRainData();
	
	Vector3     vMouseDown = Vector3.zero;
	public float swipeNorm = 0.3f;
	
	/// <summary>
	/// Stays at -1 until Initialise sets it, and is used as the divisor for swipeProgress.
	/// </summary>
	float SwipeScreenDistance = -1f;
	
	enum SwipeMode
	{
		CountDown,
		Initial,
		None,
		Swipe,
		Release,
		TimeUp,
		WaitComplete,
		GameOver,
		AllOver
	}
	
	/// <summary>
	/// Starts in CountDown so nothing is paid until the countdown animation has finished.
	/// </summary>
	SwipeMode swipeMode = SwipeMode.CountDown;

	public float ease1 = 2.0f;
	public float ease2 = 1.0f;
	Vector3	spinRate_Vector = Vector3.zero;

	/// <summary>
	/// Normalised spin speed from 0 to 1; it decays every frame and each swipe raises it.
	/// </summary>
	public float spinRate_Scaler  = 0.0f;

	/// <summary>
	/// Degrees spun since the last payout; ProcessCashProduction subtracts from it, so any excess
	/// carries over.
	/// </summary>
	float spinRotation = -1;
	
	/// <summary>
	/// Degrees per second at full speed, 1440 by default.
	/// </summary>
	public float spinRate_Max = 360.0f * 4.0f;
	
	public float spinRate_ToStopTime = 1.5f;

	/// <summary>
	/// Added on each completed swipe, so with 0.5 two swipes take the spinner from rest to full
	/// speed.
	/// </summary>
	public float spinRate_Boost = 0.5f;
	
	public GameObject spinnerObj;
	
	public TextMesh CashAmount;

	public float cashAwardRate = 0.0f;
	private float cashAwardRateDisplay = 0.0f;
	/// <summary>
	/// The displayed rate is refreshed every 0.5 seconds instead of every frame.
	/// </summary>
	private float cashAwardRateDisplayRate = 0.5f;
	private float cashAwardRateDisplayUpdate = 0.0f;

	public float spinAmountForReward = 360.0f;
	public float multAwardRateThreshold = 0.9f;
		
	/// <summary>
	/// Kept between 1 and multMax; payouts and the rate use only its whole-number part.
	/// </summary>
	private float multCurrent = 1.0f;
	public float multMax = 9.0f;
	
	private int multPreviousIndex = 0;
	private int multCurrentIndex = 1;
	public List<Material> multMaterials = new List<Material>();
	public ZALVATIA.TimelineController multMultiplierTimeline = null;
	public GameObject multNumObject = null;
	public Material multNumMaterial = null;
	
	/// <summary>
	/// Pool of five popup instances reused round robin; timelineMults holds their controllers at
	/// the same indices.
	/// </summary>
	private List<GameObject> multObjects = new List<GameObject>();
	private List<ZALVATIA.TimelineController> timelineMults = new List<ZALVATIA.TimelineController>();
	private int activateMultIndex = 0;
	public GameObject objMultPrefab = null;
	/// <summary>
	/// Cooldown that allows at most one multiplier popup every multiplierSpawnDelay seconds.
	/// </summary>
	public float mutliplierSpawnTimer = 0.0f;
	private float multiplierSpawnDelay = 0.25f;
	
	public float cashAwardRateThreshold = 0.9f;
	
	public float framesToTargetAmount = 10.0f;

	public ZALVATIA.TimelineController timeline = null;
	
	public ZALVATIA.TimelineController timelineCountDown = null;

	public ZALVATIA.TimelineController timelineTimeUp = null;
	
	private List<GameObject> goldenTickets = new List<GameObject>();
	public GameObject objGoldenTicketPrefab = null;

	private List<ZALVATIA.TimelineController> timelineGoldenTickets = new List<ZALVATIA.TimelineController>();
	private int activateGoldenTicketIndex = 0;
	private float dbgGoldenAppear = 5.0f;
	
	/// <summary>
	/// Seconds to wait after time is up before the spinner is checked for a stop.
	/// </summary>
	private float exitDelayTimer = 2f;

	public GameObject rollerObj = null;
	public GameObject bankNoteObj = null;
	public GameObject bankNoteBlankObj = null;
	public GameObject moneyPiles = null;
#region materialstuff
	private Material rollerMaterial;
	private Material bankNoteMaterial;
	private Material bankNoteBlankMaterial;
	private Material particleMaterial;
	private Material moneyPilesMaterial;
	public List<Texture> bankNoteTextures = new List<Texture>();
	
	public List<ParticleSystem> particlesFallingNotesList = new List<ParticleSystem>();
	public List<float> particleEmitLimits = new List<float>();
	
	public int GetCountDownTime(){
		return (int)countDown;
	}
	
	public int GetCashCollected(){
		return (int)cashAwardTotal;
	}
	
	public bool Finished(){
		return swipeMode == SwipeMode.GameOver;
	}
	

	
	/// <summary>
	/// AllOver has no case in Update, so spin decay, HUD and timelines keep updating while cash and
	/// the timer stop.
	/// </summary>
	public void TidyUpEnd()
	{
		swipeMode = SwipeMode.AllOver;
	}
	
	#endregion
	
	/// <summary>
	/// Picks the texture by denomination index and puts it on every note visual. Accessing
	/// renderer.material gives each object its own material instance. The blank note takes it
	/// through the _MoneyTex property instead of mainTexture.
	/// </summary>
	private void UpdateMaterials(){
		
		Texture textureSelect = null;
		switch(noteDemonination){
		case Demonination.OneDollar:
			textureSelect = bankNoteTextures[0];
			break;
		case Demonination.FiveDollar:
			textureSelect = bankNoteTextures[1];
			break;
		case Demonination.TenDollar:
			textureSelect = bankNoteTextures[2];
			break;
		case Demonination.TwentyDollar:
			textureSelect = bankNoteTextures[3];
			break;
		case Demonination.FiftyDollar:
			textureSelect = bankNoteTextures[4];
			break;
		case Demonination.OneHundredDollar:
			textureSelect = bankNoteTextures[5];
			break;
		case Demonination.TwoHundredDollar:
			textureSelect = bankNoteTextures[6];
			break;
		case Demonination.FiveHundredDollar:
			textureSelect = bankNoteTextures[7];
			break;
		case Demonination.OneThousandDollar:
			textureSelect = bankNoteTextures[8];
			break;
		case Demonination.TwoThousandDollar:
			textureSelect = bankNoteTextures[9];
			break;
		case Demonination.FiveThousandDollar:
			textureSelect = bankNoteTextures[10];
			break;
		}
		
		// An unassigned texture entry leaves every material unchanged.
		if(textureSelect == null){
			return;
		}

		if(rollerObj)
		{
			rollerMaterial = rollerObj.renderer.material;
			if(rollerMaterial != null){
				rollerMaterial.mainTexture = textureSelect;
			}
		}
		
		if(bankNoteObj){
			bankNoteMaterial = bankNoteObj.renderer.material;
			if(bankNoteMaterial != null){
				bankNoteMaterial.mainTexture = textureSelect;
			}
		}

		if(bankNoteBlankObj != null){
			bankNoteBlankMaterial = bankNoteBlankObj.renderer.material;
			if(bankNoteBlankMaterial != null){
				bankNoteBlankMaterial.SetTexture("_MoneyTex", textureSelect);
			}
		}
		
		foreach(ParticleSystem psys in particlesFallingNotesList){
			Material particlesNote = psys.renderer.material;
			if(particlesNote != null){
				particlesNote.mainTexture = textureSelect;
			}
		}

		if(moneyPiles != null)
		{
			moneyPilesMaterial = moneyPiles.renderer.material;
			if(moneyPilesMaterial != null){
				moneyPilesMaterial.mainTexture = textureSelect;
			}
		}
	}
	
	public void Initialise()
	{
		HUDManager.instance.Enable3DHUDCamera();
		
		// Example: Screen.dpi reports 0, so the fallback 200 is used; with 1 inch and a 1080-pixel
		// screen at swipeNorm 0.3 the distance is min(200, 324) = 200 pixels.
		if(MetaConstsManager.metaConsts.dailyLoginSwipeDistanceInches > 0.0f)
		{
     	   float dpi = Screen.dpi;
     	   dpi = ((dpi > 0) ? dpi : 200f);
     	   SwipeScreenDistance = Mathf.Min((dpi * MetaConstsManager.metaConsts.dailyLoginSwipeDistanceInches), (Screen.height * swipeNorm));
		}
		else
		{
			SwipeScreenDistance = Screen.height*swipeNorm;
		}

		swipeMode = SwipeMode.CountDown;
		exitDelayTimer = 2f;
		
		exitDelayTimer = 2f;
		
		multCurrent = 1.0f;
		multCurrentIndex = 1;
		multPreviousIndex = 0;
		
		specialCount = 0;
		
		UpdateMaterials();
		
		// The pools are built only on the first call; later calls only reset the round-robin
		// indices.
		InitialiseGoldenTickets();
		InitialiseMultipliers();	
		
		if(timelineCountDown != null){
			timelineCountDown.PlayRange("CountDownAppear");
		}
		
		UpdateFlameBorder();
		
		Fabric.EventManager.Instance.PostEvent("Amb/PrintMoney");
		Fabric.EventManager.Instance.PostEvent("Music/PrintMoney");
	}
	
	/// <summary>
	/// A cashValue not listed below keeps the previous denomination. Cash total and time limit are
	/// reset here, not in Initialise().
	/// </summary>
	public void Initialise(MakeItRainData data)
	{
		mirData = data;
		
		cashAwardTotal = 0f;
		
		countDown = mirData.seconds;
		
		
		switch(mirData.cashValue){
		case 1:
			noteDemonination = Demonination.OneDollar;
			break;
		case 5:
			noteDemonination = Demonination.FiveDollar;
			break;
		case 10:
			noteDemonination = Demonination.TenDollar;
			break;
		case 20:
			noteDemonination = Demonination.TwentyDollar;
			break;
		case 50:
			noteDemonination = Demonination.FiftyDollar;
			break;
		case 100:
			noteDemonination = Demonination.OneHundredDollar;
			break;
		case 200:
			noteDemonination = Demonination.TwoHundredDollar;
			break;
		case 500:
			noteDemonination = Demonination.FiveHundredDollar;
			break;
		case 1000:
			noteDemonination = Demonination.OneThousandDollar;
			break;
		case 2000:
			noteDemonination = Demonination.TwoThousandDollar;
			break;
		case 5000:
			noteDemonination = Demonination.FiveThousandDollar;
			break;
		}
		Initialise();
	}
	
	void Update()
	{
		// While paused the method returns at once, so timers, spin and cash all hold still.
		if( MonoSingletonAuto<PauseManager>.Instance.GamePaused == false )
		{
			if ( Input.GetKeyDown(KeyCode.Escape) )
			{
				HUDManager.Show("HUD_Pause", true, true);
				PauseManager.PauseGame(true);
			}
		}
		else return;

		if(mutliplierSpawnTimer > 0.0f)
			mutliplierSpawnTimer -= Time.deltaTime;
				
		switch(swipeMode)
		{
		// Leaves CountDown once the countdown timeline is no longer playing the CountDownAppear
		// range, or has no active range, or is missing.
		case SwipeMode.CountDown://wait for animation end;
			if(timelineCountDown != null){
				if(timelineCountDown.ActiveRange != null){
					if(timelineCountDown.ActiveRange.identifier != "CountDownAppear"){
						swipeMode = SwipeMode.Initial;
					}
				}else{
					swipeMode = SwipeMode.Initial;
				}
			}else{
				swipeMode = SwipeMode.Initial;
			}
			break;
		case SwipeMode.Initial:
			WaitForPress();
			break;
		case SwipeMode.None:
			WaitForPress();
			break;
		case SwipeMode.Swipe:
			HandleSwipe();
			break;
		case SwipeMode.TimeUp:
			HandleTimeUp();
			break;
		case SwipeMode.WaitComplete:
			// WaitComplete and GameOver return early, freezing spin, HUD and timelines.
			HUDManager.instance.Disable3DHUDCamera();
			return;
		case SwipeMode.GameOver:
			HUDManager.instance.Disable3DHUDCamera();
			return;
		}
		
		// Spin keeps decaying in TimeUp, so the spinner winds down; HandleTimeUp waits for it to
		// stop.
		UpdateSpinRate();
		UpdateSpinObject();
		
		// Cash and the multiplier change only before time is up.
		if(swipeMode == SwipeMode.Initial || swipeMode == SwipeMode.None || swipeMode == SwipeMode.Swipe){
			if(ProcessCashProduction())
			{
				UpdateSpecialAwardProduction();
			}
			UpdateMultiplier();
		}
		GetProductionOverLastSecond();		
		UpdateHUD();
		
		UpdateTimeline();
		
		UpdateCountDown();
		UpdateParticleSystem();
		
		UpdateGlowingLight();
		UpdateFlameBorder();
	}
	
	[Tooltip("for rolling money tweak")]
	public ZALVATIA.TimelineController timelineGlowingLight = null;
	public ZALVATIA.TimelineController timelineFlameBorder = null;
	
	private void UpdateGlowingLight()
	{
		if(timelineGlowingLight)
		{
			// Multiplier 1 maps to time 0 and 8 maps to endTime; for example 4.5 gives half of
			// endTime.
			timelineGlowingLight.Time = ((((multCurrent-1.0f)/(7.0f)) * (timelineGlowingLight.endTime))) ;
		}
	}
	private void UpdateFlameBorder()
	{
		if(timelineFlameBorder != null){
			float normValue = ((multCurrent-1.0f)/(7.0f));
			// Same mapping shifted so multiplier 1 gives time 1 and 8 gives endTime.
			timelineFlameBorder.Time = (1.0f + ((normValue) * (timelineFlameBorder.endTime -1.0f))) ;
		}
	}
	
	/// <summary>
	/// Called only on a payout frame, so each payout rolls once against specialChance until
	/// specialCap tickets have appeared.
	/// </summary>
	private void UpdateSpecialAwardProduction()
	{
		if(specialCount < mirData.specialCap)
		{
			if(UnityEngine.Random.Range(0.0f, 1.0f) < mirData.specialChance)
			{
				specialCount++;
				TriggerGoldenTicket();
			}
		}
	}
	
	/// <summary>
	/// The multiplier rises per second while spin speed is at or above the threshold and falls
	/// otherwise. Its index is the whole part minus one, capped at the last material; for example
	/// 3.7 gives index 2. A change plays a sound, with a distinct one on reaching the last
	/// material.
	/// </summary>
	private void UpdateMultiplier()
	{
		if(spinRate_Scaler >= multAwardRateThreshold){
			multCurrent += (MetaConstsManager.metaConsts.dailyLoginSwipeIncrement * Time.deltaTime);
		}
		else {
			multCurrent -= (MetaConstsManager.metaConsts.dailyLoginSwipeDecrement * Time.deltaTime);
		}
		multCurrent = Mathf.Clamp(multCurrent, 1.0f, multMax);

		multCurrentIndex = (int)multCurrent -1;
		multCurrentIndex = Mathf.Min(multCurrentIndex, multMaterials.Count -1); 	//some can be lost in the translation.
		if(multCurrentIndex != multPreviousIndex){
			if(multCurrentIndex > multPreviousIndex){
				if(multCurrentIndex == multMaterials.Count-1){
					Fabric.EventManager.Instance.PostEvent("Hud/PrintMoney_MultiplierMax", this.gameObject);
				} else Fabric.EventManager.Instance.PostEvent("Hud/PrintMoney_MultiplierIncrement", this.gameObject);
			}
			else{
				Fabric.EventManager.Instance.PostEvent("Hud/PrintMoney_MultiplierDecrement", this.gameObject);
			}
			// multPreviousIndex is updated even when the cooldown blocks the popup, so a skipped
			// change is not shown later.
			TriggerMultiplier(multCurrentIndex);
			multPreviousIndex = multCurrentIndex;
		}
	}
	
	private void UpdateParticleSystem()
	{
		for(int i = 0, n = particlesFallingNotesList.Count; i < n; i++)
		{
			// particleEmitLimits needs an entry for each particle system. A system emits only when
			// the multiplier is above its limit and the spinner is moving.
			particlesFallingNotesList[i].enableEmission = multCurrent > particleEmitLimits[i] && spinRate_Scaler > 0;
		}
	}
	
	
	void Start()
	{
	}
	
	private void UpdateTimeline()
	{
		if (timeline != null)
		{
			// Maps the spin since the last payout onto the timeline, so with 360 degrees per
			// payout the animation loops once per payout.
			float proportion = (spinRotation / 360f);

			float Timescale = timeline.startTime + ((timeline.endTime - timeline.startTime) * (proportion));
			
			timeline.Time = Timescale;
		}
	}
	
	private void InitialiseMultipliers(){
		
		activateMultIndex = 0;
		
		if(multObjects.Count == 0 && objMultPrefab != null){
			// Creates five instances parented to this object and named by index.
			for(int i = 0; i < 5; i++){
				
				GameObject go = GameObject.Instantiate(objMultPrefab) as GameObject;
				if(go){
					go.transform.parent = transform;
					go.name = "MULTINDEX_"+i;
					multObjects.Add(go);
					timelineMults.Add(go.GetComponent<ZALVATIA.TimelineController>());
				}
			}
		}
	}
	private void InitialiseGoldenTickets()
	{
		activateGoldenTicketIndex = 0;
		
		if(goldenTickets.Count == 0 && objGoldenTicketPrefab != null){
			for(int i = 0; i < 5; i++){
				
				GameObject go = GameObject.Instantiate(objGoldenTicketPrefab) as GameObject;
				if(go){
					go.transform.parent = transform;
					goldenTickets.Add(go);
					timelineGoldenTickets.Add(go.GetComponent<ZALVATIA.TimelineController>());
				}
			}
		}
	}
	
	/// <summary>
	/// Plays the next pooled ticket and wraps around after the last one.
	/// </summary>
	private void TriggerGoldenTicket()
	{
		if(timelineGoldenTickets.Count > 0)
		{
			timelineGoldenTickets[activateGoldenTicketIndex].PlayRange("Appear");
			activateGoldenTicketIndex++;
			activateGoldenTicketIndex = activateGoldenTicketIndex % timelineGoldenTickets.Count;
		}
	}
	
	private void TriggerMultiplier(int multValue)
	{
		if(mutliplierSpawnTimer > 0.0f) return;
		mutliplierSpawnTimer = multiplierSpawnDelay;
		// multValue appears only in this log; the material is taken from multCurrentIndex.
		Debug.Log(string.Format("TriggerMultiplier x{0} Index {1}",multValue, activateMultIndex) );
		if(timelineMults.Count > 0)
		{
			timelineMults[activateMultIndex].PlayRange("Appear");
			Renderer[] rends = multObjects[activateMultIndex].gameObject.GetComponentsInChildren<Renderer>(true);
			bool found = false;
			foreach(Renderer rend in rends){
				// Swaps the first child material whose name contains MSC_Score_multiplier for the
				// material of the current multiplier.
				if(rend.material && rend.material.name.Contains("MSC_Score_multiplier")){
					rend.material = multMaterials[multCurrentIndex];
					found = true;
					break;
				}
			}
			
			activateMultIndex++;
			activateMultIndex = activateMultIndex % timelineMults.Count;				
		}	
	}
	
	/// <summary>
	/// The timer ticks only in None, Swipe and Release, so the clock starts on the first press and
	/// not in Initial.
	/// </summary>
	private void UpdateCountDown()
	{
		switch(swipeMode)
		{
		case SwipeMode.None:
		case SwipeMode.Swipe:
		case SwipeMode.Release:
			if(countDown > 0)
			{
				countDown -= Time.deltaTime;
			}
			else
			{
				swipeMode = SwipeMode.TimeUp;
				if(timelineTimeUp != null){
					timelineTimeUp.PlayRange("TimeUpAppear");
				}
			}
			break;
		default:
			break;
		}
	}
	
	private void UpdateHUD()
	{
		if(CashAmount != null)
		{			
			// Both branches leave cashAwardHUD equal to cashAwardTotal within the frame.
			float diff = cashAwardTotal - cashAwardHUD;
			
			if(diff > 1.0f)
			{
				float delta = Mathf.Max((diff * 1.0f), 1.0f);
				cashAwardHUD += delta;
			}
			else
			{
				cashAwardHUD = cashAwardTotal;
			}
			
			// Shows the whole-dollar total, the rate padded to three digits, the rounded seconds
			// left and the mode name.
			CashAmount.text = string.Format("${0}\n${1:000}/s\n\n{2:0}\n{3}", (int)cashAwardHUD, cashAwardRate, countDown, swipeMode.ToString());
		}
	}

	private void HandleTimeUp()
	{
		if(exitDelayTimer > 0)
		{
			exitDelayTimer -= Time.deltaTime;
		}
		else
		{
			if(spinRate_Scaler <= 0)
			{
				swipeMode = SwipeMode.WaitComplete;
				
				// Reports the day, the total clamped to cashCap and the ticket count capped at
				// specialCap. The callback sets GameOver whether or not error is set.
				MonoSingletonAuto<DailyLoginManager>.Instance.RequestEndMakeItRain(mirData.day, (int)Mathf.Clamp(cashAwardTotal, 0f, mirData.cashCap), ZALVATIA.Math.Min(specialCount, mirData.specialCap), 
																					 (bool error) => { // response

						swipeMode = SwipeMode.GameOver;
					}
				);
			}
		}
	}
		
	/// <summary>
	/// Pays at most once per frame. Example: cashValue 5, multiplier 3.7 and maxMultiplier 5 give
	/// min 3.7, cut to 3, so 15 is added, capped at cashCap.
	/// </summary>
	private bool ProcessCashProduction()
	{
		if(spinRotation > spinAmountForReward)
		{
			float m = Mathf.Min(multCurrent, mirData.maxMultiplier);
			cashAwardTotal = Mathf.Min(cashAwardTotal + (mirData.cashValue * ((int)m)), mirData.cashCap);
			
			spinRotation-=spinAmountForReward;
			
			return true;
		}
		return false;
	}
	
	private void GetProductionOverLastSecond()
	{
		// Uses the linear speed, while the spinner itself uses the eased speed. Example: speed 1
		// gives 1440/360 = 4 payouts a second; times cashValue 5 and multiplier 3 that is 60 per
		// second.
		float spinRate_Modified = spinRate_Scaler * spinRate_Max;
		
		float amountPerSec = ((spinRate_Modified / spinAmountForReward) * mirData.cashValue);
		
		cashAwardRate = (amountPerSec * ((int)Mathf.Min(multCurrent, mirData.maxMultiplier)));
		
		cashAwardRateDisplayUpdate-= Time.deltaTime;
		
		if(cashAwardRateDisplayUpdate < 0)
		{
			cashAwardRateDisplay = cashAwardRate;
			cashAwardRateDisplayUpdate = cashAwardRateDisplayRate;
		}
	}
	
	private void WaitForPress()
	{
		// A swipe starts only on a left press made without the right button held.
		if(Input.GetMouseButtonDown(0)
		&& Input.GetMouseButton(1) == false)
		{
			swipeMode = SwipeMode.Swipe;
			rejectSwipe = false;
			vMouseDown = Input.mousePosition;
		}
	}
	
	
	private void HandleSwipe()
	{
		if(Input.GetMouseButton(1))//reject
		{
			rejectSwipe = true;
		}
		
		if(!Input.GetMouseButton(0))
		{
			ProcessSwipe(true);
		}
		else
		{
			// Only upward movement counts; a downward drag leaves progress at 0.
			swipeProgress = Mathf.Max((Input.mousePosition.y - vMouseDown.y) / SwipeScreenDistance, 0.0f);
		}
		
		ProcessSwipe();
	}
	
	/// <summary>
	/// On release this runs twice in one frame, once with buttonLift set and once without.
	/// </summary>
	private void ProcessSwipe(bool buttonLift = false)
	{
		if(rejectSwipe)
		{	
			swipeMode = SwipeMode.None;
			
			return;
		}
		
		// Crossing the full distance ends the swipe immediately, so one drag gives at most one
		// boost.
		if(swipeProgress > 1.0f)
		{
			swipeMode = SwipeMode.None;	
			SpinRateBoost();
		}
		
		if(buttonLift)
		{	
			swipeMode = SwipeMode.None;	
		}
	}
	
	private void UpdateSpinRate()
	{
		// From full speed the spinner stops after spinRate_ToStopTime seconds, 1.5 by default.
		spinRate_Scaler -= (Time.deltaTime / spinRate_ToStopTime);
		spinRate_Scaler = Mathf.Clamp(spinRate_Scaler, 0.0f, 1.0f);
	}
	
	void SpinRateBoost()
	{
		spinRate_Scaler += spinRate_Boost;
		spinRate_Scaler = Mathf.Clamp(spinRate_Scaler, 0.0f, 1.0f);
	}
	
	void UpdateSpinObject()
	{	
		// The eased speed times the full rate and the frame time gives this frame's degrees.
		spinRate_Vector.z = (EaseNormalised(spinRate_Scaler, ease1, ease2)) * spinRate_Max * Time.deltaTime;
		 
		spinRotation += spinRate_Vector.z;
	}	

	/// <summary>
	/// Gives an S-curve from 0 to 1 that is symmetric about 0.5 and then raised to finalPow.
	/// Example: x 0.25 with factor 2 gives a = 0.0625 and b = 0.5625, so c = 0.1.
	/// </summary>
	public static float EaseNormalised(float xNorm, float easeFactor = 2.0f, float finalPow = 1.0f)
	{
	   float a = (Mathf.Pow(xNorm, easeFactor));
	   float b = (Mathf.Pow(1.0f-xNorm, easeFactor));
	   float c = a/(a+b);
	   
	   return Mathf.Pow(c, finalPow);
	}
}

using UnityEngine;
using System;
using System.Collections.Generic;
using Attributes;

//-----------------------------------------------------------------------------
// class Player
//-----------------------------------------------------------------------------
public class Player : CharController
{
	public bool showDebugInfo = false;
	/// <summary>
	/// Start forces this back to false, so a value set in the Inspector does not carry into play.
	/// </summary>
	public bool useDebug = false;
	/// <summary>
	/// CreatePlayer reuses or adds a sphere on the root. Update re-centres it on the main camera
	/// every frame, and StartCoverPointSequence enables it only while view1stPersonCover is set,
	/// the reverse of the third-person list below.
	/// </summary>
	public SphereCollider collider_1stPerson = null;
	/// <summary>
	/// Filled by CreatePlayer with the body capsule and the head sphere. StartCoverPointSequence
	/// disables every entry while the first-person view is used, so only one set of hit volumes is
	/// live at a time.
	/// </summary>
	public List<Collider> collider_3rdPerson = new List<Collider>();
	
	/// <summary>
	/// GetWeaponOwnerType maps slot 0 to PlayerMain and any other slot to PlayerSpec.
	/// PlayerAttackSource maps slots 0–2 to Crew_Slot0–2 and anything else to Unknown.
	/// </summary>
	public Profile.DEPRECATEDCrewSlots profileCrewSlot;

	private GameObject dbgObjPointAt = null;
	
	/// <summary>
	/// Becomes true only after CreatePlayer finds a prefab for bodyKey. When no prefab is found the
	/// GameObject is deactivated and IsActive keeps returning false.
	/// </summary>
	private bool playerEnabled = false;
		
	/// <summary>
	/// The values are cast to int and used as logicController mode IDs. RegisterLogicModes gives
	/// handlers to most of them; LevelEnterCover reuses the EnterCover trio and LevelComplete
	/// reuses the SelectingNextCover trio, so each of those pairs behaves alike once entered.
	/// </summary>
	public enum PlayerMode {
		None = 0,
		Idle,
		Transition,
		Aiming,
		Moving,
		Hit,
		Dead,
		EnterCover,
		LevelEnterCover,
		LevelStart,
		SelectingNextCover,
		ReloadWaitForSwipe,
		ReloadingWeapon,
		Mauled,
		LevelComplete,
		ThrowGrenade,
		LevelIntro,
		AimingSniper,
	}

	/// <summary>
	/// Its ordinals match the integers passed to UpdateAiming. 0 stops firing, 1 fires from the
	/// weapon itself, and 2 and 3 fire through blendFromCoverFirePoint as transition fire; 3 is
	/// also forced whenever the first-person cover view is on.
	/// </summary>
	public enum AimingMode {
		AimOnly = 0,
		AimAndFire,
		AimTransition,
		AimAndFireSniper,
	}

	/// <summary>
	/// Result of classifying the current press in the sniper update methods. Each value picks one
	/// branch of their switch, and None falls through to the default branch, which calls
	/// UpdateAiming(0).
	/// </summary>
	public enum SniperPressPos {
		None = 0,
		Fire,
		Aiming,
		Exit,
	}

	/// <summary>
	/// Written by Transition_Start and entered by Transition_Update once the base layer stops
	/// blending. UpdateAiming also reads it, so firing during Transition happens only when heading
	/// into Aiming.
	/// </summary>
	private int targetState = 0;
	
	/// <summary>
	/// Progress marker for EnterCover_Update: -1 until the START state is seen, then START, then
	/// the hash of whichever enter, intro, exit or idle state followed. Cover entry ends once the
	/// animator leaves that recorded state.
	/// </summary>
	private int stateStartAnim = 0;

	public CoverPointPositioner coverPointPositioner;

	/// <summary>
	/// Points at one of the four brains below. SetPlayerSelectActive picks the user brain (or the
	/// automated user brain under the autoPlay debug option) for the selected player and the AI
	/// brain otherwise. Update calls UpdateBrain only while the level is playing, and SetWeapon and
	/// Hit compare against this field to decide owner type and damage reporting.
	/// </summary>
	public Player_Brain_Base playerBrain_Active;
	public Player_AI_Brain playerBrain_AI = new Player_AI_Brain();
	public Player_AIAlly_Brain playerBrain_Ally = new Player_AIAlly_Brain();
	public Player_AIUser_Brain playerBrain_UserAutomated = new Player_AIUser_Brain();
	public Player_User_Brain playerBrain_User = new Player_User_Brain();

	/// <summary>
	/// While true, the body, weapons and crown stay hidden through LevelIntro and LevelStart, and
	/// on new animated cover points. They are shown once EnterCover_Update sees an enter or idle
	/// animation begin.
	/// </summary>
	public bool disableRenderAtStart = true;
	
	/// <summary>
	/// For the main player, LevelIntro_Start overwrites this with the cover manager's initial cover
	/// point. LevelStart_Update waits until it is set before moving on to LevelEnterCover.
	/// </summary>
	public Transform initialCoverPoint = null;
	public CoverPoint currentCoverPoint;
	/// <summary>
	/// Holds the previous cover point when its delayEndOfCoverpoint flag asks for a late shutdown.
	/// The next Update deactivates that point's actionScene and clears this field, so the scene
	/// stays alive for one more frame.
	/// </summary>
	public CoverPoint activateNextCoverPoint = null;
	
	/// <summary>
	/// Target pose for UpdateStanceShift, copied from each cover initialisation. The scene centre
	/// two lines down is only drawn as a debug line.
	/// </summary>
	private Vector3 coverPointPosition = Vector3.zero;
	private Quaternion coverPointRotation = Quaternion.identity;
	private Vector3 coverPointSceneCentre = Vector3.zero;
	
	/// <summary>
	/// These four are written only by StartCoverPointSequence, from the cover point's
	/// initialisation data. noCover lets Hit apply damage in any mode, and usingStandingCover
	/// selects the standing animator controller.
	/// </summary>
	public bool noCover { get; private set;}
	public bool usingRightHandCover { get; private set;}
	public bool usingStandingCover { get; private set;}
	public bool inactiveAtCover { get; private set;}
	/// <summary>
	/// When set, the body, weapon and crown are hidden and hit detection moves to the first-person
	/// sphere. UpdateAiming then always uses mode 3, and GetTargetPos returns the main camera
	/// position instead of the head.
	/// </summary>
	public bool view1stPersonCover = false;

	public RuntimeAnimatorController forceInitialAnimController = null;
	
	/// <summary>
	/// Latch for EnterCover_Update. The first left press at least 0.1 s into cover entry sets it,
	/// and from then on the selected player fires with UpdateAiming(2) on each frame of the entry.
	/// </summary>
	private bool enterCoverMousePressed;

	public Camera deathCameraDefault = null;

	/// <summary>
	/// Seconds since aiming input was released. Aiming_Update compares it with tapPressCoverDelay,
	/// which is held in milliseconds, hence the division by 1000; the stationary sniper update
	/// compares it with the scope's autoExitTime.
	/// </summary>
	private float aimReleaseTimer;
	private float aimInterpSpeed = 0.4f;
	
	private float aimCurrent_Facing = 0.0f;
	
	public bool clampedFoot = true;
	private float FACING_EXTENTS = 35.0f;
	
	private float aimCurrent_Pitch = 0.0f;
	private float TILT_EXTENTS = 25.0f;
	
	/// <summary>
	/// Last code returned by the brain's DoAimRaycasts. UpdateAiming turns 2 and 3 into 1 during a
	/// grenade throw, and a code of 3 drops the selected player to aim-only (2 or 3 for other
	/// players). UpdateWeaponToTargetFacing skips the look-at adjustment on 3.
	/// </summary>
	protected int RaycastToTargetSuccess = 0;
	
	public bool doWeaponToTargetFacing = true;

	public bool ikHandLink = true;

	/// <summary>
	/// Multiplied into each weapon's damageMultiplier in UpdateAiming. UpdateHealthBar writes 1.0
	/// for the selected player, and nothing else in this class changes it.
	/// </summary>
	private float healthBasedAttackBoost = 1.0f;
	
	/// <summary>
	/// When set, leaving Idle aims through the scope (AimingSniper) instead of plain Aiming.
	/// CreatePlayer fills it from the children only when a main camera exists and the field is
	/// still empty.
	/// </summary>
	public ScopeCamera scopeCameraController = null;
	
	/// <summary>
	/// UpdateAiming zeroes this before each pressed-frame raycast. It is then used as the fire and
	/// UpdateTarget point, the crosshair's world position, the scope's initial look-at and the
	/// look-at adjustment target.
	/// </summary>
	[NonSerialized] public Vector3 aimPositionRaycastHit;
	[NonSerialized] public Vector3 aimPosRaw;

	/// <summary>
	/// Lets UpdateAiming fire even while the brain reports no aiming. It is set when Transition
	/// starts from Idle or a reload, on sniper start and at the grenade release event; every fire
	/// callback and ThrowGrenade_Start clear it.
	/// </summary>
	protected bool firstShotFromCover = false;
	/// <summary>
	/// Limits the dry-fire sound to once per empty trigger hold. It is set after posting the sound,
	/// or whenever the aim mode does not fire, and cleared when a shot fires or aiming is released.
	/// </summary>
	private bool playedDryFire = false;
	/// <summary>
	/// Index, 0 or 1, of the dual-wield weapon due to fire next. UpdateAiming tries this index
	/// first, and WeaponFiredCallback flips it after each shot in AlternateShots mode.
	/// </summary>
	private int dualWieldWeaponToFire = 0;
	
	/// <summary>
	/// Set to 0 during ThrowGrenade and 1 otherwise, then multiplied into both hand IK weights so
	/// the hands leave the weapon for the throw. The Lerp uses t = 1, so the value snaps within a
	/// single layer-0 IK pass.
	/// </summary>
	private float grenadeThrowIKWeightMult = 0;
	
	//weapons
	public const int NUMBER_OF_WEAPONS = 2;
	/// <summary>
	/// Slot 0 (MAIN_WEAPON) holds the main weapon and slot 1 (DUAL_WIELD_WEAPON) the second
	/// dual-wield weapon. InitialiseWeaponVariables guarantees NUMBER_OF_WEAPONS entries, and
	/// SetWeapon fills them from the base class weapon transforms.
	/// </summary>
	public WeaponProjectile[] scriptWeapon;
	
	/// <summary>
	/// Child object created 1.6 m above the player's root. UpdateAiming hands it to the weapons as
	/// remoteTransform, together with transitionFire, in aim modes 2 and 3.
	/// </summary>
	public GameObject blendFromCoverFirePoint;


	public int GetDualWieldWeaponToFire() { return this.dualWieldWeaponToFire; }

	public int FrontEndDisplayIndex{ get; set; }
	
	public virtual bool FrontEndCharacter() { return (false); }

	public bool isTargettedByDog {get;set;}

	/// <summary>
	/// Counts down reload time in UpdateAmmoReload. ReloadingWeapon_Start seeds it with one
	/// bullet's share of the reload time, and every bullet added pays that share back.
	/// </summary>
	protected CA reloadTimer = new CA(0.0f, 0.0f);
	protected string reloadSoundStarted = string.Empty;

	private bool messedUpReloadSwipe = false;
	private Vector3 reloadMouseDownPosition;
	private float reloadMouseDownTime = 0.0f;
	private bool reloadRequest = false;
	private bool specialReloadRequest = false;
	/// <summary>
	/// Reload speed multiplier, read through valraw(). ReloadingWeapon_Start resets it to 1 for the
	/// selected player, HandleManualReloadSpeedUp raises it to at most 2, and UpdateAmmoReload
	/// never uses less than 1.
	/// </summary>
	private CA reloadSpeedUp = new CA(0.0f, 0.0f);

	public const int MAIN_WEAPON = 0;
	public const int DUAL_WIELD_WEAPON = 1;
	
	/// <summary>
	/// Set once a scope exit has been requested. While it is set, the sniper update methods only
	/// wait for the scope zoom to finish and then return to Transition.
	/// </summary>
	private bool sniperExitMode = false;
	
	// Health
	private float timeSinceLastHit = 0;
		
	/// <summary>
	/// Fraction of max health restored per second once 4 s pass without a hit. SetupPlayerHealth
	/// sets it to 0 and nothing else in this class raises it, so CheckHealthReplenishSkill stays
	/// idle unless it is changed from outside.
	/// </summary>
	private float replenishHealthRate = 0;

	/// <summary>
	/// A non-None value overrides the profile weapon in CreateAttachWeapon and CreateWeapon.
	/// SwitchToWeapon writes it on every switch, and OnWillSaveScene clears it along with its int
	/// twin.
	/// </summary>
	public WeaponDatabase.WeaponID weaponForcedID = WeaponDatabase.WeaponID.None;
	public int weaponForcedIDInt = 0;	// needed as WeaponID cannot be serlaised by Unity at present

	/// <summary>
	/// Main weapon ID, recorded on the first switch to an alternate weapon, so
	/// SwitchBackToDefaultWeapon and StartCoverPointSequence can use the main weapon while an
	/// alternate is equipped. The alternate ID on the next line is non-None only while an alternate
	/// is active, and that makes ReloadingWeapon_Start switch back.
	/// </summary>
	private WeaponDatabase.WeaponID weaponMainFireID = WeaponDatabase.WeaponID.None;
	private WeaponDatabase.WeaponID weaponAlternateFireID = WeaponDatabase.WeaponID.None;
	// IK
	protected Vector3 ikFootPlantPosition;

	/// <summary>
	/// True for the player the user controls. Start sets it from whether the object name contains
	/// "Main"; the flag then decides the brain, the owner type, the HUD updates and the mission
	/// timers.
	/// </summary>
	public bool playerSelectActivated;
	/// <summary>
	/// Seconds, counted down in Update; CheckForFireFromIdle will not start a shot until it reaches
	/// 0. It is set to 0.5 on every selection change and to 1.0 when sniper aiming ends into
	/// SelectingNextCover.
	/// </summary>
	[NonSerialized] public float newPlayerSelectedFireDelay;

	protected Transform objAnimator;
	/// <summary>
	/// When a Rigidbody is present, UpdateStanceShift eases toward the cover pose and
	/// StartCoverPointSequence also places the body through it. Without one, the transform is
	/// snapped instead.
	/// </summary>
	protected Rigidbody objRigidBody;

	public string assetOverride = string.Empty;
	public float accuracyStat = 1.0f;
	public float maximumAccuracyOffset = 1.0f;

	// Animation State Hashes
	public static int START				= Animator.StringToHash("Base Layer.START");
	/// <summary>
	/// These full-path hashes, together with START above, are compared against
	/// currentBaseState.nameHash. They only match while the base-layer state names in each animator
	/// controller stay exactly as written here.
	/// </summary>
	public static int Idle				= Animator.StringToHash("Base Layer.IdleL/R");
	public static int Reload			= Animator.StringToHash("Base Layer.ReloadL/R");
	public static int ReloadEnter		= Animator.StringToHash("Base Layer.ReloadEnter");							// wait while entering reload
	public static int ReloadLoop		= Animator.StringToHash("Base Layer.ReloadLoop");							// play while reloading loop
	public static int ReloadExit		= Animator.StringToHash("Base Layer.ReloadExit");							// play while reload exiting
	public static int Flinch			= Animator.StringToHash("Base Layer.FlinchL/R");
	public static int Enter1			= Animator.StringToHash("Base Layer.EnterCover");
	public static int Enter2			= Animator.StringToHash("Base Layer.EnterCover_Slide");
	public static int Enter3			= Animator.StringToHash("Base Layer.EnterCover_Long");
	public static int Enter4			= Animator.StringToHash("Base Layer.EnterCover_Long_B");
	public static int EnterCS1			= Animator.StringToHash("Base Layer.ENTER_CS1");
	public static int EnterCS2			= Animator.StringToHash("Base Layer.ENTER_CS2");
	public static int EnterCS3			= Animator.StringToHash("Base Layer.ENTER_CS3");
	public static int IntroCS1			= Animator.StringToHash("Base Layer.INTRO_CS1");
	public static int IntroCS2			= Animator.StringToHash("Base Layer.INTRO_CS2");
	public static int IntroCS3			= Animator.StringToHash("Base Layer.INTRO_CS3");
	public static int ExitCS1			= Animator.StringToHash("Base Layer.EXIT_CS1");
	public static int ExitCS2			= Animator.StringToHash("Base Layer.EXIT_CS2");
	public static int ExitCS3			= Animator.StringToHash("Base Layer.EXIT_CS3");
	public static int ThrowGrenade		= Animator.StringToHash("Base Layer.ThrowGrenade");
	public static int deathStanding		= Animator.StringToHash("Base Layer.DEATH_St");
	public static int mauled			= Animator.StringToHash("Base Layer.Mauled");

	// AnimVars
	protected static int animVAR_ResetAnimState				= Animator.StringToHash("ResetAnimState");
	/// <summary>
	/// Parameter hashes, together with ResetAnimState above; the Set and Get calls here expect
	/// every assigned controller to declare them. Idle_Update also reads ExtendedIdleTimer by its
	/// string name, which resolves to the same parameter.
	/// </summary>
	protected static int animVAR_MagazineAmmoCount			= Animator.StringToHash("MagazineAmmoCount");
	protected static int animVAR_RightHandCover				= Animator.StringToHash("RightHandCover");
	protected static int animVAR_NearMiss					= Animator.StringToHash("NearMiss");
	protected static int animVAR_AimDirection				= Animator.StringToHash("AimDirection");
	protected static int animVAR_AimPitch					= Animator.StringToHash("AimPitch");
	protected static int animVAR_ExtendedIdleCount			= Animator.StringToHash("ExtendedIdleCount");
	protected static int animVAR_ExtendedIdleTimer			= Animator.StringToHash("ExtendedIdleTimer");
	protected static int animVAR_CoverStand					= Animator.StringToHash("CoverStand");
	protected static int animVAR_AnimPlayDeath				= Animator.StringToHash("AnimPlayDeath");
	protected static int animVAR_AnimPlayReload				= Animator.StringToHash("AnimPlayReload");
	protected static int animVAR_IntroAnim					= Animator.StringToHash("IntroAnim");
	protected static int animVAR_IsActivePlayer				= Animator.StringToHash("IsActivePlayer");
	protected static int animVAR_Curve_IKLeftHand			= Animator.StringToHash("Curve_IKLeftHand");
	protected static int animVAR_Curve_IKRightHand			= Animator.StringToHash("Curve_IKRightHand");
	protected static int animVAR_Curve_AnimEvent			= Animator.StringToHash("AnimEventCurve");
	protected static int animVAR_StartMaul					= Animator.StringToHash("StartMaul");
	protected static int animVAR_EndMaul					= Animator.StringToHash("EndMaul");
	protected static int animVAR_ThrowGrenadeTrigger		= Animator.StringToHash("ThrowGrenadeTrigger");
	protected static int animVAR_Sprint						= Animator.StringToHash("Sprint");
	protected static int animVAR_SwitchStanceTrigger		= Animator.StringToHash("SwitchStance");
	protected static int animVAR_WeaponType					= Animator.StringToHash("WeaponType");

	// statics
	public static Player mainPlayerStatic = null;
	/// <summary>
	/// mainPlayerStatic, declared above, is set by SetPlayerSelectActive(true) and is not cleared
	/// by SetPlayerSelectActive(false), so after the selected player dies it still refers to that
	/// player. Transition_Update fires only for the player it names.
	/// </summary>
	public static Player allyPlayerStatic = null;
	
	// Player public stats
	public int		statMainWeaponClipSize = 0;
	/// <summary>
	/// Start resets all of these counters. statTotalReloads grows on each reload mode entry, on
	/// each alternate-weapon switch and for each weapon reloaded by EnterCover_Start.
	/// statReloadBulletsAdded counts bullets per weapon slot, so dual wield doubles it.
	/// </summary>
	public int      statTotalReloads = 0;
	public int      statManualReloads = 0;
	public int		statFastReloads = 0;
	public int		statReloadBulletsAdded = 0;
	public int      statShotSequencesStarted = 0;
	public int      statSwitchWeaponCount = 0;
	public float	statMainWeaponReloadTime = 0.0f;
	public float 	statMainWeaponReloadTimeModAbility = 0.0f;
	public bool 	statReloadTimeModifiedAbility = false;
	public float 	statMainWeaponReloadTimeModAll = 0.0f;
	public bool 	statReloadTimeModifiedAll = false;

	//-------------------------------------------------------------------------
	public bool PlayerEnabled
	{
		get
		{
			return playerEnabled;
		}
	}

	/// <summary>
	/// Reports CreatePlayer's success, not the GameObject's active flag.
	/// </summary>
	public override bool IsActive() { return (playerEnabled); }

	// Public Functions
	public bool DisableAiming { get; set; }

	// Readonly Properties

	private string bodyKey = "BlackMale";
	/// <summary>
	/// Holds the default string above until Awake replaces it with the profile body card's
	/// bodyType. It keys the prefab lookup and every PlayerManager.ShowPlayer call.
	/// </summary>
	public string BodyKey
	{
		get
		{
			return bodyKey;
		}
	}

	//-------------------------------------------------------------------------
	public override void OnPause(bool doPause) 
	{ 
		// Clears the reload swipe start so a press begun before the pause is not measured against
		// input after it.
		this.reloadMouseDownPosition = Vector3.zero;
		this.reloadMouseDownTime = 0f;
		base.OnPause(doPause); 
	}

	//---------------------------------------------------------------------
	protected virtual void Awake()
	{
		// Resolves the profile's body card to its character definition to get bodyKey, then
		// prepares the weapon array and fire point. The result of the 'as' cast is used directly,
		// so the body card must map to a CharacterCardDefinition.
		MetaCard body = MonoSingletonAuto<ProfileManager>.Instance.FindCard(MonoSingletonAuto<ProfileManager>.Instance.GetBody());
		CharacterCardDefinition cardDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitionFromExternalID(body.externalID) as CharacterCardDefinition;
		bodyKey = cardDef.bodyType;

		InitialiseWeaponVariables();
	}
	protected virtual void MaintainCrowns()
	{
		//crown
		bool itf = MonoSingletonAuto<ProfileManager>.Instance.GetProfile().HaloPersonal.IsInTheFuture();
		// Runs every Update. itf reports whether the personal halo lies in the future; the cartel
		// flag also needs a valid cartel UID and loaded cartel data, and both flags go to
		// DoMaintainCrowns with -1 and false.
		bool cartelitf = MonoSingletonAuto<ProfileManager>.Instance.GetProfile().CartelUID.Valid() && MonoSingletonAuto<ProfileManager>.Instance.CartelData != null && MonoSingletonAuto<ProfileManager>.Instance.CartelData.HaloCartel.IsInTheFuture();
		DoMaintainCrowns(itf, cartelitf, -1, false);
	}
	/// <summary>
	/// Allocates scriptWeapon only when it is missing or shorter than NUMBER_OF_WEAPONS, so
	/// serialized entries survive. Each call makes a fresh BlendFromCoverFirePoint child with
	/// identity world rotation, and SetWeapon also calls this when the array is short.
	/// </summary>
	private void InitialiseWeaponVariables()
	{
		if( scriptWeapon == null || scriptWeapon.Length < NUMBER_OF_WEAPONS )
		{
			scriptWeapon = new WeaponProjectile[ NUMBER_OF_WEAPONS ];
		}
		blendFromCoverFirePoint = new GameObject();
		blendFromCoverFirePoint.name = "BlendFromCoverFirePoint";
		blendFromCoverFirePoint.transform.parent = this.transform;
		blendFromCoverFirePoint.transform.localPosition = new Vector3(0f,1.6f,0f);
		blendFromCoverFirePoint.transform.rotation =new Quaternion(0f,0f,0f,1f);
	}

	//-------------------------------------------------------------------------
	private void SwitchBackToDefaultWeapon( bool switchAnimation = true )
	{
		// The alternate ID must be cleared first, because ReloadingWeapon_Start calls this only
		// while an alternate is set. switchAnimation false, passed for a cover point's
		// forceToDefaultWeapon, keeps the current animator controller.
		weaponAlternateFireID = WeaponDatabase.WeaponID.None;
		SwitchToWeapon( (int) weaponMainFireID, 0, switchAnimation );	// Index 0 will always be the main fire weapon
	}
	
	//-------------------------------------------------------------------------
	public void SwitchToAlternateWeapon( int weaponID, int forceAmmo = -1, bool isAbilityWeapon = false, int abilityCardID = 0 )
	{
		// weaponMainFireID is captured once, from whatever occupies slot 0 at the first alternate
		// switch, and reused from then on.
		if( weaponMainFireID == WeaponDatabase.WeaponID.None )		// If the main fire weapon hasnt already been initialised, it will need resetting at some point
		{
			weaponMainFireID = (WeaponDatabase.WeaponID)(scriptWeapon[0].WeaponDBInstance.externalID);
		}
			
		// Recorded before the None test; in the None case SwitchBackToDefaultWeapon clears it
		// again at once.
		weaponAlternateFireID = (WeaponDatabase.WeaponID)weaponID;

		if( weaponID == (int) WeaponDatabase.WeaponID.None )
		{
			SwitchBackToDefaultWeapon();
		}
		else
		{
			SwitchToWeapon( weaponID, abilityCardID );
			// Reload(0) follows the switch so the new weapon starts with a reload, which is
			// counted in statTotalReloads.
			scriptWeapon[0].Reload(0);
			statTotalReloads++;
		}
		
		// Applied to slot 0 in both branches, so returning to the default weapon also passes the
		// ability flags through.
		scriptWeapon[0].SetIsCraftWeapon(isAbilityWeapon, abilityCardID);
		
		// -1 keeps the weapon's own clip. Any other value sets the current clip and pins
		// overrideClipCapacity to it, until WeaponFiredCallback rewrites overrideClipCapacity from
		// the skill count.
		if( forceAmmo != -1 )
		{
			scriptWeapon[0].SetCurrentClipAmmo( forceAmmo );
			scriptWeapon[0].overrideClipCapacity = forceAmmo;
		}
	}
	
	//-------------------------------------------------------------------------
	private void SwitchToWeapon( int WeaponID, int abilityCardID = 0, bool switchAnimation = true )
	{
		// Counts every call, including the early return below, and records the ID in
		// weaponForcedID so CreateAttachWeapon builds this weapon if no existing child matches.
		statSwitchWeaponCount++;
		this.weaponForcedID = (WeaponDatabase.WeaponID) WeaponID;
		if(WeaponID == scriptWeapon[0].WeaponDBInstance.externalID)
		{
			return;
		}
		
		// Includes inactive children, so hidden variants are found. Every variant is hidden, with
		// its fire sounds stopped, before the matching one is shown.
		WeaponProjectile[] modelScripts = (WeaponProjectile[])gameObject.GetComponentsInChildren<WeaponProjectile>(true);
		
		bool newWeaponRequired = true;
		foreach(WeaponProjectile modelScript in modelScripts)
		{
			modelScript.CheckStopFireSounds();
			modelScript.gameObject.SetActive(false);//hide all variations of the weapon
		}
			
		// When several children match, the last one found ends up in slot 0. A match skips
		// CreateWeapon and cancels any pending reload request.
		foreach(WeaponProjectile modelScript in modelScripts)
		{
			//if the script's weapon matches the required weapon show that script
			if (modelScript.WeaponDBInstance.externalID == WeaponID)
			{
				scriptWeapon[0] = modelScript;
				modelScript.gameObject.SetActive(true);//show the matching weapon
				//renderers need doing because active isnt actually reactive.... meaning you cant hide a parent of a weapon, teh weapon scripts will still update their 'reactive' values and behave as expected
				//but any item hidden (active = false) has to be revealed to the graphics engine by switching the renderer enable
				Renderer[] renderers = modelScript.gameObject.GetComponentsInChildren<Renderer>(true);
				foreach(Renderer currRenderer in renderers)
				{
					currRenderer.enabled = true;
				}
				newWeaponRequired = false;
				reloadRequest = false;
			}
		}
		
		// No existing child carried the ID, so a new weapon is built from weaponForcedID.
		if(newWeaponRequired)
		{
			CreateWeapon(abilityCardID);
		}
		
		if( switchAnimation )
		{
			// The controller is replaced only when WeaponResourceHolder returns one; a null result
			// leaves the old controller in place.
			RuntimeAnimatorController newAnimController = SetupRuntimeAnimController( WeaponID );
			if( newAnimController != null )
			{
				anim.runtimeAnimatorController = newAnimController;
			}
		}
	}
	
	//---------------------------------------------------------------------
	protected virtual void CreateWeapon(int abilityCardID = 0)
	{
		// MainWeaponID only feeds the dual-wield check. Without a forced weapon it stays 0, and
		// that 0 is what IsDualWield receives. Both slots are built with the same abilityCardID.
		int MainWeaponID = 0;//0 indicates use profile/default
		int weaponSlot = (int)profileCrewSlot;
	
		//check to see if it is different from the profile/default
		if(weaponForcedID > 0)
		{
			MainWeaponID = (int)weaponForcedID;
		}
		
		CreateAttachWeapon( MAIN_WEAPON, abilityCardID );
		
		if( WeaponDatabase.IsDualWield(MainWeaponID) )
		{
			CreateAttachWeapon( DUAL_WIELD_WEAPON, abilityCardID );
		}
	}

	protected virtual Weapon.OwnerType GetWeaponOwnerType()
	{
		// Slot 0 owns its weapon as PlayerMain; every other crew slot uses PlayerSpec.
		return ( profileCrewSlot == Profile.DEPRECATEDCrewSlots.DEPRECATEDcrewSlot0 ) ? Weapon.OwnerType.PlayerMain : Weapon.OwnerType.PlayerSpec;
	}


	//---------------------------------------------------------------------
	private void CreateAttachWeapon( int weaponSlot, int abilityCardID )
	{
		// Builds the weapon for one slot: the profile weapon unless weaponForcedID overrides it,
		// created by WeaponManager, or bound onto the existing main-slot weapon object if creation
		// returns nothing. It then gives the weapon a damage handler, binds it through SetWeapon,
		// copies the player's layer onto it and activates every mesh renderer object under it.
		WeaponManager instManager = MonoSingletonAuto<WeaponManager>.Instance;
		Weapon.OwnerType ownerType = this.GetWeaponOwnerType();
		
		GameObject prefab = null;
		
		// Create the weapon instance with the corresponding package
		int weaponID = MonoSingletonAuto<ProfileManager>.Instance.PlayerWeaponID();
		if( this.weaponForcedID > 0 )
		{
			weaponID = (int)this.weaponForcedID;
		}
		WeaponDatabase.WeaponInstance weaponInstance = WeaponDatabase.CreateWeaponInstance( weaponID );
		prefab = instManager.CreateWeapon( weaponInstance, ownerType, GetCharacterTypeMask() );
		
		if( !prefab )
		{	// using default
			prefab = weapon[ MAIN_WEAPON ].gameObject;
			instManager.BindWeaponPackage( prefab, weaponInstance, ownerType, GetCharacterTypeMask() );
		}
		
		if( prefab )
		{
			//set up the script to be working with the right weapon
			WeaponProjectile modelScript = prefab.GetComponent<WeaponProjectile>();
			if( modelScript )
			{
				// No forced weapon, or a forced ID between 1100 and 1199, uses the standard player
				// damage handler. Any other forced weapon gets a handler string assembled below
				// from the database values.
				if( weaponForcedID == WeaponDatabase.WeaponID.None || ( (int)weaponForcedID >= 1100 && (int)weaponForcedID <= 1199 ) )
				{
					modelScript.attackDamageHandler = MonoSingletonAuto<MetaWeaponManager>.Instance.SetupPlayerWeaponDamageHandler(modelScript);
				}
				else // build the damage handler string out of base data
				{
					// DamageHandlers are an interesting convoluted system. It is trying to augment the basic Weapon Database informations
					// with additional stuff like SpecialShot bonuses. And thus it is still sorta not the greatest implementation. 
					// A future OGD should have it been constructed on a higher level
					// and dished down rather than trying multiple times to piece together info.
					
					string damageHandlerString = "BASE";
					string ignoreString = "";
					
					if(
						prefab.GetComponent<WeaponProjectile>().WeaponDBInstance.ammoType == WeaponDatabase.AmmoType.RPG 	||
						prefab.GetComponent<WeaponProjectile>().WeaponDBInstance.ammoType == WeaponDatabase.AmmoType.TNT 	||
						prefab.GetComponent<WeaponProjectile>().WeaponDBInstance.ammoType == WeaponDatabase.AmmoType.GrenadeFrag	||
						prefab.GetComponent<WeaponProjectile>().WeaponDBInstance.ammoType == WeaponDatabase.AmmoType.ClusterGrenade	||
						prefab.GetComponent<WeaponProjectile>().WeaponDBInstance.ammoType == WeaponDatabase.AmmoType.GrenadeLaunched	||
						prefab.GetComponent<WeaponProjectile>().WeaponDBInstance.ammoType == WeaponDatabase.AmmoType.Mine	 ||
						prefab.GetComponent<WeaponProjectile>().WeaponDBInstance.ammoType == WeaponDatabase.AmmoType.Pipebomb ||
						prefab.GetComponent<WeaponProjectile>().WeaponDBInstance.ammoType == WeaponDatabase.AmmoType.Molotov
					)
					{
						// Explosive ammo types switch the prefix to EXPLOSIVE and append "
						// explosive_ON" at the end. Example: bulletAttack 120, mastery 20, a
						// multiplier of 1 and blastCount 1 give "EXPLOSIVE=144", and with a remap
						// of 5 this becomes "EXPLOSIVE=144 EXPLOSIVE#+5 explosive_ON" before
						// ability changes.
						damageHandlerString = "EXPLOSIVE";
						ignoreString = " explosive_ON";
					}
					
					MetaCard abilityCard = MonoSingletonAuto<ProfileManager>.Instance.FindCard(abilityCardID);
					float dam = weaponInstance.bulletAttack;
					
					// apply mastery boost
					if( abilityCard != null )
					{
						int mastery = MonoSingletonAuto<MetaAbilityManager>.Instance.GetMasteryBoost(abilityCard);
						if( mastery > 0 )
						{
							// Mastery is a percentage: 20 gives (20 + 100) / 100, a 1.2 times
							// damage boost. Zero or negative mastery leaves damage unchanged.
							dam *= ((mastery + 100f)/100f);
						}
					}
					
					dam *= MonoSingletonAuto<MetaWeaponManager>.Instance.GetAbilityWeaponDamageMultiplier();
					string damageHandlerType = damageHandlerString;
					// Damage is split per blast and truncated to an int: 144 over a blastCount of
					// 5 is 28.8, written as 28.
					damageHandlerString = damageHandlerString + "=" + ((int)(dam/weaponInstance.blastCount));
					
					float abilityRemapValue = MonoSingletonAuto<ProfileManager>.Instance.AttributeAttackRemapValue ();
					if (abilityRemapValue > 0) 
					{
						damageHandlerString = damageHandlerString + " " + damageHandlerType + "#+" + abilityRemapValue;
					}
					
					// ignoreString is appended before ModifyPlayerDamageString, so the ability
					// manager sees the full attacker string.
					damageHandlerString = damageHandlerString + ignoreString;
					DamageHandler dh = new DamageHandler();
					// The handler is attached before parsing; the same dh object is parsed at the
					// end, after the string has been extended.
					modelScript.attackDamageHandler = dh;
					
					// add special abilities based on brain type
					//(player is always now a player AI)
					damageHandlerString = MonoSingletonAuto<MetaAbilityManager>.Instance.ModifyPlayerDamageString( damageHandlerString, modelScript );
					
					// mods
					
					if( abilityCardID > 0 )
					{
						// Each ability card entry whose modifyStatA value is "AbilityWeapon"
						// appends the modifyAmountA entry at the same index, provided that index
						// exists and is non-empty. Several matching entries append several
						// modifiers, in order.
						CardDefinition cardDef_Ability = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitionFromExternalID(abilityCardID);
						AbilityCardDefinition abil_Def = cardDef_Ability as AbilityCardDefinition;
					 	if( abil_Def != null )
					 	{
							if( abil_Def.modifyStatA != null )
							{
								string stat = "AbilityWeapon";
								for( int i = 0; i < abil_Def.modifyStatA.Length; i++ )
								{
									if( abil_Def.modifyStatA[ i ] == stat )
									{
										if( abil_Def.modifyAmountA.Length > i )
										{
											if( abil_Def.modifyAmountA[ i ] != string.Empty )
											{
												damageHandlerString += " " + abil_Def.modifyAmountA[ i ];
											}
										}
									}
								}
							}
						}
					}
					
					modelScript.normalAmmoDamageString = damageHandlerString;//restsore the damage handler string for this weapon with the ability contribution included
					modelScript.prevProjectileType = WeaponDatabase.AmmoType.Normal;//for normals this is what we want to test with
					
					// Parses the final string as attacker data against the weapon's database
					// entry, then prepares the condition strings; both run after
					// normalAmmoDamageString has been stored.
					dh.ParseAttacker(damageHandlerString, modelScript.WeaponDBInstance);
					dh.ParseConditionStrings();
				}
			}
			
			// Bind weapons
			//	weapon[ weaponSlot ] should have already been asssigned through the parsing of the player prefab
			SetWeapon( prefab.transform, weaponSlot );
			
			// Set layers
			SetLayers(prefab);
			
			// When the setting of layers is done, we need to go through all the mesh renderers, games objects belonging to layer ignoreRaycast
			// When the weapon is a crate weapon, the mesh renderers will show up when this happens
			bool visibility = true;
			// With visibility fixed at true, every MeshRenderer object under the weapon becomes
			// active, including ones that started inactive.
			foreach ( MeshRenderer meshRenderer in prefab.GetComponentsInChildren<MeshRenderer>(true) )
				meshRenderer.gameObject.SetActive ( visibility );
		}
	}

	//---------------------------------------------------------------------
	private void ShowWeapon(bool state)
	{
		// Toggles the renderers on active children only (GetComponentsInChildren without
		// includeInactive) for both slots, and switches muzzle flashes along with them so a hidden
		// weapon shows no flash.
		for(int i = 0; i < NUMBER_OF_WEAPONS; ++i)
		{
			if( scriptWeapon[i] )
			{
				Renderer[] renderers = scriptWeapon[i].gameObject.GetComponentsInChildren<Renderer>();
				foreach(Renderer currRenderer in renderers)
				{
					currRenderer.enabled = state;
				}
				scriptWeapon[i].doMuzzleFlash = state;
			}
		}
	}
	
	//---------------------------------------------------------------------
	private void StopWeaponsFiring()
	{
		// Calls StopFire(true) on both slots; UpdateAiming and most mode exits rely on this to end
		// automatic or burst fire.
		for(int i = 0; i < NUMBER_OF_WEAPONS; ++i)
		{
			if( scriptWeapon[i] )
			{
				scriptWeapon[i].StopFire( true );
			}
		}
	}

	//---------------------------------------------------------------------
	public virtual bool IsAlly()
	{
		// Overridable; the base player reports that it is not an ally.
		return false;
	}
	//---------------------------------------------------------------------
	private void SetLayers(GameObject root)
	{	// Set all children to the same render layers as the parent
		// Inactive children are included, so parts switched on later already carry the player's
		// layer.
		Transform[] transforms = root.GetComponentsInChildren<Transform>(true);
		//this.gameObject is the player, we need the layer that it is on
		int testPlayerLayer = gameObject.layer;
		
		foreach(Transform currTransform in transforms)
		{
			currTransform.gameObject.layer = testPlayerLayer;
		}
	}

	//---------------------------------------------------------------------
	public virtual GameObject GetPlayerPrefab()
	{
		// Looks up the prefab for bodyKey; CreatePlayer treats null as failure and disables the
		// player.
		return ( MonoSingletonAuto<PlayerManager>.Instance.PlayerPrefab( bodyKey ) );
	}

	//---------------------------------------------------------------------
	protected virtual bool CreatePlayer()
	{
		// Builds the visible character and its hit setup. The order matters: the craft skin must
		// exist before its renderers, shadow, bone colliders and animator transform can be found,
		// and the armour damage handler is built before the colliders so all three carriers share
		// the same instance.
		GameObject playerPrefab = GetPlayerPrefab();

		if( playerPrefab == null )
		{
			this.gameObject.SetActive(false);
			playerEnabled = false;
			return false;
		}
		playerEnabled = true;

		// get crafted character
		MetaCard body = MonoSingletonAuto<ProfileManager>.Instance.FindCard(MonoSingletonAuto<ProfileManager>.Instance.GetBody());
		CharacterCardDefinition cardDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitionFromExternalID(body.externalID) as CharacterCardDefinition;
		string firstWorldMatch = MonoSingletonAuto<PlayerManager>.Instance.ValidateBodyType(cardDef.bodyType);
		GameObject skin = MonoSingletonAuto<PlayerManager>.Instance.CreateCraftCharacterObject(CraftCharacterContext.Player, this.gameObject, playerPrefab, firstWorldMatch, true);

		// Each skinned renderer without a SetRenderQueue gets one, with queue 1000 for each
		// material slot, except materials on one particular hair shader, which get 2000. Null
		// material slots keep 0, and light probes are turned off for every renderer.
		SkinnedMeshRenderer[] ren = skin.GetComponentsInChildren<SkinnedMeshRenderer>(true);
		foreach (Renderer r in ren) 
		{
			r.useLightProbes = false;
			if (!r.gameObject.GetComponent<SetRenderQueue>())
			{
				r.gameObject.AddComponent<SetRenderQueue>();

				int queues = r.sharedMaterials.Length;
				SetRenderQueue q = r.gameObject.GetComponent<SetRenderQueue>();
				q.queue = 1000;
				q.queues = new int[queues];

				for (int i = 0; i < queues; i++) 
				{
					if (r.sharedMaterials[i] == null)
						continue;
					if (r.sharedMaterials[i].shader.name != "ZALVATIA/Character/CharacterHairTemp2")
						q.queues[i] = 1000;
					else
						q.queues[i] = 2000;
				}
			}
		}
		
		// shadow decal
		CreateShadow( Helper.FindInChildren(this.gameObject, "shadowplane") );

		// Get collider component
		GameObject col_r = Helper.FindInChildren(this.gameObject, "Root");
		// Setup damage handler
		float EnemyArmourStat = MonoSingletonAuto<ProfileManager>.Instance.AttributeArmourRemapValue();
		// Armour string example: an ability-adjusted armour of 30 gives "BASE#-30 armour_ON
		// bypassarm=30 player_ON"; a value of 0 or less leaves "BASE%%100 soft_ON player_ON".
		string DamageHandlerArmourString = "BASE%%100";
		DamageHandler playerArmour = new DamageHandler();

		float EnemyArmourStat_AbilityAdjusted = MonoSingletonAuto<MetaAbilityManager>.Instance.ModifyStat(EnemyArmourStat, "PlayerArmour", true, playerArmour, null);
		if( EnemyArmourStat_AbilityAdjusted > 0.0f )
		{
			DamageHandlerArmourString = "BASE" + "#-" + EnemyArmourStat_AbilityAdjusted + " armour_ON " + "bypassarm=" + EnemyArmourStat_AbilityAdjusted;
		} 
		else
		{
			DamageHandlerArmourString += " soft_ON";
		}
		DamageHandlerArmourString += " player_ON";
		playerArmour.ParseReceiver( DamageHandlerArmourString );
		
		if(col_r)
		{
			// The body capsule is centred 0.25 below the Root bone, with radius 0.25 and height
			// 1.5. Only this collider's carrier becomes damageHandlerRef, although the head and
			// first-person carriers point at the same handler.
			CapsuleCollider capCol = col_r.GetComponent<CapsuleCollider>();
			if(capCol == null)
			{
				capCol = col_r.AddComponent<CapsuleCollider>();
			}
			
			if(capCol)
			{
				capCol.center = new Vector3(0,-0.25f,0);
				capCol.radius = 0.25f;
				capCol.height = 1.5f;
				col_r.layer = 8;
				capCol.gameObject.layer = 8;//Layer 8 is specifically for enemy colliders
				// Add the damage handler carrier that this object references
				DamageHandlerCarrier carrier = col_r.AddComponent<DamageHandlerCarrier>();
				carrier.damageHandler = playerArmour;
				
				col_r.AddComponent<CharacterBoneCollider>();
					
				collider_3rdPerson.Add(capCol);
				
				damageHandlerRef = carrier.damageHandler;
			}
		}
		
		// head collider
		GameObject col_h = Helper.FindInChildren(this.gameObject, "Head");
		if(col_h)
		{
			// Head sphere of radius 0.2, carrying the same armour handler.
			SphereCollider sphereCol = col_h.GetComponent<SphereCollider>();
			if(!sphereCol)
			{
				sphereCol = col_h.AddComponent<SphereCollider>();
			}
			
			if(sphereCol)
			{
				sphereCol.radius = 0.2f;
				col_h.layer = 8;
				sphereCol.gameObject.layer = 8;//Layer 8 is specifically for enemy colliders
				col_h.AddComponent<CharacterBoneCollider>();
				// Add the damage handler carrier that this object references
				DamageHandlerCarrier carrier = col_h.AddComponent<DamageHandlerCarrier>();
				carrier.damageHandler = playerArmour;
				
				collider_3rdPerson.Add(sphereCol);
			}
		}
		
		// first person collider
		SphereCollider firstPerson = this.gameObject.GetComponent<SphereCollider>();
		// The first-person sphere sits on the player root itself, with radius 0.4; Update moves
		// its centre to the camera every frame.
		if(!firstPerson)
		{
			firstPerson = this.gameObject.AddComponent<SphereCollider>();
		}
		if(firstPerson)
		{
			
			firstPerson.radius = 0.4f;
			firstPerson.gameObject.layer = 8;//Layer 8 is specifically for enemy colliders
			firstPerson.gameObject.AddComponent<CharacterBoneCollider>();
			// Add the damage handler carrier that this object references
			DamageHandlerCarrier carrier = firstPerson.gameObject.AddComponent<DamageHandlerCarrier>();
			carrier.damageHandler = playerArmour;
			
			collider_1stPerson = firstPerson;
		}
		
		// Transform.Find searches only direct children, so the skin object must be a direct child
		// with the name it was created under.
		objAnimator = transform.Find( skin.name );
		objRigidBody = this.gameObject.GetComponent<Rigidbody>();

		// Puts the whole skin, including inactive parts, on the player's layer.
		Transform[] transforms = skin.GetComponentsInChildren<Transform>(true);
		foreach(Transform currTransform in transforms)
		{
			currTransform.gameObject.layer = this.gameObject.layer;
		}
		
		GetHead();

		// The scope camera is looked up only when a main camera exists and none is assigned yet.
		if( Camera.main != null && scopeCameraController == null )
		{
			scopeCameraController = transform.GetComponentInChildren<ScopeCamera>();
		}
		
		return true;	// all went well
	}

	public void OnDestroy()
	{
	}

	//---------------------------------------------------------------------
	protected override void Start()
	{
		// Start order: the brains are initialised before SetPlayerSelectActive picks one, and
		// RegisterLogicModes enters LevelIntro before the skin and weapon exist. At that point
		// scriptWeapon holds only null entries, so SetPlayerSelectActive skips the weapons, and
		// SetWeapon later sets their owner type from the chosen brain.
		base.Start();
		this.playerBrain_AI.Initialise(this);
		this.playerBrain_Ally.Initialise(this);
		this.playerBrain_User.Initialise(this);
		this.playerBrain_UserAutomated.Initialise(this);
		
		playerSelectActivated = this.name.Contains("Main");
		
		SetPlayerSelectActive( playerSelectActivated );
		
		useDebug = false;
		// Looked up by name; null when the scene has no such object.
		dbgObjPointAt = GameObject.Find("PointAtMe");

		RegisterLogicModes();
		
		this.aimCurrent_Facing = 0.0f;
		this.aimCurrent_Pitch = 0.0f;

		stateStartAnim = -1;
		// Front-end characters skip both the initial visibility setup and the skin and weapon
		// creation here.
		if( !FrontEndCharacter() )
		{
			MonoSingletonAuto<PlayerManager>.Instance.ShowPlayer(bodyKey, !disableRenderAtStart);
			
			ShowWeapon(!disableRenderAtStart);
			SetCrownVisibility(!disableRenderAtStart);
		}
		
		newPlayerSelectedFireDelay = 0;
		
		// Marks this player as a Player target named after the object.
		TargetMarker marker = this.gameObject.AddComponent<TargetMarker>();
		if( marker )
		{
			marker.targetType = TargetMarker.TargetType.Player;
			marker.targetName = "Owner Player "+ this.name;
			marker.forceIntoActiveList = true;
		}
		
		// The CharacterController stays off until EnterCover_Update sees the first cover-entry
		// animation start.
		CharacterController charCont = gameObject.GetComponent<CharacterController>();
		if(charCont)
		{
			charCont.enabled = false;
		}
		
		// Bug 37513 - MP_006 - The crewman weapon is not seen in level intro (when weapon upgrade is 1-6)
		// The crew model will be created later after this player if the level is a co-op level
		if( !FrontEndCharacter() )
		{
			CreateSkinAndWeapon();
		}
		
		// Reset statistics
		statMainWeaponClipSize = 0;
		statTotalReloads = 0;
		statManualReloads = 0;
		statFastReloads = 0;
		statReloadBulletsAdded = 0;
		statShotSequencesStarted = 0;
		statSwitchWeaponCount = 0;
		statMainWeaponReloadTime = 0.0f;
		statMainWeaponReloadTimeModAbility = 0.0f;
		statMainWeaponReloadTimeModAll = 0.0f;
		statReloadTimeModifiedAbility = false;
		statReloadTimeModifiedAll = false;
	}

	//---------------------------------------------------------------------
	protected virtual void RegisterLogicModes()
	{
		// LevelEnterCover shares the EnterCover handlers and LevelComplete shares the
		// SelectingNextCover ones. The machine then starts in LevelIntro with no pending
		// Transition target.
		logicController.RegisterLogicMode((int)PlayerMode.Transition,	Transition_Start,		Transition_Update,	Transition_End);
		logicController.RegisterLogicMode((int)PlayerMode.Aiming,		Aiming_Start,		Aiming_Update,		Aiming_End);
		logicController.RegisterLogicMode((int)PlayerMode.AimingSniper,	AimingSniper_Start,	AimingSniper_Update, AimingSniper_End);
		logicController.RegisterLogicMode((int)PlayerMode.ReloadingWeapon,					ReloadingWeapon_Start, 		ReloadingWeapon_Update, 	ReloadingWeapon_End);
		logicController.RegisterLogicMode((int)PlayerMode.ThrowGrenade,					ThrowGrenade_Start, 		ThrowGrenade_Update, 		ThrowGrenade_End);
		logicController.RegisterLogicMode((int)PlayerMode.EnterCover,		EnterCover_Start,		EnterCover_Update,	EnterCover_End);
		logicController.RegisterLogicMode((int)PlayerMode.LevelEnterCover,	EnterCover_Start,		EnterCover_Update,	EnterCover_End);
		logicController.RegisterLogicMode((int)PlayerMode.LevelIntro,	LevelIntro_Start,		LevelIntro_Update,	LevelIntro_End);
		logicController.RegisterLogicMode((int)PlayerMode.LevelStart,		LevelStart_Start,			LevelStart_Update,		LevelStart_End);
		logicController.RegisterLogicMode((int)PlayerMode.SelectingNextCover,		SelectingNextCover_Start,			SelectingNextCover_Update,		SelectingNextCover_End);
		logicController.RegisterLogicMode((int)PlayerMode.LevelComplete,		SelectingNextCover_Start,			SelectingNextCover_Update,		SelectingNextCover_End);
		logicController.RegisterLogicMode((int)PlayerMode.Hit,			Hit_Start,			Hit_Update,			Hit_End);
		logicController.RegisterLogicMode((int)PlayerMode.Dead,			Dead_Start,			Dead_Update,		Dead_End);
		logicController.RegisterLogicMode((int)PlayerMode.Idle,			Idle_Start,			Idle_Update,		Idle_End);
		logicController.RegisterLogicMode((int)PlayerMode.Moving,		Moving_Start,		Moving_Update,		Moving_End);
		
		targetState = (int)PlayerMode.None;
		logicController.SetLogicMode((int)PlayerMode.LevelIntro);
	}

	//---------------------------------------------------------------------
	public void SetupPlayerHealth()
	{
		// Called from LevelStart_Start. Full health comes from the profile health and the
		// attribute remap multiplier, the bar is forced to the new value, and regeneration is
		// switched off.
		if( healthComponent )
		{
			float HealthMultiplier = MonoSingletonAuto<ProfileManager>.Instance.AttributeHealthRemapValue();
			float profileHealth = MonoSingletonAuto<ProfileManager>.Instance.Health();

			// Standard, then the hugeness multiplier, then Ability
			healthComponent.MakeDynamic(3);
			healthComponent.SetFullHealth(profileHealth, HealthMultiplier);
			UpdateHealthBar(true);
		}
		
		replenishHealthRate = 0.0f;

	}

	//---------------------------------------------------------------------
	private void CheckHealthReplenishSkill()
	{
		// Example: a rate of 0.05 and max health 200 add 200 × 0.05 = 10 health per second, but
		// only after 4 s without a damaging hit, since Hit resets timeSinceLastHit. Only
		// Idle_Update calls this, so regeneration happens only in Idle.
		if(replenishHealthRate > 0.0f)
		{
			this.timeSinceLastHit += Time.deltaTime;
			
			if(this.timeSinceLastHit > 4.0f)
			{
				float maxHealth = healthComponent.MaxHealth;
				healthComponent.IncrementHealth(maxHealth * replenishHealthRate * Time.deltaTime);
			}			
		}
	}
	
	//---------------------------------------------------------------------
	public Vector3 GetTargetPos()
	{
		// The point enemies aim at: the main camera in first-person cover, otherwise the head
		// bone. It is Vector3.zero when neither is available.
		Vector3 targetPos = Vector3.zero;
		if( view1stPersonCover )
		{
			if( Camera.main != null && Camera.main.transform != null )
			{
				targetPos = Camera.main.transform.position;
			}
		}
		else if( this.GetHead() )
		{
			targetPos = this.GetHead().position;
		}
		
		return targetPos;
	}
	
	//---------------------------------------------------------------------
	public void KillMe()
	{
		healthComponent.SetDamage(healthComponent.health * 5);//5 times health so you will die
		// Dead mode is set directly here instead of waiting for Hit's death check.
		this.logicController.SetLogicMode((int)PlayerMode.Dead);
	}

	//---------------------------------------------------------------------
	public override bool CanBeHit(bool Explosion)
	{
		// Cant hit if already dead
		bool result = true;
		if(IsDead())
		{
			result = false;
		}
		return result;
	}
	
	//---------------------------------------------------------------------
	public virtual void HandleManualReloadRequest()
	{
		// The manual-reload stat counts only when this player is active, idle and below a full
		// clip. The request flag is set regardless, and Idle_Update consumes it when the clip is
		// not full.
		if (IsActive() && logicController.GetLogicMode() == (int)PlayerMode.Idle && scriptWeapon[0].GetCurrentClipAmmo() < scriptWeapon[0].GetClipCapacity(false, true))
		{
			statManualReloads++;
		}
		
		reloadRequest = true;
	}

	//---------------------------------------------------------------------
	private void ResetPlayer()
	{
		// ResetAnimState stays true until the next Idle update clears it.
		anim.SetBool(animVAR_ResetAnimState, true);
		
		logicController.SetLogicMode((int)PlayerMode.Idle);

		//reset health
		if(healthComponent != null)
			healthComponent.Reset();
	}

	public float GetCurrentPlayerHealth()
	{
		// -1 signals that there is no health component.
		if(healthComponent != null)
			return healthComponent.health;
		return -1.0f;
	}

	public float GetMaxPlayerHealth()
	{
		if(healthComponent != null)
			return healthComponent.MaxHealth;
		return -1.0f;
	}

	//---------------------------------------------------------------------
	public void SetMinimumAggression(float val)
	{
		// The value is clamped into 0–1, so 1.5 becomes 1; nothing happens before a brain is
		// active.
		if (playerBrain_Active != null)
		{
			playerBrain_Active.minimumAggression = Mathf.Clamp(val, 0.0f,1.0f);
		}
	}

	//---------------------------------------------------------------------
	public bool SelectDifferentPlayer()
	{
		// Always false here, which makes Dead_Start end the level as soon as the selected player
		// dies.
		return false;
	}

	//---------------------------------------------------------------------
	public bool IsAttacking()
	{
		// Transition counts as attacking in both directions: rising to aim and sinking back into
		// cover.
		return (logicController.GetLogicMode() == (int)PlayerMode.Aiming || logicController.GetLogicMode() == (int)PlayerMode.Transition || logicController.GetLogicMode() == (int)PlayerMode.AimingSniper );
	}

	public bool IsReloading()
	{
		return logicController.GetLogicMode() == (int)PlayerMode.ReloadingWeapon;
	}

	public bool IsInDeadMode()
	{
		return (logicController.GetLogicMode() == (int)PlayerMode.Dead);
	}
	
	//---------------------------------------------------------------------
	public override bool IsDead()
	{
		// The player counts as dead by either test: health at or below 0, or already in Dead mode,
		// as right after KillMe.
		if(healthComponent)
		{
			if(healthComponent.health <= 0.0f)
				return true;
		}
		
		if(this.logicController.GetLogicMode() == (int)PlayerMode.Dead)
		{
			return true;
		}
		return false;
	}
	
	
	//---------------------------------------------------------------------
	private RuntimeAnimatorController SetupRuntimeAnimController( int WeaponIndex )
	{
		// Parses the weapon's animType string, ignoring case, into AnimControllerType; Enum.Parse
		// throws on a name outside the enum. It then sets the WeaponType animator float and picks
		// the controller, with the ally brain taking priority over standing cover, and standing
		// cover over the normal controller.
		RuntimeAnimatorController result = null;
		
		// Do runtime animations
		WeaponResourceHolder.AnimControllerType animType = (WeaponResourceHolder.AnimControllerType)(System.Enum.Parse(typeof(WeaponResourceHolder.AnimControllerType), WeaponDatabase.GetWeaponByID(WeaponIndex).animType, true));

		// The grenade test reads the weapon currently bound in slot 0, not WeaponIndex. The float
		// is 2 for thrown grenades, 1 for pistol animation and 0 otherwise.
		if(scriptWeapon[0].WeaponDBInstance.type == WeaponDatabase.WeaponType.ThrownGrenade)
		{
			anim.SetFloat( animVAR_WeaponType, 2 );
		}
		else if( animType == WeaponResourceHolder.AnimControllerType.Pistol )
		{
			anim.SetFloat( animVAR_WeaponType, 1 );
		}
		else
		{
			anim.SetFloat( animVAR_WeaponType, 0 );
		}

		result = WeaponResourceHolder.AnimController( animType );
		if( usingStandingCover )
		{
			result = WeaponResourceHolder.AnimControllerStanding( animType );
		}
		
		if( playerBrain_Active == playerBrain_Ally )
		{
			result = WeaponResourceHolder.AnimControllerAlly( animType );
		}
		
		return( result );
	}

	//-------------------------------------------------------------------------
	private bool ForceNoCover()
	{
		// The CartelRaidSurvival mission ignores cover entirely.
		return( MonoSingletonAuto<MissionManager>.Instance.CurrentMissionType == MetaMissionType.CartelRaidSurvival );
	}

	//-------------------------------------------------------------------------
	public virtual void StartCoverPointSequence( PlayerCoverPointInitialisation playerCoverInit, bool newCoverPoint )
	{
		// Ignore usage of cover while in the CartelRaidSurvival mission
		if( ForceNoCover() )
		{
			// Survival missions force standing, no-cover play before anything is copied from the
			// initialisation.
			playerCoverInit.standingCover	= true;
			playerCoverInit.noCover			= true;
		}

		// Copy init
		coverPointSceneCentre = playerCoverInit.vSceneCentre;
		usingStandingCover = playerCoverInit.standingCover;
		view1stPersonCover = playerCoverInit.view1stPerson;
		noCover = playerCoverInit.noCover;
		inactiveAtCover = playerCoverInit.inactivePlayer;
		
		// Copy init (scattered through node)
		bool stanceChange = (usingRightHandCover != playerCoverInit.rightHandCover);
		usingRightHandCover = playerCoverInit.rightHandCover;

		coverPointPosition = playerCoverInit.position;
		coverPointRotation = playerCoverInit.rotation;
		
		// Exactly one hit set is live: in first-person view the third-person colliders are off and
		// the first-person sphere is on, and the reverse otherwise.
		foreach( Collider collider in this.collider_3rdPerson )
		{
			collider.enabled = !( this.view1stPersonCover );
		}
	
		this.collider_1stPerson.enabled = this.view1stPersonCover;
		
		// Skipped while already in LevelEnterCover, where EnterCover_Update reveals the body once
		// the entry animation begins.
		if( logicController.GetLogicMode() != (int)PlayerMode.LevelEnterCover )
		{
			// The character is hidden for first-person cover, and for a new animated cover point
			// when it starts hidden; it is shown in every other case.
			if( view1stPersonCover || (disableRenderAtStart && newCoverPoint && playerCoverInit.coverAnimType >= 0) )
			{
				MonoSingletonAuto<PlayerManager>.Instance.ShowPlayer(bodyKey, false);
				ShowWeapon(false);
				SetCrownVisibility(false);
			}
			else
			{
				MonoSingletonAuto<PlayerManager>.Instance.ShowPlayer(bodyKey, true);
				ShowWeapon(true);
				SetCrownVisibility(true);
			}
		}
		
		// A dead player keeps the visibility and collider changes above but is not moved or
		// re-animated.
		if( IsDead() )
		{
			return;
		}
		
		if( playerCoverInit.disablePlayerShadows )
		{
			Renderer[] ren = base.GetComponentsInChildren<Renderer>();
			foreach(Renderer r in ren)
			{
				r.castShadows = false;
			}
		}
		
		RuntimeAnimatorController newAnimController = null;

		// While an alternate weapon is equipped, the recorded main weapon picks the controller, so
		// cover animations stay those of the main weapon.
		int WeaponID = scriptWeapon[0].WeaponDBInstance.externalID;
		if( weaponMainFireID != WeaponDatabase.WeaponID.None )
		{
			WeaponID = (int)weaponMainFireID;
		}
		
		if(newCoverPoint)
		{
			newAnimController = SetupRuntimeAnimController( WeaponID );
			
			// A controller set on the cover point wins over the weapon's. It is applied only when
			// the cover's animation type is 0 or more.
			if( playerCoverInit.animController != null )
			{
				newAnimController = playerCoverInit.animController;
			}
		
			// Set the local position/rotation so that the object rigidbody can run in sync
			if( newAnimController != null && playerCoverInit.coverAnimType >= 0 )
			{
				anim.runtimeAnimatorController = newAnimController ;
			}

			// The transform is placed here for every new cover point, and placed again below
			// through the rigidbody when the cover has an animation.
			this.transform.position = playerCoverInit.position;
			this.transform.rotation = playerCoverInit.rotation;
		}

		if ( playerCoverInit.bForceFirstFrameRender )
		{
			// Forces the body visible on the first frame; holding Left Shift at that moment pauses
			// the editor with Debug.Break.
			MonoSingletonAuto<PlayerManager>.Instance.ShowPlayer( bodyKey, true );
			ShowWeapon(true);
			SetCrownVisibility(true);

			if ( Input.GetKey(KeyCode.LeftShift) )
			{
				Debug.Break();
			}
		}

		if( playerCoverInit.forceToDefaultWeapon )
		{
			SwitchBackToDefaultWeapon( false );
		}
	
		// On static cover the player is parented under the LevelController; moving cover is
		// parented elsewhere, by MovingCoverReparent.
		if ( !MissionManager.ActiveCoverPoint.movingCover && this.transform.parent != LevelController.Instance.transform )
		{	//	make our transform parent is set to the levelController
			this.transform.parent = LevelController.Instance.transform;
		}

		// The animation starts BEFORE the player can do anything, so we should go with it for now		
		if( playerCoverInit.coverAnimType >= 0 && newCoverPoint)
		{
			// With a rigidbody, the pose is written through it as well as the transform.
			if( objRigidBody )
			{
				objRigidBody.position = playerCoverInit.position;
				objRigidBody.rotation = playerCoverInit.rotation;
			}
			else
			{
				this.transform.position = playerCoverInit.position;
				this.transform.rotation = playerCoverInit.rotation;
			}
		}
		else if( !playerCoverInit.standingCover && stanceChange && this.currentBaseState.nameHash == Player.Idle)
		{
			// A hand switch on sitting cover, while already in the Idle state, fires the
			// SwitchStance trigger instead of replaying the cover entry.
			anim.SetTrigger( animVAR_SwitchStanceTrigger );
		}
		
		// Set up cover anim
		if( playerCoverInit.coverAnimType >= 0 )
		{
			// RightHandCover is set straight to 1 or 0, and UpdateStanceShift keeps writing the
			// same value every frame.
			if( playerCoverInit.rightHandCover )
			{
				anim.SetFloat( Player.animVAR_RightHandCover, 1.0f );
			}
			else
			{
				anim.SetFloat( Player.animVAR_RightHandCover, 0.0f );
			}

			if( newCoverPoint )
			{
				int coverAnimType = playerCoverInit.coverAnimType;
				// The female variant replaces the intro animation only when it is above 0.
				if( IsFemale() )
				{
					if( playerCoverInit.coverAnimTypeFemale > 0 )
					{
						coverAnimType = playerCoverInit.coverAnimTypeFemale;
					}
				}
				anim.SetInteger( animVAR_IntroAnim, coverAnimType );
				anim.SetBool( animVAR_ResetAnimState, true );
			
				// If already in LevelEnterCover, static cover restarts the mode through
				// ResetLogicMode and moving cover leaves it running; from any other mode,
				// LevelEnterCover is entered.
				if( this.logicController.GetLogicMode() == (int)PlayerMode.LevelEnterCover )
				{
					if( playerCoverInit.movingCover == false )
					{
						this.logicController.ResetLogicMode();
					}
				}
				else
				{
					this.logicController.SetLogicMode((int)PlayerMode.LevelEnterCover);
				}
			}
		}
	}
	
	//-------------------------------------------------------------------------
	public virtual void StartSelectingNextCoverPoint()
	{
		// The base behaviour only changes the mode; SelectingNextCover_Start then clears the
		// reload and stand flags.
		this.logicController.SetLogicMode((int)PlayerMode.SelectingNextCover);
	}
	
	//-------------------------------------------------------------------------
	public virtual void SetNewCover( CoverPoint cover )
	{
		// The old cover's action scene is switched off now, or one frame later through
		// activateNextCoverPoint when the cover asks for a delayed end.
		if ((currentCoverPoint != null) && (currentCoverPoint.actionScene != null))
		{
			if (currentCoverPoint.delayEndOfCoverpoint)
			{
				activateNextCoverPoint = currentCoverPoint;
			}
			else
			{
				currentCoverPoint.actionScene.gameObject.SetActive(false);
			}
		}
		
		currentCoverPoint = cover;
	}
	
	//-------------------------------------------------------------------------
	private bool InitialiseAnim()
	{
		// Called from Update while anim is null. It always returns true, so Update carries on even
		// when no Animator has been found yet, and the lookup is retried on the next frame.
		anim = GetComponentInChildren<Animator>();
		
		if (anim)
		{
			if( forceInitialAnimController != null )
			{
				// A forced controller replaces the prefab's. IntroAnim -1 and IsActivePlayer false
				// are written only when a controller exists.
				anim.runtimeAnimatorController = forceInitialAnimController;
			}
			
			if (anim.runtimeAnimatorController)
			{	
				anim.SetInteger(animVAR_IntroAnim, -1);
				anim.SetBool(animVAR_IsActivePlayer, false);
			}
			// AlwaysAnimate keeps the character animating while hidden. Root motion is off, and
			// UpdateStanceShift places the body instead.
			anim.cullingMode =  UnityEngine.AnimatorCullingMode.AlwaysAnimate;
			anim.applyRootMotion = false;
		}

		int mask = GetCharacterTypeMask();

		// Female characters move each weapon mount to the weapon's femaleHandOffset and refresh
		// the weapon's owner mask.
		if( IsFemale() )
		{
			for(int i = 0; i < NUMBER_OF_WEAPONS; ++i)
			{
				// Adjust female offset locator
				if( weapon.Length > i && weapon[ i ] != null && scriptWeapon[ i ] != null )
				{
					weapon[ i ].localPosition = scriptWeapon[ i ].femaleHandOffset;
					scriptWeapon[i].ownerTypeMask = mask;
				}
			}
		}			
			
		// Listen for Animator IK events
		IKProxy proxy = GetComponentInChildren<IKProxy>();
		// The IKProxy relays animator IK passes, plus the animation events for grenade release and
		// sounds, to this player.
		if( proxy )
		{
			proxy.onAnimatorIKEvent += new IKProxy.OnAnimatorIKHandler(OnAnimatorIK_Player);
			proxy.onEvent_ThrowGrenade += new IKProxy.OnEvent_ThrowGrenade(this.Event_ThrowGrenade);
			proxy.onEvent_PlaySound += new IKProxy.OnEvent_PlaySound(this.AnimEventPlaySound);
		}
		
		return (true);
	}
	
	//-------------------------------------------------------------------------
	private void DebugWeaponSwitch()
	{
		// Destroys both weapon objects, steps the forced weapon ID by one and rebuilds, then takes
		// the animator controller from the new main weapon.
		if(weapon[0])
		{
			GameObject.Destroy(weapon[0].gameObject);
			weapon[0] = null;
		}
		
		if( weapon.Length > 1 && weapon[1] )
		{
			GameObject.Destroy(weapon[1].gameObject);
			weapon[1] = null;
		}
				
		weaponForcedIDInt ++;	// we check for an invalid forceid on the otherside
		this.weaponForcedID = (WeaponDatabase.WeaponID) this.weaponForcedIDInt;
		
		CreateWeapon( 0 );

		if( scriptWeapon[0] )	// should now have a re-created weapon
		{
			anim.runtimeAnimatorController = scriptWeapon[0].AnimController;
		}
	}


	//-------------------------------------------------------------------------
	protected override void Update()
	{
		// The deferred cover-point shutdown runs first, so the old scene is gone before this
		// frame's logic runs.
		if (activateNextCoverPoint != null)
		{
			activateNextCoverPoint.actionScene.gameObject.SetActive(false);
			activateNextCoverPoint = null;
		}
		
		if((anim == null) && !InitialiseAnim())
		{
			return;
		}
		
		if(anim)
		{
			// Caches the base layer's current and next states; the mode callbacks in LateUpdate
			// compare against these.
			this.currentBaseState = anim.GetCurrentAnimatorStateInfo(0);
			this.nextBaseState = anim.GetNextAnimatorStateInfo(0);
		}

		UpdateHealthBar();

		// Only perform player action switching when in a level but not in the loading screen
		if( playerSelectActivated )
		{
			// Only the selected player advances the mission's player time.
			MissionManager.UpdatePlayerTime();
		}

		if( newPlayerSelectedFireDelay > 0.0f )
		{
			newPlayerSelectedFireDelay -= Time.deltaTime;
		}

		// Brains run only while the level is playing, so the intro and level start are driven by
		// the mode callbacks alone.
		if( LevelController.IsLevelPlaying() )
		{
			playerBrain_Active.UpdateBrain();
		}
		
		// Camera.main is read directly here, so a main camera must exist while the first-person
		// sphere is set.
		if(collider_1stPerson)
		{
			collider_1stPerson.center = transform.InverseTransformPoint(Camera.main.transform.position);
		}
		
		// Skipped during LevelIntro; after that, the body is pulled toward the cover pose every
		// frame.
		if( logicController.GetLogicMode() != (int)PlayerMode.LevelIntro && anim != null )
		{
			UpdateStanceShift();
		}

		Debug.DrawLine( coverPointSceneCentre, coverPointSceneCentre + (Vector3.up * 100.0f), Color.white );

		MaintainCrowns();
	}
	
	//-------------------------------------------------------------------------
	private void UpdateStanceShift()
	{
		// Runs every frame outside LevelIntro. It writes RightHandCover (the Lerp between equal
		// values leaves it exactly 0 or 1), then eases the body toward the cover pose. With a
		// rigidbody it closes 15% of the gap per frame, so a body 1 m off is 0.85 m off after one
		// frame and 0.72 m after two; without one it snaps.
		float stanceLerp = 0.15f;
	
		// Deal with the cover point's right hand cover / stanceShift
		float rhCur = ( usingRightHandCover ? 1.0f : 0.0f );
		float rhDest = rhCur;
		rhDest = Mathf.Lerp( rhCur, rhDest, stanceLerp );
		anim.SetFloat( animVAR_RightHandCover, rhDest );

		// Deal with the current cover point's location and rotation
		Vector3 newPos = transform.position;
		Quaternion newRot = transform.rotation;
		if( objRigidBody )
		{
			newPos = Vector3.Lerp( newPos, this.coverPointPosition, stanceLerp );
			newRot = Quaternion.Slerp( newRot, this.coverPointRotation, stanceLerp );
		}
		if( objRigidBody )
		{	// Was previously used solely for direction
			transform.position = newPos;
			transform.rotation = newRot;
		}
		else
		{
			transform.position = this.coverPointPosition;
			transform.rotation = this.coverPointRotation;
		}
	}

	//-------------------------------------------------------------------------
	protected void ClampFoot()
	{
		// Only the horizontal gap between the remembered foot plant and the current left foot is
		// removed, so height is untouched. It is skipped for right-hand standing cover, or when
		// the flag or the debug option is off.
		if( clampedFoot && HUD_DebugOptions.Instance.useFootClamping && !(usingRightHandCover && usingStandingCover) )
		{
			Transform currentfoot = this.transformLeftFoot;
			if( currentfoot )
			{
				Vector3 diff = this.ikFootPlantPosition - currentfoot.position;
				diff.y = 0.0f;
				transform.position += diff;
			}
		}
	}

	//-------------------------------------------------------------------------
	public virtual void LateUpdate()
	{
		// Runs after animation evaluation. The ammo and active-player parameters are written
		// first, then the mode callbacks run through UpdateController, then the look-at
		// adjustment, which depends on the RaycastToTargetSuccess set during those callbacks.
		UpdateAnimVariables();
		logicController.UpdateController();

		if ( doWeaponToTargetFacing )
		{
			UpdateWeaponToTargetFacing();
		}
	}
	
	//-------------------------------------------------------------------------
	protected void UpdateAnimVariables()
	{
		// Example: dual wield with 12 and 9 in the clips gives a MagazineAmmoCount of 21 and the
		// summed capacity of both weapons.
		if( scriptWeapon == null ) return;

		if ( scriptWeapon[0] ) 
		{
			int		ammoInClip	= scriptWeapon[0].GetCurrentClipAmmo();
			int		totalClipSize = scriptWeapon[0].GetClipCapacity(false, false);

			if(scriptWeapon[0].GetDualWieldMode() != WeaponProjectile.DualWieldMode.None && scriptWeapon[1] )
			{
				ammoInClip		+= scriptWeapon[1].GetCurrentClipAmmo();
				totalClipSize	+= scriptWeapon[1].GetClipCapacity(false, false);
			}

			if( anim != null && anim.runtimeAnimatorController != null )
			{
				anim.SetInteger(animVAR_MagazineAmmoCount, ammoInClip);
			}

			// Work out which ammo n reload we want to use
			string		ammoAndReloadHUD = string.Empty;
			
			// Only the selected player or a front-end brain drives an ammo HUD, each through its
			// own element.
			bool wantHUD = false;
			if( playerSelectActivated )
			{
				ammoAndReloadHUD = "HUD_AmmoAndReload";
				wantHUD = true;
			}
			else if( playerBrain_Active.GetBrainType() == Player_Brain_Base.BrainType.bt_player_frontend )
			{
				ammoAndReloadHUD = "HUD_AmmoAndReloadUI";
				wantHUD = true;
			}

			if( wantHUD )
			{
				// Update the HUD Ammo counter (all players do it, non selected characters are just not visible)
				GameObject ammoAndReloadGO = HUDManager.GetHUDElementObject( ammoAndReloadHUD );
				if( ammoAndReloadGO )
				{
					HUD_3DAmmoAndReload ammoNReload = ammoAndReloadGO.GetComponent<HUD_3DAmmoAndReload>();
					if( ammoNReload )
					{
						// The HUD capacity comes from slot 0 alone and uses different
						// GetClipCapacity flags from the animator total above.
						int magazineSize = scriptWeapon[0].GetClipCapacity(true, false);
						
						ammoNReload.SetAmmoValues(ammoInClip, magazineSize);
							
						WeaponDatabase.AmmoType ammoType = scriptWeapon[0].GetProjectileType();
						if(ammoType == WeaponDatabase.AmmoType.Normal)
						{
							// 'GetProjectileType' may report Normal incorrectly, so use the weapon definition's ammo type
							if(scriptWeapon[0].WeaponDBInstance != null)
							{
								ammoType = scriptWeapon[0].WeaponDBInstance.ammoType;
							}
						}
						ammoNReload.SetAmmoType(ammoType);
					}
				}
			}
		}

		if( anim != null && anim.runtimeAnimatorController != null )
		{
			// Written every frame, so the animator always knows whether this is the selected
			// player.
			anim.SetBool(animVAR_IsActivePlayer, playerSelectActivated);
		}
	}

	//-------------------------------------------------------------------------
	private void UpdateHealthBar(bool ForceUpdate = false)
	{
		// Only the selected player updates the bar. The value is kept within 0–0.99999, so a full
		// 1.0 shows as 0.99999 and a negative value as 0; forced updates call
		// ForceHealthBarUpdate, and normal updates assign NormalisedHealth.
		if (playerSelectActivated)
		{
			if (HUD_HealthBarMainPlayer.Instance)
			{
				float healthValue = healthComponent.NormalisedHealth();
				if (healthValue < 0.0f)
				{
					healthValue = 0.0f;
				}
					
				healthValue = Mathf.Min(healthValue, 0.99999f);
				if (ForceUpdate)
				{
					HUD_HealthBarMainPlayer.ForceHealthBarUpdate( healthValue );
				}
				else
				{
					HUD_HealthBarMainPlayer.NormalisedHealth = healthValue;
				}
			}
			
			// Resets the attack boost to 1 on each update, keeping it neutral for the selected
			// player.
			healthBasedAttackBoost = 1.0f;
		}
	}

	//-------------------------------------------------------------------------
	public void OnAnimatorIK_Player( int layerIndex )
	{
		// Subscribed in InitialiseAnim; the ikEnabled debug option switches all hand IK off.
		if( HUD_DebugOptions.Instance != null && HUD_DebugOptions.Instance.ikEnabled )
		{
			OnAnimatorIK( layerIndex );
		}
	}
	
	//-------------------------------------------------------------------------
	public virtual float GetAnimatorCurveInfluence()
	{
		// The IK weight is the inverse of the animator's left-hand curve, so a curve value of 0.3
		// gives a weight of 0.7 and animations can pull the hand off the weapon. Thrown grenades
		// get 0.
		if(scriptWeapon[0].WeaponDBInstance.type == WeaponDatabase.WeaponType.ThrownGrenade)
		{
			return 0.0f;
		}
		return 1.0f - anim.GetFloat(animVAR_Curve_IKLeftHand);
	}

	public virtual float GetAnimatorCurveInfluence_RightHand()
	{
		if(scriptWeapon[0].WeaponDBInstance.type == WeaponDatabase.WeaponType.ThrownGrenade)
		{
			return 0.0f;
		}
		return 1.0f - anim.GetFloat(animVAR_Curve_IKRightHand);
	}
	
	//-------------------------------------------------------------------------
	public void OnAnimatorIK( int layerIndex )
	{
		// bail early if called before initialising - may be able to be removed 'in the future'
		if( weapon == null || weapon.Length <= 0 || weapon[0] == null || scriptWeapon[0] == null || anim == null	)
		{
			return;
		}
		
		if( ikHandLink == false )
		{
			return;	// doing old method
		}

		// Hand IK per layer: on layer 0 the right hand goes to the main weapon's rightHandLocator.
		// On layer 1 the left hand goes to the main weapon's left locator (the female variant if
		// present) or, in dual wield, to the second weapon's right locator. ikOffset is rotated
		// into the locator's frame after its local position is subtracted, and it is applied only
		// when the ikPropBoneOffset debug option is on.
		int WeaponCount = (scriptWeapon[0].GetDualWieldMode() != WeaponProjectile.DualWieldMode.None) ? 2 : 1;
		bool is_dualwield = WeaponCount > 1;
		float weightMult = GetAnimatorCurveInfluence();
		float weightMult_r = GetAnimatorCurveInfluence_RightHand();
		
		bool isFemale = IsFemale();

		Vector3 ikOffset = new Vector3( 0.01849f, -0.04831f, -0.14946f );
			
		// The Minigun animation uses its own offset.
		if(scriptWeapon[0].WeaponDBInstance.animType == "Minigun")
		{
			ikOffset.x =   0.02373f;
			ikOffset.y = -0.02959f;
			ikOffset.z = -0.12424f;
			
		}
		
		// The grenade multiplier is refreshed only on layer 0, so layer 1 reuses the last layer-0
		// value.
		if (layerIndex == 0)
		{
			float targetWeightMult = logicController.GetLogicMode() == (int)Player.PlayerMode.ThrowGrenade ? 0.0f : 1.0f;
			grenadeThrowIKWeightMult = Mathf.Lerp(grenadeThrowIKWeightMult, targetWeightMult, 1.0f);
		}
		
		for ( int i = 0; i < WeaponCount; i++ )
		{
			if( scriptWeapon[i]  )
			{
				// In dual wield, when index==1, left hand must be positioned. If single wield, left hand is already positioned in raw IK.
				bool is_dualwield_left = layerIndex == 1;
				if( is_dualwield )
				{
					is_dualwield_left = layerIndex == 1 && i == 1;
				}
				
				bool is_raw_ik = layerIndex == 0 && i == MAIN_WEAPON;	// The main weapon is held in the right hand

				// Any weapon - right hand is IK'd at layer 0
				if( is_raw_ik )
				{
					Transform rightHandLocator = scriptWeapon[i].rightHandLocator;
					Vector3 finalOffset = ( rightHandLocator.rotation * ( ikOffset - rightHandLocator.localPosition ) );
					if( HUD_DebugOptions.Instance.ikPropBoneOffset )
					{
						anim.SetIKPosition(AvatarIKGoal.RightHand, rightHandLocator.position + finalOffset);						
					}
					else
					{
						anim.SetIKPosition(AvatarIKGoal.RightHand, rightHandLocator.position );						
					}

					// The right-hand weight combines the right curve with the grenade multiplier,
					// so it is 0 during ThrowGrenade.
					anim.SetIKPositionWeight( AvatarIKGoal.RightHand, weightMult_r * grenadeThrowIKWeightMult );
				}

				// Primary weapon single wield left hand or Second weapon where dual wield is, both on layer 1
				if(	is_dualwield_left )
				{
					Vector3 ik_offset = Vector3.zero;
					if( is_dualwield )
					{
						ik_offset.Set( -0.0267f, -0.05173f, -0.15443f );
						Transform rightHandLocator = scriptWeapon[i].rightHandLocator;
						ik_offset = ( rightHandLocator.rotation * ( ikOffset - rightHandLocator.localPosition ) );
						
						if( HUD_DebugOptions.Instance.ikPropBoneOffset )
						{
							anim.SetIKPosition(AvatarIKGoal.LeftHand, rightHandLocator.position + ik_offset);						
						}
						else
						{
							anim.SetIKPosition(AvatarIKGoal.LeftHand, rightHandLocator.position );						
						}
					}
					else
					{
						// In single wield, ik_offset stays zero, so the offset option changes
						// nothing for this hand.
						Transform leftHandLocator = scriptWeapon[i].leftHandLocator;
						//female check
						if( isFemale && scriptWeapon[i].leftHandLocator_Female != null )
						{
							leftHandLocator = scriptWeapon[i].leftHandLocator_Female;
						}
						if( HUD_DebugOptions.Instance.ikPropBoneOffset )
						{
							anim.SetIKPosition(AvatarIKGoal.LeftHand, leftHandLocator.position + ik_offset);
						}
						else
						{
							anim.SetIKPosition(AvatarIKGoal.LeftHand, leftHandLocator.position );
						}
					}
					anim.SetIKPositionWeight( AvatarIKGoal.LeftHand, weightMult * grenadeThrowIKWeightMult );
				}
			}
		}
	}

	//-------------------------------------------------------------------------
	private void DebugApplyHit()
	{
		// Debug helper that sends a 25-point melee hit through the normal Hit path.
		HitInfo hit = new HitInfo();
		hit.SetDamage(25.0f);
		hit.damageType = HitInfo.DamageType.Melee;
		Hit(hit);
	}
		
	//-------------------------------------------------------------------------
	public override void Hit(HitInfo hitinfo)
	{
		// Damage handlers can be improperly set, ignore such hits
		if( hitinfo.receiverDamageHandler == null )
		{
			return;
		}
		
		// Hits are ignored while the next cover point is being chosen.
		if (MonoSingletonAuto<CoverPointManager>.Instance.SelectingNextCoverPoint())
		{
			return;
		}
		
		int logicMode = logicController.GetLogicMode();
		
		// Damage is taken only when exposed: while aiming, mauled, sniping or without cover, and
		// melee hits on a living player and explosions land anyway. Every other hit is marked
		// ignoreHit and, in Idle, plays the near-miss reaction and a fly-by sound.
		bool receiveDamage = ( logicMode == (int)PlayerMode.Aiming ||
								logicMode == (int)PlayerMode.Mauled ||
								logicMode == (int)PlayerMode.AimingSniper ||
								( this.view1stPersonCover && logicMode == (int)PlayerMode.Aiming ) ||
								noCover );

		if( hitinfo.damageType == HitInfo.DamageType.Melee && 
			( healthComponent.IsDead() == false ) )
		{
			receiveDamage = true;
		}

		if( receiveDamage == false && hitinfo.damageType == HitInfo.DamageType.Explosion )
		{
			receiveDamage = true;
		}

		if (receiveDamage)
		{
			// Any hit that lands restarts the 4 s regeneration wait.
			this.timeSinceLastHit = 0.0f;
			
			if(IsFemale())
			{
				Fabric.EventManager.Instance.PostEvent("NSV/Player_Takehit_Female", this.gameObject);
			}
			else
			{
				Fabric.EventManager.Instance.PostEvent("NSV/Player_Takehit", this.gameObject);
			}

			// CanBeHit refuses dead players, so the take-hit sound above still plays but no
			// further damage is applied.
			if( CanBeHit(hitinfo.damageType == HitInfo.DamageType.Explosion))
			{	
				float damageThisHit = ApplyHitDamage( hitinfo );
				if( damageThisHit > 0.0f )
				{
					if( this.playerSelectActivated )
					{
						HUDManager.Show("HUD_HitEffect", true, true );
					}
				}
				
				
				if( hitinfo.damageType == HitInfo.DamageType.Melee && logicController.GetLogicMode() == (int)PlayerMode.Idle )
				{
					anim.SetBool(animVAR_NearMiss, true);
				}
				
				// Only human-controlled brains report damage to the mission manager.
				if( playerBrain_Active == playerBrain_User || playerBrain_Active == playerBrain_UserAutomated )
				{
					MonoSingletonAuto<MissionManager>.Instance.RegisterPlayerDamage(damageThisHit);
				}
			}
			
			// Checked even when CanBeHit refused, so a hit on a player who is already dead still
			// requests Dead mode.
			if(healthComponent.IsDead())
			{
				logicController.SetLogicMode((int)PlayerMode.Dead);
			}

			CameraManager.TakeHit( hitinfo );
		}
		else
		{
			hitinfo.ignoreHit = true;
			if( logicController.GetLogicMode() == (int)PlayerMode.Idle )
			{
				anim.SetBool(animVAR_NearMiss, true);
				Fabric.EventManager.Instance.PostEvent( "Wpn_GEN/Bullet_FlyBy", this.gameObject );
			}
		}
	}
	
	//-------------------------------------------------------------------------
	public override void OnDeath( HitInfo hitinfo )
	{
		// Forces the health bar to its final value at death.
		UpdateHealthBar( true );
	}

	//-------------------------------------------------------------------------
	private void RedistributeDualWieldAmmo()
	{
		// Pools both clips and splits them, with the larger half going to the weapon due to fire.
		// The division happens on integers before rounding: 7 rounds give 7 / 2 = 3, leaving 4 for
		// the other share, so the next weapon gets 4 and the other 3; 8 rounds give 4 and 4.
		if ( scriptWeapon[0] && scriptWeapon[1] )
		{
			int combinedAmmo = scriptWeapon[0].GetCurrentClipAmmo() + scriptWeapon[1].GetCurrentClipAmmo();
			int halvedAmmo = Mathf.RoundToInt( (float)(combinedAmmo / 2) );
			int other = combinedAmmo - halvedAmmo;

			scriptWeapon[dualWieldWeaponToFire].SetCurrentClipAmmo( Mathf.Max(halvedAmmo, other) );
			scriptWeapon[(dualWieldWeaponToFire + 1) % 2].SetCurrentClipAmmo( Mathf.Min(halvedAmmo, other) );
		}
	}

	//-------------------------------------------------------------------------
	protected void UpdateAiming(int AimMode)
	{
		// Turns one frame of aim state into fire. AimMode 0 stops firing, 1 fires normally, and 2
		// and 3 fire through blendFromCoverFirePoint as transition fire. The method returns early,
		// stopping fire, while any camera proxy is active or aiming is disabled.
		if(ZALVATIA.CameraProxy.GlobalProxyListSize() > 0)
		{
			StopWeaponsFiring();
			return;
		}
		
		if ( DisableAiming == true )
		{
			StopWeaponsFiring();
			return;
		}
	
		if( this.view1stPersonCover )
		{
			AimMode = 3;
		}

		int curMode = logicController.GetLogicMode();
		int target = targetState;
		
		if( curMode == (int)PlayerMode.Transition && target != (int)PlayerMode.Aiming )
		{
			// Don't do anything while stanceshifting
			return;
		}
		
		if( scriptWeapon[0]  == null )
		{
			return;
		}
		
		if( playerSelectActivated )
		{
			// Only the selected player counts time spent out of cover.
			MissionManager.UpdatePlayerTimeOutOfCover();
		}

		Vector3 dirPos = weapon[0].position;
		
		if( curMode == (int)PlayerMode.Transition )
		{
			dirPos = transform.position + (Vector3.up * 1.6f);
		}

		// The raycast runs only while the left mouse button is held, whatever brain is active, and
		// aimPositionRaycastHit is reset first so a stale hit is not reused.
		if ( Input.GetMouseButton (0))
		{
			aimPositionRaycastHit = new Vector3(0,0,0);
			RaycastHit tempHit = new RaycastHit();
			RaycastToTargetSuccess = playerBrain_Active.DoAimRaycasts( ref tempHit, false );
			
			// During a grenade throw, codes 2 and 3 become 1, so neither drops the throw to
			// aim-only.
			if( logicController.GetLogicMode() == (int)Player.PlayerMode.ThrowGrenade )
			{
				if(RaycastToTargetSuccess == 3 || RaycastToTargetSuccess == 2)
				{
					RaycastToTargetSuccess = 1;
				}
			}
			
			// Other players drop to aim-only on code 2 or 3; the selected player drops only on 3.
			if( !playerSelectActivated )
			{
				if( RaycastToTargetSuccess == 3 || RaycastToTargetSuccess == 2 )
				{
					AimMode = 0;
				}
			}
			else
			{
				if( RaycastToTargetSuccess == 3 )
				{
					AimMode = 0;
				}
			}
		}
			
		// Dual wield needs both weapons ready. The ammo is then rebalanced, and the weapon due to
		// fire must itself be able to fire.
		bool isInReadyState = scriptWeapon[0].InReadyState();
		
		if( scriptWeapon[0].GetDualWieldMode() != WeaponProjectile.DualWieldMode.None && scriptWeapon[1] )
		{
			isInReadyState &= scriptWeapon[1].InReadyState();
			
			if (isInReadyState)
			{
				RedistributeDualWieldAmmo();
				isInReadyState &= scriptWeapon[dualWieldWeaponToFire].CanFire();
			}
		}

		
    	bool aiming	= playerBrain_Active.IsAiming();
		
		// When the brain is not aiming, only a pending first shot from cover lets this frame
		// continue.
		if(aiming == false && firstShotFromCover == false)
		{
			StopWeaponsFiring();
			return;
		}

		if(AimMode == 0)
		{
			StopWeaponsFiring();
		}

		if ( AimMode == 1 || AimMode == 2 || AimMode == 3 )
		{
			// Walks both slots, starting with the one due to fire: (index + i) % 2 gives 1 then 0
			// when the index is 1.
			for(int i = 0; i < NUMBER_OF_WEAPONS; ++i)
			{
				int weaponToFire = (dualWieldWeaponToFire + i) % 2;
				
				if( scriptWeapon[weaponToFire] )
				{
					scriptWeapon[weaponToFire].damageMultiplier = 1.0f * healthBasedAttackBoost;
					if ( AimMode == 2 || AimMode == 3 )
					{
						scriptWeapon[weaponToFire].remoteTransform = blendFromCoverFirePoint.transform;
						scriptWeapon[weaponToFire].transitionFire = true;
					}
					else
					{
						scriptWeapon[weaponToFire].remoteTransform = null;
						scriptWeapon[weaponToFire].transitionFire = false;
					}

					// Automatic and burst weapons fire from either slot. Single-shot weapons in
					// AlternateShots mode fire only from the slot that is due, and in any other
					// mode from every slot.
					if ( isInReadyState )
					{
						if ( scriptWeapon[weaponToFire].CheckFireMode(WeaponProjectile.FireMode.Automatic) || scriptWeapon[weaponToFire].CheckFireMode(WeaponProjectile.FireMode.DualWieldAutomatic) )
						{
							scriptWeapon[weaponToFire].FireAutomatic( aimPositionRaycastHit );
						}
						else if ( scriptWeapon[weaponToFire].CheckFireMode(WeaponProjectile.FireMode.Burst) )
						{
							scriptWeapon[weaponToFire].FireBurst( aimPositionRaycastHit );
						}
						else if ( weaponToFire == dualWieldWeaponToFire || scriptWeapon[0].GetDualWieldMode() != WeaponProjectile.DualWieldMode.AlternateShots )
						{
							scriptWeapon[weaponToFire].FireSingle( aimPositionRaycastHit );
						}
					
						playedDryFire = false; // Playing dry fire when fire can work is redundant
					}
					else
					{
						// If the weapon is not ready and the clip is empty, the dry-fire sound
						// plays once, until a shot or a release resets playedDryFire.
						if (!playedDryFire && scriptWeapon[weaponToFire].GetCurrentClipAmmo() <= 0)
						{
							Fabric.EventManager.Instance.PostEvent( "Wpn_GEN/DryFire", scriptWeapon[weaponToFire].gameObject );
							playedDryFire = true;
						}
					}
					
					scriptWeapon[weaponToFire].UpdateTarget( aimPositionRaycastHit );
				}
			}
		}
		else
		{
			// Non-firing modes mark the dry fire as already played, so an empty weapon stays
			// silent until aiming is released.
			playedDryFire = true;
		}
	}

	//-------------------------------------------------------------------------
	protected void UpdateWeaponToTargetFacing()
	{
		// Runs after the mode callbacks in LateUpdate. It adjusts only while the brain is aiming,
		// the mode is Aiming, the last raycast code is not 3 and the useGunAdjust debug option is
		// on.
		if( HUD_DebugOptions.Instance.useGunAdjust == false )
		{
			return;
		}

		if(scriptWeapon[0] == null )
		{
			return;
		}
		
		bool aiming	= playerBrain_Active.IsAiming();
		bool canAim = logicController.GetLogicMode() == (int)PlayerMode.Aiming;
		bool raycastBlocked_Pos = RaycastToTargetSuccess != 3;
		
		bool validAdjust = aiming && canAim && raycastBlocked_Pos;
		
		if( validAdjust == false )
		{
			return;
		}

		DoAimAdjust( aimPositionRaycastHit, scriptWeapon[0].transform );
	}

	/// <summary>
	/// Projects the weapon's forward ray out to the target's distance and measures the miss, then
	/// looks from the weapon along the head's forward by that distance, shifted half way toward
	/// correcting the miss. Example: with the target 10 m out and the barrel ray landing 0.6 m to
	/// its left, the look point moves 0.3 m. SetLookAtWeight gives weight 1, body 1, head and eyes
	/// 0 and clamp 0.5, so only the body turns.
	/// </summary>
	private void DoAimAdjust( Vector3 targetPos, Transform weaponTrans )
	{
		if( headBone == null ) return;

		float GUN_ADJUST = 0.5f;
		Vector3 direction = targetPos - weaponTrans.position;
		float forwardDist = direction.magnitude;
		Vector3 rawPos = weaponTrans.position + weaponTrans.forward * forwardDist;
		Vector3 distToAdjust = targetPos - rawPos;
		
		Vector3 lookatPos = weaponTrans.position + headBone.forward * forwardDist;
		
		lookatPos = Vector3.Lerp( lookatPos, lookatPos + distToAdjust, GUN_ADJUST );
		
		anim.SetLookAtPosition(lookatPos);
		anim.SetLookAtWeight(1.0f, 1.0f, 0.0f, 0.0f, 0.5f);
	}

	//-------------------------------------------------------------------------
	private void SetWeapon( Transform weaponToAttach, int weaponIndex )
	{
		// Binds one slot: ensures the array exists, hands the transform to the base class, takes
		// its WeaponProjectile into scriptWeapon and subscribes the slot's fire callback. Indices
		// at or beyond the array length are ignored.
		if( scriptWeapon == null || scriptWeapon.Length < NUMBER_OF_WEAPONS )
		{
			InitialiseWeaponVariables();
		}
		
		if( weaponIndex >= scriptWeapon.Length ) return;

		if( weaponIndex == MAIN_WEAPON )
		{
			base.SetWeapon( weaponToAttach );
		}
		else
		{
			base.SetWeapon2( weaponToAttach );
		}
		scriptWeapon[weaponIndex] = weapon[ weaponIndex ].GetComponent<WeaponProjectile>();
		
		if(scriptWeapon[weaponIndex])
		{
			if( weaponIndex == MAIN_WEAPON )
			{
				scriptWeapon[weaponIndex].onFireEvent += new WeaponProjectile.OnFireHandler(WeaponFiredCallbackPrimary);
			}
			else
			{
				scriptWeapon[weaponIndex].onFireEvent += new WeaponProjectile.OnFireHandler(WeaponFiredCallbackSecondary);
			}

			scriptWeapon[weaponIndex].attackSource = PlayerAttackSource();
			
			// The owner type follows the active brain. AI-driven weapons get a fireReadyTime of at
			// least 0.15 s, so 0.1 becomes 0.15 while 0.3 stays 0.3.
			if( playerBrain_Active == playerBrain_User || playerBrain_Active == playerBrain_UserAutomated )
			{
				scriptWeapon[weaponIndex].ownerType = Weapon.OwnerType.PlayerHuman;
			}
			else if( playerBrain_Active == playerBrain_AI || playerBrain_Active == playerBrain_Ally )
			{
				scriptWeapon[weaponIndex].ownerType = Weapon.OwnerType.PlayerAI;
				scriptWeapon[weaponIndex].fireReadyTime = Mathf.Max(scriptWeapon[weaponIndex].fireReadyTime, 0.15f);
			}
			scriptWeapon[weaponIndex].ownerTypeMask = GetCharacterTypeMask();
		}
	}
	
	public Weapon.AttackSource PlayerAttackSource()
	{
		// Maps crew slots 0–2 to their attack sources; any other slot gives Unknown.
		if( profileCrewSlot == Profile.DEPRECATEDCrewSlots.DEPRECATEDcrewSlot0 )
		{
			return( Weapon.AttackSource.Crew_Slot0 );
		}
		else if( profileCrewSlot == Profile.DEPRECATEDCrewSlots.DEPRECATEDcrewSlot1 )
		{
			return( Weapon.AttackSource.Crew_Slot1 );
		}
		else if( profileCrewSlot == Profile.DEPRECATEDCrewSlots.DEPRECATEDcrewSlot2 )
		{
			return( Weapon.AttackSource.Crew_Slot2 );
		}

		return( Weapon.AttackSource.Unknown );
	}
	
	//-------------------------------------------------------------------------
	public static void EnemyDamageCallback(float DamageToApply)
    {
    	if( mainPlayerStatic )
		{
		}
    }
	

	//-------------------------------------------------------------------------
	public virtual void SetPlayerSelectActive( bool bSetIsActive )
	{
		// Any selection change delays the next fire from Idle by 0.5 s. Selecting picks a user
		// brain and marks the weapons PlayerHuman; deselecting picks the AI brain and marks them
		// PlayerAI. The mask is recomputed after the flag changes because GetCharacterTypeMask
		// reads it.
		newPlayerSelectedFireDelay = 0.5f;
		
		playerSelectActivated = bSetIsActive;

		if ( playerSelectActivated == true )
		{
			if( HUD_DebugOptions.Instance && HUD_DebugOptions.Instance.autoPlay )
			{
				playerBrain_Active = this.playerBrain_UserAutomated;
			}
			else
			{
				playerBrain_Active = this.playerBrain_User;
			}

			for(int i = 0; i < NUMBER_OF_WEAPONS; ++i)
			{
				if( scriptWeapon[i] )
				{
					scriptWeapon[i].ownerType = Weapon.OwnerType.PlayerHuman;
					scriptWeapon[i].ownerTypeMask = GetCharacterTypeMask();
				}
			}
			
			mainPlayerStatic = this;
		}
		else
		{
			playerBrain_Active = this.playerBrain_AI;

			for(int i = 0; i < NUMBER_OF_WEAPONS; ++i)
			{
				if( scriptWeapon[i] )
				{
					scriptWeapon[i].ownerType = Weapon.OwnerType.PlayerAI;
					scriptWeapon[i].ownerTypeMask = GetCharacterTypeMask();
				}
			}
		}
	}
	
	//-------------------------------------------------------------------------
	public override int GetCharacterTypeMask()
	{
		// Builds Crew plus MainPlayer or SideKick, plus Male or Female, plus Dead if dead, and
		// caches the result in CharMask. Gender comes from whether the Animator's object name
		// contains "PLRM", defaulting to male before an Animator exists. Example: a selected,
		// female, living player gives Crew | MainPlayer | Female.
		CType myCharType = CType.Crew;
		
		if(playerSelectActivated)
		{
			myCharType |= CType.MainPlayer;
		}
		else
		{
			myCharType |= CType.SideKick;
		}
		
		bool isMale = true;
		if ( this.anim )
		{
			isMale = anim.name.Contains("PLRM");
		}
		
		if(isMale)
		{
			myCharType |= CType.Male;
		}
		else
		{
			myCharType |= CType.Female;
		}
		
		if(IsDead())
		{
			myCharType |= CType.Dead;
		}
		
		CharMask = (int) myCharType;
		return (int)myCharType;
	}
	
	//-------------------------------------------------------------------------
	public void SetLevelComplete()
	{
		// Dead players stay in Dead mode.
		if( !IsDead() )
		{
			this.logicController.SetLogicMode((int)PlayerMode.LevelComplete);
		}
	}

	//-------------------------------------------------------------------------
	protected void Idle_Start(int PrevMode)
	{
		anim.SetInteger(animVAR_ExtendedIdleCount, 0);

		// Thrown grenade weapons are not stopped on entering Idle; every other weapon is.
		if ( scriptWeapon[0].WeaponDBInstance.type != WeaponDatabase.WeaponType.ThrownGrenade )
		{
			StopWeaponsFiring();
		}
	}

	//-------------------------------------------------------------------------
	private bool CheckForFireFromIdle()
	{
		// Never fires on cover points that hide the player HUDs. While aiming, and once the
		// selection delay has run out, a raycast code other than 3 starts either a grenade throw
		// (timeout elapsed, ammo left, not already in the throw state) or a Transition toward
		// aiming. The return value is the brain's aiming flag.
		if( MissionManager.ActiveCoverPoint != null && !MissionManager.ActiveCoverPoint.showPlayerHUDs )
		{
			return false;
		}
		
		bool aiming	= playerBrain_Active.IsAiming();
		if(aiming)
		{
			RaycastHit hit = new RaycastHit();
			int success = playerBrain_Active.DoAimRaycasts( ref hit, true );
			
			if( success != 3 && newPlayerSelectedFireDelay <= 0)
			{
				if(scriptWeapon[0].WeaponDBInstance.type == WeaponDatabase.WeaponType.ThrownGrenade)
				{
					if(scriptWeapon[0].GetFireTimeOutTime() <= 0.0f && scriptWeapon[0].GetCurrentClipAmmo() > 0 && currentBaseState.nameHash != Player.ThrowGrenade)
					{
						logicController.SetLogicMode((int)PlayerMode.ThrowGrenade);
					}
				}
				else
				{
					if( scopeCameraController != null )
					{
						scopeCameraController.vInitialWorldLookAtPosition = aimPositionRaycastHit;
					}
					logicController.SetLogicMode((int)PlayerMode.Transition);
				}
			}	
		}
		
		return aiming;
	}
	
	//-------------------------------------------------------------------------
	private void FailsafePVPProgressionCheck()
	{
		// In a PVP stage, an action scene counter that needs zero completions receives one
		// completion here.
		if( MonoSingletonAuto<PVPManager>.Instance.IsPVPStage(MissionManager.ActiveMissionInstance.missionUID))
		{
			ActionSceneCounter comp = currentCoverPoint.actionScene.GetComponentInChildren<ActionSceneCounter>();
			if(comp != null && comp.numCompletionsRequired == 0)
			{
				comp.OnChildElementComplete();
			}
		}
	}

	//-------------------------------------------------------------------------
	protected void Idle_Update()
	{
		// ResetAnimState and NearMiss last for one Idle update. A pending reload starts only when
		// the clip is below capacity, and a full clip leaves the request set.
		anim.SetBool(animVAR_ResetAnimState, false);
		anim.SetBool(animVAR_NearMiss, false);

		if( reloadRequest && scriptWeapon[0].GetCurrentClipAmmo() < scriptWeapon[0].GetClipCapacity(false, false) )
		{
			logicController.SetLogicMode((int)PlayerMode.ReloadingWeapon);
			return;
		}

		CheckForFireFromIdle();

		// Extended idle timing: the timer runs while the base layer is in Idle or Flinch. When
		// another state plays with the timer above 0, the count goes up by one and the timer
		// restarts.
		float extendedIdleTimer = anim.GetFloat("ExtendedIdleTimer");

		if(currentBaseState.nameHash == Player.Idle || currentBaseState.nameHash == Player.Flinch)
		{
			if( playerSelectActivated )
			{
				MissionManager.UpdatePlayerTimeInIdle();
			}

			extendedIdleTimer += Time.deltaTime;
		}
		else if(extendedIdleTimer > 0.0f)
		{
			int idleCount = anim.GetInteger(animVAR_ExtendedIdleCount);
			anim.SetInteger(animVAR_ExtendedIdleCount, idleCount + 1);
			extendedIdleTimer = 0.0f;
		}
		
		anim.SetFloat(animVAR_ExtendedIdleTimer, extendedIdleTimer );
		
		CheckHealthReplenishSkill();

		//zero position
		if( MissionManager.ActiveCoverPoint && MissionManager.ActiveCoverPoint.movingCover )
		{
			CheckZeroPosition();
		}
	}

	protected void CheckZeroPosition( bool force = false )
	{
		// With force, the player and the animator child snap to zero local position and rotation.
		// Otherwise only the position decays, by 1 − 4·dt per frame: at 60 fps that is about
		// 0.933, leaving about 1.6% after one second, and a frame of 0.25 s or longer zeroes it at
		// once. Rotation is untouched in that path.
		if ( force )
		{
			transform.localPosition = Vector3.zero;
			transform.localRotation = Quaternion.identity;

			if ( anim )
			{
				anim.transform.localPosition = Vector3.zero;
				anim.transform.localRotation = Quaternion.identity;
			}
		}
		else
		{
			Vector3 time4Zero = transform.localPosition;
			float zeroLerp = 1 - Time.deltaTime * 4.0f;
			if( zeroLerp < 0.0f )
			{
				zeroLerp = 0.0f;
			}
			time4Zero.x *= zeroLerp;
			time4Zero.y *= zeroLerp;
			time4Zero.z *= zeroLerp;
			transform.localPosition = time4Zero;
		}
	}

	//-------------------------------------------------------------------------
	protected void Idle_End(int NextMode)
	{
		// Clears the extended idle parameters, so re-entering Idle starts fresh.
		anim.SetInteger(animVAR_ExtendedIdleCount, 0);
		anim.SetFloat(animVAR_ExtendedIdleTimer, 0.0f ); 
	}

	//-------------------------------------------------------------------------
	protected void Transition_Start(int PrevMode)
	{
		// From Idle or ReloadingWeapon, the character stands and heads for AimingSniper when a
		// scope camera exists, or Aiming otherwise, counting one shot sequence. From Aiming or
		// AimingSniper it sits and heads for ReloadingWeapon when the clip is empty, or Idle
		// otherwise. Any other previous mode keeps the earlier targetState.
		bool doScope = ( scopeCameraController != null );

		switch(PrevMode)
		{
		case (int)PlayerMode.Idle:
		case (int)PlayerMode.ReloadingWeapon:
			anim.SetBool(animVAR_CoverStand, true);

			if ( doScope )
			{
				targetState = (int)PlayerMode.AimingSniper;
			}
			else
			{
				targetState = (int)PlayerMode.Aiming;
			}
			
			statShotSequencesStarted ++;

			if( scriptWeapon[0] )
			{
				firstShotFromCover = true;
			}
			
			break;
		case (int)PlayerMode.Aiming:
		case (int)PlayerMode.AimingSniper:
			anim.SetBool(animVAR_CoverStand, false);

			if( scriptWeapon[0] && scriptWeapon[0].GetCurrentClipAmmo() <= 0 )
			{
				HUDManager.Hide("HUD_TextPrompt_Reload");
				targetState = (int)PlayerMode.ReloadingWeapon;
			}
			else
			{
				targetState = (int)PlayerMode.Idle;
			}
			break;
		}
	}

	//-------------------------------------------------------------------------
	protected void Transition_Update()
	{
		// Waits while the base layer blends, and only mainPlayerStatic fires during the wait,
		// using aim mode 2. If no blend is running, the target mode is entered at once.
		if( anim.IsInTransition(0))
		{	// This should really only be called if we are in the top layer
			if ( Player.mainPlayerStatic == this )
			{
				UpdateAiming( 2 );
			}

			return;
		}
		logicController.SetLogicMode(targetState);
	}

	//-------------------------------------------------------------------------
	protected void Transition_End(int NextMode)
	{
		// Leaving Transition straight into cover selection stops the weapons.
		if( NextMode == (int)PlayerMode.SelectingNextCover )
		{
			StopWeaponsFiring();
		}
	}

	//-------------------------------------------------------------------------
	public void InitReleaseTimer()
	{
		// Restarts the release timer unless the pointer is over a HUD button.
		if( HUD_3DPressHandling.mouseOverButton() == false )
		{
			aimReleaseTimer = 0;
		}
	}

	//-------------------------------------------------------------------------
	protected void Aiming_Start(int PrevMode)
	{
		// Clears any pending reload and runs a first aim frame. Without a pending first shot, a
		// muzzle flash plays.
		aimReleaseTimer = 0;
		reloadRequest = false;

		UpdateAiming(1);	// start aiming

		// initial flash so player knows he aimed at the correct peeker, adjust this all you like
		if ( firstShotFromCover == false )
		{
			if(scriptWeapon[0])//semi smart patch to handle activating the weapon in better areas and trying to aim after short cover
			{
				scriptWeapon[0].DoMuzzleFlash();
			}
		}
	}

	//-------------------------------------------------------------------------
	protected void Aiming_Update()
	{
		// For the selected player with an empty clip, the reload prompt is shown and firing stops.
		// After a release, the mode goes back to Transition once the release has lasted
		// tapPressCoverDelay (for example 250 ms gives 0.25 s), or at once when the clip is empty;
		// until then it stays in Aiming without firing.
		if( scriptWeapon[0] == null )
		{
			return;
		}

		if( playerSelectActivated && scriptWeapon[0].GetCurrentClipAmmo() <= 0 )
		{
			HUDManager.Show("HUD_TextPrompt_Reload", true, false);
			
			StopWeaponsFiring();
		}
		
		bool aiming	= playerBrain_Active.IsAiming();
		
		aimReleaseTimer += Time.deltaTime;
		
		if(!aiming)
		{
			StopWeaponsFiring();
			playedDryFire = false;
			if(aimReleaseTimer >= HUD_DebugOptions.Instance.tapPressCoverDelay / 1000.0f || scriptWeapon[0].GetCurrentClipAmmo() <= 0)
			{
				logicController.SetLogicMode((int)PlayerMode.Transition);
			}
			return;
		}

		UpdateAiming( 1 );
	}
	
	//-------------------------------------------------------------------------
	protected void Aiming_End(int NextMode)
	{
		// Stops fire and drops CoverStand on any exit.
		if( scriptWeapon[0] == null )
		{
			return;
		}
		
		StopWeaponsFiring();
		anim.SetBool(animVAR_CoverStand, false);
	}
	
	//---------------------------------------------------------------------
	public override void DoAmmoSwap()
	{
		// Cancels a manual reload. If set before a reload starts, ReloadingWeapon_Start clears it;
		// if set during one, ReloadingWeapon_End skips the special-ammo reload and clears it.
		reloadRequest = false;
		specialReloadRequest = true;
	}
	//-------------------------------------------------------------------------
	protected void ReloadingWeapon_Start(int PrevMode)
	{
		// Reload entry: clears the requests, hides the ammo display, returns to the default weapon
		// if an alternate is equipped, and for the selected player starts the reload sound and
		// resets the speed-up and swipe state. Stats example: a reload time of 2.0 s, an
		// ability-modified time of 1.6 s and a database time of 2.4 s give ModAbility 0.4 and
		// ModAll −0.4, both flagged because their size exceeds 0.001.
		statTotalReloads ++;
		specialReloadRequest = false;
		reloadRequest = false;
		scriptWeapon[0].ammoVisible = false;	// display of ammo from HUD iteration 02
		
		if( weaponAlternateFireID != WeaponDatabase.WeaponID.None )// do we have an alternate fire weapon? then switch
		{
			SwitchBackToDefaultWeapon();//defaults to index of default fireweapon, which happens to be 0 always
		}
		
		if( playerSelectActivated )
		{
			HUDManager.Hide("HUD_TextPrompt_Reload");
			
			if(scriptWeapon[0])
			{
				reloadSoundStarted = scriptWeapon[0].AudioReload();
				if (reloadSoundStarted != string.Empty)
				{
					Fabric.EventManager.Instance.PostEvent(reloadSoundStarted, this.gameObject);
				}
			}
			
			reloadSpeedUp = new CA(1, 0f);
            messedUpReloadSwipe = false;
			reloadMouseDownPosition = Vector3.zero;
			reloadMouseDownTime = 0.0f;
		}

		anim.SetBool(animVAR_AnimPlayReload, true);
		if ( scriptWeapon[0] )
		{
			// Seeds the timer with one bullet's share of the reload time, so 3 s for 30 rounds
			// gives 0.1 s.
			reloadTimer = new CA((scriptWeapon[0].GetReloadTime() / scriptWeapon[0].GetClipCapacity(false, true)), 0f);
			statMainWeaponReloadTime = scriptWeapon[0].GetReloadTime();
			float original = 0f; 
			statMainWeaponReloadTimeModAbility = MonoSingletonAuto<MetaAbilityManager>.Instance.ModifyStat(statMainWeaponReloadTime, "PlayerReload", true, null, null );
			statMainWeaponReloadTimeModAbility = statMainWeaponReloadTime - statMainWeaponReloadTimeModAbility;
			statReloadTimeModifiedAbility = Mathf.Abs( statMainWeaponReloadTimeModAbility ) > 0.001f;
			statMainWeaponReloadTimeModAll = statMainWeaponReloadTime - scriptWeapon[0].WeaponDBInstance.reloadTime;
			statReloadTimeModifiedAll = Mathf.Abs( statMainWeaponReloadTimeModAll ) > 0.001f;
		}
	}
	
	
	/// <summary>
	/// Handles speed-up input. Swipe: a press records position and time; releasing before moving
	/// far enough spoils the swipe, while dragging more than a quarter of the screen width (both
	/// axes are divided by the width) sets speed 2 at once and returns true on every later held
	/// frame, so 300 px on a 1080-wide screen (0.278) is enough. After a spoiled swipe, each new
	/// press adds (2 − 1) / 10 = 0.1, so about ten taps take 1 up to 2. statFastReloads counts only
	/// the swipe path.
	/// </summary>
	private bool HandleManualReloadSpeedUp()
	{
		float hackalone = 2.0f;
		float hackalonetwo = 10.0f;
		if(!messedUpReloadSwipe)
		{
			if(reloadMouseDownTime == 0.0f)
			{
				if(Input.GetMouseButtonDown(0))
				{
					reloadMouseDownTime = Time.time;
					reloadMouseDownPosition = Input.mousePosition;
				}
			}
			else if(!Input.GetMouseButton(0))
			{
				messedUpReloadSwipe = true;
			}
			else
			{
				
				Vector3 mouseDelta = (Input.mousePosition - reloadMouseDownPosition);
				mouseDelta /= (float)Screen.width;
				float mouseMagnitude = mouseDelta.magnitude;
				if(mouseMagnitude > 0.25)
				{
					if(reloadSpeedUp.valraw() < hackalone)
					{
						this.statFastReloads ++;
					}
					reloadSpeedUp.Set(hackalone, 0.0f);
					return true;
				}
			}
		}
		else if(Input.GetMouseButtonDown(0) && reloadSpeedUp.valraw() < hackalone)
		{
			reloadSpeedUp.Set(reloadSpeedUp.valraw() + (hackalone - 1) / hackalonetwo, 0.0f);
			
			if(reloadSpeedUp.valraw() >= hackalone)
			{
				return true;
			}
			
			reloadSpeedUp.Set(Mathf.Clamp(reloadSpeedUp.valraw(), 1.0f, hackalone), 0.0f);
		}
		
		return false;
	}
	
	/// <summary>
	/// Only the main HUD element is updated, matching the selected player's ammo display.
	/// </summary>
	private void SetFastReloadHUD(bool bFastReload)
	{
		GameObject ammoAndReloadGO = HUDManager.GetHUDElementObject( "HUD_AmmoAndReload" );
		if( ammoAndReloadGO != null )
		{
			HUD_3DAmmoAndReload ammoNReload = ammoAndReloadGO.GetComponent<HUD_3DAmmoAndReload>();
			if( ammoNReload )
			{
				ammoNReload.SetReloadSpedUp( bFastReload );
			}
		}
	}
	
	/// <summary>
	/// Adds bullets one at a time. The timer drops by dt times the speed-up, bullets are added for
	/// each whole per-bullet time it has moved away from zero, and each bullet pays back one share.
	/// With 0.1 s per bullet the timer goes from 0.1 to −0.1 after 0.2 s, adds one bullet and
	/// returns near 0, then adds one more every further 0.1 s; at speed 2 those times halve. A
	/// per-bullet time of 0 or less fills the clip in one step, and both slots get the same count.
	/// </summary>
	private void UpdateAmmoReload()
	{
		// Update the reload timer, and add bullets to the weapon appropriately to fake a reload
		float timeToUse = Time.deltaTime * Mathf.Max( reloadSpeedUp.valraw(), 1.0f );

		reloadTimer.Set( reloadTimer.valraw() - timeToUse, 0.0f );						// decrease the amount of ammo the player has to add
		int clipsize = scriptWeapon[0].GetClipCapacity(false, true);
		statMainWeaponClipSize = clipsize;
		float reloadTimePerBullet = scriptWeapon[0].GetReloadTime() / clipsize;
		int bulletsToAdd = 0;
		if ( reloadTimePerBullet > 0.0f )
		{
			bulletsToAdd = (int)Mathf.Abs( (reloadTimer.valraw() / reloadTimePerBullet) );
		}
		else
		{
			bulletsToAdd = clipsize;
		}

		for(int i = 0; i < NUMBER_OF_WEAPONS; ++i)
		{
			if( scriptWeapon[i] )
			{
				scriptWeapon[i].IncrementClipAmmo( bulletsToAdd );
				statReloadBulletsAdded += bulletsToAdd;
			}
		}
			
		reloadTimer.Set( reloadTimer.valraw() + (reloadTimePerBullet*bulletsToAdd), 0.0f );
		
		if( scriptWeapon[0].GetCurrentClipAmmo() == scriptWeapon[0].GetClipCapacity(false, true) )
		{
			anim.SetBool(animVAR_AnimPlayReload, false);
		}
	}
	
	//-------------------------------------------------------------------------
	protected void ReloadingWeapon_Update()
	{
		// Infinite-ammo clips leave for Idle at once. A full clip also requests Idle, but the ammo
		// step still runs this frame; on moving cover the position eases back to zero.
		if(HandleManualReloadSpeedUp())
		{
			SetFastReloadHUD(true);
		}
		
		if(currentBaseState.nameHash == Player.ReloadLoop)
		{
			scriptWeapon[0].ammoVisible = true;
		}
		
		int clipsize = scriptWeapon[0].GetClipCapacity(false, true);
		if( clipsize >= WeaponDatabase.INFINITE_AMMO_CLIP_SIZE )
		{	//	fast reload for infinite ammo
			logicController.SetLogicMode((int)PlayerMode.Idle);
			return;
		}

		if( scriptWeapon[0].GetCurrentClipAmmo() == scriptWeapon[0].GetClipCapacity(false, true) )
		{
			logicController.SetLogicMode((int)PlayerMode.Idle);
		}
		
		UpdateAmmoReload();
		
		//zero position
		if( MissionManager.ActiveCoverPoint && MissionManager.ActiveCoverPoint.movingCover )
		{
			CheckZeroPosition();
		}
	}

	//-------------------------------------------------------------------------
	protected void ReloadingWeapon_End(int NextMode)
	{
		// Stops the reload sound and the fast-reload HUD. Unless an ammo swap was requested or the
		// clip is infinite, each weapon then reloads with the ammo type the ability manager
		// returns for "ReloadType", starting from Normal.
		anim.SetBool(animVAR_AnimPlayReload, false);
		
		if(reloadSoundStarted !=  string.Empty)
		{
			Fabric.EventManager.Instance.PostEvent(reloadSoundStarted, Fabric.EventAction.StopSoundEvent, this.gameObject);
			reloadSoundStarted = string.Empty;
		}
		
		if(playerSelectActivated)
		{
			SetFastReloadHUD(false);
		}
		
		if( specialReloadRequest )
		{
			specialReloadRequest = false;
		}
		else
		{
			// Handle special ammo reload, if any
			WeaponDatabase.AmmoType reloadType = WeaponDatabase.AmmoType.Normal;

			if( scriptWeapon[0].GetClipCapacity(false, true) >= WeaponDatabase.INFINITE_AMMO_CLIP_SIZE )
			{	//	infinite ammo, no special ammo will be added
				return;
			}
			
			reloadType = (WeaponDatabase.AmmoType)(int)MonoSingletonAuto<MetaAbilityManager>.Instance.ModifyStat((int)reloadType, "ReloadType", true, null, null );
			for(int i = 0; i < NUMBER_OF_WEAPONS; ++i)
			{
				if( scriptWeapon[i] )
				{
					scriptWeapon[i].ReloadWithSpecialAmmo( reloadType );
				}
			}
		}
	}

	//-------------------------------------------------------------------------
	protected void ThrowGrenade_Start(int PrevMode)
	{
		// Fires the throw trigger, clears any pending first shot and posts foley and voice sounds
		// chosen by ammo type and gender. The grenade itself is released later, in
		// Event_ThrowGrenade.
		reloadRequest = false;
		
		anim.SetTrigger(Player.animVAR_ThrowGrenadeTrigger);
		
		firstShotFromCover = false;

		if(scriptWeapon[0].WeaponDBInstance.ammoType == WeaponDatabase.AmmoType.Molotov)
		{
			Fabric.EventManager.Instance.PostEvent("Weapons/HandGrenade_ThrowFoley_Molotov", this.gameObject);
		}
		else
		{
			Fabric.EventManager.Instance.PostEvent("Weapons/HandGrenade_ThrowFoley", this.gameObject);
		}
		
		if(IsFemale())
		{
			Fabric.EventManager.Instance.PostEvent("NSV/Player_ThrowGrenade_Female", this.gameObject);
		}
		else
		{
			Fabric.EventManager.Instance.PostEvent("NSV/Player_ThrowGrenade_Male", this.gameObject);
		}
	}
	//-------------------------------------------------------------------------
	protected void ThrowGrenade_Update()
	{

	}

	//-------------------------------------------------------------------------
	public void Event_ThrowGrenade(int i)
	{
		// Animation event at the moment of release. The projectile starts at the palm away from
		// the cover side: the left palm when RightHandCover is above 0.5, the right otherwise.
		// firstShotFromCover is set so that UpdateAiming(2) fires even if aiming has stopped, and
		// the mode then returns to Idle.
		firstShotFromCover = true;
		
		Vector3 originPos = Vector3.zero;
		if( anim.GetFloat( animVAR_RightHandCover ) > 0.5f )
		{
			Transform leftHand = SearchHierarchyForBone(this.transform, "L_Palm");
			originPos = leftHand.position;
		}
		else
		{
			Transform rightHand = SearchHierarchyForBone(this.transform, "R_Palm");
			originPos = rightHand.position;
		}
		
		WeaponProjectile weaponScript = scriptWeapon[0];
		
		if(weaponScript.WeaponDBInstance.type == WeaponDatabase.WeaponType.ThrownGrenade)
		{
			weaponScript.PrepareInitialFire();
			weaponScript.PrepareInitialFire(originPos);

			UpdateAiming(2);	// Same as main weapons
		}
		
		logicController.SetLogicMode((int)PlayerMode.Idle);
	}
	
	//-------------------------------------------------------------------------
	protected void ThrowGrenade_End(int NextMode)
	{
	}

	//-------------------------------------------------------------------------
	protected void Moving_Start(int PrevMode)
	{
	}

	//-------------------------------------------------------------------------
	protected void Moving_Update()
	{
	}

	//-------------------------------------------------------------------------
	protected void Moving_End(int NextMode)
	{
	}

	//-------------------------------------------------------------------------
	protected void Hit_Start(int PrevMode)
	{
	}

	//-------------------------------------------------------------------------
	protected void Hit_Update()
	{
	}

	//-------------------------------------------------------------------------
	protected void Hit_End(int NextMode)
	{
	}
	
	//-------------------------------------------------------------------------
	protected void LevelIntro_Start(int PrevMode)
	{
		// Runs before the level is awake.
		if( disableRenderAtStart )
		{
			MonoSingletonAuto<PlayerManager>.Instance.ShowPlayer(bodyKey, false);
			ShowWeapon(false);
			SetCrownVisibility(false);
		}
		if( Player.mainPlayerStatic == this )
		{	//	The main player will always be at the first cover point
			initialCoverPoint = MonoSingletonAuto<CoverPointManager>.Instance.InitialCoverPoint().transform;
		}
		if ( initialCoverPoint )
		{
			CoverPoint overpoint = initialCoverPoint.GetComponent<CoverPoint>();
			if ( overpoint )
			{
				MonoSingletonAuto<CoverPointManager>.Instance.ActivateCoverPointCamera( overpoint );

				if ( overpoint.movingCover )
				{
					this.MovingCoverReparent(overpoint);
					this.CheckZeroPosition( true );
				}
			}
		}
	}

	//-------------------------------------------------------------------------
	protected void LevelIntro_Update()
	{
		// When requested, keeps the character hidden on every frame of the intro, and on moving
		// cover keeps it zeroed. It waits for LevelAwake before moving to LevelStart.
		if( disableRenderAtStart )
		{
			MonoSingletonAuto<PlayerManager>.Instance.ShowPlayer(bodyKey, false);
			ShowWeapon(false);
			SetCrownVisibility(false);
		}
		
		if( LevelController.LevelAwake == true )
		{
			this.logicController.SetLogicMode((int)PlayerMode.LevelStart);
		}
		if ( initialCoverPoint )
		{
			CoverPoint overpoint = initialCoverPoint.GetComponent<CoverPoint>();
			if ( overpoint && overpoint.movingCover )
			{
				this.CheckZeroPosition( true );
			}
		}
	}

	//-------------------------------------------------------------------------
	protected void LevelIntro_End(int NextMode)
	{
	}
	
	//-------------------------------------------------------------------------
	protected void LevelStart_Start(int PrevMode)
	{
		// Sets health, reloads both slots, refreshes the reload stats the same way as
		// ReloadingWeapon_Start, drops any pending reload and hides the character again.
		SetupPlayerHealth();
		
		// Reload on start of level
		for(int i = 0; i < NUMBER_OF_WEAPONS; ++i)
		{
			if( scriptWeapon[i] )
			{
				scriptWeapon[i].Reload(0);
			}
		}
		
		// ensure accurate numbers in manual and forced reload cases
		if( scriptWeapon[0] != null )
		{
			statMainWeaponReloadTime = scriptWeapon[0].GetReloadTime();
			float original = 0f; 
			statMainWeaponReloadTimeModAbility = MonoSingletonAuto<MetaAbilityManager>.Instance.ModifyStat(statMainWeaponReloadTime, "PlayerReload", true, null, null );
			statMainWeaponReloadTimeModAbility = statMainWeaponReloadTime - statMainWeaponReloadTimeModAbility;
			statReloadTimeModifiedAbility = Mathf.Abs( statMainWeaponReloadTimeModAbility ) > 0.001f;
			statMainWeaponReloadTimeModAll = statMainWeaponReloadTime - scriptWeapon[0].WeaponDBInstance.reloadTime;
			statReloadTimeModifiedAll = Mathf.Abs( statMainWeaponReloadTimeModAll ) > 0.001f;
		}

		reloadRequest = false;
	
		if(disableRenderAtStart)
		{
			MonoSingletonAuto<PlayerManager>.Instance.ShowPlayer(bodyKey, false);
			ShowWeapon(false);
			SetCrownVisibility(false);
		}
	}

	//-------------------------------------------------------------------------
	protected void LevelStart_Update()
	{
		// Waits until an initial cover point with a CoverPoint component is known. The selected
		// player activates that point and plays the start line, and then every player enters
		// LevelEnterCover.
		if ( initialCoverPoint )
		{
			CoverPoint overpoint = initialCoverPoint.GetComponent<CoverPoint>();
			if ( overpoint )
			{		// Now Initialised in buildplayers so that 2nd player sorts out correct camera registration
				if ( playerSelectActivated )
				{
					MonoSingletonAuto<CoverPointManager>.Instance.ActivateCoverPoint( overpoint );
					Fabric.EventManager.Instance.PostEvent("VO/HereWeGo");
				}
				
				this.logicController.SetLogicMode((int)PlayerMode.LevelEnterCover);
			}
		}
	}

	//-------------------------------------------------------------------------
	protected void LevelStart_End(int NextMode)
	{
	}

	//-------------------------------------------------------------------------
	protected void EnterCover_Start(int PrevMode)
	{
		// For the selected player, aiming is re-enabled and the fire latch is reset; coming from
		// LevelStart into a non-final cover point also sets up the HUD, which is hidden again
		// where the cover point asks. Each weapon without a projectile override is reloaded,
		// unless an alternate weapon is in use.
		if( playerSelectActivated )
		{
			DisableAiming = false;
			enterCoverMousePressed = false;
			if( PrevMode == (int)PlayerMode.LevelStart && !MissionManager.ActiveCoverPoint.endOfLevelCoverPoint )
			{
				if ( playerSelectActivated )
				{
					InitialiseHUDs();
				}
				if( !MissionManager.ActiveCoverPoint.showPlayerHUDs )
				{
					HUDManager.instance.HideActiveHUDs();
				}
			}
		}
		
		clampedFoot = false;
		stateStartAnim = -1;
		
		for(int i = 0; i < NUMBER_OF_WEAPONS; ++i)
		{
			if( scriptWeapon[i] )
			{
				//hack to fix bugs where animcontroller on player isnt properly matched to current equipped weapon, setting this to anything but none will make a mismatch 'correct' itself
				if( scriptWeapon[i].ProjTypeOverride() == WeaponDatabase.AmmoType.None || scriptWeapon[i].ProjTypeOverride() == WeaponDatabase.AmmoType.Undefined)
				{
					if( weaponAlternateFireID == WeaponDatabase.WeaponID.None )// do NOT reload if we are using a special fire weapon
					{
						scriptWeapon[i].Reload(0);
						reloadRequest = false;
						statTotalReloads ++;
					}
				}
			}
		}
	}

	//-------------------------------------------------------------------------
	protected void EnterCover_Update()
	{
		// Works in three stages over successive frames. First it waits for the START state and
		// clears ResetAnimState; then it waits for an enter, intro, exit or idle state, shows the
		// character and enables its CharacterController; finally it ends in Idle once the
		// AnimEvent curve passes 1, the state changes or Idle is reached, unless inactiveAtCover
		// holds the player. Firing becomes possible from 0.1 s in, after a fresh press.
		if( !MissionManager.ActiveCoverPoint.endOfLevelCoverPoint && logicController.LogicModeTimeElapsed(0.1f) )
		{
			if(enterCoverMousePressed)
			{
				if( playerSelectActivated && !inactiveAtCover )
				{
					bool doScope = ( scopeCameraController != null );
					if ( scriptWeapon[0].WeaponDBInstance.type != WeaponDatabase.WeaponType.ThrownGrenade && !doScope )
					{
						UpdateAiming(2);
					}
				}
			}
			else if(Input.GetMouseButtonDown(0))
			{
				enterCoverMousePressed = true;
			}
		}
		
		if ( stateStartAnim == -1 )
		{
			if ( this.currentBaseState.nameHash == START )
			{
				anim.SetBool(animVAR_ResetAnimState, false);
				stateStartAnim = START;
			}
			return;
		}
		else if ( stateStartAnim == START )
		{
			anim.SetBool(animVAR_ResetAnimState, false);
			if ( this.currentBaseState.nameHash == Player.Enter1 ||	this.currentBaseState.nameHash == Player.Enter2 ||this.currentBaseState.nameHash == Player.Enter3||
				this.currentBaseState.nameHash == Player.Enter4 ||	this.currentBaseState.nameHash == Player.EnterCS1 ||this.currentBaseState.nameHash == Player.EnterCS2|| this.currentBaseState.nameHash == Player.EnterCS3||
				this.currentBaseState.nameHash == Player.IntroCS1 ||this.currentBaseState.nameHash == Player.IntroCS2||this.currentBaseState.nameHash == Player.IntroCS3 ||
				this.currentBaseState.nameHash == Player.ExitCS1 ||	this.currentBaseState.nameHash == Player.ExitCS2||this.currentBaseState.nameHash == Player.ExitCS3||
				this.currentBaseState.nameHash == Player.Idle )
			{
				stateStartAnim = this.currentBaseState.nameHash;
				MonoSingletonAuto<PlayerManager>.Instance.ShowPlayer(bodyKey, true);
				ShowWeapon(true);
				SetCrownVisibility(true);

				CharacterController control = this.GetComponent<CharacterController>();
				if( control )
				{
					control.enabled = true;
				}
			}
			return;
		}

		float transEvent = anim.GetFloat ( animVAR_Curve_AnimEvent );
		if(transEvent > 1.0f || this.currentBaseState.nameHash != stateStartAnim || this.currentBaseState.nameHash == Player.Idle )
		{
			if( inactiveAtCover == false )
			{
				this.logicController.SetLogicMode((int)PlayerMode.Idle);
			}
		}
	}

	//-------------------------------------------------------------------------
	protected void EnterCover_End(int NextMode)
	{

		// Records the left foot position for ClampFoot, reparents to moving cover and queues a
		// reload when slot 0 is empty.
		ikFootPlantPosition = this.transformLeftFoot.position;
		
		if(MissionManager.ActiveCoverPoint.movingCover)
		{
			MovingCoverReparent(MissionManager.ActiveCoverPoint);
		}
		
		reloadRequest = scriptWeapon[0] && !( scriptWeapon[0].GetCurrentClipAmmo() > 0 );
		
		FailsafePVPProgressionCheck();
	}

	//-------------------------------------------------------------------------
	private void InitialiseHUDs()
	{
		// Shows the standard HUD set, shows or hides the timer depending on the mission, starts
		// the timer bar's countdown and adds mission-specific counters.
		if (MissionManager.ActiveMissionInstance.MissionHasTimer())
		{
			HUDManager.Show("HUD_Timer", true, false );
		}
		else
		{
			HUDManager.Hide("HUD_Timer");
		}
		
		HUDManager.Show( "HUD_AmmoAndReload", true, false );
		HUDManager.Show( "HUD_Skill", true, false );
		HUDManager.Show( "HUD_EnemyTarget_Swipe", true, false );
		HUDManager.Show( "HUD_EnemyTarget_Swipe_Crosshair", true, false );
		HUDManager.Show( "HUD_Card0", true, false );
		HUDManager.Show( "HUD_Card1", true, false );
		HUDManager.Show( "HUD_Card2", true, false );
		HUD_3DSkillButton.Instance.InitialiseIcon();

		GameObject ammoAndReloadGO = HUDManager.GetHUDElementObject( "HUD_AmmoAndReload" );
		if ( ammoAndReloadGO )
		{
			HUD_3DAmmoAndReload hudAmmoAndReload = ammoAndReloadGO.GetComponent<HUD_3DAmmoAndReload>();
			if ( hudAmmoAndReload != null )
			{
				hudAmmoAndReload.SetupHint();
			}
		}
		
		bool bRegisterHealthbar = false;
		UpdateHealthBar( true );
		HUDManager.Show( "HUD_HealthBarMainPlayer", true, false );
		
		LevelController.ShowPauseButton( true );
		
		// Starts the bar moving left
		GameObject levelTimerGO = HUDManager.GetHUDElementObject( "HUD_Timer" );
		if(levelTimerGO)
		{
			HUD_LevelTimer timerBar = levelTimerGO.GetComponent<HUD_LevelTimer>();
			if(timerBar)
			{
				timerBar.SetCountdownActive(true);
			}
		}
		
		if( MissionManager.IsTargetMission() )
		{
			switch( MonoSingletonAuto<MissionManager>.Instance.CurrentMissionType )
			{
				case MetaMissionType.AccuracyLimit:
					HUDManager.Show( "HUD_AccuracyLimit", true, false );
					break;
				case MetaMissionType.CollateralDamage:
					HUDManager.Show( "HUD_CivillianKills", true, false );
					break;
				case MetaMissionType.AmmoLimit:
					HUDManager.Show( "HUD_ShotsFired", true, false );
					break;
				case MetaMissionType.Destruction:
				case MetaMissionType.RaidBossDestruction:
				case MetaMissionType.CartelRaidBossDestruction:
					HUDManager.Show( "HUD_PropertyDamage", true, false );
					break;
			}
		}
		
		switch( MonoSingletonAuto<MissionManager>.Instance.CurrentMissionType )
		{
			case MetaMissionType.CartelAccumulateCrewHits:		HUDManager.Show( "HUD_RaidHitsBar", true, true );	break;
			case MetaMissionType.CartelRaidHiddenLoot:		HUDManager.Show( "HUD_RaidCashBar", true, true);	break;
			case MetaMissionType.CartelRaidLootCollection:	HUDManager.Show( "HUD_RaidCashBar", true, true); break;
			case MetaMissionType.CartelRaidSurvival:		HUDManager.Show( "HUD_RaidTimeBar", true, true); break;
		}

		if(MonoSingletonAuto<MissionManager>.Instance.CurrentMissionType == MetaMissionType.LootCollection ||
			MonoSingletonAuto<MissionManager>.Instance.CurrentMissionType == MetaMissionType.HiddenLoot ||
			MonoSingletonAuto<MissionManager>.Instance.CurrentMissionType == MetaMissionType.Survival)
		{
			HUDManager.GetHUDElementComponent<HUD_3DCashAmount>("HUD_CashAmount").SetCash(0, true);
			HUDManager.Show("HUD_CashAmount", true, false);
		}
		
		HUDManager.Show("HUD_TargetKills", true, false);
	}

	//-------------------------------------------------------------------------
	protected void SelectingNextCover_Start(int PrevMode)
	{
		// Clears the reload and stand animator flags and the reload prompt; the Update and End
		// handlers for this mode do nothing.
		if( anim )
		{
			anim.SetBool(animVAR_AnimPlayReload, false);
			anim.SetBool(animVAR_CoverStand, false);
		}
		
		HUDManager.Hide("HUD_TextPrompt_Reload");
	}
	
	//-------------------------------------------------------------------------
	protected void SelectingNextCover_Update()
	{

	}
	//-------------------------------------------------------------------------
	protected void SelectingNextCover_End(int NextMode)
	{

	}

	//-------------------------------------------------------------------------
	protected void Dead_Start(int PrevMode)
	{
		// Moves the camera to the cover's death camera, or to deathCameraDefault when none is set
		// and stores it back, but only when the cover has an action trigger with death-camera
		// info. Deaths in first-person view show the body. The selected player is deselected and,
		// because SelectDifferentPlayer returns false, the level ends with the squad-dead reason.
		Camera cam = null;
		if(currentCoverPoint.actionTrigger != null && currentCoverPoint.actionTrigger.moveToDeathCamInfo != null)
		{
			cam = currentCoverPoint.actionTrigger.moveToDeathCamInfo.endCamera;
			if( cam == null )
			{
				cam = deathCameraDefault;
			}
			
			// Might have to snag a reference, but check everything for NULL
			if( cam )
			{
				currentCoverPoint.actionTrigger.moveToDeathCamInfo.endCamera = cam;
			}
			CameraManager.StartMoveToCoverPoint(currentCoverPoint.actionTrigger.moveToDeathCamInfo, false);
		}
		
		if( view1stPersonCover )
		{
			MonoSingletonAuto<PlayerManager>.Instance.ShowPlayer(bodyKey, true);
			ShowWeapon(true);
			SetCrownVisibility(true);
		}
		
		anim.SetBool(animVAR_AnimPlayDeath, true);
		
		// Disable foot clamping, user cant control the player anymore
		clampedFoot = false;


		if(IsFemale())
		{
			Fabric.EventManager.Instance.PostEvent("NSV/Player_Die_Female", this.gameObject);
		}
		else
		{
			Fabric.EventManager.Instance.PostEvent("NSV/Player_Die", this.gameObject);
		}

		if ( playerSelectActivated == true )
		{
			SetPlayerSelectActive( false );
			
			bool foundSwap = SelectDifferentPlayer();
			if( !foundSwap )
			{
				LevelController.EndLevel(LevelController.LevelExitReason.missionFail_squadDead);
			}
		}
	}
	
	//-------------------------------------------------------------------------
	protected void Dead_Update()
	{
		// AnimPlayDeath stays true only until the standing-death state is reached.
		if( this.currentBaseState.nameHash == Player.deathStanding )
		{
			anim.SetBool(animVAR_AnimPlayDeath, false);
		}
	}

	//-------------------------------------------------------------------------
	protected void Dead_End(int NextMode)
	{
		
	}
	
	//---------------------------------------------------------------------
	protected void WeaponFiredCallbackPrimary(int numberShotsFired)
	{
		// Slot-specific wrapper, subscribed in SetWeapon.
		WeaponFiredCallback( MAIN_WEAPON, numberShotsFired );
	}
	
	//---------------------------------------------------------------------
	protected void WeaponFiredCallbackSecondary(int numberShotsFired)
	{
		WeaponFiredCallback( DUAL_WIELD_WEAPON, numberShotsFired );
	}
	
	//-------------------------------------------------------------------------
	protected void WeaponFiredCallback( int WeaponIndex = 0, int numberShotsFired = 1 )
	{
		// maverick alert!
		MonoSingleton<AIAlertManager>.Instance.CreateNewAlerter("WeaponFire_Player", transform.position, AIAlerter.AlertType.ALL,-1.0f, 0.0001f, 50);
		

		// Each shot, after the AI alert above is raised at the player's position, fires the scope
		// camera and clears the pending first shot; in AlternateShots mode the fired weapon gets a
		// 1.0 timeout and the other a 0.5 timeout before sides switch. The selected player also
		// gets camera recoil and HUD pulses, and main-slot shots reduce the skill count for
		// weaponForcedID and set overrideClipCapacity to the remaining count.
		if( scopeCameraController )
		{
			scopeCameraController.Fire();
		}
		
		firstShotFromCover = false;
		
		//switch dual wield sides
		if(scriptWeapon[0].GetDualWieldMode() == WeaponProjectile.DualWieldMode.AlternateShots)
		{
			//add an additional time out to the one which was just fired
			scriptWeapon[dualWieldWeaponToFire].ResetFireTimeOut(1.0f);
			//shorten the timeout of the new face, as it is about to go off
			if(scriptWeapon[(dualWieldWeaponToFire + 1) % 2])
			{
				scriptWeapon[(dualWieldWeaponToFire + 1) % 2].ResetFireTimeOut(0.5f);
			}
			
			
			dualWieldWeaponToFire = (dualWieldWeaponToFire+1)%2;
		}

		bool doAnimRecoil = scriptWeapon[ WeaponIndex ].PlayShotAnim();
		

		if(playerSelectActivated)// do not instantiate independantly for each computer controlled character
		{
			// Camera shake
			CameraManager.Recoil( CameraManager.Weapon.SMG );
			
			GameObject HUD_EnemyTarget_Swipe_Object = HUDManager.GetHUDElementObject( "HUD_EnemyTarget_Swipe" );
			if(HUD_EnemyTarget_Swipe_Object) 
			{
				HUD_3DFirePointHighlight HUD_EnemyTarget_Swipe_FirePointHighlight = HUD_EnemyTarget_Swipe_Object.transform.GetComponentInChildren<HUD_3DFirePointHighlight>();
				if(HUD_EnemyTarget_Swipe_FirePointHighlight)
				{
					HUD_EnemyTarget_Swipe_FirePointHighlight.PulseMe();
				}
			}
			
			GameObject HUD_EnemyTarget_Swipe_Crosshair_Object = HUDManager.GetHUDElementObject( "HUD_EnemyTarget_Swipe_Crosshair" );
			if(HUD_EnemyTarget_Swipe_Crosshair_Object) 
			{
				HUD_3DFirePointHighlight HUD_EnemyTarget_Swipe_Crosshair_FirePointHighlight = HUD_EnemyTarget_Swipe_Crosshair_Object.transform.GetComponentInChildren<HUD_3DFirePointHighlight>();
				if(HUD_EnemyTarget_Swipe_Crosshair_FirePointHighlight)
				{
					HUD_EnemyTarget_Swipe_Crosshair_FirePointHighlight.PulseMe();
					HUD_EnemyTarget_Swipe_Crosshair_FirePointHighlight.worldTargetPosition = aimPositionRaycastHit;	// could jsust store the 3D pos and do a worldToCam in OnRenderScene...
				}
			}
		}
		
		if(WeaponIndex == 0)
		{
			HUD_3DSkillButton.Instance.AdjustSkillCount((int)weaponForcedID, -numberShotsFired);
			scriptWeapon[ 0 ].overrideClipCapacity = HUD_3DSkillButton.Instance.GetSkillCount((int)weaponForcedID);
		}
	}

	//---------------------------------------------------------------------
	public virtual void CreateSkinAndWeapon()
	{	
		// Weapons are created only when the skin was created successfully.
		if ( CreatePlayer() )
		{
			CreateWeapon();
		}
	}
	//---------------------------------------------------------------------
	public void OnWillSaveScene()
	{
		// Clears the forced weapon and deactivates the object.
		weaponForcedID = WeaponDatabase.WeaponID.None;
		weaponForcedIDInt = 0;
		this.gameObject.SetActive(false);
	}

	//-------------------------------------------------------------------------
	protected void AimingSniper_Start(int PrevMode)
	{
		// Sets up the scope: recoil animations from the weapon's recoil object, the scope camera
		// switched on, a first shot pending, the crosshair no longer following the mouse and
		// random spread turned off.
		aimReleaseTimer = 0;
		reloadRequest = false;

		
		if ( scopeCameraController != null )
		{
			if( scriptWeapon[0].shotAnimRecoilObject )
			{
				Animation shotAnimation = scriptWeapon[0].shotAnimRecoilObject.GetComponent<Animation>();
				scopeCameraController.SetCameraRecoilAnimations(shotAnimation);
			}
			
			scopeCameraController.ActivateScopeCamera( null );
		}

		sniperExitMode = false;
		firstShotFromCover = true;	// always have a first shot from cover
			
		GameObject HUD_EnemyTarget_Swipe_Object = HUDManager.GetHUDElementObject( "HUD_EnemyTarget_Swipe" );
		if(HUD_EnemyTarget_Swipe_Object) 
		{
			HUD_3DFirePointHighlight HUD_EnemyTarget_Swipe_FirePointHighlight = HUD_EnemyTarget_Swipe_Object.transform.GetComponentInChildren<HUD_3DFirePointHighlight>();
			if(HUD_EnemyTarget_Swipe_FirePointHighlight != null)
			{
				HUD_EnemyTarget_Swipe_FirePointHighlight.targetMousePosition = false;
			}
		}

		scriptWeapon[0].randomFireDirection = 0;	// No random firing for sniper, screws up the scope
	}
	
	//--------------------------------------------------------------------------
	protected void AimingSniper_UpdateAutoExit()
	{
		// Alternative sniper control in which the scope always follows the press, since
		// touchControl is fixed at false. Presses are mapped to offsets from the screen centre in
		// the range −0.5 to 0.5; a press more than 0.25 sideways or 0.45 vertically exits, and
		// releasing fires once and starts the exit. For example, a press at 80% of the width gives
		// 0.3 and exits.
		bool touchControl = false;
		if ( scopeCameraController == null )
		{
			return;
		}

		if( sniperExitMode )
		{	// Auto Exit mode is just waiting for the camera to finish zooming out and putting control back into the state
			if ( !scopeCameraController.InZoom() )	// If we are awaiting movement back into the scope cover state
			{
				StopWeaponsFiring();
				logicController.SetLogicMode((int)PlayerMode.Transition);
			}
			return;
		}
		
		if( scriptWeapon[0] == null )
		{
			return;
		}
		
		scriptWeapon[0].remoteTransform = scopeCameraController.camera.transform;


		if( playerSelectActivated && scriptWeapon[0].GetCurrentClipAmmo() <= 0 )
		{
			HUDManager.Show("HUD_TextPrompt_Reload", true, false);

			scopeCameraController.DeactivateScopeCamera();
			StopWeaponsFiring();
			logicController.SetLogicMode((int) PlayerMode.Transition);
		}

		SniperPressPos pos = SniperPressPos.None;
		Vector3 centreVec	= Vector3.zero;


		if ( Input.GetMouseButton(0) )
		{	// Adjust zoom position
			centreVec = this.GetAdjustedAimPosition() ;
			centreVec.x -= ( Screen.width / 2.0f );
			centreVec.y -= ( Screen.height / 2.0f );
			centreVec.x /= Screen.width;	// 1.0 to -1.0
			centreVec.y /= Screen.height;	// 1.0 to -1.0
			
			if( !touchControl )
			{
				scopeCameraController.AdjustAiming( centreVec );
			}
		}
		
		
		if ( Input.GetMouseButtonUp(0) )
		{
			pos = SniperPressPos.Fire;
		}
		else if ( Input.GetMouseButtonDown(0) && (Mathf.Abs(centreVec.x) > 0.25f || Mathf.Abs(centreVec.y) > 0.45f ) )
		{	// If we are pressing outside of the middle then we are choosing to exit
			pos = SniperPressPos.Exit;
		}
		else
		{	// If there arent any OBVIOUS cases we are just in aiming mode
			pos = SniperPressPos.Aiming;
		}

		// Deal with firing
		switch( pos )
		{
		case SniperPressPos.Exit:
			StopWeaponsFiring();
			logicController.SetLogicMode((int)PlayerMode.Transition);
			break;

		case SniperPressPos.Fire:
			UpdateAiming(3);
			sniperExitMode = true;
			if( scopeCameraController != null )
			{
				scopeCameraController.DeactivateScopeCamera();
			}
			break;
		case SniperPressPos.Aiming:
			UpdateAiming(0);
			break;
		default:
			UpdateAiming(0);
			return;
		}
	}

	//---------------------------------------------------------------------
	public Vector3 GetAdjustedAimPosition()
	{
		// With AimAboveOn, the point moves up by dpi × 0.397 pixels, using 200 when the dpi is
		// unknown: 326 dpi gives about 129 px.
		Vector3 aimPos = Input.mousePosition;

		if( MonoSingletonAuto<MissionManager>.Instance.AimAboveOn )
		{
			float playerInputMod = Screen.dpi > 0 ? Screen.dpi : 200;
			aimPos.y += (playerInputMod * 0.397f); //0.5f being used for adjustment, 0.397 being factored in statically to avoid any division at runtime
		}

		return( aimPos );
	}

	//-------------------------------------------------------------------------
	protected void AimingSniper_Update2ndFingerFire()
	{
		// Hold-based sniper control: the left button steers the scope, the right button fires, and
		// releasing both exits. It waits for the scope to report ready and starts the exit when
		// the clip is empty.
		if ( scopeCameraController == null )
		{
			return;
		}

		if( sniperExitMode )
		{	// Auto Exit mode is just waiting for the camera to finish zooming out and putting control back into the state
			if ( !scopeCameraController.InZoom() )	// If we are awaiting movement back into the scope cover state
			{
				StopWeaponsFiring();
				logicController.SetLogicMode((int)PlayerMode.Transition);
				sniperExitMode = false;
			}
			return;
		}
		//Required for holding zoom in
		else if(!scopeCameraController.IsReadyToFire())
		{
			return;
		}
		
		if( scriptWeapon[0] == null )
		{
			return;
		}

		if( playerSelectActivated && scriptWeapon[0].GetCurrentClipAmmo() <= 0 )
		{
			HUDManager.Show("HUD_TextPrompt_Reload", true, false);
			sniperExitMode = true;
			scopeCameraController.DeactivateScopeCamera();
			return;
		}

		SniperPressPos pos = SniperPressPos.None;
		Vector3 centreVec	= Vector3.zero;

		// Adjust zoom position - does nothing during fire
		if ( Input.GetMouseButton(0) )
		{	// Adjust zoom position
			centreVec = this.GetAdjustedAimPosition() ;
			centreVec.x -= ( Screen.width / 2.0f );
			centreVec.y -= ( Screen.height / 2.0f );
			centreVec.x /= Screen.width;	// 1.0 to -1.0
			centreVec.y /= Screen.height;	// 1.0 to -1.0
			scopeCameraController.AdjustAiming( centreVec );
		}
		// Fire has to be different to other weapons, do manually
		if ( Input.GetMouseButton(1) )
		{
			pos = SniperPressPos.Fire;
		}
		else if ( !Input.GetMouseButton(0) && !Input.GetMouseButton(1) )
		{	// Nothing pressed, so we are choosing to exit
			pos = SniperPressPos.Exit;
		}
		else
		{	// If there arent any OBVIOUS cases we are just in aiming mode
			pos = SniperPressPos.Aiming;
		}

		// Deal with firing
		switch( pos )
		{
		case SniperPressPos.Exit:
			// Quickly exit out of the zoom, which will automatically revert back to the cover state
			sniperExitMode = true;
			scopeCameraController.DeactivateScopeCamera();
			break;

		case SniperPressPos.Fire:
			UpdateAiming(3);
			break;
		case SniperPressPos.Aiming:
			UpdateAiming(0);
			break;
		default:
			UpdateAiming(0);
			return;
		}
	}
	
	//-------------------------------------------------------------------------
	protected void AimingSniper_Update()
	{
		// Only the stationary control scheme is used by the sniper mode.
		AimingSniper_UpdateStationary();
	}

	//----------------------------------------------------------------------
	protected void AimingSniper_End(int NextMode)
	{
		// Closes the scope; a move into cover selection adds a 1 s fire delay. It then stops fire,
		// sits the character and makes the crosshair follow the mouse again.
		if ( scopeCameraController != null )
		{
			scopeCameraController.DeactivateScopeCamera();
			
			if ( NextMode == (int)PlayerMode.SelectingNextCover )
			{
				newPlayerSelectedFireDelay = 1.0f;
			}
		}

		if( scriptWeapon[0] == null )
		{
			return;
		}
		
		StopWeaponsFiring();
		anim.SetBool(animVAR_CoverStand, false);
		
		GameObject HUD_EnemyTarget_Swipe_Object = HUDManager.GetHUDElementObject( "HUD_EnemyTarget_Swipe" );
		if(HUD_EnemyTarget_Swipe_Object) 
		{
			HUD_3DFirePointHighlight HUD_EnemyTarget_Swipe_FirePointHighlight = HUD_EnemyTarget_Swipe_Object.transform.GetComponentInChildren<HUD_3DFirePointHighlight>();
			if(HUD_EnemyTarget_Swipe_FirePointHighlight != null)
			{
				HUD_EnemyTarget_Swipe_FirePointHighlight.targetMousePosition = true;
			}
		}
	}
	
	//-------------------------------------------------------------------------
	public void RequestExitSniperMode()
	{
		// The exit takes effect through the sniper update, which waits for the zoom-out before
		// returning to Transition.
		if ( scopeCameraController != null )
		{
			scopeCameraController.DeactivateScopeCamera();
			sniperExitMode = true;
		}
	}
	
	//-------------------------------------------------------------------------
	protected void AimingSniper_UpdateStationary()
	{
		// Stationary scope control. Once the scope reports ready, a press within half a screen
		// width of the centre fires through the scope camera (960 px on a 1920-wide screen);
		// otherwise the release timer runs, and passing autoExitTime exits. An empty clip requests
		// Transition, but the press is still evaluated this frame.
		bool touchControl = true;
		if ( scopeCameraController == null )
		{
			return;
		}

		if( sniperExitMode )
		{	// Auto Exit mode is just waiting for the camera to finish zooming out and putting control back into the state
			if ( !scopeCameraController.InZoom() )	// If we are awaiting movement back into the scope cover state
			{
				StopWeaponsFiring();
				logicController.SetLogicMode((int)PlayerMode.Transition);
			}
			return;
		}
		//Required for holding zoom in
		else if(!scopeCameraController.IsReadyToFire())
		{
			return;
		}
		
		if( scriptWeapon[0] == null )
		{
			return;
		}

		if( playerSelectActivated && scriptWeapon[0].GetCurrentClipAmmo() <= 0 )
		{
			HUDManager.Show("HUD_TextPrompt_Reload", true, false);

			scopeCameraController.DeactivateScopeCamera();
			StopWeaponsFiring();
			logicController.SetLogicMode((int) PlayerMode.Transition);
		}

		SniperPressPos pos = SniperPressPos.None;
		
		Vector3 centreVec = this.GetAdjustedAimPosition () ;
		centreVec -= new Vector3((Screen.width / 2.0f), (Screen.height / 2.0f), 0);
		float distanceFromCentre = centreVec.magnitude;
		// Logs on every frame while the scope is active.
		Debug.Log(string.Format("distance from centre {0}{1}", distanceFromCentre, Screen.width / 2.0f));
		
		if ( ( Input.GetMouseButton(0) || Input.GetMouseButtonDown(0) ) && distanceFromCentre < (Screen.width / 2) )
		{	// Pressing near the middle fires, single clicks as well as holds
			pos = SniperPressPos.Fire;
			aimReleaseTimer = 0;
		}
		
		else
		{
			aimReleaseTimer += Time.deltaTime;
			
			if(aimReleaseTimer > scopeCameraController.autoExitTime)
			{
				pos = SniperPressPos.Exit;
			}
			else
			{
				pos = SniperPressPos.Aiming;
			}
		}

		// Deal with firing
		switch( pos )
		{
		case SniperPressPos.Exit:
			// Quickly exit out of the zoom, which will automatically revert back to the cover state
			sniperExitMode = true;
			scopeCameraController.DeactivateScopeCamera();
			break;
		//Player has pressed near the middle, attempt to fire
		case SniperPressPos.Fire:
			firstShotFromCover = false;
			scriptWeapon[0].SetFirstPersonFire(this.scopeCameraController.camera.transform );
			UpdateAiming(3);
			break;
		case SniperPressPos.Aiming:
			UpdateAiming(0);
			break;
		default:
			UpdateAiming(0);
			break;
		}
	}
	
	//-------------------------------------------------------------------------
	private void MovingCoverReparent(CoverPoint cp)
	{
		// Acts only on moving cover: the player becomes a child of the cover's main-player cover,
		// the rigidbody's rotation is frozen on all axes and the local pose is zeroed.
		if ( cp.movingCover )
		{
			this.transform.parent = cp.GetMainPlayerCover().transform;
			this.GetComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezeRotation | RigidbodyConstraints.FreezeRotationY | RigidbodyConstraints.FreezeRotationZ;
			this.CheckZeroPosition( true );
		}
	}
	
	public void AnimEventPlaySound(string soundString)
	{
		// Posts the animation's sound event on this player.
		Fabric.EventManager.Instance.PostEvent( soundString, this.gameObject );
	}

}

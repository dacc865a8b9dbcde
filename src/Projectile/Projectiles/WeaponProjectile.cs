/*
 * Drives a projectile weapon through three registered logic modes (Idle, Fire, Reload): a public
 * Fire* call checks readiness, sets how many rounds to fire and the target, and switches to Fire.
 * Fire_Update then releases shots on a timer, spawns one projectile per pellet from the pooled
 * projectile set, posts Fabric audio and debits the clip. Fire_End and the stop methods end the
 * looping sounds and shorten the muzzle flash. Clip ammo, the special-ammo override and the fire
 * timeout are shared by all three modes, and weapon data comes from WeaponDBInstance and
 * WeaponDatabase.
 */
using UnityEngine;
using System;

public sealed class WeaponProjectile : Weapon {

	/// <summary>
	/// Subscribers receive the number of shots released in one Fire_Update tick. This counts shots,
	/// not pellets.
	/// </summary>
	public delegate void OnFireHandler(int shotsToFire);

	public event OnFireHandler onFireEvent;

	public Transform weaponTipLocator;
	public Transform leftHandLocator;
	public Transform leftHandLocator_Female;
	public Vector3 femaleHandOffset = new Vector3(0f, 0f, -0.02f);
	public Transform rightHandLocator;
	public LineRenderer laserSight;
	
	// receive a copy of Animation activation singal
    private Animation shotAnim;
	public bool restartShotAnimOnEachShot = true;
	public GameObject shotAnimObject;
	public GameObject shotAnimRecoilObject;
	
	// utility used to link projectiles to a location remote
	// from the actual player
	public Transform remoteTransform;
	public bool transitionFire, firstPersonFire, ammoVisible;

	private bool enemyAudioStarted = false;
	
	private bool isThrown = false;

	public int weaponIndex = 0;		// clip type or 'child' index of persistent renderer to be visible when present
	public int shotnum = 0;         // modulated between 0 and 7, .. allows the shot pattern conditions to cycle between shaking and guided etc
	
	private bool shotSoundActive = false;	// damnit - a flag so that the stopfire def doesn't fire off a sound for every stop call

	public float damageMultiplier = 1f, multiShotMultiplier = 1f;
	public float randomFireDirection = 0.005f;

	public string normalAmmoDamageString = string.Empty;

	public enum WeaponMode {
		Idle,
		Fire,
		Reload
	}
	
	public enum FireMode {
		Single = 0,
		Burst = 1,
		Automatic = 2,
		DualWieldSingle = 3,
		DualWieldAutomatic = 4
		
	}	
	
	public enum DualWieldMode {
		None,
		AlternateShots,
		SimultaneousShots
	}

	public RuntimeAnimatorController AnimController {
		get {
			// Looks up the weapon's database row and parses its animType text case-insensitively
			// into a controller type. If the row is missing, it falls back to Regular. Enum.Parse
			// throws if the text names no member.
			WeaponDatabase.WeaponDBItem weaponItem = WeaponDatabase.GetWeaponByID(WeaponDBInstance.externalID);
			if(weaponItem == null) {
				return WeaponResourceHolder.AnimController(WeaponResourceHolder.AnimControllerType.Regular);
			}
			WeaponResourceHolder.AnimControllerType animType = (WeaponResourceHolder.AnimControllerType)Enum.Parse(typeof(WeaponResourceHolder.AnimControllerType), weaponItem.animType, true);
			return WeaponResourceHolder.AnimController(animType);
		}
	}

	public RuntimeAnimatorController AnimControllerStanding {
		get {
			WeaponDatabase.WeaponDBItem weaponItem = WeaponDatabase.GetWeaponByID(WeaponDBInstance.externalID);
			if(weaponItem == null) {
				return WeaponResourceHolder.AnimControllerStanding(WeaponResourceHolder.AnimControllerType.Regular);
			}
			WeaponResourceHolder.AnimControllerType animType = (WeaponResourceHolder.AnimControllerType)Enum.Parse(typeof(WeaponResourceHolder.AnimControllerType), weaponItem.animType, true);
			return WeaponResourceHolder.AnimControllerStanding(animType);
		}
	}

	public RuntimeAnimatorController AnimControllerAlly {
		get {
			WeaponDatabase.WeaponDBItem weaponItem = WeaponDatabase.GetWeaponByID(WeaponDBInstance.externalID);
			if(weaponItem == null) {
				return WeaponResourceHolder.AnimControllerAlly(WeaponResourceHolder.AnimControllerType.Regular);
			}
			WeaponResourceHolder.AnimControllerType animType = (WeaponResourceHolder.AnimControllerType)Enum.Parse(typeof(WeaponResourceHolder.AnimControllerType), weaponItem.animType, true);
			return WeaponResourceHolder.AnimControllerAlly(animType);
		}
	}

	/// <summary>
	/// Same lookup as AnimControllerStanding, but for any weapon ID rather than this weapon's own.
	/// </summary>
	public RuntimeAnimatorController GetAnimControllerStanding(int weaponID) {
		WeaponDatabase.WeaponDBItem weaponItem = WeaponDatabase.GetWeaponByID(weaponID);
		if(weaponItem == null) {
			return WeaponResourceHolder.AnimControllerStanding(WeaponResourceHolder.AnimControllerType.Regular);
		}
		WeaponResourceHolder.AnimControllerType animType = (WeaponResourceHolder.AnimControllerType)Enum.Parse(typeof(WeaponResourceHolder.AnimControllerType), weaponItem.animType, true);
		return WeaponResourceHolder.AnimControllerStanding(animType);
	}

	public GameObject ProjectileSetPrefab {
		get {
			// Falls back to the Set_AR projectile set when there is no database instance or no
			// database row. Otherwise the row's projectileSet text is parsed case-insensitively.
			if(WeaponDBInstance == null) {
				return WeaponResourceHolder.ProjectileSetPrefabs(WeaponResourceHolder.ProjectileSetTypes.Set_AR);
			}
			WeaponDatabase.WeaponDBItem weaponItem = WeaponDatabase.GetWeaponByID(WeaponDBInstance.externalID);
			if(weaponItem == null) {
				return WeaponResourceHolder.ProjectileSetPrefabs(WeaponResourceHolder.ProjectileSetTypes.Set_AR);
			}
			WeaponResourceHolder.ProjectileSetTypes setType = (WeaponResourceHolder.ProjectileSetTypes)Enum.Parse(typeof(WeaponResourceHolder.ProjectileSetTypes), weaponItem.projectileSet, true);
			return WeaponResourceHolder.ProjectileSetPrefabs(setType);
		}
	}

	public WeaponDatabase.AmmoType ProjTypeOverride() {
		return projTypeOverride;
	}
	
	public WeaponDatabase.AmmoType GetProjectileType(){
		// Undefined and Normal both count as "no override", so the weapon's own ammo type from
		// GetAmmoType is used in those cases.
		if(projTypeOverride != WeaponDatabase.AmmoType.Undefined && projTypeOverride != WeaponDatabase.AmmoType.Normal){
			return projTypeOverride;
		} else {
			return GetAmmoType();
		}	
	}
	
	/// <summary>
	/// Holds special ammo until the next reload: Reload_End resets it to Undefined.
	/// </summary>
	private WeaponDatabase.AmmoType projTypeOverride = WeaponDatabase.AmmoType.Undefined;
	
	public void SetSpecialAmmo(WeaponDatabase.AmmoType newProjectileType) {
		projTypeOverride = newProjectileType;
	}

	public void ReloadWithSpecialAmmo(WeaponDatabase.AmmoType newProjectileType) {
		projTypeOverride = newProjectileType;
		// Loading special ammo always fills the clip to capacity.
		currentClipAmmo = GetClipCapacity(false, true);
		
		// The damage string is only re-parsed when the ammo type actually changes. For HydroShock,
		// the bonus term from the meta constants is appended after a space to the normal damage
		// string. For any other type, the plain string is restored.
		if(prevProjectileType != projTypeOverride) {
			if(projTypeOverride == WeaponDatabase.AmmoType.HydroShock) {
				attackDamageHandler.ParseAttacker(normalAmmoDamageString + " " + MetaConstsManager.metaConsts.hydroShockDamageBonus, WeaponDBInstance);
			} else {
				attackDamageHandler.ParseAttacker(normalAmmoDamageString, WeaponDBInstance);
			}
			attackDamageHandler.ParseConditionStrings();
			prevProjectileType = projTypeOverride;
		}
	}

	public bool forceDisabled = false;
	
	/// <summary>
	/// Reserve ammo. No method here changes it, so it only caps the refill in Reload_End and blocks
	/// automatic reload when it is 0.
	/// </summary>
	private int ammo = 9999999;
	/// <summary>
	/// Seconds until the next shot may be released. It can go negative inside Fire_Update, which is
	/// how missed frames turn into extra shots.
	/// </summary>
	private float fireTimeout;
	
	
	public bool AutomaticReload = false;
	
	private int currentClipAmmo = 0;
	
	/// <summary>
	/// A value above zero replaces the inherited clip capacity, unless the base capacity is asked
	/// for.
	/// </summary>
	public int overrideClipCapacity = -1;
	
	// Weapon State
	private float reloadTimeout;
	
	// Fire State
	private bool				forcedFirePositions;
	private Vector3				forcedLaunchPositon = Vector3.zero;
	
	/// <summary>
	/// Rounds still to release in the current Fire sequence. fireRoundsStart keeps the starting
	/// count for the burst cooldown scaling.
	/// </summary>
	private int fireRounds = 0;
	private int fireRoundsStart = 0;
	/// <summary>
	/// Null means no aim point: the fire transform keeps its current rotation. For a thrown weapon,
	/// CreateProjectile fills in a point ahead.
	/// </summary>
	private Vector3? fireTarget = null;
	private DestroyDelayed		fireDestroyDelayed;
	
	private bool playerWeapon = false;
	
	public void PrepareInitialFire() {
		fireTimeout = 0f;
		forcedFirePositions = false;
	}
	
	/// <summary>
	/// Unlike the parameterless overload, this one leaves fireTimeout unchanged.
	/// </summary>
	public void PrepareInitialFire(Vector3 vFirePos) {
		forcedFirePositions = true;
		forcedLaunchPositon = vFirePos;
	}
	
	/// <summary>
	/// After this call, shots originate from the camera transform instead of the weapon tip.
	/// </summary>
	public void SetFirstPersonFire(Transform camTrans) {
		firstPersonFire = true;
		remoteTransform = camTrans;
	}
	
	private bool firstShot = false;
	private bool fireForceMiss = false;

	/// <summary>
	/// Delay after entering Fire before player-owned weapons release their first shot.
	/// currentFireReadyTime accumulates toward it and resets in Fire_Start and Fire_End.
	/// </summary>
	public float fireReadyTime = 0f;
	public float currentFireReadyTime = 0f;
	
	// muzzle flash is now moderately dynamic
	public bool doMuzzleFlash = true;
	private GameObject muzzleFlashInstance;
	private ProjectileSet projectileSet;

    public int alternateSound = -1;
    public WeaponDatabase.AmmoType prevProjectileType = WeaponDatabase.AmmoType.Normal;
    
	protected override void Start() {
		base.Start ();
		
		if(laserSight) {
			laserSight.enabled = false;
		}
		
		if(WeaponDBInstance != null) {
			// The clip starts full, but only when database data is already assigned.
			currentClipAmmo = GetClipCapacity(false, true);
		}
		
		if(transform.parent != null) {
			// A weapon counts as the player's when its parent object is on the "Player" layer.
			// This selects the player or enemy sound path and the burst timing.
			playerWeapon = transform.parent.gameObject.layer == LayerMask.NameToLayer("Player") ? true : false;
		} else {
			playerWeapon = false;
		}

		RegisterLogicMode((int)WeaponMode.Idle,
			Idle_Start,
			Idle_Update,
			Idle_End);
		RegisterLogicMode((int)WeaponMode.Fire,
			Fire_Start,
			Fire_Update,
			Fire_End,
			Fire_CanChange);
		RegisterLogicMode((int)WeaponMode.Reload,
			Reload_Start,
			Reload_Update,
			Reload_End,
			Reload_CanChange);
		
		// The weapon starts in Idle, so InReadyState and CanFire can pass right away.
		SetLogicMode((int)WeaponMode.Idle);

		if(ProjectileSetPrefab != null) {
			projectileSet = ProjectileSetPrefab.GetComponent<ProjectileSet>();
		}
		
		if(shotAnim == null && shotAnimObject) {
			shotAnim = shotAnimObject.GetComponent<Animation>();
		}

		if(shotAnimObject != null) {
			// Zeroes the shot animation object, then moves every other descendant of this weapon
			// under it. The flattened hierarchy lets the shot or recoil animation move all the
			// weapon's parts together.
			shotAnimObject.transform.position = Vector3.zero;
			shotAnimObject.transform.rotation = Quaternion.identity;

			shotAnimObject.transform.localPosition = Vector3.zero;
			shotAnimObject.transform.localRotation = Quaternion.identity;

			foreach(Transform trans in gameObject.GetComponentsInChildren<Transform>(true)) {
				if(trans != shotAnimObject.transform && trans != transform) {
					trans.parent = shotAnimObject.transform;
				}
			}
		}

		alternateSound = -1;
		
		// A resolved "sound" value n above zero selects alternate shot sound n-1. For example, 3
		// selects soundShotAlternate[2]. Zero or less keeps -1, meaning the normal player sound.
		if(attackDamageHandler!=null){
			int alt = (int) attackDamageHandler.GetResolvedDamage("sound");
			if(alt>0){
				alternateSound = alt-1;
			}
		}
	}

	protected override void Update () {
		base.Update ();
	}

	public bool CheckFireMode(FireMode checkMode) {
		//get from the database manager
		if(WeaponDBInstance!=null){
			// Compares the database fireType integer with the enum value. Without database data,
			// every mode check is false.
			return (WeaponDBInstance.fireType == (int) checkMode);
		}
		return false;
	}

	public bool CheckAmmoType(WeaponDatabase.AmmoType checkAmmoType)
	{		
		if (WeaponDBInstance!=null)
		{
			return (WeaponDBInstance.ammoType == checkAmmoType);
		}
		return false;
	}

	public DualWieldMode GetDualWieldMode() {
		// Maps the dual-wield fire types to how the two guns alternate. No null check is made
		// here, unlike CheckFireMode.
		switch (WeaponDBInstance.fireType) {
		case (int) FireMode.DualWieldAutomatic:
			return DualWieldMode.SimultaneousShots;
		case (int) FireMode.DualWieldSingle:
			return DualWieldMode.AlternateShots;
		default:
			return DualWieldMode.None;
		}
	}

	public string AudioReload() {
		return WeaponDBInstance.soundShotReload;
	} 
	
	public string AudioPlayerShot() {
		// The alternate sound is used only when an index was set in Start and the alternate array
		// is long enough to hold it.
		if(alternateSound>-1 && WeaponDBInstance.soundShotAlternate !=null && WeaponDBInstance.soundShotAlternate.Length>alternateSound){
			return WeaponDBInstance.soundShotAlternate[alternateSound];
		}
		return WeaponDBInstance.soundShotPlayer;
	}
	
	public string AudioEnemyShot() {
		return WeaponDBInstance.soundShotEnemy;
	}
	
	public string AudioShellCasing() {
		return WeaponDBInstance.soundCasing;
	}

	public bool PlayShotAnim() {
		if(shotAnim != null) {
            // With restarting on, each shot rewinds the clip, so rapid fire shows the start of the
            // animation every time.
            if(restartShotAnimOnEachShot) {
                shotAnim.Stop();
                shotAnim.Play(PlayMode.StopAll);
            } else {
                shotAnim.Play();
            }
			return true;
        }
		
		return false;
	}
	
	public float GetFireTimeOutTime() {
		return fireTimeout;
	}

	public void ResetFireTimeOut(float adjuster = 1f) {
		// Example: at 8 bullets per second and an adjuster of 2, the timeout becomes 1/8 × 2 =
		// 0.25 seconds.
		fireTimeout = 1f/GetBulletsPerSecond() * adjuster;
	}
	
	public bool FireMultiple(Vector3? target, int shots) {
		if(!CanFire()) { return false; }

		// In Burst mode the requested count is ignored and burstCount is used. The count is always
		// capped at the rounds left in the clip.
		if(CheckFireMode(FireMode.Burst)) {
			shots = WeaponDBInstance.burstCount;
		}
		
		fireRounds = Mathf.Min(shots, currentClipAmmo);
		
		fireRoundsStart = fireRounds;
		
		fireTarget = target;
		
		fireForceMiss = false;
		
		SetLogicMode((int)WeaponMode.Fire);
		return true;
	}
	
	/// <summary>
	/// No fire-mode check is made, so any weapon can fire this single round. A force miss is
	/// applied in CreateProjectile.
	/// </summary>
	public bool FireSingleForceMiss(Vector3? target, bool forceMiss = true) {
		if(!CanFire()) { return false; }
		
		fireRounds = Mathf.Min(1, currentClipAmmo);
		fireRoundsStart = fireRounds;
		
		fireTarget = target;
		
		fireForceMiss = forceMiss;
		
		SetLogicMode((int)WeaponMode.Fire);
		return true;
	}
	
	public bool FireSingle(Vector3? target) {
		// Only single-shot modes are accepted. fireRounds is set to 1 without the clip cap, since
		// CanFire already guarantees a nonzero clip.
		if(!CheckFireMode(FireMode.Single) && !CheckFireMode(FireMode.DualWieldSingle)) { return false; }
		if(!CanFire()) { return false; }
		
		fireRounds = 1;
		fireRoundsStart = fireRounds;
		
		fireTarget = target;
		
		fireForceMiss = false;
		
		SetLogicMode((int)WeaponMode.Fire);
		return true;
	}

	public bool FireBurst(Vector3? target) {
		
		int numShots = WeaponDBInstance.burstCount;
		return FireBurst (numShots, target);
	}
	
	public bool FireBurst(int amount, Vector3? target) {
		if(!CheckFireMode(FireMode.Burst)) { return false; }
		if(!CanFire()) { return false; }
		
		fireRounds = Mathf.Min(amount, currentClipAmmo);
		fireRoundsStart = fireRounds;
		
		fireTarget = target;
		fireForceMiss = false;
		SetLogicMode((int)WeaponMode.Fire);
		return true;
	}
	
	public bool FireAutomatic(Vector3? target) {
		if(!CheckFireMode(FireMode.Automatic) && !CheckFireMode(FireMode.DualWieldAutomatic)) { return false; }
		if(!CanFire()) { return false; }
		
		// Automatic fire is queued for the whole clip and continues until StopFire, an empty clip,
		// or another mode change.
		fireRounds = currentClipAmmo;
		fireRoundsStart = fireRounds;
		
		fireTarget = target;
		fireForceMiss = false;
		SetLogicMode((int)WeaponMode.Fire);
		return true;
	}

	
	public void StopFire(bool forceHideMuzzleFlash = true) {
		// Idle is requested only while firing, so a reload in progress is not cut short.
		if(GetLogicMode() == (int)WeaponMode.Fire) {
			SetLogicMode((int)WeaponMode.Idle);
		}
		
		if(forceHideMuzzleFlash) { ForceHideMuzzleFlash(); }
		
		// Also ends any looping enemy shot sound.
		EnemyFireReallyEnd();
	}
	
	public void Reload(float reloadTime = 0f) {
		reloadTimeout = reloadTime;
		SetLogicMode((int)WeaponMode.Reload);
	}
	
	public bool IsReloading() {
		if(GetLogicMode() == (int)WeaponMode.Reload) { return true; }
		
		// This reports a pending reload time even outside Reload mode.
		return reloadTimeout > 0f;
	}
	
	public void UpdateTarget(Vector3 target) {		
		fireTarget = (Vector3?) target;
	}
	
	private void Idle_Start(int PrevMode) {
	}
	
	private void Idle_Update() {		
		// The cooldown keeps running down between fire sequences, so quick re-triggers still
		// respect the shot rate.
		fireTimeout = Mathf.Max(0f, fireTimeout-Time.deltaTime);
	}
	
	private void Idle_End(int NextMode) {
	}
	
	private void Fire_Start(int PrevMode) {
		// Arms Audio_OnFire so the start sounds are posted once per fire sequence.
		firstShot = true;
		
		currentFireReadyTime = 0f;
	}
	
	private void Fire_Update() {
		// On an empty clip: go to Reload only if automatic reload is on and reserve remains,
		// otherwise go to Idle.
		if(currentClipAmmo == 0) {
			if(ammo == 0 || !AutomaticReload) {
				SetLogicMode((int)WeaponMode.Idle);
			} else {
				SetLogicMode((int)WeaponMode.Reload);
			}
			
			return;
		}
		
		currentFireReadyTime += Time.deltaTime;
		// Player-owned weapons wait out fireReadyTime before the first shot. Enemy weapons fire
		// immediately.
		if(ownerType == OwnerType.PlayerUI || ownerType == OwnerType.PlayerAI || ownerType == OwnerType.PlayerHuman)
		{
			if(currentFireReadyTime<fireReadyTime)
			{
				return;
			}	
		}
		
				
		fireTimeout -= Time.deltaTime;
		
		int shotsToFire = 0;
		float secondsPerShot = 1f/GetBulletsPerSecond();
		if(fireTimeout <= 0f) {
			//do the actual firing here..
			if(ownerType == OwnerType.PlayerUI || ownerType == OwnerType.PlayerAI || ownerType == OwnerType.PlayerHuman) {
				// Shots owed this frame are 1 plus whole extra periods overdue. Example: at 10 per
				// second (0.1 s each) with fireTimeout at -0.25, shotsToFire = (int)3.5 = 3, then
				// capped by the clip and by fireRounds.
				shotsToFire = (int)(1f+Mathf.Abs((fireTimeout/(secondsPerShot))));
				shotsToFire = Mathf.Min(shotsToFire, currentClipAmmo);
				shotsToFire = Mathf.Min(shotsToFire, fireRounds);
				
				// The damage handling is told how many shots this release stands for.
				multiShotMultiplier = shotsToFire;

				if(!IsCraftWeapon()) {
					MetaAbilityManager.Instance.FlashCard(abilityCardExternalID);
				}
			} else
			{
				//can't do multi-shot for this stuff.
				shotsToFire = 1;
			}
			
			Transform fireTransform = weaponTipLocator;
			Vector3 firePosition = Vector3.zero;
			Quaternion fireQRotation = Quaternion.identity;
			
			
			
			// The base rotation always comes from the weapon tip, even when the position comes
			// from the remote transform.
			fireQRotation = fireTransform.rotation;
			if(forcedFirePositions) {
				firePosition = forcedLaunchPositon;
			}
			else if(transitionFire || firstPersonFire) {
				fireTransform = remoteTransform;
				firePosition = remoteTransform.position;
			}
			else {
				firePosition = fireTransform.position;
			}
			
			
			if(fireTarget != null) {
				// LookAt turns the fire transform itself, so the weapon tip or camera stays aimed
				// at the target after the shot.
				fireTransform.LookAt((Vector3)fireTarget);
				if(HUD_DebugOptions.Instance.debugProjectiles) {
					for(float f = 0f; f < 0.5f; f += 0.05f) {
						Debug.DrawLine(fireTransform.position + Vector3.up * f, ((Vector3)fireTarget) + Vector3.up * f, Color.grey);
					}
				}
			}
			
			if(ownerType == OwnerType.PlayerHuman || ownerType == OwnerType.PlayerAI)
			{
				// Player projectiles spawn one unit ahead along the aim direction.
				firePosition+= fireTransform.forward;
			}
			
			// Maps the database spread value to the cone radius. A spread of 45 gives a radius of
			// 1.
			float maxSpread = WeaponDBInstance.spread / 45f;			
			
			Vector3 dumbassHook = new Vector3(0f, 0f, 0f);
			
			for(int shotIterate = 0; shotIterate < WeaponDBInstance.blastCount; shotIterate++) {
				// large number of pellets

				if(WeaponDBInstance.blastCount > 1) {
					float theta = 0f;
					// blastCount is above 1 here, so the divisor is never zero. Example: 5
					// pellets, spread 45. Pellet 2 gets radiusAlpha 0.5, radius 0.5 and theta π,
					// giving an offset of (-0.5, 0, 0). The vertical component is halved, making
					// the ring an ellipse.
					float radiusAlpha = (float)shotIterate/((float)WeaponDBInstance.blastCount-1);
					
					float radius = Mathf.Lerp(0, maxSpread, radiusAlpha);
					theta = radiusAlpha * Mathf.PI * 2.0f;
					Vector3 multiConeOffset = new Vector3(Mathf.Cos(theta), Mathf.Sin(theta)/2f, 0f)*radius;
					
					if(shotIterate == 0) {
						multiConeOffset.Set(0f, 0f, 0f);
					} 

					// Rotated by fireQRotation as it stands. After the first pellet, that is the
					// rotation set by the previous pellet.
					multiConeOffset = fireQRotation * multiConeOffset;

					// ok, first one is the center shot not on the pseudo-circumference
					if(shotIterate == 0) {
						// Pellet 0 is the centre shot along the forward vector. Its direction is
						// kept in dumbassHook so each later offset is added to it.
						multiConeOffset += fireTransform.forward;
						
						dumbassHook = multiConeOffset;
					} else {
						
						multiConeOffset += dumbassHook;
					}
					
					
					fireQRotation = Quaternion.LookRotation(multiConeOffset);
				} else {
					float ranFD = randomFireDirection;
					if(transitionFire) { ranFD = 0f; }
					
					// A single pellet gets a random x and y tilt of up to ±randomFireDirection
					// around a forward z of 1. For example, 0.005 allows about 0.3 degrees.
					// Transition shots fly straight.
					Vector3 fireOffset = new Vector3(UnityEngine.Random.Range(-ranFD, ranFD), UnityEngine.Random.Range(-ranFD,ranFD), 1f);					
					
					fireQRotation = fireTransform.rotation;
					fireOffset =  fireQRotation * fireOffset;		//vec mul crosses each of the vector axes with appropriate components to apply
					
					fireQRotation = Quaternion.LookRotation(fireOffset);
				}
				
				// PlayerUI owners spawn no projectiles; they only play the fire audio.
				if(ownerType != OwnerType.PlayerUI) {					
					
					
					// get whether the ammo type is a +special override and override the weapons AmmoType from the DB				
					WeaponDatabase.AmmoType curAmmoType = GetProjectileType();                       
					if (attackDamageHandler != null) {
						// A resolved "ammotype" value above zero is cast straight to an ammo type
						// and beats both the override and the weapon's own type.
						float ammoOverride = attackDamageHandler.GetResolvedDamage("ammotype");
						
						if (ammoOverride > 0) {
							curAmmoType = (WeaponDatabase.AmmoType) (int) ammoOverride;
						} 
					}
						
					
					
					
					GameObject projectileGO = CreateProjectile(firePosition, fireQRotation, shotIterate, curAmmoType);
					
					if(projectileGO)
					{
						if(projectileGO.GetComponent<Projectile>() != null)
						{
							projectileGO.GetComponent<Projectile>().attackDamageHandler = this.attackDamageHandler;
						}
						
						// Audio is attempted once per release, on the centre pellet. RPG shots
						// pass the projectile so the enemy sound can follow it.
						if(shotIterate == 0) {
							if ( CheckAmmoType(WeaponDatabase.AmmoType.RPG)){
								// only the Rocket fire sound is positional, otherwise the weapon itself takes responsibility
								Audio_OnFire(projectileGO);
							} else {
							
								Audio_OnFire(null);
}

						}
						
						// Transition shots hide the renderers on the projectile's direct children
						// and disable its trails. Normal shots re-enable both, because pooled
						// instances may still carry the hidden state.
						if(transitionFire) {
							foreach(Transform trans in projectileGO.transform) {
								if(trans.gameObject) {
									Renderer pgr = trans.gameObject.GetComponent<Renderer>();
									if(pgr) {
										pgr.enabled = false;
									}
								}
							}
						}
						else {
							foreach(Transform trans in projectileGO.transform) {
								if(trans.gameObject) {
									Renderer pgr = trans.gameObject.GetComponent<Renderer>();
									if(pgr) {
										pgr.enabled = true;
									}
								}
							}
						}
						
						Trail[] trails = projectileGO.GetComponentsInChildren<Trail>();
						foreach(Trail trail in trails) {
							trail.enabled = !transitionFire;
						}
						if (attackDamageHandler != null) {
							// shotnum advances once per spawned pellet, not once per trigger pull.
							attackDamageHandler.UpdateConditions(shotnum++);
						}

					}
				} else {
					Audio_OnFire(null);
				}
				
			}
			
			if(onFireEvent != null) {
				onFireEvent(shotsToFire);
			}
			
			// isThrown reflects the last pellet spawned by CreateProjectile, so thrown weapons are
			// left out of these stats.
			if(ownerType == OwnerType.PlayerHuman && !isThrown)
			{
				WeaponStatManager.RegisterShotFired(StatIndex, shotsToFire);
				// Projectile stats count every pellet: blastCount × shotsToFire.
				WeaponStatManager.RegisterProjectilesFired(StatIndex, WeaponDBInstance.blastCount*shotsToFire);
			}
			
			
			if(transitionFire != true) {
				DoMuzzleFlash();
			}
			
			if(isCraftWeapon && ownerType == OwnerType.PlayerHuman) {
				// A human-held craft weapon refills its clip while an InfiniteAmmo counter is
				// active. Otherwise the clip is first capped to the current capacity, then
				// debited.
				float infiniteAmmoCounter = MetaAbilityManager.Instance.ModifyStat(0f, "InfiniteAmmo", true);
				if(infiniteAmmoCounter > 0f) {
					currentClipAmmo = GetClipCapacity(false, true);
				}
				else {
					currentClipAmmo = Mathf.Min(GetClipCapacity(false, true), currentClipAmmo) - shotsToFire;
				}
				
			}
			else {
				currentClipAmmo -= shotsToFire;
			}
			
			
			// The overdue time is repaid. Continuing the example above: -0.25 + 0.1 × 3 = 0.05
			// seconds until the next shot.
			fireTimeout += (secondsPerShot)*shotsToFire;
			
			// A player burst of more than one round halves each gap within the burst. When the
			// burst ends, the timeout is multiplied by the starting round count. Example: 3 rounds
			// at 0.1 s gives 0.05 s between shots, then a cooldown of about 0.05 × 3.
			if(playerWeapon && CheckFireMode(FireMode.Burst) && fireRoundsStart>1) {
				fireTimeout*=0.5f;
			}
			
			fireRounds -= shotsToFire;
			// The caps above keep shotsToFire at or below fireRounds, so the count lands on 0
			// exactly.
			if(fireRounds == 0) {
				SetLogicMode((int)WeaponMode.Idle);
				
				if(playerWeapon && CheckFireMode(FireMode.Burst) && fireRoundsStart>1) {
					fireTimeout*=fireRoundsStart;
				}
			}
		}
	}
	
	public float randomFireSoundOffset = 0.01f;
	
	private void Fire_End(int NextMode) {
		// Looping player sounds for burst and automatic modes are stopped only if one was started.
		// Weapon index 1 in dual-wield automatic is skipped, since it never starts its own loop.
		if(CheckFireMode(FireMode.Burst) || CheckFireMode(FireMode.Automatic) || CheckFireMode(FireMode.DualWieldAutomatic)) {		
			if(playerWeapon) {	
				if(weaponIndex != 1 || !CheckFireMode(FireMode.DualWieldAutomatic)) {
					string playerShotSound = AudioPlayerShot();
					if(playerShotSound != string.Empty && shotSoundActive) {
						Fabric.EventManager.Instance.PostEvent(playerShotSound, Fabric.EventAction.StopSound, gameObject);
					}
				}
			}
		} else if(!playerWeapon) {
			// For enemy single-shot weapons, the latch is cleared after every sequence. Looping
			// enemy modes keep it until EnemyFireReallyEnd.
			enemyAudioStarted = false;
		}

		if(playerWeapon) {
            string shellCasingEvent = AudioShellCasing();
            if(shellCasingEvent != string.Empty) {
                Fabric.EventManager.Instance.PostEvent(shellCasingEvent, Fabric.EventAction.StopSound, gameObject);
            }
        }
		
		if(fireDestroyDelayed) {
			// Keeps the muzzle flash for 0.1 s more instead of the 10 s set for non-single modes.
			fireDestroyDelayed.ForceTime(0.1f);
		}
		
		currentFireReadyTime = 0f;
		
		shotSoundActive = false;
	}
	
	/// <summary>
	/// Same stop logic as Fire_End, without touching the shell casing, the muzzle flash or the
	/// mode.
	/// </summary>
	public void CheckStopFireSounds() {
		
		if(CheckFireMode(FireMode.Burst) || CheckFireMode(FireMode.Automatic) || CheckFireMode(FireMode.DualWieldAutomatic)) {		
			if(playerWeapon) {	
				if(weaponIndex != 1 || !CheckFireMode(FireMode.DualWieldAutomatic)) {
					string playerShotSound = AudioPlayerShot();
					if(playerShotSound != string.Empty && shotSoundActive) {
						Fabric.EventManager.Instance.PostEvent(playerShotSound, Fabric.EventAction.StopSound, gameObject);
					}
				}
			}
		}
		
		shotSoundActive = false;
	}
	
	/// <summary>
	/// Ends a looping enemy shot sound started by Audio_OnFire. It does nothing if none is latched.
	/// </summary>
	public void EnemyFireReallyEnd() {
		if(enemyAudioStarted) {
			if(CheckFireMode(FireMode.Burst) || CheckFireMode(FireMode.Automatic) || CheckFireMode(FireMode.DualWieldAutomatic)) {
				string enemyShotSound = AudioEnemyShot();
				if(enemyShotSound != string.Empty) {
					Fabric.EventManager.Instance.PostEvent(enemyShotSound, Fabric.EventAction.StopSound, gameObject);
				}
			}
		
			enemyAudioStarted = false;
		}
	}
		
	private void ForceHideMuzzleFlash() {
		if(fireDestroyDelayed) {
			fireDestroyDelayed.ForceTimeout();
		}
	}
	
	private void Audio_OnFire(GameObject attachAudioProjectile) {
    	// firstShot limits audio to the first call of a sequence. For enemies in non-automatic
    	// modes, firstShot is re-armed so every release posts the sound again.
    	if(firstShot) {
			firstShot = false;
			
			if(playerWeapon) {
				// In dual-wield automatic mode, only the weapon whose index is not 1 plays the
				// shot and casing sounds, so the pair posts one set.
				if(weaponIndex != 1 || !CheckFireMode(FireMode.DualWieldAutomatic)) {
					string playerShotSound = AudioPlayerShot();
				    if(playerShotSound != string.Empty) {
					    Fabric.EventManager.Instance.PostEvent(playerShotSound, gameObject);
				        shotSoundActive = true;
				    }
				    
				    string shellCasingEvent = AudioShellCasing();
				    if(shellCasingEvent != string.Empty) {
					    Fabric.EventManager.Instance.PostEvent(shellCasingEvent, gameObject);
				    }
				}
			} else {
				if(!enemyAudioStarted) {
					string enemyShotSound = AudioEnemyShot();
				    if(enemyShotSound != string.Empty) {
					    // When a projectile is given, the enemy sound is posted on it and recorded
					    // as its flight audio, so the sound travels with the projectile.
					    if(attachAudioProjectile != null) {
					    	Fabric.EventManager.Instance.PostEvent(enemyShotSound, attachAudioProjectile);
					    	Projectile audioProj = attachAudioProjectile.GetComponent<Projectile>();
					    	if(audioProj != null) {
					    		audioProj.audioFlight = enemyShotSound;
					    	}
					    } else {
						    Fabric.EventManager.Instance.PostEvent(enemyShotSound, this.gameObject);
					    }
				    }
				    
				    // Automatic enemy sounds loop. The latch stops later sequences from posting
				    // them again until EnemyFireReallyEnd clears it.
				    if(CheckFireMode(FireMode.Automatic) || CheckFireMode(FireMode.DualWieldAutomatic)) {
				    	enemyAudioStarted = true;
				    } else {
				    	firstShot = true;
				    }
				}
			}
    	}
    }
	
	private GameObject CreateProjectile(Vector3 position, Quaternion qRot, int blastIndex, WeaponDatabase.AmmoType projectileType = WeaponDatabase.AmmoType.Normal) {
		GameObject projInst = null;
		
		if(projectileSet != null) {
			// The prefab depends on both owner type and ammo type. This returns null when there is
			// no set or no prefab.
			GameObject projPrefab = projectileSet.GetProjectilePrefab(ownerType, projectileType);
			
			if(projPrefab != null) {						
				SplashDamage sd = projPrefab.GetComponent<SplashDamage>();
				// The owner type is written to the prefab's SplashDamage component before the
				// pooled instantiate.
				if(sd != null) {
					sd.ownerType = this.ownerType;
				}
				
				projInst = SceneManager.ObjectPools.Instantiate(projPrefab, position, qRot);
			}
		}
		
		if(projInst) {
			Projectile projectile = projInst.GetComponent<Projectile>();
			if(projectile) {
				projectile.OnFire(this);
				projectile.blastIndex = blastIndex;
			}
			
			if(fireForceMiss) {
				projInst.layer &= 0xFFF7; //remove player layer
			}
			
			WeaponThrown thrownWpn = projInst.GetComponent<WeaponThrown>();
			if(thrownWpn) {
				// A thrown projectile with no target aims 10 units ahead along this weapon's
				// forward from the spawn point. fireTarget is kept for the following pellets. Its
				// own damage is zeroed, and damage goes through the shared attack handler instead.
				if(fireTarget == null) { fireTarget = position + transform.forward * 10f; } 
				thrownWpn.SetTargetPos((Vector3)fireTarget); // this is where the grenade will land
				thrownWpn.damage = 0f;
				thrownWpn.blastIndex = blastIndex;
				thrownWpn.attackDamageHandler = attackDamageHandler;
				isThrown = true;
			} else 
			{
				//has no thrown object so should not register shot hit event
				isThrown = false;
			}

			Weapon weapon = projInst.GetComponent<Weapon>();
			if(weapon) {
				// A projectile that is itself a Weapon inherits this weapon's attack source and
				// owner type.
				weapon.attackSource = attackSource;
				weapon.ownerType = ownerType;
			}
			
			
		}
		
		return projInst;
	}
	
	public void OnDestroy() {
		if(WeaponDBInstance!=null){
			// Only modes that post looping or positional sounds need them stopped. Fabric must
			// still be initialised, since the weapon can be destroyed during shutdown.
			if(CheckFireMode(FireMode.Burst) || CheckFireMode(FireMode.Automatic) || CheckFireMode(FireMode.DualWieldAutomatic) || CheckAmmoType(WeaponDatabase.AmmoType.RPG)) {
				if(Fabric.EventManager.IsInitialised())
				{
					if(playerWeapon) {
						string playerShotSound = AudioPlayerShot();
					    if(playerShotSound != string.Empty) {
						    Fabric.EventManager.Instance.PostEvent(playerShotSound, Fabric.EventAction.StopSoundAndDestroy, gameObject);
					    }
					    
					    string shellCasingEvent = AudioShellCasing();
					    if(shellCasingEvent != string.Empty) {
					    	Fabric.EventManager.Instance.PostEvent(shellCasingEvent, Fabric.EventAction.StopSoundAndDestroy, gameObject);
					    }
					} else {
					    string enemyShotSound = AudioEnemyShot();
					    if(enemyShotSound != string.Empty) {
						    Fabric.EventManager.Instance.PostEvent(enemyShotSound, Fabric.EventAction.StopSoundAndDestroy, gameObject);
					    }
					}
				}
			}
		}
	}

	public void IncrementClipAmmo(int incrementAmount = 1) {
		// Example: capacity 30, clip 29, increment 5 gives 30. A negative increment stops at 0.
		currentClipAmmo = Mathf.Clamp(currentClipAmmo + incrementAmount, 0, GetClipCapacity(false, true));
	}
	
	public void ForceFullReload() {
		currentClipAmmo = GetClipCapacity(false, true);
	}
	
	
	private bool Fire_CanChange(int ToMode) {
		// The Fire mode refuses a change to Fire, so a new Fire* call cannot restart a sequence in
		// progress.
		if(ToMode == (int)WeaponMode.Fire) {
			return false;
		}
		
		return true;
	}
	
	private void Reload_Start(int PrevMode) {
		// Reloading clears any pending shot delay, so the first shot after a reload is not held
		// back.
		fireTimeout = 0f;
		ammoVisible = false;
	}
	
	private void Reload_Update() {
		reloadTimeout = Mathf.Max(0f, reloadTimeout-Time.deltaTime);
		if(reloadTimeout == 0f) {
			SetLogicMode((int)WeaponMode.Idle);
		}
	}
	
	private void Reload_End(int NextMode) {
		// Tops the clip up from reserve. Example: capacity 30, clip 12 gives 18 more, capped by
		// reserve. Any special ammo override ends here.
		int amountNeeded = GetClipCapacity(false, true)-currentClipAmmo;
		amountNeeded = Mathf.Min(amountNeeded, ammo);
		
		projTypeOverride = WeaponDatabase.AmmoType.Undefined;
		currentClipAmmo += amountNeeded;
	}
	
	private bool Reload_CanChange(int ToMode) {
		// Reload mode can only be left once its timer reaches 0.
		return reloadTimeout == 0f;
	}

	public float GetBulletsPerSecond() {
		return WeaponDBInstance.bulletsPerSecond;
	}
	
	public int GetCurrentClipAmmo() {
		return currentClipAmmo;
	}
	
	public void SetCurrentClipAmmo(int Ammo){
		currentClipAmmo = Ammo;
	}
	
	public bool InReadyState() {
		if(forceDisabled) { return false; }
		
		int mode = GetLogicMode();
		// A mode value of -1 also counts as ready.
		return mode == (int)WeaponMode.Idle || mode == -1;
	}
	
	public bool CanFire() {
		if(!InReadyState()) { return false; }
		if(currentClipAmmo == 0) { return false; }
		
		return true;
	}
	
	public override int GetClipCapacity(bool bBaseCapacity = false, bool flashCard = true) {
		// Passing bBaseCapacity bypasses the override and always asks the base class.
		if(overrideClipCapacity>0 && !bBaseCapacity){
			return overrideClipCapacity;
		}
		return base.GetClipCapacity(bBaseCapacity, flashCard);
	}

	//currently auto called by the projectile weapon shot logic because it's a simple 3d burst.
	public void DoMuzzleFlash() {
		if(!doMuzzleFlash) { return; }
		
		GameObject prefab = projectileSet.GetMuzzleFlash(IsCraftWeapon());
		
		// The flash object is created once and reused. Its DestroyDelayed component only
		// deactivates it on timeout and never destroys it. All its parts take the layer of the
		// weapon's parent so they render with that owner.
		if(!muzzleFlashInstance && prefab != null) {
			GameObject projObj = (GameObject)Instantiate(prefab);
			if(projObj) {
				fireDestroyDelayed = projObj.AddComponent<DestroyDelayed>();
				muzzleFlashInstance = projObj;
				
				fireDestroyDelayed.delay = 0.1f;
				
				Transform[] transforms = projObj.GetComponentsInChildren<Transform>(true);
				int parentLayer = transform.parent.gameObject.layer;
				foreach(Transform t in transforms) {
					t.gameObject.layer = parentLayer;
				}
			}
		}
		
		if(muzzleFlashInstance) {
			Transform launchPos;
			
			if(weaponTipLocator) {
				launchPos = weaponTipLocator;
			} else {
				launchPos = transform;
			}
				
			muzzleFlashInstance.name = prefab.name;
			muzzleFlashInstance.transform.position = launchPos.position;
			muzzleFlashInstance.transform.rotation = launchPos.rotation;
			
			// Parented under the shot animation object when there is one, so the flash moves with
			// the recoil.
			if(shotAnimObject != null) {
				muzzleFlashInstance.transform.parent = shotAnimObject.transform;
			} else {
				muzzleFlashInstance.transform.parent = transform;
			}
			
			muzzleFlashInstance.SetActive(true);
			fireDestroyDelayed = muzzleFlashInstance.GetComponent<DestroyDelayed>();
			
			// Single-shot modes show the flash for 0.1 s. Other modes hold it for 10 s until
			// Fire_End or ForceHideMuzzleFlash shortens it.
			if(CheckFireMode(FireMode.Single) || CheckFireMode(FireMode.DualWieldSingle)) {
				fireDestroyDelayed.delay = 0.1f;
				fireDestroyDelayed.destroyOnTimeout = false;
			} else {
				fireDestroyDelayed.delay = 10f;
				fireDestroyDelayed.destroyOnTimeout = false;
			}
			
			// Runs the pool start hook on every recycleable component, restarting the flash effect
			// on each reuse.
			ObjectPoolManager.ObjectPool.InvokeInterface(muzzleFlashInstance, delegate(IPoolRecycleable iface) {
				iface.PoolObject_Start();
			});
		}
	}
	
}

/*
 * Drives a vehicle turret: it finds the mount, gun and muzzle transforms by name and moves up to
 * two enemy weapons onto the gun with their renderers hidden. Each late update then turns the
 * mount in yaw and the gun in pitch toward a stored target point plus an inaccuracy offset. The
 * offset sweeps across as the clip empties, and the weapons fire whenever they can while the
 * animator is in an idle state; an empty clip picks a new sweep and starts a reload. PostWeaponAdd
 * has to run before LateUpdateFromBrain, since the update dereferences the gun transform and the
 * projectiles it sets up.
 */
using System;
using ZALVATIA;
using UnityEngine;

public class AIAction_VehicleTurret : AIAction
{
	protected Transform turretMountObj;

	protected Transform turretGunObj;

	protected Transform turretMuzzleObj;

	protected Transform turretMuzzleObj2;

	protected bool useMuzzle2;

	/// <summary>
	/// Armed after a shot; when it counts down to zero the weapons are moved to the other muzzle.
	/// </summary>
	private float switchMuzzleTimer;

	/// <summary>
	/// Smoothed fraction of the clip spent since the current sweep began, kept between 0 and 1.
	/// </summary>
	protected float normalisedSweep;

	protected float aimPitchNorm;

	protected float aimDirNorm;

	public string turretMountName = "APC_Turret_Mount";

	public string turretGunName = "APC_Turret_Gun";

	public string turretMuzzleName = "APC_Turret_Gun_Muzzle";

	/// <summary>
	/// Muzzle alternation only happens when both muzzle transforms are found.
	/// </summary>
	public string turretMuzzleName2 = string.Empty;

	public bool headShot = true;

	public bool camTrack = true;

	public float sweepMin = 0.1f;

	public float sweepMax = 0.5f;

	/// <summary>
	/// Snapshot of a player position, refreshed in LateInit and after each shot rather than every
	/// frame.
	/// </summary>
	private Vector3 vFireAtPos = Vector3.zero;

	protected Vector3 vCurrentAim = Vector3.zero;

	public float aimInterpRate = 0.1f;

	/// <summary>
	/// A value of -1 mounts both weapons on the gun. Any other value mounts only that index and
	/// also picks whose clip drives the sweep.
	/// </summary>
	public int assignWeaponIndex = -1;

	/// <summary>
	/// Both slots point to the same gun transform.
	/// </summary>
	protected GameObject[] gunParents = new GameObject[2];

	protected WeaponProjectile[] weaponProjectile = new WeaponProjectile[2];

	/// <summary>
	/// Set when a weapon fires and cleared when a new sweep is chosen, so the offset stays frozen
	/// from an empty clip until the first shot after reloading.
	/// </summary>
	protected bool okToReAim = true;

	/// <summary>
	/// Offset added to vFireAtPos; UpdateAiming lerps it from vAimInnaccuracyStart to
	/// vAimInnaccuracyTarget.
	/// </summary>
	protected Vector3 vAimInnaccuracy = Vector3.zero;

	protected Vector3 vAimInnaccuracyTarget = Vector3.zero;

	protected Vector3 vAimInnaccuracyStart = Vector3.zero;

	/// <summary>
	/// Flips between 1 and -1 on each new sweep, so the swapped-axis part of successive targets
	/// alternates sign.
	/// </summary>
	protected float sweepDir = 1f;

	public float aimRatePitch = 3f;

	public float aimRateDir = 3f;

		public override void InitialiseAction()
		{
			base.InitialiseAction();
		}

		/// <summary>
		/// Returns early if the controller already holds a second weapon. Otherwise it creates one
		/// from the card's secondaryWeaponID, but only when that ID is non-zero.
		/// </summary>
		private void CheckForSecondWeapon()
		{
			if (this.ownerBrain.ownerEnemyController.weapon != null && this.ownerBrain.ownerEnemyController.weapon.Length > 1 && this.ownerBrain.ownerEnemyController.weapon[1] != null)
			{
				return;
			}
			WeaponDatabase.WeaponInstance weaponInstance = null;
			int secondaryWeaponID = this.ownerBrain.enemyCard.secondaryWeaponID;
			if (secondaryWeaponID != 0)
			{
				weaponInstance = WeaponDatabase.CreateWeaponInstance(secondaryWeaponID);
				GameObject gameObject = MonoSingletonAuto<WeaponManager>.Instance.CreateWeapon(weaponInstance, Weapon.OwnerType.Enemy, this.ownerBrain.ownerChar.GetCharacterTypeMask());
				if (gameObject != null)
				{
					this.ownerBrain.ownerEnemyController.SetWeapon2(gameObject.transform);
				}
			}
		}

		public override void PostWeaponAdd()
		{
			this.InitialiseTurret();
			this.CheckForSecondWeapon();
			// Index 0 gets DPSMin and index 1 gets DPSMax.
			float[] array = new float[]
			{
				this.ownerBrain.enemyCard.DPSMin,
				this.ownerBrain.enemyCard.DPSMax
			};
			this.gunParents[0] = this.turretGunObj.gameObject;
			this.gunParents[1] = this.turretGunObj.gameObject;
			this.weaponProjectile[0] = null;
			this.weaponProjectile[1] = null;
			// DPS is set for each weapon that is present. The mounting steps run for both weapons
			// when assignWeaponIndex is -1, and only for that index otherwise.
			for (int i = 0; i < 2; i++)
			{
				if (this.ownerBrain.ownerEnemyController.weapon[i] != null && this.gunParents[i] != null)
				{
					EnemyManager.SetWeaponDPS(this.ownerBrain.ownerEnemyController.weapon[i].gameObject, array[i], this.ownerBrain.enemyCard.damageWeaponString);
					if (this.assignWeaponIndex == -1 || this.assignWeaponIndex == i)
					{
						this.ownerBrain.ownerEnemyController.weapon[i].parent = this.gunParents[i].transform;
						Vector3 zero = Vector3.zero;
						// Rotation is reset so the weapon's axes line up with its new parent,
						// which the tip offset below relies on.
						this.ownerBrain.ownerEnemyController.weapon[i].transform.localRotation = Quaternion.identity;
						this.weaponProjectile[i] = this.ownerBrain.ownerEnemyController.weaponProjectile[i];
						if (this.turretMuzzleObj != null && this.weaponProjectile[i] != null)
						{
							// Places the weapon so its tip locator lands on the muzzle: a muzzle
							// at (0,0,2) and a tip at (0,0,0.5) give a weapon position of
							// (0,0,1.5).
							zero = this.turretMuzzleObj.localPosition - this.weaponProjectile[i].weaponTipLocator.localPosition;
						}
						this.ownerBrain.ownerEnemyController.weapon[i].transform.localPosition = zero;
						if (this.weaponProjectile[i] != null)
						{
							Renderer[] componentsInChildren = this.weaponProjectile[i].gameObject.GetComponentsInChildren<Renderer>();
							foreach (Renderer renderer in componentsInChildren)
							{
								renderer.enabled = false;
							}
						}
					}
				}
			}
			// Random horizontal start offset. During the first clip both sweep end points are
			// zero, so UpdateAiming replaces this offset with zero on its first run.
			this.vAimInnaccuracy = UnityEngine.Random.insideUnitSphere;
			this.vAimInnaccuracy.y = 0f;
			this.RegisterWeaponFireCallbacks();
		}

		/// <summary>
		/// turretGunName must match a child, because its transform is dereferenced here and in
		/// PostWeaponAdd. The other lookups are checked for null before use.
		/// </summary>
		private void InitialiseTurret()
		{
			this.turretMountObj = Helper.FindInChildren(this.ownerBrain.transform, this.turretMountName);
			this.turretGunObj = Helper.FindInChildren(this.ownerBrain.transform, this.turretGunName);
			this.turretMuzzleObj = Helper.FindInChildren(this.ownerBrain.transform, this.turretMuzzleName);
			this.turretMuzzleObj2 = Helper.FindInChildren(this.ownerBrain.transform, this.turretMuzzleName2);
			this.vCurrentAim = this.turretGunObj.transform.forward;
			if (this.turretMountObj != null)
			{
				this.turretMountObj.gameObject.SetActive(true);
			}
		}

		public override void LateInit()
		{
			this.GetFireAtPosition();
		}

		private void GetFireAtPosition()
		{
			if (this.headShot)
			{
				this.vFireAtPos = AIBrainManager.vPlayerPos_Target;
			}
			else
			{
				this.vFireAtPos = AIBrainManager.vPlayerPos_Base;
			}
		}

		/// <summary>
		/// Weight is 0 once the owner is dead and 99999 otherwise.
		/// </summary>
		protected override int EvaluateWeight()
		{
			if (this.ownerBrain.ownerChar.IsDead())
			{
				return 0;
			}
			return 99999;
		}

		public override void LateUpdateFromBrain()
		{
			if (this.ownerBrain.ownerChar.IsDead())
			{
				return;
			}
			// The offset is updated and the transforms turned before firing, so shots this frame
			// use this frame's orientation.
			this.UpdateAiming();
			this.UpdateAimAt();
			// Firing only happens in one of the two idle states; tracking only happens in one of
			// the two enter states.
			if (this.ownerBrain.ownerAnim.GetCurrentAnimatorStateInfo(0).nameHash == AIAction_Vehicle.animState_Idle_L_Anim || this.ownerBrain.ownerAnim.GetCurrentAnimatorStateInfo(0).nameHash == AIAction_Vehicle.animState_Idle_R_Anim)
			{
				this.UpdateFire();
			}
			if (this.camTrack && (this.ownerBrain.ownerAnim.GetCurrentAnimatorStateInfo(0).nameHash == AIAction_Vehicle.animState_Enter_L_Anim || this.ownerBrain.ownerAnim.GetCurrentAnimatorStateInfo(0).nameHash == AIAction_Vehicle.animState_Enter_R_Anim))
			{
				this.UpdateTracking();
			}
			this.SwitchMuzzle();
		}

		/// <summary>
		/// The flag flips once per weapon present. With only weapon 0 it alternates muzzles on each
		/// timed switch; with both weapons, weapon 0 always takes the second muzzle and weapon 1
		/// the first.
		/// </summary>
		private void SwitchMuzzle()
		{
			if (this.switchMuzzleTimer > 0f)
			{
				this.switchMuzzleTimer -= Time.deltaTime;
				if (this.switchMuzzleTimer <= 0f && this.turretMuzzleObj != null && this.turretMuzzleObj2 != null)
				{
					for (int i = 0; i < 2; i++)
					{
						if (this.weaponProjectile[i] != null)
						{
							this.useMuzzle2 = !this.useMuzzle2;
							Vector3 localPosition = this.turretMuzzleObj.localPosition;
							if (this.turretMuzzleObj2 != null && this.useMuzzle2)
							{
								localPosition = this.turretMuzzleObj2.localPosition;
							}
							localPosition -= this.weaponProjectile[i].weaponTipLocator.localPosition;
							this.ownerBrain.ownerEnemyController.weapon[i].transform.localPosition = localPosition;
						}
					}
				}
			}
		}

		/// <summary>
		/// Arms the 0.1 s muzzle switch only when both muzzles exist, and refreshes the stored
		/// target position.
		/// </summary>
		protected void WeaponFiredCallback_Brain(int numberShotsFired)
		{
			if (this.turretMuzzleObj != null && this.turretMuzzleObj2 != null)
			{
				this.switchMuzzleTimer = 0.1f;
			}
			this.GetFireAtPosition();
		}

		/// <summary>
		/// Every projectile present reports its shots to the same handler.
		/// </summary>
		protected virtual void RegisterWeaponFireCallbacks()
		{
			if (this.ownerBrain.ownerChar.weaponProjectile[0])
			{
				this.ownerBrain.ownerChar.weaponProjectile[0].onFireEvent += this.WeaponFiredCallback_Brain;
			}
			if (this.ownerBrain.ownerChar.weaponProjectile[1])
			{
				this.ownerBrain.ownerChar.weaponProjectile[1].onFireEvent += this.WeaponFiredCallback_Brain;
			}
		}

		/// <summary>
		/// Always returns false. When the brain reports dead, the hit triggers the exit animation.
		/// </summary>
		public override bool ActionProcessHit(HitInfo hitInfo)
		{
			if (this.ownerBrain.isDead())
			{
				this.ownerBrain.ownerAnim.SetTrigger(AIAction_Vehicle.animID_TriggerExit);
			}
			return false;
		}

		/// <summary>
		/// Runs once per empty clip because of the okToReAim guard. The new sweep starts where the
		/// previous one ended, and all progress values restart at 0.
		/// </summary>
		private void GetNewAimAccuracy()
		{
			if (!this.okToReAim)
			{
				return;
			}
			this.okToReAim = false;
			this.vAimInnaccuracyStart = this.vAimInnaccuracyTarget;
			this.vAimInnaccuracy = this.vAimInnaccuracyTarget;
			this.normalisedSweep = 0f;
			this.vAimInnaccuracyTarget = Vector3.zero;
			// Swaps x and z of the direction from target to vehicle and scales it by sweepDir and
			// a random length in [sweepMin, sweepMax]. For example, with the vehicle at (10,0,0)
			// and the target at the origin, (1,0,0) becomes (0,0,1), and a length of 0.3 gives
			// (0,0,0.3).
			Vector3 normalized = (this.ownerBrain.transform.position - this.vFireAtPos).normalized;
			float x = normalized.x;
			normalized.x = normalized.z;
			normalized.z = x;
			this.vAimInnaccuracyTarget += normalized * this.sweepDir * UnityEngine.Random.Range(this.sweepMin, this.sweepMax);
			this.vAimInnaccuracyTarget.y = 0f;
			// Jitter is added after y was zeroed, so the target can again have a vertical part of
			// up to 1.
			this.vAimInnaccuracyTarget += UnityEngine.Random.insideUnitSphere;
			Debug.DrawLine(this.vFireAtPos - normalized * 3f, this.vFireAtPos + normalized * 3f, Color.magenta);
			this.sweepDir = -this.sweepDir;
			this.aimPitchNorm = 0f;
			this.aimDirNorm = 0f;
		}

		private void UpdateAiming()
		{
			if (!this.okToReAim)
			{
				return;
			}
			int num = 0;
			if (this.assignWeaponIndex != -1)
			{
				num = this.assignWeaponIndex;
			}
			// Fraction of the clip spent: 15 of 20 rounds left gives 0.25, and normalisedSweep
			// moves a fifth of the way toward that value each frame. The chosen weaponProjectile
			// entry must be set.
			float num2 = 1f - (float)this.weaponProjectile[num].GetCurrentClipAmmo() / (float)this.weaponProjectile[num].GetClipCapacity(false, true);
			this.normalisedSweep = Mathf.Lerp(this.normalisedSweep, num2, 0.2f);
			this.aimPitchNorm = this.normalisedSweep;
			this.aimDirNorm = this.normalisedSweep;
			this.aimPitchNorm = Mathf.Clamp(this.aimPitchNorm, 0f, 1f);
			this.aimDirNorm = Mathf.Clamp(this.aimDirNorm, 0f, 1f);
			// Horizontal and vertical parts use the same eased factor, since both norms hold
			// normalisedSweep.
			this.vAimInnaccuracy = Vector3.Lerp(this.vAimInnaccuracyStart, this.vAimInnaccuracyTarget, AIBrain.EaseNormalised(this.aimDirNorm, 2f));
			this.vAimInnaccuracy.y = Mathf.Lerp(this.vAimInnaccuracyStart.y, this.vAimInnaccuracyTarget.y, AIBrain.EaseNormalised(this.aimPitchNorm, 2f));
		}

		private void UpdateAimAt()
		{
			if (this.turretMountObj != null)
			{
				Vector3 position = this.vFireAtPos + this.vAimInnaccuracy;
				// Holding the target at the mount's own height makes the mount turn only about the
				// vertical axis.
				position.y = this.turretMountObj.position.y;
				this.turretMountObj.LookAt(position);
				Debug.DrawLine(this.turretMountObj.transform.position, position, Color.red);
				Debug.DrawLine(this.turretMountObj.transform.position, this.turretMountObj.transform.position + this.turretMountObj.transform.forward * 10f, Color.yellow);
			}
			if (this.turretGunObj != null && this.turretMountObj != null)
			{
				// The gun looks along the mount's heading, pushed out by a length taken from the
				// gun-to-target offset and moved to the target's height plus the offset's y, which
				// gives the gun its pitch.
				Vector3 forward = this.turretMountObj.transform.forward;
				float magnitude = (this.turretGunObj.transform.position - this.vFireAtPos + this.vAimInnaccuracy).magnitude;
				forward *= magnitude;
				forward += this.turretGunObj.position;
				forward.y = this.vFireAtPos.y + this.vAimInnaccuracy.y;
				this.turretGunObj.LookAt(forward);
				Debug.DrawLine(this.turretGunObj.transform.position + Vector3.up * 0.05f, forward + Vector3.up * 0.05f, Color.blue);
				Debug.DrawLine(this.turretGunObj.transform.position, this.turretGunObj.transform.position + this.turretGunObj.transform.forward * 10f, Color.cyan);
			}
		}

		private void StopFire()
		{
			for (int i = 0; i < 2; i++)
			{
				if (this.ownerBrain.ownerEnemyController.weapon[i] != null && this.weaponProjectile[i] != null)
				{
					this.weaponProjectile[i].StopFire(true);
				}
			}
		}

		private void UpdateFire()
		{
			for (int i = 0; i < 2; i++)
			{
				if (this.ownerBrain.ownerEnemyController.weapon[i] != null && this.weaponProjectile[i] != null)
				{
					// Each weapon aims 30 units along its own forward, so shots follow the
					// turret's turning rather than the player directly.
					Vector3 b = this.ownerBrain.ownerEnemyController.weapon[i].position + this.ownerBrain.ownerEnemyController.weapon[i].forward * 30f;
					this.weaponProjectile[i].UpdateTarget(b);
					if (this.weaponProjectile[i].CanFire())
					{
						// Passes the current clip count as the shot count; a shot that fires
						// re-enables the sweep.
						this.weaponProjectile[i].FireMultiple(new Vector3?(b), this.weaponProjectile[i].GetCurrentClipAmmo());
						Debug.DrawLine(this.ownerBrain.ownerEnemyController.weapon[i].position, b, Color.red);
						this.okToReAim = true;
					}
					else
					{
						Debug.DrawLine(this.ownerBrain.ownerEnemyController.weapon[i].position, b, Color.yellow);
						// An empty clip that is not already reloading picks the next sweep, then
						// reloads for the weapon's own reload time.
						if (!this.weaponProjectile[i].IsReloading() && this.weaponProjectile[i].GetCurrentClipAmmo() <= 0)
						{
							this.GetNewAimAccuracy();
							this.weaponProjectile[i].Reload(this.weaponProjectile[i].GetReloadTime());
						}
					}
				}
			}
		}

		private void UpdateTracking()
		{
			if (this.turretMountObj != null)
			{
				// Passes the mount's world position with a factor of 0.75.
				this.ownerBrain.TrackWorld(0.75f, this.turretMountObj.transform.position);
			}
		}

		public override void OnAnimEvent_AIBrainHandler(int i)
		{
		}

		public override string ActionStatus()
		{
			string text = base.ActionStatus();
			return text;
		}

		public override string ActionName()
		{
			return "AIAction_VehicleTurret";
		}

		public override string ActionTokenName()
		{
			return "vehicleturret";
		}
}

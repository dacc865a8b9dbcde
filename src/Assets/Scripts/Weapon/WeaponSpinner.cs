/*
 * Turns a spinner Transform around its local z axis at a speed that ramps between zero and
 * maxSpinRate. When playerFireForSpin is set, the owning WeaponProjectile drives both the on/off
 * state and the ramp-up time each frame. Otherwise isSpinning is set from outside. Pause calls
 * freeze the ramp and the rotation.
 */
using UnityEngine;

public sealed class WeaponSpinner : MonoBehaviour, IPauseable
{
	private Vector3 vSpin = Vector3.zero;

	public float maxSpinRate = 100f;

	public float spinUpTime = 1f;

	public float spinDownTime = 1f;

	public bool isSpinning;

	public bool playerFireForSpin;

	public Transform spinner;

	public WeaponProjectile weaponOwner;

	public string audioPlayerSpinUpSound = string.Empty;

	private bool bPaused;

	/// <summary>
	/// GetComponent overwrites any inspector-assigned weaponOwner. If the object has no
	/// WeaponProjectile, the field becomes null and the weapon-driven branch is skipped.
	/// </summary>
	private void Start()
	{
		this.weaponOwner = base.GetComponent<WeaponProjectile>();
	}

	public void OnPause(bool doPause)
	{
		this.bPaused = doPause;
	}

	private void Update()
	{
		if (this.bPaused)
		{
			return;
		}
		if (this.playerFireForSpin && this.weaponOwner != null)
		{
			// Ties the ramp-up length to the weapon's fire-ready time, so the barrel reaches full
			// speed as the weapon becomes ready.
			this.spinUpTime = this.weaponOwner.fireReadyTime;
			// Keeps the previous state so that the spin-up sound fires only on the frame where
			// spinning turns on, not every frame while it stays on.
			bool isSpinning = this.isSpinning;
			this.isSpinning = (this.weaponOwner.currentFireReadyTime > 0f);
			if (this.isSpinning && this.isSpinning != isSpinning && this.audioPlayerSpinUpSound != string.Empty && (this.weaponOwner.ownerType == Weapon.OwnerType.PlayerUI || this.weaponOwner.ownerType == Weapon.OwnerType.PlayerAI || this.weaponOwner.ownerType == Weapon.OwnerType.PlayerHuman))
			{
                Fabric.EventManager.Instance.PostEvent("Wpn_PLR/Shot_Minigun_SpinUp", base.gameObject);
			}
		}
		if (this.isSpinning)
		{
			// Example: with maxSpinRate 100, spinUpTime 1 and deltaTime 0.0167, the speed grows by
			// about 1.67 per frame and reaches 100 after one second. A spinUpTime of zero makes
			// the step infinite, which the clamp below turns into an instant jump to maxSpinRate.
			this.vSpin.z += this.maxSpinRate / this.spinUpTime * Time.deltaTime;
		}
		else
		{
			this.vSpin.z -= this.maxSpinRate / this.spinDownTime * Time.deltaTime;
		}
		this.vSpin.z = Mathf.Clamp(this.vSpin.z, 0f, this.maxSpinRate);
		if (this.spinner != null)
		{
			// Rotate is given vSpin in degrees each Update without scaling by deltaTime, so the
			// value acts as degrees per frame.
			this.spinner.Rotate(this.vSpin);
		}
	}
}

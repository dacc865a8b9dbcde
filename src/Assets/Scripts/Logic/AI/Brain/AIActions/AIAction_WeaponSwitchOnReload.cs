/*
 * Makes an enemy alternate between two weapons. A secondary weapon taken from the enemy card is
 * created, mounted under the primary's parent with its renderers hidden, and left disabled. Fire
 * callbacks from both projectiles record the remaining clip ammo. When the firing weapon's count
 * reaches exactly zero, a forced fire delay is set, activeWeaponIndex flips, and only the new
 * active weapon is left enabled. activeWeaponIndex starts at 0.
 */
using System;
using ZALVATIA;
using UnityEngine;

public class AIAction_WeaponSwitchOnReload : AIAction
{
	private int activeWeaponIndex;

	private int[] weaponAmmo = new int[2];

		public override void InitialiseAction()
		{
			base.InitialiseAction();
		}

		protected override int EvaluateWeight()
		{
			return 999;
		}

		public override void BrainAwakeUpdate()
		{
		}

		public override void PostWeaponAdd()
		{
			this.CheckForSecondWeapon();
			this.RegisterWeaponFireCallbacks();
		}

		private void CheckForSecondWeapon()
		{
			WeaponDatabase.WeaponInstance weaponInstance = null;
			int secondaryWeaponID = this.ownerBrain.enemyCard.secondaryWeaponID;
			// Nothing is created when secondaryWeaponID is 0.
			if (secondaryWeaponID != 0)
			{
				weaponInstance = WeaponDatabase.CreateWeaponInstance(secondaryWeaponID);
				GameObject gameObject = MonoSingletonAuto<WeaponManager>.Instance.CreateWeapon(weaponInstance, Weapon.OwnerType.Enemy, this.ownerBrain.ownerChar.GetCharacterTypeMask());
				if (gameObject != null)
				{
					this.ownerBrain.ownerEnemyController.SetWeapon2(gameObject.transform);
					this.ownerBrain.ownerEnemyController.weaponProjectile[1].forceDisabled = true;
					EnemyManager.SetWeaponDPS(gameObject, this.ownerBrain.enemyCard.DPSMax, this.ownerBrain.enemyCard.damageWeaponString);
					gameObject.transform.parent = this.ownerBrain.ownerEnemyController.weapon[0].parent;
					gameObject.transform.localRotation = Quaternion.identity;
					gameObject.transform.localPosition = Vector3.zero;
					// Passing true also hides renderers on inactive children.
					Renderer[] componentsInChildren = gameObject.GetComponentsInChildren<Renderer>(true);
					foreach (Renderer renderer in componentsInChildren)
					{
						renderer.enabled = false;
					}
				}
			}
		}

		protected void WeaponFiredCallbackPrimary_Brain(int numberShotsFired)
		{
			this.WeaponFiredCallback_Brain(numberShotsFired, 0);
		}

		protected void WeaponFiredCallbackSecondary_Brain(int numberShotsFired)
		{
			this.WeaponFiredCallback_Brain(numberShotsFired, 1);
		}

		protected void WeaponFiredCallback_Brain(int numberShotsFired, int Index)
		{
			// Stores the clip ammo minus the shots just reported: 3 left and 3 fired give 0, which
			// triggers the switch, while a negative result does not.
			int num = this.ownerBrain.ownerEnemyController.weaponProjectile[Index].GetCurrentClipAmmo() - numberShotsFired;
			this.weaponAmmo[Index] = num;
			if (num == 0)
			{
				this.ownerBrain.ownerEnemyController.SetForcedFireDelay(0, 1f);
				// activeWeaponIndex flips whichever Index ran dry; that weapon is then disabled
				// and the new active one enabled.
				switch (this.activeWeaponIndex)
				{
				case 0:
					this.activeWeaponIndex = 1;
					break;
				case 1:
					this.activeWeaponIndex = 0;
					break;
				}
				this.ownerBrain.ownerEnemyController.weaponProjectile[Index].forceDisabled = true;
				this.ownerBrain.ownerEnemyController.weaponProjectile[this.activeWeaponIndex].forceDisabled = false;
			}
		}

		protected virtual void RegisterWeaponFireCallbacks()
		{
			if (this.ownerBrain.ownerChar.weaponProjectile[0])
			{
				this.ownerBrain.ownerChar.weaponProjectile[0].onFireEvent += this.WeaponFiredCallbackPrimary_Brain;
			}
			if (this.ownerBrain.ownerChar.weaponProjectile[1])
			{
				this.ownerBrain.ownerChar.weaponProjectile[1].onFireEvent += this.WeaponFiredCallbackSecondary_Brain;
			}
		}

		public override string ActionStatus()
		{
			string text = base.ActionStatus() + " activeWeaponIndex " + this.activeWeaponIndex + " [" + this.weaponAmmo[0] + "," + this.weaponAmmo[1] + "]";
			return text;
		}

		public override string ActionName()
		{
			return "AIAction_WeaponSwitchOnReload";
		}

		public override string ActionTokenName()
		{
			return "weaponswitchonreload";
		}
}

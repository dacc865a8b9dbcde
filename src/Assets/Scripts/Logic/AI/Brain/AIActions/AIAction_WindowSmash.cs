/*
 * Makes an AI damage nearby environment targets: roughly every 0.2 s it hits each environment
 * TargetMarker within 3 units. After five smashes, or as soon as a smash finds none in range, the
 * action flags itself for removal from the brain. Each hit sends a "Hit" message carrying a
 * HitInfo with damage 1.1 to the first DamageLevel under the marker.
 */
using System;
using System.Collections.Generic;
using ZALVATIA;
using UnityEngine;

public class AIAction_WindowSmash : AIAction
{
	private float hitTimer;

	private int windowSmashCount = 5;

	private float delayBetweenHits = 0.2f;

	/// <summary>
	/// This squared radius is compared with squared distances, so 9 means 3 units.
	/// </summary>
	private float radiusSquare = 9f;

	private List<TargetMarker> targetsInRange = new List<TargetMarker>();

		public override void InitialiseAction()
		{
			base.InitialiseAction();
		}

		protected override int EvaluateWeight()
		{
			return 999;
		}

		public override string ActionName()
		{
			return "AIAction_WindowSmash";
		}

		public override string ActionTokenName()
		{
			return "WindowSmash";
		}

		public override string ActionStatus()
		{
			return base.ActionStatus();
		}

		public override void BrainAwakeUpdate()
		{
			// The frame that smashes adds no deltaTime, and smashing starts once the timer has
			// passed 0.2 s, so each smash follows the previous one by that time plus a frame.
			if (this.hitTimer > this.delayBetweenHits)
			{
				this.hitTimer = 0f;
				this.DoSmash();
				this.windowSmashCount--;
				if (this.windowSmashCount <= 0)
				{
					this.removeMeFromBrain = true;
					return;
				}
			}
			else
			{
				this.hitTimer += Time.deltaTime;
			}
		}

		private void DoSmash()
		{
			// Markers are gathered again on each smash, since the list is cleared at the end.
			if (this.targetsInRange.Count == 0)
			{
				HashSet<TargetMarker> targetMarkerList = TargetMarkerManager.GetTargetMarkerList(TargetMarker.TargetType.Environment);
				foreach (TargetMarker targetMarker in targetMarkerList)
				{
					Transform transform = targetMarker.transform;
					if ((transform.position - this.ownerBrain.transform.position).sqrMagnitude <= this.radiusSquare)
					{
						this.targetsInRange.Add(targetMarker);
					}
				}
			}
			if (this.targetsInRange.Count == 0)
			{
				this.removeMeFromBrain = true;
				return;
			}
			foreach (TargetMarker targetMarker2 in this.targetsInRange)
			{
				Transform transform2 = targetMarker2.transform;
				if (!(transform2.gameObject == null))
				{
					// Only the first DamageLevel found is hit, and its own collider is passed as
					// the receiving collider.
					DamageLevel[] componentsInChildren = transform2.gameObject.GetComponentsInChildren<DamageLevel>();
					if (componentsInChildren != null && componentsInChildren.Length > 0 && componentsInChildren[0] != null)
					{
						HitInfo hitInfo = new HitInfo();
						hitInfo.attackingObject = this.ownerBrain;
						hitInfo.receivingCollider = componentsInChildren[0].GetComponent<Collider>();
						hitInfo.hitPoint = transform2.position;
						hitInfo.hitNormal = Vector3.up;
						hitInfo.ignoreHit = false;
						hitInfo.attackSource = Weapon.AttackSource.Enemy;
						hitInfo.weaponType = WeaponDatabase.WeaponType.Undefined;
						hitInfo.ownerWeaponID = 0;
						hitInfo.attackDamageHandler = null;
						hitInfo.SetDamage(1.1f);
						componentsInChildren[0].SendMessage("Hit", hitInfo, SendMessageOptions.DontRequireReceiver);
					}
				}
			}
			this.targetsInRange.Clear();
		}
}

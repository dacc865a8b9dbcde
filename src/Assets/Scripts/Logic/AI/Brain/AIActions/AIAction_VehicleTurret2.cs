/*
 * Reuses the vehicle turret action for a missile pod by replacing, in InitialiseAction, the mount,
 * gun and muzzle child names it searches for, and by clearing the second muzzle name.
 */
using ZALVATIA;
using UnityEngine;

public class AIAction_VehicleTurret2 : AIAction_VehicleTurret
{
		public override void InitialiseAction()
		{
			base.InitialiseAction();
			this.turretMountName = "VEH_APC_MissileMountSingle";
			this.turretGunName = "VEH_APC_MissilePodSingle";
			this.turretMuzzleName = "APC_MissilePods_Muzzle";
			this.turretMuzzleName2 = string.Empty;
		}

		public override string ActionName()
		{
			return "AIAction_VehicleTurret2";
		}

		public override string ActionTokenName()
		{
			return "vehicleturret2";
		}

		public override string ActionStatus()
		{
			string text = base.ActionStatus();
			return text;
		}
}

using UnityEngine;

// Aims at the main player and fires the enemy's weapons while it is the brain's current action, after an initial delay
// set from the enemy's aggression, until it has fired shootCount bursts (0: no limit).
public class AIAction_Fire : AIAction
{
	public static int animID_Aim = Animator.StringToHash("Aim");
	public static int animID_Ammo = Animator.StringToHash("Ammo");

	public EnemyBaseController enemyController;
	public float aggression = 0.5f;
	public float aggInitialFireDelay;
	public bool initialWeaponReload = true;
	public bool forceFace;
	public int shootCount;
	public int shotsFired;

	float fireDelay;
	bool weaponCallbackAdded;

	public void InitUnsetAlertResponse(int response)
	{
		if (alertResponse < 0)
		{
			alertResponse = response;
		}
	}

	public override void InitialiseAction()
	{
		base.InitialiseAction();
		enemyController = ownerBrain.GetComponent<EnemyBaseController>();
		InitUnsetAlertResponse(0);
		shotsFired = 0;
		InitialiseOnAggression(enemyController != null ? enemyController.aggression : aggression);
		fireDelay = aggInitialFireDelay;
	}

	protected virtual void InitialiseOnAggression(float normalisedAggression)
	{
		aggression = Mathf.Clamp(normalisedAggression, 0.0f, 1.0f);
		aggInitialFireDelay = Mathf.Lerp(1.5f, 0.25f, aggression);
	}

	public override void LateInit()
	{
		if (forceFace && EnemyManager.GetMainPlayer())
		{
			float angle;
			ownerBrain.ownerChar.RotateTowardsDest(1.0f, EnemyManager.GetMainPlayer().transform.position, out angle);
		}
	}

	public override void PostWeaponAdd()
	{
		CharController owner = ownerBrain.ownerChar;
		if (weaponCallbackAdded || owner == null || owner.weaponProjectile == null)
		{
			return;
		}
		foreach (WeaponProjectile weaponProjectile in owner.weaponProjectile)
		{
			if (weaponProjectile != null)
			{
				weaponProjectile.onFireEvent += OnWeaponFired;
				if (initialWeaponReload)
				{
					weaponProjectile.Reload();
				}
			}
		}
		weaponCallbackAdded = true;
	}

	void OnWeaponFired(int shots)
	{
		shotsFired++;
	}

	protected virtual int GetFireWeight()
	{
		return 1000;
	}

	protected override int EvaluateWeight()
	{
		if (ownerBrain.isDead() || enemyController == null || !ownerBrain.okToShoot)
		{
			return 0;
		}
		if (shootCount > 0 && shotsFired >= shootCount)
		{
			return 0;
		}
		return GetFireWeight();
	}

	public override void Message_LocationReached(bool lastNode)
	{
		fireDelay = aggInitialFireDelay;
	}

	public override void BrainAwakeUpdate()
	{
		if (enemyController == null || ownerBrain.isDead())
		{
			return;
		}
		if (enemyController.weaponProjectile != null && enemyController.weaponProjectile.Length > 0 && enemyController.weaponProjectile[0] != null)
		{
			ownerBrain.ownerAnim.SetInteger(animID_Ammo, enemyController.weaponProjectile[0].GetCurrentClipAmmo());
		}
		if (!IsCurrentAction())
		{
			ownerBrain.ownerAnim.SetBool(animID_Aim, false);
			return;
		}
		if (fireDelay > 0.0f)
		{
			fireDelay -= Time.deltaTime;
			return;
		}
		ownerBrain.ownerAnim.SetBool(animID_Aim, true);
		ownerBrain.vFireAtPos = AIBrainManager.vPlayerPos_Target;
		if (forceFace)
		{
			float angle;
			ownerBrain.ownerChar.RotateTowardsDest(Time.deltaTime * 4.0f, ownerBrain.vFireAtPos, out angle);
		}
		enemyController.UpdateAimFire(ownerBrain.vFireAtPos);
		ownerBrain.ActivateFireWarning();
	}

	public override string ActionName()
	{
		return "AIAction_Fire";
	}

	public override string ActionTokenName()
	{
		return "fire";
	}

	public override string ActionStatus()
	{
		return BasicStatus() + string.Format("shots {0}/{1} delay {2:0.0}", shotsFired, shootCount, fireDelay);
	}
}

/*
 * Runs an enemy's timed grenade attack by one of two paths. If the spawn node supplies an interact
 * object, PostWeaponAdd hides the standard grenade weapon and takes a copy of that object from the
 * pool. BrainUpdate then holds the copy on the hand bone until animation event 1001 turns its
 * physics on. Otherwise event 1001 fires the controller's grenade projectile at the brain's aim
 * point. BrainAwakeUpdate only counts time and sets the throw trigger, so a throw happens only
 * when the animator raises that event.
 */
using UnityEngine;
using System;
//--------------------------------------------------
//
//--------------------------------------------------
public class AIAction_Grenade : AIAction_Fire
{
	public  float throwDelay = 2.0f;
	/// <summary>
	/// Starting at 1.5 against the default throwDelay of 2.0 lets the first throw come after about
	/// half a second of awake updates. After that, each wait starts from zero.
	/// </summary>
	private float timerCount = 1.5f;

	private	GameObject	throwObj;
	private	Transform	throwObjTrackTransform;
	private WeaponThrown thrownWeapon;
	private Rigidbody thrownWeaponRB;
	private PoolObject thrownWeaponPool;

	/// <summary>
	/// Set when an interact object is used, which stops event 1001 from also firing the standard
	/// grenade projectile.
	/// </summary>
	private bool hasInteractObject =false;
	public bool isPVP = false;
//=================================================
//
//=================================================
	public static	int		animID_GrenadeTrigger = Animator.StringToHash("GrenadeTrigger");
	public static	int		animID_TauntPostThrow 	= Animator.StringToHash("TauntPostThrow");
	public static	int		animID_GotThrowObject = Animator.StringToHash("GotThrowObject");
	public static	int		animState_AttackThrow	= Animator.StringToHash("Base Layer.Throw");

	bool InAttack()
	{
		return (ownerBrain.ownerAnim.GetCurrentAnimatorStateInfo(0).nameHash == animState_AttackThrow);
	}

	public override void InitialiseAction(){
		base.InitialiseAction();
		enemyController = ownerBrain.GetComponent< EnemyBaseController>();


		InitUnsetAlertResponse(0);
		
		initialWeaponReload = false;
		
		shootCount = 1;
	}	
	public override void PostWeaponAdd()
	{
		//So we need to find the ThrowObject and hide that on the hand.
		//We need to for now, just put up the grenade model and throw that, but hide the renderers on the arm.
		if(ownerBrain.spawnNode != null)
		{
			EnemyBrainSpawn enemyBrainSpawn = ownerBrain.spawnNode as EnemyBrainSpawn;

			if(enemyBrainSpawn != null && enemyBrainSpawn.interactObject != null && throwObj == null)
			{
				hasInteractObject = true;
				if(enemyController.grenadeWeapon != null)
				{
					// Moving the standard grenade up 100 units and disabling its collider keeps it
					// out of sight and out of collisions while the pooled object is thrown in its
					// place.
					enemyController.grenadeWeapon.position += Vector3.up * 100;
					CapsuleCollider grenadeWeaponCollider  = enemyController.grenadeWeapon.GetComponent<CapsuleCollider>();

					if(grenadeWeaponCollider != null)
						grenadeWeaponCollider.enabled = false;
				}
				
				if(enemyController.grenadeWeaponProjectile)
				{
					enemyController.grenadeWeaponProjectile.SetCurrentClipAmmo(99999);
				}

				throwObjTrackTransform	= ownerBrain.ownerChar.SearchHierarchyForBone(ownerBrain.transform,"R_Hand_Prop");
				
				if(throwObjTrackTransform)
				{
					throwObj = SceneManager.ObjectPools.Instantiate(enemyBrainSpawn.interactObject,throwObjTrackTransform.position ,throwObjTrackTransform.rotation) as GameObject;
					
					if(throwObj != null)
					{
						//Set Physics to kinematic and no gravity.
						ThrownObjectSetUpPhysics(false);//Until ready to throw, keep this off.
						ownerBrain.ownerAnim.SetBool(animID_GotThrowObject,true);

						throwObj.transform.localPosition = new Vector3(0,1000,0);//Hide it

						WeaponProjectile weaponProjectile = throwObj.GetComponent<WeaponProjectile>();

						if(weaponProjectile != null && enemyController.grenadeWeaponProjectile != null)
						{
							weaponProjectile.attackDamageHandler = enemyController.grenadeWeaponProjectile.attackDamageHandler;
							thrownWeapon.attackDamageHandler	    = enemyController.grenadeWeaponProjectile.attackDamageHandler;
							
							string tagString = "projectilehealth=";
							
							if(enemyController.grenadeWeaponProjectile.attackDamageHandler.damageString.Contains(tagString))
							{
								// For example, a damage string holding "projectilehealth=50" is
								// split into words. The matching word loses its 17-character
								// prefix and the thrown weapon's health becomes 50. If several
								// words match, the last one wins.
								string[] valueSplit = enemyController.grenadeWeaponProjectile.attackDamageHandler.damageString.ToLower().Split(' ');
								
								foreach(string str in valueSplit)
								{
									if(str.Contains(tagString))
									{
										int valueToSet = int.Parse(str.Substring(tagString.Length));
										
										thrownWeapon.health = valueToSet;
									}
								}	
							}
						}
					}
				}
			}
		}
	}

	void SetThrowDelay()
	{
		throwDelay = 0.5f + Mathf.Lerp(0.75f,0,aggression) + UnityEngine.Random.Range(0.0f,0.75f);
	}
	

	protected override void	 InitialiseOnAggression(float normalisedAggression)
	{
		aggression = enemyController.aggression;
		
		aggression = Mathf.Clamp(aggression, 0.1f,1);
		
		// With aggression clamped to 0.1..1, the delay shrinks as aggression rises: at 0.1 it is
		// 0.5 + 0.45 plus up to 0.5, so 0.95 to 1.45 seconds, and at 1 it is 0.5 to 1.0 seconds.
		aggInitialFireDelay = 0.5f + Mathf.Lerp(0.5f,0,aggression) + UnityEngine.Random.Range(0.0f,0.5f);
	}

	public override void	 LateInit()
	{
		if (forceFace)
		{
			float strafe = 0.0f;
			if (EnemyManager.GetMainPlayer())
			{
				ownerBrain.ownerChar.RotateTowardsDest(1.0f, EnemyManager.GetMainPlayer().transform.position, out strafe);
			}				
		}

		enemyController.canUseGrenades        = true;
		
    	if(UnityEngine.Random.Range(0.0f,1.0f) < 0.95f )//Sometimes don't play the totally throw celebration anim.
			ownerBrain.ownerAnim.SetBool(animID_TauntPostThrow,true);
	}

	public override string ActionName()
	{
		return "AIAction_Grenade";
	}

	public override string ActionTokenName()
	{
	    return "grenade";
	}

	protected override int GetFireWeight()
	{
		return 1075;
	}

	public override void	Message_LocationReached(bool lastNode)
	{
		if(isPVP)
		{
			// In PVP the throw count is effectively unlimited; otherwise at least one throw is
			// allowed on each arrival.
			shootCount = 99999;
		}
		else
		{
			if(shootCount <= 0)
				shootCount = 1;
		}
	}

	bool ShouldThrowGrenade()
	{
		// Time builds only while throws remain and the delay is not yet reached, and true is
		// returned only on the update that crosses throwDelay.
		if(shotsFired < shootCount && timerCount < throwDelay) {
			timerCount += Time.deltaTime;
			return timerCount > throwDelay;
		}
		return false;
}

public void ResetThrowTimer() {
    timerCount = 0f;
}


	
	public override void	 BrainAwakeUpdate() 
	{
		if(ShouldThrowGrenade())
		{
			ownerBrain.ownerAnim.SetTrigger(animID_GrenadeTrigger);
			// Without this reset the timer would stay above throwDelay, and no later trigger would
			// fire.
			timerCount = 0;
		}


		if(InAttack())
			ownerBrain.ActivateFireWarning();

	}	
	public override void	 BrainUpdate() 
	{
		TrackThrownObject();
	}	

	void ThrowObject()
	{
		if(isPVP && enemyController.grenadeWeaponProjectile)
		{
			enemyController.grenadeWeaponProjectile.SetCurrentClipAmmo(99999);
		}

		ResetThrowTimer();
		
		if(throwObj == null)
			return;
		
		ThrownObjectSetUpPhysics(true);
	}
	
	/// <summary>
	/// While held, the object is kinematic and gravity-free, with its WeaponThrown script disabled.
	/// Turning physics on reverses all three, and TrackThrownObject treats the disabled script as
	/// meaning the object is still in hand.
	/// </summary>
	void ThrownObjectSetUpPhysics(bool bTurnOn)
	{
		if(thrownWeapon == null)
			thrownWeapon 		= throwObj.GetComponent<WeaponThrown>();
		if(thrownWeaponRB == null)
			thrownWeaponRB	  	= throwObj.GetComponent<Rigidbody>();
		if(thrownWeaponPool == null)
			thrownWeaponPool = throwObj.GetComponent<PoolObject>();
		
		thrownWeapon.enabled = bTurnOn;
		thrownWeaponRB.isKinematic 	    = !bTurnOn;
		thrownWeaponRB.useGravity 	    = bTurnOn;
	}
	
	void TrackThrownObject()
	{
		
		if(throwObj != null && throwObjTrackTransform != null && thrownWeapon.enabled == false)//enabled == false means not been thrown.
		{
			throwObj.transform.position	 = throwObjTrackTransform.position;
			throwObj.transform.rotation = throwObjTrackTransform.rotation;
			
			// If the owner dies while holding the object, the object explodes in the hand.
			if(ownerBrain.isDead())
			thrownWeapon.ForceExplode();
		}
		
		// Once the pool reports the object available again, the references and the GotThrowObject
		// flag are cleared, so a later PostWeaponAdd can spawn a new copy.
		if(thrownWeaponPool != null && thrownWeaponPool.IsAvailable && throwObj != null)
		{
			throwObj			= null;//Thrown weapon has gone back to the pool, so the object we know is no longer active.
			throwObjTrackTransform = null;
			thrownWeaponPool	= null;
			
			ownerBrain.ownerAnim.SetBool(animID_GotThrowObject,false);							
		}
	}

	public override void	 OnAnimEvent_AIBrainHandler(int i)
	{
		if (i == 1001)
		{
			if(throwObj != null)
			{
				ThrowObject();
			}
			else if(enemyController.grenadeWeapon != null && enemyController.grenadeWeaponProjectile != null && hasInteractObject == false)
			{
				Vector3 vPos = AIBrainManager.vPlayerPos_Base + UnityEngine.Random.onUnitSphere;
				// Without an interact object, the standard projectile is fired at
				// ownerBrain.vFireAtPos. Its clip is then refilled to 100 and the shot counts
				// toward shootCount.
				enemyController.grenadeWeaponProjectile.FireSingle(ownerBrain.vFireAtPos);
				
				enemyController.grenadeWeaponProjectile.SetCurrentClipAmmo(100);
				shotsFired++;

				ResetThrowTimer();
			}
		}
	}


}

/*
 * Player brains decide each frame whether a player is aiming, where its shot lands and which
 * target marker is the current target. The base class returns inert defaults. The AI brain drifts
 * its aggression toward the main player's brain, runs a burst-and-pause firing cycle in IsAiming,
 * scores markers against the main camera and raycasts toward the winner. Derived brains pin
 * aggression, fire timing or the preferred target type, and the human brain turns mouse input into
 * a spread of screen rays with a marker-based auto-aim fallback. UpdateTarget writes the shared
 * target and targetType fields that IsAiming and DoAimRaycasts read afterwards.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

/// <summary>
/// Default brain: it never aims, reports NoHit, reads no reload input and leaves target untouched,
/// so every behaviour comes from overrides.
/// </summary>
public class Player_Brain_Base
{
	/// <summary>
	/// Returned by GetBrainType so callers can tell brain kinds apart without type checks.
	/// </summary>
	public enum BrainType
	{
		bt_base = 0,
		bt_player_human = 1,
		bt_player_ai = 2,
		bt_player_ai_ally = 3,
		bt_player_frontend = 4,
	}

	/// <summary>
	/// DoAimRaycasts returns these as int, so callers compare against the cast values.
	/// </summary>
	public enum RayCastResult
	{
		HitEnemy = 0,
		HitCar = 1,
		NoHit = 2,
		Failed_TooClose = 3,
		UI_ForceHitOK = 4,
	}

	public Player player;
	/// <summary>
	/// Lower bound of the clamp in Player_AI_Brain.UpdateAggression; the base class never reads it.
	/// </summary>
	public float minimumAggression;
	/// <summary>
	/// Kept between frames. It changes only when UpdateTarget finds a candidate, when the AI
	/// DoAimRaycasts misses an Enemy target, or at the start of the user brain's UpdateTarget.
	/// </summary>
	protected GameObject target;
	protected TargetMarker.TargetType targetType;
	public float aggression = 0.5f;

	public GameObject Target
	{
		get
		{
			return target;
		}
	}

	public virtual void Initialise(Player playerOwner)
	{
		player = playerOwner;
	}

	public virtual BrainType GetBrainType()
	{
		return BrainType.bt_base;
	}

	public virtual bool IsAiming()
	{
		return false;
	}

	public virtual int DoAimRaycasts(ref RaycastHit hit, bool initialAim = false)
	{
		return (int)RayCastResult.NoHit;
	}

	public virtual bool CheckForMouseInReloadArea()
	{
		return false;
	}

	public virtual bool CheckForReloadPressed()
	{
		return false;
	}

	public virtual void UpdateBrain()
	{
		UpdateAggression();
	}

	public virtual void UpdateAggression()
	{
	}

	/// <summary>
	/// The base version returns the zero vector and leaves target unchanged.
	/// </summary>
	public virtual Vector3 UpdateTarget(TargetMarker.TargetType preferredTarget = TargetMarker.TargetType.ALL, TargetMarker.TargetType ignoreTarget = TargetMarker.TargetType.Player)
	{
		return Vector3.zero;
	}
}

/// <summary>
/// Reuses the AI targeting and timers, but always reports aiming and a forced OK hit, with no
/// raycast and no target lookup in DoAimRaycasts.
/// </summary>
public sealed class Player_UI_Brain : Player_AI_Brain
{
	public override BrainType GetBrainType()
	{
		return BrainType.bt_player_frontend;
	}
	
	public override int DoAimRaycasts(ref RaycastHit hit, bool initialAim = false)
	{
		return (int)RayCastResult.UI_ForceHitOK;

	}
	public override bool IsAiming()
	{
		//always pressed in the ui~
		return true;
	}
}

public class Player_AI_Brain : Player_Brain_Base
{
	/// <summary>
	/// Static tuning shared by every AI brain instance; changing one value changes them all.
	/// </summary>
	public static float fireTimer_min = 0.5f;
	public static float fireTimer_max = 2.0f;

	/// <summary>
	/// These are seconds per unit of aggression: with a rate of 4, aggression rises 0.25 per
	/// second, and with a rate of 1 it falls 1.0 per second.
	/// </summary>
	public static float aggressionInterpUpRate = 4;
	public static float aggressionInterpDownRate = 1;

	public static float firePauseTimer_max = 5.0f;
	public static float firePauseTimer_min = 2.0f;
	/// <summary>
	/// Remaining burst time; while positive, IsAiming returns true. firePauseTimer is the remaining
	/// pause after a burst.
	/// </summary>
	public float fireTimer;

	private bool hyperAggressive = false;
	public float firePauseTimer;

	public Player_AI_Brain()
	{
		aggression = 0.0f;
		fireTimer = 0.0f;
		firePauseTimer = 0.0f;
	}

	public override BrainType GetBrainType()
	{
		return BrainType.bt_player_ai;
	}
	
	/// <summary>
	/// Sets player directly instead of calling base, and must do so before GetNewFireTimer, which
	/// reads player.scriptWeapon. A name containing "2" halves the first pause, from 5 to 2.5
	/// seconds.
	/// </summary>
	public override void Initialise(Player playerOwner)
	{
		player = playerOwner;
		
		aggression = UnityEngine.Random.Range(0.0f, 1.0f);
		fireTimer = GetNewFireTimer();
		firePauseTimer = firePauseTimer_max;

		if(player.name.Contains("2"))
		{
			firePauseTimer *= 0.5f;
		}

	}

	/// <summary>
	/// Steps toward the main player's active brain aggression by deltaTime over the rate each
	/// frame, with no snapping. For example, at deltaTime 0.02 it moves +0.005 or -0.02. With no
	/// main player, only the clamp runs.
	/// </summary>
	public override void UpdateAggression()
	{
		if(Player.mainPlayerStatic)
		{
			float desiredAggression = Player.mainPlayerStatic.playerBrain_Active.aggression;
			
			if(hyperAggressive)
			{
				desiredAggression = 1.0f;
				aggression = 1.0f;
			}
	
			if(desiredAggression > aggression)
			{
				aggression += UnityEngine.Time.deltaTime / aggressionInterpUpRate;

			}
			else
			{
				aggression -= UnityEngine.Time.deltaTime / aggressionInterpDownRate;

			}
		}

		// Keeps aggression within [minimumAggression, 1] even after the steps above overshoot.
		aggression = UnityEngine.Mathf.Clamp(aggression, minimumAggression, 1.0f);
	}

	/// <summary>
	/// Jitters a 0..1 stat and clamps it. For example, 0.95 with the default spread gives
	/// 0.85..1.05, which becomes 0.85..1.0.
	/// </summary>
	protected float RandomValueAroundStat(float StatValue, float normalisedSpread = 0.1f)
	{
		float randomValue = StatValue + UnityEngine.Random.Range(-normalisedSpread, normalisedSpread);
				
		return UnityEngine.Mathf.Clamp(randomValue, 0.0f, 1.0f);
	}

	/// <summary>
	/// Higher aggression gives a shorter pause: aggression 0 gives 5 s, 0.5 gives 3.5 s and 1 gives
	/// 2 s, before jitter.
	/// </summary>
	public virtual float GetNewFirePauseTimer()
	{
		float aggressionValue = RandomValueAroundStat(aggression);
				
		float result =  UnityEngine.Mathf.Lerp(firePauseTimer_max, firePauseTimer_min, aggressionValue);
		
		if(hyperAggressive)
		{
			result /= 2.0f;
		}

		return result;
	}
	
	/// <summary>
	/// Higher aggression gives a longer burst, from 0.5 s up to 2 s, plus twice the weapon's
	/// fireReadyTime and 6 s for the Minigun anim type. Aggression 0.5 with fireReadyTime 0.3 gives
	/// 1.25 + 0.6 = 1.85 s.
	/// </summary>
	public virtual float GetNewFireTimer()
	{
		float aggressionValue = RandomValueAroundStat(aggression);
				
		float result =  UnityEngine.Mathf.Lerp(fireTimer_min, fireTimer_max, aggressionValue);
		if(hyperAggressive)
		{
			result *= 2.0f;
		}

		if(player.scriptWeapon[0])
		{
			float reloadTimeAdditive = player.scriptWeapon[0].fireReadyTime;
			
			result += reloadTimeAdditive * 2.0f;
			
			//auto aiming is no bueno with miniguns~
			if(player.scriptWeapon[0].WeaponDBInstance.animType == "Minigun")
			{
				result += 6.0f;
			}
		}
		
		return result;
	}

	public override void UpdateBrain ()
	{
		UpdateAggression();

		// Any positive debug override replaces aggression after the update, so the next
		// UpdateAggression starts from the overridden value.
		if(HUD_DebugOptions.Instance.aiSkillOverride > 0)
		{
			aggression = HUD_DebugOptions.Instance.aiSkillOverride;
		}
	}

	/// <summary>
	/// Aims at the chosen marker's position, or at the head when the target has a CharController.
	/// The result is true whenever target is set, including a target cached from an earlier call
	/// when this UpdateTarget found nothing; in that case aimAtWorld stays zero unless a
	/// CharController supplies the head.
	/// </summary>
	public virtual bool GetTargetPosition(ref Vector3 aimAtWorld)
	{
		aimAtWorld = UpdateTarget(TargetMarker.TargetType.Enemy, TargetMarker.TargetType.Player);

		if(target)
		{
			CharController controller = target.GetComponent<CharController>();
			if(controller)
			{
				aimAtWorld = controller.GetHeadPos();
			}
	
			return true;
		}

		return false;
	}

	/// <summary>
	/// Picks a random direction and scales it by (1 - accuracyStat), clamped to 0..1, times
	/// maximumAccuracyOffset. With accuracy 0.75 and an offset of 2, the aim point moves 0.5 units.
	/// </summary>
	private void AdjustAimPositionForAimingStat()
	{
		Vector3 offsetScale = new Vector3(UnityEngine.Random.Range(-1.0f, 1.0f),UnityEngine.Random.Range(-1.0f, 1.0f),UnityEngine.Random.Range(-1.0f, 1.0f));

		offsetScale.Normalize();

		offsetScale *= UnityEngine.Mathf.Clamp((1.0f - player.accuracyStat), 0.0f, 1.0f);

		offsetScale *= player.maximumAccuracyOffset;

		player.aimPositionRaycastHit += offsetScale;
	}

	/// <summary>
	/// Checks run in this order: ammo, reload state, target acquisition, then the burst/pause
	/// timers. The timers therefore freeze while there is no ammo, a reload is running or there is
	/// no target.
	/// </summary>
	public override bool IsAiming()
	{
		int weaponIdx = 0;
		//if we're dual wielding, use this logic to find the weapon that will fire!
		if(player.scriptWeapon[0].GetDualWieldMode() != Scr_Weapon_BaseRuntimeData.DualWieldMode.None)
		{
			// When dual wielding, the ammo check uses the weapon that will fire next rather than
			// slot 0.
			weaponIdx = player.GetDualWieldWeaponToFire();
		}

		//no ammo? no aiming?
		if(player.scriptWeapon[weaponIdx] && player.scriptWeapon[weaponIdx].GetCurrentClipAmmo() <= 0)
		{
			return false;
		}

		//are we reloading? if so, get over it~
		if(player.currentBaseState.nameHash == Player.Reload)
		{
			return false;
		}


		//note: i cache the target, works somewhat as an optimisation, but also as a way to make teh bots a little mroe stupid
		//if no target, re-update the target
		if(!target)
		{
			//ALL targets, but lets ignore the player himself
			UpdateTarget(TargetMarker.TargetType.ALL, TargetMarker.TargetType.Player);
		}

		//ok, still no target? just return false..
		if(!target)
		{
			return false;
		}

		if(fireTimer > 0.0f)
		{
			fireTimer -= UnityEngine.Time.deltaTime;
			return true;
		}

		//waiting for a long pause_between shots
		if(firePauseTimer > 0.0f)
		{
			// The pause drains slower at low aggression, with a floor of 0.1. At aggression 0.5, a
			// 5 s pause takes 10 s of real time, and at 0 it takes 50 s.
			float fireInterp = UnityEngine.Mathf.Max(aggression, 0.1f);
			
			firePauseTimer -= UnityEngine.Time.deltaTime * fireInterp;
			return false;
		}
		
		// Both timers are redrawn only when both have expired, so this frame starts a new burst.
		firePauseTimer = GetNewFirePauseTimer();
		fireTimer = GetNewFireTimer();

		return true;
	}

	/// <summary>
	/// Each marker's score is a base value (1, 0.001 if unseen, 0.1 if it can't be hit), times the
	/// camera-facing dot, times the preference bonus, times the player-facing dot clamped to 0..1,
	/// times a distance factor from 1 to 2. The position returned is the marker's own position, not
	/// the head.
	/// </summary>
	public override Vector3 UpdateTarget(TargetMarker.TargetType preferredTarget = TargetMarker.TargetType.ALL, TargetMarker.TargetType ignoreTarget = TargetMarker.TargetType.Player | TargetMarker.TargetType.Environment | TargetMarker.TargetType.Pickup)
	{
		// Always fetches every marker; the parameters only filter and weight inside the loop.
		HashSet<TargetMarker> list = TargetMarkerManager.GetTargetMarkerList(TargetMarker.TargetType.ALL);

		float targetChoice = -1.0f;
		
		// Fraction of screen width treated as an edge margin: candidates must lie between 2.5% and
		// 97.5% of the width.
		float checkThreshold = 0.025f;

		float collideDistance = 2;
		float focusDistance = 40;
		// Computed before the grenade branch, so the distance denominator stays 38 even when
		// collideDistance becomes 5.
		float focusDistanceMinusCollide = focusDistance - collideDistance;

		UnityEngine.Vector3 updatedTargetPosition = UnityEngine.Vector3.zero;
		int horizontalCheckRange = UnityEngine.Screen.width;

		Camera camera = UnityEngine.Camera.main;
		UnityEngine.Vector3 cameraDir = camera.transform.forward;
		Vector3 rayOrigin = player.weaponProjectile[0].transform.position;
		Vector3 playerPosition = player.transform.position;

		Vector3 playerForward = player.transform.forward;
		float minimumDotProductThreshold = 0.1f;
		GameObject updatedTargetGO = null;
		TargetMarker.TargetType updatedType = TargetMarker.TargetType.NONE;

		//we WON'T apply some of the logic to grenade use, because the results "feel" bad
		//for example, its more fun to launch grenades into the distance, vs simply relying on the tiny distance check above
		bool isGrenadeRunning = player.scriptWeapon[0].WeaponDBInstance.type == WeaponDatabase.WeaponType.ThrownGrenade;
		// Grenades skip Environment markers and widen the near band to 5 units.
		if(isGrenadeRunning)
		{
			ignoreTarget |= TargetMarker.TargetType.Environment;
			collideDistance = 5.0f;
		}

		foreach(TargetMarker marker in list)
		{
			if(marker)
			{				
				float targetMarkerCollideDistanceAddition = 0.0f;
				// The target types are bit flags, so any shared bit skips the marker.
				if((ignoreTarget & marker.targetType) > 0)
				{
					continue;
				}

				//triage ally targets lower
				if((marker.targetType & TargetMarker.TargetType.NPCAlly) > 0)
				{
					// Allies keep the maximum distance factor out to 7 units instead of 2, and
					// markers without a controller are zeroed inside that wider band.
					targetMarkerCollideDistanceAddition = 5.0f;
				}

				UnityEngine.Vector3 markerPosition = marker.GetPosition();
				CharController controller = marker.GetEnemyController();
				float targetScore = 1.0f;  //use our distance calc as a score, further away = lower score

				if(controller)
				{
					markerPosition = controller.GetHeadPos();
					if(!controller.hasBeenSeen())
					{
						targetScore = 0.001f; //override scoring for not being on the screen
					}
					else if(!controller.CanBeHit())
					{
						targetScore = 0.1f;//override scoring for not being on the screen
					}

				}

				// Markers behind the camera give a negative dot; since the other factors are
				// non-negative, the score drops to zero or below and the > 0 check rejects it.
				targetScore *= UnityEngine.Vector3.Dot(cameraDir, (markerPosition - rayOrigin).normalized);

				if((preferredTarget & marker.targetType) > 0)
				{
					if(preferredTarget == TargetMarker.TargetType.FORCETARGETTEST)
					{
						// FORCETARGETTEST outweighs any other bonus, so the forced marker wins if
						// it passes the screen check.
						targetScore *= 200000.0f;
					}
					else
					{
						targetScore *= 10.0f;
					}
				}

				//distance score to reduce likelihood of picking a target too far away! 
				Vector3 playerToTarget = markerPosition - playerPosition;
				
				float dotProduct = 1.0f;
				Vector3 playerToTargetNorm = playerToTarget.normalized;
				dotProduct = UnityEngine.Mathf.Clamp(Vector3.Dot(playerForward, playerToTargetNorm), 0.0f, 1.0f);

				targetScore *= dotProduct;

				float playerToTargetDistance = playerToTarget.magnitude;

				float distanceScore = playerToTargetDistance;
					
				// The factor is 2 inside the near band and falls linearly to 1 at 40 units. For
				// example, 21 units away gives (21 - 2) / 38 = 0.5, so the factor is 1.5.
				distanceScore -= (collideDistance + targetMarkerCollideDistanceAddition);
				distanceScore /= focusDistanceMinusCollide;
				distanceScore = UnityEngine.Mathf.Clamp(distanceScore, 0.0f, 1.0f);
				
				distanceScore = 1.0f + (1.0f - distanceScore);
				// A marker without a controller that is inside the near band scores 0 and can
				// never be chosen.
				if(controller == null && playerToTargetDistance < (collideDistance + targetMarkerCollideDistanceAddition))
				{
					//baaaad
					distanceScore = 0.0f;
				}
				
				targetScore *= distanceScore;

				// Candidates within 0.1 below the best so far still replace it, so among near ties
				// the later marker in the set wins.
				if(targetScore > (targetChoice - minimumDotProductThreshold) && targetScore > 0.0f)
				{
					// Normalises the screen x by width to test it against the edge margin.
					UnityEngine.Vector3 screenPos = camera.WorldToScreenPoint(markerPosition);
					float screenPosX = screenPos.x / (float)horizontalCheckRange;


					if(screenPosX > checkThreshold && screenPosX < (1.0f - checkThreshold))
					{
						targetChoice = targetScore;
						updatedTargetGO = marker.gameObject;
	
						updatedType = marker.targetType;
						updatedTargetPosition = marker.GetPosition();					
					}
				}
			}
		}
				
		if(updatedTargetGO)
		{
			target = updatedTargetGO;
			targetType = updatedType;

		}

		return updatedTargetPosition;
	}

	/// <summary>
	/// A target of type Enemy is checked with a real raycast; any other target type returns HitCar
	/// and aims straight at the target position.
	/// </summary>
	public override int DoAimRaycasts(ref RaycastHit hit, bool initialAim = false)
	{
		int result = (int)RayCastResult.NoHit;

		//everything but layer 8
		int layerMask = ~(1 << 8);
		
		// Rays start at the cover fire point, or at the head for thrown grenades.
		Vector3 rayOrigin = player.blendFromCoverFirePoint.transform.position;

		//undo this for thrown grenades 
		if(player.scriptWeapon[0].WeaponDBInstance.type == WeaponDatabase.WeaponType.ThrownGrenade)
		{			
			rayOrigin = player.GetHeadPos();
		}

		Vector3 aimAtWorld = new Vector3(0.0f, 0.0f, 0.0f);
		if(GetTargetPosition(ref aimAtWorld) == false)
		{
			//no where to aim, tell them they hit nothing and they're in pritty trouble...
			result = (int)RayCastResult.NoHit;
			return result;
		}

		Vector3 worldDir = aimAtWorld - rayOrigin;
		worldDir.Normalize();


		Ray ray = new Ray(rayOrigin, worldDir);

		// Set before the raycast so the target position is kept when the ray misses or the target
		// is not an Enemy.
		player.aimPositionRaycastHit = aimAtWorld;
		if(targetType == TargetMarker.TargetType.Enemy)
		{
			if (Physics.Raycast(ray.origin, ray.direction, out hit,Mathf.Infinity, layerMask))
			{		
				player.aimPositionRaycastHit = hit.point;
				// Only layer 9 counts as an enemy hit and gets the accuracy jitter; any other
				// collider yields HitCar at the hit point.
				if(hit.collider.gameObject.layer == 9)
				{				
					player.aimPositionRaycastHit = hit.point;
					
					result = (int)RayCastResult.HitEnemy;
					AdjustAimPositionForAimingStat();
		
				}
				else
				{
					result = (int)RayCastResult.HitCar;
				}
				
			}

			// Clearing target forces IsAiming or GetTargetPosition to pick a new one on the next
			// call.
			if(result == (int)RayCastResult.NoHit || result == (int)RayCastResult.Failed_TooClose)
			{
				target = null;
				targetType = TargetMarker.TargetType.NONE;
			}
		}
		else
		{
			result = (int)RayCastResult.HitCar;
		}

		return result;
	}





}

/// <summary>
/// Keeps aggression at 1, draws burst length independent of aggression and prefers Environment
/// markers half the time.
/// </summary>
public sealed class Player_AIUser_Brain : Player_AI_Brain
{
	/// <summary>
	/// This override skips the main-player follow and the minimumAggression clamp; the inherited
	/// UpdateBrain can still apply the debug override afterwards.
	/// </summary>
	public override void UpdateAggression()
	{
		//just always be super aggressive
		aggression = 1.0f;
	}

	/// <summary>
	/// The burst starts at 0.65..2 s (lerp of 0.1..1) and then gets the same reload and Minigun
	/// additions; hyperAggressive is not applied here.
	/// </summary>
	public override float GetNewFireTimer()
	{
		float aggressionValue = UnityEngine.Random.Range(0.1f, 1.0f);
				
		float result =  UnityEngine.Mathf.Lerp(fireTimer_min, fireTimer_max, aggressionValue);
		if(player.scriptWeapon[0])
		{
			float reloadTimeAdditive = player.scriptWeapon[0].fireReadyTime;
			
			result += reloadTimeAdditive * 2.0f;

			//auto aiming is no bueno with miniguns~
			if(player.scriptWeapon[0].WeaponDBInstance.animType == "Minigun")
			{
				result += 6.0f;
			}
		}
		
		return result;
	}

	public override bool GetTargetPosition(ref Vector3 aimAtWorld)
	{
		//we're wanting to aim at missiles 50% of time
		TargetMarker.TargetType focusTarget = TargetMarker.TargetType.Enemy;
		// The int overload excludes the upper bound, so 0..49 out of 0..99 is exactly half.
		if(UnityEngine.Random.Range(0, 100) < 50)
		{
			focusTarget = TargetMarker.TargetType.Environment;
		}

		aimAtWorld = UpdateTarget(focusTarget, TargetMarker.TargetType.Player);
		
		if(target)
		{
			CharController controller = target.GetComponent<CharController>();
			if(controller)
			{
				aimAtWorld = controller.GetHeadPos();
			}
			
			return true;
		}
		
		return false;
	}
}

/// <summary>
/// Ally brain: aggression fixed at 1, no accuracy offset, no pause between bursts and enemy-only
/// targeting.
/// </summary>
public class Player_AIAlly_Brain : Player_AI_Brain
{
	public Player_AIAlly_Brain()
	{
		aggression = 1.0f;
		fireTimer = 0.0f;
		firePauseTimer = 0.0f;
	}

	public override BrainType GetBrainType()
	{
		return BrainType.bt_player_ai_ally;
	}

	public override void UpdateAggression ()
	{
		aggression = 1.0f;
		// Reset every update, so AdjustAimPositionForAimingStat always adds a zero offset for
		// allies.
		player.maximumAccuracyOffset = 0.0f;
	}
	
	public override float GetNewFirePauseTimer()
	{
		return 0.0f;
	}
	
	public override float GetNewFireTimer()
	{
		// The inherited Initialise still sets a 5 s first pause (2.5 s for names with "2"). After
		// the first 30 s burst and that pause, each expired burst finds the pause at 0 and redraws
		// straight away.
		return 30.0f;
	}

	/// <summary>
	/// Replaces the inherited UpdateBrain, so the debug aggression override never applies to
	/// allies.
	/// </summary>
	public override void UpdateBrain ()
	{
		UpdateAggression();
	}

	public override bool GetTargetPosition(ref Vector3 aimAtWorld)
	{
		bool result = base.GetTargetPosition(ref aimAtWorld);
		
		return result;
	}

	public override Vector3 UpdateTarget(TargetMarker.TargetType preferredTarget = TargetMarker.TargetType.ALL, TargetMarker.TargetType ignoreTarget = TargetMarker.TargetType.Player | TargetMarker.TargetType.Environment | TargetMarker.TargetType.Pickup)
	{
		// Ignores the arguments: every caller gets Enemy preferred and Player, Environment and
		// Pickup excluded.
		return base.UpdateTarget(TargetMarker.TargetType.Enemy, TargetMarker.TargetType.Player | TargetMarker.TargetType.Environment | TargetMarker.TargetType.Pickup);
	}
}

/// <summary>
/// Human brain: aim comes from the mouse position and left button, with horizontal auto-aim onto
/// markers when the spread rays find no enemy.
/// </summary>
public sealed class Player_User_Brain : Player_Brain_Base
{
	//projected down the screen and judged against some tolerance
	[NonSerialized]public float horizontalHitCheck = 0.05f;

	/// <summary>
	/// Centre ray first, then unit offsets right, left, up and down, scaled in pixels by spray.
	/// Index 0 alone sets the default aim point.
	/// </summary>
	private Vector3[] raySprayOffsets;
	bool useHorizontalAutoAim = true;
	
	Vector2 forceAimMousePos;
	/// <summary>
	/// Reset to false at the start of each DoAimRaycasts and read there and in UpdateTarget.
	/// </summary>
	bool bInBottomRowAiming = false;
	
	public Player_User_Brain()
	{
		raySprayOffsets = new Vector3[5];
		raySprayOffsets[0] = new Vector3(0, 0, 0);
		raySprayOffsets[1] = new Vector3(1, 0, 0);
		raySprayOffsets[2] = new Vector3(-1, 0, 0);
		raySprayOffsets[3] = new Vector3(0, 1, 0);
		raySprayOffsets[4] = new Vector3(0, -1, 0);

	}

	public override BrainType GetBrainType()
	{
		return BrainType.bt_player_human;
	}

	public override void UpdateBrain ()
	{
		UpdateAggression();
	}

	/// <summary>
	/// The goal is 1 while attacking with ammo, 0.5 while attacking empty, 0 while neither
	/// attacking nor reloading, and unchanged while reloading. Aggression moves 10% of the gap per
	/// frame, so starting from 0 it goes 0.1, then 0.19.
	/// </summary>
	public override void UpdateAggression()
	{
		float desiredAggression = aggression;
		
		
		if(player.IsAttacking())
		{
			if(player.scriptWeapon[0].GetCurrentClipAmmo() > 0)
			{
				desiredAggression = 1.0f;
			}
			else
			{
				desiredAggression = 0.5f;
			}
		}
		//but our buddy isn't?
		else if(player.IsReloading() == false)
		{
			desiredAggression = 0.0f;
		}
		
		aggression = UnityEngine.Mathf.Lerp(aggression, desiredAggression, 0.1f);
	}

	public override bool IsAiming()
	{
		if(player.logicController.GetLogicMode() == (int)LogicController.LogicModes.TutorialFreezeAim)
		{
			return true;
		}
		
		// The release timer starts only on the frame the button goes down, not while it is held.
		if(UnityEngine.Input.GetMouseButtonDown(0))
		{
			player.InitReleaseTimer();
		}
		return UnityEngine.Input.GetMouseButton(0) && !HUD_3DPressHandling.mouseOverButton();
	}

	public override int DoAimRaycasts(ref RaycastHit hit, bool initialAim = false)
	{
		Vector3 aimPoint = player.GetAdjustedAimPosition();

		bool bTutorialFreezeAim = player.logicController.GetLogicMode() == (int)LogicController.LogicModes.TutorialFreezeAim;
		// During the tutorial freeze the aim is locked to screen centre, except on the initial
		// aim.
		if(bTutorialFreezeAim && !initialAim)
		{
			aimPoint.x = UnityEngine.Screen.width/ 2;
			aimPoint.y = UnityEngine.Screen.height / 2;
		}
		
		if(HUD_DebugOptions.Instance.IsShowing == false && HUD_DebugOptions.Instance.forceAimMode)
		{
			// Debug force-aim captures the pointer only while the right button is held; otherwise
			// it reuses the last capture, which is zero until the first one.
			if(Input.GetMouseButton(1))
			{
				forceAimMousePos = player.GetAdjustedAimPosition();
			}
			aimPoint = forceAimMousePos;
		}

		bInBottomRowAiming = false;
		
		Vector3 rayStart = player.blendFromCoverFirePoint.transform.position;
		
		int maxRaysPerShot = 5;

		int result = (int)RayCastResult.NoHit;

		//everything but layer 8
		int layerMask = ~(1 << 8);
		
		// Spread in pixels, for example 0.01 × 1920 = 19.2 px between the centre and side rays.
		float spray = HUD_DebugOptions.Instance.aimRaycastSpread * (float)UnityEngine.Screen.width;

		Vector3 raycastHitPos = Vector3.zero;

		//dont allow to hit cars in this mask
		layerMask &= ~(1 << 18); 

		for(int iterRays = 0; iterRays < maxRaysPerShot; iterRays++)
		{			
			Ray ray = UnityEngine.Camera.main.ScreenPointToRay (aimPoint + raySprayOffsets[iterRays] * spray);
			

			//if the aim ended up below the players feet, move the ray's origin(?) forward and try to aim there instead~
			float aimHeightDif = ray.origin.y - player.transform.position.y;
			// A ray starting below the player's feet is moved forward along its direction by
			// |height difference / direction.y| + 1. With a difference of -2 and direction.y of
			// -0.5, that is 5 units.
			if(aimHeightDif < 0.0f)
			{
				//dot with the normal look vector
				float ghostDist = Mathf.Abs(aimHeightDif / ray.direction.y);
				ghostDist += 1.0f; //+1.0f cop out add
				ray.origin = ray.origin + ray.direction*ghostDist;
			}


			//pointer to world 3D space using a ray~
			if(iterRays == 0)
			{
				player.aimPositionRaycastHit = ray.origin + ray.direction * 50.0f;

				//raw position, no ads etc
				player.aimPosRaw = player.aimPositionRaycastHit;
				raycastHitPos = player.aimPositionRaycastHit;
			}
			
			Color debugColor = Color.black;
			if (Physics.Raycast(ray.origin, ray.direction, out hit,Mathf.Infinity, layerMask))
			{		
				if(iterRays == 0)
				{
					raycastHitPos = hit.point;
					player.aimPositionRaycastHit = hit.point;
				}

				if(hit.collider.gameObject.layer == 9)
				{				
					player.aimPositionRaycastHit = hit.point;
					
					//strafing allows aiming at these layers
					result = (int)RayCastResult.HitEnemy;
					debugColor = Color.red;
				}
				else if(result == (int)RayCastResult.NoHit)
				{
					if(hit.collider.gameObject.layer == 12 || hit.collider.gameObject.layer == 17) //env, pickups
					{
						player.aimPositionRaycastHit = hit.point;

						result = (int)RayCastResult.HitCar;
						debugColor = Color.blue;
					}
					else
					{
						debugColor = Color.yellow;
					}
				}
			}

			//if we hit an enemy, use this as our aim!
			if(result == (int)RayCastResult.HitEnemy)
			{
				break;
			}
		}

		//grenade redux; dont autoaim, but do gravity cast from launcher position~
		bool bThrowingGrenade = player.scriptWeapon[0].WeaponDBInstance.type == WeaponDatabase.WeaponType.ThrownGrenade;

		bool canAutoAim = true;

		// Auto-aim is considered only when no ray hit layer 9.
		bool bCanDoAutoAim = result == (int)RayCastResult.NoHit || result == (int)RayCastResult.HitCar;
		
		if(HUD_DebugOptions.Instance.strictBottomRowAiming)
		{
			// bInBottomRowAiming is still false from the reset above, so strict mode allows
			// auto-aim only on NoHit, and the non-strict branch leaves the flag as it was.
			bCanDoAutoAim &= bInBottomRowAiming;
			bCanDoAutoAim |= result == (int)RayCastResult.NoHit;
		}
		else
		{
			bCanDoAutoAim |= bInBottomRowAiming && result != (int)RayCastResult.HitEnemy;
		}

		if(bThrowingGrenade)
		{
			// For grenades, auto-aim follows the reset flag, and the aim reverts to the centre-ray
			// point, dropping any updates from the side rays.
			bCanDoAutoAim = bInBottomRowAiming;
			player.aimPositionRaycastHit = raycastHitPos;
		}

		if(useHorizontalAutoAim && canAutoAim && bCanDoAutoAim)
		{
			TargetMarker.TargetType ignoreTargets = TargetMarker.TargetType.Player;
			
			if(bThrowingGrenade)
			{
				ignoreTargets |= (TargetMarker.TargetType.NPCAlly | TargetMarker.TargetType.Environment | TargetMarker.TargetType.Pickup);
			}
			
			// The user UpdateTarget clears target first, so a non-null target here was chosen by
			// this call.
			Vector3 rayTarget = UpdateTarget(TargetMarker.TargetType.Enemy, ignoreTargets);	
			
			if(target)
			{
				Vector3 originalTargetPos = rayTarget;
				Vector3 targetHeadPos = rayTarget;
				CharController controller = target.GetComponent<CharController>();
				if(controller != null)
				{
					targetHeadPos = controller.GetHeadPos();
					originalTargetPos = controller.transform.position;
				}

				// Aims from the fire point at the target's root and accepts any hit on the mask,
				// not only the target. Non-grenades then aim 80..100% of the way from the root to
				// the head.
				Ray newRay = new Ray(rayStart, originalTargetPos - rayStart);

				//get occluded~
				if (Physics.Raycast(newRay.origin, newRay.direction, out hit,Mathf.Infinity, layerMask))
				{
					if(bThrowingGrenade)
					{
						player.aimPositionRaycastHit = originalTargetPos;
					}
					else
					{
						float interp = UnityEngine.Random.Range(0.8f, 1.0f);
						
						player.aimPositionRaycastHit = Vector3.Lerp(originalTargetPos, targetHeadPos, interp);
					}
					result = (int)RayCastResult.HitEnemy;
				}
			}
		}

		//if we're gonna hit ourself, return failure code
		Vector3 toTarget = player.aimPositionRaycastHit - rayStart;
		toTarget.y = 0.0f;
		Vector3 forward = player.transform.forward;
		forward.y = 0.0f;
		forward.Normalize();

		float dotTest = Vector3.Dot(forward, toTarget);
		if(dotTest < 0.0f)
		{
			result = (int)RayCastResult.Failed_TooClose;
		}
		else if(toTarget.sqrMagnitude < 1.0f)
		{
			result = (int)RayCastResult.Failed_TooClose;
		}
		else 
		{
			//too close and falling through the ground? do this instead~
			if(toTarget.sqrMagnitude < 3*3)
			{
				if(player.aimPositionRaycastHit.y - player.transform.position.y < 0.1f)
				{			
					result = (int)RayCastResult.Failed_TooClose;
				}
			}
		}

		return result;
	}

	/// <summary>
	/// target is cleared first, so a search with no candidates leaves it null, unlike the AI
	/// version. Each score multiplies the hittable weight, the horizontal closeness to the aim, the
	/// radial closeness, the debug multiplier, a 1..2 distance factor over 2.5..300 units and the
	/// preference bonus.
	/// </summary>
	public override Vector3 UpdateTarget(TargetMarker.TargetType preferredTarget = TargetMarker.TargetType.ALL, TargetMarker.TargetType ignoreTarget = TargetMarker.TargetType.Player)
	{
		float checkRange = UnityEngine.Screen.width * horizontalHitCheck;

		target = null;
		
		HashSet<TargetMarker> list = TargetMarkerManager.GetTargetMarkerList(TargetMarker.TargetType.ALL);
		
		float targetChoice = -1.0f;
		
		UnityEngine.Vector3 updatedTargetPosition = UnityEngine.Vector3.zero;

		float collideDistance = 2.5f;
		float focusDistance = 300.0f;
		float focusDistanceMinusCollide = focusDistance - collideDistance;

		float screenMaxDist = UnityEngine.Mathf.Sqrt((float)(UnityEngine.Screen.width * UnityEngine.Screen.width + UnityEngine.Screen.height * UnityEngine.Screen.height));
		
		GameObject updatedTargetGO = null;
		
		TargetMarker.TargetType updatedType = TargetMarker.TargetType.NONE;

		float checkThreshold = 0.1f;
		
		Vector3 playerForward = player.transform.forward;
		playerForward.y = 0.0f;
		playerForward.Normalize();

		Camera camera = UnityEngine.Camera.main;
		UnityEngine.Vector3 playerPosition = player.transform.position;

		float dist_mult = HUD_DebugOptions.Instance.aimDistMult;
		Vector3 adjustedAimPos = player.GetAdjustedAimPosition();

		foreach(TargetMarker marker in list)
		{
			if(marker)
			{			
				if((ignoreTarget & marker.targetType) > 0)
				{
					continue;
				}
								
				UnityEngine.Vector3 markerPosition = marker.GetPosition();
				CharController controller = marker.GetEnemyController();
				float screenWeight = 1.0f;  //use our distance calc as a score, further away = lower screenWeight
				float distance = 0.0f;
				float screenPosWeight = 0.0f;

				// Markers without a controller use their cached screen position; markers with a
				// controller are reprojected from the head.
				UnityEngine.Vector3 screenPos = marker.vScreenPos;
				
				if(controller)
				{
					markerPosition = controller.GetHeadPos();
					screenWeight = controller.CanBeHit() ? 1.0f : 0.1f;
					screenPos = camera.WorldToScreenPoint(markerPosition);
				}

				// Weight falls linearly with the horizontal pixel gap: a 48 px gap against a 96 px
				// range gives 0.5, and 96 px or more gives 0.
				screenPosWeight = UnityEngine.Mathf.Abs(UnityEngine.Mathf.Abs(screenPos.x - adjustedAimPos.x) / checkRange);
				screenPosWeight = 1.0f - UnityEngine.Mathf.Clamp(screenPosWeight, 0.0f, 1.0f);
				
				if(screenPos.x < 0.0f || screenPos.x > UnityEngine.Screen.width)
				{
					screenPosWeight = 0.0f;
				}

				distance = (screenPos - adjustedAimPos).magnitude;
				// Radial closeness against the screen diagonal: on 1920x1080 (diagonal about 2203)
				// a 110 px gap gives about 0.95.
				distance = UnityEngine.Mathf.Abs(1.0f - (distance / screenMaxDist));

				//env has fixed weight
				if((marker.targetType & TargetMarker.TargetType.Environment) > 0)
				{
					// Environment markers count only within 10% of the diagonal from the aim, then
					// take a fixed weight large enough to beat most other markers.
					if(distance < 0.9f)
					{
						continue;
					}

					screenWeight = 500000.0f;
				}
				else if(HUD_DebugOptions.Instance.strictBottomRowAiming && bInBottomRowAiming == false)
				{
					// In strict mode without bottom-row aiming, other markers face the same 10%
					// radial limit.
					if(distance < 0.9f)
					{
						continue;
					}
				}

				screenWeight *= distance * dist_mult;
				screenWeight *= screenPosWeight;
				
				//distance score to reduce likelihood of picking a target too far away!
				Vector3 playerToTarget = markerPosition - playerPosition;
				
				float playerToTargetDistance = playerToTarget.magnitude;

				float distanceScore = playerToTargetDistance;
				
				
				distanceScore -= collideDistance;
				distanceScore /= focusDistanceMinusCollide;
				distanceScore = UnityEngine.Mathf.Clamp(distanceScore, 0.0f, 1.0f);
				
				distanceScore = 1.0f + (1.0f - distanceScore);
				if(controller == null && playerToTargetDistance < collideDistance)
				{
					//baaaad
					distanceScore = 0.0f;
				}

				screenWeight *= distanceScore;
				
				//apply our preference bias for selecting a target!
				if((preferredTarget & marker.targetType) > 0)
				{
					if(preferredTarget == TargetMarker.TargetType.FORCETARGETTEST)
					{
						screenWeight *= 200000.0f;
					}
					else
					{
						screenWeight *= 10.0f;
					}
				}

				// Same tie rule as the AI version: a candidate within 0.1 below the best still
				// replaces it.
				if(screenWeight > (targetChoice - checkThreshold) && screenWeight > 0.0f)
				{
					targetChoice = screenWeight;
					updatedTargetGO = marker.gameObject;
					updatedType = marker.targetType;
					updatedTargetPosition = marker.GetPosition();
				}
			}
		}
		
		if(updatedTargetGO)
		{
			target = updatedTargetGO;
			targetType = updatedType;
		}

		return updatedTargetPosition;
	}
}

/*
 * Drives the main Unity camera through a set of modes, one at a time: tracking an animated camera,
 * moving in a straight line or along a spline to a cover point, resting at a cover point with hit
 * and recoil shake, handing control to a race controller, or leaving the camera to game-side code.
 * The Start* calls set the mode, capture a starting pose and reset the movement timer, and Update
 * then runs the current mode's update each frame. CorrectFOV runs after that: it applies
 * targetVFOV, scales it and tilts the camera on portrait screens, and adds the zoom-track layer on
 * top. Each End* call snaps the camera to its end camera and calls StartAtCoverPoint, which turns
 * the current pose into the resting pose. Update does nothing until gotCamera is set by
 * UpdateCameraWithProxy or SetStartingCamera.
 */
using UnityEngine;
using ZALVATIA;

public sealed class CameraManager : MonoSingletonAuto<CameraManager>
{
	/// <summary>
	/// Update calls a per-mode method for most modes. None and Static only get CorrectFOV, which
	/// restores preRotatedRot each frame. GamesideCoverPointControl skips CorrectFOV as well.
	/// </summary>
	public enum CameraMode
	{
		None = 0,
		Static,
		TrackPlayer,
		MoveToCoverPoint,
		SplineToCoverPoint,
		AtCoverPoint,
		GamesideCoverPointControl,
		RaceCamera
	}
	
	private enum CameraSubMode
	{
		None = 0,
		TrackPlayer,
		TrackPlayerEaseOut
	}
	
	/// <summary>
	/// The numeric values index recoilAmountAdd (SMG 0, Shotgun 1, Sniper 2), so this order must
	/// match that array.
	/// </summary>
	public enum Weapon
	{
		SMG,
		Shotgun,
		Sniper
	}
	
#region Event methods
	public void Start()
	{
		RegisterEventListeners();
		gotCamera = false;
		cameraMode = CameraMode.None;
	}
	
	/// <summary>
	/// Each handler ignores its sender and args. Reassigning d creates a new delegate each time, so
	/// the listeners already added keep their own handlers.
	/// </summary>
	void RegisterEventListeners()
	{
		ZALVATIA.EventSet.EventDelegate d;
		d = delegate(MonoBehaviour obj, System.EventArgs args)
		{
			OnLevelReady();
		};
		EventManager.AddListener( "OnLevelReady", d );
		d = delegate(MonoBehaviour obj, System.EventArgs args)
		{
			OnLevelExit();
		};
		EventManager.AddListener( "OnLevelExit", d );
		d = delegate(MonoBehaviour obj, System.EventArgs args)
		{
			OnFrontEndExit();
		};
		EventManager.AddListener( "OnFrontEndExit", d );
		d = delegate(MonoBehaviour obj, System.EventArgs args)
		{
			OnBootResourcesLoaded();
		};
		EventManager.AddListener( "OnBootResourcesLoaded", d );		
	}
	
	/// <summary>
	/// Clearing gotCamera makes Update idle until a new starting camera or proxy arrives. Any zoom
	/// in progress is cancelled outright.
	/// </summary>
	void OnLevelReady()
	{
		gotCamera = false;
		zoomTrackPhase = zoomTrackPhases.Inactive;
		zoomTrackChar = null;
		zoomTrackPoint = false;
	}
	
	/// <summary>
	/// Unlike OnLevelReady, this leaves zoomTrackPhase unchanged.
	/// </summary>
	void OnLevelExit()
	{
		gotCamera = false;
		zoomTrackChar = null;
		zoomTrackPoint = false;
	}
	
	public static void SetPlayerObj( Player playerobj )
	{
		Instance.playerObj = playerobj;
	}	
	
	/// <summary>
	/// Returns the requested FOV, not the live fieldOfView, which CorrectFOV may rescale for
	/// portrait screens or narrow for a zoom.
	/// </summary>
	public float GetCameraFOV()
	{
		return Instance.targetVFOV;
	}
	
	/// <summary>
	/// Returns the stored base position. During a move this is the start of the transition, not
	/// where the camera is now.
	/// </summary>
	public Vector3 GetCameraPosition()
	{
		return Instance.initialCameraPos;
	}
	
	public Quaternion GetCameraRot()
	{
		return Instance.initialCameraRot;
	}

	/// <summary>
	/// Copies the proxy pose into the base pose and, if a main camera exists, applies it right away
	/// so it shows before the next Update. preRotatedRot is set too, so CorrectFOV in None or
	/// Static mode restores this rotation.
	/// </summary>
	public static void UpdateCameraWithProxy( CameraProxy proxyCam )
	{
		Instance.gotCamera = true;
		Instance.targetVFOV = Instance.initialVFOV = AspectCorrectFOV1610(proxyCam.FieldOfView);
		Instance.initialCameraRot = proxyCam.transform.rotation;
		Instance.preRotatedRot = proxyCam.transform.rotation;
		Instance.initialCameraPos = proxyCam.transform.position;
		
		if( Camera.main )
		{
			Camera.main.transform.rotation = Instance.initialCameraRot;
			Camera.main.transform.position = Instance.initialCameraPos;
			Instance.CorrectFOV();
		}
	}
	
	/// <summary>
	/// Same as UpdateCameraWithProxy, but it does not set gotCamera. If no camera was supplied
	/// before, Update keeps idling. AspectCorrectFOV1610 returns its input unchanged, so both
	/// branches store fov as given.
	/// </summary>
	public static void SetCamera( Vector3 vPos, Quaternion qRot, float fov, bool bAspectCorrect = true )
	{
		if( bAspectCorrect )
		{		
			Instance.targetVFOV = Instance.initialVFOV = AspectCorrectFOV1610(fov);
		}
		else
		{
			Instance.targetVFOV = Instance.initialVFOV = fov;
		}
		Instance.initialCameraRot = Instance.preRotatedRot = qRot;
		Instance.initialCameraPos = vPos;
		
		if( Camera.main )
		{
			Camera.main.transform.rotation = Instance.initialCameraRot;
			Camera.main.transform.position = Instance.initialCameraPos;
			Instance.CorrectFOV();
		}
	}	
	
	/// <summary>
	/// A null or destroyed camera fails Unity's bool check and leaves every field unchanged.
	/// </summary>
	public static void SetStartingCamera( Camera startCamera )
	{
		if( !startCamera )
		{
			return;
		}
		
		Instance.gotCamera = true;
		Instance.targetVFOV = Instance.initialVFOV = AspectCorrectFOV1610(startCamera.fieldOfView);
		Instance.initialCameraRot = startCamera.transform.rotation;
		Instance.preRotatedRot = startCamera.transform.rotation;
		Instance.initialCameraPos = startCamera.transform.position;
		
		if( Camera.main )
		{
			Camera.main.transform.rotation = Instance.initialCameraRot;
			Camera.main.transform.position = Instance.initialCameraPos;
			Instance.CorrectFOV();
		}
	}
	
	public static float GetCameraAAAMult()
	{
		return Instance.cameraAAAMult;
	}
	
	/// <summary>
	/// Only switches between AtCoverPoint and GamesideCoverPointControl, and returns true only when
	/// the mode changed. For example, asking for game-side control while in TrackPlayer returns
	/// false and changes nothing.
	/// </summary>
	public static bool SetGameSideCoverPointControl( bool val )
	{
		if( val )
		{
			if( Instance.cameraMode == CameraMode.AtCoverPoint )
			{
				Instance.cameraMode = CameraMode.GamesideCoverPointControl;
				return true;
			}
		}
		else
		{
			if( Instance.cameraMode == CameraMode.GamesideCoverPointControl )
			{
				Instance.cameraMode = CameraMode.AtCoverPoint;
				return true;
			}
		}
		return false;
	}
	
	void Update()
	{
		if( !Camera.main )
		{
			return;
		}
		
		if( !gotCamera )
		{
			return;
		}
		
		switch( cameraMode )
		{
			case CameraMode.AtCoverPoint:
			{
				UpdateAtCoverPoint();
			}
			break;
			case CameraMode.TrackPlayer:
			{
				UpdateTrackPlayer();
			}
			break;
			case CameraMode.MoveToCoverPoint:
			{
				UpdateMoveToCoverPoint();
			}
			break;
			case CameraMode.SplineToCoverPoint:
			{
				UpdateSplineToCoverPoint();
			}
			break;
			case CameraMode.RaceCamera:
			{
				UpdateRaceCamera();
			}
			break;
			case CameraMode.GamesideCoverPointControl:
			{
				// Returning here also skips the portrait tilt and the zoom-track layer, so
				// game-side code owns the whole transform.
				return; //no fov update when gameside control
			}
		}
		
		CorrectFOV();
	}
	
	/// <summary>
	/// Returns its input unchanged. Every FOV taken from a camera passes through here.
	/// </summary>
	static float AspectCorrectFOV1610( float verticalFOV )
	{
		return verticalFOV;
	}
	
	/// <summary>
	/// Computes hfov = 2·atan(tan(v/2)·aspect) using the main camera's aspect. For example, v=28°
	/// at 16:9 gives tan14°=0.249, ×1.778=0.443, atan=23.9°, so hfov≈47.8°.
	/// </summary>
	static float AspectCorrectVtoH( float verticalFOV )
	{
		float verticalFOV_rad = Mathf.Deg2Rad * verticalFOV;
		float aspect = Camera.main.aspect;
		float halfVFOV_Tan = Mathf.Tan( verticalFOV_rad / 2.0f );
		float halfHFOV_Tan = halfVFOV_Tan * aspect;
		float halfHFOV_Rad = Mathf.Atan( halfHFOV_Tan );
		float horizFOV = Mathf.Rad2Deg * 2.0f * halfHFOV_Rad;
		return horizFOV;		
	}

	static float AspectCorrectVtoH( float verticalFOV, float aspect )
	{
		float verticalFOV_rad = Mathf.Deg2Rad * verticalFOV;
		float halfVFOV_Tan = Mathf.Tan( verticalFOV_rad / 2.0f );
		float halfHFOV_Tan = halfVFOV_Tan * aspect;
		float halfHFOV_Rad = Mathf.Atan( halfHFOV_Tan );
		float horizFOV = Mathf.Rad2Deg * 2.0f * halfHFOV_Rad;
		return horizFOV;		
	}
	
	/// <summary>
	/// Because tan(atan(x))=x, the ratio reduces to (9/16)/Aspect, so the result is
	/// vfov·0.5625/Aspect in degrees. At 9:16 the FOV is unchanged. At aspect 0.5, 28° becomes
	/// 31.5°. At 0.75, 28° becomes 21°. CorrectFOV only calls this when aspect is below 1.
	/// </summary>
	public float CalculateAspectCorrectedVFOV( float vfov, float Aspect )
	{
		const float RenderTargetAspect = 9.0f / 16.0f; //9:16 aspect 
		
		float refHFOV = AspectCorrectVtoH( vfov, RenderTargetAspect );
		float cameraHFOV = AspectCorrectVtoH( vfov, Aspect );
		
		float refH_Tan = Mathf.Tan( Mathf.Deg2Rad * refHFOV / 2.0f );
		float cameraH_Tan = Mathf.Tan( Mathf.Deg2Rad * cameraHFOV / 2.0f );
		
		float absFOVAdjust = refH_Tan / cameraH_Tan;
		
		float correctVFOV = vfov * absFOVAdjust;
		
		return correctVFOV;
	}

	/// <summary>
	/// Maps the aspect linearly from 9/16 (0) to 2/3 (1), clamps it, then scales by cameraAAAMult
	/// to get a pitch in degrees. For example, aspect 0.6 gives (0.6−0.5625)/0.1042≈0.36, times the
	/// multiplier.
	/// </summary>
	public float CalculateAspectCorrectedAngleAdjust( float aspect )
	{
		//hack to adjust the angle up a little to match the designers' screens
		float refAspect = 9.0f / 16.0f;
		float minAspect = 2.0f / 3.0f;
		float aspDiff = minAspect - refAspect;
		float angleAdjust = Mathf.Clamp( (aspect - refAspect) / (aspDiff), 0.0f, 1.0f ) * cameraAAAMult;
		return angleAdjust;
	}
	
	/// <summary>
	/// None and Static modes don't rewrite the transform each frame, so the rotation from before
	/// the tilt is restored first. Without this, the portrait tilt would add up over frames.
	/// </summary>
	void CorrectFOV()
	{
		if( cameraMode == CameraMode.None || cameraMode == CameraMode.Static )
		{
			Camera.main.transform.rotation = preRotatedRot;
		}
		
		if( Camera.main.aspect < 1.0f )
		{
			Camera.main.fieldOfView = CalculateAspectCorrectedVFOV( targetVFOV, Camera.main.aspect );
			float angleAdjust = CalculateAspectCorrectedAngleAdjust( Camera.main.aspect );
	
			// Saves the rotation from before the tilt so a later None or Static frame, or
			// StartSplineToCoverPoint, can use it.
			preRotatedRot = Camera.main.transform.rotation;
	
			Camera.main.transform.Rotate( angleAdjust, 0.0f, 0.0f, Space.Self );
	
			// postRotatedRot is the base the zoom-track slerp starts from, so the zoom turns away
			// from the tilted view.
			postRotatedRot = Camera.main.transform.rotation;
		}
		else
		{
			Camera.main.fieldOfView = targetVFOV;
			postRotatedRot = Camera.main.transform.rotation;
		}
		
		// Runs last so the zoom reads the fieldOfView just set above. This means the zoom narrows
		// from the base FOV each frame instead of compounding.
		UpdateLookAtZoom();
	}
#endregion

#region Shake
	/// <summary>
	/// Gates Update. It is set by UpdateCameraWithProxy and SetStartingCamera, and cleared on level
	/// ready and level exit.
	/// </summary>
	bool gotCamera;
	/// <summary>
	/// Starting pose for transitions. At a cover point with no coverPointCamera, it is also the
	/// pose the camera returns to each frame.
	/// </summary>
	Quaternion initialCameraRot;
	Vector3 initialCameraPos;
	Quaternion preRotatedRot;
	Quaternion postRotatedRot;
	/// <summary>
	/// Pitch in degrees applied at aspect 2/3 and wider (but below 1), through
	/// CalculateAspectCorrectedAngleAdjust.
	/// </summary>
	public float cameraAAAMult;

	public float targetVFOV = 28; //fudge fullscreen for UI
	public float initialVFOV = 28; //fudge fullscreen for UI
	
	/// <summary>
	/// Seconds between new random motion targets in AddMotion. The *Mag values are full ranges, and
	/// each target is offset by half its range.
	/// </summary>
	public float motionShakeHold = 0.4f;
	public float motionShakeVMag = 8f;
	public float motionShakeHMag = 8f;
	public float motionShakeZMag = 16f;
	/// <summary>
	/// The V, H and Z values are the current motion rotation. The *T values are the targets they
	/// ease toward.
	/// </summary>
	public float motionShakeTimer = 0.0f;
	public float motionShakeV = 0.0f;
	public float motionShakeH = 0.0f;
	public float motionShakeZ = 0.0f;
	public float motionShakeVT = 0.0f;
	public float motionShakeHT = 0.0f;
	public float motionShakeZT = 0.0f;
	
	CamShake hitShake = new CamShake(); // instance for shakes from hits / explosions
	CamShake recoilShake = new CamShake(); // instance for recoil from shooting gun
	
	TrackPlayerInfoEx trackPlayerInfo = new TrackPlayerInfoEx();
	Player playerObj = null;
	float distanceToPlayer = 5.0f;
	MoveToCoverPointInfo moveToCoverPointInfo;
	SplineToCoverPointInfo splineToCoverPointInfo;

	/// <summary>
	/// Seconds since the current transition started. It is reset by StartTrackPlayer,
	/// StartMoveToCoverPoint and StartSplineToCoverPoint.
	/// </summary>
	float cameraMovementTimer = 0.0f;
	float cameraMovementTimerNorm = 0.0f; 		// use this for scale UI, etc
	CameraMode cameraMode = CameraMode.None;
	
	/// <summary>
	/// Set by EndMoveToCoverPoint. When it is set, UpdateAtCoverPoint follows this camera instead
	/// of the stored resting pose.
	/// </summary>
	Camera coverPointCamera = null;
	
	/// <summary>
	/// Saved by StartRaceCamera and restored by EndRaceCamera.
	/// </summary>
	CameraMode prevMode;

	
	// turn down multiplier of recoil as you get to the max
	public float recoilAmountMax = 0.5f;
	// amout to add for a shot from smg, shotgun, sniper
	public float[] recoilAmountAdd = {0.5f, 0.5f, 0.25f};
	/// <summary>
	/// Passed as the duration of each recoil shake.
	/// </summary>
	public float recoilSubTime = 0.18f;
	/// <summary>
	/// Added to the weapon's amount in Recoil. StartAtCoverPoint resets it to zero.
	/// </summary>
	float recoilAmount = 0f;
	// time since last shot
	float recoilSubTimer = 0f;
	// amount to take off recoil after time is up
	public float recoilAmountSub = 5f;
	
	// negative is down, positive is up
	// should probably take the normal of hit dir to adjust further.
	public float rotMagnitude = -1.66f;
	public float posMagnitude = -0.37f;

	public static float CameraMovementTimerNorm 
	{
		get { return Instance.cameraMovementTimerNorm; }
		private set{ Instance.cameraMovementTimerNorm = value; }
	}

	public static CameraManager.CameraMode GetCameraMode()
	{
		return CameraManager.Instance.cameraMode;
	}
	
	/// <summary>
	/// shakeAngle = atan2(−x, z)+π/2 in radians, from the attacker's forward, or from the manager's
	/// own forward if there is no attacker. For example, forward (0,0,1) gives π/2, and forward
	/// (1,0,0) gives 0.
	/// </summary>
	public static void TakeHit( HitInfo hitInfo )
	{
		Instance.hitShake.ActivateShake( 1f, 1f );
		
		Vector3 hitDir = Instance.gameObject.transform.forward;
		if( hitInfo.attackingObject )
		{
			hitDir = hitInfo.attackingObject.transform.forward;
		}
		
		Instance.hitShake.shakeAngle = Mathf.Atan2( -hitDir.x, hitDir.z ) + Mathf.PI / 2.0f;
	}
	
	public static void TakeExplosion( float duration, float magnitude )
	{
		SetShake( duration, magnitude );
	}
	
	public static void SetShake( float duration, float magnitude )
	{
		Instance.hitShake.ActivateShake( duration, magnitude );
		Instance.hitShake.shakeAngle = 0.0f;
	}
	
	/// <summary>
	/// Magnitude = min(recoilAmount + weapon amount, recoilAmountMax). With recoilAmount 0, a
	/// Sniper shot gives 0.25 and an SMG shot gives 0.5, each lasting recoilSubTime.
	/// </summary>
	public static void Recoil( Weapon weapon = Weapon.SMG )
	{
		Instance.recoilShake.ActivateShake( Instance.recoilSubTime, Mathf.Min( Instance.recoilAmount + Instance.recoilAmountAdd[(int)weapon], Instance.recoilAmountMax ) );
	}
	
#region Camera Mode: AtCoverPoint
	
	/// <summary>
	/// Captures the current main camera pose and FOV as the resting pose. The End* methods call
	/// this after snapping to their end camera, so that snapped pose becomes the rest.
	/// </summary>
	void StartAtCoverPoint()
	{
		cameraMode = CameraMode.AtCoverPoint;
		
		initialCameraRot = Camera.main.transform.rotation;
		initialCameraPos = Camera.main.transform.position;
		initialVFOV = Camera.main.fieldOfView;
		
		
		// recoil should only effect the cover point camera.
		hitShake.ResetShake( 1f, 1f );
		recoilShake.ResetShake( 1f, 1f );
		
		// reset recoil stuff
		recoilAmount = 0f;
		recoilSubTimer = 0f;
	}
	
	/// <summary>
	/// The base pose is rewritten every frame before the shakes are applied as local rotations, so
	/// shake offsets never build up over frames.
	/// </summary>
	void UpdateAtCoverPoint()
	{
		if( coverPointCamera != null )
		{
			Camera.main.transform.rotation = coverPointCamera.transform.rotation;
			Camera.main.transform.position = coverPointCamera.transform.position;				
		}
		else
		{
			Camera.main.transform.rotation = initialCameraRot;
			Camera.main.transform.position = initialCameraPos;			
		}
		
		if( hitShake.UpdateShake() )
		{
			Camera.main.transform.Rotate( hitShake.shakeOffset, Space.Self );
		}
		
		if( recoilShake.UpdateShake() )
		{
			Camera.main.transform.Rotate( recoilShake.shakeOffset, Space.Self );
		}
	}

	/// <summary>
	/// Drops a tracked character that is no longer active. While one is still tracked it does
	/// nothing. Otherwise it starts a zoom on the first dead CharController under the enemy
	/// partition. ZoomTrackEnemy ignores this unless no zoom is running.
	/// </summary>
	void DebugTestZoomTrack()
	{
		if( zoomTrackChar != null && !zoomTrackChar.IsActive() )
		{
			zoomTrackChar = null;
		}
		
		if( zoomTrackChar != null )
		{
			return;
		}
		
		GameObject enemyPartition = SceneManager.GetPartition( PartitionID.Enemy );
		if( enemyPartition )
		{
			foreach( Transform trans in enemyPartition.transform )
			{
				CharController charCon = trans.GetComponent<CharController>();
				if( charCon && charCon.IsDead() )
				{
					ZoomTrackEnemy( charCon, 0.5f, 5.05f, 1.5f );
					break;
				}
			}
		}
	}

	/// <summary>
	/// Measures toward Instance.zoomTrackLookAt, which every caller passes as target. The direction
	/// is taken in camera-local space, and atan2 minus 90° makes straight ahead 0. For example,
	/// local (1,0,1) gives 45°−90°=−45°, which is negated to x=+45. Local (0,1,1) gives y=−45.
	/// </summary>
	static Vector2 GetAngleToTarget( Vector3 target )
	{
		Vector3 spotVect = Instance.zoomTrackLookAt - Camera.main.transform.position;
		Vector3 relVect = Camera.main.transform.InverseTransformDirection( spotVect );

		
		//reduce relative vector to the XZ plane
		float angleXZ = Mathf.Atan2( relVect.z, relVect.x );
		//reduce relative vector to the YZ plane
		float angleYZ = Mathf.Atan2( relVect.z, relVect.y );
		
		//convert relative angle in radians to degrees
		angleXZ *= Mathf.Rad2Deg;
		angleXZ -= 90.0f; // convert to the camera forward as 0
		//convert relative angle in radians to degrees
		angleYZ *= Mathf.Rad2Deg;
		angleYZ -= 90.0f; // convert to the camera forward as 0
		
		return new Vector2( -angleXZ, angleYZ ); //fix so it doesn't turn left to go right
	}

	/// <summary>
	/// Zoom progress from 0 to 1, fed through WarpTime2 for both the FOV narrowing and the look-at
	/// slerp.
	/// </summary>
	float zoomTrackSlerp = 0.0f;
	CharController zoomTrackChar = null;
	float zoomTrackZoomInSpeed = 0f;
	float zoomTrackZoomOutSpeed = 0f;
	float zoomTrackHoldTime = 0f;
	float zoomTrackZoomFactor = 0f;
	/// <summary>
	/// When true, the target is kept at its captured screen position instead of the camera turning
	/// to face it. Both zoom start calls set this false.
	/// </summary>
	bool zoomTrackHoldAngle = false;
	Vector2 zoomTrackHoldAngles = new Vector2();
	/// <summary>
	/// Makes sure the screen angles are captured once, on the first hold-angle frame.
	/// </summary>
	bool zoomTrackCalculatedAngle = false;
	Vector3 zoomTrackLookAt;
	
	/// <summary>
	/// ZoomIn raises the slerp to 1, Hold counts down zoomTrackHoldTime, ZoomOut lowers the slerp
	/// to 0, and Return lowers it at a fixed 5 per second after the target is lost.
	/// </summary>
	enum zoomTrackPhases
	{
		Inactive = 0,
		ZoomIn,
		Hold,
		ZoomOut,
		Return,
	}
	
	zoomTrackPhases zoomTrackPhase = zoomTrackPhases.Inactive;
	
	//camera panning variables
	float zoomTrackPointTimeOut = 0.0f;
	bool zoomTrackPoint = false;
	
	/// <summary>
	/// Ignored while any zoom is running. The same speed is used for zooming in and out: speed 0.5
	/// takes about 2 seconds each way. A null character leaves zoomTrackLookAt unchanged, and
	/// zoomTrackPoint is not cleared here.
	/// </summary>
	public static void ZoomTrackEnemy( CharController zoomTrackChar, float ZoomSpeed, float HoldTime, float ZoomFactor )
	{
		if( Instance.zoomTrackPhase != zoomTrackPhases.Inactive )
		{
			return;
		}
		
		Instance.zoomTrackPhase = zoomTrackPhases.ZoomIn;
		
		Instance.zoomTrackSlerp = 0.0f;
		Instance.zoomTrackChar = zoomTrackChar;
		Instance.zoomTrackZoomInSpeed = ZoomSpeed;
		Instance.zoomTrackZoomOutSpeed = ZoomSpeed;
		Instance.zoomTrackHoldTime = HoldTime;
		Instance.zoomTrackZoomFactor = ZoomFactor;
		Instance.zoomTrackHoldAngle = false;
		if( zoomTrackChar != null )
		{
			Instance.zoomTrackLookAt = zoomTrackChar.GetHeadPos();
		}
	}	
	
	/// <summary>
	/// Retargets whether or not a zoom is running, and does not change the phase. A negative
	/// HoldTime keeps the current hold. Clearing zoomTrackChar switches to point mode.
	/// </summary>
	public static void ZoomTrackPointUpdateTarget( Vector3 targetPos, float HoldTime = -1.0f )
	{
		if( HoldTime >= 0.0f )
		{
			Instance.zoomTrackHoldTime = HoldTime;
		}
		
		Instance.zoomTrackLookAt = targetPos;
		Instance.zoomTrackPoint = true;
		Instance.zoomTrackChar = null;
	}
	
	/// <summary>
	/// Can only shorten the hold. For example, with 3 left, a value of 5 keeps 3, while a value of
	/// 1 gives 1.
	/// </summary>
	public static void ZoomTrackPointSetHoldTime( float newHoldTime )
	{
		Instance.zoomTrackHoldTime = Mathf.Min( Instance.zoomTrackHoldTime, newHoldTime );
	}
	
	public static void ZoomTrackPoint( Vector3 targetPos, float ZoomSpeed, float HoldTime, float ZoomFactor )
	{
		if( Instance.zoomTrackPhase != zoomTrackPhases.Inactive )
		{
			return;
		}
		
		Instance.zoomTrackPhase = zoomTrackPhases.ZoomIn;
		
		Instance.zoomTrackSlerp = 0.0f;
		Instance.zoomTrackZoomInSpeed = ZoomSpeed;
		Instance.zoomTrackZoomOutSpeed = ZoomSpeed;
		Instance.zoomTrackHoldTime = HoldTime;
		Instance.zoomTrackZoomFactor = ZoomFactor;
		Instance.zoomTrackHoldAngle = false;
		Instance.zoomTrackLookAt = targetPos;
		Instance.zoomTrackPoint = true;
		Instance.zoomTrackChar = null;
	}

	/// <summary>
	/// Called from CorrectFOV after the mode update and the portrait correction. Each frame it
	/// refreshes the target, advances the phase, then narrows the FOV and turns the camera.
	/// </summary>
	void UpdateLookAtZoom()
	{
		if( zoomTrackPhase == zoomTrackPhases.Inactive )
		{
			return;
		}
		
		if( !zoomTrackHoldAngle )
		{
			if( zoomTrackChar == null )
			{
				// A character target that has gone away, with no point target set, eases back
				// through Return instead of stopping abruptly.
				if( !zoomTrackPoint && zoomTrackPhase != zoomTrackPhases.Return )
				{
					zoomTrackPhase = zoomTrackPhases.Return;
				}
			}
			else
			{
				zoomTrackLookAt = zoomTrackChar.GetHeadPos();
			}
		}
		else
		{
			zoomTrackPointTimeOut -= Time.deltaTime;
			if( zoomTrackPointTimeOut < 0.0f )
			{
				zoomTrackPhase = zoomTrackPhases.ZoomOut;
			}
			
			if( !zoomTrackCalculatedAngle )
			{
				zoomTrackCalculatedAngle = true;
				zoomTrackHoldAngles = GetAngleToTarget( zoomTrackLookAt );
				// Angles are stored as fractions of the horizontal and vertical FOV, so they stay
				// comparable as the FOV narrows.
				zoomTrackHoldAngles.x /= AspectCorrectVtoH( Camera.main.fieldOfView );
				zoomTrackHoldAngles.y /= Camera.main.fieldOfView;
			}
		}
		
		switch( zoomTrackPhase )
		{
			case zoomTrackPhases.Inactive:
				return;
			case zoomTrackPhases.ZoomIn:
			{
				zoomTrackSlerp += Time.deltaTime * zoomTrackZoomInSpeed;
				if( zoomTrackSlerp >= 1.0f )
				{
					zoomTrackPhase = zoomTrackPhases.Hold;
					zoomTrackSlerp = 1.0f;
				}
			}
			break;
			case zoomTrackPhases.Hold:
			{
				zoomTrackHoldTime -= Time.deltaTime;
				if( zoomTrackHoldTime <= 0.0f )
				{
					zoomTrackPhase = zoomTrackPhases.ZoomOut;
				}
			}
			break;
			case zoomTrackPhases.ZoomOut:
			{
				zoomTrackSlerp -= Time.deltaTime * zoomTrackZoomOutSpeed;
				if( zoomTrackSlerp <= 0.0f )
				{
					zoomTrackPhase = zoomTrackPhases.Inactive;
					zoomTrackSlerp = 0.0f;
				}
			}
			break;
			case zoomTrackPhases.Return:
			{
				const float RETURN_SPEED_MULT = 5.0f;
				
				zoomTrackSlerp -= Time.deltaTime * RETURN_SPEED_MULT;
				if( zoomTrackSlerp <= 0.0f )
				{
					zoomTrackPhase = zoomTrackPhases.Inactive;
					zoomTrackSlerp = 0.0f;
				}
			}
			break;
		}
		
		if( Instance.zoomTrackPhase != zoomTrackPhases.Inactive )
		{
			float FOV = Camera.main.fieldOfView;
			// FOV2 = FOV − FOV/factor. For example, 28° with factor 1.5 gives 9.33°. At slerp 0.5,
			// WarpTime2 gives 0.5, so the FOV is 18.67°.
			float FOV2 = FOV - FOV / zoomTrackZoomFactor;
			Camera.main.fieldOfView = Mathf.Lerp( FOV, FOV2, WarpTime2( zoomTrackSlerp ) );
		}
		
		// Turns the camera by the change in the target's screen fraction so it stays where it was
		// captured. The fractions are converted back to degrees at the current FOV.
		if( Instance.zoomTrackHoldAngle )
		{
			float aspFOV = AspectCorrectVtoH( Camera.main.fieldOfView );
			Vector2 angles = GetAngleToTarget( zoomTrackLookAt );
			angles.x /= aspFOV;
			angles.y /= Camera.main.fieldOfView;
			Vector2 diff = angles - zoomTrackHoldAngles;
			diff.x *= aspFOV;
			diff.y *= Camera.main.fieldOfView;
			Camera.main.transform.Rotate( diff.y, diff.x, 0.0f, Space.Self );
		}
		else
		{
			// Slerps from the tilted base rotation toward facing the target, so a slerp of 0
			// leaves the mode's own rotation in place.
			Quaternion rot = new Quaternion();
			rot.SetLookRotation( Vector3.Normalize( zoomTrackLookAt - Camera.main.transform.position ), Vector3.up );
			Camera.main.transform.rotation = Quaternion.Slerp( postRotatedRot, rot, WarpTime2( zoomTrackSlerp ) );			
		}
	}

	/// <summary>
	/// damp is divided by 5, so a damp of 3 (the peak of derivativeWarpTime) gives 0.6 and 0 adds
	/// no motion. New random targets are picked each time the timer runs out. The camera turns by
	/// last frame's values, which then ease toward the targets.
	/// </summary>
	private void AddMotion( float damp )
	{
		// 0 is stopped, 1 is full
		if( damp > 0.0f )
		{
			damp /= 5.0f;
			if( motionShakeTimer <= 0.0f )
			{
				motionShakeTimer = motionShakeHold;
				
				motionShakeVT = Rand.RandomFastFloat( motionShakeVMag ) - motionShakeVMag/2.0f;
				motionShakeHT = Rand.RandomFastFloat( motionShakeHMag ) - motionShakeHMag/2.0f;
				motionShakeZT = Rand.RandomFastFloat( motionShakeZMag ) - motionShakeZMag/2.0f;	
			}
			else
			{
				motionShakeTimer -= Time.deltaTime;
			}
			
			Camera.main.transform.Rotate(
				motionShakeV * damp,
				motionShakeH * damp,
				motionShakeZ * damp,
				Space.Self
			);

			// new shake values
			float motionPct = motionShakeHold - motionShakeTimer;
			// The lerp factor is the seconds elapsed since the targets were picked. Mathf.Lerp
			// clamps it to [0,1].
			motionShakeV = Mathf.Lerp( motionShakeV, motionShakeVT, motionPct );
			motionShakeH = Mathf.Lerp( motionShakeH, motionShakeHT, motionPct );
			motionShakeZ = Mathf.Lerp( motionShakeZ, motionShakeZT, motionPct );
			
			motionShakeTimer -= Time.deltaTime;
		}
	}
    
    /// <summary>
    /// Eases in and out as x²/(x²+(1−x)²), with f(0)=0, f(0.5)=0.5 and f(1)=1. For example,
    /// f(0.25)=0.0625/0.625=0.1.
    /// </summary>
    float WarpTime2( float x )
    {
		float result;
		
		float time1 = Mathf.Pow( x, 2.0f );
		
		float time2 = Mathf.Pow( 1.0f - x, 2.0f );
				
		result = time1 / (time1 + time2);

				
		return result;
    }
    
	/// <summary>
	/// Cubic version of WarpTime2 with a steeper middle. For example, f(0.25)=0.0156/0.4375≈0.036.
	/// </summary>
	float WarpTime( float x )
	{
		float result;
	
		float time1 = Mathf.Pow( x, 3.0f );
		float time2 = Mathf.Pow( 1.0f-x, 3.0f );
			
		result = time1 / (time1+time2);
		
		return result;
	}
	
	/// <summary>
	/// Derivative of WarpTime, using x³+(1−x)³=1−3x+3x². It is 0 at both ends and peaks at 3 when
	/// x=0.5 (0.1875/0.0625).
	/// </summary>
	float derivativeWarpTime( float x )
	{
		float num = 3.0f * Mathf.Pow( -1.0f + x, 2.0f ) * Mathf.Pow( x, 2.0f );
		float denom = Mathf.Pow( 1.0f - 3.0f * x + 3.0f * Mathf.Pow( x, 2.0f ), 2.0f );
		
		return num / denom;
	}

	void UpdateMoveToCoverPoint()
	{
		cameraMovementTimer += Time.deltaTime / 1.0f;

		// A runningTime of zero ends the move at once instead of dividing by zero below.
		if( cameraMovementTimer > moveToCoverPointInfo.runningTime || moveToCoverPointInfo.runningTime == 0.0f )
		{
			CameraMovementTimerNorm = 1f;

			EndMoveToCoverPoint();
		}
		else
		{
			// For example, runningTime 2 with timer 0.5 gives norm 0.25, which WarpTime turns into
			// about 0.036 of the way.
			CameraMovementTimerNorm = cameraMovementTimer / moveToCoverPointInfo.runningTime;

			// Without an end camera the transform is left where it is until the time runs out.
			if( moveToCoverPointInfo.endCamera )
			{
				Quaternion rot;
				Vector3 pos;
				float fov;
				
				float warpTime = WarpTime( cameraMovementTimerNorm );
				
				rot = Quaternion.Slerp( initialCameraRot, moveToCoverPointInfo.endCamera.transform.rotation, warpTime );
				pos = Vector3.Lerp( initialCameraPos, moveToCoverPointInfo.endCamera.transform.position, warpTime );
				
				const bool AspectCorrect = true;
				float endFOV;
				if( AspectCorrect )
				{
					endFOV = AspectCorrectFOV1610( moveToCoverPointInfo.endCamera.fieldOfView );
				}
				else
				{
					endFOV = moveToCoverPointInfo.endCamera.fieldOfView;
				}
				
				fov = Mathf.Lerp( initialVFOV, endFOV, warpTime );
				
				Camera.main.transform.rotation = rot;
				Camera.main.transform.position = pos;
				
				if( moveToCoverPointInfo.useRunMotion )
				{
					AddMotion( derivativeWarpTime( cameraMovementTimerNorm ) );
				}
				
				// CorrectFOV applies this value right after this method returns.
				Instance.targetVFOV = fov;
			}
		}
	}
	
	void UpdateSplineToCoverPoint()
	{
		cameraMovementTimer += Time.deltaTime;

		if( cameraMovementTimer > splineToCoverPointInfo.runningTime || splineToCoverPointInfo.runningTime == 0.0f )
		{		
			CameraMovementTimerNorm = 1f;

			EndSplineToCoverPoint();
		}
		else
		{
			CameraMovementTimerNorm = cameraMovementTimer / splineToCoverPointInfo.runningTime;

			Quaternion rot;
			Vector3 pos;
			float fov;
			
			float warpTime = WarpTime( cameraMovementTimerNorm );
			int index;
			
			rot = Quaternion.Slerp( initialCameraRot, splineToCoverPointInfo.endCamera.transform.rotation, warpTime );
			// The position comes from the spline at the warped time, while the rotation still
			// slerps straight to the end camera.
			pos = splineToCoverPointInfo.spline.Position( warpTime, out index );
			
			const bool AspectCorrect = true;
			float endFOV;
			if( AspectCorrect )
			{
				endFOV = AspectCorrectFOV1610( splineToCoverPointInfo.endCamera.fieldOfView );
			}
			else
			{
				endFOV = splineToCoverPointInfo.endCamera.fieldOfView;
			}
			
			fov = Mathf.Lerp( initialVFOV, endFOV, warpTime );
			
			Camera.main.transform.rotation = rot;
			Camera.main.transform.position = pos;
			
			Instance.targetVFOV = fov;
		}
	}
	
	void UpdateTrackPlayer()
	{
		// Follows the animated camera with a 180° yaw applied to its rotation.
		Vector3 pos = trackPlayerInfo.tpi.mayaCamera.transform.position;
		Quaternion rot = trackPlayerInfo.tpi.mayaCamera.transform.rotation * Quaternion.Euler( 0.0f, 180.0f, 0.0f );
		Quaternion newRot = rot;
		Vector3 newPos = pos;
		
		cameraMovementTimer += Time.deltaTime;
		CameraMovementTimerNorm = cameraMovementTimer / trackPlayerInfo.runningTime;
		if( cameraMovementTimer > trackPlayerInfo.runningTime )
		{
			EndTrackingPlayer();
			
			//end of animation, if easing out, should have interpolated by this point
			return;
		}
		
		// The ease-out blends toward the end camera during the last easeOutTime seconds. For
		// example, with runningTime 4 and easeOut 1, it starts at 3, and at 3.5 the blend is 0.5.
		float easeOutBegin = trackPlayerInfo.runningTime - trackPlayerInfo.tpi.easeOutTime;
		if( cameraMovementTimer < easeOutBegin )
		{
			newRot = rot;
			newPos = pos;
		}
		else
		{
			float normEaseOut = (cameraMovementTimer - easeOutBegin) / trackPlayerInfo.tpi.easeOutTime;
			
			newRot = Quaternion.Slerp( rot, trackPlayerInfo.tpi.endCamera.transform.rotation, normEaseOut );
			newPos = Vector3.Lerp( pos, trackPlayerInfo.tpi.endCamera.transform.position, normEaseOut );
		}
		
		if( trackPlayerInfo.tpi.endCamera )
		{
			const bool AspectCorrect = true;
			float endFOV;
			if( AspectCorrect )
			{
				endFOV = AspectCorrectFOV1610( trackPlayerInfo.tpi.endCamera.fieldOfView );
			}
			else
			{
				endFOV = trackPlayerInfo.tpi.endCamera.fieldOfView;
			}			
			// The FOV moves linearly over the whole clip, not just the ease-out window.
			Instance.targetVFOV = Mathf.Lerp( initialVFOV, endFOV, CameraMovementTimerNorm );
		}
		
		Camera.main.transform.rotation = newRot;
		Camera.main.transform.position = newPos;
	}
	
	/// <summary>
	/// The running time is the length of the animation clip, which is rewound and then played. With
	/// no end camera, the ease-out is turned off.
	/// </summary>
	public static void StartTrackPlayer( TrackPlayerInfo tpi )
	{
		Instance.trackPlayerInfo.tpi = tpi;
		Instance.cameraMode = CameraMode.TrackPlayer;

		Instance.cameraMovementTimer = 0.0f;
		Instance.cameraMovementTimerNorm = 0.0f;
		Instance.initialVFOV = tpi.initialVFOV;
		
		if( !Instance.trackPlayerInfo.tpi.endCamera )
		{
			Instance.trackPlayerInfo.tpi.easeOutTime = 0.0f;
		}

		Animation anim = tpi.mayaCamera.GetComponent<Animation>();
		anim.Rewind();
		Instance.trackPlayerInfo.runningTime = anim.clip.length;

		anim.Play();
	}

	/// <summary>
	/// coverPointCamera is not changed here, so the resting behavior depends on whatever was set
	/// before.
	/// </summary>
	void EndTrackingPlayer()
	{
		if( Instance.trackPlayerInfo.tpi.endCamera )
		{
			Camera.main.transform.rotation = trackPlayerInfo.tpi.endCamera.transform.rotation;
			Camera.main.transform.position = trackPlayerInfo.tpi.endCamera.transform.position;
		}
		StartAtCoverPoint();
	}

	/// <summary>
	/// With no camera yet, the end camera becomes the starting pose. forceToTarget starts the move
	/// at the end pose, so there is no visible travel. The Update call here runs before the mode
	/// below is set, so it applies the previous mode. Otherwise the move starts from the live
	/// transform and targetVFOV.
	/// </summary>
	public static void StartMoveToCoverPoint( MoveToCoverPointInfo mtcpi, bool forceToTarget = false )
	{
		if( !Instance.gotCamera )
		{
			SetStartingCamera( mtcpi.endCamera );
		}
		
		if( forceToTarget )
		{
			Instance.initialCameraRot = mtcpi.endCamera.transform.rotation;
			Instance.initialCameraPos = mtcpi.endCamera.transform.position;
			Instance.initialVFOV = mtcpi.endCamera.fieldOfView;
			Instance.Update();
		}
		else
		{
			Instance.initialCameraRot = Camera.main.transform.rotation;
			Instance.initialCameraPos = Camera.main.transform.position;
			Instance.initialVFOV = Instance.targetVFOV;
		}
		
		Instance.moveToCoverPointInfo = mtcpi;
		Instance.cameraMode = CameraMode.MoveToCoverPoint;

		Instance.cameraMovementTimer = 0.0f;
		Instance.cameraMovementTimerNorm = 0.0f;
	}

	void EndMoveToCoverPoint()
	{
		if( moveToCoverPointInfo.endCamera )
		{
			Camera.main.transform.rotation = moveToCoverPointInfo.endCamera.transform.rotation;
			Camera.main.transform.position = moveToCoverPointInfo.endCamera.transform.position;

			targetVFOV = AspectCorrectFOV1610( moveToCoverPointInfo.endCamera.fieldOfView );
			
			//gameside cameras are delivered to us.  We track them.
			coverPointCamera = moveToCoverPointInfo.endCamera;
		}

		// Captures the snapped pose as the resting pose for AtCoverPoint.
		StartAtCoverPoint();
	}

	/// <summary>
	/// The rotation starts from preRotatedRot, the rotation before the portrait tilt. The position
	/// comes from the spline, so initialCameraPos is not set. A zero running time ends the move at
	/// once.
	/// </summary>
	public static void StartSplineToCoverPoint( SplineToCoverPointInfo stcpi )
	{
		Instance.splineToCoverPointInfo = stcpi;
		Instance.initialCameraRot = Instance.preRotatedRot;
		Instance.initialVFOV = Instance.targetVFOV;
		Instance.cameraMode = CameraMode.SplineToCoverPoint;

		Instance.cameraMovementTimer = 0.0f;
		Instance.cameraMovementTimerNorm = 0.0f;
		
		if( stcpi.runningTime == 0.0f )
		{
			Instance.EndSplineToCoverPoint();
		}
	}

	void EndSplineToCoverPoint()
	{
		if( splineToCoverPointInfo.endCamera )
		{
			Camera.main.transform.rotation = splineToCoverPointInfo.endCamera.transform.rotation;
			Camera.main.transform.position = splineToCoverPointInfo.endCamera.transform.position;

			targetVFOV = AspectCorrectFOV1610( splineToCoverPointInfo.endCamera.fieldOfView );
		}

		StartAtCoverPoint();
	}
	
#endregion
	
#region Camera Mode: RaceCamera

	/// <summary>
	/// Calls don't nest: a second call before EndRaceCamera saves RaceCamera as prevMode.
	/// </summary>
	public static void StartRaceCamera()
	{
		CameraManager.Instance.prevMode = CameraManager.Instance.cameraMode;
		CameraManager.Instance.cameraMode = CameraMode.RaceCamera;
	}

	void UpdateRaceCamera()
	{
		// RaceController positions the camera. CorrectFOV still runs after this.
		if( RaceController.ValidInstance( true ) )
		{
			RaceController.Instance.SetCamera();
		}
	}

	public static void EndRaceCamera()
	{
		CameraManager.Instance.cameraMode = CameraManager.Instance.prevMode;
	}

#endregion

	void OnBootResourcesLoaded()
	{
	}
	
	void OnFrontEndExit()
	{
	}
#endregion
}

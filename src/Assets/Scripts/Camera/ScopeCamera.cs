using UnityEngine;
using System.Collections.Generic;

/// @cond
public sealed class ScopeCamera : MonoBehaviour
{ /// @endcond
    
    public LogicControllerBase logicController = new LogicControllerBase();     ///< Control the current state of scope mode.
    private enum ScopeMode {Inactive, Entering, Active, Exiting};               ///< States of scope mode.
    
	public Camera camera;                                                       ///< The camera to use as the scope. If null, defaults to the MainCamera.
	public Vector3 vInitialWorldLookAtPosition = Vector3.zero;                  ///< The initial position to lookat when entering scope mode.
    
    private Vector3 vPreviousCamPos;                                            ///< The previous position of the camera before entering scope mode, so we can restore the position of the camera on exit.
    private Quaternion qPreviousCamRot;                                         ///< The previous rotation of the camera before entering scope mode, so we can restore the rotation of the camera on exit.
    private float vPreviousFOV;                                                 ///< The previous field of view of the camera before entering scope mode, so we can restore the field of view of the camera on exit.
    private int previousCullingMask;                                            ///< The previous culling mask of the camera before entering scope mode, so we can restore the culling mask of the camera on exit.
    
    public float targetFOV = 4f;	                                            ///< When zooming into the scope camera, this is the target field of view.
	public float reachedFOVTolerance = 0.05f;	                                ///< When zooming into the scope camera, the field of view only needs to be within this fractional amount to target the field of view.
	public float FOVInterpRate = 0.1f;                                          ///< When zooming in the scope camera, this is the speed (0-1) at which the field of view is interpolated.
	public float FOVInterpRateOut = 0.1f;                                       ///< When zooming out the scope camera, this is the speed (0-1) at which the field of view is interpolated.
	public float zoomOutInitialDelay = 0.5f;                                    ///< The number of seconds to wait before zooming out when exiting scope mode.
	
	public bool resetOnStart = false;											///< Specifies whether the wobbleUD and wobbleLR patterns should start from the beginning when entering scope mode.
	public float decelerateDuration = 1.0f;	                                    ///< At the beginning of Active mode, the wobbling motion is slowed down as the player finds it difficult to control scope movement from the onset. This is the amount of time in seconds till full wobble motion is achieved.
	public float decelerateMinSpeed = 0.1f;                                     ///< Minimum speed (0-1) of the wobbling motion that the deceleration effect starts off with.
	private float decelerationTime = 0f;                                        ///< The amount of seconds elapsed during the wobble deceleration effect.
	
	public List<WobbleWave> wobbleUD = new List<WobbleWave>();                  ///< Defines the wobbling motion on the up/down axis.
	public List<WobbleWave> wobbleLR = new List<WobbleWave>();                  ///< Defines the wobbling motion on the left/right axis.
	
	public float stabilityDuration;		                                        ///< The amount of seconds over which the wobble amplitude tends towards stabilityMin.
	public float stabilityMin = 0.1f;                                           ///< Minimum speed (0-1) of the wobbling motion that the stability effect tends to.
	private float stabilityTime = 0f;                                           ///< The amount of seconds elapsed during the wobble stability effect.
	
	public Animation[] recoilCameraAnim;                                        ///< Specifies the recoil animations to use when the player fires the weapon in scope mode.
	public string[] recoilClipName;                                             ///< Names of the recoil animation clips to play when the player fires the weapon in scope mode.
	public float recoilRandomator = 1f;                                         ///< Specifies the randomness used in aggregating and interpolating multiple recoil animations.
	public float recoilAmount = 1f;                                             ///< Specifies the recoil motion amplitude.
	
	public bool useWobble = true;                                               ///< Enables/disables wobbling motion.
	
	public float amplitudeScale = 1f;                                           ///< Scales the amplitude of the wobbling motion.
	public float rateScale = 1f;                                                ///< Increases the rate of wobbling motion - i.e. makes the wobble more frantic, less smooth.
	
	public float aimAdjustMaxAmount = 5f;                                       ///< Maximum amount the player can manually adjust the sniper scope viewing direction.
	public float aimAdjustSpeed = 0.1f;		                                    ///< Speed at which the player can manually adjust the sniper scope viewing direction.
	
	private bool readyToFire = false;                                           ///< Flag stating whether the sniper scope is fully wound into position and ready to fire.
	public float autoExitTime = 5f;                                             ///< The amount of seconds a player must not fire for before automatically exiting scope mode.
	
	public GameObject mainPlayer; 											    ///< The player object that is using the scope.
	
	private bool inZoom = false;                                                ///< Flag stating whether the camera is currently in scope mode.

    private Quaternion qStartingRot;                                            ///< Local variable for the camera's rotation as soon as the player enters scope mode.
    private Quaternion qWobble;                                                 ///< Local variable for the camera wobble offset rotation.
    private Quaternion qRecoil;                                                 ///< Local variable for the camera recoil offset rotation.
    private Quaternion qAimAdjust;		                                        ///< Local variable for the player's adjustment to the viewing angle.
	
	/// <summary>
	/// Returns whether the sniper scope is fully active/wound-in/ready-to-fire.
	/// </summary>
	public bool IsReadyToFire()
	{
		return readyToFire;
	}

    /// <summary>
    /// Registers functions that should be called when the scope changes its mode.
    /// </summary>
    private void RegisterLogicModes()
    {
        if (logicController != null)
        {
            logicController.RegisterLogicMode((int)ScopeMode.Inactive, Inactive_Start, Inactive_Update, Inactive_End);
            logicController.RegisterLogicMode((int)ScopeMode.Entering, Entering_Start, Entering_Update, Entering_End);
            logicController.RegisterLogicMode((int)ScopeMode.Active, Active_Start, Active_Update, Active_End);
            logicController.RegisterLogicMode((int)ScopeMode.Exiting, Exiting_Start, Exiting_Update, Exiting_End);
        }
    }
	
	/// <summary>
	/// Initialise the scope camera on first run.
	/// </summary>
	void Start()
	{
		inZoom = false;
		
        RegisterLogicModes();
        logicController.SetLogicMode((int)ScopeMode.Inactive);
		
		recoilCameraAnim = new Animation[2];
		recoilClipName = new string[2];
	}
	
	/// <summary>
	/// Find essential objects - i.e. the main camera and the player.
	/// </summary>
	void Awake()
	{
		camera = transform.GetComponent<Camera>();
		if(camera == null)
		{
			camera = Camera.main;
		}
		
		if(mainPlayer == null)
		{
			mainPlayer = transform.parent.GetComponent<Player>().gameObject;
		}
	}

    /// <summary>
    /// Update the scope camera each frame.
    /// </summary>
    void Update()
    {
        logicController.UpdateController();
    }
	
	/// <summary>
	/// Specifies the animation to use when the player discharges the weapon while in scope mode.
	/// </summary>
	/// <param name='recoilAnim'>
	/// The recoil animation to use.
	/// </param>
	public void SetCameraRecoilAnimations(Animation recoilAnim)
	{
		if(recoilCameraAnim[0] != null)
		{
			return;
		}
		
		int animID = 0;
		foreach(AnimationState animState in recoilAnim)
		{
			if(animID == 0 || animID == 1)
			{
				recoilClipName[animID] = animState.name;
			}
			++animID;
		}
		
		if(recoilAnim)
		{
			for(int i = 0; i < 2; ++i)
			{
				recoilCameraAnim[i] = (Animation) Instantiate(recoilAnim);
				if(recoilCameraAnim[i])
				{
					recoilCameraAnim[i].transform.parent = transform;
					recoilCameraAnim[i].transform.rotation = Quaternion.identity;
					recoilCameraAnim[i].transform.position = Vector3.zero;
					
					recoilCameraAnim[i].transform.localRotation = Quaternion.identity;
					recoilCameraAnim[i].transform.localPosition = Vector3.zero;
				}
			}
		}
	}
    
	/// <summary>
	/// Updates camera recoil synced to the discharge of the current weapon.
	/// </summary>
	private void UpdateCameraRecoil()
	{
		Quaternion qIdentity = Quaternion.identity;
		
		if(recoilCameraAnim[0] == null)
		{
			qRecoil = qIdentity;
			return;
		}
		
		qRecoil = recoilCameraAnim[0].transform.localRotation;
		if(recoilCameraAnim[1])
		{
			qRecoil = Quaternion.Slerp(qRecoil, recoilCameraAnim[1].transform.localRotation, recoilRandomator);
		}
		
		qRecoil = Quaternion.Slerp(qIdentity, qRecoil, recoilAmount);
	}
	
	/// <summary>
	/// Updates wobble motion.
	/// </summary>
	private void UpdateCameraWobble()
	{
		if(!useWobble)
		{
			UpdateCameraRecoil();
			camera.transform.rotation = qStartingRot * qAimAdjust * qRecoil;
			return;
		}
		
		UpdateCameraRecoil();
		
		float fDecelerateAmount = 1f;
		float fStabilityAmount = 1f;
		
		if(decelerateDuration > 0f)
		{
			float fDecelerationRatio = decelerationTime / decelerateDuration;
			
			fDecelerationRatio = Mathf.Clamp(fDecelerationRatio, 0f, 1f);
			fDecelerateAmount = Mathf.Lerp(1f, decelerateMinSpeed, fDecelerationRatio);
			decelerationTime += Time.deltaTime;
		}
		
		if(stabilityDuration > 0f)
		{
			float fStabilityRatio = stabilityTime / stabilityDuration;
			
			fStabilityRatio = Mathf.Clamp(fStabilityRatio, 0f, 1f);
			fStabilityAmount = Mathf.Lerp(1f, stabilityMin, fStabilityRatio);
			stabilityTime += Time.deltaTime;
		}
		
		float up = 0f;
		float right = 0f;
		
		// compute wave functions up/down
		if(wobbleUD != null)
		{
			foreach(WobbleWave wave in wobbleUD)
			{
				up += wave.Update(rateScale * fDecelerateAmount);
			}
		}
		
		// compute wave functions right/left
		if(wobbleLR != null)
		{
			foreach(WobbleWave wave in wobbleLR)
			{
				right += wave.Update(rateScale * fDecelerateAmount);
			}
		}
		
		//Update the camera's LookAt target with our wobble
        qWobble = Quaternion.LookRotation(new Vector3(right * amplitudeScale * fStabilityAmount, up * amplitudeScale * fStabilityAmount, 100f));
		camera.transform.rotation = qStartingRot * qWobble * qAimAdjust * qRecoil;
	}

    /// <summary>
    /// Apply player's manual adjust to the sniper scope viewing position.
    /// </summary>
    /// <param name='vAimDirectionNormalised'>
    /// A normalised vector describing the direction of movement.
    /// </param>
    public void AdjustAiming(Vector3 vAimDirectionNormalised)
	{
		vAimDirectionNormalised *= aimAdjustSpeed;
		qAimAdjust *= Quaternion.Euler(-vAimDirectionNormalised.y, vAimDirectionNormalised.x, 0);
		
		//Have to bound the angular deviation to some reasonable maximum
		float angleDifference = Mathf.Abs(Quaternion.Angle(qAimAdjust, Quaternion.identity));
		if(angleDifference > aimAdjustMaxAmount)
		{
			float change = aimAdjustMaxAmount / angleDifference;
			qAimAdjust = Quaternion.Slerp(Quaternion.identity, qAimAdjust, change);
		}
	}
	
	/// <summary>
	/// Force the scope camera into scope mode, zooming in and setting the view angle.
	/// </summary>
    /// <param name='activeCamera'>
    /// A reference to the camera to use for the sniper scope. If left empty, defaults to the MainCamera.
    /// </param>
	public bool ActivateScopeCamera(Camera activeCamera = null)
	{
		readyToFire = false;
		
		if(activeCamera != null)
		{
			camera = activeCamera;
		}
		
		if(camera == null)
		{
			return false;
		}
		
		if(inZoom == true)
		{
			return false;
		}
		
		if(mainPlayer == null)
		{
			return false;
		}
		
        Player controller = mainPlayer.GetComponent<Player>();
		if(controller == null)
		{
			return false;
		}
		
		if(!CameraManager.SetGameSideCoverPointControl(true))
		{
			return false;
		}
		
        logicController.SetLogicMode((int)ScopeMode.Entering);
		
		if(resetOnStart)
		{
			if(wobbleUD != null)
			{
				foreach(WobbleWave wave in wobbleUD)
				{
					wave.ResetTimer();
				}
			}
			
			if(wobbleLR != null)
			{
				foreach(WobbleWave wave in wobbleLR)
				{
					wave.ResetTimer();
				}
			}
		}
		
		decelerationTime = 0f;
		stabilityTime = 0f;
		return true;
	}
	
	/// <summary>
	/// Shared code when exiting scope mode.
	/// </summary>
	private bool HandleDeactivateScopeCamera()
	{
		if(camera == null)
		{
			return false;
		}

		HUDManager.Show("HUD_ScopeReticule", false, true);
        HUDManager.Show("HUD_SniperExitButton", false, true);
		
		camera.transform.position = vPreviousCamPos;
		camera.transform.rotation = qPreviousCamRot;
		camera.fieldOfView = vPreviousFOV;
		camera.cullingMask = previousCullingMask;
		
		inZoom = false;
		
		if(!CameraManager.SetGameSideCoverPointControl(false))
		{
			return false;
		}
		
		return true;
	}
	
	/// <summary>
	/// Returns true if the camera is currently in scope mode.
	/// </summary>
	public bool InZoom()
	{
		return inZoom;
	}

    /// <summary>
    /// Fire the gun while in sniper scope mode.
    /// </summary>
    public void Fire()
	{
		recoilRandomator += Random.Range(0.25f, 0.75f);
		if(recoilRandomator > 1)
		{
			recoilRandomator -= 1;
		}
		
		for(int i = 0; i < 2; ++i)
		{
			if(recoilCameraAnim[i])
			{
				recoilCameraAnim[i].Stop();
				recoilCameraAnim[i].Play(recoilClipName[i], PlayMode.StopAll);
			}
		}
	}

    /// <summary>
    /// Deactivate the scope - i.e. switch back to the main camera.
    /// </summary>
    public bool DeactivateScopeCamera()
    {
        if(camera == null)
        {
            return false;
        }

        if (logicController.GetLogicMode() == (int)ScopeMode.Entering || logicController.GetLogicMode() == (int)ScopeMode.Active)
        {
            logicController.SetLogicMode((int)ScopeMode.Exiting);
        }

        return true;
    }

    private void Inactive_Start(int PrevMode)
    {
       //Scope camera is inactive, so nothing to do on start
    }

    private void Inactive_Update()
    {
        //Scope camera is inactive, so nothing to do on update
    }

    private void Inactive_End(int NextMode)
    {
        //Scope camera is inactive, so nothing to do on end
    }

	/// <summary>
	/// Calculate the world position of the point the player is currently looking at when the player presses the sniper scope button.
	/// </summary>
	public void CalculateDefaultInitialLookAtPosition()
	{
		Ray ray = camera.ScreenPointToRay(Input.mousePosition);
		
		vInitialWorldLookAtPosition = ray.origin + (ray.direction * 50f);
		
		int layermask = (~0) - (1 << 18);		//1 << ScopeReticuleLayer
		
		RaycastHit hit;
		if(Physics.Raycast(ray.origin, ray.direction, out hit, Mathf.Infinity, layermask))
		{
			vInitialWorldLookAtPosition = hit.point;
		}
	}

    private void Entering_Start(int PrevMode)
    {
        //The place we are going to lookat
        Vector3 vEnterTargetLookAtPosition = vInitialWorldLookAtPosition;

        //Record current state so we can restore it later
        vPreviousCamPos = camera.transform.position;
        qPreviousCamRot = camera.transform.rotation;
        vPreviousFOV = camera.fieldOfView;
        previousCullingMask = camera.cullingMask;

        //Start the camera at the player's weapon
        GameObject blendFromGO = Helper.FindInChildren(mainPlayer, "BlendFromCoverFirePoint");
        camera.transform.position = blendFromGO.transform.position;
        camera.transform.LookAt(vEnterTargetLookAtPosition);
        qStartingRot = camera.transform.rotation;

        //Player should not be rendered through the camera
        int mask = LayerMask.NameToLayer("Player");
        camera.cullingMask = previousCullingMask & ~(1 << mask);

        HUDManager.Show("HUD_ScopeReticule", true, true);
        HUDManager.Show("HUD_SniperExitButton", true, true);

        inZoom = true;

        qAimAdjust = Quaternion.identity;
    }

    private void Entering_Update()
    {
        UpdateCameraWobble();

        // zoom in towards the target field of view
        camera.fieldOfView = Mathf.Lerp(camera.fieldOfView, targetFOV, FOVInterpRate);

        readyToFire = (Mathf.Abs(targetFOV - camera.fieldOfView) < (targetFOV * reachedFOVTolerance));

        if (readyToFire == true)
        {
            logicController.SetLogicMode((int)ScopeMode.Active);
        }
    }

    private void Entering_End(int NextMode)
    {
    }

    private void Active_Start(int PrevMode)
    {
    }

    private void Active_Update()
    {
        UpdateCameraWobble();
    }

    private void Active_End(int NextMode)
    {
    }

    private void Exiting_Start(int PrevMode)
    {
    }

    private void Exiting_Update()
    {
        UpdateCameraWobble();

        // Wait for the initial delay before zooming out
        if (logicController.LogicModeTimeElapsed(zoomOutInitialDelay) == false)
        {
            return;
        }

        camera.fieldOfView = Mathf.Lerp(camera.fieldOfView, vPreviousFOV, FOVInterpRateOut);
        if ((Mathf.Abs(vPreviousFOV - camera.fieldOfView)) < (vPreviousFOV * reachedFOVTolerance))
        {
            logicController.SetLogicMode((int)ScopeMode.Inactive);
        }
    }

    private void Exiting_End(int NextMode)
    {
        HandleDeactivateScopeCamera();
    }

    /// @cond
    public void PerformOnGUI()
	{
		int spacing = Screen.height / 20;
		
		int width = (Screen.width * (9)) / 10;
		int height = Screen.height / 2 / 10;
		
		int left = height;
		int bottom = Screen.height - height;
		
		amplitudeScale = GUI.HorizontalSlider(new Rect(left, bottom, width, height), amplitudeScale, 0f, 2f);
		bottom -= spacing;
		GUI.Label(new Rect(left, bottom, width, height), "Wobble Amount " + amplitudeScale);
		bottom -= spacing;
		
		rateScale = GUI.HorizontalSlider(new Rect(left, bottom, width, height), rateScale, 0f, 5f);
		bottom -= spacing;
		GUI.Label(new Rect(left, bottom, width, height), "Wobble Rate " + rateScale);
		bottom -= spacing;
	}
 	/// @endcond
}

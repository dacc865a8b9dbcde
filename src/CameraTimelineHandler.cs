/*
 * Each frame, drives the main camera from the first CameraProxy in CameraProxy.GlobalActiveList.
 * When linkToPlayerTime is set, it first maps the main player's animator progress onto that
 * proxy's timeline, so the camera move follows the player animation. When keepFinalCam is set, the
 * active cover point camera is also updated to match the main camera. Once the list empties after
 * having been active, the camera position, rotation and FOV captured in Start are restored one
 * time.
 */
using UnityEngine;
using ZALVATIA;

public class CameraTimelineHandler : MonoBehaviour
{
    public bool linkToPlayerTime=false;
    public bool preventbacktracking = false;
    public bool keepFinalCam = false;

    bool hasBeenActive = false;

    /// <summary>
    /// Filled from CameraManager in Start; the -1 only stands until Start has run.
    /// </summary>
    float startingFOV = -1;
    Vector3 startingPos = Vector3.zero;
    Quaternion startingRot = Quaternion.identity;

    void Start()
    {
        startingFOV = MonoSingletonAuto<CameraManager>.Instance.GetCameraFOV();
        startingPos = MonoSingletonAuto<CameraManager>.Instance.GetCameraPosition();
        startingRot = MonoSingletonAuto<CameraManager>.Instance.GetCameraRot();
    }

    void Update()
    {
        System.Collections.Generic.List<CameraProxy> activeProxies = CameraProxy.GlobalActiveList;
        if( 0 < activeProxies.Count )
        {
            // Only the first active proxy drives the camera, and any others are ignored.
            CameraProxy enabledCameraProxy = activeProxies[0];

            if (linkToPlayerTime)
            {
                TimelineThread cameraTimelineThread = enabledCameraProxy.GetComponent<TimelineThread>();
                if (cameraTimelineThread != null)
                {
                    TimelineController cameraTimelineController = cameraTimelineThread.GetTimelineController();
                    if (cameraTimelineController)
                    {
                        Player mainPlayer = EnemyManager.GetMainPlayer();
                        if (mainPlayer != null)
                        {
                            float normalizedTime = mainPlayer.anim.GetCurrentAnimatorStateInfo(0).normalizedTime;
                            // Example: startTime 2, endTime 6 and normalizedTime 0.25 give 3. For
                            // a looping animator state normalizedTime can go past 1, which pushes
                            // the target past endTime.
                            float targetTime = cameraTimelineController.startTime + (cameraTimelineController.endTime-cameraTimelineController.startTime)*normalizedTime;
                            if( preventbacktracking )
                            {
                                // Lets time move only forward: with current time 4 and target 3,
                                // the time stays at 4.
                                targetTime = Mathf.Max(targetTime,cameraTimelineController.Time);
                            }
                            cameraTimelineController.Time = targetTime;
                        }
                    }
                }
            }

            CameraManager.UpdateCameraWithProxy( enabledCameraProxy );
            // Makes sure the restore branch below runs only once after the proxies disappear, not
            // on every idle frame.
            hasBeenActive = true;

            if( keepFinalCam )
            {
                CoverPoint activeCoverPoint = MissionManager.ActiveCoverPoint;
                if (activeCoverPoint != null)
                {
                    // Runs every frame while a proxy is active, so the cover point camera keeps
                    // following the proxy-driven main camera.
                    activeCoverPoint.UpdateCoverPointCameraToMainCamera();
                }
            }
        }
        else if( hasBeenActive ) 
        {
            CameraManager.SetCamera(startingPos, startingRot, startingFOV, false);
            
            hasBeenActive = false;
        }            
    }

}

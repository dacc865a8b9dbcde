/*
 * Holds inspector settings for two camera moves, tracking the player and moving to a cover point.
 * The trigger functions hand these settings to CameraManager. The end camera accessors are virtual
 * so a subclass can keep its end camera in different settings.
 */
using UnityEngine;

[System.Serializable]
public class TrackPlayerInfo
{
    public GameObject mayaCamera;
    public Camera endCamera;
    public float easeOutTime;
    public float initialVFOV;
}

[System.Serializable]
public class MoveToCoverPointInfo
{
    public Camera endCamera;
    public float runningTime;
    public bool useRunMotion;
    /// <summary>
    /// Defaults to true when the settings object is first created.
    /// </summary>
    public bool relativeToPlayer = true;
}

public class CameraTrigger : MonoBehaviour
{
    public TrackPlayerInfo trackPlayerInfo;
    public MoveToCoverPointInfo moveToCoverPointInfo;

    void Start()
    {
    }

    public virtual void Update()
    {
        
    }

	[TriggerFunction]
    public void StartTrackingPlayer()
    {
        CameraManager.StartTrackPlayer(trackPlayerInfo);
    }

	[TriggerFunction]
    public virtual void MoveToCoverPoint( bool bForceInitialPosition = false )
    {
        CameraManager.StartMoveToCoverPoint(moveToCoverPointInfo,bForceInitialPosition);
    }

    /// <summary>
    /// The base version reads moveToCoverPointInfo; CameraTriggerSpline overrides this pair to use
    /// its own spline settings.
    /// </summary>
    public virtual Camera GetEndCamera()
    {
        return moveToCoverPointInfo.endCamera;
    }

    public virtual void SetEndCamera( Camera cam )
    {
        moveToCoverPointInfo.endCamera = cam;
    }
}

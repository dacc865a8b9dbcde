/*
 * A camera trigger that moves the camera along a spline instead of directly. It builds a Curve
 * from the authored points, with the start and end camera positions inserted when those cameras
 * are set, and MoveToCoverPoint hands these settings to CameraManager. The control points are
 * rebuilt in Start and on every gizmo draw, so the editor preview follows edits to the points and
 * cameras. Ticking debugTriggerIt in the inspector starts the move once and then clears the box.
 */
using UnityEngine;
using System.Collections.Generic;
using ZALVATIA;

[System.Serializable]
public class SplineToCoverPointInfo
{
    public Camera startCamera;
    public Camera endCamera;
    public float runningTime;
    public Curve spline = new Curve();
}

public class CameraTriggerSpline : CameraTrigger
{
    public List<Vector3>    points = new List<Vector3>();
    public bool          debugTriggerIt = false;
    public SplineToCoverPointInfo splineToCoverPointInfo;

    void Start()
    {
        SetSplineControlPoints();
    }

    override public void Update()
    {
        if( debugTriggerIt )
        {
            debugTriggerIt = false;

            MoveToCoverPoint();
        }
    }

    override public Camera GetEndCamera()
    {
        return splineToCoverPointInfo.endCamera;
    }

    override public void SetEndCamera(Camera cam)
    {
        splineToCoverPointInfo.endCamera = cam;
    }

	[TriggerFunction]
    override public void MoveToCoverPoint( bool bForceInitialPosition = false)
    {
        // Unity objects compare as false when they are unassigned or destroyed, so no move starts
        // without a usable end camera.
        if( splineToCoverPointInfo.endCamera == false) 
        {    
            return;
        }

        CameraManager.StartSplineToCoverPoint(splineToCoverPointInfo);
    }

    /// <summary>
    /// Example: points A, B, C with both cameras set give five control points in the order A, start
    /// camera, B, end camera, C. Camera positions are read at call time, so if a camera moves after
    /// Start, the curve still holds its old position until the next rebuild.
    /// </summary>
    void SetSplineControlPoints ()
    {
        int            numPts  = (int)points.Count;
        int            numCPts = numPts;
        

        if (splineToCoverPointInfo.startCamera)
        {
            numCPts++;
        }

        if (splineToCoverPointInfo.endCamera)
        {
            numCPts++;
        }
        
        // With no points and no cameras, the curve is left as it was.
        if (numCPts == 0)
        {
            return;
        }
        splineToCoverPointInfo.spline.NumControlPoints  = numCPts;
        
        int            n = 0;
        Vector3        p;

        p= new Vector3();
        for (int i = 0; i < numPts; i++) 
        {
            if( i==0 ) 
            {
                p = points[i];
                splineToCoverPointInfo.spline.SetControlPoint(n, p);
                n++;
                if( splineToCoverPointInfo.startCamera) 
                {
                    p = splineToCoverPointInfo.startCamera.transform.position;
                    splineToCoverPointInfo.spline.SetControlPoint(n, p);
                    n++;
                }
            }
            else if (i == numPts-1)
            {
                if( splineToCoverPointInfo.endCamera ) 
                {
                    p = splineToCoverPointInfo.endCamera.transform.position;
                    splineToCoverPointInfo.spline.SetControlPoint(n, p);
                    n++;
                }
                p = points[i];
                splineToCoverPointInfo.spline.SetControlPoint(n, p);
                n++;
            }
            else
            {
                p = points[i];
                splineToCoverPointInfo.spline.SetControlPoint(n, p);
                n++;
            }
        }
    }
    void  OnDrawGizmos ()
    {
        SetSplineControlPoints();
        RenderSpline(splineToCoverPointInfo.spline);
        RenderControlPoints(gameObject.transform.localPosition,points);
    }

    private void RenderSpline (Curve iSpline)
    {
        Gizmos.color = Color.blue;

        int            id;
        // Draws about ten segments per authored point: four points give step 0.025 and about 40
        // lines. On the last segment t + step can go slightly past 1.
        float        step = 1.0f / (10f * points.Count);
        for (float t = 0.0f; t < 1.0f; t += step) 
        {
            Vector3 p0 = iSpline.Position(t, out id);
            Vector3 p1 = iSpline.Position(t + step, out id);
            Gizmos.DrawLine(p0, p1);
        }
    }
    private void RenderControlPoints (Vector3 org, List<Vector3> pointlist)
    {
        Gizmos.color = Color.red;
        // Only the authored points are drawn as spheres; the camera positions inserted into the
        // curve get none.
        foreach (Vector3 point in pointlist) {
            Gizmos.DrawSphere(point, 0.5f);
        }
    }
}

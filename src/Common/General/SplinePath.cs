/*
 * Keeps control points in this object's local space, converts them to world space and feeds them
 * to a Curve, then draws the curve and its control points as editor gizmos. Refresh is the only
 * path into the Curve. Start calls it once, and OnDrawGizmos calls it on every gizmo pass, so
 * edits to the points or the transform show at once. Drawing reads segments, samples and control
 * points from the Curve rather than from the raw list.
 */
using UnityEngine;
using System.Collections.Generic;
using ZALVATIA;

public sealed class SplinePath : MonoBehaviour
{
    /// <summary>
    /// Positions are local to this object's transform; BuildWorldPoints maps them to world space.
    /// </summary>
    public List<Vector3> points = new List<Vector3>();
    public Color colour = Color.white;
    public bool showLabels = true;
    public SplineVisibility splineVisibility =  SplineVisibility.Visible;

    private Curve spline = new Curve();

    public Curve GetSpline()
    {
        return spline;
    }

    public void Refresh()
    {
        // With no points the Curve keeps whatever control points it last received.
        if(points.Count > 0)
        {
            Vector3[] wPoints = BuildWorldPoints();
            spline.SetControlPoints(wPoints);
        }
    }

    private void Start()
    {
        Refresh();
    }

    public Vector3[] BuildWorldPoints()
    {
        var trans = transform;
        var wPoints = new Vector3[points.Count];

        // The array length equals points.Count, so an empty list gives an empty array.
        for (int i = 0; i < wPoints.Length; i++)
        {
            wPoints[i] = trans.TransformPoint(points[i]);
        }
        return wPoints;
    }

    public enum SplineVisibility
    {
        Hidden = 0,
        Visible = 1,
    }

    private void OnDrawGizmos()
    {
        if(points.Count > 0)
        {
            Refresh();
            RenderSpline();
            RenderControlPoints();
        }
    }

    private void RenderSpline()
    {
        if(splineVisibility == SplineVisibility.Hidden)
            return;

        int nSegments = spline.NumSegments;

        if (nSegments == 0)
            return;

        // Segments from -1 through nSegments inclusive are sampled, nSegments + 2 in all; with 3
        // segments the loop visits -1, 0, 1, 2 and 3.
        int iStart = -1;
        int iEnd = nSegments;
        float resolution = 0.02f;

        Gizmos.color = colour;

        // Starting lastPos at the first sample makes the first line zero length rather than
        // running from the origin.
        Vector3 lastPos = spline.Position(0, iStart);

        for (int iSeg = iStart; iSeg <= iEnd; iSeg++)
        {
            float time = 0;

            while (time < 1f)
            {
                Vector3 segPos = spline.Position(time, iSeg);
                Gizmos.DrawLine(lastPos, segPos);
                lastPos = segPos;

                // A step of 0.02 gives about 50 lines per segment, and each segment's first line
                // joins the previous segment's last sample.
                time += resolution;
            }
        }
    }

    /// <summary>
    /// Records a path, a kind of edit and the index of the affected control point; the constructor
    /// only stores the three values.
    /// </summary>
    public class Changes
    {
        public enum ChangeType
        {
            None = 0,
            ControlPointMoved,
            ControlPointAdded,
            ControlPointDeleted
        }

        public SplinePath path;
        public ChangeType type;
        public int index;

        public Changes(SplinePath i_path, ChangeType i_type, int i_index)
        {
            path = i_path;
            type = i_type;
            index = i_index;
        }
    }

    /// <summary>
    /// The getter returns a constant and the setter discards its value, so RenderControlPoints
    /// never skips drawing.
    /// </summary>
    public bool ControlPointVisible
    {
        get { return true; }
        set { }
    }

    public float ControlPointRadius
    {
        get { return 0.5f; }
        set { }
    }

    private void RenderControlPoints()
    {
        if (!ControlPointVisible)
            return;

        Color c = colour;
        c.a = 0.5f;
        Gizmos.color = c;

        float rad = ControlPointRadius;

        for (int i = 0; i < spline.NumControlPoints; i++)
        {
            Gizmos.DrawSphere(spline.ControlPoint(i), rad);
        }
    }
}

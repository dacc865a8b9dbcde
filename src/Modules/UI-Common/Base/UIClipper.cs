using System.Collections.Generic;
using UnityEngine;

// Clipping of UI elements against the clip areas of their clipping ancestors. Clip areas are
// convex polygons in world space with y pointing down (x, -y), as UIManager's clipping stack
// holds them. Geometry is clipped in an element's own space (y down) and handed back as mesh
// data in the element's local space (y up, v flipped), the way the unclipped meshes are built.
public static class UIClipper
{
	public enum ClipStatus
	{
		None,
		Partial,
		Total,
		Invalid
	}

	// Whole inside the clip area (None), outside it (Total) or cut by its edge (Partial).
	public static ClipStatus CalculateClipStatus(UIElement element, Vector2[] clipPolygon)
	{
		if (clipPolygon == null)
		{
			return ClipStatus.None;
		}
		if (clipPolygon.Length < 3)
		{
			return ClipStatus.Total;
		}
		Vector2[] rect = CalculateWorldSpaceClipRect(element, false);
		bool allInside = true;
		foreach (Vector2 point in rect)
		{
			if (!PointInPolygon(point, clipPolygon))
			{
				allInside = false;
				break;
			}
		}
		if (allInside)
		{
			return ClipStatus.None;
		}
		Vector2[] overlap = MergeClipAreas(clipPolygon, rect);
		return (overlap.Length < 3 || Mathf.Abs(SignedArea(overlap)) < 1e-4f) ? ClipStatus.Total : ClipStatus.Partial;
	}

	// The element's rendered rectangle (less its clip border when asked) as a world-space polygon.
	public static Vector2[] CalculateWorldSpaceClipRect(UIElement element, bool applyClipBorder)
	{
		Size size = element.RenderSize;
		float left = -element.RenderTransform.pivot.x * size.width;
		float top = -element.RenderTransform.pivot.y * size.height;
		float right = left + size.width;
		float bottom = top + size.height;
		if (applyClipBorder && element.ClipBorder != null)
		{
			left += element.ClipBorder.left;
			right -= element.ClipBorder.right;
			top += element.ClipBorder.top;
			bottom -= element.ClipBorder.bottom;
		}
		Transform transform = element.transform;
		Vector2[] result = new Vector2[4];
		result[0] = ToClipArea(transform.TransformPoint(new Vector3(left, -top, 0.0f)));
		result[1] = ToClipArea(transform.TransformPoint(new Vector3(right, -top, 0.0f)));
		result[2] = ToClipArea(transform.TransformPoint(new Vector3(right, -bottom, 0.0f)));
		result[3] = ToClipArea(transform.TransformPoint(new Vector3(left, -bottom, 0.0f)));
		return result;
	}

	// The intersection of two convex clip areas; a missing area does not clip.
	public static Vector2[] MergeClipAreas(Vector2[] first, Vector2[] second)
	{
		if (first == null)
		{
			return second;
		}
		if (second == null)
		{
			return first;
		}
		List<Vector2> points = new List<Vector2>(second);
		List<Vector2> uvs = new List<Vector2>(new Vector2[second.Length]);
		ClipPolygon(points, uvs, first);
		return points.ToArray();
	}

	public static bool PointInPolygon(Vector2 point, Vector2[] polygon)
	{
		if (polygon == null || polygon.Length < 3)
		{
			return false;
		}
		bool inside = false;
		for (int i = 0, j = polygon.Length - 1; i < polygon.Length; j = i++)
		{
			if (((polygon[i].y > point.y) != (polygon[j].y > point.y)) &&
				(point.x < (polygon[j].x - polygon[i].x) * (point.y - polygon[i].y) / (polygon[j].y - polygon[i].y) + polygon[i].x))
			{
				inside = !inside;
			}
		}
		return inside;
	}

	// A world-space clip area in the element's own layout space (x right, y down).
	public static Vector2[] ConvertClipPolygonToClipSpace(UIElement element, Vector2[] clipPolygon)
	{
		if (clipPolygon == null)
		{
			return null;
		}
		Transform transform = element.transform;
		float z = transform.position.z;
		Vector2[] result = new Vector2[clipPolygon.Length];
		for (int i = 0; i < clipPolygon.Length; ++i)
		{
			Vector3 local = transform.InverseTransformPoint(new Vector3(clipPolygon[i].x, -clipPolygon[i].y, z));
			result[i] = new Vector2(local.x, -local.y);
		}
		return result;
	}

	// Clips a quad (element space, y down) and its uvs (v down; may be null) against a clip
	// polygon in the same space. The result is a triangle fan; rotated quads are wound the other
	// way round, so their triangles are reversed to keep facing the camera. flippedUVs only says
	// the uvs were given in mirrored order, which the interpolation carries through as it is.
	public static void ClipVertices(Vector2[] vertices, Vector2[] uvs, Vector2[] clipPolygon, out Vector3[] clippedVertices, out Vector2[] clippedUVs, out int[] clippedTriangles, bool rotated, bool flippedUVs)
	{
		List<Vector2> points = new List<Vector2>(vertices);
		List<Vector2> pointUVs = new List<Vector2>(uvs ?? new Vector2[vertices.Length]);
		ClipPolygon(points, pointUVs, clipPolygon);
		Output(points, pointUVs, rotated, out clippedVertices, out clippedUVs, out clippedTriangles);
	}

	// Clips a polygon that is not a plain quad (a partly filled image); the uvs of the result are
	// read from where each point lies in the polygon bounds, mapped onto the uv bounds.
	public static void ClipVerticesNonQuad(Vector2[] vertices, Vector2[] uvs, Rect polygonBounds, Rect uvBounds, Vector2[] clipPolygon, out Vector3[] clippedVertices, out Vector2[] clippedUVs, out int[] clippedTriangles)
	{
		List<Vector2> points = new List<Vector2>(vertices);
		List<Vector2> pointUVs = new List<Vector2>(uvs ?? new Vector2[vertices.Length]);
		ClipPolygon(points, pointUVs, clipPolygon);
		for (int i = 0; i < points.Count; ++i)
		{
			float u = polygonBounds.width != 0.0f ? (points[i].x - polygonBounds.x) / polygonBounds.width : 0.0f;
			float v = polygonBounds.height != 0.0f ? (points[i].y - polygonBounds.y) / polygonBounds.height : 0.0f;
			pointUVs[i] = new Vector2(uvBounds.x + u * uvBounds.width, uvBounds.y + v * uvBounds.height);
		}
		Output(points, pointUVs, false, out clippedVertices, out clippedUVs, out clippedTriangles);
	}

	private static Vector2 ToClipArea(Vector3 world)
	{
		return new Vector2(world.x, -world.y);
	}

	private static float SignedArea(IList<Vector2> polygon)
	{
		float area = 0.0f;
		for (int i = 0, j = polygon.Count - 1; i < polygon.Count; j = i++)
		{
			area += polygon[j].x * polygon[i].y - polygon[i].x * polygon[j].y;
		}
		return area * 0.5f;
	}

	// Sutherland-Hodgman: keeps the part of the polygon inside each edge of the convex clip
	// polygon, interpolating uvs along the cut edges.
	private static void ClipPolygon(List<Vector2> points, List<Vector2> uvs, Vector2[] clipPolygon)
	{
		if (clipPolygon == null || clipPolygon.Length < 3)
		{
			points.Clear();
			uvs.Clear();
			return;
		}
		float orientation = Mathf.Sign(SignedArea(clipPolygon));
		for (int e = 0; e < clipPolygon.Length && points.Count > 0; ++e)
		{
			Vector2 a = clipPolygon[e];
			Vector2 b = clipPolygon[(e + 1) % clipPolygon.Length];
			List<Vector2> inPoints = new List<Vector2>(points);
			List<Vector2> inUVs = new List<Vector2>(uvs);
			points.Clear();
			uvs.Clear();
			for (int i = 0; i < inPoints.Count; ++i)
			{
				Vector2 current = inPoints[i];
				Vector2 previous = inPoints[(i + inPoints.Count - 1) % inPoints.Count];
				float currentSide = Side(a, b, current) * orientation;
				float previousSide = Side(a, b, previous) * orientation;
				if (currentSide >= 0.0f)
				{
					if (previousSide < 0.0f)
					{
						AddCut(points, uvs, previous, current, inUVs[(i + inPoints.Count - 1) % inPoints.Count], inUVs[i], previousSide, currentSide);
					}
					points.Add(current);
					uvs.Add(inUVs[i]);
				}
				else if (previousSide >= 0.0f)
				{
					AddCut(points, uvs, previous, current, inUVs[(i + inPoints.Count - 1) % inPoints.Count], inUVs[i], previousSide, currentSide);
				}
			}
		}
	}

	private static float Side(Vector2 a, Vector2 b, Vector2 p)
	{
		return (b.x - a.x) * (p.y - a.y) - (b.y - a.y) * (p.x - a.x);
	}

	private static void AddCut(List<Vector2> points, List<Vector2> uvs, Vector2 from, Vector2 to, Vector2 fromUV, Vector2 toUV, float fromSide, float toSide)
	{
		float t = fromSide / (fromSide - toSide);
		points.Add(Vector2.Lerp(from, to, t));
		uvs.Add(Vector2.Lerp(fromUV, toUV, t));
	}

	private static void Output(List<Vector2> points, List<Vector2> uvs, bool reverseWinding, out Vector3[] vertices, out Vector2[] outUVs, out int[] triangles)
	{
		if (points.Count < 3)
		{
			vertices = null;
			outUVs = null;
			triangles = null;
			return;
		}
		vertices = new Vector3[points.Count];
		outUVs = new Vector2[points.Count];
		for (int i = 0; i < points.Count; ++i)
		{
			vertices[i] = new Vector3(points[i].x, -points[i].y, 0.0f);
			outUVs[i] = new Vector2(uvs[i].x, 1.0f - uvs[i].y);
		}
		triangles = new int[(points.Count - 2) * 3];
		for (int i = 0; i < points.Count - 2; ++i)
		{
			triangles[i * 3] = 0;
			triangles[i * 3 + 1] = reverseWinding ? i + 2 : i + 1;
			triangles[i * 3 + 2] = reverseWinding ? i + 1 : i + 2;
		}
	}
}

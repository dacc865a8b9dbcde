// Stand-in for Unity's UnityEngine.GeometryUtility: a camera's six frustum planes (inward normals, Unity's order: left, right, bottom, top, near, far) and the plane/box test.
namespace UnityEngine
{
	public sealed class GeometryUtility
	{
		public static Plane[] CalculateFrustumPlanes(Camera camera)
		{
			Transform t = camera.transform;
			Quaternion rotation = t.rotation;
			Vector3 position = t.position;
			Vector3 forward = rotation * Vector3.forward;
			Vector3 right = rotation * Vector3.right;
			Vector3 up = rotation * Vector3.up;
			Vector3 nearCenter = position + forward * camera.nearClipPlane;
			Vector3 farCenter = position + forward * camera.farClipPlane;
			Plane[] planes = new Plane[6];
			if (camera.orthographic)
			{
				float halfHeight = camera.orthographicSize;
				float halfWidth = halfHeight * camera.aspect;
				planes[0] = new Plane(right, position - right * halfWidth);
				planes[1] = new Plane(-right, position + right * halfWidth);
				planes[2] = new Plane(up, position - up * halfHeight);
				planes[3] = new Plane(-up, position + up * halfHeight);
			}
			else
			{
				float tanHalf = Mathf.Tan(camera.fieldOfView * 0.5f * Mathf.Deg2Rad);
				Vector3 leftEdge = forward - right * (tanHalf * camera.aspect);
				Vector3 rightEdge = forward + right * (tanHalf * camera.aspect);
				Vector3 bottomEdge = forward - up * tanHalf;
				Vector3 topEdge = forward + up * tanHalf;
				planes[0] = new Plane(Vector3.Cross(leftEdge, up).normalized * -1f, position);
				planes[1] = new Plane(Vector3.Cross(up, rightEdge).normalized * -1f, position);
				planes[2] = new Plane(Vector3.Cross(right, bottomEdge).normalized * -1f, position);
				planes[3] = new Plane(Vector3.Cross(topEdge, right).normalized * -1f, position);
			}
			planes[4] = new Plane(forward, nearCenter);
			planes[5] = new Plane(-forward, farCenter);
			return planes;
		}

		public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
		{
			Vector3 center = bounds.center;
			Vector3 extents = bounds.extents;
			foreach (Plane plane in planes)
			{
				Vector3 n = plane.normal;
				float radius = extents.x * Mathf.Abs(n.x) + extents.y * Mathf.Abs(n.y) + extents.z * Mathf.Abs(n.z);
				if (Vector3.Dot(n, center) + plane.distance + radius < 0f)
				{
					return false;
				}
			}
			return true;
		}
	}
}

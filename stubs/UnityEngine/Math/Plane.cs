// Stand-in for Unity's UnityEngine.Plane: normal and signed distance from the origin (points p on it satisfy Dot(normal, p) + distance == 0).
namespace UnityEngine
{
	public struct Plane
	{
		private Vector3 m_Normal;
		private float m_Distance;

		public Plane(Vector3 inNormal, Vector3 inPoint)
		{
			m_Normal = inNormal.normalized;
			m_Distance = -Vector3.Dot(m_Normal, inPoint);
		}

		public Vector3 normal { get { return m_Normal; } set { m_Normal = value; } }
		public float distance { get { return m_Distance; } set { m_Distance = value; } }

		public void SetNormalAndPosition(Vector3 inNormal, Vector3 inPoint)
		{
			m_Normal = inNormal.normalized;
			m_Distance = -Vector3.Dot(m_Normal, inPoint);
		}

		public float GetDistanceToPoint(Vector3 inPt)
		{
			return Vector3.Dot(m_Normal, inPt) + m_Distance;
		}

		public bool GetSide(Vector3 inPt)
		{
			return GetDistanceToPoint(inPt) > 0f;
		}

		// enter: how far along the ray it meets the plane; false when the ray runs along the plane or meets it behind the origin.
		public bool Raycast(Ray ray, out float enter)
		{
			float approach = Vector3.Dot(ray.direction, m_Normal);
			if (Mathf.Approximately(approach, 0f))
			{
				enter = 0f;
				return false;
			}
			enter = -GetDistanceToPoint(ray.origin) / approach;
			return enter > 0f;
		}

		public override string ToString()
		{
			return "(normal:" + m_Normal + ", distance:" + m_Distance.ToString("F1", System.Globalization.CultureInfo.InvariantCulture) + ")";
		}
	}
}

using System.Collections.Generic;
using UnityEngine;

namespace ZALVATIA
{
	// A camera placed in a scene or timeline: while enabled it is on the global list that CameraTimelineHandler
	// hands to CameraManager (the first enabled proxy drives the view).
	public class CameraProxy : MonoBehaviour
	{
		public static List<CameraProxy> GlobalActiveList = new List<CameraProxy>();

		public float FieldOfView = 60.0f;

		public static int GlobalProxyListSize()
		{
			return GlobalActiveList.Count;
		}

		void OnEnable()
		{
			if (!GlobalActiveList.Contains(this))
			{
				GlobalActiveList.Add(this);
			}
		}

		void OnDisable()
		{
			GlobalActiveList.Remove(this);
		}
	}
}

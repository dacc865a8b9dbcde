// Stand-in for the Fabric audio middleware's Fabric.FabricManager: the root of the audio set-up (with its EventManager), made on first use and kept across scenes.
using UnityEngine;

namespace Fabric
{
	public class FabricManager : MonoBehaviour
	{
		private static FabricManager instance;

		public static FabricManager Instance
		{
			get
			{
				if (instance == null)
				{
					GameObject root = new GameObject("Fabric");
					DontDestroyOnLoad(root);
					instance = root.AddComponent<FabricManager>();
					root.AddComponent<EventManager>();
				}
				return instance;
			}
		}

		// Stops every playing event (no sound to fade: fadeTime has nothing to act on).
		public void Stop(float fadeTime)
		{
			EventManager.Instance.StopAllEvents();
		}
	}
}

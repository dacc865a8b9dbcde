// Stand-in for Prime31's Prime31.AbstractManager: base of the plugin managers, which live on one hidden game object kept across scenes.
using UnityEngine;

namespace Prime31
{
	public class AbstractManager : MonoBehaviour
	{
		private static GameObject managerGameObject;

		public static GameObject getPrime31ManagerGameObject()
		{
			if (managerGameObject == null)
			{
				managerGameObject = new GameObject("prime[31]");
				DontDestroyOnLoad(managerGameObject);
			}
			return managerGameObject;
		}

		// The manager of type T on the shared game object, added on first use.
		protected static T Initialize<T>() where T : AbstractManager
		{
			GameObject host = getPrime31ManagerGameObject();
			T manager = host.GetComponent<T>();
			if (manager == null)
			{
				manager = host.AddComponent<T>();
			}
			return manager;
		}
	}
}

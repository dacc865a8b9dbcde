using UnityEngine;

namespace ZALVATIA
{
	// Owns the persistent "[Singletons]" root that the MonoSingletonAuto managers are created under.
	public static class SingletonGlobals
	{
		static GameObject root;

		public static GameObject Root
		{
			get { return root; }
		}

		public static void Init()
		{
			if (root == null)
			{
				root = new GameObject("[Singletons]");
				Object.DontDestroyOnLoad(root);
			}
		}
	}
}

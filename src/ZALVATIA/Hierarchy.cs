using UnityEngine;

namespace ZALVATIA
{
	public static class Hierarchy
	{
		// Returns whether to go on into the object's children.
		public delegate bool HierarchyDelegate(GameObject obj);

		// Applies functor to root and, depth first, to every descendant (inactive ones too).
		public static void TraverseApplyFunctor(GameObject root, HierarchyDelegate functor)
		{
			if (root == null || !functor(root))
			{
				return;
			}
			Transform t = root.transform;
			for (int i = 0; i < t.childCount; i++)
			{
				TraverseApplyFunctor(t.GetChild(i).gameObject, functor);
			}
		}
	}
}

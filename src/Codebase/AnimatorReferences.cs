using UnityEngine;

namespace ZALVATIA
{
	// Keeps the enemies' animator controllers referenced from the common enemy components object.
	public class AnimatorReferences : MonoBehaviour
	{
		public RuntimeAnimatorController[] animatorControllers = new RuntimeAnimatorController[0];
	}
}

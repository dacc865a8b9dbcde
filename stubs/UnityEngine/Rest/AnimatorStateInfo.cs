// Stand-in for Unity's UnityEngine.AnimatorStateInfo: the state an Animator layer is in and how far through it (normalizedTime counts whole loops).
namespace UnityEngine
{
	public struct AnimatorStateInfo
	{
		public int nameHash { get; internal set; }

		public float normalizedTime { get; internal set; }

		public float length { get; internal set; }
	}
}

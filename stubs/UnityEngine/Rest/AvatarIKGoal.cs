// Stand-in for Unity's UnityEngine.AvatarIKGoal: the four IK goals of a humanoid avatar.
namespace UnityEngine
{
	public enum AvatarIKGoal
	{
		LeftHand = 2,
		RightHand = 3
	}
}

// Stand-in for Unity's UnityEngine.AvatarTarget: the avatar body parts MatchTarget can aim.
namespace UnityEngine
{
	public enum AvatarTarget
	{
		Root = 0,
		Body = 1,
		LeftFoot = 2,
		RightFoot = 3,
		LeftHand = 4,
		RightHand = 5
	}
}

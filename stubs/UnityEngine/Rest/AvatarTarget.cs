// Stand-in for Unity's UnityEngine.AvatarTarget: the avatar body parts MatchTarget can aim.
namespace UnityEngine
{
	public enum AvatarTarget
	{
		Root = 0
	}
}

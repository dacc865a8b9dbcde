// Stand-in for Unity's UnityEngine.RuntimePlatform: the platform a player runs on.
namespace UnityEngine
{
	public enum RuntimePlatform
	{
		IPhonePlayer = 8,
		Android = 11
	}
}

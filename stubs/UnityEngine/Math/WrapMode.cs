// Stand-in for Unity's UnityEngine.WrapMode: how animations and AnimationCurves continue outside their time range.
namespace UnityEngine
{
	public enum WrapMode
	{
		Loop = 2,
		PingPong = 4,
		Default = 0,
		ClampForever = 8
	}
}

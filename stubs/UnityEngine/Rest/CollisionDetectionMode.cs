// Stand-in for Unity's UnityEngine.CollisionDetectionMode: rigidbody collision detection modes.
namespace UnityEngine
{
	public enum CollisionDetectionMode
	{
		Discrete = 0
	}
}

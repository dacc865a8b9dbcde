// Stand-in for Unity's UnityEngine.RigidbodyInterpolation: rigidbody interpolation modes.
namespace UnityEngine
{
	public enum RigidbodyInterpolation
	{
		Interpolate = 1
	}
}

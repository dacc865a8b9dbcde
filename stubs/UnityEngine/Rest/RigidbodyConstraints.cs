// Stand-in for Unity's UnityEngine.RigidbodyConstraints: rigidbody freeze flags.
namespace UnityEngine
{
	[System.Flags]
	public enum RigidbodyConstraints
	{
		FreezeRotationX = 16,
		FreezeRotationY = 32,
		FreezeRotationZ = 64,
		FreezeRotation = 112
	}
}

// Stand-in for Unity's UnityEngine.PhysicMaterial: a friction/bounce asset; only its type is used.
namespace UnityEngine
{
	public class PhysicMaterial : Object
	{
	}
}

// Stand-in for Unity's UnityEngine.LensFlare: a flare the scripts switch on and off through Behaviour.enabled.
namespace UnityEngine
{
	public sealed class LensFlare : Behaviour
	{
	}
}

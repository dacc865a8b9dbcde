// Stand-in for Unity's UnityEngine.Light: keeps its shadow type and culling mask; nothing is lit.
namespace UnityEngine
{
	public sealed class Light : Behaviour
	{
		public LightShadows shadows { get; set; }

		public int cullingMask { get; set; } = -1;
	}
}

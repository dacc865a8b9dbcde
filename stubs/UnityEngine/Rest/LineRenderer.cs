// Stand-in for Unity's UnityEngine.LineRenderer: a renderer the scripts only switch on and off.
namespace UnityEngine
{
	public class LineRenderer : Renderer
	{
	}
}

// Stand-in for Unity's UnityEngine.MeshRenderer: draws the MeshFilter's mesh; everything it answers is the Renderer's.
namespace UnityEngine
{
	public class MeshRenderer : Renderer
	{
	}
}

// Stand-in for Unity's UnityEngine.LineRenderer: a renderer that keeps the line's points it is given.
namespace UnityEngine
{
	public class LineRenderer : Renderer
	{
		Vector3[] positions = new Vector3[0];

		public void SetVertexCount(int count)
		{
			System.Array.Resize(ref positions, Mathf.Max(0, count));
		}

		public void SetPosition(int index, Vector3 position)
		{
			positions[index] = position;
		}
	}
}

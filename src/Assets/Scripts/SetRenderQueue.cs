using UnityEngine;

namespace Attributes
{
	// Sets the render queue of its renderer's materials when it starts: queues[i] for material i, queue for the rest.
	public class SetRenderQueue : MonoBehaviour
	{
		public int queue = 2000;
		public int[] queues = new int[0];

		void Start()
		{
			Renderer renderer = GetComponent<Renderer>();
			if (renderer == null)
			{
				return;
			}
			Material[] materials = renderer.materials;
			for (int i = 0; i < materials.Length; ++i)
			{
				if (materials[i] != null)
				{
					materials[i].renderQueue = i < queues.Length ? queues[i] : queue;
				}
			}
		}
	}
}

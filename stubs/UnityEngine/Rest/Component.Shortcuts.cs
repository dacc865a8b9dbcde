// Stand-in for Unity 4's shortcut properties on UnityEngine.Component (renderer, camera): each is GetComponent of that type.
namespace UnityEngine
{
	public partial class Component
	{
		public Renderer renderer
		{
			get { return GetComponent<Renderer>(); }
		}

		public Camera camera
		{
			get { return GetComponent<Camera>(); }
		}
	}
}

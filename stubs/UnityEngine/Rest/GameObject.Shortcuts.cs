// Stand-in for Unity 4's shortcut properties on UnityEngine.GameObject (renderer): each is GetComponent of that type.
namespace UnityEngine
{
	public partial class GameObject
	{
		public Renderer renderer
		{
			get { return GetComponent<Renderer>(); }
		}
	}
}

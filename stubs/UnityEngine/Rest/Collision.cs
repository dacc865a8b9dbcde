// Stand-in for Unity's UnityEngine.Collision: what an OnCollisionEnter message is told about the other collider.
namespace UnityEngine
{
	public class Collision
	{
		public Collider collider { get; internal set; }

		public GameObject gameObject
		{
			get { return collider != null ? collider.gameObject : null; }
		}
	}
}

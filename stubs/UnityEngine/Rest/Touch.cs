// Stand-in for Unity's UnityEngine.Touch: one finger on the screen (there never is one: Input.touchCount is 0).
namespace UnityEngine
{
	public struct Touch
	{
		public int fingerId { get; internal set; }

		public Vector2 position { get; internal set; }
	}
}

// Stand-in for Unity's UnityEngine.AnimationEvent: a message (function name and parameter) a clip sends at a time.
namespace UnityEngine
{
	public sealed class AnimationEvent
	{
		public string functionName { get; set; } = string.Empty;

		public float time { get; set; }

		public Object objectReferenceParameter { get; set; }
	}
}

// Stand-in for Unity's UnityEngine.AudioClip: a sound asset of a given length; there are no samples.
namespace UnityEngine
{
	public sealed class AudioClip : Object
	{
		public float length { get; set; }
	}
}

// Stand-in for Unity's UnityEngine.AnimationClip: a clip of a given length, wrap mode and the events added to it; there are no curves.
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class AnimationClip : Object
	{
		readonly List<AnimationEvent> m_Events = new List<AnimationEvent>();

		public AnimationClip()
		{
			length = 1f;
		}

		public float length { get; set; }

		public WrapMode wrapMode { get; set; }

		public void AddEvent(AnimationEvent evt)
		{
			m_Events.Add(evt);
			m_Events.Sort((a, b) => a.time.CompareTo(b.time));
		}
	}
}

// Stand-in for Unity's UnityEngine.AnimationCurve: keys sorted by time, evaluated by cubic Hermite interpolation with the keys' tangents and the wrap modes outside the key range.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class AnimationCurve
	{
		private List<Keyframe> m_Keys = new List<Keyframe>();

		public AnimationCurve(params Keyframe[] keys)
		{
			this.keys = keys;
		}

		public WrapMode preWrapMode { get; set; }
		public WrapMode postWrapMode { get; set; }

		public Keyframe[] keys
		{
			get { return m_Keys.ToArray(); }
			set
			{
				m_Keys = new List<Keyframe>(value ?? new Keyframe[0]);
				SortKeys();
			}
		}

		public int length { get { return m_Keys.Count; } }

		public Keyframe this[int index] { get { return m_Keys[index]; } }

		public float Evaluate(float time)
		{
			int count = m_Keys.Count;
			if (count == 0)
			{
				return 0f;
			}
			if (count == 1)
			{
				return m_Keys[0].value;
			}
			float start = m_Keys[0].time;
			float end = m_Keys[count - 1].time;
			if (time < start)
			{
				time = Wrap(time, start, end, preWrapMode);
			}
			else if (time > end)
			{
				time = Wrap(time, start, end, postWrapMode);
			}
			if (time <= start)
			{
				return m_Keys[0].value;
			}
			if (time >= end)
			{
				return m_Keys[count - 1].value;
			}
			int next = 1;
			while (m_Keys[next].time < time)
			{
				next++;
			}
			return Hermite(m_Keys[next - 1], m_Keys[next], time);
		}

		private static float Wrap(float time, float start, float end, WrapMode mode)
		{
			float span = end - start;
			if (span <= 0f)
			{
				return start;
			}
			if (mode == WrapMode.Loop)
			{
				return start + Mathf.Repeat(time - start, span);
			}
			if (mode == WrapMode.PingPong)
			{
				return start + Mathf.PingPong(time - start, span);
			}
			return Mathf.Clamp(time, start, end);
		}

		private static float Hermite(Keyframe k0, Keyframe k1, float time)
		{
			float dt = k1.time - k0.time;
			if (dt <= 0f)
			{
				return k1.value;
			}
			if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent))
			{
				return k0.value;
			}
			float t = (time - k0.time) / dt;
			float t2 = t * t;
			float t3 = t2 * t;
			float m0 = k0.outTangent * dt;
			float m1 = k1.inTangent * dt;
			return (2f * t3 - 3f * t2 + 1f) * k0.value + (t3 - 2f * t2 + t) * m0 + (-2f * t3 + 3f * t2) * k1.value + (t3 - t2) * m1;
		}

		private void SortKeys()
		{
			m_Keys = m_Keys.OrderBy(k => k.time).ToList();
		}
	}
}

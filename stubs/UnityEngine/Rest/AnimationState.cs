// Stand-in for Unity's UnityEngine.AnimationState: a handle on one clip's playback in an Animation: enabled while playing, its time advancing with game time x speed; a non-looping state stops at the clip's end.
namespace UnityEngine
{
	public sealed class AnimationState : TrackedReference
	{
		readonly Animation m_Animation;
		readonly string m_Name;

		internal AnimationState(Animation animation, string name)
		{
			m_Animation = animation;
			m_Name = name;
		}

		internal struct Playback
		{
			public string name;
			public AnimationClip clip;
			public float speed;
			public float weight;
			public WrapMode wrapMode;
			public float time;
			public float since;
			public bool enabled;

			public float Length
			{
				get { return clip != null ? clip.length : 0f; }
			}

			public void Advance()
			{
				float now = Time.time;
				if (enabled)
				{
					time += (now - since) * speed;
					bool loops = wrapMode == WrapMode.Loop || wrapMode == WrapMode.PingPong || wrapMode == WrapMode.ClampForever;
					if (!loops && Length > 0f && (time >= Length || time < 0f))
					{
						enabled = false;
						time = 0f;
					}
				}
				since = now;
			}
		}

		public string name
		{
			get { return m_Name; }
		}

		public AnimationClip clip
		{
			get { return m_Animation.Read(m_Name).clip; }
		}

		public float length
		{
			get { return m_Animation.Read(m_Name).Length; }
		}

		public float speed
		{
			get { return m_Animation.Read(m_Name).speed; }
			set { m_Animation.Change(m_Name, (ref Playback p) => p.speed = value); }
		}

		public float weight
		{
			get { return m_Animation.Read(m_Name).weight; }
			set { m_Animation.Change(m_Name, (ref Playback p) => p.weight = value); }
		}

		public WrapMode wrapMode
		{
			get { return m_Animation.Read(m_Name).wrapMode; }
			set { m_Animation.Change(m_Name, (ref Playback p) => p.wrapMode = value); }
		}

		public bool enabled
		{
			get { return m_Animation.Read(m_Name).enabled; }
			set { m_Animation.Change(m_Name, (ref Playback p) => p.enabled = value); }
		}

		public float time
		{
			get { return m_Animation.Read(m_Name).time; }
			set { m_Animation.Change(m_Name, (ref Playback p) => p.time = value); }
		}

		public float normalizedTime
		{
			get
			{
				float l = length;
				return l > 0f ? time / l : 0f;
			}
			set { time = value * length; }
		}
	}
}

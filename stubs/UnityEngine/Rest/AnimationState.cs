// Stand-in for Unity's UnityEngine.AnimationState: the name of one clip's state in an Animation; its Playback is enabled while playing, its time advancing with game time x speed; a non-looping state stops at the clip's end.
namespace UnityEngine
{
	public sealed class AnimationState : TrackedReference
	{
		readonly string m_Name;

		internal AnimationState(string name)
		{
			m_Name = name;
		}

		internal struct Playback
		{
			public string name;
			public AnimationClip clip;
			public float speed;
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
	}
}

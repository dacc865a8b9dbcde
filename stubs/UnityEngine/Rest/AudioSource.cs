// Stand-in for Unity's UnityEngine.AudioSource: plays its clip silently: time runs with game time while playing, and a non-looping clip stops at its end.
namespace UnityEngine
{
	public sealed class AudioSource : Behaviour
	{
		float m_Time;
		float m_Since;
		bool m_Playing;

		public AudioClip clip { get; set; }

		public bool loop { get; set; }

		public bool isPlaying
		{
			get
			{
				Advance();
				return m_Playing;
			}
		}

		public float time
		{
			get
			{
				Advance();
				return m_Time;
			}
			set
			{
				m_Time = value;
				m_Since = Time.time;
			}
		}

		public void Play()
		{
			if (clip == null)
			{
				return;
			}
			Advance();
			m_Playing = true;
		}

		public void Stop()
		{
			m_Playing = false;
			m_Time = 0f;
		}

		void Advance()
		{
			float now = Time.time;
			if (m_Playing && clip != null)
			{
				m_Time += now - m_Since;
				if (m_Time >= clip.length)
				{
					if (loop && clip.length > 0f)
					{
						m_Time %= clip.length;
					}
					else
					{
						m_Playing = false;
						m_Time = 0f;
					}
				}
			}
			m_Since = now;
		}
	}
}

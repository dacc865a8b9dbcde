// Stand-in for Unity's UnityEngine.ParticleSystem: keeps its emission settings and playback state; time runs with game time x playbackSpeed while playing, a non-looping system stops after its duration. No particles are simulated.
namespace UnityEngine
{
	public sealed class ParticleSystem : Component
	{
		float m_Time;
		float m_Since;
		bool m_Playing;

		public float emissionRate { get; set; } = 10f;

		public bool enableEmission { get; set; } = true;

		public float playbackSpeed { get; set; } = 1f;

		public float duration { get; set; } = 5f;

		public bool loop { get; set; } = true;

		public bool isStopped
		{
			get
			{
				Advance();
				return !m_Playing;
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

		public void Play(bool withChildren = true)
		{
			foreach (ParticleSystem system in Systems(withChildren))
			{
				system.Advance();
				system.m_Playing = true;
			}
		}

		public void Stop(bool withChildren = true)
		{
			foreach (ParticleSystem system in Systems(withChildren))
			{
				system.m_Playing = false;
				system.m_Time = 0f;
			}
		}

		ParticleSystem[] Systems(bool withChildren)
		{
			return withChildren ? GetComponentsInChildren<ParticleSystem>() : new ParticleSystem[] { this };
		}

		void Advance()
		{
			float now = Time.time;
			if (m_Playing)
			{
				m_Time += (now - m_Since) * playbackSpeed;
				if (!loop && m_Time >= duration)
				{
					m_Playing = false;
					m_Time = 0f;
				}
				else if (loop && duration > 0f)
				{
					m_Time %= duration;
				}
			}
			m_Since = now;
		}
	}
}

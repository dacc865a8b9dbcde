// Stand-in for Unity's UnityEngine.Animation: the legacy player of named clips: Play/Stop/Rewind over its clips' playback states (see AnimationState.Playback for timing); there are no curves to sample.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Animation : Behaviour, IEnumerable
	{
		internal delegate void Edit(ref AnimationState.Playback playback);

		readonly List<AnimationState.Playback> m_States = new List<AnimationState.Playback>();
		AnimationClip m_Clip;

		public bool playAutomatically { get; set; } = true;

		public WrapMode wrapMode { get; set; }

		public AnimationClip clip
		{
			get { return m_Clip; }
			set
			{
				m_Clip = value;
				if (value != null && IndexOf(value.name) < 0)
				{
					AddClip(value, value.name);
				}
			}
		}

		public void AddClip(AnimationClip clip, string newName)
		{
			AnimationState.Playback playback = new AnimationState.Playback();
			playback.name = newName;
			playback.clip = clip;
			playback.speed = 1f;
			playback.wrapMode = wrapMode != WrapMode.Default ? wrapMode : clip.wrapMode;
			int index = IndexOf(newName);
			if (index >= 0)
			{
				m_States[index] = playback;
			}
			else
			{
				m_States.Add(playback);
			}
		}

		public bool Play()
		{
			return Play(PlayMode.StopSameLayer);
		}

		public bool Play(PlayMode mode)
		{
			if (m_Clip == null)
			{
				return false;
			}
			return Play(m_Clip.name, mode);
		}

		public bool Play(string animation, PlayMode mode)
		{
			int index = IndexOf(animation);
			if (index < 0)
			{
				Debug.LogWarning("The animation state " + animation + " could not be played because it couldn't be found!");
				return false;
			}
			for (int i = 0; i < m_States.Count; i++)
			{
				Change(i, (ref AnimationState.Playback p) =>
				{
					if (p.name == animation)
					{
						if (!p.enabled)
						{
							p.time = 0f;
						}
						p.enabled = true;
					}
					else
					{
						p.enabled = false;
					}
				});
			}
			return true;
		}

		public void Stop()
		{
			for (int i = 0; i < m_States.Count; i++)
			{
				Change(i, StopPlayback);
			}
		}

		public void Rewind()
		{
			for (int i = 0; i < m_States.Count; i++)
			{
				Change(i, (ref AnimationState.Playback p) => p.time = 0f);
			}
		}

		public IEnumerator GetEnumerator()
		{
			List<AnimationState> states = new List<AnimationState>();
			foreach (AnimationState.Playback playback in m_States)
			{
				states.Add(new AnimationState(playback.name));
			}
			return states.GetEnumerator();
		}

		AnimationState.Playback Read(int index)
		{
			AnimationState.Playback playback = m_States[index];
			playback.Advance();
			m_States[index] = playback;
			return playback;
		}

		void Change(int index, Edit edit)
		{
			AnimationState.Playback playback = Read(index);
			edit(ref playback);
			m_States[index] = playback;
		}

		static void StopPlayback(ref AnimationState.Playback playback)
		{
			playback.enabled = false;
			playback.time = 0f;
		}

		int IndexOf(string name)
		{
			for (int i = 0; i < m_States.Count; i++)
			{
				if (m_States[i].name == name)
				{
					return i;
				}
			}
			return -1;
		}
	}
}

// Stand-in for Unity's UnityEngine.Animator: parameters kept by name hash, Play puts a layer in a state (1 s long, advanced by game time x speed), IK and look-at goals kept, MatchTarget moves the object when completed. There is no state graph: triggers stay set.
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
	public class Animator : Behaviour
	{
		const float StateLength = 1f;

		readonly Dictionary<int, float> m_Floats = new Dictionary<int, float>();
		readonly Dictionary<int, int> m_Integers = new Dictionary<int, int>();
		readonly Dictionary<int, bool> m_Bools = new Dictionary<int, bool>();
		readonly Dictionary<int, LayerState> m_Layers = new Dictionary<int, LayerState>();
		readonly Dictionary<AvatarIKGoal, Vector3> m_IKPositions = new Dictionary<AvatarIKGoal, Vector3>();
		readonly Dictionary<AvatarIKGoal, float> m_IKPositionWeights = new Dictionary<AvatarIKGoal, float>();
		float m_Speed = 1f;
		Vector3 m_MatchPosition;
		Quaternion m_MatchRotation;
		MatchTargetWeightMask m_MatchMask;

		sealed class LayerState
		{
			public readonly int nameHash;
			public readonly float startNormalizedTime;
			public readonly float startTime;

			public LayerState(int nameHash, float startNormalizedTime)
			{
				this.nameHash = nameHash;
				this.startNormalizedTime = startNormalizedTime;
				startTime = Time.time;
			}
		}

		public bool applyRootMotion { get; set; }

		public AnimatorCullingMode cullingMode { get; set; }

		public RuntimeAnimatorController runtimeAnimatorController { get; set; }

		public bool isMatchingTarget { get; private set; }

		public Vector3 lookAtPosition { get; private set; }

		public float lookAtWeight { get; private set; }

		public float speed
		{
			get { return m_Speed; }
			set
			{
				foreach (int layer in new List<int>(m_Layers.Keys))
				{
					LayerState state = m_Layers[layer];
					m_Layers[layer] = new LayerState(state.nameHash, NormalizedTime(state));
				}
				m_Speed = value;
			}
		}

		public static int StringToHash(string name)
		{
			uint crc = 0xFFFFFFFFu;
			foreach (byte b in Encoding.UTF8.GetBytes(name))
			{
				crc ^= b;
				for (int k = 0; k < 8; k++)
				{
					crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
				}
			}
			return (int)~crc;
		}

		public void SetFloat(int id, float value)
		{
			m_Floats[id] = value;
		}

		public float GetFloat(string name)
		{
			return GetFloat(StringToHash(name));
		}

		public float GetFloat(int id)
		{
			float value;
			return m_Floats.TryGetValue(id, out value) ? value : 0f;
		}

		public void SetInteger(int id, int value)
		{
			m_Integers[id] = value;
		}

		public int GetInteger(int id)
		{
			int value;
			return m_Integers.TryGetValue(id, out value) ? value : 0;
		}

		public void SetBool(int id, bool value)
		{
			m_Bools[id] = value;
		}

		public bool GetBool(int id)
		{
			bool value;
			return m_Bools.TryGetValue(id, out value) && value;
		}

		public void SetTrigger(int id)
		{
			SetBool(id, true);
		}

		public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
		{
			Play(StringToHash(stateName), layer, normalizedTime);
		}

		public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
		{
			int index = layer < 0 ? 0 : layer;
			LayerState state = Layer(index);
			if (float.IsNegativeInfinity(normalizedTime))
			{
				normalizedTime = state.nameHash == stateNameHash ? NormalizedTime(state) : 0f;
			}
			m_Layers[index] = new LayerState(stateNameHash, normalizedTime);
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			LayerState state = Layer(layerIndex);
			AnimatorStateInfo info = new AnimatorStateInfo();
			info.nameHash = state.nameHash;
			info.normalizedTime = NormalizedTime(state);
			info.length = StateLength;
			return info;
		}

		public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex)
		{
			return new AnimatorStateInfo();
		}

		public bool IsInTransition(int layerIndex)
		{
			return false;
		}

		public void MatchTarget(Vector3 matchPosition, Quaternion matchRotation, AvatarTarget targetBodyPart, MatchTargetWeightMask weightMask, float startNormalizedTime, float targetNormalizedTime = 1f)
		{
			m_MatchPosition = matchPosition;
			m_MatchRotation = matchRotation;
			m_MatchMask = weightMask;
			isMatchingTarget = true;
		}

		public void InterruptMatchTarget(bool completeMatch = true)
		{
			if (isMatchingTarget && completeMatch)
			{
				Vector3 p = transform.position;
				Vector3 w = m_MatchMask.positionXYZWeight;
				transform.position = new Vector3(Mathf.Lerp(p.x, m_MatchPosition.x, w.x), Mathf.Lerp(p.y, m_MatchPosition.y, w.y), Mathf.Lerp(p.z, m_MatchPosition.z, w.z));
				transform.rotation = Quaternion.Slerp(transform.rotation, m_MatchRotation, m_MatchMask.rotationWeight);
			}
			isMatchingTarget = false;
		}

		public void SetIKPosition(AvatarIKGoal goal, Vector3 goalPosition)
		{
			m_IKPositions[goal] = goalPosition;
		}

		public void SetIKPositionWeight(AvatarIKGoal goal, float value)
		{
			m_IKPositionWeights[goal] = Mathf.Clamp01(value);
		}

		public void SetLookAtPosition(Vector3 lookAtPosition)
		{
			this.lookAtPosition = lookAtPosition;
		}

		public void SetLookAtWeight(float weight, float bodyWeight = 0f, float headWeight = 1f, float eyesWeight = 0f, float clampWeight = 0.5f)
		{
			lookAtWeight = Mathf.Clamp01(weight);
		}

		LayerState Layer(int layerIndex)
		{
			LayerState state;
			if (!m_Layers.TryGetValue(layerIndex, out state))
			{
				state = new LayerState(0, 0f);
				m_Layers[layerIndex] = state;
			}
			return state;
		}

		float NormalizedTime(LayerState state)
		{
			return state.startNormalizedTime + (Time.time - state.startTime) * m_Speed / StateLength;
		}
	}
}

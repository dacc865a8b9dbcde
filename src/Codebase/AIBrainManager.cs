using System.Collections.Generic;
using UnityEngine;

// Shared state of the enemies' AI brains: the brains alive, the animator controllers the enemies
// switch to, the collider setup used when an enemy has none, the animator parameter IDs the AI
// actions set, and where the main player is this frame (feet and aim point).
public sealed class AIBrainManager : MonoSingletonAuto<AIBrainManager>
{
	public enum ActionModes
	{
		RunAndGun,
	}

	public static readonly int animID_Hit = Animator.StringToHash("Hit");
	public static readonly int animID_HitTrigger = Animator.StringToHash("HitTrigger");
	public static readonly int animID_IsAlert = Animator.StringToHash("IsAlert");
	public static readonly int animID_RandomAnim = Animator.StringToHash("RandomAnim");

	public static Vector3 vPlayerPos_Base;
	public static Vector3 vPlayerPos_Target;

	public string[] aiAnimControllerNames = new string[0];
	public RuntimeAnimatorController[] aiAnimControllerList = new RuntimeAnimatorController[0];
	public ZALVATIA.CharacterColliderSetup ccsFallback;

	public Dictionary<string, RuntimeAnimatorController> aiAnimControllers = new Dictionary<string, RuntimeAnimatorController>();
	public List<AIBrain> brainList = new List<AIBrain>();

	void Awake()
	{
		for (int i = 0; i < aiAnimControllerNames.Length && i < aiAnimControllerList.Length; ++i)
		{
			aiAnimControllers[aiAnimControllerNames[i]] = aiAnimControllerList[i];
		}
	}

	void Update()
	{
		brainList.RemoveAll(brain => brain == null);

		Player player = EnemyManager.GetMainPlayer();
		if (player != null)
		{
			vPlayerPos_Base = player.transform.position;
			vPlayerPos_Target = player.GetTargetPos();
		}
	}
}

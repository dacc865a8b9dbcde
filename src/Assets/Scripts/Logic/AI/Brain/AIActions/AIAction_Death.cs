using UnityEngine;

// Takes over the brain once its character is dead: ALM_Death plays the death, fades the body out for deathTime
// seconds and then the action's second mode removes the character.
public class AIAction_Death : AIAction
{
	public const int DeathMode = 0;
	public const int RemovedMode = 1;

	public static int animID_Death = Animator.StringToHash("Death");
	public static int animID_DeadTrigger = Animator.StringToHash("DeadTrigger");
	public static int animID_BossDeadTrigger = Animator.StringToHash("BossDeadTrigger");

	public float deathTime = 3.0f;
	public bool forceBossDeath;
	public int deathAnimCount = 4;
	public GameObject deathPromptPrefab;

	public override void InitialiseAction()
	{
		base.InitialiseAction();
		logicController = new LogicControllerBase();
		logicController.RegisterLogicMode(DeathMode, new ALM_Death(this));
		logicController.RegisterLogicMode(RemovedMode, new LogicModeBase());
		SetPrimaryLogicMode(DeathMode);
	}

	protected override int EvaluateWeight()
	{
		return ownerBrain.isDead() ? 10000 : 0;
	}

	// Which of the death animations to play (the animator's Death parameter).
	public float GetDeathAnim()
	{
		return Random.Range(0, Mathf.Max(1, deathAnimCount));
	}

	// Puts the death prompt (if the action has one) over the dead character's head.
	public void ShowDeathPrompt()
	{
		if (deathPromptPrefab == null || ownerBrain.ownerChar == null)
		{
			return;
		}
		Vector3 position = ownerBrain.ownerChar.GetHeadPos() + Vector3.up * 0.4f;
		GameObject prompt = SceneManager.ObjectPools.Instantiate(deathPromptPrefab, position, Quaternion.identity, SceneManager.GetPartition(PartitionID.HUD), false);
		if (prompt)
		{
			HUD_3DHUDWorldPositioner positioner = prompt.GetComponent<HUD_3DHUDWorldPositioner>();
			if (positioner)
			{
				positioner.worldTargetPosition = position;
			}
		}
	}

	public override string ActionName()
	{
		return "AIAction_Death";
	}

	public override string ActionTokenName()
	{
		return "death";
	}
}

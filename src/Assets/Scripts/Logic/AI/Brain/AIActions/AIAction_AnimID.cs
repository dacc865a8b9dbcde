// The ids that animation events pass to AIBrain.OnAnimEvent_AIBrainHandler.
public sealed class AIAction_AnimID
{
	public static readonly AIAction_AnimID AnimPointWeapon = new AIAction_AnimID(1000);
	public static readonly AIAction_AnimID AnimPointFaceTarget = new AIAction_AnimID(1002);

	readonly int id;

	AIAction_AnimID(int id)
	{
		this.id = id;
	}

	public int AsInt()
	{
		return id;
	}
}

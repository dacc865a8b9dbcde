// A logic mode run by an AI action's logic controller while the action is its brain's current action (ALM_Death, ALM_RunAndGun).
public class AIActionLogicMode : LogicMode
{
	public AIBrain ownerBrain;
	public AIAction ownerAction;
}

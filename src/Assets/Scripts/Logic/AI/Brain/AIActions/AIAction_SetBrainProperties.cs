using UnityEngine;

/// <summary>
/// AIAction_SetBrainProperties. used to set some visual effects on bosses
/// 
/// This is a stopgap. normally the action system is run by the brain, however
/// the colors are set in the manager.
/// easiest hack is to use this instead of rewriting it.
/// 
/// </summary>
public class AIAction_SetBrainProperties : AIAction
{
	public bool multipartGlow;
	public bool useBossGlowColors;
	public string animSet = string.Empty;
	
	public override void InitialiseAction()
	{
		// Runs once: removeMeFromBrain drops this action after it has copied its settings onto the
		// brain.
		ownerBrain.SetAnimController(animSet);
		removeMeFromBrain = true;
		ownerBrain.animSetString = animSet;
		ownerBrain.useMultiPartGlow = multipartGlow;
		
		// Set boss colors
		if(useBossGlowColors)
		{
			// Boss gender is taken from the object name
			ownerBrain.glowAttackColor = Color.white;
			ownerBrain.glowInactiveColor = Color.white;
			// Case-sensitive match; any name without "PLRF" sets the character as not female.
			bool isFemaleBoss = ownerBrain.name.Contains("PLRF");
			ownerBrain.ownerChar.SetIsFemale(isFemaleBoss);
		}
	}
		
	public override void LateInit()
	{
	}
			
	//
	// Token Naming
	//
	public override string ActionName()
	{
		return "AIAction_SetBrainProperties - SHOULD BE REMOVED AFTER PROCESSING";
	}
	
	public override string ActionTokenName()
	{
		return "brain";
	}
}

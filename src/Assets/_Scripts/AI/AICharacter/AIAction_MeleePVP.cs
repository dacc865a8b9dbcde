/*
 * A melee variant whose entry animation and start position come from a melee trigger marker, and
 * whose strike delay shortens as aggression rises; LateInit skips the respawn reset and the audio
 * post.
 */
using UnityEngine;

public class AIAction_MeleePVP : AIAction_Melee
{
	public float delayRandom = 0.5f;
	
	public override void LateInit()
	{
		ResetStrikeDelay();
		stingPlaying = true;
	}
	
	protected new virtual void CheckForStingMusicEnd()
	{
	}
	
	protected override void SetupIntroAnim()
	{
		ownerBrain.pvpTriggerMarker = MonoSingletonAuto<PVPEnemyTriggerMarkerManager>.Instance.FindMeAMarker( PVPEnemyTriggerMarker.Usage.Melee );
		ownerBrain.okToDieReact = true;
		if( ownerBrain.pvpTriggerMarker )
		{
			// FromLeft maps to 1, FromRight to 0, PopUp to -1, and any other direction to 1.
			switch( ownerBrain.pvpTriggerMarker.entryDirection )
			{
			case PVPEnemyTriggerMarker.EntryDirection.FromLeft:
				spawnAnim = 1f;
				break;
			case PVPEnemyTriggerMarker.EntryDirection.FromRight:
				spawnAnim = 0f;
				break;
			case PVPEnemyTriggerMarker.EntryDirection.PopUp:
				spawnAnim = -1f;
				break;
			default:
				spawnAnim = 1f;
				break;
			}
		}
		else
		{
			Debug.LogError( "Unable to find a pvpTriggerMarker for MeleePVP" );
		}
		
		if( spawnAnim < 0 )
		{
			ownerBrain.ownerAnim.SetTrigger( animID_SpawnTriggerPopUp );
		}
		else
		{
			ownerBrain.ownerAnim.SetTrigger( animID_SpawnTrigger );
		}
		ownerBrain.ownerAnim.SetFloat( spawnAnimID, spawnAnim );
	}

	protected override void ResetStrikeDelay()
	{
		// Lerp clamps aggression to 0 to 1; with defaults, aggression 0 gives 1.5 s, 1 gives 0.5
		// s, and 0.5 gives 1.0 s, plus up to 0.5 s extra.
		strikeDelay = Mathf.Lerp( delayMax, delayMin, ownerBrain.ownerEnemyController.aggression );
		strikeDelay += UnityEngine.Random.Range( 0, delayRandom );
	}

	protected override void SetInitialPosition()
	{
		// With no marker the base positioning is skipped, so introFirstFrame stays set and the
		// call repeats every update.
		if( ownerBrain.pvpTriggerMarker != null )
		{
			ownerBrain.spawnNode.transform.position = ownerBrain.pvpTriggerMarker.transform.position;
			base.SetInitialPosition();
		}
	}
	
	public override string ActionStatus()
	{
		return BasicStatus();
	}

	public override string ActionName()
	{
		return "AIAction_MeleePVP";
	}

	public override string ActionTokenName()
	{
		return "meleepvp";
	}
}

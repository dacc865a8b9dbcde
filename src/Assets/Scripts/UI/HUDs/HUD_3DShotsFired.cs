/*
 * While showing, displays the human player's shots fired against the mission's shot limit,
 * rebuilding the text only when either number changes and flagging lowValue past 90% of the limit.
 */
using UnityEngine;

public sealed class HUD_3DShotsFired : HUD_3DTextBase
{
	public int shotsFired = 0;
	public int shotsHit = 0;
	public int maximumShotAllowed = 0;
	public int warningValue = 0;
	
	//SETTER
	public void SetShotInfo(int ShotsFired, int MaxShots)
	{
		shotsFired = ShotsFired;
		maximumShotAllowed = MaxShots;
		// set warning at 90% of total shots
		warningValue = maximumShotAllowed * 90/100;
		lowValue = (shotsFired > warningValue);
		textString = string.Format("{0}/{1}", shotsFired, maximumShotAllowed);
	}
	
	//UPDATE
	public override void Update()
	{
		if(IsShowing)
		{
			int maxShots = MissionManager.MaxShotsAllowed;
			int shots    = WeaponStatManager.Global_GetShotsFired(Weapon.OwnerType.PlayerHuman);
			
			if(shotsFired != shots || maximumShotAllowed != maxShots)
			{
				SetShotInfo(shots, maxShots);
				TextUpdate();
			}
		}
	}
}

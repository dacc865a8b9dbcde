/*
 * Shows the player's civilian kills against the mission's allowed maximum, redrawing and playing
 * the "Pulse" range whenever the count changes.
 */
using UnityEngine;

public sealed class HUD_3DCivillianKills : HUD_3DTextBase
{
    int displayedKills = -1;

    public override void Show(bool bShow = true)
    {
        // A value of -1 never matches a real count, so the next Update after Show always redraws
        // and pulses.
        this.displayedKills = -1;
        base.Show(bShow);
    }

    public override void Update()
    {
        if (IsShowing)
        {
            int curCivillianKills = WeaponStatManager.GetCivilianKills(Weapon.OwnerType.PlayerHuman);
            int maxCivillianKills = MissionManager.MaxCiviliansKillsAllowed;

            if (displayedKills != curCivillianKills)
            {
                displayedKills = curCivillianKills;
                textString = displayedKills + "/" + maxCivillianKills;
                TextUpdate();
                this.PlayRange("Pulse");
            }
        }
    }
}

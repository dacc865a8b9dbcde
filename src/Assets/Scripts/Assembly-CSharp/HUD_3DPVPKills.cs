/*
 * Shows a PVP kill count; the count reported is zero, with no per-frame update.
 */
using UnityEngine;


public sealed class HUD_3DPVPKills : HUD_3DTextBase
{
    int displayedKills = -1;

    static ActionSceneCounter counter = null;

    public static int GetCurrentPVPKills()
    {
        return 0;

    }

    public override void Update()
    {
    }
}

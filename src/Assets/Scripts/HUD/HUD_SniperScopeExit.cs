/*
 * At start, hooks the child "ButtonExit" press handler so a release asks the main player, if one
 * exists, to leave sniper mode. Show only forwards to the base class.
 */
using UnityEngine;

public sealed class HUD_SniperScopeExit : HUD_ElementBase
{
    protected override void Start()
    {
        InitButtons();
    }

    public override void Show(bool show)
    {
        base.Show(show);
    }

    private void InitButtons()
    {
        HUD_3DPressHandling exitButton = Helper.FindInChildren <HUD_3DPressHandling>(gameObject, "ButtonExit");

        // Events are reset before subscribing, so the handler is attached only once per Start.
        exitButton.ResetAllEvents();
        exitButton.onReleaseEvent += OnReleaseExit;
    }

    private void OnReleaseExit(HUD_3DPressHandling hudPress)
    {
        Player player = EnemyManager.GetMainPlayer();
        if (player)
        {
            player.RequestExitSniperMode();
        }
    }
}

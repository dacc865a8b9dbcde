/*
 * Eases the displayed cash toward the target by 5% of the remaining gap per frame, moving at least
 * one unit, and redraws only when the integer part changes.
 */
using UnityEngine;

public sealed class HUD_3DCashAmount : HUD_3DTextBase
{
    float targetCash = 0.0f ;
    float displayCash = 0.0f ;

    public override void Update()
    {
        if (IsShowing)
        {
            int curr = (int)displayCash ;
            // For a target of 1000 from 0, the first step is 50; a gap of 15 gives 0.75, which
            // truncates to 0 and is then raised to 1.
            int diff = (int)((targetCash - displayCash) * 0.050f);

            if (targetCash - displayCash > 0.0f)
            {
                diff = Mathf.Max(diff,1) ;
            }
            else if (targetCash - displayCash < 0.0f)
            {
                diff = Mathf.Min(diff,-1) ;
            }

            displayCash += diff ;
            if (curr != (int)displayCash)
            {
                UpdateDisplay() ;
            }
        }
    }

    public void SetCash(int val, bool bForceCurrent = false)
    {   
        targetCash = val ;
        
        if (bForceCurrent)
        {
            // Forcing skips the easing; the text itself refreshes only on the next change or on
            // Show.
            displayCash = targetCash ;
        }
    }

    public override void Show(bool bShow=true)
    {
        base.Show(bShow) ;
        if (bShow)
        {
            UpdateDisplay() ;
        }
    }

    void UpdateDisplay()
    {
        textString = "$" + Mathf.CeilToInt(displayCash) ;
        TextUpdate() ;
    }


}

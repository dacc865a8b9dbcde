/*
 * Shows cover-point text fetched from TextManager, turns an arrow and its shadow about the z axis,
 * and deactivates the whole object while the game is paused.
 */
using UnityEngine;
using System.Collections.Generic;

public sealed class HUD_3DCoverPointHighlight : HUD_3DTextBase, IPauseable
{
    public GameObject ArrowGO;
    public GameObject ShadowGO;
	
	public List<Transform> uprightList = new List<Transform>();
	
	public void OnPause(bool doPause)
    {
        // Deactivating the GameObject stops its Update and hides it until unpaused.
        gameObject.SetActive(!doPause);
    }

    public void SetCoverPointTargetKills(int targetKills)
    {
        // A positive count fills <COUNT> in the kill-count message; zero or negative counts show
        // the boss message instead.
        if (targetKills > 0)
        {
            System.Text.StringBuilder message = new System.Text.StringBuilder(TextManager.Msg("HUD_CoverPointKillCount"));
            message.Replace("<COUNT>", targetKills.ToString());
            SetText(message.ToString(), true);
        }
        else
        {
            SetText(TextManager.Msg("HUD_CoverPointKillCount_Boss"), true);
        }
    }
	
	public void SetCoverPointHighlightText(string coverPointText)
	{
		// The argument is a TextManager message key, not display text.
		SetText(TextManager.Msg(coverPointText), true);
	}
	
	void UpdateUprightTransforms()
	{
		// Take the first object, then assign all others this exact rotation
		if (transform && transform.parent && uprightList.Count > 0)
		{
			// get first transform's parent rotation
			Quaternion parentGo = uprightList[0].transform.parent.rotation ;
			
			foreach (Transform t in uprightList)
			{
				// Each listed transform gets the inverse of the first entry's parent rotation,
				// which cancels that parent's rotation only for entries sharing the same parent.
				Quaternion invPar = Quaternion.Inverse(parentGo);
				
				t.transform.localRotation = invPar ;
			}
		}
	}

    public override void Update()
    {
        base.Update();
    }

    /// <summary>
    /// Arrow and shadow get the same z rotation in degrees, so the shadow stays aligned with the
    /// arrow.
    /// </summary>
    public void SetArrowRotation( float rot)
    {
        if (ArrowGO != null)
            ArrowGO.transform.localRotation = Quaternion.Euler(0, 0, rot) ;
        if(ShadowGO != null)
            ShadowGO.transform.localRotation = Quaternion.Euler(0, 0, rot) ;
    }
}

/*
 * Shows collected progress by filling a text template with the collected count and the target,
 * both truncated to integers, and plays the "collected" timeline range on every increment.
 */
using UnityEngine;
using System.Text;

public class HUD_3DCollectHUD : HUD_3DTextBase
{
	
	public float currentCollectedCount = 0.0f ;
	public float targetCollectCount = 0.0f ;
	
	public ZALVATIA.TimelineController collectHUDTimeline;

    /// <summary>
    /// Tokens &lt;iCOLLECTED&gt; and &lt;iTARGET&gt; are replaced with the values; the default
    /// template shows only the collected count.
    /// </summary>
    public string textDisplayFormat = "<iCOLLECTED> ";
	
	protected override void Start ()
	{
		Reset() ;
	}

    public override void Show(bool bShow = true)
    {
        base.Show(bShow);

        if (bShow)
        {
            UpdateTextString(true);
        }
    }
	
	public void Reset()
	{
		currentCollectedCount = 0 ;
	
		UpdateTextString(true) ;
	}
	
	void GetCollectHUDController()
	{
		if (collectHUDTimeline == null)
		{
			collectHUDTimeline = transform.GetComponentInChildren<ZALVATIA.TimelineController>() ;
		}
	}
	
	public void SetTargetCollectAmount (float fTargetCollectAmount) {
		targetCollectCount = fTargetCollectAmount ;
		
		UpdateTextString(true) ;
	}
	
	public void IncrementCollectCount(float incrementBy=1.0f)
	{
		// The timeline is looked up lazily from the children when the field is unset.
		GetCollectHUDController() ;
		
		currentCollectedCount += incrementBy ;
		
		UpdateTextString(true) ;
		
		// Pulse effect on HUD
		collectHUDTimeline.PlayRange("collected");
	}
	
	public virtual void UpdateTextString (bool bForceUpdate = false)
    {
        StringBuilder newDisplay = new StringBuilder(textDisplayFormat) ;

        // The cast truncates, so a count of 2.7 displays as 2.
        newDisplay.Replace("<iCOLLECTED>", string.Format("{0}", (int)currentCollectedCount)) ;
        newDisplay.Replace("<iTARGET>", string.Format("{0}", (int)targetCollectCount)) ;

		// Update Collect Count
        SetText(newDisplay.ToString(), bForceUpdate) ;
	}

}

/*
 * Shows how far the player has got through the ActionSceneCounter found under the active cover
 * point's parent. Update polls the count while showing. On a change, it plays Pulse and writes the
 * fill value and segment settings into targetKillsMaterial. The counter is a shared static, and
 * GetTotalTargetKills reads whichever counter GetCurrentTargetKills last found.
 */
using UnityEngine;

public sealed class HUD_TargetKills : HUD_3DTextBase {

    public Material targetKillsMaterial;
   
    private int displayedKills    = -1;
	
	private int currentKills      = -1;
	
	private static ActionSceneCounter counter = null;
	
	
	// if total kills goes above this number, we don't attempt to draw a counter
	// on the 3D mesh
	public int maximumMaxKillsCount = 50;
     
    public override void Show ( bool bShow )
    {
        // Resetting to -1 makes the next Update refresh the material without playing a pulse.
        displayedKills = -1;
        base.Show( bShow );
    }
	
	
	public static int 	GetCurrentTargetKills() 
	{
		// The counter is replaced only when this chain exists; otherwise the last counter found is
		// kept. A value of -1 is returned only while no counter has ever been found.
		if (MissionManager.ActiveCoverPoint 
		 && MissionManager.ActiveCoverPoint.transform 
		 && MissionManager.ActiveCoverPoint.transform.parent)
			counter = MissionManager.ActiveCoverPoint.transform.parent.GetComponentInChildren<ActionSceneCounter>();

		if(counter != null) 
			return counter.numComplete;
		else 
			return -1;
	}
	public static int 	GetTotalTargetKills()
	{
		if(counter != null) 
			return counter.numCompletionsRequired; 
		else 
			return -1;
	}
    
    public override void Update ()
    {
        if ( IsShowing )   
        {
            // Current kills are read first, because that call refreshes the static counter that
            // the total then reads.
            int kills = GetCurrentTargetKills();
            int totalKills = GetTotalTargetKills();
			
            if( displayedKills != kills  )
            {
                if (displayedKills != -1)
				{
					PlayRange("Pulse");
				}

                displayedKills = kills;
                UpdateTargetKillsMaterial();
            }
        }
    }

    private void UpdateTargetKillsMaterial()
    {
        if( targetKillsMaterial == null)
        {
            return;
        }
        
        float kills       = GetCurrentTargetKills();
        float totalKills  = GetTotalTargetKills();
        
        // Three of 10 kills gives 0.7. A total of zero or -1, meaning no counter, forces 0.
        float value = 1.0f - (kills/totalKills);
		if (totalKills <= 0)
		{
		    value = 0f;
		}
		
        targetKillsMaterial.SetFloat ("_Value", value);
		
		// This is true for a total of exactly 1 or above maximumMaxKillsCount, such as 60. Totals
		// from 2 to 50, as well as 0 and -1, take the segmented branch.
		bool drawKillsCounter = (totalKills > maximumMaxKillsCount || totalKills == 1);
		
		if (drawKillsCounter)
		{
			// dont draw the kills counter
			targetKillsMaterial.SetFloat ("_Seg", 0.0f);
        	targetKillsMaterial.SetFloat ("_SegMin", 1.5f);
        	targetKillsMaterial.SetFloat ("_SegMax", 1.0f);
			
			
		}
		else
		{
			float scalar 		= UIManager.DefinitionScalar;
	        // With a scalar of 1 these ranges are 0.98, 1.02, 1.8 and 0.2.
	        float minRangeLower = 1.0f - 0.02f / scalar;
	        float minRangeUpper = 1.0f + 0.02f / scalar;
	        float maxRangeLower = 1.0f + 0.8f  / scalar;
	        float maxRangeUpper = 1.0f - 0.8f  / scalar;
			
			// With 10 of 50, delta is 0.2, so SegMax is 1.02 + 0.2·0.78 = 1.176 and SegMin is 0.98
			// − 0.156 = 0.824. Mathf.Lerp clamps delta to the range 0 to 1.
			float delta = totalKills/((float)maximumMaxKillsCount);
			
			float maximumMaximum = Mathf.Lerp(minRangeUpper, maxRangeLower, delta);
			float minimumMinimum = Mathf.Lerp(minRangeLower, maxRangeUpper, delta);
	        targetKillsMaterial.SetFloat ("_Seg", totalKills);
        	targetKillsMaterial.SetFloat ("_SegMin", minimumMinimum);
        	targetKillsMaterial.SetFloat ("_SegMax", maximumMaximum);
		}
    }
}

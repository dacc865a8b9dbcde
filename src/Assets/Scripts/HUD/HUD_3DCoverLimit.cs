using UnityEngine;

public sealed class HUD_3DCoverLimit : HUD_3DProgressBarBase
{
	private static HUD_3DCoverLimit instance = null ;

    // Values that control this HUD Display
    public float timeOutOfCover;
    public float allowedTimeOutOfCover;
	
	
	public static HUD_3DCoverLimit Instance
	{
		get
		{
		    if (instance == null)
		    {
		    	// This includes inactive objects but skips root-level ones. If several match, the
		    	// last one wins and an error is logged.
		    	HUD_3DCoverLimit [] all = Resources.FindObjectsOfTypeAll(typeof(HUD_3DCoverLimit)) as HUD_3DCoverLimit[];
		    	foreach (HUD_3DCoverLimit o in all)
		    	{
		    		if (o.transform.parent != null)
		    		{
		    			if (instance != null)
		    			{
		    				Debug.LogError("HUD singleton " + all.GetType().Name + " has " + all.Length + " items. more than 1 in scene!!!");
		    			}
		    			instance = o;
		    		}
		    	}
		    }
		    return instance;
		}
	}

    public override void Update()
    {
        if (IsShowing)
        {
            // Fetch Values from Mission Manager
            timeOutOfCover = MissionManager.PlayerTimeOutOfCover;
            allowedTimeOutOfCover = MissionManager.MaxCoverTimeAllowed;

            // Set to be inverse amount that they have been allowed out of cover (ex going from full bar to 0 bar as the timer decrease)
            NormalisedValue = 1 - (timeOutOfCover / allowedTimeOutOfCover);
        }

        // Call original update
        base.Update();
    }

}

/*
 * Finds its single scene instance lazily and maps a normalised score to a rating word shown
 * through that instance.
 */
using UnityEngine;

public sealed class HUD_3DCoverPointRating : HUD_3DTextBase {

	private static HUD_3DCoverPointRating instance = null ;
	
	public static HUD_3DCoverPointRating Instance
	{
		get
		{
		    if (instance == null)
		    {
		    	HUD_3DCoverPointRating [] all = Resources.FindObjectsOfTypeAll(typeof(HUD_3DCoverPointRating)) as HUD_3DCoverPointRating[];
		    	foreach (HUD_3DCoverPointRating o in all)
		    	{
		    		// Only objects with a parent are counted, so parentless loaded objects are
		    		// skipped; when several qualify, an error is logged and the last one found is
		    		// used.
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
	
	public static void SetNormalisedCoverPointScore(float fNScore)
	{
		string textMsg = "BAD" ;
		// Thresholds are strict: exactly 0.9 gives "GOOD", and 0.25 or less stays at the "BAD"
		// default.
		if (fNScore > 0.9f)
		{
			textMsg = "PERFECT" ;
		}else if(fNScore > 0.75f)
		{
			textMsg = "GOOD" ;
		}else if(fNScore > 0.50f)
		{
			textMsg = "OK" ;
		}else if(fNScore > 0.25f)
		{
			textMsg = "BAD" ;
		}
		
		Instance.SetText(textMsg,true) ;
	}
}

/*
 * Drives a health-limit bar by setting the timeline's time to MissionManager.MinHealthAllowed over
 * 100 each frame, so 25 gives 0.25.
 */
using UnityEngine;

public sealed class HUD_3DHealthBarLimit : HUD_TimelineController
{	
	public float NormalisedValue;
	
	private static HUD_3DHealthBarLimit instance;
	public static HUD_3DHealthBarLimit Instance {
		get {
			if (instance == null) {
				// The search includes inactive objects, skips unparented ones, and caches the
				// match; if several match, an error is logged and the last one wins.
				var objs = Resources.FindObjectsOfTypeAll(typeof(HUD_3DHealthBarLimit)) as HUD_3DHealthBarLimit[];
 				foreach (HUD_3DHealthBarLimit instanceInScene in objs) 
				{
					if (instanceInScene.transform.parent != null) 
					{	
						if (instance != null)
						{
							Debug.LogError("HUD singleton " + objs.GetType().Name + " has " + objs.Length + " items. more than 1 in scene!!!");
						}
						instance = instanceInScene;
					}
				}
			}
			return instance;			
		}
	}

	override public void Update ()
	{
		if( timelineController )
		{
			NormalisedValue = MissionManager.MinHealthAllowed / 100f;
			timelineController.Time = NormalisedValue;
		}
	}
	
	public static float NormalisedHealth
	{
		get
		{
			return Instance.NormalisedValue;
		}
		set
		{
			// While a timeline controller is present, Update overwrites this value the next frame.
			Instance.NormalisedValue = value;
		}
	}
	
}

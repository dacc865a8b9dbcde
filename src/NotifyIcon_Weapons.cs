/*
 * Tracks whether the weapons menu has new parts, cached in static fields and saved in PlayerPrefs
 * as 1 or 0.
 */
using UnityEngine;

public sealed class NotifyIcon_Weapons 
{
	private static readonly string preferenceKey = "UI_Weapons_HasNewParts";
	
	private static bool haveNewContent = false;
	private static bool initialised = false;

	public static void SetHasNewContent(bool hasNewParts)
	{
		haveNewContent = hasNewParts;
		
		// Save it
		PlayerPrefs.SetInt(preferenceKey, hasNewParts ? 1 : 0);
	}
	
	public static bool GetHasNewContent()
	{
		// Lazy initialisation method from prefs
		if (!initialised)
		{
			// Reads prefs only once; a missing key reads as 0, meaning false.
			haveNewContent = PlayerPrefs.GetInt(preferenceKey) > 0;
			initialised = true;
		}
		
		return haveNewContent;
	}
}

/*
 * Keeps a flag for new character parts, writing it straight through to PlayerPrefs on set and
 * reading it lazily on the first get.
 */
using UnityEngine;

public sealed class NotifyIcon_Character
{
	static readonly string		preferenceKey = "UI_Character_HasNewParts";

	static bool					haveNewContent;
	static bool					initialised;

	public static void SetHasNewContent(bool hasNewParts)
	{
		haveNewContent = hasNewParts;
		PlayerPrefs.SetInt(preferenceKey, hasNewParts ? 1 : 0);
	}

	public static bool GetHasNewContent()
	{
		if (! initialised)
		{
			// A missing key reads as 0, so false.
			haveNewContent = (PlayerPrefs.GetInt(preferenceKey) > 0);
			initialised = true;
		}

		return haveNewContent;
	}
}

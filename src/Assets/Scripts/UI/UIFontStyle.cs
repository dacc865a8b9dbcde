/*
 * Looks up font style assets by name and swaps the font of one style for another's, initialising
 * it for the current UI definition and then broadcasting a FontChanged event.
 */
using UnityEngine;

public class UIFontStyle : UIStyle
{
	public UIFont font = new UIFont();

	public static UIFontStyle Find(string assetName)
	{
		UIFontStyle[] all = Resources.FindObjectsOfTypeAll<UIFontStyle>();
		for(int i = 0; i < all.Length; ++i)
		{
			// The match ignores case, and the first matching style found is returned.
			if(string.Equals(all[i].name, assetName, System.StringComparison.OrdinalIgnoreCase))
			{
				return all[i];
			}
		}
		
		return null;
	}
	

	public static void Substitute(UIFontStyle existingStyle, UIFontStyle replacementStyle)
	{
		if(existingStyle != null && replacementStyle != null 
		   && replacementStyle.font != null)
		{
			// Make sure the incoming font is just as happy to be drawn as the incumbent.
			replacementStyle.font.Init(UIManager.Definition);
			
 			existingStyle.font = replacementStyle.font;
			
			EventManager.BroadcastEvent("FontChanged");
		}		
	}
}

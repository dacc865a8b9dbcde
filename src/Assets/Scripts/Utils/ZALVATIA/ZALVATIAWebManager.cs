using UnityEngine;

// Web pages (help, terms, chat links) open in the device's browser.
public static class ZALVATIAWebManager
{
	public static void WebView(string url)
	{
		if (!string.IsNullOrEmpty(url))
		{
			Application.OpenURL(url);
		}
	}
}

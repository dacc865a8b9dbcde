using UnityEngine;

// E-mail through the device's mail app, opened with a mailto: URL.
public static class ZALVATIAEmailManager
{
	public static bool IsEmailAvailable()
	{
		return Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer;
	}

	public static void ShowComposer(string subject, string body)
	{
		ShowComposer(string.Empty, subject, body);
	}

	public static void ShowComposer(string to, string subject, string body)
	{
		Application.OpenURL("mailto:" + to + "?subject=" + WWW.EscapeURL(subject).Replace("+", "%20") + "&body=" + WWW.EscapeURL(body).Replace("+", "%20"));
	}
}

using UnityEngine;

namespace Skybox
{
	// Text messages through the device's messaging app, opened with an sms: URL.
	public static class EPSSMSManager
	{
		public static bool IsSMSAvailable()
		{
			return Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer;
		}

		public static void ShowComposer(string message)
		{
			Application.OpenURL("sms:?body=" + WWW.EscapeURL(message).Replace("+", "%20"));
		}
	}
}

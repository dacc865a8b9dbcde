using System.Collections.Generic;
using Facebook;

// The game's calls to Facebook, made through the FB SDK.
public static class ZALVATIAFacebookManager
{
	public static bool IsFacebookAppInstalled()
	{
		if (!FB.IsInitialized)
		{
			FB.Init(null);
		}
		return FB.IsInitialized;
	}

	public static void Login(FacebookDelegate del)
	{
		FB.Login("public_profile,user_friends", del);
	}

	public static void Logout()
	{
		FB.Logout();
	}

	public static void GetProfilePicture(string facebookID, int width, int height, FacebookDelegate del)
	{
		FB.API("/" + facebookID + "/picture?type=square&width=" + width + "&height=" + height, HttpMethod.GET, del);
	}

	public static void PostMessage(string message, string link, FacebookDelegate del)
	{
		Dictionary<string, string> formData = new Dictionary<string, string>();
		formData["message"] = message;
		formData["link"] = link;
		FB.API("/me/feed", HttpMethod.POST, del, formData);
	}
}

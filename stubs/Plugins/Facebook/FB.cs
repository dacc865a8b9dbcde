// Stand-in for the Facebook SDK's FB: the player has no Facebook, so it initialises but never logs in, and every call answers with an error.
using System.Collections.Generic;
using Facebook;

public static class FB
{
	private const string NotAvailable = "Facebook is not available on this player";

	private static bool loggedIn;
	private static string userId = string.Empty;

	public static bool IsInitialized { get; private set; }

	public static bool IsLoggedIn
	{
		get { return loggedIn; }
	}

	public static string UserId
	{
		get { return userId; }
	}

	public static void Init(InitDelegate onInitComplete)
	{
		IsInitialized = true;
		if (onInitComplete != null)
		{
			onInitComplete();
		}
	}

	public static void Login(string scope, FacebookDelegate callback)
	{
		Answer(callback);
	}

	public static void Logout()
	{
		loggedIn = false;
		userId = string.Empty;
	}

	public static void API(string query, HttpMethod method, FacebookDelegate callback, Dictionary<string, string> formData = null)
	{
		Answer(callback);
	}

	private static void Answer(FacebookDelegate callback)
	{
		if (callback != null)
		{
			callback(new FBResult(string.Empty, NotAvailable));
		}
	}
}

// Stand-in for the Google Play OBB Downloader plugin's GooglePlayDownloader: expansion files are looked for in a folder under persistentDataPath; the player ships none and has none to fetch.
using System.IO;
using System.Linq;
using UnityEngine;

public static class GooglePlayDownloader
{
	public static bool RunningOnAndroid()
	{
		return Application.platform == RuntimePlatform.Android;
	}

	public static string GetExpansionFilePath()
	{
		return Path.Combine(Application.persistentDataPath, "obb");
	}

	// The main expansion file in that folder, or null when there is none.
	public static string GetMainOBBPath(string expansionFilePath)
	{
		if (string.IsNullOrEmpty(expansionFilePath) || !Directory.Exists(expansionFilePath))
		{
			return null;
		}
		return Directory.GetFiles(expansionFilePath, "main.*.obb").FirstOrDefault();
	}

	public static void FetchOBB()
	{
		Debug.Log("GooglePlayDownloader: no expansion file to fetch for this player");
	}
}

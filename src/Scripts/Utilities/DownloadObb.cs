/*
 * Static helpers for Android expansion (.obb) files built on GooglePlayDownloader. CheckDownload
 * returns at once when not running on Android. Otherwise it first deletes stale .obb files and
 * then starts FetchOBB when no main OBB path is found. IsDownloadComplete reports whether a main
 * OBB path exists.
 */
using UnityEngine;
using System.Diagnostics;
using System.IO;

public class DownloadObb : MonoBehaviour
{
	public DownloadObb()
	{}

    // Use this for initialization
    void Start()
    { }

    static public void DeleteOldFiles()
    {
        UnityEngine.Debug.Log ("MAH: DownloadObb: Start"); 
 
	var downloadPath = GooglePlayDownloader.GetExpansionFilePath ();
	// The using block disposes the Java class handle when deletion finishes.
	using (var actClass = new AndroidJavaClass ("com.unity3d.player.UnityPlayer")) {
		var act = actClass.GetStatic<AndroidJavaObject> ("currentActivity");
		string packageName = act.Call<string> ("getPackageName");
		var pkg = act.Call<AndroidJavaObject> ("getPackageManager").Call<AndroidJavaObject> ("getPackageInfo", packageName, 0);
		int versionCode = pkg.Get<int> ("versionCode");
		// The expected file name comes from the running package's versionCode and name: path "/x",
		// version 12 and package "com.a.b" give "/x/main.12.com.a.b.obb".
		string currentobb = string.Format ("{0}/main.{1}.{2}.obb",
		                                   downloadPath, versionCode, packageName);
            UnityEngine.Debug.Log ("MAH: DownloadObb: currentobb " + currentobb);

            // Delete obb files in this folder, except the current one.
            if (Directory.Exists (downloadPath)) {
			string[] expFiles = Directory.GetFiles (downloadPath, "*.obb");
                UnityEngine.Debug.Log ("MAH: DownloadObb: Deleting ...");
			foreach (string expfile in expFiles) {
				// Matching is exact string equality, so only a path written exactly as currentobb
				// is kept and every other .obb in the folder is deleted.
				if (expfile == currentobb)
                        UnityEngine.Debug.Log ("MAH: DownloadObb: Skipping current " + expfile);
				else {
                        UnityEngine.Debug.Log ("MAH: DownloadObb: Deleting " + expfile);
					File.Delete (expfile);
				}
			}
		}
            UnityEngine.Debug.Log ("MAH: DownloadObb: Done");
        }
    }

    static public void CheckDownload()
    {
        UnityEngine.Debug.Log ("MAH: DownloadObb: CheckDownload");

        if (!GooglePlayDownloader.RunningOnAndroid ())
            return;

        // Old files are removed before the download check, so the folder is pruned whether or not
        // a fetch follows.
        DeleteOldFiles ();

        string downloadPath = GooglePlayDownloader.GetExpansionFilePath();
        UnityEngine.Debug.Log ("MAH: DownloadObb: CheckDownload: expPath " + downloadPath);
        // With a null expansion path, nothing is fetched.
        if (downloadPath != null) {
            UnityEngine.Debug.Log ("MAH: DownloadObb: CheckDownload: downloading...");
            string mainPath = GooglePlayDownloader.GetMainOBBPath (downloadPath);
            UnityEngine.Debug.Log ("MAH: DownloadObb: CheckDownload: mainPath " + mainPath);

            // An empty main OBB path means the main file was not found locally, which triggers the
            // download.
            if (string.IsNullOrEmpty (mainPath)) {
                UnityEngine.Debug.Log ("MAH: DownloadObb: CheckDownload: Calling FetchOBB");
                GooglePlayDownloader.FetchOBB ();
            }
        }
        UnityEngine.Debug.Log ("MAH: DownloadObb: CheckDownload: Done");
    }

    /// <summary>
    /// Unlike CheckDownload, this does not check RunningOnAndroid first.
    /// </summary>
    static public bool IsDownloadComplete()
    {
        string downloadPath = GooglePlayDownloader.GetExpansionFilePath();
        string mainPath = GooglePlayDownloader.GetMainOBBPath (downloadPath);

        if (string.IsNullOrEmpty (mainPath))
            return false;

        return true;
    }
}

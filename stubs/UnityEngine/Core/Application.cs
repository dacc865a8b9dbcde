// Stand-in for Unity's UnityEngine.Application: an Android player; data paths under EngineLoop's data root; levels are blank scene roots.
using System;
using System.IO;

namespace UnityEngine
{
	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		static LogCallback s_RegisteredCallback;
		static string s_DataRoot;

		public static event LogCallback logMessageReceived;

		public static RuntimePlatform platform
		{
			get { return RuntimePlatform.Android; }
		}

		public static bool isPlaying
		{
			get { return true; }
		}

		public static bool runInBackground { get; set; }

		public static int targetFrameRate { get; set; } = -1;

		public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

		public static string loadedLevelName { get; internal set; } = string.Empty;

		public static string dataPath
		{
			get { return DataFolder("Data"); }
		}

		public static string persistentDataPath
		{
			get { return DataFolder("Persistent"); }
		}

		internal static void SetDataRoot(string root)
		{
			s_DataRoot = root;
		}

		static string DataFolder(string name)
		{
			string root = s_DataRoot ?? Path.Combine(Path.GetTempPath(), "AllGunsBlazing");
			string path = Path.Combine(root, name);
			Directory.CreateDirectory(path);
			return path;
		}

		public static void RegisterLogCallback(LogCallback handler)
		{
			s_RegisteredCallback = handler;
		}

		internal static void DispatchLog(string condition, string stackTrace, LogType type)
		{
			LogCallback registered = s_RegisteredCallback;
			if (registered != null)
			{
				registered(condition, stackTrace, type);
			}
			LogCallback handlers = logMessageReceived;
			if (handlers != null)
			{
				handlers(condition, stackTrace, type);
			}
		}

		public static void LoadLevelAdditive(string name)
		{
			new GameObject(name);
		}

		public static AsyncOperation LoadLevelAdditiveAsync(string name)
		{
			AsyncOperation operation = new AsyncOperation();
			EngineLoop.s_PendingAdditive.Add(new Tuple<string, AsyncOperation>(name, operation));
			return operation;
		}

		public static void Quit()
		{
			EngineLoop.QuitRequested = true;
		}

		public static void OpenURL(string url)
		{
			Debug.Log("Application.OpenURL: " + url);
		}
	}
}

// Stand-in for Unity's UnityEngine.Resources: loads TextAssets from text files in the Resources folders on disk.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public static class Resources
	{
		static readonly string[] s_TextExtensions = { ".txt", ".json", ".bytes", ".xml", ".csv", ".html", ".htm", ".yaml", ".fnt" };
		static readonly Dictionary<string, TextAsset> s_Loaded = new Dictionary<string, TextAsset>();

		public static List<string> SearchPaths = new List<string> { Path.Combine(AppContext.BaseDirectory, "Resources") };

		public static Object Load(string path)
		{
			return Load(path, typeof(Object));
		}

		public static Object Load(string path, Type systemTypeInstance)
		{
			if (path == null || !systemTypeInstance.IsAssignableFrom(typeof(TextAsset)))
			{
				return null;
			}
			TextAsset asset;
			if (s_Loaded.TryGetValue(path, out asset) && asset)
			{
				return asset;
			}
			foreach (string folder in SearchPaths)
			{
				foreach (string extension in s_TextExtensions)
				{
					string file = Path.Combine(folder, path + extension);
					if (File.Exists(file))
					{
						asset = new TextAsset(Path.GetFileName(path), File.ReadAllBytes(file));
						s_Loaded[path] = asset;
						return asset;
					}
				}
			}
			return null;
		}

		public static void UnloadAsset(Object assetToUnload)
		{
			foreach (KeyValuePair<string, TextAsset> pair in new List<KeyValuePair<string, TextAsset>>(s_Loaded))
			{
				if (pair.Value == (object)assetToUnload)
				{
					s_Loaded.Remove(pair.Key);
				}
			}
		}

		public static AsyncOperation UnloadUnusedAssets()
		{
			s_Loaded.Clear();
			AsyncOperation operation = new AsyncOperation();
			operation.SetDone();
			return operation;
		}

		public static Object[] FindObjectsOfTypeAll(Type type)
		{
			return SceneRegistry.FindObjects(type, true);
		}

		public static T[] FindObjectsOfTypeAll<T>() where T : Object
		{
			return (T[])FindObjectsOfTypeAll(typeof(T));
		}

		internal static void Clear()
		{
			s_Loaded.Clear();
		}
	}
}

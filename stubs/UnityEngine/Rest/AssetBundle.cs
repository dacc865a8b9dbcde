// Stand-in for Unity's UnityEngine.AssetBundle: there are no asset bundles to read: a bundle made from an existing file or from bytes holds no assets (Load answers null); a missing file gives no bundle.
using System;
using System.IO;

namespace UnityEngine
{
	public sealed class AssetBundle : Object
	{
		AssetBundle(string name)
		{
			this.name = name;
		}

		public static AssetBundle CreateFromFile(string path)
		{
			if (string.IsNullOrEmpty(path) || !File.Exists(path))
			{
				Debug.LogError("AssetBundle.CreateFromFile: no file at " + path);
				return null;
			}
			return new AssetBundle(Path.GetFileName(path));
		}

		public static AssetBundleCreateRequest CreateFromMemory(byte[] binary)
		{
			AssetBundle bundle = binary != null && binary.Length > 0 ? new AssetBundle("memory bundle") : null;
			return new AssetBundleCreateRequest(bundle);
		}

		public Object Load(string name)
		{
			return Load(name, typeof(Object));
		}

		public Object Load(string name, Type type)
		{
			return null;
		}

		public void Unload(bool unloadAllLoadedObjects)
		{
			DestroyImmediate(this, true);
		}
	}
}

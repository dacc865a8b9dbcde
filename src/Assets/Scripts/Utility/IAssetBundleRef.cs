using UnityEngine;

// What AssetManager.LoadBundle hands back: wait for Loaded, read Bundle (or Error), UserUnload when done with it.
public interface IAssetBundleRef
{
	bool Loaded { get; }
	bool Loading { get; }
	AssetBundle Bundle { get; }
	string Error { get; }
	string BundleName { get; }
	bool UserUnload();
}

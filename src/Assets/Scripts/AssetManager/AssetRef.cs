using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ZALVATIA;

public sealed class AssetRef
{
    private int refCount = 0;
    private AssetBundleRef assetBundle = null;
    private AssetInfo assetInfo = null;
    private bool loaded = false;
    private bool error = false;
    private Object asset;
    private List<AssetBundleRef> dependencyBundles = new List<AssetBundleRef>();
	
	public AssetRef()
	{
        // Intentionally empty...
	}

    public bool Loaded { get { return loaded; } }
    public bool Error { get { return error; } }
    public Object Asset { get { return asset; } }
    public string Guid { get { return assetInfo.guid; } }
    public string AssetPath { get { return assetInfo.sourcePath; } }
    public string AssetName { get { return assetInfo.destinationPath; } }
    public string BundleName { get { return assetInfo.bundlePath; } }
    public int AssetRefCount { get { return refCount; } }

    public void Init(AssetInfo info)
    {
        assetInfo = info;

        // Register a reference to the "assetBundle" (bundle the asset itself lives in).
        assetBundle = AssetManager.Instance.GetAssetBundleRef(info.LocalBundlePath());

        foreach (string bundlePath in info.dependencyBundles)
        {
            AssetBundleRef dependentRef = AssetManager.Instance.GetAssetBundleRef(bundlePath);
            // Duplicate dependency paths are kept once, so each bundle is requested and unloaded
            // once per load of this asset.
            if (!dependencyBundles.Contains(dependentRef))
                dependencyBundles.Add(dependentRef);
        }
    }
    
    public void LoadAsset(bool asyncLoad)
    {
        // Every call adds a reference, even when already loaded, so each LoadAsset must be matched
        // by one UnloadAsset. Two loads need two unloads before the bundles are released.
        refCount++;
        LoadAssetI(asyncLoad);
    }

    public bool UnloadAsset()
    {
        if (refCount > 0)
        {
            refCount--;

            // Bundles are released only when the last reference goes, not on every unload.
            if (refCount == 0)
            {
                if (assetBundle != null)
                    ReleaseAsset();
            }
            return true;
        }
        // Unloading at a count of zero changes nothing and reports false.
        return false;
    }

    public bool UnloadCompressedData()
    {
        foreach (AssetBundleRef dependentRef in dependencyBundles)
            dependentRef.UnloadCompressedData();
        if (assetBundle != null)
            assetBundle.UnloadCompressedData();
        return true;
    }
    
    /// <summary>
    /// Release everything related to the asset itself and indicate that we are no longer loaded
    /// </summary>
    private void ReleaseAsset()
    {
        asset = null;

        ReleaseBundle();

        loaded = false;
    }

    /// <summary>
    /// Release only the asset bundles associated directly with the asset and all of its dependencies
    /// Assets use multiple bundles, which can contain multiple assets.
    /// The assets are only dereferenced when all bundles are no longer used
    /// </summary>
    private void ReleaseBundle()
    {
        assetBundle.Unload();

        foreach (AssetBundleRef dependentRef in dependencyBundles)
            dependentRef.Unload();
    }
    
    private void LoadAssetI(bool asyncLoad)
    {
        LoadAssetFromBundle(asyncLoad);
    }

    public bool MissingAsset()
    {
        if (assetInfo == null)
            return true;
        if (assetInfo.runtimeCreated)
            return true;
        return false;
    }

    private void LoadAssetFromBundle(bool asyncLoad)
    {
        if (!loaded)
        {
            AssetManager.Instance.StartCoroutine(AssetLoader(asyncLoad));
        }
        else
        {
            OnLoaded();
        }
    }

    private IEnumerator AssetLoader(bool asyncLoad)
    {
        // Assets with no info or created at runtime skip all bundle work but still report loaded,
        // with Asset left null.
        if (MissingAsset())
        {
            OnLoaded();
            yield break;
        }

        // Load all Asset Bundles
        foreach (AssetBundleRef bundle in dependencyBundles)
        {
            // If the Bundle in question needs us to wait...
            bundle.RequestBundle(asyncLoad);
            while (!bundle.Loaded)
            {
                yield return Core.WaitForEndOfFrame;
            }
        }

        // Load the Asset Bundle
        assetBundle.RequestBundle(asyncLoad);
        while (!assetBundle.Loaded)
        {
            yield return Core.WaitForEndOfFrame;
        }

        // A bundle that finished loading without content still ends in OnLoaded. Loaded being true
        // does not mean Asset is non-null.
        if (assetBundle.Bundle == null)
        {
            OnLoaded();
            yield break;
        }

        // Load the actual asset
        asset = assetBundle.Bundle.Load(assetInfo.destinationPath);

        OnLoaded();
    }

    public void OnLoaded()
    {
        loaded = true;
        AssetManager.OnAssetLoaded(this);
    }
}

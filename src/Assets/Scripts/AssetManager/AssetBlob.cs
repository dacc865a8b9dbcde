/*
 * Collects a set of unique asset names, asks AssetManager to load each one, and gathers the
 * returned AssetRefs through a private load callback. Loaded compares the collected refs against
 * the name list, and the optional OnLoadedCallback fires from that callback once every ref is in
 * and loaded. Unload releases the refs and empties both collections.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;

public sealed class AssetBlob
{
    public delegate void LoadedDelegate(AssetBlob assetBlob);


    // ---------     PRIVATE    ---------

    private LoadedDelegate onLoadedCallback = null;
    /// <summary>
    /// Filled only by AssetLoadedCallback and keyed by each ref's AssetPath, so an entry appears
    /// only after AssetManager reports that asset as loaded.
    /// </summary>
    private Dictionary<string, AssetRef> assetRefs = new Dictionary<string, AssetRef>();

    
    // ---------     PUBLIC    ---------

    public List<string> assetNames = new List<string>();


    // ---------     PROPERTIES    ---------

    public LoadedDelegate OnLoadedCallback { set { onLoadedCallback = value; } }
    public object UserParameter { get; set; }
    public AssetRef[] AssetRefArray { get { return assetRefs.Values.ToArray(); } }

    // ================================================================================



    public AssetBlob()
    {
    }

    public AssetBlob(IEnumerable<string> names)
    {
        AddAssets(names);
    }

	// ================================================================================



	// ===========     INTERFACE     ==================================================

    public bool AddAsset(string name)
    {
        // Empty names and names already present are rejected with false, so assetNames holds no
        // duplicates.
        if (name != string.Empty && !assetNames.Contains(name))
        {
            assetNames.Add(name);
            return true;
        }
        return false;
    }

    public void AddAssets(string[] names)
    {
        foreach (string name in names)
        {
            AddAsset(name);
        }
    }

    public void AddAssets(IEnumerable<string> names)
    {
        foreach (string name in names)
        {
            AddAsset(name);
        }
    }
    
    /// <summary>
    /// Coroutine that loads one asset at a time, waiting for each AssetRef before requesting the
    /// next. It then waits until Loaded is true, so every callback has been recorded before it
    /// finishes.
    /// </summary>
    public IEnumerator LoadAndYield(bool asyncLoad = false)
    {
        foreach (string name in assetNames)
        {
            AssetRef ar = AssetManager.LoadAsset(name, AssetLoadedCallback, asyncLoad);
            while (!ar.Loaded)
                yield return null;
        }

        while (!Loaded)
            yield return Core.WaitForEndOfFrame;
    }

    /// <summary>
    /// Requests every asset at once and returns without waiting; callers learn of completion
    /// through OnLoadedCallback or by polling Loaded.
    /// </summary>
    public void Load(bool asyncLoad)
    {
        foreach (string name in assetNames)
        {
            AssetManager.LoadAsset(name, AssetLoadedCallback, asyncLoad);
        }
    }

    public void Unload()
    {
        // Works on a copied array of the collected refs, so only assets whose load callback has
        // already arrived are unloaded.
        foreach (AssetRef asset in AssetRefArray)
        {
            if (asset != null)
                asset.UnloadAsset();
        }
        assetRefs.Clear();
        // Both lists are emptied, so the blob must be refilled with names before it can load
        // again.
        assetNames.Clear();
    }

    public AssetRef GetAssetRef(string name)
    {
        // Stays null when the named asset's load callback has not yet arrived.
        AssetRef assetRef = null;
        assetRefs.TryGetValue(name, out assetRef);
        return assetRef;
    }


	// ================================================================================



	// ===========     PROPERTIES     =================================================

    public bool Loaded
    {
        get
        {
            // If we don't have every asset loaded, we're not done...
            if (assetNames.Count != assetRefs.Count)
                return false;
            
            // Otherwise, are all the loaded assets done?
            foreach (AssetRef assetRef in assetRefs.Values)
            {
                if (!assetRef.Loaded)
                    return false;
            }

            return true;
        }
    }


    // ================================================================================



    // ============     PUBLIC FUNCTIONS     =========================================

    public bool Compare(AssetBlob otherBlob)
    {
        // Order-insensitive: because AddAsset keeps names unique, equal counts plus each name
        // being found means both blobs hold the same name set.
        if (otherBlob == null)
            return false;
        if (otherBlob.assetNames.Count != assetNames.Count)
            return false;

        foreach (string name in assetNames)
        {
            if (!otherBlob.Contains(name))
                return false;
        }
        return true;
    }

	
	// ================================================================================



	
	// ============     PRIVATE FUNCTIONS     =========================================

    private bool Contains(string otherName)
    {
        return assetNames.Contains(otherName);
    }

    
	// ================================================================================



	
	// ===========     CALLBACKS     ==================================================

    private void AssetLoadedCallback(AssetRef asset)
    {
        // Runs once for each asset as it finishes, and the user callback is invoked only when this
        // ref completes the set.
        assetRefs.Add(asset.AssetPath, asset);

        if (Loaded && onLoadedCallback != null)
            onLoadedCallback(this);
    }
    
    
    // ================================================================================
}

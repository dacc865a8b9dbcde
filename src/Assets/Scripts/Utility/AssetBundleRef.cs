/*
 * Tracks one asset bundle by reference count. Init resolves its path, compression and remote flag
 * from the AssetManager's info. RequestBundle increments the count and, while the bundle is not
 * loaded, starts a loader coroutine on the AssetManager chosen by load policy and remote flag.
 * Unload decrements the count and releases the bundle and its loaded assets when a loaded bundle's
 * count reaches zero. The loading flag and readArray let a repeated request wait for a load
 * already in progress, and FileList lazily parses a text asset stored in the bundle.
 */
using UnityEngine;
using System.Collections;
using System.IO;
using ZALVATIA;
using System;
using System.Diagnostics;


//
//AssetBundleRefs are only created by our AssetManager.
//The manger is needed to find the assets
public sealed class AssetBundleRef : IAssetBundleRef
{
    /// <summary>
    /// Raised by every RequestBundle call and lowered by Unload, so each request needs a matching
    /// Unload.
    /// </summary>
    private int                 refCount = 0;

    private string              bundleName;
    /// <summary>
    /// True while a WWW or native file load runs; a second such loader then waits for loaded
    /// instead of loading again.
    /// </summary>
    private bool                loading;                // load error, release....
    private bool                loaded;
    private bool                isCompressed;
    private AssetBundle         assetBundle;
    private ZALVATIA.AssetList       assetList;
    private bool                isRemote;
	//Loaded from iphone bundle; keep the reference
	private byte[]				readArray;

    //No need for compressed data on disk since we are loading it all into system
	private static bool         compressedDataOnly = false;
	/// <summary>
	/// Unity's Unload(true) used by ReleaseBundleI also destroys objects loaded from the bundle,
	/// whereas UnloadCompressedData passes false and keeps them.
	/// </summary>
	private static bool         compressedDataAndLoadedAssets = true;
	/// <summary>
	/// -1 means not measured yet; the first async memory load reads the file size once and later
	/// loads reuse it.
	/// </summary>
	private long				fileLength = -1;

    public bool Loaded { get { return loaded; } }
    public bool Loading { get { return loading; } }

    private string wwwError = string.Empty;
    
    public AssetBundle Bundle { get { return assetBundle; } }
    public string Error { get { return wwwError; } }
    public string BundleName { get { return bundleName; } }
    public int RefCount { get { return refCount; } }

    public void DEBUG_MakeRemote( bool remote )
    {
        this.isRemote = remote;
    }

    /// <summary>
    /// The parsed list is cached after the first success; with no bundle or no localfilelist asset
    /// it returns null and tries again on the next access.
    /// </summary>
    public ZALVATIA.AssetList FileList 
    {
        get
        {
            if ( null == assetList )
            {
                if ( assetBundle )
                {
                    var testTxt = ( assetBundle.Load( "localfilelist" , typeof( TextAsset ) ) as TextAsset );
                    if ( !testTxt )
                        return null;

                    assetList = ZALVATIA.AssetList.DeSerialize( testTxt.text ); 
                }
            }
 
            return assetList;
        }      
    }

    public void Log()
    {
        if( assetList != null)
            assetList.Log();
    }

    //
    //Use this method to request a new bundle... It will fetch
    //the bundles dependencies for you, and ensure bundle is loaded
    //
    public void RequestBundle( bool asyncLoad )
    {
        refCount++;
        if ( !loaded )
        {
        	// Load policy overrides the caller: wwwOnly forces async and fileOnly forces sync.
        	if ( AssetManager.Instance.loadPolicy == AssetManager.LoadPolicy.wwwOnly )
        		asyncLoad = true;
        	if ( AssetManager.Instance.loadPolicy == AssetManager.LoadPolicy.fileOnly )
        		asyncLoad = false;
        			
            if ( asyncLoad )
			{
				if ( this.isRemote )
				{
					AssetManager.Instance.StartCoroutine( BundleLoaderFileAsync() );
				}
				else
				{
                	AssetManager.Instance.StartCoroutine( BundleLoaderWWW() );
				}
			}
            else
                AssetManager.Instance.StartCoroutine( BundleLoaderFile() );
        }        
    }

    public void Init( String name )
    {
        bool useCompression   = false;
        bool isRemote         = false;

        string newname = name;

        // Without matching info the given name is used as the path, and only the "RUNTIME CREATED"
        // name skips the error log.
        AssetInfo info = AssetManager.Instance.FindAssetInfoByBundle( name );

        if ( info != null )
        {
            useCompression  = info.compressedAsset;
            isRemote        = !info.localAsset;
            newname         = info.bundlePath;
        }
        else if ( string.Compare( name, "RUNTIME CREATED" ) != 0 )
        {
            UnityEngine.Debug.LogError ("Failed to find ANY assetInfo for bundle : " + name + ": Is your filelist up to date?" ); 
        }
       
        bundleName = newname;
        isCompressed = useCompression;
        this.isRemote = isRemote;
    }
    //This method allows users of this class to unload the bundle at their discretion...
    public bool UserUnload()
    {
        return Unload();    
    }

    /// <summary>
    /// For example, two requests then two unloads take a loaded bundle's count 2→1→0, releasing it
    /// on the second call. An unloaded bundle only has its count lowered while positive, and
    /// nothing is released.
    /// </summary>
    public bool Unload()
    {
        if ( Loaded )
        {
            refCount--;
            if ( refCount == 0 )
            {
                ReleaseBundleI();
            }
            return true;
        }
        else
        {
            if ( refCount > 0 )
                refCount--;
            return false;
        }
    }

    /// <summary>
    /// Keeps refCount but clears loaded, so the next RequestBundle loads the bundle again.
    /// </summary>
    public void UnloadCompressedData()
    {
        if ( assetBundle )
        {
            assetBundle.Unload( compressedDataOnly );
        }
        loaded = false;
        assetBundle = null;
        this.readArray = null;
    }

    private void ReleaseBundleI()
    {
        if ( assetBundle )
        {
            assetBundle.Unload( compressedDataAndLoadedAssets );
        }
        loaded = false;
        assetBundle = null;
        this.readArray = null;
    }
    
    //Load the bundle using WWW
    IEnumerator BundleLoaderWWW()
    {
        if ( loading )
        {           
            while( !Loaded )
            {
                yield return Core.WaitForEndOfFrame;
            } 
            yield break;
        }
        
        loading = true;

        // Coroutines run on the main thread, so this wait followed by the increment lets only one
        // WWW bundle stream at a time.
        while ( AssetManager.Instance.streamingWWWBundleCount > 0 )
            yield return Core.WaitForEndOfFrame;

        AssetManager.Instance.streamingWWWBundleCount++;

        string bundlePath = AssetManager.Instance.PackageBundleURL( this.isRemote ) + "/" + bundleName; 

        using ( WWW www = new WWW( bundlePath ) )
        {
            while(!www.isDone)            
            {
                yield return Core.WaitForEndOfFrame;
            }
            // loaded becomes true even when the request fails, so callers must check Bundle or
            // Error.
            if ( www.error != string.Empty && www.error != null )
            {
                UnityEngine.Debug.LogError( www.error );
            }
            assetBundle = www.assetBundle;
            wwwError = www.error;
        }

        loaded = true;
        loading = false;      

        AssetManager.Instance.streamingWWWBundleCount--;
    }

    IEnumerator BundleLoaderFile()
    {
		if ( this.isRemote )
		{
			yield return AssetManager.Instance.StartCoroutine( BundleLoaderFileNative() );
		}
		else
		{
       		yield return AssetManager.Instance.StartCoroutine( BundleLoaderWWW() );
		}
    }
	
	IEnumerator BundleLoaderFileNative()
	{
		if ( loading )
		{
			UnityEngine.Debug.LogError( "Concurrent load request " + bundleName  );
			while( !Loaded )
			{
				yield return Core.WaitForEndOfFrame;
			}
			yield break;
		}
		
		loading = true;		
		
		string bundlePath = AssetManager.Instance.PackageBundlePath(isRemote) + "/" + bundleName;
		
		// CreateFromFile blocks for the whole load, and loaded is set afterwards even when the
		// result is null.
		assetBundle = AssetBundle.CreateFromFile( bundlePath );
		
		loading = false;

		if ( assetBundle == null )
        {
            int debugID = 0; // hard-coding this for throw statement below
            if ( AssetManager.Instance.throwOnNullBundle_FILE )  
            {
                object temp = null;
                debugID = temp.GetHashCode();
            } 
            UnityEngine.Debug.LogError( "ASSETBUNDLE IS NULL " + debugID ); 
        }
		loaded = true;
	}
	
	IEnumerator BundleLoaderFileAsync()
    {
		// A non-null buffer means another async load has already started, so this call only waits
		// for it.
		if ( readArray != null )
		{
			while( !Loaded )
			{
				yield return Core.WaitForEndOfFrame;
			}
			yield break;
		}
		
		string bundlePath = AssetManager.Instance.PackageBundlePath(this.isRemote) + "/" + bundleName;
		
		if ( fileLength == -1 )
		{
			FileInfo fi = new FileInfo( bundlePath );
			fileLength	= fi.Length;
		}	
		
		FileStream fs = null;
		try
		{
			fs = File.Open( bundlePath, FileMode.Open );
		}
		catch ( Exception e )
		{
			UnityEngine.Debug.LogError ( "Bundle Loader exception : " + e.GetType().ToString() + " : " + e.ToString() );
			UnityEngine.Debug.LogError ( bundlePath );
			throw e;
		}
		// The buffer holds the whole file and is read in one async call, with the length cast to
		// int.
		readArray       = new byte[ fileLength ];

		IAsyncResult fsa= fs.BeginRead( readArray, 0, (int)fileLength, null, this );

		while( !fsa.IsCompleted )
		    yield return Core.WaitForEndOfFrame;

        fs.EndRead( fsa );
        fs.Close();
        //Instead of blocking with synchronous create, wait until after ef the frame
        yield return Core.WaitForEndOfFrame;

        AssetBundleCreateRequest req = AssetBundle.CreateFromMemory( readArray ); 

        while ( !req.isDone )
            yield return Core.WaitForEndOfFrame;

        assetBundle = req.assetBundle;

        loaded = true;      
    }
}

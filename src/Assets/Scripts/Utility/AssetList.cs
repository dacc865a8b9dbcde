using System.Collections.Generic;

namespace ZALVATIA
{
    //A file list represents the content of a bundle. Each bundle in our asset pipeline
    //contains a localfilelist which contains a well formed filelist of all the files **IN THIS EXACT BUNDLE**
    //This list does not contain any other bundle info.
    //
    //A packaged filelist encapsulates ALL file lists in package starting at packageRoot.manifest
    //WARNING only the localfileList.txt is up to date
    //
    //
    /////////////////////////////////
    //FILELIST VIEWING NOTES
    /////////////////////////////////
    //When you load the filelist(localfilelist.txt) from bundle you may want to split your loaded string by '\n'
    //This will iterate the entire list as the file is really made up of groups of 4 lines according to the following
    //Example:
    //CHANGELOG.txt                    //Source path
    //guid                             //guid
    //bundles/assetdata.unity3d        //bundleAddress
    //



	//Note! COMPRESSED BUNDLES MUST BE ROOT BUNDLES

	//
	// Data structure to hold pertinant information about an asset bundle
	//
    [System.Serializable]
	public sealed class AssetInfo
	{
		public string bundlePath;               // 10.0.1.101/assets/bundledassets/data/assetdata
		public string sourcePath;               // Assets/Levels/unit_level_test
		public string destinationPath;          // bundle://someversion/1

		public string guid;
		public List<string> dependencyBundles;     

		public bool localAsset;		// IsLocalAsset == not stored on remote server, stored with application
		public bool compressedAsset;        // That will decompress <-> local request
        [System.NonSerialized]
        public bool runtimeCreated;

		public AssetInfo( string bundle, string srcPath, string dstPath, string strguid, string[] dependencies, bool local, bool compressed, bool _runtimeCreated )
		{
		    // The dependencies array is copied into a new list; passing null throws.
		    bundlePath          = bundle;
		    sourcePath          = srcPath;
		    destinationPath     = dstPath;
		    guid            	= strguid;
		    localAsset          = local;
		    compressedAsset     = compressed;
		    dependencyBundles	= new List<string>(dependencies);
			
            runtimeCreated      = _runtimeCreated;
		}
        
        /// <summary>
        /// Deserialization creates instances through this constructor.
        /// </summary>
        public AssetInfo() { }	

		public string BundleFolder()
		{
			//	bundlePath:		10.0.1.101/assets/bundledassets/UI/testRoom 
			//	==>				10.0.1.101/assets/bundledassets/UI
			return bundlePath.Substring(0, bundlePath.LastIndexOf("/") );	
		}
		
		public string BundleName()
		{
			//	bundlePath:		10.0.1.101/assets/bundledassets/UI/testRoom 
			//	==>				testRoom
			return bundlePath.Substring(bundlePath.LastIndexOf("/"), bundlePath.Length - bundlePath.LastIndexOf("/"));	
		}
		
		public string BundlePath()
		{
			return bundlePath;
		}
        
        public string LocalBundlePath()
        {
            return bundlePath;
        }

        static public AssetInfo CreateRuntimeAssetInfo(string asset)
        {
            string srcPath      = asset;
            string destPath      = asset;

            // Runtime entries use the bundle path "RUNTIME CREATED", the same string
            // AssetBundleRef.Init checks, and are local and uncompressed with no guid.
            return new AssetInfo("RUNTIME CREATED", srcPath, destPath, string.Empty, new string[0], true, false, true);   
        }

		public void Log()
		{
		}
	}

	//
	// Packaged asset info is packaged along with all bundles that will
	// initially we deployed to user local directory
	//
	public sealed class AssetList
	{
		/// <summary>
		/// This stays -1 unless the serialized data sets it.
		/// </summary>
		public int dataVersion = -1;
		public List<AssetInfo> assetInfo = new List<AssetInfo>();

        // < assetName -> asset info , asset GUID -> assetInfo >
        private Dictionary<string, AssetInfo>   assetNameToAssetMap;
        private Dictionary<string, AssetInfo>   assetGUIDToAssetMap;

        //Look up a bundle based on asset bundle name
        private Dictionary<string, AssetInfo>   assetBundleNameToAssetMap;
        private Dictionary<string, AssetInfo>   assetBundleLocalNameToAssetMap;

        public void Log()
        {
            foreach( AssetInfo info in assetInfo )
            {
                info.Log();
            }
        }

		/// <summary>
		/// The maps are null until BuildAssetMaps runs. The input is lower-cased and that same
		/// string is tried as a GUID, so GUIDs match only if stored in lower case.
		/// </summary>
		public AssetInfo FindAsset( string asset )
		{
		    AssetInfo outAssetInfo = null;
            string lowerAssetPath = asset.ToLower();
            
            // find by path
		    if ( !this.assetNameToAssetMap.TryGetValue( lowerAssetPath, out outAssetInfo ) )
            {
                // find by GUID
                this.assetGUIDToAssetMap.TryGetValue( lowerAssetPath, out outAssetInfo );
            }
            return outAssetInfo;
		}

		public AssetInfo FindAssetInfoByBundle( string asset )
		{
			AssetInfo info = null;
            // Bundle lookups are exact and case-sensitive.
            if ( !assetBundleNameToAssetMap.TryGetValue ( asset, out info) )
            {
                assetBundleLocalNameToAssetMap.TryGetValue( asset, out info );
            }

            return info;
		}

		/// <summary>
		// Serialize both data version and file list.
		/// </summary>
		static public string Serialize( AssetList assetList )
		{
			return LitJson.JsonMapper.ToJson( assetList );
		}
		
		static public AssetList DeSerialize( string jsonString )
		{
			// No lookup maps are built here; BuildAssetMaps must run before any Find call.
			AssetList assetList = LitJson.JsonMapper.ToObject<AssetList>( jsonString );
			return assetList;
		}

        public void BuildAssetMaps()
        {
            // setup maps for fast lookups
            assetNameToAssetMap          = new Dictionary<string, AssetInfo>();
            assetGUIDToAssetMap          = new Dictionary<string, AssetInfo>();
            assetBundleNameToAssetMap    = new Dictionary<string, AssetInfo>();
            assetBundleLocalNameToAssetMap    = new Dictionary<string, AssetInfo>();

            foreach( AssetInfo curAssetInfo in assetInfo )
            {
                string lowerCaseSrcPath = curAssetInfo.sourcePath.ToLower();
                // A later duplicate source path or guid overwrites the earlier one, but for bundle
                // paths the first entry wins. For example, of two assets in one bundle, the bundle
                // maps keep the first.
                assetNameToAssetMap[ lowerCaseSrcPath ] = curAssetInfo;
                assetGUIDToAssetMap[ curAssetInfo.guid ] = curAssetInfo;

                if ( !assetBundleNameToAssetMap.ContainsKey( curAssetInfo.bundlePath ) )
                     assetBundleNameToAssetMap[ curAssetInfo.bundlePath ] = curAssetInfo;

                if ( !assetBundleLocalNameToAssetMap.ContainsKey( curAssetInfo.LocalBundlePath() ) )
                     assetBundleLocalNameToAssetMap[ curAssetInfo.LocalBundlePath() ] = curAssetInfo;
            }
        }
	}
}

using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using ZALVATIA;
using System.IO;
using System;
using System.Linq;
using LitJson;
using P31RestKit;

public sealed class AssetManager : MonoSingletonAuto<AssetManager>
{
    public enum LogLevel
    {
        None = 0,
        Regular = 1,
        Verbose = 2
    }

    public enum ContentUpdateResult
    {
        successNothingToDo = 0,
        successComplete,
        successStartingInstall,
        errorGeneric,
        errorFile
    }

    public enum LoadPolicy
    {
        mixed = 0,
        fileOnly,
        wwwOnly
    }

    public delegate void AssetLoadedDelegate(AssetRef assetRef);
    public const string runtimeCreatedAssetName = "RUNTIME CREATED";

    // Caches the AssetFileList
    private ZALVATIA.AssetList fileList = null;
    public bool useAssetBundles = false;
    public LogLevel loggingLevel = LogLevel.None;
    public int streamingWWWBundleCount = 0;
    public LoadPolicy loadPolicy = LoadPolicy.mixed;
    public bool throwOnNullBundle_FILE = false;
    public bool fallbackToWWWLoader = false;

    // Asset management
    // Each AssetInfo named entry will call into its corresponding AssetRef upon load
    private Dictionary<string, AssetRef> assetReferences = new Dictionary<string, AssetRef>();
    private Dictionary<string, AssetBundleRef> bundleReferences = new Dictionary<string, AssetBundleRef>();
    private Dictionary<AssetRef, AssetLoadedDelegate> onLoadDelegates = new Dictionary<AssetRef, AssetLoadedDelegate>();

    // Download progress with remote bundles
    public int TotalRemoteFiles { get; private set; }
    public int CompletedRemoteFiles { get; private set; }

    // Debug infos
    public ZALVATIA.AssetList[] debugRemoteFilelists = null;

    private float normalisedContentProgress = 0f;

    // Cached paths
    private string expansionFilePath = string.Empty;
    private string mainOBBPath = string.Empty;
    private string apkPath = string.Empty;

    public static readonly string dataValidationName = "DataValidate.JSON";

    // ---------     FUNCTIONS     ----------------

    public void SetLoadPolicy(string policy)
    {
        if (policy == "mixed")
            loadPolicy = LoadPolicy.mixed;
        if (policy == "fileOnly")
            loadPolicy = LoadPolicy.fileOnly;
        if (policy == "wwwOnly")
            loadPolicy = LoadPolicy.wwwOnly;
    }

    public static bool CanLog(LogLevel testLevel)
    {
        return (int)testLevel <= (int)Instance.loggingLevel;
    }

    public override void OnCreate()
    {
        useAssetBundles = true;
        Caching.CleanCache();
    }

    public AssetRef[] AssetRefArray { get { return assetReferences.Values.ToArray(); } }

    public AssetBundleRef[] BundleRefArray { get { return bundleReferences.Values.ToArray(); } }

    public static void lsof()
    {
    }



    public ZALVATIA.AssetList FileList
    {
        get
        {
            if (fileList == null)
            {
                // Load from a file list resource
                TextAsset ta = Resources.Load("FileList") as TextAsset;
                ZALVATIA.AssetList filelist = ZALVATIA.AssetList.DeSerialize(ta.text);
                filelist.BuildAssetMaps();
                fileList = filelist;
            }

            return fileList;
        }
    }

    /// <summary>
    /// Load a specific asset
    /// </summary>
    /// <param name="asset">The asset you want to load</param>
    public static AssetRef LoadAsset(string asset, bool asyncLoad = false)
    {
        return Instance.LoadAssetI(asset, null, asyncLoad);
    }

    /// <summary>
    /// Load a specific asset
    /// The callback delegate is called when the asset loads
    /// </summary>
    /// <param name="asset">The asset you want to load</param>
    /// <param name="del">The delegate callback when the asset loads</param>
    public static AssetRef LoadAsset(string asset, AssetLoadedDelegate del, bool asyncLoad)
    {
        return Instance.LoadAssetI(asset, del, asyncLoad);
    }

    /// <summary>
    /// Unloads a specific asset, queing it for unload when all references are finished
    /// </summary>
    /// <param name="asset"></param>
    /// <returns></returns>
    public static bool UnloadAsset(string asset)
    {
        return Instance.UnloadAssetI(asset);
    }

    /// <summary>
    /// Unloads a specific asset, queing it for unload when all references are finished
    /// </summary>
    /// <param name="asset"></param>
    /// <returns></returns>
    public static bool UnloadAsset(AssetRef asset)
    {
        return Instance.UnloadAssetI(asset);
    }

    /// <summary>
    /// Load a specific asset bundle
    /// </summary>
    /// <param name="bundle">The bundle you want to load</param>
    public static IAssetBundleRef LoadBundle(string bundle, bool asyncLoad)
    {
        return Instance.LoadBundleI(bundle, asyncLoad);
    }

    // ================================================================================

    /// <summary>
    /// Get the asset reference for the asset specified
    /// </summary>
    /// <param name="asset"></param>
    /// <returns></returns>
    public static AssetRef FindAsset(string asset)
    {
        AssetRef assetRef = null;
        Instance.assetReferences.TryGetValue(asset, out assetRef);

        return assetRef;
    }

    public static bool AssetExists(string asset)
    {
        AssetInfo info = Instance.FileList.FindAsset(asset);
        return info != null;
    }
   
    /// <summary>
    /// Get the asset reference for the asset with a matching string
    /// </summary>
    /// <param name="asset"></param>
    /// <returns></returns>
    public static AssetRef FindAssetByPartialPath(string asset)
    {
        foreach (System.Collections.Generic.KeyValuePair<string, AssetRef> kvp in Instance.assetReferences)
        {
            if (kvp.Key.Contains(asset))
                return kvp.Value;
        }
        return null;
    }

    /// <summary>
    /// Get the asset reference for the asset with a matching string
    /// </summary>
    /// <param name="asset"></param>
    /// <returns></returns>
    public static AssetInfo[] FindAssetInfoByPartialPath(string asset)
    {
        System.Collections.Generic.List<AssetInfo> assetInfoList = new System.Collections.Generic.List<AssetInfo>();

        foreach (AssetInfo info in Instance.FileList.assetInfo)
        {
            if (info.sourcePath.Contains(asset))
                assetInfoList.Add(info);
        }
        return assetInfoList.ToArray();
    }

    // ================================================================================

    /// <summary>
    /// Load a specific asset
    /// </summary>
    /// <param name="asset">The asset you want to load</param>
    private AssetRef LoadAssetI(string asset, AssetLoadedDelegate del, bool asyncLoad)
    {
        AssetInfo assetInfo = FindAssetInfo(asset);

        AssetRef assetRef = null;
        AssetManager.Instance.assetReferences.TryGetValue(asset, out assetRef);
        if (assetRef == null)
        {
            assetRef = new AssetRef();
            assetRef.Init(assetInfo);
            assetReferences.Add(asset, assetRef);
        }

        RegisterOnLoadCallback(assetRef, del);
        assetRef.LoadAsset(asyncLoad);

        return assetRef;
    }

    /// <summary>
    /// Load a specific Asset Bundle
    /// </summary>
    /// <param name="asset">The asset Bundle you want to load</param>
    private IAssetBundleRef LoadBundleI(string bundle, bool asyncLoad)
    {
        AssetBundleRef bundleRef = GetAssetBundleRef(bundle);
        bundleRef.RequestBundle(asyncLoad);

        return bundleRef;
    }

    public AssetBundleRef GetAssetBundleRef(string bundlePath)
    {
        AssetBundleRef bundleRef;
        bundleReferences.TryGetValue(bundlePath, out bundleRef);

        if (bundleRef == null)
        {
            bundleRef = new AssetBundleRef();
            bundleRef.Init(bundlePath);
            bundleReferences.Add(bundlePath, bundleRef);
        }
        return bundleRef;
    }

    private bool UnloadAssetI(AssetRef asset)
    {
        return asset.UnloadAsset();
    }

    private bool UnloadAssetI(string asset)
    {
        AssetRef assetRef = null;
        Instance.assetReferences.TryGetValue(asset, out assetRef);
        if (assetRef == null)
            return false;

        return UnloadAssetI(assetRef);
    }

    /// <summary>
    /// Find the AssetInfo for a specific asset
    /// </summary>
    /// <param name="asset"></param>
    /// <returns></returns>
    public AssetInfo FindAssetInfo(string asset)
    {
        AssetInfo info = FileList.FindAsset(asset);
        if (info == null)
            info = AssetInfo.CreateRuntimeAssetInfo(asset);

        return info;
    }

    public AssetInfo FindAssetInfoByBundle(string asset)
    {
        AssetInfo info = FileList.FindAssetInfoByBundle(asset);

        return info;
    }

    // Total number of assets we know about
    public static int GetNumAssets()
    {
        return Instance.FileList.assetInfo.Count;
    }

    // Accessor for assets
    public static AssetInfo GetAssetInfoAtIndex(int idx)
    {
        return Instance.FileList.assetInfo[idx];
    }

    // Delegate registration
    private void RegisterOnLoadCallback(AssetRef assetRef, AssetLoadedDelegate del)
    {
        AssetLoadedDelegate existing;
        onLoadDelegates.TryGetValue(assetRef, out existing);
        onLoadDelegates[assetRef] = existing + del;
    }

    private void ReleaseOnLoadCallback(AssetRef assetRef)
    {
        if (onLoadDelegates.ContainsKey(assetRef))
            onLoadDelegates[assetRef] = null;
    }

    public static void OnAssetLoaded(AssetRef assetRef)
    {
        AssetLoadedDelegate del;
        Instance.onLoadDelegates.TryGetValue(assetRef, out del);
        Instance.ReleaseOnLoadCallback(assetRef);
        if (del != null)
            del(assetRef);
    }

    // ================================================================================

    public static IEnumerator UpdateContent(string remoteContentRootURL, int[] versionIDs)
    {
        yield break;
    }

    /*
     *  Download new filelists and content
     */
    private static IEnumerator UpdateContentI(string remoteContentRootURL, int[] versionIDs)
    {
        Instance.TotalRemoteFiles = 0;
        Instance.CompletedRemoteFiles = 0;

        // Resolve URL a second time, since it may have been modified to edit a folder for a correct platform
        remoteContentRootURL = ResolveRemoteContentPlatformRootURL(remoteContentRootURL);

        // Download filelists and get the byte size of bundle items
        List<ZALVATIA.AssetList> remoteFilelists = new List<AssetList>();
        yield return Instance.StartCoroutine(UpdateFilelists(remoteContentRootURL, versionIDs, remoteFilelists));

        Instance.debugRemoteFilelists = remoteFilelists.ToArray();

        // Download all remote content
        yield return Instance.StartCoroutine(DownloadContent(remoteContentRootURL, remoteFilelists));
    }

    private static IEnumerator UpdateFilelists(string remoteContentRootURL, int[] versionIDs, List<ZALVATIA.AssetList> remoteFilelists)
    {
        // Parse or download desired filelists
        RemoteFileContext downloadContext = new RemoteFileContext();

        for (int i = 0; i < versionIDs.Length; i++)
        {
            string filelistPath;

            int versionToCheck = versionIDs[i];

            // if there's no saved local file...
            filelistPath = ResolveFilelistPath(versionToCheck);
            if (!File.Exists(filelistPath))
            {
                // Create remote file to download said thing
                RemoteFile remoteFile = new RemoteFile(
                                                  ResolveFilelistURL(remoteContentRootURL, versionToCheck),
                                                  ResolveDataVersionPathRoot(versionToCheck),
                                                  filelistPath, false);

                // Download
                yield return Instance.StartCoroutine(remoteFile.DownloadLocal_Async(downloadContext));

                // Hard time
                if (remoteFile.Error)
                {
                    Debug.LogError("Error downloading / saving remote file");
                }
            }

            // Load local version
            string filelistContent = File.ReadAllText(filelistPath);
            ZALVATIA.AssetList filelist = ZALVATIA.AssetList.DeSerialize(filelistContent);
            remoteFilelists.Add(filelist);

            // Rebuild index 
            foreach (AssetInfo info in filelist.assetInfo)
            {
                info.localAsset = false;
            }

            // Merge lists
            Instance.fileList.assetInfo.AddRange(filelist.assetInfo);
        }

        // Rebuild map
        Instance.fileList.BuildAssetMaps();
    }

    private static IEnumerator DownloadContent(string remoteContentRootURL, List<AssetList> remoteFilelists)
    {
        // Build list of downloads
        RemoteFileContext remoteDownloadContext = new RemoteFileContext();

        List<RemoteFile> remoteDownloads = new List<RemoteFile>();
        foreach (AssetList remoteFilelist in remoteFilelists)
        {
            // Map each to a remote file
            foreach (AssetInfo info in remoteFilelist.assetInfo)
            {
                // If file exists locally, skip it (DLC architecture, default local content is built-in)
                if (File.Exists(ResolveDataPathRoot() + info.BundleFolder() + info.BundleName()))
                    continue;

                remoteDownloads.Add(new RemoteFile(info, remoteContentRootURL, ResolveDataPathRoot(), false));
            }
        }
        Instance.TotalRemoteFiles = remoteDownloads.Count;
        Instance.CompletedRemoteFiles = 0;

        List<RemoteFile> activeDownloads = new List<RemoteFile>();
        int maxConcurrentDownloads = 10;
        IEnumerator<RemoteFile> eRemoteDownloads = remoteDownloads.GetEnumerator();
        bool filesRemaining = eRemoteDownloads.MoveNext();

        while (true)
        {
            // Try pulling more if we can
            if (activeDownloads.Count < maxConcurrentDownloads && filesRemaining)
            {
                // Pull current runner
                RemoteFile file = eRemoteDownloads.Current;

                // Move to next and set flag based on status
                filesRemaining = eRemoteDownloads.MoveNext();

                // File log
                file.Log();

                // Dispatch coroutine
                Instance.StartCoroutine(file.DownloadLocal_Async(remoteDownloadContext));

                // Add to active
                activeDownloads.Add(file);
            }

            // Delete complete operations
            foreach (RemoteFile file in activeDownloads)
            {
                if (file.Complete)
                    Instance.CompletedRemoteFiles++;
            }
            activeDownloads.RemoveAll(x => x.Complete);

            // Yield if there are active downloads or if we have pending remoteDownloads
            if (!filesRemaining && activeDownloads.Count == 0)
                break;

            yield return Core.WaitForEndOfFrame;
        }
    }

    /*
     * SAFE ROOT FOLDERS
     */

    private static string ResolveDataVersionPathRoot(int version)
    {
        return ResolveDataPathRoot() + version.ToString() + "/";
    }

    private static string ResolveDataPathRoot()
    {
        return Application.persistentDataPath + "!/StreamingAssets/";
    }

    /*
    *  REMOTE ROOT FOLDERS
    */

    private static string ResolveDataVersionURLRoot(string remoteContentRootURL, int version)
    {
        return remoteContentRootURL + version.ToString() + "/";
    }

    /*
     *  FILENAMES
     */

    private static string ResolveFilelistName(int version)
    {
        return @"filelist_" + version.ToString() + ".txt";
    }

    /*
     *  FILEPATHS
     */

    private static string ResolveFilelistPath(int version)
    {
        return ResolveDataVersionPathRoot(version) + ResolveFilelistName(version);
    }
    /*
     *  URLS
     */

    private static string ResolveFilelistURL(string remoteContentRootURL, int version)
    {
        return ResolveDataVersionURLRoot(remoteContentRootURL, version) + ResolveFilelistName(version);
    }
    private static string ResolveRemoteContentPlatformRootURL(string remoteContentRootURL)
    {
        string platformSpecificFolder = Application.platform.ToString().Replace(@"RuntimePlatform.", string.Empty);
        platformSpecificFolder = platformSpecificFolder.Replace("Player", string.Empty);
        platformSpecificFolder = platformSpecificFolder.Replace("Editor", string.Empty);

        string remoteContentRootPlatformURL = remoteContentRootURL + platformSpecificFolder + @"/";
        return remoteContentRootPlatformURL;
    }

    // basic debugger to trigger content
    public static void DownloadTest()
    {
        int[] versions = new int[] { 1 };
        Instance.StartCoroutine(UpdateContent(@"http://203.0.113.5:81/", versions));
    }

    public string GetArchivePath()
    {
        bool isFirstCall = expansionFilePath == string.Empty;

        if (expansionFilePath == string.Empty)
        {
            expansionFilePath = GooglePlayDownloader.GetExpansionFilePath();
        }

        if (mainOBBPath == string.Empty)
        {
            mainOBBPath = GooglePlayDownloader.GetMainOBBPath(expansionFilePath);
        }

        if (apkPath == string.Empty)
        {
            apkPath = Application.dataPath;
        }

        if (isFirstCall)
        {
            Debug.LogError("expansionFilePath : " + expansionFilePath);
            Debug.LogError("mainOBBPath : " + mainOBBPath);
            Debug.LogError("apkPath : " + apkPath);
        }

        return mainOBBPath;
    }

    /// <summary>
    /// Installs the package files to local storage.
    /// </summary>
    public void InstallPackageFilesToLocalStorage(Action<AssetManager.ContentUpdateResult> del)
    {
        StartCoroutine(InstallPackageFilesToLocalStorage_Async(del));
    }

    /// <summary>
    /// Installs the package files to local storage.
    /// </summary>
    private IEnumerator InstallPackageFilesToLocalStorage_Async(Action<AssetManager.ContentUpdateResult> del)
    {
        var timer = new System.Diagnostics.Stopwatch();
        bool doCopy = true;
        bool doDecompress = true;

        timer.Start();

        string streamingAssetsValidationPath = PackageBundleURL(false) + "/" + dataValidationName;
        DataBuildVersion streamingAssetsValidation = null;

        // Update validation not found, there is no data to update in DLC
        using (WWW www = new WWW(streamingAssetsValidationPath))
        {
            while (!www.isDone)
            {
                yield return null;
            }

            if (!string.IsNullOrEmpty(www.error))
            {
                del(ContentUpdateResult.successNothingToDo);
                yield break;
            }

            streamingAssetsValidation = JsonMapper.ToObject<DataBuildVersion>(www.text);
        }
        Debug.Log("Load data validation from APK / OBB : " + ((float)timer.ElapsedMilliseconds / 1000f) + "s");

        // Check existing validation
        string localAssetsValidationPath = PackageBundlePath(true) + "/" + dataValidationName;
        DataBuildVersion localAssetsValidation = null;

        // Validation file not found in local storage, first time installation. The data must be copied from resources.
        if (!File.Exists(localAssetsValidationPath))
        {
            // First time copy
            doCopy = true;
            doDecompress = true;
        }
        // Validation is present, check differences
        else
        {
            // Load
            string localAssetsValidationJSON = File.ReadAllText(localAssetsValidationPath);
            localAssetsValidation = JsonMapper.ToObject<DataBuildVersion>(localAssetsValidationJSON);

            // Copy only if the package validation is newer. Decompress bundles only if it is enabled in the package validation.
            doCopy = streamingAssetsValidation.IsNewer(localAssetsValidation);
            doDecompress = streamingAssetsValidation.compressionEnabled;
        }
        Debug.Log("Load data validation from local storage : " + ((float)timer.ElapsedMilliseconds / 1000f) + "s");
        ////////////////////// Start local install setup //////////////////////

        // Assemble list of copies/writes needed to 'expand' from OBB to runtime location 
        List<RemoteFile> remoteFiles = new List<RemoteFile>();

        // source url
        string remoteContentRootURL = PackageBundleURL(false) + "/";

        normalisedContentProgress = 1f;

        // Map each to a remote file
        Dictionary<string, RemoteFile> assetInfoToRemoteFileMap = new Dictionary<string, RemoteFile>(8192);

        // We don't download anything yet, this is purely to get local references for when we do.
        foreach (AssetInfo info in FileList.assetInfo)
        {
            if (!assetInfoToRemoteFileMap.ContainsKey(info.BundlePath()))
            {
                assetInfoToRemoteFileMap[info.BundlePath()] = new RemoteFile(info, remoteContentRootURL, ResolveDataPathRoot(), doDecompress);
            }

            info.localAsset = false;
        }

        remoteFiles.AddRange(assetInfoToRemoteFileMap.Values);

        Debug.Log("Enumerate and redirect assets : " + ((float)timer.ElapsedMilliseconds / 1000f) + "s");

        if (doCopy)
        {
            del(ContentUpdateResult.successStartingInstall);

            RemoteFileContext downloadContext = new RemoteFileContext();

            remoteFiles.Add(new RemoteFile(streamingAssetsValidationPath, PackageBundlePath(true), dataValidationName, false));

            normalisedContentProgress = 0f;
            foreach (RemoteFile remoteFile in remoteFiles)
            {
                yield return StartCoroutine(remoteFile.DownloadLocal_Async(downloadContext));
                if (remoteFile.Error)
                {
                    del(ContentUpdateResult.errorFile);
                    yield break;
                }

                normalisedContentProgress += 1f / remoteFiles.Count;
            }
        }

        Debug.Log("Installed all assets : " + ((float)timer.ElapsedMilliseconds / 1000f) + "s");

        // Set flag
        del(ContentUpdateResult.successComplete);
    }

    public float NormalisedContentProgress()
    {
        return normalisedContentProgress;
    }

    public string PackageBundlePath(bool isRemote)
    {
        // Default content.  Does not work on Simulator / Windows
        if (!isRemote)
        {
            return Application.dataPath + "!/assets";
        }
        // Downloaded / streamed content
        else
        {
            return Application.persistentDataPath + "!/StreamingAssets";
        }
    }

    public string PackageBundleURL(bool isRemote)
    {
        // Default content.  Does not work on Simulator / Windows
        if (!isRemote)
        {
            return "jar:file://" + Application.dataPath + "!/assets";
        }
        // Downloaded / streamed content
        else
        {
            return "file:///" + Application.persistentDataPath + "!/StreamingAssets";
        }
    }

    public void DEBUG_ForceAllFilesRemote(bool isRemote)
    {
        foreach (AssetInfo info in FileList.assetInfo)
        {
            info.localAsset = !isRemote;
        }

        foreach (AssetBundleRef bundleVal in bundleReferences.Values)
        {
            bundleVal.DEBUG_MakeRemote(isRemote);
        }
    }

    // Holds context for tracking external operations
    private class RemoteFileContext
    {
        Dictionary<string, int> directoryMap = new Dictionary<string, int>();
        public void AddDirectory(string dir)
        {
            if (!directoryMap.ContainsKey(dir))
                directoryMap[dir] = 0;
            directoryMap[dir]++;
        }

        public bool ContainsDirectory(string dir)
        {
            return directoryMap.ContainsKey(dir);
        }
    }

    // Describes a remote file content pair
    private class RemoteFile
    {
        private string remoteFile;
        private string deviceFolder;
        private string deviceFile;
        private bool compressed;

        public bool Error { get; private set; }
        public bool Complete { get; private set; }

        public string URL { get { return remoteFile; } }

        public RemoteFile(string _remoteFilename, string _deviceFolder, string _deviceFilename, bool _compressed)
        {
            remoteFile = _remoteFilename;
            deviceFolder = _deviceFolder;
            deviceFile = deviceFolder + @"/" + _deviceFilename;
            compressed = _compressed;
            Error = false;
        }

        public RemoteFile(AssetInfo assetInfo, string remoteRoot, string deviceRoot, bool _compressed)
        {
            remoteFile = remoteRoot + assetInfo.bundlePath;

            deviceFolder = deviceRoot + assetInfo.BundleFolder();
            deviceFile = deviceRoot + assetInfo.BundleFolder() + assetInfo.BundleName();
            compressed = _compressed;
            Error = false;
        }

        public void Log()
        {
        }

        /// <summary>
        /// Download async
        /// Download this RemoteFile from it's remote resource to it's local target, updates context during operation
        /// Updates Completed and Error during operation
        /// </summary>
        public IEnumerator DownloadLocal_Async(RemoteFileContext ctx)
        {
            Complete = false;

            using (WWW www = new WWW(remoteFile))
            {
                while (!www.isDone)
                {
                    yield return Core.WaitForEndOfFrame;

                    if (!string.IsNullOrEmpty(www.error))
                    {
                        Debug.LogError(remoteFile);
                        Debug.LogError("WWW error - " + www.error);
                        Error = true;
                        Complete = true;
                        yield break;
                    }
                }
                if (!string.IsNullOrEmpty(www.error))
                {
                    Debug.LogError(remoteFile);
                    Debug.LogError("WWW error - " + www.error);
                    Error = true;
                    Complete = true;
                    yield break;
                }

                // First, ensure that the folder return structure is in place and exists
                if (!ctx.ContainsDirectory(deviceFolder))
                {
                    Debug.Log("[DLC] Try create folder : " + deviceFolder);
                    try
                    {
                        System.IO.Directory.CreateDirectory(deviceFolder);
                    }
                    catch (Exception ex)
                    {
                        Error = true;
                        Complete = true;
                        Debug.LogError(ex.GetType().Name);
                        yield break;
                    }
                }
                ctx.AddDirectory(deviceFolder);

                try
                {
                    Debug.Log("[DLC] Try write file : " + deviceFile);

                    // Save both compressed and decompressed files to storage as they are read in.
                    if (!compressed)
                    {
                        File.WriteAllBytes(deviceFile, www.bytes);
                    }
                    else
                    {
                        AssetCompressor.DecompressBytes(www.bytes, deviceFile);
                    }
                }
                catch (Exception ex)
                {
                    Error = true;
                    Complete = true;
                    Debug.LogError(ex.GetType().Name);
                    yield break;
                }
            }

            // Set flag
            Complete = true;
        }
    }
}

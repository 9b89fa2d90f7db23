/*
 * Loads scenes and assets from Unity asset bundles stored under streaming assets, and falls back
 * to Resources when an asset id names no bundle. It keeps two lookup tables: open bundles keyed by
 * lowercase bundle name, and loaded objects keyed by lowercase asset id. A scene or asset load
 * first finds the id's path segment that contains "_bundle" and opens that bundle through
 * LoadBundleAsync. It then pulls the scene or object out and may unload the bundle. Loaded objects
 * are registered as permanent or temporary, and PurgeAssets, which runs at the start of every
 * LoadScene, drops the temporary ones.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace BELNEZA
{
    /// <summary>
    /// A basic content loading system.
    /// </summary>
    public class AssetManager : MonoBehaviour
    {
        /// <summary>
        /// When false, LoadBundleAsync reports success at once without loading anything,
        /// UnloadBundle does nothing, and GetAssetNamesFromBundle returns an empty list.
        /// </summary>
        public static bool useBundles = true;

        #region Singleton
        private static AssetManager _instance;
        public static AssetManager Instance { get { return _instance; } }

        /// <summary>
        /// Cleared in Awake; every call on it is skipped while it is null.
        /// </summary>
        private DownloadResource _downloadResourceManager;
        public DownloadResource DownloadResourceManager { get { return _downloadResourceManager; } }

        /// <summary>
        /// An entry is added only after a bundle loads without error and stays until UnloadBundle
        /// removes it.
        /// </summary>
        private Dictionary<string, AssetBundle> assetBundles = new Dictionary<string, AssetBundle>();
        /// <summary>
        /// Entries are added only through RegisterAsset, keyed by lowercased asset id, or by raw
        /// object name for LoadAllAssetsFromBundle.
        /// </summary>
        private Dictionary<string, AssetInfo> loadedAssetList = new Dictionary<string, AssetInfo>();

        /// <summary>
        /// DownloadPreloadAssetBundles walks this list in order, one download at a time.
        /// </summary>
        private List<string> preloadList = new List<string>();
        public List<string> PreloadList { get { return preloadList; } }
        private List<string> onDemandList = new List<string>();
        public List<string> OnDemandList { get { return onDemandList; } }

        public void Awake()
        {
            _downloadResourceManager = null;
            // The most recently woken AssetManager becomes the shared instance.
            _instance = this;
        }

        public void Start()
        {
            // LoadFromCacheOrDownload in LoadBundleAsync depends on this cache, which is why it
            // waits for Caching.ready.
            Caching.enabled = true;
            Caching.compressionEnabled = true;
        }

        /// <summary>
        /// Returns the live dictionary rather than a copy, so a caller's changes alter the
        /// manager's own state.
        /// </summary>
        public Dictionary<string, AssetBundle> GetBundles()
        {
            return assetBundles;
        }

        public Dictionary<string, AssetInfo> GetAssets()
        {
            return loadedAssetList;
        }

        public AssetInfo GetLoadedAsset(string id)
        {
            // Stored keys are lowercase, so the id is lowered before lookup; an unknown id gives
            // null.
            string assetId = id.ToLower();
            if (loadedAssetList.ContainsKey(assetId))
            {
                return loadedAssetList[assetId];
            }

            return null;
        }

        public void GetBundle(string bundleId, out AssetBundle ab)
        {
            bundleId = bundleId.ToLower();
            // ab comes back null when the bundle is not open.
            assetBundles.TryGetValue(bundleId, out ab);
        }

        public List<string> GetAssetNamesFromBundle(string bundleId, string filter)
        {
            List<string> names = new List<string>();;
            if (useBundles)
            {
                AssetBundle assetBundle;
                GetBundle(bundleId, out assetBundle);
                if(assetBundle != null)
                {
                    string[] bundleAssets = assetBundle.GetAllAssetNames();
                    for(int i = 0; i < bundleAssets.Length; ++i )
                    {
                        // The filter is a case-sensitive substring test, applied only when
                        // non-empty; with filter ".png", "assets/bundles/ui_bundle/a.png" is kept
                        // and ".../a.mat" is skipped.
                        if (!String.IsNullOrEmpty(filter))
                        {
                            if (!bundleAssets[i].Contains(filter))
                                continue;
                        }
                                
                        names.Add(bundleAssets[i]);
                    }
                }
            }

            return names;
        }

        public string GetBundlePath()
        {
            // On platforms other than Android and iOS the prefix stays empty.
            string bundlePath = string.Empty;

            if (Application.platform == RuntimePlatform.Android)
            {
                bundlePath = Application.dataPath +"!assets/Bundles/";
            }
            else if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                bundlePath = Application.streamingAssetsPath +"/Bundles/";
            }

            return bundlePath;
        }

        IEnumerator _LoadScene(string id, System.Action cb = null)
        {
            // For the id "forest_bundle/forest_merged", bundleId is "forest_bundle" and levelId is
            // "forest_merged"; the scene name keeps its original case, while the bundle name is
            // lowercased.
            string bundleId = GetBundleFromId(id);
            string levelId = GetSceneFromId(id);
            yield return StartCoroutine(LoadBundleAsync(bundleId));
            yield return Application.LoadLevelAsync(levelId);
            // Passing false unloads only the bundle's file data, so the objects of the scene that
            // was just loaded stay alive.
            UnloadBundle(bundleId, false);
            // cb is invoked without a null check; LoadScene always supplies one.
            cb();
            yield return null;
        }

        IEnumerator _LoadSceneAdditive(string id, System.Action cb = null)
        {
            // Checks the level named by the first id segment, minus "_bundle"; if it has no
            // additive scene, the callback runs at once and nothing else loads.
            if (!LevelInfoList.Instance.HasAdditiveScene (GetAssetIdFromBundlePath (id))) {
                cb ();
                yield break;
            }

            string bundleId = GetBundleFromId (id);
            string levelAdditiveId = GetAdditiveSceneFromId (id);

            // For "forest_merged_bundle/forest_merged", this yields bundle
            // "forest_additive_bundle" and scene "forest_additive".
            bundleId = bundleId.Replace ("_merged", "_additive");
            levelAdditiveId = levelAdditiveId.Replace ("_merged", "_additive");

            bool bundleFound = false;

            yield return StartCoroutine (LoadBundleAsync (bundleId, (result) => {
                // A successful load passes an empty string; if the load succeeds but stores a null
                // bundle, this callback never runs and bundleFound stays false.
                if (!result.Contains ("error")) {
                    bundleFound = true;
                }
            }));

            // When the additive bundle is missing, the base scene stays loaded on its own and cb
            // still runs.
            if (bundleFound) {
                yield return Application.LoadLevelAdditiveAsync (levelAdditiveId);
                UnloadBundle (bundleId, false);
            }

            cb ();

            yield return null;
        }

        public void LoadScene(string sceneName, System.Action cb = null)
        {
            // Temporary assets are dropped before any scene load begins.
            PurgeAssets ();
            StartCoroutine(_LoadScene(sceneName, () => {
                // The additive layer loads only when the active render profile's enviro_detail
                // contains "High"; on either path cb runs once, after the last load finishes.
                if(RenderProfileManager.Instance.ActiveProfile != null && RenderProfileManager.Instance.ActiveProfile.enviro_detail.Contains("High")) {
                    StartCoroutine (_LoadSceneAdditive(sceneName, () => {
                        if(cb != null)
                            cb ();
                    }));
                } else {
                    if(cb != null)
                        cb();
                }
            }));
        }

        public void LoadBundle(string bundle, System.Action<string> cb = null)
        {
            // The result string is passed through; callers receive "error" after a failed load.
            StartCoroutine(LoadBundleAsync(bundle, (string s) => {
                if(cb != null)
                    cb(s);
            }));
        }

        public IEnumerator DownloadPreloadAssetBundles()
        {
            // Must be driven as a coroutine; each download waits for the previous one to finish.
            for (int i = 0; i < preloadList.Count; ++i)
            {
                yield return StartCoroutine(DownloadAssetBundle(preloadList[i]));
            }
        }

        bool IsBundleTaggedforDownload(string bundle)
        {
            return false;
        }

        public IEnumerator DownloadAssetBundle(string bundle)
        {
            // Requests the bundle and then polls once per frame until the download manager reports
            // it complete; without a manager, the method just waits a frame.
            if (_downloadResourceManager)
            {
                _downloadResourceManager.RequestResource(bundle);
                while (!_downloadResourceManager.IsRequestComplete(bundle))
                    yield return null;
            }

            yield return null;
        }

        public IEnumerator LoadBundleAsync(string bundle, System.Action<string> cb = null)
        {
            // Lowercasing here keeps keys consistent for ContainsKey and the later UnloadBundle
            // lookup.
            bundle = bundle.ToLower();

            // A bundle that is already open, or bundles being disabled, counts as immediate
            // success.
            if (!useBundles || assetBundles.ContainsKey(bundle))
            {
                if(cb != null)
                    cb(string.Empty);

                yield break;
            }

            // Build bundle path.
            string bundlePath = GetBundlePath();
            bundlePath += bundle;

            if (IsBundleTaggedforDownload(bundle))
            {
                yield return StartCoroutine(DownloadAssetBundle(bundle));
            
                bundlePath = "res://" + bundle;
            }
            
            // Caching.ready stays false until Unity's cache is initialised, and
            // LoadFromCacheOrDownload needs it.
            while(!Caching.ready)
                yield return null;

            string filePathFromStreamingAssets = Application.streamingAssetsPath + "/Bundles/" + bundle;

            // BuildInfo.CL is passed as the cache version, so the cached copy is reused only while
            // that value matches the one it was stored under.
            using (WWW www = WWW.LoadFromCacheOrDownload(filePathFromStreamingAssets, BELNEZA.BuildInfo.CL)) 
            {
                yield return www;
                // On error, the callback gets "error" and no entry is stored, so a later call
                // tries again.
                if (!string.IsNullOrEmpty(www.error)) {
                    if(cb != null)
                        cb("error");
                    yield break;
                }

                // Two overlapping loads of the same bundle both pass the earlier ContainsKey
                // check before either finishes; only the first to finish is stored.
                if (!assetBundles.ContainsKey(bundle))
                    assetBundles.Add(bundle, www.assetBundle);
            }
            
            // Success is reported only when a non-null bundle was stored; otherwise the caller
            // receives no callback at all.
            if (cb != null && assetBundles[bundle] != null) {
                if(cb != null)
                    cb(string.Empty);
            }
            
            yield return null;
        }

        public void UnloadBundle(string bundle, bool unloadAll = false)
        {
            if (!useBundles)
                return;

            // Check if bundle is loaded.
            if(assetBundles.ContainsKey(bundle))
            {
                // unloadAll false leaves objects already loaded from the bundle alive, while true
                // destroys them as well.
                assetBundles[bundle].Unload(unloadAll);
                assetBundles.Remove(bundle);
            }
            
            // ReleaseRequest runs even when the bundle was not open.
            if (_downloadResourceManager)
            {
                _downloadResourceManager.ReleaseRequest(bundle);
            }
        }

        string GetAssetIdFromBundlePath(string path)
        {
            path = path.ToLower();

            string[] directories = path.Split('/');
            // The loop returns on its first pass, so only the first segment matters;
            // "Forest_Bundle/x" gives "forest", and an empty path gives "".
            for(int i = 0; i < directories.Length; ++i)
            {
                string id = directories[i];

                if (id.Contains("_bundle")) {
                    id = id.Replace ("_bundle", string.Empty);
                }

                return id;
            }

            return string.Empty;
        }

        /// <summary>
        /// Gets the bundle from identifier.
        /// </summary>
        /// <returns>The bundle from identifier.</returns>
        /// <param name="assetId">Asset identifier.</param>
        string GetBundleFromId(string assetId)
        {
            assetId = assetId.ToLower();
            // The first segment containing "_bundle" wins: "ui_bundle/icons/star" gives
            // "ui_bundle". An id with no such segment gives "", and the loaders then route it to
            // Resources.
            string[] directories = assetId.Split('/');
            for(int i = 0; i < directories.Length; ++i)
            {
                string path = directories[i];
                if(path.IndexOf("_bundle", 0, StringComparison.OrdinalIgnoreCase) != -1)
                {
                    return directories[i];
                }
            }
            
            return string.Empty;
        }

        string GetSceneFromId(string assetId)
        {
            string[] result = assetId.Split ('/');
            // Exactly two segments are required: "a_bundle/level1" gives "level1", while "a/b/c"
            // or "level1" gives "".
            if (result.Length != 2)
                return string.Empty;

            return result [1];
        }

        string GetAdditiveSceneFromId(string assetId)
        {
            string[] result = assetId.Split ('/');
            if (result.Length != 2)
                return string.Empty;

            // Like GetSceneFromId, but with "_merged" swapped for "_additive", so
            // "a_bundle/forest_merged" gives "forest_additive".
            string newName = result [1].Replace ("_merged", "_additive");
            return newName;
        }

        IEnumerator LoadAssetAsync(string assetId, System.Action<UnityEngine.Object> loadedCallback, AssetStorage assetState = AssetStorage.PERMANENT, bool unloadBundle = false)
        {
            // Always use lowercase.
            assetId = assetId.ToLower();
            
            // Take time before loading the bundle or asset.
            float loadTime = Time.realtimeSinceStartup;
            
            // Check for bundle.
            string bundleId = GetBundleFromId(assetId);
            // If the bundle is already open, this returns within the frame.
            yield return StartCoroutine(LoadBundleAsync(bundleId));
            
            // Load object.
            UnityEngine.Object returnObject = null;
            
            // Load asset.
            if (!String.IsNullOrEmpty (bundleId))
            {
                // If the bundle failed to open, returnObject stays null, and the callback receives
                // null.
                if (assetBundles.ContainsKey (bundleId))
                {
                    // Check it's loaded already before adding to list.
                    if (loadedAssetList.ContainsKey (assetId))
                    {
                        if (loadedCallback != null)
                        {
                            UnityEngine.Object obj = null;
                            AssetInfo ai = loadedAssetList [assetId];
                            if (ai != null)
                                obj = ai.obj;
                            loadedCallback (obj);
                        }

                        // Leaving early here also skips the unloadBundle step.
                        yield break;
                    }

                    // Assets are addressed by their project path inside the bundle:
                    // "ui_bundle/star.png" is looked up as "assets/bundles/ui_bundle/star.png".
                    string finalAssetId = "assets/bundles/" + assetId;
                    AssetBundleRequest abrequest = assetBundles [bundleId].LoadAssetAsync (finalAssetId);
                    yield return abrequest;

                    returnObject = abrequest.asset;
                }
            }
            else
            {
                ResourceRequest rr = Resources.LoadAsync (assetId);
                yield return rr;

                returnObject = rr.asset;
            }
            
            // Save local reference.
            if(returnObject != null && !loadedAssetList.ContainsKey(assetId))
            {
                RegisterAsset(assetState, returnObject, assetId);
            }
            
            // Execute callback.
            if (loadedCallback != null) {
                loadedCallback (returnObject);
            }
            
            // End bundle refcount.
            if(unloadBundle)
            {
                // This uses the default unloadAll false, so the object just handed to the callback
                // survives the unload.
                UnloadBundle(bundleId);
            }
        }

        public void LoadAllAssetsFromBundle(string bundleId, AssetStorage assetState = AssetStorage.PERMANENT)
        {
            if (!useBundles)
                return;

            bundleId = bundleId.ToLower();

            // A non-empty err (a failed bundle load) leaves the asset table unchanged.
            System.Action<string> assetBundleLoaded = (string err) => {
                if(!string.IsNullOrEmpty(err))
                    return;
                
                UnityEngine.Object[] returnObjects = assetBundles[bundleId].LoadAllAssets();
                for(int i = 0; i < returnObjects.Length; ++i)
                {
                    if (!loadedAssetList.ContainsKey (returnObjects[i].name))
                    {
                        // Objects are keyed by their name rather than their path, and the name is
                        // not lowercased, so GetLoadedAsset finds only those whose names are
                        // already lowercase; for duplicate names, the first one registered wins.
                        RegisterAsset(assetState, returnObjects[i], returnObjects[i].name);
                    }
                }
            };
            
            if (!assetBundles.ContainsKey(bundleId))
            {
                LoadBundle (bundleId, assetBundleLoaded);
            }
            else {
                assetBundleLoaded (string.Empty);
            }
        }


        IEnumerator _LoadStreamingAssetAsync(string assetId, System.Action<UnityEngine.Object> loadedCallback)
        {
            string filePath = Path.Combine(Application.streamingAssetsPath, assetId);
            
            WWW w =  new WWW("file://" + filePath); 
            yield return w;
            
            if (w.bytes.Length > 0) {
                
                AudioClip clip = null;
                if (assetId.EndsWith (".mp3"))
                    clip = w.GetAudioClip (false,true, AudioType.MPEG);
                if (assetId.EndsWith (".aif"))
                    clip = w.GetAudioClip (false,true, AudioType.AIFF);
                if (assetId.EndsWith (".wav"))
                    clip = w.GetAudioClip (false,true, AudioType.WAV);
                
                clip.name = assetId;
                
                loadedCallback (clip);
                w.Dispose ();
                
                yield break;
            }
            
            loadedCallback (null);
            w.Dispose ();
        }

        public void LoadStreamingAsset(string assetId, System.Action<UnityEngine.Object> loadedCallback)
        {
            // Goes through LoadAssetAsync, so the id resolves to a bundle or Resources path like
            // any asset and is stored permanently.
            StartCoroutine (LoadAssetAsync (assetId, loadedCallback, AssetStorage.PERMANENT, false));
        }

        public void LoadAsset(string assetId, System.Action<UnityEngine.Object> loadedCallback, AssetStorage assetState = AssetStorage.PERMANENT, bool unloadBundle = false)
        {
            AssetInfo ai = GetLoadedAsset (assetId.ToLower ());
            // A hit calls back synchronously within this call, and a miss calls back on a later
            // frame, so callers must handle both timings.
            if (ai != null && ai.obj != null) {
                if(loadedCallback != null)
                    loadedCallback (ai.obj);
                return;
            }
            StartCoroutine(LoadAssetAsync(assetId, loadedCallback, assetState, unloadBundle));
        }

        /// <summary>
        /// Loads an asset.
        /// </summary>
        /// <returns>The asset or null if it cannot be loaded.</returns>
        /// <param name="assetId">Asset path.</param>
        public UnityEngine.Object LoadAsset(string assetId, AssetStorage assetState = AssetStorage.PERMANENT) 
        {
            // Always use lowercase.
            assetId = assetId.ToLower();
            
            // Take time before loading the bundle or asset.
            float loadTime = Time.realtimeSinceStartup;
            
            // Load object.
            UnityEngine.Object returnObject = null;
            
            // Check for bundle.
            string bundleId = GetBundleFromId(assetId);
            
            // Load asset.
            if(!String.IsNullOrEmpty(bundleId))
            {
                // Unlike the async path, this never opens a bundle: if the bundle is not already
                // open, the result is null.
                if(assetBundles.ContainsKey(bundleId))
                {
                    // Check it's loaded already before adding to list.
                    if(loadedAssetList.ContainsKey(assetId))
                    {
                        returnObject = loadedAssetList[assetId].obj;
                    }
                    else
                    {
                        returnObject = assetBundles[bundleId].LoadAsset ("assets/bundles/" + assetId);
                    }
                }
            }
            else
            {
                // This branch is used when no path segment contains "_bundle".
                returnObject = Resources.Load(assetId);
            }
            
            // Save local reference.
            if(returnObject != null && !loadedAssetList.ContainsKey(assetId))
            {
                RegisterAsset(assetState, returnObject, assetId);
            }
            
            return returnObject;
        }

        void RegisterAsset(AssetStorage assetState, UnityEngine.Object returnObject, string assetId)
        {
            // CUSTOM and unknown values store nothing, so later loads of that id fetch the object
            // again instead of reusing it.
            switch(assetState)
            {
            case AssetStorage.PERMANENT:
            {
                AssetInfo ai = new AssetInfo();
                ai.obj = returnObject;
                ai.temporary = false;
                loadedAssetList.Add(assetId, ai);
            }
                break;
            case AssetStorage.TEMPORARY:
            {
                AssetInfo ai = new AssetInfo();
                ai.obj = returnObject;
                ai.temporary = true;
                loadedAssetList.Add(assetId, ai);
            }
                break;
            case AssetStorage.CUSTOM:
            default:
                break;
            }
        }

        /// <summary>
        /// Purges assets.
        /// </summary>
        public void PurgeAssets()
        {
            // Create local copy of keys.
            List<string> assetKeys = new List<string>();
            // Keys are collected first, because removing entries while enumerating the
            // dictionary's keys throws.
            foreach (var item in loadedAssetList.Keys)
            {
                if(loadedAssetList[item].temporary)
                {
                    assetKeys.Add(item);
                }
            }
            
            // Unload assets.
            for(int i = 0; i < assetKeys.Count; ++i)
            {
                string key = assetKeys[i];
                // Only the table entry is dropped; no Unity unload call is made here.
                loadedAssetList[key] = null;
                loadedAssetList.Remove(key);
            }
        }

        public void UnloadAsset(string assetId)
        {
            assetId = assetId.ToLower();

            // This removes an entry whatever its storage mode, and it is the only call that drops
            // PERMANENT entries.
            if(loadedAssetList.ContainsKey(assetId))
            {
                loadedAssetList[assetId] = null;
                loadedAssetList.Remove(assetId);
            }
        }

        public enum AssetStorage
        {
            PERMANENT = 0,   // Asset will not get unloaded, unless forced via UnloadAsset.
            TEMPORARY,       // Asset will unload on PurgeAssets.
            CUSTOM,          // Calling function will handle the asset refcount.
        }

        public class AssetInfo
        {
            public UnityEngine.Object obj;      // A Unity resource/object (mesh, texture, material, audio, etc).
            /// <summary>
            /// True marks entries that PurgeAssets removes.
            /// </summary>
            public bool temporary;
        }
        #endregion
    }
}

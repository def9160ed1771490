/*
 * Queues asset bundle load requests and merges repeat requests for the same path into one load.
 * Update runs the queue, with at most ten loads at once and never two whose bundle paths overlap.
 * Initialize must run first: it needs a non-empty url, attaches the LoadAssetBundles loader, wires
 * the loader's request start, end and progress hooks to a progress bar, clears both queues and
 * loads the manifest. Each Start method wraps the loader's enumerator and the caller's callbacks
 * in a LoadCoroutine subclass, and WrapCoroutine runs it, offering a retry through an error popup
 * when it fails. DownloadCheck sorts a version list into cached and out-of-date bundles by
 * manifest hash, and StartLoadAssetBundles downloads the out-of-date ones as one batch.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Delta.Core.Utility;
using Delta.Network.Container;
using Delta.Ui;
using Delta.Ui.Common;
using Delta.Ui.Common.Loading;

namespace Delta.Core.Asset_Bundle
{
    public class AssetBundleManager : SingletonMonoBehaviour<AssetBundleManager>
    {
        /// <summary>
        /// Set by Initialize; every load, clear and size call goes through it, so those calls need
        /// Initialize to have run first.
        /// </summary>
        private LoadAssetBundles loader;

        /// <summary>
        /// Chosen once in Initialize and passed to every loader call.
        /// </summary>
        private AssetBundlePlatformType platformType;

        public delegate void AsyncAssetLoaded<T>(T asset) where T : class;

        public delegate void AssetBundleLoaded(Dictionary<string, object> assetdict);

        public delegate void AssetBundleInitializeFinished(bool succeed);

        public delegate void AssetBundlePackageLoaded(Dictionary<string, object> assetdict);

        public enum AssetBundleLoadState
        {
            Ready,
            Loading
        }

        /// <summary>
        /// Set only by RunCoroutine from the waiting queue alone, so it reads Ready while loads
        /// already started may still be running.
        /// </summary>
        public AssetBundleLoadState LoadState;

        /// <summary>
        /// Cap on entries in runningCoroutines; RunCoroutine starts no more once it is reached.
        /// </summary>
        private const int CONCURRENT_COROUTINES = 10;

        /// <summary>
        /// Filled by DownloadCheck and read by GetNeedUpdateVersionsCount,
        /// GetNeedUpdateVersionsSize and StartLoadAssetBundles, which need DownloadCheck to have
        /// run first.
        /// </summary>
        private List<CheckDownloadContainer.AssetBundleVersionInfo> needUpdateVersions;
        private List<CheckDownloadContainer.AssetBundleVersionInfo> existVersions;

        /// <summary>
        /// Backed by a static field, so the value is shared across instances and outlives any one
        /// of them.
        /// </summary>
        public string URL
        {
            get { return url; }
            set { url = value; }
        }

        /// <summary>
        /// Appended directly to url with no separator, so url "root/" gives
        /// "root/asset_bundle/download".
        /// </summary>
        private readonly string downloadDir = "asset_bundle/download";

        /// <summary>
        /// When true, the manifest and bundles go through the loader overloads that take no url;
        /// otherwise url + downloadDir is passed.
        /// </summary>
        public bool loadFromStreamingAssets { get; set; }

        private static string url = "";

        /// <summary>
        /// Requests queued by the Start methods and not yet started; RunCoroutine moves them to
        /// runningCoroutines, and WrapCoroutine removes them from there when done.
        /// </summary>
        private List<LoadCoroutine> waitingCoroutines = new List<LoadCoroutine>();
        private List<LoadCoroutine> runningCoroutines = new List<LoadCoroutine>();

        protected override void Awake()
        {
            base.Awake();
            DontDestroyOnLoad(gameObject);
        }

        /// <summary>
        /// Asks AssetBundleCache to unload its bundles, passing false, when the manager is
        /// destroyed.
        /// </summary>
        private void OnDestroy()
        {
            AssetBundleCache.AllUnload(false);
        }

        /// <summary>
        /// Searches waiting first, then running, for an exact bundlePath match, so a repeat request
        /// joins a load that is still queued or in progress; finished loads are in neither list.
        /// </summary>
        private LoadCoroutine GetLoadCoroutine(string bundlePath)
        {
            foreach (var coroutine in waitingCoroutines) {
                if (coroutine.bundlePath == bundlePath) {
                    return coroutine;
                }
            }
            foreach (var coroutine in runningCoroutines) {
                if (coroutine.bundlePath == bundlePath) {
                    return coroutine;
                }
            }
            return null;
        }

        /// <summary>
        /// Reports false without touching the queues when url is empty, and false after the
        /// manifest load if the loader still has no manifest.
        /// </summary>
        public IEnumerator Initialize(AssetBundleInitializeFinished onFinished)
        {
            if (string.IsNullOrEmpty(url)) {
                Debug.LogError("Failed to get AssetBundle url.");
                onFinished(false);
                yield break;
            }

            loader = gameObject.GetComponent<LoadAssetBundles>();
            if (loader == null) loader = gameObject.AddComponent<LoadAssetBundles>();
            platformType = GetPlatformType();
            ProgressUiInitialize();
            // StartLoadAssetBundles later adds to and removes from EndWebRequestAssetBundle, and a
            // cancelled retry resets it to Close alone.
            loader.StartWebRequestAssetBundle = Open;
            loader.EndWebRequestAssetBundle = Close;
            loader.WebRequestAssetBundleDownloadProgress = SetProgress;

            // Drops requests left from an earlier initialization before the manifest load.
            waitingCoroutines.Clear();
            runningCoroutines.Clear();

            yield return LoadManifest();

            if (loader.Manifest == null) {
                onFinished(false);
                yield break;
            }

            Debug.Log("AssetBundleManager initialized. url : " + url);
            onFinished(true);
        }

        public IEnumerator LoadManifest()
        {
            // The local overload is called without waiting on it, while the download overload runs
            // as a coroutine that this one waits on.
            if (loadFromStreamingAssets) {
                loader.LoadAssetBundleManifest(platformType);
            } else {
                yield return StartCoroutine(loader.LoadAssetBundleManifest(url + downloadDir, platformType));
            }
        }

        /// <summary>
        /// A request only joins an existing load that is a SingleLoadCoroutine of the same T; any
        /// other match on the same path leads to a second request being queued. The load starts on
        /// a later Update, not here.
        /// </summary>
        public void StartLoadAssetBundle<T>(string assetPath, AsyncAssetLoaded<T> callback, bool isImmediatelyUnload = true, bool unloadAllLoadedObjects = false) where T : class
        {
            var loadCoroutine = GetLoadCoroutine(assetPath) as SingleLoadCoroutine<T>;
            if (loadCoroutine != null) {
                loadCoroutine.AddCallback(callback);
                return;
            }
            loadCoroutine = new SingleLoadCoroutine<T>(assetPath, callback);
            // The enumerator is created now but runs only once RunCoroutine hands it to
            // WrapCoroutine; OnLoaded stores the response and hands the asset to every joined
            // callback.
            loadCoroutine.coroutine = loadFromStreamingAssets
                ? loader.LoadAssetBundleCoroutine<T>(assetPath, platformType,
                loadCoroutine.OnLoaded, isImmediatelyUnload, unloadAllLoadedObjects)
                : loader.LoadAssetBundleCoroutine<T>(url + downloadDir, assetPath, platformType,
                loadCoroutine.OnLoaded, isImmediatelyUnload, unloadAllLoadedObjects);

            waitingCoroutines.Add(loadCoroutine);
        }

        /// <summary>
        /// Same merging as the single-asset overload, joining only an existing LoadPackageCoroutine
        /// for this assetPath.
        /// </summary>
        public void StartLoadAssetBundlePackage(string assetPath, AssetBundlePackageLoaded callback, bool isImmediatelyUnload = true, bool unloadAllLoadedObjects = false)
        {
            var loadCoroutine = GetLoadCoroutine(assetPath) as LoadPackageCoroutine;
            if (loadCoroutine != null) {
                loadCoroutine.AddCallback(callback);
                return;
            }
            loadCoroutine = new LoadPackageCoroutine(assetPath, callback);
            loadCoroutine.coroutine = loadFromStreamingAssets
                ? loader.LoadAssetBundlePackageCoroutine(assetPath, platformType,
                loadCoroutine.OnLoaded, isImmediatelyUnload, unloadAllLoadedObjects)
                : loader.LoadAssetBundlePackageCoroutine(url + downloadDir, assetPath, platformType,
                loadCoroutine.OnLoaded, isImmediatelyUnload, unloadAllLoadedObjects);

            waitingCoroutines.Add(loadCoroutine);
        }

        public void StartLoadAssetBundle(string[] assetPaths, AssetBundleLoaded callback, bool isImmediatelyUnload = true, bool unloadAllLoadedObjects = false)
        {
            // The key is the paths joined by commas, so {"a","b"} becomes "a,b"; only the same
            // paths in the same order join an existing load, while CheckAnyLoadCoroutine splits
            // the key again to find overlaps.
            var bundlePath = string.Join(",", assetPaths);
            var loadCoroutine = GetLoadCoroutine(bundlePath) as MultiLoadCoroutine;
            if (loadCoroutine != null) {
                loadCoroutine.AddCallback(callback);
                return;
            }
            loadCoroutine = new MultiLoadCoroutine(bundlePath, callback);
            loadCoroutine.coroutine = loadFromStreamingAssets
                ? loader.LoadAssetBundleCoroutine(assetPaths, platformType,
                loadCoroutine.OnLoaded, isImmediatelyUnload, unloadAllLoadedObjects)
                : loader.LoadAssetBundleCoroutine(url + downloadDir, assetPaths, platformType,
                loadCoroutine.OnLoaded, isImmediatelyUnload, unloadAllLoadedObjects);

            waitingCoroutines.Add(loadCoroutine);
        }

        public void ClearAllAssetBundleCaches()
        {
            // Clears Unity's whole download cache, not only the bundles this manager loaded.
            Caching.ClearCache();
        }

        public void ClearAllCachedAssetBundle(string assetPath)
        {
            loader.ClearAllCachedAssetBundle(assetPath);
        }

        public void ClearOtherCachedAssetBundle(string assetPath)
        {
            loader.ClaerOtherCachedAssetBundles(assetPath);
        }

        /// <summary>
        /// Uses url + downloadDir regardless of loadFromStreamingAssets; the handler gets the
        /// result from the loader coroutine.
        /// </summary>
        public void GetDownloadFilesSize(string[] assetPaths, LoadAssetBundles.AssetBundleDownloadFileSize handler){
            StartCoroutine(loader.GetDownloadFileSize(url + downloadDir, assetPaths, platformType, handler));
        }

        public int GetNeedUpdateVersionsCount()
        {
            return needUpdateVersions.Count;
        }

        /// <summary>
        /// Sums the size of each out-of-date entry, so sizes 100 and 250 give 350; the int sum
        /// wraps past int.MaxValue.
        /// </summary>
        public int GetNeedUpdateVersionsSize()
        {
            var totalVersions = 0;
            foreach (var version in needUpdateVersions)
            {
                totalVersions += version.size;
            }
            return totalVersions;
        }

        /// <summary>
        /// Returns false only when no manifest is loaded; otherwise it rebuilds both lists from
        /// scratch and returns true.
        /// </summary>
        public bool DownloadCheck(CheckDownloadContainer.AssetBundleVersionInfo[] startAssetBundleList)
        {
            if (null == loader.Manifest)
            {
                Debug.LogError("Not DownLoad AssetBundleManifest");
                return false;
            }

            needUpdateVersions = new List<CheckDownloadContainer.AssetBundleVersionInfo>();
            existVersions = new List<CheckDownloadContainer.AssetBundleVersionInfo>();

            var hash = new Hash128();
            var caches = new List<Hash128>();

            foreach (var info in startAssetBundleList)
            {
                // Entries with size 0 go into neither list.
                if(info.size == 0)
                    continue;
                
                hash = loader.Manifest.GetAssetBundleHash(info.name);

                // An entry whose manifest hash has a hash code of 0 is also skipped and counted in
                // neither list.
                if (hash.GetHashCode() == 0)
                {
                    continue;
                }

                // A bundle counts as present only if a cached version equals the manifest hash, so
                // an older cached copy still needs an update.
                Caching.GetCachedVersions(info.name, caches);

                if (caches.Contains(hash))
                {
                    existVersions.Add(info);
                }
                else
                {
                    needUpdateVersions.Add(info);
                }
            }
            return true;
        }

        /// <summary>
        /// Returns silently without a loader. When nothing needs updating, it calls allSuccess at
        /// once; otherwise every out-of-date bundle is loaded in one multi-bundle request.
        /// </summary>
        public void StartLoadAssetBundles(System.Action allSuccess = null, System.Action onesSuccess = null)
        {
            if (null == loader)
                return;

            if (needUpdateVersions.Count == 0)
            {
                if (null != allSuccess)
                    allSuccess();

                return;
            }

            // onesSuccess fires on every finished web request until the whole batch completes or
            // is cancelled, which removes it.
            loader.EndWebRequestAssetBundle += onesSuccess;

            var assetBundleList = new List<string>();
            foreach (var info in needUpdateVersions)
            {
                assetBundleList.Add(info.name);
            }

            // Runs only when the load delivers a non-null dictionary; on cancel WrapCoroutine
            // stops the load instead, and its event reset detaches onesSuccess.
            StartLoadAssetBundle(assetBundleList.ToArray(), dic =>
            {
                if (null != allSuccess)
                    allSuccess();
              
                Close();

                loader.EndWebRequestAssetBundle -= onesSuccess;
            }, true);
        }

        /// <summary>
        /// Returns Windows on every build, so every manifest and bundle request uses that platform
        /// type.
        /// </summary>
        public AssetBundlePlatformType GetPlatformType()
        {
            return AssetBundlePlatformType.Windows;
        }

        /// <summary>
        /// Queued requests wait until url is set.
        /// </summary>
        void Update()
        {
            if (!string.IsNullOrEmpty(url))
            {
                RunCoroutine();   
            }
        }

        /// <summary>
        /// Runs one request and reads its response after each attempt. On error it shows an
        /// ErrorPopup and waits until it closes. Choosing cancel sets isRetry to false and tears
        /// down all queued and running loads; otherwise, after one second, the same enumerator goes
        /// to StartCoroutine again.
        /// </summary>
        private IEnumerator WrapCoroutine(LoadCoroutine runningCoroutine)
        {
            var isRetry = true;
            do {
                yield return StartCoroutine(runningCoroutine.coroutine);

                // Nullable Value throws if the attempt ended without OnLoaded setting response.
                var response = runningCoroutine.response.Value;
                isRetry = response.IsError();
                if (isRetry) {
                    string header = "ERROR";
                    var pop = ErrorPopup.Create(header, response.error);
                    pop.CancelOrRetryButtonSetting((ui) =>
                    {
                        isRetry = false;
                    }, null);
                    while (pop != null) {
                        yield return null;
                    }
                    if (!isRetry) {
                        // 失敗済みのコルーチンも含めて、まとめて破棄する
                        waitingCoroutines.Clear();
                        foreach (var coroutine in runningCoroutines) {
                            StopCoroutine(coroutine.coroutine);
                        }
                        runningCoroutines.Clear();
                        // Resetting the event to Close alone drops any onesSuccess handler that
                        // StartLoadAssetBundles added.
                        loader.EndWebRequestAssetBundle = Close;
                        break;
                    }
                    yield return new WaitForSeconds(1f);
                }
            } while (isRetry);

            // Reached after success and after cancel; on cancel the list is already empty.
            runningCoroutines.Remove(runningCoroutine);
        }

        /// <summary>
        /// Called every Update. Moves waiting requests to running in queue order until ten are
        /// running. A request that shares a bundle path with a running one is skipped, so the same
        /// bundle is never loaded twice at once; skipped requests stay queued for a later frame.
        /// </summary>
        private void RunCoroutine()
        {
            if (waitingCoroutines.Count == 0) {
                LoadState = AssetBundleLoadState.Ready;
                return;
            }
            LoadState = AssetBundleLoadState.Loading;

            for (var i = 0; i < waitingCoroutines.Count; i++) {
                if (runningCoroutines.Count >= CONCURRENT_COROUTINES) {
                    break;
                }
                if (!runningCoroutines.Any(e => CheckAnyLoadCoroutine(e, waitingCoroutines[i]))) {
                    runningCoroutines.Add(waitingCoroutines[i]);
                    var coroutine = runningCoroutines.Find(e => e.bundlePath == waitingCoroutines[i].bundlePath);
                    StartCoroutine(WrapCoroutine(coroutine));
                    waitingCoroutines.Remove(waitingCoroutines.Find(e => e.bundlePath == coroutine.bundlePath));
                }
            }
        }

        /// <summary>
        /// Shared state of a queued request: the loader enumerator, the key used to match and merge
        /// requests, and the response that OnLoaded stores for WrapCoroutine.
        /// </summary>
        private class LoadCoroutine
        {
            public IEnumerator coroutine;
            public string bundlePath;
            public LoadAssetBundles.ResponseInfo? response;
        }

        private class SingleLoadCoroutine<T> : LoadCoroutine where T : class
        {
            private List<AsyncAssetLoaded<T>> callbacks = new List<AsyncAssetLoaded<T>>();

            public SingleLoadCoroutine(string bundlePath, AsyncAssetLoaded<T> callback)
            {
                this.bundlePath = bundlePath;
                callbacks.Add(callback);
            }

            public void AddCallback(AsyncAssetLoaded<T> callback)
            {
                callbacks.Add(callback);
            }

            /// <summary>
            /// Stores the response first so WrapCoroutine can read it. With a non-null asset, each
            /// callback raises the reference count of each returned bundle once before getting the
            /// asset, so three joined callbacks add three references per bundle. A null asset keeps
            /// the callbacks for a retry.
            /// </summary>
            public void OnLoaded(LoadAssetBundles.ResponseInfo response, T asset, List<AssetBundle> assetBundles)
            {
                this.response = response;
                if (asset != null) {
                    foreach (var callback in callbacks) {
                        foreach (var assetBundle in assetBundles) {
                            if (assetBundle != null) {
                                AssetBundleCache.AddReferencedCount(assetBundle.name);
                            }
                        }
                        callback?.Invoke(asset);
                    }
                    callbacks.Clear();
                }
            }
        }

        /// <summary>
        /// Works like SingleLoadCoroutine but delivers a dictionary; bundlePath holds the
        /// comma-joined key.
        /// </summary>
        private class MultiLoadCoroutine : LoadCoroutine
        {
            private List<AssetBundleLoaded> callbacks = new List<AssetBundleLoaded>();

            public MultiLoadCoroutine(string bundlePath, AssetBundleLoaded callback)
            {
                this.bundlePath = bundlePath;
                callbacks.Add(callback);
            }

            public void AddCallback(AssetBundleLoaded callback)
            {
                callbacks.Add(callback);
            }

            public void OnLoaded(LoadAssetBundles.ResponseInfo response, Dictionary<string, object> assetdict, List<AssetBundle> assetBundles)
            {
                this.response = response;
                if (assetdict != null) {
                    foreach (var callback in callbacks) {
                        foreach (var assetBundle in assetBundles) {
                            if (assetBundle != null) {
                                AssetBundleCache.AddReferencedCount(assetBundle.name);
                            }
                        }
                        callback?.Invoke(assetdict);
                    }
                    callbacks.Clear();
                }
            }
        }

        /// <summary>
        /// Works like MultiLoadCoroutine for package loads, keyed on a single assetPath.
        /// </summary>
        private class LoadPackageCoroutine : LoadCoroutine
        {
            private List<AssetBundlePackageLoaded> callbacks = new List<AssetBundlePackageLoaded>();

            public LoadPackageCoroutine(string bundlePath, AssetBundlePackageLoaded callback)
            {
                this.bundlePath = bundlePath;
                callbacks.Add(callback);
            }

            public void AddCallback(AssetBundlePackageLoaded callback)
            {
                callbacks.Add(callback);
            }

            public void OnLoaded(LoadAssetBundles.ResponseInfo response, Dictionary<string, object> assetdict, List<AssetBundle> assetBundles)
            {
                this.response = response;
                if (assetdict != null) {
                    foreach (var callback in callbacks) {
                        foreach (var assetBundle in assetBundles) {
                            if (assetBundle != null) {
                                AssetBundleCache.AddReferencedCount(assetBundle.name);
                            }
                        }
                        callback?.Invoke(assetdict);
                    }
                    callbacks.Clear();
                }
            }
        }

        /// <summary>
        /// Tells whether two requests touch a common bundle. Multi-bundle keys are split on commas
        /// and compared part by part, so "a,b" and "b" overlap while "a,b" and "c" do not. Two
        /// requests that are not multi-bundle overlap only when their paths are equal.
        /// </summary>
        private bool CheckAnyLoadCoroutine(LoadCoroutine self, LoadCoroutine other)
        {
            if (self is MultiLoadCoroutine && other is MultiLoadCoroutine) {
                var bundlePaths = self.bundlePath.Split(',');
                var otherBundlePaths = other.bundlePath.Split(',');
                foreach (var bundlePath in bundlePaths) {
                    foreach (var otherBundlePath in otherBundlePaths) {
                        if (bundlePath == otherBundlePath) {
                            return true;
                        }
                    }
                }
                return false;
            }
            if (self is MultiLoadCoroutine) {
                var bundlePaths = self.bundlePath.Split(',');
                foreach (var bundlePath in bundlePaths) {
                    if (bundlePath == other.bundlePath) {
                        return true;
                    }
                }
                return false;
            }
            if (other is MultiLoadCoroutine) {
                var otherBundlePaths = other.bundlePath.Split(',');
                foreach (var otherBundlePath in otherBundlePaths) {
                    if (otherBundlePath == self.bundlePath) {
                        return true;
                    }
                }
                return false;
            }
            return self.bundlePath == other.bundlePath;
        }

        /// <summary>
        /// Creates the progress bar once from Resources as a child of this object, reuses it on
        /// later Initialize calls, and starts it hidden.
        /// </summary>
        private void ProgressUiInitialize()
        {
            if (!progressBar) {
                var uiPrefab = Instantiate(Resources.Load("Prefab/Menu/_Main/NewProgressBar") as GameObject);
                uiPrefab.transform.parent = transform;
                progressBar = uiPrefab.GetComponent<ProgressBar>();
            }

            Close();
        }

        /// <summary>
        /// Leaves the bar hidden while a LoadManager instance is in its Load state; otherwise
        /// resets the bar to 0% and opens it.
        /// </summary>
        private void Open()
        {
            if (SingletonMonoBehaviour<LoadManager>.HasInstance && SingletonMonoBehaviour<LoadManager>.Instance.loadState == LoadManager.LoadState.Load)
                return;

            progressBar.SetProgress(0f);
            progressBar.SetProgressText("0%");
            progressBar.Open();

        }

        private void Close()
        {
            progressBar.Close();
        }

        private ProgressBar progressBar;

        /// <summary>
        /// Treats progress as a fraction, and the text truncates, so 0.456 shows 45%.
        /// </summary>
        private void SetProgress(float progress)
        {
            progressBar.SetProgress(progress);
            progressBar.SetProgressText(((int) (progress * 100f)) + "%");
        }
    }

}

/*
 * Loads AssetBundles either from StreamingAssets, when baseUrl is null, or from a server, together
 * with the dependencies listed in the manifest. Each bundle is registered in the shared
 * AssetBundleCache so later requests skip it. The manifest has to be loaded first through a
 * LoadAssetBundleManifest overload; without it no dependencies are resolved and server downloads
 * get no manifest hash. Every public loading coroutine wraps LoadRoutine in a Restartable and
 * differs only in how it picks assets from the loaded bundles before calling onLoaded.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

namespace Delta.Core.Asset_Bundle
{
    /// <summary>
    /// アセットバンドルの読み込み。サーバー(baseUrl/環境名/バンドル名、マニフェストのハッシュでキャッシュ)
    /// か StreamingAssets(環境名/バンドル名)から、依存するバンドルも合わせて読み、AssetBundleCache に持つ。
    /// 読み込みのコルーチンは終わった後にもう一度回すと最初からやり直す
    /// </summary>
    public class LoadAssetBundles : MonoBehaviour
    {
        /// <summary>読み込みの結果。error が空なら成功</summary>
        public struct ResponseInfo
        {
            public string error;

            public bool IsError()
            {
                return !string.IsNullOrEmpty(error);
            }
        }

        /// <summary>
        /// Receives the byte total computed by GetDownloadFileSize.
        /// </summary>
        public delegate void AssetBundleDownloadFileSize(long size);

        /// <summary>サーバーからの読み込みを始めるとき</summary>
        public Action StartWebRequestAssetBundle;

        /// <summary>サーバーからの読み込みが 1 つ終わったとき</summary>
        public Action EndWebRequestAssetBundle;

        /// <summary>サーバーからの読み込みの進み(0〜1)</summary>
        public Action<float> WebRequestAssetBundleDownloadProgress;

        /// <summary>
        /// Null until a LoadAssetBundleManifest overload succeeds; LoadRoutine and
        /// ClaerOtherCachedAssetBundles read it.
        /// </summary>
        public AssetBundleManifest Manifest { get; private set; }

        private const string ManifestAssetName = "AssetBundleManifest";

        /// <summary>
        /// StreamingAssets からマニフェストを読む
        /// </summary>
        public void LoadAssetBundleManifest(AssetBundlePlatformType platformType)
        {
            var platformName = platformType.ToString();
            // For Windows this reads StreamingAssets/Windows/Windows: the manifest bundle has the
            // platform's name and sits inside the platform's folder.
            var manifestBundle = AssetBundle.LoadFromFile(Path.Combine(Application.streamingAssetsPath, platformName, platformName));
            if (manifestBundle == null)
            {
                Debug.LogError("Failed to load AssetBundleManifest from StreamingAssets.");
                return;
            }
            Manifest = manifestBundle.LoadAsset<AssetBundleManifest>(ManifestAssetName);
            // Unload(false) frees the bundle but keeps the manifest object that was already loaded
            // from it usable.
            manifestBundle.Unload(false);
        }

        /// <summary>
        /// サーバーからマニフェストを読む
        /// </summary>
        public IEnumerator LoadAssetBundleManifest(string baseUrl, AssetBundlePlatformType platformType)
        {
            var platformName = platformType.ToString();
            // Uses the same layout as the local path, baseUrl/Windows/Windows for Windows, and is
            // requested with no version hash.
            using (var request = UnityWebRequestAssetBundle.GetAssetBundle(baseUrl + "/" + platformName + "/" + platformName))
            {
                yield return request.SendWebRequest();
                // On failure Manifest keeps its previous value, which may be null.
                if (request.isNetworkError || request.isHttpError)
                {
                    Debug.LogError("Failed to load AssetBundleManifest : " + request.error);
                    yield break;
                }
                var manifestBundle = DownloadHandlerAssetBundle.GetContent(request);
                if (manifestBundle == null)
                {
                    yield break;
                }
                Manifest = manifestBundle.LoadAsset<AssetBundleManifest>(ManifestAssetName);
                manifestBundle.Unload(false);
            }
        }

        /// <summary>
        /// A null baseUrl makes LoadRoutine read from StreamingAssets instead of the server.
        /// </summary>
        public IEnumerator LoadAssetBundleCoroutine<T>(string assetPath, AssetBundlePlatformType platformType,
            Action<ResponseInfo, T, List<AssetBundle>> onLoaded, bool isImmediatelyUnload, bool unloadAllLoadedObjects) where T : class
        {
            return LoadAssetBundleCoroutine(null, assetPath, platformType, onLoaded, isImmediatelyUnload, unloadAllLoadedObjects);
        }

        /// <summary>
        /// 1 つのバンドルから、パスの最後の名前のアセット(なければ型の合う最初のアセット)を読む
        /// </summary>
        public IEnumerator LoadAssetBundleCoroutine<T>(string baseUrl, string assetPath, AssetBundlePlatformType platformType,
            Action<ResponseInfo, T, List<AssetBundle>> onLoaded, bool isImmediatelyUnload, bool unloadAllLoadedObjects) where T : class
        {
            // On success bundles[0] is the requested bundle, and the cast yields null if the found
            // asset is not a T. On error, both the asset and the bundle list passed to onLoaded
            // are null.
            return new Restartable(() => LoadRoutine(baseUrl, new[] { assetPath }, platformType, isImmediatelyUnload, unloadAllLoadedObjects,
                (response, bundles) => onLoaded?.Invoke(response, response.IsError() ? null : MainAsset(bundles[0], assetPath, typeof(T)) as T, bundles)));
        }

        public IEnumerator LoadAssetBundlePackageCoroutine(string assetPath, AssetBundlePlatformType platformType,
            Action<ResponseInfo, Dictionary<string, object>, List<AssetBundle>> onLoaded, bool isImmediatelyUnload, bool unloadAllLoadedObjects)
        {
            return LoadAssetBundlePackageCoroutine(null, assetPath, platformType, onLoaded, isImmediatelyUnload, unloadAllLoadedObjects);
        }

        /// <summary>
        /// 1 つのバンドルのすべてのアセットを、アセット名をキーにして読む
        /// </summary>
        public IEnumerator LoadAssetBundlePackageCoroutine(string baseUrl, string assetPath, AssetBundlePlatformType platformType,
            Action<ResponseInfo, Dictionary<string, object>, List<AssetBundle>> onLoaded, bool isImmediatelyUnload, bool unloadAllLoadedObjects)
        {
            return new Restartable(() => LoadRoutine(baseUrl, new[] { assetPath }, platformType, isImmediatelyUnload, unloadAllLoadedObjects,
                (response, bundles) =>
                {
                    Dictionary<string, object> assetdict = null;
                    if (!response.IsError())
                    {
                        assetdict = new Dictionary<string, object>();
                        // Keys are the names that GetAllAssetNames returns for the bundle, not the
                        // asset path passed in.
                        foreach (var name in bundles[0].GetAllAssetNames())
                        {
                            assetdict[name] = bundles[0].LoadAsset(name);
                        }
                    }
                    onLoaded?.Invoke(response, assetdict, bundles);
                }));
        }

        public IEnumerator LoadAssetBundleCoroutine(string[] assetPaths, AssetBundlePlatformType platformType,
            Action<ResponseInfo, Dictionary<string, object>, List<AssetBundle>> onLoaded, bool isImmediatelyUnload, bool unloadAllLoadedObjects)
        {
            return LoadAssetBundleCoroutine(null, assetPaths, platformType, onLoaded, isImmediatelyUnload, unloadAllLoadedObjects);
        }

        /// <summary>
        /// 複数のバンドルから、それぞれの最後の名前のアセットを、バンドルのパスをキーにして読む
        /// </summary>
        public IEnumerator LoadAssetBundleCoroutine(string baseUrl, string[] assetPaths, AssetBundlePlatformType platformType,
            Action<ResponseInfo, Dictionary<string, object>, List<AssetBundle>> onLoaded, bool isImmediatelyUnload, bool unloadAllLoadedObjects)
        {
            return new Restartable(() => LoadRoutine(baseUrl, assetPaths, platformType, isImmediatelyUnload, unloadAllLoadedObjects,
                (response, bundles) =>
                {
                    Dictionary<string, object> assetdict = null;
                    if (!response.IsError())
                    {
                        assetdict = new Dictionary<string, object>();
                        // bundles[i] belongs to assetPaths[i] because LoadRoutine builds its list
                        // in assetPaths order. A repeated path overwrites the same key.
                        for (var i = 0; i < assetPaths.Length; i++)
                        {
                            assetdict[assetPaths[i]] = MainAsset(bundles[i], assetPaths[i], typeof(UnityEngine.Object));
                        }
                    }
                    onLoaded?.Invoke(response, assetdict, bundles);
                }));
        }

        /// <summary>
        /// バンドルのキャッシュをすべて消す
        /// </summary>
        public void ClearAllCachedAssetBundle(string assetPath)
        {
            // Removes every cached download version of the named bundle.
            Caching.ClearAllCachedVersions(assetPath);
        }

        /// <summary>
        /// マニフェストのハッシュ以外のキャッシュを消す
        /// </summary>
        public void ClaerOtherCachedAssetBundles(string assetPath)
        {
            if (Manifest != null)
            {
                // Keeps only the version that matches the manifest's hash for this bundle; without
                // a manifest nothing is cleared.
                Caching.ClearOtherCachedVersions(assetPath, Manifest.GetAssetBundleHash(assetPath));
            }
        }

        /// <summary>
        /// サーバー上のバンドルの大きさ(バイト)の合計を調べる
        /// </summary>
        public IEnumerator GetDownloadFileSize(string baseUrl, string[] assetPaths, AssetBundlePlatformType platformType, AssetBundleDownloadFileSize handler)
        {
            long total = 0;
            foreach (var assetPath in assetPaths)
            {
                // HEAD requests fetch only the headers.
                using (var request = UnityWebRequest.Head(BundleUrl(baseUrl, platformType, assetPath)))
                {
                    yield return request.SendWebRequest();
                    // A failed request or a missing or unparsable Content-Length adds nothing to
                    // the total and does not stop the loop.
                    if (long.TryParse(request.GetResponseHeader("Content-Length"), out var size))
                    {
                        total += size;
                    }
                }
            }
            handler?.Invoke(total);
        }

        private static string BundleUrl(string baseUrl, AssetBundlePlatformType platformType, string assetPath)
        {
            // The enum is turned into its name, so ("base", Windows, "ui/title") gives
            // base/Windows/ui/title.
            return baseUrl + "/" + platformType + "/" + assetPath;
        }

        private static UnityEngine.Object MainAsset(AssetBundle bundle, string assetPath, Type type)
        {
            // The asset name is the last path segment, so for ui/title the bundle is asked for an
            // asset named title of the given type.
            var asset = bundle.LoadAsset(Path.GetFileName(assetPath), type);
            if (asset == null)
            {
                // The fallback is the first asset of the type, or null when the bundle holds none.
                var all = bundle.LoadAllAssets(type);
                asset = all.Length > 0 ? all[0] : null;
            }
            return asset;
        }

        /// <summary>
        /// バンドル(と依存するバンドル)を読み、onLoaded に渡す。isImmediatelyUnload なら、その後で
        /// 誰も参照していないバンドルをアンロードする
        /// </summary>
        private IEnumerator LoadRoutine(string baseUrl, string[] assetPaths, AssetBundlePlatformType platformType,
            bool isImmediatelyUnload, bool unloadAllLoadedObjects, Action<ResponseInfo, List<AssetBundle>> onLoaded)
        {
            var response = new ResponseInfo();
            var names = new List<string>();
            // Builds the load order: each bundle's dependencies come before it, and names already
            // listed are skipped. For assetPaths {a, b}, where a depends on c and b on nothing,
            // names becomes {c, a, b}.
            foreach (var assetPath in assetPaths)
            {
                // Without a manifest, only the requested bundles themselves are loaded.
                if (Manifest != null)
                {
                    foreach (var dependency in Manifest.GetAllDependencies(assetPath))
                    {
                        if (!names.Contains(dependency)) names.Add(dependency);
                    }
                }
                if (!names.Contains(assetPath)) names.Add(assetPath);
            }

            foreach (var name in names)
            {
                // A bundle already in the cache, from this call or an earlier one, is neither read
                // nor downloaded again.
                if (AssetBundleCache.Get(name) != null)
                {
                    continue;
                }
                AssetBundle bundle;
                if (baseUrl == null)
                {
                    bundle = AssetBundle.LoadFromFile(Path.Combine(Application.streamingAssetsPath, platformType.ToString(), name));
                    if (bundle == null)
                    {
                        response.error = "Failed to load AssetBundle : " + name;
                    }
                }
                else
                {
                    // The manifest hash is the version key for Unity's download cache; with no
                    // manifest a default Hash128 is passed.
                    var hash = Manifest != null ? Manifest.GetAssetBundleHash(name) : new Hash128();
                    using (var request = UnityWebRequestAssetBundle.GetAssetBundle(BundleUrl(baseUrl, platformType, name), hash))
                    {
                        StartWebRequestAssetBundle?.Invoke();
                        var operation = request.SendWebRequest();
                        // Progress is reported once per frame for the current bundle only, so it
                        // starts again for each downloaded bundle and ends with an explicit 1.
                        while (!operation.isDone)
                        {
                            WebRequestAssetBundleDownloadProgress?.Invoke(request.downloadProgress);
                            yield return null;
                        }
                        WebRequestAssetBundleDownloadProgress?.Invoke(1f);
                        EndWebRequestAssetBundle?.Invoke();
                        bundle = null;
                        // Each failure sets response.error and leaves bundle null, and the check
                        // below turns that into an early end.
                        if (request.isNetworkError || request.isHttpError)
                        {
                            response.error = request.error;
                        }
                        else
                        {
                            bundle = DownloadHandlerAssetBundle.GetContent(request);
                            if (bundle == null)
                            {
                                response.error = "Failed to load AssetBundle : " + name;
                            }
                        }
                    }
                }
                // The first failure stops the routine. onLoaded gets a null list, bundles loaded
                // earlier in this call stay in the cache, and the unload step below does not run.
                if (response.IsError())
                {
                    onLoaded(response, null);
                    yield break;
                }
                AssetBundleCache.Add(name, bundle);
            }

            // Only the requested bundles are handed back, in assetPaths order. Dependencies stay
            // in the cache but are not in the list.
            var bundles = new List<AssetBundle>();
            foreach (var assetPath in assetPaths)
            {
                bundles.Add(AssetBundleCache.Get(assetPath));
            }
            // onLoaded runs before any unload, so its callback can load assets while the bundles
            // are still open.
            onLoaded(response, bundles);

            if (isImmediatelyUnload)
            {
                // Checks every name of this call, including dependencies and bundles that were
                // already cached before it. Any with a reference count of 0 is unloaded, and with
                // unloadAllLoadedObjects true Unity also destroys the objects loaded from it.
                foreach (var name in names)
                {
                    AssetBundleCache.UnloadIfUnreferenced(name, unloadAllLoadedObjects);
                }
            }
        }

        /// <summary>
        /// 終わった後にもう一度回されると、最初からやり直すコルーチン
        /// </summary>
        private class Restartable : IEnumerator
        {
            /// <summary>
            /// Makes a fresh LoadRoutine each time a run starts.
            /// </summary>
            private readonly Func<IEnumerator> create;
            private IEnumerator current;

            public Restartable(Func<IEnumerator> create)
            {
                this.create = create;
            }

            /// <summary>
            /// Null before the first MoveNext and after a run ends.
            /// </summary>
            public object Current => current?.Current;

            public bool MoveNext()
            {
                if (current == null)
                {
                    current = create();
                }
                if (current.MoveNext())
                {
                    return true;
                }
                // Dropping the finished enumerator makes the next MoveNext call create() again, so
                // yielding the same object twice reruns the whole load.
                current = null;
                return false;
            }

            public void Reset()
            {
                // Discards a run in progress; the next MoveNext starts over.
                current = null;
            }
        }
    }
}

/*
 * Loads a VRM character from a hub model. The shared instance is set up once through Initialize.
 * Each LoadCharacterAsync call then builds an encrypted version cache and a bounded download cache
 * under the temporary cache directory, and asks ModelDataCache to fetch the model bytes. Fetched
 * bytes are parsed as GLB, turned into VRM data and imported asynchronously. The resulting
 * GameObject, or a ModelLoadFailException, reaches the caller through callbacks.
 */
using System;
using Caldatra.VroidSdk.Api.DataModel;
using Caldatra.VroidSdk.Cache;
using Caldatra.VroidSdk.Cache.DataModel;
using Caldatra.VroidSdk.Cache.Migrate;
using Caldatra.VroidSdk.IO;
using Caldatra.VroidSdk.Unity.Crypt;
using UnityEngine;
using UnityEngine.Networking;
using Object = UnityEngine.Object;

namespace Caldatra.VroidSdk.Api.Legacy
{
    /// <summary>
    /// vroid hubからダウンロードしたモデルをデシリアライズするクラス
    /// </summary>
    [Obsolete("HubModelDeserializer is deprecated. Please use ModelLoader")]
    public class HubModelDeserializer
    {
        /// <summary>
        /// Created lazily by Instance. The static paths below are filled only at that moment, so
        /// the cache path builders depend on Instance having been read first.
        /// </summary>
        private static HubModelDeserializer s_instance;
        private static string s_persistentDataPath;
        private static string s_temporaryCachePath;

        private IDownloadLicensePublishable _downloadableApi;
        private string _symbolPrefix;
        private string _baseDirectoryName;

        public static HubModelDeserializer Instance
        {
            get
            {
                // On first access this creates the instance and captures Unity's persistent and
                // temporary cache paths. Later accesses return the same object and keep those
                // paths.
                if (s_instance == null)
                {
                    s_instance = new HubModelDeserializer();
                    s_persistentDataPath = Application.persistentDataPath;
                    s_temporaryCachePath = Application.temporaryCachePath;
                }

                return s_instance;
            }
        }

        /// <summary>
        /// Stores the API along with the config's symbol prefix and base directory.
        /// LoadCharacterAsync throws until an API has been set here, and the path builders below
        /// combine the stored names into cache file paths.
        /// </summary>
        public void Initialize(IDownloadLicensePublishable api, ISdkConfig config)
        {
            _downloadableApi = api;
            _symbolPrefix = config.SymbolPrefix;
            _baseDirectoryName = config.BaseDirectoryName;
        }

        public void LoadCharacterAsync(CharacterModel characterModel, HubModelDeserializerOption option, Action<GameObject> onLoadComplete,
            Action<float> onDownloadProgress, Action<Exception> onError)
        {
            // A missing API is thrown synchronously to the caller instead of being reported
            // through onError.
            if (_downloadableApi == null)
            {
                throw new Exception("HubModelDeserializer is not initialized.");
            }


            // The version cache file is read and written through a UnityFileCryptor keyed by the
            // option's CacheEncryptPassword.
            var versionCache = new CharacterModelVersionCacheFile(
                CharacterModelVersionCacheFilePath(),
                new UnityFileCryptor(option.CacheEncryptPassword));

            // The download license cache is loaded from disk and bounded by option.MaxCacheCount,
            // which defaults to 10.
            var cache = CachedModelDataStorage.Load(
                DownloadLicenseCacheStorageFilePath(),
                option.MaxCacheCount);
            
            // No migrator is built here; ModelDataCache receives null.
            LegacyCacheMigrator migrator = null;

            var loader = new ModelDataCache(_downloadableApi, versionCache, cache, migrator);

            // On success the fetched bytes go on to the VRM import. An API error is wrapped in
            // ModelLoadFailException before it reaches onError.
            loader.Fetch(characterModel, option.optimized, (binary) =>
            {
                LoadVRMFromBinary(binary, onLoadComplete, onError);
            }, onDownloadProgress, (apiError) =>
            {
                onError?.Invoke(new ModelLoadFailException(apiError));
            });
        }

        /// <summary>
        /// Convenience overload that uses the default options (not optimized, MaxCacheCount 10)
        /// with only the cache password replaced.
        /// </summary>
        public void LoadCharacterAsync(CharacterModel characterModel, string encryptPassword, Action<GameObject> onLoadComplete,
            Action<float> onDownloadProgress, Action<Exception> onError)
        {
            LoadCharacterAsync(characterModel, new HubModelDeserializerOption { CacheEncryptPassword = encryptPassword },
                onLoadComplete, onDownloadProgress, onError);
        }

        /// <summary>
        /// Parsing runs synchronously inside the try block, so a malformed GLB is reported through
        /// onFailed at once. Import failures arrive later through the task continuation.
        /// </summary>
        private void LoadVRMFromBinary(byte[] characterBinary, Action<GameObject> onVrmModelLoaded, Action<ModelLoadFailException> onFailed)
        {
            var awaitCaller = new VRMShaders.RuntimeOnlyAwaitCaller();
            VRM.VRMData vrm;
            try
            {
                var parsed = new UniGLTF.GlbLowLevelParser(string.Empty, characterBinary).Parse();
                vrm = new VRM.VRMData(parsed);
            }
            catch (Exception e)
            {
                onFailed?.Invoke(new ModelLoadFailException(e.Message));
                return;
            }

            var context = new VRM.VRMImporterContext(vrm);
            // The continuation runs on the synchronization context current at call time, so the
            // callbacks come back on the calling thread. FromCurrentSynchronizationContext throws
            // if that thread has no context.
            context.LoadAsync(awaitCaller)
                .ContinueWith(result =>
                {
                    if (result.Exception != null)
                    {
                        // Flatten unwraps nested AggregateExceptions, and only the first inner
                        // exception's message is reported.
                        var exception = result.Exception.Flatten().InnerException;
                        onFailed?.Invoke(new ModelLoadFailException(exception.Message));
                    }
                    else
                    {
                        // Meshes are made visible before the GameObject is handed to the caller.
                        result.Result.ShowMeshes(); 
                        onVrmModelLoaded?.Invoke(result.Result.gameObject);
                    }
                }, System.Threading.Tasks.TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// Example: with temporaryCachePath "/tmp" and base directory "vroid", this yields
        /// "/tmp/vroid/character_model_version_cache_files".
        /// </summary>
        private string CharacterModelVersionCacheFilePath()
        {
            return System.IO.Path.Combine(
                System.IO.Path.Combine(s_temporaryCachePath, _baseDirectoryName),
                "character_model_version_cache_files");
        }

        /// <summary>
        /// With prefix "app" and the same directory this yields
        /// "/tmp/vroid/app_download_license_cache", so different prefixes keep separate caches
        /// under one base directory.
        /// </summary>
        private string DownloadLicenseCacheStorageFilePath()
        {
            return System.IO.Path.Combine(
                System.IO.Path.Combine(s_temporaryCachePath, _baseDirectoryName),
                _symbolPrefix + "_download_license_cache");
        }
    }
}

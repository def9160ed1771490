/*
 * Loads a multiplay VRM character identified by a download license id. It uses the same lazy
 * singleton and Initialize-before-load pattern as the hub deserializer. The bytes are fetched
 * through MultiplayModelDataCache with its own prefixed cache file and are always requested as
 * non-optimized. They are then parsed and imported as VRM, and the importer context is disposed
 * once the asynchronous import finishes and before the callbacks run.
 */
using System;
using Caldatra.VroidSdk.Api.DataModel;
using Caldatra.VroidSdk.Cache;
using Caldatra.VroidSdk.Cache.DataModel;
using Caldatra.VroidSdk.Cache.Migrate;
using Caldatra.VroidSdk.IO;
using Caldatra.VroidSdk.Unity.Crypt;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Caldatra.VroidSdk.Api.Legacy
{
    [Obsolete("HubMultiplayModelDeserializer is deprecated. Please use MultiplayModelLoader")]
    public class HubMultiplayModelDeserializer
    {
        /// <summary>
        /// Created lazily by Instance, which also captures the temporary cache path used by both
        /// path builders.
        /// </summary>
        private static HubMultiplayModelDeserializer s_instance;
        private static string s_temporaryCachePath;

        private IModelDownloadable _downloadableApi;
        private string _symbolPrefix;
        private string _baseDirectoryName;

        public static HubMultiplayModelDeserializer Instance
        {
            get
            {
                // Only the temporary cache path is captured here. It stays fixed for the life of
                // the process once the instance exists.
                if (s_instance == null)
                {
                    s_instance = new HubMultiplayModelDeserializer();
                    s_temporaryCachePath = Application.temporaryCachePath;
                }

                return s_instance;
            }
        }

        /// <summary>
        /// Must run before LoadCharacterAsync. It stores the API along with the config's prefix and
        /// base directory names, which are used for the cache file paths.
        /// </summary>
        public void Initialize(IModelDownloadable api, ISdkConfig config)
        {
            _downloadableApi = api;
            _symbolPrefix = config.SymbolPrefix;
            _baseDirectoryName = config.BaseDirectoryName;
        }
        public void LoadCharacterAsync(string downloadLicenseId, HubModelDeserializerOption option, Action<GameObject> onLoadComplete, Action<float> onDownloadProgress, Action<Exception> onError)
        {
            // A missing API is thrown synchronously instead of being passed to onError.
            if (_downloadableApi == null)
            {
                throw new Exception("HubMultiplayModelDeserializer is not initialized.");
            }

            // The version cache file lives in the same location as the hub deserializer's and is
            // encrypted with the option's CacheEncryptPassword.
            var versionCache = new CharacterModelVersionCacheFile(
                CharacterModelVersionCacheFilePath(),
                new UnityFileCryptor(option.CacheEncryptPassword));
            // The multiplay download cache is loaded from disk and bounded by
            // option.MaxCacheCount.
            var downloadCache = CachedModelDataStorage.Load(
                MultiplayModelCacheStorageFilePath(_baseDirectoryName, _symbolPrefix),
                option.MaxCacheCount);
            // No migrator is built here; MultiplayModelDataCache receives null.
            LegacyMultiplayCacheMigrator migrator = null;
            var loader = new MultiplayModelDataCache(_downloadableApi, versionCache, downloadCache, migrator);
            // The optimized argument is false whatever option.optimized holds. On success the
            // bytes go to the VRM import; API errors are wrapped in ModelLoadFailException.
            loader.Fetch(downloadLicenseId, false, (binary) =>
            {
                LoadVRMFromBinary(binary, onLoadComplete, onError);
            }, onDownloadProgress, (apiError) =>
            {
                onError?.Invoke(new ModelLoadFailException(apiError));
            });
        }

        /// <summary>
        /// Convenience overload that uses the default options with only the cache password
        /// replaced.
        /// </summary>
        public void LoadCharacterAsync(string downloadLicenseId, string encryptPassword, Action<GameObject> onLoadComplete, Action<float> onDownloadProgress, Action<Exception> onError)
        {
            LoadCharacterAsync(downloadLicenseId, new HubModelDeserializerOption { CacheEncryptPassword = encryptPassword }, onLoadComplete, onDownloadProgress, onError);
        }

        /// <summary>
        /// GLB parsing and VRMData construction run synchronously, so bad input fails through
        /// onFailed before any asynchronous work starts.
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
            // The continuation is scheduled on the caller's synchronization context and disposes
            // the importer context first, so the context is released on both the success path and
            // the failure path.
            context.LoadAsync(awaitCaller)
                .ContinueWith(result =>
                {
                    //context モデル、テクスチャ、マテリアルを生成する後処理が終わった
                    context.Dispose();
                    if (result.Exception != null)
                    {
                        // Only the first inner exception's message survives after flattening the
                        // AggregateException.
                        var exception = result.Exception.Flatten().InnerException;
                        onFailed?.Invoke(new ModelLoadFailException(exception.Message));
                    }
                    else
                    {
                        // Meshes are shown before the GameObject reaches onVrmModelLoaded.
                        result.Result.ShowMeshes(); 
                        onVrmModelLoaded?.Invoke(result.Result.gameObject);
                    }
                }, System.Threading.Tasks.TaskScheduler.FromCurrentSynchronizationContext()
            );
        }

        /// <summary>
        /// Example: with "/tmp" and base directory "vroid", this yields
        /// "/tmp/vroid/character_model_version_cache_files".
        /// </summary>
        private string CharacterModelVersionCacheFilePath()
        {
            return System.IO.Path.Combine(
                System.IO.Path.Combine(s_temporaryCachePath, _baseDirectoryName),
                "character_model_version_cache_files");
        }

        /// <summary>
        /// Takes its names as parameters but still reads the static temporary path. With prefix
        /// "app" it yields "/tmp/vroid/app_multiplay_model_cache".
        /// </summary>
        private static string MultiplayModelCacheStorageFilePath(string baseDirectoryName, string symbolPrefix)
        {
           return System.IO.Path.Combine(
                System.IO.Path.Combine(s_temporaryCachePath, baseDirectoryName),
                symbolPrefix + "_multiplay_model_cache");
        }
    }
}

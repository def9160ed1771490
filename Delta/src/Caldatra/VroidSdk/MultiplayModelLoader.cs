/*
 * Schedules VRM model loads by license id. LoadVrm only adds a request to a shared RequestQueue,
 * and OnUpdateAsync, which the host must call repeatedly, starts at most one queued request per
 * call while the running task count is below MaxNumTask. Each started request fetches the file
 * bytes through the cache built in Initialize, parses GLB and VRM data on the thread pool, imports
 * a GameObject and reports through the request's callbacks. Initialize must run before LoadVrm or
 * LoadCreditUserName, which throw otherwise, and it records the symbol prefix that
 * DeleteModelCache later checks. All state is static and shared by every caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Caldatra.VroidSdk.Api;
using Caldatra.VroidSdk.Basis;
using Caldatra.VroidSdk.Cache;
using Caldatra.VroidSdk.Cache.DataModel;
using Caldatra.VroidSdk.IO;
using Caldatra.VroidSdk.Logger;
using Caldatra.VroidSdk.Unity.Crypt;
using UniGLTF;
using UnityEngine;
using VRM;
using VRMShaders;

namespace Caldatra.VroidSdk
{
    public static class MultiplayModelLoader
    {
        /// <summary>
        /// The single queue shared by all loads: LoadVrm fills it and OnUpdateAsync drains it.
        /// </summary>
        private static readonly RequestQueue RequestQueue = new RequestQueue();


        /// <summary>
        /// The pending 1 ms delay, or null when no timer is in RunningTasks.
        /// </summary>
        private static Task timerTask = null;

        /// <summary>
        /// Read by OnUpdateAsync on each call and changed only through
        /// SetMaximumNumberOfConcurrentRequests, which clamps it to 1..128.
        /// </summary>
        private static int MaxNumTask = DefaultMaximumNumberOfConcurrentRequests;
        /// <summary>
        /// Holds in-flight request tasks plus the pending timer task, so the count compared with
        /// MaxNumTask includes the timer while it is present.
        /// </summary>
        private static readonly List<Task> RunningTasks = new List<Task>();

        /// <summary>
        /// Guards RunningTasks; every read, add and remove of that list happens inside this lock.
        /// </summary>
        private static readonly object RunningTasksLock = new object();

        /// <summary>
        /// The symbol prefix from Initialize, compared by DeleteModelCache.
        /// </summary>
        private static string s_symbolPrefix;

        /// <summary>
        /// Null until Initialize runs; LoadVrm, LoadCreditUserName and DeleteModelCache check it to
        /// decide how to proceed.
        /// </summary>
        private static MultiplayModelDataCache s_cache;
        private static SynchronizationContext s_context;

        /// <summary>
        /// Set from the start of an OnUpdateAsync call until its finally block, so a call made
        /// during that time returns at once instead of starting a second scheduling pass.
        /// </summary>
        private static bool processing = false;


        /// <summary>
        /// Builds the cache from an encrypted version file and a storage file capped at
        /// maxCacheCount entries; calling it again replaces both the cache and the remembered
        /// prefix.
        /// </summary>
        public static void Initialize(ISdkConfig config, Api.IModelDownloadable downloadApi, string cacheEncryptPassword, uint maxCacheCount = 10, SynchronizationContext context = null)
        {

            // With no context given, the calling thread's current context is captured, and that
            // may be null off the main thread.
            s_context = context ?? SynchronizationContext.Current;
            s_symbolPrefix = config.SymbolPrefix;
            {
                var versionCache = new CharacterModelVersionCacheFile(CharacterModelVersionCacheFilePath(), new UnityFileCryptor(cacheEncryptPassword));
                var storage = CachedModelDataStorage.Load(MultiplayModelCacheStorageFilePath(config), maxCacheCount);
                Cache.Migrate.LegacyMultiplayCacheMigrator? converter = null;

                s_cache = new MultiplayModelDataCache(downloadApi, versionCache, storage, converter);
            }
        }

        /// <summary>
        /// Before Initialize, only the storage file on disk is removed; after Initialize, the
        /// storage is cleared through the live cache, which requires the same config.
        /// </summary>
        public static void DeleteModelCache(ISdkConfig config)
        {
            if (s_cache == null)
            {
                DeleteModelCacheFromFile(config);
                return;
            }

            // A different prefix points at a different storage file than the one s_cache holds, so
            // the call is refused.
            if (config.SymbolPrefix != s_symbolPrefix)
            {
                throw new InvalidOperationException("Invalid config. Specify config passed to MultiplayModelLoader.Initialize().");
            }

            DeleteModelCacheFromFileAndMemory();
        }


        public static void LoadVrm(string licenseId, bool optimized, Action<GameObject> onSuccess, Action<float> onProgress,
            Action<ModelLoadFailException> onFailed, Func<float>? onUpdatePriority = null, float initialPriority = RequestQueue.LowestPriority)
        {
            if (s_cache == null)
            {
                throw new Exception("MultiplayModelLoader is not initialized. Please call MultiplayModelLoader.Initialize");
            }
            // This only queues the request; nothing runs until OnUpdateAsync picks it, and the
            // callbacks fire from the task that handles it.
            RequestQueue.AddNewRequest(licenseId, optimized, onSuccess, onProgress, onFailed, onUpdatePriority, initialPriority);
        }

        /// <summary>
        /// Cancels every request already queued or running; requests added afterwards are
        /// unaffected because they receive larger ids.
        /// </summary>
        public static void CancelAllRequests()
        {
            RequestQueue.CancelAllRequests();
        }


        public static void SetMaximumNumberOfConcurrentRequests(int maxNumRequest)
        {
            // A value of 0 selects the processor-based default; other values are clamped, e.g. 200
            // becomes 128 and -3 becomes 1.
            if (maxNumRequest == 0)
            {
                maxNumRequest = DefaultMaximumNumberOfConcurrentRequests;
            }
            maxNumRequest = Mathf.Clamp(maxNumRequest, 1, 128);
            MaxNumTask = maxNumRequest;
        }

        /// <summary>
        /// A quarter of the logical processors, with a minimum of 1: 8 cores give 2, and 2 cores
        /// give 1.
        /// </summary>
        private static int DefaultMaximumNumberOfConcurrentRequests => Math.Max(1, SystemInfo.processorCount / 4);

        /// <summary>
        /// Starts at most one new request per call, then waits until any running task or the 1 ms
        /// timer finishes, so a caller that awaits each call in a loop resumes within about a
        /// millisecond even while downloads take long.
        /// </summary>
        public static async Task OnUpdateAsync()
        {
            if (processing)
            {
                return;
            }

            try
            {
                processing = true;

                lock (RunningTasksLock)
                {
                    // TryGetRequest also drops canceled requests and picks the highest priority,
                    // so the check here only controls whether another task may start.
                    if (RunningTasks.Count < MaxNumTask && RequestQueue.TryGetRequest(out var request))
                    {
                        var task = CreateRequestTask(request);
                        RunningTasks.Add(task);
                    }
                }

                // The timer gives WhenAny a task that finishes quickly; the same timer is reused
                // across calls until it is the task that completes.
                if (timerTask is null)
                {
                    timerTask = Task.Delay(1);
                    lock (RunningTasksLock)
                    {
                        RunningTasks.Add(timerTask);
                    }
                }

                Task[] runningTasks;
                lock (RunningTasksLock)
                {
                    runningTasks = RunningTasks.ToArray();
                }

                // Only one completed task is removed per call; other finished tasks are removed by
                // later calls, because WhenAny returns them at once.
                var completedTask = await Task.WhenAny(runningTasks);
                lock (RunningTasksLock)
                {
                    RunningTasks.Remove(completedTask);
                }
                // Clearing the field lets the next call create a fresh timer.
                if (completedTask == timerTask)
                {
                    timerTask = null;
                }
            }
            finally
            {
                processing = false;
            }
        }


        /// <summary>
        /// Runs one request through fetch, GLB parse, VRM parse and import, checking for
        /// cancellation between stages; a stage already in progress is not interrupted. Every
        /// failure, including cancellation, ends in OnFailed, and OnSuccess receives the loaded
        /// GameObject.
        /// </summary>
        private static async Task CreateRequestTask(RequestQueue.Request request)
        {
            GltfData? gltfData = null;
            VRM.VRMImporterContext? importerContext = null;

            // Throws so that the outer catch reports the cancellation through OnFailed.
            void ThrowIfCanceled()
            {
                if (request.IsCanceled)
                {
                    throw new OperationCanceledException();
                }
            }

            try
            {
                ThrowIfCanceled();
                // OnProgress goes straight to the cache fetch and is not invoked anywhere else in
                // this method.
                var vrmFileData =
                    await s_cache.FetchAsync(request.LicenseId,
                        request.Optimized,
                        request.OnProgress);


                ThrowIfCanceled();
                // Parsing runs on the thread pool and returns any exception in a tuple, so a parse
                // error is logged and reported once with its own message, and the method returns
                // without reaching the outer catch.
                var gltfLoadingTask = Task.Run(() =>
                {
                    GltfData? data = null;
                    Exception? exception = null;
                    try
                    {
                        data = new GlbLowLevelParser(string.Empty, vrmFileData).Parse();
                    }
                    catch (Exception e)
                    {
                        exception = e;
                    }
                    return (data, exception);
                });
                await gltfLoadingTask;

                var (d, gltfParseException) = gltfLoadingTask.Result;
                if (gltfParseException != null)
                {
                    SdkLogger.LogException(gltfParseException);
                    request.OnFailed?.Invoke(new ModelLoadFailException(gltfParseException.Message));
                    return;
                }

                // Stored in the outer variable so the finally block disposes it even if a later
                // stage fails.
                gltfData = d;

                ThrowIfCanceled();
                // VRMData construction and the optional texture change also run off the calling
                // thread and report errors the same way as the GLB stage.
                var vrmLoadingTask = Task.Run(() =>
                {
                    VRMData? data = null;
                    Exception? exception = null;
                    try
                    {
                        data = new VRMData(gltfData);
                        if (request.Optimized)
                        {
                            // VRMに含まれるテクスチャ拡張情報から、テクスチャのミップマップを描画するGPUコストを削減する設定を施す
                            GlbModifier.ApplyTextureExtension(data);
                        }
                    }
                    catch (Exception e)
                    {
                        exception = e;
                    }
                    return (data, exception);
                });
                await vrmLoadingTask;

                var (v, vrmParseException) = vrmLoadingTask.Result;
                if (vrmParseException != null)
                {
                    SdkLogger.LogException(vrmParseException);
                    request.OnFailed?.Invoke(new ModelLoadFailException(vrmParseException.Message));
                    return;
                }

                var vrmData = v;

                ThrowIfCanceled();
                var awaitCaller = new RuntimeOnlyAwaitCaller();
                // AwaitCallerを指定した場合はバックグラウンドで処理を行うので、RuntimeOnlyAwaitCallerはImmediateWithGpuWaitInterop
                // となるように決め打ちしています

                importerContext = new VRMImporterContext(
                    vrmData,
                    textureDeserializer: new BasisTextureDeserializer(),
                    materialDescriptorGenerator: request.Optimized
                        ? new BasisMaterialDescriptorGenerator(vrmData.VrmExtension)
                        : null);
                ThrowIfCanceled();
                // VRMのデータをゲームオブジェクトに変換する
                var result = await importerContext.LoadAsync(awaitCaller);


                // ShowMeshes is called before OnSuccess, so the callback receives an object whose
                // meshes are already visible.
                result.ShowMeshes();

                request.OnSuccess?.Invoke(result.gameObject);
            }
            catch (Exception ex)
            {
                // Reached on cancellation (OperationCanceledException) and on fetch or import
                // errors, each reported with the exception's message.
                SdkLogger.LogException(ex);
                request.OnFailed?.Invoke(new ModelLoadFailException(ex?.Message));
            }
            finally
            {
                // The importer context and GltfData are disposed on every path; the GameObject
                // passed to OnSuccess is not touched here.
                importerContext?.Dispose();
                gltfData?.Dispose();
            }
        }

        /// <summary>
        /// A single version cache file under the temporary cache path, shared by every config,
        /// unlike the per-prefix storage file below.
        /// </summary>
        private static string CharacterModelVersionCacheFilePath()
        {
            return Path.Combine(Application.temporaryCachePath, "character_model_version_cache_files");
        }

        /// <summary>
        /// One storage file per BaseDirectoryName and SymbolPrefix; e.g. prefix "abc" gives
        /// abc_multiplay_model_cache.
        /// </summary>
        private static string MultiplayModelCacheStorageFilePath(ISdkConfig config)
        {
            return Path.Combine(Application.temporaryCachePath, config.BaseDirectoryName, config.SymbolPrefix + "_multiplay_model_cache");
        }

        /// <summary>
        /// Deletes storage through s_cache, the path DeleteModelCache takes once Initialize has
        /// run.
        /// </summary>
        private static void DeleteModelCacheFromFileAndMemory()
        {
            if (s_cache == null)
            {
                throw new InvalidOperationException("MultiplayModelLoader is not initialized. Use DeleteModelCacheFromFile instead of DeleteModelCacheFromFileAndMemory.");
            }
            s_cache!.DeleteStorage();
        }

        /// <summary>
        /// Used only before Initialize, when no cache instance holds the file.
        /// </summary>
        private static void DeleteModelCacheFromFile(ISdkConfig config)
        {
            if (s_cache != null)
            {
                throw new InvalidOperationException("MultiplayModelLoader is already initialized. Use DeleteModelCacheFromFileAndMemory instead of DeleteModelCacheFromFile.");
            }

            var filePath = MultiplayModelCacheStorageFilePath(config);
            try
            {
                // File.Delete does not throw for a missing file, but a missing directory raises
                // DirectoryNotFoundException, which is ignored; other errors are logged, not
                // rethrown.
                File.Delete(filePath);
            }
            catch (DirectoryNotFoundException)
            {
                // 何もしない
            }
            catch (Exception ex)
            {
                SdkLogger.LogException(ex);
            }
        }

        /// <summary>
        /// Looks up the license through the cache, then asks VRoidLoader for the character model to
        /// read its owner's user name; an error from either lookup goes to onFailed.
        /// </summary>
        public static void LoadCreditUserName(string licenseId, Action<string> onSuccess, Action<ModelLoadFailException> onFailed)
        {
            if (s_cache == null)
            {
                throw new Exception("MultiplayModelLoader is not initialized. Please call MultiplayModelLoader.Initialize");
            }
            s_cache.FetchLicense(licenseId, license =>
            {
               var model_id = license.character_model_id;

                    VRoidSDK.VRoidLoader.Instance.GetCharacterModels(
                    model_id,
                    #pragma warning disable 168
                    callback: modeldetail => {
                    string creadit_username = modeldetail.character_model.character.user.name;

                    onSuccess?.Invoke(creadit_username);
                    },
                    #pragma warning restore 168
                    error: error =>
                    {
                    onFailed?.Invoke(new ModelLoadFailException(error));
                    }
                    
                );
            }, error =>
            {
                onFailed?.Invoke(new ModelLoadFailException(error));
            }
            
            );
        }

    }
}

/*
 * Turns an avatar request into a loaded model. LoadAvatar runs Download on a worker thread, which
 * asks the platform client to create the avatar when the info has no RelationId, polls until the
 * file is ready, and fetches the VRM bytes. Download fills RelationId and VrcFileName on the info.
 * After the await, the info is saved to the shared JSON file and the VRM is imported. Results go
 * to context.Delegate, while cancellation only logs.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Delta.Avatar;
using Delta.Core.Utility;
using Delta.Utility;
using UnityEngine;
using Vrc.Platform.Common;
using Vrc.Platform.Data.Model;
using Vrc.Platform.Entertainment;

namespace Delta.Vrc.VrcSdk
{
    /// <summary>
    /// VRC プラットフォームのアバターを読み込む。
    /// 生成を頼んでいないアバターは顔写真から生成を頼み、できあがるまで待ってから VRM を受け取り、モデルにする。
    /// 生成の途中経過(RelationId と VRC ファイル名)は作成メニューと同じ保存ファイルに書く
    /// </summary>
    public class VrcAvatarLoader : MonoBehaviour
    {
        /// <summary>
        /// プラットフォームの API キー(設定 VRC_PLATFORM_API_KEY で与える)
        /// </summary>
        [SerializeField] private string onlineApiKey = "";

        /// <summary>
        /// Environment variable read in Awake; when it is set, its value replaces the serialized
        /// key.
        /// </summary>
        private const string ApiKeySettingName = "VRC_PLATFORM_API_KEY";

        /// <summary>
        /// 生成を頼むときの体型(S, M, L, R のいずれか)
        /// </summary>
        [SerializeField] private string bodyType = "M";

        /// <summary>
        /// 生成の完了を確かめる間隔(ミリ秒)
        /// </summary>
        [SerializeField] private int pollingIntervalMs = 5000;

        /// <summary>
        /// 生成途中の情報の保存先(作成メニューと同じ)
        /// </summary>
        private string createInfosSavePath_;

        private OnlineClient client_;

        /// <summary>
        /// 読み込み中か
        /// </summary>
        public bool isLoading { get; private set; } = false;

        private void Awake()
        {
            // 起動時に一度だけ作られ、以降のシーンの呼び出し元も同じマネージャーを使う
            DontDestroyOnLoad(gameObject);
            // ?? falls back only when the variable is missing, so a variable set to an empty
            // string still replaces the key.
            onlineApiKey = Environment.GetEnvironmentVariable(ApiKeySettingName) ?? onlineApiKey;
            var storage = Path.Combine(Application.persistentDataPath, "vrc");
            Directory.CreateDirectory(storage);
            createInfosSavePath_ = Application.persistentDataPath + "/VrcAvatarCreateInfos.json";
            client_ = OnlineClient.Instance;
            // The client is a shared instance, initialized here with the storage folder and key;
            // every call below assumes this has already run.
            client_.Initialize(new SDKConfig { LocalStorage = storage, OnlineApiKey = onlineApiKey });
        }

        /// <summary>
        /// プラットフォームのアカウント(VrcId)を作る。パスワードはこの端末のパスワード。失敗したら空文字
        /// </summary>
        public string CreateVrcAccount(string mail)
        {
            var response = client_.CreateVrcId(mail, DevicePassword());
            if (response.Status != StatusCode.OK)
            {
                Debug.LogError($"VrcAvatarLoader.CreateVrcAccount - {response.Status} {response.Error}");
                return "";
            }
            return response.VrcId;
        }

        /// <summary>
        /// アバターを読み込み、結果を context の委譲へ渡す
        /// </summary>
        public async void LoadAvatar(VrcLoadContext context, CancellationToken token)
        {
            // LoadVrm returns as soon as the import task is scheduled, so finally can clear
            // isLoading before the model's callback runs.
            isLoading = true;
            try
            {
                var info = context.VrcAvatarInfo;
                string password = DevicePassword();
                // Giving the token to Task.Run makes the await throw OperationCanceledException if
                // a cancel comes before the work starts; Download checks it again before each
                // poll.
                byte[] vrm = await Task.Run(() => Download(info, password, token), token);
                if (vrm == null)
                {
                    // The fourth argument is false on this path and true once bytes have arrived;
                    // RelationId may already be set if only a later step failed.
                    context.Delegate?.Invoke(false, info.RelationId, info.VrcFileName, false, IsFemale(info), null, context.Context);
                    return;
                }
                // The info is stored only after the bytes arrive, so a failed or canceled download
                // leaves the new RelationId and VrcFileName in memory only.
                JsonUtilityExtensions.SaveToJson(info, createInfosSavePath_, false);
                LoadVrm(vrm, obj =>
                {
                    if (obj != null)
                    {
                        // 名前の vrcapp でプレビューや配置の縮尺が決まる
                        obj.name = "vrcapp_" + info.RelationId;
                    }
                    context.Delegate?.Invoke(obj != null, info.RelationId, info.VrcFileName, true, IsFemale(info), obj, context.Context);
                });
            }
            catch (OperationCanceledException)
            {
                // On cancel the delegate is not called; the caller learns of it only through its
                // own token.
                Debug.Log("VrcAvatarLoader.LoadAvatar - canceled.");
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                context.Delegate?.Invoke(false, context.VrcAvatarInfo?.RelationId, "", false, false, null, context.Context);
            }
            finally
            {
                isLoading = false;
            }
        }

        /// <summary>
        /// 生成を頼み(まだなら)、できあがりを待ち、VRM のバイト列を受け取る。失敗したら null
        /// </summary>
        private byte[] Download(VrcAvatarInfo info, string password, CancellationToken token)
        {
            // An empty RelationId means no avatar has been requested yet; a RelationId already on
            // the info skips creation and goes straight to polling.
            if (string.IsNullOrEmpty(info.RelationId))
            {
                var created = client_.CreateAvatarHead(info.ImageFilePath, info.VrcId, info.Gender, info.Clothes, bodyType,
                    string.IsNullOrEmpty(info.Hair) ? "H0" : info.Hair);
                if (created.Status != StatusCode.OK)
                {
                    Debug.LogError($"VrcAvatarLoader - create failed: {created.Status} {created.Error}");
                    return null;
                }
                info.RelationId = created.RelationId;
            }

            Response file;
            while (true)
            {
                token.ThrowIfCancellationRequested();
                file = client_.GetVrcFile(info.VrcId, password, info.RelationId);
                // Pending and Ready both mean keep waiting; any other status ends the loop, and
                // only OK goes on.
                if (file.Status != StatusCode.Pending && file.Status != StatusCode.Ready)
                {
                    break;
                }
                // Sleeps the worker thread, not the caller. A cancel is noticed only at the next
                // check, so two Pending replies before OK at 5000 ms take about 10 s plus the
                // calls.
                Thread.Sleep(pollingIntervalMs);
            }
            if (file.Status != StatusCode.OK)
            {
                Debug.LogError($"VrcAvatarLoader - file failed: {file.Status} {file.Error}");
                return null;
            }
            info.VrcFileName = file.VrcFileName;

            var contents = client_.GetContents(info.VrcId, password, info.VrcFileName, info.RelationId);
            if (contents.Status != StatusCode.OK || contents.DataInfo == null)
            {
                Debug.LogError($"VrcAvatarLoader - contents failed: {contents.Status} {contents.Error}");
                return null;
            }
            return contents.DataInfo.VrmData;
        }

        /// <summary>
        /// VRM のバイト列からモデルを作る。失敗したら null を渡す
        /// </summary>
        private static void LoadVrm(byte[] binary, Action<GameObject> onLoaded)
        {
            global::VRM.VRMData vrm;
            try
            {
                // Parsing is synchronous, so for a bad file onLoaded(null) runs before LoadVrm
                // returns, still inside LoadAvatar's try.
                var parsed = new UniGLTF.GlbLowLevelParser(string.Empty, binary).Parse();
                vrm = new global::VRM.VRMData(parsed);
            }
            catch (Exception e)
            {
                Debug.LogError("VrcAvatarLoader - VRM parse failed: " + e.Message);
                onLoaded(null);
                return;
            }
            var context = new global::VRM.VRMImporterContext(vrm);
            // FromCurrentSynchronizationContext runs the continuation on the context that called
            // LoadVrm, which is where LoadAvatar resumed after its await, so the GameObject is
            // handled there.
            context.LoadAsync(new VRMShaders.RuntimeOnlyAwaitCaller())
                .ContinueWith(result =>
                {
                    if (result.Exception != null)
                    {
                        Debug.LogError("VrcAvatarLoader - VRM load failed: " + result.Exception.Flatten().InnerException?.Message);
                        onLoaded(null);
                        return;
                    }
                    result.Result.ShowMeshes();
                    onLoaded(result.Result.gameObject);
                }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        private static bool IsFemale(VrcAvatarInfo info)
        {
            // Gender F in either case counts as female; a null info or any other value does not.
            return info != null && string.Equals(info.Gender, "F", StringComparison.OrdinalIgnoreCase);
        }

        private static string DevicePassword()
        {
            return SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.DeviceInfo.password;
        }
    }
}

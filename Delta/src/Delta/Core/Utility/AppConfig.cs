/*
 * Holds the application's configuration: process-wide static switches and link parameters, plus a
 * lazily created singleton whose instance properties carry per-user option values.
 * RestoreEnvSetting loads those options from SaveDataManager under the logged-in character UUID
 * and picks defaults by project and device. Reflect then pushes volumes, camera speed, input mode
 * and microphone settings into the movement, sound and voice managers. Each Set method changes one
 * value, writes it back under the same save key only when it differs, and reports whether it
 * changed. SetAppParamData loads a JSON asset of per-build parameters, which BuildVersion uses to
 * turn the platform's version string into a comparable integer.
 */
using Delta.Avatar;
using Delta.Device;
using Delta.SaveData;
using Delta.Sound;
using Delta.Ui.Common;
using System;
using System.Text.RegularExpressions;
using UnityEngine;
using AudioType = Delta.Sound.AudioType;

namespace Delta.Core.Utility
{
    /// <summary>
    /// アプリケーション設定情報
    /// </summary>
    public class AppConfig
    {
        /// <summary>
        /// アプリケーションが使用するプロジェクトID
        /// </summary>
        public enum ProjectId
        {
            /// <summary>
            /// RestoreEnvSetting compares projectId with these values to pick per-project defaults
            /// for Life and Pike. IosCopyMasterDataFromStreamingToPersistent acts only for Life.
            /// The static projectId field starts at Delta.
            /// </summary>
            Delta = 0,      //!< DELTA用ビルド設定
            Pike,           //!< Pike用設定
            Life,           //!< Life用設定
            Chemistry,      //!< Chemistry用設定
            Gvc, Commercial, Discord, Edu,
        }

        /// <summary>
        /// アプリケーションが使用するプロダクトID
        /// </summary>
        public enum AppId
        {
            /// <summary>
            /// The static appId field holds one of these values and starts at xrcloud; nothing in
            /// this class branches on it.
            /// </summary>
            xrcloud = 0,                 //!< DELTA 本体のビルド ID
            zalvivex,                      //!< イベント用ビルド ID
            digital_koshien,             //!< イベント用ビルド ID
            icho_2021_japan,             //!< イベント用ビルド ID
        }

        /// <summary>
        /// アプリケーションが使用するフロータイプ
        /// </summary>
        public enum FlowType
        {
            /// <summary>
            /// Basic is the only flow value tested in this class: RestoreEnvSetting turns the
            /// asset-bundle confirmation on when flowType is Basic. The static flowType field
            /// starts at Ticket.
            /// </summary>
            Basic = 0,            //!< 基本フロー（タイトルシーンから開始）
            Ticket,               //!< チケット使用フロー（ブリッジシーンから開始）
            DeltaTime, VRCloud, WebRTC, Ticket_NoRegistration, Hosting,
        }

        /// <summary>
        /// 情報メッセージ使用設定
        /// </summary>
        public enum MessageUsageEnabledId
        {
            /// <summary>
            /// RestoreEnvSetting assigns this to OpenMessageUsageEnabledId near its end: Organizer
            /// for the Life project, All for every other project. None is the initial value until
            /// that restore runs.
            /// </summary>
            None = 0,                //!< 非使用
            All,                     //!< 全て使用
            Organizer,               //!< 関係者のみ使用
        }

        /// <summary>
        /// 新規ビルド方法用ビルドモードのビルドバージョンパラメータ
        /// </summary>
        private class AppParam
        {
            /// <summary>
            /// Marked Serializable because JsonUtility fills a nested class field only when its
            /// type carries this attribute. The public field names must match the keys in the
            /// Params/AppParam JSON, or those fields stay null.
            /// </summary>
            [Serializable]
            public class Data
            {
                /// <summary>
                /// GetData compares this name with both productName and buildMode, so one entry
                /// list serves both lookups.
                /// </summary>
                public string name;
                /// <summary>
                /// Version strings are read as major.minor.patch. BuildVersion picks one of these
                /// five by the requested device type and packs it into an integer.
                /// </summary>
                public string version_windows;  //!< 各プラットフォームのアプリバージョン
                public string version_vive;     //!< 同上
                public string version_android;  //!< 同上
                public string version_ios;  //!< 同上
                public string version_mac;  //!< 同上
                public string url_bundle;       //!< クライアントのAssetBundleを取得するURL
                public string url_bundle_delta; //!< DELTAのAssetBundleを取得するURL

                public override string ToString()
                {
                    return $"modeName : {name}, version_windows : {version_windows}, version_vive : {version_vive}, version_android = {version_android}, version_ios = {version_ios}, version_mac = {version_mac},  url_bundle : {url_bundle}, url_bundle_delta : {url_bundle_delta}";
                }
            };

            /// <summary>
            /// JsonUtility fills this from the JSON's data array. When the asset has no entries it
            /// stays null or empty, and GetData then returns null.
            /// </summary>
            public Data[] data;

            /// <summary>
            /// Chooses one entry in up to three passes. With both arguments null it returns the
            /// first entry. Otherwise it returns the first entry whose name equals productName,
            /// then the first whose name equals buildMode, and finally the first entry as a
            /// fallback. Example: for entries named "delta" and "eventA", productName "x" with
            /// buildMode "eventA" returns the second entry, and buildMode "y" returns the first.
            /// </summary>
            public Data GetData(string productName, string buildMode)
            {
                Debug.Log($"{this.GetType().Name} : " + $"productName:{productName} buildMode:{buildMode}");
                // A null result leaves appParamData_ null, so BuildVersion then returns 0 on every
                // device unless some later call selects an entry.
                if (data == null || data.Length == 0)
                {
                    // クライアントが空っぽの場合もあるのでログはエラー抑制
                    Debug.LogWarning($"{this.GetType().Name} : " + "AppParams data empty.");
                    return null;
                }
                if (productName == null && buildMode == null)
                {
                    return data[0]; // productName も buildMode も指定されていない場合先頭のを返す
                }
                foreach (var data in data)
                {
                    // An entry matching productName is searched first; buildMode is tried only
                    // when no entry matches productName.
                    if (data.name == productName)
                    {
                        return data;
                    }
                }
                // This pass runs only when no name equals productName. A buildMode match here
                // still takes precedence over the positional fallback below.
                foreach (var data in data)
                {
                    if (data.name == buildMode)
                    {
                        return data;
                    }
                }
                // Fallback when neither name matches. The empty-array case returned earlier, so
                // index 0 always exists here.
                var ret = data[0];
                Debug.Log($"{this.GetType().Name} : " + $"Select data[0] name:{ret.name} version_windows : version_windows:{ret.version_windows} version_vive:{ret.version_vive} version_android:{ret.version_android} version_ios:{ret.version_ios} version_mac:{ret.version_mac} url_bundle:{ret.url_bundle}, url_bundle_delta{ret.url_bundle_delta}");
                return ret;
            }
        }
        /// <summary>
        /// Holds the entry chosen by the latest SetAppParamData call. It is null before that call
        /// and also when the JSON held no entries; BuildVersion reads it.
        /// </summary>
        AppParam.Data appParamData_ = null;

        /// <summary>
        /// アバター表示優先順項目
        /// </summary>
        public enum AvatarDisplayPriority
        {
            /// <summary>
            /// Option enums like this one are stored in save data as their integer values.
            /// Reordering or renumbering the members would change how existing saves are read, so
            /// keep their order and values fixed.
            /// </summary>
            Distance = 0,     //!< 距離優先
            Staff,       //!< スタッフ優先
        }

        /// <summary>
        /// ボイスチャット優先順項目
        /// </summary>
        public enum VoiceChatPriority
        {
            Distance = 0,     //!< 距離優先
            Staff,       //!< スタッフ優先
        }

        /// <summary>
        /// マウスカーソル表示非許可シーン中に移動操作表示を行うかどうか
        /// </summary>
        public enum MouseMoveShowHide
        {
            /// <summary>
            /// RestoreEnvSetting uses Hide as the default for a missing key in every project.
            /// </summary>
            Show = 0,                           //!< マウスカーソル移動非表示
            Hide,                               //!< マウスカーソル移動表示
        }

        /// <summary>
        /// LR入力時の処理
        /// </summary>
        public enum LRInputOperation
        {
            /// <summary>
            /// Reflect and SetLRInputOperation turn Roll into MoveController.MoveTypeLRisRoll =
            /// true and Move into false.
            /// </summary>
            Move = 0,                           //!< 移動
            Roll,                               //!< ロール
        }

        /// <summary>
        /// VR有効時のローカルモーション（テレポートオブジェクト）の変換タイプ
        /// </summary>
        public enum VRLocomotionType
        {
            /// <summary>
            /// SetVRLocomotionType maps Holoport to MoveController.IsVRLocomotionTypeHoloPort =
            /// true and the other member to false.
            /// </summary>
            Holoport = 0,                //!< 空間転移タイプ
            Teleloport,                  //!< テレポートタイプ
        }

        /// <summary>
        /// VR有効時の視界以上に離れた箇所への移動方法
        /// </summary>
        public enum VRParallelMovementType
        {
            /// <summary>
            /// No explicit values are given, so Warp is 0 and Continuous is 1.
            /// SetVRParallelMovementType maps Warp to IsVRParallelMovementTypeWarp = true.
            /// </summary>
            Warp,                        //!< ワープ
            Continuous,                  //!< 連続
        }

        /// <summary>
        /// VR有効時の方向転換方法
        /// </summary>
        public enum VRTurnType
        {
            /// <summary>
            /// Warp is 0 and Continuous is 1. SetVRTurnType maps Warp to
            /// MoveController.IsVRTurnTypeWarp = true.
            /// </summary>
            Warp,                        //!< ワープ
            Continuous,                  //!< 連続
        }

        /// <summary>
        /// ボイスチャット放送モード
        /// </summary>
        public enum VoiceChatBroadcast
        {
            Normal3D = 0,          //!<通常の3D放送
            /// <summary>
            /// SetVoiceChatBroadcast can select Mic3D for the running session, but
            /// RestoreEnvSetting replaces a saved Mic3D with Normal3D when settings are loaded.
            /// </summary>
            Mic3D,                 //!<ボリュームを下げると部屋でとに声が異なる3D放送
            Normal2D,              //!<通常の2D放送
        }

        /// <summary>
        /// フレームレート
        /// </summary>
        public enum FrameRate
        {
            /// <summary>
            /// Each member's value equals its frames per second. Casting to int therefore gives the
            /// number written into Application.targetFrameRate, so FPS30 becomes 30.
            /// </summary>
            FPS15 = 15,                   //!<15fps
            FPS30 = 30,                   //!<30fps
            FPS60 = 60,                   //!<60fps
        }

        /// <summary>
        /// カラースペースの設定
        /// </summary>

        public enum ColorSpaceSettingType
        {
            /// <summary>
            /// Explicit values 0 and 1 keep the integer form of each member fixed.
            /// </summary>
            Gamma = 0,
            Linear = 1,
        }

        /// <summary>
        /// レイテンシーカスタム(ムムヴ連携により無効化)
        /// </summary>
        private const int BEST_PERFORMANCE = 1024;
        private const int GOOD_LATENCY = 512;

        public static string OtherNameTextColor = "#D9B541FF";     //!< 他プレイヤー用名前テキスト色
        public static string SelfNameTextColor = "#3EA0FFFF";       //!< 自プレイヤー用名前テキスト色

        /// <summary>
        /// 開始時に情報メッセージを表示するか
        /// （オープニング中はfalseにして、オープニングが終わったらtrueにすることもある）
        /// </summary>
        public static MessageUsageEnabledId OpenMessageUsageEnabledId = MessageUsageEnabledId.None;

        /// <summary>
        /// The static flags from here on are process-wide switches, not per-user options.
        /// RestoreEnvSetting reads only AutoLoginEnabled from save data. It also assigns
        /// NeedAssetBundle, OpenMessageUsageEnabledId and MaintenanceCheckEnabled.
        /// </summary>
        public static bool UseLocalMasterData = false; //!< ローカルのマスターデータの使用可否
        public static bool UseAssetBundle = true;      //!< ローカルのAssetBundleの使用可否
        /// <summary>
        /// When true, EmoteEnabled is true whatever loadedAssetBundle holds. RestoreEnvSetting sets
        /// it to true in the Basic flow and whenever UseAssetBundle is true.
        /// </summary>
        public static bool NeedAssetBundle = true;     //!< エモート使用に必要なAssetBundleが必要か

        public static bool VoiceChatEnabled = false;   //!< ボイスチャット使用の可否

        public static bool VRoidEnabled = false;       //!< VRoid有効化設定
        public static bool VRCEnabled = false;         //!< VRChat有効化設定
        public static bool ProfileImage = true;         //!< プロフィールの背景画像有効化設定
        public static bool DefaultAvatarEnabled = false;      //!< デフォルトアバターの使用の可否
        public static bool LocalizeCheckEnabled = false;

        public static bool HHIDLoginEnabled = false;        //!< HHIDログインの使用の可否
        public static bool AccountTokenCheck = false;       //!< アカウントトークンの事前チェック可否
        public static bool IsCloudGaming = false;      //!< クラウドゲーミングで使用中か
        public static string TcgUserId = "";        //!< TCG用ID
        /// <summary>
        /// LinkClicked through AvatarBinaryCode hold state from an opened link. ResetLinkToEvent
        /// puts each of them back to the initial value written here.
        /// </summary>
        public static bool LinkClicked = false;
        public static bool IsJoinGuest = false;
        public static bool IsProfileExchange = true;
        public static bool IsUseAllAbility = true;
        public static string TicketURL = "";
        public static string EventCode = "";
        public static string AvatarBinaryCode = "";
        /// <summary>
        /// 専用UniversalDeepLinkManagerのisReDirectLinkAllowがfalseの場合はクリア
        /// </summary>
        public static void ResetLinkToEvent()
        {
            // While UniversalDeepLinkManager.isReDirectLinkAllow is true, nothing is cleared,
            // including the manager's own parameters. Reset happens only when it is false.
            if (SingletonMonoBehaviour<UniversalDeepLinkManager>.Instance.isReDirectLinkAllow)
            {
                return;
            }
            LinkClicked = false;
            IsJoinGuest = false;
            IsProfileExchange = true;
            IsUseAllAbility = true;
            TicketURL = "";
            AvatarBinaryCode = "";
            EventCode = "";
            // After the static copies are reset, the manager's stored parameters are removed too.
            UniversalDeepLinkManager.RemoveAllParameter();
        }
        /// <summary>
        /// When true, SetMouseMoveShowHide still changes the value in memory and returns true, but
        /// skips writing it to save data.
        /// </summary>
        public static bool ShowMoveControl = false;      //!< 移動コントロールスクリーンの表示設定
        public static bool EasyLoginEnabled = true;  //!< かんたんログインの使用の可否
        public static bool AutoLoginEnabled = false;  //!< 自動ログインの使用の可否
        public static bool MaintenanceCheckEnabled = true;  //!< メンテナンスのチェックの可否
        public static bool FacePictureEnabled = true;  //!< 顔写真連携の可否
        public static bool WebCameraForChatEnabled = true;  //!< カメラ利用のコメント機能の可否
        public static bool WebCameraForShareEnabled = true;  //!< 画面共有のための映像を取得
        public static bool WebCameraForShareSenderEnabled = true;  //!< 画面共有の制限解除可否
        public static bool MonitorScreenShareEnabled = false;  //!< モニター画面共有機能

        public static bool WebCameraForOpenVoiceChatEnabled = false; //!< 放送音声チャットのカメラ制限
        public static bool WebCameraForPrivateVoiceChatEnabled = true; //!< 個室音声チャットのカメラ制限
        public static bool WebCameraForAreaVoiceChatEnabled = false; //!< エリア音声チャットのカメラ制限

        public static bool SRDebugEnabled = false; //!< SRDebugの使用の可否

        public static FlowType flowType = FlowType.Ticket; //!< 使用フロータイプ

        // 使用中のプロジェクトID
        public static ProjectId projectId = ProjectId.Delta;       //!< デフォルト

        public static AppId appId = AppId.xrcloud; //!< 使用プロダクトID

        public static string ticketBoughtProductName = null;

        public static bool debugModeEnabled = false;

        public static ColorSpaceSettingType colorSpaceSettingType = ColorSpaceSettingType.Linear; //!< カラースペースの設定

        /// <summary>
        /// ログアウト
        /// </summary>
        public static void LogOut()
        {
            // Removes only these two environment keys. Per-user option data and other environment
            // keys such as AutoLoginEnabled and OptionSoundMicDevice remain, unlike Clear, which
            // deletes every environment key.
            SaveDataManager.DeleteKey_Environment("AccountToken");
            SaveDataManager.DeleteKey_Environment("CharacterUuid");
            SaveDataManager.Save_Environment();
        }

        /// <summary>
        /// αアバター使用許可
        /// </summary>
        public bool EmoteEnabled
        {
            // True when NeedAssetBundle is set or when loadedAssetBundle, restored from
            // OptionLoadedAssetbundle, is true. It is false only when both are false.
            get
            {
                if (NeedAssetBundle)
                {
                    return true;
                }
                if (loadedAssetBundle)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// インスタンス参照
        /// </summary>
        public static AppConfig Instance
        {

            // The instance is created on first access and then reused. The constructor is private,
            // so this getter is the only way to get an instance, and every caller shares the same
            // option values.
            get
            {
                if (instance_ == null)
                {
                    instance_ = new AppConfig();
                }
                return instance_;
            }
        }
        /// <summary>
        /// Static backing field for Instance; the Instance getter assigns it once and never resets
        /// it.
        /// </summary>
        static AppConfig instance_ = null;

        private AppConfig() { }

        /// <summary>
        /// ヒント表示
        /// </summary>
        public bool tipEffect { get; private set; } = true;
        /// <summary>
        /// サムネイル自動取得
        /// </summary>
        public bool IsThumbnailAuto { get; private set; } = true;
        /// <summary>
        /// 名前表示可否(自分)
        /// </summary>
        public bool showPlayerNamePlate { get; private set; } = true;
        /// <summary>
        /// 名前表示（他プレイヤー）
        /// </summary>
        public bool showOtherNamePlate { get; private set; } = true;
        /// <summary>
        /// チャット表示
        /// </summary>
        public bool showChatCallout { get; private set; } = true;
        /// <summary>
        /// 様子・ヨウス表示
        /// </summary>
        public bool showOnlineStatus { get; private set; } = true;

        /// <summary>
        /// フレンド申請受付設定
        /// </summary>
        public bool friendRequest{ get; private set; } = true;
        /// <summary>
        /// カメラ移動速度
        /// </summary>
        public int camAngleSpeed { get; private set; } = 100;
        /// <summary>
        /// カメラX反転
        /// </summary>
        public bool camXReverse { get; private set; } = false;
        /// <summary>
        /// カメラY反転
        /// </summary>
        public bool camYReverse { get; private set; } = false;
        /// <summary>
        /// カメラ視点設定
        /// </summary>
        public int camViewType { get; private set; } = (int)CameraViewType.Tps;
        /// <summary>
        /// マスターボリューム
        /// </summary>
        public int soundVolumeMaster { get; private set; } = 100;
        /// <summary>
        /// アプリボリューム
        /// </summary>
        public int soundVolumeApp { get; private set; } = 50;
        /// <summary>
        /// ワールドボリューム
        /// </summary>
        public int soundVolumeWorld { get; private set; } = 50;
        /// <summary>
        /// SEボリューム
        /// </summary>
        public int soundVolumeSE { get; private set; } = 50;
        /// <summary>
        /// 動画ボリューム
        /// </summary>
        public int soundVolumeMovie { get; private set; } = 50;
        /// <summary>
        /// ボイスチャットボリューム
        /// </summary>
        public int soundVolumeVoice { get; private set; } = 50;
        /// <summary>
        /// ボイスチャットのマイク入力感度
        /// </summary>
        public int soundVolumeMicSensitive { get; private set; } = 50;
        /// <summary>
        /// マイクデバイス設定
        /// </summary>
        public string soundMicDeviceSetting { get; private set; } = "";
        /// <summary>
        /// 画面共有に使うWebカメラデバイス設定
        /// </summary>
        public string shareWebCameraDeviceSetting { get; private set; } = "";

        /// <summary>
        /// レイテンシー(True:Low Latency False:BestPerformance)
        /// </summary>
        public bool lowLatencySetting { get; private set; } = false;
  
        /// <summary>
        /// 初回がどうかのフラグ
        /// </summary>
        public bool firstStartNameSetting { get; private set; } = false;
        /// <summary>
        /// 表示可能アバター数
        /// </summary>
        public int avatarDisplayNum { get; private set; } = 25;

        /// <summary>
        /// アバター表示優先順項目
        /// </summary>
        public AvatarDisplayPriority avatarDisplayPriority { get; private set; } = AvatarDisplayPriority.Distance;

        /// <summary>
        /// ボイスチャット優先順項目
        /// </summary>
        public VoiceChatPriority voiceChatPriority { get; private set; } = VoiceChatPriority.Distance;

        /// <summary>
        /// マウスカーソル表示非許可シーン中に移動操作表示を行うかどうか
        /// </summary>
        public MouseMoveShowHide mouseMoveShowHide { get; private set; } = MouseMoveShowHide.Hide;

        /// <summary>
        /// LRに移動を割当てるか、ロールを割当てるか
        /// </summary>
        public LRInputOperation lrInputOperation { get; private set; } = LRInputOperation.Move;

        /// <summary>
        /// VR有効時のローカルモーションの変換タイプ
        /// </summary>
        public VRLocomotionType vrLocomotionType { get; private set; } = VRLocomotionType.Holoport;

        /// <summary>
        /// VR有効時の視界以上に離れた箇所への移動方法
        /// </summary>
        public VRParallelMovementType vrParallelMovementType { get; private set; } = VRParallelMovementType.Warp;

        /// <summary>
        /// VR有効時の方向転換方法
        /// </summary>
        public VRTurnType vrTurnType { get; private set; } = VRTurnType.Warp;

        /// <summary>
        /// 音声通話時の思いつきスタンプ音を聞こえるようにするか
        /// </summary>
        public bool intercomSound { get; private set; } = true;

        /// <summary>
        /// 放送音声チャットの設定
        /// </summary>
        public VoiceChatBroadcast voiceChatBroadcast { get; private set; } = VoiceChatBroadcast.Normal3D;

        /// <summary>
        /// フレームレート
        /// </summary>
        public FrameRate frameRate { get; private set; } = FrameRate.FPS15;

        /// <summary>
        /// チャット吹き出し拡張表示
        /// </summary>
        public bool chatBoxSize { get; private set; } = false;

        /// <summary>
        /// チャット吹き出し表示
        /// </summary>
        public bool visibleChatBox { get; private set; } = true;

        /// <summary>
        /// ボイスチャットユーザー一覧表示
        /// </summary>
        public bool visibleVoiceChatUserList { get; private set; } = true;

        /// <summary>
        /// XRCloud通知設定
        /// </summary>
        public NotificationService notification { get; private set; }

        ///<summary>
        /// アセットバンドルの使用確認設定
        ///</summary>
        public bool confirmAssetBundle { get; private set; } = true;

        ///<summary>
        /// アセットバンドルを使用したフラグ
        ///</summary>
        public bool loadedAssetBundle { get; private set; } = false;

        /// <summary>
        /// AppParamを読み込みセット
        /// </summary>
        /// <param name="productId">使用するAppParamのモード名</param>
        /// <param name="buildMode">productIdが取得できない場合に指定</param>
        public void SetAppParamData(string productId, string buildMode)
        {
            // Reads the Params/AppParam text asset from Resources, deserializes it with
            // JsonUtility and keeps the entry chosen by GetData. A second call replaces the
            // earlier selection.
            var jsonText = Resources.Load<TextAsset>("Params/AppParam").text;
            var appParam = JsonUtility.FromJson<AppParam>(jsonText);
            appParamData_ = appParam.GetData(productId, buildMode);
        }

        /// <summary>
        /// アプリケーション版数取得
        /// </summary>
        /// <param name="bundleVersion">略</param>
        /// <returns>アプリケーション版数（’000000000’形式の数値を返す）</returns>
        public int BuildVersion(string bundleVersion = null)
        {
            // Returns 0 in three cases: no AppParam entry was selected, no version string is
            // available for the device, or the string does not start with the number-number-number
            // shape the pattern expects.
            int version = 0;

            if (appParamData_ != null)
            {
                // An explicit bundleVersion argument takes precedence over the entry's per-device
                // values. Only a null or empty argument triggers the device lookup.
                if (string.IsNullOrEmpty(bundleVersion))
                {

                    // Picks the version string for the requested device. Any other device type
                    // leaves bundleVersion empty, and the method then returns 0.
                    switch (DeviceTypeManager.Instance.RequestDevice)
                    {
                        case DeviceTypeManager.RequestDeviceType.Win:
                            bundleVersion = appParamData_.version_windows;
                            break;

                        case DeviceTypeManager.RequestDeviceType.Vive:
                            bundleVersion = appParamData_.version_vive;
                            break;

                        case DeviceTypeManager.RequestDeviceType.Android:
                            bundleVersion = appParamData_.version_android;
                            break;

                        case DeviceTypeManager.RequestDeviceType.Ios:
                            bundleVersion = appParamData_.version_ios;
                            break;

                        case DeviceTypeManager.RequestDeviceType.Mac:
                            bundleVersion = appParamData_.version_mac;
                            break;

                        default:
                            break;
                    }
                }

                // "1.1.10"を数値(001001010)に変換し返す
                if (!string.IsNullOrEmpty(bundleVersion))
                {
                    // The pattern is anchored only at the start, so text after the third number is
                    // ignored: "2.3.4-rc" still yields 2, 3 and 4.
                    Regex regexTop = new Regex(@"^(\d+).(\d+).(\d+)");
                    var match = regexTop.Match(bundleVersion);
                    if (match.Groups.Count == 4)
                    {
                        // TryParse sets its out value to 0 when it fails, so a part that cannot be
                        // parsed counts as 0.
                        Int32.TryParse(String.Format("{0}", match.Groups[1]), out var major);
                        Int32.TryParse(String.Format("{0}", match.Groups[2]), out var minor);
                        Int32.TryParse(String.Format("{0}", match.Groups[3]), out var patch);
                        // Each part is zero-padded to three digits and the nine-digit string is
                        // parsed back. "1.1.10" becomes "001001010", stored as 1001010, and
                        // "2.0.3" gives 2000003. While every part stays below 1000, a later
                        // version gives a larger integer. A part of 1000 or more adds digits, and
                        // if the string then exceeds the Int32 range, TryParse fails and version
                        // becomes 0.
                        Int32.TryParse(String.Format("{0:D3}{1:D3}{2:D3}", major, minor, patch), out version);
                    }
                }
            }

            return version;
        }

        /// <summary>
        /// 環境初期化
        /// </summary>
        public void Clear()
        {
            // Deletes every environment key, including the account token, character UUID,
            // AutoLoginEnabled and OptionSoundMicDevice, then saves the environment store.
            SaveDataManager.DeleteAll_Environment();
            SaveDataManager.Save_Environment();
        }

        /// <summary>
        /// 環境に適応する
        /// </summary>
        public void Reflect()
        {
            // Options are stored as whole percentages and divided by 100 here, so camAngleSpeed
            // 100 gives mouseSpeed 1.0 and 50 gives 0.5. Reflect reads the current in-memory
            // values. Call it after RestoreEnvSetting, or after a Set method whose change should
            // reach these managers.
            SingletonMonoBehaviour<MoveManager>.Instance.mouseSpeed = ((float)camAngleSpeed) / 100;
            SingletonMonoBehaviour<MoveController>.Instance.MoveTypeLRisRoll = lrInputOperation == LRInputOperation.Roll;
            // Each mixer channel gets its own volume as a 0 to 1 factor; soundVolumeApp 50 becomes
            // 0.5.
            IWSound.SetMixerVolume(AudioType.MASTER, (float)soundVolumeMaster / 100);
            IWSound.SetMixerVolume(AudioType.APP, (float)soundVolumeApp / 100);
            IWSound.SetMixerVolume(AudioType.WORLD, (float)soundVolumeWorld / 100);
            IWSound.SetMixerVolume(AudioType.SE, (float)soundVolumeSE / 100);
            IWSound.SetMixerVolume(AudioType.MOVIE, (float)soundVolumeMovie / 100);
            // Voice volume goes to the VOICE mixer here and, a few lines below, to the voice chat
            // output multiplied by the master volume. Voice 50 with master 80 gives an output of
            // 0.5 × 0.8 = 0.4, so master scales voice chat as well.
            IWSound.SetMixerVolume(AudioType.VOICE, (float)soundVolumeVoice / 100);

            //マイクデバイスをセット
            SoundDeviceChangeManager.Instance.UpdateMicDevice();
            // The device list is refreshed before the saved device name is selected.
            // soundMicDeviceSetting comes from the environment store, so every user on this
            // install shares it.
            SoundDeviceChangeManager.Instance.SetMicDeviceChange(soundMicDeviceSetting, null);

            //マイク感度をセット
            MMVVServiceManager.Instance.SetMicLevel((float)soundVolumeMicSensitive / 100);

            //音声通話音量をセット
            MMVVServiceManager.Instance.SetOutputVolume(((float)soundVolumeVoice / 100) * ((float)soundVolumeMaster / 100));
        }

        /// <summary>
        /// (ユーザー別データ)環境情報リストア
        /// </summary>
        public void RestoreEnvSetting()
        {
            // AutoLoginEnabled lives in the environment store and is read before the login check,
            // so it is restored even when nobody is logged in. Every value after the check needs a
            // character UUID.
            AutoLoginEnabled = SaveDataManager.GetBool_Environment("AutoLoginEnabled", false);

            // 未ログイン時は以降を処理しない
            if (UserInfoManager.Instance.UserInfo?.LoginInfo?.characterUuid == null)
            {
                // With no character UUID, the instance properties keep their current values: the
                // initializers, or the values from an earlier restore.
                return;
            }

            // Each read passes the default used when the key is missing. The key strings must stay
            // equal to those in the matching Set method, or saved choices would no longer be
            // found.
            tipEffect = SaveDataManager.GetBool_UserData(
                UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid, "OptionTipEffect", true
            );

            IsThumbnailAuto = SaveDataManager.GetBool_UserData(
                UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid, "OptionThumbnailAuto", true
            );

            showPlayerNamePlate = SaveDataManager.GetBool_UserData(
                UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid, "OptionShowPlayerNameplate", true
            );

            showOtherNamePlate = SaveDataManager.GetBool_UserData(
                UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid, "OptionShowNamePlate", true
            );

            showChatCallout = SaveDataManager.GetBool_UserData(
                UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid, "OptionShowChatCallout", true
            );

            showOnlineStatus = SaveDataManager.GetBool_UserData(
                UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid, "OptionShowOnlineStatus", true
            );

            friendRequest = SaveDataManager.GetBool_UserData(
                UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid, "OptionFriendRequest", true
            );

            camXReverse = SaveDataManager.GetBool_UserData(
                UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid, "OptionCameraXReverse", false
            );

            camYReverse = SaveDataManager.GetBool_UserData(
                UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid, "OptionCameraYReverse", false
            );

            // A missing key yields the literal 1 here. The property initializer uses
            // (int)CameraViewType.Tps, whose number is defined outside this class.
            camViewType = SaveDataManager.GetInt_UserData(
                UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid,
                "OptionCameraViewType",
                1
            );

            // Reads the notification JSON under the same character UUID checked above, before the
            // camera and sound values.
            RestoreNotificationSetting();

            //①プライバシー設定、②カメラ設定、③音響設定
            //「ビルド設定で上書きしたいものは」の順で明示的にデフォルトを書いておく。
            camAngleSpeed = SaveDataManager.GetInt_UserData(
                UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid, "OptionCameraAngleSpeed", 100
            );

            soundVolumeMaster = SaveDataManager.GetInt_UserData(
                UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid, "OptionSoundVolumeMaster", 100
            );

            soundVolumeApp = SaveDataManager.GetInt_UserData(
                UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid, "OptionSoundVolumeApp", 50
            );

            soundVolumeWorld = SaveDataManager.GetInt_UserData(
                UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid, "OptionSoundVolumeWorld", 50
            );
            // The SE default depends on the project. A Life user with no saved value gets 30, and
            // everyone else gets 50; a saved value is used as stored in both cases.
            if (projectId == ProjectId.Life)
            {
                soundVolumeSE = SaveDataManager.GetInt_UserData(
                    UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid, "OptionSoundVolumeSe", 30
                );
            }
            else
            {
                soundVolumeSE = SaveDataManager.GetInt_UserData(
                    UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid, "OptionSoundVolumeSe", 50
                );
            }

            intercomSound = SaveDataManager.GetBool_UserData(
                UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid, "OptionIntercomSound", true
            );

            soundVolumeMovie = SaveDataManager.GetInt_UserData(
                UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid, "OptionSoundVolumeMovie", 50
            );

            // A Pike user with no saved voice volume starts at 70, and everyone else at 50.
            if (projectId == ProjectId.Pike)
            {
                soundVolumeVoice = SaveDataManager.GetInt_UserData(
                    UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid, "OptionSoundVolumeVoice", 70
                );
            }
            else
            {
                soundVolumeVoice = SaveDataManager.GetInt_UserData(
                    UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid, "OptionSoundVolumeVoice", 50
                );
            }

            soundVolumeMicSensitive = SaveDataManager.GetInt_UserData(
                UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid, "OptionSoundVolumeMicSensitive", 50
            );

            // Read from the environment store without the UUID, matching SetSoundMicDeviceSetting,
            // so the microphone choice belongs to the install rather than to one user.
            soundMicDeviceSetting = SaveDataManager.GetString_Environment("OptionSoundMicDevice", "");

            shareWebCameraDeviceSetting = SaveDataManager.GetString_UserData(
                UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid, "OptionShareWebCameraDevice", ""
            );

            // Echo cancellation and noise suppression are not stored in this class. The saved
            // flags go straight into MMVVEngineManager, and SetEchoCanceller and
            // SetNoiseSuppression compare against that manager's current value.
            mmvv.MMVVEngineManager.Instance.echoCancellerEnabled = SaveDataManager.GetBool_UserData(
                UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid, "OptionSoundEchoCanceller", true
            );

            mmvv.MMVVEngineManager.Instance.enableNoiseSuppression = SaveDataManager.GetBool_UserData(
                UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid, "OptionSoundNoiseSuppression", true
            );

            // Saved as an integer. Convert.ToBoolean turns 0 into false and any non-zero stored
            // value into true.
            firstStartNameSetting = Convert.ToBoolean(SaveDataManager.GetInt_UserData(
                UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid, "OptionFirstStartNameSetting", 0)
            );

            // Both branches cap the saved count at 100 and differ only in the default for a
            // missing key: 25 for Pike, 30 otherwise. A stored 150 becomes 100, while any value of
            // 100 or less, including 0, passes through unchanged.
            if (projectId == ProjectId.Pike) {
                var max = 100;
                avatarDisplayNum = SaveDataManager.GetInt_UserData(
                    UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid, "OptionAvatarDisplayNum", 25
                );
                if (avatarDisplayNum > max)
                {
                    avatarDisplayNum = max;
                }
            }
            else {
                var def = 30;
                var max = 100;
                avatarDisplayNum = SaveDataManager.GetInt_UserData(
                    UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid, "OptionAvatarDisplayNum", def
                );
                if (avatarDisplayNum > max)
                {
                    avatarDisplayNum = max;
                }
            }

            // Avatar priority defaults to Distance for Pike and to Staff for every other project.
            // Both branches default mouseMoveShowHide to Hide. Stored integers are cast straight
            // to the enums.
            if (projectId == ProjectId.Pike) {
                avatarDisplayPriority = (AvatarDisplayPriority)SaveDataManager.GetInt_UserData(
                    UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid, "OptionAvatarDisplayPriority",
                    (int)AvatarDisplayPriority.Distance
                );
                mouseMoveShowHide = (MouseMoveShowHide)SaveDataManager.GetInt_UserData(
                    UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid, "OptionMouseMoveShowhide",
                    (int)AppConfig.MouseMoveShowHide.Hide
                );
            }
            else {
                avatarDisplayPriority = (AvatarDisplayPriority)SaveDataManager.GetInt_UserData(
                    UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid, "OptionAvatarDisplayPriority",
                    (int)AvatarDisplayPriority.Staff
                );
                mouseMoveShowHide = (MouseMoveShowHide)SaveDataManager.GetInt_UserData(
                    UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid, "OptionMouseMoveShowhide",
                    (int)AppConfig.MouseMoveShowHide.Hide
                );
            }

            // Voice chat priority defaults to Staff in every project.
            voiceChatPriority = (VoiceChatPriority)SaveDataManager.GetInt_UserData(
                UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid, "OptionVoiceChatPriority",
                (int)VoiceChatPriority.Staff
            );
            // The default is Move for Pike and for non-PC devices, and Roll for PC outside Pike. A
            // saved choice overrides it. This method does not pass the result to MoveController;
            // Reflect does.
            if (projectId == ProjectId.Pike) {
                lrInputOperation = (LRInputOperation)SaveDataManager.GetInt_UserData(
                    UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid, "OptionLrInputOperation", (int)LRInputOperation.Move
                );
            } else if (DeviceTypeManager.Instance.device == DeviceTypeManager.Device.Pc) {
                lrInputOperation = (LRInputOperation)SaveDataManager.GetInt_UserData(
                    UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid, "OptionLrInputOperation", (int)LRInputOperation.Roll
                );
            } else {
                lrInputOperation = (LRInputOperation)SaveDataManager.GetInt_UserData(
                    UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid, "OptionLrInputOperation", (int)LRInputOperation.Move
                );
            }

            voiceChatBroadcast = (VoiceChatBroadcast)SaveDataManager.GetInt_UserData(
                UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid, "OptionVoiceChatBroadcast",
                (int)VoiceChatBroadcast.Normal3D
            );
            // The replacement happens in memory only. The stored value stays Mic3D until
            // SetVoiceChatBroadcast writes a new one.
            if (voiceChatBroadcast == VoiceChatBroadcast.Mic3D)
            {
                voiceChatBroadcast = VoiceChatBroadcast.Normal3D;
            }
            // The default is FPS30 for Pike, and FPS15 for smartphones and all other devices.
            if (projectId == ProjectId.Pike) {
                frameRate = (FrameRate)SaveDataManager.GetInt_UserData(
                    UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid, "OptionFramerate", (int)FrameRate.FPS30
                );
            }
            else if (DeviceTypeManager.Instance.device == DeviceTypeManager.Device.Smartphone) {
                frameRate = (FrameRate)SaveDataManager.GetInt_UserData(
                    UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid, "OptionFramerate", (int)FrameRate.FPS15
                );
            }
            else {
                frameRate = (FrameRate)SaveDataManager.GetInt_UserData(
                    UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid, "OptionFramerate", (int)FrameRate.FPS15
                );
            }
            // Applied immediately, unlike most restored options, which wait for Reflect.
            // UpdateFrameRate(false) returns to this value after a fixed rate was set.
            Application.targetFrameRate = (int)frameRate;

            // These three keys have no Option prefix, unlike the other user keys; the chat setters
            // write the same strings.
            chatBoxSize = SaveDataManager.GetBool_UserData(UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid, "ChatBoxSize", false);
            visibleChatBox = SaveDataManager.GetBool_UserData(UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid, "VisibleChatBox", true);
            visibleVoiceChatUserList = SaveDataManager.GetBool_UserData(UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid, "VisibleVoiceChatUserList", true);

            // The blocks just below can override these reads. SetConfirmAssetBundle changes
            // confirmAssetBundle and also writes it back to save data.
            confirmAssetBundle = SaveDataManager.GetBool_UserData(UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid, "OptionConfirmAssetbundle", true);
            loadedAssetBundle = SaveDataManager.GetBool_UserData(UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid, "OptionLoadedAssetbundle", false);

            // Order matters. In the Basic flow, confirmation is set to true first. If
            // UseAssetBundle is also true, as it is initially, the next block sets it to false, so
            // the last write wins. Either block also forces NeedAssetBundle on, which makes
            // EmoteEnabled true.
            if (AppConfig.flowType == AppConfig.FlowType.Basic)
            {
                SetConfirmAssetBundle(true);
                NeedAssetBundle = true;
            }

            if (UseAssetBundle)
            {
                // アセットバンドル使用確認OFFにしてDELTA側バンドルファイルを使用可にすることでDELTAのスタッフアバターを表示できるようにする
                SetConfirmAssetBundle(false);
                NeedAssetBundle = true;
            }

            if (projectId == ProjectId.Life)
            {
                OpenMessageUsageEnabledId = AppConfig.MessageUsageEnabledId.Organizer; // 関係者以外は接続直後のお知らせ情報を表示しない
            }
            else
            {
                OpenMessageUsageEnabledId = AppConfig.MessageUsageEnabledId.All; // 開始時に情報メッセージを使用するか
            }

            // Turned back on by every restore that gets past the login check, whatever it held
            // before.
            MaintenanceCheckEnabled = true; // メンテナンスチェック可
        }

        private void RestoreNotificationSetting()
        {
            // When nothing is stored, the fallback is the JSON of GetNotificationDefault. A new
            // user therefore starts with every notification on, and both cases go through the same
            // deserialization.
            var json = SaveDataManager.GetString_UserData(
                UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid, "OptionNotificationSetting", JsonUtility.ToJson(GetNotificationDefault())
            );
            notification = JsonUtility.FromJson<NotificationService>(json);
        }

        /// <summary>
        /// Builds a new value with all six flags on. It serves as the restore default and is public
        /// for callers that want the default set.
        /// </summary>
        public static NotificationService GetNotificationDefault()
        {
            return new NotificationService
            {
                infomation = true,
                eventOpening = true,
                recvDirectMessage = true,
                recvFriendRequest = true,
                circleInvitation = true,
                circleMembershipAppl = true
            };
        }

        /// <summary>
        /// Serializes the whole notification setting and stores it under one key. It reads the
        /// character UUID without null checks, so it needs a logged-in user.
        /// </summary>
        public void SaveNotificationSetting()
        {
            string json = JsonUtility.ToJson(notification);
            SaveDataManager.SetString_UserData(UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid, "OptionNotificationSetting", json);
        }

        /// <summary>
        /// ヒント表示のセット
        /// </summary>
        public bool SetTipEffect(bool value)
        {
            // Every Set method below follows this pattern. It compares with the current value, and
            // only on a change updates memory, writes under the key RestoreEnvSetting reads, and
            // returns true. An unchanged value returns false and writes nothing. Each reads
            // UserInfo.LoginInfo.characterUuid without null checks, so it needs a logged-in user.
            if (tipEffect != value)
            {
                tipEffect = value;
                SaveDataManager.SetBool_UserData(UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid, "OptionTipEffect", tipEffect);
                return true;
            }
            return false;
        }

        /// <summary>
        /// サムネイル自動取得のセット
        /// </summary>
        public bool SetThumbnailAuto(bool value)
        {
            if (IsThumbnailAuto != value)
            {
                IsThumbnailAuto = value;
                SaveDataManager.SetBool_UserData(UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid, "OptionThumbnailAuto", IsThumbnailAuto);
                return true;
            }
            return false;
        }

        /// <summary>
        /// 名前表示（自分）
        /// </summary>
        public bool SetPlayerNameplateDisplay(bool value)
        {
            // The player's own nameplate uses the key OptionShowPlayerNameplate. The other-player
            // setter below uses OptionShowNamePlate, so keep the two keys distinct.
            if (showPlayerNamePlate != value)
            {
                showPlayerNamePlate = value;
                SaveDataManager.SetBool_UserData(UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid, "OptionShowPlayerNameplate", showPlayerNamePlate);
                return true;
            }
            return false;
        }

        /// <summary>
        /// 名前表示（他プレイヤー）
        /// </summary>
        public bool SetNameplateDisplay(bool value)
        {
            if (showOtherNamePlate != value)
            {
                showOtherNamePlate = value;
                SaveDataManager.SetBool_UserData(UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid, "OptionShowNamePlate", showOtherNamePlate);
                return true;
            }
            return false;
        }

        /// <summary>
        /// チャット表示
        /// </summary>
        public bool SetChatCalloutDisplay(bool value)
        {
            if (showChatCallout != value)
            {
                showChatCallout = value;
                SaveDataManager.SetBool_UserData(UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid, "OptionShowChatCallout", showChatCallout);
                return true;
            }
            return false;
        }

        /// <summary>
        /// 様子・ヨウス表示
        /// </summary>
        public bool SetOnlineStatusDisplay(bool value)
        {
            if (showOnlineStatus != value)
            {
                showOnlineStatus = value;
                SaveDataManager.SetBool_UserData(UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid, "OptionShowOnlineStatus", showOnlineStatus);
                return true;
            }
            return false;
        }

        /// <summary>
        /// フレンド申請受付設定
        /// </summary>
        public bool SetFriendRequest(bool value)
        {
            if (friendRequest != value)
            {
                friendRequest = value;
                SaveDataManager.SetBool_UserData(UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid, "OptionFriendRequest", friendRequest);
                return true;
            }
            return false;
        }

        /// <summary>
        /// カメラ移動速度
        /// </summary>
        public bool SetCameraAngleSpeed(int value)
        {
            // Stored as a percentage. Reflect later divides it by 100 for MoveManager.mouseSpeed,
            // so 150 means 1.5 times. The range is not checked here, and the new speed reaches
            // MoveManager only when Reflect runs.
            if (camAngleSpeed != value)
            {
                camAngleSpeed = value;
                SaveDataManager.SetInt_UserData(UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid, "OptionCameraAngleSpeed", camAngleSpeed);
                return true;
            }
            return false;
        }

        /// <summary>
        /// カメラX反転
        /// </summary>
        public bool SetReverseCameraX(bool value)
        {
            if (camXReverse != value)
            {
                camXReverse = value;
                SaveDataManager.SetBool_UserData(UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid, "OptionCameraXReverse", camXReverse);
                return true;
            }
            return false;
        }

        /// <summary>
        /// カメラY反転
        /// </summary>
        public bool SetReverseCameraY(bool value)
        {
            if (camYReverse != value)
            {
                camYReverse = value;
                SaveDataManager.SetBool_UserData(UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid, "OptionCameraYReverse", camYReverse);
                return true;
            }
            return false;
        }

        /// <summary>
        /// カメラ視点設定
        /// </summary>
        public bool SetCameraViewType(int value)
        {
            if (camViewType != value)
            {
                camViewType = value;
                SaveDataManager.SetInt_UserData(UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid, "OptionCameraViewType", camViewType);
                return true;
            }
            return false;
        }

        /// <summary>
        /// マスターボリュームのセット
        /// </summary>
        public bool SetSoundVolumeMaster(int value)
        {
            // Volume setters update only memory and save data. The mixer and voice output change
            // when Reflect next runs.
            if (soundVolumeMaster != value)
            {
                soundVolumeMaster = value;
                SaveDataManager.SetInt_UserData(UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid, "OptionSoundVolumeMaster", soundVolumeMaster);
                return true;
            }
            return false;
        }

        /// <summary>
        /// アプリボリュームのセット
        /// </summary>
        public bool SetSoundVolumeApp(int value)
        {
            if (soundVolumeApp != value)
            {
                soundVolumeApp = value;
                SaveDataManager.SetInt_UserData(UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid, "OptionSoundVolumeApp", soundVolumeApp);
                return true;
            }
            return false;
        }

        /// <summary>
        /// ワールドボリュームのセット
        /// </summary>
        public bool SetSoundVolumeWorld(int value)
        {
            if (soundVolumeWorld != value)
            {
                soundVolumeWorld = value;
                SaveDataManager.SetInt_UserData(UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid, "OptionSoundVolumeWorld", soundVolumeWorld);
                return true;
            }
            return false;
        }

        /// <summary>
        /// SEボリュームのセット
        /// </summary>
        public bool SetSoundVolumeSE(int value)
        {
            if (soundVolumeSE != value)
            {
                soundVolumeSE = value;
                SaveDataManager.SetInt_UserData(UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid, "OptionSoundVolumeSe", soundVolumeSE);
                return true;
            }
            return false;
        }

        /// <summary>
        /// 動画ボリューム
        /// </summary>
        public bool SetSoundVolumeMovie(int value)
        {
            if (soundVolumeMovie != value)
            {
                soundVolumeMovie = value;
                SaveDataManager.SetInt_UserData(UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid, "OptionSoundVolumeMovie", soundVolumeMovie);
                return true;
            }
            return false;
        }

        /// <summary>
        /// ボイスチャットボリューム
        /// </summary>
        public bool SetSoundVolumeVoice(int value)
        {
            if (soundVolumeVoice != value)
            {
                soundVolumeVoice = value;
                SaveDataManager.SetInt_UserData(UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid, "OptionSoundVolumeVoice", soundVolumeVoice);
                return true;
            }
            return false;
        }


        /// <summary>
        /// マイク入力感度
        /// </summary>
        public bool SetSoundVolumeMicSensitive(int value)
        {
            if (soundVolumeMicSensitive != value)
            {
                soundVolumeMicSensitive = value;
                SaveDataManager.SetInt_UserData(UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid, "OptionSoundVolumeMicSensitive", soundVolumeMicSensitive);
                return true;
            }
            return false;
        }

        /// <summary>
        /// マイクデバイス設定
        /// </summary>
        public bool SetSoundMicDeviceSetting(string value)
        {
            // Written to the environment store, not per user, matching the read in
            // RestoreEnvSetting.
            if (soundMicDeviceSetting != value)
            {
                soundMicDeviceSetting = value;
                SaveDataManager.SetString_Environment("OptionSoundMicDevice", soundMicDeviceSetting);
                return true;
            }
            return false;
        }

        /// <summary>
        /// 画面共有に使うWebカメラデバイス設定
        /// </summary>
        public bool SetShareWebCameraDeviceSetting(string value)
        {
            // Unlike the microphone device, the screen-share camera device is saved per character.
            if (shareWebCameraDeviceSetting != value)
            {
                shareWebCameraDeviceSetting = value;
                SaveDataManager.SetString_UserData(UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid, "OptionShareWebCameraDevice", shareWebCameraDeviceSetting);
                return true;
            }
            return false;
        }

        /// <summary>
        /// エコーキャンセラー有効化
        /// </summary>
        public bool SetEchoCanceller(bool value)
        {
            // Compares and sets the flag held by MMVVEngineManager, so the engine gets the change
            // immediately. The saved value is read back from the engine after the assignment.
            if (mmvv.MMVVEngineManager.Instance.echoCancellerEnabled != value)
            {
                mmvv.MMVVEngineManager.Instance.echoCancellerEnabled = value;
                SaveDataManager.SetBool_UserData(UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid, "OptionSoundEchoCanceller", mmvv.MMVVEngineManager.Instance.echoCancellerEnabled);

                return true;
            }
            return false;
        }

        /// <summary>
        /// ノイズサプレッション有効化
        /// </summary>
        public bool SetNoiseSuppression(bool value)
        {
            // Same pattern as SetEchoCanceller, applied to the engine's noise suppression flag.
            if (mmvv.MMVVEngineManager.Instance.enableNoiseSuppression != value)
            {
                mmvv.MMVVEngineManager.Instance.enableNoiseSuppression = value;
                SaveDataManager.SetBool_UserData(UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid, "OptionSoundNoiseSuppression", mmvv.MMVVEngineManager.Instance.enableNoiseSuppression);
                return true;
            }
            return false;
        }

        /// <summary>
        /// ゲイン制限有効化
        /// </summary>
        public bool SetGainControl(bool value)
        {
            return false;
        }

        /// <summary>
        /// レイテンシー
        /// </summary>
        /// <param name="value">falseでBestPerformance trueでLowLatency</param>
        public void SetLowLatency(bool value)
        {
            // Unlike the other setters, this one returns no change flag. It writes
            // OptionLowLatency only when the value differs.
            if (lowLatencySetting != value)
            {
                lowLatencySetting = value;
                SaveDataManager.SetBool_UserData(UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid, "OptionLowLatency", value);
            }
        }

        /// <summary>
        /// レイテンシーモードの変更
        /// </summary>
        /// <param name="_enable">true:Low Latency false:Best Performance</param>
        public void ChangeLowLatency(bool _enable, bool resetFlag = false)
        {
        }

        /// <summary>
        /// 初回名前設定フラグ
        /// </summary>
        public bool SetFirstStartNameSetting(bool value)
        {
            // Saved as 0 or 1 through Convert.ToInt32, matching the integer read and conversion in
            // RestoreEnvSetting.
            if (firstStartNameSetting != value)
            {
                firstStartNameSetting = value;
                SaveDataManager.SetInt_UserData(UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid, "OptionFirstStartNameSetting", Convert.ToInt32(firstStartNameSetting));
                return true;
            }
            return false;
        }

        /// <summary>
        /// 最大アバター表示数
        /// </summary>
        public bool SetAvatarDisplayNum(int value)
        {
            // No cap is applied here. RestoreEnvSetting limits the value to 100 only when loading,
            // so a value of 120 stays 120 for the session and becomes 100 after the next restore.
            if (avatarDisplayNum != value)
            {
                avatarDisplayNum = value;
                SaveDataManager.SetInt_UserData(UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid, "OptionAvatarDisplayNum", avatarDisplayNum);
                return true;
            }
            return false;
        }

        /// <summary>
        /// アバター表示優先順項目
        /// </summary>
        public bool SetAvatarDisplayPriority(AvatarDisplayPriority value)
        {
            // Stored as the enum's integer value, which RestoreEnvSetting casts back.
            if (avatarDisplayPriority != value)
            {
                avatarDisplayPriority = value;
                SaveDataManager.SetInt_UserData(UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid, "OptionAvatarDisplayPriority", (int)avatarDisplayPriority);
                return true;
            }
            return false;
        }

        /// <summary>
        /// ボイスチャット優先順項目
        /// </summary>
        public bool SetVoiceChatPriority(VoiceChatPriority value)
        {
            if (voiceChatPriority != value)
            {
                voiceChatPriority = value;
                SaveDataManager.SetInt_UserData(UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid, "OptionVoiceChatPriority", (int)voiceChatPriority);
                return true;
            }
            return false;
        }

        /// <summary>
        /// マウスカーソル表示非許可シーン中に移動操作表示を行うかどうか
        /// </summary>
        public bool SetMouseMoveShowHide(MouseMoveShowHide value)
        {
            // The new value is always kept in memory and reported as a change. It is written to
            // save data only while ShowMoveControl is false, so with ShowMoveControl true the
            // choice lasts only until the next restore.
            if (mouseMoveShowHide != value)
            {
                mouseMoveShowHide = value;
                if (!ShowMoveControl)
                {
                    SaveDataManager.SetInt_UserData(UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid, "OptionMouseMoveShowhide", (int)mouseMoveShowHide);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// LR入力時の処理
        /// </summary>
        public bool SetLRInputOperation(LRInputOperation value)
        {
            if (lrInputOperation != value)
            {
                lrInputOperation = value;
                SaveDataManager.SetInt_UserData(UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid, "OptionLrInputOperation", (int)lrInputOperation);
                // Unlike most setters, this one passes the choice to MoveController immediately:
                // Roll sets MoveTypeLRisRoll to true and Move sets it to false.
                SingletonMonoBehaviour<MoveController>.Instance.MoveTypeLRisRoll = lrInputOperation == AppConfig.LRInputOperation.Roll;
                return true;
            }
            return false;
        }

        /// <summary>
        /// このアプリで使用するVRの,ローカルモーション変換タイプのセット
        /// </summary>
        public bool SetVRLocomotionType(VRLocomotionType value)
        {
            if (vrLocomotionType != value)
            {
                vrLocomotionType = value;
                SaveDataManager.SetInt_UserData(UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid, "OptionVRLocomotionType", (int)vrLocomotionType);
                // Passed to MoveController immediately: Holoport sets IsVRLocomotionTypeHoloPort
                // to true and Teleloport sets it to false.
                SingletonMonoBehaviour<MoveController>.Instance.IsVRLocomotionTypeHoloPort = vrLocomotionType == AppConfig.VRLocomotionType.Holoport;
                return true;
            }
            return false;
        }

        /// <summary>
        /// このアプリで使用するVR,VR有効時の視界以上に離れた箇所への移動方法のセット
        /// </summary>
        public bool SetVRParallelMovementType(VRParallelMovementType value)
        {
            // Saved under OptionVRParallelMovementType, then mirrored to MoveController as a Warp
            // or not-Warp flag.
            if (vrParallelMovementType != value)
            {
                vrParallelMovementType = value;
                SaveDataManager.SetInt_UserData(UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid, "OptionVRParallelMovementType", (int)vrParallelMovementType);
                // アプリで触るファクトリに伝達
                SingletonMonoBehaviour<MoveController>.Instance.IsVRParallelMovementTypeWarp = vrParallelMovementType == AppConfig.VRParallelMovementType.Warp;
                return true;
            }
            return false;
        }

        /// <summary>
        /// このアプリで使用するVR,VR有効時の方向転換方法のセット
        /// </summary>
        public bool SetVRTurnType(VRTurnType value)
        {
            // Saved under OptionVRTurnType, then mirrored to MoveController as a Warp or not-Warp
            // flag.
            if (vrTurnType != value)
            {
                vrTurnType = value;
                SaveDataManager.SetInt_UserData(UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid, "OptionVRTurnType", (int)vrTurnType);
                // アプリで触るファクトリに伝達
                SingletonMonoBehaviour<MoveController>.Instance.IsVRTurnTypeWarp = vrTurnType == AppConfig.VRTurnType.Warp;
                return true;
            }
            return false;
        }

        /// <summary>
        /// 放送音声チャットの設定
        /// </summary>
        public bool SetVoiceChatBroadcast(VoiceChatBroadcast value)
        {
            // Accepts and saves any member, Mic3D included. RestoreEnvSetting turns a saved Mic3D
            // into Normal3D on the next load.
            if (voiceChatBroadcast != value)
            {
                voiceChatBroadcast = value;
                SaveDataManager.SetInt_UserData(UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid, "OptionVoiceChatBroadcast", (int)voiceChatBroadcast);
                return true;
            }
            return false;
        }

        /// <summary>
        /// フレームレート
        /// </summary>
        public bool SetFrameRate(FrameRate value)
        {
            // Only stores the choice. Application.targetFrameRate changes when RestoreEnvSetting
            // or UpdateFrameRate(false) next runs.
            if (frameRate != value)
            {
                frameRate = value;
                SaveDataManager.SetInt_UserData(UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid, "OptionFramerate", (int)frameRate);
                return true;
            }
            return false;
        }

        /// <summary>
        /// チャット吹き出し拡張表示
        /// </summary>
        public bool SetChatBoxSize(bool value)
        {
            if (chatBoxSize != value)
            {
                chatBoxSize = value;
                SaveDataManager.SetBool_UserData(UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid, "ChatBoxSize", chatBoxSize);
                return true;
            }
            return false;
        }

        /// <summary>
        /// チャット吹き出し表示
        /// </summary>
        public bool SetVisibleChatBox(bool value)
        {
            if (visibleChatBox != value)
            {
                visibleChatBox = value;
                SaveDataManager.SetBool_UserData(UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid, "VisibleChatBox", value);
                return true;
            }
            return false;
        }

        /// <summary>
        /// ボイスチャットユーザー一覧表示
        /// </summary>
        public bool SetVisibleVoiceChatUserList(bool value)
        {
            if (visibleVoiceChatUserList != value)
            {
                visibleVoiceChatUserList = value;
                SaveDataManager.SetBool_UserData(UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid, "VisibleVoiceChatUserList", value);
                return true;
            }
            return false;
        }

        /// <summary>
        /// フレームレート(VIVE)
        /// </summary>
        /// <param name="fix"></param>
        public void UpdateFrameRate(bool fix)
        {
            // With fix true, a fixed rate overrides the user's choice: 30 fps on smartphones and
            // 60 elsewhere. With fix false, the stored frameRate is applied again, so FPS15 gives
            // 15.
            if (fix)
            {
                if (DeviceTypeManager.Instance.device == DeviceTypeManager.Device.Smartphone)
                {
                    Application.targetFrameRate = (int)AppConfig.FrameRate.FPS30;
                }
                else
                {
                    Application.targetFrameRate = (int)AppConfig.FrameRate.FPS60;
                }
            }
            else
            {
                Application.targetFrameRate = (int)frameRate;
            }
        }

        /// <summary>
        /// XRCloud通知設定
        /// </summary>
        public bool SetNotification(NotificationService value, bool is_save = false)
        {
            // Replaces the whole setting and returns true even when nothing changed. With is_save
            // false, the new value is not written, and the next RestoreNotificationSetting loads
            // the stored one.
            notification = value;
            if (is_save)
            {
                SaveNotificationSetting();
            }
            return true;
        }

        /// <summary>
        /// XRCloud通知設定
        /// </summary>
        public bool SetNoticeInfomation(bool value, bool is_save = false)
        {
            // Each notice setter changes one flag on a local copy and assigns the copy back to the
            // property. It compares first, so an unchanged flag returns false, and it saves only
            // when is_save is true.
            if (notification.infomation != value)
            {
                var temp = notification;
                temp.infomation = value;
                notification = temp;
                if (is_save)
                {
                    SaveNotificationSetting();
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// XRCloud通知設定
        /// </summary>
        public bool SetNoticeEventOpening(bool value, bool is_save = false)
        {
            if (notification.eventOpening != value)
            {
                var temp = notification;
                temp.eventOpening = value;
                notification = temp;
                if (is_save)
                {
                    SaveNotificationSetting();
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// XRCloud通知設定
        /// </summary>
        public bool SetNoticeRecvDirectMessage(bool value, bool is_save = false)
        {
            if (notification.recvDirectMessage != value)
            {
                var temp = notification;
                temp.recvDirectMessage = value;
                notification = temp;
                if (is_save)
                {
                    SaveNotificationSetting();
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// XRCloud通知設定
        /// </summary>
        public bool SetNoticeRecvFriendRequest(bool value, bool is_save = false)
        {
            if (notification.recvFriendRequest != value)
            {
                var temp = notification;
                temp.recvFriendRequest = value;
                notification = temp;
                if (is_save)
                {
                    SaveNotificationSetting();
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// XRCloud通知設定
        /// </summary>
        public bool SetNoticeCircleInvitation(bool value, bool is_save = false)
        {
            if (notification.circleInvitation != value)
            {
                var temp = notification;
                temp.circleInvitation = value;
                notification = temp;
                if (is_save)
                {
                    SaveNotificationSetting();
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// XRCloud通知設定
        /// </summary>
        public bool SetNoticeCircleMembershipAppl(bool value, bool is_save = false)
        {
            if (notification.circleMembershipAppl != value)
            {
                var temp = notification;
                temp.circleMembershipAppl = value;
                notification = temp;
                if (is_save)
                {
                    SaveNotificationSetting();
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// アセットバンドルの使用確認
        /// </summary>
        public bool SetConfirmAssetBundle(bool value)
        {
            // RestoreEnvSetting also calls this, and the forced value is written back to save data
            // just as a user change would be.
            if (confirmAssetBundle != value)
            {
                confirmAssetBundle = value;
                SaveDataManager.SetBool_UserData(UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid, "OptionConfirmAssetbundle", confirmAssetBundle);
                return true;
            }
            return false;
        }

        /// <summary>
        /// アセットバンドルを使用したフラグセット
        /// </summary>
        public bool SetLoadedAssetBundle(bool value)
        {
            // Feeds EmoteEnabled: once this is true and saved, emotes stay enabled after later
            // restores even when NeedAssetBundle is false.
            if (loadedAssetBundle != value)
            {
                loadedAssetBundle = value;
                SaveDataManager.SetBool_UserData(UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid, "OptionLoadedAssetbundle", loadedAssetBundle);
                return true;
            }
            return false;
        }

        /// <summary>
        /// 思いつきスタンプ音を聞こえるようにするか
        /// </summary>
        public bool SetIntercomSound(bool value)
        {
            if (intercomSound != value)
            {
                intercomSound = value;
                SaveDataManager.SetBool_UserData(UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid, "OptionIntercomSound", intercomSound);
                return true;
            }
            return false;
        }

        /// <summary>
        /// インストール直後にstreamingAssetsフォルダからpersistentDataPathへマスターデータ（.dbファイル）をコピー
        /// </summary>
        public static void IosCopyMasterDataFromStreamingToPersistent()
        {
            // Does nothing outside the Life project.
            if (projectId != ProjectId.Life)
            {
                return;
            }
            // Creates the master folder under persistentDataPath when it is absent, before copying
            // into it.
            var pers = Application.persistentDataPath + "/master";
            if (!System.IO.Directory.Exists(pers))
            {
              System.IO.Directory.CreateDirectory(pers);
            }
            // Searches the iOS master folder under streamingAssetsPath recursively for .db files,
            // but copies each into the flat master folder under its file name alone. A file
            // already present there is not overwritten, and when two subfolders hold the same file
            // name, only the first one returned is copied.
            foreach (var str in System.IO.Directory.GetFiles(Application.streamingAssetsPath + "/iOS/master", "*.db", System.IO.SearchOption.AllDirectories))
            {
                var filename = System.IO.Path.GetFileName(str);
                var outfile = pers + "/" + filename;
                if (!System.IO.File.Exists(outfile))
                {
                    System.IO.File.Copy(str, outfile);
                }
            }
        }
    }
}

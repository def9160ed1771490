/*
 * Persists settings in two ways. Values tied to the running project and URL type go to Unity
 * PlayerPrefs under a prefixed key. Per-user values go to two JSON files per user UUID, one for
 * ints and one for strings, and are cached in memory by UUID. Initialize must run first, because
 * it builds both the folder path and the key prefix from AppConfig.projectId and
 * WebRequestManager.URLtype. User reads load a user's files on first access, and every user write
 * updates the cache and then rewrites that user's whole int or string file. Bools are kept as 0 or
 * 1 ints in both stores.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Delta.Utility;

using System.Linq;
using Delta.Core.Utility;
using Delta.Network.WebRequest;

namespace Delta.SaveData
{
    /// <summary>
    /// The constants in the key region are only names. Nothing here ties a key to the environment
    /// store or the user store, so the caller chooses the store by which method family it calls.
    /// </summary>
    public static class SaveDataManager
    {
        #region キー項目

        /// <summary>デルタワールドログイン情報保存</summary>
        public const string DELTA_LINK_LOGIN_SAVE = "DeltaLinkLoginSave";
        /// <summary>デルタワールドログインユーザー名保存</summary>
        public const string DELTA_ACCOUNT_NAME = "DeltaAccountName";
        /// <summary>デバッグモード保存</summary>
        public const string DELTA_DEBUG_MODE_ENABLED = "DeltaDebugModeEnabled";
        /// <summary>デルタワールドログインに使用するアカウントの登録方法</summary>
        public const string DELTA_ACCOUNT_REGISTRATION_MODE = "DeltaAccountRegistrationMode";

        /// <summary>自動ログインするかどうか</summary>
        public const string AUTO_LOGIN_ENABLED = "AutoLoginEnabled";

        /// <summary>UI側から強制的に入力させるユーザー名</summary>
        public const string FORCE_INPUT_ACCOUNT_NAME = "ForceInputAccountName";

        /// <summary>アカウントトークンを保存しておくキー文字</summary>
        public const string ACCOUNT_TOKEN = "AccountToken";

        /// <summary>キャラクターのuuidを保存しておくキー文字</summary>
        public const string CHARACTER_UUID = "CharacterUuid";

        /// <summary>ログイン時や入室時においてログイン方式をメールアドレス式で行うかどうか</summary>
        public const string USE_EMAIL_KEY = "UseEmailKey";

        /// <summary>使用するマイク名</summary>
        public const string OPTION_SOUND_MIC_DEVICE = "OptionSoundMicDevice";

        /// <summary>現在適応しているアバターのバージョン</summary>
        public const string DELTA_NOW_AVATAR_VERSION = "DeltaNowAvatarVersion";

        /// <summary>マイクを利用していいかどうか</summary>
        public const string DELTA_MIC = "DeltaMic";

        /// <summary>アプリのバージョン情報</summary>
        public const string VERSION = "Version";

        /// <summary>現在のアバターをマシン語的なもので表現するもの</summary>
        public const string DELTA_NOW_AVATAR_BINARY_CODE = "DeltaNowAvatarBinaryCode";

        /// <summary>アバターのチュートリアルを見たかどうか</summary>
        public const string DELTA_TUTORIAL_READING_CHECK = "DeltaTutrialReadingCheck";

        /// <summary>本当の初回起動か否かを判定します</summary>
        public const string IS_FIRST_START = "IsFirstStart";

        public const string OPTION_TIP_EFFECT = "OptionTipEffect";

        public const string OPTION_THUMBNAIL_AUTO = "OptionThumbnailAuto";

        /// <summary>プレイヤーの名札を表示する</summary>
        public const string OPTION_SHOW_PLAYER_NAMEPLATE = "OptionShowPlayerNameplate";

        /// <summary>名札を表示する？</summary>
        public const string OPTION_SHOW_NAME_PLATE = "OptionShowNamePlate";

        public const string OPTION_SHOW_CHAT_CALLOUT = "OptionShowChatCallout";

        /// <summary>オンライン状態を表示する？</summary>
        public const string OPTION_SHOW_ONLINE_STATUS = "OptionShowOnlineStatus";

        /// <summary>フレンドリクエストの受付拒否</summary>
        public const string OPTION_FRIEND_REQUEST = "OptionFriendRequest";

        /// <summary>カメラの水平軸を反転させるかどうか</summary>
        public const string OPTION_CAMERA_X_REVERSE = "OptionCameraXReverse";

        /// <summary>カメラの垂直軸を反転させるかどうか</summary>
        public const string OPTION_CAMERA_Y_REVERSE = "OptionCameraYReverse";

        /// <summary>カメラのViewタイプ</summary>
        public const string OPTION_CAMERA_VIEW_TYPE = "OptionCameraViewType";

        public const string OPTION_CAMERA_ANGLE_SPEED = "OptionCameraAngleSpeed";

        /// <summary>全体のサウンドを調整するスライダーの値</summary>
        public const string OPTION_SOUND_VOLUME_MASTER = "OptionSoundVolumeMaster";

        /// <summary>Appから流れるBGMのスライダーの値</summary>
        public const string OPTION_SOUND_VOLUME_APP = "OptionSoundVolumeApp";

        /// <summary>Worldから流れるBGMのスライダーの値</summary>
        public const string OPTION_SOUND_VOLUME_WORLD = "OptionSoundVolumeWorld";

        /// <summary>ボタンを押したりしたときになる音</summary>
        public const string OPTION_SOUND_VOLUME_SE = "OptionSoundVolumeSe";

        /// <summary>Worldに配置した、動画プレイヤーからの音量</summary>
        public const string OPTION_SOUND_VOLUME_MOVIE = "OptionSoundVolumeMovie";

        /// <summary>秘匿通信時の音量</summary>
        public const string OPTION_INTERCOM_SOUND = "OptionIntercomSound";

        /// <summary>他ユーザーの通話の音量</summary>
        public const string OPTION_SOUND_VOLUME_VOICE = "OptionSoundVolumeVoice";

        /// <summary>マイク感度</summary>
        public const string OPTION_SOUND_VOLUME_MIC_SENSITIVE = "OptionSoundVolumeMicSensitive";

        /// <summary>使用しているWebCameraデバイスの名前を保存</summary>
        public const string OPTION_SHARE_WEB_CAMERA_DEVICE = "OptionShareWebCameraDevice";

        /// <summary>エコー・ハウリング除去</summary>
        public const string OPTION_SOUND_ECHO_CANCELLER = "OptionSoundEchoCanceller";

        /// <summary>低遅延モード</summary>
        public const string OPTION_LOW_LATENCY = "OptionLowLatency";

        /// <summary>ノイズ抑制</summary>
        public const string OPTION_SOUND_NOISE_SUPPRESSION = "OptionSoundNoiseSuppression";

        /// <summary>音量自動調整</summary>
        public const string OPTION_SOUND_GAIN_CONTROL = "OptionSoundGainControl";

        /// <summary>初回起動時に名前の設定を行うかどうかのフラグ</summary>
        public const string OPTION_FIRST_START_NAME_SETTING = "OptionFirstStartNameSetting";

        /// <summary>表示するアバターの数を保存しておくキー</summary>
        public const string OPTION_AVATAR_DISPLAY_NUM = "OptionAvatarDisplayNum";

        /// <summary>表示アバターの優先度のインデックス</summary>
        public const string OPTION_AVATAR_DISPLAY_PRIORITY = "OptionAvatarDisplayPriority";

        /// <summary>近くの人の声優先のインデックス</summary>
        public const string OPTION_VOICE_CHAT_PRIORITY = "OptionVoiceChatPriority";

        /// <summary>マウスの動きで表示非表示を切り替える機能の切り替え</summary>
        public const string OPTION_MOUSE_MOVE_SHOWHIDE = "OptionMouseMoveShowhide";

        public const string OPTION_LR_INPUT_OPERATION = "OptionLrInputOperation";


        /// <summary>声を広げる</summary>
        public const string OPTION_VOICE_CHAT_BROADCAST = "OptionVoiceChatBroadcast";

        /// <summary>垂直同期有効化</summary>
        public const string OPTION_FRAMERATE = "OptionFramerate";

        //確認状況機能で使用する変数の他、アセットバンドルの更新内容のキャッシュクリアに使います。

        /// <summary> AssetBundle確認ダイアログ表示済みフラグ</summary>
        public const string OPTION_CONFIRM_ASSET_BUNDLE = "OptionConfirmAssetbundle";

        public const string OPTION_LOADED_ASSET_BUNDLE = "OptionLoadedAssetbundle";

        /// <summary>通知設定項目の切り替えで使います</summary>
        public const string OPTION_NOTIFICATION_SETTING = "OptionNotificationSetting";

        /// <summary>VR移動方法設定</summary>
        public const string OPTION_VR_LOCOMOTION_TYPE = "OptionVRLocomotionType";

        /// <summary>VR平行移動設定</summary>
        public const string OPTION_VR_PARALLEL_MOVEMENT_TYPE = "OptionVRParallelMovementType";

        /// <summary>VR回転設定</summary>
        public const string OPTION_VR_TURN_TYPE = "OptionVRTurnType";

        /// <summary>国による初回規制項目、確認項目</summary>
        public const string AGE_LIMIT_CHECK = "AgeLimitCheck";

        /// <summary>音声チャット・チャットlog枠のサイズ</summary>
        public const string CHAT_BOX_SIZE = "ChatBoxSize";

        /// <summary>音声チャット・チャットlog枠の表示フラグ</summary>
        public const string VISIBLE_CHAT_BOX = "VisibleChatBox";

        /// <summary>音声チャット・チャットlog枠（入退室の表示あり）の表示フラグ</summary>
        public const string VISIBLE_VOICE_CHAT_USER_LIST = "VisibleVoiceChatUserList";

        #endregion

        //ファイル操作に使うパスの定義
        private static string userDataSavePath;
        /// <summary>
        /// Prepended to every PlayerPrefs key with no separator, so each project and URL type keeps
        /// its own values. For example, projectId "P", URLtype "Dev" and key "Version" give
        /// "PDevVersion".
        /// </summary>
        private static string environmentDataPrefix;

        /// <summary>
        /// Each user's files live in a folder named by the raw UUID under userDataSavePath, for
        /// example .../UserSaveData/P/Dev/abc/IntUserSaveData.json.
        /// </summary>
        private static string UserDataSavePathUuid(string uuid)
        {
            return userDataSavePath + "/" + uuid;
        }

        private static string IntSaveFile(string uuid)
        {
            return UserDataSavePathUuid(uuid) + "/IntUserSaveData.json";
        }

        private static string StrSaveFile(string uuid)
        {
            return UserDataSavePathUuid(uuid) + "/StrUserSaveData.json";
        }

        /// <summary>
        /// Must be called before any other member, since until then both fields are null and paths
        /// and keys are built from null. Calling it again after URLtype changes points later reads
        /// and writes at a different folder and prefix. Entries already cached in UserSaveData stay
        /// as they were loaded.
        /// </summary>
        public static void Initialize()
        {
            userDataSavePath = 
                Application.persistentDataPath +
                "/UserSaveData/" +
                AppConfig.projectId + "/" +
                WebRequestManager.URLtype.ToString();

            environmentDataPrefix =
                AppConfig.projectId +
                WebRequestManager.URLtype.ToString();
        }

        /// <summary>
        /// In-memory copy of each user's int and string tables, keyed by UUID. Entries are added
        /// lazily by LoadUserSaveDataToLocal and removed only by the two user delete methods.
        /// </summary>
        private static readonly Dictionary<string, UserSaveData> UserSaveData = new Dictionary<string, UserSaveData>();

        //FileIOの処理をまとめるやつ
        private static void SaveUserSaveDataToLocal<TKey, TValue>(string uuid, JsonUtilityExtensions.Serialization<TKey, TValue> data)
        {
            // Ensures the user's folder and both files exist before writing.
            DirectoryCheck(uuid);

            // Picks the target file from the value type of the first entry. An empty table still
            // works: the default pair's Value is 0 for an int table, which is an int, and null for
            // a string table, which is not.
            var saveFile = data.target.FirstOrDefault().Value is int ?
                IntSaveFile(uuid) : StrSaveFile(uuid);

            JsonUtilityExtensions.SaveToJson(data, saveFile);
        }

        private static void LoadUserSaveDataToLocal(string uuid)
        {
            // Creating any missing files first means both loads below always find a file, holding
            // an empty table for a new user.
            DirectoryCheck(uuid);

            var loadedData = new UserSaveData
            {
                DataInt = JsonUtilityExtensions.LoadFromJsonData<JsonUtilityExtensions.Serialization<string, int>>(
                    IntSaveFile(uuid)),
                DataStr = JsonUtilityExtensions.LoadFromJsonData<JsonUtilityExtensions.Serialization<string, string>>(
                    StrSaveFile(uuid))
            };

            // Replaces any existing cache entry, so a reload discards the in-memory tables in
            // favour of what is on disk.
            if (!UserSaveData.ContainsKey(uuid))
            {
                UserSaveData.Add(uuid, loadedData);
            }
            else
            {
                UserSaveData[uuid] = loadedData;
            }
        }

        private static void DirectoryCheck(string uuid)
        {
            // UserSaveData がなかったタイミングでディレクトリを作る
            if (!System.IO.Directory.Exists(userDataSavePath))
            {
                System.IO.Directory.CreateDirectory(userDataSavePath);
            }

            // The per-user folder is checked separately because a new UUID has no folder even when
            // the root already exists.
            if (!System.IO.Directory.Exists(UserDataSavePathUuid(uuid)))
            {
                System.IO.Directory.CreateDirectory(UserDataSavePathUuid(uuid));
            }

            // UserSaveData がひとつもなかったタイミングでファイルを作る
            if (!System.IO.File.Exists(IntSaveFile(uuid)))
            {
                // A missing file is seeded with the empty table from a fresh UserSaveData, so
                // LoadFromJsonData later reads an empty table rather than a missing file.
                JsonUtilityExtensions.SaveToJson(new UserSaveData().DataInt, IntSaveFile(uuid));
            }

            if (!System.IO.File.Exists(StrSaveFile(uuid)))
            {
                JsonUtilityExtensions.SaveToJson(new UserSaveData().DataStr, StrSaveFile(uuid));
            }
        }

        /// <summary>
        /// Returns the cached entry for uuid, loading it from disk on a miss. The second
        /// ContainsKey check guards the indexer below, returning null instead of throwing.
        /// </summary>
        private static UserSaveData GetUserSaveData(string uuid)
        {
            if (UserSaveData == null)
            {
                return null;
            }

            if (!UserSaveData.ContainsKey(uuid))
            {
                LoadUserSaveDataToLocal(uuid);
            }

            if (!UserSaveData.ContainsKey(uuid))
            {
                return null;
            }

            return UserSaveData[uuid];
        }

        /// <summary>
        /// Removes a folder tree bottom-up: first its files, then each subfolder by recursion, then
        /// the folder itself. By that point the folder is empty, so the non-recursive
        /// Directory.Delete succeeds. Returns quietly when the folder does not exist.
        /// </summary>
        private static void Delete(string targetPath)
        {
            //ディレクトリが無かったら何もしない
            if (!System.IO.Directory.Exists(targetPath)) { return; }
            string[] filePaths = System.IO.Directory.GetFiles(targetPath);
            foreach (string filePath in filePaths)
            {
                // Resetting attributes to Normal clears a read-only flag, which would otherwise
                // make File.Delete throw.
                System.IO.File.SetAttributes(filePath, System.IO.FileAttributes.Normal);
                System.IO.File.Delete(filePath);
            }
        
            string[] directoryPath = System.IO.Directory.GetDirectories(targetPath);
            foreach (string dirPath in directoryPath)
            {
                Delete(dirPath);
            }
            System.IO.Directory.Delete(targetPath, false);
        }

        #region Environment Data Manager
        // ゲームの起動環境とかに依存する保存データ

        public static void SetInt_Environment(string key, int value)
        {
            // PlayerPrefs holds writes in memory until Save_Environment or application quit writes
            // them out.
            PlayerPrefs.SetInt(GetExecutionEnvironmentKey(key), value);
        }

        public static int GetInt_Environment(string key, int defaultValue = 0)
        {
            return PlayerPrefs.GetInt(GetExecutionEnvironmentKey(key), defaultValue);
        }

        public static void SetString_Environment(string key, string value)
        {
            PlayerPrefs.SetString(GetExecutionEnvironmentKey(key), value);
        }

        public static string GetString_Environment(string key, string defaultValue = null)
        {
            return PlayerPrefs.GetString(GetExecutionEnvironmentKey(key), defaultValue);
        }

        public static void SetBool_Environment(string key, bool value)
        {
            PlayerPrefs.SetInt(GetExecutionEnvironmentKey(key), Convert.ToInt32(value));
        }

        public static bool GetBool_Environment(string key, bool defaultValue = false)
        {
            // Only a stored 1 reads as true, so a 2 written through SetInt_Environment under the
            // same key reads false. For a missing key, defaultValue is returned after a round trip
            // through 0 or 1.
            return PlayerPrefs.GetInt(GetExecutionEnvironmentKey(key), Convert.ToInt32(defaultValue)) == 1;
        }

        public static void Save_Environment()
        {
            PlayerPrefs.Save();
        }

        public static void DeleteKey_Environment(string key)
        {
            PlayerPrefs.DeleteKey(GetExecutionEnvironmentKey(key));
        }

        public static void DeleteAll_Environment()
        {
            // Clears every PlayerPrefs key, not only those carrying environmentDataPrefix, so
            // values of other projects and URL types are removed too.
            PlayerPrefs.DeleteAll();
        }

        private static string GetExecutionEnvironmentKey(string name)
        {
            // Only an empty prefix is logged; the key is built and returned either way.
            if(environmentDataPrefix == "")
            {
                // 環境絡みで保存しているKeyの始まりが設定されていない
                Debug.LogError("environmentDataPrefix is null");
            }
            return environmentDataPrefix + name;
        }

        #endregion

        #region User Data Manager
        // ユーザー固有の保存データ

        public static void SetInt_UserData(string uuid, string key, int data)
        {
            if (UserSaveData == null)
            {
                return;
            }

            // Rejects a null, empty or whitespace UUID with a log line and no write. A null key
            // would also make the dictionary lookups below throw.
            if(string.IsNullOrWhiteSpace(uuid))
            {
                Debug.Log("uuidが、nullもしくは空もしくは空白");
                return;
            }

            // Loads from disk first, so a new key is added to the user's existing table instead of
            // starting a table that holds only this key.
            if (!UserSaveData.ContainsKey(uuid))
            {
                LoadUserSaveDataToLocal(uuid);
            }

            if (UserSaveData.ContainsKey(uuid))
            {
                if (UserSaveData[uuid].DataInt.target.ContainsKey(key))
                {
                    UserSaveData[uuid].DataInt.target[key] = data;
                }
                else
                {
                    UserSaveData[uuid].DataInt.target.Add(key, data);
                }
            }
            // Each call rewrites the user's whole int file, so setting ten keys in a row writes
            // the file ten times.
            SaveUserSaveDataToLocal(uuid, UserSaveData[uuid].DataInt);
        }

        /// <summary>
        /// Loads the user on first read through GetUserSaveData. An absent key returns defaultValue
        /// without storing it.
        /// </summary>
        public static int GetInt_UserData(string uuid, string key, int defaultValue = 0)
        {
            if (GetUserSaveData(uuid) is null)
            {
                return defaultValue;
            }

            if (!UserSaveData[uuid].DataInt.target.ContainsKey(key))
            {
                return defaultValue;
            }

            return UserSaveData[uuid].DataInt.target[key];
        }

        public static void SetString_UserData(string uuid, string key, string data)
        {
            if (UserSaveData == null)
            {
                return;
            }

            if(string.IsNullOrWhiteSpace(uuid))
            {
                Debug.Log("uuidが、nullもしくは空もしくは空白");
                return;
            }

            // Same flow as SetInt_UserData, but against the string table and the string file.
            if (!UserSaveData.ContainsKey(uuid))
            {
                LoadUserSaveDataToLocal(uuid);
            }

            if (UserSaveData.ContainsKey(uuid))
            {
                if (UserSaveData[uuid].DataStr.target.ContainsKey(key))
                {
                    UserSaveData[uuid].DataStr.target[key] = data;
                }
                else
                {
                    UserSaveData[uuid].DataStr.target.Add(key, data);
                }
            }
            SaveUserSaveDataToLocal(uuid, UserSaveData[uuid].DataStr);
        }

        /// <summary>
        /// A missing key returns defaultValue, which is the empty string unless another value is
        /// given.
        /// </summary>
        public static string GetString_UserData(string uuid, string key, string defaultValue = "")
        {
            if (GetUserSaveData(uuid) is null)
            {
                return defaultValue;
            }

            if (!UserSaveData[uuid].DataStr.target.ContainsKey(key))
            {
                return defaultValue;
            }

            return UserSaveData[uuid].DataStr.target[key];
        }

        /// <summary>
        /// Stores the flag as 0 or 1 in the same int table as SetInt_UserData, so an int and a bool
        /// saved under one key share a single value, and it is written to the int file.
        /// </summary>
        public static void SetBool_UserData(string uuid, string key, bool data)
        {
            if (UserSaveData == null)
            {
                return;
            }

            if (!UserSaveData.ContainsKey(uuid))
            {
                LoadUserSaveDataToLocal(uuid);
            }

            if (UserSaveData.ContainsKey(uuid))
            {
                if (UserSaveData[uuid].DataInt.target.ContainsKey(key))
                {
                    UserSaveData[uuid].DataInt.target[key] = Convert.ToInt32(data);
                }
                else
                {
                    UserSaveData[uuid].DataInt.target.Add(key, Convert.ToInt32(data));
                }
            }
            SaveUserSaveDataToLocal(uuid, UserSaveData[uuid].DataInt);
        }

        public static bool GetBool_UserData(string uuid, string key, bool defaultValue = false)
        {
            if (GetUserSaveData(uuid) is null)
            {
                return defaultValue;
            }

            if (!UserSaveData[uuid].DataInt.target.ContainsKey(key))
            {
                return defaultValue;
            }

            // True only when the stored int is exactly 1, so SetInt_UserData(uuid, key, 2) reads
            // back false through this method.
            return UserSaveData[uuid].DataInt.target[key] == 1;
        }

        /// <summary>
        /// Drops the cached entry and the user's folder. The next read or write for that UUID
        /// recreates empty files through DirectoryCheck.
        /// </summary>
        public static void DeleteKey_UserData(string uuid)
        {
            //セーブデータの削除
            UserSaveData.Remove(uuid);

            //Fileの削除
            Delete(UserDataSavePathUuid(uuid));
        }

        /// <summary>
        /// Empties the cache for every user and deletes the folder for the current project and URL
        /// type. Folders of other projects or URL types stay on disk.
        /// </summary>
        public static void DeleteAll_UserData()
        {
            //セーブデータの削除
            UserSaveData.Clear();

            //Fileの削除
            Delete(userDataSavePath);
        }

        #endregion
    }
}

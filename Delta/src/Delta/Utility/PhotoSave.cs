/*
 * Saves a captured Texture2D as a PNG in a subfolder of the user's Pictures folder, chosen by
 * AppConfig.projectId. Start resolves and creates that folder. Save checks the folder, then
 * Save_Impl encodes the texture on a worker thread and names the file from the time plus a
 * per-second counter. SaveTask receives the bytes with a callback that logs failures, reports the
 * result with folder and file name, and shows an error popup on failure.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.Network.Master;
using Delta.Ui.Common;
using UnityEngine;
using UnityEngine.Events;

namespace Delta.Utility {
    public class PhotoSave : SingletonMonoBehaviour<PhotoSave> {
        public string saveDir = "XRCloud/Photo";

        // Data
        public string fileNameTemplate = "yyyy-MM-dd-HH-mm-ss";
        public string fileNamePrefix_Delta = "-{0}-XR_CLOUD";
        public string fileNamePrefix_Pike = "-{0}-ZALVIVEX";
        public string fileNamePrefix_Life = "-{0}-digital_dalrolor";
        public string fileNamePrefix_Chemistry = "-{0}-CHEMISTRY";
        public string FileName;
        public DateTime prevSaveTime;
        public int sameTimeSaveCount;
        void Start() {
            if (AppConfig.projectId == AppConfig.ProjectId.Pike) {
                saveDir = @"ZALVIVEX/Photo";
            }
            else if (AppConfig.projectId == AppConfig.ProjectId.Life) {
                saveDir = @"digital_dalrolor/Photo";
            }
            else if (AppConfig.projectId == AppConfig.ProjectId.Chemistry) {
                saveDir = @"CHEMISTRY/Photo";
            }
            prevSaveTime = DateTime.Now;

            string path = "";
            path = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
            // The concatenation already forms one path ending in a slash, and Path.Combine with a
            // single argument returns it unchanged.
            saveDir = Path.Combine(path + "/" + saveDir + "/");
            Debug.Log($"photo save directory : {saveDir}");

            CreateSaveDir();
            DontDestroyOnLoad(this);
        }

        public void Save(Texture2D image, Action<bool, string, string> onSavedCallback = null) {
            // imageがNullの場合即時return
            if (image == null) {
                // A null image returns without calling onSavedCallback, and so does a folder
                // failure below.
                return;
            }

            // フォルダーが作れなければエラー
            if (!CreateSaveDir()) {
                ShowErrorPopup(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_photosave_1_1"), Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_photosave_1_2"));
                return;
            }

            // 保存処理実行
            Save_Impl(image, onSavedCallback);
        }

        private string GetUniqueFileName() {
            DateTime dateTime = DateTime.Now;
            // Saves are grouped by DateTime.ToString(), normally to the second. Calls with
            // matching text share a timestamp and differ only by the counter, which resets when
            // the text changes. A save in the same second as Start already gets 01.
            if (prevSaveTime.ToString() == dateTime.ToString()) {
                sameTimeSaveCount++;
            }
            else {
                sameTimeSaveCount = 0;
            }
            prevSaveTime = dateTime;

            string fileName = dateTime.ToString(fileNameTemplate);
            switch (AppConfig.projectId) {
            case AppConfig.ProjectId.Pike:
                fileName += fileNamePrefix_Pike;
                break;
            case AppConfig.ProjectId.Life:
                fileName += fileNamePrefix_Life;
                break;
            case AppConfig.ProjectId.Chemistry:
                fileName += fileNamePrefix_Chemistry;
                break;
            default:
                fileName += fileNamePrefix_Delta;
                break;
            }

            // Only the suffix holds {0}, filled with the two-digit counter. For example, the third
            // save in one second gets 02, so a default-project name ends in -02-XR_CLOUD.png.
            fileName = string.Format(fileName, string.Format("{0:00}", sameTimeSaveCount));

            fileName += ".png";
            return fileName;
        }

        private async void Save_Impl(Texture2D image, Action<bool, string, string> onSavedCallback) {
            // texture-> PNG画像(byte[]に変換. UnityではPNG画像はbyte[]として扱う。)
            var bytes = await AsyncEncodeToPNG(image);

            // save filename
            string fileName = GetUniqueFileName();
            FileName = fileName;
            Debug.Log(fileName);

            // 非同期で実行
            string dir = saveDir;
            Action<bool, string> callback = null;
            // Both handlers run in the order added. The first logs and reports to the caller with
            // the saveDir field, and the second shows the popup only on failure.
            callback = (isSucceeded, file) => {
                // 保存失敗
                if (!isSucceeded) {
                    Debug.LogError("failed save:" + file);
                }

                onSavedCallback?.Invoke(isSucceeded, saveDir, fileName);
            };
            callback += (isSucceeded, file) => {
                if (isSucceeded) {
                    return;
                }
                ShowErrorPopup(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_photosave_3_1"), Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_photosave_3_2"));
            };
            AsyncSave(fileName, dir, bytes, callback);
        }

        private async static Task<byte[]> AsyncEncodeToPNG(Texture2D image) {
            // The raw data is read on the calling thread, and only the PNG encoding moves to
            // Task.Run.
            byte[] rawTexData = image.GetRawTextureData();

            var format = image.graphicsFormat;
            uint width = (uint)image.width;
            uint height = (uint)image.height;
            if (AppConfig.colorSpaceSettingType == AppConfig.ColorSpaceSettingType.Linear) {
                // In Linear mode the bytes are encoded as R8G8B8_UNorm whatever the texture's
                // format. This matches the three-byte-per-pixel RGB24 textures from
                // PhotoTextureGenerator.
                format = UnityEngine.Experimental.Rendering.GraphicsFormat.R8G8B8_UNorm;
            }

            return await Task.Run(() => {
                return ImageConversion.EncodeArrayToPNG(rawTexData, format, width, height);
            });
        }
        private void AsyncSave(string fileName, string fileDir, byte[] data, Action<bool, string> onSavedCallback) {
            new SaveTask(fileName, fileDir, data, onSavedCallback);
        }

        private void ShowErrorPopup(string title, string body) {
            var window = (PopupCommonOk)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", false, false);
            window.Initialize(title, body, null, null, true);
        }

        // 戻り値がfalseならエラーで保存ができない
        private bool CreateSaveDir() {
            // ファイルパス作成失敗
            if (String.IsNullOrEmpty(Environment.GetFolderPath(Environment.SpecialFolder.MyPictures))) {
                // Without a Pictures folder there is no save path, so this fails before touching
                // saveDir.
                return false;
            }

            // ディレクトリがすでに存在していたら早期リターン
            if (Directory.Exists(saveDir)) {
                return true;
            }

            // ディレクトリ作成チェック
            bool checkSucceed = true;
            try {
                // Any exception from CreateDirectory becomes a false return.
                Directory.CreateDirectory(saveDir);
            }
            catch (Exception) {
                checkSucceed = false;
            }

            // ディレクトリ作成に成功した場合はtrueを返す。失敗していたら後者の処理によりfalseになっているためそのままreturn
            return checkSucceed;
        }
    }
}

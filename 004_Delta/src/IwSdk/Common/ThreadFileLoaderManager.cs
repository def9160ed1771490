using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

namespace IwSdk.Common
{
    /// <summary>
    /// ThreadFileLoader を持つコンポーネント。毎フレーム終わった読み書きのコールバックを呼ぶ。
    /// キャッシュのフォルダー(バイナリ・設定)の場所と作成・削除も扱う
    /// </summary>
    public class ThreadFileLoaderManager : MonoBehaviour
    {
        /// <summary>DumpString に残す行数</summary>
        private const int dumpLineMax = 50;

        /// <summary>true の間、終わった読み書きを DumpString に残す</summary>
        public bool developSwitch_ = false;

        private readonly ThreadFileLoader loader = new ThreadFileLoader();
        private readonly Queue<string> dumpLines = new Queue<string>();

        /// <summary>
        /// 最近の読み書きの記録(developSwitch_ が true の間のもの)
        /// </summary>
        public string DumpString
        {
            get
            {
                var builder = new StringBuilder();
                foreach (string line in dumpLines)
                {
                    builder.AppendLine(line);
                }
                return builder.ToString();
            }
        }

        /// <summary>
        /// ThreadFileLoaderManager を持つオブジェクトを作る(シーンを読み込んでも残る)
        /// </summary>
        public static GameObject CreateThreadFileLoaderManager()
        {
            var obj = new GameObject("ThreadFileLoaderManager");
            obj.AddComponent<ThreadFileLoaderManager>();
            DontDestroyOnLoad(obj);
            return obj;
        }

        /// <summary>ダウンロードしたバイナリを置くフォルダー</summary>
        public static string GetBinaryFilePath()
        {
            return Application.persistentDataPath + "/Binary/";
        }

        /// <summary>キャッシュの設定(一覧など)を置くフォルダー</summary>
        public static string GetSettingFilePath()
        {
            return Application.persistentDataPath + "/Setting/";
        }

        /// <summary>
        /// キャッシュのフォルダーが無ければ作る
        /// </summary>
        public static void InitializeDirectoryCheck()
        {
            Directory.CreateDirectory(GetBinaryFilePath());
            Directory.CreateDirectory(GetSettingFilePath());
        }

        /// <summary>
        /// バイナリと設定のキャッシュを消す
        /// </summary>
        public static void DeleteCacheFolder()
        {
            DeleteCacheFolder(GetBinaryFilePath());
            DeleteCacheFolder(GetSettingFilePath());
        }

        /// <summary>
        /// フォルダーの中身を消して空のフォルダーにする
        /// </summary>
        public static void DeleteCacheFolder(string folderPath)
        {
            if (Directory.Exists(folderPath))
            {
                Directory.Delete(folderPath, true);
            }
            Directory.CreateDirectory(folderPath);
        }

        public ulong StartLoad(string fileName, string folderName, ThreadFileLoader.DoneDelegate callback, CallbackContext context = null)
        {
            return loader.StartLoad(fileName, folderName, callback, context);
        }

        public ulong StartSave(string fileName, string folderName, byte[] saveArray, ThreadFileLoader.DoneDelegate callback, CallbackContext context = null)
        {
            return loader.StartSave(fileName, folderName, saveArray, callback, context);
        }

        /// <summary>
        /// その場で読む。無いときや読めないときは null
        /// </summary>
        public byte[] BlockLoad(string fileName, string folderName)
        {
            string path = Path.Combine(folderName, fileName);
            try
            {
                return File.Exists(path) ? File.ReadAllBytes(path) : null;
            }
            catch (IOException e)
            {
                Debug.LogWarningFormat("ThreadFileLoaderManager: {0} {1}", path, e.Message);
                return null;
            }
        }

        /// <summary>
        /// その場で保存する。フォルダーが無ければ作る
        /// </summary>
        public void BlockSave(string fileName, string folderName, byte[] saveArray)
        {
            ThreadFileLoader.Save(Path.Combine(folderName, fileName), saveArray);
        }

        /// <summary>
        /// ファイルを消す(無ければ何もしない)
        /// </summary>
        public void Delete(string fileName, string folderName)
        {
            string path = Path.Combine(folderName, fileName);
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }

        private void Update()
        {
            loader.Poll(Dump);
        }

        private void Dump(ThreadFileLoader.Job job)
        {
            if (!developSwitch_)
            {
                return;
            }
            dumpLines.Enqueue(string.Format("{0} {1} {2} {3}", job.seqId, job.isSave ? "save" : "load", job.reason, job.fileName));
            while (dumpLines.Count > dumpLineMax)
            {
                dumpLines.Dequeue();
            }
        }
    }
}

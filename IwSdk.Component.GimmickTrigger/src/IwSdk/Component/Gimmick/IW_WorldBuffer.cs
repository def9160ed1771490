using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace IwSdk.Component.Gimmick
{
    /// <summary>
    /// Local copies of the files a world plays (video clips and the like), kept for each user
    /// under the persistent data folder. SearchWorldUploadData lists what is there for a user;
    /// GetLocalBufferPath gives the local path of an original file, or null when no copy exists.
    /// </summary>
    public static class IW_WorldBuffer
    {
        //--------------------------------------------------------------
        public delegate string FileSystemSchemeDelegate();

        // ローカルファイルのパスの前に付けるスキーム（クライアントが設定）
        public static FileSystemSchemeDelegate localFileSystemScheme = () => "file://";

        static readonly Dictionary<string, string> uploadData_ = new Dictionary<string, string>();  //ファイル名→ローカルパス

        //--------------------------------------------------------------
        static string GetBufferDirectory(string characterUuid)
        {
            return Path.Combine(Path.Combine(Application.persistentDataPath, "WorldBuffer"), characterUuid ?? "");
        }

        //--------------------------------------------------------------
        // ユーザーのバッファにあるファイルを一覧にする
        public static void SearchWorldUploadData(string characterUuid)
        {
            uploadData_.Clear();
            string dir = GetBufferDirectory(characterUuid);
            if (!Directory.Exists(dir))
            {
                return;
            }
            foreach (string file in Directory.GetFiles(dir))
            {
                uploadData_[Path.GetFileName(file)] = file;
            }
        }

        //--------------------------------------------------------------
        // 元のファイルのローカルコピーのパス（無ければnull）
        public static string GetLocalBufferPath(string originalPath, string characterUuid, bool withScheme)
        {
            if (string.IsNullOrEmpty(originalPath))
            {
                return null;
            }
            string name = Path.GetFileName(originalPath);
            if (!uploadData_.TryGetValue(name, out string path))
            {
                path = Path.Combine(GetBufferDirectory(characterUuid), name);
                if (!File.Exists(path))
                {
                    return null;
                }
            }
            return withScheme ? localFileSystemScheme() + path : path;
        }
    }
}

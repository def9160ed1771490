/*
 * Writes data to fileDir + fileName on a worker thread, creating fileDir first. The callback
 * always gets the path, with true on success or false when any step throws.
 */
using System;
using System.IO;

namespace Delta.Network.Master
{
    /// <summary>
    /// ローカルファイルへの保存。callback(成功したか, 保存先のパス)
    /// </summary>
    public class SaveTask : FileTask
    {
        public SaveTask(string fileName, string fileDir, byte[] data, Action<bool, string> callback)
        {
            // The path is plain concatenation: cache/ + a.db gives cache/a.db, but cache without
            // the slash would give cachea.db.
            string path = fileDir + fileName;
            Run(() =>
            {
                Directory.CreateDirectory(fileDir);
                File.WriteAllBytes(path, data);
                return true;
            }, succeeded => callback?.Invoke(succeeded, path));
        }
    }
}

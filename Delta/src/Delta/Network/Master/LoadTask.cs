/*
 * Reads the file at fileDir + fileName on a worker thread through FileTask.Run. Because the parts
 * are simply concatenated, fileDir needs its trailing separator. Any read error arrives as
 * callback(false, null).
 */
using System;
using System.IO;

namespace Delta.Network.Master
{
    /// <summary>
    /// ローカルファイルの読み込み。callback(成功したか, 読み込んだデータ)
    /// </summary>
    public class LoadTask : FileTask
    {
        public LoadTask(string fileName, string fileDir, Action<bool, byte[]> callback)
        {
            string path = fileDir + fileName;
            Run(() => File.ReadAllBytes(path), data => callback?.Invoke(data != null, data));
        }
    }
}

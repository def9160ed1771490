/*
 * Path.Combine joins the relative path to Application.streamingAssetsPath, and File.ReadAllBytes
 * runs through FileTask.Run. The finishing callback sets Result before clearing IsWaiting, so a
 * poller that sees IsWaiting false can read Result straight away.
 */
using System.IO;
using UnityEngine;

namespace Delta.Network.Master
{
    /// <summary>
    /// StreamingAssets からの読み込み。終わるまで IsWaiting が true、失敗したら Result は null
    /// </summary>
    public class StreamingAssetsLoadTask : FileTask
    {
        public bool IsWaiting { get; private set; } = true;

        public byte[] Result { get; private set; }

        public StreamingAssetsLoadTask(string path)
        {
            string fullPath = Path.Combine(Application.streamingAssetsPath, path);
            Run(() => File.ReadAllBytes(fullPath), data =>
            {
                Result = data;
                IsWaiting = false;
            });
        }
    }
}

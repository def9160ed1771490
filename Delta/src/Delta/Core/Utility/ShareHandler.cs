/*
 * Gives the save path for a screenshot and takes share requests; both Share overloads end in the
 * three-argument one, which writes the text, URL and any image path to the log.
 */
using System.IO;
using UnityEngine;

namespace Delta.Core.Utility
{
    /// <summary>
    /// 端末の共有(シェア)機能の呼び出し。共有は OS のサービスなので、ここでは渡された内容をログに出す
    /// </summary>
    public static class ShareHandler
    {
        /// <summary>
        /// 名前だけで撮ったスクリーンショットの保存先(端末のアプリ用の保存フォルダ)
        /// </summary>
        public static string GetScreenshotsPath(string imageName)
        {
            // Application.persistentDataPath is the app's writable folder, so "a.png" becomes that
            // folder plus "a.png".
            return Path.Combine(Application.persistentDataPath, imageName);
        }

        /// <summary>
        /// 文とURLを共有する
        /// </summary>
        public static void Share(string text, string url)
        {
            Share(text, url, null);
        }

        /// <summary>
        /// 文とURLと画像を共有する(画像が無いときは null)
        /// </summary>
        public static void Share(string text, string url, string imagePath)
        {
            // The image path is appended only when one is given, so a null or empty path adds
            // nothing to the line.
            Debug.Log("Share: " + text + " " + url + (string.IsNullOrEmpty(imagePath) ? "" : " " + imagePath));
        }
    }
}

/*
 * Reports the progress of one UnityWebRequest to the loading screen while it downloads, and
 * reports itself finished once the request is let go.
 */
using UnityEngine.Networking;
using Delta.Ui.Common.Loading;

namespace Delta.Network.WebRequest
{
    /// <summary>
    /// ダウンロードの進捗をローディング表示に出す。AsyncBundleLoader が毎フレーム NotifyProgress を呼ぶ
    /// </summary>
    public class WebRequestProgressNotifier
    {
        private UnityWebRequest request_;

        public WebRequestProgressNotifier(UnityWebRequest request)
        {
            request_ = request;
        }

        /// <summary>
        /// ダウンロードが終わった(リクエストを破棄する前に呼ぶ)
        /// </summary>
        public void Finish()
        {
            // After this, NotifyProgress no longer touches the request, which may already be
            // disposed.
            request_ = null;
        }

        /// <summary>
        /// 進捗を表示する
        /// </summary>
        /// <returns>終わっていれば true(もう呼ばなくてよい)</returns>
        public bool NotifyProgress()
        {
            var request = request_;
            if (request == null)
            {
                return true;
            }
            // With no LoadManager the progress is simply not shown, but the notifier still reports
            // that it is unfinished.
            if (LoadManager.getInstance != null)
            {
                LoadManager.getInstance.SetProgress(request.downloadProgress, (int)request.downloadedBytes);
            }
            return false;
        }
    }
}

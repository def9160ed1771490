/*
 * Marks a full-screen video view with the monitor it shows and whether playback is local, and lets
 * callers show or hide its progress bar.
 */
using UnityEngine;

namespace Delta.Ui.World
{
    /// <summary>
    /// 動画の全画面表示: どのモニターの動画を出しているか、ローカル再生か、再生位置のバーを出すか
    /// </summary>
    public class VideoScreen : MonoBehaviour
    {
        /// <summary>表示しているモニターの名前</summary>
        public string monitor;

        /// <summary>ローカル再生か</summary>
        public bool local;

        /// <summary>再生位置のバー</summary>
        [SerializeField]
        private GameObject progressBarObject = null;

        /// <summary>
        /// 再生位置のバーを出すか切り替える
        /// </summary>
        public void SetProgressBar(bool show)
        {
            // With no bar assigned in the inspector, the call does nothing.
            if (progressBarObject)
            {
                progressBarObject.SetActive(show);
            }
        }
    }
}

/*
 * Exposes the log canvas's text container and scroll view to other code, and turns its log object
 * on or off.
 */
using UnityEngine;
using UnityEngine.UI;
using Delta.Core.Utility;

namespace Delta.SpeechToText
{
    /// <summary>
    /// 音声認識結果表示元のCanvasの情報を管理するスクリプト
    /// </summary>
    public class SpeechToTextCanvas : MonoBehaviour
    {
        #region serializefield

        [Header("自動翻訳ログUI格納用")]
        [SerializeField]
        private GameObject autoTranslationLog = null;
        [Header("ScrollViewのPrefab生成位置格納用")]
        [SerializeField]
        private Transform textContent = null;
        [Header("スクロールビュークラス格納用")]
        [SerializeField]
        private ScrollRect scrollRect = null;

        #endregion
        #region プロパティ
        /// <summary>
        /// ScrollViewのPrefab生成位置情報取得用
        /// </summary>
        public Transform getTextContent
        {
            // Read-only access to the Inspector-assigned container, which may be null if none was
            // assigned.
            get
            {
                return textContent;
            }
        }

        /// <summary>
        /// ScrollViewのスクロールビューのスクリプトを取得するためのもの
        /// </summary>
        public ScrollRect getScrollRect
        {
            // Returns the Inspector-assigned ScrollRect as is, so it may be null.
            get
            {
                return scrollRect;
            }
        }
        #endregion
        /// <summary>
        /// 自動翻訳ログUIのオン・オフを切り替える
        /// </summary>
        /// <param name="activeflag">オンオフのフラグ</param>
        public void SetLogDisplay(bool activeflag)
        {
            // Does nothing when no log object is assigned.
            if (autoTranslationLog != null)
            {
                autoTranslationLog.SetActive(activeflag);
            }
        }
    }
}

/*
 * Shows auto-translation log lines in a HUD panel and toggles that panel's visibility. Each
 * SetAutoTranslationLog call clones the text prefab under the content transform, writes the text
 * and color into a child named Text_LifeFrame, and keeps the clone in autoTranslationList.
 * AutoTranslationButtonPush flips the panel between shown and hidden, and Awake hides it at start.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Delta.Ui.GameMenu.AutoTranslation
{
    /// <summary>
    /// 自動翻訳ログ用HUDクラス
    /// </summary>
    public class HUDAutoTranslationUI : MonoBehaviour
    {
        [Header("自動翻訳ログ表示用オブジェクト格納用")]
        [SerializeField]
        private GameObject autoTranslationLog;

        [Header("自動翻訳ログ設定位置格納用")]
        [SerializeField]
        private Transform autoTranslationContent;

        [Header("テキスト素体Prefab")]
        [SerializeField]
        private GameObject autoTranslationElement;

        /// <summary>
        /// SetAutoTranslationLog appends every clone it creates, and nothing in this class removes
        /// entries. Both this list and the content children grow with each logged line.
        /// </summary>
        [Header("表示されたログのリスト格納用")]
        [SerializeField]
        private List<GameObject> autoTranslationList = new List<GameObject>();

        /// <summary>
        /// A public default for callers to pass as settextcolor; SetAutoTranslationLog itself never
        /// reads it.
        /// </summary>
        public static readonly Color defaultTextColor = new Color(0.3607843f, 0.42352942f, 0.3607843f, 1f);

        #region 初期化処理
        private void Awake()
        {
            HideUIAutoTranslation();
        }
        #endregion

        #region ログ表示・非表示設定
        /// <summary>
        /// ログ表示
        /// </summary>
        /// <param name="text">ログに表示する内容</param>
        public void SetAutoTranslationLog(string text, Color settextcolor)
        {
            if (autoTranslationContent == null)
            {
                Debug.Log("HUDAutoTranslationUI.cs SetAutoTranslationLog() : 自動翻訳ログ設定位置用オブジェクトが設定されてません。");
                return;
            }

            if (autoTranslationElement == null)
            {
                Debug.Log("HUDAutoTranslationUI.cs SetAutoTranslationLog() : テキスト素体Prefabが設定されてません。");
                return;
            }

            // The clone is parented to the content transform as it is created, so it stays in the
            // log even if the text child below is not found.
            GameObject newElementUI = Instantiate(autoTranslationElement, autoTranslationContent);
            string elementName = "Text_LifeFrame";

            Text txtElement = null;

            // Only direct children of the clone are searched, and the first one with the matching
            // name wins, so a Text_LifeFrame nested deeper is missed.
            foreach (Transform element in newElementUI.transform)
            {
                if (element.name == elementName)
                {
                    txtElement = element?.GetComponent<Text>();
                    break;
                }
            }

            // If no matching child with a Text component exists, the clone keeps the prefab's text
            // and color but is still added to the list.
            if (txtElement != null)
            {
                txtElement.text = text;
                txtElement.color = settextcolor;
            }

            autoTranslationList.Add(newElementUI);
        }

        /// <summary>
        /// 「AutoTRボタン」が押された時の処理
        /// </summary>
        public void AutoTranslationButtonPush()
        {
            if (autoTranslationLog == null)
            {
                Debug.Log("HUDAutoTranslationUI.cs AutoTranslationButtonPush() : 自動翻訳ログ表示用オブジェクトが設定されてません。");
                return;
            }

            // activeInHierarchy is also false when a parent is inactive, so in that case the
            // button activates the panel instead of hiding it.
            if (autoTranslationLog.activeInHierarchy)
            {
                HideUIAutoTranslation();
            }
            else
            {
                autoTranslationLog.SetActive(true);
            }
        }

        /// <summary>
        /// 自動翻訳ログUI非表示
        /// </summary>
        public void HideUIAutoTranslation()
        {
            if (autoTranslationLog == null)
            {
                Debug.Log("HUDAutoTranslationUI.cs CancelButtonPush() : 自動翻訳ログ表示用オブジェクトが設定されてません。");
                return;
            }
            autoTranslationLog.SetActive(false);
        }
        #endregion
    }
}

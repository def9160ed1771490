/*
 * Drives the automatic translation panel. On Start it localizes its labels, copies the on-menu
 * label into the off-menu label, wires five buttons, and shows the on menu with the off menu
 * hidden. Two buttons swap which menu object is visible. The other three each call
 * SwitchButtonEnabled(true) on themselves and false on the other two, then pass OFF, EnToJp or
 * JpToEn to the SpeechToTextManager singleton. Those three handlers do nothing unless all five
 * button references are set.
 */
using UnityEngine;
using UnityEngine.UI;
using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.Ui.Common;
using UnityEngine.Events;
using System;

namespace Delta.SpeechToText
{
    // 自動翻訳のUIを管理するスクリプト
    public class SpeechToTextArea : MonoBehaviour
    {
        #region serializefield

        [Header("翻訳メニューオンボタン格納用")]
        [SerializeField]
        private UiColliderButton translationONButton = null;
        [Header("翻訳メニューオフボタン格納用")]
        [SerializeField]
        private UiColliderButton translationOFFButton = null;
        [Header("OFFボタン格納用")]
        [SerializeField]
        private UiColliderButton offButton = null;
        [Header("英⇒日ボタン格納用")]
        [SerializeField]
        private UiColliderButton enToJpButton = null;
        [Header("日⇒英ボタン格納用")]
        [SerializeField]
        private UiColliderButton jpToEnButton = null;
        [Header("オンの翻訳メニューオブジェクト格納用")]
        [SerializeField]
        private GameObject onMenuObj = null;
        [Header("オフの翻訳メニューオブジェクト格納用")]
        [SerializeField]
        private GameObject offMenuObj = null;
        [Header("オンの翻訳テキスト格納用")]
        [SerializeField]
        private Text onTransText = null;
        [Header("オフの翻訳テキスト格納用")]
        [SerializeField]
        private Text offTransText = null;

        /// <summary>
        /// One Text per TEXT_UI_SPEECHTOTEXTAREA entry. Start passes the enum's names alongside
        /// this array, so the array order must follow the enum's order.
        /// </summary>
        [SerializeField, EnumNamedArray(typeof(TEXT_UI_SPEECHTOTEXTAREA))]
        private Text[] localizeTexts = null;

        #endregion

        #region unity method

        /// <summary>
        /// Start () UI初期化
        /// </summary>
        void Start()
        {
            // テキストの言語を設定
            LocalizeTextManager.Instance.SetUITexts(transform, localizeTexts, Enum.GetNames(typeof(TEXT_UI_SPEECHTOTEXTAREA)));

            // The copy runs after SetUITexts, so both labels end up showing the localized on-menu
            // text.
            if (onTransText != null && offTransText != null)
            {
                offTransText.text = onTransText.text;
            }

            // Buttons are wired all or none, so one missing reference leaves all five buttons
            // without an action.
            if (GetButtonUINullCheck())
            {
                translationONButton.AddAction(TranslationONButtonPush);
                translationOFFButton.AddAction(TranslationOFFButtonPush);
                offButton.AddAction(OffButtonPush);
                enToJpButton.AddAction(EnToJpButtonPush);
                jpToEnButton.AddAction(JpToEnButtonPush);
            }

            // Starts in the same state that TranslationONButtonPush produces: on menu visible, off
            // menu hidden.
            if(onMenuObj != null)
            {
                onMenuObj.SetActive(true);
            }

            if(offMenuObj != null)
            {
                offMenuObj.SetActive(false);
            }
        }

        #endregion

        /// <summary>
        /// ボタンのUI格納用がnullであるか調べるメソッド
        /// </summary>
        /// <returns>すべて設定されていればtrue</returns>
        bool GetButtonUINullCheck ()
        {
            // nullで無ければtrueを返す
            bool ret = true;
            if (translationONButton == null
                || translationOFFButton == null
                || offButton == null
                || enToJpButton == null
                || jpToEnButton == null)
            {
                ret = false;
            }

            return ret;
        }

        /// <summary>
        /// 翻訳メニューオンボタンをタッチしたときの処理
        /// </summary>
        public void TranslationONButtonPush()
        {
            // 格納するオブジェクトがnullになっていないか判定する
            if (onMenuObj != null)
            {
                // オンの翻訳メニューオブジェクト表示
                onMenuObj.SetActive(true);
            }

            if (offMenuObj != null)
            {
                // オフの翻訳メニューオブジェクト非表示
                offMenuObj.SetActive(false);
            }
        }

        /// <summary>
        /// 翻訳メニューオフボタンをタッチしたときの処理
        /// </summary>
        public void TranslationOFFButtonPush()
        {
            // 格納するオブジェクトがnullになっていないか判定する
            if (onMenuObj != null)
            {
                // オンの翻訳メニューオブジェクト非表示
                onMenuObj.SetActive(false);
            }

            if (offMenuObj != null)
            {
                // オフの翻訳メニューオブジェクト表示
                offMenuObj.SetActive(true);
            }
        }

        /// <summary>
        /// OFFボタンのタッチした時の処理
        /// </summary>
        public void OffButtonPush()
        {
            // A missing button reference stops the handler before any SwitchButtonEnabled call, so
            // neither the buttons nor the translation type change.
            if (!GetButtonUINullCheck())
            {
                return;
            }

            // UIをSWITCH
            offButton.SwitchButtonEnabled(true);
            enToJpButton.SwitchButtonEnabled(false);
            jpToEnButton.SwitchButtonEnabled(false);

            // 翻訳機能を無効化
            SingletonMonoBehaviour<SpeechToTextManager>.Instance.SetTranslationType(TranslationType.OFF);
        }

        /// <summary>
        /// 【英⇒日】ボタンを押したときの処理
        /// </summary>
        public void EnToJpButtonPush()
        {
            // Same guard as OffButtonPush; here the English-to-Japanese button is the one switched
            // on.
            if (!GetButtonUINullCheck())
            {
                return;
            }

            // UIをSWITCH
            offButton.SwitchButtonEnabled(false);
            enToJpButton.SwitchButtonEnabled(true);
            jpToEnButton.SwitchButtonEnabled(false);

            // 翻訳機能を英⇒日に設定
            SingletonMonoBehaviour<SpeechToTextManager>.Instance.SetTranslationType(TranslationType.EnToJp);
        }

        /// <summary>
        /// 【日⇒英】ボタンを押したときの処理
        /// </summary>
        public void JpToEnButtonPush()
        {
            // Same guard as OffButtonPush; here the Japanese-to-English button is the one switched
            // on.
            if (!GetButtonUINullCheck())
            {
                return;
            }

            // UIをSWITCH
            offButton.SwitchButtonEnabled(false);
            enToJpButton.SwitchButtonEnabled(false);
            jpToEnButton.SwitchButtonEnabled(true);

            // 翻訳機能を日⇒英に設定
            SingletonMonoBehaviour<SpeechToTextManager>.Instance.SetTranslationType(TranslationType.JpToEn);
        }
    }
}

/*
 * Shows an avatar's license terms in a popup and makes its first button usable only after a
 * checkbox is ticked. Initialize localizes the texts and stores the optional button parameters. It
 * then hides every indicator in termsOfUseInfos and switches on one indicator per row from the
 * model's license, and finally unticks the box and disables button one. EnterAction binds the two
 * collider buttons to Event1 and Event2 each time the popup opens, and OnClickCheckBox toggles the
 * mark together with button one's interactability. Event1 and Event2 play the stored sound, then
 * run the stored action either directly or through Close, or just close when no parameter was
 * given.
 */
using Caldatra.VroidSdk.Api.DataModel;
using System;
using System.Collections;
using System.Collections.Generic;
using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.Sound;
using Delta.Ui.Common;
using UnityEngine;
using UnityEngine.UI;


namespace Delta.Ui.GameMenu
{
    /// <summary>
    /// アバター利用規約のステータス表示用
    /// </summary>
    public class AvatarTermsOfService : PopupBase
    {
        #region クラス定義
        /// <summary>
        /// Holds the indicator objects for one license row. Which of the three are used depends on
        /// the row, as the per-value comments on TermsOfUseId list.
        /// </summary>
        [Serializable]
        public class TermsOfUseInfo
        {
            public GameObject NG;
            public GameObject OK;
            public GameObject OK2;

            /// <summary>
            /// Hides every assigned indicator. Unassigned slots fail Unity's object truth test and
            /// are skipped, so rows without OK2 can call this too.
            /// </summary>
            public void Reset()
            {
                if (NG)
                {
                    NG.SetActive(false);
                }

                if (OK)
                {
                    OK.SetActive(false);
                }

                if (OK2)
                {
                    OK2.SetActive(false);
                }
            }
        }

        #endregion

        #region 公開列挙体
        /// <summary>アバター利用規約</summary>
        public enum TermsOfUseId
        {
            /// <summary>
            /// The values double as indices into termsOfUseInfos, from Avatar at 0 to
            /// CreditNotation at 7, so the serialized array must follow this order.
            /// </summary>
            Avatar = 0,		// ○
            Violence,		// OK!,NG
            Sexual,			// OK!,NG
            Corporate,		// OK!,NG
            Individual,     // OK!,OK2!,NG
            Modification,	// OK!,NG
            Redistribute,	// OK!,NG
            CreditNotation, // AA4(必要),AA3(不要)
        }
        #endregion

        /// <summary>
        /// 制限情報を利用するUI要素
        /// </summary>
        [SerializeField, Tooltip("ControllerInfos")]
        [EnumNamedArray(typeof(TermsOfUseId))]
        private TermsOfUseInfo[] termsOfUseInfos = null;

        /// <summary>
        /// チェックマーク
        /// </summary>
        [SerializeField, Tooltip("AvatarLicenseInfo/Content/CheckMark_Back/CheckMark")]
        private Image checkMark;

        /// <summary>
        /// The order follows the names of that enum, because Initialize passes Enum.GetNames of the
        /// enum to SetUITexts together with this array.
        /// </summary>
        [SerializeField, Tooltip("ローカライズのテキスト一覧")]
        [EnumNamedArray(typeof(LocalizeTextLabel.TEXT_UI_AVATARTERMSOFSERVICE))]
        private Text[] localizeTexts = null;

        #region パブリック変数
        /// <summary>
        /// カスタムボタン用の右ボタン
        /// </summary>
        [SerializeField] protected UiColliderCallbacker eventButton1 = null;
        /// <summary>
        /// カスタムボタン用の左ボタン
        /// </summary>
        [SerializeField] protected UiColliderCallbacker eventButton2 = null;
        #endregion
        #region パブリック変数
        /// <summary>
        /// カスタムボタン用のパラメータ
        /// </summary>
        public class Param
        {
            /// <summary>
            /// Label written onto the button. Null leaves the button's prefab text in place.
            /// </summary>
            public string title;
            /// <summary>
            /// Sound name played on press. Null or empty plays nothing.
            /// </summary>
            public string se;
            /// <summary>
            /// Callback run on press. It may be null, which the Event methods tolerate through the
            /// null-conditional Invoke.
            /// </summary>
            public Action action;
            /// <summary>
            /// When true, the action is handed to Close as its callback. When false, the action
            /// runs at once and the popup stays open.
            /// </summary>
            public bool isClose;

            /// <summary>
            /// The defaults give a closing button with no action and no sound, so new Param(title)
            /// only closes the popup.
            /// </summary>
            public Param(string _title, Action _action = null, bool close = true, string _se = "")
            {
                title = _title;
                action = _action;
                isClose = close;
                se = _se;
            }
        }
        #endregion


        /// ボタン用クラスパラメータ
        private Param mButtonParam1 = null;
        /// <summary>
        /// When either parameter is null, the matching Event method falls back to a plain Close.
        /// </summary>
        private Param mButtonParam2 = null;
        /// <summary>
        /// 初期化
        /// </summary>
        public void Initialize(CharacterModel model, AvatarTermsOfService.Param btn1=null, AvatarTermsOfService.Param btn2=null)
        {

            // テキスト差し替え
            Singleton<LocalizeTextManager>.Instance.SetUITexts(transform, localizeTexts, System.Enum.GetNames(typeof(LocalizeTextLabel.TEXT_UI_AVATARTERMSOFSERVICE)));

            // The text is replaced only when the parameter, its title and the button all exist.
            // Otherwise the prefab label stays.
            if (btn1!=null&&btn1.title != null)
            {
                if (eventButton1)
                {
                    eventButton1.SetText = btn1.title;
                }
            }

            if (btn2 != null && btn2.title != null)
            {
                if (eventButton2)
                {
                    eventButton2.SetText = btn2.title;
                }
            }

            //※動的生成の可能性もある
            mButtonParam1 = btn1;
            // Both parameters are stored even when null, so a later Initialize without parameters
            // drops earlier custom actions.
            mButtonParam2 = btn2;


            // キャラクタのライセンス情報
            var characterLicense = model.license;
            TermsOfUseInfo termsInfo;

            // 規約UI全部初期化
            foreach (var info in termsOfUseInfos)
            {
                // Every indicator is hidden first, so that indicators switched on by an earlier
                // call do not remain visible next to the new ones.
                info.Reset();
            }

            // アバター利用規約
            // License
            termsInfo = termsOfUseInfos[(int)TermsOfUseId.Avatar];
            {
                // allow shows OK and disallow shows NG. Any other value shows OK with a fixed
                // placeholder text in gray. The rows below follow the same pattern unless noted.
                var license = characterLicense.WhatCanUseAvatar();
                if (license == EnumLicense.allow)
                {
                    termsInfo.OK.SetActive(true);
                }
                else if (license == EnumLicense.disallow)
                {
                    termsInfo.NG.SetActive(true);
                }
                else
                {
                    termsInfo.OK.SetActive(true);
                    // OK must carry a Text component here, because the GetComponent result is used
                    // without a check.
                    termsInfo.OK.GetComponent<Text>().text = "未設定";
                    termsInfo.OK.GetComponent<Text>().color = Color.gray;
                }
            }
            // 過激な表現
            // License
            termsInfo = termsOfUseInfos[(int)TermsOfUseId.Violence];
            {
                var license = characterLicense.WhatCanUseViolence();
                if (license == EnumLicense.allow)
                {
                    termsInfo.OK.SetActive(true);
                }
                else if (license == EnumLicense.disallow)
                {
                    termsInfo.NG.SetActive(true);
                }
                else
                {
                    termsInfo.OK.SetActive(true);
                    termsInfo.OK.GetComponent<Text>().text = "未設定";
                    termsInfo.OK.GetComponent<Text>().color = Color.gray;
                }
            }
            // 性的表現
            // License
            termsInfo = termsOfUseInfos[(int)TermsOfUseId.Sexual];
            {
                var license = characterLicense.WhatCanUseSexuality();
                if (license == EnumLicense.allow)
                {
                    termsInfo.OK.SetActive(true);
                }
                else if (license == EnumLicense.disallow)
                {
                    termsInfo.NG.SetActive(true);
                }
                else
                {
                    termsInfo.OK.SetActive(true);
                    termsInfo.OK.GetComponent<Text>().text = "未設定";
                    termsInfo.OK.GetComponent<Text>().color = Color.gray;
                }
            }
            // 法人・団体の商用目的
            // License
            termsInfo = termsOfUseInfos[(int)TermsOfUseId.Corporate];
            {
                var license = characterLicense.WhatCanUseCorporateCommercial();
                if (license == EnumLicense.allow)
                {
                    termsInfo.OK.SetActive(true);
                }
                else if (license == EnumLicense.disallow)
                {
                    termsInfo.NG.SetActive(true);
                }
                else
                {
                    termsInfo.OK.SetActive(true);
                    termsInfo.OK.GetComponent<Text>().text = "未設定";
                    termsInfo.OK.GetComponent<Text>().color = Color.gray;
                }
            }
            // 個人・ユーザーの商用目的
            // OK/OK2
            {
                // This row has three outcomes: allowWithRevenueCut shows OK, allowOtherPay shows
                // OK2, and disallow shows NG. Plain allow matches none of these and gets the gray
                // placeholder.
                termsInfo = termsOfUseInfos[(int)TermsOfUseId.Individual];
                var license = characterLicense.WhatCanUsePersonalCommercial();
                if (license == EnumLicense.allowWithRevenueCut)
                {
                    termsInfo.OK.SetActive(true);
                }
                else if (license == EnumLicense.allowOtherPay)
                {
                    termsInfo.OK2.SetActive(true);
                }
                else if (license == EnumLicense.disallow)
                {
                    termsInfo.NG.SetActive(true);
                }
                else
                {
                    termsInfo.OK.SetActive(true);
                    termsInfo.OK.GetComponent<Text>().text = "未設定";
                    termsInfo.OK.GetComponent<Text>().color = Color.gray;
                }
            }
            // 改変
            // License
            termsInfo = termsOfUseInfos[(int)TermsOfUseId.Modification];
            {
                var license = characterLicense.WhatModification();
                if (license == EnumLicense.allow)
                {
                    termsInfo.OK.SetActive(true);
                }
                else if (license == EnumLicense.disallow)
                {
                    termsInfo.NG.SetActive(true);
                }
                else
                {
                    termsInfo.OK.SetActive(true);
                    termsInfo.OK.GetComponent<Text>().text = "未設定";
                    termsInfo.OK.GetComponent<Text>().color = Color.gray;
                }
            }
            // 再配布
            // License
            termsInfo = termsOfUseInfos[(int)TermsOfUseId.Redistribute];
            {
                var license = characterLicense.WhatRedistribution();
                if (license == EnumLicense.allow)
                {
                    termsInfo.OK.SetActive(true);
                }
                else if (license == EnumLicense.disallow)
                {
                    termsInfo.NG.SetActive(true);
                }
                else
                {
                    termsInfo.OK.SetActive(true);
                    termsInfo.OK.GetComponent<Text>().text = "未設定";
                    termsInfo.OK.GetComponent<Text>().color = Color.gray;
                }
            }
            // クレジット表記
            // OK/OK2
            {
                // Only the two credit variants are matched here: the necessary-name variant shows
                // OK and the unnecessary-name variant shows NG. Every other value, including plain
                // allow or disallow, gets the gray placeholder.
                termsInfo = termsOfUseInfos[(int)TermsOfUseId.CreditNotation];
                var license = characterLicense.WhatShowCredit();
                if (license == EnumLicense.allowButNeccessaryVRoidName)
                {
                    termsInfo.OK.SetActive(true);
                }
                else if (license == EnumLicense.allowButUnnecessaryVRoidName)
                {
                    termsInfo.NG.SetActive(true);
                }
                else
                {
                    termsInfo.OK.SetActive(true);
                    termsInfo.OK.GetComponent<Text>().text = "未設定";
                    termsInfo.OK.GetComponent<Text>().color = Color.gray;
                }
            }

            // These lines set the consent gate's starting state, an unticked mark and a disabled
            // button one, which OnClickCheckBox reverses.
            checkMark.gameObject.SetActive(false);
            eventButton1.ColliderButton.interactable = false;

        }

        /// <summary>
        /// Bound to button one in EnterAction. With a parameter it plays the parameter's sound and
        /// then runs its action, either through Close when isClose is set or at once.
        /// </summary>
        public void Event1()
        {
            if (mButtonParam1 != null)
            {
                //まさかのイベント動的差し替え
                if (!String.IsNullOrEmpty(mButtonParam1.se))
                {
                    IWAudioManager.Instance.PlaySound(mButtonParam1.se);

                }
                if (mButtonParam1.isClose)
                {
                    // The action is passed to Close as a callback instead of being invoked here,
                    // so any work it does is tied to the closing sequence.
                    Close(() =>
                    {
                        mButtonParam1.action?.Invoke();
                    });
                }
                else
                {
                    mButtonParam1.action?.Invoke();
                }
            }
            else
            {
                // With no parameter, the button simply closes the popup.
                Close();
            }
        }

        /// <summary>
        /// Mirrors Event1 for button two, using mButtonParam2.
        /// </summary>
        public void Event2()
        {
            if (mButtonParam2 != null)
            {
                //まさかのイベント動的差し替え
                if (!String.IsNullOrEmpty(mButtonParam2.se))
                {
                    IWAudioManager.Instance.PlaySound(mButtonParam2.se);

                }
                if (mButtonParam2.isClose)
                {
                    Close(() =>
                    {
                        mButtonParam2.action?.Invoke();
                    });
                }
                else
                {
                    mButtonParam2.action?.Invoke();
                }
            }
            else
            {
                Close();
            }
        }
        #region PopupBaseオーバーライド
        /// <summary>
        /// オープン時
        /// </summary>
        /// <returns>待機用の<see cref="IEnumerator"/>。</returns>
        protected override IEnumerator EnterAction()
        {
            // Existing callbacks are cleared before binding. The base open sequence is then
            // yielded, so this coroutine ends when that sequence ends.
            eventButton1.ClearCallback();
            eventButton1.Callback = this.Event1;
            eventButton2.ClearCallback();
            eventButton2.Callback = this.Event2;

            yield return base.EnterAction();
        }
        #endregion


        /// <summary>
        /// CheckBoxクリック（アニメーションがないのでラップ）
        /// </summary>
        public void OnClickCheckBox()
        {
            // The mark is toggled first and its new state is then read, so button one is
            // interactable exactly while the mark is visible.
            checkMark.gameObject.SetActive(!checkMark.gameObject.activeSelf);
            eventButton1.ColliderButton.interactable = checkMark.gameObject.activeSelf;
        }
    }
}

/*
 * Asks for a player name on first launch. Initialize prefills the input with "ゲスト_" plus the
 * character id and stores optional close callbacks. Each frame, Update shows a blocking object
 * over the OK button while the name is empty or fails the NG word check. Decision checks the name
 * again and sends it to "profile/edit" with the current profile text, or the localized default,
 * and the comment. It then closes at once without waiting for the reply. A reply of "OK" stores
 * the name locally and clears the forced name input flag.
 */
using System;
using Delta.Avatar;
using Delta.Core.Language;
using Delta.Network.Container;
using UnityEngine;
using UnityEngine.UI;
using Delta.Core.Utility;
using Delta.SaveData;
using Delta.Ui.Common;
using Delta.Network.WebRequest;

namespace Delta.Ui.GameMenu
{
    /// @~japanese
    /// <summary>
    /// 初回起動時のプレイヤー名入力クラス
    /// </summary>
    public class PopupFirstStartNameSet : PopupBase
    {
        [Header("入力プレイヤー名格納用"), SerializeField] private UnityEngine.UI.Text playerNameText;
        [Header("OKボタン操作不能オブジェクト格納用"), SerializeField] private GameObject notOkObj;
        [Header("プレイヤー名スクリプトから入力用"), SerializeField] private UnityEngine.UI.InputField playerNameInputField;

        /// <summary>
        /// Passed to Close by Decision; stays null when Initialize gets no action.
        /// </summary>
        private Action addDecisionAction = null;

        /// <summary>
        /// キャンセル時の加算アクション用
        /// </summary>
        private Action addCancelSettingAction = null;

        [SerializeField]
        [EnumNamedArray(typeof(LocalizeTextLabel.TEXT_UI_NAMECHANGEPOPUP))]
        UnityEngine.UI.Text[] localizeTexts;

        /// <summary>
        /// Labels are localized once when the object starts, using the TEXT_UI_NAMECHANGEPOPUP
        /// label names.
        /// </summary>
        void Start()
        {
            Singleton<LocalizeTextManager>.Instance.SetUITexts(transform, localizeTexts, Enum.GetNames(typeof(LocalizeTextLabel.TEXT_UI_NAMECHANGEPOPUP)));
        }

        public void Initialize(Action decisionaction = null, Action cancelsettingaction = null)
        {
            addDecisionAction = decisionaction;
            addCancelSettingAction = cancelsettingaction;
            // For example, a characterId of 123 gives the starting name "ゲスト_123".
            playerNameInputField.text = "ゲスト_" + SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterId;
        }

        /// <summary>
        /// 文字列判定
        /// </summary>
        void Update()
        {
            // Both references are serialized; if either is missing the check is skipped and the
            // blocking object keeps its current state.
            if (playerNameText != null && notOkObj != null)
            {
                //--空文字・NG時にOKボタンの受付を行えないように
                if (string.IsNullOrEmpty(playerNameText.text) || !CheckNGWords(playerNameText.text, true))
                {
                    notOkObj.SetActive(true);
                }
                else
                {
                    notOkObj.SetActive(false);
                }
            }
        }

        /// @~japanese
        /// <summary>
        /// NG判定を行う
        /// </summary>
        /// <param name="spacecheck">
        /// 半端なスペースをなくすかどうか。
        /// デフォルトは false だが、プロフィール文のNG判定ではスペースが半端に入ることはほとんどありえないため、
        /// その文のNG判定時には明示的に true を渡して半端なスペースを消したあと で判定します。
        /// NG判定の結果、合否表示が変だと思ったら、ここが原因かもしれないです。
        /// </param>
        private bool CheckNGWords(string text, bool spacecheck = false)
        {
            bool bRet = false;

            // Null input is treated as empty, which then fails the check.
            string strSpaceRemoved = text ?? "";

            if (spacecheck)
            {
                // Removes half-width spaces, full-width spaces, tabs, CR and LF in that order, so
                // "ゲ スト" is checked as "ゲスト". Only this stripped copy is checked; Decision still
                // sends the original text.
                strSpaceRemoved = strSpaceRemoved.Replace(" ", "");
                strSpaceRemoved = strSpaceRemoved.Replace("　", "");
                strSpaceRemoved = strSpaceRemoved.Replace("\t", "");
                strSpaceRemoved = strSpaceRemoved.Replace("\r", "");
                strSpaceRemoved = strSpaceRemoved.Replace("\n", "");
                strSpaceRemoved = strSpaceRemoved.Replace("\r\n", "");
            }

            // Text that is empty after stripping fails even if Verify accepts it. For example, "
            // " checked with spacecheck true becomes "" and returns false.
            if (!WordChecker.Verify(strSpaceRemoved) || strSpaceRemoved == "")
            {
                bRet = false;
            }
            else
            {
                bRet = true;
            }

            return bRet;
        }

        public void Decision()
        {
            string username = "";
            // The check runs again because Decision can be called without going through the Update
            // gate. A failing name returns without sending anything or closing.
            if (playerNameText != null && CheckNGWords(playerNameText.text, true))
            {
                username = playerNameText.text;
            }
            else
            {
                return;
            }

            // If the manager or profile data is missing, the chain yields "", which is then
            // replaced by the localized default text.
            string profile_text = SingletonMonoBehaviour<UserInfoManager>.Instance?.myProfileData?.accountProfile ?? "";
            if (string.IsNullOrEmpty(profile_text)) {
                // ローカルライズのデフォルト値を入れる
                profile_text = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_profile_text_default_comment");
            }

            // The comment is sent as it is, or as "" when there is none.
            string kinki_text = SingletonMonoBehaviour<UserInfoManager>.Instance?.myProfileData?.accountComment ?? "";
            if (string.IsNullOrEmpty(kinki_text)) {
                kinki_text = "";
            }

            var request = ProfileEditContainer.GetRequestData(username, profile_text, kinki_text);

            SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest("profile/edit",
                                                    WebRequestManager.ReceiveType.Json, (WWWForm)request,
                () => {
                    var response = ProfileEditContainer.GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);
                    // Any other result leaves the local name and the flag unchanged.
                    if (response.__bas.result == "OK")
                    {
                        //--プレイヤー名の反映
                        SingletonMonoBehaviour<UserInfoManager>.Instance.myProfileData.accountName = username;
                        SaveDataManager.SetBool_Environment("ForceInputAccountName", false);
                    }
                }
                , (errCode, container) => {
                    //DKとの連携時に運営側の設定でニックネーム変更が許されていない場合は
                    //このエラーが出る
                    if (errCode == -15001)
                    {
                        // The continue button closes the error popup and moves on through
                        // FailedNextRequest. The title button clears the queued requests instead.
                        ErrorPopup errorPopup = PopupManager.Instance.OpenPopup("ErrorPopup", false, false) as ErrorPopup;
                        errorPopup.ContinueButtonSetting((UiColliderBase result) => {
                            errorPopup.Close(null);
                            SingletonMonoBehaviour<WebRequestManager>.Instance.FailedNextRequest();
                        }, (UiColliderBase title) => {
                            SingletonMonoBehaviour<WebRequestManager>.Instance.ClearRequests();
                        });
                    }
                    else
                    {
                        //そのほか
                        WebRequestManager.DefaultFailureHandling(errCode, container);
                    }
                }
                );

            // Runs right after StartRequest, so the decision action is invoked before the server
            // reply arrives.
            Close(addDecisionAction);
        }

        public void CancelSetting()
        {
            // Closing by cancel sends no request.
            Close(addCancelSettingAction);
        }
    }
}

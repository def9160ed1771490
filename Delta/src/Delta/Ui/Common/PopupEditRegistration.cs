/*
 * Shows and submits a user's business profile (first and last name, mail, company, department,
 * position) through a popup of input fields. Either Initialize or the static
 * ReminderEditRegistration prepares an instance. InitBussinessData fills the fields from
 * UserInfoManager.bussinessData, fetching "profile/detail" first when that cache is null or
 * isRegistrationUpdate is set. OnClickOK checks the mandatory fields, posts every field to the
 * edit endpoint and, when given a callback, then loads exchange detail. The reminder methods open
 * two-button confirmations; while the edit or link flow is open they add LIMITMOVE_TEXT to
 * MoveController.EnableControlStacker and remove it from their result and cancel handlers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Delta.Core.Language;
using Delta.Network.Container;
using Delta.Network.WebRequest;
using Delta.Core.Utility;
using Delta.Device;
using Delta.Avatar;
using Delta.Ui.GameMenu;

namespace Delta.Ui.Common
{
    public class PopupEditRegistration : PopupBase
    {
        /// <summary>
        /// Binds one InputField to a ParamType: type selects which bussinessData property fills the
        /// field and the request key it is sent under, and mandatory puts the field under the blank
        /// check in OnClickOK.
        /// </summary>
        [Serializable]
        public class Param
        {
            public ParamType type;
            public InputField field;
            public bool mandatory;
        }
        /// <summary>
        /// Member names are sent verbatim as request keys through ToString() in OnClickOK, e.g.
        /// first_name or mail, so renaming a member changes what the edit endpoint receives.
        /// </summary>
        public enum ParamType
        {
            first_name,
            last_name,
            mail,
            company,
            department,
            position,
        }

        /// <summary>
        /// Its Callback is assigned either by Initialize or by ReminderEditRegistration, and that
        /// choice decides whether OnClickOK runs with an exchange callback.
        /// </summary>
        [SerializeField] protected UiColliderCallbacker okButton;
        /// <summary>
        /// Callback closes the popup; in the reminder flow it also removes LIMITMOVE_TEXT.
        /// </summary>
        [SerializeField] protected UiColliderCallbacker canselButton;
        /// <summary>
        /// Walked in order by both the fill loop and the submit loop; a ParamType listed twice is
        /// filled twice and AddField is called for it twice.
        /// </summary>
        [SerializeField] protected List<Param> mInputFields;

        /// <summary>
        /// Matched to the names of TEXT_UI_PROFILEEDITREGISTRATION when Initialize calls
        /// SetUITexts.
        /// </summary>
        [SerializeField, EnumNamedArray(typeof(LocalizeTextLabel.TEXT_UI_PROFILEEDITREGISTRATION))]
        private Text[] localizeTexts;

        /// <summary>
        /// Key added to and removed from MoveController.EnableControlStacker; every add and every
        /// remove in this class uses this one string, so they pair up.
        /// </summary>
        private const string LIMITMOVE_TEXT = "registration";

        /// <summary>
        /// Error code tested in the edit request's error callback; a match shows the same two
        /// localized texts as the blank-field check instead of the raw code and message.
        /// </summary>
        private const int MAILADDRESS_ILLEGAL = -15004;

        /// <summary>
        /// 不参照情報が空なら取得する
        /// </summary>
        public void Initialize()
        {
            // The fetch runs as a coroutine on this popup, so the fields fill in later while the
            // buttons below are wired at once.
            StartCoroutine(InitBussinessData());

            // OnClickOK gets no callback here, so a successful save just closes the popup and no
            // exchange-detail request is made.
            okButton.Callback = () =>
            {
                OnClickOK();
            };
            canselButton.Callback = () =>
            {
                Close();
            };
            InputFocusController.Initialize(gameObject);

            LocalizeTextManager.Instance.SetUITexts(transform, localizeTexts, Enum.GetNames(typeof(LocalizeTextLabel.TEXT_UI_PROFILEEDITREGISTRATION)));
        }

        /// <summary>
        /// Waits until the cached bussinessData is usable, then copies each property into the field
        /// whose ParamType matches.
        /// </summary>
        private IEnumerator InitBussinessData()
        {
            // Set by the request callback on an OK result, or at once when the cache is reused;
            // the WaitUntil below polls it.
            var sucsess = false;

            // A null cache, or isRegistrationUpdate (set true after a confirmed save in
            // OnClickOK), forces a fresh fetch, so the popup shows what was last saved.
            if (SingletonMonoBehaviour<UserInfoManager>.Instance.bussinessData == null || SingletonMonoBehaviour<UserInfoManager>.Instance.isRegistrationUpdate)
            {
                var requestData = ProfileDetailContainer.GetRequestData(SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid);

                SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest(
                        "profile/detail", WebRequestManager.ReceiveType.Json, requestData
                        , () =>
                        {
                            var result = ProfileDetailContainer.GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);
                            if (result.__bas.result == "OK")
                            {
                                sucsess = true;
                                // A new ProfileDetailData replaces the cache, and clearing
                                // isRegistrationUpdate below lets later opens reuse it without a
                                // request.
                                SingletonMonoBehaviour<UserInfoManager>.Instance.bussinessData = new ProfileDetailData();
                                SingletonMonoBehaviour<UserInfoManager>.Instance.bussinessData.firstName = result.__dat.firstName;
                                SingletonMonoBehaviour<UserInfoManager>.Instance.bussinessData.lastName = result.__dat.lastName;
                                SingletonMonoBehaviour<UserInfoManager>.Instance.bussinessData.email = result.__dat.email;
                                SingletonMonoBehaviour<UserInfoManager>.Instance.bussinessData.company = result.__dat.company;
                                SingletonMonoBehaviour<UserInfoManager>.Instance.bussinessData.department = result.__dat.department;
                                SingletonMonoBehaviour<UserInfoManager>.Instance.bussinessData.position = result.__dat.position;
                                SingletonMonoBehaviour<UserInfoManager>.Instance.isRegistrationUpdate = false;
                                Debug.Log(SingletonMonoBehaviour<UserInfoManager>.Instance.bussinessData.firstName);
                            }

                            if (result.__bas.result != "OK")
                            {
                                ErrorPopup.CreateTypeAPI(result.__err.errMsg, result.__err.errCode);
                            }
                        });
            }
            else
            {
                sucsess = true;
            }

            // Resumes only after sucsess is true, so the fields are filled only from a loaded
            // cache.
            yield return new WaitUntil(() => { return sucsess; });

            foreach (var field in mInputFields)
            {
                // Each ParamType maps to one bussinessData property; a ParamType added later needs
                // its own case here or its field is left as it is.
                switch (field.type)
                {
                    case ParamType.first_name:
                        field.field.text = SingletonMonoBehaviour<UserInfoManager>.Instance.bussinessData.firstName;
                        break;
                    case ParamType.last_name:
                        field.field.text = SingletonMonoBehaviour<UserInfoManager>.Instance.bussinessData.lastName;
                        break;
                    case ParamType.mail:
                        field.field.text = SingletonMonoBehaviour<UserInfoManager>.Instance.bussinessData.email;
                        break;
                    case ParamType.company:
                        field.field.text = SingletonMonoBehaviour<UserInfoManager>.Instance.bussinessData.company;
                        break;
                    case ParamType.department:
                        field.field.text = SingletonMonoBehaviour<UserInfoManager>.Instance.bussinessData.department;
                        break;
                    case ParamType.position:
                        field.field.text = SingletonMonoBehaviour<UserInfoManager>.Instance.bussinessData.position;
                        break;
                }
            }
        }

        /// <summary>
        /// Validates the fields, posts them to /profile/business_info/edit and handles three
        /// outcomes: an OK result, a non-OK result and the error callback. A non-null
        /// profileExchangeUpdate chains the exchange-detail request after the user confirms the
        /// success popup.
        /// </summary>
        private void OnClickOK(Action profileExchangeUpdate = null)
        {
            // True means every mandatory field has content; the loop sets it false but keeps
            // going, so each blank field gets marked.
            bool emptyFlag = true;
            foreach (var field in mInputFields)
            {
                if (field.mandatory && (field.field.text.Replace(" ", "").Replace("　", "") == ""))
                {
                    emptyFlag = false;
                    field.field.placeholder.color = Color.red;
                }
            }
            if (emptyFlag == false)
            {
                // The same two texts are shown when the server reports MAILADDRESS_ILLEGAL; the
                // return stops before any request is made.
                PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", true).GetComponentInChildren<PopupCommonOk>()
                    .Initialize(ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_profileeditregistration_1_1"),
                     ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_profileeditregistration_1_2"));
                return;
            }

            // Every field is sent, mandatory or not, keyed by its ParamType name and holding the
            // text as typed.
            var requestData = new BaseRequestData();
            foreach (var field in mInputFields)
            {
                requestData.AddField(field.type.ToString(), field.field.text);
            }

            SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest(
                     "/profile/business_info/edit", WebRequestManager.ReceiveType.Json, requestData
                     , () =>
                     {
                         // Parsed with JsonUtility into the edit container's LoadResponse; the two
                         // ifs below handle OK and non-OK results separately.
                         var response = JsonUtility.FromJson<ProfileBussinessInfoEditContainer.LoadResponse>(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);
                         if (response.__bas.result == "OK")
                         {
                             ((PopupCommonOk)PopupManager.Instance
                                .OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", false))
                                    .Initialize(ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_profileeditregistration_2_1"),
                                     ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_profileeditregistration_2_2"),
                                     () =>
                                     {
                                         // Runs when the user confirms the success popup. Without
                                         // a callback the edit popup just closes; with one,
                                         // exchange detail is loaded and the popup closes only
                                         // after an OK exchange result.
                                         if (profileExchangeUpdate == null)
                                         {
                                             Close();
                                         }
                                         else
                                         {
                                             // The event id comes from eventTicketInfo, or 0 when
                                             // the manager or the ticket info is null; the stored
                                             // value is then sent as event_id.
                                             SingletonMonoBehaviour<UserInfoManager>.Instance.getQuestionnaireEventID = SingletonMonoBehaviour<UserInfoManager>.Instance?.eventTicketInfo?.eventId ?? 0;

                                             var exchangeRequestData = new BaseRequestData();
                                             exchangeRequestData.AddField("character_uuid", SingletonMonoBehaviour<UserInfoManager>.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "");
                                             exchangeRequestData.AddField("event_id", SingletonMonoBehaviour<UserInfoManager>.Instance?.getQuestionnaireEventID ?? 0);
                                             SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest(
                                                 "/profile/exchange/detail", WebRequestManager.ReceiveType.Json, exchangeRequestData
                                                 , () =>
                                                 {
                                                     var exchangeResponse = JsonUtility.FromJson<ProfileExchangeContainer.LoadResponse>(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);
                                                     if (exchangeResponse.__bas.result == "OK")
                                                     {

                                                         // Stored before the callback runs, so
                                                         // profileExchangeUpdate can already read
                                                         // userQuestionnaire.
                                                         SingletonMonoBehaviour<UserInfoManager>.Instance.userQuestionnaire = exchangeResponse.__dat.exchangeInfo;
                                                         profileExchangeUpdate?.Invoke();
                                                         Close();
                                                     }

                                                     if (exchangeResponse.__bas.result != "OK")
                                                     {
                                                         // The stored event id becomes -1 after a failed
                                                         // exchange load, and the edit popup stays open.
                                                         SingletonMonoBehaviour<UserInfoManager>.Instance.getQuestionnaireEventID = -1;
                                                         ((PopupCommonOk)PopupManager.Instance
                                                             .OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", false))
                                                             .Initialize(exchangeResponse?.__err?.errCode.ToString() ?? "", exchangeResponse?.__err?.errMsg ?? "");

                                                     }
                                                 });
                                         }

                                         // These run right after the exchange request is started,
                                         // not after its response. isRegistrationUpdate makes the
                                         // next InitBussinessData refetch, and the movement key is
                                         // removed in both branches.
                                         SingletonMonoBehaviour<UserInfoManager>.Instance.isRegistrationUpdate = true;
                                         SingletonMonoBehaviour<UserInfoManager>.Instance.isRegistered = true;
                                         SingletonMonoBehaviour<MoveController>.Instance.EnableControlStacker.Remove(LIMITMOVE_TEXT);

                                     }, null, true);
                         }

                         // A non-OK edit result shows the server code and message, leaves the
                         // popup open for another try and removes LIMITMOVE_TEXT.
                         if (response.__bas.result != "OK")
                         {
                             ((PopupCommonOk)PopupManager.Instance
                                .OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", false))
                                    .Initialize(response?.__err?.errCode.ToString() ?? "", response?.__err?.errMsg ?? "");

                             SingletonMonoBehaviour<MoveController>.Instance.EnableControlStacker.Remove(LIMITMOVE_TEXT);
                         }
                     }
                     , (errorCode, container) =>
                     {
                         // errorCode and container come from WebRequestManager's error callback;
                         // ClearRequests runs after whichever popup is shown.
                         if (errorCode == MAILADDRESS_ILLEGAL)
                         {
                             // 正しいメールアドレスを入力してください
                             ((PopupCommonOk)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", true))
                                   .Initialize(ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_profileeditregistration_1_1"),
                                   ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_profileeditregistration_1_2"));
                         }
                         else
                         {
                             ((PopupCommonOk)PopupManager.Instance
                            .OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", false))
                            .Initialize(errorCode.ToString(), container?.errMsg ?? "");
                         }
                         SingletonMonoBehaviour<WebRequestManager>.Instance.ClearRequests();
                     }
                     );

        }

        /// <summary>
        /// 登録リマインダー
        /// </summary>

        public static void ReminderEditRegistration(Action success = null, Action registration = null)
        {
            // With auto login enabled, the mail-link reminder replaces the registration check and
            // neither callback runs. Otherwise nothing happens without ticket info or when
            // isProfileExchange is false.
            if (AppConfig.AutoLoginEnabled)
            {
                ReminderMailLink();
                return;
            }
            if (SingletonMonoBehaviour<UserInfoManager>.Instance.eventTicketInfo == null)
            {
                return;
            }

            if (SingletonMonoBehaviour<UserInfoManager>.Instance.eventTicketInfo.isProfileExchange)
            {
                // Fetches the profile fresh instead of using the bussinessData cache.
                var requestData = ProfileDetailContainer.GetRequestData(SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid);

                SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest(
                        "profile/detail", WebRequestManager.ReceiveType.Json, requestData
                        , () =>
                        {
                            var result = ProfileDetailContainer.GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);
                            if (result.__bas.result == "OK")
                            {
                                // Only first name, last name, email and company are required here;
                                // an empty department or position still reaches the success
                                // branch.
                                if (result.__dat.firstName == "" || result.__dat.lastName == "" || result.__dat.email == "" || result.__dat.company == "")
                                {
                                    //ボタンポップアップ
                                    //イベント参加する場合は、事前に「ユーザー追加情報登録」を登録して頂く必要があります。
                                    var tempParam = new Common2ButtonPopup.Param(
                                                        ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_profileeditregistration_3_2"),
                                                        () =>
                                                        {
                                                            // The key is added only when the user chooses to
                                                            // edit. It is removed by the cancel button or by
                                                            // OnClickOK's result handlers.
                                                            SingletonMonoBehaviour<MoveController>.Instance.EnableControlStacker.Add(LIMITMOVE_TEXT);

                                                            // The prefab instance is wired here rather than
                                                            // through Initialize, so that its OK button passes
                                                            // registration into OnClickOK and the exchange
                                                            // detail is loaded after saving.
                                                            var popup = PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/ProfileEditRegistration", true);
                                                            var scr = popup.GetComponent<PopupEditRegistration>();
                                                            scr.StartCoroutine(scr.InitBussinessData());
                                                            scr.okButton.Callback = () =>
                                                            {
                                                                scr.OnClickOK(registration);
                                                            };
                                                            scr.canselButton.Callback = () =>
                                                            {
                                                                scr.Close();
                                                                SingletonMonoBehaviour<MoveController>.Instance.EnableControlStacker.Remove(LIMITMOVE_TEXT);
                                                            };
                                                            InputFocusController.Initialize(scr.gameObject);
                                                        }, true, ""
                                                   );
                                    // The second button has no action.
                                    var tempParam2 = new Common2ButtonPopup.Param(
                                                        ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_profileeditregistration_3_3"), null, true, ""
                                                   );
                                    ((Common2ButtonPopup)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_2Button", true))
                                                 .Initialize
                                                 (
                                                     ApplicationLanguage.Instance.Localiz.GetSystemText("text_system_common_confirm"),
                                                     ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_profileeditregistration_3_1"), 
                                                     tempParam, tempParam2, 1000
                                                 );
                                }
                                else
                                {
                                    // A complete profile marks the user registered and calls
                                    // success; the edit path never calls success.
                                    SingletonMonoBehaviour<UserInfoManager>.Instance.isRegistered = true;
                                    success?.Invoke();
                                }
                            }

                            if (result.__bas.result != "OK")
                            {
                                ErrorPopup.CreateTypeAPI(result.__err.errMsg, result.__err.errCode);
                            }
                        });
            }
        }

        public static void ReminderMailLink(Action cancelcallback = null)
        {
            // The key is added as soon as the confirmation opens. It is removed either by the link
            // window's close callback or by the second button.
            SingletonMonoBehaviour<MoveController>.Instance.EnableControlStacker.Add(LIMITMOVE_TEXT);

            //ボタンポップアップ
            var tempParam = new Common2ButtonPopup.Param(
                                 ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_profileeditregistration_4_2"),
                                () =>
                                {
                                    // The close callback passed to AccountLinkageManager.Open only
                                    // removes the key; cancelcallback is not invoked on this path.
                                    SingletonMonoBehaviour<AccountLinkageManager>.Instance.Open(() =>
                                    { 
                                        SingletonMonoBehaviour<MoveController>.Instance.EnableControlStacker.Remove(LIMITMOVE_TEXT);
                                    });
                                }, true, ""
                            );
            var tempParam2 = new Common2ButtonPopup.Param(
                                 ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_profileeditregistration_4_3"),
                                () =>
                                {
                                    SingletonMonoBehaviour<MoveController>.Instance.EnableControlStacker.Remove(LIMITMOVE_TEXT);
                                    cancelcallback?.Invoke();
                                }, true, ""
                             );
            ((Common2ButtonPopup)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_2Button", true))
                         .Initialize
                         (
                             ApplicationLanguage.Instance.Localiz.GetSystemText("text_system_common_confirm"),
                             ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_profileeditregistration_4_1"),
                             tempParam, tempParam2, 1000
                        );
        }
    }
}

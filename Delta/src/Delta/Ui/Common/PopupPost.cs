/*
 * Shows a question form that locks player movement while it is open, prefills its input fields
 * from a profile cached on UserInfoManager, checks the entries and posts them to the question box
 * API. Initialize adds the movement lock, starts the prefill coroutine and binds the send and
 * cancel buttons. The coroutine calls profile/detail only when no profile is cached or a refresh
 * is flagged. Sending passes a mandatory-field check, a length check on the body field and a
 * confirmation popup before the request is made. A successful send closes the form and lifts the
 * lock, as both cancel paths do.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Delta.Avatar;
using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.Device;
using Delta.Network.Container;
using Delta.Network.WebRequest;
using UnityEngine;
using UnityEngine.UI;

namespace Delta.Ui.Common
{
    public class PopupPost : PopupBase
    {
        [SerializeField]
        protected UiColliderCallbacker sendButton = null;   //送信ボタン
        [SerializeField]
        protected UiColliderCallbacker eventButton2 = null; //キャンセルボタン
        [SerializeField]
        private Text mTitle = null;
        [SerializeField]
        protected List<Param> mInputFields =null;     //入力画面リスト
        [SerializeField]
        private Text mFreeTextLimit = null;             //フリーテキストのフィールド

        /// <summary>
        /// Key pushed onto MoveController's EnableControlStacker in Initialize; the same string is
        /// removed wherever this class closes the popup, so the two uses must match.
        /// </summary>
        private const string LIMITMOVE_TEXT = "question_post";  //移動制限テキスト
        /// <summary>
        /// Compared against string.Length, so it counts UTF-16 code units: a 200-character body
        /// passes and 201 is rejected.
        /// </summary>
        private const int MAX_FREETEXT = 200;                   //フリーテキストの最大文字数

        //決まった文言で必要な質問題目のテキストフィールドのタイプ
        public enum ParamType
        {
            /// <summary>
            /// Member names are sent as request field keys through ToString in OnClickOK, so
            /// renaming a member changes the API field name.
            /// </summary>
            name,       //名前
            mail,       //メールアドレス
            company,    //会社
            department, //部署
            position,   //役職
            body,       //フリーテキスト
        }

        //入力フィールドの情報のクラス
        [Serializable]
        public class Param
        {
            public ParamType        type;       //パラメーターのタイプ
            public UnityEngine.UI.InputField field;     //インプットフィールドの情報
            /// <summary>
            /// Checked in OnClickOK: a mandatory field that is empty or holds only spaces blocks
            /// sending.
            /// </summary>
            public bool             mandatory;  //必須項目にするか？
        }

        /// <summary>
        /// Pushes the movement lock before anything else, so the lock is already held while the
        /// profile is still loading; gimmick_name is captured by the send callback and posted as
        /// post_name.
        /// </summary>
        public void Initialize(string gimmick_name)
        {
            //移動の禁止
            MoveController.Instance.EnableControlStacker.Add(LIMITMOVE_TEXT);
            // Runs over later frames; the buttons are bound below before the prefill ends, so they
            // can be pressed while the fields are still empty.
            StartCoroutine(InitDkoshienData());

            //OK
            sendButton .Callback = () => { OnClickOK(gimmick_name);   };
            //キャンセル
            eventButton2.Callback = OnClickCansel;

            InputFocusController.Initialize(gameObject);
        }

        private IEnumerator InitDkoshienData()
        {
            //DkoshienDataを初期化
            bool sucsess = false;
            // The profile is fetched when nothing is cached yet or when isRegistrationUpdate asks
            // for a refresh; otherwise the cached QuestionData is reused as it is.
            if (UserInfoManager.Instance.dkoshienData == null || UserInfoManager.Instance.isRegistrationUpdate) //dkoshienDataが未取得、または更新する場合
            {
                //プロフィール取得API呼び出し
                BaseRequestData req = ProfileDetailContainer.GetRequestData(UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid);
                // The callback runs later and shares the local sucsess with this coroutine, which
                // is how the WaitUntil below learns that the request has finished.
                WebRequestManager.Instance.StartRequest("profile/detail", WebRequestManager.ReceiveType.Json, req, () =>
                {
                    //プロフィール取得API
                    ProfileDetailResponse res = ProfileDetailContainer.GetResponse(WebRequestManager.Instance.JsonText);
                    // On OK the cached data is rebuilt from the response and isRegistrationUpdate
                    // is cleared, so later popups skip the request. On any other result an error
                    // popup is shown and sucsess stays false, so the wait below does not finish
                    // and the fields are not prefilled.
                    if (res.__bas.result == "OK")
                    {
                        sucsess = true;
                        //UserInfoManager.dkoshienDataに代入
                        UserInfoManager.Instance.dkoshienData = new QuestionPostContainer.QuestionData();
                        // Last name and first name are joined with no separator, e.g. "A" and "B"
                        // give "AB".
                        UserInfoManager.Instance.dkoshienData.name = res.__dat.lastName + res.__dat.firstName;
                        UserInfoManager.Instance.dkoshienData.mail = res.__dat.email;
                        UserInfoManager.Instance.dkoshienData.company = res.__dat.company;
                        UserInfoManager.Instance.dkoshienData.department = res.__dat.department;
                        UserInfoManager.Instance.dkoshienData.position = res.__dat.position;

                        //フラグをfalseに
                        UserInfoManager.Instance.isRegistrationUpdate = false;
                    }
                    //エラーが発生した場合
                    if(res.__bas.result != "OK"){
                        // エラー表示出力
                        ErrorPopup.CreateTypeAPI(res.__err.errMsg, res.__err.errCode);
                    }
                });
            }
            else //情報取得済みの場合
            {
                sucsess = true;
            }

            // Polls once per frame until sucsess becomes true.
            yield return new WaitUntil(() => sucsess);

            //入力フィールドに名、メール、会社、学部、職業を入れる
            foreach (var field in mInputFields)
            {
                // ParamType.body has no case, so the free-text field keeps whatever text it
                // already holds.
                switch (field.type)
                {
                    case ParamType.name: field.field.text = UserInfoManager.Instance.dkoshienData.name; break;
                    case ParamType.mail: field.field.text = UserInfoManager.Instance.dkoshienData.mail; break;
                    case ParamType.company: field.field.text = UserInfoManager.Instance.dkoshienData.company; break;
                    case ParamType.department: field.field.text = UserInfoManager.Instance.dkoshienData.department; break;
                    case ParamType.position: field.field.text = UserInfoManager.Instance.dkoshienData.position; break;

                }
            }
        }
        //送信ボタンを押した時
        private void OnClickOK(string gimmick_name)
        {
            bool check_ok = true;

            foreach (var field in mInputFields)
			{
                if (field.mandatory && field.field.text.Replace(" ","").Replace("　", "") == "") {
                    check_ok = false;
                    field.field.placeholder.color = Color.red;
                }
            }

            // The mandatory check comes before the length check, so a form with an empty mandatory
            // field and a 300-character body shows only the mandatory message.
            if (!check_ok) //必須項目が入力出来ていない場合
            {
                PopupCommonOk popup = PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", true).GetComponentInChildren<PopupCommonOk>();
                popup.Initialize("確認", "質問内容か必須項目が入力されていません");
            }
            else if (mInputFields.Find(n => n.type == ParamType.body).field.text.Length > MAX_FREETEXT) //200文字を超えた場合
            {
                // Find returns the first Param of type body, and the length of its text is
                // compared with MAX_FREETEXT.
                PopupCommonOk popup = (PopupCommonOk)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", true);
                popup?.Initialize("送信失敗", "送信できる文字数を超えています。\n入力し直してください。");
            }
            else
            {
                //2択ボタンを作成
                PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_2Button", true).GetComponentInChildren<Common2ButtonPopup>().Initialize(
                    "確認", "入力内容で送信しますがよろしいですか。",
                    //OKの設定
                    new Common2ButtonPopup.Param("OK", () =>
                    {
                        //API送信データ
                        BaseRequestData requestData = new BaseRequestData();
                        var eventInfo = UserInfoManager.Instance?.eventTicketInfo;
                        requestData.AddField("event_id", eventInfo.eventId);
                        requestData.AddField("room_id", UserInfoManager.Instance.UserInfo.JoinRoomInfo.roomId.ToString());
                        requestData.AddField("post_name", gimmick_name);

                        // Every input field is sent, whether mandatory or empty, keyed by its enum
                        // name such as "company" or "body".
                        foreach (var item in mInputFields) {
                            requestData.AddField(item.type.ToString(), item.field.text);
                        }

                        // The first lambda handles a received response and reads only its result
                        // and error blocks through the ProfileExchangeContainer.LoadResponse
                        // shape; the second lambda hands failures to DefaultFailureHandling.
                        WebRequestManager.Instance.StartRequest("/question_box/send_dkoshien", WebRequestManager.ReceiveType.Json, requestData, () => {
                            ProfileExchangeContainer.LoadResponse res = JsonUtility.FromJson<ProfileExchangeContainer.LoadResponse>(WebRequestManager.Instance.JsonText);

                            if (res.__bas.result == "OK")
                            {
                                //送信できた場合
                                var popup = (PopupCommonOk)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", false);
                                // The form closes and movement is unlocked only when the success
                                // popup is dismissed, so the form stays open and movement stays
                                // locked until then.
                                popup.Initialize("質問送信完了", "質問の送信に成功しました。", () =>
                                {
                                    //ウィンドウを閉じる。
                                    Close();

                                    //移動禁止解除
                                    MoveController.Instance.EnableControlStacker.Remove(LIMITMOVE_TEXT);
                                });
                            }
                            //エラーが発生したら
                            if (res.__bas.result != "OK")
                            {
                                // エラー表示出力
                                ErrorPopup.CreateTypeAPI(res.__err.errMsg, res.__err.errCode);
                            }
                        },
                        (errCode, container) => {
                            WebRequestManager.DefaultFailureHandling(errCode, container);
                        });
                    }),
                    //NOの設定
                    null);
            }
        }


        //キャンセルボタンを押した時
        public void OnClickCansel()
        {
            //フリーテキストが未入力の場合
            if (mInputFields.Find(n => n.type == ParamType.body).field.text == "")
            {
                // Only an exactly empty body closes the form at once; a body of only spaces counts
                // as entered here, unlike in OnClickOK's mandatory check.
                Close(null);

                //移動禁止解除
                MoveController.Instance.EnableControlStacker.Remove(LIMITMOVE_TEXT);
            }
            else //入力済みで閉じようとした場合
            {
                //2択ボタン
                PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_2Button", true).GetComponentInChildren<Common2ButtonPopup>().Initialize(
                    "確認", "質問が入力されていますがよろしいですか。",
                    //OKボタン
                    new Common2ButtonPopup.Param("OK", () =>
                    {
                        // The form closes only on OK; no action is attached to the NO choice, so
                        // that choice does not close this form or lift the lock.
                        Close(null);

                        //移動禁止解除
                        MoveController.Instance.EnableControlStacker.Remove(LIMITMOVE_TEXT);
                    }),
                    //NOボタン
                    null);
            }
        }
    }
}

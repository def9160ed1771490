/*
 * Edits the three profile texts and saves them on the server. Initialize fills the fields and
 * keeps the reflect callback, and Decision sends the current field values to profile/edit. Only an
 * OK result passes those same values to the callback and closes the popup; any other result shows
 * an API error and leaves the popup open for another try.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Delta.Core.Utility;
using Delta.Network.Container;
using Delta.Network.WebRequest;
using Delta.Ui.Common;

namespace Delta.Ui.GameMenu
{
    /// <summary>
    /// プロフィール文章の編集: name, profile text and comment are sent to profile/edit, and on
    /// success handed to the reflect callback.
    /// </summary>
    public class PopupProfileTextEdit : PopupBase
    {
        [SerializeField] private InputField nameInput;
        [SerializeField] private InputField profileInput;
        [SerializeField] private InputField commentInput;

        private Action<string, string, string> reflect_ = null;

        public void Initialize(string name, string profile, string comment, Action<string, string, string> reflect)
        {
            // A null value shows as an empty field.
            nameInput.text = name ?? "";
            profileInput.text = profile ?? "";
            commentInput.text = comment ?? "";
            reflect_ = reflect;
        }

        /// <summary>
        /// 決定ボタン
        /// </summary>
        public void Decision()
        {
            // The texts are read once here, so the callback gets exactly what was sent, even if
            // the fields change while the request is pending.
            string name = nameInput.text;
            string profile = profileInput.text;
            string comment = commentInput.text;
            var request = ProfileEditContainer.GetRequestData(name, profile, comment);
            SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest("profile/edit",
                WebRequestManager.ReceiveType.Json, (WWWForm)request,
                () =>
                {
                    var response = ProfileEditContainer.GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);
                    if (response.__bas.result == "OK")
                    {
                        reflect_?.Invoke(name, profile, comment);
                        Close();
                    }
                    else
                    {
                        ErrorPopup.CreateTypeAPI(response.__err.errMsg, response.__err.errCode);
                    }
                });
        }

        /// <summary>
        /// キャンセルボタン
        /// </summary>
        public void Cancel()
        {
            Close();
        }
    }
}

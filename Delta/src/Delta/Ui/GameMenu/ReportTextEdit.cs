/*
 * Collects a report or inquiry text and sends it to the kick-report endpoint. Initialize stores
 * the report type, the target user, the message uuid and the chat row, and shows the target's name
 * and text. Send adds the player's uuid, device, event and room. An OK result hides the chat row
 * for chat reports and closes the popup; any other result shows an API error and keeps the popup
 * open.
 */
using UnityEngine;
using UnityEngine.UI;
using Delta.Avatar;
using Delta.Core.Utility;
using Delta.Device;
using Delta.Network.Container;
using Delta.Network.WebRequest;
using Delta.Ui.Common;

namespace Delta.Ui.GameMenu
{
    /// <summary>
    /// 通報・問い合わせ入力画面. The written text is sent with the target user and, for a
    /// chat report, the reported message.
    /// </summary>
    public class ReportTextEdit : PopupBase
    {
        /// <summary>
        /// The type is not sent; only Chat changes anything here, by hiding targetArea after a
        /// successful send.
        /// </summary>
        public enum ReportType
        {
            Support,
            User,
            Chat,
        }

        [SerializeField] private InputField reportInput;
        [SerializeField] private Text targetNameText;
        [SerializeField] private Text targetBodyText;

        private ReportType reportType_ = ReportType.Support;
        private string targetUuid_ = "";
        private string msgUuid_ = "";
        private Transform targetArea_ = null;

        /// <summary>
        /// 通報内容の設定. targetArea is the log row of a reported chat message; it is hidden once
        /// the report is sent.
        /// </summary>
        public void Initialize(ReportType type, string targetUuid = "", string msgUuid = "", Transform targetArea = null, string targetName = "", string targetBody = "")
        {
            reportType_ = type;
            targetUuid_ = targetUuid ?? "";
            msgUuid_ = msgUuid ?? "";
            targetArea_ = targetArea;
            if (targetNameText != null) targetNameText.text = targetName ?? "";
            if (targetBodyText != null) targetBodyText.text = targetBody ?? "";
        }

        /// <summary>
        /// 送信ボタン
        /// </summary>
        public void Send()
        {
            // Missing login, ticket or room info falls back to an empty uuid, event id 0 or an
            // empty room id instead of stopping the send.
            string myUuid = SingletonMonoBehaviour<UserInfoManager>.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "";
            int deviceType = (int)SingletonMonoBehaviour<DeviceTypeManager>.Instance.RequestDevice;
            int eventid = SingletonMonoBehaviour<UserInfoManager>.Instance?.eventTicketInfo?.eventId ?? 0;
            string roomID = SingletonMonoBehaviour<RoomInfoManager>.Instance.roomInfo?.roomUuid ?? "";

            // msgUuid_ and targetUuid_ are sent as stored, so a report made without them sends
            // empty strings.
            BaseRequestData sendData = KickReportSendContainer.GetRequestData(myUuid, deviceType, eventid, msgUuid_, roomID, targetUuid_, reportInput.text);
            WebRequestManager.Instance.StartRequest(KickReportSendContainer.URL, WebRequestManager.ReceiveType.Json, sendData, () =>
            {
                BaseResponse response = KickReportSendContainer.GetResponse(WebRequestManager.Instance.JsonText);
                if (response.__bas.result == "OK")
                {
                    if (reportType_ == ReportType.Chat && targetArea_ != null)
                    {
                        targetArea_.gameObject.SetActive(false);
                    }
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

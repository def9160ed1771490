/*
 * Links an event ticket code to the account and handles its failures. GetRequestData strips
 * hyphens before sending the code. GetResponse reads the linked event, login room and login avatar
 * from __dat. ErrorHandling shows a localized OK popup for any failure, then clears the request
 * queue so no later request runs after a rejected code.
 */
using UnityEngine;
using UnityEngine.Networking;
using Delta.Network.WebRequest;
using Delta.Network.Container;
using Delta.Core.Utility;
using Delta.Ui.Common;
using Delta.Core.Language;
using System;

namespace Delta.Network.Container
{
	public class LinkTicketCodeContainer {

		public const string URL = "/ticket/code/link";

		public static BaseRequestData GetRequestData(string ticketCode)
		{
			var data = new BaseRequestData();
			
			// Hyphens are removed, so "ABCD-EFGH" and "ABCDEFGH" send the same value; a null code
			// throws before any field is added.
			data.AddField ("ticket_code", ticketCode.Replace("-", ""));
			
			return data;
		}

		public static LinkTicketCodeResponse GetResponse (string json)
		{
			return JsonUtility.FromJson<LinkTicketCodeResponse> (json);
		}

		[Serializable]
		public class LinkTicketCodeResponse : BaseResponse 
		{
			public EventTicketInfoData __dat;
		}

		[Serializable]
		public class EventTicketInfoData
		{
			public EventTicketInfo eventTicketInfo; // チケットの行先
			public string loginRoomId;							// ログインルームID
			public string loginRoomUuid;						// ログインルームUuid
			public string loginAvatarId;						// ログイン時に使用するアバターID
			public string loginAvatarBinaryCode;				// ログイン時に使用するアバターバイナリコード
		}

		/// <summary>
		/// エラー処理
		/// </summary>
		/// <param name="errCode">エラーコード</param>
		public static void ErrorHandling(int errCode, ErrorContainer container)
		{
			// The popup opens before the code is examined, so every error code, known or not,
			// produces exactly one popup.
			var popup = PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", false, false) as PopupCommonOk;
			var errText = "";
			switch(errCode)
			{
				case -35012:		// リンク済みのチケットコードは、再利用ができない
                    errText = ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_register_ticket_code_error_1"); 
                    break;
				case -35013:		// イベント終了後
                    errText = ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_register_ticket_code_error_2"); 
                    break;
                case -36013:        // チケットコードは入力できません。
                    errText = ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_register_ticket_code_error_3"); 
                    break;
				default: 
					// Only unlisted codes are logged; the three listed codes go straight to their
					// own localized text.
					Debug.Log(string.Format("[LinkTicketCodeContainer] Error code:{0}, container:{1}", errCode, container));
                    errText = ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_register_ticket_code_error_4"); 
				break;
			}
            popup.Initialize (ApplicationLanguage.Instance.Localiz.GetSystemText("text_system_common_confirm"), errText, null, null, true);

			
			// Clearing the queue after the popup is shown drops any requests chained after the
			// link call.
			WebRequestManager.Instance.ClearRequests ();
		}
	}
}

/*
 * Shows one event ticket as a reusable cell in a scrolling grid. UpdateData binds an item, and
 * SetInfo then rebuilds the cell from it: localized labels, a colored type tag, a date range
 * converted from the JP offset to device-local time, and entry, ended and advance-entry states
 * found by comparing game time with the ticket's start and end. The thumbnail is requested through
 * ThumbnailManager. The cell remembers the requested code so that a reused cell releases its old
 * reference or skips a repeated request, and OnDestroy releases the last one. The entry and detail
 * buttons forward to the item's delegate or open a preview webview.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using NORMEREL.ReuseScroll;
using Delta.Webview;
using Delta.Network.Thumbnail;
using Delta.Core.Utility;
using Delta.Core;
using Delta.Core.Language;
using Delta.Core.GameTime;
using Delta.Network.Container;

namespace Delta.Ui.GameMenu {
	public class NodeTicket : GridScrollCell<NodeTicketGridScrollData> {
		[SerializeField]
		private Image thumbnailImage;
		[SerializeField]
		private Text roomName;
		[SerializeField]
		private GameObject official;
		[SerializeField]
		private Text joinNum;
		[SerializeField]
		private GameObject passwordIcon;
		[SerializeField]
		private GameObject ticketIcon;
		[SerializeField]
		private Text date;
		[SerializeField]
		private Text join;
		[SerializeField]
		private Text details;

		[SerializeField]
		private GameObject ticketDisabled;
		[SerializeField]
		private GameObject buttonEntry;
		[SerializeField]
		private GameObject buttonDetail;

		[SerializeField]
		private GameObject advanceEntry;
		[SerializeField]
		private GameObject eventEnd;

		// 保有チケットの有効期間のラベル
		[SerializeField]
		private Text holdingPeriodText;

		/// <summary>
		/// Code of the thumbnail this cell last requested. It is null until the first request, and
		/// both SetInfo and OnDestroy use it to release the reference.
		/// </summary>
		private string thumbnailBinaryCode = null;

		/// <summary>
		/// The localized labels are set before the early return, so they are filled even when the
		/// ticket info or room name is missing.
		/// </summary>
		public void SetInfo()
		{
			// テキスト
			this.join.text = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_nodeticket_3_1");
			this.details.text = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_nodeticket_3_2");
			this.holdingPeriodText.text = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_nodeticket_4_1");

			if (this.roomName == null || this.data.eventTicketInfo == null) {
				return;
			}

			string tag="";
			// Stays true for Official tickets and for any type other than Organization or Exam.
			// When it is true, the entry button is locked until the start time.
			bool isEntry = true;

			// イベントタイプ
			if (this.data.eventTicketType == EventTicketType.Official) {
				tag = "<color=#46BFD4>[" + Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_nodeticket_1_1") + "]</color> ";
			} else if (this.data.eventTicketType == EventTicketType.Organization) {
				tag = "<color=#4ED66E>[" + Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_nodeticket_1_2") + "]</color> ";
				isEntry = false;
			} else if (this.data.eventTicketType == EventTicketType.Exam) {
				tag = "<color=red>[" + Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_nodeticket_1_3") + "]</color> ";
				isEntry = false;
			}
			// Other ticket types get no tag, so only the name is shown.
			this.roomName.text = tag + this.data.eventTicketInfo.name;
			this.gameObject.name = this.data.eventTicketInfo.name;
			
			// 公式マーク
			if (this.official != null) {
				this.official.SetActive (this.data.eventTicketType == EventTicketType.Official);
			}
			
			// 日時
			string startDateTxt = this.data.eventTicketInfo.startDate;
			string endDateTxt = this.data.eventTicketInfo.endDate;
			bool isNonDate = false;

			// An empty date is replaced by a very wide range so the parse below cannot fail. The
			// date label is then hidden unless the period setting overrides that.
			if (startDateTxt == "") {
				startDateTxt = "0001/01/02 0:00:00";
				isNonDate = true;
			}
			if (endDateTxt == "") {
				endDateTxt = "9999/12/31 23:59:59";
				isNonDate = true;
			}

			// DateTime.Parse uses the current culture and throws FormatException on text it cannot
			// read, which stops the rest of SetInfo.
			DateTime startDate = DateTime.Parse (startDateTxt);
			DateTime endDate = DateTime.Parse (endDateTxt);

			// The cases handle 0 as a start–end range, 1 as start only and 2 as the localized
			// no-limit label. Any other value leaves the previous date text in place.
			switch (this.data.eventTicketInfo.periodSetting) {
			case 0:
			{
					// The parsed wall-clock time is treated as being at the JP zone's base offset,
					// without DST, and then shown in device-local time. For example, 10:00 at
					// +09:00 is displayed as 02:00 on a device at +01:00.
					DateTimeOffset startDateJST = new DateTimeOffset(startDate, SingletonMonoBehaviour<GameTimeManager>.Instance.TimeZoneInfo_JP.BaseUtcOffset);
					startDateJST = TimeZoneInfo.ConvertTime(startDateJST, TimeZoneInfo.Local);
					DateTimeOffset endDateJST = new DateTimeOffset(endDate, SingletonMonoBehaviour<GameTimeManager>.Instance.TimeZoneInfo_JP.BaseUtcOffset);
					endDateJST = TimeZoneInfo.ConvertTime(endDateJST, TimeZoneInfo.Local);

					
					// The same-day test uses the unconverted dates. A range that falls on one JP
					// day shows only the end time, even if local conversion puts the two ends on
					// different days.
					if (startDate.Year == endDate.Year && startDate.Month == endDate.Month && startDate.Day == endDate.Day) {
						this.date.text = startDateJST.ToString("yyyy/MM/dd(ddd) HH:mm")+ " - " + endDateJST.ToString("HH:mm");
					} else {
						this.date.text = startDateJST.ToString("yyyy/MM/dd(ddd) HH:mm")+ " - " + endDateJST.ToString("yyyy/MM/dd(ddd) HH:mm");
					}
				}
				break;
			// ハンドリング日時
			case 1:
				{
					DateTimeOffset startDateJST = new DateTimeOffset(startDate, SingletonMonoBehaviour<GameTimeManager>.Instance.TimeZoneInfo_JP.BaseUtcOffset);
					startDateJST = TimeZoneInfo.ConvertTime(startDateJST, TimeZoneInfo.Local);

					this.date.text = startDateJST.ToString("yyyy/MM/dd(ddd) HH:mm") + " ～";
					if (startDateTxt != "") {
						isNonDate = false;
					}
					this.date.text = startDateJST.ToString("yyyy/MM/dd(ddd) HH:mm") + " ～";
				}
				break;
			// 無期限
			case 2:
				startDateTxt = "0001/01/01 0:00:00";
				endDateTxt = "9999/12/31 23:59:59";
				isNonDate = false;

				this.date.text = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_nodeticket_2_1");
				break;
			}

			// The label is hidden when either date was empty, unless case 2 cleared the flag.
			if (isNonDate == true) {
					this.date.gameObject.SetActive (false);
			} else {
					this.date.gameObject.SetActive (true);
			}

			// The advance-entry marker is hidden by default. It is shown only for Organization
			// tickets before their start time.
			this.advanceEntry.SetActive(false);
			if (this.data.eventTicketInfo.periodSetting != 2) {
				// 有効期限チェック
				long curUnixTime = SingletonMonoBehaviour<GameTimeManager>.Instance.GetGameUnixTime();
				DateTimeOffset startDateJST = new DateTimeOffset(startDate, SingletonMonoBehaviour<GameTimeManager>.Instance.TimeZoneInfo_JP.BaseUtcOffset);
				DateTimeOffset endDateJST = new DateTimeOffset(endDate, SingletonMonoBehaviour<GameTimeManager>.Instance.TimeZoneInfo_JP.BaseUtcOffset);

				// The comparison is strict, so a ticket whose end time equals the current game
				// time is still open. Past the end, the ticket shows the disabled overlay and the
				// ended marker, and the entry button is hidden.
				if (curUnixTime > GameTimeManager.GetUnixTimeByDataTime(endDateJST.UtcDateTime) ) {
					this.ticketDisabled.SetActive(true);
					this.buttonEntry.SetActive(false);
					this.eventEnd.SetActive(true);
				} else {
					this.ticketDisabled.SetActive(false);
					this.buttonEntry.SetActive(true);
					this.eventEnd.SetActive(false);

					// Official and untyped tickets cannot be entered before the start.
					// Organization and Exam tickets can always be entered until they end.
					if(isEntry == true) {
						//事前入室時間内で無いならアクセス不能
						if (curUnixTime < GameTimeManager.GetUnixTimeByDataTime(startDateJST.UtcDateTime)) {
							this.buttonEntry.GetComponent<Button>().interactable = false;
						} else {
							this.buttonEntry.GetComponent<Button>().interactable = true;
						}
					} else {
						if (this.data.eventTicketType == EventTicketType.Organization) {
							if (curUnixTime < GameTimeManager.GetUnixTimeByDataTime(startDateJST.UtcDateTime)) {
								this.advanceEntry.SetActive(true);
							} 
						}
						this.buttonEntry.GetComponent<Button>().interactable = true;
					}
				}
			} else {
				// Tickets with no time limit are always shown as enterable.
				this.ticketDisabled.SetActive(false);
				this.buttonEntry.SetActive(true);
				this.eventEnd.SetActive(false);
			}

			// Nothing in this method turns the detail button back on for this project id.
			if (AppConfig.projectId == AppConfig.ProjectId.Chemistry) {
				this.buttonDetail.SetActive(false);	
			}
				
			// サムネイル
			bool isThumbnailRequest = true;
			if (!string.IsNullOrEmpty(this.thumbnailBinaryCode)) {
				if (this.thumbnailBinaryCode != this.data.eventTicketInfo.thumbnailBinaryCode) {
					// 既に取得しているサムネイルテクスチャを削除
					ThumbnailManager.Instance.RemoveReference(this.thumbnailBinaryCode, this.thumbnailImage);
				} else {
					// 重複したリクエストが飛ばない様にリクエストしていない旨を記録しておく
					isThumbnailRequest = false;
				}
			}

			if (isThumbnailRequest == true) {
				// 指定したサムネイルを取得する
				this.thumbnailImage.preserveAspect = true;
				this.thumbnailBinaryCode = this.data.eventTicketInfo.thumbnailBinaryCode;
				// A failed request is only logged. The code is still stored, so OnDestroy or the
				// next reuse releases it.
				bool requestResult = ThumbnailManager.Instance.StartRequest(ThumbnailManager.DownloadType.Event, this.thumbnailBinaryCode, thumbnailImage, "world");
				if (!requestResult) {
					Debug.LogWarningFormat("[NodeRoom] thumbnail<{0}> request = {1}"
						, this.thumbnailBinaryCode, requestResult);
				}
			}

			if (AppConfig.projectId == AppConfig.ProjectId.Pike) {
				// The null-conditional chain tolerates a missing details label or a missing
				// parent.
				GameObject detailsParent = details?.transform?.parent?.gameObject;
				if (detailsParent != null) {
					detailsParent.SetActive(false);
				}
			}
		}

		/// <summary>
		/// Invokes the delegate held on the cell data with this cell's index and data. Nothing
		/// happens if no delegate is set.
		/// </summary>
		public void OnSelectCellEntry()
		{
			if (this.mData.mSelectCellDlg != null) {
				this.mData.mSelectCellDlg(mIndex, mData);
			}
		}

		public void OnSelectCellDetail()
		{
			// Uses the Ticket menu, or the TicketDebug menu when the Ticket menu is inactive. If
			// neither is active, no preview opens.
			MenuTicket ticket = MainMenu.Instance.GameMenu.GetMenuObj(UiColliderMenu.MenuObjectType.Ticket) as MenuTicket;
			if (ticket.gameObject.activeSelf == false)
			{
				ticket = MainMenu.Instance.GameMenu.GetMenuObj(UiColliderMenu.MenuObjectType.TicketDebug) as MenuTicket;
				if (ticket.gameObject.activeSelf == false) 
				{
					ticket = null;
				}
			}

			if (ticket != null)
			{
				// Appends "/simple" to the preview URL and parents the webview under the ticket
				// content root, with chat UI hidden while it is open.
				string url = this.data.eventTicketInfo.ticketPreviewURL + "/simple";
				SingletonMonoBehaviour<WebviewControl>.Instance.WebviewIndicate_SimpleCloseButton(url, null,null, ticket.ticketContentInfo.root.transform, WebviewControl.HideUIType.Chat);
			}
		}

		/// <summary>
		/// SetInfo runs after the base update, so every element is rebuilt for the newly bound
		/// item.
		/// </summary>
		public override void UpdateData(int _index, NodeTicketGridScrollData _data)
		{
			base.UpdateData(_index, _data);
			//ここでUI系に値を押し込んでいく
			SetInfo ();
		}

		/// <summary>
		/// Releases the thumbnail reference this cell still holds.
		/// </summary>
		private void OnDestroy()
		{
			if (!string.IsNullOrEmpty(this.thumbnailBinaryCode)) {
				ThumbnailManager.Instance.RemoveReference(this.thumbnailBinaryCode, this.thumbnailImage);
			}
		}
	}
}

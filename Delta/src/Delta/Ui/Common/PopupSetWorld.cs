/*
 * Shows an event ticket and area in a popup with up to four configurable buttons. Initialize fills
 * the localized labels and each optional Text from the ticket and area data, requests a thumbnail,
 * shows or hides the buttons and stores each button's Param. SetInfo formats the date line from
 * the ticket's period setting. EnterAction binds the four buttons to Event1 through Event4, which
 * read the stored Params to play a sound, run the action and optionally close the popup.
 */
using Delta.Core.GameTime;
using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.Network.Container;
using Delta.Network.Thumbnail;
using Delta.Sound;

using System;
using System.Collections;

using UnityEngine;
using UnityEngine.UI;

namespace Delta.Ui.Common
{
    public class PopupSetWorld : PopupBase
    {
        [SerializeField]
        protected UiColliderCallbacker eventButton1 = null;
        [SerializeField]
        protected UiColliderCallbacker eventButton2 = null;
        [SerializeField]
        protected UiColliderCallbacker eventButton3 = null;
        [SerializeField]
        protected UiColliderCallbacker eventButton4 = null;

        [SerializeField]
        private Text mTitle = null;
        [SerializeField]
        protected Text mEventName = null;
        [SerializeField]
        protected Text mDate = null;
        [SerializeField]
        protected Text mAreaName = null;
        [SerializeField]
        protected Text mJoin = null;
        [SerializeField]
        protected Text mTicket = null;
        [SerializeField]
        protected Image mThumbnailImage = null;

        /// <summary>
        /// Filled by Initialize and read when a button is pressed; a null entry makes that button
        /// just close the popup.
        /// </summary>
        private Param mButtonParam1 = null;
        private Param mButtonParam2 = null;
        private Param mButtonParam3 = null;
        private Param mButtonParam4 = null;

        /// <summary>
        /// Localize 使用テキストクラス
        /// </summary>
        [SerializeField]
        [EnumNamedArray(typeof(LocalizeTextLabel.TEXT_UI_POPUPSETWORLD))]
        private Text[] localizeTexts;

        /// <summary>
        /// Describes one button: its label, an optional sound played on press, the action, and
        /// whether the press hands the action to Close or runs it without closing.
        /// </summary>
        public class Param
        {
            public string title;
            public string se;
            public Action action;
            public bool isClose;

            /// <summary>
            /// The defaults give a plain closing button with no action and no sound.
            /// </summary>
            public Param(string _title, Action _action = null, bool close = true, string _se = "")
            {
                title = _title;
                action = _action;
                isClose = close;
                se = _se;
            }
        }

        /// <summary>
        /// Each Text is written only when it is assigned, as tested by Unity's bool conversion, so
        /// a prefab may leave any of them out.
        /// </summary>
        public void Initialize(string title, EventTicketInfo eventTicketInfo, EventAreaInfo eventAreaInfo,string ticket, Param btn1 = null, Param btn2 = null, Param btn3 = null, Param btn4 = null)
        {
            // Text取得 / Text設定
            LocalizeTextManager.Instance.SetUITexts(
                this.transform,
                localizeTexts,
                System.Enum.GetNames(typeof(LocalizeTextLabel.TEXT_UI_POPUPSETWORLD))
                );

            if (mTitle)
            {
                mTitle.text = title;
            }

            if (mEventName)
            {
                mEventName.text = eventTicketInfo.name;
            }
            // SetInfo runs only when mDate exists; it also writes mAreaName and renames this
            // GameObject after the ticket.
            if (mDate)
            {
                SetInfo(eventTicketInfo, eventAreaInfo);
            }
            // Runs after SetInfo, so the area name replaces the ticket name that SetInfo put into
            // mAreaName.
            if (mAreaName)
            {
                mAreaName.text = eventAreaInfo.name;
            }

            if (mJoin)
            {
                // e.g. joinRealNum 12 and joinNum 30 give "12/30".
                mJoin.text = $"{eventAreaInfo.joinRealNum}/{eventAreaInfo.joinNum}";
            }
            if (mTicket)
            {
                mTicket.text = ticket;
            }
            // The download is requested only when the area has a thumbnail code; a false return
            // from StartRequest is only logged as a warning, and the image is left as it was.
            if (mThumbnailImage && eventAreaInfo.thumbnailBinaryCode != null)
            {
                bool result = ThumbnailManager.Instance.StartRequest(ThumbnailManager.DownloadType.World, eventAreaInfo.thumbnailBinaryCode, mThumbnailImage, "world");
                if (!result) Debug.LogWarningFormat("[NodeRoom] thumbnail<{0}> request = {1}", eventAreaInfo.thumbnailBinaryCode, result);

            }

            // Buttons 1 to 3 are shown with their Param title when both the Param and the button
            // exist, and hidden otherwise.
            if (btn1 != null && eventButton1)
            {
                eventButton1.gameObject.SetActive(true);

                eventButton1.SetText = btn1.title;
            }
            else
            {
                eventButton1.gameObject.SetActive(false);
            }
            if (btn2 != null && eventButton2)
            {
                eventButton2.gameObject.SetActive(true);

                eventButton2.SetText = btn2.title;
            }
            else
            {
                eventButton2.gameObject.SetActive(false);
            }
            if (btn3 != null && eventButton3)
            {
                eventButton3.gameObject.SetActive(true);

                eventButton3.SetText = btn3.title;
            }
            else
            {
                eventButton3.gameObject.SetActive(false);
            }
            // Button 4 is only hidden here; when btn4 is given, its active state is left as the
            // prefab or an earlier call set it.
            if (btn4 == null)
            {
                eventButton4.gameObject.SetActive(false);
            }

            // Stored even when null, so a later Initialize without a button clears the earlier
            // Param.
            mButtonParam1 = btn1;
            mButtonParam2 = btn2;
            mButtonParam3 = btn3;
            mButtonParam4 = btn4;
        }

        // 日付や時間の表示設定処理
        public void SetInfo(EventTicketInfo eventTicketInfo, EventAreaInfo eventAreaInfo)
        {
            // Checks mAreaName rather than mDate, along with a null ticket; on an early return
            // mDate keeps its previous text.
            if (mAreaName == null || eventTicketInfo == null) return;

            string s_icon = "";

            mAreaName.text = $"{s_icon}{eventTicketInfo.name}";
            this.gameObject.name = eventTicketInfo.name;

            //日時にnullが入ってきた場合の対策
            var startDate = eventTicketInfo.startDate;
            var endDate = eventTicketInfo.endDate;
            bool isDatePanelDisplay = true;

            // A missing start or end date is replaced with a date near the DateTime min or with the
            // max so that Parse succeeds. It also hides the date panel, except in cases 1 and 2.
            if (startDate == "")
            {
                // With a positive base offset, midnight on 0001/01/01 would fall before
                // DateTime.MinValue in UTC, and the DateTimeOffset constructor below would throw;
                // starting a day later leaves room for the offset.
                startDate = "0001/01/02 0:00:00";
                isDatePanelDisplay = false;
            }

            if (endDate == "")
            {
                endDate = "9999/12/31 23:59:59";
                isDatePanelDisplay = false;
            }

            // Throws FormatException on a date string it cannot read under the current culture.
            DateTime start = DateTime.Parse(startDate);
            DateTime end = DateTime.Parse(endDate);

            // 0 shows a start–end range, 1 shows an open-ended start, and 2 shows a fixed
            // localized text; any other value leaves mDate's text unchanged.
            int periodSetting = eventTicketInfo.periodSetting;
            switch (periodSetting)
            {
                case 0:
                    {
                        // Both times are taken as times at the JP zone's base offset and then
                        // converted to the device's local zone; BaseUtcOffset ignores daylight
                        // saving.
                        var startTime = new DateTimeOffset(start, GameTimeManager.Instance.TimeZoneInfo_JP.BaseUtcOffset);
                        startTime = TimeZoneInfo.ConvertTime(startTime, TimeZoneInfo.Local);

                        var endTime = new DateTimeOffset(end, GameTimeManager.Instance.TimeZoneInfo_JP.BaseUtcOffset);
                        endTime = TimeZoneInfo.ConvertTime(endTime, TimeZoneInfo.Local);

                        // The same-day test uses the parsed values before zone conversion. On one
                        // day, e.g. 10:00 to 12:00, the end shows as "12:00" only; otherwise the
                        // end also gets its full date.
                        if (start.Year == end.Year && start.Month == end.Month && start.Day == end.Day) {
                            mDate.text = $"{startTime.ToString("yyyy/MM/dd(ddd) HH:mm")} - {endTime.ToString("HH:mm")}";
                        }else{
                            mDate.text = $"{startTime.ToString("yyyy/MM/dd(ddd) HH:mm")} - {endTime.ToString("yyyy/MM/dd(ddd) HH:mm")}";
                        }
                    }
                    break;
                //リアル日時に合わせて公開。
                case 1:
                    var startTimeReal = new DateTimeOffset(start, GameTimeManager.Instance.TimeZoneInfo_JP.BaseUtcOffset);
                    startTimeReal = TimeZoneInfo.ConvertTime(startTimeReal, TimeZoneInfo.Local);

                    mDate.text = $"{startTimeReal.ToString("yyyy/MM/dd(ddd) HH:mm")} ～";
                    if (startDate != "")
                    {
                        isDatePanelDisplay = true;
                    }
                    mDate.text = $"{startTimeReal.ToString("yyyy/MM/dd(ddd) HH:mm")} ～";

                    break;
                case 2:
                    // Case 2 always shows the panel, even when a date was missing.
                    isDatePanelDisplay = true;
                    mDate.text = ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_nodeticket_2_1");
                    break;
            }

            // The panel is only ever hidden here and never reactivated, so a reused popup keeps it
            // hidden.
            if (isDatePanelDisplay == false)
            {
                mDate.gameObject.SetActive(false);
            }
        }

        // イベント1
        public void Event1()
        {
            // Without a Param the button only closes the popup. Otherwise the sound plays first;
            // with isClose the action is passed to Close as its callback, and without it the
            // action runs at once and the popup stays open.
            if (mButtonParam1 != null)
            {
                if (!string.IsNullOrEmpty(mButtonParam1.se))
                {
                    IWAudioManager.Instance.PlaySound(mButtonParam1.se);
                }
                if (mButtonParam1.isClose)
                {
                    // The lambda reads mButtonParam1 when it runs, not when Close is called, so if
                    // another Initialize replaced the Param in between, the new action would run.
                    Close(() => mButtonParam1.action?.Invoke());
                }
                else
                {
                    mButtonParam1.action?.Invoke();
                }
            }
            else
            {
                Close();
            }
        }

        // イベント2
        public void Event2()
        {
            // Same flow as Event1, driven by mButtonParam2.
            if (mButtonParam2 != null)
            {
                if (!string.IsNullOrEmpty(mButtonParam2.se))
                {
                    IWAudioManager.Instance.PlaySound(mButtonParam2.se);
                }
                if (mButtonParam2.isClose)
                {
                    Close(() => mButtonParam2.action?.Invoke());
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

        // イベント3
        public void Event3()
        {
            if (mButtonParam3 != null)
            {
                if (!string.IsNullOrEmpty(mButtonParam3.se))
                {
                    IWAudioManager.Instance.PlaySound(mButtonParam3.se);
                }
                if (mButtonParam3.isClose)
                {
                    Close(() => mButtonParam3.action?.Invoke());
                }
                else
                {
                    mButtonParam3.action?.Invoke();
                }
            }
            else
            {
                Close();
            }
        }

        // イベント4
        public void Event4()
        {
            // Same flow as Event1, driven by mButtonParam4.
            if (mButtonParam4 != null)
            {
                if (!string.IsNullOrEmpty(mButtonParam4.se))
                {
                    IWAudioManager.Instance.PlaySound(mButtonParam4.se);
                }
                if (mButtonParam4.isClose)
                {
                    Close(() => mButtonParam4.action?.Invoke());
                }
                else
                {
                    mButtonParam4.action?.Invoke();
                }
            }
            else
            {
                Close();
            }
        }

        /// <summary>
        /// Bindings are made on entry rather than in Initialize; each button is cleared before its
        /// handler is set, and the base enter sequence runs after all four.
        /// </summary>
        protected override IEnumerator EnterAction()
        {
            eventButton1.ClearCallback();
            eventButton1.Callback = () => Event1();

            eventButton2.ClearCallback();
            eventButton2.Callback = () => Event2();

            eventButton3.ClearCallback();
            eventButton3.Callback = () => Event3();

            eventButton4.ClearCallback();
            eventButton4.Callback = () => Event4();

            yield return base.EnterAction();
        }
    }
}

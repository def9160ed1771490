/*
 * Counts down to the end of the current event. Initialize reads the ticket's end time once and
 * converts it to local time. Every frame, UpdateView compares that time with the game clock: it
 * hides the root when no end is set or no time is left, and otherwise writes the time remaining.
 */
using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;
using Delta.Avatar;
using Delta.Core.GameTime;

namespace Delta.Ui.GameMenu
{
    /// <summary>
    /// ルーム退室までのカウントダウン: the time left until the event ends, shown when the event
    /// puts users out at its end.
    /// </summary>
    public class RoomExitCountDown : MonoBehaviour
    {
        [SerializeField] private GameObject root;
        [SerializeField] private Text countText;

        private DateTimeOffset? end_ = null;

        /// <summary>
        /// 終了日時を読み直す
        /// </summary>
        public void Initialize()
        {
            end_ = null;
            var ticket = UserInfoManager.Instance?.eventTicketInfo;
            // The end is read only when kickEnded is "1" and endDate is set; otherwise end_ stays
            // null and the countdown stays hidden. endDate must match the exact format below, or
            // ParseExact throws.
            if (ticket != null && ticket.kickEnded == "1" && !string.IsNullOrEmpty(ticket.endDate))
            {
                // APIはJSTで時間を返すため、現地時刻に変換
                DateTime endJst = DateTime.ParseExact(ticket.endDate, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                end_ = TimeZoneInfo.ConvertTime(
                    new DateTimeOffset(endJst, GameTimeManager.Instance.TimeZoneInfo_JP.BaseUtcOffset),
                    TimeZoneInfo.Local);
            }
            UpdateView();
        }

        private void Update()
        {
            UpdateView();
        }

        private void UpdateView()
        {
            TimeSpan remain = TimeSpan.Zero;
            if (end_.HasValue)
            {
                DateTime now = GameTimeManager.GetDateTimeByUnixTime(GameTimeManager.Instance.GetGameUnixTime());
                remain = end_.Value - now;
            }
            bool show = remain > TimeSpan.Zero;
            if (root != null && root.activeSelf != show)
            {
                root.SetActive(show);
            }
            if (show && countText != null)
            {
                // Hours come from TotalHours, so they go past 24: 26 h 5 min 3 s shows as
                // 26:05:03.
                countText.text = string.Format("{0:00}:{1:00}:{2:00}", (int)remain.TotalHours, remain.Minutes, remain.Seconds);
            }
        }
    }
}

using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Delta.Ui.Common;

namespace Delta.Ui.GameMenu
{
    /// <summary>
    /// カレンダー: one month of NodeCalendar days; a pick passes the date to OnSelectDay and
    /// closes the calendar.
    /// </summary>
    public class CalendarPopup : PopupBase
    {
        [SerializeField] private Text monthText;
        [SerializeField] private Transform dayContent;
        [SerializeField] private NodeCalendar nodeCalendar;
        /// <summary>Blank cell placed before the first day so it falls under its weekday.</summary>
        [SerializeField] private GameObject blankNode;

        /// <summary>
        /// 日付選択イベント
        /// </summary>
        public Action<DateTime> OnSelectDay;

        private DateTime month_;
        private readonly List<GameObject> nodes_ = new List<GameObject>();

        public void Initialize(DateTime date)
        {
            month_ = new DateTime(date.Year, date.Month, 1);
            CreateMonth();
        }

        /// <summary>
        /// 前の月
        /// </summary>
        public void PrevMonth()
        {
            month_ = month_.AddMonths(-1);
            CreateMonth();
        }

        /// <summary>
        /// 次の月
        /// </summary>
        public void NextMonth()
        {
            month_ = month_.AddMonths(1);
            CreateMonth();
        }

        private void CreateMonth()
        {
            foreach (var node in nodes_)
            {
                Destroy(node);
            }
            nodes_.Clear();

            if (monthText != null)
            {
                monthText.text = month_.ToString("yyyy/MM");
            }

            // Sunday first: the month's first weekday gives the number of blank cells.
            for (int i = 0; i < (int)month_.DayOfWeek && blankNode != null; i++)
            {
                var blank = Instantiate(blankNode, dayContent);
                blank.SetActive(true);
                nodes_.Add(blank);
            }

            DateTime today = DateTime.Today;
            int days = DateTime.DaysInMonth(month_.Year, month_.Month);
            for (int day = 1; day <= days; day++)
            {
                var node = Instantiate(nodeCalendar.gameObject, dayContent).GetComponent<NodeCalendar>();
                node.gameObject.SetActive(true);
                bool isToday = today.Year == month_.Year && today.Month == month_.Month && today.Day == day;
                node.SetInfo(day, OnSelect, isToday);
                nodes_.Add(node.gameObject);
            }
        }

        private void OnSelect(string day)
        {
            OnSelectDay?.Invoke(new DateTime(month_.Year, month_.Month, int.Parse(day)));
            Close();
        }
    }
}

/*
 * Edits a DateTime through hour and minute dropdowns and a calendar popup. Each change builds a
 * candidate time and passes it to the optional CheckTime function. An accepted candidate replaces
 * dateTime and the remembered dropdown index; a rejected one puts the dropdown back. Initialize
 * must run first, because it fills the options and sets the remembered indices that the change
 * handlers compare against.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

using Delta.Ui.Common;

namespace Delta.Ui.GameMenu
{
    public class TimeSelect : MonoBehaviour
    {
        public DateTime dateTime;
        [SerializeField] Dropdown hour;
        [SerializeField] Dropdown minute;

        CalendarPopup calendar;
        //CheckTime."setTime取得可能なのかを判定する
        public delegate bool CheckTime(DateTime time);
        /// <summary>
        /// setTimeチェック関数
        /// </summary>
        CheckTime checkFunc = null;
        /// <summary>
        /// 時間 前回のvalue値
        /// </summary>
        int prevHourValue = 0;
        /// <summary>
        /// 分　前回のvalue値
        /// </summary>
        int prevMinuteValue = 0;
        /// <summary>
        /// 初期値
        /// </summary>
        public void Initialize(CheckTime checkFunc = null, int minuteTimeStep = 1)
        {
            for (int i = 0; i <= 23; i++)
            {
                hour.options.Add(new Dropdown.OptionData(i.ToString()));
            }
            // With a step of 15 the options are 0, 15, 30 and 45; with 7 they run 0, 7 … 56.
            for (int i = 0; i <= 59; i += minuteTimeStep)
            {
                minute.options.Add(new Dropdown.OptionData(i.ToString()));
            }
            //現在時刻を格納
            DateTime now = DateTime.Now;
            //時格納
            hour.value = hour.options.FindIndex((s) => { return s.text.Equals(now.Hour.ToString()); });
            //分格納(最初はトレーニングで使用しているが。マイルームでは１分ステップのため、これでは使用できない)
            if (minuteTimeStep != 1)
            {
                // Integer division picks the option at or below the current minute. At 10:38 with
                // step 15, 38 / 15 = 2, which selects "30".
                int value = now.Minute / minuteTimeStep;
                minute.value = value;
            }
            else
            {
                // With a step of 1 the option is looked up by its text, which matches the current
                // minute.
                minute.value = minute.options.FindIndex((s) => { return s.text.Equals(now.Minute.ToString()); });
            }

            //表示用DateTime変数更新
            dateTime = new DateTime(now.Year, now.Month, now.Day, now.Hour, int.Parse(minute.options[minute.value].text), 0);
            // dateTime takes its minute from the selected option, so it holds 10:30:00 in the
            // step-15 example. checkFunc is stored only after that, so the starting time is never
            // checked.
            this.checkFunc = checkFunc;
            this.prevHourValue = hour.value;
            this.prevMinuteValue = minute.value;
        }

        /// <summary>
        /// カレンダー展開
        /// </summary>
        public void OpenCalendar()
        {
            calendar =(CalendarPopup)PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/CalendarPopup",true,false);
            // The calendar opens on dateTime's date; the time of day is dropped.
            calendar.Initialize(new DateTime(dateTime.Year, dateTime.Month, dateTime.Day));
        }

        /// <summary>
        /// カレンダー、日付を選択を行うとイベントを発生させる処理 
        /// </summary>
        public void SelectCalendarFunc()
        {
            // Must run after OpenCalendar, because with no calendar nothing is hooked. The chosen
            // day is combined with the hour and minute the dropdowns show now.
            if (calendar != null)
            {
                //日付選択イベント
                calendar.OnSelectDay = (DateTime selectedDate) =>
                {
                    DateTime checkDateTime = new DateTime(selectedDate.Year, selectedDate.Month, selectedDate.Day, GetHour(), GetMinute(), 0);
                    if (checkFunc != null)
                    {
                        // A rejected date leaves dateTime unchanged; the calendar itself is not
                        // reset.
                        if (checkFunc.Invoke(checkDateTime))
                        {
                            dateTime = checkDateTime;
                        }
                    }
                    else
                    {
                        dateTime = checkDateTime;
                    }

                };
            }
        }

        public void OnValueChangeHour(int value)
        {
            //前回格納しているvakue値と同じ場合は処理しない。
            if (value == prevHourValue)
            {
                return;
            }

            // The candidate keeps dateTime's date and the current minute and swaps in the newly
            // chosen hour.
            DateTime checkDateTime = new DateTime(dateTime.Year, dateTime.Month, dateTime.Day,
                  int.Parse(hour.options[value].text), GetMinute(), 0);
            if (checkFunc != null)
            {
                if (checkFunc.Invoke(checkDateTime))
                {
                    dateTime = checkDateTime;
                //取得可能だった場合は日付格納する値を入れ替える
                    prevHourValue = value;
                }
                else //取得不可能だった場合は前回格納した値に戻す
                {
                    hour.value = prevHourValue;

                }
            }
            else
            {
                dateTime = checkDateTime;
                prevHourValue = value;
            }
            
        }

        public void OnValueChangeMinute(int value)
        { 
            //前回格納しているvakue値と同じ場合は処理しない。
            if (value == prevMinuteValue)
            {
                return;
            }

            // The candidate keeps dateTime's date and the current hour and swaps in the newly
            // chosen minute.
            DateTime checkDateTime = new DateTime(dateTime.Year, dateTime.Month, dateTime.Day,
                GetHour(), int.Parse(minute.options[value].text), 0);
            //checkdateTimeベースで、setTime取得可能か判定を掛ける
            if (checkFunc != null)
            {
                if (checkFunc.Invoke(checkDateTime))
                {
                    dateTime = checkDateTime;
                   
                    //取得可能だった場合は置き換える。
                    prevMinuteValue = value;
                }
                else //取得不可能だった場合は前回格納した値に戻す
                {
                    // Re-enters OnValueChangeMinute with the previous index, and the equality
                    // guard at the top ends that call.
                    minute.value = prevMinuteValue;

                }
            }
            else
            {
                dateTime = checkDateTime;
                prevMinuteValue = value;
            }

        }

        public int GetHour()
        {
            // Parses the option text rather than returning the index, so with 15-minute steps
            // index 2 gives 30 in GetMinute.
            return int.Parse(hour.options[hour.value].text);
        }

        public int GetMinute()
        {
            return int.Parse(minute.options[minute.value].text);
        }


    }
}

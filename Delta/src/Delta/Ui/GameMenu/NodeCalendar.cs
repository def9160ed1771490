/*
 * Shows one day number in a calendar grid and reports it when tapped. SetInfo stores the callback,
 * writes the day, initializes the collider and shows today's number larger and in red. OnClickNode
 * plays a sound and passes the label text, not the int, to the callback.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Delta.Ui.Common;
using Delta.Sound;

namespace Delta.Ui.GameMenu
{
    /// <summary>
    /// カレンダー日付ノード
    /// </summary>
    public class NodeCalendar : NodeBase
    {
        #region inspector
        /// <summary> 日付 </summary>
        [SerializeField]
        private Text day;

        [SerializeField]
        private UiColliderNode uiCollider;
        #endregion inspector

        #region local param
        private Action<string> selectFunc;
        #endregion local param

        public void SetInfo(int day, Action<string> selectFunc, bool isToday = false)
        {
            this.selectFunc = selectFunc;
            this.day.text = day.ToString();
            uiCollider.Initialize();
            if (isToday == true)
            {
                // Only the today case changes the style; false leaves the font size and color as
                // they were.
                this.day.fontSize = 35;
                this.day.color = Color.red;
            }
        }

        public override void OnClickNode()
        {
            IWAudioManager.Instance.PlaySound("se_common_ok");
            if (selectFunc != null)
            {
                selectFunc(day.text);
            }
        }
    }
}

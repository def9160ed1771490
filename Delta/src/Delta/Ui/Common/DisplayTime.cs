/*
 * Shows the current game clock as 24-hour hours and minutes, e.g. 14:05, refreshing the text every
 * frame from the game time manager's Unix time.
 */
using Delta.Core.GameTime;
using Delta.Core.Utility;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Delta.Ui.Common
{
    public class DisplayTime : MonoBehaviour
    {
        #region シリアライズ

        [SerializeField]
        private Text displayTime;

        #endregion シリアライズ

        private void Update()
        {
            DateTime datetime;
            datetime = GameTimeManager.GetDateTimeByUnixTime(SingletonMonoBehaviour<GameTimeManager>.Instance.GetGameUnixTime());
            displayTime.text = datetime.ToString("HH:mm");
        }
    }
}

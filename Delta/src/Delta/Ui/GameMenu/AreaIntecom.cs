/*
 * Plain data holders for intercom messages. AreaIntecom carries an intercom name, target character
 * UUIDs, hour and minute fields for the start and end times, a button flag and a time counter.
 * PushUserData links a user's UUID and number to an intercom name.
 */
using UnityEngine;

using Delta.Utility;
using Delta.Avatar;

namespace Delta.Ui.GameMenu
{
    /// <summary>
    /// 受信者側で使用するエリア通信
    /// </summary>
    public class AreaIntecom
    {
        public string intecomName = "";
        public string[] characterUuids;
        public int startTimeHour_;
        public int startTimeMinute_;
        public int endTimeHour_;
        public int endTimeMinute_;
        public bool useButtonFlag;

        public float timeCount;

        public AreaIntecom() { }

        /// <summary>
        /// Sets only the name and the four time parts; characterUuids stays null, useButtonFlag
        /// false and timeCount zero.
        /// </summary>
        public AreaIntecom(string name, int startHour, int startMinute, int endHour, int endMinute)
        {
            this.intecomName = name;
            this.startTimeHour_ = startHour;
            this.startTimeMinute_ = startMinute;
            this.endTimeHour_ = endHour;
            this.endTimeMinute_ = endMinute;
        }
    }

    public class PushUserData
    {
        public string pushUserUuid_ = "";
        public int pushUserNo_ = 0;
        public string pushIntercomName = "";

        /// <summary>
        /// Copies the three values as given, with no checks.
        /// </summary>
        public PushUserData(string uuid, int no, string intercom)
        {
            this.pushUserUuid_ = uuid;
            this.pushUserNo_ = no;
            this.pushIntercomName = intercom;
        }
    }
}

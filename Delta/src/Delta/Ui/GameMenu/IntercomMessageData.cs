/*
 * Holds one intercom message: its name, target character UUIDs and start and end time strings.
 */
using UnityEngine;

namespace Delta.Ui.GameMenu
{
    public class IntercomMessageData
    {
        public string intercomName = "";
        public string[] characterUuids;
        public string startTime;
        public string endTime;
    }
}

/*
 * Holds one room member's state in public fields. The constructor stores the IDs and volume it is
 * given and sets fixed defaults: a three-second expiry, not yet arrived, arrival time zero and not
 * deleted. pos, appData and lastActiveAt are not set from arguments; pos and lastActiveAt keep
 * their type defaults.
 */
using System.Linq;
using UnityEngine;
using AOT;
using UnityEngine.Networking;
using static mmvv.MMVVEngine;

namespace mmvv
{
    public class RoomMember
    {
        public uint userId;          /**< ユーザーID。サーバー内でユニークなID。 */
        public float currentDecibel; /**< 今聞こえている話者の音量 */
        public string appUserId;     /**< uid アプリケーション指定のユーザID */
        public uint appUserIntId;     /**< uid アプリケーション指定のユーザID */
        public Vector3 pos;     /**<  how far from you. */
        public AppData appData = new AppData();
        public float lastActiveAt;     /**< 最後のメッセージを受信した時間 */
        public float expireTimeSec;     /**< 最後にメッセージを受信した時間が、現在から何秒前なら自動退席とみなすかという設定値秒数 */
        public bool hasArrived;     /**< ユーザーが入室済みか、まだ入室を開始しただけの状態か */
        public long arrivalTime;     /**< ユーザーの入室時刻 */
        public bool isDeletedRoomMember;     /**< 入室したユーザーをリストの一覧から削除するならtrue */
        public RoomMember(uint uid, float dB, string appuid, uint appintuid)
        {
            this.userId = uid;
            this.currentDecibel = dB;
            // A null or empty appuid is not stored, so appUserId stays null rather than empty, and
            // the log line prints it as blank.
            if(appuid != null && appuid.Length > 0)
            {
                this.appUserId = appuid;
            }
            this.appUserIntId = appintuid;
            // Compared against lastActiveAt, which is still 0 at this point because the
            // constructor does not set it.
            this.expireTimeSec = 3f;
            this.hasArrived = false;
            this.arrivalTime = 0;
            this.isDeletedRoomMember = false;
            Debug.Log("RoomMember cons:" + appUserId + " intid:" + appUserIntId);
        }
    }
}//namespace mmvv

/*
 * Keeps one scene-persistent singleton that binds the voice chat service's Normal connection to
 * the entered room. Setup makes the object survive scene loads, and WorldJoinSetUp reconnects the
 * Normal channel on each world join.
 */
using Delta.Core.Utility;
using UnityEngine;

namespace Delta.Ui.GameMenu
{
    /// <summary>
    /// ワールド全体の通常ボイスチャットにつなぐ
    /// </summary>
    public class NormalVoiceChatManager : SingletonMonoBehaviour<NormalVoiceChatManager>
    {
        /// <summary>
        /// 起動時に1度呼び、シーンをまたいで残る管理オブジェクトを作る
        /// </summary>
        public static void Setup()
        {
            DontDestroyOnLoad(Instance.gameObject);
        }

        /// <summary>
        /// ワールド入室時: ルームの通常チャンネル(ルームID_Normal)に接続し直す
        /// </summary>
        public void WorldJoinSetUp()
        {
            if (!AppConfig.VoiceChatEnabled)
            {
                return;
            }

            // A null uuid becomes empty so both cases take the warning path below.
            string roomUuid = RoomInfoManager.Instance.roomInfo.roomUuid ?? "";
            if (string.IsNullOrEmpty(roomUuid))
            {
                Debug.LogWarning("NormalVoiceChatManager: room uuid is empty");
                return;
            }
            // A room uuid of abc gives the channel name abc_Normal.
            string channelInfo = $"{roomUuid}_{MMVVServiceManager.ConnectionType.Normal.ToString()}";
            // Disconnecting first drops the previous room's Normal channel before the new
            // connection is made.
            MMVVServiceManager.Instance.Disconnect(MMVVServiceManager.ConnectionType.Normal);
            MMVVServiceManager.Instance.Connect(MMVVServiceManager.ConnectionType.Normal, channelInfo, true, null, null, null);
        }
    }
}

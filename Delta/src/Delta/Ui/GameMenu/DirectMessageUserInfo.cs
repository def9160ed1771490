/*
 * Plain data for the direct message list: each row pairs one partner with their latest message,
 * and the Serializable attribute lets Unity's serializer fill the public fields.
 */
using System;

namespace Delta.Ui.GameMenu
{
    /// <summary>
    /// ダイレクトメッセージの相手ひとりぶん(一覧の1行): 相手と最後のメッセージ
    /// </summary>
    [Serializable]
    public class DirectMessageUserInfo
    {
        /// <summary>
        /// The partner this row belongs to, with their name and block state.
        /// </summary>
        public DirectMessageSessionUser sessionUser;
        /// <summary>最後のメッセージ(まだ無いときは null)</summary>
        public DirectMessageInfo lastMessage;
    }

    /// <summary>
    /// ダイレクトメッセージの相手
    /// </summary>
    [Serializable]
    public class DirectMessageSessionUser
    {
        public string name;
        public string characterUuid;
        /// <summary>ブロックしているか</summary>
        public bool isBlocked;
    }

    /// <summary>
    /// ダイレクトメッセージ1通
    /// </summary>
    [Serializable]
    public class DirectMessageInfo
    {
        /// <summary>
        /// Text of the message; the two timestamps below say when it was sent.
        /// </summary>
        public string directMessageText;
        /// <summary>送った日時(UNIX 時間, 秒)</summary>
        public long sendTimestamp;
        /// <summary>送ってからの経過(秒)</summary>
        public long elapsedTimestamp;
    }
}

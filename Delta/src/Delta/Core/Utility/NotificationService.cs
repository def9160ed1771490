using System;

namespace Delta.Core.Utility
{
    /// <summary>
    /// XRCloud通知設定(項目ごとの受け取り可否)。JSON にしてユーザーごとに保存する
    /// </summary>
    [Serializable]
    public class NotificationService
    {
        /// <summary>
        /// お知らせ
        /// </summary>
        public bool infomation;

        /// <summary>
        /// イベント開催
        /// </summary>
        public bool eventOpening;

        /// <summary>
        /// ダイレクトメッセージ受信
        /// </summary>
        public bool recvDirectMessage;

        /// <summary>
        /// フレンド申請受信
        /// </summary>
        public bool recvFriendRequest;

        /// <summary>
        /// サークルへの招待
        /// </summary>
        public bool circleInvitation;

        /// <summary>
        /// サークルへの加入申請
        /// </summary>
        public bool circleMembershipAppl;
    }
}
